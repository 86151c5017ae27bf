/*
 * Parses one port-defense hit from a server update dictionary into the hit fleet's id, the total
 * damage and a survival flag, which the getters then expose. Each entry is re-serialized to JSON
 * before parsing, so a missing key or a non-integer value throws in the constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A port defense hitting a fleet. "attacked_fleet_id" is the fleet being hit, stored as
/// m_attackingFleetId, and "burned" 1 means that fleet is destroyed.
/// </summary>
public partial class PortDefenseToFleetAttackActionLogic : ActionLogic
{
    private string m_attackingFleetId;
    private string m_defendingFleetId;
    private int m_totalDamage;

    private bool m_defendingFleetAlive;

    public PortDefenseToFleetAttackActionLogic(Dictionary<string, object> updatesTotalDictionary)
    {
        string attackingFleetIdString = JsonConvert.SerializeObject(updatesTotalDictionary["attacked_fleet_id"]);

        m_totalDamage = Int32.Parse(JsonConvert.SerializeObject(updatesTotalDictionary["total_damage"]));

        // Deserializing as a string removes the JSON quotes around the id.
        m_attackingFleetId = JsonConvert.DeserializeObject<string>(attackingFleetIdString);

        string defendingFleetDestroyedString = JsonConvert.SerializeObject(updatesTotalDictionary["burned"]);
        // Only exactly 1 marks the fleet destroyed; 0 or 2 both leave it alive.
        m_defendingFleetAlive = Int32.Parse(defendingFleetDestroyedString) != 1;

    }

    public string GetAttackingFleetId()
    {
        return m_attackingFleetId;
    }

    public int GetTotalDamage()
    {
        return m_totalDamage;
    }

    public bool GetDefendingFleetAlive()
    {
        return m_defendingFleetAlive;
    }
}
