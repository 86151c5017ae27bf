// Stand-in for the game's server: its galactic shop part (items and prices from world.json "shop_items").
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    [Handles("get/shop_items")]
    string GetShopItems(Account me, Dictionary<string, string> request) => m_catalogues["shop_items"].ToString(Formatting.None);

    /// <summary>The price is paid in prenium and the items go to the inventory; the reply is the resources, unchanged when the player cannot pay.</summary>
    [Handles("add/buy_shop_item")]
    string BuyShopItem(Account me, Dictionary<string, string> request)
    {
        if (m_catalogues["shop_items"][Field(request, "shop_item_id")] is JObject item && Pay(me, 0, 0, (long)item["price"]))
            AddItems(me, (int)item["item_id"], (int)item["item_type"], (int)item["number_of_items"]);
        return ResourcesReply(me);
    }
}
