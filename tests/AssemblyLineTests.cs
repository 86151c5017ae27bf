/*
 * Runs the assembly-line screen through scripted game sessions and checks its printed panels.
 * Entered signs up a new player, adds any extra designs in the ship designer, and opens the
 * assembly line. Create types a ship count and submits the build. The tests then check the design
 * pages and details, the costs that follow from the count, the build rows as they are sped up,
 * cancelled or finished, and the player's resources afterwards. Several expected numbers come from
 * a Starter costing 135 ore, 35 dark matter and 5 prenium and taking 78 seconds, with a new player
 * holding 1000 ore, 500 dark matter and 100 prenium.
 */
using System.Text.RegularExpressions;
using Xunit;

// The assembly line: designs, building ships, ships in build, disabling a design (issue 11).
public class AssemblyLineTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the server is started before every test.
    /// </summary>
    public AssemblyLineTests() => Game.StartServer();

    /// <summary>A new player (one design, "Starter": frigate, railgun, deflector shield) submits these designs (the frigate alone) and enters the assembly line.</summary>
    internal static string Entered(params string[] designs)
    {
        var (email, name) = Game.NewUser();
        // Each name is set and applied before the add click, so every extra design is saved under
        // its own name. The 10 frames at the end let the assembly line load its designs.
        return Game.SignUp(email, name) + "frames 10\ncall ShipsButtonLogic.ToggleShipDesignerCanvas\n"
            + string.Concat(designs.Select(d => $"set DesignLogic.m_designNameInputField {d}\ncall DesignLogic.ChangeDesignName\ncall DesignLogic.OnAddDesignButtonClick\n"))
            + "call AssemblyLineLogic.OnEnterAssemblyLineClick\nframes 10\n";
    }

    /// <summary>Types the number of ships to build, then creates them.</summary>
    static string Create(int ships) => $"set AssemblyLinePanelLogic.m_numberOfShipsInputField {ships}\ncall AssemblyLinePanelLogic.OnNumberOfShipsChange\ncall AssemblyLinePanelLogic.OnCreateButtonClicked\n";

    [Fact]
    public void AllPushedDesignsArePagedWithTheirDetail()
    {
        // Starter plus D1 to D5 makes six designs, so with five slots per page the first page
        // holds Starter through D4 and the second page holds D5 alone. Slot 0 is then clicked on
        // the second page.
        string shown = Game.Play(Entered("D1", "D2", "D3", "D4", "D5") + @"
            show AssemblyLinePanelLogic
            call AssemblyLinePanelLogic.OnNextDesignPageClick
            call AssemblyLinePanelLogic.OnDesignButtonClicked 0
            show AssemblyLinePanelLogic
            ");
        // pages[0] is everything before the first show, pages[1] is the first page with Starter
        // selected, and pages[2] is the second page after clicking its slot 0.
        string[] pages = shown.Split("AssemblyLinePanelLogic\n");
        Assert.Contains("m_designInformationPanels[0]/m_designInformationPanelText(Clone): Starter\n", pages[1]);
        Assert.Contains("m_designInformationPanels[0]/m_designInformationPanelText(Clone): Railgun x1\n", pages[1]);
        Assert.Contains("m_designInformationPanels[4]/m_designInformationPanelText(Clone): D4\n", pages[1]);
        Assert.Contains("AssemblyLinePanelLogic/m_designButtons[4]: [sprite Ships/10000/SE]", pages[1]);
        // Opening the assembly line selects slot 0, so the Starter's detail is shown without a
        // click.
        Assert.Contains("AssemblyLinePanelLogic/m_shipDesignNameText: Starter\n", pages[1]);
        Assert.Contains("m_additionsPanel/ImageOne: [sprite Weapons/200000]\nAssemblyLinePanelLogic/m_additionsPanel/ImageOne/AdditionOneText: 1\n", pages[1]);
        Assert.Contains("m_additionsPanel/ImageTwo: [sprite Defenses/700000]\nAssemblyLinePanelLogic/m_additionsPanel/ImageTwo/AdditionTwoText: 1\n", pages[1]);
        Assert.Contains("AssemblyLinePanelLogic/m_totalAttackText: [16, 24]\n", pages[1]);
        // The Starter shows 90 shields and D5, the frigate alone, shows 50.
        Assert.Contains("AssemblyLinePanelLogic/m_totalShieldsText: 90\n", pages[1]);
        Assert.Contains("AssemblyLinePanelLogic/m_explosiveShieldReductionText: 10\n", pages[1]);
        // The second page: D5 alone, with its detail.
        Assert.Contains("m_designInformationPanels[0]/m_designInformationPanelText(Clone): D5\n", pages[2]);
        // The second page has only one design, so no button or info panel is printed beyond slot
        // 0.
        Assert.DoesNotContain("m_designButtons[1]", pages[2]);
        Assert.DoesNotContain("m_designInformationPanels[1]/", pages[2]);
        Assert.Contains("AssemblyLinePanelLogic/m_shipDesignNameText: D5\n", pages[2]);
        Assert.Contains("AssemblyLinePanelLogic/m_totalShieldsText: 50\n", pages[2]);
    }

    [Fact]
    public void AfterAPageTurnTheDetailCostsAndCreateAreTheSelectedSlotsDesign()
    {
        // Slot 0 is clicked on the first page (Starter) before the page turn. The assertions check
        // that the costs and the new build follow the design now in slot 0, which is D5.
        string shown = Game.Play(Entered("D1", "D2", "D3", "D4", "D5") + "call AssemblyLinePanelLogic.OnDesignButtonClicked 0\ncall AssemblyLinePanelLogic.OnNextDesignPageClick\n"
            + Create(2) + "show AssemblyLinePanelLogic\n");
        // D5, the frigate alone: 2 x (100 ore, 20 dark matter, 5 prenium).
        Assert.Contains("AssemblyLinePanelLogic/m_shipDesignNameText: D5\n", shown);
        Assert.Contains("AssemblyLinePanelLogic/m_oreText: 200\nAssemblyLinePanelLogic/m_darkMatterText: 40\nAssemblyLinePanelLogic/m_preniumText: 10\n", shown);
        Assert.Contains("m_shipsBeingBuiltPanel[0]/m_designNameText: D5\n", shown);
    }

    [Fact]
    public void TheRowCountsTheShipsNotYetFinished()
    {
        // This shows only the first build row, and each speed-up is a click on that row.
        string row = "show AssemblyLinePanelLogic.m_shipsBeingBuiltPanel[0]\n", speedUp = "call AssemblyLinePanelLogic.m_shipsBeingBuiltPanel[0].DecreaseShipBuildTime\n";
        // Starting 2 frames after the build, the row is shown three times: before the speed-ups,
        // 950 frames after two speed-ups, and 2 frames after a third speed-up.
        string shown = Game.Play(Entered() + Create(2) + "frames 2\n" + row + speedUp + speedUp + "frames 950\n" + row + speedUp + "frames 2\n" + row);
        // Two Starters, 156 seconds; two speed-ups leave 36, and after 19 of them the second ship alone; a third ends the build.
        Assert.Equal(new[] { ": 2", ": 1", "" }, Regex.Matches(shown, @"m_shipsBeingBuiltPanel\[0\]/m_shipsRemainingText(.*)").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void UnderACommaDecimalCultureTheTimesAreReadAsSent()
    {
        // The session runs under a German locale, where the decimal separator is a comma. The time
        // values from the server must still come out as 156 seconds.
        string shown = Game.Play(Entered() + Create(2) + "frames 2\nshow AssemblyLinePanelLogic\ncall AssemblyLinePanelLogic.m_shipsBeingBuiltPanel[0].DecreaseShipBuildTime\nframes 2\nshow AssemblyLinePanelLogic.m_shipsBeingBuiltPanel[0]\n", culture: "de_DE.UTF-8");
        // Two Starters, 156 seconds (the server sends times as floats); a speed-up takes 60 of them.
        Assert.Contains("AssemblyLinePanelLogic/m_totalTimeText: 0:00:02:36\n", shown);
        // The captured digit is the minutes of the remaining time: about 2:3x just after creating,
        // and 1:3x after 60 seconds are taken off.
        Assert.Equal(new[] { "2", "1" }, Regex.Matches(shown, @"m_shipsBeingBuiltPanel\[0\]/m_timeRemainingText: 00:00:0(\d):").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void ADesignCostingNoPreniumIsCosted()
    {
        var (email, name) = Game.NewUser();
        // Researching the first ship upgrade and waiting 250 frames makes the Raider hull
        // available. Ship 1 is then chosen in the designer and saved as a design. On the assembly
        // line it sits in slot 1, after the Starter.
        string shown = Game.Play(Game.SignUp(email, name) + @"
            frames 10
            call AerospaceEngineeringBuildingLogic.OnEnterAerospaceEngineeringClick
            call ShipUpgradeLogic#1.OnShipUpgradeClick
            call StartResearchLogic.OnStartResearchClick
            frames 250
            call ShipsButtonLogic.ToggleShipDesignerCanvas
            call ShipPanelLogic.OnShipClick 1
            call DesignLogic.UpdateDesigner
            set DesignLogic.m_designNameInputField Raider
            call DesignLogic.ChangeDesignName
            call DesignLogic.OnAddDesignButtonClick
            call AssemblyLineLogic.OnEnterAssemblyLineClick
            frames 10
            call AssemblyLinePanelLogic.OnDesignButtonClicked 1
            set AssemblyLinePanelLogic.m_numberOfShipsInputField 2
            call AssemblyLinePanelLogic.OnNumberOfShipsChange
            show AssemblyLinePanelLogic
            ");
        // The researched Raider: 80 ore, 25 dark matter and no prenium a ship.
        Assert.Contains("AssemblyLinePanelLogic/m_shipDesignNameText: Raider\n", shown);
        // 2 × 80 = 160 ore and 2 × 25 = 50 dark matter. The prenium text must print 0 instead of
        // being left out.
        Assert.Contains("AssemblyLinePanelLogic/m_oreText: 160\nAssemblyLinePanelLogic/m_darkMatterText: 50\nAssemblyLinePanelLogic/m_preniumText: 0\n", shown);
    }

    [Fact]
    public void CreatedShipsQueueAndJoinTheFleetDesigner()
    {
        // The count 2 is typed and shown to check the preview. Create(1) then retypes the count as
        // 1 before building, so only one ship is made and paid for. The two speed-ups take 120 of
        // its 78 seconds and finish it.
        string shown = Game.Play(Entered() + @"
            set AssemblyLinePanelLogic.m_numberOfShipsInputField 2
            call AssemblyLinePanelLogic.OnNumberOfShipsChange
            show AssemblyLinePanelLogic
            " + Create(1) + @"
            show AssemblyLinePanelLogic
            show ResourcesLogic
            call AssemblyLinePanelLogic.m_shipsBeingBuiltPanel[0].DecreaseShipBuildTime
            call AssemblyLinePanelLogic.m_shipsBeingBuiltPanel[0].DecreaseShipBuildTime
            frames 10
            call ShipsButtonLogic.ToggleFleetDesignerCanvas
            show FleetDesignerPanel
            show AssemblyLinePanelLogic
            ");
        // Two Starters: 2 x 78 seconds, 2 x (135 ore, 35 dark matter, 5 prenium).
        Assert.Contains("AssemblyLinePanelLogic/m_totalTimeText: 0:00:02:36\n", shown);
        // 2 × 135 = 270 ore, 2 × 35 = 70 dark matter, 2 × 5 = 10 prenium.
        Assert.Contains("AssemblyLinePanelLogic/m_oreText: 270\nAssemblyLinePanelLogic/m_darkMatterText: 70\nAssemblyLinePanelLogic/m_preniumText: 10\n", shown);
        Assert.Contains("m_shipsBeingBuiltPanel[0]/m_designNameText: Starter\n", shown);
        // The one ship just created has about 78 seconds left, which prints as 1:1x minutes and
        // seconds.
        Assert.Matches(@"m_shipsBeingBuiltPanel\[0\]/m_timeRemainingText: 00:00:01:1\d\n", shown);
        // Only one ship was paid for: 1000 − 135 = 865 ore, 500 − 35 = 465 dark matter, 100 − 5 =
        // 95 prenium.
        Assert.Contains("ResourcesLogic/m_oreText: 865\nResourcesLogic/m_darkMatterText: 465\nResourcesLogic/m_preniumText: 95\n", shown);
        // The new player's four Starters and the one built.
        Assert.Contains("FleetDesignerPanel/m_shipsAvailablePanels[0]/ShipsAvailableText: 5\n", shown);
        // The finished row is empty again.
        Assert.Equal(1, shown.Split("m_shipsBeingBuiltPanel[0]/m_designNameText: Starter").Length - 1);
    }

    [Fact]
    public void ShipsInBuildAreCancelledAndSpedUp()
    {
        // Create(1) and then Create(2) make two rows and pay for three ships in total, before one
        // of the rows is cancelled.
        string shown = Game.Play(Entered() + Create(1) + Create(2) + @"
            call AssemblyLinePanelLogic.m_shipsBeingBuiltPanel[0].ToggleCancelShipBuildPanel
            show AssemblyLinePanelLogic.m_shipsBeingBuiltPanel[0]
            call AssemblyLinePanelLogic.m_shipsBeingBuiltPanel[0].CancelShipBuild
            show ResourcesLogic
            call AssemblyLinePanelLogic.m_shipsBeingBuiltPanel[0].DecreaseShipBuildTime
            frames 5
            show AssemblyLinePanelLogic
            show ResourcesLogic
            ");
        // After the toggle, the cancel panel of row 0 is printed with no "(inactive)" suffix,
        // meaning it is open.
        Assert.Contains("m_shipsBeingBuiltPanel[0]/m_cancelShipBuildPanel\n", shown);
        // The first build (one Starter) is refunded: 1000 - 3 x 135 + 135 ore.
        Assert.Contains("ResourcesLogic/m_oreText: 730\nResourcesLogic/m_darkMatterText: 430\nResourcesLogic/m_preniumText: 90\n", shown);
        // The two-ship build moved up, and a speed-up took 60 of its 156 seconds for 5 prenium.
        Assert.Matches(@"m_shipsBeingBuiltPanel\[0\]/m_timeRemainingText: 00:00:01:3\d\n", shown);
        // The cancelled build leaves only one row, so no second row with a Starter is printed.
        Assert.DoesNotContain("m_shipsBeingBuiltPanel[1]/m_designNameText: Starter", shown);
        Assert.DoesNotContain("m_cancelShipBuildPanel", shown.Substring(shown.LastIndexOf("ResourcesLogic/m_oreText")));
        // The speed-up costs 5 prenium, taking the 90 left after the refund down to 85.
        Assert.Contains("ResourcesLogic/m_preniumText: 85\n", shown);
    }

    [Fact]
    public void NumberAboveWhatCanBePaidIsCut()
    {
        // 50 is more than the player can pay for, so the change handler lowers the typed count.
        string shown = Game.Play(Entered() + "set AssemblyLinePanelLogic.m_numberOfShipsInputField 50\ncall AssemblyLinePanelLogic.OnNumberOfShipsChange\nshow AssemblyLinePanelLogic\n");
        // 1000 ore pays for 7 Starters (135 each); dark matter and prenium for more.
        Assert.Contains("AssemblyLinePanelLogic/m_numberOfShipsInputField: 7\n", shown);
        // 7 × 135 = 945 ore fits within 1000, while 8 × 135 = 1080 does not. Dark matter (7 × 35 =
        // 245) and prenium (7 × 5 = 35) still fit.
        Assert.Contains("AssemblyLinePanelLogic/m_oreText: 945\nAssemblyLinePanelLogic/m_darkMatterText: 245\nAssemblyLinePanelLogic/m_preniumText: 35\n", shown);
    }

    [Fact]
    public void DisabledDesignLeavesTheListTheOthersStayOnce()
    {
        // The list is Starter, Gunboat, Corvette, and slot 1 (Gunboat) is disabled. The two frames
        // let the list reload before it is shown.
        string shown = Game.Play(Entered("Gunboat", "Corvette") + "call AssemblyLinePanelLogic.DisableShipDesign 1\nframes 2\nshow AssemblyLinePanelLogic\n" + Create(1));
        // This keeps only the last show, and only the part printed before the create button, which
        // holds the design list.
        shown = shown.Substring(shown.LastIndexOf("AssemblyLinePanelLogic\n")).Split("m_createShipsButton")[0];
        Assert.Contains("m_designInformationPanels[0]/m_designInformationPanelText(Clone): Starter\n", shown);
        Assert.Contains("m_designInformationPanels[1]/m_designInformationPanelText(Clone): Corvette\n", shown);
        Assert.DoesNotContain("Gunboat", shown);
        // Two designs are left, so buttons stop at slot 1.
        Assert.DoesNotContain("m_designButtons[2]", shown);
        // Splitting on the Starter line gives one more part than its count, so this requires the
        // Starter to be listed exactly once after the reload.
        Assert.Equal(1, shown.Split("Clone): Starter\n").Length - 1);
    }

    [Fact]
    public void ReenteringHighlightsOnlySlotZero()
    {
        // Slot 3 (D3) is selected, then the screen is closed and reopened. The highlight should
        // return to slot 0 alone.
        string shown = Game.Play(Entered("D1", "D2", "D3") + "call AssemblyLinePanelLogic.OnDesignButtonClicked 3\ncall AssemblyLinePanelLogic.OnCloseAssemblyLineClick\ncall AssemblyLineLogic.OnEnterAssemblyLineClick\nshow AssemblyLinePanelLogic\n");
        // The regex collects the index of each design button frame printed in yellow, RGBA(1, 1,
        // 0). Only "0" may be in the list.
        Assert.Equal(new[] { "0" }, Regex.Matches(shown, @"m_designButtonFrames\[(\d+)\]: \[color RGBA\(1.000, 1.000, 0.000").Select(m => m.Groups[1].Value));
    }
}
