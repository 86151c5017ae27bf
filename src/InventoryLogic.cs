using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Threading;


/// <summary>
/// Keeps the player's items in per-type lists and shows one 35-slot page of the current filter.
/// Server updates arrive off the main thread and are applied in Update.
/// </summary>
public class InventoryLogic : MonoBehaviour, ICommonFunctions
{
    // Used in GetInventory, and to periodically add/ remove / update items from the inventory
    // If the inventory already has a specific item, it will update it with the given data instead of creating a new instance of that item
    public void AddItems(List<System.Object> itemUpdates)
    {
        foreach (System.Object itemUpdateObject in itemUpdates)
        {
            // A JSON round-trip turns the untyped server object into a flat string dictionary.
            Dictionary<string, string> itemUpdate = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(itemUpdateObject));
            AddItem(itemUpdate);
        }
        // displays the inventory as a filter does (on the main thread)
        FilterOnItem((int)m_filter);
    }

    public void AddItem(Dictionary<string, string> inventoryItemDictionary)
    {
        // item_type must parse to a type that has an entry in m_itemTypeToListMap, or the lookup
        // below throws.
        ItemLogic.ItemTypeEnum itemTypeKey = (ItemLogic.ItemTypeEnum)(ushort)(int.Parse(inventoryItemDictionary["item_type"]));
        int itemId = int.Parse(inventoryItemDictionary["item_id"]);

        // Only the item's own type list is searched. Rocketfuel, Powercell and Raw_material all
        // resolve to the blueprint list.
        foreach (InventoryItemLogic item in m_itemTypeToListMap[itemTypeKey])
        {
            // if the Json given update contains info about an item we already have in inventory,
            // just modify the presence = number_of_items
            if (itemId == item.GetItemId())
            {
                // Only the count changes for a known item. A count of zero stays in the list until
                // TurnOffPreviousItems destroys the item.
                item.SetItemCount(int.Parse(inventoryItemDictionary["number_of_items"]));
                return;
            }
        }

        // create the new item from server information
        InventoryItemLogic newItem = Instantiate(m_itemPrefab, m_itemPanel.transform).InitInventoryItemLogic(itemId.ToString(), inventoryItemDictionary, m_itemsUsedPanel, this);
        // It stays hidden until FilterOnItem lays out the page.
        newItem.gameObject.SetActive(false);
        m_allItems.Add(newItem);
        m_itemTypeToListMap[newItem.GetItemType()].Add(newItem);
    }

    /// <summary>
    /// Creates one item per server entry without matching existing items, unlike AddItem.
    /// Initialize calls it once.
    /// </summary>
    public void GetInventory()
    {
        // Retrieve information from server
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("type", "get/inventory");
        request.Add("token", NetworkingLogic.m_authenticationToken);

        string jsonString = NetworkingLogic.SendAndReceiveData(request);
        Debug.Log(jsonString);

        // Deserialize the list of items and their data
        // should only populate once the first time GetInventory is called
        Dictionary<string, object> itemIdToItemDataDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);

        // Keys are item ids, and values are the item's field objects.
        foreach(KeyValuePair<string, object> itemFromServer in itemIdToItemDataDictionary)
        {
            // Get each item from the server
            // Convert JsonObject to Dictionary
            Dictionary<string, string> inventoryItemDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(itemFromServer.Value));
            // Set up the item prefab with it's given data values
            // Tie it to it's associated grey hover panel and used items popup panel
            InventoryItemLogic newItem = Instantiate(m_itemPrefab, m_itemPanel.transform).InitInventoryItemLogic(itemFromServer.Key, inventoryItemDictionary, m_itemsUsedPanel, this);
            // Add it to the of items
            m_allItems.Add(newItem);
            // These items are left active here. The FilterOnItem call in Initialize hides them all
            // through the All list.
            m_itemTypeToListMap[newItem.GetItemType()].Add(newItem);
        }
    }

    void Start()
    {
        
    }

    private void OnEnable()
    {
        // This redraws the page each time the panel is shown. It needs Initialize to have built
        // the map, or the lookup throws.
        FilterOnItem((int)m_filter);
    }

    // Update is called once per frame
    void Update()
    {
        // perform the last async update if there is one, only once per frame
        if(m_readyForAsyncUpdate)
        {
            // At most one queued update is applied per frame, so a backlog drains over several
            // frames.
            PerformAsyncUpdate();
        }
    }

    // Called from OverworldListener (therefore async external to main thread) when it recieves messages from the server that this needs updates
    public void AddAsyncUpdate(Dictionary<string, System.Object> updatesDictionary)
    {
        // The listener thread and the main thread both take this mutex, so the queue and the flag
        // always change together.
        if (!m_inventoryUpdatesMutex.WaitOne())
        {
            return;
        }

        m_asyncUpdatesQueue.Enqueue(updatesDictionary);

        // Set only after the enqueue, so Update never sees the flag without a queued entry.
        m_readyForAsyncUpdate = true;

        m_inventoryUpdatesMutex.ReleaseMutex();
    }

    void PerformAsyncUpdate()
    {
        if (!m_inventoryUpdatesMutex.WaitOne())
        {
            return;
        }

        // The flag guarantees the queue is not empty here. Dequeue on an empty queue would throw.
        Dictionary<string, System.Object> asyncUpdate = m_asyncUpdatesQueue.Dequeue();

        // The flag stays true while entries remain, so the next frame handles the next one.
        m_readyForAsyncUpdate = m_asyncUpdatesQueue.Count > 0;

        // The mutex is still held, so AddAsyncUpdate on the listener thread waits until this
        // update finishes.
        InventoryAsyncLogic(asyncUpdate);

        m_inventoryUpdatesMutex.ReleaseMutex();
    }

    // Perform a single async update
    void InventoryAsyncLogic(Dictionary<string, System.Object> updatesDictionary)
    {
        // convert the dictionary object to a dictionary of object objects [attr_name -> datum]
        Dictionary<string, System.Object> inventoryObject = JsonConvert.DeserializeObject<Dictionary<string, System.Object>>(JsonConvert.SerializeObject(updatesDictionary["items"]));

        // Only the values of the "items" map are used, and its keys are dropped.
        AddItems(inventoryObject.Values.ToList());
    }

    /// <summary>
    /// Must run before the panel is enabled or any update arrives. It builds the lists, loads the
    /// server inventory, and then shows page 0 of All.
    /// </summary>
    public void Initialize()
    {
        m_inventoryUpdatesMutex = new Mutex();
        m_asyncUpdatesQueue = new Queue<Dictionary<string, System.Object>>();
        m_readyForAsyncUpdate = false;

        m_allItems = new List<InventoryItemLogic>();
        m_blueprintItems = new List<InventoryItemLogic>();
        m_captainItems = new List<InventoryItemLogic>();
        m_rewardItems = new List<InventoryItemLogic>();
        m_processorItems = new List<InventoryItemLogic>();

        // Rocketfuel, Powercell and Raw_material share the blueprint list, so filtering on any of
        // these four types shows all four.
        m_itemTypeToListMap = new Dictionary<ItemLogic.ItemTypeEnum, List<InventoryItemLogic>>
        {
            { ItemLogic.ItemTypeEnum.All, m_allItems },
            { ItemLogic.ItemTypeEnum.Blueprint, m_blueprintItems },
            { ItemLogic.ItemTypeEnum.Rocketfuel, m_blueprintItems },
            { ItemLogic.ItemTypeEnum.Powercell, m_blueprintItems },
            { ItemLogic.ItemTypeEnum.Raw_material, m_blueprintItems },
            { ItemLogic.ItemTypeEnum.Captain, m_captainItems },
            { ItemLogic.ItemTypeEnum.Reward, m_rewardItems },
            { ItemLogic.ItemTypeEnum.Processor, m_processorItems }
        };
        // GetInventory fills the lists, so it must come after the map is built.
        GetInventory();
        m_pageNumber = 0;
        // FilterOnItem reads the old filter first, so both values must be set before that call.
        m_filter = ItemLogic.ItemTypeEnum.All;
        FilterOnItem((int)m_filter);
    }

    public void FilterOnItem(int filterIndex)
    {
        // Both steps act on the old filter's list and page, so they run before m_filter changes.
        CloseAllCurrentlyOpenHoverPanels();
        TurnOffPreviousItems();
        // filterIndex must be an enum value with a map entry, or SetInventory's lookup throws.
        m_filter = (ItemLogic.ItemTypeEnum)(ushort)filterIndex;
        
        SetInventory();
    }

    public void CloseAllCurrentlyOpenHoverPanels(InventoryItemLogic item = null)
    {
        List<InventoryItemLogic> activeItems = m_itemTypeToListMap[m_filter];
        // Only items on the current page are touched. The item passed in keeps its panel open.
        for(int i = 0; i < m_numberOfSlotsPerPage; i++)
        {
            // For example, page 1 and slot 3 give index 1 * 35 + 3 = 38.
            int itemIndex = m_pageNumber * m_numberOfSlotsPerPage + i;
            if(itemIndex >= activeItems.Count)
            {
                return;
            }
            if(activeItems[itemIndex] != item)
            {
                activeItems[itemIndex].CloseHoverPanel();
            }
        }
    }

    public void SetMaxSibling(InventoryItemLogic item)
    {
        List<InventoryItemLogic> activeItems = m_itemTypeToListMap[m_filter];
        // UI draws later siblings on top, so the item and its hover panel end up above the others.
        item.transform.SetSiblingIndex(activeItems.Count - 1);
    }

    private void RemoveDepletedItems(InventoryItemLogic item)
    {
        if(item) // null check since it might be destroyed while trying to access it's parent to disable the hover panel
        {
            Debug.Log("item type");
            Debug.Log(m_filter);
            // The caller iterates this list backwards, so removing from it here does not skip
            // entries.
            m_itemTypeToListMap[m_filter].Remove(item);
            m_allItems.Remove(item);
            // Its own type's list too, when the filter is "All" (empty slots have no type list).
            m_itemTypeToListMap.GetValueOrDefault(item.GetItemType())?.Remove(item);
            GameObject.Destroy(item.gameObject);
        }
    }

    private void TurnOffPreviousItems()
    {
        // Turn off all active items in the current list
        List<InventoryItemLogic> activeItems = m_itemTypeToListMap[m_filter];
        // Walks backwards because depleted items are removed from this same list during the loop.
        for (int itemNumber = activeItems.Count - 1; 0 <= itemNumber; itemNumber--)
        {
            // A count of zero or less destroys the item instead of hiding it.
            if(0 >= activeItems[itemNumber].GetItemCount())
            {
                RemoveDepletedItems(activeItems[itemNumber]);
            }
            else
            {
                activeItems[itemNumber].gameObject.SetActive(false);
            }
        }
    }

    public void SetInventory()
    {
        // Every one of the 35 slots is filled. Past the end of the list, disabled prefab copies
        // are appended, so the list holds at least a full page afterwards.
        List<InventoryItemLogic> activeItems = m_itemTypeToListMap[m_filter];
        for (int itemNumber = 0; itemNumber < m_numberOfSlotsPerPage; itemNumber++)
        {
            int itemIndex = m_pageNumber * m_numberOfSlotsPerPage + itemNumber;
            if(itemIndex < activeItems.Count)
            {
                activeItems[itemIndex].gameObject.SetActive(true);
                activeItems[itemIndex].Show();
            } else 
            {
                // The padding copy joins the filter's list, so it is positioned like an item.
                activeItems.Add(Instantiate(m_itemPrefab, m_itemPanel.transform));
                activeItems[itemIndex].Disable();
            }
            // This is a 7-column grid with 140 px spacing. Slot 0 is at (-420, 280), slot 6 at
            // (420, 280), and slot 34 at (420, -280).
            int xPosition = (itemNumber % 7 * 140 - 420);
            int yPosition = (280 - (itemNumber / 7 * 140));
            activeItems[itemIndex].transform.localPosition = new Vector2(xPosition, yPosition);
        }
        ICommonFunctions.SortInventoryItems(m_itemPanel, m_numberOfSlotsPerPage, 5);
    }

    /// <summary>
    /// 35 slots fill 7 columns by 5 rows in SetInventory's layout.
    /// </summary>
    int m_numberOfSlotsPerPage = 35;
    private Mutex m_inventoryUpdatesMutex;
    private Queue<Dictionary<string, System.Object>> m_asyncUpdatesQueue;
    private bool m_readyForAsyncUpdate;
    public List<InventoryItemLogic> m_allItems;
    public List<InventoryItemLogic> m_blueprintItems;
    public List<InventoryItemLogic> m_captainItems;
    public List<InventoryItemLogic> m_rewardItems;
    public List<InventoryItemLogic> m_processorItems;
    public Dictionary<ItemLogic.ItemTypeEnum, List<InventoryItemLogic>> m_itemTypeToListMap;
    public InventoryItemLogic m_itemPrefab;
    public UsedItemPanelLogic m_itemsUsedPanel;
    public GameObject m_itemPanel;
    int m_pageNumber;
    ItemLogic.ItemTypeEnum m_filter;
}
