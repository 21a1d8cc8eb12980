/*
 * Developer panel that shows one button per boss damage source. A click starts a new world
 * straight at a randomly picked scene for that boss. bossElements is edited in the inspector to
 * give each boss a sprite and its scene names. Enabling the panel rebuilds the buttons and links
 * each one to its element by bossSource. A click sets World's cheat fields, picks the world sub
 * index and world index from the kind of boss, loads the common additive elements and then the
 * scene, and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CheatsBossPanel : MonoBehaviour {

    [Serializable]
    public class BossElement
    {
        public Sprite bossSprite;
        public DamageSource bossSource;
        public string[] scenesNames;
        internal Button button;
    }
    public GameObject bossLayoutElementPrefab;
    public Transform listsGrid;
    public List<BossElement> bossElements;

    private List<GameObject> listOfBossElements = new List<GameObject>();

    void OnValidate()
    {
        // Runs in the editor. It scans source values 0 to 67 and appends a new element for each
        // boss source while the list is smaller than numberOfMiniBosses + 3. Once the list reaches
        // that size, later validations add nothing.
        for (int i = 0; i < 68; i++)
        {
            if (DamageInfo.IsBossSource((DamageSource)i) && bossElements.Count < DamageInfo.numberOfMiniBosses + 3)
            {
                BossElement element = new BossElement();
                element.bossSource = (DamageSource)i;
                bossElements.Add(element);
            }
        }
    }

    void OnEnable()
    {
        Cursor.visible = true;
        GameMaster.gm.Pause(gameObject);

        foreach(var g in listOfBossElements)
        {
            Destroy(g);
        }

        listOfBossElements.Clear();
        // Every boss source in 0 to 67 gets a layout element. One with no matching BossElement
        // gets no sprite and no click listener.
        for (int i = 0; i < 68; i++)
        {
            if (DamageInfo.IsBossSource((DamageSource)i))
            {
                GameObject list = Instantiate(bossLayoutElementPrefab, listsGrid) as GameObject;
                list.transform.SetParent(listsGrid);
                listOfBossElements.Add(list);

                foreach (BossElement b in bossElements)
                {
                    if((int)b.bossSource == i)
                    {
                        list.GetComponentInChildren<Image>().sprite = b.bossSprite;
                        b.button = list.GetComponentInChildren<Button>();
                        // list is local to the loop, so each lambda looks up the button of its own
                        // element.
                        b.button.onClick.AddListener(() => { OnButtonClick(list.GetComponentInChildren<Button>()); });
                    }
                }               
            }
        }

    }

    public void OnButtonClick(Button self)
    {
        foreach (BossElement b in bossElements)
        {
            if(b.button == self)
            {               
                // scenesNames must not be empty. The integer Random.Range excludes its upper
                // bound, so any index from 0 to Length - 1 can come up.
                WorldGenerator.initialLevel = b.scenesNames[UnityEngine.Random.Range(0, b.scenesNames.Length)];

                World.FindInstance().cheatedChosenBoss = b.bossSource;
                World.FindInstance().cheatedLevel = true;

                // Mini bosses get sub index 2 and other bosses get 3. W02 bosses use world index 1
                // and all others use 0; for example, a non-mini W02 boss gives world 1, sub index
                // 3.
                int newSubIndex = 2;
                int WorldIndex = 0; 
                if (DamageInfo.IsBossSource(b.bossSource) && !DamageInfo.IsMiniBossSource(b.bossSource))
                {
                    newSubIndex = 3;
                }

                if(DamageInfo.IsW02Boss(b.bossSource))
                {
                    WorldIndex = 1;
                }

                World.FindInstance().worldSubIndex = newSubIndex; //bosses are at W2 or W3
                World.FindInstance().CreateNewWorld();
                // Cleared before LoadWorldAdditive so the additive elements are loaded again for
                // the new world.
                World.additiveElementsLoaded = false;
                CommonElementsLoader.LoadWorldAdditive(WorldIndex, World.FindInstance().worldSubIndex);
                SceneManager.LoadScene(WorldGenerator.initialLevel);
                ClosePanel();
            }
        }
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetButtonDown("Cancel"))
        {
            ClosePanel();
        }
    }

    /// <summary>
    /// Undoes what OnEnable set up: hides the cursor, unpauses and hides the panel.
    /// </summary>
    private void ClosePanel()
    {
        Cursor.visible = false;
        GameMaster.gm.UnPause();
        gameObject.SetActive(false);
    }
}
