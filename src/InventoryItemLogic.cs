/*
 * Drives one inventory item in the UI. Initialization records the item and dims, to half opacity,
 * the Use All and Sell buttons for types not in the allowed sets; the click handlers check the
 * same sets. Use and Use All send a request, turn the reply into a result dictionary through
 * ItemLogic.ParseItem, show it in the used-items panel, lower the count and ask the inventory to
 * refilter once the count runs out. Sell swaps the options panel for a selling panel, and SellItem
 * posts the listing and swaps them back.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Constants;

public class InventoryItemLogic : ItemLogic
{
    /// <summary>
    /// Types allowed to use every copy at once; UseAllItemsClick returns early for any other type.
    /// </summary>
    public HashSet<ItemTypeEnum> m_canUseAllItems = new HashSet<ItemTypeEnum>
    {
         ItemTypeEnum.ITEM_TYPE_TIME_SAVE,
         ItemTypeEnum.Processor
    };
    /// <summary>
    /// Types allowed on the market; SellItemClick returns early for any other type.
    /// </summary>
    public HashSet<ItemTypeEnum> m_canSell = new HashSet<ItemTypeEnum>
    {
         ItemTypeEnum.ITEM_TYPE_BUILDING,
         ItemTypeEnum.ITEM_TYPE_FIGHTER,
         ItemTypeEnum.ITEM_TYPE_BOMBER,
         ItemTypeEnum.ITEM_TYPE_DESTROYER,
         ItemTypeEnum.ITEM_TYPE_CRUISER,
         ItemTypeEnum.ShipBlueprint, ItemTypeEnum.WeaponBlueprint, ItemTypeEnum.DefenseBlueprint, ItemTypeEnum.Passive, ItemTypeEnum.CaptainItem
    };

    InventoryLogic m_inventoryLogic;

    public GameObject m_hoveredItemPanel;
    public GameObject m_clickedItemOptionsPanel;
    public GameObject m_clickedItemSellingOptionsPanel;
    public Button m_useAllButton;
    public Button m_sellButton;

    // sell items variables
    public TMP_InputField m_priceInputField;
    public TMP_InputField m_numberOfItemsInputField;
    public Toggle m_cashToggle;
    public Toggle m_preniumToggle;

    UsedItemPanelLogic m_itemsUsedPanel;

    /// <summary>
    /// Returns this so creation and setup can be chained.
    /// </summary>
    public InventoryItemLogic InitInventoryItemLogic(string itemId, Dictionary<string, string> inventoryItemDictionary, UsedItemPanelLogic itemsUsedPanel, InventoryLogic inventoryLogic)
    {
        InitItemLogic(itemId, inventoryItemDictionary);

        m_itemsUsedPanel = itemsUsedPanel;
        m_inventoryLogic = inventoryLogic;

        // Only dims the button; the matching click handler is what blocks the action.
        if (!m_canUseAllItems.Contains(m_itemType))
        {
            Color color = m_useAllButton.GetComponent<Image>().color;
            m_useAllButton.GetComponent<Image>().color = new Color(color.r, color.g, color.b, 0.5f);
        }

        if (!m_canSell.Contains(m_itemType))
        {
            Color color = m_sellButton.GetComponent<Image>().color;
            m_sellButton.GetComponent<Image>().color = new Color(color.r, color.g, color.b, 0.5f);
        }


        return this;
    }

    // this function is called when the use button is clicked on the UI item
    public Dictionary<string, string> UseItem()
    {
        Dictionary<string, string> requestDataDictionary = new Dictionary<string, string>
        {
            { "type", "add/use_item" },
            { "token", NetworkingLogic.m_authenticationToken },
            { "item_id", m_itemId.ToString() },
            { "item_type", ((int)m_itemType).ToString()}
        };

        // The reply is parsed straight into a dictionary and reduced by ItemLogic.ParseItem; an
        // empty result means nothing was used.
        Dictionary<string, object> boostsListDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(requestDataDictionary));

        return ItemLogic.ParseItem(boostsListDictionary);
    }

    public Dictionary<string, string> UseAllItems()
    {
        Dictionary<string, string> requestDataDictionary = new Dictionary<string, string>
        {
            { "type", "add/use_all_items" },
            { "token", NetworkingLogic.m_authenticationToken },
            { "item_id", m_itemId.ToString() },
            { "item_type", ((int)m_itemType).ToString()},
            { "number_of_items", m_numberOfItemsText.text}
        };
        // The count sent is whatever the item's count label currently shows.
        Dictionary<string, object> boostsListDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(requestDataDictionary));

        return ItemLogic.ParseItem(boostsListDictionary);
    }

    // item options function
    public void OnItemClick()
    {
        // Other items' hover panels are closed first, so at most one is open after opening this
        // one.
        m_inventoryLogic.CloseAllCurrentlyOpenHoverPanels(this);

        bool currentlyActiveState = m_hoveredItemPanel.activeSelf;

        m_hoveredItemPanel.SetActive(!currentlyActiveState);

        // When opening, the item is raised to the last sibling so its panel draws above
        // neighbours.
        if (!currentlyActiveState)
        {
            m_inventoryLogic.SetMaxSibling(this);
        }
    }

    public void CloseHoverPanel()
    {
        m_hoveredItemPanel.SetActive(false);
    }

    public void UseItemClick()
    {
        if (!m_isEnabled)
        {
            return;
        }

        // get the item dictionary for all used items
        Dictionary<string, string> boostsListDictionary = UseItem();

        // set the scroll view with the resources used
        m_itemsUsedPanel.SetUsedItemScrollView(boostsListDictionary);

        // The count drops only when the reply listed something; with count 3 a successful use
        // leaves 2 shown, while reaching 0 hands over to FilterOnItem.
        if (boostsListDictionary.Count > 0)
        {
            DecreaseItemCount(1);
        }

        if (GetItemCount() > 0)
        {
            m_numberOfItemsText.text = GetItemCount().ToString();
        }
        else
        {
            m_inventoryLogic.FilterOnItem((ushort)GetItemType());
        }
    }

    public void UseAllItemsClick()
    {
        if (!m_isEnabled || !m_canUseAllItems.Contains(m_itemType))
        {
            return;
        }

        Dictionary<string, string> boostsListDictionary = UseAllItems();

        m_itemsUsedPanel.SetUsedItemScrollView(boostsListDictionary);

        // The count is zeroed only when something was used, but the inventory is refiltered either
        // way.
        if (boostsListDictionary.Count > 0)
        {
            SetItemCount(0);
        }
        m_inventoryLogic.FilterOnItem((ushort)GetItemType());
    }

    public void SellItemClick()
    {
        if (!m_isEnabled || !m_canSell.Contains(m_itemType))
        {
            return;
        }

        m_clickedItemOptionsPanel.SetActive(false);
        m_clickedItemSellingOptionsPanel.SetActive(true);
    }

    public void SellItem()
    {
        // Price and count are sent as the raw input text, and is_cash is "1" or "0" from the cash
        // toggle.
        Dictionary<string, string> requestDataDictionary = new Dictionary<string, string>
        {
            { "type", "add/market_item" },
            { "token", NetworkingLogic.m_authenticationToken },
            { "item_id", m_itemId.ToString() },
            { "price", m_priceInputField.text},
            { "is_cash", m_cashToggle.isOn ? "1" : "0" },
            { "number_of_items", (m_numberOfItemsInputField.text) }
        };
        // The reply is ignored; the panels switch back whatever the outcome.
        NetworkingLogic.SendAndReceiveData(requestDataDictionary);

        m_clickedItemOptionsPanel.SetActive(true);
        m_clickedItemSellingOptionsPanel.SetActive(false);
    }
}
