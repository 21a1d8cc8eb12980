/*
 * Picks one configured group at random on Start, switching its listed objects on and then off.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;

public class ActivateAppearanceGroup : MonoBehaviour
{
	[Serializable]
	public class ListGameObjectWrapper
	{
		public List<GameObject> objectsToActivate;
		public List<GameObject> objectsToDeactivate;
	}
	public List<ListGameObjectWrapper> objectsList = new List<ListGameObjectWrapper>();

	void Start ()
	{
		// The integer Range excludes its upper bound, so three groups give an index of 0, 1 or 2.
		int index = UnityEngine.Random.Range (0, objectsList.Count);

		foreach (var go in objectsList[index].objectsToActivate) {
			go.SetActive (true);
		}

		foreach (var go in objectsList[index].objectsToDeactivate) {
			go.SetActive (false);
		}
	}

	void Update ()
	{
	}
}
