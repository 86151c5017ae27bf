using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// The galaxy (issue 14): every player's planet and the suns, placed by their coordinates (500 a
// unit), sending fleets and entering a planet.
public class GalaxyTests
{
    public GalaxyTests() => Game.StartServer();

    /// <summary>A second player, signed up now, and its user id: planets come in sign-up order, so PlanetPrefab#id is its planet and the next player's is #id+1.</summary>
    internal static (Client client, int id) Defender()
    {
        var client = Client.SignUp(out _);
        return (client, JObject.Parse(client.Send("get/all_galaxy_view_planets"))["players"].Count());
    }

    [Fact]
    public void PlanetsAndSunsStandAtTheirCoordinatesAndTheArrowKeysPan()
    {
        var (defender, id) = Defender();
        // The player's planet is the next; the two suns come after every player's planet.
        var (shown, client) = FleetTests.Base(c => { }, $@"
            call ButtonsLogic.OnGalaxyClick
            show PlanetPrefab#{id + 1}
            show PlanetPrefab#{id + 3}
            key RightArrow
            key UpArrow
            show PlanetPrefab#{id + 1}
            show PlanetPrefab#{id + 2}
            call PlanetPrefab#{id}.OnPlanetClick
            show PlanetPrefab#{id}
            call PlanetPrefab#{id}.OnSendFleetsButtonClick
            show PlanetPrefab#{id}
            show GalaxyPanelLogic
            ");
        string[] views = Regex.Split(shown, @"(?m)^PlanetPrefab\(Clone\)(?=[:\n])").Skip(1).ToArray();
        // Four planets a row from (1, 0).
        int x = 500 * (1 + id % 4), y = 500 * (id / 4);
        Assert.StartsWith(At(x, y), views[0]);
        Assert.Contains("/m_panel/m_sandPlanetPrefab(Clone)\n", views[0]);
        Assert.DoesNotContain("m_planetOptionsPanel", views[0]);
        Assert.StartsWith(At(1500, -1000), views[1]);
        Assert.Contains("/m_panel/m_redSunPrefab(Clone)\n", views[1]);
        // Right and up move the map the other way.
        Assert.StartsWith(At(x - 500, y - 500), views[2]);
        Assert.StartsWith(At(-500, -500), views[3]);
        Assert.Contains("PlanetPrefab(Clone)/m_planetOptionsPanel\n", views[4]);
        Assert.DoesNotContain("m_planetOptionsPanel", views[5]);
        Assert.Contains("GalaxyPanelLogic/m_fleetOptionsPanel\n", shown);
        defender.Dispose();
        client.Dispose();
    }

    [Fact]
    public void FleetsSentToAPlanetAreInUseAndEnteringItFirstShowsItsBattle()
    {
        var (defender, id) = Defender();
        Assert.Equal("1", defender.Send("create_fleet", ("fleet", FleetTests.Fleet("Home", "1", 4))));
        // The galaxy's fleet options come after the port panel's.
        var (shown, client) = FleetTests.Base(c => Assert.Equal("1", c.Send("create_fleet", ("fleet", FleetTests.Fleet("Alpha", "1", 2)))), $@"
            call ButtonsLogic.OnGalaxyClick
            call PlanetPrefab#{id}.OnPlanetClick
            call PlanetPrefab#{id}.OnSendFleetsButtonClick
            call PortOptionFleetLogic#2.OnFleetPanelClick
            call GalaxyPanelLogic.OnSendFleetsClick
            show GalaxyPanelLogic
            ");
        Assert.DoesNotContain("GalaxyPanelLogic/m_fleetOptionsPanel\n", shown);
        Assert.Equal(1, (int)JObject.Parse(client.Send("get/fleets"))["Alpha"]["in_use"]);
        Assert.Equal(1, (int)JObject.Parse(defender.Send("get/fleets"))["Home"]["in_use"]);
        // Another player enters the planet straight away.
        var (watched, watcher) = FleetTests.Base(c => { }, $"call ButtonsLogic.OnGalaxyClick\ncall PlanetPrefab#{id}.OnEnterPlanetClick\nframes 5\nshow PortBattlePanelLogic\n");
        Assert.Equal(2, Regex.Matches(watched, @"PortBattlePanelLogic/PortBattleGridLogic/m_parent/PortBattleFleetLogic\(Clone\)[:\n]").Count);
        foreach (var c in new[] { defender, client, watcher })
            c.Dispose();
    }

    [Theory]
    [InlineData("")]
    [InlineData("call ButtonsLogic.OnGalaxyClick\ncall ButtonsLogic.OnGroundBaseClick")]
    public void TheGalaxyOpenedFirstOrAgainOffersAFleetMadeSinceSignIn(string before)
    {
        var (defender, id) = Defender();
        Assert.Equal("1", defender.Send("create_fleet", ("fleet", FleetTests.Fleet("Home", "1", 1))));
        var (shown, client) = FleetTests.Base(c => { }, before + $@"
            call ShipsButtonLogic.ToggleFleetDesignerCanvas
            call FleetDesignerPanel.OnCaptainClick 0
            " + FleetTests.PutShips(0, 0, 2) + $@"
            set FleetDesignerPanel.m_fleetNameInputField Gamma
            call FleetDesignerPanel.OnFleetNameChange
            call FleetDesignerPanel.OnCreateFleetButtonClicked
            call FleetDesignerPanel.OnCloseFleetDesignerClick
            call ButtonsLogic.OnGalaxyClick
            call PlanetPrefab#{id}.OnPlanetClick
            call PlanetPrefab#{id}.OnSendFleetsButtonClick
            show GalaxyPanelLogic
            call PortOptionFleetLogic#2.OnFleetPanelClick
            call GalaxyPanelLogic.OnSendFleetsClick
            ");
        // Every player's planet and the two suns, once each.
        Assert.Equal(id + 1 + 2, Regex.Matches(shown, @"GalaxyPanelLogic/m_galaxyPanel/PlanetPrefab\(Clone\)[:\n]").Count);
        Assert.Single(Regex.Matches(shown, @"GalaxyPanelLogic/m_fleetOptionsContentContainer/PortOptionFleetLogic\(Clone\)[:\n]"));
        Assert.Equal(1, (int)JObject.Parse(client.Send("get/fleets"))["Gamma"]["in_use"]);
        defender.Dispose();
        client.Dispose();
    }

    /// <summary>How show begins an object at this place (nothing at the origin).</summary>
    static string At(int x, int y) => x == 0 && y == 0 ? "\n" : $": [position ({x}.00, {y}.00, 0.00)]\n";
}
