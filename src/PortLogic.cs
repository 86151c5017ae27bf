/*
 * Drives the port screen: it lists the player's fleets, shows the missions and lets the player
 * start a mission or join and leave the coliseum and tournament queues. Each server exchange
 * builds a dictionary holding a type and the auth token, passes it to
 * NetworkingLogic.SendAndReceiveData and parses the reply with Newtonsoft.Json. Initialize must
 * run first, since it creates the fleet list that the enable, disable, destroy, edit and fight
 * methods read. Each mode button shows its own panel and hides the other two, and both
 * OnFightClick and Update branch on which panel is showing. The two waiting flags carry queue
 * state between those calls, and Update polls each frame so it can move into the port battle view
 * when the server reports one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Newtonsoft.Json;

public class PortLogic : PortBaseBuildingLogic, ICommonFunctions
{
    /// <summary>
    /// Keeps a queue refresh to one request per 15-second mark. Update clears the flag after
    /// fetching and sets it again on any second that is not a multiple of 15, because Update runs
    /// many frames within the same second.
    /// </summary>
    private bool m_updateColiseumQueue = true;
    private bool m_updateTournamentQueue = true;

    /// <summary>
    /// Battle id from GetIsInPortBattle; any value above 0 counts as being in a port battle.
    /// </summary>
    private int m_portBaseBattleId;
    /// <summary>
    /// One-based number of the selected mission, or -1 when none is selected, which
    /// OnStartMissionClick treats as nothing to start.
    /// </summary>
    private int m_missionClick;
    public GameObject[] m_fleetPanels;
    public PortOptionFleetLogic m_fleet;
    /// <summary>
    /// Created in Initialize, so Initialize must run before any method that reads or changes
    /// fleets.
    /// </summary>
    private List<PortOptionFleetLogic> m_portOptionsFleets;
    public GameObject m_startBattleButtonText;

    // Missions
    public List<MissionPanelLogic> m_regularMissionPanels;

    // Top panels
    public GameObject m_portPanel;

    // Bottom panels
    public GameObject m_portOptionsPanel;
    public Transform m_portOptionsContentContainer;

    public GameObject m_spaceBase;

    public PortBattlePanelLogic m_portBattle;

    public PortBattleGridLogic m_portBattleGridLogic;

    // Missions panel
    public GameObject m_missionsPanel;

    // Coliseum stuff
    public GameObject m_coliseumPanel;
    public GameObject m_tournamentPanel;

    /// <summary>
    /// Set after a successful coliseum entry and cleared on removal; it chooses the Fight button's
    /// text and action and gates the battle check in Update.
    /// </summary>
    private bool m_isWaitingForColiseum;
    public GameObject m_coliseumTimerCountDown;
    public GameObject m_coliseumScrollView;
    public GameObject m_coliseumScrollbar;
    public Transform m_coliseumScrollViewContentContainer;
    public GameObject m_coliseumUserPrefab;

    // Tournament stuff
    private bool m_isWaitingForTournament;
    public GameObject m_tournamentTimerCountDown;
    public GameObject tournamentScrollView;
    public GameObject m_tournamentScrollBar;
    public Transform m_tournamentScrollViewContentContainer;
    public GameObject m_tournamentUserPrefab;

    private void Start()
    {

    }

    private void OnEnable()
    {
        // Resets the selection so a re-enabled screen starts with no mission chosen, matching the
        // dimmed panels below.
        m_missionClick = -1;
        foreach (var panel in m_regularMissionPanels)
        {
            var currColor = panel.GetComponent<Image>().color;

            // Alpha 0.5 marks a panel as unselected; OnMissionClick raises the chosen panel to 1.
            panel.GetComponent<Image>().color = new Color(currColor.r, currColor.g, currColor.b, 0.5f);
        }

        foreach (var i in m_fleetPanels)
        {
            var currColor = i.GetComponent<Image>().color;

            i.GetComponent<Image>().color = new Color(currColor.r, currColor.g, currColor.b, 0.5f);
        }
    }

    /// <summary>
    /// The list must exist before SetFleets adds to it; after that, the mission panels are filled
    /// from the server.
    /// </summary>
    public void Initialize(string fleetData)
    {
        m_portOptionsFleets = new List<PortOptionFleetLogic>();

        SetFleets(fleetData);
        GetAllMissionsData();
    }

    void Update()
    {
        var dateTime = DateTime.Now;

        if (m_coliseumPanel.activeSelf)
        {
            // seconds % 60 reduces to the current second, so at 14:07:45 seconds is 465,
            // updateSeconds is 45 and the countdown below reads 00:15.
            int seconds = dateTime.Minute * 60 + dateTime.Second;
            int updateSeconds = seconds % 60;

            // At second 0 a queued player asks the server whether a battle has started, on every
            // frame of that second until one is found. Because this branch takes all of second 0
            // while waiting, the queue refresh in the next branch does not run then.
            if (m_isWaitingForColiseum && updateSeconds == 0)
            {
                m_portBaseBattleId = GetIsInPortBattle();

                if (m_portBaseBattleId > 0)
                {
                    // The battle grid is cleared before the battle panel becomes visible, as the
                    // mission start also does.
                    m_portBattleGridLogic.TryClearData();
                    m_isWaitingForColiseum = false;
                    m_portOptionsPanel.SetActive(false);
                    m_spaceBase.SetActive(false);
                    m_portBattle.gameObject.SetActive(true);
                }
            }
            else if (m_updateColiseumQueue && updateSeconds % 15 == 0)
            {
                GetColiseumQueue();
                m_updateColiseumQueue = false;
            }
            else if (updateSeconds % 15 != 0)
            {
                m_updateColiseumQueue = true;
            }

            // At second 0 this shows 01:00, not 00:00.
            TimeSpan timeLeft = TimeSpan.FromSeconds(60 - updateSeconds);
            string timeLeftStr = timeLeft.ToString(@"mm\:ss");

            m_coliseumTimerCountDown.GetComponent<TMP_Text>().text = timeLeftStr;
        }
        else if (m_tournamentPanel.activeSelf)
        {
            DateTime today = DateTime.Today;
            // Days until the next Saturday; both enum values are 0..6, so the difference is never
            // negative and % 7 keeps it in 0..6. On Saturday itself the offset is 0, giving
            // today's midday even after it has passed; the countdown then runs a week on, below.
            int offset = ((int) DayOfWeek.Saturday - (int) today.DayOfWeek) % 7;
            DateTime nextSaturday = today.AddDays(offset);

            DateTime nextSaturdayMidday = new DateTime(nextSaturday.Year, nextSaturday.Month, nextSaturday.Day, 12, 0, 0);
 
            // Local time, not UTC, so the countdown follows the player's clock. After Saturday
            // midday the difference goes negative until the day rolls over, so it counts to the
            // next Saturday's midday instead.
            TimeSpan difference = nextSaturdayMidday - System.DateTime.Now;
            // Truncation toward zero makes this 0 anywhere within one second either side of
            // midday.
            int seconds = (int) difference.TotalSeconds;
            if (seconds < 0)
            {
                seconds += 7 * 24 * 60 * 60;
            }

            // A queued player asks the server for a battle only while the truncated countdown is
            // 0.
            if (m_isWaitingForTournament && seconds == 0)
            {
                m_portBaseBattleId = GetIsInPortBattle();

                if (m_portBaseBattleId > 0)
                {
                    m_isWaitingForTournament = false;
                    m_portOptionsPanel.SetActive(false);
                    m_spaceBase.SetActive(false);
                    m_portBattle.gameObject.SetActive(true);
                }
            }
            else if (m_updateTournamentQueue && seconds % 15 == 0)
            {
                GetTournamentQueue();
                m_updateTournamentQueue = false;
            }
            else if (seconds % 15 != 0)
            {
                m_updateTournamentQueue = true;
            }

            var timeLeft = TimeSpan.FromSeconds(seconds);
            // dd shows at least two digits of days, so two days and three hours left reads
            // 02:03:00:00.
            string timeLeftStr = timeLeft.ToString(@"dd\:hh\:mm\:ss");

            m_tournamentTimerCountDown.GetComponent<TMP_Text>().text = timeLeftStr;
        }
    }

    /// <summary>
    /// Applies a pushed update: the max mission value is re-serialized and parsed as an int, and
    /// panels 0 through that value are shown, so a value of 3 shows four panels. It only shows
    /// panels, never hides them, and the value must be below the panel count or the indexer throws.
    /// </summary>
    public void MaxMissionAsyncUpdate(Dictionary<string, object> updatesDictionary)
    {
        if (updatesDictionary.ContainsKey("max_regular_mission"))
        {
            int maxMission = int.Parse(JsonConvert.SerializeObject(updatesDictionary["max_regular_mission"]));

            for (int i = 0; i < maxMission + 1; ++i)
            {
                m_regularMissionPanels[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Because of the break, only the first fleet with each name is changed; names with no matching
    /// fleet are ignored.
    /// </summary>
    private void SetFleetsEnabledStatus(List<string> fleetNames, bool isEnabled)
    {
        foreach (string fleetName in fleetNames)
        {
            foreach (PortOptionFleetLogic portOptionFleetLogic in m_portOptionsFleets)
            {
                if (portOptionFleetLogic.GetFleetName() == fleetName)
                {
                    portOptionFleetLogic.SetEnabled(isEnabled);
                    break;
                }
            }
        }
    }

    public void DisableFleets(List<string> fleetNames)
    {
        SetFleetsEnabledStatus(fleetNames, false);
    }

    public void EnableFleets(List<string> fleetNames)
    {
        SetFleetsEnabledStatus(fleetNames, true);
    }

    public void DestroyFleets(List<string> fleetNames)
    {
        foreach (string fleetName in fleetNames)
        {
            // Walks backwards so RemoveAt does not shift entries not yet checked; every fleet with
            // the name is destroyed and removed.
            for (int i = m_portOptionsFleets.Count - 1; i >= 0; i--)
            {
                if (m_portOptionsFleets[i].GetFleetName() == fleetName)
                {
                    Destroy(m_portOptionsFleets[i].gameObject);
                    m_portOptionsFleets.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Re-initializes the first fleet whose name matches each key with that key's data; keys
    /// without a matching fleet are ignored.
    /// </summary>
    public void EditFleets(Dictionary<string, object> readableFleets)
    {
        foreach (string fleetName in readableFleets.Keys)
        {
            for (int i = 0; i < m_portOptionsFleets.Count; i++)
            {
                PortOptionFleetLogic currFleet = m_portOptionsFleets[i];

                if (currFleet.GetFleetName() == fleetName)
                {
                    var data = readableFleets[fleetName];
                    // Serializing and deserializing again turns the untyped JSON value into a
                    // string-keyed dictionary.
                    var parsedData = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(data));

                    currFleet = currFleet.InitPortOptionFleetLogic(fleetName, parsedData);
                    break;
                }
            }
        }
    }

    private void GetAllMissionsData()
    {
        var sendDict = new Dictionary<string, string>();
        sendDict.Add("type", "get/all_mission_data");
        sendDict.Add("token", NetworkingLogic.m_authenticationToken);

        var allMissionsResponse = NetworkingLogic.SendAndReceiveData(sendDict);
        var parsedAllMissions = JsonConvert.DeserializeObject<Dictionary<string, object>>(allMissionsResponse);

        // Mission keys are read as ints here, so the server's keys must parse as integers.
        var allMissionData = JsonConvert.DeserializeObject<Dictionary<int, object>>(JsonConvert.SerializeObject(parsedAllMissions["all_missions"]));

        foreach (var missionData in allMissionData)
        {
            var i = missionData.Key - 1;   // Need to subtract 1 because server starts at 1
            var currMissionDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(missionData.Value));
            m_regularMissionPanels[i].Initialize(currMissionDict, this, missionData.Key);
        }

        // At this point, let us check to see what our current max mission is
        // Also update the current back mission count
        int maxMission = int.Parse(JsonConvert.SerializeObject(parsedAllMissions["max_regular_mission"]));

        // Panels 0 through maxMission are shown and the rest hidden; with maxMission 2, missions 1
        // to 3 appear, since panel i holds mission i + 1.
        for (int i = 0; i <= maxMission; ++i)
        {
            m_regularMissionPanels[i].gameObject.SetActive(true);
        }

        for (int i = maxMission + 1; i < m_regularMissionPanels.Count; ++i)
        {
            m_regularMissionPanels[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A positive battle id from the server skips the port menu and goes straight into the battle
    /// view.
    /// </summary>
    public void OnPortClick()
    {
        m_portBaseBattleId = GetIsInPortBattle();

        if (m_portBaseBattleId > 0)
        {
            TransitionIntoPortBattle();
        }
        else
        {
            m_portPanel.SetActive(true);
        }
    }

    public void OnPortCloseClick()
    {
        m_portPanel.SetActive(false);
    }

    /// <summary>
    /// Each mode button hides the other mode panels before showing its own, so OnFightClick finds
    /// only one of them active.
    /// </summary>
    public void OnMissionsButtonClick()
    {
        m_portPanel.SetActive(false);
        m_coliseumPanel.SetActive(false);
        m_tournamentPanel.SetActive(false);
        
        m_missionsPanel.SetActive(true);

        ToggleStartBattleButtonText();

        m_portOptionsPanel.SetActive(true);
    }

    public void OnColiseumButtonClick()
    {
        m_portPanel.SetActive(false);
        m_missionsPanel.SetActive(false);
        m_tournamentPanel.SetActive(false);

        m_coliseumPanel.SetActive(true);

        ToggleStartBattleButtonText();

        m_portOptionsPanel.SetActive(true);
    }

    public void OnTournamentButtonClick()
    {
        m_portPanel.SetActive(false);
        m_missionsPanel.SetActive(false);
        m_coliseumPanel.SetActive(false);

        m_tournamentPanel.SetActive(true);

        ToggleStartBattleButtonText();

        m_portOptionsPanel.SetActive(true);
    }

    /// <summary>
    /// The text follows either waiting flag, whichever panel is showing.
    /// </summary>
    public void ToggleStartBattleButtonText()
    {
        if (m_isWaitingForColiseum || m_isWaitingForTournament)
        {
            m_startBattleButtonText.GetComponent<TMP_Text>().text = "Remove fleets from queue!";
        }
        else
        {
            m_startBattleButtonText.GetComponent<TMP_Text>().text = "Fight!";
        }
    }

    /// <summary>
    /// missionClicked is one-based, so mission 2 brightens panel index 1 to full alpha and dims all
    /// the others to 0.5.
    /// </summary>
    public void OnMissionClick(int missionClicked)
    {
        m_missionClick = missionClicked;
        int mission = m_missionClick - 1;

        for (int i = 0; i < m_regularMissionPanels.Count; ++i)
        {
            var panel = m_regularMissionPanels[i];
            var currColor = panel.GetComponent<Image>().color;

            if (i == mission)
            {
                panel.GetComponent<Image>().color = new Color(currColor.r, currColor.g, currColor.b, 1f);
            }
            else
            {
                panel.GetComponent<Image>().color = new Color(currColor.r, currColor.g, currColor.b, 0.5f);
            }
        }
    }

    /// <summary>
    /// The reply must be a plain integer, otherwise int.Parse throws a FormatException.
    /// </summary>
    public int GetIsInPortBattle()
    {
        var sendDict = new Dictionary<string, string>();
        sendDict.Add("type", "get/is_in_port_battle");
        sendDict.Add("token", NetworkingLogic.m_authenticationToken);

        string receivedData = NetworkingLogic.SendAndReceiveData(sendDict);

        return int.Parse(receivedData);
    }

    public void TransitionIntoPortBattle()
    {
        m_spaceBase.SetActive(false);
        m_portBattle.gameObject.SetActive(true);
    }

    /// <summary>
    /// A reply of -1 means there are no fleets; otherwise each entry becomes a fleet card placed on
    /// a three-column grid.
    /// </summary>
    public void SetFleets(string data)
    {
        if (data != "-1")
        {
            var fleets = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);

            foreach (var fleet in fleets)
            {
                Debug.Log(fleet.Value);
                var fleetData = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(fleet.Value));
                var fleetLogic = Instantiate(m_fleet, m_portOptionsContentContainer).GetComponent<PortOptionFleetLogic>().InitPortOptionFleetLogic(fleet.Key, fleetData);
                
                // Position uses the count before this card is added: the fifth card has count 4,
                // giving column 1 and row 1, an offset of (265, -150).
                fleetLogic.transform.localPosition += new Vector3(15 + 250 * (m_portOptionsFleets.Count % 3), (-10 - 140 * (m_portOptionsFleets.Count / 3)));
                
                m_portOptionsFleets.Add(fleetLogic);
            }
        }
    }

    /// <summary>
    /// Dispatches on the visible mode panel, then refreshes the button text, because entering or
    /// leaving a queue may have changed a waiting flag.
    /// </summary>
    public void OnFightClick()
    {
        if (m_missionsPanel.activeSelf)
        {
            OnStartMissionClick();
        }
        else if (m_coliseumPanel.activeSelf)
        {
            if (m_isWaitingForColiseum)
            {
                RemoveUserFromColiseumQueueClick();
            }
            else
            {
                OnEnterColiseumClick();
            }
        }
        else if (m_tournamentPanel.activeSelf)
        {
            if (m_isWaitingForTournament)
            {
                RemoveUserFromTournamentQueueClick();
            }
            else
            {
                OnEnterTournamentClick();
            }
        }

        ToggleStartBattleButtonText();
    }

    /// <summary>
    /// Fleet names are sent each followed by a semicolon, for example A;B; for two selected fleets.
    /// </summary>
    public void OnStartMissionClick()
    {
        if (m_missionClick == -1)
        {
            return;
        }

        string readableFleets = "";
        int numClickedFleets = 0;

        foreach (var fleet in m_portOptionsFleets)
        {
            if (fleet.GetIsClicked())
            {
                readableFleets += fleet.GetFleetName() + ";";
                numClickedFleets += 1;
            }
        }

        Debug.Log(numClickedFleets);
        Debug.Log(m_regularMissionPanels[m_missionClick - 1].GetMaxNumberOfFleets());

        // Selecting more fleets than the mission allows aborts without a message, as does
        // selecting none.
        if (numClickedFleets > m_regularMissionPanels[m_missionClick - 1].GetMaxNumberOfFleets())
        {
            return;
        }

        if (readableFleets == "")
        {
            return;
        }

        // The grid is cleared before the server is asked, whatever the reply turns out to be.
        m_portBattleGridLogic.TryClearData();

        var sendDict = new Dictionary<string, string>();
        sendDict.Add("type", "start_mission");
        sendDict.Add("token", NetworkingLogic.m_authenticationToken);
        sendDict.Add("mission_number", m_missionClick.ToString());
        sendDict.Add("fleets", readableFleets);

        var receivedData = NetworkingLogic.SendAndReceiveData(sendDict);

        // Selections are cleared whether or not the mission started.
        foreach (var fleet in m_portOptionsFleets)
        {
            fleet.SetIsClicked(false);
        }

        // A reply of -1 means the start was refused; any other reply switches to the battle view.
        if (receivedData != "-1")
        {
            m_portOptionsPanel.SetActive(false);
            m_spaceBase.SetActive(false);
            m_portBattle.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Rebuilds the list from scratch: old rows are removed, then one row per entry shows the key
    /// as the id and the value as the name.
    /// </summary>
    public void UpdateColiseumQueue(Dictionary<string, string> coliseumUsersInQueue)
    {
        ICommonFunctions.ClearChildren(m_coliseumScrollViewContentContainer);

        foreach (var row in coliseumUsersInQueue)
        {
            var coliseumRow = Instantiate(m_coliseumUserPrefab);

            coliseumRow.transform.Find("NewUserId").GetComponent<TMP_Text>().text = row.Key;
            coliseumRow.transform.Find("NewUserNameText").GetComponent<TMP_Text>().text = row.Value;
            coliseumRow.transform.SetParent(m_coliseumScrollViewContentContainer);
            // Reparenting keeps world scale by default, so the local scale is reset to one; the
            // Vector2 converts with z set to 0.
            coliseumRow.transform.localScale = Vector2.one;
        }
    }

    public void GetColiseumQueue()
    {
        var sendDict = new Dictionary<string, string>();
        sendDict.Add("type", "get/coliseum_queue");
        sendDict.Add("token", NetworkingLogic.m_authenticationToken);

        string receivedData = NetworkingLogic.SendAndReceiveData(sendDict);
        Debug.Log(receivedData);
        var coliseumUsersInQueue = JsonConvert.DeserializeObject<Dictionary<string, string>>(receivedData);

        // An empty queue leaves the current rows on screen.
        if (coliseumUsersInQueue.Count != 0)
        {
            UpdateColiseumQueue(coliseumUsersInQueue);
        }
    }

    /// <summary>
    /// The waiting flag is set only when the server returns a non-empty queue, so after an empty
    /// reply the player is treated as not queued.
    /// </summary>
    public void OnEnterColiseumClick()
    {
        string readableFleets = "";

        foreach (var fleet in m_portOptionsFleets)
        {
            if (fleet.GetIsClicked())
            {
                readableFleets += fleet.GetFleetName() + ";";
            }
        }

        if (readableFleets == "")
        {
            return;
        }

        var sendDict = new Dictionary<string, string>();
        sendDict.Add("type", "enter_coliseum");
        sendDict.Add("token", NetworkingLogic.m_authenticationToken);
        sendDict.Add("fleets", readableFleets);

        var receivedData = NetworkingLogic.SendAndReceiveData(sendDict);
        var coliseumUsersInQueue = JsonConvert.DeserializeObject<Dictionary<string, string>>(receivedData);

        if (coliseumUsersInQueue.Count != 0)
        {
            UpdateColiseumQueue(coliseumUsersInQueue);
            m_isWaitingForColiseum = true;
        }
    }

    /// <summary>
    /// Unlike the getters, an empty reply still rebuilds the list, which clears it, and the waiting
    /// flag is always cleared.
    /// </summary>
    public void RemoveUserFromColiseumQueueClick()
    {
        var sendDict = new Dictionary<string, string>();
        sendDict.Add("type", "cancel/remove_user_from_coliseum_queue");
        sendDict.Add("token", NetworkingLogic.m_authenticationToken);

        var receivedData = NetworkingLogic.SendAndReceiveData(sendDict);
        var coliseumUsersInQueue = JsonConvert.DeserializeObject<Dictionary<string, string>>(receivedData);

        UpdateColiseumQueue(coliseumUsersInQueue);

        m_isWaitingForColiseum = false;
    }

    /// <summary>
    /// Same row rebuild as the coliseum list, into the tournament container.
    /// </summary>
    public void UpdateTournamentQueue(Dictionary<string, string> tournamentUsersInQueue)
    {
        ICommonFunctions.ClearChildren(m_tournamentScrollViewContentContainer);

        foreach (var row in tournamentUsersInQueue)
        {
            var tournamentRow = Instantiate(m_tournamentUserPrefab);

            tournamentRow.transform.Find("NewUserId").GetComponent<TMP_Text>().text = row.Key;
            tournamentRow.transform.Find("NewUserNameText").GetComponent<TMP_Text>().text = row.Value;
            tournamentRow.transform.SetParent(m_tournamentScrollViewContentContainer);
            tournamentRow.transform.localScale = Vector2.one;
        }
    }

    public void GetTournamentQueue()
    {
        var sendDict = new Dictionary<string, string>();
        sendDict.Add("type", "get/tournament_queue");
        sendDict.Add("token", NetworkingLogic.m_authenticationToken);

        string receivedData = NetworkingLogic.SendAndReceiveData(sendDict);
        Debug.Log(receivedData);
        var tournamentUsersInQueue = JsonConvert.DeserializeObject<Dictionary<string, string>>(receivedData);

        // As with the coliseum, an empty reply keeps the old rows.
        if (tournamentUsersInQueue.Count != 0)
        {
            UpdateTournamentQueue(tournamentUsersInQueue);
        }
    }
    
    /// <summary>
    /// The waiting flag is set only when the returned queue is non-empty.
    /// </summary>
    public void OnEnterTournamentClick()
    {
        string readableFleets = "";

        foreach (var fleet in m_portOptionsFleets)
        {
            if (fleet.GetIsClicked())
            {
                readableFleets += fleet.GetFleetName() + ";";
            }
        }

        if (readableFleets == "")
        {
            return;
        }

        var sendDict = new Dictionary<string, string>();
        sendDict.Add("type", "add/enter_tournament");
        sendDict.Add("token", NetworkingLogic.m_authenticationToken);
        sendDict.Add("fleets", readableFleets);

        var receivedData = NetworkingLogic.SendAndReceiveData(sendDict);
        var tournamentUsersInQueue = JsonConvert.DeserializeObject<Dictionary<string, string>>(receivedData);

        if (tournamentUsersInQueue.Count != 0)
        {
            UpdateTournamentQueue(tournamentUsersInQueue);
            m_isWaitingForTournament = true;
        }
    }

    /// <summary>
    /// Always rebuilds the list from the reply and clears the waiting flag.
    /// </summary>
    public void RemoveUserFromTournamentQueueClick()
    {
        var sendDict = new Dictionary<string, string>();
        sendDict.Add("type", "cancel/remove_user_from_tournament_queue");
        sendDict.Add("token", NetworkingLogic.m_authenticationToken);

        var receivedData = NetworkingLogic.SendAndReceiveData(sendDict);
        var tournamentUsersInQueue = JsonConvert.DeserializeObject<Dictionary<string, string>>(receivedData);

        UpdateTournamentQueue(tournamentUsersInQueue);

        m_isWaitingForTournament = false;
    }
}
