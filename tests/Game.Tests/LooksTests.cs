using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Level looks: the variant choices a room makes as Level generates it, and the effects spawned
// around hits and deaths, checked through the values their renderers and bodies keep.
public class LooksTests : StandInTest
{
	public override void Dispose() { try { AssertNoErrors(); } finally { base.Dispose(); } }
	World world;

	void Start()
	{
		StartRoom();
		world = World.FindInstance();
		// A room with enemies (the start's first room has none).
		world.currentLevel.forceNoEnemies = false;
	}

	static GameObject Go(string name, GameObject parent, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	// A spawner whose children are the variants; each variant holds an inactive enemy of the given
	// tier (or none) and a TierInfo of the given tier (or none).
	static ChooseVariant Spawner(string name, params (int enemyTier, int tierInfo)[] variants)
	{
		ChooseVariant spawner = new GameObject(name).AddComponent<ChooseVariant>();
		spawner.variants = new List<GameObject>();
		foreach (var (enemyTier, tierInfo) in variants)
		{
			GameObject variant = Go("Variant" + spawner.variants.Count, spawner.gameObject, false);
			if (enemyTier >= 0)
				Go("Enemy", variant).AddComponent<DamageableObjectEnemy>().tier = (DamageableObjectEnemy.Tier)enemyTier;
			if (tierInfo >= 0)
				Go("Part", variant).AddComponent<TierInfo>().tier = tierInfo;
			spawner.variants.Add(variant);
		}
		return spawner;
	}

	// Level's passes call SetAndApply on each spawner; a fresh room forgets the last choice.
	static int[] Picks(ChooseVariant spawner, int rolls)
	{
		int[] picks = new int[spawner.variants.Count];
		for (int i = 0; i < rolls; i++)
		{
			spawner.Reset();
			spawner.SetAndApply();
			picks[spawner.chosenVariant]++;
			Assert.Equal(new[] { spawner.chosenVariant }, spawner.variants.Select((v, n) => (v, n)).Where(p => p.v.activeSelf).Select(p => p.n));
		}
		return picks;
	}

	[Fact]
	public void VariantsAboveThePageTierAreNeverChosenAndTierInfoWeighsTheRest()
	{
		Start();
		world.worldIndex = 1;
		world.worldSubIndex = 0;
		ChooseVariant spawner = Spawner("Spawner", (1, -1), (-1, 0), (-1, 1), (0, 0));
		int[] picks = Picks(spawner, 600);
		Assert.Equal(0, picks[0]);
		// Weights 1 : 3 : 1 for a tier-0 part, a higher-tier part and a tier-0 enemy.
		Assert.InRange(picks[2], picks[1] * 2, picks[1] * 4);
		Assert.InRange(picks[3], picks[1] / 2, picks[1] * 2);

		world.worldSubIndex = 1;
		Assert.NotEqual(0, Picks(spawner, 100)[0]);
	}

	[Fact]
	public void RevisitedRoomShowsTheVariantChosenBefore()
	{
		Start();
		ChooseVariant first = Spawner("Crates", (-1, -1), (-1, -1), (-1, -1));
		first.SetAndApply();
		int chosen = first.chosenVariant;
		Object.DestroyImmediate(first.gameObject);

		ChooseVariant again = Spawner("Crates", (-1, -1), (-1, -1), (-1, -1));
		again.SetAndApply();
		Assert.Equal(chosen, again.chosenVariant);
		Assert.True(again.variants[chosen].activeSelf);
	}

	[Fact]
	public void RoomWithoutEnemiesShowsNoVariant()
	{
		Start();
		world.currentLevel.forceNoEnemies = true;
		ChooseVariant spawner = Spawner("Spawner", (0, -1), (-1, -1));
		spawner.variants.ForEach(v => v.SetActive(true));
		spawner.SetAndApply();
		Assert.Equal(-1, spawner.chosenVariant);
		Assert.All(spawner.variants, v => Assert.False(v.activeSelf));
	}

	// A blood splat spawned by a hit takes one of its five sprites, a random stretch and
	// transparency.
	[Fact]
	public void BloodSplatTakesOneOfItsSpritesAStretchAndAFade()
	{
		Start();
		GameObject prefab = StandIn.NewPrefab("BloodSplat");
		BloodSplath splat = prefab.AddComponent<BloodSplath>();
		List<Sprite> sprites = Enumerable.Range(0, 5).Select(_ => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToList();
		(splat.blood_01, splat.blood_02, splat.blood_03, splat.blood_04, splat.blood_05) = (sprites[0], sprites[1], sprites[2], sprites[3], sprites[4]);
		StandIn.NewPrefab("Blood", prefab.transform).AddComponent<SpriteRenderer>();

		bool mirrored = false;
		for (int i = 0; i < 20; i++)
		{
			SpriteRenderer blood = Object.Instantiate(prefab).transform.Find("Blood").GetComponent<SpriteRenderer>();
			Assert.Contains(blood.sprite, sprites);
			Vector3 scale = blood.transform.localScale;
			Assert.InRange(Mathf.Abs(scale.x), 2.8f, 3.5f);
			Assert.InRange(scale.y, 2.8f, 3.5f);
			Assert.Equal(scale.y, scale.z);
			mirrored |= scale.x < 0;
			Assert.InRange(blood.material.color.a, 0.4f, 0.7f);
		}
		Assert.True(mirrored);
	}

	// Gibs of a destroyed object: one per entry, the prefab of the chosen appearance, mirrored with
	// a mirrored source.
	[Theory]
	[InlineData(1f)]
	[InlineData(-1f)]
	public void GibsFollowTheAppearanceAndTheFacingOfTheDestroyedObject(float facing)
	{
		Start();
		GameObject body = new GameObject("Barrel");
		body.transform.localScale = new Vector3(facing, 1f, 1f);
		GameObject part = Go("Lid", body);
		part.AddComponent<SpriteRenderer>();
		ChooseAppearance appearance = part.AddComponent<ChooseAppearance>();
		appearance.chosenAppearance = 1;
		Rigidbody2D[] gibs = { StandIn.NewPrefab("GibA").AddComponent<Rigidbody2D>(), StandIn.NewPrefab("GibB").AddComponent<Rigidbody2D>() };
		CreateGibsOnDestroy creator = body.AddComponent<CreateGibsOnDestroy>();
		creator.createdGibs = new List<CreateGibsOnDestroy.CreatedGib> { new CreateGibsOnDestroy.CreatedGib {
			gibsPrefabs = gibs.ToList(), frozenGibsPrefabs = new List<Rigidbody2D>(), burningGibsPrefabs = new List<Rigidbody2D>(),
			gibsTransform = part.transform, minimumForce = new Vector2(100f, 50f), maximumForce = new Vector2(200f, 60f) } };
		StandIn.RunFrames(1);

		creator.OnDestroyCustom();
		Rigidbody2D gib = Object.FindObjectsOfType<Rigidbody2D>().Single(b => b.name.StartsWith("Gib"));
		Assert.Equal("GibB(Clone)", gib.name);
		Assert.Equal(facing, gib.transform.localScale.x);
		Assert.Equal(facing, Mathf.Sign(gib.velocity.x));
		Assert.True(gib.velocity.y > 0f);
	}

	// A comic image of the current, next or remaining world (of three), set when its panel shows.
	[Theory]
	[InlineData(ChooseUIImageByWorld.Origin.Actual, 1, 1)]
	[InlineData(ChooseUIImageByWorld.Origin.Next, 1, 2)]
	[InlineData(ChooseUIImageByWorld.Origin.Next, 2, 0)]
	[InlineData(ChooseUIImageByWorld.Origin.Last, 0, 2)]
	[InlineData(ChooseUIImageByWorld.Origin.Last, 1, 0)]
	public void ComicImageFollowsTheWorld(ChooseUIImageByWorld.Origin origin, int worldIndex, int shown)
	{
		Start();
		world.worldIndex = worldIndex;
		GameObject panel = new GameObject("Panel");
		panel.SetActive(false);
		Image image = Go("Comic", panel).AddComponent<Image>();
		ChooseUIImageByWorld chooser = image.gameObject.AddComponent<ChooseUIImageByWorld>();
		chooser.comicOrigin = origin;
		List<Sprite> sprites = Enumerable.Range(0, 3).Select(_ => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToList();
		chooser.possibleImages = sprites.Select(sprite => new ChooseUIImageByWorld.ByWorldSpritesList { sprites = new List<Sprite> { sprite } }).ToList();

		panel.SetActive(true);
		Assert.Same(sprites[shown], image.sprite);
	}
}
