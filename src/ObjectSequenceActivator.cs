/*
 * Activates groups of objects one group at a time, waiting timeBetweenActivation seconds before
 * each group, including the first. After the last group nothing more happens.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectSequenceActivator : MonoBehaviour {
	[System.Serializable]
	public class SequenceList {
		public List<GameObject> list;
	}

	public List<SequenceList> sequenceActivatorList;
	public float timeBetweenActivation;
	private float actualTimeBetweenActivation;
	private int iSequence;

	// Use this for initialization
	void Start () {
		actualTimeBetweenActivation = 0.0f;
	}
	
	// Update is called once per frame
	void Update () {
		actualTimeBetweenActivation += Time.deltaTime;
		// The timer resets after each group, so an interval of 0.5 activates groups at about 0.5,
		// 1.0 and 1.5 seconds.
		if (actualTimeBetweenActivation >= timeBetweenActivation && iSequence < sequenceActivatorList.Count) {
			foreach (GameObject go in sequenceActivatorList [iSequence].list) {
				go.SetActive (true);
			}
			++iSequence;
			actualTimeBetweenActivation = 0.0f;
		}
	}
}
