using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// A port defense building hitting a fleet. The server's "defending_fleet" is the fleet being hit.
/// </summary>
public class PortDefenseToFleetAttackActionLogic : ActionLogic
{
    private string m_portDefenseId;
    private string m_attackingFleetId;

    private bool m_defendingFleetAlive;

    private int m_totalDamage;

    public PortDefenseToFleetAttackActionLogic(Dictionary<string, object> update)
    {
        // Both ids are raw JSON text, so string ids keep their quotes, and keys used for lookup
        // must match that form.
        m_portDefenseId = JsonConvert.SerializeObject(update["attacking_building"]);
        m_attackingFleetId = JsonConvert.SerializeObject(update["defending_fleet"]);

        // Only the value 1 means the fleet survived. total_damage must be a JSON number.
        m_defendingFleetAlive = int.Parse(JsonConvert.SerializeObject(update["defending_fleet_alive"])) == 1;
        m_totalDamage = int.Parse(JsonConvert.SerializeObject(update["total_damage"]));
    }

    public string GetPortDefenseId()
    {
        return m_portDefenseId;
    }

    public string GetAttackingFleetId()
    {
        return m_attackingFleetId;
    }

    public bool GetDefendingFleetAlive()
    {
        return m_defendingFleetAlive;
    }

    public int GetTotalDamage()
    {
        return m_totalDamage;
    }
}
