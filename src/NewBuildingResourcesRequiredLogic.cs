/*
 * Shows the cost of one building type in four text fields, read from a map keyed by
 * UpgradeResourcesEnum values cast to int.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class NewBuildingResourcesRequiredLogic : MonoBehaviour
{
    public TMP_Text m_timeCostText;
    public TMP_Text m_oreCostText;
    public TMP_Text m_darkMatterCostText;
    public TMP_Text m_preniumCostText;

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// All four keys must be in the map, or the indexer throws. Ore, dark matter and premium
    /// amounts are shown as plain integers.
    /// </summary>
    public void SetResourcesRequiredPanel(Dictionary<int, int> buildingResourcesRequired)
    {
        // Time
        // Only minutes and seconds are shown, so whole hours drop out. For example, 3725 s shows
        // as "02:05".
        m_timeCostText.text = System.TimeSpan.FromSeconds(buildingResourcesRequired[(int)BuildingLogic.UpgradeResourcesEnum.TimeToUpgrade]).ToString(@"mm\:ss");

        // Ore
        m_oreCostText.text = buildingResourcesRequired[(int)BuildingLogic.UpgradeResourcesEnum.Ore].ToString();

        // Dark Matter
        m_darkMatterCostText.text = buildingResourcesRequired[(int)BuildingLogic.UpgradeResourcesEnum.DarkMatter].ToString();

        // Premium
        m_preniumCostText.text = buildingResourcesRequired[(int)BuildingLogic.UpgradeResourcesEnum.Prenium].ToString();
    }
}
