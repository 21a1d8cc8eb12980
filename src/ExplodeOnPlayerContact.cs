/*
 * Makes an object explode near the player. Once the player's centre is within explosionDistance, a
 * countdown of timeToExplode seconds runs with a Warning trigger, and Explode then damages the
 * player if still in range and kills the object. Setting GoingToBlow starts the countdown without
 * any proximity check. OnDestroyCustom detonates at once if the object goes away before exploding
 * while this component is enabled.
 */
using UnityEngine;

public class ExplodeOnPlayerContact : MonoBehaviour, IOnDestroy, IDisableOnFreeze
{
    public int damage;

    private Transform playerCenterPoint;

    private PlatformerCharacter2D player;

    private bool exploded;

    /// <summary>
    /// The countdown consumes this field in place. At 0 or below, the object explodes on the first
    /// frame goingToBlow is true.
    /// </summary>
    public float timeToExplode;

    public float explosionDistance = 1f;

    public Animator anim;

    private bool goingToBlow;

    public bool GoingToBlow
    {
        get
        {
            return goingToBlow;
        }
        set
        {
            goingToBlow = value;
        }
    }

    private DamageableObjectBase damageableObject
    {
        get;
        set;
    }

    private void Start()
    {
        playerCenterPoint = PlatformerCharacter2D.FindPlayerCenterPoint();
        player = GameData.FindInstance().sessionData.player;
        damageableObject = GetComponent<DamageableObjectBase>();
    }

    private void Update()
    {
        // The exploded check keeps proximity from re-arming the countdown after the blast.
        if ((playerCenterPoint.transform.position - base.transform.position).magnitude < explosionDistance && !exploded)
        {
            goingToBlow = true;
        }
        if (goingToBlow)
        {
            if (timeToExplode > 0f)
            {
                if ((bool)(Object)anim)
                {
                    // Warning is set on every frame the countdown is still running.
                    anim.SetTrigger("Warning");
                }
                timeToExplode -= Time.deltaTime;
            }
            if (timeToExplode <= 0f && !exploded)
            {
                Explode();
            }
        }
    }

    private void Explode()
    {
        exploded = true;
        // No damage is dealt if damage is 0 or the player left the range during the countdown.
        // Knockback uses this object's Rigidbody2D velocity.
        if (damage != 0 && (playerCenterPoint.transform.position - base.transform.position).magnitude < explosionDistance)
        {
            player.GetComponent<PlatformerCharacter2D>().DamagePlayer(damage, GetComponent<Rigidbody2D>().velocity, damageableObject.damageInfo);
        }
        // Records a Spider source as the last damage before Kill, and only while the object is not
        // already dead.
        if (!GetComponent<DamageableObjectBase>().isDead)
        {
            GetComponent<DamageableObjectBase>().SetLastDamageType(new DamageInfo
            {
                source = DamageSource.Spider,
                type = DamageType.NotSet,
                weaponType = WeaponType.NotSet
            });
            GetComponent<DamageableObjectBase>().Kill(Vector3.zero);
        }
    }

    public void OnDestroyCustom()
    {
        // The exploded flag keeps this from running a second blast.
        if (!exploded && base.enabled)
        {
            Explode();
        }
    }
}
