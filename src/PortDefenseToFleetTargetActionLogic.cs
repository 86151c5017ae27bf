using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Aims a port defense building at a fleet. The fleet is looked up among the attackers only.
/// </summary>
public partial class PortDefenseToFleetTargetActionLogic : ActionLogic
{
    private string m_portDefenseId;
    private string m_attackingFleetId;

    private PortBattleBuildingLogic m_portDefense;

    // The extra parameter only tells this constructor, which reads the two ids, apart from the one
    // that reads nothing; its value is not read.
    public PortDefenseToFleetTargetActionLogic(Dictionary<string, object> update, bool baseFormat)
    {
        m_portDefenseId = JsonConvert.SerializeObject(update["attacking_building"]);
        m_attackingFleetId = JsonConvert.SerializeObject(update["defending_fleet"]);
    }

    public string GetPortDefenseId() { return m_portDefenseId; }

    /// <summary>
    /// Both ids must be present in their dictionaries, or a KeyNotFoundException is thrown. The
    /// delta is the fleet position minus the building position.
    /// </summary>
    public void SetCurrentTargetDeltaByIds(Dictionary<string, PortBattleFleetLogic> attackers, Dictionary<string, PortBattleBuildingLogic> portDefenses)
    {
        m_portDefense = portDefenses[m_portDefenseId];
        PortBattleFleetLogic attackingFleet = attackers[m_attackingFleetId];

        Vector3 attackingFleetCoord = attackingFleet.transform.localPosition;
        Vector3 myCoord = m_portDefense.transform.localPosition;

        m_currentTargetDelta = new List<float>() { attackingFleetCoord.x - myCoord.x, attackingFleetCoord.y - myCoord.y, attackingFleetCoord.z - myCoord.z };
    }

    /// <summary>
    /// Throws until SetCurrentTargetDeltaByIds has set m_portDefense.
    /// </summary>
    public List<float> GetLiveTargetCoordinates()
    {
        Vector3 myCoords = m_portDefense.transform.localPosition;
        return new List<float>() { myCoords.x, myCoords.y, myCoords.z };
    }
}
