/*
 * Gives hit feedback to an object that takes no damage. Hit plays the impact sound if one is set,
 * picks hit animation 1 or 2, and tints the listed sprites red for 0.05 s. It does nothing once
 * isDead is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotDamageableObject : MonoBehaviour
{
    public bool isDead;

    public SoundTrigger soundTriggerImpact;

    public Animator anim;

    private List<SpriteRenderer> spriteRenderersInChildren = new List<SpriteRenderer>();

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void Hit()
    {
        if (!isDead)
        {
            if ((bool)(Object)soundTriggerImpact)
            {
                soundTriggerImpact.Play(base.transform, false);
            }
            // The int overload of Random.Range excludes 3, so HitType is 1 or 2.
            anim.SetInteger("HitType", Random.Range(1, 3));
            anim.SetTrigger("Hit");
            StartCoroutine(hitFlash());
        }
    }

    private IEnumerator hitFlash()
    {
        SetColor(new Color(1f, 0.5f, 0.5f, 1f));
        // After the short wait the tint returns to white.
        yield return new WaitForSeconds(0.05f);
        SetColor(new Color(1f, 1f, 1f, 1f));
    }

    public void SetColor(Color actualColor)
    {
        foreach (SpriteRenderer item in spriteRenderersInChildren)
        {
            // Renderers that have been destroyed are skipped.
            if ((bool)(Object)item)
            {
                item.material.color = actualColor;
            }
        }
    }
}
