/*
 * Shows one mission's title, requirements, fleet cap and captain XP, and forwards a click on it to
 * PortLogic with the mission number it was given.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MissionPanelLogic : MonoBehaviour
{
    private PortLogic m_portLogic;
    private int m_missionNumber;
    private int m_maxNumberOfFleets;
    public TMP_Text m_titleText;
    public TMP_Text m_requirementsText;
    public TMP_Text m_maxFleetsText;
    public TMP_Text m_captainExperienceText;

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Initialize(Dictionary<string, string> data, PortLogic portLogic, int missionNumber)
    {
        m_titleText.text = data["mission_title"];
        m_requirementsText.text = data["requirements"];
        // int.Parse throws if "max_fleets" is not a whole number, and any missing key throws
        // before the panel is filled.
        m_maxNumberOfFleets = int.Parse(data["max_fleets"]);
        m_maxFleetsText.text = "Max fleets: " + data["max_fleets"];
        m_captainExperienceText.text = "Captain XP: " + data["captain_experience"];
        m_portLogic = portLogic;
        m_missionNumber = missionNumber;
    }

    /// <summary>
    /// Only the stored mission number is sent, so Initialize must run before the first click.
    /// </summary>
    public void OnMissionClick()
    {
        m_portLogic.OnMissionClick(m_missionNumber);
    }

    public int GetMaxNumberOfFleets()
    {
        return m_maxNumberOfFleets;
    }
}
