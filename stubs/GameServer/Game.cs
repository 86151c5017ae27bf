// Stand-in for the game's server: accounts, sessions, each player's world, and the pushes on 5002/5003.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed class Account
{
    public int Id;
    public string Email, UserName, Salt, PasswordHash, RememberMeToken = "";
    public JObject Profile;   // level, experience, permissions, alliance_name, alliance_image_index
    public JObject World;     // this player's state, each screen's under its own keys (world.json "new_player.world")
    public long LastOnline;   // Unix seconds of the player's latest request
}

/// <summary>Marks a Game method <c>string M(Account me, Dictionary&lt;string, string&gt; request)</c> as the handler of these request types.</summary>
[AttributeUsage(AttributeTargets.Method)]
sealed class HandlesAttribute : Attribute
{
    public readonly string[] Types;
    public HandlesAttribute(params string[] types) => Types = types;
}

/// <summary>A 5002 or 5003 connection: messages go out one at a time as ":start:length;payload".</summary>
sealed class PushConnection
{
    public Account Owner;
    public bool BattleStream;
    public NetworkStream Stream;
    public BlockingCollection<string> Outbox = new BlockingCollection<string>();
}

sealed partial class Game
{
    const int AsyncChat = 200;

    readonly object m_lock = new object();
    readonly string m_buildVersion;
    readonly JObject m_newPlayer;
    /// <summary>world.json "catalogues": kept once, shared by every player.</summary>
    readonly JObject m_catalogues;
    readonly Dictionary<string, Func<Account, Dictionary<string, string>, string>> m_handlers = new Dictionary<string, Func<Account, Dictionary<string, string>, string>>();
    readonly List<(DateTime due, Action work)> m_timers = new List<(DateTime, Action)>();
    readonly Dictionary<string, Account> m_accountsByEmail = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<int, Account> m_accountsById = new Dictionary<int, Account>();
    readonly Dictionary<string, Account> m_sessions = new Dictionary<string, Account>();
    readonly List<PushConnection> m_pushConnections = new List<PushConnection>();
    Account m_latestSignedIn;

    public Game(string worldFile)
    {
        JObject world = JObject.Parse(File.ReadAllText(worldFile));
        m_buildVersion = (string)world["build_version"];
        m_newPlayer = (JObject)world["new_player"];
        m_catalogues = (JObject)world["catalogues"];
        foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            foreach (string type in method.GetCustomAttribute<HandlesAttribute>()?.Types ?? Array.Empty<string>())
                m_handlers.Add(type, (Func<Account, Dictionary<string, string>, string>)method.CreateDelegate(typeof(Func<Account, Dictionary<string, string>, string>), this));
        Program.Run(RunTimers);
    }

    /// <summary>Returns the reply text, or null when the request gets no reply (send_chat).</summary>
    public string Handle(Dictionary<string, string> request)
    {
        string type = Field(request, "type");
        lock (m_lock)
        {
            switch (type)
            {
                case "get/build_version": return m_buildVersion;
                case "send_ping":
                    m_sessions.TryGetValue(Field(request, "token"), out Account pinger);
                    Console.Error.WriteLine("ping from " + (pinger?.UserName ?? "nobody"));
                    return "pong";
                case "user_sign_up": return SignUp(request);
                case "user_sign_in": return SignIn(request);
                case "forgot_password": return "1";
                case "get/remember_me_token":
                    return m_accountsByEmail.TryGetValue(Field(request, "email"), out Account kept) ? kept.RememberMeToken : "";
            }

            m_sessions.TryGetValue(Field(request, "token"), out Account me);
            if (type == "send_chat")
            {
                if (me != null)
                    SendChat(me, Field(request, "chat"), Field(request, "chat_type"));
                return null;
            }
            if (me == null)
                return "-1";
            me.LastOnline = Now;

            switch (type)
            {
                case "reset_password":
                    if (Hash(me.Salt, Field(request, "old_password")) != me.PasswordHash || Field(request, "new_password") == "")
                        return "-1";
                    me.PasswordHash = Hash(me.Salt, Field(request, "new_password"));
                    return "1";
                case "get/user_name": return me.UserName;
                case "get/user_alliance_name": return AllianceOf(me);
                case "get/user_level": return me.Profile["level"].ToString();
                case "get/user_experience": return me.Profile["experience"].ToString();
                case "get/user_panel_information":
                    if (!int.TryParse(Field(request, "user_id"), out int userId) || !m_accountsById.TryGetValue(userId, out Account shown))
                        return "-1";
                    return JsonConvert.SerializeObject(new Dictionary<string, string>
                    {
                        { "user_id", shown.Id.ToString() },
                        { "level", shown.Profile["level"].ToString() },
                        { "user_name", shown.UserName },
                        { "alliance_name", AllianceOf(shown) },
                        { "alliance_image_index", AllianceOf(shown) == "" ? "-1" : shown.Profile["alliance_image_index"].ToString() },
                    });
                default:
                    return m_handlers.TryGetValue(type, out var handler) ? handler(me, request) : "-1";
            }
        }
    }

