/*
 * Places a new ground-base building. The first OnMove call starts a drag with a green highlight
 * and opens the move panel, and the next call ends it. Ending on a valid spot sends an add request
 * with the building image's position and the chosen type, then updates resources and upgrades from
 * the reply. It then passes the first inactive slot of that type to the ground base's GetBuilding
 * and records the footprint as an unsafe area. An invalid spot sends the object back to where the
 * drag began. SetNewBuildingBaseInformation and SetBuildingType must run before the drag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public class NewGroundBaseBuildingLogic : GroundBuildingLogic
{
    /// <summary>
    /// Holds the type the player chose, while m_buildingType marks this object as the new-building
    /// placeholder.
    /// </summary>
    BuildingLogic.BuildingType m_selectedBuildingType;

    private void Start()
    {

    }

    public void SetBuildingType(BuildingLogic.BuildingType buildingType)
    {
        m_selectedBuildingType = buildingType;
        m_buildingType = BuildingLogic.BuildingType.NewGroundBaseBuilding;
    }

    public void SetNewBuildingMovePanel(MoveBuildingPanelLogic moveBuildingPanel)
    {
        m_movePanel = moveBuildingPanel;
    }

    public override void OnMove()
    {
        Debug.Log("in new ground base move");

        // Each call flips the drag state, so calls alternate between starting and ending a drag.
        m_isDragging = !m_isDragging;

        Debug.Log(m_isDragging);

        if (!m_isDragging)
        {
            m_movePanel.gameObject.SetActive(false);
            GetComponent<Image>().color = new Color(0f, 1f, 0f, 0f);
            m_changeInValidDragPosition = false;

            // Call API to add the building
            if (m_validDragPosition == true)
            {
                OnNewBuildingConfirmClick();

                // Unsafe area logic
                Vector2 imageSize = this.GetComponent<Image>().GetComponent<RectTransform>().sizeDelta;

                float x1 = transform.localPosition.x - (imageSize.x / 2);
                float x2 = transform.localPosition.x + (imageSize.x / 2);
                float y1 = transform.localPosition.y - (imageSize.y / 2);
                float y2 = transform.localPosition.y + (imageSize.y / 2);

                // add new unsafe area
                GroundBaseLogic.m_unsafeAreas[m_movePanel.GetMoveBuildingId()] = new() { x1, y1, x2, y2 };
            }
            else
            {
                // go back to same position
                transform.localPosition = m_initialPosition;
            }
        }
        else
        {
            // Kept so an invalid drop can return here.
            m_initialPosition = transform.localPosition;

            m_movePanel.SetCurrentMoveBuildingId(m_buildingId);

            m_movePanel.SetCoordinates(transform.localPosition.x.ToString(), transform.localPosition.y.ToString());

            m_movePanel.gameObject.SetActive(true);
            m_buildingImage.gameObject.SetActive(true);

            m_validDragPosition = true;
            m_changeInValidDragPosition = true;
            m_currentPosition = transform.localPosition;

            GetComponent<Image>().color = new Color(0f, 1f, 0f, 0.5f);
        }
    }

    public override void CancelMove()
    {
        // Flips the flag, so it ends a drag that OnMove started.
        m_isDragging = !m_isDragging;
        m_changeInValidDragPosition = false;
        m_buildingImage.gameObject.SetActive(false);
        this.GetComponent<Image>().color = new Color(0f, 1f, 0f, 0f);
    }

    public void OnNewBuildingConfirmClick()
    {
        m_isDragging = false;
        m_buildingImage.gameObject.SetActive(false);

        // New Coordinates
        Dictionary<string, string> newCoordinates = new Dictionary<string, string>();
        // Casting to int drops the fraction toward zero, so 12.7 becomes 12 and -3.6 becomes -3.
        newCoordinates.Add("x", ((int)m_buildingImage.transform.localPosition.x).ToString());
        newCoordinates.Add("y", ((int)m_buildingImage.transform.localPosition.y).ToString());
        newCoordinates.Add("z", ((int)m_buildingImage.transform.localPosition.z).ToString());

        Dictionary<string, string> jsonData = new Dictionary<string, string>();
        jsonData.Add("type", "add/building");
        jsonData.Add("token", NetworkingLogic.m_authenticationToken);
        jsonData.Add("coordinates", JsonConvert.SerializeObject(newCoordinates));
        jsonData.Add("building_type", ((ushort)m_selectedBuildingType).ToString());

        string response = NetworkingLogic.SendAndReceiveData(jsonData);

        // Update resources and timers
        m_resourcesLogic.UpdateResourcesNoTCPCall(response);

        // Refresh the upgrade rows, so the new building's build is listed there
        m_upgradesLogic.GetBuildingUpgradeInformation();

        // Get building
        int newBuildingId = -1;
        Dictionary<int, BuildingLogic> buildingIdToBuildingLogic = m_groundBaseLogic.GetBuildingIdToLogicMap();

        // Building ids come in blocks of 20 per type value. For type value 2 the search covers 40
        // up to 40 plus that type's maximum minus one and picks the first inactive id.
        int startOfBuildingIdsForBuildingType = ((ushort)m_selectedBuildingType) * 20;
        for (int buildingId = startOfBuildingIdsForBuildingType;
            buildingId < startOfBuildingIdsForBuildingType + NewBuildingPanelLogic.s_buildingTypeToMaxNumberOfBuildings[m_selectedBuildingType];
            buildingId++)
        {
            if (buildingIdToBuildingLogic[buildingId].gameObject.activeSelf == false)
            {
                newBuildingId = buildingId;
                break;
            }
        }

        // If every slot in the range is active, -1 is passed.
        m_groundBaseLogic.GetBuilding(newBuildingId);
    }

    public void SetNewBuildingBaseInformation(MoveBuildingPanelLogic movePanel,
                                        GroundBaseLogic groundBaseLogic,
                                        ResourcesLogic resources,
                                        UpgradesLogic upgrades)
    {
        // This object takes the id equal to the NewGroundBaseBuilding type value, and OnMove hands
        // that id to the move panel.
        m_buildingId = (int)BuildingType.NewGroundBaseBuilding;
        m_movePanel = movePanel;
        m_groundBaseLogic = groundBaseLogic;
        m_resourcesLogic = resources;
        m_upgradesLogic = upgrades;
    }
}
