/*
 * A shop card. It initialises the item display from a server record, keeps the shop id, category
 * and price, and on purchase sends its id and passes the reply to ResourcesLogic.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ShopItemLogic : ItemLogic
{
    private string m_shopItemId;
    private GalacticShopLogic.ShopItemTypeEnum m_shopItemType;

    private ResourcesLogic m_resourcesLogic;

    public TMP_Text m_priceText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public ShopItemLogic InitShopItemLogic(Dictionary<string, string> shopItemDictionary, ResourcesLogic resourcesLogic)
    {
        // The record must hold item_id, shop_item_id, shop_item_type and price, or the dictionary
        // lookups throw.
        InitItemLogic(shopItemDictionary["item_id"], shopItemDictionary);

        m_shopItemId = shopItemDictionary["shop_item_id"];
        // The category must parse as an int. GalacticShopLogic files the card only when this value
        // has a list in its map.
        m_shopItemType = (GalacticShopLogic.ShopItemTypeEnum) int.Parse(shopItemDictionary["shop_item_type"]);
        m_priceText.text = shopItemDictionary["price"];

        m_resourcesLogic = resourcesLogic;

        Show();

        return this;
    }

    public GalacticShopLogic.ShopItemTypeEnum GetShopItemType()
    {
        return m_shopItemType;
    }

    public void OnBuyItemClick()
    {
        Dictionary<string, string> buyShopItemDictionary = new Dictionary<string, string>();
        buyShopItemDictionary.Add("type", "add/buy_shop_item");
        buyShopItemDictionary.Add("token", NetworkingLogic.m_authenticationToken);
        buyShopItemDictionary.Add("shop_item_id", m_shopItemId);

        string jsonReturned = NetworkingLogic.SendAndReceiveData(buyShopItemDictionary);
        // The reply string is handed on exactly as returned.
        m_resourcesLogic.UpdateResourcesNoTCPCall(jsonReturned);
    }
}
