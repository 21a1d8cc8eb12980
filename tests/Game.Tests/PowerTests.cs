/*
 * Tests super powers and pause in the room start, through PlayerRig. Equip saves the chosen power
 * under "HC.SuperPower" before building the rig, so superPowers[0] is that power and
 * superPowers[1] is grenades. Powers are used through Press, which holds a button for one frame
 * and then runs extra frames so the effect can play out. Modifiers are set by raw index, and
 * timings are counted at 60 frames per second. The pause tests build through PausePanel, which
 * presses Pause twice first so that later presses reach the pause panel.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Powers = PlatformerCharacter2D.Powers;

// Super powers and pause, in the start's first room (PlayerRig of PlayerTests).
public class PowerTests : StandInTest
{
    PlayerRig rig;
    PlatformerCharacter2D Player => rig.player;
    List<float> Modifiers => rig.session.inventory.modifiers;
    int Stat(HeroStats.StatsNames stat) => rig.session.heroStats.statsValues[(int)stat];

    // The loadout's power (saved customisation), given to the player when it is reset at start.
    SuperPower Equip(Powers power)
    {
        PlayerPrefs.SetInt("HC.SuperPower", (int)power);
        rig = PlayerRig.Build();
        return Player.superPowers[0];
    }

    /// <summary>
    /// The button is held for one frame, then frames more run with it released; the default of 1 is
    /// enough for a single press to be read.
    /// </summary>
    void Press(string button, int frames = 1) { Input.SetButton(button, true); StandIn.RunFrames(1); Input.SetButton(button, false); StandIn.RunFrames(frames); }

    [Fact]
    public void TheDefaultIceBlastIsSpentAndThenRefused()
    {
        SuperPower power = Equip(Powers.IceBlast);
        Assert.IsType<IceBlast>(power);
        Assert.IsType<Granades>(Player.superPowers[1]);
        // The default power starts with one use; once spent, a second press is refused and the use
        // count stays at 1.
        Assert.Equal(1, power.AvailableUsages);
        Press("SuperPower1", 30);
        Assert.Equal(0, power.AvailableUsages);
        Assert.Equal(1, Stat(HeroStats.StatsNames.SuperpowerUsed));
        Assert.False(power.isActive);
        Assert.True(Player.GetComponent<PlayerWeaponController>().firearm.afterEffect);
        Press("SuperPower1");
        Assert.Equal(1, Stat(HeroStats.StatsNames.SuperpowerUsed));
        rig.AssertNoErrors();
    }

    [Fact]
    public void TheIceBlastFreezesTheEnemiesInItsRadius()
    {
        Equip(Powers.IceBlast);
        DamageableObjectEnemy near = rig.Enemy(rig.spawn + new Vector3(5f, 0f, 0f));
        // One enemy 5 units away and one 30 away; only the near one is frozen.
        DamageableObjectEnemy far = rig.Enemy(rig.spawn + new Vector3(30f, 0f, 0f));
        StandIn.RunFrames(1);
        Press("SuperPower1", 30);
        Assert.True(near.isFrozen);
        Assert.False(far.isFrozen);
        rig.AssertNoErrors();
    }

    [Theory]
    [InlineData(DamageType.Normal, 0f, 20)]
    [InlineData(DamageType.Stomp, 5f, 4)]
    public void HitsChargeANewUse(DamageType type, float stompCharges, int hits)
    {
        SuperPower power = Equip(Powers.IceBlast);
        Press("SuperPower1", 30);
        Modifiers[63] = stompCharges;
        // Normal hits need 20 charges for a use. With index 63 set to 5, stomps need only 4. Once
        // the use is back, a further charge leaves chargingCounter at 0.
        for (int i = 0; i < hits - 1; i++) power.AddCharge(new DamageInfo { type = type });
        Assert.Equal(0, power.AvailableUsages);
        power.AddCharge(new DamageInfo { type = type });
        Assert.Equal(1, power.AvailableUsages);
        power.AddCharge(new DamageInfo { type = type });
        Assert.Equal(0, power.chargingCounter);
        rig.AssertNoErrors();
    }

    [Theory]
    [InlineData(0f, 6f)]
    [InlineData(50f, 9f)]
    public void BulletTimeSlowsTheWorldForItsDuration(float longer, float seconds)
    {
        SuperPower power = Equip(Powers.BulletTime);
        Assert.Same(rig.guiCamera.superPowerUi.superPowerApperances[(int)Powers.BulletTime].superPowerSoundTrigger, rig.guiCamera.superPowerUi.GetActualSound());
        Modifiers[31] = longer;
        Press("SuperPower1");
        // Time runs at 0.6 while bullet time is active.
        Assert.Equal(0.6f, Time.timeScale, 3);
        Input.SetAxis("Horizontal", 1f);
        StandIn.RunFrames(2);
        // Speed is divided by 0.6 (10 → 16.67) and gravity by 0.6² = 0.36, so the player keeps its
        // normal pace in real time.
        Assert.Equal(10f / 0.6f, rig.body.velocity.x, 2);
        Assert.Equal(1f / 0.36f, rig.body.gravityScale, 2);
        // The base time is 6 s, and index 31 at 50 makes it 9 s. (6 - 0.2) / 0.6 × 60 = 580 frames
        // lands just before the end, and 30 more frames pass it.
        StandIn.RunFrames((int)((seconds - 0.2f) / 0.6f * 60f));
        Assert.True(power.isActive);
        StandIn.RunFrames(30);
        Assert.False(power.isActive);
        Assert.Equal(1f, Time.timeScale);
        rig.AssertNoErrors();
    }

    [Theory]
    [InlineData(0f, 0f, 10f, 1.2f, 40f)]
    [InlineData(50f, 50f, 15f, 1.8f, 60f)]
    public void OverchargeRaisesDamageAndCriticalsForItsDuration(float longer, float stronger, float seconds, float damage, float critical)
    {
        Equip(Powers.OverCharge);
        // Index 31 lengthens the power and index 32 strengthens it. At 50 each, 10 s becomes 15 s,
        // damage 1.2 becomes 1.8 and critical chance 40 becomes 60.
        Modifiers[31] = longer;
        Modifiers[32] = stronger;
        Firearm firearm = Player.GetComponent<PlayerWeaponController>().firearm;
        Press("SuperPower1");
        Assert.Equal(damage, firearm.overchargingModifier, 3);
        Assert.Equal(critical, firearm.overchargingCritcal);
        // 20 frames before the end the boost still holds; 30 frames later damage is back to 1 and
        // critical chance to 0.
        StandIn.RunFrames((int)(seconds * 60f) - 20);
        Assert.Equal(damage, firearm.overchargingModifier, 3);
        StandIn.RunFrames(30);
        Assert.Equal(1f, firearm.overchargingModifier);
        Assert.Equal(0f, firearm.overchargingCritcal);
        rig.AssertNoErrors();
    }

    [Fact]
    public void TheDronePowerSendsADroneToItsPoint()
    {
        AutoDronePower power = (AutoDronePower)Equip(Powers.AutoDrone);
        Press("SuperPower1");
        FlyingDrone drone = power.autoDroneGameObject.GetComponent<FlyingDrone>();
        Vector3 point = Player.transform.Find("DronePosition").position;
        // The drone starts toward the DronePosition point at a speed of 3, and within 120 frames
        // it is less than 0.1 away from it.
        Assert.Equal((Vector2)(point - Player.transform.position).normalized * 3f, drone.GetComponent<Rigidbody2D>().velocity);
        StandIn.RunFrames(120);
        Assert.True((drone.transform.position - point).magnitude < 0.1f);
        rig.AssertNoErrors();
    }

    [Fact]
    public void TheTurretPackIsThrownOnceWhileItLasts()
    {
        SuperPower power = Equip(Powers.AutoTurret);
        // One extra use gives two. The second press, made while the pack is still out, is refused
        // and leaves 1.
        power.AddUsage(1);
        Press("SuperPower1");
        GameObject pack = GameObject.Find("TurretPack(Clone)");
        Assert.Equal(50f, pack.GetComponent<Rigidbody2D>().velocity.magnitude, 3);
        Press("SuperPower1");
        Assert.Equal(1, power.AvailableUsages);
        rig.AssertNoErrors();
    }

    [Fact]
    public void WithTheShieldSkillAUseSendsOutTheShield()
    {
        // The saved skill flag makes each power use also send out the shield.
        PlayerPrefs.SetInt("SuperPowerShield", 1);
        Equip(Powers.IceBlast);
        Press("SuperPower1");
        Assert.True(Player.superPowerShield.gameObject.activeSelf);
        StandIn.RunFrames(2);
        Assert.True(Player.superPowerShield.transform.localScale.x > 1f);
        GameObject shot = new GameObject("Shot");
        shot.tag = "EnemyAmmo";
        shot.AddComponent<Rigidbody2D>();
        shot.AddComponent<Ammo>().fxAmmoHit = StandIn.NewPrefab("Hit").AddComponent<ParticleSystem>();
        StandIn.RunFrames(1);
        // The trigger message is sent directly; the enemy shot is destroyed, and the shield is
        // gone 60 frames later.
        Player.superPowerShield.SendMessage("OnTriggerEnter2D", shot.AddComponent<CircleCollider2D>());
        StandIn.RunFrames(60);
        Assert.True(shot == null);
        Assert.False(Player.superPowerShield.gameObject.activeSelf);
        rig.AssertNoErrors();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GrenadesAreThrownUnlessTheMapIsOpen(bool mapOpen)
    {
        Equip(Powers.IceBlast);
        Granades grenades = Player.GetComponent<Granades>();
        Assert.Equal(3, grenades.AvailableUsages);
        // While the map button is held, the grenade press is refused: 3 usages stay and nothing is
        // counted.
        Input.SetButton("ShowMap", mapOpen);
        StandIn.RunFrames(1);
        Press("SuperPower2");
        Assert.Equal(mapOpen ? 3 : 2, grenades.AvailableUsages);
        Assert.Equal(mapOpen ? 0 : 1, Stat(HeroStats.StatsNames.GrenadesUsed));
    }

    // --- Pause ---

    // The start's pause panel. In a room start the first Pause shows the menu's main panel
    // (MainMenu.Start outside the editor) and the next closes it.
    PauseMenuPanel PausePanel()
    {
        rig = PlayerRig.Build();
        Press("Pause");
        Press("Pause");
        return rig.uiRoot.GetComponentInChildren<PauseMenuPanel>(true);
    }

    [Fact]
    public void PauseStopsTimeAndControlUntilPressedAgain()
    {
        PauseMenuPanel pause = PausePanel();
        Modifiers[1] = 0;
        // Slowed time of 0.5 is set before pausing, so resuming must return to 0.5 rather than 1.
        rig.timeManager.SetDamageTime(0.5f, 10f);
        StandIn.RunFrames(1);
        Press("Pause");
        Assert.True(pause.gameObject.activeInHierarchy);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(rig.timeManager.enabled);
        Assert.False(Player.isInControl);
        // Pausing zeroes the body's velocity, and horizontal input has no effect while paused.
        Assert.Equal(Vector2.zero, rig.body.velocity);
        Input.SetAxis("Horizontal", 1f);
        StandIn.RunFrames(3);
        Assert.Equal(0f, rig.body.velocity.x);
        Press("Pause");
        Assert.Equal(0.5f, Time.timeScale);
        Assert.True(rig.timeManager.enabled);
        Assert.True(Player.isInControl);
        Assert.False(pause.mainMenu.gameObject.activeSelf);
        // Opened again, the panel does not take the opening press as a second one.
        Press("Pause");
        Assert.True(pause.gameObject.activeInHierarchy);
        rig.AssertNoErrors();
    }

    [Theory]
    [InlineData("dead")]
    [InlineData("map")]
    [InlineData("cutscene")]
    public void ThePauseMenuStaysShutWhileSomethingElseHoldsTheScreen(string what)
    {
        PauseMenuPanel pause = PausePanel();
        if (what == "dead") Player.isDead = true;
        if (what == "map") rig.world.worldMap.canvas.enabled = true;
        if (what == "cutscene") rig.ui.openNextPageCutscene.SetActive(true);
        // Death, an open map or an active cutscene each keep the pause menu shut, and time stays
        // at 1.
        Press("Pause");
        Assert.False(pause.gameObject.activeInHierarchy);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void APauseOverAPauseResumesAtNormalSpeed()
    {
        rig = PlayerRig.Build();
        // Two pauses in a row, then a single UnPause, must still bring back normal speed and
        // control.
        rig.gm.Pause(rig.uiRoot);
        rig.gm.Pause(rig.uiRoot);
        rig.gm.UnPause();
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Player.isInControl);
    }
}
