/*
 * Holds six materials set in the Inspector and, on Awake, registers itself on the World instance
 * so other code can reach them through it.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class LevelColorReplacements : MonoBehaviour
{

	public Material backgroundFillMaterial;
	public Material backgroundEdgeMaterial;
	public Material foregroundFillMaterial;
	public Material foregroundEdgeMaterial;
	public Material foregroundLeafEdgeMaterial;
	public Material stagingEdgeMaterial;

	void Awake()
	{
		// Registering in Awake means the reference is already set when Start methods run.
		World.FindInstance().levelColorReplacements = this;
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
