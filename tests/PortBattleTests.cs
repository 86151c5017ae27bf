using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

// Port battles (issue 15): a mission battle started from the port panel and watched on the battle
// view. Mission 1 sends two Pirate Raiders (each 100 attack, range 4) from cell (14, 14) against fleet
// Alpha (two Starters in each of slots 0 and 1, range 5) from cell (5, 5); a round every 4 seconds:
// round 1 both close in, rounds 2-4 they fire; Alpha loses a Starter and destroys both Raiders.
public class PortBattleTests
{
    public PortBattleTests() => Game.StartServer();

    /// <summary>
    /// A new player (four built Starters) with fleet Alpha, signed in on the player, sends Alpha on
    /// mission 1 from the port panel and runs these commands; the client stays signed in for the
    /// test's checks.
    /// </summary>
    static (string shown, Client client, string name) Mission(string commands)
    {
        var (email, name) = Game.NewUser();
        var client = Client.SignUp(email, name);
        string slots = JsonConvert.SerializeObject(Enumerable.Range(0, 9).Select(i => i < 2 ? new[] { "Starter", "2" } : new[] { "None", "0" }));
        client.Send("create_fleet", ("fleet", JsonConvert.SerializeObject(new { fleet_name = "Alpha", captain = "1", preferred_weapon_range = "1", fleet_to_target = "2", slots })));
        client.Send("add/set_dark_matter", ("fleet_name", "Alpha"), ("dark_matter", "40"));
        string shown = Game.Play(Game.SignIn(email) + @"frames 10
            call PortLogic.OnPortClick
            call PortLogic.OnMissionsButtonClick
            call PortOptionFleetLogic#1.OnFleetPanelClick
            call PortLogic.m_regularMissionPanels[0].OnMissionClick
            call PortLogic.OnFightClick
            " + commands);
        Assert.DoesNotContain("\nException: ", shown);
        return (shown, client, name);
    }

    /// <summary>The battle view every half second, this many times.</summary>
    static string Watch(int times) => string.Concat(Enumerable.Repeat("frames 25\nshow PortBattleGridLogic\n", times));

    static string[] Views(string shown) => ("\n" + shown).Split("\nPortBattleGridLogic\n").Skip(1).ToArray();

    const string Marker = "PortBattleGridLogic/m_parent/m_tile(Clone): [color RGBA(1.000, 0.000, 0.000, 1.000)]";

    [Fact]
    public void AWatchedBattlePlaysItsRoundsToTheLastStack()
    {
        var (shown, _, _) = Mission(Watch(30) + "frames 600\nshow PortBattleGridLogic\n");
        string[] views = Views(shown);
        // Round 0: the fleets at their cells, Alpha at (5, 5).
        Assert.Contains("m_parent/PortBattleFleetLogic(Clone): [position (-525.00, -525.00, 0.00)]\n", views[0]);
        Assert.Contains("m_roundNumberDigitTwo: [sprite UI/0]\n", views[0]);
        // The Raiders' route, two cells toward Alpha, seen under way and at its end cell (12, 12).
        var steps = Regex.Matches(shown, @"PortBattleFleetLogic\(Clone\): \[position \((-?\d+)\.00, \1\.00, 0\.00\)\]").Select(m => int.Parse(m.Groups[1].Value)).ToHashSet();
        Assert.Contains(-37, steps);
        Assert.Contains(steps, x => x > -37 && x < 150);
        Assert.Contains(views, v => v.Contains(Marker));
        // Alpha's attacks on the Raiders' slot 0 (facing SW: panel 2) show their damage.
        Assert.Contains(views, v => v.Contains("m_defendingFleetSlotPanels[2]/PortBattleFleetSlotStatsPanel/m_shieldsDamageText: 40\n"));
        // At the end: Alpha's slot 1 has lost a Starter (three left in all), the Raiders' stack is
        // gone with their fleet, and round 4 shows.
        string last = views[^1];
        Assert.Contains("m_attackingFleetSlotPanels[0]/FleetSlotCountText: 2\nPortBattleGridLogic/m_attackingFleetSlotPanels[0]/FirePoint\n", last);
        Assert.Contains("m_attackingFleetSlotPanels[1]/FleetSlotCountText: 1\n", last);
        Assert.Contains("m_defendingFleetSlotPanels[2]/Image: [sprite Ships/10001/SW]\nPortBattleGridLogic/m_defendingFleetSlotPanels[2]/ShieldPoint\n", last);
        Assert.Contains("m_backgroundImage/m_stackDestroyedExplosion(Clone)", last);
        Assert.Single(Regex.Matches(last, @"m_parent/PortBattleFleetLogic\(Clone\)[:\n]"));
        Assert.Contains("m_parent/PortBattleFleetLogic(Clone)/m_fleetShipCountText: 3\n", last);
        Assert.Contains("m_roundNumberDigitTwo: [sprite UI/4]\n", last);
    }

    [Fact]
    public void TheEndOfBattleShowsTotalsKillsAndTheFleetsLeftAtTheBase()
    {
        var (shown, client, name) = Mission("frames 1150\nshow PortBattleGridLogic\ncall PortBattleGridLogic.CloseEndOfBattlePanel\nframes 5\nshow GridPanelLogic\n");
        string end = Views(shown)[0];
        Assert.Contains("PortBattleGridLogic/m_endOfBattlePanel\n", end);
        Assert.Contains("PortBattleGridLogic/m_attackersTotalLost: 1\nPortBattleGridLogic/m_attackersTotalShips: 4\nPortBattleGridLogic/m_defendersTotalLost: 2\nPortBattleGridLogic/m_defendersTotalShips: 2\n", end);
        string[] rows = end.Split("m_endOfBattleStatsPanelPrefab(Clone)\n").Skip(1).ToArray();
        Assert.Equal(2, rows.Length);
        // Most kills first: the design name, user, alliance and kills of each player with kills.
        foreach (string expected in new[] { "ShipImage: [sprite Ships/10000/SE]", "UserNameText: " + name, "ShipDesignNameText: Starter", "ShipsKilledText: Ships Killed: 2" })
            Assert.Contains(expected + "\n", rows[0]);
        foreach (string expected in new[] { "UserNameText: Pirates", "AllianceNameText: Red Claw", "ShipDesignNameText: Pirate Raider", "ShipsKilledText: Ships Killed: 1" })
            Assert.Contains(expected + "\n", rows[1]);
        // Back on the base, Alpha is free again with the ships it has left.
        Assert.Contains("GridPanelLogic/m_parent/PortBaseFleetLogic(Clone)/m_fleetShipCountText: 3\n", shown);
        Assert.Contains("\"in_use\":0", client.Send("get/fleets"));
    }

    [Fact]
    public void StoppingAMissionClosesTheViewAndTheBattle()
    {
        var (shown, client, _) = Mission("frames 20\nshow PortBattleGridLogic\ncall PortBattleGridLogic.OnStopBattleClick\nframes 10\nshow PortBattlePanelLogic\nshow GridPanelLogic\n");
        Assert.Contains("PortBattleGridLogic/m_stopMissionButton\n", Views(shown)[0]);
        Assert.Contains("PortBattlePanelLogic (inactive)\n", shown);
        Assert.Contains("GridPanelLogic/m_parent/PortBaseFleetLogic(Clone)/m_fleetShipCountText: 4\n", shown);
        Assert.Equal("0", client.Send("get/is_in_port_battle"));
        Assert.Contains("\"in_use\":0", client.Send("get/fleets"));
    }

    [Fact]
    public void HoveringAFleetOrAWeaponPanelTogglesItsStatsPanel()
    {
        const string Weapon = "PortBattleInfoPanel.m_attackingFleetWeaponPrefabs[0]";
        var (shown, _, _) = Mission($@"frames 20
            call PortBattleFleetLogic#1.OnFleetEnter
            call {Weapon}.OnPanelPointerEnter
            show PortBattleFleetLogic#1
            show PortBattleInfoPanel
            call PortBattleFleetLogic#1.OnFleetLeave
            call {Weapon}.OnPanelPointerLeave
            show PortBattleFleetLogic#1
            show PortBattleInfoPanel
            ");
        string[] hovered = shown.Split("PortBattleFleetLogic(Clone): [position (-525.00, -525.00, 0.00)]\n").Skip(1).ToArray();
        Assert.Contains("PortBattleFleetLogic(Clone)/m_fleetStatsPanel\n", hovered[0]);
        Assert.Contains("PortBattleInfoPanel/m_attackingFleetWeaponPrefabs[0]/m_hitRatePanel\n", hovered[0]);
        Assert.DoesNotContain("m_fleetStatsPanel", hovered[1]);
        Assert.DoesNotContain("m_hitRatePanel", hovered[1]);
    }

    [Fact]
    public void HoveringAFleetShowsItsOwnValuesAndTheWeaponPanelItsSlotsWeapons()
    {
        var (shown, _, name) = Mission("frames 20\ncall PortBattleFleetLogic#1.OnFleetEnter\nshow PortBattleFleetLogic#1\nframes 800\nshow PortBattleInfoPanel\n");
        foreach (string expected in new[] { "m_fleetCaptainImage: [sprite Captains/Face/1]", "m_fleetDesignNameText: Alpha", "m_fleetUserNameText: " + name,
            "m_fleetAllianceNameText", "m_fleetDarkMatterText: 40", "m_preferredFleetRangeText: Max Range", "m_fleetToTargetText: Max Attack" })
            Assert.Contains("PortBattleFleetLogic(Clone)/" + expected + "\n", shown);
        // Alpha's Starters each carry one weapon 200000, all of which hit.
        Assert.Contains("PortBattleInfoPanel/m_attackingFleetWeaponPrefabs[0]/m_weaponImage: [sprite Weapons/200000]\nPortBattleInfoPanel/m_attackingFleetWeaponPrefabs[0]/m_weaponCountText: 2\n", shown);
        Assert.Contains("PortBattleInfoPanel/m_attackingFleetWeaponPrefabs[0]/m_weaponHitRateText: 100%\n", shown);
    }

    [Fact]
    public void AHitSlotsShieldBarDropsWithinItsRange()
    {
        var (shown, _, _) = Mission(Watch(30));
        var fills = Regex.Matches(shown, @"m_defendingFleetSlotPanels\[2\]/PortBattleFleetSlotStatsPanel/m_(shields|integrity)RemainingImage(: \[fill (\S+)\])?\n")
            .Select(m => m.Groups[3].Success ? float.Parse(m.Groups[3].Value) : 1).ToList();
        Assert.All(fills, fill => Assert.InRange(fill, 0, 1));
        Assert.Contains(fills, fill => fill < 1);
    }

    /// <summary>From the galaxy, sends the player's first fleet to that player's planet and enters its battle.</summary>
    static string SendFleetsAndEnter(int id) => $@"
            call ButtonsLogic.OnGalaxyClick
            call PlanetPrefab#{id}.OnPlanetClick
            call PlanetPrefab#{id}.OnSendFleetsButtonClick
            call PortOptionFleetLogic#2.OnFleetPanelClick
            call GalaxyPanelLogic.OnSendFleetsClick
            call PlanetPrefab#{id}.OnEnterPlanetClick
        ";

    /// <summary>
    /// The player's four Starters attack a second player's base, where fleet Near (one Starter, the
    /// first at home and the closer) and Far (one Starter) are at home: Near is destroyed first.
    /// </summary>
    [Fact]
    public void ABaseWithTwoFleetsAtHomeIsFoughtToTheEndPanel()
    {
        var (defender, id) = GalaxyTests.Defender();
        Assert.Equal("1", defender.Send("create_fleet", ("fleet", FleetTests.Fleet("Far", "1", 1))));
        Assert.Equal("1", defender.Send("create_fleet", ("fleet", FleetTests.Fleet("Near", "2", 1))));
        // An edited fleet goes last at home.
        Assert.Equal("1", defender.Send("edit_fleet", ("fleet_name", "Far"), ("fleet", FleetTests.Fleet("Far", "1", 1))));
        var (email, name) = Game.NewUser();
        using var client = Client.SignUp(email, name);
        client.Send("create_fleet", ("fleet", FleetTests.Fleet("Alpha", "1", 2, 2)));
        string shown = Game.Play(Game.SignIn(email) + "frames 10\n" + SendFleetsAndEnter(id) + @"
            frames 1800
            show PortBattleGridLogic
            call PortBattleGridLogic.CloseEndOfBattlePanel
            frames 5
            show GridPanelLogic
            ");
        Assert.Contains("PortBattleGridLogic/m_endOfBattlePanel\n", shown);
        Assert.Contains("PortBattleGridLogic/m_attackersTotalLost: 0\nPortBattleGridLogic/m_attackersTotalShips: 4\nPortBattleGridLogic/m_defendersTotalLost: 2\nPortBattleGridLogic/m_defendersTotalShips: 2\n", shown);
        Assert.Contains("GridPanelLogic/m_parent/PortBaseFleetLogic(Clone)/m_fleetShipCountText: 4\n", shown);
        Assert.Equal("{}", defender.Send("get/fleets"));
        defender.Dispose();
    }

    /// <summary>
    /// In one session: mission 1 to its end panel, left open, then fleets sent to a second player's
    /// base (fleet Home) and its battle entered from the galaxy, played to its own end panel, then
    /// the coliseum against a third player (fleet Rival). Fleet ids start at 1 in every battle.
    /// </summary>
    [Fact]
    public void EachBattleOpensOnAClearGridWithoutTheLastEndPanelOrStopButton()
    {
        var (defender, id) = GalaxyTests.Defender();
        Assert.Equal("1", defender.Send("create_fleet", ("fleet", FleetTests.Fleet("Home", "1", 1))));
        using var rival = Client.SignUp(out _);
        Assert.Equal("1", rival.Send("create_fleet", ("fleet", FleetTests.Fleet("Rival", "1", 4))));
        rival.Send("enter_coliseum", ("fleets", "Rival;"));
        // The client checks for its coliseum battle at second 0 of each minute: the run enters the
        // queue at about second 50.
        var now = DateTime.Now;
        var start = now.Date.AddMinutes(Math.Floor(now.TimeOfDay.TotalMinutes)).AddSeconds(58);
        Thread.Sleep(start > now ? start - now : start.AddMinutes(1) - now);
        var (shown, client, _) = Mission(@"frames 1200
            " + SendFleetsAndEnter(id) + @"
            frames 50
            show PortBattlePanelLogic
            frames 1000
            show PortBattleGridLogic
            call PortBattleGridLogic.CloseEndOfBattlePanel
            call PortLogic.OnPortClick
            call PortLogic.OnColiseumButtonClick
            call PortOptionFleetLogic#1.OnFleetPanelClick
            call PortLogic.OnFightClick
            " + string.Concat(Enumerable.Repeat("frames 50\nshow PortBattlePanelLogic\n", 30)));
        string[] views = shown.Split("PortBattlePanelLogic\n").Skip(1).Select(v => v.Split("\nPortBattleGridLogic\n")[0]).Where(v => v.Contains("PortBattleFleetLogic(Clone)")).ToArray();
        foreach (var (view, names) in new[] { (views[0], "Alpha Home"), (views[1], "Alpha Rival") })
        {
            Assert.Equal(names, string.Join(" ", Regex.Matches(view, @"PortBattleFleetLogic\(Clone\)/m_fleetDesignNameText: (\w+)\n").Select(m => m.Groups[1].Value).Order()));
            Assert.DoesNotContain("m_endOfBattlePanel", view);
            Assert.DoesNotContain("m_stopMissionButton", view);
        }
        string end = Views(shown)[0].Split("\nPortBattlePanelLogic\n")[0];
        Assert.Contains("PortBattleGridLogic/m_endOfBattlePanel\n", end);
        Assert.Contains("PortBattleGridLogic/m_attackersTotalLost: 0\nPortBattleGridLogic/m_attackersTotalShips: 3\nPortBattleGridLogic/m_defendersTotalLost: 1\nPortBattleGridLogic/m_defendersTotalShips: 1\n", end);
        defender.Dispose();
        client.Dispose();
    }

    [Fact]
    public void ArrowKeysPanTheBattleGrid()
    {
        var (shown, _, _) = Mission("frames 5\nkey RightArrow\nkey UpArrow\nkey UpArrow\nshow PortBattleGridLogic\n");
        Assert.Contains("PortBattleGridLogic/m_gridPanel: [position (-10.00, -20.00, 0.00)]\n", shown);
    }

    [Fact]
    public void AWonBattleThatCrossesALevelShowsTheNewLevel()
    {
        var (shown, client, _) = Mission("show UserInformationLogic\nframes 1100\nshow UserInformationLogic\n");
        string[] headers = ("\n" + shown).Split("\nUserInformationLogic\n").Skip(1).ToArray();
        Assert.Contains("UserInformationLogic/m_level: 1\n", headers[0]);
        Assert.Contains("UserInformationLogic/m_level: 2\n", headers[1]);
        Assert.Equal("2", client.Send("get/user_level"));
    }

    /// <summary>The target marker used to recurse without end whenever the fleets stood a cell or more apart.</summary>
    [Fact]
    public void TheMarkerAppearsAtTheAttackerWithTheFleetsFarApart()
    {
        var (shown, _, _) = Mission(Watch(20));
        string aimed = Views(shown).First(v => v.Contains(Marker));
        // Alpha at (8, 8) and the Raiders at (12, 12), four cells apart, each on its cell (the
        // view catches up with Alpha's route, which used to leave it off its cell at -300).
        Assert.Contains("m_parent/m_tile(Clone): [position (-337.00, -337.00, -200.00)]\n", aimed);
        Assert.Contains("m_parent/PortBattleFleetLogic(Clone): [position (-37.00, -37.00, 0.00)]\n", aimed);
    }
}
