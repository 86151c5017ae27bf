/*
 * Checks the port base's fleets and the fleet designer against what the server stores. Base signs
 * up a new player through a protocol Client, lets the test create fleets or change other state
 * over that connection, and then signs the same player into a scripted game session. It returns
 * both the printed output and the still-open client, which each test queries afterwards and then
 * disposes. Fleet builds the JSON request for creating or editing a fleet, and PutShips scripts
 * dragging Starters into a designer slot. Lines and string splits narrow the output down to one
 * printed object before it is searched.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// Fleets on the port base and the fleet designer (issue 13). A new player has four built Starters
// (each stores 10 dark matter), 500 dark matter, Alpha Legionnaire (captain 1, face 1, rank 2, level
// 3) and Gamma Engineer (captain 2, face 3, rank 1, level 1).
public class FleetTests
{
    /// <summary>
    /// xUnit creates an instance for each test, so the server is started before every test.
    /// </summary>
    public FleetTests() => Game.StartServer();

    /// <summary>
    /// The fleet designer canvas is opened with the same toggle each time it is needed.
    /// </summary>
    const string OpenDesigner = "call ShipsButtonLogic.ToggleFleetDesignerCanvas\n";

    /// <summary>The fleet designer's create or edit request: Starters by slot, range Max, target Max Attack.</summary>
    internal static string Fleet(string name, string captain, params int[] starters) => JsonConvert.SerializeObject(new Dictionary<string, string>
    {
        ["fleet_name"] = name, ["captain"] = captain, ["preferred_weapon_range"] = "1", ["fleet_to_target"] = "2",
        ["slots"] = JsonConvert.SerializeObject(Enumerable.Range(0, 9).Select(i => i < starters.Length ? new[] { "Starter", starters[i].ToString() } : new[] { "None", "0" })),
    });

    /// <summary>
    /// A new player signed up over the protocol and prepared by the test (its fleets made as the
    /// designer makes them), then signed in on the player for these commands; the client stays
    /// signed in for the test's checks.
    /// </summary>
    internal static (string shown, Client client) Base(Action<Client> prepare, string commands)
    {
        var (email, name) = Game.NewUser();
        // The client is signed up before the game session so that the prepare step runs before the
        // game first loads the player's data.
        var client = Client.SignUp(email, name);
        prepare(client);
        // The game signs in with the same email and waits 10 frames so the base can load before
        // the commands run.
        string shown = Game.Play(Game.SignIn(email) + "frames 10\n" + commands);
        // The output is checked for the word Exception right away, so a failing command stops the
        // test before any of its own assertions run.
        Assert.DoesNotContain("Exception", shown);
        return (shown, client);
    }

    /// <summary>
    /// Alpha has captain 2 (Gamma Engineer) and Starters 3 and 1 in its first two slots, so it uses
    /// all four of the player's ships. The Equal asserts that create_fleet replies "1".
    /// </summary>
    static (string shown, Client client) WithAlpha(string commands) => Base(c => Assert.Equal("1", c.Send("create_fleet", ("fleet", Fleet("Alpha", "2", 3, 1)))), commands);

    /// <summary>The lines `show` printed for one object, by its path.</summary>
    static string[] Lines(string shown, string path) => shown.Split('\n').Where(l => l.StartsWith(path + ":") || l.StartsWith(path + "/")).ToArray();

    [Fact]
    public void FleetsStandAtTheirCellsWithNameOwnerShipsCaptainAndDarkMatter()
    {
        var (shown, client) = Base(c =>
        {
            // Alpha has captain 1 and Starters 2 and 1, giving 3 ships. Beta has captain 2 and a
            // single Starter in its third slot.
            c.Send("create_fleet", ("fleet", Fleet("Alpha", "1", 2, 1)));
            c.Send("create_fleet", ("fleet", Fleet("Beta", "2", 0, 0, 1)));
            c.Send("add/set_dark_matter", ("fleet_name", "Alpha"), ("dark_matter", "25"));
        }, "show PortBaseFleetLogic#1\nshow PortBaseFleetLogic#2\n");
        // The first part, before any fleet, is skipped, so fleets[0] and fleets[1] are the first
        // and second fleet printed.
        string[] fleets = shown.Split("PortBaseFleetLogic(Clone): ").Skip(1).ToArray();
        // Cells (0, 1) and (2, 1) of the 24 by 24 grid of 75.
        Assert.StartsWith("[position (-937.00, -862.00, 0.00)]\n", fleets[0]);
        // 150 units separate the two fleets, which is two cells of 75 along x.
        Assert.StartsWith("[position (-787.00, -862.00, 0.00)]\n", fleets[1]);
        // Only the first letter of the owner's name is checked. The sprite SE is the direction a
        // fleet faces when created.
        foreach (string expected in new[] { "m_fleetDesignNameText: Alpha", "m_fleetUserNameText: u", "m_fleetShipCountText: 3", "m_fleetCaptainImage: [sprite Captains/Face/1]",
            "m_fleetCaptainRankText: 2", "m_fleetCaptainLevelText: 3", "m_fleetDarkMatterText: 25", "m_fleetShipTypeImage: [sprite Ships/10000/SE]", "m_preferredFleetRangeText: Max Range", "m_fleetToTargetText: Max Attack" })
            Assert.Contains("PortBaseFleetLogic(Clone)/" + expected, fleets[0]);
        Assert.Contains("m_fleetDesignNameText: Beta\n", fleets[1]);
        Assert.Contains("m_fleetShipCountText: 1\n", fleets[1]);
        Assert.Contains("m_fleetCaptainImage: [sprite Captains/Face/3]\n", fleets[1]);
        Assert.Contains("m_fleetDarkMatterText: 0\n", fleets[1]);
        client.Dispose();
    }

    [Fact]
    public void DarkMatterIsKeptWithinWhatTheFleetHoldsAndCancelRestoresTheFleetsValue()
    {
        // 75 typed is cut to the 40 that Alpha's four Starters hold (4 × 10). Then 30 is typed and
        // added. Finally, 12 is typed and cancelled.
        var (shown, client) = WithAlpha(@"
            call PortBaseFleetLogic#1.OnFleetAddDarkMatterOpen
            set PortBaseFleetLogic#1.m_fleetDarkMatterInputField 75
            call PortBaseFleetLogic#1.SetFleetDarkMatter
            show PortBaseFleetLogic#1
            set PortBaseFleetLogic#1.m_fleetDarkMatterInputField 30
            call PortBaseFleetLogic#1.SetFleetDarkMatter
            call PortBaseFleetLogic#1.OnFleetAddDarkMatterClick
            show PortBaseFleetLogic#1
            show ResourcesLogic
            call PortBaseFleetLogic#1.OnFleetAddDarkMatterOpen
            set PortBaseFleetLogic#1.m_fleetDarkMatterInputField 12
            call PortBaseFleetLogic#1.OnFleetDarkMatterCancel
            show PortBaseFleetLogic#1
            ");
        // views[0] is after the cut, views[1] after adding 30, and views[2] after the cancel.
        string[] views = shown.Split("PortBaseFleetLogic(Clone): ").Skip(1).ToArray();
        // Four Starters hold 40.
        Assert.Contains("m_fleetDarkMatterInputField: 40\n", views[0]);
        Assert.Contains("m_fleetDarkMatterText: 30\n", views[1]);
        // Moving 30 into the fleet leaves the player 500 − 30 = 470.
        Assert.Contains("ResourcesLogic/m_darkMatterText: 470\n", shown);
        // After the cancel, the dark matter panel is printed as inactive, so its plain line with
        // no value is absent.
        Assert.DoesNotContain("m_fleetDarkMatterPanel\n", views[2]);
        Assert.Contains("m_fleetDarkMatterInputField: 30\n", views[2]);
        Assert.Equal(30, (int)JObject.Parse(client.Send("get/fleets"))["Alpha"]["current_dark_matter"]);
        client.Dispose();
    }

    [Fact]
    public void DarkMatterIsLoweredWithNoneFreeAndRaisedAgain()
    {
        // Set opens the panel, types the amount, applies it, confirms it, and prints the
        // resources.
        static string Set(int darkMatter) => $"call PortBaseFleetLogic#1.OnFleetAddDarkMatterOpen\nset PortBaseFleetLogic#1.m_fleetDarkMatterInputField {darkMatter}\n"
            + "call PortBaseFleetLogic#1.SetFleetDarkMatter\ncall PortBaseFleetLogic#1.OnFleetAddDarkMatterClick\nshow ResourcesLogic\n";
        // 30 in Alpha, the other 470 spent on four upgrades.
        var (shown, client) = Base(c =>
        {
            c.Send("create_fleet", ("fleet", Fleet("Alpha", "2", 3, 1)));
            c.Send("add/set_dark_matter", ("fleet_name", "Alpha"), ("dark_matter", "30"));
            foreach (string building in new[] { "1", "5", "6", "8" })
                c.Send("upgrade_building", ("building_id", building));
        }, Set(20) + Set(30) + "show PortBaseFleetLogic#1\n");
        // Lowering Alpha from 30 to 20 frees 10 for the player, even though the player had none.
        // Raising it back to 30 takes those 10 again, leaving 0.
        Assert.Equal(new[] { "10", "0" }, Regex.Matches(shown, "ResourcesLogic/m_darkMatterText: (.*)").Select(m => m.Groups[1].Value));
        Assert.Contains("m_fleetDarkMatterText: 30\n", shown);
        Assert.Equal(30, (int)JObject.Parse(client.Send("get/fleets"))["Alpha"]["current_dark_matter"]);
        client.Dispose();
    }

    [Fact]
    public void TurningShowsTheNextDirectionAndIsKept()
    {
        // Two turns from the starting SE facing end on NW, and the server keeps the same direction
        // for the fleet.
        var (shown, client) = WithAlpha("call PortBaseFleetLogic#1.OnFleetTurnClick\ncall PortBaseFleetLogic#1.OnFleetTurnClick\nshow PortBaseFleetLogic#1\n");
        Assert.Contains("m_fleetShipTypeImage: [sprite Ships/10000/NW]\n", shown);
        Assert.Contains("\"direction\":\"NW\"", client.Send("get/fleets"));
        client.Dispose();
    }

    [Fact]
    public void MovingThroughTheMovePanelPlacesTheFleetAndReopeningItKeepsThePlace()
    {
        // Each opening of the move panel prints it, so the first print shows the fleet's current
        // place.
        const string open = "call PortBaseFleetLogic#1.OnFleetMoveClick\nshow MoveFleetPanelLogic\n";
        // After 4, 7 is confirmed the panel closes. When it is reopened and confirmed with no
        // change, the fleet should stay in the same place.
        var (shown, client) = WithAlpha(open + @"
            set MoveFleetPanelLogic.m_xCoordinatesInputField 4
            set MoveFleetPanelLogic.m_yCoordinatesInputField 7
            call MoveFleetPanelLogic.MovePanelCoordinatesChange
            call MoveFleetPanelLogic.MovePanelConfirmClick
            show MoveFleetPanelLogic
            " + open + "call MoveFleetPanelLogic.MovePanelConfirmClick\nshow PortBaseFleetLogic#1\n");
        // Cell (0, 1) is 12 and 11 left of and below the centre; the new place is cell (16, 19), placed as on loading.
        Assert.Contains("MoveFleetPanelLogic/m_xCoordinatesInputField: -12\nMoveFleetPanelLogic/m_yCoordinatesInputField: -11\n", shown);
        Assert.Contains("MoveFleetPanelLogic (inactive)", shown);
        // The last printed panel must hold the place confirmed before, not the starting one.
        Assert.Contains("MoveFleetPanelLogic/m_xCoordinatesInputField: 4\nMoveFleetPanelLogic/m_yCoordinatesInputField: 7\n", shown.Substring(shown.LastIndexOf("MoveFleetPanelLogic\n")));
        // Cell (16, 19) measured from the cell (0, 1) position: x = −937 + 16 × 75 = 263, y = −862
        // + 18 × 75 = 488.
        Assert.Contains("PortBaseFleetLogic(Clone): [position (263.00, 488.00, 0.00)]\n", shown);
        // The offset is 12 on both axes, as cell (0, 1) maps to −12, −11, so 4, 7 is stored as
        // cell 16, 19.
        Assert.Contains("\"coordinates\":{\"x\":16,\"y\":19}", client.Send("get/fleets"));
        client.Dispose();
    }

    [Fact]
    public void DismissedFleetLeavesTheBaseAndItsShipsAndCaptainReturn()
    {
        // One frame is waited after dismissing so the fleet object can be removed before scene
        // lists what is present.
        var (shown, client) = WithAlpha("call PortBaseFleetLogic#1.OnFleetDismissClick\nframes 1\nscene\n" + OpenDesigner + "show FleetDesignerPanel\n");
        // The scene listing prints a count suffix for each object type, and no port base fleet may
        // be left.
        Assert.DoesNotContain("PortBaseFleetLogic x", shown);
        Assert.Contains("FleetDesignerPanel/m_shipsAvailablePanels[0]/ShipsAvailableText: 4\n", shown);
        // Gamma Engineer, face 3, is listed again as a free captain in the designer.
        Assert.Contains("FleetDesignerPanel/m_captainImages[1]/FleetCaptainImage: [sprite Captains/Face/3]\n", shown);
        Assert.Equal("{}", client.Send("get/fleets"));
        client.Dispose();
    }

    /// <summary>Drags the first ship design to where the mouse is and puts this many into the slot there.</summary>
    internal static string PutShips(int x, int y, int count) => $@"
        call FleetDesignerPanel.OnShipsAvailableClick 0
        mouse {x} {y}
        call FleetDesignerPanel.OnPlaceholderSlotClick
        set FleetDesignerPanel.m_shipsToAddInputField {count}
        call FleetDesignerPanel.OnShipsToAddChange
        call FleetDesignerPanel.OnShipsToAddButtonClick
        ";

    [Fact]
    public void DesignedFleetWithACaptainFromThePagesAfterTheFirstAppearsOnTheBase()
    {
        // Nine captains: pages of four, the ninth alone on the third.
        var (shown, client) = Base(c => { for (int i = 0; i < 7; i++) c.Send("draw_ensign_captain"); }, OpenDesigner + @"
            call FleetDesignerPanel.OnNextCaptainPageClick
            show FleetDesignerPanel
            call FleetDesignerPanel.OnNextCaptainPageClick
            call FleetDesignerPanel.OnCaptainClick 0
            " + PutShips(10, 5, 2) + PutShips(140, -160, 1) + @"
            set FleetDesignerPanel.m_fleetNameInputField Gamma
            call FleetDesignerPanel.OnFleetNameChange
            set FleetDesignerPanel.m_preferredWeaponRangeDropdown Max Range
            set FleetDesignerPanel.m_fleetToTargetDropdown Min Integrity
            show FleetDesignerPanel
            call FleetDesignerPanel.OnCreateFleetButtonClicked
            show PortBaseFleetLogic#1
            ");
        // views[1] is the second captain page, and views[2] is the designer just before the fleet
        // is created.
        string[] views = shown.Split("FleetDesignerPanel\n");
        Assert.Equal(4, Regex.Matches(views[1], @"m_captainImages\[\d\]/FleetCaptainImage: \[sprite Captains/Face/[12]\]").Count);
        // The face of the one captain on the third page is kept, so the new fleet can be checked
        // for that same face.
        string face = Regex.Match(views[2], @"m_captainImages\[0\]/FleetCaptainImage: (\[sprite Captains/Face/[12]\])").Groups[1].Value;
        Assert.Single(Regex.Matches(views[2], "FleetCaptainImage"));
        Assert.Matches("m_captainNameText: (Alpha Legionnaire|Beta Pioneer)\n", views[2]);
        Assert.Contains("FleetDesignerPanel/m_fleetSlotPanels[0]/FleetSlotCountText: 2\n", views[2]);
        Assert.Contains("FleetDesignerPanel/m_fleetSlotPanels[4]/FleetSlotCountText: 1\n", views[2]);
        Assert.Contains("FleetDesignerPanel/m_totalAttackText: 60\n", views[2]);
        string fleet = shown.Substring(shown.IndexOf("PortBaseFleetLogic(Clone)"));
        foreach (string expected in new[] { "m_fleetDesignNameText: Gamma", "m_fleetShipCountText: 3", "m_fleetCaptainImage: " + face, "m_preferredFleetRangeText: Max Range", "m_fleetToTargetText: Min Integrity" })
            Assert.Contains("PortBaseFleetLogic(Clone)/" + expected + "\n", fleet);
        // Captain "9", the ninth captain, is marked as in use by the new fleet.
        Assert.Equal(1, (int)JObject.Parse(client.Send("get/captains"))["9"]["in_use"]);
        client.Dispose();
    }

    [Fact]
    public void AFleetNamedAsAnotherIsRefusedAndTheDesignerKeepsIt()
    {
        // Alpha already exists with one Starter and captain 2. The designer then tries to create a
        // second fleet under the same name, using two Starters and the first captain listed.
        var (shown, client) = Base(c => c.Send("create_fleet", ("fleet", Fleet("Alpha", "2", 1))), OpenDesigner + @"
            call FleetDesignerPanel.OnCaptainClick 0
            " + PutShips(0, 0, 2) + @"
            set FleetDesignerPanel.m_fleetNameInputField Alpha
            call FleetDesignerPanel.OnFleetNameChange
            call FleetDesignerPanel.OnCreateFleetButtonClicked
            scene
            show FleetDesignerPanel
            ");
        // Only Alpha stands on the base: the scene lists exactly one port base fleet.
        Assert.Matches(@"PortBaseFleetLogic x1\b", shown);
        Assert.Contains("FleetDesignerPanel/m_fleetSlotPanels[0]/FleetSlotCountText: 2\n", shown);
        // The refused fleet took no ships, so three of the four Starters are still free.
        Assert.Equal(3, (int)JObject.Parse(client.Send("get/ships"))["Starter"]["number_of_ships"]);
        client.Dispose();
    }

    [Fact]
    public void EditedFleetIsShownAnewAndClosingTheDesignerLeavesEditMode()
    {
        // The edit loads Alpha, removes its one Starter from slot 1, changes the target, and
        // renames the fleet to Beta. The same create button saves the edit. A second edit is then
        // opened and closed without saving, and the designer is opened fresh.
        var (shown, client) = WithAlpha(@"
            call PortBaseFleetLogic#1.OnFleetEditClick
            show FleetDesignerPanel
            call FleetDesignerPanel.OnFleetSlotClick 1
            set FleetDesignerPanel.m_shipsToRemoveInputField 1
            call FleetDesignerPanel.OnShipsToRemoveChange
            call FleetDesignerPanel.OnShipsToRemoveButtonClick
            set FleetDesignerPanel.m_fleetToTargetDropdown Min Integrity
            set FleetDesignerPanel.m_fleetNameInputField Beta
            call FleetDesignerPanel.OnFleetNameChange
            call FleetDesignerPanel.OnCreateFleetButtonClicked
            frames 1
            show PortBaseFleetLogic#1
            call PortBaseFleetLogic#1.OnFleetEditClick
            call FleetDesignerPanel.OnCloseFleetDesignerClick
            " + OpenDesigner + "show FleetDesignerPanel\n");
        // views[1] is the designer as loaded for the edit, and views[2] is the designer opened
        // again after closing.
        string[] views = shown.Split("FleetDesignerPanel\n");
        Assert.Contains("FleetDesignerPanel/m_fleetNameInputField: Alpha\n", views[1]);
        Assert.Contains("FleetDesignerPanel/m_captainNameText: Gamma Engineer\n", views[1]);
        Assert.Contains("FleetDesignerPanel/m_fleetSlotPanels[1]/FleetSlotCountText: 1\n", views[1]);
        // The whole output holds a single port base fleet print, so exactly these two lines, in
        // this order, show the edited fleet: 3 ships, renamed Beta.
        Assert.Equal(new[] { "PortBaseFleetLogic(Clone)/m_fleetShipCountText: 3", "PortBaseFleetLogic(Clone)/m_fleetDesignNameText: Beta" },
            Lines(shown, "PortBaseFleetLogic(Clone)").Where(l => l.Contains("ShipCount") || l.Contains("DesignName")));
        Assert.Contains("PortBaseFleetLogic(Clone)/m_fleetToTargetText: Min Integrity\n", shown);
        // Opened again after closing: a new fleet.
        Assert.Contains("FleetDesignerPanel/m_fleetNameInputField\n", views[2]);
        Assert.Contains("FleetDesignerPanel/m_captainNameText: No Captain\n", views[2]);
        // The edited fleet keeps 3 of the 4 Starters, so 1 is available for a new fleet.
        Assert.Contains("FleetDesignerPanel/m_shipsAvailablePanels[0]/ShipsAvailableText: 1\n", views[2]);
        // Each opening draws a design's info lines anew, not on top of the last ones.
        Assert.Single(Regex.Matches(views[2], @"m_designInformationPanels\[0\]/m_designInformationPanelText\(Clone\): Starter Frigate\n"));
        client.Dispose();
    }

    [Fact]
    public void DismissingACaptainInAFleetIsRefused()
    {
        // Alpha uses captain 1. The academy's dismiss button is then clicked for the captain shown
        // in its stats panel.
        var (shown, client) = Base(c => c.Send("create_fleet", ("fleet", Fleet("Alpha", "1", 1))),
            "call NavalAcademyBuildingLogic.OnEnterNavalAcademyClick\ncall CaptainStatsLogic.DismissCaptainClick\nshow NavalAcademyLogic\n");
        // Both starting captains are still listed after the dismissal attempt.
        Assert.Equal(new[] { "Alpha Legionnaire", "Gamma Engineer" }, Regex.Matches(shown, "m_captainNameText: (.*)").Select(m => m.Groups[1].Value));
        // The server still has captain 1.
        Assert.NotNull(JObject.Parse(client.Send("get/captains"))["1"]);
        client.Dispose();
    }
}
