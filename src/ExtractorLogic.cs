using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// A resource extractor. Its panel text is filled in lazily when the information panel opens.
/// </summary>
public class ExtractorLogic : GroundBuildingLogic
{
    private string m_productionRate;
    
    public TMP_Text m_levelText;
    public TMP_Text m_productionRateText;

    public override void SetDerivedBuildingInformation(Dictionary<string, object> buildingData)
    {
        // The rate is stored as JSON text, so a string value keeps its quotes when it is
        // displayed.
        m_productionRate = Newtonsoft.Json.JsonConvert.SerializeObject(buildingData["production_rate"]);

        gameObject.SetActive(true);
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void OnInformationClick()
    {
        bool activeState = m_informationPanel.activeSelf;
        m_informationPanel.SetActive(!activeState);

        // The panel text is refreshed only when the click opens the panel.
        if (!activeState)
        {
            // If it were active, when we handle the click, then it won't be active anymore.
            SetInformation();
        }
    }

    public void SetInformation()
    {
        m_levelText.text = "Lvl: " + m_level;
        m_productionRateText.text = m_productionRate;
    }
}
