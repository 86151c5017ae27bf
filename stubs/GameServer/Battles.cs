// Stand-in for the game's server: its port battle part (battles shared by the players in them, played
// round by round from the fleets' ships and designs and streamed on 5002; missions; experience and levels).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>One of a battle fleet's nine slots: a design's ships, and what the design gives each ship.</summary>
sealed class BattleSlot
{
    public string Design, ShipType, WeaponType;
    public int Ships, StartShips, Kills, Range, Movement;
    public long Attack, Shields, Integrity, ShieldsLeft, IntegrityLeft, DarkMatterUse, DarkMatterStorage;
    /// <summary>The design's weapons and defenses, as Design gives them ({id: {"number_of_additions", "name"}}).</summary>
    public JObject Weapons, Defenses;
}

/// <summary>A fleet in a battle: a player's fleet (Owner, Name: its name in the owner's world "fleets") or a mission's (no Owner).</summary>
sealed class BattleFleet
{
    public string Id, Name, UserName, AllianceName, Direction;
    public Account Owner;
    public bool Attacker;
    public int X, Y, PreferredWeaponRange, FleetToTarget;
    /// <summary>The captain as get/fleets gives it; a mission's fleet has none (captain 0).</summary>
    public JObject Captain;
    public long DarkMatter, MaxDarkMatter;
    public BattleSlot[] Slots = new BattleSlot[9];
    public int Ships => Slots.Sum(s => s?.Ships ?? 0);
    public IEnumerable<BattleSlot> Manned => Slots.Where(s => s != null && s.Ships > 0);
}

/// <summary>A defence of the base a battle is fought at (a hedgehog or sentry tower, by its building id).</summary>
sealed class BattleDefence
{
    public string Id;
    public int X, Y, Level, Range;
    public long Health, MaxHealth, Attack;
}

sealed class Battle
{
    public int Id, Round, Update;
    public bool IsMission, Over;
    /// <summary>The player whose base is fought at (its defences take part), or null.</summary>
    public Account Planet;
    public List<BattleFleet> Fleets = new List<BattleFleet>();
    public List<BattleDefence> Defences = new List<BattleDefence>();
    public HashSet<Account> Watchers = new HashSet<Account>();
    public IEnumerable<Account> Players => Fleets.Select(f => f.Owner).Append(Planet).Where(a => a != null).Distinct();
}

/// <summary>
/// Catalogue "battles": seconds_per_round, max_rounds, winner_experience, level_experience (a level
/// each), attacker_positions and defender_positions (cells 0-23 by fleet order), mission_designs (by
/// name, parts as world "ship_designs" holds them), port_defense (health, attack per level, range).
/// Catalogue "missions": by number, what get/all_mission_data shows and the "defenders" each sends.
/// </summary>
sealed partial class Game
{
    const int AsyncUserInformation = 100;
    static readonly string[] s_weaponTypes = { "bomb", "railgun", "beam", "missile", "drones", "beam" };

    readonly List<Battle> m_battles = new List<Battle>();
    int m_lastBattleId;

    JObject BattleRules => (JObject)m_catalogues["battles"];

    /// <summary>The battle the player has fleets in or whose base it is fought at, or null.</summary>
    Battle BattleOf(Account me) => m_battles.FirstOrDefault(b => b.Players.Contains(me));

    /// <summary>The battle fought at this player's base, or null.</summary>
    Battle BattleAt(Account planet) => m_battles.FirstOrDefault(b => b.Planet == planet);

    /// <summary>
    /// Starts a battle between players' fleets (owner, fleet name; each must be free) and, on the
    /// defending side, a mission's "defenders"; at a planet, that player's defences join in and its
    /// fleets keep their base coordinates. The fleets are marked in use (pushed to their owners) and
    /// round 0, the fleets in place, goes out at once.
    /// </summary>
    Battle StartBattle(IEnumerable<(Account owner, string fleet)> attackers, IEnumerable<(Account owner, string fleet)> defenders,
        bool isMission = false, JArray missionDefenders = null, Account planet = null)
    {
        var battle = new Battle { Id = ++m_lastBattleId, IsMission = isMission, Planet = planet };
        foreach (var (owner, name) in attackers)
            battle.Fleets.Add(PlayerFleet(battle, owner, name, true, null));
        foreach (var (owner, name) in defenders)
            battle.Fleets.Add(PlayerFleet(battle, owner, name, false, planet));
        foreach (JObject fleet in missionDefenders ?? new JArray())
            battle.Fleets.Add(MissionFleet(battle, fleet));
        if (planet != null)
            battle.Defences.AddRange(Defences(planet));
        m_battles.Add(battle);
        foreach (var group in battle.Fleets.Where(f => f.Owner != null).GroupBy(f => f.Owner))
        {
            foreach (BattleFleet fleet in group)
                Fleet(group.Key, fleet.Name)["in_use"] = 1;
            PushFleetChanges(group.Key, disable: group.Select(f => f.Name).ToList());
        }
        SendBattle(battle, BattleMessage(battle, new JObject()));
        After((double)BattleRules["seconds_per_round"], () => PlayRound(battle));
        return battle;
    }

