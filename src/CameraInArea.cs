/*
 * Switches the main camera into and out of an area mode. Type 0 swaps the camera's bounds collider
 * between areaCamera and cameraAll, then recalculates the bounds. Type 1 holds the camera at
 * cameraPosition and later resumes following. Both types set newFov to the enter or exit value and
 * flag zooming.
 */
using UnityEngine;

public class CameraInArea : MonoBehaviour {

    GameObject mainCamera;
    CameraController cameraControler;
    public int type;
    public BoxCollider2D areaCamera;
    public BoxCollider2D cameraAll;
    public Transform cameraPosition;
    public float cameraFovEnter = 100;
    public float cameraFovExit = 100;

    void Awake()
    {

        // The object tagged MainCamera must carry a CameraController, or the calls below will
        // fail.
        mainCamera = GameObject.FindWithTag("MainCamera");
        cameraControler = mainCamera.GetComponent<CameraController>();

    }

	// Update is called once per frame
	void Update () {
	
	}

    public void StartCameraInArea()
    {

        if (type == 0)
        {
            cameraControler.Bounds = areaCamera;
            // recalculateBounds reads the Bounds field, so it must be assigned first.
            cameraControler.recalculateBounds();
            cameraControler.newFov = cameraFovEnter;
            cameraControler.isZooming = true;
        }
        if(type == 1)
        {
            // With following off and static on, CameraController eases toward staticPosition each
            // frame instead of tracking the player.
            cameraControler.isFollowing = false;
            cameraControler.isStatic = true;
            cameraControler.staticPosition = cameraPosition.position;
            cameraControler.newFov = cameraFovEnter;
            cameraControler.isZooming = true;
        }
        
        
 
    }

    public void EndCameraInArea()
    {
        if (type == 0)
        {
            cameraControler.Bounds = cameraAll;
            cameraControler.recalculateBounds();
            cameraControler.newFov = cameraFovExit;
            cameraControler.isZooming = true;

        }
            if(type == 1)
        {
            cameraControler.isFollowing = true;
            cameraControler.isStatic = false;
            cameraControler.newFov = cameraFovExit;
            cameraControler.isZooming = true;
        }
       
       
    }


}
