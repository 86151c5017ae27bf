/*
 * Runs the market screen in three modes: buy shows every listing, sell shows the player's
 * inventory with the price and quantity panel, and cancel shows only the player's own listings.
 * Each mode button sets the mode text, rebuilds the per-type lists with ResetItems, empties the
 * scroll view and refetches from the server, creating one MarketItemLogic per entry and filing it
 * by item type. ToggleFilter shows or hides items per type through those lists. The current mode
 * lives only in the button text, which BuySellCancelItems reads to choose the request. Items
 * report clicks back through ResetColors and SetSelectedItem.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.UI;
using System.Linq;

public class MarketLogic : MonoBehaviour, ICommonFunctions {
    /// <summary>
    /// Null until an item is clicked; BuySellCancelItems does nothing while it is null.
    /// </summary>
    private MarketItemLogic m_selectedItem;

    public MarketItemLogic m_marketItemPrefab;
    public GameObject m_itemsScrollView;
    public Transform m_itemsScrollViewContentContainer;

    /// <summary>
    /// Set once in Start from the server; used as the seller name for inventory items and to pick
    /// the player's own listings in cancel mode.
    /// </summary>
    private string m_username;

    public TMP_InputField m_priceToSellInputField;
    public TMP_InputField m_quantityToSellInputField;
    public GameObject m_sellPanel;
    public TMP_Text m_buySellButtonText;
    public Button m_buyButton;
    public Button m_sellButton;
    public Button m_sellingButton;

    // These are the toggles for the item filters
    public Toggle m_allItemsToggle;
    public Toggle m_shipBpsToggle;
    public Toggle m_weaponsToggle;
    public Toggle m_defenseToggle;
    public Toggle m_passiveToggle;
    public Toggle m_captainsToggle;
    public Toggle m_preniumToggle;
    public Toggle m_cashToggle;

    public List<MarketItemLogic> m_shipBlueprints;
    public List<MarketItemLogic> m_weaponBlueprints;
    public List<MarketItemLogic> m_defenseBlueprints;
    public List<MarketItemLogic> m_passiveBlueprints;
    public List<MarketItemLogic> m_captainItems;

    /// <summary>
    /// Rebuilt by ResetItems with only the five item types, so an item of any other type makes the
    /// lookup in GetMarketItems or GetInventoryToSell throw.
    /// </summary>
    public Dictionary<ItemLogic.ItemTypeEnum, List<MarketItemLogic>> m_itemTypeToListMap;

    /// <summary>
    /// Per-type visibility applied when items are fetched; every type starts visible on enable.
    /// </summary>
    private Dictionary<ItemLogic.ItemTypeEnum, bool> m_unfilteredItemTypes;
    public Dictionary<ItemLogic.ItemTypeEnum, Toggle> m_ItemTypeToToggleMap;

    // Start is called before the first frame update
    void Start()
    {
        GetUserName();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// ResetItems and the visibility map must be set up before GetMarketItems, which indexes both.
    /// </summary>
    public void OnEnable() {
        ResetItems();

        // Intialize this here
        m_unfilteredItemTypes = new Dictionary<ItemLogic.ItemTypeEnum, bool>() {
             { ItemLogic.ItemTypeEnum.ShipBlueprint, true }
            ,{ ItemLogic.ItemTypeEnum.WeaponBlueprint, true }
            ,{ ItemLogic.ItemTypeEnum.DefenseBlueprint, true }
            ,{ ItemLogic.ItemTypeEnum.Passive, true }
            ,{ ItemLogic.ItemTypeEnum.CaptainItem, true } 
        };

        // Intialize this here
        m_ItemTypeToToggleMap = new Dictionary<ItemLogic.ItemTypeEnum, Toggle>() {
             { ItemLogic.ItemTypeEnum.All, m_allItemsToggle }
            , { ItemLogic.ItemTypeEnum.ShipBlueprint, m_shipBpsToggle }
            , { ItemLogic.ItemTypeEnum.WeaponBlueprint, m_weaponsToggle }
            , { ItemLogic.ItemTypeEnum.DefenseBlueprint, m_defenseToggle }
            , { ItemLogic.ItemTypeEnum.Passive, m_passiveToggle }
            , { ItemLogic.ItemTypeEnum.CaptainItem, m_captainsToggle }
        };

        // Enabling the screen always starts in buy mode.
        m_buySellButtonText.gameObject.SetActive(true);
        m_buySellButtonText.text = "Buy";
        ICommonFunctions.ClearChildren(m_itemsScrollViewContentContainer);
        GetMarketItems();
    }

    private void ResetItems() { 
        m_shipBlueprints = new List<MarketItemLogic>();
        m_weaponBlueprints = new List<MarketItemLogic>();
        m_defenseBlueprints = new List<MarketItemLogic>();
        m_passiveBlueprints = new List<MarketItemLogic>();
        m_captainItems = new List<MarketItemLogic>();
        m_itemTypeToListMap = new Dictionary<ItemLogic.ItemTypeEnum, List<MarketItemLogic>>() {
             { ItemLogic.ItemTypeEnum.ShipBlueprint, m_shipBlueprints }
            , { ItemLogic.ItemTypeEnum.WeaponBlueprint, m_weaponBlueprints }
            , { ItemLogic.ItemTypeEnum.DefenseBlueprint, m_defenseBlueprints }
            , { ItemLogic.ItemTypeEnum.Passive, m_passiveBlueprints }
            , { ItemLogic.ItemTypeEnum.CaptainItem, m_captainItems }
        };
    }

    public void OnBuyButtonClick() {
        m_sellPanel.SetActive(false);
        m_buySellButtonText.text = "Buy";
        ResetItems();
        ICommonFunctions.ClearChildren(m_itemsScrollViewContentContainer);
        GetMarketItems();
    }

    public void OnSellButtonClick() {
        m_sellPanel.SetActive(true);
        m_buySellButtonText.text = "Sell";
        ResetItems();
        ICommonFunctions.ClearChildren(m_itemsScrollViewContentContainer);
        GetInventoryToSell();
    }

    public void OnSellingButtonClick() {
        m_sellPanel.SetActive(false);
        m_buySellButtonText.text = "Cancel";
        ResetItems();
        ICommonFunctions.ClearChildren(m_itemsScrollViewContentContainer);
        // Cancel mode reuses the full market listing and hides entries from other sellers.
        GetMarketItems(true);
    }

    public void GetMarketItems(bool playerSelling = false) {
        Dictionary<string, string> item = new Dictionary<string, string>() { { "type", "get/market_items" }, { "token", NetworkingLogic.m_authenticationToken } };
        string serializedItems = NetworkingLogic.SendAndReceiveData(item);
        Debug.Log(serializedItems);
        Dictionary<string, object> responseDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(serializedItems);
        foreach (var kvp in responseDictionary) {
            // Re-serializing the loosely typed value turns it into a string dictionary for
            // MarketItemLogic.Init.
            Dictionary<string, string> itemDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(kvp.Value));
            MarketItemLogic marketItemLogic = Instantiate(m_marketItemPrefab, m_itemsScrollViewContentContainer).Init(itemDictionary, this);
            m_itemTypeToListMap[marketItemLogic.GetItemType()].Add(marketItemLogic);

            if (m_unfilteredItemTypes[marketItemLogic.GetItemType()]) {
                marketItemLogic.gameObject.SetActive(true);
            } else {
                marketItemLogic.gameObject.SetActive(false);
            }

            // In cancel mode only the player's own listings are shown
            if (playerSelling && marketItemLogic.GetUserName() != m_username) {
                marketItemLogic.gameObject.SetActive(false);
            }
        }
    }

    public void ToggleFilter(int filterType) {
        ItemLogic.ItemTypeEnum itemFilter = (ItemLogic.ItemTypeEnum) filterType;
        // The toggle state is flipped here in code and then read back as the new visibility.
        m_ItemTypeToToggleMap[itemFilter].isOn = !m_ItemTypeToToggleMap[itemFilter].isOn;

        // For the All filter, every mapped toggle, All included, takes All's new state, and every
        // item in every list is shown or hidden with it.
        if (itemFilter == ItemLogic.ItemTypeEnum.All) {
            foreach (var kvp in m_ItemTypeToToggleMap) {
                kvp.Value.isOn = m_ItemTypeToToggleMap[itemFilter].isOn;
            }

            foreach (var kvp in m_itemTypeToListMap) {
                foreach (MarketItemLogic marketItemLogic in kvp.Value) {
                    marketItemLogic.gameObject.SetActive(m_ItemTypeToToggleMap[itemFilter].isOn);
                }
            }
        } else {
            // Other filters change only the items of their own type.
            foreach (MarketItemLogic marketItemLogic in m_itemTypeToListMap[itemFilter]) {
                marketItemLogic.gameObject.SetActive(m_ItemTypeToToggleMap[itemFilter].isOn);
            }
        }
    }

    public void GetInventoryToSell() {
        Dictionary<string, string> item = new Dictionary<string, string>() { { "type", "get/inventory_to_sell" }, { "token", NetworkingLogic.m_authenticationToken } };
        string serializedItems = NetworkingLogic.SendAndReceiveData(item);
        Debug.Log(serializedItems);
        Dictionary<string, object> responseDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(serializedItems);
        foreach (var kvp in responseDictionary) {
            Dictionary<string, string> itemDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(kvp.Value));
            // Inventory entries carry no listing fields, so Init falls back to its defaults and
            // the player's name is passed as the seller.
            MarketItemLogic marketItemLogic = Instantiate(m_marketItemPrefab, m_itemsScrollViewContentContainer).Init(itemDictionary, this, m_username);
            m_itemTypeToListMap[marketItemLogic.GetItemType()].Add(marketItemLogic);
        }
    }

    // Function to get username
    public void GetUserName() {
        Dictionary<string, string> item = new Dictionary<string, string>() { { "type", "get/user_name" }, { "token", NetworkingLogic.m_authenticationToken } };
        string serializedItems = NetworkingLogic.SendAndReceiveData(item);
        Debug.Log(serializedItems);
        // The raw reply text is used as the name, without JSON parsing.
        m_username = serializedItems;
    }

    public void SetSelectedItem(MarketItemLogic marketItem) {
        m_selectedItem = marketItem;
    }

    public void ResetColors() {
        // Every child of the container must carry a MarketItemLogic, or GetComponent returns null
        // and ResetColor throws.
        foreach (Transform child in m_itemsScrollViewContentContainer.Cast<Transform>().ToArray()) {
            child.GetComponent<MarketItemLogic>().ResetColor();
        }
    }

    // Buys, sells or cancels the selected item depending on the current mode
    public void BuySellCancelItems() {
        if (!m_selectedItem) {
            return;
        }

        // Any text other than "Buy" or "Sell", including "Cancel", sends a cancel request.
        string buySellCancel = m_buySellButtonText.text;
        Dictionary<string, string> item = new Dictionary<string, string>();

        if (buySellCancel == "Buy") {
            item["type"] = "buy_market_item";
            item["token"] = NetworkingLogic.m_authenticationToken;
            item["market_item_id"] = m_selectedItem.GetMarketItemId();
        } else if (buySellCancel == "Sell") {
            item["type"] = "add/market_item";
            item["token"] = NetworkingLogic.m_authenticationToken;
            item["item_id"] = m_selectedItem.GetItemId();
            item["price"] = m_priceToSellInputField.text;
            // New listings are always sent with is_cash set to "0", and price and quantity go as
            // the raw input text.
            item["is_cash"] = "0";
            item["number_of_items"] = m_quantityToSellInputField.text;
        } else {
            item["type"] = "cancel/market_item";
            item["token"] = NetworkingLogic.m_authenticationToken;
            item["market_item_id"] = m_selectedItem.GetMarketItemId();
        }

        // The reply is ignored, and the item list is not refetched afterwards.
        NetworkingLogic.SendAndReceiveData(item);
    }
}
