/*
 * Drives the aiming crosshair. With a mouse it follows the pointer projected onto the z = 0 plane;
 * with a gamepad it sits 5 units from the player's fire point along a smoothed aim direction.
 * Awake registers it with the player and finds the four recoil parts for the chosen style, which
 * setSpread then moves apart. UpdateAmmoBar, updateReloading and reloadingGraphic drive the ammo
 * bar and reload visuals, and OnValidate applies colors and style visibility in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class Crosshair : MonoBehaviour
{
	/// <summary>
	/// Moved by setSpread; Awake and OnValidate overwrite these with the children that match
	/// crosshairType.
	/// </summary>
	public Transform partA;
	public Transform partB;
	public Transform partC;
	public Transform partD;

	public GameObject crosshairBase; 
	public GameObject reloadGraphic;
	private Image ammoBar;
	private Text ammoText;

	public PlatformerCharacter2D player;

	public Color crosshairColor = Color.white;
	public float recoilAlpha = 0.5f;
	public Color ammoBarColor = Color.yellow;

	/// <summary>
	/// Smoothed pad aim direction, kept across frames; padInput holds only this frame's raw stick
	/// reading.
	/// </summary>
	private Vector2 lastPadInput = new Vector2();
	public Vector2 padInput = new Vector2();
	public enum CrosshairType
	{
		Crosshair_01,
		Crosshair_02,
		Crosshair_03
	}

	public CrosshairType crosshairType;
	private Animator warningAnimator;

	public bool UsesPad
	{
		get { return GameOptions.FindInstance().isUsingPad; }
	}

	public Vector2 LastPadInput
	{
		get { return lastPadInput; }
	}

	private Transform firePoint;

	void Awake()
	{
		// Survives scene loads, and the player gets a reference back to it.
		DontDestroyOnLoad(this.gameObject);
		player.crosshair = this;

		ammoBar = transform.FindChild("UICanvas").FindChild("AmmoBar").GetComponent<Image>();

		// Crosshair_01 uses the a-suffixed recoil children; 02 and 03 both use the b set.
		partA = CommonTools.FindInHierarchy(this.transform, crosshairType == CrosshairType.Crosshair_01 ? "Croshair_Recoil_01a" : "Croshair_Recoil_01b");
		partB = CommonTools.FindInHierarchy(this.transform, crosshairType == CrosshairType.Crosshair_01 ? "Croshair_Recoil_02a" : "Croshair_Recoil_02b");
		partC = CommonTools.FindInHierarchy(this.transform, crosshairType == CrosshairType.Crosshair_01 ? "Croshair_Recoil_03a" : "Croshair_Recoil_03b");
		partD = CommonTools.FindInHierarchy(this.transform, crosshairType == CrosshairType.Crosshair_01 ? "Croshair_Recoil_04a" : "Croshair_Recoil_04b");

		warningAnimator = transform.FindChild("Crosshair_AmmoBar_Warning").GetComponent<Animator>();

		FindFirePoint();
	}
	
	private void FindFirePoint()
	{
		firePoint = CommonTools.FindInHierarchy(player.transform, "FirePoint");
	}
	

	void LateUpdate()
	{
		// A disabled player parks the crosshair off screen at (-1000, -1000); a player who is not
		// in control leaves it where it was.
		if (!player.enabled)
		{
			transform.position = new Vector3(-1000, -1000, 0);
			return;
		}

		if (!player.isInControl)
		{
			return;
		}

		if (!(GameOptions.FindInstance().isUsingPad))
		{
			transform.position = GetWorldPositionOnPlane(Input.mousePosition, 0);
		}
		

		padInput = new Vector2(Input.GetAxis("AimX"), Input.GetAxis("AimY"));
		// With the stick near rest, moving against the remembered aim mirrors it horizontally, so
		// pad aim turns with the walking direction.
		if (UsesPad && padInput.magnitude < 0.3f && player.movementInput * lastPadInput.x < 0)
		{
			lastPadInput.x *= -1;
		}

		if (padInput.magnitude > 0.9f)
		{
			// A nearly vertical stick (|y| > 0.8, |x| < 0.07) gets x forced to ±0.1 and is
			// renormalized, which keeps it on one side; an x of exactly 0 counts as negative.
			if (Mathf.Abs(padInput.y) > 0.8 && Mathf.Abs(padInput.x) < 0.07f)
			{
				padInput.x = 0.1f * (padInput.x > 0 ? 1 : -1);
				padInput = padInput.normalized;
			}
			
			// Turns the remembered aim toward the stick at 1.3π radians per second. If the two
			// still differ by more than 1, which for unit vectors means more than 60 degrees
			// apart, it snaps straight to the stick.
			lastPadInput =
				Vector3.RotateTowards(lastPadInput, padInput,
					Time.deltaTime * Mathf.PI * 1.3f, 3);

			if ((padInput - lastPadInput).magnitude > 1)
			{
				lastPadInput = padInput;
			}
		

		}
		else if (UsesPad && player.movementInput != 0)
		{

			// With no stick input, walking slowly swings the aim toward the movement direction at
			// 0.3π radians per second.
			lastPadInput = Vector3.RotateTowards(lastPadInput,
				new Vector3(player.movementInput, 0, 0),
				Time.deltaTime * Mathf.PI * 0.3f, 3);
		}

		if (GameOptions.FindInstance().isUsingPad)
		{
			// The fire point lives in the player's hierarchy and is looked up again whenever the
			// reference is gone.
			if (firePoint == null)
			{
				FindFirePoint();
			}
			// Y is negated before the crosshair is placed 5 units from the fire point along the
			// normalized aim.
			transform.position = firePoint.position + new Vector3(LastPadInput.x, -LastPadInput.y, 0).normalized * 5;
		}

	}

	private Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z)
	{
		// Intersects the camera ray through the screen point with the plane at the given z and
		// returns the world point there.
		Ray ray = Camera.main.ScreenPointToRay(screenPosition);
		Plane xy = new Plane(Vector3.forward, new Vector3(0, 0, z));
		float distance;
		xy.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}

	/// <summary>
	/// Runs in the editor when values change. Recoil sprites get crosshairColor with recoilAlpha as
	/// alpha, only the set for the current style stays active, and only the base sprite that
	/// matches the style is shown.
	/// </summary>
	public void OnValidate()
	{
		transform.FindChild("UICanvas").FindChild("AmmoBar").GetComponent<Image>().color = ammoBarColor;

		Color recoilColor = crosshairColor;
		recoilColor.a = recoilAlpha;

		transform.FindChild("Croshair_Recoil_01a").GetComponent<SpriteRenderer>().color = recoilColor;
		transform.FindChild("Croshair_Recoil_02a").GetComponent<SpriteRenderer>().color = recoilColor;
		transform.FindChild("Croshair_Recoil_03a").GetComponent<SpriteRenderer>().color = recoilColor;
		transform.FindChild("Croshair_Recoil_04a").GetComponent<SpriteRenderer>().color = recoilColor;

		transform.FindChild("Croshair_Recoil_01b").GetComponent<SpriteRenderer>().color = recoilColor;
		transform.FindChild("Croshair_Recoil_02b").GetComponent<SpriteRenderer>().color = recoilColor;
		transform.FindChild("Croshair_Recoil_03b").GetComponent<SpriteRenderer>().color = recoilColor;
		transform.FindChild("Croshair_Recoil_04b").GetComponent<SpriteRenderer>().color = recoilColor;


		transform.FindChild("Croshair_Recoil_01a").GetComponent<SpriteRenderer>().gameObject.SetActive(crosshairType == CrosshairType.Crosshair_01);
		transform.FindChild("Croshair_Recoil_02a").GetComponent<SpriteRenderer>().gameObject.SetActive(crosshairType == CrosshairType.Crosshair_01);
		transform.FindChild("Croshair_Recoil_03a").GetComponent<SpriteRenderer>().gameObject.SetActive(crosshairType == CrosshairType.Crosshair_01);
		transform.FindChild("Croshair_Recoil_04a").GetComponent<SpriteRenderer>().gameObject.SetActive(crosshairType == CrosshairType.Crosshair_01);

		transform.FindChild("Croshair_Recoil_01b").GetComponent<SpriteRenderer>().gameObject.SetActive(crosshairType != CrosshairType.Crosshair_01);
		transform.FindChild("Croshair_Recoil_02b").GetComponent<SpriteRenderer>().gameObject.SetActive(crosshairType != CrosshairType.Crosshair_01);
		transform.FindChild("Croshair_Recoil_03b").GetComponent<SpriteRenderer>().gameObject.SetActive(crosshairType != CrosshairType.Crosshair_01);
		transform.FindChild("Croshair_Recoil_04b").GetComponent<SpriteRenderer>().gameObject.SetActive(crosshairType != CrosshairType.Crosshair_01);

		partA = CommonTools.FindInHierarchy(this.transform, crosshairType == CrosshairType.Crosshair_01 ? "Croshair_Recoil_01a" : "Croshair_Recoil_01b");
		partB = CommonTools.FindInHierarchy(this.transform, crosshairType == CrosshairType.Crosshair_01 ? "Croshair_Recoil_02a" : "Croshair_Recoil_02b");
		partC = CommonTools.FindInHierarchy(this.transform, crosshairType == CrosshairType.Crosshair_01 ? "Croshair_Recoil_03a" : "Croshair_Recoil_03b");
		partD = CommonTools.FindInHierarchy(this.transform, crosshairType == CrosshairType.Crosshair_01 ? "Croshair_Recoil_04a" : "Croshair_Recoil_04b");


		CommonTools.FindInHierarchy(this.transform, "Crosshair_Base_01").GetComponent<SpriteRenderer>().color = crosshairColor;
		CommonTools.FindInHierarchy(this.transform, "Crosshair_Base_02").GetComponent<SpriteRenderer>().color = crosshairColor;
		CommonTools.FindInHierarchy(this.transform, "Crosshair_Base_03").GetComponent<SpriteRenderer>().color = crosshairColor;

		CommonTools.FindInHierarchy(this.transform, "Crosshair_Base_01").gameObject.SetActive(crosshairType == CrosshairType.Crosshair_01);
		CommonTools.FindInHierarchy(this.transform, "Crosshair_Base_02").gameObject.SetActive(crosshairType == CrosshairType.Crosshair_02);
		CommonTools.FindInHierarchy(this.transform, "Crosshair_Base_03").gameObject.SetActive(crosshairType == CrosshairType.Crosshair_03);
	}

	public void setSpread(float spread)
	{
		// Crosshair_01 puts the parts on the diagonals at 0.5 + spread, so spread 0.3 gives
		// corners at (±0.8, ±0.8); the other styles place them on the axes at 1.2 + spread.
		if (crosshairType == CrosshairType.Crosshair_01)
		{
			spread = 0.5f + spread * 1;
			partA.localPosition = new Vector3(spread, spread, 0);
			partB.localPosition = new Vector3(-spread, spread, 0);
			partC.localPosition = new Vector3(-spread, -spread, 0);
			partD.localPosition = new Vector3(spread, -spread, 0);

		}
		else
		{
			spread = 1.2f + spread * 1;
			partA.localPosition = new Vector3(-spread, 0, 0);
			partB.localPosition = new Vector3(spread, 0, 0);
			partC.localPosition = new Vector3(0, spread, 0);
			partD.localPosition = new Vector3(0, -spread, 0);
		}

	}

	public void UpdateAmmoBar(int ammo, int ammoMax)
	{
		// Below 30 percent the bar turns red and the warning shows: with ammoMax 30, ammo 8 is red
		// (8 < 9) while 9 is normal.
		ammoBar.fillAmount = (float)ammo / ammoMax;

		if (ammo < 0.3 *ammoMax)
		{
			warningAnimator.gameObject.SetActive(true);
			ammoBar.color = Color.red;
		}
		else
		{
			warningAnimator.gameObject.SetActive(false);
			ammoBar.color = ammoBarColor;
		}

	}

	public void updateReloading(float progress)
	{
		// Progress is used directly as the fill amount, so it is expected in 0..1.
		ammoBar.fillAmount = (float)progress;
		ammoBar.color = Color.red;
		warningAnimator.gameObject.SetActive(false);
	}


	public void activeReloadingTxt(bool active)
	{
	}


	/// <summary>
	/// Hides the whole crosshair and shows the reload graphic while active, and reverses this when
	/// not.
	/// </summary>
	public void reloadingGraphic(bool active)
	{
		crosshairBase.SetActive(!active);
		partA.gameObject.SetActive(!active);
		partB.gameObject.SetActive(!active);
		partC.gameObject.SetActive(!active);
		partD.gameObject.SetActive(!active);
		reloadGraphic.gameObject.SetActive (active);
	}
}
