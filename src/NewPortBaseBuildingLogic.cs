/*
 * Drives the placeholder building (map id 255) that the player drags to place a new hedgehog or
 * sentry tower. OnMove toggles dragging: starting a drag records the start point and opens the
 * move panel. Ending a valid drag sends the placement to the server, records the new footprint and
 * fills the first free slot of the chosen type. Ending an invalid drag snaps the placeholder back.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewPortBaseBuildingLogic : PortBaseBuildingLogic
{
    /// <summary>
    /// The type to build, kept apart from m_buildingType, which stays NewPortBaseBuilding for the
    /// placeholder itself.
    /// </summary>
    private BuildingLogic.BuildingType m_selectedBuildingType;

    // Start is called before the first frame update
    private void Start()
    {

    }

    public void SetBuildingType(BuildingLogic.BuildingType buildingType)
    {
        m_selectedBuildingType = buildingType;
        m_buildingType = BuildingLogic.BuildingType.NewPortBaseBuilding;
    }

    public void SetNewBuildingMovePanel(MoveBuildingPanelLogic moveBuildingPanel)
    {
        m_movePanel = moveBuildingPanel;
    }

    /// <summary>
    /// Each call flips m_isDragging, so calls alternate between starting and ending a drag.
    /// </summary>
    public override void OnMove()
    {
        Debug.Log("moving");
        m_isDragging = !m_isDragging;
        Debug.Log(m_isDragging);
        if (!m_isDragging)
        {
            m_movePanel.gameObject.SetActive(false);
            GetComponent<Image>().color = new Color(0, 1, 0, 0);
            m_changeInValidDragPosition = false;
            if (m_validDragPosition)
            {
                OnNewBuildingConfirmClick();

                // Footprint from the centre and size; for example, at localPosition (100, 50) with
                // size (75, 75) the stored list is left 62.5, top 12.5, right 137.5, bottom 87.5.
                Vector2 sizeDelta = GetComponent<Image>().GetComponent<RectTransform>().sizeDelta;
                float left = transform.localPosition.x - sizeDelta.x / 2;
                float right = transform.localPosition.x + sizeDelta.x / 2;
                float top = transform.localPosition.y - sizeDelta.y / 2;
                float bottom = transform.localPosition.y + sizeDelta.y / 2;
                // Keyed by the move panel's current building id, which the drag start set to this
                // placeholder's id.
                GridPanelLogic.m_unsafeAreas[m_movePanel.GetMoveBuildingId()] = new List<float>() { left, top, right, bottom };

            }
            else
            {
                transform.localPosition = m_initialPosition;
            }
        }
        else
        {
            // Saved so an invalid drop can restore it, and so validity starts as true with the
            // tint applied right away.
            m_initialPosition = transform.localPosition;
            m_movePanel.SetCurrentMoveBuildingId(m_buildingId);
            m_movePanel.SetCoordinates(transform.localPosition.x.ToString(), transform.localPosition.y.ToString());
            m_movePanel.gameObject.SetActive(true);
            m_buildingImage.gameObject.SetActive(true);
            m_validDragPosition = true;
            m_changeInValidDragPosition = true;
            m_currentPosition = transform.localPosition;
            GetComponent<Image>().color = new Color(0, 1, 0, 0.5f);
        }
    }

    /// <summary>
    /// Flips the drag flag and hides the preview image. The placeholder's position is left wherever
    /// the drag put it.
    /// </summary>
    public override void CancelMove()
    {
        m_isDragging = !m_isDragging;
        m_changeInValidDragPosition = false;
        m_buildingImage.gameObject.SetActive(false);
        GetComponent<Image>().color = new Color(0, 1, 0, 0);
    }

    public void OnNewBuildingConfirmClick()
    {
        m_isDragging = false;
        m_buildingImage.gameObject.SetActive(false);
        Dictionary<string, string> positionInformation = new Dictionary<string, string>();
        // Coordinates come from the preview image and are truncated to whole numbers before
        // sending.
        positionInformation.Add("x", ((int)m_buildingImage.transform.localPosition.x).ToString());
        positionInformation.Add("y", ((int)m_buildingImage.transform.localPosition.y).ToString());
        positionInformation.Add("z", ((int)m_buildingImage.transform.localPosition.z).ToString());

        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "add/building");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);
        keyValuePairs.Add("coordinates", JsonConvert.SerializeObject(positionInformation));
        keyValuePairs.Add("building_type", ((ushort)m_selectedBuildingType).ToString());

        string data = NetworkingLogic.SendAndReceiveData(keyValuePairs);
        // The server's reply carries the updated resources, which are applied without another
        // request.
        m_resourcesLogic.UpdateResourcesNoTCPCall(data);
        m_upgradesLogic.GetBuildingUpgradeInformation();

        int newBuildingId = -1;
        Dictionary<int, BuildingLogic> buildingIdToLogicMap = m_portBaseLogic.GetBuildingIdToLogicMap();
        // Each type's ids start at its first id in the port's map (GridPanelLogic.Initialize):
        // hedgehogs search from 110 and sentry towers from 150, up to that type's maximum count.
        int buildingIdOffset = m_selectedBuildingType == BuildingLogic.BuildingType.Hedgehog ? 110 : 150;
        // For example, if the chosen type's maximum is 10, a hedgehog checks ids 110 to 119 and
        // takes the first inactive slot. If every slot is active, newBuildingId stays -1.
        for(int i=buildingIdOffset; i < buildingIdOffset + NewBuildingPanelLogic.s_buildingTypeToMaxNumberOfBuildings[m_selectedBuildingType]; ++i)
        {
            if (!buildingIdToLogicMap[i].gameObject.activeSelf)
            {
                newBuildingId = i;
                break;
            }
        }
        // Fetching that id lets GridPanelLogic.SetBuilding fill and activate the slot.
        m_portBaseLogic.GetBuilding(newBuildingId);
    }

    public void SetNewBuildingBaseInformation(MoveBuildingPanelLogic movePanel, GridPanelLogic portBaseLogic, ResourcesLogic resources, UpgradesLogic upgrades)
    {
        // The placeholder's key in the port's map.
        m_buildingId = 255;
        m_movePanel = movePanel;
        m_portBaseLogic = portBaseLogic;
        m_resourcesLogic = resources;
        m_upgradesLogic = upgrades;
    }
}
