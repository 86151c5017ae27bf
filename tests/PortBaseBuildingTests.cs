/*
 * Builds a player's port-base defences directly over the protocol, then signs the same player in
 * through the game. It checks where the grid, port and defences stand, how a port upgrade and a
 * move go, and how a new building is placed or refused. Port prepares and signs in, while Place
 * drives the move panel to a coordinate. Each Place prints the building's position and tint there.
 */
using System.Text.RegularExpressions;
using Xunit;

// The port base's buildings and defences (issue 13): the port, hedgehogs and sentry towers.
public class PortBaseBuildingTests
{
    public PortBaseBuildingTests() => Game.StartServer();

    /// <summary>A new player who has built these defences ((type, x, y)) over the protocol, then signs in on the port base and runs the commands.</summary>
    static string Port(string commands, params (int type, int x, int y)[] defences)
    {
        var (email, name) = Game.NewUser();
        // The protocol client is disposed before Game.Play signs the player in.
        using (var client = Client.SignUp(email, name))
        {
            // Each defence is sent as add/building with z 0 and its type number.
            foreach (var (type, x, y) in defences)
                client.Send("add/building", ("coordinates", $"{{\"x\":{x},\"y\":{y},\"z\":0}}"), ("building_type", type.ToString()));
        }
        // Sign-in, ten frames and the space base button come before the test's commands.
        return Game.Play(Game.SignIn(email) + "frames 10\ncall ButtonsLogic.OnSpaceBaseClick\n" + commands);
    }

    /// <summary>
    /// Sets x and y and applies the coordinate change to the building being moved or placed, then
    /// shows that building at the new spot.
    /// </summary>
    static string Place(string building, int x, int y) => $@"
        set MoveBuildingPanelLogic.m_xCoordinatesInputField {x}
        set MoveBuildingPanelLogic.m_yCoordinatesInputField {y}
        call MoveBuildingPanelLogic.MovePanelCoordinatesChange
        show {building}
        ";

    [Fact]
    public void GridPortAndBuiltDefencesStandWhereTheServerPutsThem()
    {
        string shown = Port("show GridPanelLogic\nshow PortLogic\n", (101, 200, 100), (102, 0, -200));
        // 576 = 24 × 24 tiles; the corner tiles at -950 and 775 are 1725 apart, which is 23 steps
        // of 75.
        Assert.Equal(576, Regex.Matches(shown, @"GridPanelLogic/m_parent/m_tile\(Clone\)").Count);
        Assert.Contains("m_tile(Clone): [position (-950.00, -950.00, 0.00)]", shown);
        Assert.Contains("m_tile(Clone): [position (775.00, 775.00, 0.00)]", shown);
        Assert.Contains("GridPanelLogic/m_portBasePanel\n", shown);
        Assert.Contains("PortLogic: [position (-400.00, 400.00, 0.00)]", shown);
        // Type 101 shows up as a hedgehog and type 102 as a sentry tower, each at the coordinates
        // sent to the server; only one hedgehog exists.
        Assert.Contains("GridPanelLogic/m_hedgehogLogic[0]: [position (200.00, 100.00, 0.00)]", shown);
        Assert.Contains("GridPanelLogic/m_sentryTowerLogic[0]: [position (0.00, -200.00, 0.00)]", shown);
        Assert.DoesNotContain("m_hedgehogLogic[1]", shown);
    }

    [Fact]
    public void PortUpgradeFinishesInItsRowAndAMoveMindsOnlyPortBuildings()
    {
        string shown = Port(@"call PortLogic.UpgradeBuilding
            show ResourcesLogic
            show UpgradesLogic
            frames 200
            show UpgradesLogic
            call PortLogic.OnUpgradeButtonEnter
            call PortLogic.OnMove
            " + Place("PortLogic", -800, 300) + @"
            call MoveBuildingPanelLogic.MovePanelConfirmClick
            show PortLogic
            ");
        // Starting the port upgrade leaves 700 ore, 350 dark matter and 95 prenium.
        Assert.Contains("m_oreText: 700\nResourcesLogic/m_darkMatterText: 350\nResourcesLogic/m_preniumText: 95\n", shown);
        Assert.Contains("m_upgrades[0]/m_buildingInUpgrade: Port", shown);
        // After 200 frames an UpgradesLogic header is followed by no upgrade row, meaning the
        // upgrade has finished.
        Assert.Matches(@"\nUpgradesLogic\n(?!UpgradesLogic/)", shown);
        Assert.Contains("OreCostText: 600", shown);
        Assert.Contains("PortLogic/m_buildingImage\n", shown);
        // The move to (-800, 300) is tinted half-transparent green, and the port prints there
        // twice: once after Place and once after confirm.
        Assert.Contains("PortLogic: [color RGBA(0.000, 1.000, 0.000, 0.500)]", shown);
        Assert.Equal(2, Regex.Matches(shown, @"PortLogic: \[position \(-800.00, 300.00, 0.00\)\]").Count);
    }

    [Fact]
    public void HedgehogStandsWherePlacedOffThePortAndASentryTowerPastTheMaximumIsRefused()
    {
        string shown = Port(@"show NewBuildingPanelLogic.m_sentryTowerSelectionPanel
            call NewBuildingPanelLogic.m_sentryTowerSelectionPanel.SelectBuilding
            show NewBuildingPanelLogic
            call NewBuildingPanelLogic.m_hedgehogSelectionPanel.SelectBuilding
            " + Place("NewPortBaseBuildingLogic", -400, 420) + Place("NewPortBaseBuildingLogic", 200, 100) + @"
            call MoveBuildingPanelLogic.MovePanelConfirmClick
            show ResourcesLogic
            show GridPanelLogic
            show UpgradesLogic
            ", (102, -600, -600), (102, -400, -600), (102, -200, -600), (102, 0, -600));
        // The four towers built before sign-in fill the count of 4 / 4.
        Assert.Contains("m_currentBuildingsText: 4 / 4", shown);
        // Selecting a sentry tower leaves the new-buildings panel shown.
        Assert.Contains("NewBuildingPanelLogic/m_newBuildingsPanel\n", shown);
        // A red half-transparent tint must appear for a placement; (-400, 420) lies 20 above the
        // port at (-400, 400).
        Assert.Contains("NewPortBaseBuildingLogic: [color RGBA(1.000, 0.000, 0.000, 0.500)]", shown);
        // Confirming at (200, 100) leaves 630 ore and 320 dark matter, puts the hedgehog there and
        // in the upgrade row, and still counts four towers.
        Assert.Contains("m_oreText: 630\nResourcesLogic/m_darkMatterText: 320\n", shown);
        Assert.Contains("GridPanelLogic/m_hedgehogLogic[0]: [position (200.00, 100.00, 0.00)]", shown);
        Assert.Contains("m_buildingInUpgrade: Hedgehog", shown);
        Assert.Equal(4, Regex.Matches(shown, @"GridPanelLogic/m_sentryTowerLogic\[\d\]: ").Count);
    }
}
