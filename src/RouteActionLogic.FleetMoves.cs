/*
 * Holds one fleet's route for a turn: the starting cell, the queued steps and how many of them to
 * take. GetMove hands out steps one at a time and adds each to m_endPosition, so once all are
 * taken that array holds the final cell. The grid animates each step and snaps the fleet to this
 * cell at the end.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class RouteActionLogic : ActionLogic
{
    private int m_movesRemaining;
    private List<List<int>> m_moves;

    private int[] m_endPosition = new int[] { 12, 12 };
    private string m_attackingDirection;

    public RouteActionLogic(string attackingFleetString, bool attackingStatus, Dictionary<string, object> updateTotalResultDictionary)
    {
        var attackingFleetDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(attackingFleetString);

        string attackingFleetIdString = JsonConvert.SerializeObject(attackingFleetDictionary["id"]);
        string attackingPositionString = JsonConvert.SerializeObject(attackingFleetDictionary["position"]);
        string attackingMovesRemainingString = JsonConvert.SerializeObject(attackingFleetDictionary["moves_remaining"]);
        string attackingMovesString = JsonConvert.SerializeObject(attackingFleetDictionary["moves"]);

        m_fleetId = JsonConvert.DeserializeObject<string>(attackingFleetIdString);

        var attackingPositionList = JsonConvert.DeserializeObject<List<string>>(attackingPositionString);
        // Starts at the fleet's current cell and is moved by each GetMove. GetEndPosition returns
        // this same array, so callers see it change.
        m_endPosition[0] = Int32.Parse(attackingPositionList[0]);
        m_endPosition[1] = Int32.Parse(attackingPositionList[1]);

        m_movesRemaining = Int32.Parse(attackingMovesRemainingString);

        m_moves = JsonConvert.DeserializeObject<List<List<int>>>(attackingMovesString);

        m_isAttacker = attackingStatus;

        // Without this key the direction stays null.
        if (updateTotalResultDictionary.ContainsKey("attacking_fleet_direction"))
        {
            string attackingFleetDirectionString = JsonConvert.SerializeObject(updateTotalResultDictionary["attacking_fleet_direction"]);
            m_attackingDirection = JsonConvert.DeserializeObject<string>(attackingFleetDirectionString);
        }
    }

    public List<int> GetMove()
    {
        // moves_remaining, not the list length, decides when steps stop. From (10, 12), steps (1,
        // 0) and (1, 1) end at (12, 13), and the next call returns null. A list shorter than the
        // count throws ArgumentOutOfRangeException.
        if (m_movesRemaining > 0)
        {
            var currentMove = m_moves[0];
            m_endPosition[0] += currentMove[0];
            m_endPosition[1] += currentMove[1];
            m_moves.RemoveAt(0);
            m_movesRemaining -= 1;
            return currentMove;
        }
        else
        {
            return null;
        }
    }

    public int MovesRemaining()
    {
        return m_movesRemaining;
    }

    public string GetAttackingDirection()
    {
        return m_attackingDirection;
    }

    public int[] GetEndPosition()
    {
        return m_endPosition;
    }
}
