// Stand-in for the game's server: the ship designer's part (what the player may fit, the designs).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    const int AsyncShipDesigns = 4;
    static readonly string[] s_partCatalogues = { "ships", "weapons", "defenses", "passive_additions" };

    /// <summary>world "ship_designs": each design's parts by name, {"&lt;addition_id&gt;":count}, the hull's among them.</summary>
    static JObject Designs(Account me) => (JObject)me.World["ship_designs"];

    /// <summary>The catalogue ("ships", "weapons", ...) that holds this key, or null.</summary>
    string CatalogueOf(string key) => s_partCatalogues.FirstOrDefault(c => m_catalogues[c][key] != null);

    /// <summary>
    /// A design as get/designs and the type 4 push give it: sums over the hull and its additions
    /// (each times its count), as the ship designer adds them up; precision, maneuverability and
    /// durability (total_defense) are the hull's, shield reductions its armour's.
    /// </summary>
    JObject Design(string name, JObject parts)
    {
        long Sum(string key) => parts.Properties().Sum(p => (long)p.Value * ((long?)m_catalogues[CatalogueOf(p.Name)][p.Name][key] ?? 0));
        JToken hull = m_catalogues["ships"][parts.Properties().First(p => CatalogueOf(p.Name) == "ships").Name];
        var design = new JObject
        {
            ["ship_design_name"] = name, ["ship_name"] = hull["name"], ["ship_id"] = hull["addition_id"],
            ["time_per_ship"] = Sum("time_to_produce"),
            ["resources_per_ship"] = new JObject { ["ore"] = Sum("ore_cost"), ["dark_matter"] = Sum("dark_matter_cost"), ["prenium"] = Sum("prenium_cost") },
            ["weapons"] = new JObject(), ["defenses"] = new JObject(), ["passive_additions"] = new JObject(),
            ["total_attack"] = Sum("weapon_damage"), ["total_precision"] = hull["precision"], ["total_shields"] = Sum("shields"),
            ["total_integrity"] = Sum("integrity"), ["total_movement"] = Sum("movement"), ["total_defense"] = hull["durability"],
            ["total_maneuverability"] = hull["maneuverability"], ["total_dark_matter_storage"] = Sum("dark_matter_storage"),
        };
        JToken reductions = m_catalogues["armor_shield_reductions"][(int)hull["armor_type"]];
        design["shield_reductions"] = new JObject(new[] { "mechanical", "thermal", "electromagnetic", "explosive" }
            .Select((damage, i) => new JProperty(damage + "_shield_reduction", reductions[i])));
        foreach (JProperty part in parts.Properties().Where(p => CatalogueOf(p.Name) != "ships"))
            design[CatalogueOf(part.Name)][part.Name] = new JObject { ["number_of_additions"] = part.Value, ["name"] = m_catalogues[CatalogueOf(part.Name)][part.Name]["name"] };
        return design;
    }

    [Handles("get/user_ship_types", "get/user_weapon_types", "get/user_defense_types", "get/user_passive_types")]
    string GetUserTypes(Account me, Dictionary<string, string> request)
    {
        string catalogue = s_partCatalogues[Array.IndexOf(new[] { "get/user_ship_types", "get/user_weapon_types", "get/user_defense_types", "get/user_passive_types" }, Field(request, "type"))];
        var researched = me.World["research"]["researched"].Select(k => (string)k).ToHashSet();
        return new JObject(((JObject)m_catalogues[catalogue]).Properties().Select(p => new JProperty(p.Name, researched.Contains(p.Name) ? "1" : "0"))).ToString(Newtonsoft.Json.Formatting.None);
    }

    /// <summary>
    /// The catalogues as the research issue answers them (its Research.cs holds the same
    /// handlers: keep one copy): each item's flat values, without its research and prerequisites.
    /// </summary>
    [Handles("get/ships_information", "get/weapons_information", "get/defenses_information", "get/passive_additions_information")]
    string GetCatalogueInformation(Account me, Dictionary<string, string> request) =>
        new JObject(((JObject)m_catalogues[Field(request, "type").Substring(4).Replace("_information", "")]).Properties()
            .Select(p => new JProperty(p.Name, new JObject(((JObject)p.Value).Properties().Where(q => q.Value is JValue)))))
            .ToString(Newtonsoft.Json.Formatting.None);

    /// <summary>Refused (-1) when the name is taken, a part is not researched, there is not one hull or the additions exceed its slot space.</summary>
    [Handles("add/ship_design")]
    string AddShipDesign(Account me, Dictionary<string, string> request)
    {
        string name = Field(request, "ship_design_name");
        JObject parts = JObject.Parse(Field(request, "ship_design"));
        var researched = me.World["research"]["researched"].Select(k => (string)k).ToHashSet();
        var hulls = parts.Properties().Where(p => CatalogueOf(p.Name) == "ships").ToList();
        if (Designs(me)[name] != null || hulls.Count != 1 || (int)hulls[0].Value != 1
            || parts.Properties().Any(p => !researched.Contains(p.Name) || (int)p.Value < 1))
            return "-1";
        long slotSpace = parts.Properties().Except(hulls).Sum(p => (long)p.Value * (long)m_catalogues[CatalogueOf(p.Name)][p.Name]["slot_space"]);
        if (slotSpace > (long)m_catalogues["ships"][hulls[0].Name]["slot_space"])
            return "-1";
        Designs(me)[name] = parts;
        Push(me, new JObject { ["async_update_type"] = AsyncShipDesigns, ["ship_designs"] = new JObject { [name] = Design(name, parts) } });
        return "1";
    }

    [Handles("get/designs")]
    string GetDesigns(Account me, Dictionary<string, string> request) =>
        new JObject(Designs(me).Properties().Select(p => new JProperty(p.Name, Design(p.Name, (JObject)p.Value)))).ToString(Newtonsoft.Json.Formatting.None);
}
