using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.UI;

/// <summary>
/// Aims an attacking fleet at a port defense building. Only attackers can target buildings, which
/// is why isAttacker is always true here.
/// </summary>
public partial class FleetToPortDefenseTargetActionLogic : ActionLogic
{
    private string m_defendingPortDefenseId;

    public PortBattleFleetLogic m_currentTargetAttackingFleet;


    // The extra parameter only tells this constructor, which takes the ids as given, apart from the
    // one that reads the fleets' JSON; its value is not read.
	public FleetToPortDefenseTargetActionLogic(string fleetId, string defendingPortDefenseId, bool baseFormat) : base(fleetId, true)
	{
        m_defendingPortDefenseId = defendingPortDefenseId;
    }

    /// <summary>
    /// The fleet id and building id must both be present, or a KeyNotFoundException is thrown. The
    /// delta is the building position minus the fleet position, taken at call time.
    /// </summary>
    public void SetCurrentTargetDeltaByIds(Dictionary<string, PortBattleFleetLogic> attackers, Dictionary<string, PortBattleBuildingLogic> portDefenses)
    {
        m_currentTargetAttackingFleet = attackers[m_fleetId];
        PortBattleBuildingLogic defendingBuilding = portDefenses[m_defendingPortDefenseId];

        Vector3 myCoord = m_currentTargetAttackingFleet.transform.localPosition;
        Vector3 destinationCoord = defendingBuilding.transform.localPosition;

        m_currentTargetDelta = new List<float>() { destinationCoord.x - myCoord.x, destinationCoord.y - myCoord.y, destinationCoord.z - myCoord.z };
    }

    /// <summary>
    /// Reads the live fleet position and is only valid after SetCurrentTargetDeltaByIds has run.
    /// </summary>
    public List<float> GetLiveTargetCoordinates()
    {
        Vector3 myCoord = m_currentTargetAttackingFleet.transform.localPosition;
        return new List<float>() { myCoord.x, myCoord.y, myCoord.z };
    }
}
