// Stand-in for the game's server: its fleets part (the player's fleets on the port base, the fleet designer's create and edit, dark matter, turns, moves, dismissal, the fleet push).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    const int AsyncPortBase = 1, PortBasePreviousFleet = 3;
    /// <summary>A turn gives the next of these, as the client turns.</summary>
    static readonly string[] s_fleetDirections = { "SE", "SW", "NW", "NE" };

    /// <summary>world "fleets": by name, each {"captain": its captain key, "slots": nine [design, count], "dark_matter", "coordinates": {"x","y"} (cells 0-23), "direction", "in_use", "preferred_weapon_range", "fleet_to_target"}.</summary>
    static JObject Fleets(Account me) => (JObject)me.World["fleets"];

    /// <summary>The player's fleet by this name, or null.</summary>
    static JObject Fleet(Account me, string name) => Fleets(me)[name] as JObject;

    /// <summary>What its ships' designs store, each times its count.</summary>
    long MaxDarkMatter(Account me, JObject fleet) =>
        fleet["slots"].Where(s => (int)s[1] > 0).Sum(s => (int)s[1] * (long)Design((string)s[0], (JObject)Designs(me)[(string)s[0]])["total_dark_matter_storage"]);

    /// <summary>A fleet as get/fleets, get/fleet (with its nine slots) and the fleet push give it.</summary>
    JObject FleetReply(Account me, string name, bool withSlots = false)
    {
        JObject fleet = Fleet(me, name);
        var slots = fleet["slots"].Select(s => (design: (string)s[0], count: (int)s[1], ship: BuiltShips(me)[(string)s[0]])).ToList();
        var reply = new JObject
        {
            ["user_name"] = me.UserName, ["alliance_name"] = AllianceOf(me),
            ["highest_tier_ship_type"] = slots.Where(s => s.count > 0).Select(s => s.ship["ship_id"]).OrderByDescending(id => (int)m_catalogues["ships"][id.ToString()]["ship_class"]).First(),
            ["total_number_of_ships"] = slots.Sum(s => s.count),
            ["captain"] = CaptainReply((string)fleet["captain"], (JObject)Captains(me)[(string)fleet["captain"]]),
            ["current_dark_matter"] = fleet["dark_matter"], ["max_dark_matter"] = MaxDarkMatter(me, fleet),
        };
        foreach (string key in new[] { "in_use", "coordinates", "direction", "preferred_weapon_range", "fleet_to_target" })
            reply[key] = fleet[key];
        if (withSlots)
            reply["slots"] = new JObject(slots.Select((s, i) => new JProperty(i.ToString(), new JObject
            {
                ["ship_design_name"] = s.design, ["ship_id"] = s.ship?["ship_id"] ?? "None", ["number_of_ships"] = s.count,
                ["total_attack"] = s.ship?["total_attack"] ?? 0, ["total_shields"] = s.ship?["total_shields"] ?? 0, ["total_integrity"] = s.ship?["total_integrity"] ?? 0,
            })));
        return reply;
    }

    [Handles("get/fleets")]
    string GetFleets(Account me, Dictionary<string, string> request) =>
        new JObject(Fleets(me).Properties().Select(f => new JProperty(f.Name, FleetReply(me, f.Name)))).ToString(Formatting.None);

    [Handles("get/fleet")]
    string GetFleet(Account me, Dictionary<string, string> request) =>
        Fleet(me, Field(request, "fleet_name")) == null ? "-1" : new JObject { [Field(request, "fleet_name")] = FleetReply(me, Field(request, "fleet_name"), true) }.ToString(Formatting.None);

    /// <summary>The fleet's ships go to (sign -1) or come back from (sign 1) the player's built ships, and its captain out of or into use.</summary>
    static void MoveFleetShips(Account me, JObject fleet, int sign)
    {
        foreach (JToken slot in fleet["slots"].Where(s => (int)s[1] > 0))
            BuiltShips(me)[(string)slot[0]]["number_of_ships"] = (int)BuiltShips(me)[(string)slot[0]]["number_of_ships"] + sign * (int)slot[1];
        Captains(me)[(string)fleet["captain"]]["in_use"] = sign < 0 ? 1 : 0;
    }

    [Handles("create_fleet")]
    string CreateFleet(Account me, Dictionary<string, string> request) => SaveFleet(me, null, JObject.Parse(Field(request, "fleet")));

    [Handles("edit_fleet")]
    string EditFleet(Account me, Dictionary<string, string> request) =>
        Fleet(me, Field(request, "fleet_name")) == null ? "-1" : SaveFleet(me, Field(request, "fleet_name"), JObject.Parse(Field(request, "fleet")));

    /// <summary>
    /// Refused (-1) when the name is another fleet's, the captain is in use or the player lacks the
    /// ships (an edited fleet's own ships and captain count as the player's); else the fleet takes
    /// them. An edited fleet keeps its place, direction and dark matter up to its new maximum.
    /// </summary>
    string SaveFleet(Account me, string oldName, JObject design)
    {
        JObject old = oldName == null ? null : Fleet(me, oldName);
        string name = (string)design["fleet_name"] ?? oldName, captainKey = (string)design["captain"] ?? "";
        var fleet = new JObject
        {
            ["captain"] = captainKey, ["slots"] = new JArray(JArray.Parse((string)design["slots"]).Select(s => new JArray((string)s[0], int.Parse((string)s[1])))),
            ["dark_matter"] = old?["dark_matter"] ?? 0, ["coordinates"] = old?["coordinates"] ?? new JObject { ["x"] = FreeFleetCell(me), ["y"] = 1 },
            ["direction"] = old?["direction"] ?? "SE", ["in_use"] = 0,
            ["preferred_weapon_range"] = int.Parse((string)design["preferred_weapon_range"]), ["fleet_to_target"] = int.Parse((string)design["fleet_to_target"]),
        };
        if (string.IsNullOrEmpty(name) || (name != oldName && Fleet(me, name) != null) || !(Captains(me)[captainKey] is JObject captain)
            || ((int)captain["in_use"] == 1 && captainKey != (string)old?["captain"]))
            return "-1";
        if (old != null)
            MoveFleetShips(me, old, 1);
        if (fleet["slots"].Where(s => (int)s[1] > 0).GroupBy(s => (string)s[0]).Any(d => ((int?)BuiltShips(me)[d.Key]?["number_of_ships"] ?? 0) < d.Sum(s => (int)s[1])))
        {
            if (old != null)
                MoveFleetShips(me, old, -1);
            return "-1";
        }
        MoveFleetShips(me, fleet, -1);
        long darkMatter = Math.Min((long)fleet["dark_matter"], MaxDarkMatter(me, fleet));
        Refund(me, 0, (long)fleet["dark_matter"] - darkMatter, 0);
        fleet["dark_matter"] = darkMatter;
        Fleets(me).Remove(oldName ?? "");
        Fleets(me)[name] = fleet;
        return "1";
    }

    /// <summary>A new fleet's x on row 1: the first even cell no fleet of the player stands on.</summary>
    int FreeFleetCell(Account me) =>
        Enumerable.Range(0, 12).Select(i => 2 * i).FirstOrDefault(x => !Fleets(me).Properties().Any(f => (int)f.Value["coordinates"]["x"] == x && (int)f.Value["coordinates"]["y"] == 1));

    /// <summary>The fleet's new dark matter, up to its maximum: the difference moves between the player and the fleet.</summary>
    [Handles("add/set_dark_matter")]
    string SetFleetDarkMatter(Account me, Dictionary<string, string> request)
    {
        if (!(Fleet(me, Field(request, "fleet_name")) is JObject fleet) || !long.TryParse(Field(request, "dark_matter"), out long darkMatter)
            || darkMatter < 0 || darkMatter > MaxDarkMatter(me, fleet) || !Pay(me, 0, darkMatter - (long)fleet["dark_matter"], 0))
            return "-1";
        fleet["dark_matter"] = darkMatter;
        return ResourcesReply(me);
    }

    /// <summary>Its ships, captain and dark matter return to the player.</summary>
    [Handles("dismiss_fleet")]
    string DismissFleet(Account me, Dictionary<string, string> request)
    {
        if (!(Fleet(me, Field(request, "fleet_name")) is JObject fleet))
            return "-1";
        MoveFleetShips(me, fleet, 1);
        Refund(me, 0, (long)fleet["dark_matter"], 0);
        fleet.Parent.Remove();
        return "1";
    }

    [Handles("turn_fleet")]
    string TurnFleet(Account me, Dictionary<string, string> request)
    {
        if (!(Fleet(me, Field(request, "fleet_name")) is JObject fleet))
            return "-1";
        fleet["direction"] = s_fleetDirections[(Array.IndexOf(s_fleetDirections, (string)fleet["direction"]) + 1) % s_fleetDirections.Length];
        return "1";
    }

    [Handles("change_fleet_coordinates")]
    string ChangeFleetCoordinates(Account me, Dictionary<string, string> request)
    {
        if (!(Fleet(me, Field(request, "fleet_name")) is JObject fleet))
            return "-1";
        JArray cell = JArray.Parse(Field(request, "coordinates"));
        fleet["coordinates"] = new JObject { ["x"] = cell[0], ["y"] = cell[1] };
        return "1";
    }

    /// <summary>
    /// For what changes fleets outside the designer (a battle): tells the player's port base which
    /// fleets to disable, destroy, show anew (as get/fleets gives them) and enable; each list optional.
    /// </summary>
    void PushFleetChanges(Account me, IEnumerable<string> disable = null, IEnumerable<string> destroy = null, IEnumerable<string> edit = null, IEnumerable<string> enable = null)
    {
        var message = new JObject { ["async_update_type"] = AsyncPortBase, ["port_base_async_update_type"] = PortBasePreviousFleet };
        if (disable != null)
            message["disable_fleets"] = new JArray(disable);
        if (destroy != null)
            message["destroy_fleets"] = new JArray(destroy);
        if (edit != null)
            message["edit_fleets"] = new JObject(edit.Select(name => new JProperty(name, FleetReply(me, name))));
        if (enable != null)
            message["enable_fleets"] = new JArray(enable);
        Push(me, message);
    }
}
