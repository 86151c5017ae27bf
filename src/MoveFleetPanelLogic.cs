/*
 * Coordinate panel for moving a fleet. SetFleets and SetCurrentFleetId must run first; each button
 * then forwards to the selected PortBaseFleetLogic, with confirm calling ChangeFleetCoordinates.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MoveFleetPanelLogic : MovePanelLogic
{
    // Privates
    private int m_fleetId;
    
    // Publics
    public Dictionary<int, PortBaseFleetLogic> m_fleets;

    private void Start()
    {
        
    }

    // Update is called once per frame
    private void Update()
    {

    }
    
    public void SetFleets(Dictionary<int, PortBaseFleetLogic> fleets)
    {
        m_fleets = fleets;
    }

    public void SetCurrentFleetId(int currentFleetId)
    {
        m_fleetId = currentFleetId;
    }

    public int GetCurrentFleetId()
    {
        return m_fleetId;
    }

    public void MovePanelCoordinatesChange()
    {
        // Throws if the current id is not a key of m_fleets, or if the map was never set.
        m_fleets[m_fleetId].MovePanelCoordinatesChange();
    }

    public void MovePanelCoordinatesCancel()
    {
        m_fleets[m_fleetId].MovePanelCoordinatesCancel();
    }

    public void MovePanelConfirmClick()
    {
        m_fleets[m_fleetId].ChangeFleetCoordinates();
    }
}
