// Stand-in for the game's server: the ground base part (buildings, upgrades, moves, new buildings, production, the resource bank).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// world "buildings": {"id": {"building_type", "level", "coordinates", "base" ("port", else the
/// ground base), while in upgrade "upgrade_end_time", "total_upgrade_time"}}; world
/// "resource_bank": what the extractors have made and nobody has collected yet.
/// Catalogue "buildings", by type: max_level; costs[level] = [ore, dark matter, prenium, seconds]
/// to raise a building from that level (costs[0] builds a new one); per_level: values its record
/// shows at each level (an extractor's production_rate is per hour, into the bank named by
/// "produces"); a type built from the new-building panel takes ids first_id .. first_id +
/// max_count - 1 and is "plural" in get/buildings_available.
/// </summary>
sealed partial class Game
{
    const int AsyncGroundBase = 0;
    static readonly string[] s_resources = { "ore", "dark_matter", "prenium" };

    static JObject Buildings(Account me) => (JObject)me.World["buildings"];

    JToken BuildingType(JToken building) => m_catalogues["buildings"][(string)building["building_type"]];

    /// <summary>What raising the building from its level costs: ore, dark matter, prenium, seconds (none past the last level).</summary>
    long[] Cost(JToken building)
    {
        JToken costs = BuildingType(building)["costs"];
        int level = (int)building["level"];
        return level < costs.Count() ? costs[level].ToObject<long[]>() : new long[4];
    }

    static JObject CostReply(long[] cost) => new JObject { ["0"] = cost[0], ["1"] = cost[1], ["2"] = cost[2], ["5"] = cost[3] };

    /// <summary>A building's record as GroundBaseLogic.SetBuilding and BuildingLogic.SetBaseBuildingInformation read it.</summary>
    JObject Record(Account me, string id)
    {
        JToken building = Buildings(me)[id], type = BuildingType(building);
        int level = (int)building["level"];
        var record = new JObject
        {
            ["building_id"] = int.Parse(id),
            ["building_type"] = building["building_type"],
            ["level"] = level,
            ["max_level"] = type["max_level"],
            ["coordinates"] = building["coordinates"],
            ["resources_for_next_upgrade"] = CostReply(Cost(building)),
            ["time_to_upgrade"] = Math.Max(0, ((long?)building["upgrade_end_time"] ?? Now) - Now),
        };
        foreach (JProperty stat in type["per_level"]?.Children<JProperty>() ?? Enumerable.Empty<JProperty>())
            record[stat.Name] = stat.Value[level];
        if (type["per_level"]?["max_ore_amount"] != null)
        {
            JObject bank = FillBank(me);
            foreach (string resource in s_resources)
                record["current_" + resource + "_amount"] = (long)Math.Floor((double)bank[resource]);
        }
        return record;
    }

    /// <summary>Per hour, each resource: the sum of its extractors' rates at their levels.</summary>
    Dictionary<string, long> ProductionRates(Account me)
    {
        var rates = s_resources.ToDictionary(resource => resource, resource => 0L);
        foreach (JToken building in Buildings(me).PropertyValues())
            if ((string)BuildingType(building)["produces"] is string resource)
                rates[resource] += (long)BuildingType(building)["per_level"]["production_rate"][(int)building["level"]];
        return rates;
    }

    /// <summary>Adds what the extractors made since the bank was last filled, up to the bank's maximum at its level.</summary>
    JObject FillBank(Account me)
    {
        JObject bank = (JObject)me.World["resource_bank"];
        double now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0, hours = (now - ((double?)bank["time"] ?? now)) / 3600;
        JToken bankBuilding = Buildings(me)["1"], maxima = BuildingType(bankBuilding)["per_level"];
        foreach (var (resource, rate) in ProductionRates(me))
            bank[resource] = Math.Min((double)bank[resource] + rate * hours, (double)maxima["max_" + resource + "_amount"][(int)bankBuilding["level"]]);
        bank["time"] = now;
        return bank;
    }

