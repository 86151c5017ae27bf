/*
 * Backs one building type's entry in the new-building menu. NewBuildingPanelLogic fills in the
 * built count, maximum and type, and SelectBuilding hands the type back to it to start placing a
 * building. Costs are passed on to a child panel that the entry can show or hide.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class NewBuildingSelectionPanelLogic : MonoBehaviour
{
    private NewBuildingPanelLogic m_newBuildingPanelLogic;
    public NewBuildingResourcesRequiredLogic m_resourcesRequiredToBuildPanel;

    private int m_totalCurrentBuildings;
    private int m_maxBuildings;

    private BuildingLogic.BuildingType m_buildingType;

    public TMP_Text m_currentBuildingsText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    // total built info
    public void SetTotalBuiltInfo(NewBuildingPanelLogic newBuildingPanelLogic, int totalCurrentBuildings, int maxBuildings,
                                    BuildingLogic.BuildingType buildingType)
    {
        m_newBuildingPanelLogic = newBuildingPanelLogic;

        m_totalCurrentBuildings = totalCurrentBuildings;
        m_maxBuildings = maxBuildings;

        m_buildingType = buildingType;

        // Shown as built over maximum, for example "3 / 5".
        m_currentBuildingsText.text = m_totalCurrentBuildings.ToString() + " / " + m_maxBuildings.ToString();
    }

    // resources required to build
    public void UpdateResourcesRequiredPanel(Dictionary<int, int> buildingResourcesRequired)
    {
        m_resourcesRequiredToBuildPanel.SetResourcesRequiredPanel(buildingResourcesRequired);
    }

    // This will open the move panel
    public void SelectBuilding()
    {
        // Blocks a choice once the maximum is reached, for example at 5 / 5. Before
        // SetTotalBuiltInfo runs, both values are 0, so this returns early and the unset panel
        // reference is never used.
        if (m_totalCurrentBuildings >= m_maxBuildings)
        {
            return;
        }

        m_newBuildingPanelLogic.SetNewBuildingSelection(m_buildingType);
    }

    public void ToggleResourcesRequiredPanel()
    {
        bool active = m_resourcesRequiredToBuildPanel.gameObject.activeSelf;

        m_resourcesRequiredToBuildPanel.gameObject.SetActive(!active);
    }
}
