/*
 * Checks that screens open and close only through their buttons. Each research screen and the
 * designer is shown closed, open, then closed again. The assembly line must reopen on its first
 * page after paging forward, and a fleet request refused for lacking a captain must not block the
 * next one.
 */
using Xunit;

// The research screens, the ship designer and the assembly line open and close through their
// buttons; a request the server stand-in can't take is refused (issue 23).
public class ScreenDoorTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test starts the server.
    /// </summary>
    public ScreenDoorTests() => Game.StartServer();

    [Fact]
    public void ResearchScreensAndTheDesignerAreClosedUntilTheirButtonsOpenThem()
    {
        // Each entry names a screen and the calls that open and close it; the designer uses one
        // toggle for both.
        var screens = new (string screen, string open, string close)[]
        {
            ("ShipUpgradesLogic", "AerospaceEngineeringBuildingLogic.OnEnterAerospaceEngineeringClick", "ResearchButtonLogic.ToggleShipUpgradesCanvas"),
            ("EquipmentUpgradesLogic", "EquipmentEngineeringBuildingLogic.OnEnterEquipmentEngineering", "ResearchButtonLogic.ToggleEquipmentUpgradesCanvas"),
            ("KnowledgeUpgradesLogic", "UniversityBuildingLogic.OnEnterUniversityClick", "ResearchButtonLogic.ToggleKnowledgeUpgradesCanvas"),
            ("ShipDesignerLogic", "ShipsButtonLogic.ToggleShipDesignerCanvas", "ShipsButtonLogic.ToggleShipDesignerCanvas"),
        };
        var (email, name) = Game.NewUser();
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\n"
            + string.Concat(screens.Select(s => $"show {s.screen}\ncall {s.open}\nshow {s.screen}\ncall {s.close}\nshow {s.screen}\n")));
        foreach (var (screen, _, _) in screens)
            Assert.Contains($"\n{screen} (inactive)\n{screen}\n", "\n" + shown);
        // Two inactive lines per screen, before opening and after closing, give eight for the four
        // screens.
        Assert.Equal(8, shown.Split(" (inactive)\n").Length - 1);
    }

    [Fact]
    public void AssemblyLineClosesAndOpensAfreshOnItsFirstPage()
    {
        string shown = Game.Play(AssemblyLineTests.Entered("D1", "D2", "D3", "D4", "D5") + @"
            call AssemblyLinePanelLogic.OnNextDesignPageClick
            call AssemblyLinePanelLogic.OnCloseAssemblyLineClick
            show AssemblyLinePanelLogic
            call AssemblyLineLogic.OnEnterAssemblyLineClick
            show AssemblyLinePanelLogic
            ");
        // The first show follows the close and the second follows the reopen.
        Assert.StartsWith("AssemblyLinePanelLogic (inactive)\nAssemblyLinePanelLogic\n", shown);
        Assert.Contains("m_designInformationPanels[0]/m_designInformationPanelText(Clone): Starter\n", shown);
        // Slot 4 holding D4 after paging forward once shows the reopened panel is back on its
        // first page.
        Assert.Contains("m_designInformationPanels[4]/m_designInformationPanelText(Clone): D4\n", shown);
    }

    [Fact]
    public void FleetWithoutACaptainIsRefusedAndTheNextRequestWorks()
    {
        // The first create has no captain chosen; a captain is then picked and the same create is
        // sent again.
        var (shown, client) = FleetTests.Base(_ => { }, "call ShipsButtonLogic.ToggleFleetDesignerCanvas\n" + FleetTests.PutShips(0, 0, 2) + @"
            set FleetDesignerPanel.m_fleetNameInputField Alpha
            call FleetDesignerPanel.OnFleetNameChange
            call FleetDesignerPanel.OnCreateFleetButtonClicked
            scene
            call FleetDesignerPanel.OnCaptainClick 0
            call FleetDesignerPanel.OnCreateFleetButtonClicked
            show PortBaseFleetLogic#1
            ");
        // The show must print no line of this form, and the panel must carry Alpha's name, so the
        // second request succeeded after the first was refused.
        Assert.DoesNotContain("PortBaseFleetLogic x", shown);
        Assert.Contains("PortBaseFleetLogic(Clone)/m_fleetDesignNameText: Alpha\n", shown);
        client.Dispose();
    }
}
