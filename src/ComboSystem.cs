/*
 * Tracks the player's hit combo. Each AddHit raises the count, resets the countdown and can grant
 * shields, grenades, a super grenade or health at set counts. Update runs the countdown down after
 * a level-change grace period. When it reaches zero, a held combo shield refills part of the time;
 * otherwise the combo resets. Others extend the time through Addtime, capped at comboTime.
 */
using UnityEngine;
using System.Collections;

public class ComboSystem : MonoBehaviour {
	
	public float baseComboTime = 1.0f;
	public float comboTime;

	public int actualCombo = 0;
	public float actualTime = 0f;
	
	private float changeLevelTimer = 0f;
	public float changeLevelTimerStart = 1f;


    private InGameUI inGameUi;
		
	private PlatformerCharacter2D player;
	
	public int enemyDeathCounter = 0;
	
	public bool isExtendedComboTime;
	public float extendedTime;	

	public bool isMultiKillCombo;
	public float multiKillComboTime;

	[HideInInspector]
	public bool comboDisabled = false;

	public bool isPaused = false;
	
	// Use this for initialization
	void Start () {
		player = GameData.FindInstance().sessionData.player;
		changeLevelTimer = changeLevelTimerStart;
		comboTime = baseComboTime;
	    inGameUi = GameMaster.gm.inGameUi;
	}

	void Awake(){
		actualCombo = 0;
		actualTime = 0f;
	}
	
