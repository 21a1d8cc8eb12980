/*
 * Makes a damageable barrel into a fuse bomb the player can kick. Once its health falls to the
 * threshold or it is kicked, it burns: timeToBlow counts down each frame and the barrel's
 * DamageableObjectEnemy is killed when the fuse passes zero, or when a burning barrel enters a
 * trigger belonging to an object with a DamageableObjectEnemy. Holding Use inside the kick region
 * aims an arrow from the weapon's fire point toward its spread point; releasing Use launches the
 * barrel and sets isPushed, which Explosion reads for an achievement. The player's isKickingBarrel
 * and isNearBarrel flags are shared state and are cleared when the player leaves.
 */
using UnityEngine;

public class ExplosiveBarrel : MonoBehaviour
{
    public float timeToBlow;
    public DamageableObjectEnemy barrelDamageableObject;
    [HideInInspector]
    public bool isPushed;
    private bool isBurning;
    public ParticleSystem particles;
    public CheckPlayerTrigger checkPlayerTriggerInKickRegion;
    private bool isPlayerGoingToKick;
    private bool hasSetPlayerNearBarrel;

    public GameObject directionArrow;
    public GameObject barrelContour;

    public float pushForceModifier = 100;

    public float healthPercentThreshold = 50;

	// Use this for initialization
	void Start ()
    {
        barrelDamageableObject = GetComponent<DamageableObjectEnemy>();
        directionArrow.SetActive(false);
        particles.gameObject.SetActive(false);
    }
	
	// Update is called once per frame
	void Update ()
    {
        // The threshold is compared as a fraction, so 50 lights the barrel at half health or less.
        if (barrelDamageableObject.getHealthPercentage() <= healthPercentThreshold / 100f) 
        {
            isBurning = true;
        }
        if(isBurning)
        {
            timeToBlow -= Time.deltaTime;
            particles.gameObject.SetActive(true);
        }
        // The fuse only decreases while burning, so an unlit barrel never blows from this check;
        // a barrel already killed waits for its destruction.
        if(timeToBlow < 0 && !barrelDamageableObject.isDead)
        {
            barrelDamageableObject.Kill(Vector3.zero);
        }
        // A kick starts only on an unlit barrel while no other kick or package interaction is
        // active; hasSetPlayerNearBarrel marks that this barrel set isNearBarrel, so only it
        // clears the flag later.
        if (checkPlayerTriggerInKickRegion.playerInside && Input.GetButtonDown("Use")&& !isPlayerGoingToKick && !isBurning && !GameData.FindInstance().sessionData.player.isKickingBarrel&& !GameData.FindInstance().sessionData.player.isNearPackage)
        {
            GameData.FindInstance().sessionData.player.isNearBarrel = true;
            hasSetPlayerNearBarrel = true;
            isPlayerGoingToKick = true;
            GameData.FindInstance().sessionData.player.isKickingBarrel = true;
        }
        if (isPlayerGoingToKick)
        {
            Vector2 velocityDirection = new Vector2();
            var playerWeaponController = GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>();

            // Unit aim scaled by 1.4, so the launch below reaches speed 56.
            velocityDirection = (playerWeaponController.spreadPoint.position - playerWeaponController.firePoint.position).normalized;
            velocityDirection *= 1.4f;
            
            directionArrow.SetActive(true);

            float _angle = Mathf.Atan2(velocityDirection.y, velocityDirection.x) * Mathf.Rad2Deg;
            directionArrow.transform.rotation = Quaternion.Euler(0f, 0f, _angle);

            if (Input.GetButtonUp("Use"))
            {                
                KickBarrel(velocityDirection);
            }
        }
        if(!checkPlayerTriggerInKickRegion.playerInside)
        {
            barrelContour.SetActive(false);
            if (isPlayerGoingToKick)
            {
                GameData.FindInstance().sessionData.player.isKickingBarrel = false;
            }
            if (hasSetPlayerNearBarrel)
            {
                GameData.FindInstance().sessionData.player.isNearBarrel = false;
                hasSetPlayerNearBarrel = false;
            }
            isPlayerGoingToKick = false;
            directionArrow.SetActive(false);
        }
        if (checkPlayerTriggerInKickRegion.playerInside && !isBurning)
        {
            barrelContour.SetActive(true);
        }
    }
    void KickBarrel(Vector2 velocityDirection)
    {
        isPlayerGoingToKick = false;
        GameData.FindInstance().sessionData.player.isKickingBarrel = false;
        // Launch velocity is aim × 40. A kick with vertical speed below −5 is turned into a
        // flatter shot: 20 is added in its horizontal direction and vertical speed becomes 2, e.g.
        // (10, −54) becomes (30, 2).
        gameObject.GetComponentInParent<Rigidbody2D>().velocity = velocityDirection * 40;
        
        if(gameObject.GetComponentInParent<Rigidbody2D>().velocity.y < -5)
        {
            gameObject.GetComponentInParent<Rigidbody2D>().velocity = gameObject.GetComponentInParent<Rigidbody2D>().velocity + new Vector2(gameObject.GetComponentInParent<Rigidbody2D>().velocity.x < 0 ? -20 : 20, -gameObject.GetComponentInParent<Rigidbody2D>().velocity.y + 2);
        }

        Debug.Log(gameObject.GetComponentInParent<Rigidbody2D>().velocity);

        GetComponent<Rigidbody2D>().AddTorque(360, ForceMode2D.Impulse);
        barrelContour.SetActive(false);
        directionArrow.SetActive(false);
        isPushed = true;
        // Kicking lights the fuse, so a pushed barrel always explodes.
        isBurning = true;

        GameMaster.gm.comboSystem.RefreshCombo();
    }
    void OnTriggerEnter2D(Collider2D col)
    {
        if ((col.GetComponentInParent<DamageableObjectEnemy>()) && isBurning)
        {
            barrelDamageableObject.Kill(Vector3.zero);
        }
    }
}
