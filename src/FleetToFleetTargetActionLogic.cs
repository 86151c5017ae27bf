using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Aims one fleet at an enemy fleet. The side of the attacker decides which dictionary each id is
/// looked up in.
/// </summary>
public partial class FleetToFleetTargetActionLogic : ActionLogic
{
    private string m_defendingFleetId;
    public PortBattleFleetLogic m_currentTargetAttackingFleet;

    // The extra parameter only tells this constructor, which takes the ids as given, apart from the
    // one that reads the fleets' JSON; its value is not read.
    public FleetToFleetTargetActionLogic(string fleetId, bool isAttacker, string defendingFleetId, bool baseFormat) : base(fleetId, isAttacker)
	{
        m_defendingFleetId = defendingFleetId;
    }

    /// <summary>
    /// Both ids must be present in the chosen dictionaries, or a KeyNotFoundException is thrown.
    /// The delta is the target minus our own position at call time, for example (5,2,0) - (1,2,0) =
    /// (4,0,0).
    /// </summary>
    public void SetCurrentTargetDeltaByIds(Dictionary<string, PortBattleFleetLogic> attackers, Dictionary<string, PortBattleFleetLogic> defenders)
    {
        m_currentTargetAttackingFleet = m_isAttacker == true ? attackers[m_fleetId] : defenders[m_fleetId];
        PortBattleFleetLogic defendingFleet = m_isAttacker == true ? defenders[m_defendingFleetId] : attackers[m_defendingFleetId];

        Vector3 myCoord             = m_currentTargetAttackingFleet.transform.localPosition;
        Vector3 destinationCoord    = defendingFleet.transform.localPosition;

        m_currentTargetDelta = new List<float>() { destinationCoord.x - myCoord.x, destinationCoord.y - myCoord.y, destinationCoord.z - myCoord.z };
    }

    /// <summary>
    /// Reads the live position of the fleet, so this throws until SetCurrentTargetDeltaByIds has set
    /// the fleet.
    /// </summary>
    public List<float> GetLiveTargetCoordinates()
    {
        Vector3 myCoord = m_currentTargetAttackingFleet.transform.localPosition;
        return new List<float>() { myCoord.x, myCoord.y, myCoord.z };
    }
}
