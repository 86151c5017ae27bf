/*
 * Exercises the port panel by playing scripted game runs and reading the printed scene, backed by
 * the server's own answers. WithAlpha first creates fleet Alpha over the protocol, then signs the
 * player in and runs the commands. Those commands open the port, switch tabs, select the fleet and
 * press fight. Most checks split the output on the Port header line so each show becomes one view,
 * compared in call order. One coliseum case needs a second player and waits on the wall clock,
 * because the client looks for its battle only at the turn of each minute.
 */
using Newtonsoft.Json.Linq;
using Xunit;

// The port panel (issue 14): its missions, the coliseum and the tournament. The player's fleets are
// made over the protocol as the fleet designer makes them (FleetTests).
public class PortPanelTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the server is started before each one.
    /// </summary>
    public PortPanelTests() => Game.StartServer();

    /// <summary>
    /// The first line printed by show PortLogic; splitting on it and skipping the text before the
    /// first match leaves one view per show, in order.
    /// </summary>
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
        // views[0] to views[3] are the port, missions, coliseum and tournament tabs, matching the
        // four shows in the script.
        string[] views = shown.Split(Port).Skip(1).ToArray();
        Assert.Contains("PortLogic/m_portPanel\n", views[0]);
        // The options panel only appears once a tab is chosen, not on the bare port panel.
        Assert.DoesNotContain("PortLogic/m_portOptionsPanel\n", views[0]);
        // A new player's max_regular_mission is 1: missions 1 and 2 (panels 0 and 1) are open.
        foreach (string expected in new[] { "m_missionsPanel", "m_portOptionsPanel", "m_regularMissionPanels[0]/m_titleText: Patrol the home system", "m_regularMissionPanels[0]/m_requirementsText: Any fleet",
            "m_regularMissionPanels[0]/m_maxFleetsText: Max fleets: 1", "m_regularMissionPanels[0]/m_captainExperienceText: Captain XP: 10", "m_regularMissionPanels[1]/m_titleText: Break the blockade",
            "m_regularMissionPanels[1]/m_requirementsText: Two fleets", "m_regularMissionPanels[1]/m_maxFleetsText: Max fleets: 2", "m_startBattleButtonText: Fight!" })
            Assert.Contains("PortLogic/" + expected + "\n", views[1]);
        // With max_regular_mission at 1, panel 2 (mission 3) must be absent.
        Assert.DoesNotContain("m_regularMissionPanels[2]", views[1]);
        Assert.DoesNotContain("PortLogic/m_portPanel\n", views[1]);
        Assert.Contains("PortLogic/m_coliseumPanel\n", views[2]);
        Assert.DoesNotContain("PortLogic/m_missionsPanel\n", views[2]);
        // The minutes field must be 00 or 01, so the coliseum countdown is always under two
        // minutes.
        Assert.Matches(@"PortLogic/m_coliseumTimerCountDown: 0[01]:\d\d\n", views[2]);
        Assert.Contains("PortLogic/m_tournamentPanel\n", views[3]);
        Assert.DoesNotContain("PortLogic/m_coliseumPanel\n", views[3]);
        // Four two-digit fields separated by colons.
        Assert.Matches(@"PortLogic/m_tournamentTimerCountDown: \d\d:\d\d:\d\d:\d\d\n", views[3]);
        client.Dispose();
    }

    /// <summary>Opens the missions, selects the fleet unless not, picks mission 1 and fights.</summary>
    static string Fight(bool withFleet) => @"
        call PortLogic.OnPortClick
        call PortLogic.OnMissionsButtonClick
        " + (withFleet ? "call PortOptionFleetLogic#1.OnFleetPanelClick\n" : "") + @"
        call PortLogic.m_regularMissionPanels[0].OnMissionClick
        call PortLogic.OnFightClick
        show PortBattlePanelLogic
        ";

    [Fact]
    public void AMissionWithASelectedFleetOpensTheBattleViewAndPutsTheFleetInUse()
    {
        var (shown, client) = WithAlpha(Fight(true));
        Assert.Contains("PortBattlePanelLogic/PortBattleGridLogic/m_parent/PortBattleFleetLogic(Clone)", shown);
        // get/fleets returns a JSON object keyed by fleet name; in_use is 1 once the mission has
        // been sent.
        Assert.Equal(1, (int)JObject.Parse(client.Send("get/fleets"))["Alpha"]["in_use"]);
        client.Dispose();
    }

    [Fact]
    public void AMissionWithNoFleetSelectedIsNotSent()
    {
        var (shown, client) = WithAlpha(Fight(false));
        // Without a selected fleet the fight click leaves the battle panel inactive, and the
        // server also reports no port battle.
        Assert.Contains("PortBattlePanelLogic (inactive)", shown);
        Assert.Equal("0", client.Send("get/is_in_port_battle"));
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
        // The second fight click leaves the queue, so views[0] is taken while queued and views[1]
        // after leaving.
        var (shown, client) = WithAlpha(EnterAndLeave("Coliseum"));
        string[] views = shown.Split(Port).Skip(1).ToArray();
        string name = client.Send("get/user_name");
        Assert.Contains("/m_coliseumUserPrefab(Clone)/NewUserNameText: " + name + "\n", views[0]);
        Assert.Contains("PortLogic/m_startBattleButtonText: Remove fleets from queue!\n", views[0]);
        Assert.DoesNotContain("m_coliseumUserPrefab(Clone)", views[1]);
        Assert.Contains("PortLogic/m_startBattleButtonText: Fight!\n", views[1]);
        // The server's queue must drop the player too, not just the panel.
        Assert.DoesNotContain(name, client.Send("get/coliseum_queue"));
        client.Dispose();
    }

    [Fact]
    public void TwoPlayersInTheColiseumFightAndTheBattleViewOpensAtTheNextCheck()
    {
        // The rival joins the queue over the protocol before the signed-in player does.
        using var rival = Client.SignUp(out string rivalName);
        Assert.Equal("1", rival.Send("create_fleet", ("fleet", FleetTests.Fleet("Rival", "1", 2))));
        Assert.Contains(rivalName, rival.Send("enter_coliseum", ("fleets", "Rival;")));
        // The client checks for its battle at second 0 of each minute: the run starts at second 45.
        var now = DateTime.Now;
        // Start is second 45 of the current minute; if that has passed, sleep until second 45 of
        // the next. For example, at 10:00:50 start is 10:00:45, so the sleep lasts 55 s until
        // 10:01:45; at 10:00:20 it lasts 25 s.
        var start = now.Date.AddMinutes(Math.Floor(now.TimeOfDay.TotalMinutes)).AddSeconds(45);
        Thread.Sleep(start > now ? start - now : start.AddMinutes(1) - now);
        var (shown, client) = WithAlpha(@"
            call PortLogic.OnColiseumButtonClick
            call PortOptionFleetLogic#1.OnFleetPanelClick
            call PortLogic.OnFightClick
            show PortLogic
            frames 1000
            show PortBattlePanelLogic
            ");
        // Both names must be listed in the coliseum queue before the battle opens.
        Assert.Contains("/m_coliseumUserPrefab(Clone)/NewUserNameText: " + rivalName + "\n", shown);
        Assert.Contains("/m_coliseumUserPrefab(Clone)/NewUserNameText: " + client.Send("get/user_name") + "\n", shown);
        Assert.Contains("PortBattlePanelLogic/PortBattleGridLogic/m_parent/PortBattleFleetLogic(Clone)", shown);
        // The rival's fleet is marked in use by the same match.
        Assert.Equal(1, (int)JObject.Parse(rival.Send("get/fleets"))["Rival"]["in_use"]);
        client.Dispose();
    }

    [Fact]
    public void TournamentQueueListsThePlayerUntilItLeaves()
    {
        // The same enter-and-leave script on the tournament tab; here the button text is not
        // checked.
        var (shown, client) = WithAlpha(EnterAndLeave("Tournament"));
        string[] views = shown.Split(Port).Skip(1).ToArray();
        string name = client.Send("get/user_name");
        Assert.Contains("/m_tournamentUserPrefab(Clone)/NewUserNameText: " + name + "\n", views[0]);
        Assert.DoesNotContain("m_tournamentUserPrefab(Clone)", views[1]);
        Assert.DoesNotContain(name, client.Send("get/tournament_queue"));
        client.Dispose();
    }
}
