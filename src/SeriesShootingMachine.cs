/*
 * Extends ShootingStateMachine with a burst attack, and Start registers StateShooting as its
 * shooting state. That state fires bulletsInSeries shots spaced by timeBetweenBullets while an aim
 * point moves toward the player. It then shifts to the seeing or not-seeing state. SearchPlayer
 * additionally requires a clear line to the player from the second fire point or the head.
 */
using UnityEngine;

public class SeriesShootingMachine : ShootingStateMachine {
    [Header ("Series Shooting")]
    public int bulletsInSeries = 3;
    public float timeBetweenBullets = 0.2f;
    public float timeBetweenSeries = 1;
    public float rotationUnitPerFrame = 1f;

    /// <summary>
    /// Time since the last series ended. StateShooting resets it, and Update adds frame time to it.
    /// </summary>
    protected float timeSinceLastShooting = 0f;
    public bool independentRotateDuringSeries = false;
    protected float angleToReturn;
    protected bool isSideTower;

    protected override void Start () {
        base.Start ();
        AddState (new StateShooting (this));
        shootingState = typeof (StateShooting);
    }

    public override void Update () {
        base.Update ();
        timeSinceLastShooting += Time.deltaTime;
    }

    /// <summary>
    /// Counts the player as seen only when the base check succeeds and a ray over whatToHit reaches
    /// the player object first, from secondFirePoint or else from enemyHead. Each ray is as long as
    /// the distance, so nothing beyond the player counts.
    /// </summary>
    public override bool SearchPlayer () {
        bool playerSeen = base.SearchPlayer ();
        if (playerSeen) {
            RaycastHit2D hit;
            hit = Physics2D.Raycast (secondFirePoint.position, playerSeenTransform.position - secondFirePoint.position, (playerSeenTransform.position - secondFirePoint.position).magnitude, (int)whatToHit);
            if (hit.collider != null && hit.collider.gameObject == player.gameObject)
                return true;
            hit = Physics2D.Raycast (enemyHead.position, playerSeenTransform.position - enemyHead.position, (playerSeenTransform.position - enemyHead.position).magnitude, (int)whatToHit);
            if (hit.collider != null && hit.collider.gameObject == player.gameObject)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Flips toward the player first. The firearm turns only if no flip happened this frame, and
    /// the head turns within its limits.
    /// </summary>
    public override void RotateToPlayerDirection () {
        FlipToPlayer ();
        if (isFirearmRotatable && !flippedThisFrame)
            FirearmRotation (playerSeenTransform.position, firearmRotationSpeed, 15);
        if (isLookingAtPlayer)
            HeadRotation (playerSeenTransform.position, upHeadLimit, downHeadLimit);
    }

    //===================================================
    //          STATES
    //===================================================

    public class StateShooting : State<SeriesShootingMachine> {
        int bulletsCounter;
        float actualSerieTime;

        /// <summary>
        /// Aim point that trails the player, moved rotationUnitPerFrame units per frame toward the
        /// player's center.
        /// </summary>
        Vector2 actualSeeingPosition;

        public StateShooting (SeriesShootingMachine machine) : base (machine) {

        }

        public override void OnEnter (State previousState) {
            bulletsCounter = 0;
            actualSerieTime = 0;
            // Starts at the player's seen position when any tracking is on, and at the origin
            // otherwise. The origin goes unused, because every use below needs one of the same
            // flags.
            actualSeeingPosition = machine.isLookingAtPlayer || machine.isFirearmRotatable || machine.independentRotateDuringSeries ? machine.playerSeenTransform.position : new Vector3 (0, 0);
        }

        public override void Update () {
            actualSerieTime += Time.deltaTime;

            if (machine.isLookingAtPlayer || machine.isFirearmRotatable || machine.independentRotateDuringSeries) {
                Vector2 original = actualSeeingPosition;
                // The step is fixed per frame, not scaled by frame time; e.g. with step 1 and the
                // player 10 units away, the aim arrives in 10 frames.
                actualSeeingPosition += (machine.player.playerCenter.position.ToVector2 () - (Vector2)actualSeeingPosition).normalized * machine.rotationUnitPerFrame;

                // Without independent rotation, the firearm simply turns toward the new aim point.
                // With it, the firearm rotates from the previous aim point to the new one, using
                // angleToReturn.
                if(!machine.independentRotateDuringSeries)
                    machine.FirearmRotation (actualSeeingPosition, machine.firearmRotationSpeed);
                else
                    machine.FirearmRotation (original, actualSeeingPosition, machine.angleToReturn);
            }
            if (machine.flippableObject.isFlippedToPlayer () && !machine.independentRotateDuringSeries) {
                if (machine.isFirearmRotatable && !machine.flippedThisFrame)
                    machine.FirearmRotation (actualSeeingPosition, machine.firearmRotationSpeed, 15);

                if (machine.isLookingAtPlayer)
                    machine.HeadRotation (actualSeeingPosition, machine.upHeadLimit, machine.downHeadLimit);
            }

            // The first shot also waits timeBetweenBullets, since actualSerieTime starts at 0.
            // E.g. 3 bullets at 0.2 s fire at about 0.2, 0.4 and 0.6 s.
            if (actualSerieTime >= machine.timeBetweenBullets && bulletsCounter < machine.bulletsInSeries) {
                // The shooting direction runs from secondFirePoint to the firearm's fire point, so
                // it follows the rotated barrel.
                machine.SetShootingDirection (machine.firearm.firePoint.position - machine.secondFirePoint.position);
                Shoot ();
                bulletsCounter++;
                actualSerieTime = 0;
            }

            // After the last bullet, one more gap passes before leaving, e.g. at about 0.8 s.
            if (bulletsCounter >= machine.bulletsInSeries && actualSerieTime >= machine.timeBetweenBullets) {
                if (machine.SeePlayer) {
                    Shift (machine.seeingState);
                    // Going back to the seeing state also resets actualTimeToFire to TimeToFire.
                    machine.actualTimeToFire = machine.TimeToFire;
                } else {
                    Shift (machine.notSeeingState);
                }

                machine.timeSinceLastShooting = 0;
            }
        }

        public void Shoot () {
            Debug.DrawLine (machine.firearm.firePoint.position, (machine.firearm.firePoint.position - machine.secondFirePoint.position) * 100, Color.red);

            // The shoot animation and the firearm's shot start in the same frame.
            machine.animator.SetTrigger ("Shoot");
            machine.firearm.InitShoot ();
        }
    }
}
