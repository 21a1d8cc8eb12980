/*
 * Publishes the last awakened instance through a static getter.
 */
using UnityEngine;

public class UIRoot : MonoBehaviour {

    private static UIRoot instance;

    public static UIRoot Get
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
    }
	
	// Update is called once per frame
	void Update () {
        if (GameData.FindInstance().BuildVersion.isTrailerBuild) {
            // In trailer builds the canvas shows only when frame time is zero or the loaded scene
            // is "MainMenu".
            GetComponent<Canvas>().enabled = Time.deltaTime == 0 || Application.loadedLevelName.Equals("MainMenu");
        }
    }
}
