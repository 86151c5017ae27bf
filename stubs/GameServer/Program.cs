// Stand-in for the game's server: listens on 127.0.0.1 (5000 TLS requests, 5002 battle stream, 5003 async updates).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

static class Program
{
    static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

    static void Main()
    {
        var game = new Game(Path.Combine(AppContext.BaseDirectory, "world.json"));
        X509Certificate2 certificate = Certificate.CreateAndTrust();

        TcpListener requests = Listen(5000), battle = Listen(5002), updates = Listen(5003);
        Run(() => Accept(requests, client => ServeRequests(client, certificate, game)));
        // Registered at once on accept: a push connection belongs to whoever signed in last.
        Run(() => Accept(battle, client => game.AddPushConnection(client, battleStream: true), ownThread: false));
        Run(() => Accept(updates, client => game.AddPushConnection(client, battleStream: false), ownThread: false));
        Console.WriteLine("listening on 127.0.0.1:5000, 5002, 5003");

        Thread.Sleep(Timeout.Infinite);
    }

    static TcpListener Listen(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        return listener;
    }

    /// <summary>Each connection blocks on its socket, so each gets its own thread rather than a pool one.</summary>
    public static void Run(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

    static void Accept(TcpListener listener, Action<TcpClient> serve, bool ownThread = true)
    {
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            client.NoDelay = true;
            if (ownThread)
                Run(() => serve(client));
            else
                serve(client);
        }
    }

    /// <summary>
    /// Reads JSON objects one after another off the TLS stream (the client sends no framing) and
    /// writes each reply as "length;payload", the length counting the payload's characters.
    /// </summary>
    static void ServeRequests(TcpClient client, X509Certificate2 certificate, Game game)
    {
        using (client)
        using (var ssl = new SslStream(client.GetStream(), false))
        {
            try
            {
                ssl.AuthenticateAsServer(certificate, false, SslProtocols.None, false);
                string json;
                while ((json = ReadObject(ssl)) != null)
                {
                    string reply;
                    // A request the stand-in can't take is refused, as the client reads -1, and the connection stays.
                    try { reply = game.Handle(JsonConvert.DeserializeObject<Dictionary<string, string>>(json)); }
                    catch (Exception e) { Console.Error.WriteLine("request refused: " + e.Message); reply = "-1"; }
                    if (reply == null)
                        continue;
                    ssl.Write(Utf8.GetBytes(reply.Length + ";" + reply));
                    ssl.Flush();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("request connection closed: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Returns the next top-level JSON object, found by counting braces outside strings (UTF-8
    /// continuation bytes never look like '{', '}', '"' or '\'), or null at the end of the stream.
    /// Reads one byte at a time from SslStream's own buffer, so it never waits for bytes past the object.
    /// </summary>
    static string ReadObject(Stream stream)
    {
        var bytes = new MemoryStream();
        int depth = 0;
        bool inString = false, escaped = false;
        int b;
        while ((b = stream.ReadByte()) != -1)
        {
            if (depth == 0 && b != '{')
                continue;
            bytes.WriteByte((byte)b);
            if (inString)
            {
                if (escaped) escaped = false;
                else if (b == '\\') escaped = true;
                else if (b == '"') inString = false;
            }
            else if (b == '"') inString = true;
            else if (b == '{') depth++;
            else if (b == '}' && --depth == 0)
                return Utf8.GetString(bytes.ToArray());
        }
        return null;
    }
}
