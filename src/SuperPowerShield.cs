/*
 * Grows a circular shield from minScale to a peak set by player parameter 40 over one duration,
 * then deactivates it. OnEnable resets the shield for its next use. Enemy ammo that touches it
 * gets its hit effect and is destroyed without exploding.
 */
using UnityEngine;
using SmartLocalization;

public class SuperPowerShield : MonoBehaviour
{
    public CircleCollider2D circleCollider;
    public float timeInterpolator;
    public float minScale = 1f;
    public float maxScale = 5f;
    private float actualScale = 1f;
    public float duration = 1f;

    private float MaxScale {
        get { return maxScale * GameData.FindInstance().playerParameters[40].value; }
    }

    private void OnEnable()
    {
        circleCollider.enabled = true;
        transform.localScale = new Vector3(minScale, minScale, 0);
        timeInterpolator = 0;
    }

    private void Update()
    {
        timeInterpolator += Time.deltaTime;
        // Sine easing slows toward the end. Example: min 1, max 5, parameter 1, duration 1: at 0.5
        // s the scale is 1 + 0.707 × 4 ≈ 3.83.
        actualScale = minScale + Mathf.Sin(timeInterpolator / duration * Mathf.PI / 2f) * (MaxScale - minScale);
        transform.localScale = new Vector3(actualScale, actualScale, 0);

        if (timeInterpolator >= duration)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.tag == "EnemyAmmo")
        {
            Ammo ammo = col.GetComponent<Ammo>();
            ParticleSystem part = Instantiate(ammo.fxAmmoHit, ammo.transform.position, ammo.transform.rotation);
            if (ammo.GetComponent<Explosion>())
            {
                // The Explosion is switched off before destroying the ammo.
                ammo.GetComponent<Explosion>().doExplode = false;
            }
            col.GetComponent<Ammo>().DestroyMe();
        }
    }
}
