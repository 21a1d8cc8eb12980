/*
 * When the object is destroyed outside the tutorial, two kill countdowns are advanced and at most
 * one consumable drops. A grenade drops when its countdown is due and it is unlocked, which ends
 * the call; otherwise a potion drops when its countdown is due, if fewer than 3 are active. The
 * potion pool holds prefabs whose tier fits the level from the player's parameters. Each dropped
 * consumable's countdown is then reset to a random kill count. The spawn point can be borrowed
 * from the parent's collectibles spawner.
 */
using UnityEngine;
using System.Collections.Generic;
public class SpawnConsumablesOnDestroy : MonoBehaviour, IOnDestroy
{
    public Transform consumableTransform;
    public List<GameObject> consumablesPrefabs;
    public GameObject grenadesConsumable;
    /// <summary>
    /// Bounds for the random kill countdown; modifiers shrink both bounds.
    /// </summary>
    private int minKillCounterValue = 10;
    private int maxKillCounterValue = 30;
    private List<GameObject> droppableConsumables = new List<GameObject>();

	private void Start ()
    {

	}

    private void Update()
    {
    }

    public void OnDestroyCustom()
    {
        if(World.FindInstance().isTutorial)
        {
            return;
        }

        // When this object has no spawn transform, the parent must carry a
        // SpawnCollectiblesOnDestroy.
        if(consumableTransform == null && ((transform.parent).GetComponent<SpawnCollectiblesOnDestroy>().colleciblesTransform!=null))
        {
            consumableTransform = (transform.parent).GetComponent<SpawnCollectiblesOnDestroy>().colleciblesTransform;
        }

        SessionData gameSession = GameData.FindInstance().sessionData;

        // Potion level is PotionsDrinker plus at most 1 for ExtraPotion, or just 0/1 when
        // PotionsDrinker is 0. For example, PotionsDrinker 2 and ExtraPotion 15 give 3.
        GetDropablePotions(GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.PotionsDrinker].value > 0 ? GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.PotionsDrinker].value + Mathf.Clamp((int)gameSession.inventory.modifiers[(int)Inventory.Modifier.ExtraPotion], 0, 1) : Mathf.Clamp((int)gameSession.inventory.modifiers[(int)Inventory.Modifier.ExtraPotion], 0, 1));
        
        // Both countdowns drop on every kill before being checked.
        HeroStats.DecrementStat(HeroStats.StatsNames.PotionDropAfter);
        HeroStats.DecrementStat(HeroStats.StatsNames.GrenadesDropAfter);
        
        if (gameSession.heroStats.statsValues[(int)HeroStats.StatsNames.GrenadesDropAfter] <= 0)
        {
            // A due countdown without the grenade unlock stays at 0 or below and is checked again
            // on the next kill.
            if (GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.GranadesDropFromEnemies].value > 0 || gameSession.inventory.modifiers[(int)Inventory.Modifier.ExtraGrenade] > 0)
            {
                Consumable instantiatedConsumable = InstantiateConsumable(grenadesConsumable);
                MakeAbleToCollect(instantiatedConsumable);
                // Shorter countdowns with upgrades: GranadesDropFromEnemies 1 and no ExtraGrenade
                // give a factor of 0.85, so Range(8.5, 25.5) cast to 8–25.
                gameSession.heroStats.statsValues[(int)HeroStats.StatsNames.GrenadesDropAfter] = (int)UnityEngine.Random.Range(minKillCounterValue * (1f - gameSession.inventory.modifiers[(int)Inventory.Modifier.ExtraGrenade] * 0.01f - GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.GranadesDropFromEnemies].value * 0.15f),
                    maxKillCounterValue * (1f - gameSession.inventory.modifiers[(int)Inventory.Modifier.ExtraGrenade] * 0.01f - GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.GranadesDropFromEnemies].value * 0.15f));
                // Returning skips the potion check, so a due potion waits for a later kill.
                return;
            }
        }
        if (gameSession.heroStats.statsValues[(int)HeroStats.StatsNames.PotionDropAfter] <= 0 && GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.ActivePotions] < 3 && droppableConsumables.Count > 0)
        {
            Consumable instantiatedConsumable = InstantiateConsumable(droppableConsumables[UnityEngine.Random.Range(0, droppableConsumables.Count)]);
            MakeAbleToCollect(instantiatedConsumable);
            // Potion countdown reset: ExtraPotion 10 gives Range(9, 27).
            gameSession.heroStats.statsValues[(int)HeroStats.StatsNames.PotionDropAfter] = (int)UnityEngine.Random.Range(minKillCounterValue * (1f - gameSession.inventory.modifiers[(int)Inventory.Modifier.ExtraPotion] * 0.01f),
                                                                            maxKillCounterValue * (1f - gameSession.inventory.modifiers[(int)Inventory.Modifier.ExtraPotion] * 0.01f));

            HeroStats.IncrementStat(HeroStats.StatsNames.ActivePotions, 1);
        }
    }

    private static void MakeAbleToCollect(Consumable instantiatedConsumable)
    {
        // A small package also appears 2 units above the consumable.
        Instantiate(PrefabReference.GetInstance().GetPrefab("Package_Small"), instantiatedConsumable.transform.position + new Vector3(0, 2), Quaternion.identity);

        instantiatedConsumable.gameObject.SetActive(true);
        // Random.Range with ints gives a horizontal kick from -5 to 4 plus a strong upward one.
        instantiatedConsumable.GetComponent<Rigidbody2D>().velocity += new Vector2(Random.Range(-5, 5), 30);
        instantiatedConsumable.isActive = false;
        instantiatedConsumable.gameObject.GetComponentInChildren<SpriteRenderer>().enabled = true;
        instantiatedConsumable.canBeCollected = true;
    }

    public Consumable InstantiateConsumable(GameObject prefab)
    {
            GameObject instance;
        if (consumableTransform == null)
        {
            instance = Instantiate(prefab, transform.position + new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(0, 0.4f)), Quaternion.identity) as GameObject; 
        }
        else
        {
            instance = Instantiate(prefab, consumableTransform.position, Quaternion.identity) as GameObject;
        }

        return instance.GetComponent<Consumable>();
    }

    public void GetDropablePotions(int level)
    {        
        // Every prefab must carry a Consumable; its tier must be at or below level to enter the
        // pool.
        foreach (var item in consumablesPrefabs)
        {
           var consumableItem = item.GetComponent<Consumable>();
            if (consumableItem.tier <= level)
            {
                droppableConsumables.Add(consumableItem.gameObject);
            }
        }
    }

}
