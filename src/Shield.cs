/*
 * Blocks projectiles tagged "Ammo": on contact it plays a hit animation, spawns the ammo's hit
 * effect, refreshes the combo and destroys the ammo.
 */
using UnityEngine;

public class Shield : MonoBehaviour {

    Animator animator;

    // Use this for initialization
    void Start () {

        animator = GetComponentInChildren<Animator>();
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.tag == "Ammo")
        {
            Ammo ammo = col.GetComponent<Ammo>();
            if (animator)
            {
                // The integer Random.Range excludes its upper bound, so HitType is 1 or 2.
                animator.SetInteger("HitType", Random.Range(1, 3));
                animator.SetTrigger("Hit");
            }
                
            // The effect appears one unit from the ammo toward the shield's parent, or toward the
            // shield itself if it has no parent.
            ParticleSystem particleSystem = (ParticleSystem)Instantiate(ammo.fxAmmoHit, ammo.transform.position+ ((transform.parent? transform.parent.position:transform.position) - ammo.transform.position).normalized, ammo.transform.rotation);
            ammo.SetParticlesColor(particleSystem);
            GameMaster.gm.comboSystem.RefreshCombo();
            col.GetComponent<Ammo>().DestroyMe();
        }
        
    }
}
