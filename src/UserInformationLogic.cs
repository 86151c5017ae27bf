/*
 * Shows the signed-in player's name, alliance, level, experience and avatar, and applies level
 * changes pushed from elsewhere. Initialize fetches each field from the server in turn and must
 * finish before Update, because Update relies on the mutex and queue it creates. AddAsyncUpdate
 * queues pushed updates under the mutex and raises a flag, and Update applies one queued update
 * per frame while the flag is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class UserInformationLogic : MonoBehaviour
{
    Mutex m_userInformationMutex;
    Queue<Dictionary<string, object>> m_asyncUpdatesQueue;
    /// <summary>
    /// Set when something is queued, and recomputed after each dequeue so a backlog is drained over
    /// later frames.
    /// </summary>
    bool m_readyForAsyncUpdate;

    public Text m_userName;
    public Text m_allianceName;
    public Text m_level;
    public Text m_experiencePercentage;
    public GameObject m_userAvi;
    public GameObject m_requestedUserPanel;

    public void Initialize()
    {
        m_userInformationMutex = new Mutex();
        m_asyncUpdatesQueue = new Queue<Dictionary<string, object>>();
        m_readyForAsyncUpdate = false;
        // The name must be fetched before LoadAvi, which picks the avatar from the name's length.
        GetUserName();
        GetUserAllianceName();
        GetLevel();
        GetExperience();
        LoadAvi();
    }

    // Update is called once per frame
    void Update()
    {
        if (m_readyForAsyncUpdate)
        {
            PerformAsyncUpdate();
        }
    }

    public void AddAsyncUpdate(Dictionary<string, object> updatesDictionary)
    {
        if (!m_userInformationMutex.WaitOne())
        {
            return;
        }
        m_asyncUpdatesQueue.Enqueue(updatesDictionary);
        m_readyForAsyncUpdate = true;
        m_userInformationMutex.ReleaseMutex();
    }

    private void PerformAsyncUpdate()
    {
        if (!m_userInformationMutex.WaitOne())
        {
            return;
        }
        m_readyForAsyncUpdate = false;
        Dictionary<string, object> updatesDictionary = m_asyncUpdatesQueue.Dequeue();
        // With two items queued, the first call leaves one and keeps the flag true, and the next
        // frame takes the last and clears it.
        m_readyForAsyncUpdate = m_asyncUpdatesQueue.Count > 0;
        if (updatesDictionary.ContainsKey("new_level"))
        {
            // The value is shown as its JSON text, so a number 5 displays as 5, but a string would
            // keep its quotes.
            m_level.text = JsonConvert.SerializeObject(updatesDictionary["new_level"]);
        }
        m_userInformationMutex.ReleaseMutex();
    }

    public void GetUserName()
    {
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "get/user_name");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);

        string incomingMessage = NetworkingLogic.SendAndReceiveData(keyValuePairs);
        m_userName.text = incomingMessage;
    }

    public void GetUserAllianceName()
    {
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "get/user_alliance_name");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);

        string incomingMessage = NetworkingLogic.SendAndReceiveData(keyValuePairs);
        m_allianceName.text = incomingMessage;
    }

    public void GetExperience()
    {
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "get/user_experience");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);

        string incomingMessage = NetworkingLogic.SendAndReceiveData(keyValuePairs);
        Debug.Log(incomingMessage);
        // The server reply is shown as-is, with no parsing.
        m_experiencePercentage.text = incomingMessage;
    }

    public void GetLevel()
    {
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "get/user_level");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);

        string incomingMessage = NetworkingLogic.SendAndReceiveData(keyValuePairs);
        m_level.text = incomingMessage;
    }

    public void LoadAvi()
    {
        // The avatar index is the name length mod 3, so a 7-character name loads "UserAvi/Avi1".
        string imageIndex = (m_userName.GetComponent<Text>().text.Length % 3).ToString();

        m_userAvi.GetComponent<Image>().sprite = Resources.Load<Sprite>("UserAvi/Avi" + imageIndex);
    }
}
