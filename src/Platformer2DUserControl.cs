using UnityEngine;

/// <summary>
/// The required component guarantees that the GetComponent call in Awake finds a
/// PlatformerCharacter2D, which every other method uses without a null check.
/// </summary>
[RequireComponent(typeof(PlatformerCharacter2D))]
public class Platformer2DUserControl : MonoBehaviour
{
    PlatformerCharacter2D character;
    /// <summary>
    /// Jump request set on a press edge in Update and cleared at the end of ProcessInput, so the
    /// character sees it for exactly one frame.
    /// </summary>
    bool jump;
    /// <summary>
    /// Drop-through request for one-way platforms; Update resets it at the start of every frame, so
    /// it also lasts one frame.
    /// </summary>
    bool fall;
    bool jetpack;
    bool crouch;
    /// <summary>
    /// Crouch state from the previous ProcessInput call, used to detect the frame when crouching
    /// begins.
    /// </summary>
    bool wasCrouch;
    TimeManager timeManager;
    /// <summary>
    /// This class only ever sets the flag and increments the counter; both are public, so any reset
    /// happens outside this class.
    /// </summary>
    public bool jumpCancel = false;
    public float jumpCancelCount = 0;
    bool wasStompInput = false;
    bool wasJumpInput = false;
    bool wasDashInput = false;
    bool wasDashing = false;
    /// <summary>
    /// Seconds the combined jump input has been held without a break; it drops to zero on the first
    /// frame the input is released.
    /// </summary>
    float timeHoldingJump = 0;

    void Awake()
    {
        character = GetComponent<PlatformerCharacter2D>();
    }

    public void LevelStart()
    {
        // The component stays active only in scenes whose loaded level name contains "Room".
        enabled = UnityEngine.Application.loadedLevelName.Contains("Room");
    }


    void Start()
    {
        // Looks up the TimeManager on the object tagged "GM"; the developer speed keys below
        // depend on it.
        timeManager = GameObject.FindGameObjectWithTag("GM").GetComponent<TimeManager>();
    }

