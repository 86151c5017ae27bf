using System.Diagnostics;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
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
    /// has its own PlayerPrefs folder unless one is given, and runs under the given culture (LC_ALL) if any.
    /// </summary>
    public static string Play(string commands, string prefs = null, string server = "127.0.0.1", string culture = null)
    {
        var start = new ProcessStartInfo("dotnet", $"\"{Dll("Player")}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.Environment["GAME_SERVER_ADDRESS"] = server;
        start.Environment["XDG_CONFIG_HOME"] = prefs ?? NewPrefs();
        if (culture != null)
            start.Environment["LC_ALL"] = culture;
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

/// <summary>
/// Another player, signed in over the protocol as a second client would be: holds the other side
/// of trades, alliances, the coliseum and sent fleets. Sign it in before or after a player run,
/// not during one (a push stream belongs to whoever signed in last).
/// </summary>
public sealed class Client : IDisposable
{
    readonly TcpClient m_tcp = new TcpClient("127.0.0.1", 5000);
    readonly SslStream m_ssl;
    readonly StreamReader m_reader;
    public string Token = "";

    public Client()
    {
        m_ssl = new SslStream(m_tcp.GetStream(), false, NetworkingLogic.ValidateServerCertificate);
        m_ssl.AuthenticateAsClient("127.0.0.1");
        m_reader = new StreamReader(m_ssl, new UTF8Encoding(false));
    }

    /// <summary>Signs up a fresh account; its name is in Name.</summary>
    public static Client SignUp(out string name)
    {
        var (email, user) = Game.NewUser();
        name = user;
        return SignUp(email, user);
    }

    /// <summary>Signs up this account, for a test to prepare before the player signs in with the email.</summary>
    public static Client SignUp(string email, string name)
    {
        var client = new Client();
        client.Token = client.Send("user_sign_up", ("email", email), ("password", "secret123"), ("username", name), ("build_version", "v0.0.1t"));
        return client;
    }

    /// <summary>Sends a request with this client's token and returns the reply ("length;payload" read whole).</summary>
    public string Send(string type, params (string key, string value)[] fields)
    {
        var request = new Dictionary<string, string> { ["type"] = type, ["token"] = Token };
        foreach (var (key, value) in fields)
            request[key] = value;
        m_ssl.Write(Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(request)));
        m_ssl.Flush();
        string length = "";
        for (int c; (c = m_reader.Read()) != ';';)
            length += (char)c;
        var payload = new char[int.Parse(length)];
        m_reader.ReadBlock(payload, 0, payload.Length);
        return new string(payload);
    }

    public void Dispose()
    {
        m_ssl.Dispose();
        m_tcp.Dispose();
    }
}
