using System.Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game the way a user does: the player program with typed commands, against the server
// stand-in on loopback (one server for the whole run; the tests share its fixed ports).
public static class Game
{
    static readonly string s_root = FindRoot();
    static readonly string s_config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
    static Process s_server;
    /// <summary>What the server stand-in has logged: stream connections and pings.</summary>
    public static readonly List<string> ServerLog = new List<string>();

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "Game.csproj")))
            dir = dir.Parent;
        return dir.FullName;
    }

    static string Dll(string project) => Path.Combine(s_root, "stubs", project, "bin", s_config, "net10.0", project + ".dll");

    /// <summary>Starts the server stand-in once, and waits until it listens.</summary>
    public static void StartServer()
    {
        lock (s_root)
        {
            if (s_server != null)
                return;
            s_server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Dll("GameServer")}\"") { RedirectStandardOutput = true, RedirectStandardError = true });
            s_server.ErrorDataReceived += (_, e) => { lock (ServerLog) ServerLog.Add(e.Data); };
            s_server.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (_, _) => s_server.Kill();
            while (!(s_server.StandardOutput.ReadLine() ?? "listening").Contains("listening")) { }
        }
    }

    /// <summary>
    /// Runs the player with these commands, one a line, and returns what it printed. Each run
    /// has its own PlayerPrefs folder unless one is given.
    /// </summary>
    public static string Play(string commands, string prefs = null, string server = "127.0.0.1")
    {
        var start = new ProcessStartInfo("dotnet", $"\"{Dll("Player")}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.Environment["GAME_SERVER_ADDRESS"] = server;
        start.Environment["XDG_CONFIG_HOME"] = prefs ?? NewPrefs();
        using var player = Process.Start(start);
        var error = player.StandardError.ReadToEndAsync();
        player.StandardInput.Write(commands);
        player.StandardInput.Close();
        string output = player.StandardOutput.ReadToEnd();
        Assert.True(player.WaitForExit(60000), "the player did not exit");
        return output + error.Result;
    }

    public static string SignUp(string email, string name, string password = "secret123") => $@"
        call UserSignUpLogic.ToggleSignUpPanel
        set UserSignUpLogic.m_emailInputField {email}
        call UserSignUpLogic.ChangeEmail
        set UserSignUpLogic.m_passwordInputField {password}
        call UserSignUpLogic.ChangePassword
        set UserSignUpLogic.m_usernameInputField {name}
        call UserSignUpLogic.ChangeUsername
        call UserSignUpLogic.SendUserSignUpData
        ";

    public static string SignIn(string email, string password = "secret123") => $@"
        set UserSignInLogic.m_emailInputField {email}
        call UserSignInLogic.ChangeEmail
        set UserSignInLogic.m_passwordInputField {password}
        call UserSignInLogic.ChangePassword
        call UserSignInLogic.SendUserSignInData
        ";

    public static string NewPrefs() => Directory.CreateTempSubdirectory("prefs").FullName;

    /// <summary>A fresh account's email and username.</summary>
    public static (string email, string name) NewUser()
    {
        string id = Guid.NewGuid().ToString("N").Substring(0, 8);
        return ($"p{id}@example.com", "u" + id);
    }
}