    [Handles("get/buildings")]
    string GetBuildings(Account me, Dictionary<string, string> request)
    {
        string baseName = Field(request, "is_ground_base") == "0" ? "port" : "ground";
        var reply = new JObject();
        foreach (JProperty building in Buildings(me).Properties())
            if (((string)building.Value["base"] ?? "ground") == baseName)
                reply[building.Name] = Record(me, building.Name);
        return reply.ToString(Formatting.None);
    }

    [Handles("get/building")]
    string GetBuilding(Account me, Dictionary<string, string> request) =>
        Buildings(me)[Field(request, "building_id")] == null ? "-1" : Record(me, Field(request, "building_id")).ToString(Formatting.None);

    [Handles("upgrade_building")]
    string UpgradeBuilding(Account me, Dictionary<string, string> request)
    {
        string id = Field(request, "building_id");
        JToken building = Buildings(me)[id];
        if (building == null || building["upgrade_end_time"] != null || (int)building["level"] >= (int)BuildingType(building)["max_level"])
            return "-1";
        long[] cost = Cost(building);
        if (!Pay(me, cost[0], cost[1], cost[2]))
            return "-1";
        StartUpgrade(me, id, cost[3]);
        return ResourcesReply(me);
    }

    void StartUpgrade(Account me, string id, long seconds)
    {
        Buildings(me)[id]["upgrade_end_time"] = Now + seconds;
        Buildings(me)[id]["total_upgrade_time"] = seconds;
        FinishUpgradeAtItsEnd(me, id);
    }

    /// <summary>
    /// At the upgrade's end the level rises and the record is pushed (a port building's to the
    /// port base), unless it was cancelled or moved meanwhile (a speed-up schedules its own end).
    /// </summary>
    void FinishUpgradeAtItsEnd(Account me, string id) => After((long)Buildings(me)[id]["upgrade_end_time"] - Now, () =>
    {
        var building = (JObject)Buildings(me)[id];
        if (building?["upgrade_end_time"] == null || (long)building["upgrade_end_time"] > Now)
            return;
        FillBank(me);
        building["level"] = (int)building["level"] + 1;
        building.Remove("upgrade_end_time");
        building.Remove("total_upgrade_time");
        var push = new JObject { ["async_update_type"] = AsyncGroundBase, ["building_data"] = Record(me, id) };
        if ((string)building["base"] == "port")
            (push["async_update_type"], push["port_base_async_update_type"]) = (AsyncPortBase, PortBaseNewBuilding);
        Push(me, push);
    });

    [Handles("get/building_upgrade_information")]
    string GetBuildingUpgradeInformation(Account me, Dictionary<string, string> request)
    {
        var reply = new JObject();
        foreach (JProperty building in Buildings(me).Properties().Where(b => b.Value["upgrade_end_time"] != null))
            reply[building.Name] = UpgradeReply(building.Value, new JObject { ["building_type"] = building.Value["building_type"] });
        return reply.ToString(Formatting.None);
    }

    static JObject UpgradeReply(JToken building, JObject reply)
    {
        reply["upgrade_end_time"] = building["upgrade_end_time"];
        reply["total_upgrade_time"] = building["total_upgrade_time"];
        return reply;
    }

    /// <summary>Each speed-up spends catalogue "building_speed_up" prenium and takes its seconds off (nothing when the player cannot pay).</summary>
    [Handles("decrease/building_upgrade")]
    string DecreaseBuildingUpgrade(Account me, Dictionary<string, string> request)
    {
        string id = Field(request, "building_id");
        JToken building = Buildings(me)[id], speedUp = m_catalogues["building_speed_up"];
        if (building?["upgrade_end_time"] == null)
            return "-1";
        if (Pay(me, 0, 0, (long)speedUp["prenium"]))
        {
            building["upgrade_end_time"] = Math.Max(Now, (long)building["upgrade_end_time"] - (long)speedUp["seconds"]);
            FinishUpgradeAtItsEnd(me, id);
        }
        return new JObject { ["resources"] = Resources(me), ["upgrade"] = UpgradeReply(building, new JObject()) }.ToString(Formatting.None);
    }

