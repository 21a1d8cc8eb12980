/*
 * Sets up a rail boss from the shared BossStateMachine2 states. It has an inactive state plus
 * main-cannon and rocket states, fed with the inspector's firearm and fire-point lists, both
 * aiming in front of the boss with no bullet-count scaling. Each frame the main turret turns
 * toward the player. canShoot is tied to moveToPoint.isBehindScene, so the boss fires only after
 * being in view for a while.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossRail01StateMachine : BossStateMachine2
{
    public GameObject mainTurret;
    public MoveToPoint moveToPoint;
    public List<Firearm> mainCannonFirearms;
    public List<Transform> mainCannonSecondFirePoints;
    public List<Firearm> sideRocketsFirearms;
    public List<Transform> sideRocketsSecondFirePoints;

    public float mainTurretRotationSpeed = 40.0f;
    public int mainCannonBulletMinSpeed = 22;
    public int rocketMinSpeed = 18;

    BossStateMachine2.StateInactive stateInactive;

    protected override void Start()
    {
        stateInactive = new BossStateMachine2.StateInactive(this);
        // Object initializers configure the template states before AddState registers them;
        // base.Start runs only after all three are added.
        BossStateMachine2.StateShooting stateMainCannon = new BossStateMachine2.StateShooting(this)
        {
            firearms = mainCannonFirearms,
            aimType = BossStateMachine2.StateShootingTemplate.AimType.InFrontOfSelf,
            secondFirePoints = mainCannonSecondFirePoints,
            bulletsCountModifier = 0.0f,
            minSpeed = mainCannonBulletMinSpeed,
            minNumBulletsInRow = 1
        };

        BossStateMachine2.StateShooting2 stateRockets = new BossStateMachine2.StateShooting2(this)
        {
            firearms = sideRocketsFirearms,
            aimType = BossStateMachine2.StateShootingTemplate.AimType.InFrontOfSelf,
            shootingType = BossStateMachine2.StateShootingTemplate.ShootingType.SingleFirearmSequence,
            secondFirePoints = sideRocketsSecondFirePoints,
            bulletsCountModifier = 0.0f,
            minSpeed = rocketMinSpeed,
            minNumBulletsInRow = 1
        };

        AddState(stateInactive);
        AddState(stateMainCannon);
        AddState(stateRockets);

        base.Start();
    }

    public override void Update()
    {
        base.Update();

        FirearmToPlayerRotation(mainTurret, mainTurretRotationSpeed);

        // Runs on every frame that shooting is off while the boss is in view, so a delay starts on
        // each such frame until one of them turns canShoot back on.
        if (!canShoot && !moveToPoint.isBehindScene)
        {
            StartCoroutine(DelayShootWhileBehindScene());
        }

        // Going behind the scene again disables shooting right away; a pending delay only
        // turns it back on while the boss is in view.
        if (moveToPoint.isBehindScene)
        {
            canShoot = false;
        }
    }

    public IEnumerator DelayShootWhileBehindScene()
    {
        // The position is checked again after the wait, so a boss that went back behind the scene
        // meanwhile stays unable to shoot.
        yield return new WaitForSeconds(1.5f);
        if (!moveToPoint.isBehindScene)
        {
            canShoot = true;
        }
    }
}
