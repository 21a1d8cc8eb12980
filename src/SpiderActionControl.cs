/*
 * Controls a spider enemy's shooting. While grounded and seeing the player, a timer counts down,
 * the body opens once the timer drops below timeToShoot, and the spider fires when the body
 * animator reports Opened. CloseWhenFalling starts a fall. A collision on layer 0 then triggers
 * Land, and reaching the Move state re-enables the state machine and delays the next shot.
 * Freezing slows walking and pushes the next shot back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
public class SpiderActionControl : MonoBehaviour, IOnChangeIsFrozen
{
    private ShootingObject shootingObject;
    private SpiderStateMachine spiderStateMachine;
    public Animator bodyAnimator;
    public float timeToShoot = 2f;
    private float actualTimeToShoot = 0f;
    public float afterLandingShootDelay = 1.2f;
    [HideInInspector]
    public bool isFalling = false;

    // Use this for initialization
    void Start()
    {
        shootingObject = GetComponent<ShootingObject>();
        spiderStateMachine = GetComponent<SpiderStateMachine>();
        shootingObject.canShoot = false;
        spiderStateMachine.isBlockedByDamage = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (isFalling)
        {
            // Landing counts as finished only once the animator is in Move.
            if (spiderStateMachine.animator.GetCurrentAnimatorStateInfo(0).IsName("Move"))
            {
                isFalling = false;
                spiderStateMachine.enabled = true;
                // For example, timeToShoot 2 and afterLandingShootDelay 1.2 give 3.2. The body
                // opens after 1.2 s and fires about 2 s later.
                actualTimeToShoot = timeToShoot + afterLandingShootDelay;
            }
        }

        if (!isFalling)
        {
            if (shootingObject.SeePlayer)
            {
                if (!bodyAnimator.GetBool("Open") && actualTimeToShoot < timeToShoot)
                {
                    bodyAnimator.SetBool("Open", true);
                }

                actualTimeToShoot -= Time.deltaTime;

                // If the body is not yet in Opened, the timer keeps going negative and the shot
                // fires on the first frame it is.
                if (actualTimeToShoot <= 0)
                {
                    if (bodyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Opened"))
                    {
                        bodyAnimator.SetTrigger("Shoot");
                        shootingObject.firearm.InitShoot();
                        actualTimeToShoot = timeToShoot;
                    }
                }
            }
            else
            {
                // Losing sight closes the body but keeps the timer, so the countdown resumes where
                // it left off.
                if (bodyAnimator.GetBool("Open"))
                {
                    bodyAnimator.SetBool("Open", false);
                }
            }
        }
    }

    private IEnumerator ShootAfterTime(float delayTime)
    {
        // Fires once after delayTime; it must be started as a coroutine.
        yield return new WaitForSeconds(delayTime);
        shootingObject.firearm.InitShoot();
    }

    public void OnChangeIsFrozen(bool isFrozen)
    {
        if (isFrozen)
        {
            // Freezing restarts the countdown at double length, for example 4 s when timeToShoot
            // is 2.
            actualTimeToShoot = 2 * timeToShoot;
            spiderStateMachine.walkingSpeed = 3f;
        }
        else
        {
            spiderStateMachine.walkingSpeed = 5f;
        }
    }

    void OnCollisionEnter2D(Collision2D collision2D)
    {
        // Layer 0 is Unity's Default layer; landing is only triggered during a fall.
        if (collision2D.gameObject.layer == 0)
        {
            if (isFalling)
            {
                spiderStateMachine.animator.SetTrigger("Land");
            }
        }
    }

    public IEnumerator CloseWhenFalling()
    {
        // Set before the yield, so Update stops the shooting logic in the same frame.
        isFalling = true;
        yield return new WaitForEndOfFrame();
        bodyAnimator.SetBool("Open", false);
        GetComponentInChildren<Animator>().SetBool("Door", true);
        GetComponentInChildren<Animator>().CrossFade("FallStart", 0, 0);
    }
}
