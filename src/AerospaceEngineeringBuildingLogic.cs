/*
 * Shows the building's level and its research boost as a percentage. Entering hides m_panel and
 * shows the aerospace engineering view.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;

public class AerospaceEngineeringBuildingLogic : GroundBuildingLogic
{
    public TMP_Text m_levelText;
    public TMP_Text m_researchBoostText;
    
    public GameObject m_aerospaceEngineering;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public override void SetDerivedBuildingInformation(Dictionary<string, object> derivedInformation)
    {
        m_levelText.text = "Lvl: " + m_level;
        // The boost arrives as an untyped object, so it is serialized back to JSON number text and
        // parsed with the invariant culture. A stored 0.5 therefore displays as "50%".
        float percentageBoost = (float.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(derivedInformation["research_boost"]), CultureInfo.InvariantCulture) * 100.0f);
        m_researchBoostText.text = percentageBoost.ToString() + "%";
    }

    public void OnEnterAerospaceEngineeringClick()
    {
        m_panel.SetActive(false);
        m_aerospaceEngineering.SetActive(true);
    }
}