	// Update is called once per frame
	void Update () {
		// comboTime is base × ComboTime modifier × (1 + 1% per point of modifier 39). For example,
		// base 1 with 20 points gives 1.2 s.
		comboTime = baseComboTime*GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.ComboTime).GetModifier()*(1+GameData.FindInstance().sessionData.inventory.modifiers[39]*0.01f);
		if(!isPaused){
			// The countdown is frozen while paused and during the grace timer, which ExtendedTimer
			// restarts.
			if(changeLevelTimer <= 0){
				actualTime -= Time.deltaTime;
			}else{
				changeLevelTimer -= Time.deltaTime;
			}
		}
		// This runs even while paused. With no combo, actualTime stays at 0, so ResetCombo runs
		// every frame.
		if(actualTime <= 0){
			if(GameData.FindInstance().playerParameters[13].value > 0 && player.comboShieldCounter > 0){
				// A shield refills comboTime × 0.25 × (level + 1), so 1 s at level 2 gives 0.75 s,
				// capped by Addtime. It uses up one shield and ends any extended time.
				Addtime(comboTime*0.25f*((float)GameData.FindInstance().playerParameters[13].value + 1));
				player.comboShieldCounter--;
				RefreshShieldIcons();
				if(isExtendedComboTime)isExtendedComboTime = false;
			}else{
				if(actualCombo > 0)HeroStats.IncrementStat(HeroStats.StatsNames.ComboBreakTimeout,1);
				ResetCombo();
			}
		}
	}
	
	public void RefreshCombo(){
		actualTime = comboTime;
		player.loseHealthFromModifierTimer = 0;

	}
	
	public void AddHit(DamageInfo damageInfo){



		// The first hit of a new combo clears the recently consumed ink.
		if(actualCombo == 0) {
			player.ResetRecentlyConsumedInk();
		}

		actualCombo++;
		inGameUi.comboGui.transform.FindInHierarchy("Base").GetComponent<Animator>().SetTrigger("Update");

		if(GameData.FindInstance().playerParameters[11].value > 0){
			// Every fifth hit adds a shield, up to parameter 11. With a cap of 2, hit 5 gives 1
			// with particles, and hit 10 gives 2 (clamped) without particles.
			if(actualCombo % 5 == 0){
				player.comboShieldCounter++;
				if(player.comboShieldCounter >= GameData.FindInstance().playerParameters[11].value){
					player.comboShieldCounter = GameData.FindInstance().playerParameters[11].value;
				}else{
					ParticleSystem p = (ParticleSystem)Instantiate(player.nextShieldChargeParticles,player.cloudTextTransform.position,Quaternion.identity);
					p.transform.SetParent(player.playerCenter);
				}
				RefreshShieldIcons();
			}
		}
		if(GameData.FindInstance().playerParameters[24].value > 0){
			if(actualCombo % 10 == 0){
				player.GetComponent<Granades>().AddGrenades(1);
			}
		}
		
		if(GameData.FindInstance().playerParameters[25].value > 0){
			if(actualCombo % 10 == 0){
				player.GetComponent<Granades>().superGrenadeActive = true;
			}
		}
		if(GameData.FindInstance().playerParameters[28].value > 0 && actualCombo >= 20){
			// From hit 20 on, 1 HP is added every (4 − level) hits: level 1 heals at 20, 23, 26
			// and so on, and level 3 heals on every hit.
			if((actualCombo-20)%(4-GameData.FindInstance().playerParameters[28].value) == 0){
				GameData.FindInstance().sessionData.AddHP(1);
			}
		}
		
		if(actualCombo > GameData.FindInstance().achievements[3].requiredValue)GameData.FindInstance().achievements[3].conditionMet = true;
		
		if(damageInfo.type == DamageType.Stomp){
			float extraTime1 = GameData.FindInstance().sessionData.inventory.modifiers[64]*comboTime*0.01f;
			float extraTime2 = comboTime * GameData.FindInstance().playerParameters[14].GetModifier();
			extendedTime = extraTime1+extraTime2;
			if(GameData.FindInstance().sessionData.inventory.modifiers[64] > 0 || GameData.FindInstance().playerParameters[14].value > 0) {
				isExtendedComboTime = true;
			}
			else {
				isExtendedComboTime = false;
			}
		} else if(damageInfo.weaponType == WeaponType.Grenade){
			float extraTime1 = comboTime * GameData.FindInstance().playerParameters[21].GetModifier();
			extendedTime = extraTime1;
			if(GameData.FindInstance().playerParameters[21].value > 0) {
				isExtendedComboTime = true;
			}
			else {
				isExtendedComboTime = false;
			}
		}
		else {
			isExtendedComboTime = false;
		}
		
		// Extended time replaces comboTime instead of adding to it. For a stomp with comboTime 1,
		// modifier 64 at 50 and a parameter 14 modifier of 1, it is 0.5 + 1 = 1.5 s. This
		// assignment is not capped.
		actualTime = isExtendedComboTime ? extendedTime : comboTime + (isMultiKillCombo ? multiKillComboTime : 0);
		
		if(actualCombo >= 1) {
			inGameUi.ShowComboGui();
		}
				
		if(GameData.FindInstance().sessionData.inventory.modifiers[30] > 0){
			enemyDeathCounter++;
		}
		
		AddtoStats();
		
	}
	
	public void RefreshShieldIcons(){
		foreach (GameObject icon in inGameUi.comboShieldsList) {
			if(icon.GetComponent<Animator>().isInitialized){
				icon.GetComponent<Animator>().SetBool("Visible", false);
			}
		}
		// After every icon is hidden, the first comboShieldCounter icons are shown; only
		// initialized animators are touched.
		for (int i = 0; i <= player.comboShieldCounter-1; i++) {
			if(inGameUi.comboShieldsList[i].GetComponent<Animator>().isInitialized){
				inGameUi.comboShieldsList[i].GetComponent<Animator>().SetBool("Visible", true);
			}
		}
	}
	
	/// <summary>
	/// Clears the count, time, shields and super grenade, and hides the GUI. Stopping by name
	/// affects only a run started through its string name.
	/// </summary>
	public void ResetCombo(){
        inGameUi.HideComboGui();
		actualCombo = 0;
		actualTime = 0f;
		player.comboShieldCounter = 0;
		RefreshShieldIcons();
		player.ResetRecentlyConsumedInk();		
		player.GetComponent<Granades>().superGrenadeActive = false;
		isMultiKillCombo = false;
		StopCoroutine("MultikillExtendedComboTime");
	}

	public void ExtendedTimer(){
		changeLevelTimer = changeLevelTimerStart;
	}
	
	public void Addtime(float time){
		actualTime += time;
		if(actualTime > comboTime){
			actualTime = comboTime;
		}
	}
	
	private void AddtoStats(){
		GameData.FindInstance().heroStats.statsValues[1]++;
		GameData.FindInstance().sessionData.heroStats.statsValues[1]++;
		GameData.FindInstance().sessionData.heroStats.statsValues[49]++;
		GameData.FindInstance().sessionData.heroStats.CalculateMaxCombo(actualCombo);
	}
	
	/// <summary>
	/// For 5 s, every combo refresh adds the multikill time on top of comboTime.
	/// </summary>
	public IEnumerator MultikillExtendedComboTime(float time){
		isMultiKillCombo = true;
		multiKillComboTime = time;
		yield return new WaitForSeconds(5);
		isMultiKillCombo = false;
	}
		
}
