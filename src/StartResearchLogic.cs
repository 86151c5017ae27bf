using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Newtonsoft.Json;

public class StartResearchLogic : MonoBehaviour
{
    public ResourcesLogic m_resourcesLogic;

    public TMP_Text m_preniumRequiredText;

    public TMP_Text m_timeRequiredText;

    public Button m_startResearchButton;

    public Button m_decreaseResearchTimeButton;

    public Button m_cancelResearchButton;

    private double m_endTime;

    private bool m_isStatic;

    private string m_upgradeClass; //Ship, Weapon, Defense, Passive, or Captain

    private int m_upgradeType;

    private string m_upgradeId;

    private bool m_startResearch = true;

    // Start is called before the first frame update
    void Start()
    { 
    }

    // Update is called once per frame
    void Update()
    {
        // update the current time left in the research time display 
        if (!m_isStatic)
        {
            // m_endTime is an absolute Unix time in seconds here, not a duration.
            int timeLeft = (int)(m_endTime - ((DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds));
            // At zero or less the text stops updating and keeps the last value shown.
            if (timeLeft > 0)
            {
                TimeSpan timeSpan = TimeSpan.FromSeconds(timeLeft);
                // The dd format shows at most two day digits.
                m_timeRequiredText.text = timeSpan.ToString(@"dd\:hh\:mm\:ss");
            }
        }
    }

    // initialize all necessary fields relating to the information required to start, decrease or cancel research
    public void SetPanelInformation(int timeRequired, string preniumRequired, bool isStatic)
    {
        // With isStatic false, timeRequired must be an absolute Unix end time for Update; with
        // true, it is a duration shown once.
        m_endTime = timeRequired;
        m_preniumRequiredText.text = preniumRequired;
        m_isStatic = isStatic;
        if (m_isStatic)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(timeRequired);
            m_timeRequiredText.text = timeSpan.ToString(@"dd\:hh\:mm\:ss");
        }
    }

    public void SetUpgradeInformation(int upgradeType, string upgradeId, string upgradeClass)
    {
        m_upgradeType = upgradeType;
        m_upgradeId = upgradeId;
        m_upgradeClass = upgradeClass;
    }

    // shows the start research button or the cancel research and decrease research time button
    public void SetButtonType(bool startResearch)
    {
        m_startResearch = startResearch;
        if (startResearch)
        {
            m_cancelResearchButton.gameObject.SetActive(false);
            m_decreaseResearchTimeButton.gameObject.SetActive(false);
            m_startResearchButton.gameObject.SetActive(true);
        }
        else
        {
            m_startResearchButton.gameObject.SetActive(false);
            m_cancelResearchButton.gameObject.SetActive(true);
            m_decreaseResearchTimeButton.gameObject.SetActive(true);
        }
    }

    public void OnStartResearchClick()
    {
        // data sent to server, to start research
        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        // The request type is built from the class name, for example "add/Ship_tech".
        dataToSend.Add("type", "add/" + m_upgradeClass + "_tech");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);
        dataToSend.Add("upgrade_type", m_upgradeType.ToString());
        dataToSend.Add("upgrade_id", m_upgradeId);
        // The call waits for the reply and blocks the frame until the server answers.
        string receivedData = NetworkingLogic.SendAndReceiveData(dataToSend);

        //update resources in scrap and dark matter panel
        m_resourcesLogic.UpdateResourcesNoTCPCall(receivedData);
    }

    public void OnDecreaseResearchTimeClick()
    {
        // data sent to server, to decrease research time and thus decrease prenium cost
        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        // No upgrade id or type is sent, so the server picks the research from the token and class
        // alone.
        dataToSend.Add("type", "decrease/" + m_upgradeClass + "_tech");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);
        Dictionary<string, object> receivedData = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(dataToSend));

        //update resources in scrap and dark matter panel
        m_resourcesLogic.UpdateResourcesNoTCPCall(JsonConvert.SerializeObject(receivedData["resources"]));

        // update upgrade time panel with new upgrade time
        Dictionary<string, string> upgradeInformation = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(receivedData["upgrade"]));
        // Only the end time changes; the countdown shows it only while the panel is not static.
        m_endTime = double.Parse(upgradeInformation["upgrade_end_time"]);
    }

    public void OnCancelResearchClick()
    {
        // data sent to server, to cancel research
        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        // The start, decrease and cancel buttons are shown or hidden by SetButtonType.
        dataToSend.Add("type", "cancel/" + m_upgradeClass + "_tech");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);
        string receivedData = NetworkingLogic.SendAndReceiveData(dataToSend);

        //update resources in scrap and dark matter panel
        m_resourcesLogic.UpdateResourcesNoTCPCall(receivedData);
    }
}
