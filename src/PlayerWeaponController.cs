/*
 * Drives the player's gun each frame. `Update` reads Fire1 and Reload input, runs the spin-up
 * timer before shots, advances reloading, grows and shrinks spread and upward deflection, and
 * feeds the crosshair's ammo, reload and spread displays. `Shoot` aims at a random point around
 * `firePoint_02` within the current spread and hands the direction to the `Firearm`. `LateUpdate`
 * plays the gun's shot animation when the firearm reports a shot. `LevelStart` must run before
 * `Update`, because `Initialize` fills the references that `Update` reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerWeaponController : MonoBehaviour {

    public List<GameObject> ammoPrefabsList;
    public List<Color> ammoModifierColors;

    public float cameraShaking = 0.1f;

	// Use this for initialization
	public void LevelStart () {
        // `Initialize` runs once per component, so repeated level starts do not apply its world-1
        // damage boost again.
        if (!hasBeenInitialized)
        {
            Initialize();
        }
        // Only scenes whose name contains "Room" keep the component enabled; a disabled component
        // gets no `Update` or `LateUpdate`, so no shooting happens elsewhere.
        if (!Application.loadedLevelName.Contains("Room"))
        {
            this.enabled = false;
        }
        else
        {
            this.enabled = true;
        }
        if (gameData)
        {
            firearm.actualReloadTime = -1;
            firearm.Reload();
        }
	}

    void Awake()
    {
        // Disabling the component here keeps `Update` from running outside "Room" scenes before
        // `LevelStart` is called.
        if (!Application.loadedLevelName.Contains("Room"))
        {
            this.enabled = false;
        }
    }


    public Transform firePoint;
    [HideInInspector]
    public Transform firePoint_02;
    [HideInInspector]
    public Transform spreadPoint;
    Transform shellPoint;
    [HideInInspector]
    public Transform cameraPoint;
    PlatformerCharacter2D shooter;
    Animator playerMouthAnimator;
    public Transform laserSightEnd;
    CameraShake cameraShake;
    bool isInvertGravity;
    private bool isInControl;
    PlatformerCharacter2D character;
    [HideInInspector]
    public bool isShooting;
    private Crosshair crosshair;
    Transform reloadBar_01;

    Transform reloadBar_02;

    public SoundTrigger soundReload;
    public SoundTrigger soundEmptyClip;
    private GameData gameData;
    public Firearm firearm;
    public Animator firearmAnimator;
	private bool blockshooting;
	[HideInInspector]
	public bool tutorialBlockShooting;
	public Animator headAnimator;
    private bool hasBeenInitialized;

	void Initialize()
	{
        hasBeenInitialized = true;
        cameraShake = GameObject.FindWithTag("MainCamera").GetComponent<CameraShake>();
        shooter = GameObject.FindGameObjectWithTag("Player").GetComponent<PlatformerCharacter2D>();
		// `shooter` is found just above because `AssignNewWeapon` calls
		// `shooter.ApplyCustomization`.
		AssignNewWeapon (firearm);
        if (firePoint == null) Debug.Log("No FirePoint");
        reloadBar_01 = transform.FindChild("ReloadBar_01");
        reloadBar_02 = transform.FindChild("ReloadBar_02");
        character = GameObject.FindWithTag("Player").GetComponent<PlatformerCharacter2D>();
        crosshair = GameData.FindInstance().sessionData.player.crosshair;
        crosshair.UpdateAmmoBar(firearm.actualClipSize, firearm.gunClipSize);
        gameData = GameData.FindInstance();
        if (World.FindInstance().worldIndex == 1) {
            // The int cast truncates: damage 13 becomes (int)20.8 = 20, and 25 becomes 40.
            firearm.SetDamage((int)(firearm.GetDamage()*1.6f));
        }
	}

    public void AssignNewWeapon(Firearm newWeapon)
    {
        // The weapon's child transforms are found by name; `Shoot` needs "FirePoint",
        // "FirePoint_02" and "SpreadPoint" under each assigned weapon.
        firePoint = CommonTools.FindInHierarchy(newWeapon.transform, "FirePoint");
        firePoint_02 = CommonTools.FindInHierarchy(newWeapon.transform, "FirePoint_02");
        shellPoint = CommonTools.FindInHierarchy(newWeapon.transform, "ShellPoint");
        spreadPoint = CommonTools.FindInHierarchy(newWeapon.transform, "SpreadPoint");
        cameraPoint = CommonTools.FindInHierarchy(newWeapon.transform, "CameraPoint");
		this.shooter.ApplyCustomization ();
        firearm = newWeapon;
        firearmAnimator = firearm.GetComponentInChildren<Animator>();
        firearm.soundReload = soundReload;
    }

    // Update is called once per frame
    void Update() {
        // A destroyed Unity object converts to false, so a replaced crosshair is fetched again
        // from the player.
        if (!(bool)crosshair)
        {
            crosshair = GameData.FindInstance().sessionData.player.crosshair;
        }
        crosshair.UpdateAmmoBar(firearm.actualClipSize, firearm.GetFinalClipSize());

		// Without control, only the ammo bar is refreshed; reload progress, firing and spread all
		// pause.
		if (!character.isInControl) {
			return;
		}

        crosshair.reloadingGraphic(firearm.isReloading);
        if (firearm.isReloading)
        {
            float reloadFraction = firearm.Reload();
            // The bar's x scale shrinks from 3 toward 0 as the fraction rises: a fraction of 0.25
            // gives 2.25.
            reloadBar_02.transform.localScale = new Vector3(3.0f * (1.0f - reloadFraction), 3.0f, 3.0f);
            if (!firearm.isReloading)
            {
                crosshair.UpdateAmmoBar(firearm.actualClipSize, firearm.GetFinalClipSize());
            }
            else {
                crosshair.updateReloading(reloadFraction);
            }
        }
		headAnimator.SetBool ("Shooting", false);
        // A fresh press always counts. A held axis above 0.5 counts only while `blockshooting` is
        // false; non-rapidfire guns set that flag, so holding the trigger fires once until it is
        // released.
        if ((Input.GetButtonDown("Fire1") || (Input.GetAxisRaw("Fire1")>0.5f && !blockshooting)) && !tutorialBlockShooting) {
				// `actualAccelerationTime` is a spin-up countdown, and `Shoot` is called only once
				// it reaches 0. After that it stays at 0, so each later held frame calls `Shoot`.
				firearm.actualAccelerationTime -= Time.deltaTime;

				// Accelerating?
				if (firearm.actualAccelerationTime <= 0) {
					Shoot ();
					firearm.actualAccelerationTime = 0;
					firearm.isAccelerating = false;
				} else {
					firearm.isAccelerating = true;
				}

				if (!firearm.rapidfire) {
					blockshooting = true;
					// Non-rapidfire guns add a whole `SpreadUp` per trigger pull, while continuous
					// fire adds `SpreadUp` per second further down.
					firearm.actualSpread += firearm.SpreadUp;
				}
				isShooting = true;
        }
        else {
			// If not shooting,ACCELERATE!
			firearm.actualAccelerationTime += 0.8f * Time.deltaTime;
			if (firearm.actualAccelerationTime >= firearm.accelerationTime) {
				firearm.actualAccelerationTime = firearm.accelerationTime;
			}

			// We are not shooting of course...
			firearm.shoot = false;
			isShooting = false;
        }

		if (Input.GetButtonUp("Fire1") || Input.GetAxis("Fire1")<0.5f) {
			blockshooting = false;
		}
		// Reload
        if (Input.GetButton("Reload") && firearm.actualClipSize != firearm.gunClipSize) {
            // The sound plays only when a reload begins, so holding Reload does not replay it
            // every frame.
            if (!firearm.isReloading)
            { firearm.PlayReloadSound(); }
            firearm.isReloading = true;
        }

		if (isShooting && !firearm.isReloading && !firearm.isAccelerating) {
			firearm.actualSpread += firearm.SpreadUp * Time.deltaTime;
			firearm.upDeflactionAngle += firearm.upDeflactionSpeed*Time.deltaTime;
		} else {
            firearm.actualSpread -= firearm.SpreadDown * Time.deltaTime;
			// Subtracting infinity, then clamping at 0 below, snaps the deflection straight back
			// to 0 on any frame without active fire.
			firearm.upDeflactionAngle -= float.PositiveInfinity;
		}

		firearm.actualSpread = Mathf.Clamp (firearm.actualSpread, 0, firearm.MaxSpread);
		firearm.upDeflactionAngle = Mathf.Clamp (firearm.upDeflactionAngle, 0, firearm.maxUpDeflaction);
        crosshair.setSpread(firearm.actualSpread);
    }

    void LateUpdate() {

        if (firearm.didFireLastFrame) {
            firearmAnimator.SetTrigger("Shoot");
        }

    }

    void Shoot() {

        if (firearm.isReloading) {
            return;
        }

        // With an empty clip, a trigger pull plays the empty-clip sound and clears `isShooting`,
        // so spread stops growing.
        if (firearm.actualClipSize <= 0) {
            isShooting = false;
            soundEmptyClip.Play(transform, true);
            return;
        }
		headAnimator.SetBool ("Shooting", true);
        // Calculate spread
        spreadPoint.position = new Vector3(
            firePoint_02.position.x + Random.Range(-firearm.actualSpread, firearm.actualSpread),
            firePoint_02.position.y + Random.Range(-firearm.actualSpread, firearm.actualSpread),
            firePoint_02.position.z);

        // Calculate shooting direction
        firearm.shootingDirection = spreadPoint.position - firePoint.position;
        (firearm).shoot = true;

        // Camera shake
        if (cameraShaking != 0)
        {
            // `cameraShaking` drives this shake; `Effect` then adds a second one using the
            // firearm's own `cameraShake` value.
            cameraShake.gameObject.SendMessage("DoShake", cameraShaking);
        }
        // Gui Effect
        Effect(spreadPoint.position - firePoint.position);
    }

    void Effect(Vector3 direction) {

        // if Gravitation is inverted shells are called in the opposit way
        Quaternion rotationFixer = spreadPoint.rotation;
        if (isInvertGravity) {
            rotationFixer = new Quaternion(rotationFixer.x, rotationFixer.y, -rotationFixer.z, rotationFixer.w);
        }

        // Weapon Knock Back
        shooter.GetComponent<PlatformerCharacter2D>().doWeaponKnockback = true;

        // Camera shake
		cameraShake.DoShake(firearm.cameraShake);

        // Gui Effect
        if (firearm.weaponType != WeaponType.Bazooka) {
            GameMaster.gm.inGameUi.GuiShake(firearm.guiShake);
        }
    }

    //returns the mouse world position on a plane given by Z value
    public Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z) {
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        Plane xy = new Plane(Vector3.forward, new Vector3(0, 0, z));
        float distance;
        // If the ray runs parallel to the plane, `Raycast` returns false with a distance of 0, so
        // the ray's origin is returned.
        xy.Raycast(ray, out distance);
        return ray.GetPoint(distance);
    }

    /// <summary>
    /// If we're out of ammo, we'll want to get back our 100% accuracy.
    /// </summary>
    public void zeroSpread() {
        firearm.actualSpread = 0;
    }

    public void fullAmmo() {
        firearm.isReloading = false;
        firearm.actualClipSize = firearm.gunClipSize;
        // The displayed maximum is the clip size raised by modifier 34 as a percentage and
        // truncated, while the clip itself is filled only to `gunClipSize`.
        crosshair.UpdateAmmoBar(firearm.actualClipSize, firearm.gunClipSize + (int)(firearm.gunClipSize*0.01f*GameData.FindInstance().sessionData.inventory.modifiers[34]));
        // Alpha 0 hides both reload bars.
        reloadBar_01.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);
        reloadBar_02.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);
    }

    public void PlayReloadSound()
    {
        soundReload.Play(transform, true);
    }
}
