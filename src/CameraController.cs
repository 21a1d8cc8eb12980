/*
 * Persistent camera that follows the player, leans toward the mouse cursor and stays inside level
 * borders. Start and CalculateBounds find the player and its camera point and read bounds from the
 * CameraBorders collider, widened by the level's border offsets. Each Update picks a target and
 * eases toward the cursor or that target. It then applies static and tilt modes, clamps to the
 * bounds and sets depth and field of view from the screen aspect. The camera does not move while
 * the player is out of control.
 */
using UnityEngine;

public class CameraController : MonoBehaviour {

	public Transform Target;
	public Vector2 Margin;
	public Vector2 Smoothing;
	public BoxCollider2D Bounds;
	public Texture2D cursorTexture;

	private Vector3 _min;
	private Vector3 _max;
	public bool isFollowing
	{
		get;
		set;
	}
	public bool is3d;

	public  bool isZooming;
	public float newFov;
	public float targetFov;
	Camera camera;
	PlatformerCharacter2D player;
	float distanceToCameraPoint;
	Vector2 mousePosition;
	float distanceToCursor;
	Crosshair crosshair;
	public bool isStatic;
	public Vector3 staticPosition;
    GameObject cameraVinete;
    GameObject cameraVinete2;

    PlayerWeaponController playerWeaponController;
    public const int baseCameraDistance = 6;
    bool goToTargetPosition;
    public static int cameraDistance = 6;
    public void LevelStart()
    {
        enabled = Application.loadedLevelName.Contains("Room");

        if (CommonTools.FindInHierarchy(transform, "Particle_Enviro"))
             Destroy(CommonTools.FindInHierarchy(transform, "Particle_Enviro").gameObject);
    }


	public void Awake()
	{
		DontDestroyOnLoad(gameObject);
		camera = GetComponent<Camera>();

	}

    public void CalculateBounds()
    {
        BoxCollider2D col = GameObject.Find("CameraBorders").GetComponent<BoxCollider2D>();
        // Bounds shrink inward by (2.5, 2) times cameraDistance/10, which is 1.5 and 1.2 with the
        // default of 6.
        _min = col.bounds.min + new Vector3(2.5f, 2f, 0) * cameraDistance / 10f;
        _max = col.bounds.max - new Vector3(2.5f, 2f, 0) * cameraDistance / 10f;
        isFollowing = true;
        goToTargetPosition = true;
        Vector2 v = World.FindInstance().currentLevel.getBorders();
        float modifier = 2;
        // A negative border component extends the minimum and a positive one the maximum: x by
        // twice the value, y by two thirds. For example, (1,-1) adds 2 to max x and lowers min y
        // by about 0.667.
        if (v.x < 0)
        {
            _min += new Vector3(v.x * modifier, 0);
        }
        if (v.y < 0)
            _min += new Vector3(0, v.y * modifier / 3);

        if (v.x > 0)
        {
            _max += new Vector3(v.x * modifier, 0);
        }
        if (v.y > 0)
            _max += new Vector3(0, v.y * modifier / 3);
    }

	public void Start()
	{
		player = GameData.FindInstance().sessionData.player;
		playerWeaponController = GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>();
		Target = playerWeaponController.cameraPoint;
        cameraVinete = CommonTools.FindInHierarchy(transform, "Camera_Vinete").gameObject;
		// Measured once at start; Update compares the cursor's distance to this value to decide
		// whether to lean toward the cursor.
		distanceToCameraPoint =  Vector2.Distance(Target.position, player.transform.position);
		Cursor.visible = false;
        CalculateBounds();
		crosshair = GameData.FindInstance().sessionData.player.crosshair;

	}

	public void recalculateBounds()
	{
		_min = Bounds.bounds.min;
		_max = Bounds.bounds.max;
	}
	
