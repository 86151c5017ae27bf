/*
 * One slot of the assembly line that shows a ship build counting down. ShipsInBuildPanelLogicInit
 * fills the slot from a server dictionary. Update then computes the time left from the stored Unix
 * end time, together with an estimate of the ships still to finish. When time runs out, Update
 * hands the slot back to the assembly line panel. ReceiveShipBuildInfo copies another slot's build
 * into this one, and Reset marks the slot empty with index -1. Update, CancelShipBuild and
 * DecreaseShipBuildTime all check that index first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShipsInBuildPanelLogic : MonoBehaviour
{
    private ResourcesLogic m_resourcesLogic;
    private AssemblyLinePanelLogic m_assemblyLinePanelLogic;

    public int m_index;
    /// <summary>
    /// A value of -1 means the slot holds no build.
    /// </summary>
    private int m_shipBuildIndex = -1;
    private int m_secondsRemaining;
    private int m_secondsAtStart;
    private int m_shipsAtStart;
    private double m_endTime = 0;

    public Image m_shipImage;
    public TMP_Text m_designNameText;
    public TMP_Text m_timeRemainingText;
    public TMP_Text m_shipsRemainingText;

    public GameObject m_cancelShipBuildPanel;

    public void ShipsInBuildPanelLogicInit(Dictionary<string, string> shipBuildingDictionary, AssemblyLinePanelLogic assemblyLinePanelLogic, ResourcesLogic resourcesLogic)
    {
        m_shipBuildIndex = int.Parse(shipBuildingDictionary["ship_build_index"]);
        m_secondsRemaining = int.Parse(shipBuildingDictionary["time_remaining"]);
        m_secondsAtStart = m_secondsRemaining;
        m_endTime = double.Parse(shipBuildingDictionary["end_of_upgrade_time"], CultureInfo.InvariantCulture);
        m_designNameText.text = shipBuildingDictionary["name_of_design"];
        m_shipsAtStart = int.Parse(shipBuildingDictionary["total_ships_remaining"]);
        m_shipsRemainingText.text = m_shipsAtStart.ToString();
        // If no sprite exists at this resources path, the earlier sprite stays, but the image is
        // still shown.
        Sprite sprite = Resources.Load<Sprite>("Ships/" + shipBuildingDictionary["ship_id"] + "/SE");
        if (sprite)
        {
            // Fits the sprite into a 70-unit box while keeping its shape. A 140x70 sprite becomes
            // 70x35, and a 50x100 sprite becomes 35x70.
            m_shipImage.GetComponent<RectTransform>().sizeDelta = sprite.rect.width > sprite.rect.height ? new Vector2(70, sprite.rect.height * 70 / sprite.rect.width) : new Vector2(sprite.rect.width * 70 / sprite.rect.height, 70);
            m_shipImage.sprite = sprite;
        }
        m_shipImage.gameObject.SetActive(true);

        m_resourcesLogic = resourcesLogic;
        m_assemblyLinePanelLogic = assemblyLinePanelLogic;
    }

    public void ReceiveShipBuildInfo(ShipsInBuildPanelLogic other)
    {
        // Copies only build state and texts. The panel and resources references, and the image
        // size and active flag, stay this slot's own.
        m_shipBuildIndex = other.m_shipBuildIndex;
        m_secondsRemaining = other.m_secondsRemaining;
        m_secondsAtStart = other.m_secondsAtStart;
        m_shipsAtStart = other.m_shipsAtStart;
        m_endTime = other.m_endTime;

        m_shipImage.sprite = other.m_shipImage.sprite;
        m_designNameText.text = other.m_designNameText.text;
        m_timeRemainingText.text = other.m_timeRemainingText.text;
        m_shipsRemainingText.text = other.m_shipsRemainingText.text;
    }

    public void Reset()
    {
        // Only the index is cleared. The timing fields keep their old values, but the -1 guards
        // stop anything from reading them.
        m_shipBuildIndex = -1;
        m_shipImage.gameObject.SetActive(false);
        m_designNameText.text = "";
        m_timeRemainingText.text = "";
        m_shipsRemainingText.text = "";
    }

    private void Start()
    {
    }

    private void Update()
    {
        if (m_shipBuildIndex == -1)
            return;

        int secondsRemaining = (int)((m_endTime) - (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
        if (secondsRemaining > 0)
        {
            TimeSpan t = TimeSpan.FromSeconds(secondsRemaining);
            m_timeRemainingText.text = t.ToString(@"dd\:hh\:mm\:ss");
            // Estimates the ships not yet finished in proportion to time left, rounded up, e.g. 30
            // of 120 seconds with 8 ships gives 2 and 31 gives 3. If the starting seconds were zero
            // this would divide by zero, but the branch only runs while time remains.
            m_shipsRemainingText.text = ((secondsRemaining * m_shipsAtStart + m_secondsAtStart - 1) / m_secondsAtStart).ToString();
        }
        else
        {
            // Reached when the end time is no longer ahead, which by truncation includes the last
            // part of the final second.
            m_assemblyLinePanelLogic.ResetShipBuild(this);
        }
    }

    public void ToggleCancelShipBuildPanel()
    {
        bool isActive = m_cancelShipBuildPanel.activeSelf;
        m_cancelShipBuildPanel.SetActive(!isActive);
    }

    public void CancelShipBuild()
    {
        if (m_shipBuildIndex == -1)
            return;

        var sendData = new Dictionary<string, string>();
        sendData.Add("type", "cancel/ship_build");
        sendData.Add("token", NetworkingLogic.m_authenticationToken);
        sendData.Add("ship_build_index", m_shipBuildIndex.ToString());
        sendData.Add("ship_build_design_name", m_designNameText.text);
        // The whole response is passed on as the resources JSON.
        var receivedData = NetworkingLogic.SendAndReceiveData(sendData);
        m_resourcesLogic.UpdateResourcesNoTCPCall(receivedData);

        m_assemblyLinePanelLogic.ResetShipBuild(this);

        // Flips the confirm panel, which closes it when the cancel is run from the open panel.
        ToggleCancelShipBuildPanel();
    }

    public void DecreaseShipBuildTime()
    {
        if (m_shipBuildIndex == -1)
            return;

        var sendData = new Dictionary<string, string>();
        sendData.Add("type", "decrease/ship_build_time");
        sendData.Add("token", NetworkingLogic.m_authenticationToken);
        sendData.Add("ship_build_index", m_shipBuildIndex.ToString());

        var receivedData = NetworkingLogic.SendAndReceiveData(sendData);
        Dictionary<string, object> receiveDataDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(receivedData);

        m_resourcesLogic.UpdateResourcesNoTCPCall(Newtonsoft.Json.JsonConvert.SerializeObject(receiveDataDictionary["resources"]));
   
        // The server returns the new build timing under "ship_building_time". Its values are read
        // as strings and parsed the same way as in initialization.
        Dictionary<string, string> shipBuildingDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Newtonsoft.Json.JsonConvert.SerializeObject(receiveDataDictionary["ship_building_time"]));
            
        m_shipBuildIndex = int.Parse(shipBuildingDictionary["ship_build_index"]);
        m_secondsRemaining = int.Parse(shipBuildingDictionary["time_remaining"]);
        // Rebases the ships estimate. With 60 seconds and 3 ships after the call, at 30 seconds
        // Update shows (90+59)/60 = 2.
        m_secondsAtStart = m_secondsRemaining;
        m_endTime = double.Parse(shipBuildingDictionary["end_of_upgrade_time"], CultureInfo.InvariantCulture);
        m_designNameText.text = shipBuildingDictionary["name_of_design"];
        m_shipsAtStart = int.Parse(shipBuildingDictionary["total_ships_remaining"]);
    }
}
