/*
 * Shows connection and build status in the menu. Start fetches the server build version and starts
 * a Discord activity. Update pumps Discord callbacks every frame and, while the static
 * m_onlineStatus is true, refreshes the status widgets. Each refresh times
 * NetworkingLogic.SendPing as the ping, colours it through GetPingImageColor, and compares the
 * server version with the client's hard-coded version to mark the build up to date or not. Sprites
 * are loaded by name from Resources under "UI/".
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using TMPro;
using Discord;

public class NetworkAndGameInfoLogic : MonoBehaviour
{
  // Discord application id
  private const long DiscordApplicationId = 0L;

  private string m_buildVersion;
  public GameObject m_onlineStatusInputField, m_onlineStatusImage,
    m_pingInputField, m_pingImage, m_buildInfoInputField, m_buildInfoImage, m_buildStatusInputField, m_buildStatusImage;
  /// <summary>
  /// Counts every frame regardless of online state, so refreshes happen only on counter values 0,
  /// 150, 300 and so on, and only while m_onlineStatus is true.
  /// </summary>
  private int m_numberOfFramesSinceUpdate;
  public static bool m_onlineStatus;

  Discord.Discord discord;

  // Start is called before the first frame update
  private void Start()
  {
    m_buildVersion = GetBuildVersionNetworkingCall();
    InitDiscord();
  }

  public void InitDiscord()
  {
    Debug.Log("initializing discord");
    this.discord = new Discord.Discord(DiscordApplicationId, (System.UInt64)Discord.CreateFlags.Default);
    Debug.Log(this.discord);
    Debug.Log(this.discord == null);
    if (this.discord != null)
    {
      var activityManager = this.discord.GetActivityManager();
      var activity = new global::Discord.Activity
      {
        State = "Dealing with bugs..."
      };
      activityManager.UpdateActivity(activity, (res) =>
      {
        if (res == global::Discord.Result.Ok)
        {
          Debug.LogError("Everything is fine!");
        }
      });
    }

  }

  // Update is called once per frame
  private void Update()
  {
    // Runs every frame so queued Discord results, such as the activity update callback, are
    // delivered.
    this.discord.RunCallbacks();
    if (m_onlineStatus && m_numberOfFramesSinceUpdate % 150 == 0)
    {
        SetNetworkAndGameInfoLogic();
    }
    ++m_numberOfFramesSinceUpdate;
  }

  public string GetPingImageColor(double pingTime)
  {
    string imageColor = "Point_Red";

    // Thresholds in milliseconds: 150 gives Point_Blue, 250 gives Point_Yellow, and 400 or more
    // stays Point_Red.
    if (pingTime < 200)
    {
      imageColor = "Point_Blue";
    }
    else if (pingTime < 400)
    {
      imageColor = "Point_Yellow";
    }

    return imageColor;
  }

  public string GetBuildVersionNetworkingCall()
  {
    var buildVersionDictionary = new Dictionary<string, string>();
    buildVersionDictionary.Add("type", "get/build_version");

    return NetworkingLogic.SendAndReceiveData(buildVersionDictionary);
  }

  public string GetBuildVersion()
  {
    return m_buildVersion;
  }

  public void SetNetworkAndGameInfoLogic()
  {
    Debug.Log(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json"));
    string currentVersion = "v0.0.1t";
    if (m_onlineStatus)
    {
      // Ping server
      var time = System.DateTime.Now;
      NetworkingLogic.SendPing();
      // Wall-clock time around SendPing, so it includes the whole send and any wait inside that
      // call, not just network travel.
      var ping = System.DateTime.Now - time;

      m_buildVersion = GetBuildVersion();

      m_onlineStatusInputField.GetComponent<TMP_InputField>().text = "Online";
      m_onlineStatusImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Point_Blue");
      m_pingInputField.GetComponent<TMP_InputField>().text = ((int)ping.TotalMilliseconds).ToString() + " ms";
      string pingImageColor = GetPingImageColor(ping.TotalMilliseconds);
      m_pingImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/" + pingImageColor);
      // Point_Blue only when the server string equals currentVersion exactly; any other value,
      // including one differing only in case, is Point_Red.
      string buildVersionColor = m_buildVersion == currentVersion ? "Point_Blue" : "Point_Red";
      UnityEngine.Debug.Log("UI/" + buildVersionColor);
      m_buildInfoImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/" + buildVersionColor);
      m_buildStatusInputField.GetComponent<TMP_InputField>().text = m_buildVersion == currentVersion ? "Up To Date" : "Out Of Date";
      m_buildStatusImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/" + buildVersionColor);
    }
    else
    {
      m_onlineStatusInputField.GetComponent<TMP_InputField>().text = "Offline";
      m_onlineStatusImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Point_Red");
      m_pingInputField.GetComponent<TMP_InputField>().text = "N/A";
      m_pingImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Point_Red");
      m_buildInfoImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Point_Red");
      m_buildStatusInputField.GetComponent<TMP_InputField>().text = "N/A";
      m_buildStatusImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Point_Red");
    }


    // Set after both branches, so the field shows the client version even when offline.
    m_buildInfoInputField.GetComponent<TMP_InputField>().text = currentVersion;
  }
}
