/*
 * Sets up a boss on BossStateMachine2 with an idle state and two shooting states. Both shooting
 * states share the main cannon's firearms and second fire points, aim in front of the boss and use
 * a minimum speed of 20. The flames turret spins every frame, whatever the state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class BossRail03StateMachine : BossStateMachine2 {
    BossStateMachine2.StateInactive stateInactive;

    public GameObject flamesTurret;
    public float turretRotationSpeed;

    public GameObject mainTurret;
    public List<Firearm> mainCannonFirearms;
    public List<Transform> mainCannonSecondFirePoints;

    protected override void Start() {
        // The idle state is constructed first (a state registers itself when constructed), so the
        // machine starts idle.
        stateInactive = new StateInactive(this);
        // Configured for a single-firearm sequence of at least 12 bullets in a row, with a random
        // first firearm. The other state fires 4 chosen firearms with one bullet each.
        var stateShooting3 = new StateShooting2(this) {
            firearms = mainCannonFirearms,
            aimType = StateShootingTemplate.AimType.InFrontOfSelf,
            shootingType = StateShootingTemplate.ShootingType.SingleFirearmSequence,
            secondFirePoints = mainCannonSecondFirePoints,
            bulletsCountModifier = 0,
            minSpeed = 20,
            minNumBulletsInRow = 12,
            randomFirstInSequence = true
        };

        var stateShooting4 = new StateShooting(this) {
            firearms = mainCannonFirearms,
            aimType = StateShootingTemplate.AimType.InFrontOfSelf,
            shootingType = StateShootingTemplate.ShootingType.ChoosenNthFirearms,
            numberOfActiveFirearmsInSerie = 4,
            secondFirePoints = mainCannonSecondFirePoints,
            bulletsCountModifier = 0,
            minSpeed = 20,
            minNumBulletsInRow = 1
        };

        AddState(stateInactive);
        AddState(stateShooting4);
        AddState(stateShooting3);
        base.Start();
    }


    public override void Update() {
        base.Update();
        // Adds turretRotationSpeed × deltaTime degrees about Z each frame, so the spin doesn't
        // depend on frame rate; 90 gives a quarter turn per second.
        flamesTurret.transform.localEulerAngles += new Vector3(0, 0, turretRotationSpeed * Time.deltaTime);
    }
}
