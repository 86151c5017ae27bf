/*
 * Shows the countdown for one building upgrade and acts on it. InitBuildingUpgradeItem stores the
 * building id, the end time in Unix seconds and the total duration, then activates the item. From
 * then on, Update redraws the progress text and fill every frame. Once the end time has passed,
 * Update makes the building fully opaque again and hides the item. The decrease and cancel actions
 * send requests to the server, apply the returned resources through the ground base's resources
 * logic, and adjust the stored times.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildingUpgradeItemLogic : MonoBehaviour
{
    private GroundBaseLogic m_groundBaseLogic;

    // The port base (set in the scene), whose map holds the port's building ids.
    public GridPanelLogic m_portBaseLogic;

    private int m_upgradeKey;
    private double m_upgradeEndTime;
    private int m_totalUpgradeTime;

    public TMP_Text m_buildingInUpgrade;
    public TMP_Text m_timeRemainingText;
    public Text m_progressRemainingText;
    public Image m_progressRemainingImage;

    void Start()
    {
    }

    void Update()
    {
        // The cast truncates toward zero, so at 0.7 or -0.5 seconds this is 0. The item is hidden
        // only once the end time is at least one full second in the past.
        int secondsRemaining = (int)((m_upgradeEndTime) - (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
        // With 60 of 120 seconds left this gives 50, which shows "50%" and half fill.
        float percentageRemaining = ((100f * secondsRemaining) / m_totalUpgradeTime);
        m_progressRemainingText.text = ((int)(100 - percentageRemaining)).ToString() + "%";
        m_progressRemainingImage.fillAmount = 1 - percentageRemaining / 100;
        if (secondsRemaining < 0)
        {
            BuildingLogic buildingLogic = GetBuildingInUpgrade();
            Color imageColor = buildingLogic.m_buildingImage.color;
            buildingLogic.m_buildingImage.color = new Color(imageColor.r, imageColor.g, imageColor.b, 1);
            gameObject.SetActive(false);
        }
        m_timeRemainingText.text = TimeSpan.FromSeconds(secondsRemaining).ToString(@"dd\:hh\:mm\:ss");
    }

    /// <summary>
    /// The building in upgrade, from the map of the base that holds its id.
    /// </summary>
    BuildingLogic GetBuildingInUpgrade()
    {
        // The port base map is read only when the ground base has no entry for this id.
        return m_groundBaseLogic.GetBuildingIdToLogicMap().GetValueOrDefault(m_upgradeKey) ?? m_portBaseLogic.GetBuildingIdToLogicMap()[m_upgradeKey];
    }

    public void InitBuildingUpgradeItem(int key, Dictionary<string, string> upgradeDetailsDictionary, GroundBaseLogic groundBaseLogic)
    {
        // Stored here and needed by the decrease and cancel actions and by the expiry branch, so
        // this method must run before any of them.
        m_groundBaseLogic = groundBaseLogic;

        m_upgradeKey = key;

        m_buildingInUpgrade.text = BuildingLogic.s_buildingTypeToNameMap[(BuildingLogic.BuildingType)(ushort)int.Parse(upgradeDetailsDictionary["building_type"])];

        // Replaces any earlier timing, so a reused item starts its countdown over from the new
        // values.
        m_upgradeEndTime = double.Parse(upgradeDetailsDictionary["upgrade_end_time"]);
        m_totalUpgradeTime = int.Parse(upgradeDetailsDictionary["total_upgrade_time"]);
        gameObject.SetActive(true);
    }

    public void OnDecreaseResearchTimeClick()
    {
        //send decrease time message to server
        var send_data = new Dictionary<string, string>();
        send_data.Add("type", "decrease/building_upgrade");
        send_data.Add("token", NetworkingLogic.m_authenticationToken);
        send_data.Add("building_id", m_upgradeKey.ToString());

        var response_data = NetworkingLogic.SendAndReceiveData(send_data);
        Dictionary<string, object> received_data_dictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(response_data);

        m_groundBaseLogic.m_resourcesLogic.UpdateResourcesNoTCPCall(Newtonsoft.Json.JsonConvert.SerializeObject(received_data_dictionary["resources"]));

        Dictionary<string, string> upgradeDetailsDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Newtonsoft.Json.JsonConvert.SerializeObject(received_data_dictionary["upgrade"]));
        // The new total is used as the base for the percentage, so progress starts again from the
        // shortened duration.
        m_upgradeEndTime = double.Parse(upgradeDetailsDictionary["upgrade_end_time"]);
        m_totalUpgradeTime = int.Parse(upgradeDetailsDictionary["total_upgrade_time"]);
    }

    public void CancelBuilding()
    {
        var send_data = new Dictionary<string, string>();
        send_data.Add("type", "cancel/building_upgrade");
        send_data.Add("token", NetworkingLogic.m_authenticationToken);
        send_data.Add("building_id", m_upgradeKey.ToString());

        var response_data = NetworkingLogic.SendAndReceiveData(send_data);
        Dictionary<string, object> received_upgrade_dictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(response_data);
        // An empty response changes nothing, and the countdown continues.
        if (received_upgrade_dictionary.Count > 0)
        {
            var level = int.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(received_upgrade_dictionary["level"]));
            BuildingLogic buildingLogic = GetBuildingInUpgrade();
            // Level 0 is taken to mean the building never existed before this upgrade, so it is
            // hidden. Otherwise it is made opaque again.
            if (level == 0)
            {
                buildingLogic.gameObject.SetActive(false);
            }
            else
            {
                Color imageColor = buildingLogic.m_buildingImage.color;
                buildingLogic.m_buildingImage.color = new Color(imageColor.r, imageColor.g, imageColor.b, 1);
            }
            m_groundBaseLogic.m_resourcesLogic.UpdateResourcesNoTCPCall(Newtonsoft.Json.JsonConvert.SerializeObject(received_upgrade_dictionary["resources"]));

            // A negative end time makes the next Update take the expiry branch, which hides this
            // item.
            m_upgradeEndTime = -1;
        }
    }
}
