using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.UI;

/// <summary>
/// Lists inventory items by type, 21 per page, and sends merge requests for the selected captain or
/// processor item.
/// </summary>
public class FabricationPanelLogic : MonoBehaviour, ICommonFunctions
{
    public List<FabricationItemLogic> m_blueprintItems;     // The blueprint items to display, such as Merge 4 random blueprints to get 1 random blueprint.
    public List<FabricationItemLogic> m_captainItems;       // The captain neural implants to display, such as Merge 2 x level 1 Common Captains into 1 x level 2 Common Captain.
    public List<FabricationItemLogic> m_processorItems;     // Empty processors to display, such as Merge 5 empty processors into 1 x level 1 processor.
    public Dictionary<ItemLogic.ItemTypeEnum, List<FabricationItemLogic>> m_itemTypeToListMap;     // A map that allows the item type to be mapped into the merge item logic list.

    public FabricationItemLogic m_itemPrefab;                                                                   // The item prefab to instantiate when creating a new fabrication item.
    public GameObject m_itemPanel;                                                                              // The inventory items panel where new items are placed.
    public GameObject m_blueprintPanel, m_captainPanel, m_processorPanel;                                       // The merge panel section of the filter.
    public Dictionary<ItemLogic.ItemTypeEnum, GameObject> m_filterToMergePanelsMap;                             // A map responsible for turning on the respective merge panel based on the current selected filter type.
    private int m_numberOfSlotsPerPage = 21;    // The number of slots allowed per inventory page.

    private int m_pageNumber;                               // The page number to display, +1 and -1 from next and previous button presses.
    private ItemLogic.ItemTypeEnum m_filter;                // The currently selected filter.

    public MergableItemLogic m_mergableCaptainOneImage;     // The first captain implant to merge.
    public MergableItemLogic m_mergableCaptainTwoImage;     // The second captain implant to merge.
    public MergableItemLogic m_resultingCaptianImage;       // The required captain to merge the two.

    public MergableItemLogic[] m_mergableProcessorImages;    // The empty processors that are needed to merge.
    public MergableItemLogic m_resultingProcessorImage;     // The resulting spaceship processor.

    private MergableItemLogic m_resultingItem;				// The resulting item to take from the above resulting items.
    public TMP_InputField m_numberOfItemsToMergeInputField; // The number of specified item types to merge.

    public UsedItemPanelLogic m_mergedItemsPanelLogic;      // Contains information relating to the merged items.
    

    void Start()
    {

    }

    void OnEnable()
    {

    }

    void Update()
    {

    }

    // Core initialization code for the merge system.
    public void Initialize()
    {
        // Initialize blueprint, captain and processor merging lists.
        m_blueprintItems = new List<FabricationItemLogic>();
        m_captainItems = new List<FabricationItemLogic>();
        m_processorItems = new List<FabricationItemLogic>();

        // Add a mapping between the enum, for example ItemLogic.ItemTypeEnum.Blueprints, to the list of blueprint items.
        m_itemTypeToListMap = new Dictionary<ItemLogic.ItemTypeEnum, List<FabricationItemLogic>>()
        {
            { ItemLogic.ItemTypeEnum.Blueprints, m_blueprintItems },
            { ItemLogic.ItemTypeEnum.CaptainNeuralImplant, m_captainItems },
            { ItemLogic.ItemTypeEnum.Processor, m_processorItems }
        };

        // The item type to list and filter to panel maps must hold the same three types;
        // FilterOnItem throws on any type missing from either.
        m_filterToMergePanelsMap = new Dictionary<ItemLogic.ItemTypeEnum, GameObject>()
        {
            { ItemLogic.ItemTypeEnum.Blueprints, m_blueprintPanel },
            { ItemLogic.ItemTypeEnum.CaptainNeuralImplant, m_captainPanel },
            { ItemLogic.ItemTypeEnum.Processor, m_processorPanel },
        };

        // Inventory has to be loaded before the first filter so the item lists are filled when
        // SetMergeItems pages through them.
        GetMergeItems();

        m_pageNumber = 0;

        m_filter = ItemLogic.ItemTypeEnum.CaptainNeuralImplant;
        // The filter is set before this call because TurnOffPreviousItems reads the old filter to
        // hide its items.
        FilterOnItem((ushort)m_filter);
    }

    // Responsible for getting the inventory.
    public void GetMergeItems()
    {
        // Setup query string to retrieve the current user inventory and all crafting items.
        Dictionary<string, string> queryDictionary = new Dictionary<string, string>()
        {
            { "type", "get/inventory" },
            { "token", NetworkingLogic.m_authenticationToken }
        };

        // Retrieve a json string based on the query string.
        string jsonString = NetworkingLogic.SendAndReceiveData(queryDictionary);

        Debug.Log(jsonString);

        // Convert the json string to a serialized dictionary.
        Dictionary<string, object> jsonDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);

        // For every item inside the json, convert into a serialzied dictionary.
        foreach (KeyValuePair<string, object> jsonItem in jsonDictionary)
        {
            // A serialized dictionary containing the item information, such as the icon key, database item id, count, and name.
            Dictionary<string, string> jsonDictionaryValue = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(jsonItem.Value));

            // Create a blueprint item based on every item inside the json dictionary. For example, 2 Captain Commmon.
            FabricationItemLogic fabricationItemLogic = Instantiate(m_itemPrefab, m_itemPanel.transform).InitFabricationItemLogic(jsonItem.Key, jsonDictionaryValue, this);

