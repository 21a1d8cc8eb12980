/*
 * Shakes the camera and the in-game UI once, delay seconds after the component starts. The
 * strength falls off with the player's distance from sourcePosition.
 */
using UnityEngine;

public class ScreenShaking : MonoBehaviour {
    float actualTime = 0f;
    public float delay = 0.6f;
    public Transform sourcePosition;
    public float maximumCameraShakePower = 1.2f;

    bool doneShake = false;

    // Use this for initialization
    void Start ()
    {
        if (sourcePosition == null)
            sourcePosition = transform;

    }

    // Update is called once per frame
    void Update ()
    {
        actualTime += Time.deltaTime;
        if (actualTime >= delay && !doneShake) {
            // Linear falloff to zero over 30 units. E.g. distance 15 gives 0.5, a camera shake of
            // 1.5 capped to 1.2 by default, and a UI shake of 4.
            float exponentialDrag = Mathf.Clamp01 (1 - (GameData.FindInstance ().sessionData.player.transform.position - sourcePosition.position).magnitude / 30);
            Camera.main.GetComponent<CameraShake> ().DoShake (Mathf.Clamp (exponentialDrag * 3, 0, maximumCameraShakePower));
            GameMaster.gm.inGameUi.GuiShake (exponentialDrag * 8);
            doneShake = true;
        }
    }
}
