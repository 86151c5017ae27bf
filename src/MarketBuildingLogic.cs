/*
 * Market building that shows its level as "Lvl: " plus the level and opens the market window on
 * click.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketBuildingLogic : GroundBuildingLogic
{
    public TMP_Text m_levelText;
    public GameObject m_market;

    // Start is called before the first frame update
    void Start()
    {
    }

    public override void SetDerivedBuildingInformation(Dictionary<string, object> derivedInformation)
    {
        m_levelText.text = "Lvl: " + m_level;
    }

    public void OnEnterMarketClick()
    {
        m_market.SetActive(true);
    }
}
