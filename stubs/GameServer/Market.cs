// Stand-in for the game's server: its market part (listings shared by all players; list, buy, cancel).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    /// <summary>The item types the market trades: ship, weapon and defence blueprints, passive, captain item.</summary>
    static readonly int[] MarketItemTypes = { 5, 6, 7, 8, 9 };

    /// <summary>Every open listing, shared by all players, by market_item_id: the reply to get/market_items.</summary>
    readonly JObject m_marketItems = new JObject();
    int m_lastMarketItemId;

    [Handles("get/market_items")]
    string GetMarketItems(Account me, Dictionary<string, string> request) => m_marketItems.ToString(Formatting.None);

    [Handles("get/inventory_to_sell")]
    string GetInventoryToSell(Account me, Dictionary<string, string> request) =>
        new JObject(Inventory(me).Properties().Where(item => MarketItemTypes.Contains((int)item.Value["item_type"]))
            .Select(item => new JProperty(item.Name, new JObject { ["item_id"] = item.Name, ["item_type"] = item.Value["item_type"], ["number_of_items"] = item.Value["number_of_items"] }))).ToString(Formatting.None);

    /// <summary>The items leave the seller's inventory into a new listing; -1 when the player lacks them.</summary>
    [Handles("add/market_item")]
    string AddMarketItem(Account me, Dictionary<string, string> request)
    {
        int.TryParse(Field(request, "item_id"), out int itemId);
        int? itemType = (int?)Inventory(me)[itemId.ToString()]?["item_type"];
        if (!int.TryParse(Field(request, "price"), out int price) || price < 0 || !int.TryParse(Field(request, "number_of_items"), out int count) || count < 1
            || itemType == null || !MarketItemTypes.Contains(itemType.Value) || !AddItems(me, itemId, itemType.Value, -count))
            return "-1";
        m_marketItems[(++m_lastMarketItemId).ToString()] = new JObject
        {
            ["market_item_id"] = m_lastMarketItemId, ["item_id"] = itemId, ["item_type"] = itemType, ["user_name"] = me.UserName,
            ["price"] = price, ["is_cash"] = Field(request, "is_cash") == "1" ? 1 : 0, ["number_of_items"] = count,
        };
        return m_lastMarketItemId.ToString();
    }

    /// <summary>The buyer pays the price in prenium, or cash, to the seller and gets the items; not one's own listing.</summary>
    [Handles("buy_market_item")]
    string BuyMarketItem(Account me, Dictionary<string, string> request)
    {
        if (!(m_marketItems[Field(request, "market_item_id")] is JObject listing) || (string)listing["user_name"] == me.UserName)
            return "-1";
        long price = (long)listing["price"], cash = (int)listing["is_cash"] == 1 ? price : 0;
        if (!Pay(me, 0, 0, price - cash, cash))
            return "-1";
        Refund(m_accountsById.Values.First(a => a.UserName == (string)listing["user_name"]), 0, 0, price - cash, cash);
        return CloseListing(me, listing);
    }

    /// <summary>Only the seller's; the items go back to the inventory.</summary>
    [Handles("cancel/market_item")]
    string CancelMarketItem(Account me, Dictionary<string, string> request) =>
        m_marketItems[Field(request, "market_item_id")] is JObject listing && (string)listing["user_name"] == me.UserName ? CloseListing(me, listing) : "-1";

    string CloseListing(Account to, JObject listing)
    {
        m_marketItems.Remove(listing["market_item_id"].ToString());
        AddItems(to, (int)listing["item_id"], (int)listing["item_type"], (int)listing["number_of_items"]);
        return ResourcesReply(to);
    }
}