            // Add the blueprint item to the correct list based on what the key is. For example a blueprint, choose the blueprint list.
            m_itemTypeToListMap[fabricationItemLogic.GetItemType()].Add(fabricationItemLogic);
        }
    }

    // Responsible for updating the item panel with a specified filter.
    public void FilterOnItem(int filterIndex)
    {
        // Turn off merge items.
        TurnOffPreviousItems();

        m_filter = (ItemLogic.ItemTypeEnum)filterIndex;

        // Turn on merge items.
        SetMergeItems();
    }

    // Remove, and destroy a depleted merge item.
    private void RemoveDepletedItems(List<FabricationItemLogic> currentItems, FabricationItemLogic item)
    {
        currentItems.Remove(item);
        Destroy(item.gameObject);
    }

    // Responsible for slightly optimizing the turning off of previous items by only looking at the previous items, not all 70.
    private void TurnOffPreviousItems()
    {
        List<FabricationItemLogic> currentFabricationItems = m_itemTypeToListMap[m_filter];

        // Runs backwards because depleted items are removed from the list while it is walked.
        for (int i = currentFabricationItems.Count - 1; i >= 0; i--)
        {
            if (currentFabricationItems[i].GetItemCount() <= 0)
            {
                RemoveDepletedItems(currentFabricationItems, currentFabricationItems[i]);
            }
            else
            {
                currentFabricationItems[i].gameObject.SetActive(false);
            }
        }

        m_filterToMergePanelsMap[m_filter].gameObject.SetActive(false);
    }

    // Responsible for setting the merge inventory items.
    public void SetMergeItems()
    {
        List<FabricationItemLogic> currentItems = m_itemTypeToListMap[m_filter];

        // Create 21 slots per page.
        for (int i = 0; i < m_numberOfSlotsPerPage; i += 1)
        {
            // Slot = Total slots * Page number + current slot.
            int currentItemIndex = m_pageNumber * m_numberOfSlotsPerPage + i;

            if (currentItemIndex < currentItems.Count)
            {
                currentItems[currentItemIndex].gameObject.SetActive(true);
                currentItems[currentItemIndex].Show();
            }
            else
            {
                // Need to instantiate inventory items because there isn't enough available.
                currentItems.Add(Instantiate(m_itemPrefab, m_itemPanel.transform));
                currentItems[currentItemIndex].Disable();
            }
            
            // Seven columns 140 apart, x from -420 to 420; three rows, y from 140 down to -140.
            int xAxis = (i % 7) * 140 - 420;
            int yAxis = 140 - (i / 7) * 140;
            currentItems[currentItemIndex].transform.localPosition = new Vector2(xAxis, yAxis);
        }

        ICommonFunctions.SortInventoryItems(m_itemPanel, m_numberOfSlotsPerPage, 3);
        m_filterToMergePanelsMap[m_filter].gameObject.SetActive(true);
    }

    private void PopulateCaptainMergableItems(FabricationItemLogic item)
    {
        // The user has to hold at least 2 captains to start merging.
        if (item.GetItemCount() < 2)
        {
            return;
        }

        m_mergableCaptainOneImage.SetMergableItem(item);
        m_mergableCaptainTwoImage.SetMergableItem(item);
        m_resultingCaptianImage.SetMergableItem(item);
        m_resultingItem = m_resultingCaptianImage;
    }

    private void PopulateProcessorMergableItems(FabricationItemLogic item)
    {
        // The user has to hold 5 empty processors to merge together.
        if (item.GetItemCount() < 5)
        {
            return;
        }

        foreach (MergableItemLogic mergableProcessorImage in m_mergableProcessorImages)
        {
            mergableProcessorImage.SetMergableItem(item);
        }

        m_resultingProcessorImage.SetMergableItem(item);
        m_resultingItem = m_resultingProcessorImage;
    }

    // Responsible for applying the current item type ready for merging.
    public void PopulateMergableItems(FabricationItemLogic item)
    {
        // Blueprints have no case, so clicking one changes nothing.
        switch (m_filter)
        {
            case ItemLogic.ItemTypeEnum.CaptainNeuralImplant:
                PopulateCaptainMergableItems(item);
                break;

            case ItemLogic.ItemTypeEnum.Processor:
                PopulateProcessorMergableItems(item);
                break;
        }
    }

    // Merges the items clicked on from the input field logic.
    public void OnMergeItemsClick()
    {
        int numberOfItemsToMerge = 0;
        // No item chosen yet, or empty, non-numeric, zero or negative input, sends no request.
        if (m_resultingItem == null || !int.TryParse(m_numberOfItemsToMergeInputField.text, out numberOfItemsToMerge) || numberOfItemsToMerge < 1)
        {
            return;
        }

        Dictionary<string, string> queryDictionary = new Dictionary<string, string>()
        {
            { "type", "add/merge_items" },
            { "token", NetworkingLogic.m_authenticationToken },
            { "item_id", m_resultingItem.GetItemId().ToString() },
            { "item_type", ((ushort)m_resultingItem.GetItemType()).ToString() },
            { "number_of_items", numberOfItemsToMerge.ToString() }
        };

        // Retrieve a json string based on the query string.
        string jsonString = NetworkingLogic.SendAndReceiveData(queryDictionary);

        Debug.Log(jsonString);

        // Convert the json string to a serialized dictionary.
        Dictionary<string, object> jsonDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);

        // Parse the item.
        Dictionary<string, string> itemDictionary = ItemLogic.ParseItem(jsonDictionary);

        m_mergedItemsPanelLogic.SetUsedItemScrollView(itemDictionary);
    }
}
