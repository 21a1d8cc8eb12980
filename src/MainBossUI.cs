/*
 * A boss introduction screen built on BossUI. On enable it creates a motionless puppet of the
 * player. DisplayBoss fills the localized name, comment and numbered story texts for the boss.
 * Update pauses the game once and plays the Hide animation on Submit or Cancel. When the Animator
 * reaches Hidden, it either returns to the game, destroying the puppet, or challenges the boss.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SmartLocalization;

public class MainBossUI : BossUI
{
	bool goingToClose;
	GameObject puppet;
	public List<Text> storyTexts;
	public Text heroName;
	bool bossChallenged;

	void Awake()
	{
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		puppet = GameData.FindInstance().sessionData.player.CreatePuppet();
		GameData.FindInstance().sessionData.player.StartCoroutine(
			GameData.FindInstance().sessionData.player.MotionlessPuppet(puppet, false));
	}

	public override void DisplayBoss(DamageInfo boss, Sprite interfaceImage, string name)
	{
		bossImage.overrideSprite = interfaceImage;
		bossName.text = LanguageManager.Instance.GetTextValue("BossFight.Name." + name);
		comicCommentText.text = LanguageManager.Instance.GetTextValue("BossFight.ComicComment." + name);
		for (int i = 0; i < storyTexts.Count; i++)
			storyTexts[i].text = LanguageManager.Instance.GetTextValue("BossFight.StoryText." + name + "." + (i + 1));
		// The Taunt button appears only in the editor, and only after the hero has beaten this
		// boss at least once.
		if (GameData.FindInstance().heroStats.winCount[(int)boss.source] > 0 && Application.isEditor)
		{
			buttons.SetSideButton(buttons.RightButtons[1], "Taunt", 3, "R");
			buttons.RightButtons[1].GetComponent<Button>().onClick.AddListener(delegate { ChallengeBoss(false); });
			canChallengeBoss = true;
		}
		heroName.text = LanguageManager.Instance.GetTextValue("BadassHero");
		// Clearing wasPaused makes the next Update pause the game.
		wasPaused = false;
	}

	protected override void Update()
	{
		if (!wasPaused)
		{
			GameMaster.gm.Pause(gameObject);
			wasPaused = true;
		}
		if (Input.GetButtonDown("Submit") || Input.GetButtonDown("Cancel"))
		{
			GetComponent<Animator>().SetTrigger("Hide");
			goingToClose = true;
		}
		if (Input.GetButtonDown("MenuAdditionalAction") && canChallengeBoss)
			bossChallenged = true;
		// Also requiring goingToClose means reaching Hidden acts only after a Submit or Cancel
		// press. Clearing the flag afterwards limits it to a single call.
		if (GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Hidden") && goingToClose)
		{
			if (!bossChallenged) ReturnToGame();
			else ChallengeBoss(true);
			goingToClose = false;
		}
			
	}

	protected override void ReturnToGame()
	{
		base.ReturnToGame();
		Destroy(puppet);
	}
}
