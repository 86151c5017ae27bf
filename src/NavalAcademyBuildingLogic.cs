/*
 * Naval academy building: its derived update shows "Lvl: " plus the level, and the enter handler
 * activates the academy window.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Newtonsoft.Json;

public class NavalAcademyBuildingLogic : GroundBuildingLogic
{
    string m_maxNumberOfCaptains;
    public TMP_Text m_levelText;
    public TMP_Text m_maxNumberOfCaptainsText;
    public GameObject m_navalAcademy;

    // Start is called before the first frame update
    void Start()
    {
    }

    public override void SetDerivedBuildingInformation(Dictionary<string, object> derivedInformation)
    {
        m_levelText.text = "Lvl: " + m_level;
    }

    public void OnEnterNavalAcademyClick()
    {
        m_navalAcademy.SetActive(true);
    }
}
