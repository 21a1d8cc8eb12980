/*
 * Keeps the shared charge and usage bookkeeping for the player's super powers and drives their
 * GUI. Hits feed AddCharge. Every actualRequiredCharges charges, one usage is granted, up to
 * MaxUsages. StartPower spends a usage through UsePower, which calls the subclass's ApplyPower.
 * Update recomputes the charge cost each frame and refreshes the cooldown fill and count. Granades
 * skip most GUI handling and use their own usage limit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System.Collections.Generic;

public abstract class SuperPower : MonoBehaviour
{
    public enum PowerType {Instant, OnRelease, StopOnPressAgain}
    public PowerType powerType = PowerType.Instant;

    public int chargingCounter = 0;
    public int numRequiredCharges = 20;
    private int actualRequiredCharges = 10;

    [HideInInspector]
    public bool isPickedUp = false;
    public bool isActive = false;

    public float duration = 1.5f;

    private int availableUsages = 1;

    protected GuiCamera camera;
    protected InGameUI inGameUi;

    private GameObject superPowerActiveParticles;

    protected Animator guiAnimator;
    protected Animator guiFrameAnimator;

    protected SoundTrigger soundSuperPowerStart;
    protected SoundTrigger soundNewCharge;
    protected SoundTrigger soundCantUse;

    public int AvailableUsages {
        get { return availableUsages; }
        set
        {
            availableUsages = value;
        }
    }

    public int MaxUsages {
        // Granades allow 3 plus player parameter 19 usages; every other power allows 1 plus
        // parameter 36.
        get { return (this is Granades) ? (3 + GameData.FindInstance().playerParameters[19].value) : (1 + GameData.FindInstance().playerParameters[36].value); }
    }

    protected virtual void Start()
    {
        camera = GameMaster.gm.guiCamera;
        inGameUi = GameMaster.gm.inGameUi;
        soundCantUse = GameData.FindInstance().sessionData.player.soundCantUse;
        superPowerActiveParticles = PrefabReference.GetInstance().GetPrefab("SuperPower_Active");

        // Without a GUI camera, or for Granades, no GUI is set up and AvailableUsages keeps its
        // default of 1. In the tutorial the power starts empty.
        if (camera && !(this is Granades)) {
            AvailableUsages = MaxUsages;

            soundNewCharge = GameData.FindInstance().sessionData.player.soundNewCharge;
            inGameUi.superPowerCooldown.transform.parent.GetComponent<Animator>().SetBool("Visible", true);
            guiAnimator = (inGameUi.superPowerCooldown.transform.parent.GetComponent<Animator>());
            guiFrameAnimator = camera.superPowerUi.anim;
            soundSuperPowerStart = camera.superPowerUi.GetActualSound();
            inGameUi.superPowerAdd.GetComponent<Animator>().SetTrigger("Full");
            if (World.FindInstance().isTutorial) {
                AvailableUsages = 0;
            }

            inGameUi.superPowerCount.text = AvailableUsages.ToString();
        }
    }

    protected virtual void LevelUp()
    {
        inGameUi.superPowerCooldown.transform.parent.GetComponent<Animator>().SetTrigger("Update");
        GameData.FindInstance().sessionData.heroStats.statsValues[19] = 0;
    }

    protected virtual void Update()
    {
        if (camera && !(this is Granades)) {
            int additionalCharges = GameData.FindInstance().playerParameters[29].value * 5;
            // Example: numRequiredCharges 20, modifier 19 at 25 and parameter 29 at 1 give 20 - 5
            // - 5 = 10 charges per usage. AddCharge reads this value, so before the first Update
            // it is 10.
            actualRequiredCharges = numRequiredCharges - Mathf.RoundToInt(numRequiredCharges * 0.01f * GameData.FindInstance().sessionData.inventory.modifiers[19]) - additionalCharges;
            inGameUi.superPowerCooldown.fillAmount = (float)chargingCounter / (float)actualRequiredCharges;
            inGameUi.superPowerCount.text = AvailableUsages.ToString();
            // At full usages the bar shows full, whatever the counter holds.
            if (availableUsages >= MaxUsages) {
                inGameUi.superPowerCooldown.fillAmount = 1;
            }
        }
    }

    public virtual void StartPower()
    {
        // OnRelease powers do nothing here. StopOnPressAgain toggles: the first press uses the
        // power, the second ends it.
        if (powerType == PowerType.Instant)
        {
            UsePower();
        }

        if (powerType == PowerType.StopOnPressAgain)
        {
            if (!isActive)
            {
                UsePower();
            }
            else
            {
                EndPower();
            }
        }
    }

    public virtual void EndPower()
    {
        isActive = false;
        if (!(this is Granades)) {
            guiFrameAnimator.SetBool("Visible", false);
            // Ending a non-Granade power turns on the firearm after-effect for ten seconds.
            StartCoroutine(AfterEffect());
        }
    }

    public virtual void UsePower()
    {

        // With no usages left, nothing is spent and the CantUse feedback plays.
        if (AvailableUsages > 0)
        {
            soundSuperPowerStart.Play(transform);
            AvailableUsages--;

            ApplyPower();

            if (!(this is Granades)) {

                HeroStats.IncrementStat(HeroStats.StatsNames.SuperpowerUsed, 1);

                inGameUi.superPowerAdd.GetComponent<Animator>().SetTrigger("Idle");
                inGameUi.superPowerCount.text = AvailableUsages.ToString();

                // The shield burst is enabled only when player parameter 40 is positive, and its
                // radius scales with the same value.
                if (GameData.FindInstance().playerParameters[40].value > 0)
                {
                    GameData.FindInstance().sessionData.player.superPowerShield.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            guiAnimator.SetTrigger("CantUse");
            soundCantUse.Play(transform);
        }

    }

    protected virtual void ApplyPower()
    {
        isActive = true;
    }

    public void AddCharge(DamageInfo damageInfo)
    {
        inGameUi.superPowerCount.text = AvailableUsages.ToString();
        if (AvailableUsages < MaxUsages)
        {
            // A stomp adds inventory modifier 63 (truncated to int) when that modifier is
            // positive; every other hit adds 1.
            chargingCounter += (damageInfo.type == DamageType.Stomp && GameData.FindInstance().sessionData.inventory.modifiers[63] > 0) ? (int)GameData.FindInstance().sessionData.inventory.modifiers[63] : 1;
            if (chargingCounter >= actualRequiredCharges)
            {
                // Ready plays only when the power goes from empty to usable.
                if (availableUsages == 0) {
                    guiAnimator.SetTrigger("Ready");
                    soundNewCharge.Play(transform);
                }
                // Leftover charge carries over. With 10 required, a counter of 9 plus a stomp
                // worth 3 gives 12, so one usage is added and 2 is kept. At most one usage is
                // added per call.
                chargingCounter -= actualRequiredCharges;
                availableUsages++;

                inGameUi.superPowerAdd.GetComponent<Animator>().SetTrigger("Full");
                
                inGameUi.superPowerCooldown.fillAmount = 0;
                inGameUi.superPowerGuiPopUp.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue("SuperPower.PowerReady");
                inGameUi.superPowerGuiPopUp.GetComponentInChildren<Animator>().SetTrigger("Show");
            }
        }
    }

    public void AddUsage(int usages)
    {
        AvailableUsages += usages;
        // The addition is not capped at MaxUsages. The Full animation plays at or above the cap,
        // except in the tutorial.
        if (AvailableUsages >= MaxUsages && !World.FindInstance().isTutorial)
        {
            inGameUi.superPowerAdd.GetComponent<Animator>().SetTrigger("Full");
        }
    }


    public IEnumerator AfterEffect()
    {
        // Assumes a PlayerWeaponController on the same object.
        GetComponent<PlayerWeaponController>().firearm.afterEffect = true;
        yield return new WaitForSeconds(10);
        GetComponent<PlayerWeaponController>().firearm.afterEffect = false;
    }
}
