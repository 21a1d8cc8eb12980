/*
 * Shows one child variant of a level object and hides the rest. The choice is stored under the
 * object's name in the level's chosenVariants table, so later calls reuse it. SetAndApply is the
 * entry point: it can first fill the list from the children, then takes a stored choice, a test
 * override or a weighted random pick. Weights come from enemy tiers, tier markers, packages and
 * the world index. The saved status carries only the chosen difficulty.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(PersistentObject))]
public class ChooseVariant : MonoBehaviour, PersistentObject.IPersistentStatus {
	
	public List<GameObject> variants;
	
	public int testVariant = -1;
	
	[System.NonSerialized]
	public int chosenVariant = -1;
	[System.NonSerialized]
	public float chosenDifficulty = -1;
	
	public bool autoGenerateVariants;
	
	private string originalName;
	

	
	/// <summary>
	/// The choice is made in this order: a stored entry, then testVariant if it is not -1, then an
	/// already set chosenVariant, then a weighted pick. The result is stored even when it is -1,
	/// and in that case every variant is deactivated.
	/// </summary>
	public void SetAndApply() {
		CheckAutogenerateVariants();
		
		if(variants.Count > 0) {				
			if( World.FindInstance().currentLevel.chosenVariants.ContainsKey(name) ) {
				chosenVariant = World.FindInstance().currentLevel.chosenVariants[name];
			}
			else {
				if( testVariant == -1 ) {
					if( chosenVariant == -1 )
						ChooseProperVariant();
				} else {
					chosenVariant = testVariant;
				}
				World.FindInstance().currentLevel.chosenVariants[name] = chosenVariant;
			}
			
			for(int i=0;i<variants.Count;i++) {
				if(variants[i]) variants[i].SetActive(i == chosenVariant);
			}
			Apply ();
		}
	}
	
	/// <summary>
	/// Runs only when auto-generation is on and the list is empty. It appends SceneUniqueObjectID
	/// to the name so the chosenVariants key differs per object. originalName keeps suffixes from
	/// piling up on repeated calls.
	/// </summary>
	public void CheckAutogenerateVariants() {
		if(autoGenerateVariants && variants.Count == 0) {
			
			if(originalName == null) originalName = name;
			name = originalName + GetComponent<PersistentObject>().SceneUniqueObjectID;
			
			variants.Clear();
			for(int i=0;i<transform.childCount;i++) {
				variants.Add(transform.GetChild(i).gameObject);
			}
		}
	}
	
	public void Apply() {
		CheckAutogenerateVariants();
		if(chosenVariant != -1 && variants.Count > 0) {
			
			// An index past the list end logs an error and activates nothing.
			if(chosenVariant >= variants.Count) {
				Debug.LogError("Argument out of range in "+gameObject.transform.parent.name+"/"+gameObject.name);
				return;
			}

			if( variants[chosenVariant] ) variants[chosenVariant].SetActive(true);
		}
	}
	
	/// <summary>
	/// Builds one weight per variant and passes the list to the odds table. A null variant returns
	/// early and leaves chosenVariant unchanged.
	/// </summary>
	private void ChooseProperVariant() {
		
		if(World.FindInstance().currentLevel.forceNoEnemies) {
			chosenVariant = -1;
			return;
		}
		
		List<int> oddsTable = new List<int>();
		
		for(int i=0;i<variants.Count; i++) {
			GameObject variant = variants[i];
			
			if(!variant) {
				Debug.Log("Element None in "+gameObject.name);
				return;
			}
			
			DamageableObjectEnemy[] enemies = variant.GetComponentsInChildren<DamageableObjectEnemy>(true);
			TierInfo[] tierInfos = variant.GetComponentsInChildren<TierInfo>(true);
			
			
				
			int maxEnemyTier = -1;
			int maxTierInfosTier = -1;
			bool containsPackage = false;
			int bonus = 0;

			
			// If the hierarchy lookup finds a ChooseVariant, enemy and marker scanning is skipped.
			// Both maxima then stay at -1 and the bonus stays at 0.
			if(!variant.transform.GetComponentInHierarchy<ChooseVariant>()) {
				
				foreach(DamageableObjectEnemy enemy in enemies) {
					if(maxEnemyTier < (int)enemy.tier) maxEnemyTier = (int)enemy.tier;
					bonus += enemy.randomizationBonusChance;
				}
				
				foreach(TierInfo tierInfo in tierInfos) {
					if(maxTierInfosTier < tierInfo.tier) maxTierInfosTier = tierInfo.tier;
				}
				
			}
			
			if(variant.transform.GetComponentInChildrenOnly<Package>()) {
				containsPackage = true;
			}
			
			int chanceFactor = 1;
			
			
			
			// Enemy tier 0 gives weight 1, tier 1 gives 3 and tier 2 gives 50. A tier above
			// worldSubIndex gives 0 outside the editor starting level; for example, tier 2 at
			// sub-index 1 gives 0.
			if(maxEnemyTier != -1) {
				if(maxEnemyTier == 1) chanceFactor = 3;
				if(maxEnemyTier == 2) chanceFactor = 50;
			}
			
			if(maxEnemyTier > World.FindInstance().worldSubIndex && !World.FindInstance().currentLevel.isEditorStartingLevel) {
				chanceFactor = 0;
			} else if (maxEnemyTier == -1) {
				chanceFactor = 1;
			}
			
			// In world 1, any non-zero weight becomes 3 when the highest marker tier is not 0,
			// which includes having no markers at all (-1). It also becomes 3 for an enemy-free
			// variant with a Ferr2D_Path.
			if(World.FindInstance().worldIndex == 1) {
				if(maxTierInfosTier != 0 || (maxEnemyTier == -1 && variant.transform.GetComponentInChildren<Ferr2D_Path>() != null)) {
				
					if(chanceFactor != 0) chanceFactor = 3;
				}
			}
			
			// The bonus is added only to positive weights. For example, a tier 1 enemy with bonus
			// 2 in world 0 at sub-index 1 gives 3 + 2 = 5. A package forces the weight to 0.
			if(chanceFactor > 0) {
				chanceFactor += bonus;
			}
			
			if(containsPackage) chanceFactor = 0;
			
			oddsTable.Add(chanceFactor);
		}
		
		chosenVariant = GameplayTools.ChooseFromOddsTable(oddsTable);
		
		// If the weighted pick gives -1 in a boss level, an index is drawn uniformly, and
		// zero-weight variants can be drawn too.
		if(chosenVariant == -1 && World.FindInstance().currentLevel.HasBoss) {
			chosenVariant = Random.Range(0, oddsTable.Count);
		}

	}
	
	public void ApplyStatus(PersistentObject.Status status) {
		chosenDifficulty = status.chosenDifficulty;
		// A saved difficulty of -1 falls back to the level's difficulty.
		if(chosenDifficulty == -1) {
			chosenDifficulty = World.FindInstance().currentLevel.difficulty;
		}
	}
	
	public void GetStatus(ref PersistentObject.Status status) {
		status.chosenDifficulty = chosenDifficulty;
	}

	public void SetVariant(GameObject variant) {
		int index = variants.IndexOf(variant);
		if(index != -1) {
			chosenVariant = index;
		}
	}
	
	/// <summary>
	/// Hides every variant and drops the stored entry, so the next SetAndApply picks again.
	/// </summary>
	public void Reset() {
		chosenVariant = -1;
		chosenDifficulty = -1;
		
		foreach(GameObject variant in variants) {			
			variant.SetActive(false);
		}
		
		World.FindInstance().currentLevel.chosenVariants.Remove(name);
	}
	
}
