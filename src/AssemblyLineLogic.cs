/*
 * Shows the building's level and its production boost as a percentage. Entering replaces m_panel
 * with the assembly line view.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;

public class AssemblyLineLogic : GroundBuildingLogic
{
    public TMP_Text m_levelText;
    public TMP_Text m_productionBoostText;

    public GameObject m_assemblyLine;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public override void SetDerivedBuildingInformation(Dictionary<string, object> derivedInformation)
    {
        m_levelText.text = "Lvl: " + m_level;
        // The "production_boost" key must be present or the lookup throws. Its JSON number text is
        // parsed with the invariant culture and scaled by 100, so 0.5 becomes 50.
        float percentageBoost = (float.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(derivedInformation["production_boost"]), CultureInfo.InvariantCulture) * 100.0f);
        m_productionBoostText.text = percentageBoost.ToString() + "%";
    }

    public void OnEnterAssemblyLineClick()
    {
        m_panel.SetActive(false);
        m_assemblyLine.SetActive(true);
    }
}
