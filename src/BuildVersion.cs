/*
 * Holds build settings in the inspector and copies tag into the static staticTag on Awake, so
 * other code can read it without a reference. ExecuteInEditMode makes that copy happen in the
 * editor as well.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class BuildVersion : MonoBehaviour {

	public string buildName;
	public string tag;
	public bool isExpoBuild;
	public bool isTrailerBuild;
	public bool isStandaloneBuild;
	public List<string> scenesInBuild;

	static public string staticTag;
	public void Awake()
	{
		staticTag = tag;
	}
}
