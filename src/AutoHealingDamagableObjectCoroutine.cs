/*
 * Adds health to the assigned damageable object and refreshes its health bar at a fixed interval.
 * Update starts a coroutine whenever doneHealing is clear. The coroutine sets the flag, heals
 * once, waits timeBetweenHeal seconds, then clears the flag again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AutoHealingDamagableObjectCoroutine : MonoBehaviour {

	public DamageableObjectBase damageableObjectToBeHealed;
	bool doneHealing;
	public int healthValue;
	public float timeBetweenHeal;      

	// Use this for initialization
	void Start ()
	{}   
	  
	// Update is called once per frame
	void Update () {
	    		
		if (!doneHealing)
		   StartCoroutine(CrystalRegenerating(healthValue, timeBetweenHeal));   
	}


    IEnumerator CrystalRegenerating(int valuePerTick, float time)
    {
        // The flag is set before the wait, so Update starts no second coroutine until this heal's
        // interval has passed.
        doneHealing = true;
        damageableObjectToBeHealed.Health += valuePerTick;
        damageableObjectToBeHealed.healthBar.UpdateHealth(damageableObjectToBeHealed.Health, damageableObjectToBeHealed.initialHealth);
        yield return new WaitForSeconds(time);
        doneHealing = false;
    }
}
