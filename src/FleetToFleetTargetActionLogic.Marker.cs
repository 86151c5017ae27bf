using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using System;

/// <summary>
/// Targeting marker for a fleet-versus-fleet attack. The marker starts on the first attacker, or on
/// the first defender if there are no attackers.
/// </summary>
public partial class FleetToFleetTargetActionLogic : ActionLogic
{
    private int m_movesRemaining;
    private PortBattleFleetLogic m_sourceFleet;
    private PortBattleFleetLogic m_destinationFleet;
    private List<float> m_currentTargetCoordinates = new List<float>();
    private List<float> m_currentTargetDelta = new List<float>();

    public FleetToFleetTargetActionLogic(string attackingFleetString, bool attackingFleetStatus, string defendingFleetString)
    {
        var attackingFleetDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(attackingFleetString);
        var defendingFleetDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(defendingFleetString);

        string attackingFleetMovesRemainingString = JsonConvert.SerializeObject(attackingFleetDictionary["moves_remaining"]);

        m_movesRemaining = Int32.Parse(attackingFleetMovesRemainingString);
    }
    
    public void SetCurrentTargetDelta(Dictionary<string, PortBattleFleetLogic> attackers, Dictionary<string, PortBattleFleetLogic> defenders)
    {
        m_sourceFleet = attackers.Values.Count > 0 ? attackers.Values.First() : defenders.Values.First();
        m_currentTargetCoordinates.Add(m_sourceFleet.transform.localPosition.x);
        m_currentTargetCoordinates.Add(m_sourceFleet.transform.localPosition.y);
        m_currentTargetCoordinates.Add(-200f);

        CoordinateGenerator(false, defenders);
    }

    /// <summary>
    /// Picks the middle occupied slot of the first defender that still has ships and derives a
    /// diagonal marker offset of movesRemaining * 75, nudged 25 units left or right for slots 1 and
    /// 2. When source and destination are 75 or more apart on either axis it runs once more as a
    /// first run, which puts the source on the destination; the first run does not recurse.
    /// </summary>
    public void CoordinateGenerator(bool firstRun, Dictionary<string, PortBattleFleetLogic> defenders)
    {
        int index = -1;
        int totalDefenderCount = 0;
        PortBattleFleetLogic destinationFleet = defenders.Values.FirstOrDefault(defender => defender.GetSlotShipCounts().Any(count => count > 0)) ?? defenders.Values.First();
        var slotShipCounts = destinationFleet.GetSlotShipCounts();
        for (int i = 0; i < slotShipCounts.Count; i++)
        {
            if (slotShipCounts[i] > 0)
            {
                totalDefenderCount += 1;
                if (index == -1)
                {
                    index = i;
                }
            }
        }

        if (firstRun)
        {
            for (int i = 0; i < slotShipCounts.Count; i++)
            {
                if (slotShipCounts[i] > 0)
                {
                    m_sourceFleet = destinationFleet;
                    break;
                }
            }
        }

        int deltaPosition = (m_movesRemaining) * 75;
        // Integer halving: 5 occupied slots give index 2. The walk below steps down to the nearest
        // slot that still has ships, and stops at slot 0.
        index = Mathf.FloorToInt(totalDefenderCount / 2);

        // Finding a set of active ships
        while (index > 0 && slotShipCounts[index] <= 0)
        {
                index -= 1;
        }


        switch (index)
        {
            case 1:
                m_currentTargetDelta = new List<float> { -deltaPosition + 25, deltaPosition, 0 };
                break;
            case 2:
                m_currentTargetDelta = new List<float> { -deltaPosition - 25, deltaPosition, 0 };
                break;
            default:
                m_currentTargetDelta = new List<float> { -deltaPosition, deltaPosition, 0 };
                break;
        }

        float compoundedX = (m_sourceFleet.transform.localPosition.x - destinationFleet.transform.localPosition.x);
        float compoundedY = (m_sourceFleet.transform.localPosition.y - destinationFleet.transform.localPosition.y);

        if (!firstRun && (Math.Abs(compoundedX) >= 75 || Math.Abs(compoundedY) >= 75))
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