    string SignUp(Dictionary<string, string> request)
    {
        if (Field(request, "build_version") != m_buildVersion)
            return "update_to_newest_build";
        string email = Field(request, "email"), userName = Field(request, "username"), password = Field(request, "password");
        if (email == "" || userName == "" || password == "" || m_accountsByEmail.ContainsKey(email)
            || m_accountsById.Values.Any(a => string.Equals(a.UserName, userName, StringComparison.OrdinalIgnoreCase)))
            return "bad_sign_up";

        var account = new Account
        {
            Id = m_accountsById.Count + 1,
            Email = email,
            UserName = userName,
            Salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
            Profile = (JObject)m_newPlayer["profile"].DeepClone(),
            World = (JObject)m_newPlayer["world"].DeepClone(),
        };
        account.PasswordHash = Hash(account.Salt, password);
        m_accountsByEmail.Add(email, account);
        m_accountsById.Add(account.Id, account);
        return NewSession(account);
    }

    string SignIn(Dictionary<string, string> request)
    {
        if (Field(request, "build_version") != m_buildVersion)
            return "update_to_newest_build";
        if (!m_accountsByEmail.TryGetValue(Field(request, "email"), out Account account)
            || Hash(account.Salt, Field(request, "password")) != account.PasswordHash)
            return "bad_sign_in";
        if (Field(request, "remember_me_token") != "")
            account.RememberMeToken = Field(request, "remember_me_token");
        return NewSession(account);
    }

    string NewSession(Account account)
    {
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        m_sessions.Add(token, account);
        m_latestSignedIn = account;
        return token;
    }

    /// <summary>Global chat (type 0) goes to every connected player, alliance chat (type 1) to the sender's alliance.</summary>
    void SendChat(Account sender, string text, string chatType)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;
        bool allianceChat = chatType == "1";
        if (allianceChat && AllianceOf(sender) == "")
            return;
        string message = JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            { "async_update_type", AsyncChat },
            { "chat", new Dictionary<string, string>
                {
                    { "user_id", sender.Id.ToString() },
                    { "user_name", sender.UserName },
                    { "permissions", sender.Profile["permissions"].ToString() },
                    { "chat_type", allianceChat ? "1" : "0" },
                    { "chat", text },
                }
            },
        });
        foreach (PushConnection connection in m_pushConnections)
        {
            if (!connection.BattleStream && connection.Owner != null
                && (!allianceChat || AllianceOf(connection.Owner) == AllianceOf(sender)))
                connection.Outbox.Add(message);
        }
    }

    /// <summary>Sends a message to the player's async-updates stream (5003), or with battleStream to its battle stream (5002).</summary>
    void Push(Account to, object message, bool battleStream = false)
    {
        string text = message as string ?? JsonConvert.SerializeObject(message);
        foreach (PushConnection connection in m_pushConnections)
            if (connection.Owner == to && connection.BattleStream == battleStream)
                connection.Outbox.Add(text);
    }

    /// <summary>Runs the work under the game's lock once the time has passed (timed upgrades, builds, research, battle rounds).</summary>
    void After(double seconds, Action work) => m_timers.Add((DateTime.UtcNow.AddSeconds(seconds), work));

    void RunTimers()
    {
        while (true)
        {
            Thread.Sleep(50);
            lock (m_lock)
            {
                var due = m_timers.Where(t => t.due <= DateTime.UtcNow).ToList();
                m_timers.RemoveAll(due.Contains);
                foreach (var (_, work) in due)
                {
                    try { work(); }
                    catch (Exception e) { Console.Error.WriteLine("timed work failed: " + e); }
                }
            }
        }
    }

    static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    /// <summary>
    /// The client writes nothing on 5002/5003, so the connection is given to the player who signed
    /// in last.
    /// </summary>
    public void AddPushConnection(TcpClient client, bool battleStream)
    {
        var connection = new PushConnection { BattleStream = battleStream, Stream = client.GetStream() };
        lock (m_lock)
        {
            connection.Owner = m_latestSignedIn;
            m_pushConnections.Add(connection);
        }
        Console.Error.WriteLine((battleStream ? "battle" : "async updates") + " connection for " + (connection.Owner?.UserName ?? "nobody"));
        // Notices the client closing (it never sends anything) and stops the writer.
        Program.Run(() =>
        {
            try { while (connection.Stream.Read(new byte[256], 0, 256) > 0) { } }
            catch (Exception) { }
            Drop(connection);
        });
        Program.Run(() =>
        {
            using (client)
            {
                try
                {
                    foreach (string message in connection.Outbox.GetConsumingEnumerable())
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(":start:" + message.Length + ";" + message);
                        connection.Stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    Drop(connection);
                }
            }
        });
    }

    /// <summary>Under the lock, so that SendChat never adds to a finished outbox.</summary>
    void Drop(PushConnection connection)
    {
        lock (m_lock)
        {
            m_pushConnections.Remove(connection);
            if (!connection.Outbox.IsAddingCompleted)
                connection.Outbox.CompleteAdding();
        }
    }

    static string AllianceOf(Account account) => (string)account.Profile["alliance_name"] ?? "";

    internal static string Field(Dictionary<string, string> request, string name) =>
        request != null && request.TryGetValue(name, out string value) && value != null ? value : "";

    static string Hash(string salt, string password) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));
}
