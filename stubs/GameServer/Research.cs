// Stand-in for the game's server: its research part (the hull, equipment and knowledge catalogues, what the player has researched, timed research).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    const int AsyncShipResearched = 5, AsyncEquipmentResearched = 6;

    /// <summary>The equipment catalogues by addition class (0 weapon, 1 defense, 2 passive), and the field that holds each one's subclass.</summary>
    static readonly (string catalogue, string subclass)[] s_equipment = { ("weapons", "weapon_type"), ("defenses", "defense_type"), ("passive_additions", "passive_type") };

    /// <summary>world "research": {"researched":[keys], "knowledge":{branch:{tech:level}}, "running":{class:upgrade}}.</summary>
    static JObject Research(Account me) => (JObject)me.World["research"];

    /// <summary>Whether the player has this hull or piece of equipment (a catalogue key).</summary>
    static bool Researched(Account me, string key) => Research(me)["researched"].Any(k => (string)k == key);

    static int Level(Account me, string branch, string tech) => (int?)Research(me)["knowledge"][branch]?[tech] ?? 0;

    /// <summary>Hulls and equipment list the keys researched before them; knowledge techs the level each tech of their branch must have.</summary>
    static bool HasPrerequisites(Account me, string branch, JToken item) => item["prerequisites"] switch
    {
        JArray keys => keys.All(k => Researched(me, (string)k)),
        JObject levels => levels.Properties().All(p => Level(me, branch, p.Name) >= (int)p.Value),
        _ => true,
    };

    /// <summary>"ship", "equipment" or "knowledge" from the request type ("add/ship_tech", "get/knowledge_in_upgrade" ...).</summary>
    static string ResearchClass(Dictionary<string, string> request) => Field(request, "type").Split('/')[1].Split('_')[0];

    /// <summary>{"key": value} over the catalogue the request type names (get/[user_]ship..., get/[user_]weapon..., get/[user_]defense..., get/[user_]passive...); null values are left out.</summary>
    string ByKey(Dictionary<string, string> request, Func<JProperty, JToken> value)
    {
        string type = Field(request, "type").Replace("get/user_", "get/");
        string name = type.StartsWith("get/ship") ? "ships" : type.StartsWith("get/weapon") ? "weapons" : type.StartsWith("get/defense") ? "defenses" : "passive_additions";
        return new JObject(((JObject)m_catalogues[name]).Properties().Select(p => new JProperty(p.Name, value(p))).Where(p => p.Value.Type != JTokenType.Null)).ToString(Formatting.None);
    }

    /// <summary>{"tech type": value} over the branch named by "knowledge_tech_type".</summary>
    string ByTech(Dictionary<string, string> request, Func<string, JProperty, JToken> value)
    {
        string branch = Field(request, "knowledge_tech_type");
        var techs = m_catalogues["knowledge_techs"][branch] as JObject ?? new JObject();
        return new JObject(techs.Properties().Select(p => new JProperty(p.Name, value(branch, p)))).ToString(Formatting.None);
    }

    [Handles("get/ships_information", "get/weapons_information", "get/defenses_information", "get/passive_additions_information")]
    string GetInformation(Account me, Dictionary<string, string> request) =>
        ByKey(request, item => new JObject(((JObject)item.Value).Properties().Where(p => p.Name != "research" && p.Name != "prerequisites")));

    /// <summary>Which hulls and equipment the player has: the research screens' lists and the ship designer's (get/user_*_types).</summary>
    [Handles("get/ship_tech", "get/weapon_tech", "get/defense_addition_tech", "get/passive_addition_tech",
        "get/user_ship_types", "get/user_weapon_types", "get/user_defense_types", "get/user_passive_types")]
    string GetTech(Account me, Dictionary<string, string> request) => ByKey(request, item => Researched(me, item.Name) ? "1" : "0");

    [Handles("get/ship_tech_has_prereqs", "get/weapon_tech_has_prereqs", "get/defense_tech_has_prereqs", "get/passive_tech_has_prereqs")]
    string GetTechHasPrereqs(Account me, Dictionary<string, string> request) => ByKey(request, item => HasPrerequisites(me, null, item.Value) ? "1" : "0");

    [Handles("get/ship_tech_upgrade_resources", "get/weapon_tech_upgrade_resources", "get/defense_addition_tech_upgrade_resources", "get/passive_addition_tech_upgrade_resources")]
    string GetTechUpgradeResources(Account me, Dictionary<string, string> request) => ByKey(request, item => item.Value["research"]);

    [Handles("get/knowledge_tech_branch")]
    string GetKnowledgeTechBranch(Account me, Dictionary<string, string> request) => ByTech(request, (branch, tech) => Level(me, branch, tech.Name));

    [Handles("get/tech_upgrade_resources")]
    string GetKnowledgeTechUpgradeResources(Account me, Dictionary<string, string> request) => ByTech(request, (branch, tech) => tech.Value["levels"]);

    [Handles("get/knowledge_tech_has_prereqs")]
    string GetKnowledgeTechHasPrereqs(Account me, Dictionary<string, string> request) => ByTech(request, (branch, tech) => HasPrerequisites(me, branch, tech.Value) ? "1" : "0");

    [Handles("get/ship_in_upgrade", "get/equipment_in_upgrade", "get/knowledge_in_upgrade")]
    string GetInUpgrade(Account me, Dictionary<string, string> request) =>
        Research(me)["running"][ResearchClass(request)] is JObject upgrade
            ? new JObject(upgrade.Properties().Where(p => p.Name != "prenium")).ToString(Formatting.None)
            : "{\"upgrade_key\":\"\"}";

    /// <summary>
    /// The running research that starting this one would make (as get/&lt;class&gt;_in_upgrade answers) and
    /// its cost ({"time_to_upgrade","prenium"}); null when it cannot be researched: unknown, researched
    /// already (or at its last level), or a prerequisite missing. Type: the addition class, or the branch.
    /// </summary>
    JObject NextUpgrade(Account me, string researchClass, int type, string id, out JToken cost)
    {
        cost = null;
        if (researchClass == "knowledge")
        {
            string branch = type.ToString();
            JToken tech = m_catalogues["knowledge_techs"][branch]?[id];
            cost = tech?["levels"][(Level(me, branch, id) + 1).ToString()];
            return cost == null || !HasPrerequisites(me, branch, tech) ? null
                : new JObject { ["upgrade_key"] = id, ["knowledge_type"] = type, ["knowledge_subtype"] = int.Parse(id) };
        }
        bool ship = researchClass == "ship";
        if (!ship && (type < 0 || type >= s_equipment.Length))
            return null;
        JToken item = m_catalogues[ship ? "ships" : s_equipment[type].catalogue][id];
        cost = item?["research"];
        if (cost == null || Researched(me, id) || !HasPrerequisites(me, null, item))
            return null;
        return ship ? new JObject { ["upgrade_key"] = id, ["ship_class"] = item["ship_class"] }
            : new JObject { ["upgrade_key"] = id, ["addition_class"] = type, ["addition_subclass"] = item[s_equipment[type].subclass] };
    }

    /// <summary>One research of each class at a time; its prenium is paid at the start.</summary>
    [Handles("add/ship_tech", "add/equipment_tech", "add/knowledge_tech")]
    string AddTech(Account me, Dictionary<string, string> request)
    {
        string researchClass = ResearchClass(request);
        var running = (JObject)Research(me)["running"];
        int.TryParse(Field(request, "upgrade_type"), out int type);
        JObject upgrade = NextUpgrade(me, researchClass, type, Field(request, "upgrade_id"), out JToken cost);
        if (running[researchClass] != null || upgrade == null || !Pay(me, 0, 0, (long)cost["prenium"]))
            return "-1";
        upgrade["prenium"] = cost["prenium"];
        upgrade["upgrade_end_time"] = Now + (long)cost["time_to_upgrade"];
        running[researchClass] = upgrade;
        FinishAfter(me, researchClass, upgrade, (long)cost["time_to_upgrade"]);
        return ResourcesReply(me);
    }

    /// <summary>Speeding up halves the time left, for catalogues "research_speed_up_prenium".</summary>
    [Handles("decrease/ship_tech", "decrease/equipment_tech", "decrease/knowledge_tech")]
    string DecreaseTech(Account me, Dictionary<string, string> request)
    {
        string researchClass = ResearchClass(request);
        var running = (JObject)Research(me)["running"];
        if (!(running[researchClass] is JObject upgrade) || !Pay(me, 0, 0, (long)m_catalogues["research_speed_up_prenium"]))
            return "-1";
        long left = Math.Max(0, (long)upgrade["upgrade_end_time"] - Now) / 2;
        // A new entry, so that the timer of the old end time finds it replaced and does nothing.
        upgrade = (JObject)upgrade.DeepClone();
        upgrade["upgrade_end_time"] = Now + left;
        running[researchClass] = upgrade;
        FinishAfter(me, researchClass, upgrade, left);
        return JsonConvert.SerializeObject(new { resources = Resources(me), upgrade = new { upgrade_end_time = upgrade["upgrade_end_time"] } });
    }

    /// <summary>Cancelling gives back the prenium paid at the start.</summary>
    [Handles("cancel/ship_tech", "cancel/equipment_tech", "cancel/knowledge_tech")]
    string CancelTech(Account me, Dictionary<string, string> request)
    {
        string researchClass = ResearchClass(request);
        var running = (JObject)Research(me)["running"];
        if (!(running[researchClass] is JObject upgrade))
            return "-1";
        running.Remove(researchClass);
        Refund(me, 0, 0, (long)upgrade["prenium"]);
        return ResourcesReply(me);
    }

    void FinishAfter(Account me, string researchClass, JObject upgrade, long seconds) => After(seconds, () =>
    {
        if (ReferenceEquals(Research(me)["running"][researchClass], upgrade))
            Finish(me, researchClass, upgrade);
    });

    /// <summary>
    /// A knowledge tech goes up a level. A hull or piece of equipment becomes the player's, and the push
    /// tells the research screen and the ship designer, with the items of its catalogue it unlocks.
    /// </summary>
    void Finish(Account me, string researchClass, JObject upgrade)
    {
        JObject research = Research(me);
        ((JObject)research["running"]).Remove(researchClass);
        string key = (string)upgrade["upgrade_key"];
        if (researchClass == "knowledge")
        {
            string branch = upgrade["knowledge_type"].ToString();
            var knowledge = (JObject)research["knowledge"];
            if (knowledge[branch] == null)
                knowledge[branch] = new JObject();
            knowledge[branch][key] = Level(me, branch, key) + 1;
            return;
        }
        ((JArray)research["researched"]).Add(key);
        if (researchClass == "ship")
        {
            Push(me, new
            {
                async_update_type = AsyncShipResearched,
                ship_to_remove_dict = new { ship_class = upgrade["ship_class"], ship_key = key },
                ships_to_enable_dict = Unlocked(me, "ships", "ship_class", key),
            });
            return;
        }
        var (catalogue, subclass) = s_equipment[(int)upgrade["addition_class"]];
        Push(me, new
        {
            async_update_type = AsyncEquipmentResearched,
            equipment_to_remove_dict = new { addition_class = upgrade["addition_class"], addition_subclass = upgrade["addition_subclass"], addition_id = key },
            equipments_to_enable_dict = Unlocked(me, catalogue, subclass, key),
        });
    }

    /// <summary>The catalogue's items that needed this key and now have all they need, by subclass.</summary>
    Dictionary<string, List<string>> Unlocked(Account me, string catalogue, string subclass, string key) =>
        ((JObject)m_catalogues[catalogue]).Properties()
            .Where(p => p.Value["prerequisites"] is JArray needs && needs.Any(k => (string)k == key) && HasPrerequisites(me, null, p.Value))
            .GroupBy(p => p.Value[subclass].ToString())
            .ToDictionary(g => g.Key, g => g.Select(p => p.Name).ToList());
}
