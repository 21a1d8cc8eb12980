/*
 * When a level scene wakes, loads shared scenes additively. In Start, it then tells the game
 * master, world map, current level, player components, music and camera that the level has
 * started. The persistent and UI scenes load once per run through a static flag. Per-world scenes
 * load by world and sub-index, and the world-wide scene loads again after a world change.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CommonElementsLoader : MonoBehaviour {

	public static bool wasPersistentElementsLoaded = false;
	
	private static int previouslyLoadedWorld = -1;
	
	void Awake() {
			
		LoadPersistentElements();

		int worldSubIndex = 0;
		int worldIndex = 0;
		
		// Without a World instance, both indices are 0, except that scene names containing "W02"
		// map to world 1.
		if ( World.FindInstance() ) {
			worldSubIndex = World.FindInstance().worldSubIndex;
			worldIndex = World.FindInstance().worldIndex;
		} else if( Application.loadedLevelName.Contains("W02") ) {
			worldIndex = 1;
		}
		
		// The main menu gets the persistent scenes only and leaves previouslyLoadedWorld
		// unchanged.
		if(Application.loadedLevelName.Equals("MainMenu")) return;
		
		
		// Whenever all levels are not being loaded together, this runs on every Awake.
		if ( !World.additiveElementsLoaded ||  ! GameMaster.loadingAllLevels) {
			LoadWorldAdditive(worldIndex, worldSubIndex);
			World.additiveElementsLoaded = true;
		}
		
		
		
		previouslyLoadedWorld = worldIndex;
		
	}
	
	public static void LoadWorldAdditive(int worldIndex, int worldSubIndex) {
		
		// On a world change, the old world's reference object is destroyed at once rather than at
		// frame end.
		if( worldIndex != previouslyLoadedWorld && WorldPrefabReference.GetInstance()!=null ) {
			DestroyImmediate(WorldPrefabReference.GetInstance().gameObject);
		}
		
		if(worldIndex == 0) {
				if(worldSubIndex == 0)Application.LoadLevelAdditive("AdditionalW01S01");
				if(worldSubIndex == 1)Application.LoadLevelAdditive("AdditionalW01S02");
				// Sub-indices 2 and 3 share one scene, and any other sub-index loads none.
				if(worldSubIndex == 2 || worldSubIndex == 3) {
					Application.LoadLevelAdditive("AdditionalW01S03");
				}
					
				if(WorldPrefabReference.GetInstance() == null) Application.LoadLevelAdditive("AdditionalW01");
		}
		
		if(worldIndex == 1) {
			
				if(worldSubIndex == 0)Application.LoadLevelAdditive("AdditionalW02S01");
				if(worldSubIndex == 1)Application.LoadLevelAdditive("AdditionalW02S02");
				if(worldSubIndex == 2 || worldSubIndex == 3) {
					Application.LoadLevelAdditive("AdditionalW02S03");
				}
				if(WorldPrefabReference.GetInstance() == null) Application.LoadLevelAdditive("AdditionalW02");
		}
		
	}

	public void Start() {
		
		
		
		// When all levels load together, the active scene is recorded on the current level.
		if(GameMaster.loadingAllLevels) {
			World.FindInstance().currentLevel.loadedScene = SceneManager.GetActiveScene();
		}
		
		GameMaster.gm.LevelStart();
		
		if(World.FindInstance().worldMap) {
			World.FindInstance().worldMap.LevelStart();
		}
		
		if(World.FindInstance().currentLevel != null) {
			World.FindInstance().currentLevel.LevelStart();
		}
		
		PlatformerCharacter2D player = GameData.FindInstance().sessionData.player;
		player.LevelStart();
		player.GetComponent<Platformer2DUserControl>().LevelStart();
		player.GetComponent<PlayerWeaponController>().LevelStart();
		player.transform.GetComponentInChildren<HeadRotation>().LevelStart();
		
		if(Application.loadedLevelName.Equals("MainMenu")) {
			GameMaster.gm.musicManager.Reset();
			GameMaster.gm.musicManager.menuStatus = MusicManager.MenuStatus.Active;
		} else {
			GameMaster.gm.musicManager.menuStatus = MusicManager.MenuStatus.None;
		}
		
		GameMaster.mainCamera.LevelStart();
		
		if(World.FindInstance().worldSubIndex == 3 && World.FindInstance().worldIndex == 0) {
			GameObject.Find("W01_Background_FERR_01").gameObject.SetActive(false);
		}
		
	}
	
	/// <summary>
	/// The static flag lasts for the whole run, so these two scenes load only once.
	/// </summary>
	public static void LoadPersistentElements() {
		if(!wasPersistentElementsLoaded) {
			Application.LoadLevelAdditive("PersistentElements");
			Application.LoadLevelAdditive("UIElements");
			wasPersistentElementsLoaded = true;
		}
	}
	
	public static void LoadLevelIfAdditive() {
	}
	
	// Update is called once per frame
	void Update () {
	
		
	}
}
