/*
 * Super power that slows time. ApplyPower restarts the effect if it is already active. It speeds
 * up the player and its animator by 1/bulletTimeValue, sets the time manager's modifier and starts
 * a timer. The timer shows a GUI warning two seconds before the end, then calls EndPower, which
 * undoes these changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BulletTime : SuperPower 
{
    public float bulletTimeValue = 0.6f;
	TimeManager timeManager;

	public float reloadspeedModifier = 1;

	PlatformerCharacter2D player;
	protected override void Start()
	{
		base.Start();
		if (!isPickedUp)
			duration = 6;
		
		timeManager = GameMaster.gm.GetComponent<TimeManager>();
		powerType = PowerType.Instant;
		player = GameData.FindInstance().sessionData.player;
		player.bulletTimeModifier = 1;
		player.Animator.speed = 1;
		reloadspeedModifier = 1;
	}

	protected override void ApplyPower()
	{
		if (isActive)
		{
			StopAllCoroutines();
			EndPower();
		}


		base.ApplyPower();
        guiFrameAnimator.ResetTrigger("Warning");
        guiFrameAnimator.SetBool("Visible", true);
	
		// Duration grows by 1% per point of the inventory modifier at index 31; for example, 6 s
		// with 20 points gives 7.2 s.
		float finalDuration = duration * (1 + GameData.FindInstance().sessionData.inventory.modifiers[31] * 0.01f);
		
		player.bulletTimeModifier = 1 / bulletTimeValue; 
		// With the default 0.6, the animator speed is multiplied by about 1.667, and EndPower
		// multiplies it back by 0.6.
		player.Animator.speed *= (1 / bulletTimeValue);
		timeManager.bulletTimeModifier = bulletTimeValue;
		reloadspeedModifier =  1 / bulletTimeValue;
		
		StartCoroutine(SetInactiveAfter(finalDuration));

		
	}
	
	IEnumerator SetInactiveAfter(float time)
	{
		
		// The warning fires two seconds early, and the power then ends after the full
		// finalDuration.
		yield return new WaitForSeconds(time-2);
        guiFrameAnimator.SetTrigger("Warning");
        yield return new WaitForSeconds(2);
		if (isActive)
		{
			EndPower();
		}
		
	}

	public override void EndPower()
	{
		base.EndPower();
        
		player.bulletTimeModifier = 1;
		player.Animator.speed *= (bulletTimeValue);
		reloadspeedModifier = 1;
		timeManager.ResetTime();
	}
}
