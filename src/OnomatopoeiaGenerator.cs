using System.Collections.Generic;
using UnityEngine;

public class OnomatopoeiaGenerator : MonoBehaviour {
	public List<ParticleSystem> OnomaList;
	public int chance = 100;
	// Use this for initialization
	void Start() {
        // Random.Range(0, 100) yields 0..99, so a chance of 100 or more always spawns and 0 spawns
        // one time in 100.
        if (chance >= Random.Range(0, 100)) {
            Instantiate(OnomaList[Random.Range(0, OnomaList.Count)], transform.position, transform.rotation);
        }
    }
    // Update is called once per frame
    void Update() {

    }
}