    void Update()
    {
        fall = false;

        // While the character is out of control, no input is read and ProcessInput is skipped too.
        if (!character.isInControl) return;

        // Jump counts as held through the trigger axis past 0.5 or either jump button, so edge
        // detection below uses this combined value as well as the button events.
        bool jumpInput = Input.GetAxis("JumpTrigger") > 0.5f || Input.GetButton("Jump") || Input.GetButton("Jump2");

        if (jumpInput)
            timeHoldingJump += Time.deltaTime;
        else
            timeHoldingJump = 0;

        if (Input.GetButtonDown("Jump") || Input.GetButtonDown("Jump2") || (jumpInput == true && wasJumpInput == false) || timeHoldingJump > 99990.6f)
        {
            // A jump press while crouched on a one-way platform becomes a drop-through instead of
            // a jump.
            if (crouch && character.isOnOneWayCollision)
            {
                jump = false;
                fall = true;
            }
            else
            {
                jump = true;
                fall = false;
            }
        }

        // crouch and wasCrouch are written by ProcessInput, which runs later in the frame, so this
        // edge is the one recorded on the previous frame.
        if (crouch && !wasCrouch && character.isOnOneWayCollision)
        {
            jump = false;
            fall = true;
        }

        if (Input.GetButtonUp("Jump") || Input.GetButtonUp("Jump2") || (jumpInput == false && wasJumpInput == true))
        {
            // Releasing jump in the air sets the cancel flag, at most twice while the counter
            // stays below 2.
            if (character.isOnGround == false && jumpCancelCount < 2)
            {
                jumpCancel = true;
                jumpCancelCount++;
            }
        }

        wasJumpInput = jumpInput;
        
        // Stomp input means the stick is pushed down past -0.5 with horizontal under 0.33, or the
        // Stomp axis is positive; the horizontal limit keeps diagonal down-presses from counting.
        bool stompInput = (Input.GetAxis("Vertical") < -0.5f && Mathf.Abs(Input.GetAxis("Horizontal")) < 0.33f) || Input.GetAxis("Stomp") > 0;
        jetpack = jumpInput;

        // Stomping triggers only on the rising edge of the input, only in the air and only when
        // the tutorial allows it; any dash in progress is stopped before the stomp begins.
        if (stompInput && !wasStompInput && !character.isOnGround && !character.tutorialBlockStomping)
        {
            character.isStomping = true;
            character.stompTimeLeft = 2;
            character.StopDash();
            character.StartStomp();
            character.StompPlayer();
            HeroStats.IncrementStat(HeroStats.StatsNames.StompsUsed, 1);
        }

        wasStompInput = stompInput;

        if (Input.GetButtonDown("SuperPower1"))
        {
            character.superPowers[0].StartPower();
        }
        // Unlike the first power, the second power can neither start nor end while the world map
        // canvas is enabled.
        if (Input.GetButtonDown("SuperPower2") && !(World.FindInstance().worldMap.canvas.enabled))
        {
            character.superPowers[1].StartPower();
        }

        // Powers of type OnRelease end when their button is released; other types are left to end
        // on their own.
        if (Input.GetButtonUp("SuperPower1") && character.superPowers[0].powerType == SuperPower.PowerType.OnRelease)
        {
            character.superPowers[0].EndPower();
        }

        if (Input.GetButtonUp("SuperPower2") && character.superPowers[1].powerType == SuperPower.PowerType.OnRelease && !(World.FindInstance().worldMap.canvas.enabled))
        {
            character.superPowers[1].EndPower();
        }



        // Developer hotkeys are registered every frame and polled only when this condition holds.
        if (UnityEngine.Application.isEditor || GameData.FindInstance().BuildVersion.isTrailerBuild || GameData.FindInstance().BuildVersion.isExpoBuild && Input.GetKey(KeyCode.RightControl))
        {
            DeveloperTools.registerKey(KeyCode.H, "ADD HP");
            if (Input.GetKeyDown(KeyCode.H))
            {
                GameData.FindInstance().sessionData.AddHP(20);
            }
            DeveloperTools.registerKey(KeyCode.X, "Kill player");
            if (Input.GetKeyDown(KeyCode.X))
            {
                GameMaster.gm.KillPlayer(character);

            }
            DeveloperTools.registerKey(KeyCode.V, "Free Grenades");
            if (Input.GetKeyDown(KeyCode.V))
            {
                GameData.FindInstance().sessionData.player.GetComponent<Granades>().CheatGrenades();

            }
            DeveloperTools.registerKey(KeyCode.B, "SuperPowerUsages");
            if (Input.GetKeyDown(KeyCode.B))
            {
                character.superPowers[0].AddUsage(100);
            }

            DeveloperTools.registerKey(KeyCode.Y, "Kill all enemies");
            if (Input.GetKeyDown(KeyCode.Y))
            {
                var enemies = CommonTools.FindObjectsOfTypeInScene<DamageableObjectEnemy>(false);
                foreach (var enemy in enemies)
                {
                    enemy.Kill(Vector3.zero);
                }

            }

            DeveloperTools.registerKey(KeyCode.Keypad1, "Speed 0.1");

            if (Input.GetKeyDown(KeyCode.Keypad1))
            {
                // Keypad1 toggles slow motion: if the time scale is above 0.03 it sets the
                // bullet-time modifier to 0.03, otherwise it resets time.
                if (Time.timeScale > 0.03f)
                {
                    timeManager.bulletTimeModifier = 0.03f;

                }
                else
                {
                    timeManager.ResetTime();
                }
            }
            DeveloperTools.registerKey(KeyCode.Keypad2, "Speed 0.2");
            if (Input.GetKeyDown(KeyCode.Keypad2))
                timeManager.SetDamageTime(0.2f, 9999999f);
            DeveloperTools.registerKey(KeyCode.Keypad3, "Speed 0.3");
            if (Input.GetKeyDown(KeyCode.Keypad3))
                timeManager.SetDamageTime(0.3f, 9999999f);
            DeveloperTools.registerKey(KeyCode.Keypad5, "Speed 0.5");
            if (Input.GetKeyDown(KeyCode.Keypad5))
                timeManager.SetDamageTime(0.5f, 9999999f);
            DeveloperTools.registerKey(KeyCode.Keypad6, "Speed 1.0");
            if (Input.GetKeyDown(KeyCode.Keypad6))
                timeManager.SetDamageTime(1f, 0);
            DeveloperTools.registerKey(KeyCode.Keypad7, "Gravity -9.81");
            if (Input.GetKeyDown(KeyCode.Keypad7))
                Physics2D.gravity = new Vector2(0, -9.81f);
            DeveloperTools.registerKey(KeyCode.Keypad8, "Gravity -3.81");
            if (Input.GetKeyDown(KeyCode.Keypad8))
                Physics2D.gravity = new Vector2(0, -3.81f);
            DeveloperTools.registerKey(KeyCode.Return, "Reload level");
            if (Input.GetKeyDown(KeyCode.Return))
                UnityEngine.Application.LoadLevel(UnityEngine.Application.loadedLevel);

            DeveloperTools.registerKey(KeyCode.O, "Super jump");
            if (Input.GetKeyDown(KeyCode.O))
                character.GetComponent<Rigidbody2D>().AddForce(new Vector2(10000, 100000) * TimeManager.LegacyForceMultiplier / Time.timeScale);

            DeveloperTools.registerKey(KeyCode.Insert, "Change Selected Variant");
            if (Input.GetKeyDown(KeyCode.Insert))
            {
                World.FindInstance().currentLevel.DevNextSelectedVariant();
            }
            DeveloperTools.registerKey(KeyCode.I, "Next variant");

            if (Input.GetKeyDown(KeyCode.I))
            {
                World.FindInstance().currentLevel.DevNextVariant();
            }
            DeveloperTools.registerKey(KeyCode.KeypadDivide, "Next worldSubIndex");
            if (Input.GetKeyDown(KeyCode.KeypadDivide))
            {

                // The sub-world index cycles 0, 1, 2, 0, and the level is reloaded so the new
                // index takes effect.
                int devSubWorld = World.FindInstance().worldSubIndex;
                devSubWorld++;
                if (devSubWorld > 2)
                    devSubWorld = 0;
                World.FindInstance().worldSubIndex = devSubWorld;
                UnityEngine.Application.LoadLevel(UnityEngine.Application.loadedLevel);

            }
            DeveloperTools.registerKey(KeyCode.KeypadMultiply, "Next worldIndex");

            if (Input.GetKeyDown(KeyCode.KeypadMultiply))
            {
                // The world index alternates between 0 and 1, followed by the same reload.
                int devWorld = World.FindInstance().worldIndex;
                devWorld++;
                if (devWorld > 1)
                    devWorld = 0;
                World.FindInstance().worldIndex = devWorld;
                UnityEngine.Application.LoadLevel(UnityEngine.Application.loadedLevel);

            }
            DeveloperTools.registerKey(KeyCode.L, "Toggle immortality");

            if (Input.GetKeyDown(KeyCode.L))
            {
                DeveloperTools.isPlayerImmortal = !DeveloperTools.isPlayerImmortal;
            }
            DeveloperTools.registerKey(KeyCode.ScrollLock, "CheatItemsPanel");

            if (Input.GetKeyDown(KeyCode.ScrollLock))
            {
                UIRoot.Get.transform.GetComponentInChildren<CheatItemsPanel>(true).gameObject.SetActive(true);
            }

            DeveloperTools.registerKey(KeyCode.PageDown, "CheatBossPanel");

            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                UIRoot.Get.transform.GetComponentInChildren<CheatsBossPanel>(true).gameObject.SetActive(true);
            }
        }






