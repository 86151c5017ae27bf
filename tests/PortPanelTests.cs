using Xunit;

// The port panel (issue 14): its missions, the coliseum and the tournament. The player's fleets are
// made over the protocol as the fleet designer makes them (FleetTests).
public class PortPanelTests
{
    public PortPanelTests() => Game.StartServer();

    const string Port = "PortLogic: [position (-400.00, 400.00, 0.00)]\n";

    /// <summary>A new player with the fleet Alpha (two Starters), signed in on the player for these commands.</summary>
    static (string shown, Client client) WithAlpha(string commands) =>
        FleetTests.Base(c => Assert.Equal("1", c.Send("create_fleet", ("fleet", FleetTests.Fleet("Alpha", "1", 2)))), commands);

    [Fact]
    public void PortPanelShowsTheOpenMissionsAndSwitchesBetweenItsTabs()
    {
        var (shown, client) = WithAlpha(@"
            call PortLogic.OnPortClick
            show PortLogic
            call PortLogic.OnMissionsButtonClick
            show PortLogic
            call PortLogic.OnColiseumButtonClick
            show PortLogic
            call PortLogic.OnTournamentButtonClick
            show PortLogic
            ");
        string[] views = shown.Split(Port).Skip(1).ToArray();
        Assert.Contains("PortLogic/m_portPanel\n", views[0]);
        Assert.DoesNotContain("PortLogic/m_portOptionsPanel\n", views[0]);
        foreach (string expected in new[] { "m_missionsPanel", "m_portOptionsPanel", "m_regularMissionPanels[0]/m_titleText: Patrol the home system", "m_regularMissionPanels[0]/m_requirementsText: Any fleet",
            "m_regularMissionPanels[0]/m_maxFleetsText: Max fleets: 1", "m_regularMissionPanels[0]/m_captainExperienceText: Captain XP: 10", "m_startBattleButtonText: Fight!" })
            Assert.Contains("PortLogic/" + expected + "\n", views[1]);
        Assert.DoesNotContain("m_regularMissionPanels[1]", views[1]);
        Assert.DoesNotContain("PortLogic/m_portPanel\n", views[1]);
        Assert.Contains("PortLogic/m_coliseumPanel\n", views[2]);
        Assert.DoesNotContain("PortLogic/m_missionsPanel\n", views[2]);
        Assert.Matches(@"PortLogic/m_coliseumTimerCountDown: 0[01]:\d\d\n", views[2]);
        Assert.Contains("PortLogic/m_tournamentPanel\n", views[3]);
        Assert.DoesNotContain("PortLogic/m_coliseumPanel\n", views[3]);
        Assert.Matches(@"PortLogic/m_tournamentTimerCountDown: \d\d:\d\d:\d\d:\d\d\n", views[3]);
        client.Dispose();
    }

    /// <summary>Selects the fleet, enters the queue of this tab, shows it, leaves and shows it again.</summary>
    static string EnterAndLeave(string tab) => $@"
        call PortLogic.On{tab}ButtonClick
        call PortOptionFleetLogic#1.OnFleetPanelClick
        call PortLogic.OnFightClick
        show PortLogic
        call PortLogic.OnFightClick
        show PortLogic
        ";

    [Fact]
    public void ColiseumQueueListsThePlayerUntilItLeaves()
    {
        var (shown, client) = WithAlpha(EnterAndLeave("Coliseum"));
        string[] views = shown.Split(Port).Skip(1).ToArray();
        string name = client.Send("get/user_name");
        Assert.Contains("/m_coliseumUserPrefab(Clone)/NewUserNameText: " + name + "\n", views[0]);
        Assert.Contains("PortLogic/m_startBattleButtonText: Remove fleets from queue!\n", views[0]);
        Assert.DoesNotContain("m_coliseumUserPrefab(Clone)", views[1]);
        Assert.Contains("PortLogic/m_startBattleButtonText: Fight!\n", views[1]);
        Assert.DoesNotContain(name, client.Send("get/coliseum_queue"));
        client.Dispose();
    }

    [Fact]
    public void TournamentQueueListsThePlayerUntilItLeaves()
    {
        var (shown, client) = WithAlpha(EnterAndLeave("Tournament"));
        string[] views = shown.Split(Port).Skip(1).ToArray();
        string name = client.Send("get/user_name");
        Assert.Contains("/m_tournamentUserPrefab(Clone)/NewUserNameText: " + name + "\n", views[0]);
        Assert.DoesNotContain("m_tournamentUserPrefab(Clone)", views[1]);
        Assert.DoesNotContain(name, client.Send("get/tournament_queue"));
        client.Dispose();
    }
}
