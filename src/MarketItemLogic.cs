using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Newtonsoft.Json;

/// <summary>
/// One card in the market scroll view, either a listed offer or an inventory item offered for sale;
/// it holds the parsed fields and tells its MarketLogic when it is clicked.
/// </summary>
public class MarketItemLogic : MonoBehaviour {
    private string m_marketItemId;
    private string m_itemId;
    private ItemLogic.ItemTypeEnum m_itemType;
    private int m_numberOfItems;
    private string m_userName;
    private int m_price;
    private int m_isCash;

    public Image m_itemImage;
    public Image m_cashOrPreniumImage;
    public TMP_Text m_userNameText;
    public TMP_Text m_priceText;
    public TMP_Text m_numberOfItemsText;

    private Color m_unclickedColor;

    private MarketLogic m_marketLogic;

    /// <summary>
    /// item_id and item_type must be present and item_type must parse as an integer, or this
    /// throws; every other key falls back to a default.
    /// </summary>
    public MarketItemLogic Init(Dictionary<string, string> itemDictionary, MarketLogic marketLogic, string userName = "") {
        // Value doesn't exist, then it's an inventory item
        m_marketItemId = itemDictionary.ContainsKey("market_item_id") ? itemDictionary["market_item_id"] : "-1";
        m_itemId = itemDictionary["item_id"];
        m_itemType = (ItemLogic.ItemTypeEnum)Int32.Parse(itemDictionary["item_type"]);

        // Logic for building inventory to sell to the market
        m_userName = itemDictionary.ContainsKey("user_name") ? itemDictionary["user_name"] : userName;
        // Inventory entries carry no price or is_cash, so they show 0 and the premium icon until
        // the seller types a price.
        m_price = itemDictionary.ContainsKey("price") ? Int32.Parse(itemDictionary["price"]) : 0;
        m_isCash = itemDictionary.ContainsKey("is_cash") ? Int32.Parse(itemDictionary["is_cash"]) : 0;
        m_numberOfItems = itemDictionary.ContainsKey("number_of_items") ? Int32.Parse(itemDictionary["number_of_items"]) : 0;

        m_marketLogic = marketLogic;
        
        // Set the market item
        SetMarketItem();

        // Set the unclicked color
        m_unclickedColor = GetComponent<Image>().color;

        return this;
    }

    // This sets the market item visually
    public void SetMarketItem() {
        // Set the appropriate item
        m_itemImage.sprite = Resources.Load<Sprite>("Items/" + (ushort) m_itemType + "/" + m_itemId);
        m_itemImage.gameObject.SetActive(true);

        // Bottom part of the market item
        m_userNameText.text = m_userName;
        m_priceText.text = m_price.ToString();
        m_numberOfItemsText.text = m_numberOfItems.ToString();

        // Only an is_cash value of exactly 1 picks the cash icon; any other value shows the
        // premium icon.
        string spriteName = (m_isCash == 1 ? "Cash/Cash" : "Prenium/Prenium");
        m_cashOrPreniumImage.sprite = Resources.Load<Sprite>("Materials/" + spriteName);
    }

    // All these use the above fields
    public string GetMarketItemId() { return m_marketItemId; }
    public string GetItemId() { return m_itemId; }
    public string GetUserName() { return m_userName; }
    public int GetPrice() { return m_price; }
    public int GetIsCash() { return m_isCash; }
    public ItemLogic.ItemTypeEnum GetItemType() { return m_itemType; }

    public void OnMarketItemClick() {
        // Need to first reset the colors of the other clicked ones
        m_marketLogic.ResetColors();

        // Highlight by removing the green component
        GetComponent<Image>().color = new Color(m_unclickedColor.r, 0f, m_unclickedColor.b);

        // Then set the selected item to this item
        m_marketLogic.SetSelectedItem(this);
    }

    public void ResetColor() { 
        GetComponent<Image>().color = m_unclickedColor;
    }
}