	// Update is called once per frame
	public void Update()
	{
		// otherTarget, when set, replaces the player's camera point and also turns off cursor
		// leaning and the vertical player limits below.
		if(!otherTarget)
			Target = playerWeaponController.cameraPoint;
		else 
			Target = otherTarget;

		if(!player.GetComponent<PlatformerCharacter2D>().isInControl)
			return;

		if(Application.isEditor)
		{
			if(Input.GetKeyDown(KeyCode.PageUp))
				is3d = !is3d;
		}
		float x = transform.position.x;
		float y = transform.position.y;

		mousePosition = new Vector2(GetWorldPositionOnPlane(Input.mousePosition, 0).x, GetWorldPositionOnPlane(Input.mousePosition, 0).y);

		distanceToCursor = Vector2.Distance(mousePosition, player.transform.position);
		
		if (previousMousePosition != (Vector2)Input.mousePosition || player.transform.position != player.previousPosition || crosshair.UsesPad || otherTarget != null)
		{
			timeNotMoving = 0;
		}
		else
		{
			timeNotMoving += Time.deltaTime;
		}
		// t rises from 0 to 1 between 0.1 and 0.6 s of idleness, and (1 - t) fades the easing out;
		// at 0.35 s idle, easing runs at half rate.
		float t = Mathf.Clamp(( timeNotMoving - 0.1f) /0.5f, 0, 1);
		

		if (isFollowing)
		{

			// After CalculateBounds or GoToTargetPosition, one frame uses a factor of 1 instead of
			// deltaTime, so the camera makes a large jump toward its target.
			float modifier = (goToTargetPosition) ? 1 : Time.deltaTime;
			modifier *= (1 - t);
      
            {
                // The cursor pulls the camera only while it is nearer the player than the camera
                // point is. Otherwise the target is followed at half smoothing, and Margin acts as
                // a per-axis dead zone.
                if ((distanceToCursor < distanceToCameraPoint) && !crosshair.UsesPad && otherTarget == null)
                {
                    if (Mathf.Abs(x - mousePosition.x) > Margin.x)
                    {
                        x = Mathf.Lerp(x, mousePosition.x, Smoothing.x * modifier);
                    }
                    if (Mathf.Abs(y - mousePosition.y) > Margin.y)
                    {
                        y = Mathf.Lerp(y, mousePosition.y, Smoothing.y * modifier);
                    }
                }
                else
                {
                    if (Mathf.Abs(x - Target.position.x) > Margin.x)
                    {
                        x = Mathf.Lerp(x, Target.position.x, Smoothing.x * 0.5f * modifier);
                    }
                    if (Mathf.Abs(y - Target.position.y) > Margin.y)
                    {
                        y = Mathf.Lerp(y, Target.position.y, Smoothing.y * 0.5f * modifier);
                    }
                }
            }
			
			
		}
		if(isStatic)
		{
			if(Mathf.Abs(x - staticPosition.x) > 0.01f)
			{
				x = Mathf.Lerp(x, staticPosition.x, Smoothing.x * Time.deltaTime);
			}
			if(Mathf.Abs(y - staticPosition.y) > 0.001f)
			{
				y = Mathf.Lerp(y, staticPosition.y, Smoothing.y * Time.deltaTime);
			}
		}
		if(is3d)
		{
			float xx = Mathf.Lerp(transform.rotation.x, (mousePosition.x - Target.position.x) / scale3d, 0.05f);
			float yy = Mathf.Lerp(transform.rotation.y, (mousePosition.y - Target.position.y) / scale3d, 0.05f);
		
			transform.rotation = Quaternion.Euler(-yy, -xx,0);

		}
		
		float camHalfWidth = camera.orthographicSize * ((float)Screen.width/Screen.height);

		if (otherTarget == null)
		{
			// Without an override target, the camera stays between 10.5 below and 12.5 above the
			// player.
			if(player.transform.position.y + 12.5f < y)
				y = player.transform.position.y + 12.5f;
			if(player.transform.position.y - 10.5f > y)
				y = player.transform.position.y - 10.5f;
		}
		
		float calcMinX = _min.x + camHalfWidth;
		float calcMaxX = _max.x - camHalfWidth;
		// When the bounds are narrower than the view, the camera centres between them instead of
		// clamping.
		if (calcMinX < calcMaxX)
			x = Mathf.Clamp(x, calcMinX, calcMaxX);
		else 
			x = (calcMinX + calcMaxX)/2;
		
		y = Mathf.Clamp(y,  _min.y + camera.orthographicSize,  _max.y - camera.orthographicSize);


        float screenRatio = (float)Screen.width / Screen.height;
        float tempor = 0;
        // tempor is 0 at 4:3 and 1 at 16:9; unclamped lerps extrapolate, so 21:9 gives 2.25 and a
        // depth of about -11.4.
        tempor = (screenRatio- 1.333f)/ 0.444f;
        transform.position = new Vector3(x, y, -Mathf.LerpUnclamped(8.9f,10f, tempor));
        
		// With cameraDistance 6, the target field of view is 123.4 at 4:3 and 116 at 16:9.
		targetFov = Mathf.LerpUnclamped(121 + cameraDistance/10f*4, 110+  cameraDistance, tempor);

		previousMousePosition = (Vector2)Input.mousePosition;

        goToTargetPosition = false;
		Zooming();
		
	}
	
	Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z)
	{
		Ray ray = Camera.main.ScreenPointToRay(screenPosition);
		Plane xy = new Plane(Vector3.forward, new Vector3(0, 0, z));
		float distance;
		// The ray from Camera.main is intersected with the plane at the given z, so a perspective
		// camera still yields a playfield point.
		xy.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}

	void Zooming()
	{
		
		// Eases the field of view toward targetFov at rate 3.5 per second; isZooming stays true
		// until the gap is under 0.005.
		float t = Mathf.Abs(camera.fieldOfView - targetFov);
		isZooming = (t >= 0.005f);
		if (isZooming)
		{
			camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, targetFov, 3.5f * Time.deltaTime);
		}
	}

	public void GoToTargetPosition()
	{
		goToTargetPosition = true;
	}

	public Transform otherTarget;
	Vector2 previousMousePosition;
	public float scale3d = 6f;
	float timeNotMoving;
}
