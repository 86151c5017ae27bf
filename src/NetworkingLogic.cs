/*
 * Keeps one static TLS connection to the game server and runs request-reply exchanges over it. It
 * also reads framed messages from two plain TCP streams. ConnectToServer opens the socket on port
 * 5000, records in NetworkAndGameInfoLogic.m_onlineStatus whether that worked, and on success
 * wraps the socket in an SslStream. SendAndReceiveData writes a JSON object and reads back a reply
 * framed as a length, a semicolon and the text. Every field is static, so all callers share the
 * one connection and the authentication token. ReadOnlyTCPData splits a stream into messages that
 * each begin with ':start:', a length and a semicolon.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;

public class NetworkingLogic : MonoBehaviour
{
    /// <summary>
    /// Upper bound on the bytes taken by one Read. Longer replies arrive over several reads, which
    /// the read loops join.
    /// </summary>
    public static int MAX_BUFFER_SIZE = 65535;

    /// <summary>
    /// Shared by every caller. ConnectToServer replaces the client and stream, and the sign-in and
    /// sign-up code set the token after a successful reply.
    /// </summary>
    public static TcpClient m_client;
    public static SslStream m_stream;
    public static string m_authenticationToken;
    // The server's address: the GAME_SERVER_ADDRESS setting, else the game's own server.
    public static string m_serverAddress = Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") ?? "203.0.113.10";

    /// <summary>
    /// Plain streams read by ReadPortBattleTCPData and TryReadAsyncUpdatesData. While a stream is
    /// null, ReadOnlyTCPData logs the NullReferenceException and returns an empty list.
    /// </summary>
    public static TcpClient m_portBattleClient;
    public static NetworkStream m_portBattleStream;
    public static TcpClient m_asyncUpdatesClient;
    public static NetworkStream m_asyncUpdatesStream;

    /// <summary>
    /// Connects once when the component starts. Later reconnects come from SendAndReceiveData after
    /// a send fails.
    /// </summary>
    void Start()
    {
        ConnectToServer();
    }

    /// <summary>
    /// Certificate callback for the SslStream. The handshake goes on only when no name, chain or
    /// availability error was reported, so any such error makes AuthenticateAsClient fail.
    /// </summary>
    public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    public static void ConnectToServer()
    {
        bool canConnectToServer = true;

        try
        {
            // The constructor connects at once. A refused or unreachable server throws
            // SocketException, which marks the game offline instead of escaping.
            m_client = new TcpClient(m_serverAddress, 5000);
        }
        catch (SocketException)
        {
            canConnectToServer = false;
        }

        NetworkAndGameInfoLogic.m_onlineStatus = canConnectToServer;
        if (NetworkAndGameInfoLogic.m_onlineStatus)
        {
            // The TLS layer is built only on a live socket, and the server address is also the
            // host name checked against the certificate.
            m_stream = new SslStream(m_client.GetStream(), false, ValidateServerCertificate, null);
            m_stream.AuthenticateAsClient(m_serverAddress);
        }
    }

    /// <summary>
    /// Closes the TLS stream before the socket under it. The null checks cover a first connection
    /// that never succeeded. SendAndReceiveData also calls this when its retry fails.
    /// </summary>
    public static void OnApplicationQuit()
    {
        Debug.Log("EXITING!!!");
        if (m_stream != null)
            m_stream.Close();
        if (m_client != null)
            m_client.Close();
        Debug.Log("closed");
    }

    /// <summary>
    /// Sends the dictionary as one JSON object with no length prefix. Returns 1 on success, or -1
    /// to -5 for a missing stream, a null argument, a socket error, an I/O error or a disposed
    /// stream. Callers only test whether the code is positive.
    /// </summary>
    public static int TrySendData(Dictionary<string, string> dictionary)
    {
        try
        { 
            byte[] messageBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dictionary));

            m_stream.Write(messageBytes, 0, messageBytes.Length);
        }
        catch (NullReferenceException) { return -1; }
        catch (ArgumentNullException) { return -2; }
        catch (SocketException) { return -3; }
        catch (IOException) { return -4; }
        catch (ObjectDisposedException) { return -5; }

        return 1;
    }


    /// <summary>
    /// Reads one reply framed as '&lt;length&gt;;&lt;text&gt;'. Example: a first read of '5;hello'
    /// gives messageSize 5 and fullMessage 'hello', so the loop is skipped. Had only '5;he'
    /// arrived, the loop would read until 'llo' was appended. Returns an empty string if nothing
    /// arrives or the link closes mid-reply.
    /// </summary>
    public static string TryGetData()
    {
        byte[] buffer = new byte[NetworkingLogic.MAX_BUFFER_SIZE];
        int bytes = 0;
        string receivedData = "-1";
        try
        {
            bytes = m_stream.Read(buffer, 0, NetworkingLogic.MAX_BUFFER_SIZE);
            receivedData = Encoding.UTF8.GetString(buffer, 0, bytes);
        }
        catch (NullReferenceException) { Debug.Log("in null reference exception");  }
        catch (ArgumentNullException e) { Debug.Log("ArgumentNullException: " + e); }
        catch (SocketException sockE) { Debug.Log("SocketException: " + sockE); }
        catch (IOException ioE) { Debug.Log("IOException: " + ioE); }

        int messageSize = 0;
        string fullMessage = "";
        // Nothing read: the connection has closed.
        if (bytes > 0)
        {
            // Text after the first semicolon is payload already received; the digits before it are
            // the target length.
            fullMessage = fullMessage + receivedData.Substring(receivedData.IndexOf(";") + 1);
            receivedData = receivedData.Substring(0, receivedData.IndexOf(";"));
            messageSize = Int32.Parse(receivedData);
        }
        else return "";

        // Compares the length with the count of decoded characters gathered so far.
        while (fullMessage.Length < messageSize)
        {
            buffer = new byte[NetworkingLogic.MAX_BUFFER_SIZE];
            try
            {
                bytes = m_stream.Read(buffer, 0, NetworkingLogic.MAX_BUFFER_SIZE);
            }
            catch (IOException) { bytes = 0; }
            // The connection closed before the whole reply arrived.
            if (bytes == 0)
                return "";
            fullMessage = fullMessage + Encoding.UTF8.GetString(buffer, 0, bytes);
        }

        return fullMessage;
    }

    /// <summary>
    /// Makes at most two attempts. If the first send fails it reconnects and tries once more; if
    /// that also fails it closes the connection and returns an empty string. A successful send
    /// always waits in TryGetData for the reply.
    /// </summary>
    public static string SendAndReceiveData(Dictionary<string, string> dictionary)
    {
        if (TrySendData(dictionary) > 0)
        {
            return TryGetData();
        }
        else
        {
            ConnectToServer();
            if (TrySendData(dictionary) > 0)
            {
                return TryGetData();
            }
            else
            {
                OnApplicationQuit();
                return "";
            }
        }
    }

    /// <summary>
    /// Splits a stream into messages of the form ':start:&lt;length&gt;;&lt;text&gt;', several of
    /// which can share one read, and drops anything before the first ':start:'. Trace for
    /// ':start:3;abc:start:2;de': dataLeft starts at 3. The text 'abc:start:2;de' holds another
    /// header, so 'abc' is taken and dataLeft falls to 0. The next header adds 2 and leaves 'de',
    /// whose length equals dataLeft, so the result is ['abc','de'].
    /// </summary>
    public static List<string> ReadOnlyTCPData(NetworkStream stream)
    {
        Debug.Log("in!!!");
        List<string> out_data = new List<string>();

        byte[] buffer = new byte[NetworkingLogic.MAX_BUFFER_SIZE];
        int bytes = 0;
        string receivedData = "-1";

        try
        {
            bytes = stream.Read(buffer, 0, NetworkingLogic.MAX_BUFFER_SIZE);
            receivedData = Encoding.UTF8.GetString(buffer, 0, bytes);
        }
        catch (NullReferenceException) { Debug.Log("in null reference exception"); }
        catch (ArgumentNullException e) { Debug.Log("ArgumentNullException: " + e); }
        catch (SocketException sockE) { Debug.Log("SocketException: " + sockE); }
        catch (IOException ioE) { Debug.Log("IOException: " + ioE); }
        catch (ObjectDisposedException) { Debug.Log("the connection was closed"); }

        // Nothing read: the connection has closed, and no message is returned.
        if (bytes == 0)
        {
            return out_data;
        }



        string newData = receivedData.Substring(receivedData.IndexOf(";") + 1);
        Debug.Log("newData");
        Debug.Log(receivedData);
        receivedData = receivedData.Substring(0, receivedData.IndexOf(";"));
        receivedData = receivedData.Substring(receivedData.IndexOf(":start:") + 7);
        int dataLeft = Int32.Parse(receivedData);
        Debug.Log(newData.Length);
        Debug.Log(dataLeft);

        // dataLeft is the length still owed. Text is taken when it matches that length exactly, or
        // up to the next header; otherwise more bytes are read.
        while (dataLeft > 0)
        {
            Debug.Log("data sizes");
            Debug.Log(dataLeft);
            Debug.Log(newData.Length);
            if (newData.Length == dataLeft)
            {
                out_data.Add(newData);
                dataLeft -= newData.Length;
            }
            else if (newData.Contains(":start:"))
            {
                string current_data = newData.Substring(0, newData.IndexOf(":start:"));
                out_data.Add(current_data);
                dataLeft -= current_data.Length;

                newData = newData.Substring(newData.IndexOf(":start:"));
                // Reads the next header's length from between ':start:' and its semicolon and adds
                // it to what is owed.
                dataLeft += Int32.Parse(newData.Substring(":start:".Length, newData.IndexOf(";") - ":start:".Length));
                newData = newData.Substring(newData.IndexOf(";") + 1);
            }
            else
            {
                buffer = new byte[NetworkingLogic.MAX_BUFFER_SIZE];
                try
                {
                    bytes = stream.Read(buffer, 0, NetworkingLogic.MAX_BUFFER_SIZE);
                }
                catch (IOException) { bytes = 0; }
                catch (ObjectDisposedException) { bytes = 0; }
                // The connection closed mid-message: the messages read whole are returned.
                if (bytes == 0)
                    break;

                newData = newData + Encoding.UTF8.GetString(buffer, 0, bytes);

                Debug.Log("more new data");
                Debug.Log(newData);
            }
        }



        Debug.Log("out!!!");
        return out_data;
    }

    /// <summary>
    /// Thin wrappers that pick which shared stream ReadOnlyTCPData reads.
    /// </summary>
    public static List <string> ReadPortBattleTCPData()
    {
        return ReadOnlyTCPData(m_portBattleStream);
    }

    public static List<string> TryReadAsyncUpdatesData()
    {
        return ReadOnlyTCPData(m_asyncUpdatesStream);
    }

    /// <summary>
    /// Sends the stored token as a ping over the main connection. The reply is read and discarded,
    /// which keeps later replies framed in step.
    /// </summary>
    public static void SendPing()
    {
        Dictionary<string, string> sendInformation = new Dictionary<string, string>();
        sendInformation.Add("type", "send_ping");
        sendInformation.Add("token", NetworkingLogic.m_authenticationToken);

        NetworkingLogic.SendAndReceiveData(sendInformation);
    }
}
