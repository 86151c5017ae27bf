// Stand-in for the game's server: the ship designer and the assembly line (designs, ship builds, built ships).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    const int AsyncShipDesigns = 4;
    static readonly string[] s_partCatalogues = { "ships", "weapons", "defenses", "passive_additions" };
    /// <summary>What get/ships gives of a design, beside number_of_ships.</summary>
    static readonly string[] s_builtShipKeys = { "ship_design_name", "ship_name", "ship_id", "weapons", "defenses", "passive_additions", "total_attack", "total_shields", "total_integrity" };

    /// <summary>world "ship_designs": each design's parts by name, {"&lt;addition_id&gt;":count}, the hull's among them.</summary>
    static JObject Designs(Account me) => (JObject)me.World["ship_designs"];

    /// <summary>world "ships": the built ships by design not in a fleet, as get/ships gives them.</summary>
    static JObject BuiltShips(Account me) => (JObject)me.World["ships"];

    static JArray DisabledDesigns(Account me) => (JArray)me.World["disabled_ship_designs"];

    /// <summary>world "ship_builds": the builds under way, each with the time its last ship is done.</summary>
    static JArray Builds(Account me) => (JArray)me.World["ship_builds"];

    /// <summary>The catalogue ("ships", "weapons", ...) that holds this key, or null.</summary>
    string CatalogueOf(string key) => s_partCatalogues.FirstOrDefault(c => m_catalogues[c][key] != null);

    /// <summary>
    /// A design as get/designs and the type 4 push give it: sums over the hull and its additions
    /// (each times its count), as the ship designer adds them up; precision, maneuverability and
    /// durability (total_defense) are the hull's, shield reductions its armour's; the time per ship is
    /// a float (seconds), as are a build's end times.
    /// </summary>
    JObject Design(string name, JObject parts)
    {
        long Sum(string key) => parts.Properties().Sum(p => (long)p.Value * ((long?)m_catalogues[CatalogueOf(p.Name)][p.Name][key] ?? 0));
        JToken hull = m_catalogues["ships"][parts.Properties().First(p => CatalogueOf(p.Name) == "ships").Name];
        var design = new JObject
        {
            ["ship_design_name"] = name, ["ship_name"] = hull["name"], ["ship_id"] = hull["addition_id"],
            ["time_per_ship"] = (double)Sum("time_to_produce"),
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

    /// <summary>The player's enabled design by this name, or null.</summary>
    JObject EnabledDesign(Account me, string name) =>
        Designs(me)[name] is JObject parts && !DisabledDesigns(me).Any(d => (string)d == name) ? Design(name, parts) : null;

    /// <summary>Refused (-1) when the name is taken, a part is not researched, there is not one hull or the additions exceed its slot space.</summary>
    [Handles("add/ship_design")]
    string AddShipDesign(Account me, Dictionary<string, string> request)
    {
        string name = Field(request, "ship_design_name");
        JObject parts = JObject.Parse(Field(request, "ship_design"));
        var hulls = parts.Properties().Where(p => CatalogueOf(p.Name) == "ships").ToList();
        if (Designs(me)[name] != null || hulls.Count != 1 || (int)hulls[0].Value != 1
            || parts.Properties().Any(p => !Researched(me, p.Name) || (int)p.Value < 1))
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
        new JObject(Designs(me).Properties().Select(p => EnabledDesign(me, p.Name)).Where(d => d != null)
            .Select(d => new JProperty((string)d["ship_design_name"], d))).ToString(Newtonsoft.Json.Formatting.None);

    [Handles("cancel/disable_ship_design")]
    string DisableShipDesign(Account me, Dictionary<string, string> request)
    {
        if (EnabledDesign(me, Field(request, "ship_design_name")) == null)
            return "-1";
        DisabledDesigns(me).Add(Field(request, "ship_design_name"));
        return "1";
    }

    /// <summary>Refused (-1) when the design is not enabled or the player cannot pay for that many; else the ships queue as one build.</summary>
    [Handles("create_ships")]
    string CreateShips(Account me, Dictionary<string, string> request)
    {
        JObject design = EnabledDesign(me, Field(request, "ship_design_name"));
        if (design == null || !int.TryParse(Field(request, "number_of_ships"), out int count) || count < 1)
            return "-1";
        JToken cost = design["resources_per_ship"];
        if (!Pay(me, count * (long)cost["ore"], count * (long)cost["dark_matter"], count * (long)cost["prenium"]))
            return "-1";
        var build = new JObject
        {
            ["ship_build_index"] = Builds(me).Select(b => (int)b["ship_build_index"] + 1).DefaultIfEmpty(0).Max(),
            ["name_of_design"] = design["ship_design_name"], ["ship_id"] = design["ship_id"], ["total_ships_remaining"] = count,
            ["time_per_ship"] = design["time_per_ship"], ["end_of_upgrade_time"] = Now + count * (double)design["time_per_ship"],
        };
        Builds(me).Add(build);
        FinishNextShip(me, build);
        return ResourcesReply(me);
    }

    /// <summary>
    /// The build's next ship joins the player's ships (world "ships", by design, as get/ships gives
    /// them) when its time comes; a cancel or speed-up in between makes this one do nothing.
    /// </summary>
    void FinishNextShip(Account me, JObject build)
    {
        long end = (long)build["end_of_upgrade_time"];
        After(end - ((long)build["total_ships_remaining"] - 1) * (long)build["time_per_ship"] - Now, () =>
        {
            if (build.Parent == null || (long)build["end_of_upgrade_time"] != end)
                return;
            string name = (string)build["name_of_design"];
            JObject ships = BuiltShips(me);
            if (ships[name] == null)
            {
                JObject design = Design(name, (JObject)Designs(me)[name]);
                ships[name] = new JObject(s_builtShipKeys.Select(k => new JProperty(k, design[k]))) { ["number_of_ships"] = 0 };
            }
            ships[name]["number_of_ships"] = (int)ships[name]["number_of_ships"] + 1;
            build["total_ships_remaining"] = (int)build["total_ships_remaining"] - 1;
            if ((int)build["total_ships_remaining"] == 0)
                build.Remove();
            else
                FinishNextShip(me, build);
        });
    }

    [Handles("get/ships")]
    string GetShips(Account me, Dictionary<string, string> request) => BuiltShips(me).ToString(Newtonsoft.Json.Formatting.None);

    /// <summary>A build as get/ship_building_times lists it.</summary>
    static JObject BuildingTime(JObject build) => new JObject
    {
        ["ship_build_index"] = build["ship_build_index"], ["time_remaining"] = Math.Max(0, (long)build["end_of_upgrade_time"] - Now),
        ["end_of_upgrade_time"] = build["end_of_upgrade_time"], ["name_of_design"] = build["name_of_design"],
        ["total_ships_remaining"] = build["total_ships_remaining"], ["ship_id"] = build["ship_id"],
    };

    static JObject Build(Account me, Dictionary<string, string> request) =>
        Builds(me).Cast<JObject>().FirstOrDefault(b => (string)b["ship_build_index"] == Field(request, "ship_build_index"));

    [Handles("get/ship_building_times")]
    string GetShipBuildingTimes(Account me, Dictionary<string, string> request) =>
        new JArray(Builds(me).Cast<JObject>().Select(BuildingTime)).ToString(Newtonsoft.Json.Formatting.None);

    /// <summary>The unbuilt ships' cost comes back.</summary>
    [Handles("cancel/ship_build")]
    string CancelShipBuild(Account me, Dictionary<string, string> request)
    {
        JObject build = Build(me, request);
        if (build == null)
            return "-1";
        int count = (int)build["total_ships_remaining"];
        JToken cost = Design((string)build["name_of_design"], (JObject)Designs(me)[(string)build["name_of_design"]])["resources_per_ship"];
        Refund(me, count * (long)cost["ore"], count * (long)cost["dark_matter"], count * (long)cost["prenium"]);
        build.Remove();
        return ResourcesReply(me);
    }

    /// <summary>Prenium for time, as world.json "ship_build_speed_up" says: the build's remaining ships are all done that much sooner.</summary>
    [Handles("decrease/ship_build_time")]
    string DecreaseShipBuildTime(Account me, Dictionary<string, string> request)
    {
        JObject build = Build(me, request);
        JToken speedUp = m_catalogues["ship_build_speed_up"];
        if (build == null || (long)build["end_of_upgrade_time"] <= Now || !Pay(me, 0, 0, (long)speedUp["prenium"]))
            return "-1";
        build["end_of_upgrade_time"] = Math.Max(Now, (double)build["end_of_upgrade_time"] - (long)speedUp["seconds"]);
        FinishNextShip(me, build);
        return new JObject { ["resources"] = Resources(me), ["ship_building_time"] = BuildingTime(build) }.ToString(Newtonsoft.Json.Formatting.None);
    }
}
