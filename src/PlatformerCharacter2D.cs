/*
 * Drives a 2D player character that persists across scenes. Each physics step finds the ground
 * with three overlap circles and handles one-way platforms, landings, dash movement and the stomp
 * timer; each frame handles facing toward the crosshair, gravity, collider shape, the ground
 * shadow and timed modifier effects. Input reaches the body through ProcessInput, enemy contact
 * through OnTriggerEnter2D, and hits through DamagePlayer, which applies armor and percentage
 * cuts, wears inventory armor and passes death or resurrection to CheckIfIsDead. Initialize must
 * run before ResetPlayer and the per-frame methods, because it fills every child, component and
 * manager reference they use. Loadout is rebuilt from saved customization: UnlockWeapons grows the
 * firearm and grenade lists, the Reset methods pick entries by saved index, and SetSuperPowers
 * recreates the power components.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlatformerCharacter2D : MonoBehaviour {

	/// <summary>
	/// Base horizontal speed. ProcessInput multiplies it by the move input, crouchSpeed, airSpeed
	/// and bulletTimeModifier; full input with the other factors at 1 gives 10 units per second.
	/// </summary>
	[SerializeField] private float maxSpeed = 10f;
	[SerializeField] private float maxRunSpeed = 20f;
	/// <summary>
	/// Turned into an upward velocity rather than applied as a force: ProcessInput scales it by
	/// 1.05, the fixed time step, bulletTimeModifier and TimeManager.LegacyForceMultiplier, then
	/// divides it by the rigidbody mass.
	/// </summary>
	[SerializeField] private float jumpForce = 400f;
	[Range(0f, 1f)]
	[SerializeField]private float crouchSpeed = .36f;
	[Range(0f, 2f)]
	[SerializeField]private float airSpeed = 1f;
	/// <summary>
	/// Changed only through Flip, which also mirrors the graphics. It also sets the sign of weapon
	/// knockback and the side of GetCollectionPoint.
	/// </summary>
	public bool facingRight = false;
	/// <summary>
	/// When true, horizontal input keeps setting velocity while the player is airborne; otherwise
	/// velocity is only steered while isOnGround is true.
	/// </summary>
	[SerializeField]private bool airControl = false;
	/// <summary>
	/// Layers that count as solid for the ground overlap circles, the ceiling check under a crouch
	/// and the shadow raycast.
	/// </summary>
	[SerializeField]private LayerMask whatIsGround;
	/// <summary>
	/// Base number of jumps before landing. ProcessInput adds the inventory modifier at index 17 to
	/// it.
	/// </summary>
	[SerializeField] private int jumpCount = 1;
	/// <summary>
	/// Set in FixedUpdate only while a ground circle overlaps and the body is not moving up.
	/// AlignWithGround also forces it to true.
	/// </summary>
	public bool isOnGround;
	/// <summary>
	/// True when a downward ray from a ground check point hits a one-way platform with no layer-0
	/// collider within 0.5 units. CheckGround recomputes it only while not rising.
	/// </summary>
	public bool isOnOneWayCollision;
	/// <summary>
	/// Filled in Initialize in a fixed order; CheckStopAtOneWayPlatform casts from the first entry
	/// only.
	/// </summary>
	private List<Transform> groundCheckPoints = new List<Transform>();
	private float groundedRadius = .2f;
	private Transform ceilingCheck;
	private float ceilingRadius = .01f;
	private Animator anim;
	/// <summary>
	/// Jumps used since the last landing. It returns to 0 on the ground while jump is not held,
	/// becomes 1 after 0.15 s of falling, and is set to 1 by bounce colliders.
	/// </summary>
	public int jumpCountNow;
	public bool isDashing;
	/// <summary>
	/// Horizontal speed held for the whole dash; DashPlayer overwrites velocity with it every step
	/// and zeroes the vertical part.
	/// </summary>
	public float dashSpeed = 30f;
	/// <summary>
	/// Base dash length in seconds, stretched by ResetDashTime with the inventory modifier at index
	/// 65.
	/// </summary>
	public float dashTime = .1f;
	public float dashPauseTime = .5f;
	/// <summary>
	/// Requested direction, +1 or -1. StartDash copies it into dashDirectionNow, so changing it
	/// mid-dash does not turn the running dash.
	/// </summary>
	public int dashDirection = 1;
	/// <summary>
	/// Counts dashes started since the last landing or bounce: StartDash increments it and landing,
	/// StopDash on the ground and enemy bounces set it back to 0.
	/// </summary>
	public int isDashingAllowed = 0;
	/// <summary>
	/// Seconds of dash left. DashPlayer subtracts the fixed step and ends the dash once it reaches
	/// zero or below.
	/// </summary>
	private float dashTimeLeft = 0f;
	public int dashDirectionNow;
	[HideInInspector]public Animator dashAnimator;
	/// <summary>
	/// Gravity scale read from the rigidbody in Initialize. Update rebuilds the live gravity from
	/// it every frame, so changing the rigidbody's gravity directly is undone one frame later.
	/// </summary>
	public float originalGravityScale;
	public ParticleSystem multipleJumpParticleSystem;
	/// <summary>
	/// While false, ProcessInput leaves horizontal velocity alone; loseHorizontalControl turns it
	/// off for a set time.
	/// </summary>
	public bool horizontalControl = true;
	private PlatformerCharacter2D playerData;
	/// <summary>
	/// Slot 0 is the starting firearm. UnlockWeapons appends slot 1 for UnlockShotgun, slot 2 for
	/// UnlockSniperRifle and slot 3 for UnlockBazooka.
	/// </summary>
	public GameObject[] defaultFirearm;
	/// <summary>
	/// Starts with only defaultFirearm[0]; UnlockWeapons appends in order, and ResetDefaultWeapon
	/// picks an entry by the saved Weapon customizable value.
	/// </summary>
	public List<GameObject> unlockedFirearms;
	[HideInInspector]public GameObject defaultWeapon;
	/// <summary>
	/// Slot 0 is the starting grenade; UnlockWeapons appends slot 1 when UnlockIncendiaryGranade is
	/// set.
	/// </summary>
	public GameObject[] defaultGrenades;
	[HideInInspector]public List<GameObject> unlockedGranades;
	private PlayerWeaponController playerWeaponController;
	private BoxCollider2D thisCollider;
	public Rigidbody2D thisRigidbody;
	/// <summary>
	/// Collider offset and size saved in Initialize. UpdateCollider rebuilds the crouch and dash
	/// shapes from these each frame.
	/// </summary>
	private Vector2 initColliderOffset;
	private Vector2 initColliderSize;
	/// <summary>
	/// Initial local position of the center point; Update halves it while crouching, which lowers
	/// whatever aims or casts from playerCenter.
	/// </summary>
	private Vector3 centerPointPosition;
	/// <summary>
	/// Damage blocked since the last armor wear. ProcessArmorDamage turns each full threshold of it
	/// into one point of ArmorDamage on an item.
	/// </summary>
	private int armorDamageCounter;
	private TimeManager timeManager;
	/// <summary>
	/// Bit mask with only the CollisionOneWay layer set, built in Initialize.
	/// </summary>
	private int oneWayMask;
	private Transform dashAdd;
	private Animator stompAnimator;
	private bool isCrouching;
	private Transform stompAdd;
	/// <summary>
	/// While true, Update calls StompPlayer each frame, which keeps velocity straight down until
	/// ground or the timer ends it.
	/// </summary>
	public bool isStomping;
	/// <summary>
	/// Downward speed that StartStomp writes into velocity, replacing any horizontal motion.
	/// </summary>
	public float stompSpeed = 50f;
	/// <summary>
	/// Number of debris bodies StompDebris spawns when a stomp lands.
	/// </summary>
	public int stompDebrisCount = 10;
	public ParticleSystem fxStompLand;
	public Rigidbody2D stompDebris;
	public string actualColor = "White";
	/// <summary>
	/// Counts down every frame and goes below zero. DamagePlayer refuses hits while it is above
	/// 0.05 and adds 0.05 for each hit it accepts.
	/// </summary>
	[HideInInspector]public float invulnerabilityTime;
	private Transform playerShadow;
	private ComboSystem comboSystem;
	[HideInInspector]public CameraShake cameraShake;
	public bool isDead;
	[HideInInspector]public bool stopAtOneWayPlatform;
	/// <summary>
	/// Counted down in FixedUpdate only while stomping; at zero or below the stomp is stopped.
	/// </summary>
	[HideInInspector]public float stompTimeLeft = 2f;
	public ParticleSystem fxPlayerDead;
	public ParticleSystem fxPlayerMove;
	public ParticleSystem fxPlayerLand;
	public ParticleSystem fxGroundDash;
	public ParticleSystem resurrectionParticleSystem;
	public ParticleSystem teleportParticleSystem;
	private List<Color> allSpritesColors = new List<Color>();
	public bool isInControl = true;
	/// <summary>
	/// Sideways push from the last hit, with its vertical part cut to a fifth. ProcessInput fades
	/// it out over 0.25 s.
	/// </summary>
	private Vector2 externalHitVelocity;
	/// <summary>
	/// Seconds since the last accepted hit; ProcessInput uses it to fade externalHitVelocity.
	/// </summary>
	private float timeSinceWasHit;
	private Platformer2DUserControl userControl;
	[HideInInspector]public Crosshair crosshair;
	public Transform playerCenter;
	[HideInInspector]public Transform playerTop;
	[HideInInspector]public Transform playerBottom;
	public SoundTrigger soundDie;
	public SoundTrigger soundHit;
	public SoundTrigger soundFootsteps;
	public SoundTrigger soundDash;
	public SoundTrigger soundLand;
	public SoundTrigger soundLandStomp;
	public SoundTrigger soundJump;
	public SoundTrigger soundGrenadeThrow;
	public SoundTrigger soundNewCharge;
	public SoundTrigger soundNewGrenade;
	public SoundTrigger soundCantUse;
	/// <summary>
	/// Last move value given to ProcessInput; FixedUpdate reads it to choose the landing trigger
	/// and to time footsteps.
	/// </summary>
	[HideInInspector] public float movementInput;
	[HideInInspector] public bool jumpInput;
	/// <summary>
	/// Set to 0.2 when dropping through a platform and reduced on each ProcessInput call. While it
	/// is positive, Player and CollisionOneWay layers ignore each other and jumping is refused.
	/// </summary>
	private float oneWayPlatformFallingTime;
	/// <summary>
	/// Seconds airborne; FixedUpdate adds the fixed step and zeroes it on the ground, so it reads 0
	/// while standing.
	/// </summary>
	[HideInInspector] public float timeWasNotOnGround;
	/// <summary>
	/// Time since the last footstep sound; steps repeat at most every 0.3 s.
	/// </summary>
	private float timeToNextFootstepSound;
	private SessionData sessionData;
	private GuiCamera guiCamera;
	public Transform hitNumber;
	public Transform armorHitNumber;
	public Transform hitNumberPoint;
	private Transform lastHitNumberInstance;
	public Transform potionPickupText;
	public Transform grenadePickupText;
	public Transform grenadeFullText;
	public List<Color> skinColors;
	public List<Color> hairColors;
	public List<SuperPower> superPowers;
	public List<GameObject> basicSuperPowersPrefabs;
	public List<Sprite> superPowerIcons;
	public bool isInvulnerable;
	public Animator headAnimator;
	/// <summary>
	/// Ink gathered during the current streak, not yet added to GameData.ink.
	/// </summary>
	private int recentlyConsumedInk;
	private float timeSinceLastInkConsumed;
	/// <summary>
	/// Text child of the on-screen widget for the current streak; null until ConsumeInk creates
	/// one.
	/// </summary>
	private Transform recentlyConsumedInkInfo;
	private Animator recentlyConsumedInkAnimator;
	/// <summary>
	/// Position at the end of the previous physics step; FixedUpdate compares against it to hide
	/// the dash trail when a dash is blocked.
	/// </summary>
	public Vector3 previousPosition;
	private bool hasBeenInitialized;
	/// <summary>
	/// One-shot request: CheckAlignWithGround clears it and snaps the player to the ground on the
	/// next Update.
	/// </summary>
	[HideInInspector] public bool alignWithGround;
	[HideInInspector] public bool isKickingBarrel;
	[HideInInspector] public bool isNearPackage;
	[HideInInspector] public bool isNearBarrel;
	/// <summary>
	/// Damage info of the fatal hit, stored by CheckIfIsDead. On boss levels its source is replaced
	/// by the chosen boss.
	/// </summary>
	[HideInInspector] public DamageInfo killer;
	/// <summary>
	/// NumElements shares the value 6 with Granades, so changeSuperPower wraps at 6 and cycles only
	/// IceBlast to AutoDrone. AddPower indexes basicSuperPowersPrefabs by these values, so that
	/// list must follow this order.
	/// </summary>
	public enum Powers
	{
		None,
		IceBlast,
		OverCharge,
		BulletTime,
		AutoTurret,
		AutoDrone,
		Granades,
		NumElements = 6
	}
	public Camera RenderTextureCamera;
	/// <summary>
	/// Countdown that runs while the inventory modifier at index 91 is positive. A hit resets it to
	/// the value at index 92, and while it is positive the index-91 percentage cuts later damage.
	/// </summary>
	private float damageTimeReduction;
	/// <summary>
	/// Primary power; ResetSuperPower loads it from saved customization and uses IceBlast in place
	/// of None.
	/// </summary>
	public Powers power;
	/// <summary>
	/// Second power; Initialize sets it to Granades before the first SetSuperPowers.
	/// </summary>
	public Powers power2;
	public SuperPowerShield superPowerShield;
	public bool isUsingRope;
	public Transform cloudTextTransform;
	/// <summary>
	/// Accumulates frame time while the inventory modifier at index 75 is positive; Update drains
	/// health from it.
	/// </summary>
	public float loseHealthFromModifierTimer;
	/// <summary>
	/// Shield charges; each one absorbs a whole hit in DamagePlayer before any damage math.
	/// </summary>
	[HideInInspector]public int comboShieldCounter;
	/// <summary>
	/// Refilled from player parameter 12 on every ResetPlayer.
	/// </summary>
	[HideInInspector]public int teleportUsagesCounter;
	public ParticleSystem nextShieldChargeParticles;
	private GameObject recentlyConsumedInkInfoPrefab;
	public GameObject bloodOnFace;
	[HideInInspector]public List<GameObject> savedInventoryItems;
	private GameObject savedWeapon;
	private GameObject savedGrenades;
	/// <summary>
	/// When true, ResetPlayer stores inactive copies of the current firearm and grenade before
	/// replacing them.
	/// </summary>
	[HideInInspector]public bool saveItem;
	[HideInInspector]public bool playerHitOnBossLevel;
	[HideInInspector]public bool doWeaponKnockback;
	private int previouslyLoadedWorld;
	[HideInInspector]public bool tutorialBlockStomping;
	[HideInInspector]public bool tutorialBlockDashing;
	/// <summary>
	/// Ten default sprites captured once; SetItemsToDefaults reads them by the same indices
	/// GetDefaultPlayerItems adds them in.
	/// </summary>
	public List<Sprite> playerDefaultsItems = new List<Sprite>();
	/// <summary>
	/// Text keys filled by Initialize and passed to DisplayPlayerComment when the player dies.
	/// </summary>
	private List<string> deadCommentsList = new List<string>();
	/// <summary>
	/// Scales run, jump, dash and bounce speeds, and gravity by its square. With velocities times m
	/// and gravity times m squared, a jump traces the same arc m times as fast; at 0.5 gravity
	/// drops to a quarter.
	/// </summary>
	public float bulletTimeModifier = 1f;
	/// <summary>
	/// Animator on the Graphics child, set by Initialize; null until then.
	/// </summary>
	public Animator Animator
	{
		get {return anim;}
	}
	/// <summary>
	/// Keeps the player alive across scene loads and records the default sprites before any
	/// customization changes them.
	/// </summary>
	void Awake()
	{
		DontDestroyOnLoad(this.gameObject);
		GetDefaultPlayerItems();
		RenderTextureCamera = CommonTools.FindInHierarchy(this.transform, "RenderTextureCamera").GetComponent<Camera>();
	}
	// Use this for initialization
	void Start()
	{
		// ResetPlayer uses the references filled by Initialize (overlay renderers, dash and stomp
		// animators, weapon controller), so Initialize must already have run.
		ResetPlayer();
	}
	/// <summary>
	/// Called when a level starts. It runs Initialize once, then enables play in scenes whose name
	/// contains "Room" and freezes the player anywhere else.
	/// </summary>
	public void LevelStart()
	{
		if (!hasBeenInitialized)
		{
			Initialize();
		}
		if (!Application.loadedLevelName.Contains("Room"))
		{
			// A disabled component gets no Update, FixedUpdate or LateUpdate calls, so outside
			// rooms the player stays still and ignores the crosshair.
			enabled = false;
			GetComponent<Rigidbody2D>().gravityScale = 0f;
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			// Leaves the player facing left, because Flip only runs when facing right.
			if (facingRight)
			{
				Flip();
			}
			anim.SetBool("Dead", false);
			anim.SetBool("Move", false);
			anim.SetBool("MoveBack", false);
			anim.SetBool("Jump", false);
			anim.SetBool("Fall", false);
			// Land is a trigger, not a bool, so it snaps the animator out of any airborne state
			// the previous scene left running.
			anim.SetTrigger("Land");
			anim.SetBool("Crouch", false);
			headAnimator.SetBool("Shooting", false);
			GameData.FindInstance().sessionData.player.GetComponentInChildren<HeadRotation>().transform.rotation = Quaternion.identity;
		}
		else
		{
			enabled = true;
			GetComponent<Rigidbody2D>().gravityScale = originalGravityScale;
			// Reset to unit scale in case another scene changed it.
			transform.localScale = new Vector3(1f, 1f, 1f);
			// Clears particles left over from the previous scene before play resumes.
			fxGroundDash.Clear();
			fxPlayerMove.Clear();
			fxStompLand.Clear();
		}
		// previouslyLoadedWorld starts at 0, so a first world with index 0 keeps the inspector
		// effects and only later world changes swap them.
		if (World.FindInstance().worldIndex != previouslyLoadedWorld)
		{
			StartCoroutine(ReplaceWorldEffects());
		}
		sessionData = GameData.FindInstance().sessionData;
		if (GameMaster.gm.inGameUi)
		{
			GameMaster.gm.inGameUi.healthBar.UpdateHealth(sessionData.playerData.Health, sessionData.playerData.MaxHealth);
		}
		// Stored after the comparison so the next LevelStart compares against this world.
		previouslyLoadedWorld = World.FindInstance().worldIndex;
	}
	// The first room of a world asks for the world's WorldPrefabReference, which loads a frame later.
	IEnumerator ReplaceWorldEffects()
	{
		while (!WorldPrefabReference.GetInstance()) yield return null;
		// The old effect is destroyed before the world's version is created and parented with
		// SetParent(transform, false), which keeps the prefab's local offsets under the player.
		Destroy(fxPlayerMove.gameObject);
		GameObject move = (GameObject)Instantiate(WorldPrefabReference.GetInstance().playerMoveEffectPrefab);
		move.transform.SetParent(transform, false);
		fxPlayerMove = move.GetComponent<ParticleSystem>();
		Destroy(fxGroundDash.gameObject);
		GameObject dash = (GameObject)Instantiate(WorldPrefabReference.GetInstance().playerGroundDashEffectPrefab);
		dash.transform.SetParent(transform, false);
		fxGroundDash = dash.GetComponent<ParticleSystem>();
		// Stores the prefab's rigidbody itself; StompDebris instantiates copies of it.
		stompDebris = WorldPrefabReference.GetInstance().playerStompDebrisEffectPrefab.GetComponent<Rigidbody2D>();
	}
	void LateUpdate()
	{
		// doWeaponKnockback is a one-frame flag; clearing it late in the frame limits the recoil
		// push in ProcessInput to the frame in which it was raised.
		doWeaponKnockback = false;
	}
	/// <summary>
	/// Gives all the variable values as if it was Awake - Called from LevelStart if not done yet
	/// </summary>
	public void Initialize()
	{
		// Set first so LevelStart never runs this twice, since the lists below are appended to.
		hasBeenInitialized = true;
		sessionData = GameData.FindInstance().sessionData;
		// Read before Update starts overwriting gravity, so it holds the inspector value.
		originalGravityScale = gameObject.GetComponent<Rigidbody2D>().gravityScale;
		// Three feet points checked together; a hit under any of them counts as ground.
		groundCheckPoints.Add(transform.Find("GroundCheck_01"));
		groundCheckPoints.Add(transform.Find("GroundCheck_02"));
		groundCheckPoints.Add(transform.Find("GroundCheck_03"));
		ceilingCheck = transform.Find("CeilingCheck");
		playerCenter = transform.Find("Player_CenterPoint");
		playerTop = transform.FindChild("Player_TopPoint");
		playerBottom = transform.FindChild("Player_BottomPoint");
		// Taken from playerCenter before Update starts halving it for crouches.
		centerPointPosition = playerCenter.localPosition;
		fxPlayerDead.Stop();
		fxPlayerMove.Stop();
		// Both loadout lists restart with only the first default; UnlockWeapons appends the rest
		// later.
		unlockedFirearms = new List<GameObject>{defaultFirearm[0]};
		unlockedGranades = new List<GameObject>{defaultGrenades[0]};
		playerWeaponController = GetComponent<PlayerWeaponController>();
		playerData = ((Transform)transform).gameObject.GetComponent<PlatformerCharacter2D>();
		userControl = ((Transform)transform).gameObject.GetComponent<Platformer2DUserControl>();
		anim = ((Transform)transform.FindChild("Graphics")).GetComponent<Animator>();
		timeManager = GameObject.FindGameObjectWithTag ("GM").GetComponent<TimeManager>();
		// One bit shifted to the layer number gives a mask with only that layer.
		oneWayMask = (1 << LayerMask.NameToLayer("CollisionOneWay"));
		dashAdd = transform.FindChild("DashAdd");
		// Dash and stomp overlays start fully transparent; StartDash and StompPlayer raise their
		// alpha to 0.7.
		dashAdd.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
		dashAnimator = ((Transform)transform.FindChild("Dash")).GetComponent<Animator>();
		stompAnimator = ((Transform)transform.FindChild("Stomp")).GetComponent<Animator>();
		stompAdd = transform.FindChild("StompAdd");
		stompAdd.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
		playerShadow = transform.FindChild("Player_Shadow");
		comboSystem = GameObject.FindWithTag("GM").GetComponent<ComboSystem>();
		cameraShake = GameObject.FindWithTag("MainCamera").GetComponent<CameraShake>();
		thisCollider = GetComponent<BoxCollider2D>();
		initColliderOffset = thisCollider.offset;
		initColliderSize = thisCollider.size;
		thisRigidbody = GetComponent<Rigidbody2D>();
		guiCamera = GameMaster.gm.guiCamera;
		ApplyCustomization();
		// Grenades always fill the second power slot, so SetSuperPowers builds the Granades
		// component next to the chosen power.
		power2 = Powers.Granades;
		SetSuperPowers();
		// Template widget found in the in-game UI; ConsumeInk clones it for each ink streak.
		recentlyConsumedInkInfoPrefab = CommonTools.FindInHierarchy(GameMaster.gm.inGameUi.scoreText.transform.parent.parent, "CurrentInk").gameObject;
		deadCommentsList.Add("DeadTxt1");
		deadCommentsList.Add("DeadTxt2");
		deadCommentsList.Add("DeadTxt3");
		deadCommentsList.Add("DeadTxt4");
	}
	void Update()
	{
		if (isInControl)
		{
			// Faces the crosshair. The 0.1-unit band leaves facing unchanged when the crosshair is
			// almost straight above or below.
			Vector3 mouseDir = crosshair.transform.position - transform.position;
			if (mouseDir.x < -0.1f && facingRight)
			{
				Flip();
			}
			if (mouseDir.x > 0.1f && !facingRight)
			{
				Flip();
			}
		}
		if (isStomping)
		{
			StompPlayer();
		}
		if (!isDead)
		{
			RaycastShadow();
		}
		if (isDead)
		{
			playerShadow.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
		}
		// Gravity is off during stomps and dashes so those velocities hold exactly; otherwise it
		// is scaled by the square of bulletTimeModifier.
		thisRigidbody.gravityScale = (isStomping || isDashing) ? 0f : originalGravityScale * bulletTimeModifier * bulletTimeModifier;
		playerCenter.localPosition = isCrouching ? centerPointPosition / 2 : centerPointPosition;
		// Left to go negative; DamagePlayer clamps it to 0 before adding the next 0.05.
		invulnerabilityTime -= Time.deltaTime;
		CheckAlignWithGround();
			// Ground dash particles play only while dashing on the ground and stop as soon as
			// either condition ends.
			if (isOnGround && isDashing)
			{
				if (!fxGroundDash.isPlaying)
				{
				fxGroundDash.Play();
				}
			}
			else
			{
				if (fxGroundDash.isPlaying)
				{
					fxGroundDash.Stop();
				}
			}
		// Shows the blood overlay at 30 percent health or less.
		bloodOnFace.SetActive(sessionData.GetHealthPercent() <= 30);
		timeSinceWasHit += Time.deltaTime;
		CheckStopAtOneWayPlatform();
		UpdateCollider();
		UpdateRecentlyConsumedInk();
		// After 5 s the timer loses 1 and stays above 4, so one second later it passes 5 again.
		// From then on the modifier's value is taken as HP about every second.
		if (GameData.FindInstance().sessionData.inventory.modifiers[75] > 0 && !isDead)
		{
			loseHealthFromModifierTimer += Time.deltaTime;
			if (loseHealthFromModifierTimer > 5f)
			{
				loseHealthFromModifierTimer--;
				GameData.FindInstance().sessionData.ReduceHP((int)GameData.FindInstance().sessionData.inventory.modifiers[75]);
			}
		}
		if (GameData.FindInstance().sessionData.inventory.modifiers[91] > 0)
		{
			// Counts the damage-cut window down; DamagePlayer reopens it after each hit.
			damageTimeReduction -= Time.deltaTime;
		}
	}
	/// <summary>
	/// Consumes the alignWithGround request so the snap happens once per request.
	/// </summary>
	public void CheckAlignWithGround()
	{
		if (alignWithGround)
		{
			alignWithGround = false;
			AlignWithGround();
		}
	}
	/// <summary>
	/// A streak stays open while a combo runs, or for 3.5 s after the last ink with no combo.
	/// Otherwise it is banked, which with nothing gathered just adds 0.
	/// </summary>
	private void UpdateRecentlyConsumedInk()
	{
		timeSinceLastInkConsumed += Time.deltaTime;
		if (recentlyConsumedInk > 0 && (comboSystem.actualCombo > 0 || (comboSystem.actualCombo == 0 && timeSinceLastInkConsumed < 3.5f)))
		{
			if (recentlyConsumedInkInfo)
			{
				recentlyConsumedInkInfo.GetComponent<UnityEngine.UI.Text>().text = "+" + recentlyConsumedInk.ToString();
			}
		}
		else
		{
			ResetRecentlyConsumedInk();
		}
	}
	/// <summary>
	/// Fades the streak widget at half speed and destroys it after 8 s. It adds the total to
	/// GameData.ink and clears the references so the next ConsumeInk opens a new widget.
	/// </summary>
	public void ResetRecentlyConsumedInk()
	{
		if (recentlyConsumedInkInfo)
		{
			recentlyConsumedInkAnimator.SetBool("Visible", false);
			recentlyConsumedInkAnimator.ResetTrigger("Update");
			recentlyConsumedInkAnimator.speed = 0.5f;
			recentlyConsumedInkAnimator.gameObject.AddComponent<ObjectTimeDestroy>();
			recentlyConsumedInkAnimator.gameObject.GetComponent<ObjectTimeDestroy>().lifeTime = 8f;
		}
		GameData.FindInstance().ink += recentlyConsumedInk;
		recentlyConsumedInkInfo = null;
		recentlyConsumedInkAnimator = null;
		recentlyConsumedInk = 0;
	}
	/// <summary>
	/// Runs while stopAtOneWayPlatform is set. The ray starts 1 unit below the first ground check
	/// and looks 100 units down for a one-way platform.
	/// </summary>
	private void CheckStopAtOneWayPlatform()
	{
		if (!stopAtOneWayPlatform)
		{
			return;
		}
		Transform hitPlatform = Physics2D.Raycast(groundCheckPoints[0].position + new Vector3(0f, -1f, 0f), -Vector2.up, 100f, oneWayMask).transform;
		if (hitPlatform != null)
		{
			// Dividing by 1111.5 all but zeroes vertical speed; -20 becomes about -0.018. The flag
			// is then cleared.
			thisRigidbody.velocity = new Vector2(thisRigidbody.velocity.x, thisRigidbody.velocity.y / 1111.5f);
			stopAtOneWayPlatform = false;
		}
		else
		{
			// With no platform below, vertical speed is raised to at least 10 upward; -5 becomes
			// 10, 15 stays 15.
			thisRigidbody.velocity = new Vector2(thisRigidbody.velocity.x, Mathf.Max(10f, thisRigidbody.velocity.y));
		}
	}
	private void UpdateCollider()
	{
		float dashYAdj = -0.5f; //substract 0.5ft of collider height when dashing
		float dashOffsetYAdj = 0.25f; //add 0.25ft to collider position when dashing

		float crouchYAdj = -1f; //substract 1ft of collider height when crouching
		float crouchOffsetYAdj = -0.5f; //subscract 0.5ft of collider position when crouching
		if (isDashing)
		{
			thisCollider.size = initColliderSize + new Vector2(0, dashYAdj);
			thisCollider.offset = initColliderOffset + new Vector2(0, dashOffsetYAdj);
		}
		else if (isCrouching)
		{
			thisCollider.size = initColliderSize + new Vector2(0, crouchYAdj);
			thisCollider.offset = initColliderOffset + new Vector2(0, crouchOffsetYAdj);
		}
		else
		{
			thisCollider.size = initColliderSize;
			thisCollider.offset = initColliderOffset;
		}
	}
	/// <summary>
	/// Puts the shadow where a downward ray hits whatIsGround and shrinks and fades it with height.
	/// At 3 units up the scale is 2 and alpha 0.55; at 9 units up the scale clamps to 1 and alpha
	/// is 0.25.
	/// </summary>
	private void RaycastShadow()
	{
		float offset = 0.1f;
		RaycastHit2D hit = Physics2D.Raycast(transform.position, -Vector2.up, 100f, (int)whatIsGround);
		playerShadow.position = new Vector3(hit.point.x, hit.point.y - offset, 0f);
		float scale = 3f - (Mathf.Abs((transform.position.y - hit.point.y)) / 3f);
		scale = Mathf.Clamp(scale, 1f, 3f);
		playerShadow.transform.localScale = new Vector3(scale, scale, scale);
		float alpha = 0.7f - (Mathf.Abs((transform.position.y - hit.point.y)) / 20f);
		alpha = Mathf.Clamp(alpha, 0.1f, 0.7f);
		playerShadow.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, alpha);
	}
	/// <summary>
	/// Overwrites velocity, removing horizontal motion; Update calls it every frame of a stomp
	/// through StompPlayer.
	/// </summary>
	public void StartStomp()
	{
		GetComponent<Rigidbody2D>().velocity = new Vector2(0f, -stompSpeed);
	}
	/// <summary>
	/// Each frame of a stomp shows the overlay and drives the body down. On touching ground it ends
	/// the stomp, spawns debris and plays landing effects.
	/// </summary>
	public void StompPlayer()
	{
		stompAdd.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0.7f);
		StartStomp();
		stompAnimator.SetBool("Visible", true);
		if (isOnGround)
		{
			StopStompPlayer();
			StompDebris();
			// A copy of the landing effect is spawned at the player; the referenced system is also
			// played where it sits.
			Instantiate(fxStompLand, transform.position, transform.rotation);
			fxStompLand.Play();
			soundLandStomp.Play(cameraShake.transform, true);
			anim.SetTrigger("Land");
		}
	}
	/// <summary>
	/// doShake is false when the stomp ends by dropping through a platform, so no camera shake
	/// plays.
	/// </summary>
	public void StopStompPlayer(bool doShake = true)
	{
		isStomping = false;
		stompAdd.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
		stompAnimator.SetBool("Visible", false);
		if (doShake)
		{
			cameraShake.DoShake(0.2f);
		}
	}
	/// <summary>
	/// Integer Random.Range excludes its maximum, so horizontal speed is -12 to 11, vertical 8 to
	/// 31, size 3 or 4 and angle 0 to 359. Lifetime uses the float overload, 1 to 2 s inclusive.
	/// </summary>
	private void StompDebris()
	{
		Rigidbody2D[] debris = new Rigidbody2D[stompDebrisCount];
		for (int i = 0; i < stompDebrisCount; i++)
		{
			debris[i] = Instantiate(stompDebris, transform.position, transform.rotation);
			float hSpeed = UnityEngine.Random.Range(-12, 12);
			float vSpeed = UnityEngine.Random.Range(8, 32);
			float size = UnityEngine.Random.Range(3, 5);
			debris[i].GetComponent<ObjectTimeDestroy>().lifeTime = UnityEngine.Random.Range(1f, 2f);
			debris[i].transform.localScale = new Vector3(size, size, size);
			debris[i].transform.rotation = Quaternion.Euler(new Vector3(transform.rotation.x, transform.rotation.y, UnityEngine.Random.Range(0, 360)));
			debris[i].velocity = new Vector2(hSpeed, vSpeed);
			debris[i].AddTorque(UnityEngine.Random.Range(100f, 400f));
		}
	}
	/// <summary>
	/// Casts a ray from the main camera through the screen point and returns where it meets the
	/// plane of constant z.
	/// </summary>
	public Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z)
	{
		Ray ray = Camera.main.ScreenPointToRay(screenPosition);
		Plane xy = new Plane(Vector3.forward, new Vector3(0f, 0f, z));
		float distance;
		xy.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}
	/// <summary>
	/// Order matters. Dash and stomp timers run first, then ground detection, landing effects
	/// (which read last step's airborne time), animator flags, one-way handling, footsteps, and
	/// finally the position record for the next step.
	/// </summary>
	void FixedUpdate()
	{
		if (isDashing)
		{
			DashPlayer();
		}
		if (isStomping)
		{
			if (stompTimeLeft > 0f)
			{
				stompTimeLeft -= Time.fixedDeltaTime;
			}
			if (stompTimeLeft <= 0f)
			{
				StopStompPlayer();
			}
		}
		bool onGround = false;
		foreach (Transform groundCheckingPoint in groundCheckPoints)
		{
			// OR-ing the three circles makes a hit under any foot count as ground.
			onGround |= Physics2D.OverlapCircle(groundCheckingPoint.position, groundedRadius, (int)whatIsGround);
		}
		if (!onGround)
		{
			isOnGround = false;
		}
		//Consider player on ground only when not moving upwards
		else if (thisRigidbody.velocity.y <= 0)
		{
			// While the body still moves up, overlapping ground leaves isOnGround at its previous
			// value.
			isOnGround = true;
			HeroStats.CleanStatValue(HeroStats.StatsNames.AirKills);
		}
		// timeWasNotOnGround is zeroed later in this method, so here it still holds last step's
		// airborne time and the landing effects fire only on the first grounded step.
		if (timeWasNotOnGround > 0 && isOnGround)
		{
			// Only landings faster than 2 units per second downward get particles, sound and a
			// landing trigger.
			if (thisRigidbody.velocity.y < -2)
			{
				Instantiate(fxPlayerLand, transform.position + new Vector3(0f, -0.3f, 0f), transform.rotation);
				soundLand.Play(cameraShake.transform, true);
				anim.SetTrigger((movementInput != 0) ? "LandMove" : "Land");
			}
		}
		if (isDashing)
		{
			// Moving less than 0.001 units sideways during a dash means a wall stopped it, so the
			// trail is hidden.
			if (Mathf.Abs((transform.position - previousPosition).x) < 0.001f)
			{
				dashAnimator.SetBool("Visible", false);
			}
			else
			{
				dashAnimator.SetBool("Visible", true);
				anim.SetBool("Move", true);
				// Mirrors the dash trail with dashDirectionNow, which is +1 or -1.
				dashAnimator.transform.localScale = new Vector3(dashDirectionNow, dashAnimator.transform.localScale.y, dashAnimator.transform.localScale.z);
			}
		}
		if (isOnGround && !fxPlayerMove.isPlaying)
		{
			if (GetComponent<Rigidbody2D>().velocity.x != 0)
			{
				fxPlayerMove.Play();
			}
		}
		if (!isOnGround || GetComponent<Rigidbody2D>().velocity.x == 0)
		{
			fxPlayerMove.Stop();
		}
		// Adding before the reset keeps it at 0 on the ground and counting up only while airborne.
		timeWasNotOnGround += Time.fixedDeltaTime;
		if (isOnGround)
		{
			timeWasNotOnGround = 0;
		}
		// After 0.15 s of falling without a jump, the first jump counts as used. With jumpCount 1
		// and no extra jumps, walking off a ledge leaves no jump.
		if (timeWasNotOnGround > 0.15f && jumpCountNow == 0)
		{
			jumpCountNow = 1;
		}
		anim.SetBool("Fall", !isOnGround && thisRigidbody.velocity.y <= 0);
		anim.SetBool("Jump", !isOnGround && thisRigidbody.velocity.y > 0);
		CheckGround();
		timeToNextFootstepSound += Time.fixedDeltaTime;
		if (Mathf.Abs(movementInput) > 0.4f && isOnGround && timeToNextFootstepSound > 0.3f && !isDashing)
		{
			PlayAudioFootsteps();
			timeToNextFootstepSound = 0f;
		}
		previousPosition = transform.position;
	}
	/// <summary>
	/// While airborne, 16 rays 22.5 degrees apart, 3 units long from the center, turn off collision
	/// with any one-way collider they touch, so the player passes through from below or the side.
	/// </summary>
	private void CheckGround()
	{
		if (!isOnGround)
		{
			float rayNumber = 16f;
			for (int k = 0; k < rayNumber; k++)
			{
				// 0.0174532924 is pi over 180, turning the degree angle into radians for Cos and
				// Sin.
				Vector2 dir = new Vector2(Mathf.Cos((float)k * (360f / rayNumber) * 0.0174532924f), Mathf.Sin((float)k * (360f / rayNumber) * 0.0174532924f));
				RaycastHit2D[] rayHit = Physics2D.RaycastAll (playerCenter.position, dir, 3f, oneWayMask);
				foreach (RaycastHit2D hit in rayHit)
				{
					Physics2D.IgnoreCollision(transform.GetComponent<Collider2D>(), hit.transform.GetComponent<Collider2D>(), true);
					Debug.DrawLine (playerCenter.position, hit.point, Color.red);
				}
			}
		}
		// While falling or still, collision is turned back on for a one-way platform 0.5 units
		// below a foot, but only if no layer-0 collider lies in the same span.
		if (GetComponent<Rigidbody2D>().velocity.y <= 0f)
		{
			isOnOneWayCollision = false;
			float raycastLength = 0.5f;
			foreach (Transform groundCheckingPoint in groundCheckPoints)
			{
				RaycastHit2D raycastHitOneWay = Physics2D.Raycast(groundCheckingPoint.position, -Vector2.up, raycastLength, oneWayMask);
				if (raycastHitOneWay.transform != null)
				{
					RaycastHit2D raycastHitNormal = Physics2D.Raycast(groundCheckingPoint.position, -Vector2.up, raycastLength, 1);
					if (!raycastHitNormal.transform)
					{
						Physics2D.IgnoreCollision(transform.GetComponent<Collider2D>(), raycastHitOneWay.transform.GetComponent<Collider2D>(), false);
						isOnOneWayCollision = true;
					}
				}
				Debug.DrawLine (groundCheckingPoint.position, new Vector3(groundCheckingPoint.position.x, groundCheckingPoint.position.y - raycastLength), Color.blue);
			}
		}
	}
	/// <summary>
	/// Applies one frame of input in this order: crouch and move animation, horizontal velocity,
	/// jump-count reset, jump, jump cancel, then dropping through one-way platforms. Crouch and
	/// movement are skipped entirely during a dash or stomp.
	/// </summary>
	public void ProcessInput(float move, bool crouch, bool jump, bool jetpack, bool fallFromOneWayPlatform, bool jumpCancel)
	{
		movementInput = move;
		jumpInput = jetpack;
		isCrouching = crouch;
		if (!isDashing && !isStomping)
		{
			// A low ceiling keeps the player crouched after crouch is released, but only if the
			// animator is already crouching.
			if (!crouch && anim.GetBool("Crouch") && Physics2D.OverlapCircle(ceilingCheck.position, ceilingRadius, (int)whatIsGround))
			{
				crouch = true;
			}
			anim.SetBool("Crouch", crouch);
			// Move animations read the raw horizontal axis directly, not the move argument. Moving
			// toward the facing side sets Move and away sets MoveBack.
			float moveAnim = Input.GetAxisRaw("Horizontal");
			anim.SetBool("Move", (moveAnim > 0.4f && facingRight || moveAnim < -0.4f && !facingRight));
			anim.SetBool("MoveBack", (moveAnim > 0.4f && !facingRight || moveAnim < -0.4f && facingRight));
			if (isOnGround || airControl)
			{
				move = ((!crouch)? move : (move * crouchSpeed));
				if (horizontalControl) //If controls are abble (Not in a dialog)
				{
					// Full input while crouching, with the other factors at 1, gives 1 × 0.36 × 10
					// = 3.6.
					float newVelocityX = move * maxSpeed * airSpeed * bulletTimeModifier;
					// On a rope, velocity is left to the rope unless there is input or the player
					// lands while falling; applying it ends rope use.
					if (!isUsingRope || (newVelocityX != 0 || (isOnGround && thisRigidbody.velocity.y < 0)))
					{
						// The hit push fades linearly: full at 0 s, half at 0.125 s, gone from
						// 0.25 s. A hit of 8 sideways adds 4 at 0.125 s.
						float clampedTimeSinceWasHit = 1 - Mathf.Clamp(timeSinceWasHit / 0.25f, 0f, 1f);
						// Recoil from CalculateKnockback is added only during frames where
						// doWeaponKnockback is set.
						thisRigidbody.velocity = new Vector2(newVelocityX + externalHitVelocity.x * clampedTimeSinceWasHit, thisRigidbody.velocity.y) + (doWeaponKnockback ? CalculateKnockback() : Vector2.zero);
						isUsingRope = false;
					}
				}
			}
			// Jumps refill only while grounded with jump not held, so holding jump through a
			// landing does not refill them.
			if (!jump && isOnGround)
			{
				jumpCountNow = 0;
				userControl.jumpCancelCount = 0f;
			}
		}
		if (isOnGround)
		{
			isDashingAllowed = 0;
		}
		// Jumps are allowed while the count is below jumpCount plus the modifier at index 17, and
		// only after the drop-through window has ended. With jumpCount 1 and modifier 1, two jumps
		// are available.
		if (!isStomping && jump && jumpCountNow < jumpCount + GameData.FindInstance().sessionData.inventory.modifiers[17] && oneWayPlatformFallingTime < 0f)
		{
			if (isDashing)
			{
				StopDash();
			}
			// Any count above 1 means a mid-air jump, which gets particles 2 units above the
			// player.
			jumpCountNow++;
			if (jumpCountNow > 1)
			{
				ParticleSystem multipleJump = Instantiate(multipleJumpParticleSystem, transform.position + new Vector3(0f, 2.0f, 0f), Quaternion.identity) as ParticleSystem;
			}
			// Vertical speed is replaced, not added to, so a mid-air jump rises the same whatever
			// the fall speed. With a 0.02 s step: 400 × 1.05 × 0.02 = 8.4, times
			// LegacyForceMultiplier over mass.
			thisRigidbody.velocity = new Vector2(GetComponent<Rigidbody2D>().velocity.x, 0) + new Vector2(0f, jumpForce * 1.05f) * Time.fixedDeltaTime * bulletTimeModifier * TimeManager.LegacyForceMultiplier / thisRigidbody.mass;
			soundJump.Play(cameraShake.transform, true);
		}
		// Jump cancel moves vertical speed halfway to zero, 12 to 6, or -10 to -5. It then clears
		// the request on Platformer2DUserControl so it applies once.
		if ((!isDashing || isStomping) && jumpCancel && !stopAtOneWayPlatform)
		{
			float clampedUpVelocity = thisRigidbody.velocity.y;
			clampedUpVelocity = Mathf.Lerp(clampedUpVelocity, 0, 0.5f);
			thisRigidbody.velocity = new Vector2(GetComponent<Rigidbody2D>().velocity.x, clampedUpVelocity);  
			transform.GetComponent<Platformer2DUserControl>().jumpCancel = false;
		}
		// Dropping through gives a 0.2 s window. It sets velocity to (0, -15), zeroing sideways
		// motion, and nudges the body 0.3 units down past the platform edge.
		if ((!isDashing || isStomping) && fallFromOneWayPlatform)
		{
			oneWayPlatformFallingTime = 0.2f;
			thisRigidbody.velocity = new Vector2(0f, -15f);
			thisRigidbody.transform.position += new Vector3(0f, -0.3f, 0f);
			if (isStomping)
			{
				StopStompPlayer(false);
			}
		}
		// Counted with frame time on each call, so the window only advances while input is
		// processed. The layer ignore is global for all objects on those two layers.
		oneWayPlatformFallingTime -= Time.deltaTime;
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("CollisionOneWay"), (oneWayPlatformFallingTime > 0f));
	}
	/// <summary>
	/// Only the Graphics transform is mirrored, so the collider, ground checks and other children
	/// keep their places.
	/// </summary>
	private void Flip()
	{
		// Switch the way the player is labelled as facing.
		facingRight = !facingRight;
		// Multiply the player's x local scale by -1.
		Vector3 theScale = anim.transform.localScale;
		theScale.x *= -1;
		anim.transform.localScale = theScale;
	}
	/// <summary>
	/// Recoil points opposite to facing and is turned into a velocity the same way as jumpForce.
	/// </summary>
	public Vector2 CalculateKnockback()
	{
		return new Vector2(playerWeaponController.firearm.GetRecoil() * ((facingRight) ? -1 : 1), 0) * Time.fixedDeltaTime * TimeManager.LegacyForceMultiplier / thisRigidbody.mass;
	}
	public bool isGroundedNow()
	{
		return isOnGround;
	}
	/// <summary>
	/// Calling this mid-dash restarts the timer without counting another dash. It calls DashPlayer
	/// at once so the first step moves before the next FixedUpdate.
	/// </summary>
	public void StartDash()
	{
		if (!isDashing)
		{
			HeroStats.IncrementStat(HeroStats.StatsNames.DashesUsed);
		}
		soundDash.Play(cameraShake.transform, true);
		fxGroundDash.Play(true);
		dashAdd.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0.7f);
		ResetDashTime();
		isDashing = true;
		isDashingAllowed++;
		dashDirectionNow = dashDirection;
		// The overlay width takes its sign from the direction to mirror it; its height drops from
		// 2.487817 to 2 while crouching.
		dashAdd.transform.localScale = new Vector3(dashDirectionNow * 2.487817f, isCrouching ? 2f : 2.487817f, dashAdd.transform.localScale.z);
		DashPlayer();
	}
	/// <summary>
	/// Hides the dash visuals. The dash counter is cleared only when the dash ends on the ground;
	/// in the air it keeps its count.
	/// </summary>
	public void StopDash()
	{
		dashAdd.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
		dashAnimator.SetBool("Visible", false);
		isDashing = false;
		if (isOnGround)
		{
			isDashingAllowed = 0;
		}
	}
	/// <summary>
	/// Each call holds the dash velocity and spends one fixed step. With dashTime 0.1 and 0.02 s
	/// steps, a dash lasts about five calls, covering about 3 units at speed 30.
	/// </summary>
	private void DashPlayer()
	{
		if (dashTimeLeft > 0)
		{
			dashTimeLeft -= Time.fixedDeltaTime;
			GetComponent<Rigidbody2D>().velocity = new Vector2(dashSpeed * bulletTimeModifier * dashDirectionNow, 0);
		}
		if (dashTimeLeft <= 0)
		{
			StopDash();
		}
	}
	/// <summary>
	/// Handles bounce colliders by tag. A stomp on a living enemy stops the stomp and bounces when
	/// the enemy allows bouncing or stomping, and kills it if it allows stomping. An airborne touch
	/// without a stomp bounces off enemies that allow it.
	/// </summary>
	void OnTriggerEnter2D(Collider2D col)
	{
		if (col.tag == "EnemyBounceCollider")
		{
			DamageableObjectEnemy enemyParent = col.GetComponentInParent<DamageableObjectEnemy>();
			if (isStomping)
			{
				// A stomp onto a dead enemy returns before anything else, so the stomp continues
				// and jumpCountNow is untouched.
				if (col.GetComponentInParent<DamageableObjectEnemy>().isDead)
				{
					return;
				}
				if (enemyParent.canPlayerBounce || enemyParent.canPlayerStomp)
				{
					StopStompPlayer();
					Bounce();
				}
				isDashingAllowed = 0;
				if (enemyParent.canPlayerStomp)
				{
					col.GetComponentInParent<DamageableObjectEnemy>().lastDamageInfo = new DamageInfo { source = DamageSource.Player, type = DamageType.Stomp };
					// The enemy's remaining health is counted as damage dealt before Kill runs.
					HeroStats.IncrementStat(HeroStats.StatsNames.DamageDealt, col.GetComponentInParent<DamageableObjectEnemy>().Health);
					HeroStats.IncrementStat(HeroStats.StatsNames.StompKills);
					col.GetComponentInParent<DamageableObjectEnemy>().Kill(Vector2.up);
					cameraShake.DoShake(0.5f);
					Instantiate(fxStompLand, transform.position, transform.rotation);
					fxStompLand.Play();
				}
				else
				{
					if (enemyParent.hasAnimatorBounceStompState)
					{
						enemyParent.animator.SetTrigger("BounceStomp");
					}
					else
					{
						enemyParent.animator.SetTrigger("Bounce");
					}
					if (enemyParent.shieldAnimator)
					{
						enemyParent.shieldAnimator.SetTrigger("Bounce");
					}
				}
			}
			else if (!isOnGround && enemyParent.canPlayerBounce)
			{
				Bounce();
				if (!enemyParent.isFrozen)
				{
					enemyParent.animator.SetTrigger("Bounce");
				}
				if (col.transform.GetComponentInParent<ShootingObject>())
				{
					// A bounced shooting enemy's next shot is pushed back by 1.5 times its damage
					// delay.
					col.transform.GetComponentInParent<ShootingObject>().timeToFireNow += col.transform.GetComponentInParent<ShootingObject>().shootDelayOnDamage * 1.5f;
				}
				isDashingAllowed = 0;
			}
			// Any touch that gets this far sets the jump count to 1, so after a bounce only the
			// extra jumps remain.
			jumpCountNow = 1;
		}
		if (col.tag == "ShieldBounceCollider")
		{
			NotDamageableObject enemyParent = col.GetComponentInParent<NotDamageableObject>();
			if (isStomping)
			{
				if (col.GetComponentInParent<NotDamageableObject>().isDead)
				{
					return;
				}
				// Shield colliders always bounce a stomping player; without a stomp they only
				// reset the jump count.
				StopStompPlayer();
				Bounce();
				isDashingAllowed = 0;
				enemyParent.anim.SetTrigger("Bounce");
			}
			jumpCountNow = 1;
		}
	}
	/// <summary>
	/// Keeps horizontal speed and sets vertical speed to 30 times bulletTimeModifier.
	/// </summary>
	private void Bounce()
	{
		GetComponent<Rigidbody2D>().velocity = new Vector2(transform.GetComponent<Rigidbody2D>().velocity.x, 30f * bulletTimeModifier);
	}
	/// <summary>
	/// Restores full state for a new run. It resets time, health from the HealthPoints parameter,
	/// velocity, collider, ammo and overlays, optionally saves the current loadout, then rebuilds
	/// weapon, grenade and powers.
	/// </summary>
	public void ResetPlayer()
	{
		transform.localScale = new Vector3(1f, 1f, 1f);
		GameMaster.gm.GetComponent<TimeManager>().ResetTime();
		// Max health is the parameter's modifier times 100, rounded; a modifier of 1.2 gives 120.
		GameData.FindInstance().sessionData.playerData.MaxHealth = Mathf.RoundToInt(GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.HealthPoints).GetModifier() * 100f);
		GameData.FindInstance().sessionData.playerData.Health = GameData.FindInstance().sessionData.playerData.MaxHealth;
		// Cleared here; DamagePlayer sets it back to true when health drops below 10 percent.
		GameData.FindInstance().achievements[21].canReceive = false;
		GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 0f);
		isInControl = true;
		GetComponent<Collider2D>().enabled = true;
		isDashingAllowed = 0;
		GetComponent<PlayerWeaponController>().zeroSpread();
		GetComponent<PlayerWeaponController>().fullAmmo();
		dashAdd.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
		stompAdd.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
		dashAnimator.SetBool("Visible", false);
		stompAnimator.SetBool("Visible", false);
		if (saveItem)
		{
			// Copies must be made before ResetDefaultWeapon destroys the current firearm. They
			// survive scene loads and stay inactive until restored.
			savedWeapon = Instantiate(playerWeaponController.firearm.gameObject);
			DontDestroyOnLoad(savedWeapon);
			savedWeapon.SetActive(false);
			savedGrenades = Instantiate(GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade.gameObject);
			DontDestroyOnLoad(savedGrenades);
			savedGrenades.SetActive(false);
		}
		ResetDefaultWeapon();
		ResetGrenade();
		ResetSuperPower();
		horizontalControl = true;
		isStomping = false;
		isDead = false;
		GameMaster.gm.comboSystem.isPaused = false;
		armorDamageCounter = 0;
		fxPlayerDead.Stop();
		// Refills teleport uses from player parameter 12.
		teleportUsagesCounter = GameData.FindInstance().playerParameters[12].value;
		SetSuperPowers();
	}
	/// <summary>
	/// The saved Grenade value indexes unlockedGranades, so UnlockWeapons must have appended any
	/// unlocked grenade first.
	/// </summary>
	public void ResetGrenade()
	{
		ChangeGrenades(unlockedGranades[GameData.FindInstance().GetPlayerCustomizable(GameData.PlayerCustomizableType.Grenade).value]);
	}
	/// <summary>
	/// Loads the saved power, uses IceBlast for None, and rebuilds the power components.
	/// </summary>
	public void ResetSuperPower()
	{
		power = (Powers)GameData.FindInstance().GetPlayerCustomizable(GameData.PlayerCustomizableType.SuperPower).value;
		if (power == Powers.None)
		{
			power = Powers.IceBlast; //Default
		}
		SetSuperPowers();
	}
	/// <summary>
	/// Unlocks first so the saved index can reach the appended firearms. It then creates the weapon
	/// at the current firearm's position under the Graphics animator and swaps it in.
	/// </summary>
	public void ResetDefaultWeapon()
	{
		UnlockWeapons();
		defaultWeapon = ((GameObject)Instantiate(unlockedFirearms[GameData.FindInstance().GetPlayerCustomizable(GameData.PlayerCustomizableType.Weapon).value], playerWeaponController.firearm.transform.position, Quaternion.identity));
		defaultWeapon.transform.SetParent(Animator.transform);
		defaultWeapon.transform.localScale = new Vector3(1f, 1f, 1f);
		ChangeWeaponTo(defaultWeapon);
	}
	/// <summary>
	/// Appends each unlocked item that is missing, so repeated calls add no duplicates. Indices
	/// follow unlock state: with only the sniper rifle unlocked, it lands at index 1.
	/// </summary>
	public void UnlockWeapons()
	{
		bool equals = false;
		bool equalsShotgun = false;
		bool equalsIncendiary = false;
		bool equalsBazooka = false;
		if (GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.UnlockShotgun).value > 0)
		{
			for (int i = 0; i < unlockedFirearms.Count; i++)
			{
				if (unlockedFirearms[i] == defaultFirearm[1])
				{
					equalsShotgun = true;
					break;
				}
			}
			if (!equalsShotgun)
			{
				unlockedFirearms.Add(defaultFirearm[1]);
			}
		}
		if (GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.UnlockSniperRifle).value > 0)
		{
			for (int i = 0; i < unlockedFirearms.Count; i++)
			{
				if (unlockedFirearms[i] == defaultFirearm[2])
				{
					equals = true;
					break;
				}
			}
			if (!equals)
			{
				unlockedFirearms.Add(defaultFirearm[2]);
			}
		}
		if (GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.UnlockBazooka).value > 0)
		{
			for (int i = 0; i < unlockedFirearms.Count; i++)
			{
				if (unlockedFirearms[i] == defaultFirearm[3])
				{
					equalsBazooka = true;
					break;
				}
			}
			if (!equalsBazooka)
			{
				unlockedFirearms.Add(defaultFirearm[3]);
			}
		}
		if (GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.UnlockIncendiaryGranade).value > 0)
		{
			for (int i = 0; i < unlockedGranades.Count; i++)
			{
				if (unlockedGranades[i] == defaultGrenades[1])
				{
					equalsIncendiary = true;
					break;
				}
			}
			if (!equalsIncendiary)
			{
				unlockedGranades.Add(defaultGrenades[1]);
			}
		}
	}
	private void ChangeWeaponTo(GameObject weapon)
	{
		// Destroy takes effect at the end of the frame. Unparenting first keeps the old firearm
		// out of child lookups until then; deactivating it stops its ArmRotation, which reads the
		// parent, turning it in between.
		playerWeaponController.firearm.transform.SetParent(null);
		playerWeaponController.firearm.gameObject.SetActive(false);
		Destroy(playerWeaponController.firearm.gameObject);
		// The old firearm is already detached and inactive, so the controller only sees the new
		// one.
		playerWeaponController.AssignNewWeapon(weapon.GetComponent<Firearm>());
		weapon.GetComponent<Firearm>().isPlayerWeapon = true;
		((Renderer)CommonTools.FindInHierarchy(weapon.transform, "Gun_01").transform.GetComponent<SpriteRenderer>()).enabled = true;
		((Renderer)CommonTools.FindInHierarchy(weapon.transform, "Hand_02").transform.GetComponent<SpriteRenderer>()).enabled = true;
	}
	/// <summary>
	/// Swaps the inactive copy saved by ResetPlayer back in, placing it where the current firearm
	/// is before that one is destroyed.
	/// </summary>
	public void RestoreSavedWeapon()
	{
		if (savedWeapon != null)
		{
			Debug.Log(savedWeapon.name);
			savedWeapon.SetActive(true);
			savedWeapon.transform.SetParent(Animator.transform);
			savedWeapon.transform.position = playerWeaponController.firearm.transform.position;
			savedWeapon.transform.localScale = new Vector3(1f, 1f, 1f);
			ChangeWeaponTo(savedWeapon);
		}
	}
	/// <summary>
	/// If an Explosion sits among the children, active or not, it is detached and the session
	/// player's current grenade object is destroyed before the new one is assigned.
	/// </summary>
	private void ChangeGrenades(GameObject grenades)
	{
		if (gameObject.transform.GetComponentInChildren<Explosion>(true))
		{
			gameObject.GetComponentInChildren<Explosion>(true).transform.SetParent(null);
			Destroy(GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade);
		}
		GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade = grenades;
	}
	/// <summary>
	/// Assigns the saved grenade copy and parents it under the player.
	/// </summary>
	public void RestoreGrenades()
	{
		if (savedGrenades)
		{
			ChangeGrenades(savedGrenades);
			savedGrenades.transform.SetParent(transform);
		}
	}
	/// <summary>
	/// WaitForSeconds counts scaled time. Each call re-enables control when its own wait ends, even
	/// if another call started later.
	/// </summary>
	public IEnumerator loseHorizontalControl(float time)
	{
		horizontalControl = false;
		yield return new WaitForSeconds(time);
		horizontalControl = true;
		yield break;
	}
	public void PlayAudioDeath()
	{
		soundDie.Play(cameraShake.transform, false);
	}
	public void PlayAudioHit()
	{
		soundHit.Play(cameraShake.transform, false);
	}
	public void PlayAudioFootsteps()
	{
		soundFootsteps.Play(cameraShake.transform, false);
	}
	/// <summary>
	/// Half a unit ahead on the facing side and a sixth of the initial collider height up; a height
	/// of 3 gives 0.5 up.
	/// </summary>
	public Vector3 GetCollectionPoint()
	{
		return transform.position + new Vector3(facingRight ? 0.5f : -0.5f, initColliderSize.y / 6f, 0f);
	}
	/// <summary>
	/// Finds the center point on whichever object carries the Player tag, not necessarily this one.
	/// </summary>
	public static Transform FindPlayerCenterPoint()
	{
		return CommonTools.FindInHierarchy(GameObject.FindGameObjectWithTag("Player").transform, "Player_CenterPoint");
	}
	/// <summary>
	/// Applies saved appearance choices to the named children. Color list 0 holds skin colors, 1
	/// hair colors (also used for beard and eyebrows), and 2 warpaint colors.
	/// </summary>
	public void ApplyCustomization()
	{
		GameData gd = GameData.FindInstance();
		CommonTools.FindInHierarchy(transform, "Hair").GetComponent<ChooseAppearance>().SetAppearance(gd.GetPlayerCustomizable(GameData.PlayerCustomizableType.Hair).value);
		CommonTools.FindInHierarchy(transform, "Hair_L").GetComponent<ChooseAppearance>().SetAppearance(gd.GetPlayerCustomizable(GameData.PlayerCustomizableType.Hair).value);
		CommonTools.FindInHierarchy(transform, "Hair_S").GetComponent<ChooseAppearance>().SetAppearance(gd.GetPlayerCustomizable(GameData.PlayerCustomizableType.Hair).value);
		CommonTools.FindInHierarchy(transform, "Beard").GetComponent<ChooseAppearance>().SetAppearance(gd.GetPlayerCustomizable(GameData.PlayerCustomizableType.Beard).value);
		CommonTools.FindInHierarchy(transform, "Beard_L").GetComponent<ChooseAppearance>().SetAppearance(gd.GetPlayerCustomizable(GameData.PlayerCustomizableType.Beard).value);
		CommonTools.FindInHierarchy(transform, "Beard_S").GetComponent<ChooseAppearance>().SetAppearance(gd.GetPlayerCustomizable(GameData.PlayerCustomizableType.Beard).value);
		CommonTools.FindInHierarchy(transform, "HeadAdd").GetComponent<ChooseAppearance>().SetAppearance(gd.GetPlayerCustomizable(GameData.PlayerCustomizableType.HeadAdd).value);
		CommonTools.FindInHierarchy(transform, "HeadAdd_Light").GetComponent<ChooseAppearance>().SetAppearance(gd.GetPlayerCustomizable(GameData.PlayerCustomizableType.HeadAdd).value);
		CommonTools.FindInHierarchy(transform, "Paint").GetComponent<ChooseAppearance>().SetAppearance(gd.GetPlayerCustomizable(GameData.PlayerCustomizableType.Warpaint).value);
		CommonTools.FindInHierarchy(transform, "Hair").GetComponent<ChooseColor>().SetColor(gd.colorsLists[1].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Hair).value]);
		CommonTools.FindInHierarchy(transform, "Hair").GetComponent<ChooseColor>().SetColor(gd.colorsLists[1].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Hair).value]);
		CommonTools.FindInHierarchy(transform, "Beard").GetComponent<ChooseColor>().SetColor(gd.colorsLists[1].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Hair).value]);
		CommonTools.FindInHierarchy(transform, "Eyebrow_01").GetComponent<ChooseColor>().SetColor(gd.colorsLists[1].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Hair).value]);
		CommonTools.FindInHierarchy(transform, "Eyebrow_02").GetComponent<ChooseColor>().SetColor(gd.colorsLists[1].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Hair).value]);
		CommonTools.FindInHierarchy(transform, "Base").GetComponent<ChooseColor>().SetColor(gd.colorsLists[0].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Skin).value]);
		CommonTools.FindInHierarchy(transform, "Neck_01").GetComponent<ChooseColor>().SetColor(gd.colorsLists[0].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Skin).value]);
		CommonTools.FindInHierarchy(transform, "Ear_01").GetComponent<ChooseColor>().SetColor(gd.colorsLists[0].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Skin).value]);
		CommonTools.FindInHierarchy(transform, "Hand_01").GetComponent<ChooseColor>().SetColor(gd.colorsLists[0].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Skin).value]);
		CommonTools.FindInHierarchy(transform, "Hand_02").GetComponent<ChooseColor>().SetColor(gd.colorsLists[0].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Skin).value]);
		CommonTools.FindInHierarchy(transform, "Paint").GetComponent<ChooseColor>().SetColor(gd.colorsLists[2].list[gd.GetPlayerCustomColor(GameData.PlayerColorType.Warpaint).value]);
	}
	/// <summary>
	/// Same as the full overload with a camera shake of 1.
	/// </summary>
	public void DamagePlayer(int damage, Vector3 velocity, DamageInfo info)
	{
		DamagePlayer(damage, velocity, info, 1);
	}
	/// <summary>
	/// Hits are gated in order: dead, invulnerable, inside the invulnerability window, or absorbed
	/// by a shield charge. Then armor is subtracted with a floor of 1 and each percentage cut is
	/// applied and rounded in turn, before health, feedback and death checks.
	/// </summary>
	public void DamagePlayer(int damage, Vector3 velocity, DamageInfo info, float cameraShakeValue)
	{
		if (info.source == DamageSource.NotSet)
		{
			Debug.Log("Damage info not set");
		}
		if (GameData.FindInstance().sessionData.player.isDead)
		{
			return;
		}
		if (isInvulnerable)
		{
			return;
		}
		// From rest the first hit leaves exactly 0.05, which still passes here. A second hit
		// before any time passes raises it to 0.1, and later hits are refused until it falls back
		// to 0.05.
		if (invulnerabilityTime > 0.05f)
		{
			return;
		}
		if (comboShieldCounter > 0)
		{
			ParticleSystem absorbParticle = (ParticleSystem)Instantiate(nextShieldChargeParticles, cloudTextTransform.position, Quaternion.identity);
			absorbParticle.transform.SetParent(transform);
			comboShieldCounter--;
			GameMaster.gm.comboSystem.RefreshShieldIcons();
			return;
		}
		// On boss levels any hit that gets past the shield sets playerHitOnBossLevel and zeroes
		// hero stat 46.
		if (World.FindInstance().currentLevel.HasBoss)
		{
			playerHitOnBossLevel = true;
			GameData.FindInstance().sessionData.heroStats.statsValues[46] = 0;
		}
		if (invulnerabilityTime < 0f)
		{
			invulnerabilityTime = 0f;
		}
		invulnerabilityTime += 0.05f;
		int armor = GameData.FindInstance().sessionData.GetArmor();
		// At least 1 damage always lands; 20 damage against 5 armor gives 15, and 3 against 5
		// gives 1.
		int damageTaken = Mathf.Max(damage - armor, 1);
		if (damageTimeReduction > 0)
		{
			damageTaken = Mathf.RoundToInt(damageTaken * (1f - (GameData.FindInstance().sessionData.inventory.modifiers[91] * 0.01f)));
		}
		// Cuts stack, each rounded: 15 with a 20 percent cut at index 5 gives 12, and a 50 percent
		// cut at index 67 while stomping then gives 6.
		if (GameData.FindInstance().sessionData.inventory.modifiers[5] > 0)
		{
			damageTaken = Mathf.RoundToInt(damageTaken * (1f - (float)(GameData.FindInstance().sessionData.inventory.modifiers[5] * 0.01f)));
		}
		if (isDashing && !isOnGround && GameData.FindInstance().sessionData.inventory.modifiers[12] > 0)
		{
			damageTaken = Mathf.RoundToInt(damageTaken * (1f - (float)(GameData.FindInstance().sessionData.inventory.modifiers[12] * 0.01f)));
		}
		if (isStomping && GameData.FindInstance().sessionData.inventory.modifiers[67] > 0)
		{
			damageTaken = Mathf.RoundToInt(damageTaken * (1f - (float)(GameData.FindInstance().sessionData.inventory.modifiers[67] * 0.01f)));
		}
		StartCoroutine(HitFlash(Color.red));
		PlayAudioHit();
		if (GameOptions.FindInstance().toogleHitNumber)
		{
			lastHitNumberInstance = (Transform)Instantiate(hitNumber, hitNumberPoint.transform.position, hitNumberPoint.transform.rotation);
			lastHitNumberInstance.GetComponent<HitNumber>().txt = damageTaken.ToString();
			lastHitNumberInstance.GetComponent<HitNumber>().UpdateTxt();
		}
		// Everything removed from the raw damage counts as blocked, including percentage cuts; 20
		// reduced to 6 adds 14 toward armor wear.
		int damageBlocked = damage - damageTaken;
		if (GameData.FindInstance().sessionData.inventory.modifiers[78] <= 0) //78 is no armor durability
		{
			armorDamageCounter += damageBlocked;
			ProcessArmorDamage();
		}
		// Fetches the camera shake again from the main camera if the stored reference is gone.
		if (!cameraShake)
		{
			cameraShake = GameMaster.mainCamera.GetComponent<CameraShake>();
		}
		if (!GameData.FindInstance().BuildVersion.isTrailerBuild)
		{
			cameraShake.DoShake(cameraShakeValue);
			GameMaster.gm.inGameUi.GuiShake(cameraShakeValue * 2);
		}
		if (comboSystem.actualCombo > 0)
		{
			HeroStats.IncrementStat(HeroStats.StatsNames.ComboBreakDamage);
		}
		// Any hit that gets this far resets the combo, even one at zero.
		comboSystem.ResetCombo();
		sessionData.playerData.Health -= damageTaken;
		GameMaster.gm.inGameUi.healthBar.UpdateHealth(sessionData.playerData.Health, sessionData.playerData.MaxHealth);
		if (sessionData.GetHealthPercent() < 10)
		{
			GameData.FindInstance().achievements[21].canReceive = true;
		}
		if (!GameData.FindInstance().BuildVersion.isTrailerBuild)
		{
			guiCamera.BloodOnCamera();
		}
		headAnimator.SetTrigger("Hit");
		// Integer Random.Range excludes the maximum, so the hit animation variant is 1 or 2.
		anim.SetInteger("HitType", UnityEngine.Random.Range(1, 3));
		anim.SetTrigger("Hit");
		// Vertical push is cut to a fifth and added to current vertical speed, while the sideways
		// push replaces horizontal speed. A hit of (10, 5) gives x 10 and y plus 1.
		externalHitVelocity = new Vector2(velocity.x, velocity.y * 0.2f);
		thisRigidbody.velocity = new Vector2(externalHitVelocity.x, thisRigidbody.velocity.y + externalHitVelocity.y);
		timeSinceWasHit = 0f;
		timeManager.SetDamageTime(0.5f, 0.15f);
		// Checked after health and UI are updated, so resurrection and death see the final health.
		CheckIfIsDead(info);
		if (GetComponent<CreateDebrisOnDestroy>())
		{
			GetComponent<CreateDebrisOnDestroy>().lastHitDamage = damage;
		}
		// Reopens the damage-cut window for the number of seconds held in modifier 92.
		if (GameData.FindInstance().sessionData.inventory.modifiers[91] > 0)
		{
			damageTimeReduction = GameData.FindInstance().sessionData.inventory.modifiers[92];
		}
		GetComponent<CreateDebrisOnDestroy>().OnDamage();
	}
	/// <summary>
	/// The wear threshold is 10 × (1 + 0.5 × parameter 26), so 10 at 0 and 20 at 2. A counter of 25
	/// with threshold 10 wears 2 points and keeps 5.
	/// </summary>
	private void ProcessArmorDamage()
	{
		int damageToArmor = (int)(10 * (1f + (GameData.FindInstance().playerParameters[26].value * 0.5f)));
		int times = armorDamageCounter / damageToArmor;
		int armorLost = 0;
		while (times > 0)
		{
			// Eligible items are rebuilt each pass, so an item worn down to zero armor drops out
			// before the next point is given.
			List<ItemInfo> eligibleItems = new List<ItemInfo>();
			foreach (InventoryItem i in GameData.FindInstance().sessionData.inventory.inventoryItems)
			{
				ItemInfo.Property armorProperty = i.GetComponent<ItemInfo>().GetProperty(Inventory.Modifier.Armor);
				if (armorProperty != null)
				{
					int armorValue = (int)armorProperty.modifierValue;
					ItemInfo.Property armorDamageProperty = i.GetComponent<ItemInfo>().GetProperty(Inventory.Modifier.ArmorDamage);
					if (armorDamageProperty != null)
					{
						armorValue -= (int)armorDamageProperty.modifierValue;
					}
					if (armorValue > 0)
					{
						eligibleItems.Add(i.GetComponent<ItemInfo>());
					}
				}
			}
			// With no item left to wear, the counter is emptied so blocked damage stops piling up.
			if (eligibleItems.Count == 0)
			{
				armorDamageCounter = 0;
				break;
			}
			// Integer Random.Range excludes the count, so any eligible item can be picked with
			// equal odds.
			ItemInfo chosenItem = eligibleItems[UnityEngine.Random.Range(0, eligibleItems.Count)];
			ItemInfo.Property armorDamage = chosenItem.GetProperty(Inventory.Modifier.ArmorDamage);
			if (armorDamage == null)
			{
				// Items without an ArmorDamage property get one starting at its default before the
				// first point is added.
				armorDamage = new ItemInfo.Property();
				armorDamage.modifier = Inventory.Modifier.ArmorDamage;
				chosenItem.properties.Add(armorDamage);
			}
			armorDamage.modifierValue++;
			times--;
			armorLost++;
		}
		if (armorLost > 0)
		{
			armorDamageCounter = Mathf.Max(0, armorDamageCounter - (armorLost * damageToArmor));
			GameMaster.gm.inGameUi.armorShield.GetComponent<Animator>().SetTrigger("Update");
			// Recalculates modifiers so GetArmor reflects the lost points on the next hit.
			GameData.FindInstance().sessionData.inventory.RecalculateModifiers();
			if (GameOptions.FindInstance().toogleHitNumber)
			{
				Transform hitNumberInstance = (Transform)Instantiate(armorHitNumber, hitNumberPoint.transform.position, hitNumberPoint.transform.rotation);
				hitNumberInstance.GetComponent<HitNumber>().txt = (-armorLost).ToString();
				hitNumberInstance.GetComponent<HitNumber>().UpdateTxt();
				// Shifts this hit's damage number 0.75 right and puts the armor number 1.5 to its
				// left. Sharing randSpeed makes both move together.
				lastHitNumberInstance.position += new Vector3(0.75f, 0);
				hitNumberInstance.position = lastHitNumberInstance.position + new Vector3(-1.5f, 0);
				hitNumberInstance.GetComponent<HitNumber>().randSpeed = lastHitNumberInstance.GetComponent<HitNumber>().randSpeed;
			}
		}
	}
	/// <summary>
	/// At zero or less health, the modifier at index 35 resurrects the player with that percent of
	/// max health: 120 max at 50 gives 60. It also clears the inventory and zeroes the modifier.
	/// Otherwise the death path runs and ends in GameMaster.KillPlayer.
	/// </summary>
	public void CheckIfIsDead(DamageInfo info)
	{
		if (sessionData.playerData.Health <= 0)
		{
			dashAnimator.SetBool("Visible", false);
			stompAnimator.SetBool("Visible", false);
			if (sessionData.inventory.modifiers[35] > 0)
			{
				GameMaster.gm.inGameUi.UseItem();
				ParticleSystem resurrectionStart = (ParticleSystem)Instantiate(resurrectionParticleSystem, transform.position, Quaternion.identity);
				resurrectionStart.transform.SetParent(transform);
				sessionData.playerData.Health = (int)((sessionData.playerData.MaxHealth * sessionData.inventory.modifiers[35] / 100));
				ResetDefaultWeapon();
				ResetGrenade();
				sessionData.inventory.Clear();
				GameMaster.gm.inGameUi.healthBar.UpdateHealth(sessionData.playerData.Health, sessionData.playerData.MaxHealth);
				sessionData.inventory.modifiers[35] = 0;
			}
			else
			{
				DisplayPlayerComment(deadCommentsList);
				GameMaster.gm.inGameUi.armorShield.GetComponent<Animator>().SetBool("Visible", false);
				killer = info;
				CreateDebrisOnDestroy debrisCreator = GetComponent<CreateDebrisOnDestroy>();
				// Two batches of debris: twice the blood count with the second argument 2, then
				// the plain blood count.
				debrisCreator.CreateDebris(debrisCreator.bloodDebrisCount * 2, 2); //Create blood debris
				debrisCreator.CreateDebris(debrisCreator.bloodDebrisCount);
				if (World.FindInstance().currentLevel.HasBoss)
				{
					killer.source = World.FindInstance().currentLevel.chosenBoss;
				}
				HeroStats.IncrementLossStat(killer.source);
				GameMaster.gm.KillPlayer(this);
			}
		}
	}
	/// <summary>
	/// DestroyImmediate removes old power components at once, so AddComponent and the IceBlast
	/// lookup below see only the new ones.
	/// </summary>
	public void SetSuperPowers()
	{
		superPowers.Clear();
		foreach (SuperPower component in GetComponents<SuperPower>())
		{
			DestroyImmediate(component);
		}
		AddPower(power);
		AddPower(power2);
		if (GetComponent<IceBlast>())
		{
			GetComponent<IceBlast>().duration = 5f;
		}
	}
	/// <summary>
	/// Replaces only the first list entry with a new component for the given power.
	/// </summary>
	public void SetSuperPower(Powers power)
	{
		if (superPowers.Count > 0)
			superPowers.RemoveAt(0);
		MonoBehaviour component = CreateSuperpower(power);
		superPowers.Insert(0, (SuperPower)component);
	}
	/// <summary>
	/// The parameter hides the field, so the None case only changes the local value; the GUI then
	/// shows IceBlast. Choosing Granades also reassigns the saved grenade.
	/// </summary>
	private MonoBehaviour CreateSuperpower(Powers power)
	{
		MonoBehaviour newSuperPower = null;
		switch (power)
		{
			case Powers.BulletTime:
				newSuperPower = gameObject.AddComponent<BulletTime>();
				break;
			case Powers.OverCharge:
				newSuperPower = gameObject.AddComponent<Overcharge>();
				break;
			case Powers.Granades:
				newSuperPower = gameObject.AddComponent<Granades>();
				ResetGrenade();
				break;
			case Powers.IceBlast:
				newSuperPower = gameObject.AddComponent<IceBlast>();
				break;
			case Powers.AutoTurret:
				newSuperPower = gameObject.AddComponent<AutoTurretPower>();
				break;
			case Powers.AutoDrone:
				newSuperPower = gameObject.AddComponent<AutoDronePower>();
				break;
			case Powers.None:
				power = Powers.IceBlast;
				newSuperPower = gameObject.AddComponent<IceBlast>();
				break;
		}
		if (power != Powers.Granades) //Don't display super power gui for granades.
		{
			GameMaster.gm.inGameUi.SuperPowerGui(power);
			guiCamera.superPowerUi.SetActualSuperPower(power);
		}
		return newSuperPower;
	}
	/// <summary>
	/// Other powers arrive as inventory items built from prefabs indexed by enum value;
	/// RemoveDouble runs before the item is added and assigned. Only Granades is created directly
	/// and added to superPowers here.
	/// </summary>
	private void AddPower(Powers power)
	{
		if (power != Powers.Granades) // Powers components are added from the inventory
		{
			GameObject basicSuperPower = Instantiate(basicSuperPowersPrefabs[(int)power], sessionData.inventory.transform.position, Quaternion.identity) as GameObject;
			sessionData.inventory.RemoveDouble(basicSuperPower.GetComponent<InventoryItem>());
			sessionData.inventory.inventoryItems.Add(basicSuperPower.GetComponent<InventoryItem>());
			basicSuperPower.GetComponent<InventoryItem>().Assign();
		}
		else
		{
			superPowers.Add((SuperPower)CreateSuperpower(power));
		}
	}
	/// <summary>
	/// Steps to the next power and skips None. Past AutoDrone it reaches 6, the value of
	/// NumElements, and wraps to IceBlast.
	/// </summary>
	public void changeSuperPower(ref Powers power)
	{
		do
		{
			power++;
			if (power == Powers.None)
			{
				power++;
			}
			if (power >= Powers.NumElements)
			{
				power = Powers.IceBlast;
			}
		}
		while (this.power == this.power2);
		SetSuperPowers();
	}
	/// <summary>
	/// Stores an inactive grenade whose explosion is off as the template under the weapon
	/// controller. It fills usages from the first Granades component found in the scene.
	/// </summary>
	public void StartWithGranades()
	{
		GameObject granade = Instantiate(PrefabReference.GetInstance().GetPrefab("Grenade"), GameData.FindInstance().sessionData.inventory.transform.position, Quaternion.identity) as GameObject;
		granade.gameObject.SetActive(false);
		granade.GetComponent<Explosion>().doExplode = false;
		granade.transform.SetParent(playerWeaponController.gameObject.transform);
		GameData.FindInstance().sessionData.player.GetComponent<Granades>().AvailableUsages = UnityEngine.Object.FindObjectOfType<Granades>().maxNumberOfGranades;
		GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade = granade;
	}
	/// <summary>
	/// Adds to the streak, restarts its 3.5 s window and opens a widget on the first ink. Text
	/// scale is 1 plus total over 500, capped at 2: 250 gives 1.5 and 600 gives 2.
	/// </summary>
	public void ConsumeInk(int inkAmount)
	{
		recentlyConsumedInk += inkAmount;
		timeSinceLastInkConsumed = 0f;
		if (recentlyConsumedInkInfo == null)
		{
			GameObject inkInfoInstance = (GameObject)Instantiate(recentlyConsumedInkInfoPrefab, recentlyConsumedInkInfoPrefab.transform.position, Quaternion.identity);
			inkInfoInstance.transform.SetParent(recentlyConsumedInkInfoPrefab.transform.parent);
			recentlyConsumedInkInfo = inkInfoInstance.transform.GetChild(0);
			recentlyConsumedInkAnimator = inkInfoInstance.GetComponent<Animator>();
			inkInfoInstance.SetActive(true);
		}
		float scaleModifier = Mathf.Min(2f, 1f + (recentlyConsumedInk / 500f));
		recentlyConsumedInkInfo.localScale = scaleModifier * recentlyConsumedInkInfoPrefab.transform.GetChild(0).transform.localScale;
		recentlyConsumedInkAnimator.SetBool("Visible", true);
		recentlyConsumedInkAnimator.SetTrigger("Update");
		HeroStats.IncrementStat(HeroStats.StatsNames.InkCollected, inkAmount);
	}
	/// <summary>
	/// Captures the ten sprites only while the list is empty, so later calls keep the first set.
	/// </summary>
	public void GetDefaultPlayerItems()
	{
		if (playerDefaultsItems.Count == 0)
		{
			playerDefaultsItems.Add(CommonTools.FindInHierarchy(transform, "Hat_Front").GetComponent<SpriteRenderer>().sprite);
			playerDefaultsItems.Add(CommonTools.FindInHierarchy(transform, "Hat_Back").GetComponent<SpriteRenderer>().sprite);
			playerDefaultsItems.Add(CommonTools.FindInHierarchy(transform, "Body_01").GetComponent<SpriteRenderer>().sprite);
			playerDefaultsItems.Add(CommonTools.FindInHierarchy(transform, "Arm_01").GetComponent<SpriteRenderer>().sprite);
			playerDefaultsItems.Add(CommonTools.FindInHierarchy(transform, "Arm_02").GetComponent<SpriteRenderer>().sprite);
			playerDefaultsItems.Add(CommonTools.FindInHierarchy(transform, "Glow_01").GetComponent<SpriteRenderer>().sprite);
			playerDefaultsItems.Add(CommonTools.FindInHierarchy(transform, "ShoulderArmor_01").GetComponent<SpriteRenderer>().sprite);
			playerDefaultsItems.Add(CommonTools.FindInHierarchy(transform, "Shoe_02").GetComponent<SpriteRenderer>().sprite);
			playerDefaultsItems.Add(CommonTools.FindInHierarchy(transform, "Shoe_01_Side").GetComponent<SpriteRenderer>().sprite);
			playerDefaultsItems.Add(CommonTools.FindInHierarchy(transform, "Shoe_01_Front").GetComponent<SpriteRenderer>().sprite);
		}
	}
	/// <summary>
	/// Puts back the captured sprites by index and shows the hair renderer again.
	/// </summary>
	public void SetItemsToDefaults()
	{
		GetDefaultPlayerItems();
		CommonTools.FindInHierarchy(transform, "Hat_Front").GetComponent<SpriteRenderer>().sprite = playerDefaultsItems[0];
		CommonTools.FindInHierarchy(transform, "Hat_Back").GetComponent<SpriteRenderer>().sprite = playerDefaultsItems[1];
		((Renderer)CommonTools.FindInHierarchy(transform, "Hair").GetComponent<SpriteRenderer>()).enabled = true;
		CommonTools.FindInHierarchy(transform, "Body_01").GetComponent<SpriteRenderer>().sprite = playerDefaultsItems[2];
		CommonTools.FindInHierarchy(transform, "Arm_01").GetComponent<SpriteRenderer>().sprite = playerDefaultsItems[3];
		CommonTools.FindInHierarchy(transform, "Arm_02").GetComponent<SpriteRenderer>().sprite = playerDefaultsItems[4];
		CommonTools.FindInHierarchy(transform, "Glow_01").GetComponent<SpriteRenderer>().sprite = playerDefaultsItems[5];
		CommonTools.FindInHierarchy(transform, "ShoulderArmor_01").GetComponent<SpriteRenderer>().sprite = playerDefaultsItems[6];
		CommonTools.FindInHierarchy(transform, "Shoe_02").GetComponent<SpriteRenderer>().sprite = playerDefaultsItems[7];
		CommonTools.FindInHierarchy(transform, "Shoe_01_Side").GetComponent<SpriteRenderer>().sprite = playerDefaultsItems[8];
		CommonTools.FindInHierarchy(transform, "Shoe_01_Front").GetComponent<SpriteRenderer>().sprite = playerDefaultsItems[9];
	}
	/// <summary>
	/// Modifier 65 lengthens the dash by that percent; 50 turns 0.1 s into 0.15 s.
	/// </summary>
	public void ResetDashTime()
	{
		dashTimeLeft = dashTime * (1 + (0.01f * GameData.FindInstance().sessionData.inventory.modifiers[65]));
	}
	/// <summary>
	/// With delayed set, waits 0.35 s of scaled time, then shows a green "+N hp" number at 1.2 size
	/// without its background.
	/// </summary>
	public IEnumerator ShowHealAmount(int amount, bool delayed)
	{
		if (!GameData.FindInstance().BuildVersion.isTrailerBuild)
		{
			if (delayed)
			{
				yield return new WaitForSeconds(0.35f);
			}
			Transform hitNumberInstance = (Transform)Instantiate(hitNumber, hitNumberPoint.transform.position, Quaternion.identity);
			hitNumberInstance.GetComponent<HitNumber>().txt = "+" + amount.ToString() + "hp";
			hitNumberInstance.GetComponent<HitNumber>().color = new Color(0f, 1f, 0f, 1f);
			hitNumberInstance.GetComponent<HitNumber>().size = 1.2f;
			hitNumberInstance.GetComponent<HitNumber>().UpdateTxt();
			hitNumberInstance.FindChild("Player_HitNumber_Bgr").gameObject.SetActive(false);
		}
		yield break;
	}
	public void DisplayPlayerComment(List<string> comments)
	{
		// The index is 0 to 3 and is skipped when the list is shorter.
		int textNumber = UnityEngine.Random.Range(0, 4);
		if (textNumber % 10 < comments.Count)
		{
			GameObject comment = GameplayTools.DisplayComicCloud(comments[textNumber % 10], cloudTextTransform, true);
		}
	}
	/// <summary>
	/// Clones the Graphics object and destroys its scripts, leaving a still copy. Its Animator runs
	/// on unscaled time, it sits at x -1000 with rotation and scale reset, and its camera is
	/// switched on, even if inactive.
	/// </summary>
	public GameObject CreatePuppet()
	{
		GameObject puppet = (GameObject)Instantiate(Animator.gameObject, transform.position, Quaternion.Euler(new Vector3(0f, 0f, 0f)));
		puppet.name = "PlayerPuppet";
		puppet.transform.SetParent(GameData.FindInstance().sessionData.transform);
		puppet.GetComponentInChildren<HeadRotation>().transform.localRotation = Quaternion.identity;
		puppet.GetComponentInChildren<Firearm>().transform.localRotation = Quaternion.identity;
		foreach (LightReciever component in puppet.GetComponentsInChildren<LightReciever>())
		{
			UnityEngine.Object.Destroy(component);
			UnityEngine.Object.Destroy(component.gameObject);
		}
		// Animator is not a MonoBehaviour, so it survives this loop and keeps animating the
		// puppet.
		foreach (MonoBehaviour component2 in puppet.GetComponentsInChildren<MonoBehaviour>())
		{
			UnityEngine.Object.Destroy(component2);
		}
		puppet.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
		puppet.GetComponent<Animator>().Rebind();
		puppet.transform.localRotation = Quaternion.identity;
		CommonTools.FindInHierarchy(puppet.transform, "LaserSight").gameObject.SetActive(false);
		puppet.transform.position = new Vector3(-1000f, 0f, 0f);
		puppet.transform.localScale = new Vector3(1f, 1f, 1f);
		puppet.GetComponentInChildren<Camera>(true).gameObject.SetActive(true);
		return puppet;
	}
	/// <summary>
	/// Casts 110 units down against layer 0 and one-way platforms and snaps to the hit. Landing and
	/// fall triggers are cleared so no landing animation plays; with no hit nothing changes.
	/// </summary>
	public void AlignWithGround()
	{
		Vector2 down = Vector2.down;
		RaycastHit2D hit = Physics2D.Raycast(transform.position.ToVector2(), down, 110f, 1 | (1 << LayerMask.NameToLayer("CollisionOneWay")));
		if (hit.transform)
		{
			transform.position = hit.point;
			isOnGround = true;
			timeWasNotOnGround = 0f;
			Animator.ResetTrigger("Land");
			Animator.ResetTrigger("LandMove");
			Animator.ResetTrigger("Fall");
		}
	}
	/// <summary>
	/// Hides everything but the head on a puppet, stops its animator and leaves the head tilted 30
	/// degrees at the root under a mirrored 1.4 scale.
	/// </summary>
	public void PuppetDecapitation(GameObject puppet)
	{
		puppet.transform.FindChild("Body").gameObject.SetActive(false);
		puppet.transform.FindChild("Arm_01_All").gameObject.SetActive(false);
		puppet.transform.FindChild("Shoe_01").gameObject.SetActive(false);
		puppet.transform.FindChild("Shoe_02").gameObject.SetActive(false);
		CommonTools.FindInHierarchy(puppet.transform, "Hat").gameObject.SetActive(false);
		CommonTools.FindInHierarchy(puppet.transform, "HeadAdd").gameObject.SetActive(false);
		((Renderer)CommonTools.FindInHierarchy(puppet.transform, "Hair").GetComponent<SpriteRenderer>()).enabled = true;
		puppet.GetComponentInChildren<Firearm>().gameObject.SetActive(false);
		puppet.GetComponent<Animator>().enabled = false;
		puppet.transform.localScale = new Vector3(-1.4f, 1.4f, 1f);
		Transform head = puppet.transform.FindChild("Head");
		head.localScale = new Vector3(1f, 1f, 1f);
		head.localPosition = new Vector3(0f, 0f, 0f);
		head.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -30f));
	}
	/// <summary>
	/// Waits for the end of the frame, then stops every animator on the puppet and resets body,
	/// head and eyes to a neutral pose facing the given side.
	/// </summary>
	public IEnumerator MotionlessPuppet(GameObject puppet, bool facingLeft)
	{
		yield return new WaitForEndOfFrame();
		foreach (Animator anim in puppet.GetComponentsInChildren<Animator>())
		{
			anim.enabled = false;
		}
		puppet.transform.localScale = new Vector3(facingLeft ? -1 : 1, 1f, 1f);
		puppet.transform.FindChild("Body").transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
		Transform head = puppet.transform.FindChild("Head");
		ResetGivenTranform(head);
		ResetGivenTranform(CommonTools.FindInHierarchy(head, "Eye_01"));
		ResetGivenTranform(CommonTools.FindInHierarchy(head, "Eye_02"));
		head.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
		yield break;
	}
	/// <summary>
	/// Clears scale and rotation; position is left as it is.
	/// </summary>
	public void ResetGivenTranform(Transform givenTransform)
	{
		givenTransform.localScale = new Vector3(1f, 1f, 1f);
		givenTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
	}
	/// <summary>
	/// Tints every child sprite material for 0.08 s of scaled time, then sets survivors to white
	/// rather than to the color they had before.
	/// </summary>
	public IEnumerator HitFlash(Color flashColor)
	{
		SpriteRenderer[] colorableSprites = ((Transform)transform).GetComponentsInChildren<SpriteRenderer>();
		for (int i = 0; i < colorableSprites.Length; i++)
		{
			colorableSprites[i].material.color = flashColor;
		}
		yield return new WaitForSeconds(0.08f);
		for (int i = 0; i < colorableSprites.Length; i++)
		{
			if ((bool)colorableSprites[i])
			{
				colorableSprites[i].material.color = Color.white;
			}
		}
	}
}
