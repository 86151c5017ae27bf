// Stand-in for the game's server: its naval academy part (the player's captains, drawing, reset, dismissal, processors).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    static readonly string[] CaptainStats = { "accuracy", "reflex", "sleight_of_hand", "volatility", "willpower" };

    JObject CaptainCatalogue => (JObject)m_catalogues["captains"];

    /// <summary>world "captains": by captain_key, each {"captain_id" (its pool entry), rank, level, veterancy, health_status, the stats, in_use, processors}.</summary>
    static JObject Captains(Account me) => (JObject)me.World["captains"];

    /// <summary>world "captain_processors": the player's processors equipped on no captain, by processor_id.</summary>
    static JObject FreeProcessors(Account me) => (JObject)me.World["captain_processors"];

    /// <summary>A captain as get/captains and the fleet designer read it: the record, its pool entry, and totals with its processors.</summary>
    JObject CaptainReply(string key, JObject captain)
    {
        JObject type = (JObject)CaptainCatalogue["pool"][captain["captain_id"].ToString()];
        var reply = (JObject)captain.DeepClone();
        reply["captain_key"] = reply["name"] = int.Parse(key);
        reply["display_name"] = type["display_name"];
        reply["captain_tier"] = type["captain_tier"];
        reply["effective_slot_size"] = CaptainCatalogue["tiers"][type["captain_tier"].ToString()]["effective_slot_size"];
        foreach (string stat in CaptainStats)
            reply["total_" + stat] = (int)captain[stat] + captain["processors"].Sum(p => (int?)CaptainCatalogue["processors"][p["item_id"].ToString()][stat] ?? 0);
        return reply;
    }

    [Handles("get/captains")]
    string GetCaptains(Account me, Dictionary<string, string> request) =>
        new JObject(Captains(me).Properties().Select(c => new JProperty(c.Name, CaptainReply(c.Name, (JObject)c.Value)))).ToString(Formatting.None);

    [Handles("get/captain_processors")]
    string GetCaptainProcessors(Account me, Dictionary<string, string> request) => FreeProcessors(me).ToString(Formatting.None);

    /// <summary>An ensign is a tier 1 captain, a random draw any captain of the pool; each at its tier's base stats.</summary>
    [Handles("draw_ensign_captain", "draw_random_captain")]
    string DrawCaptain(Account me, Dictionary<string, string> request)
    {
        bool ensign = Field(request, "type") == "draw_ensign_captain";
        JToken price = CaptainCatalogue["draw_prices"][ensign ? "ensign" : "random"];
        var pool = CaptainCatalogue["pool"].Cast<JProperty>().Where(c => !ensign || (int)c.Value["captain_tier"] == 1).ToList();
        if (!Pay(me, (long)price["ore"], (long)price["dark_matter"], (long)price["prenium"]))
            return "-1";
        JProperty drawn = pool[Random.Shared.Next(pool.Count)];
        var captain = new JObject { ["captain_id"] = int.Parse(drawn.Name), ["rank"] = 1, ["level"] = 1, ["veterancy"] = 0, ["in_use"] = 0, ["processors"] = new JArray() };
        ToTierBase(captain);
        int key = Captains(me).Properties().Select(c => int.Parse(c.Name)).DefaultIfEmpty(0).Max() + 1;
        Captains(me)[key.ToString()] = captain;
        return new JObject
        {
            ["captain_id"] = captain["captain_id"],
            ["captain_ability_type"] = drawn.Value["captain_ability_type"],
            ["captain_tier"] = drawn.Value["captain_tier"],
            ["display_name"] = drawn.Value["display_name"],
        }.ToString(Formatting.None);
    }

    void ToTierBase(JObject captain)
    {
        JToken tier = CaptainCatalogue["tiers"][CaptainCatalogue["pool"][captain["captain_id"].ToString()]["captain_tier"].ToString()];
        foreach (string stat in CaptainStats.Append("health_status"))
            captain[stat] = tier[stat];
    }

    [Handles("add/reset_captain")]
    string ResetCaptain(Account me, Dictionary<string, string> request)
    {
        if (!(Captains(me)[Field(request, "captain_key")] is JObject captain))
            return "-1";
        ToTierBase(captain);
        return CaptainReply(Field(request, "captain_key"), captain).ToString(Formatting.None);
    }

    /// <summary>A captain in a fleet (in_use 1) stays; a dismissed captain's processors go back to the player.</summary>
    [Handles("cancel/dismiss_captain")]
    string DismissCaptain(Account me, Dictionary<string, string> request)
    {
        if (!(Captains(me)[Field(request, "captain_key")] is JObject captain) || (int)captain["in_use"] == 1)
            return "-1";
        Unequip(me, captain);
        Captains(me).Remove(Field(request, "captain_key"));
        return "1";
    }

    static void Unequip(Account me, JObject captain)
    {
        foreach (JToken processor in captain["processors"])
            FreeProcessors(me)[processor["processor_id"].ToString()] = processor;
        captain["processors"] = new JArray();
    }

    /// <summary>
    /// processor_ids holds, by colour, the item ids the client's slots show (SerializeProcessor sends
    /// item ids): the captain's processors become one of the player's processors of each of those
    /// items, from those free and those it had. Ids the player holds no free processor of are left out.
    /// </summary>
    [Handles("add/captain_processors")]
    string EquipCaptainProcessors(Account me, Dictionary<string, string> request)
    {
        if (!(Captains(me)[Field(request, "captain_key")] is JObject captain))
            return "-1";
        Unequip(me, captain);
        var equipped = (JArray)captain["processors"];
        foreach (JProperty colour in JObject.Parse(Field(request, "processor_ids")).Properties())
            foreach (int itemId in JArray.Parse((string)colour.Value))
            {
                JProperty free = FreeProcessors(me).Properties().FirstOrDefault(p => (int)p.Value["item_id"] == itemId);
                if (free == null)
                    continue;
                equipped.Add(free.Value);
                free.Remove();
            }
        return CaptainReply(Field(request, "captain_key"), captain).ToString(Formatting.None);
    }
}
