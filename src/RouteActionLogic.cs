/*
 * Turns a fleet's route, a list of tile coordinate pairs, into its first and last tiles and a
 * queue of per-step offsets between consecutive tiles. It also builds a queue of attack
 * directions. Both queues give one item per call and return null once empty, so callers can step
 * until they get null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

public partial class RouteActionLogic : ActionLogic
{

    private List<int> m_startingPosition;
    private List<int> m_routeEndPosition;

    private Queue<List<int>> m_routeMoves = new Queue<List<int>>();
    private Queue<string> m_attackingFleetDirections = new Queue<string>();

    public RouteActionLogic(string fleetId, bool isAttacker, object data) : base(fleetId, isAttacker)
	{
        // Setting the move queue
        Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(data));
        List<object> route = JsonConvert.DeserializeObject<List<object>>(JsonConvert.SerializeObject(dict["route"]));

        List <List<int>> route_ints = new List<List<int>>();
        foreach (var tile in route)
        {
            List<string> coord = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(tile));
            // Each tile must hold at least two values; they are read as strings and parsed, so [3,
            // 5] and ["3", "5"] both work.
            route_ints.Add(new List<int>() { int.Parse(coord[0]), int.Parse(coord[1]) });
        }

        // An empty route leaves both positions null.
        if (route_ints.Count > 0)
        {
            m_startingPosition = new List<int> { route_ints[0][0], route_ints[0][1] };
            m_routeEndPosition = new List<int> { route_ints[route_ints.Count - 1][0], route_ints[route_ints.Count - 1][1] };
        }

        // A route of n tiles gives n - 1 moves: (2,3), (3,3), (3,5) queues [1,0] then [0,2], and a
        // single tile queues none.
        for (int i = 0; i < route_ints.Count - 1; i++)
        {
            int x = route_ints[i + 1][0] - route_ints[i][0];
            int y = route_ints[i + 1][1] - route_ints[i][1];
            m_routeMoves.Enqueue(new List <int> { x, y });
        }

        // Directions are queued on their own; nothing here matches their count to the number of
        // moves.
        List<string> attackingDirections = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(dict["attack_fleet_directions"]));
        foreach (string direction in attackingDirections)
        {
            m_attackingFleetDirections.Enqueue(direction);
        }
    }

    public int RouteMovesRemaining()
    {
        return m_routeMoves.Count;
    }

    public List<int> GetStartingPosition()
    {
        return m_startingPosition;
    }

    public List<int> GetRouteEndPosition()
    {
        return m_routeEndPosition;
    }

    public List<int> GetRouteMove()
    {
        // Returns null rather than throwing once every move has been taken.
        if (m_routeMoves.Count == 0) { return null; }
        return m_routeMoves.Dequeue();
    }

    public string GetNextAttackingFleetDirection()
    {
        if (m_attackingFleetDirections.Count == 0) { return null; }
        return m_attackingFleetDirections.Dequeue();
    }
}
