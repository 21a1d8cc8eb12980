/*
 * Totem enemy that stays hidden and cannot be hit until the player comes within viewDistance. It
 * then plays its show animation and keeps restarting a circle-shooting round on the
 * AutoShootingCoroutine component. Start caches the player and components. Update handles the
 * appearance, starts a new round once the previous one has finished and the animator has left the
 * Hidden and Show states, and keeps the 2D collider in step with appearance and death.
 */
using UnityEngine;

public class ShamansTotem : MonoBehaviour
{
    [HideInInspector]
    public DamageableObjectBase damageableObject;
    Collider2D boxCollider2D;
    public ParticleSystem idleParticleSystem;
    public ParticleSystem totemShowParticleSystem;
    AutoShootingCoroutine autoShootingCoroutine;

    public ParticleSystem shootingParticleSystem;
    public Transform shootingPoint;
    GameObject player;
    Transform playerCenterPoint;
    public Animator totemsAnimator;
    public bool hasAppeared;
    /// <summary>
    /// When true, each round is aimed along the line from shootingPoint to the player's center at
    /// the moment the round starts; otherwise the argument-free CircleShooting overload runs.
    /// </summary>
    public bool isAiming;

    public float viewDistance=20;
    // Use this for initialization

    void Start ()
    {
        damageableObject = GetComponent<DamageableObjectBase>();
        boxCollider2D = GetComponent<BoxCollider2D>();
        player = GameObject.FindGameObjectWithTag("Player");
        playerCenterPoint = player.transform.FindChild("Player_CenterPoint");
        idleParticleSystem.Stop();
        autoShootingCoroutine = GetComponent<AutoShootingCoroutine>();

        autoShootingCoroutine.damageInfo = damageableObject.damageInfo;
    }



    // Update is called once per frame

    void Update()
    {
        var distanceToPlayer = System.Math.Abs(Vector3.Distance(playerCenterPoint.position, transform.position));
        if (!hasAppeared && distanceToPlayer <= viewDistance)
        {
            totemsAnimator.SetTrigger("Show");
            Instantiate(totemShowParticleSystem, transform.position, Quaternion.identity);
            hasAppeared = true;
        }
        // hasBeenStarted works as a lock: a new round starts only after the running coroutine
        // clears it, so rounds never overlap.
        if (!autoShootingCoroutine.hasBeenStarted&& damageableObject && !damageableObject.isDead&&hasAppeared)
        {
            
            if (!totemsAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
            {
                // Waiting out the transition keeps the first round from starting while the show
                // animation is still blending in.
                if (!totemsAnimator.GetCurrentAnimatorStateInfo(0).IsName("Show")&& !totemsAnimator.IsInTransition(0))
                {
                    if (!isAiming)
                    {
                        autoShootingCoroutine.StartCoroutine(autoShootingCoroutine.CircleShooting());
                    }
                    else
                        autoShootingCoroutine.StartCoroutine(autoShootingCoroutine.CircleShooting(playerCenterPoint.position - shootingPoint.position));

                }
            }



        }
        if (damageableObject)
        {
            if (!hasAppeared)
                boxCollider2D.enabled = false;
            else
                boxCollider2D.enabled = true;
        }


        // This check comes after the visibility toggle, so a dead totem ends every frame with its
        // collider disabled.
        if (damageableObject && damageableObject.isDead)
        {
            boxCollider2D.enabled = false;
                idleParticleSystem.Stop();
        }
    }
}
