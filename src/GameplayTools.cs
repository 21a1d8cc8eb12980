/*
 * Static gameplay helpers that spawn projectile spreads, pick weighted random outcomes, grant
 * multi-kill and boss rewards, control UI focus and visibility, start and clean a play session,
 * and predict trajectories or wall and range checks with 2D raycasts. Most helpers read or change
 * the shared singletons GameMaster.gm, GameData.FindInstance() and World.FindInstance(), so each
 * one acts on whatever session is current. StartNewGame saves game data and enters the chosen
 * world before it resets the hero and restores saved items. CleanGame gathers session stats before
 * it clears the world and starts a new session.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using UnityEngine.UI;

public class GameplayTools
{
	public static List<Rigidbody2D> CreateProjectiles(GameObject createdProjectile,Transform transform,int numProjectiles,float rangeStart,float rangeEnd,float minSpeed,float maxSpeed){
		return GameplayTools.CreateProjectiles (createdProjectile, transform.position, numProjectiles, rangeStart, rangeEnd, minSpeed, maxSpeed, 0.0f);
	}

	public static List<Rigidbody2D> CreateProjectiles(GameObject createdProjectile,Transform transform,int numProjectiles,float rangeStart,float rangeEnd,float minSpeed,float maxSpeed,float angleRandomization){
		return GameplayTools.CreateProjectiles (createdProjectile, transform.position, numProjectiles, rangeStart, rangeEnd, minSpeed, maxSpeed, angleRandomization);
	}

	/// <summary>
	/// Spreads numProjectiles evenly from rangeStart to rangeEnd (degrees about z). When the spread
	/// is under 360 and there is more than one projectile, the step divides by n-1 so both ends are
	/// hit: 0..90 with 4 gives 0, 30, 60, 90. Otherwise it divides by n so a full circle does not
	/// double its first angle: 0..360 with 4 gives 0, 90, 180, 270.
	/// </summary>
	public static List<Rigidbody2D> CreateProjectiles(GameObject createdProjectile,Vector3 position,int numProjectiles,float rangeStart,float rangeEnd,float minSpeed,float maxSpeed,float angleRandomization,bool ignoreGravity=false){

		List<Rigidbody2D> rigidbodies = new List<Rigidbody2D> ();
		for (int i = 0; i < numProjectiles; i++) {
			
			float speed = Random.Range (minSpeed, maxSpeed);
			bool circularEmission=(rangeEnd - rangeStart) < 360 && numProjectiles > 1;
			float angle=(rangeEnd-rangeStart)/(numProjectiles+(circularEmission?-1:0))*i+rangeStart;
			// Random jitter of up to half of angleRandomization on either side.
			angle+=Random.Range(-angleRandomization*0.5f,angleRandomization*0.5f);
			Quaternion rotation = Quaternion.Euler(0.0f, 0.0f, angle);
			Rigidbody2D createdRigidbody = GameObject.Instantiate (createdProjectile,position,rotation).GetComponent<Rigidbody2D>();
			// Rotating Vector3.right by the angle gives the unit direction of the spawn rotation,
			// scaled by a speed picked between minSpeed and maxSpeed.
			createdRigidbody.velocity=(Vector2)(Quaternion.AngleAxis(angle, Vector3.forward)*Vector3.right*speed);
			// Gravity-affected projectiles become a lobbed throw: gravity drops to a third, an
			// upward push of 15 plus whole-number 0..9 random x and y is added, then the whole
			// velocity is scaled by 0.66.
			if(!ignoreGravity && createdRigidbody.gravityScale>0.0f){
				createdRigidbody.gravityScale*=0.33f;
				createdRigidbody.velocity+=CommonTools.ToVector2(new Vector3(0.0f,15.0f,0.0f)+new Vector3(Random.Range(0,10),Random.Range(0,10),0.0f));
				createdRigidbody.velocity*=0.66f;
			}
			rigidbodies.Add(createdRigidbody);
			SinusoidVelocityModifier sinusoidModifier=createdRigidbody.GetComponent<SinusoidVelocityModifier>();
			// Fans the sinusoid amplitude linearly from -v to +v across the projectiles. With 3
			// projectiles and v=4 this gives -4, 0, 4.
			if(sinusoidModifier && numProjectiles>1){
				float originalSinusoidVelocity=sinusoidModifier.additionalVelocity;
				sinusoidModifier.additionalVelocity=sinusoidModifier.additionalVelocity*2.0f*((float)i/(float)(numProjectiles-1))-sinusoidModifier.additionalVelocity;
				// A projectile that lands on exactly 0, such as the middle one of an odd count,
				// gets a random-signed v*1.2/n instead. With v=4 and n=3 that is ±1.6.
				if(sinusoidModifier.additionalVelocity==0.0f){
					sinusoidModifier.additionalVelocity=((Random.Range(0,2)==0?-originalSinusoidVelocity:originalSinusoidVelocity)*1.2f/numProjectiles);
				}
			}
		}

		return rigidbodies;
	}


	// Returns the index of the chosen option
	public static int ChooseFromOddsTable(List<int> odds){
		int chosedIndex=-1;
		int summedOdds=0;
		for (int i = 0; i < odds.Count; i++) {
			summedOdds+=odds[i];
		}
		if (summedOdds > 0) {
			// Integer Random.Range excludes its maximum, so rand is in [0, total). With odds
			// {1,3}, rand 0 picks index 0 and 1..3 pick index 1. A zero weight never raises the
			// running sum, so it is never chosen.
			int rand = Random.Range (0, summedOdds);
			summedOdds = 0;
			for (int i = 0; i < odds.Count; i++) {
				summedOdds+=odds[i];
				if(rand<summedOdds){
					chosedIndex=i;
					break;
				}
			}
		}
		return chosedIndex;
	}


	/// <summary>
	/// Shows the multi-kill UI, refreshing it if it is already up, then rolls rewards once per
	/// killed enemy, using inventory modifier values as gates.
	/// </summary>
	public static void MultiKillSpawnCollectibles(SpawnCollectiblesOnDestroy spawnCollectibles,int killedEnemies,DamageInfo damageInfo){
		int remainingMultiKills = killedEnemies;
		InGameUI ui = GameMaster.gm.inGameUi;
		if (ui.multiKillUiActive) {
			ui.RefreshMultiKillUi(killedEnemies);
		} else {
			ui.ActiveMultiKillUi(killedEnemies);
		}
		while (remainingMultiKills > 0){
			remainingMultiKills--;
			// A positive modifier always drops ink on bullet or bazooka kills. The same
			// enemyBaseInk is added to both the persistent and the session stat array.
			if(GameData.FindInstance ().sessionData.inventory.modifiers [36] > 0.0f){
				if(damageInfo.type==DamageType.Bullet || damageInfo.weaponType==WeaponType.Bazooka){
					var createdInk=spawnCollectibles.InstantiateCollectible(spawnCollectibles.spawnedCollectible);
					createdInk.SetInkAmmount(spawnCollectibles.enemyBaseInk,1.5f);
					GameData.FindInstance().heroStats.statsValues[3]+=spawnCollectibles.enemyBaseInk;
					GameData.FindInstance().sessionData.heroStats.statsValues[3]+=spawnCollectibles.enemyBaseInk;
				}
			}
			// Here the modifier is a percent chance: Random.Range(0,100) gives 0..99, so a value
			// of 25 succeeds 25% of the time. Success spawns a health collectible worth 5.
			if(Random.Range(0,100)<GameData.FindInstance ().sessionData.inventory.modifiers [37]){
				if(damageInfo.type==DamageType.Bullet || damageInfo.weaponType==WeaponType.Bazooka){
					var createdInk=spawnCollectibles.InstantiateCollectible(spawnCollectibles.healthCollectible);
					createdInk.SetHealthAmmount(5,1.4f);
				}
			}
			// Same ink and health pair as above, but only for grenade kills and gated by other
			// modifier slots.
			if(GameData.FindInstance ().sessionData.inventory.modifiers [68] > 0.0f && damageInfo.weaponType==WeaponType.Grenade){
				var createdInk=spawnCollectibles.InstantiateCollectible(spawnCollectibles.spawnedCollectible);
				createdInk.SetInkAmmount(spawnCollectibles.enemyBaseInk,1.5f);
				GameData.FindInstance().heroStats.statsValues[3]+=spawnCollectibles.enemyBaseInk;
				GameData.FindInstance().sessionData.heroStats.statsValues[3]+=spawnCollectibles.enemyBaseInk;
			}
			if(Random.Range(0,100)<GameData.FindInstance ().sessionData.inventory.modifiers [69] && damageInfo.weaponType==WeaponType.Grenade){
				var createdInk=spawnCollectibles.InstantiateCollectible(spawnCollectibles.healthCollectible);
				createdInk.SetHealthAmmount(5,1.4f);
			}
		}
	}

	/// <summary>
	/// Selects the first interactable Button, in the order GetComponentsInChildren returns them, in
	/// the controller's EventSystem. It fires its "Highlighted" trigger so the button looks
	/// selected. If none is interactable, the selection is left unchanged.
	/// </summary>
	public static void HighlightFirstButton(GameObject parent){
		Button[] buttons=parent.GetComponentsInChildren<Button>();
		foreach (Button button in buttons) {
			if(button.IsInteractable()){
				MyControllerManager.Get.GetComponent<UnityEngine.EventSystems.EventSystem>().SetSelectedGameObject(button.gameObject);
				if(button.GetComponent<Animator>()){
					button.GetComponent<Animator>().SetTrigger("Highlighted");
				}
				break;
			}
		}
	}

	public static void InGameUI(bool active){
		InGameUI (active, active, active);
	}

	/// <summary>
	/// Hides or shows parts only through CanvasGroup alpha, so the objects stay active. The ink
	/// group is the grandparent of scoreText. Does nothing while inGameUi is unset.
	/// </summary>
	public static void InGameUI(bool general,bool health,bool ink){
		if (GameMaster.gm.inGameUi) {
			GameMaster.gm.inGameUi.GetComponent<CanvasGroup>().alpha=general?1:0;
			GameMaster.gm.inGameUi.healthBar.GetComponent<CanvasGroup>().alpha=health?1:0;
			GameMaster.gm.inGameUi.scoreText.transform.parent.parent.GetComponent<CanvasGroup>().alpha=ink?1:0;
		}	
	}

    /// <summary>
    /// Starts the new game.
    /// </summary>
	public static void StartNewGame(int worldIndex){
		// Restores normal time in case the game was paused. The true flag lets the InGameUI be
		// found even while it is inactive.
		Time.timeScale = 1.0f;
        Cursor.visible = false;
		GameMaster.gm.inGameUi=UIRoot.Get.transform.GetComponentInChildren<InGameUI>(true);
		GameplayTools.InGameUI (true);

		// Game data is stored before the world index changes and the hero is reset.
		GameData.FindInstance ().Store ();
		World.additiveElementsLoaded = false;
		GameMaster.gm.guiCamera.ResetCameraEffects ();

		World.FindInstance ().worldIndex = worldIndex;
		World.FindInstance ().worldSubIndex = 0;
		World.FindInstance ().GoToNextWorld ();
		// Reset session variables
		PlatformerCharacter2D heroCharacter = GameData.FindInstance ().sessionData.player;
		// The flag is read before ResetPlayer and cleared, so the saved items can be restored once
		// the reset is done.
		bool saveItem = heroCharacter.saveItem;
		heroCharacter.saveItem = false;
		heroCharacter.ResetPlayer ();

		if (saveItem) {
			// Each saved item goes through RemoveDouble, is appended to the inventory and
			// assigned, and modifiers are recalculated after every item.
			foreach(GameObject invItemObject in heroCharacter.savedInventoryItems){
				GameData.FindInstance ().sessionData.inventory.RemoveDouble(invItemObject.GetComponent<InventoryItem>());
				GameData.FindInstance ().sessionData.inventory.inventoryItems.Add(invItemObject.GetComponent<InventoryItem>());
				invItemObject.GetComponent<InventoryItem>().Assign();
				GameData.FindInstance ().sessionData.inventory.RecalculateModifiers();
			}
			heroCharacter.RestoreSavedWeapon();
			heroCharacter.RestoreGrenades();
		}
		
	}

    public static void StartNewGame()
    {
		GameplayTools.StartNewGame (0);
    }

    public static void CleanGame()
    {
		// Session stats must be gathered before World.Clean and newSession discard the session.
		GameData.FindInstance ().GetSessionStats ();
		World.FindInstance ().Clean ();
		GameData.FindInstance ().sessionData.newSession ();
		PlatformerCharacter2D heroCharacter = GameData.FindInstance ().sessionData.player;
		// The auto drone is a separate object, so it is destroyed explicitly when the hero has
		// one.
		if (heroCharacter.GetComponent<AutoDronePower> () && heroCharacter.GetComponent<AutoDronePower> ().autoDroneGameObject) {
			GameObject.Destroy(heroCharacter.GetComponent<AutoDronePower> ().autoDroneGameObject);
		}
		heroCharacter.Animator.SetBool("Fall",false);
		heroCharacter.ResetPlayer();
		GameMaster.gm.GetComponent<ComboSystem> ().ResetCombo ();
		// Puts the hero back at a fixed start position, then recalculates modifiers for the new
		// session's inventory.
		heroCharacter.transform.position = new Vector3 (1.62f, -0.7f, 0.0f);
		GameData.FindInstance ().sessionData.inventory.RecalculateModifiers ();

        // Destroys text clouds
        foreach (TextCloud cloud in CommonTools.FindObjectsOfTypeInScene<TextCloud>(false))
        {
            GameObject.Destroy(cloud.gameObject);
        }
        // Destroys enemy target lines
        foreach (TargetEnemies target in CommonTools.FindObjectsOfTypeInScene<TargetEnemies>(false))
        {
            GameObject.Destroy(target.gameObject);
        }

    }

    /// <summary>
    /// The cloud spawns at where's position but becomes a sibling of where rather than a child.
    /// SetParent keeps its world position.
    /// </summary>
    public static GameObject DisplayComicCloud(string text, Transform where, bool autoDestroy)
    {
        GameObject cloudTextObject = GameObject.Instantiate(PrefabReference.GetInstance().GetPrefab("TextCloud"), where.position, Quaternion.identity) as GameObject;
        cloudTextObject.transform.SetParent(where.parent);
        cloudTextObject.GetComponent<TextCloud>().DisplayText(text);
        cloudTextObject.GetComponent<TextCloud>().autoDestroy = autoDestroy;
        return cloudTextObject;
    }

    /// <summary>
    /// A flawless win changes the header and doubles the boss's base ink. A challenged win then
    /// multiplies that ink, rounded, by challengeBonusInk, so 10 becomes 20 and then 30 with a
    /// bonus of 1.5. It also spawns challengeHealtBubblesCount health collectibles. A non-null boss
    /// must carry SpawnCollectiblesOnDestroy, and for challenges BossStateMachine too.
    /// </summary>
    public static void DisplayBossVictoryUI(GameObject killedBoss,bool flawless,bool hasBeenChallenged)
    {
        // Header message
        if (!flawless)
        {
            GameMaster.gm.inGameUi.bossVictoryGui.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue("Victory");
            GameMaster.gm.inGameUi.bossVictoryGui.GetComponentInChildren<Animator>().SetTrigger("Show");
        }
        else
        {
            GameMaster.gm.inGameUi.bossVictoryGui.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue("FlawlessVictory");
            if(killedBoss!=null)killedBoss.GetComponent<SpawnCollectiblesOnDestroy>().enemyBaseInk*=2;
            GameMaster.gm.inGameUi.bossVictoryGui.GetComponentInChildren<Animator>().SetTrigger("Show");
        }

        // Boss reward (health and ink), if boss has been challenged, there is more reward
        if (killedBoss != null && hasBeenChallenged)
        {
            killedBoss.GetComponent<SpawnCollectiblesOnDestroy>().enemyBaseInk = Mathf.RoundToInt(killedBoss.GetComponent<SpawnCollectiblesOnDestroy>().enemyBaseInk * killedBoss.GetComponent<BossStateMachine>().bossUI.GetComponent<BossUI>().challengeBonusInk);
            for (int i = 0; i < killedBoss.GetComponent<BossStateMachine>().bossUI.GetComponent<BossUI>().challengeHealtBubblesCount; i++)
            {
                killedBoss.GetComponent<SpawnCollectiblesOnDestroy>().InstantiateCollectible(killedBoss.GetComponent<SpawnCollectiblesOnDestroy>().healthCollectible);
            }
        }
    }

	/// <summary>
	/// Header only, with no boss to change or reward.
	/// </summary>
	public static void DisplayBossVictoryUI(bool flawless,bool hasBeenChallenged)
	{
		DisplayBossVictoryUI (null, flawless, hasBeenChallenged);
	}

	public static RaycastHit2D PredictCollisionOnDirection(Vector3 initialPosition,Vector3 velocity,float gravityScale,LayerMask collisionLayerMask){
		Vector3 originalPosition = initialPosition;
		float dt = 0.1f;
		RaycastHit2D hit;

		// Steps the throw in 0.1 s increments with explicit Euler integration and casts a ray
		// along each segment, until something on the layer mask is hit or, after 100 steps (10 s),
		// with an empty hit.
		int steps = 0;
		do {
			Vector3 lastPosition=originalPosition;
			originalPosition += velocity * dt;
			// Gravity is applied after the position step. With gravityScale 1 and gravity -9.81,
			// vertical speed drops by 0.981 per step.
			velocity+=new Vector3(0.0f,gravityScale,0.0f)*Physics2D.gravity.y*dt;
			hit=CommonTools.RaycastFromTo(lastPosition,originalPosition,collisionLayerMask);
			// Draws the predicted path in the editor Scene view.
			Debug.DrawLine(lastPosition,originalPosition);
		} while(!hit.transform && ++steps < 100);
		return hit;
	}

	/// <summary>
	/// Also casts a parallel segment offset by shift, and stops when either ray hits. Only the
	/// unshifted hit is returned, so a stop caused only by the shifted ray returns an empty hit.
	/// </summary>
	public static RaycastHit2D PredictCollisionOnDirection(Vector3 initialPosition,Vector3 velocity,Vector3 shift,float gravityScale,LayerMask collisionLayerMask){
		Vector3 originalPosition = initialPosition;
		float dt = 0.1f;
		RaycastHit2D hit,hitShifted;
		int steps = 0;
		
		do {
			Vector3 lastPosition=originalPosition;
			originalPosition += velocity * dt;
			velocity+=new Vector3(0.0f,gravityScale,0.0f)*Physics2D.gravity.y*dt;
			hit=CommonTools.RaycastFromTo(lastPosition,originalPosition,collisionLayerMask);
			hitShifted=CommonTools.RaycastFromTo(lastPosition+shift,originalPosition+shift,collisionLayerMask);
			Debug.DrawLine(lastPosition,originalPosition);
		} while(!hit.transform && !hitShifted.transform && ++steps < 100);
		return hit;
	}

	public static bool CheckWallCollision(Transform spawnTransform, float distance)
	{
		Direction d;
		return GameplayTools.CheckWallCollision(spawnTransform, distance, out d);
	}

	/// <summary>
	/// Returns true when neither side has a collider within distance on layer mask 1 (the Default
	/// layer), and false on a hit. The +x side is tested first, so walls on both sides report
	/// Right. The direction is normalized, so the ray covers exactly the given distance.
	/// </summary>
	public static bool CheckWallCollision(Transform spawnTransform, float distance, out Direction outflagDirection)
	{
		Vector3 position = spawnTransform.position;
		for (int i = 0; i < 2; i++)
		{
			// i=0 casts toward +x and i=180 casts toward -x. A hit on the +x cast is reported as
			// Right.
			Quaternion quaternion = Quaternion.AngleAxis((float)(i * 180), Vector3.forward);
			Vector2 vector = quaternion * new Vector2(0.1f, 0f);
			RaycastHit2D raycastHit2D = CommonTools.RaycastFromTo(CommonTools.ToVector2(position),
				CommonTools.ToVector2(position) + vector.normalized * distance, 1);
			Debug.DrawLine(CommonTools.ToVector2(position), CommonTools.ToVector2(position) + vector.normalized * distance,
				new Color(1f, (float)i, 0f));
			if (raycastHit2D.collider)
			{
				outflagDirection = ((i == 0) ? Direction.Right : Direction.Left);
				return false;
			}
		}
		outflagDirection = Direction.None;
		return true;
	}

	public static void FlipFromWallAtStart(Transform transform, FlippableObject flippableObject, int toWallDistance)
	{
		Direction flag;
		// Only the direction is used: the object turns away from the wall it faces, and otherwise
		// stays as it is.
		GameplayTools.CheckWallCollision(transform, (float)toWallDistance, out flag);
		if (flag == Direction.Right && flippableObject.facingRight)
		{
			flippableObject.SetFacingRight(false);
		}
		else if (flag == Direction.Left && !flippableObject.facingRight)
		{
			flippableObject.SetFacingRight(true);
		}
	}

	public static bool CheckPlayerInRange(Transform transform,int range,PlatformerCharacter2D player){
		bool inRange = false;
		// The distance to the player's collider center is cut to an integer, so 6.8 counts as 6.
		int distance = (int)(transform.position - player.GetComponent<Collider2D>().bounds.center).magnitude;
		// The modifier shrinks the range by a percentage: range 10 with 30 becomes 7, and that
		// player at 6 is in range. At 100 or more the range is 0 or less and the check never
		// passes.
		range = (int)(range*(1.0f-(GameData.FindInstance().sessionData.inventory.modifiers[79]*0.01f)));
		if (range > distance)
		{
			inRange = true;
		}
		return inRange;
	}

}