    /// <summary>A fleet that can go into a battle: free (not in use) and manned.</summary>
    static bool Ready(JToken fleet) => (int)fleet["in_use"] == 0 && fleet["slots"].Any(s => (int)s[1] > 0);

    /// <summary>
    /// The player's fleets named in "A;B;": null unless there are 1 to max of them, each known and Ready.
    /// </summary>
    static List<(Account owner, string fleet)> FreeFleets(Account me, string fleets, int max)
    {
        var names = fleets.Split(';', StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();
        if (names.Count == 0 || names.Count > max || names.Any(n => !(Fleet(me, n) is JObject f) || !Ready(f)))
            return null;
        return names.Select(n => (me, n)).ToList();
    }

    [Handles("get/all_mission_data")]
    string GetAllMissionData(Account me, Dictionary<string, string> request) => new JObject
    {
        ["all_missions"] = new JObject(((JObject)m_catalogues["missions"]).Properties().Select(p => new JProperty(p.Name,
            new JObject(new[] { "mission_title", "requirements", "max_fleets", "captain_experience" }.Select(k => new JProperty(k, p.Value[k])))))),
        ["max_regular_mission"] = me.World["max_regular_mission"],
    }.ToString(Formatting.None);

    /// <summary>Refused (-1) for a mission not yet open, while the player is in a battle, or unless the fleets are free (FreeFleets) and within the mission's max_fleets.</summary>
    [Handles("start_mission")]
    string StartMission(Account me, Dictionary<string, string> request)
    {
        JToken mission = int.TryParse(Field(request, "mission_number"), out int number) && number > 0 && number - 1 <= (int)me.World["max_regular_mission"]
            ? m_catalogues["missions"][number.ToString()] : null;
        var fleets = mission == null || BattleOf(me) != null ? null : FreeFleets(me, Field(request, "fleets"), (int)mission["max_fleets"]);
        if (fleets == null)
            return "-1";
        return StartBattle(fleets, Enumerable.Empty<(Account, string)>(), true, (JArray)mission["defenders"]).Id.ToString();
    }

    [Handles("get/is_in_port_battle")]
    string GetIsInPortBattle(Account me, Dictionary<string, string> request) => (BattleOf(me)?.Id ?? 0).ToString();

    /// <summary>Stops the player's mission battle; -1 when it is in none.</summary>
    [Handles("cancel/stop_battle")]
    string StopMissionBattle(Account me, Dictionary<string, string> request)
    {
        Battle battle = BattleOf(me);
        if (battle == null || !battle.IsMission)
            return "-1";
        StopBattle(battle);
        return "1";
    }

    /// <summary>The player watches the battle from now on (get/enter_planet); the fleets as they stand come first.</summary>
    void Watch(Account me, Battle battle)
    {
        battle.Watchers.Add(me);
        Push(me, BattleMessage(battle, new JObject()), battleStream: true);
    }

    /// <summary>Ends a battle before its time (cancel/stop_battle): no winners; the fleets go home with what they lost.</summary>
    void StopBattle(Battle battle) => EndBattle(battle, null);

    /// <summary>Sides take their start cells in fleet order; a side's fleets face the other side.</summary>
    int[] StartCell(Battle battle, bool attacker)
    {
        JToken cells = BattleRules[attacker ? "attacker_positions" : "defender_positions"];
        return cells[battle.Fleets.Count(f => f.Attacker == attacker) % cells.Count()].ToObject<int[]>();
    }

    BattleFleet PlayerFleet(Battle battle, Account owner, string name, bool attacker, Account planet)
    {
        JObject record = Fleet(owner, name);
        int[] cell = planet == owner ? new[] { (int)record["coordinates"]["x"], (int)record["coordinates"]["y"] } : StartCell(battle, attacker);
        var fleet = NewBattleFleet(battle, attacker, cell, owner.UserName, AllianceOf(owner));
        (fleet.Owner, fleet.Name) = (owner, name);
        JArray slots = (JArray)record["slots"];
        for (int i = 0; i < 9; i++)
            if (slots[i] is JArray slot && (string)slot[0] is string design && (int)slot[1] > 0)
                fleet.Slots[i] = NewSlot(design, (JObject)Designs(owner)[design], (int)slot[1]);
        (fleet.DarkMatter, fleet.MaxDarkMatter) = ((long)record["dark_matter"], MaxDarkMatter(owner, record));
        fleet.Captain = CaptainReply((string)record["captain"], (JObject)Captains(owner)[(string)record["captain"]]);
        (fleet.PreferredWeaponRange, fleet.FleetToTarget) = ((int)record["preferred_weapon_range"], (int)record["fleet_to_target"]);
        return fleet;
    }

    /// <summary>A mission's fleet: {"fleet_name","user_name","alliance_name",["position",]"slots":[[design, ships], ...]} with designs from mission_designs.</summary>
    BattleFleet MissionFleet(Battle battle, JObject data)
    {
        var fleet = NewBattleFleet(battle, false, data["position"]?.ToObject<int[]>() ?? StartCell(battle, false), (string)data["user_name"], (string)data["alliance_name"]);
        fleet.Name = (string)data["fleet_name"];
        fleet.Captain = new JObject { ["captain_id"] = 0, ["display_name"] = "", ["rank"] = 0, ["level"] = 0, ["veterancy"] = 0 };
        JArray slots = (JArray)data["slots"];
        for (int i = 0; i < slots.Count; i++)
            fleet.Slots[i] = NewSlot((string)slots[i][0], (JObject)BattleRules["mission_designs"][(string)slots[i][0]], (int)slots[i][1]);
        fleet.DarkMatter = fleet.MaxDarkMatter = fleet.Manned.Sum(s => s.Ships * s.DarkMatterStorage);
        return fleet;
    }

    BattleFleet NewBattleFleet(Battle battle, bool attacker, int[] cell, string userName, string allianceName) => new BattleFleet
    {
        Id = (battle.Fleets.Count + 1).ToString(), Attacker = attacker, X = cell[0], Y = cell[1],
        Direction = attacker ? "NE" : "SW", UserName = userName, AllianceName = allianceName,
    };

    /// <summary>Each ship of the slot has its design's totals; the design's first weapon gives the slot's weapon type and range.</summary>
    BattleSlot NewSlot(string name, JObject parts, int ships)
    {
        JObject design = Design(name, parts);
        var weapons = ((JObject)design["weapons"]).Properties().Select(p => m_catalogues["weapons"][p.Name]).ToList();
        long use = parts.Properties().Where(p => CatalogueOf(p.Name) != "ships")
            .Sum(p => (long)p.Value * ((long?)m_catalogues[CatalogueOf(p.Name)][p.Name]["dark_matter_consumption"] ?? 0));
        return new BattleSlot
        {
            Design = name, ShipType = (string)design["ship_id"], Ships = ships, StartShips = ships,
            Attack = (long)design["total_attack"], Shields = (long)design["total_shields"], Integrity = Math.Max(1, (long)design["total_integrity"]),
            ShieldsLeft = ships * (long)design["total_shields"], IntegrityLeft = ships * Math.Max(1, (long)design["total_integrity"]),
            WeaponType = s_weaponTypes[weapons.Select(w => (int)w["weapon_type"]).DefaultIfEmpty(1).First()],
            Range = weapons.Select(w => (int)w["weapon_range_maximum"]).DefaultIfEmpty(1).Max(),
            Movement = Math.Max(1, (int)design["total_movement"]), DarkMatterUse = use, DarkMatterStorage = (long)design["total_dark_matter_storage"],
            Weapons = (JObject)design["weapons"], Defenses = (JObject)design["defenses"],
        };
    }

    /// <summary>The player's free fleets with ships: a base's defenders at home, as StartBattle takes them.</summary>
    static List<(Account owner, string fleet)> FleetsAtHome(Account me) =>
        Fleets(me).Properties().Where(f => Ready(f.Value)).Select(f => (me, f.Name)).ToList();

    /// <summary>The planet's hedgehogs and sentry towers (port buildings 110-119, 150-153) at the cells under their coordinates.</summary>
    IEnumerable<BattleDefence> Defences(Account planet)
    {
        JToken rules = BattleRules["port_defense"];
        int Cell(JToken at) => Math.Clamp((int)Math.Round(((double)at + 937) / 75), 0, 23);
        foreach (JProperty building in Buildings(planet).Properties())
            if (int.Parse(building.Name) is int id && (id >= 110 && id <= 119 || id >= 150 && id <= 153))
            {
                int level = (int)building.Value["level"];
                yield return new BattleDefence
                {
                    Id = building.Name, X = Cell(building.Value["coordinates"]["x"]), Y = Cell(building.Value["coordinates"]["y"]), Level = level,
                    Health = level * (long)rules["health"], MaxHealth = level * (long)rules["health"], Attack = level * (long)rules["attack"], Range = (int)rules["range"],
                };
            }
    }

    static int Distance(int x, int y, int x2, int y2) => Math.Max(Math.Abs(x - x2), Math.Abs(y - y2));

    static string DirectionTo(int dx, int dy) => (dy >= 0 ? "N" : "S") + (dx >= 0 ? "E" : "W");

    static bool SideStands(Battle battle, bool attackers) =>
        battle.Fleets.Any(f => f.Attacker == attackers && f.Ships > 0) || !attackers && battle.Defences.Any(d => d.Health > 0);

    /// <summary>
    /// One round: each fleet in turn (attackers first) either moves toward the nearest enemy, up to its
    /// slowest design's movement, or, once that enemy is within its longest weapon range, fires every
    /// slot at it; then each defence fires at the nearest attacker in range. The round goes out as one
    /// message; when a side has nothing left (or the last round is played) the battle ends a round later.
    /// </summary>
    void PlayRound(Battle battle)
    {
        if (battle.Over)
            return;
        battle.Round++;
        battle.Update++;
        // The fleets as the round finds them: the view places new ones there before it plays the updates.
        var updates = new JObject();
        JObject message = BattleMessage(battle, updates);
        foreach (BattleFleet fleet in battle.Fleets.ToList())
        {
            if (!SideStands(battle, true) || !SideStands(battle, false))
                break;
            if (fleet.Ships > 0)
                updates[updates.Count.ToString()] = Turn(battle, fleet);
        }
        foreach (BattleDefence defence in battle.Defences.Where(d => d.Health > 0))
        {
            BattleFleet target = battle.Fleets.Where(f => f.Attacker && f.Ships > 0 && Distance(f.X, f.Y, defence.X, defence.Y) <= defence.Range)
                .OrderBy(f => Distance(f.X, f.Y, defence.X, defence.Y)).FirstOrDefault();
            if (target == null)
                continue;
            Hit(target.Manned.First(), defence.Attack, out _, out _);
            updates[updates.Count.ToString()] = new JObject { ["attacking_building"] = defence.Id, ["attacked_fleet_id"] = target.Id, ["total_damage"] = defence.Attack, ["burned"] = target.Ships > 0 ? 0 : 1 };
        }
        SendBattle(battle, message);
        bool decided = !SideStands(battle, true) || !SideStands(battle, false);
        After((double)BattleRules["seconds_per_round"], () =>
        {
            if (decided || battle.Round >= (int)BattleRules["max_rounds"])
                EndBattle(battle, SideStands(battle, false) ? "defenders" : "attackers");
            else
                PlayRound(battle);
        });
    }

    /// <summary>A fleet's turn as the battle view reads it: a route, or an attack on a fleet or a defence.</summary>
    JObject Turn(Battle battle, BattleFleet fleet)
    {
        var enemies = battle.Fleets.Where(f => f.Attacker != fleet.Attacker && f.Ships > 0).Select(f => (fleet: f, defence: (BattleDefence)null, x: f.X, y: f.Y));
        if (fleet.Attacker)
            enemies = enemies.Concat(battle.Defences.Where(d => d.Health > 0).Select(d => (fleet: (BattleFleet)null, defence: d, x: d.X, y: d.Y)));
        var target = enemies.OrderBy(e => Distance(fleet.X, fleet.Y, e.x, e.y)).First();
        int range = fleet.Manned.Max(s => s.Range);
        var moving = new JObject
        {
            ["id"] = fleet.Id, ["position"] = new JArray(fleet.X, fleet.Y), ["moves"] = new JArray(),
            ["engine_color"] = 0, ["engine_tier"] = 0, ["engine_statistic"] = 0, ["research_raging_fusion"] = 0, ["research_tier"] = 0,
            ["attack_damage_multiplier_buffs"] = new JObject(),
        };
        var update = new JObject { ["attacking_fleet"] = moving, ["attacker_status"] = fleet.Attacker ? 1 : 0 };
        if (Distance(fleet.X, fleet.Y, target.x, target.y) > range)
        {
            for (int step = fleet.Manned.Min(s => s.Movement); step > 0 && Distance(fleet.X, fleet.Y, target.x, target.y) > range; step--)
            {
                int dx = Math.Sign(target.x - fleet.X), dy = Math.Sign(target.y - fleet.Y);
                (fleet.X, fleet.Y, fleet.Direction) = (fleet.X + dx, fleet.Y + dy, DirectionTo(dx, dy));
                ((JArray)moving["moves"]).Add(new JArray(dx, dy));
            }
            moving["moves_remaining"] = ((JArray)moving["moves"]).Count;
            update["attacking_fleet_direction"] = fleet.Direction;
            return update;
        }
        moving["moves_remaining"] = 0;
        fleet.Direction = DirectionTo(target.x - fleet.X, target.y - fleet.Y);
        update["attacking_fleet_direction"] = fleet.Direction;
        if (target.defence != null)
        {
            BattleDefence defence = target.defence;
            long damage = fleet.Manned.Sum(s => s.Ships * s.Attack);
            defence.Health = Math.Max(0, defence.Health - damage);
            update["defending_port_defense"] = new JObject { ["port_defense_id"] = defence.Id, ["current_capacity"] = defence.Health, ["max_capacity"] = defence.MaxHealth };
            update["attacking_fleet_id"] = fleet.Id;
            update["attacked_port_defense_id"] = defence.Id;
            update["max_port_defense_health"] = defence.MaxHealth;
            update["total_damage"] = damage;
            update["burned"] = defence.Health > 0 ? 0 : 1;
            return update;
        }
        BattleFleet enemy = target.fleet;
        var hitSlots = new JObject();
        for (int i = 0; i < 9 && enemy.Ships > 0; i++)
        {
            BattleSlot slot = fleet.Slots[i];
            if (slot == null || slot.Ships == 0 || slot.Attack == 0)
                continue;
            long darkMatter = fleet.DarkMatter, used = Math.Min(darkMatter, slot.Ships * slot.DarkMatterUse), damage = slot.Ships * slot.Attack;
            fleet.DarkMatter -= used;
            int primary = Array.FindLastIndex(enemy.Slots, s => s != null && s.Ships > 0);
            BattleSlot hit = enemy.Slots[primary];
            (int before, long shieldsBefore, long integrityBefore) = (hit.Ships, hit.ShieldsLeft, hit.IntegrityLeft);
            Hit(hit, damage, out long shieldDamage, out long integrityDamage);
            slot.Kills += before - hit.Ships;
            // The slot's shields and integrity before the hit and at their most, for its bars.
            JObject SlotDamage(long shields, long integrity, JToken earlier) => new JObject
            {
                ["integrity_damage"] = integrity, ["shield_damage"] = shields, ["remaining_ships"] = hit.Ships,
                ["max_capacity"] = hit.StartShips, ["integrity_health"] = hit.Integrity,
                ["ds_is"] = earlier?["ds_is"] ?? shieldsBefore, ["ds_ii"] = earlier?["ds_ii"] ?? integrityBefore,
                ["ds_ms"] = Math.Max(1, hit.StartShips * hit.Shields), ["ds_mi"] = hit.StartShips * hit.Integrity,
            };
            JToken earlier = hitSlots[primary.ToString()];
            hitSlots[primary.ToString()] = SlotDamage(shieldDamage + ((long?)earlier?["shield_damage"] ?? 0), integrityDamage + ((long?)earlier?["integrity_damage"] ?? 0), earlier);
            update["slot_" + i] = new JObject
            {
                ["attacking_slot"] = i, ["attacking_ship_design_id"] = slot.Design, ["weapon_type"] = slot.WeaponType,
                ["attacking_ship_dark_matter_remaining"] = darkMatter, ["attacking_ship_max_dark_matter"] = Math.Max(1, fleet.MaxDarkMatter), ["ship_dark_matter_consumed"] = used,
                ["defending_ship_dark_matter_remaining"] = enemy.DarkMatter, ["defending_ship_max_dark_matter"] = Math.Max(1, enemy.MaxDarkMatter), ["defending_ship_dark_matter_consumed"] = 0,
                ["total_damage"] = damage, ["shields_damage_dealt"] = shieldDamage, ["integrity_damage_dealt"] = integrityDamage,
                ["shield_carry"] = 0, ["damage_multiplier"] = 100, ["attacking_fleet_minimum_damage"] = 1, ["attacking_fleet_maximum_damage"] = 1,
                ["reflected_shield_damage"] = 0, ["reflected_integrity_damage"] = 0, ["primary_defending_slot"] = primary, ["projection_ratio"] = 0,
                ["attacking_ability"] = 0, ["defending_ability"] = 0, ["attacking_double_attack"] = 0, ["defending_double_attack"] = 0,
                ["defending_slots"] = new JObject { [primary.ToString()] = SlotDamage(shieldDamage, integrityDamage, null) },
                // The attacking slot's weapons (all hit) and the primary slot's defenses, each times its ships.
                ["weapons"] = new JObject(slot.Weapons.Properties().Select(w => new JProperty(w.Name,
                    new JObject { ["weapon"] = w.Name, ["now"] = (int)w.Value["number_of_additions"] * slot.Ships, ["hp"] = 100 }))),
                ["defenses"] = new JObject(hit.Defenses.Properties().Select(d => new JProperty(d.Name,
                    new JObject { ["defense"] = d.Name, ["nod"] = (int)d.Value["number_of_additions"] * before }))),
            };
        }
        update["defending_fleet"] = new JObject { ["id"] = enemy.Id, ["defending_slots"] = hitSlots };
        update["defending_direction"] = enemy.Direction;
        update["defending_fleet_alive"] = enemy.Ships > 0 ? 1 : 0;
        return update;
    }

    /// <summary>Damage takes the slot's shields first, then its integrity; a ship is lost for each whole ship's integrity gone.</summary>
    static void Hit(BattleSlot slot, long damage, out long shieldDamage, out long integrityDamage)
    {
        shieldDamage = Math.Min(damage, slot.ShieldsLeft);
        integrityDamage = Math.Min(damage - shieldDamage, slot.IntegrityLeft);
        slot.ShieldsLeft -= shieldDamage;
        slot.IntegrityLeft -= integrityDamage;
        slot.Ships = (int)((slot.IntegrityLeft + slot.Integrity - 1) / slot.Integrity);
        slot.ShieldsLeft = Math.Min(slot.ShieldsLeft, slot.Ships * slot.Shields);
    }

    /// <summary>A message of the stream: the fleets and defences as they stand, with these updates.</summary>
    JObject BattleMessage(Battle battle, JObject updates)
    {
        JObject Side(bool attackers) => new JObject(battle.Fleets.Where(f => f.Attacker == attackers && f.Ships > 0).Select(f => new JProperty(f.Id, new JObject
        {
            ["position"] = new JArray(f.X, f.Y), ["user_name"] = f.UserName, ["alliance_name"] = f.AllianceName,
            ["direction"] = f.Direction, ["attacking_position"] = f.Direction, ["moves"] = new JArray(),
            ["fleet_name"] = f.Name, ["captain"] = f.Captain, ["highest_tier_ship_type"] = f.Manned.First().ShipType, ["total_number_of_ships"] = f.Ships,
            ["current_dark_matter"] = f.DarkMatter, ["max_dark_matter"] = f.MaxDarkMatter,
            ["preferred_weapon_range"] = f.PreferredWeaponRange, ["fleet_to_target"] = f.FleetToTarget,
            ["fleet_slots"] = new JObject(Enumerable.Range(0, 9).Where(i => f.Slots[i]?.Ships > 0).Select(i => new JProperty("design_id_slot_" + i,
                new JArray(f.Slots[i].Design, f.Slots[i].Ships, f.Slots[i].ShipType, f.Slots[i].StartShips)))),
        })));
        return new JObject
        {
            ["update_number"] = battle.Update, ["updates"] = updates, ["is_mission"] = battle.IsMission ? 1 : 0, ["round_number"] = battle.Round,
            ["attackers"] = Side(true), ["defenders"] = Side(false),
            ["port_defenses"] = new JObject(battle.Defences.Where(d => d.Health > 0).Select(d => new JProperty(d.Id, new JObject
            {
                ["port_defense_id"] = int.Parse(d.Id), ["current_capacity"] = d.Health, ["max_capacity"] = d.MaxHealth,
                ["position"] = new JArray(d.X, d.Y), ["building_level"] = d.Level,
            }))),
        };
    }

    void SendBattle(Battle battle, JObject message)
    {
        foreach (Account player in battle.Players.Concat(battle.Watchers).Distinct())
            Push(player, message, battleStream: true);
    }

    /// <summary>
    /// With winners ("attackers"/"defenders"), the last message holds end_of_battle (totals and each
    /// player's kills by design) and the winning players gain experience; in any case the players'
    /// fleets go home with the ships they have left, no longer in use.
    /// </summary>
    void EndBattle(Battle battle, string winners)
    {
        if (battle.Over)
            return;
        battle.Over = true;
        m_battles.Remove(battle);
        if (winners != null)
        {
            int Lost(bool attackers) => battle.Fleets.Where(f => f.Attacker == attackers).SelectMany(f => f.Slots).Sum(s => s == null ? 0 : s.StartShips - s.Ships);
            int Total(bool attackers) => battle.Fleets.Where(f => f.Attacker == attackers).SelectMany(f => f.Slots).Sum(s => s?.StartShips ?? 0);
            var stats = new JObject();
            foreach (BattleFleet fleet in battle.Fleets)
                foreach (BattleSlot slot in fleet.Slots.Where(s => s != null))
                {
                    JObject byUser = (JObject)(stats[slot.Design] ??= new JObject());
                    int kills = slot.Kills + ((int?)byUser[fleet.UserName]?[3] ?? 0);
                    byUser[fleet.UserName] = new JArray(slot.ShipType, fleet.UserName, fleet.AllianceName, kills);
                }
            var end = new JObject
            {
                ["winners"] = winners, ["attackers_total_ships_lost"] = Lost(true), ["total_attackers"] = Total(true),
                ["defenders_total_ships_lost"] = Lost(false), ["total_defenders"] = Total(false), ["battle_stats"] = stats,
            };
            battle.Update++;
            SendBattle(battle, BattleMessage(battle, new JObject { ["0"] = new JObject { ["end_of_battle"] = end } }));
            foreach (Account winner in battle.Fleets.Where(f => f.Attacker == (winners == "attackers")).Select(f => f.Owner)
                .Append(winners == "defenders" ? battle.Planet : null).Where(a => a != null).Distinct())
                GainExperience(winner, (long)BattleRules["winner_experience"]);
        }
        foreach (BattleFleet fleet in battle.Fleets.Where(f => f.Owner != null))
            ReturnFleet(fleet);
    }

    /// <summary>A level for each level_experience; crossing one pushes the new level (async update 100).</summary>
    void GainExperience(Account me, long experience)
    {
        long total = (long)me.Profile["experience"] + experience;
        me.Profile["experience"] = total;
        int level = 1 + (int)(total / (long)BattleRules["level_experience"]);
        if (level <= (int)me.Profile["level"])
            return;
        me.Profile["level"] = level;
        Push(me, new JObject { ["async_update_type"] = AsyncUserInformation, ["new_level"] = level });
    }

    /// <summary>The fleet keeps the ships it has left and its dark matter and is free again; one with no ships left is gone, its captain free.</summary>
    void ReturnFleet(BattleFleet fleet)
    {
        JObject record = Fleet(fleet.Owner, fleet.Name);
        if (fleet.Ships == 0)
        {
            Captains(fleet.Owner)[(string)record["captain"]]["in_use"] = 0;
            record.Parent.Remove();
            PushFleetChanges(fleet.Owner, destroy: new[] { fleet.Name });
            return;
        }
        for (int i = 0; i < 9; i++)
            if (fleet.Slots[i] != null)
                record["slots"][i][1] = fleet.Slots[i].Ships;
        (record["dark_matter"], record["in_use"]) = (fleet.DarkMatter, 0);
        PushFleetChanges(fleet.Owner, edit: new[] { fleet.Name }, enable: new[] { fleet.Name });
    }
}
