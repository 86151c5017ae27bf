/*
 * Shared base for ground-base buildings. SetBuilding gives each one a link to GroundBaseLogic,
 * which it uses to close other buildings' panels before opening its own, and to refetch itself
 * after an upgrade. While dragging, it positions itself from the move panel's coordinate fields
 * and tints itself green or red by bounds and unsafe-area checks.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GroundBuildingLogic : BuildingLogic
{
    protected GroundBaseLogic m_groundBaseLogic;

    /// <summary>
    /// Set by GroundBaseLogic.SetBuilding; CloseAllOpenPanels and UpgradeBuilding depend on it.
    /// </summary>
    public void SetGroundBaseBuildingInformation(GroundBaseLogic groundBaseLogic)
    {
        m_groundBaseLogic = groundBaseLogic;
    }

    public void OnBuildingClick()
    {
        CloseAllOpenPanels();
        m_panel.SetActive(true);
    }

    public override void UpdateMove()
    {
        Debug.Log("in ground base update move");
        Debug.Log(m_isDragging);
        if (m_isDragging) // only do if dragging building
        {
            int xCoordinates = 0;
            // TryParse sets the out value to 0 on unparsable text, so an empty field places the
            // building at 0 on that axis.
            Int32.TryParse(m_movePanel.m_xCoordinatesInputField.text, out xCoordinates);

            int yCoordinates = 0;
            Int32.TryParse(m_movePanel.m_yCoordinatesInputField.text, out yCoordinates);

            transform.localPosition = new Vector3(xCoordinates, yCoordinates, 0);

            bool validDragPosition = CheckInBounds() && CheckUnsafeAreas();
            Debug.Log("valid drag position");
            Debug.Log(validDragPosition);
            // The tint changes only on a transition: valid to valid leaves it alone, valid to
            // invalid turns it red.
            m_changeInValidDragPosition = (validDragPosition == m_validDragPosition) ? false : true;
            m_validDragPosition = validDragPosition;

            // if there is a change
            if (m_changeInValidDragPosition) // only once upon change
            {
                m_changeInValidDragPosition = false;

                if (m_validDragPosition) // valid position, show green
                {
                    GetComponent<Image>().color = new Color(0, 1, 0, 0.5f);
                }
                else // invalid position, show red
                {
                    GetComponent<Image>().color = new Color(1, 0, 0, 0.5f);
                }
            }
        }
    }

    void CloseAllOpenPanels()
    {
        // The building's own id is skipped so that OnBuildingClick can then show its panel.
        foreach (var pair in m_groundBaseLogic.GetBuildingIdToLogicMap())
        {
            // if this building isn't the one being seen currently
            if (pair.Key != m_buildingId)
            {
                GameObject panel = pair.Value.GetPanel();
                // Relies on Unity's GameObject truth test, which is false for a missing or
                // destroyed panel.
                if (panel) // if the panel exists
                {
                    panel.SetActive(false);
                }
            }
        }
    }

    public virtual void UpgradeBuilding()
    {
        // Make the JSON string
        Dictionary<string, string> requestDataDictionary = new Dictionary<string, string>
        {
            { "type", "upgrade_building" },
            { "token", NetworkingLogic.m_authenticationToken },
            { "building_id", m_buildingId.ToString() }
        };

        string jsonReceived = NetworkingLogic.SendAndReceiveData(requestDataDictionary);

        // On success the reply updates resources, upgrade information is reloaded, and the
        // building is refetched so SetBuilding redraws it.
        if (jsonReceived != "-1")
        {
            // add resources from request
            m_resourcesLogic.UpdateResourcesNoTCPCall(jsonReceived);
            m_upgradesLogic.GetBuildingUpgradeInformation();
            m_groundBaseLogic.GetBuilding(m_buildingId);
        }
    }
}
