/*
 * Developer panel that lists every item a Package prefab stores, with one scrolled list per item
 * type, and lets a click add a new copy of that item through the package. Enabling the panel
 * instantiates a package, pauses the game with this panel, shows the cursor and starts a rebuild.
 * The lists themselves are filled at the end of the frame by a coroutine. Each click rebuilds
 * everything from a new package instance. Hovering over or selecting an entry shows an info box
 * built from a temporary item. Cancel hides the panel and unpauses; disabling destroys the current
 * package and hides the cursor.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CheatItemsPanel : MonoBehaviour {

    public GameObject packagePrefab;
    public Transform scrolledListsGrid;
    public GameObject scrolledItemsListPrefab;
    public GameObject itemOnListPrefab;
    public GameObject textInfoGameObject;

    /// <summary>
    /// Pairs a stored item prefab with its spawned UI entry. The entry's Button is cached so the
    /// click and select handlers can find the matching item by comparing buttons.
    /// </summary>
    public struct ItemOnList
    {
        public GameObject item;
        public GameObject itemImage;
        public Button button;

        public ItemOnList(GameObject t_item, GameObject t_itemImage)
        {
            item = t_item;
            itemImage = t_itemImage;
            button = t_itemImage.GetComponent<Button>();
        }
    }

    /// <summary>
    /// Index i here matches index i of package.storedItemsByType; the second loop in
    /// CreateItemsLists relies on that.
    /// </summary>
    private List<GameObject> listOfScrolledLists = new List<GameObject>();
    private List<ItemOnList> itemsOnScrolledList = new List<ItemOnList>();
    private Package package;
    private GameObject pack;

    void OnEnable()
    {
        // CreateNewLists below destroys this package and instantiates another, which OnDisable
        // destroys.
        pack = Instantiate(packagePrefab, transform.position, Quaternion.identity);
        package = pack.GetComponent<Package>();
        CreateNewLists();
        GameMaster.gm.Pause(gameObject);
        Cursor.visible = true;
    }

    void OnDisable()
    {
        Destroy(pack);
        Cursor.visible = false;
    }

    IEnumerator CreateItemsLists()
    {
        // The package was instantiated in this same frame by CreateNewLists, so its stored items
        // are read only at frame end.
        yield return new WaitForEndOfFrame();

        // All list containers are created first so that the fill loop below can index
        // listOfScrolledLists[i].
        for (int i = 0; i < package.storedItemsByType.Count; i++)
        {
            GameObject list = Instantiate(scrolledItemsListPrefab, scrolledListsGrid.position, Quaternion.identity) as GameObject;
            listOfScrolledLists.Add(list);
            list.transform.SetParent(scrolledListsGrid, false);
        }


        for (int i = 0; i < package.storedItemsByType.Count; i++)
        {
            for (int j = 0; j < package.storedItemsByType[i].list.Count; j++)
            {
                GameObject item = package.storedItemsByType[i].list[j];
                // Each list prefab must contain a child named "Grid" to hold the entries.
                Transform parent = CommonTools.FindInHierarchy(listOfScrolledLists[i].transform, "Grid");
                GameObject itemImage = Instantiate(itemOnListPrefab, parent.position, Quaternion.identity) as GameObject;
                itemImage.transform.SetParent(parent, false);
                itemImage.GetComponentInChildren<Image>().overrideSprite = item.GetComponent<ItemInfo>().interfaceImage;
                // itemImage is declared inside the loop, so each lambda captures its own entry,
                // not the last one.
                itemImage.GetComponent<Button>().onClick.AddListener(() => { OnButtonClick(itemImage.GetComponent<Button>()); });

                // Select covers keyboard and gamepad navigation and PointerEnter covers the mouse;
                // both go to OnButtonSelect. The entry prefab must carry an EventTrigger.
                EventTrigger.Entry entrySelected = new EventTrigger.Entry();
                entrySelected.eventID = EventTriggerType.Select;
                entrySelected.callback.AddListener((eventData) => { OnButtonSelect(itemImage.GetComponent<Button>()); });
                itemImage.GetComponent<EventTrigger>().triggers.Add(entrySelected);

                EventTrigger.Entry entrySelectedMouse = new EventTrigger.Entry();
                entrySelectedMouse.eventID = EventTriggerType.PointerEnter;
                entrySelectedMouse.callback.AddListener((eventData) => { OnButtonSelect(itemImage.GetComponent<Button>()); });
                itemImage.GetComponent<EventTrigger>().triggers.Add(entrySelectedMouse);

                itemsOnScrolledList.Add(new ItemOnList(item, itemImage));
            }


        }
    }

    public void OnButtonClick(Button self)
    {
        foreach (ItemOnList iol in itemsOnScrolledList)
        {
            if (self == iol.button)
            {
                // After the item is created and accepted, CreateNewLists clears
                // itemsOnScrolledList. The break stops the foreach before it moves on over the
                // changed list, which would throw.
                GameObject item = package.CreateItem(iol.item);
                package.Accept(item);
                CreateNewLists();
                break;
            }
        }
    }

    public void OnButtonSelect(Button self)
    {
        textInfoGameObject.SetActive(true);

        foreach (ItemOnList iol in itemsOnScrolledList)
        {
            if (self == iol.button)
            {
                // A throwaway instance lets ItemUI read the item's data and is destroyed at once.
                // The offset (200, -185) puts the box below and to the right of the entry.
                GameObject item = package.CreateItem(iol.item);
                textInfoGameObject.GetComponentInChildren<ItemUI>().SetDisplayedObject(item);
                textInfoGameObject.transform.position = self.transform.position + new Vector3(200f, -185f);
                DestroyImmediate(item);
                break;
            }
        }
    }

    public void OnButtonDeselect(Button self)
    {
        textInfoGameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys every entry and list container, clears both lists, swaps in a new package, and then
    /// starts the coroutine that refills everything from it.
    /// </summary>
    private void CreateNewLists()
    {
        foreach (ItemOnList iol in itemsOnScrolledList)
        {
            Destroy(iol.itemImage);
        }

        itemsOnScrolledList.Clear();

        foreach (GameObject list in listOfScrolledLists)
        {
            Destroy(list);
        }

        listOfScrolledLists.Clear();

        Destroy(pack);
        pack = Instantiate(packagePrefab, transform.position, Quaternion.identity);
        package = pack.GetComponent<Package>();
        StartCoroutine(CreateItemsLists());
    }

    void Update()
    {
        if (Input.GetButtonDown("Cancel"))
        {
            gameObject.SetActive(false);
            GameMaster.gm.UnPause();
        }
    }
}
