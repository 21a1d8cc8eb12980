/*
 * Shows a blood sprite once the linked damageable object's health drops to a threshold. Start
 * hides the sprite, checks current health once, then registers in RegisteredIOnDamages so later
 * damage rechecks it.
 */
using UnityEngine;
using System.Collections.Generic;

public class AddBloodOnDamage : MonoBehaviour, IOnDamage
{
	public DamageableObjectBase damageableObject;
	SpriteRenderer spriteRenderer;
	public List<Sprite> damagedSprites;
	public ChooseAppearance chooseAppearance;

	public float showBloodHealthPercentage = 0.5f;

	void Start ()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
		chooseAppearance = GetComponent<ChooseAppearance> ();
		spriteRenderer.enabled = false;

		OnDamage();

		if (!damageableObject.RegisteredIOnDamages.Contains (this))
		{
			damageableObject.RegisteredIOnDamages.Add (this);
		}
	}

	public void OnDamage ()
	{
		if (!damageableObject) {
			Debug.LogError ("DamageableObject null on " + gameObject.name);
		}
		// At or below the threshold, for example 0.5 with health at 40%, the blood shows; only
		// HideBlood hides it again.
		if (damageableObject.getHealthPercentage () <= showBloodHealthPercentage) {
			spriteRenderer.enabled = true;
			if (chooseAppearance != null) {
				spriteRenderer.sprite = damagedSprites [chooseAppearance.chosenAppearance];
			}
		}
	}

	public void HideBlood ()
	{
		spriteRenderer.enabled = false;
	}
}
