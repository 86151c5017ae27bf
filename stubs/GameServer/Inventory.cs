// Stand-in for the game's server: the inventory (items by id, with their type and count), using items and merging them.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    const int AsyncInventory = 10;

    /// <summary>world "inventory": {"&lt;item id&gt;":{"item_type","number_of_items"}}, the reply to get/inventory.</summary>
    static JObject Inventory(Account me) => (JObject)me.World["inventory"];

    [Handles("get/inventory")]
    string GetInventory(Account me, Dictionary<string, string> request) => Inventory(me).ToString(Formatting.None);

    /// <summary>
    /// Adds count items of this id and type (a negative count takes them; an item at 0 leaves the
    /// inventory) and, unless told not to, pushes the new count (async update 10). False, and
    /// nothing taken, when the player holds fewer than a negative count takes.
    /// </summary>
    bool AddItems(Account me, int itemId, int itemType, int count, bool push = true)
    {
        string key = itemId.ToString();
        int left = ((int?)Inventory(me)[key]?["number_of_items"] ?? 0) + count;
        if (left < 0)
            return false;
        if (left == 0)
            Inventory(me).Remove(key);
        else
            Inventory(me)[key] = new JObject { ["item_type"] = itemType, ["number_of_items"] = left };
        if (push)
            Push(me, new JObject
            {
                ["async_update_type"] = AsyncInventory,
                ["items"] = new JObject { ["0"] = new JObject { ["item_id"] = itemId, ["item_type"] = itemType, ["number_of_items"] = left } },
            });
        return true;
    }

    /// <summary>
    /// Uses one item, or number_of_items of them, as world.json "item_uses" says for its type; "{}"
    /// when nothing was used. Not pushed: the client counts the used card down itself.
    /// </summary>
    [Handles("add/use_item", "add/use_all_items")]
    string UseItems(Account me, Dictionary<string, string> request)
    {
        int.TryParse(Field(request, "item_id"), out int itemId);
        int count = 1;
        if (Field(request, "type") == "add/use_all_items")
            int.TryParse(Field(request, "number_of_items"), out count);
        string itemType = (string)Inventory(me)[itemId.ToString()]?["item_type"];
        if (itemType == null || !(m_catalogues["item_uses"][itemType] is JObject gives) || count < 1 || !AddItems(me, itemId, int.Parse(itemType), -count, push: false))
            return "{}";
        var gave = new JObject();
        foreach (var (key, value) in gives)
            gave[key] = key.StartsWith("used_") ? (JToken)("Items/" + itemType + "/" + itemId) : (long)value * count;
        // Only the reply tells of a blueprint's tech or an implant's captain: researching it and adding
        // the captain belong to the research and naval academy state, when those are joined.
        Refund(me, (long?)gave["ore"] ?? 0, (long?)gave["dark_matter"] ?? 0, (long?)gave["prenium"] ?? 0);
        return gave.ToString(Formatting.None);
    }

    /// <summary>
    /// Makes number_of_items items of the next level (item id + 1) from this one, each taking the
    /// inputs world.json "item_merges" gives for its type; "{}" when the player holds too few or
    /// the item is at its last level.
    /// </summary>
    [Handles("add/merge_items")]
    string MergeItems(Account me, Dictionary<string, string> request)
    {
        int.TryParse(Field(request, "item_id"), out int itemId);
        int.TryParse(Field(request, "number_of_items"), out int made);
        string itemType = (string)Inventory(me)[itemId.ToString()]?["item_type"];
        if (itemType == null || !(m_catalogues["item_merges"][itemType] is JObject rule) || made < 1
            || itemId % (int)rule["levels"] == (int)rule["levels"] - 1 || !AddItems(me, itemId, int.Parse(itemType), -made * (int)rule["inputs"]))
            return "{}";
        AddItems(me, itemId + 1, int.Parse(itemType), made);
        return new JObject { ["0"] = new JObject { ["item_type"] = int.Parse(itemType), ["item_id"] = itemId + 1, ["number_of_items"] = made } }.ToString(Formatting.None);
    }
}
