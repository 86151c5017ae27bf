/*
 * Runs the player program through Game.Play with scripted commands after a fresh sign-up, and
 * checks the printed views. Server-side effects are read from Game.ServerLog, which the server
 * process fills from its error output. The socket tests open their own TcpListener on port 0, so
 * the system picks a free port, then write framed bytes from the server end and check what
 * NetworkingLogic reads. Several tests set NetworkingLogic's static fields directly, so they rely
 * on the assembly-wide setting that turns off parallel test runs.
 */
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The game scene after sign-in: session start, header, chat, profile, navigation, effects (issue 5).
public class GameSceneTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, but StartServer returns at once after its first
    /// call, so all tests share one server process.
    /// </summary>
    public GameSceneTests() => Game.StartServer();

    /// <summary>
    /// Keeps only lines ending in a space plus this name; a fresh username per test keeps other
    /// tests' lines out. Null lines, which end the error stream, are skipped before EndsWith would
    /// throw.
    /// </summary>
    static string[] LogOf(string name)
    {
        // Same lock the error-output handler takes while adding, so the list is never enumerated
        // mid-add.
        lock (Game.ServerLog)
            return Game.ServerLog.Where(l => l != null && l.EndsWith(" " + name)).ToArray();
    }

    [Fact]
    public void SessionStartsWithItsStreamsAndPings()
    {
        var (email, name) = Game.NewUser();
        // The 150 frames give the session time for more than one ping before scene prints the
        // current scene name.
        string shown = Game.Play(Game.SignUp(email, name) + "frames 150\nscene\n");
        Assert.Contains("scene: ground-base", shown);
        Assert.DoesNotContain("Exception", shown);
        var log = LogOf(name);
        Assert.Contains("battle connection for " + name, log);
        Assert.Contains("async updates connection for " + name, log);
        // At least two pings rather than an exact count, because how many arrive in 150 frames
        // depends on timing; a failure prints the whole log.
        Assert.True(log.Count(l => l == "ping from " + name) >= 2, string.Join("\n", log));
    }

    [Fact]
    public void HeaderShowsThePlayer()
    {
        var (email, name) = Game.NewUser();
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\nshow UserInformationLogic\n");
        Assert.Contains("UserInformationLogic/m_userName: " + name, shown);
        // An empty field prints as its path followed directly by a newline, with no colon.
        Assert.Contains("UserInformationLogic/m_allianceName\n", shown);
        Assert.Contains("UserInformationLogic/m_level: 1", shown);
        Assert.Contains("UserInformationLogic/m_experiencePercentage: 0", shown);
    }

    /// <summary>
    /// A format template: {0} is the message text, Return sends it, and 20 frames let the server's
    /// echo arrive before the next show.
    /// </summary>
    const string Chat = @"
        set ChatLogic.m_chatInputField {0}
        call ChatLogic.ChangeChat
        key Return
        frames 20
        ";

    [Fact]
    public void ChatLineComesBackFromTheServer()
    {
        var (email, name) = Game.NewUser();
        // The second message is sent only after ChangeChatType 1, so the final assertion can tell
        // the two chat types apart.
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\n"
            + string.Format(Chat, "hello to all") + "show ChatLogic\n"
            + "call ChatLogic.ChangeChatType 1\n" + string.Format(Chat, "secret plans") + "show ChatLogic\n");
        Assert.Contains($"m_chatUserNameText: {name}: ", shown);
        Assert.Contains("m_newChatText: hello to all", shown);
        // Alliance chat reaches the sender's alliance only, and this player has none.
        Assert.DoesNotContain("secret plans", shown);
    }

    [Fact]
    public void ClickingANameInChatOpensThatPlayersProfile()
    {
        var (email, name) = Game.NewUser();
        // The assertions expect the chat line addressed as #1 to hold this player's own message,
        // so its profile is this player's.
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\n" + string.Format(Chat, "look at me")
            + "call NewChatPrefabLogic#1.OnUserNamePanelClick\nshow UserPanelPrefabLogic\n");
        Assert.Contains("UserPanelPrefabLogic/m_userName: " + name, shown);
        Assert.Contains("UserPanelPrefabLogic/m_level: 1", shown);
        Assert.Contains("UserPanelPrefabLogic/m_allianceName\n", shown);
    }

    [Fact]
    public void ButtonsShowAndHideTheirPanels()
    {
        // Each entry is a script, its toggle method, and the child path that appears in that
        // script's show only while the panel is open.
        var toggles = new (string script, string method, string panel)[]
        {
            ("SocialButtonLogic", "ToggleInventoryCanvas", "m_inventoryCanvas"),
            ("ShipsButtonLogic", "ToggleShipsPanel", "m_shipsPanel"),
            ("ResearchButtonLogic", "ToggleResearchPanel", "m_researchPanel"),
            ("BuildButtonLogic", "ToggleBuildPanel", "m_buildPanel"),
            ("SettingsButtonLogic", "ToggleSettingsPanel", "m_settingsPanel"),
        };
        // Every call is wrapped by a show before and after it, which fixes the order of views
        // counted below.
        string commands = "show ButtonsLogic\ncall ButtonsLogic.OnSpaceBaseClick\nshow ButtonsLogic\n"
            + "show CloseUILogic\ncall CloseUILogic.CloseCurrentUIClick\nshow CloseUILogic\n";
        foreach (var (script, method, _) in toggles)
            commands += $"show {script}\ncall {script}.{method}\nshow {script}\n";
        // Each show starts with the script's own line; View(i) is the i-th show.
        var views = Regex.Split(Game.Play(commands), @"(?m)^(?=\w+( \(inactive\))?\n)").Where(v => v.Length > 0).ToArray();
        string View(int i) => views[i];
        Assert.Contains("ButtonsLogic/m_groundBase\n", View(0));
        Assert.DoesNotContain("ButtonsLogic/m_groundBase\n", View(1));
        Assert.Contains("ButtonsLogic/m_spaceBase\n", View(1));
        Assert.DoesNotContain("ButtonsLogic/m_galaxy\n", View(1));
        Assert.Contains("CloseUILogic/m_currentObject\n", View(2));
        Assert.Contains("CloseUILogic/m_childrenObjects[0]\n", View(2));
        // After CloseCurrentUIClick the script prints no children at all, so the whole view is its
        // name line.
        Assert.Equal("CloseUILogic\n", View(3));
        for (int i = 0; i < toggles.Length; i++)
        {
            string panel = toggles[i].script + "/" + toggles[i].panel + "\n";
            // Toggle i is shown at views 4+2i and 5+2i; for example the research toggle (i = 2)
            // uses views 8 and 9. Comparing the two Contains results only checks that the panel
            // flipped, so the test holds whether it starts open or closed.
            Assert.NotEqual(View(4 + 2 * i).Contains(panel), View(5 + 2 * i).Contains(panel));
        }
    }

    [Fact]
    public void EffectsRunWithTheFrames()
    {
        string shown = Game.Play(@"show CircleSlider
            frames 20
            show CircleSlider
            frames 90
            show CircleSlider
            set SimpleProgress1.speed 2
            frames 10
            show SimpleProgress1
            show SliderRunTo1
            frames 110
            show SliderRunTo1
            call SliderValuePass.UpdateProgress 0.42
            show SliderValuePass
            show JustRotate
            frames 9
            show JustRotate
            show AutoDestroyPS
            scene
            frames 110
            scene
            show PreviousAndNext_Shield02fx
            scene
            key d
            scene
            key a
            key a
            scene
            ");
        var percents = Regex.Matches(shown, @"CircleSlider/progress: (\d+)%").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        // Three readings: the second must be above the first after 20 frames, and the third below
        // the second after another 90 frames.
        Assert.True(percents[1] > percents[0] && percents[2] < percents[1], string.Join(",", percents));
        // With speed 2, ten frames must leave the fill between 0.1 and just under 1.
        Assert.Matches(@"SimpleProgress1: \[fill 0\.[1-9]", shown);
        Assert.Contains("SliderRunTo1: [value 1.0", shown);
        Assert.Contains("SliderValuePass: 42%", shown);
        Assert.Contains("JustRotate: [rotation (0.00, 0.00, 2.", shown);
        // Each scene command prints a scripts line; the first comes before the 110 frames and the
        // second after, so AutoDestroyPS must be gone by then.
        var scripts = Regex.Matches(shown, "scripts: (.*)").Select(m => m.Groups[1].Value).ToArray();
        Assert.Contains("AutoDestroyPS", scripts[0]);
        Assert.DoesNotContain("AutoDestroyPS", scripts[1]);
        // The lazy match captures the first Prefab[n] on each objects line that has one. Expected
        // order: Prefab[0] at first, d steps to Prefab[1], and two presses of a step back to 0 and
        // then to Prefab[15].
        var effects = Regex.Matches(shown, @"objects: .*?(Prefab\[\d+\])").Select(m => m.Groups[1].Value);
        Assert.Equal(new[] { "Prefab[0]", "Prefab[1]", "Prefab[15]" }, effects);
    }

    [Fact]
    public void TwoPushedMessagesInOneReadBothArrive()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        using var server = listener.AcceptTcpClient();
        // Each frame is ":start:", the payload length, ";" and the payload; 5 is the length of
        // "hello" and of "world".
        byte[] both = Encoding.UTF8.GetBytes(":start:5;hello:start:5;world");
        server.GetStream().Write(both, 0, both.Length);
        // The pause lets both frames reach the client before the read, so one read receives both.
        Thread.Sleep(100);
        Assert.Equal(new[] { "hello", "world" }, NetworkingLogic.ReadOnlyTCPData(client.GetStream()));
        listener.Stop();
    }

    [Fact]
    public void APushedMessageCutByTheClosedConnectionEndsTheRead()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        // Disposing the server socket right after writing ends the stream: the second frame
        // promises 10 characters but only "wor" arrives.
        using (var server = listener.AcceptTcpClient())
            server.GetStream().Write(Encoding.UTF8.GetBytes(":start:5;hello:start:10;wor"));
        // Reading on a task lets Wait fail after five seconds instead of hanging the run.
        var read = Task.Run(() => NetworkingLogic.ReadOnlyTCPData(client.GetStream()));
        Assert.True(read.Wait(5000), "the read did not end");
        Assert.Equal(new[] { "hello" }, read.Result);
        listener.Stop();
    }

    [Fact]
    public void TheListenersEndWhenTheirConnectionsClose()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The updates connection is accepted and closed at once, so its listener meets end of
        // stream.
        NetworkingLogic.m_asyncUpdatesClient = new TcpClient("127.0.0.1", port);
        NetworkingLogic.m_asyncUpdatesStream = NetworkingLogic.m_asyncUpdatesClient.GetStream();
        listener.AcceptTcpClient().Close();
        NetworkingLogic.m_portBattleClient = new TcpClient("127.0.0.1", port);
        NetworkingLogic.m_portBattleStream = NetworkingLogic.m_portBattleClient.GetStream();
        // The battle connection stays open for the whole test, so only OnDestroy can end its
        // listener.
        using var battleServer = listener.AcceptTcpClient();
        var background = new BackgroundLogic();
        var updates = new Thread(background.AsyncUpdatesTCPListener) { IsBackground = true };
        var battle = new Thread(background.PortBattleTCPListener) { IsBackground = true };
        updates.Start();
        battle.Start();
        Assert.True(updates.Join(5000), "the updates listener did not end when the server closed");
        // The scene unloads: Unity destroys the script while the battle connection is open.
        typeof(BackgroundLogic).GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(background, null);
        Assert.True(battle.Join(5000), "the battle listener did not end at destroy");
        listener.Stop();
    }

    [Fact]
    public void ARequestConnectionTheServerClosedReadsEmptyAndIsMadeAgain()
    {
        // Set before ConnectToServer so the request connection goes to the loopback server.
        NetworkingLogic.m_serverAddress = "127.0.0.1";
        NetworkingLogic.ConnectToServer();
        // The connection ends: the server closes its side, and writing fails.
        NetworkingLogic.m_client.Client.Shutdown(SocketShutdown.Send);
        // The closed read side gives an empty string rather than an exception.
        Assert.Equal("", NetworkingLogic.TryGetData());
        var ping = new Dictionary<string, string> { ["type"] = "send_ping", ["token"] = "" };
        // The request is answered with "pong", so SendAndReceiveData must have made a working
        // connection again after the failed one.
        Assert.Equal("pong", NetworkingLogic.SendAndReceiveData(ping));
        // Called last, as the application would on exit, after this test used the static
        // connection fields.
        NetworkingLogic.OnApplicationQuit();
    }
}
