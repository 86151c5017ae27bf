/*
 * Displays the building's level and research boost percentage. Entering swaps m_panel for the
 * equipment engineering view.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;

public class EquipmentEngineeringBuildingLogic : GroundBuildingLogic
{
    public GameObject m_equipmentEngineering;

    public TMP_Text m_levelText;
    public TMP_Text m_researchBoost;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public override void SetDerivedBuildingInformation(Dictionary<string, object> derivedInformation)
    {
        m_levelText.text = "Lvl: " + m_level;
        // A missing "research_boost" key throws. The value's JSON text is parsed under the
        // invariant culture and multiplied by 100, so 0.25 shows as "25%".
        float researchBoost = float.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(derivedInformation["research_boost"]), CultureInfo.InvariantCulture) * 100.0f;
        m_researchBoost.text = researchBoost.ToString()+"%";
    }

    public void OnEnterEquipmentEngineering()
    {
        m_panel.SetActive(false);
        m_equipmentEngineering.SetActive(true);
    }
}
