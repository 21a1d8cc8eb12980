/*
 * Activates one object and a list of objects and deactivates another list. This happens in Awake
 * when delay is zero, or after delay seconds of scaled time; afterwards the component can destroy
 * its own object. At Start it also deactivates the world's most recently loaded scene if that
 * scene's name contains "Room".
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class ObjectActivator : MonoBehaviour {

	public GameObject activatedObject;
	public List<GameObject> activatedObjects;
	public List<GameObject> deactivatedObjects;

	public float delay;
	public bool autoDestroy;

	void Awake() {
		if (delay == 0) {
			ActivateObjects ();
		}
	}

	void Start () {
		if (World.FindInstance() != null) {
			if (World.FindInstance ().currentlyLoadedLevel != null) {
				if (World.FindInstance ().recentlyLoadedScene != null) {
					if (World.FindInstance ().recentlyLoadedScene.Value.name.Contains ("Room")) {
						World.FindInstance ().DeactivateLoadedScene (World.FindInstance ().recentlyLoadedScene.Value.name);
					}
				}
			}
		}
	}

	void Update () {
		// A negative delay never triggers activation, since only a positive countdown is checked.
		if (delay > 0) {
			delay -= Time.deltaTime;
			if (delay <= 0) {					
				ActivateObjects ();			
			}	
		}		
	}

	void ActivateObjects() {
		if (activatedObject != null) {
			activatedObject.SetActive (true);
		}

		if (activatedObjects != null) {
			foreach (GameObject go in activatedObjects) {
				// Null or destroyed entries are skipped.
				if (go) {
					go.SetActive (true);
				}
			}
		}

		if (deactivatedObjects != null) {
			foreach (GameObject go in deactivatedObjects) {
				if (go) {
					go.SetActive (false);
				}
			}
		}

		if (autoDestroy == true) {
			Destroy (gameObject);
		}
	}
}
