/*
 * Fetches another player's public details by id and fills a TMP panel: id, level, name, alliance,
 * an avatar picked from the name length, and an alliance image when one is set.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Random = System.Random;
using Debug = UnityEngine.Debug;

public class UserPanelPrefabLogic : MonoBehaviour
{
    public GameObject m_userPanel;

    public TMP_Text m_userId;
    public TMP_Text m_level;
    public TMP_Text m_userName;
    public TMP_Text m_allianceName;
    public Image m_userAvi;
    public Image m_allianceImage;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void GetAndSetUserPanelInformation(string requestedUserId)
    {
        // A null or negative id returns before any request; a non-numeric id makes int.Parse
        // throw.
        if (requestedUserId == null || int.Parse(requestedUserId) < 0)
        {
            return;
        }
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "get/user_panel_information");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);
        keyValuePairs.Add("user_id", requestedUserId);

        string incomingMessage = NetworkingLogic.SendAndReceiveData(keyValuePairs);
        // The reply must contain every key read below, or indexing throws.
        Dictionary<string, string> userInformation = JsonConvert.DeserializeObject<Dictionary<string, string>>(incomingMessage);
        m_userId.text = userInformation["user_id"];
        m_level.text = userInformation["level"];
        m_userName.text = userInformation["user_name"];
        // Same avatar rule as UserInformationLogic.LoadAvi, so one player gets the same picture in
        // both panels.
        string imageIndex = (m_userName.text.Length % 3).ToString();
        m_userAvi.sprite = Resources.Load<Sprite>("UserAvi/Avi" + imageIndex);
        m_allianceName.text = userInformation["alliance_name"];
        // "-1" means no alliance image, and in that case the previous sprite is left in place.
        if (userInformation["alliance_image_index"] != "-1")
        {
            m_allianceImage.sprite = Resources.Load<Sprite>("AllianceImages/" + userInformation["alliance_image_index"]);
        }
    }

    public void CloseUserPanel()
    {
        m_userPanel.SetActive(false);
    }
}
