/*
 * Lists the player's building upgrades in progress. Each time the object is enabled, it asks the
 * server for all upgrades. Then it hands each upgrade, in response order, to the next
 * BuildingUpgradeItemLogic slot, which starts that slot's countdown.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System.Net.Sockets;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class UpgradesLogic : MonoBehaviour
{
    public GroundBaseLogic m_groundBaseLogic;
    public BuildingUpgradeItemLogic[] m_upgrades;
    public static bool m_upgradeSuccessful = false;

    // Start is called before the first frame update
    void Start()
    {
    }

    private void OnEnable()
    {
        // Runs on every activation, so reopening the view fetches fresh data.
        GetBuildingUpgradeInformation();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void GetBuildingUpgradeInformation()
    {
        //request all upgrade messages
        var send_data = new Dictionary<string, string>();
        send_data.Add("type", "get/building_upgrade_information");
        send_data.Add("token", NetworkingLogic.m_authenticationToken);

        string receivedDataString = NetworkingLogic.SendAndReceiveData(send_data);
        // A reply of "-1" leaves every slot as it was.
        if (receivedDataString != "-1")
        {
            Dictionary<string, object> upgradesDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(receivedDataString);

            int counter = 0;
            foreach (var element in upgradesDictionary)
            {
                Dictionary<string, string> upgradeDetailsDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(
                    Newtonsoft.Json.JsonConvert.SerializeObject(element.Value));
                // The key is the building id. The array needs at least as many items as the server
                // returns, and slots beyond the returned count keep their earlier state.
                m_upgrades[counter++].InitBuildingUpgradeItem(int.Parse(element.Key), upgradeDetailsDictionary, m_groundBaseLogic);
            }
        }
    }
}
