/*
 * Sets up the target marker for a port defense firing at a fleet. SetCurrentTargetDelta spawns the
 * marker at the first port defense's position with depth -200, and CoordinateGenerator sets the
 * delta that the grid spreads over 50 frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

public partial class PortDefenseToFleetTargetActionLogic : ActionLogic
{
    private int m_movesRemaining;
    private PortBattleBuildingLogic m_sourcePortDefense;
    private PortBattleFleetLogic m_destinationFleet;
    private string m_sourceFleetId;
    private List<float> m_currentTargetCoordinates = new List<float>();
    private List<float> m_currentTargetDelta = new List<float>();

    public PortDefenseToFleetTargetActionLogic(Dictionary<string, object> updatesTotalDictionary)
    {
    }

    public void SetCurrentTargetDelta(Dictionary<string, PortBattleFleetLogic> attackers, Dictionary<string, PortBattleBuildingLogic> defenders)
    {
        // The first port defense in dictionary order is the source; an empty table makes First
        // throw.
        m_sourcePortDefense = defenders.Values.First();

        m_currentTargetCoordinates.Add(m_sourcePortDefense.transform.localPosition.x);
        m_currentTargetCoordinates.Add(m_sourcePortDefense.transform.localPosition.y);
        m_currentTargetCoordinates.Add(-200);

        CoordinateGenerator(attackers);
    }

    public void CoordinateGenerator(Dictionary<string, PortBattleFleetLogic> attackers)
    {
        m_destinationFleet = attackers.Values.First();

        // Uses the same diagonal rule as the other target actions, 75 units per remaining move.
        // With m_movesRemaining at 0, the delta is all zeros.
        int deltaPosition = (m_movesRemaining) * 75;

        m_currentTargetDelta = new List<float> { -deltaPosition, deltaPosition, 0 };
    }

    public List<float> GetCurrentTargetCoordinates()
    {
        return m_currentTargetCoordinates;
    }

    public List<float> GetCurrentTargetDelta()
    {
        return m_currentTargetDelta;
    }
}
