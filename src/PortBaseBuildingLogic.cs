/*
 * Adds port-specific behaviour to BuildingLogic: a back-reference to the port's GridPanelLogic,
 * drag validation against the port's shared footprint map, closing other buildings' panels on
 * click, and server-side upgrades. SetGroundBaseBuildingInformation must run before a click or
 * upgrade, since both go through m_portBaseLogic.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PortBaseBuildingLogic : BuildingLogic
{
    // These variables are the assigned by the GridPanelLogic class.
    protected GridPanelLogic m_portBaseLogic;

    /// <summary>
    /// Points the base class's placement checks at the port's static footprint map.
    /// </summary>
    protected override Dictionary<int, List<float>> UnsafeAreas => GridPanelLogic.m_unsafeAreas;

    // Description: Specified as Ground Base to allow for future expansion towards space base buildings.
    // This function is called by the GridPanelLogic script and prepares the building for future events.
    public void SetGroundBaseBuildingInformation(GridPanelLogic portBaseLogic)
    {
        m_portBaseLogic = portBaseLogic;
    }

    public void OnBuildingClick()
    {
        CloseAllOpenPanels();
        m_panel.SetActive(true);
    }

    /// <summary>
    /// Called while dragging to follow the coordinates typed in the move panel; does nothing when
    /// not dragging.
    /// </summary>
    public override void UpdateMove()
    {
        Debug.Log("in ground base update move");
        if (m_isDragging)
        {
            // To be safe.
            int xValue = 0;
            // int.TryParse leaves the value 0 on unparsable input, so bad text moves the building
            // to the origin.
            int.TryParse(m_movePanel.m_xCoordinatesInputField.text, out xValue);
            int yValue = 0;
            int.TryParse(m_movePanel.m_yCoordinatesInputField.text, out yValue);
            transform.localPosition = new Vector3(xValue, yValue, 0);
            bool isNewValidDragPosition = CheckUnsafeAreas();
            // The tint is only redrawn when validity flips: half-transparent green for a clear
            // spot, red for an overlap.
            m_changeInValidDragPosition = isNewValidDragPosition != m_validDragPosition;
            m_validDragPosition = isNewValidDragPosition;
            if(m_changeInValidDragPosition)
            {
                m_changeInValidDragPosition = false;
                if (m_validDragPosition)
                {
                    GetComponent<Image>().color = new Color(0, 1, 0, 0.5f);
                }
                else
                {
                    GetComponent<Image>().color = new Color(1, 0, 0, 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Hides every other building's panel; its own is skipped, and entries whose GetPanel returns
    /// nothing are passed over.
    /// </summary>
    private void CloseAllOpenPanels()
    {
        foreach (KeyValuePair<int, BuildingLogic> buildingIdToLogic in m_portBaseLogic.GetBuildingIdToLogicMap())
        {
            if(buildingIdToLogic.Key != m_buildingId)
            {
                GameObject panel = buildingIdToLogic.Value.GetPanel();
                if(panel)
                {
                    panel.SetActive(false);
                }
            }
        }
    }

    public virtual void UpgradeBuilding()
    {
        Dictionary<string, string> buildingUpgradeIds = new Dictionary<string, string>();
        buildingUpgradeIds.Add("type", "upgrade_building");
        buildingUpgradeIds.Add("token", NetworkingLogic.m_authenticationToken);
        buildingUpgradeIds.Add("building_id", m_buildingId.ToString());
        string incomingMessage = NetworkingLogic.SendAndReceiveData(buildingUpgradeIds);
        // A "-1" reply leaves resources, upgrades and the building unchanged.
        if (incomingMessage != "-1")
        {
            m_resourcesLogic.UpdateResourcesNoTCPCall(incomingMessage);
            m_upgradesLogic.GetBuildingUpgradeInformation();
            // Get the building upgrade information.
            m_portBaseLogic.GetBuilding(m_buildingId);
        }
    }
}