        // With immortality on, or in a trailer build, health is set back to maximum every frame
        // rather than damage being blocked.
        if (DeveloperTools.isPlayerImmortal || GameData.FindInstance().BuildVersion.isTrailerBuild) { GameData.FindInstance().sessionData.playerData.Health = GameData.FindInstance().sessionData.playerData.MaxHealth; }

        ProcessInput();


    }

    void ProcessInput()
    {
        if (!character.isInControl) return;

        // The old crouch value is saved before the new one is read, which gives Update its crouch
        // edge.
        wasCrouch = crouch;
        // Read the inputs.
        crouch = Input.GetAxisRaw("Vertical") < -0.5f;

        // Releasing Down or S forces crouch off for that frame, even if the raw vertical axis is
        // still below -0.5.
        if (Input.GetKeyUp(KeyCode.DownArrow) || Input.GetKeyUp(KeyCode.S))
            crouch = false;

        float h = Input.GetAxis("Horizontal");

        // Any horizontal input sets both the stored dash direction and the current dash direction
        // from the sign of h.
        if (h > 0)
            character.dashDirection = character.dashDirectionNow = 1;
        else if (h < 0)
            character.dashDirection = character.dashDirectionNow = -1;

        // With no horizontal input, the dash direction falls back to facing, but not during a dash
        // or on the frame after one ends, so a dash keeps its direction to the end.
        if (h == 0 && character.facingRight && !character.isDashing && !wasDashing)
            character.dashDirection = 1;
        if (h == 0 && !character.facingRight && !character.isDashing && !wasDashing)
            character.dashDirection = -1;

        wasDashing = character.isDashing;


        // Pass all parameters to the character control script.
        character.ProcessInput(h, crouch, jump, jetpack, fall, jumpCancel);

        // Dash counts as held through the Fire2 button or any nonzero Dash axis.
        bool dashInput = Input.GetButton("Fire2") || Input.GetAxis("Dash") != 0;



        if (dashInput)
        {
            // A dash starts on a fresh press, or while the button is held on the ground, unless
            // jump was held last frame and the body is still moving upward; holding dash therefore
            // re-dashes on landing but not at jump takeoff.
            if (!wasDashInput
            || (character.isOnGround && (!wasJumpInput || character.thisRigidbody.velocity.y <= 0)))
            {
                // isDashingAllowed must stay below 1 plus the DashReloadTime modifier; with a
                // modifier of 0 it must be under 1, and dashing is also blocked during a stomp.
                if (!character.tutorialBlockDashing && character.isDashingAllowed < (1 + GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.DashReloadTime]) && !character.isStomping)
                {
                    if (!character.isDashing)
                    {
                        character.StartDash();
                    }
                    else
                    {
                        // Holding dash on the ground during an active dash restarts its timer, so
                        // a ground dash lasts as long as the button is held.
                        if (character.isOnGround)
                            character.ResetDashTime();
                    }
                }
            }
        }
        // Releasing dash ends the dash at once, whether it was on the ground or in the air.
        if (!dashInput && character.isDashing)
        {
            character.StopDash();
        }
        wasDashInput = dashInput;
        // Reset the jump input once it has been used.
        jump = false;


    }
}
