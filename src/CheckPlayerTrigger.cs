/*
 * Tracks whether an object tagged Player is inside this trigger. When dealDamage is set, it also
 * damages the player on a repeating cooldown while they stay inside. Start scales the attack
 * damage once by the global enemy damage factor. It also takes damageInfo from a parent enemy when
 * there is one. Other components read playerInside without dealing damage.
 */
using UnityEngine;

public class CheckPlayerTrigger : MonoBehaviour {

    [HideInInspector]
    public bool playerInside = false;
    public bool dealDamage;
    public int attackDamage = 10;
    public float damageCooldownStart;
    [HideInInspector]
    public Vector2 damageVelocity;
    [HideInInspector]
    public float damageCooldown;
    private Collider2D damageCollider2D;
    public DamageInfo damageInfo;
	// Use this for initialization
	void Start () {
        if (dealDamage)
        {
            damageCollider2D = GetComponent<Collider2D>();
            // Scaled once at start: for example, 10 with a factor of 1.5 rounds to 15.
            attackDamage = Mathf.RoundToInt(attackDamage * GameMaster.gm.enemiesGlobalDamage);
        }
        DamageableObjectBase db = transform.GetComponentInParent<DamageableObjectEnemy>();
        if(db)
        {
            damageInfo = db.damageInfo;
        }
    }
	
	// Update is called once per frame
	void Update () {
	    if(dealDamage)
        {
            // The countdown runs even while the player is outside, so once the cooldown has
            // elapsed the next entry is hit at once.
            damageCooldown -= Time.deltaTime;

            if(damageCooldown <= 0 && playerInside)
            {
                DamageableObjectBase parentEnemyeDamageableObject = transform.GetComponentInParent<DamageableObjectEnemy>();
                // For a frozen parent enemy this returns before the cooldown is reset, so the hit
                // lands on the first frame after it thaws.
                if(parentEnemyeDamageableObject && parentEnemyeDamageableObject.isFrozen)
                {
                    return;
                }
                damageCooldown = damageCooldownStart;
                damageCollider2D.enabled = true;
                // Each hit restarts the cooldown at damageCooldownStart; a start of 0 hits on
                // every frame the player is inside.
                GameData.FindInstance().sessionData.player.DamagePlayer(attackDamage, damageVelocity, damageInfo);
            }
        }
	}

    void OnTriggerEnter2D(Collider2D col)
    {
        switch(col.gameObject.tag)
        {
            case("Player"):
                {
                    playerInside = true;
                }
                break;
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if(col.gameObject.tag == "Player")
        {
            playerInside = false;
        }
    }

    void OnDisable()
    {
        // Clearing the flag here stops a disabled trigger from still reporting the player inside.
        playerInside = false;
    }
}