    /// <summary>Refunds the upgrade's cost; a building that was being built goes away.</summary>
    [Handles("cancel/building_upgrade")]
    string CancelBuildingUpgrade(Account me, Dictionary<string, string> request)
    {
        string id = Field(request, "building_id");
        var building = (JObject)Buildings(me)[id];
        if (building?["upgrade_end_time"] == null)
            return "{}";
        long[] cost = Cost(building);
        Refund(me, cost[0], cost[1], cost[2]);
        building.Remove("upgrade_end_time");
        building.Remove("total_upgrade_time");
        if ((int)building["level"] == 0)
            Buildings(me).Remove(id);
        return new JObject { ["level"] = building["level"], ["resources"] = Resources(me) }.ToString(Formatting.None);
    }

    [Handles("move_building")]
    string MoveBuilding(Account me, Dictionary<string, string> request)
    {
        JToken building = Buildings(me)[Field(request, "building_id")];
        if (building == null)
            return "-1";
        building["coordinates"] = JObject.Parse(Field(request, "coordinates"));
        return "1";
    }

    [Handles("get/buildings_available")]
    string GetBuildingsAvailable(Account me, Dictionary<string, string> request)
    {
        var reply = new JObject();
        foreach (JProperty type in m_catalogues["buildings"].Children<JProperty>().Where(t => t.Value["plural"] != null))
        {
            reply["total_" + type.Value["plural"] + "_built"] = Buildings(me).PropertyValues().Count(b => (string)b["building_type"] == type.Name);
            reply["max_" + type.Value["plural"]] = type.Value["max_count"];
        }
        return reply.ToString(Formatting.None);
    }

    [Handles("get/new_building_required_resources")]
    string GetNewBuildingRequiredResources(Account me, Dictionary<string, string> request) =>
        new JObject(m_catalogues["buildings"].Children<JProperty>().Where(t => t.Value["first_id"] != null)
            .Select(t => new JProperty(t.Name, CostReply(t.Value["costs"][0].ToObject<long[]>())))).ToString(Formatting.None);

    /// <summary>Built in the type's first free id, at level 0 until its build time is over; refused at the type's maximum.</summary>
    [Handles("add/building")]
    string AddBuilding(Account me, Dictionary<string, string> request)
    {
        JToken type = m_catalogues["buildings"][Field(request, "building_type")];
        if (type?["first_id"] == null)
            return "-1";
        string id = Enumerable.Range((int)type["first_id"], (int)type["max_count"]).Select(i => i.ToString()).FirstOrDefault(i => Buildings(me)[i] == null);
        long[] cost = type["costs"][0].ToObject<long[]>();
        if (id == null || !Pay(me, cost[0], cost[1], cost[2]))
            return "-1";
        Buildings(me)[id] = new JObject
        {
            ["building_type"] = int.Parse(Field(request, "building_type")),
            ["level"] = 0,
            ["coordinates"] = JObject.Parse(Field(request, "coordinates")),
            ["base"] = type["base"],
        };
        StartUpgrade(me, id, cost[3]);
        return ResourcesReply(me);
    }

    [Handles("get/resource_production_rates")]
    string GetResourceProductionRates(Account me, Dictionary<string, string> request) =>
        new JObject(ProductionRates(me).Select(rate => new JProperty(rate.Key + "_production_rate", rate.Value))).ToString(Formatting.None);

    /// <summary>Moves the bank's whole amounts to the player's resources.</summary>
    [Handles("add/collect_resources")]
    string CollectResources(Account me, Dictionary<string, string> request)
    {
        JObject bank = FillBank(me);
        long Take(string resource)
        {
            long amount = (long)Math.Floor((double)bank[resource]);
            bank[resource] = (double)bank[resource] - amount;
            return amount;
        }
        Refund(me, Take("ore"), Take("dark_matter"), Take("prenium"));
        return ResourcesReply(me);
    }
}
