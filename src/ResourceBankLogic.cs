/*
 * Resource bank building that fetches its stored and maximum ore, dark matter and prenium amounts
 * from the server before opening its panel. Collecting sends a collect request and, on success,
 * shows zero for each stored amount.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Newtonsoft.Json;

public class ResourceBankLogic : GroundBuildingLogic
{
    public TMP_Text m_levelText;
    public Button m_withdrawButton;
    public TMP_Text m_currentOreText;
    public TMP_Text m_currentDarkMatterText;
    public TMP_Text m_currentPreniumText;
    public TMP_Text m_maxOreText;
    public TMP_Text m_maxDarkMatterText;
    public TMP_Text m_maxPreniumText;


    // Start is called before the first frame update
    void Start()
    {
    }

    public override void SetDerivedBuildingInformation(Dictionary<string, object> derivedInformation)
    {
        m_levelText.text = "Lvl: " + m_level;
    }

    public void OnResourceBankClick()
    {
        // The data is fetched before the panel opens, so it never shows stale amounts.
        GetResourceBank();

        OnBuildingClick();
    }

    public void GetResourceBank()
    {
        // The response data dictionary
        Dictionary<string, object> resourceBankInformation = JsonConvert.DeserializeObject<Dictionary<string, object>>(GetBuilding(m_buildingId));


        // Get the resource amounts and send to the required panels for display
        SetBasePanelInformation(resourceBankInformation);
        SetInfoPanel(resourceBankInformation);
    }

    public void SetBasePanelInformation(Dictionary<string, object> resourceData)
    {
        // SerializeObject turns each value into its JSON text, so a number 1500 shows as 1500 and
        // a string keeps its quotes.
        m_currentOreText.text = JsonConvert.SerializeObject(resourceData["current_ore_amount"]);
        m_currentDarkMatterText.text = JsonConvert.SerializeObject(resourceData["current_dark_matter_amount"]);
        m_currentPreniumText.text = JsonConvert.SerializeObject(resourceData["current_prenium_amount"]);
    }

    public void SetInfoPanel(Dictionary<string, object> resourceData)
    {
        m_maxOreText.text = JsonConvert.SerializeObject(resourceData["max_ore_amount"]);
        m_maxDarkMatterText.text = JsonConvert.SerializeObject(resourceData["max_dark_matter_amount"]);
        m_maxPreniumText.text = JsonConvert.SerializeObject(resourceData["max_prenium_amount"]);
    }

    public void CollectResources()
    {
        Dictionary<string, string> requestDataDictionary = new Dictionary<string, string>
        {
            { "type", "add/collect_resources" },
            { "token", NetworkingLogic.m_authenticationToken }
        };
        string reponseData = NetworkingLogic.SendAndReceiveData(requestDataDictionary);
        
        // Success zeroes the displayed amounts locally without refetching the bank.
        if (reponseData != "-1")
        {
            m_currentOreText.text = "0";
            m_currentDarkMatterText.text = "0";
            m_currentPreniumText.text = "0";
        }
    }
}
