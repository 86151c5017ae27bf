/*
 * Places and moves the target marker for a fleet attacking a port defense. The grid calls
 * SetCurrentTargetDelta once, on the action's first frame. That call records the spawn point at
 * the source's position with depth -200, then CoordinateGenerator sets the delta that the grid
 * spreads over 50 frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using System;

public partial class FleetToPortDefenseTargetActionLogic : ActionLogic
{
    private int m_movesRemaining;
    /// <summary>
    /// Typed as MonoBehaviour so that it can hold either a fleet or, when there are no attackers, a
    /// port defense.
    /// </summary>
    private MonoBehaviour m_sourceFleet;
    private PortBattleBuildingLogic m_destinationPortDefense;
    private string m_destinationFleetId;
    private List<float> m_currentTargetCoordinates = new List<float>();
    private List<float> m_currentTargetDelta = new List<float>();

    public FleetToPortDefenseTargetActionLogic(string attackingFleetString, string defendingFleetString)
    {
        var attackingFleetDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(attackingFleetString);
        var defendingFleetDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(defendingFleetString);

        string attackingFleetMovesRemainingString = JsonConvert.SerializeObject(attackingFleetDictionary["moves_remaining"]);

        // Only the move count is read from the fleet data, and it scales the marker's path.
        m_movesRemaining = Int32.Parse(attackingFleetMovesRemainingString);
    }
    
    public void SetCurrentTargetDelta(Dictionary<string, PortBattleFleetLogic> attackers, Dictionary<string, PortBattleBuildingLogic> defenders)
    {
        // The source is the first attacker in dictionary order, or the first port defense when
        // there are no attackers. If the port defense table is also empty, First throws.
        m_sourceFleet = attackers.Values.Count > 0 ? (MonoBehaviour)attackers.Values.First() : defenders.Values.First();

        // The spawn point is captured here, before CoordinateGenerator may move the source onto
        // the defense, so that move does not change where the marker appears.
        m_currentTargetCoordinates.Add(m_sourceFleet.transform.localPosition.x);
        m_currentTargetCoordinates.Add(m_sourceFleet.transform.localPosition.y);
        m_currentTargetCoordinates.Add(-200);

        CoordinateGenerator(false, defenders);
    }

    /// <summary>
    /// Called with firstRun false, so the source is kept. If the source and first defense are 75 or
    /// more apart, it runs once more as a first run, which puts the source on the defense and so
    /// ends.
    /// </summary>
    public void CoordinateGenerator(bool firstRun, Dictionary<string, PortBattleBuildingLogic> defenders)
    {

        m_destinationPortDefense = defenders.Values.First();


        int deltaPosition = (m_movesRemaining) * 75;

        // The path runs up and left by 75 units per remaining move, so 2 moves give (-150, 150,
        // 0).
        m_currentTargetDelta = new List<float> { -deltaPosition, deltaPosition, 0 };

        if (firstRun)
        {
            m_sourceFleet = defenders.Values.First();
        }

        float compoundedX = m_sourceFleet.transform.localPosition.x - m_destinationPortDefense.transform.localPosition.x;
        float compoundedY = m_sourceFleet.transform.localPosition.y - m_destinationPortDefense.transform.localPosition.y;


        if (Math.Abs(compoundedX) >= 75 || Math.Abs(compoundedY) >= 75)
        {
            CoordinateGenerator(true, defenders);
        }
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
