/*
 * Coordinate panel for moving one building. The caller stores the building id and the ground and
 * space maps, and each panel action looks the building up and forwards to its BuildingLogic.
 * Whether the ground base GameObject is active decides which map is used.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MoveBuildingPanelLogic : MovePanelLogic
{
    // current building being moved
    protected int m_currentMoveBuildingId;

    // ground base list
    protected Dictionary<int, BuildingLogic> m_groundBaseBuildingIdToLogicMap;

    // space base list
    protected Dictionary<int, BuildingLogic> m_spaceBaseBuildingIdToLogicMap;

    // ground base dependency
    public GroundBaseLogic m_groundBaseLogic;

    // port base dependency
    public GridPanelLogic m_portBaseLogic;

    private void Start()
    {
        
    }

    // Update is called once per frame
    private void Update()
    {

    }

    public void SetCurrentMoveBuildingId(int currentMoveBuildingId)
    {
        m_currentMoveBuildingId = currentMoveBuildingId;
    }

    public int GetMoveBuildingId()
    {
        return m_currentMoveBuildingId;
    }

    public void AddGroundBaseBuildingIdToLogicMap(Dictionary<int, BuildingLogic> buildingIdToLogicDictionary)
    {
        // Keeps a reference to the caller's dictionary, so later changes to it are seen here.
        m_groundBaseBuildingIdToLogicMap = buildingIdToLogicDictionary;
    }

    public void AddSpaceBaseBuildingIdToLogicMap(Dictionary<int, BuildingLogic> buildingIdToLogicDictionary)
    {
        m_spaceBaseBuildingIdToLogicMap = buildingIdToLogicDictionary;
    }

    public BuildingLogic GetLogic()
    {
        // Throws KeyNotFoundException if the current id is not in the chosen map, so
        // SetCurrentMoveBuildingId must be called with a valid id first.
        if (m_groundBaseLogic.gameObject.activeSelf)
        {
            return m_groundBaseBuildingIdToLogicMap[m_currentMoveBuildingId];
        }
        else
        {
            return m_spaceBaseBuildingIdToLogicMap[m_currentMoveBuildingId];
        }
    }

    public void SortBuildingLayers()
    {
        // Higher x gets a lower sibling index and is drawn first; e.g. x 100 and 50 give indexes 0
        // and 1, so the left building is drawn over the right. The space map is sorted whether or
        // not the ground base is active.
        if (m_groundBaseLogic.gameObject.activeSelf)
        {
            ICommonFunctions.SortBuildingLayers(m_groundBaseBuildingIdToLogicMap);
        }
        ICommonFunctions.SortBuildingLayers(m_spaceBaseBuildingIdToLogicMap);
    }

    public void MovePanelCoordinatesChange()
    {
        GetLogic().UpdateMove();
    }

    public void MovePanelCoordinatesCancel()
    {
        GetLogic().CancelMove();
    }

    public void MovePanelConfirmClick()
    {
        GetLogic().OnMove();
    }
}
