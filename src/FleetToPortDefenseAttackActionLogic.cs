using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.UI;

/// <summary>
/// Result of a fleet hitting a port defense building, read from a flat update dictionary.
/// </summary>
public class FleetToPortDefenseAttackActionLogic : ActionLogic
{

    private string m_defendingPortDefenseId;
    private bool m_defendingBuildingAlive;

    private int m_maxHealth;
    private int m_currentHealth;
    private int m_totalDamage;

    public FleetToPortDefenseAttackActionLogic(Dictionary<string, object> update)
    {
        // Holds raw JSON text, so a string id keeps its quotes. Any dictionary looked up with this
        // id must use keys in that same form.
        m_defendingPortDefenseId = JsonConvert.SerializeObject(update["defending_port_defense"]);
        // Only the value 1 means the building survived. All numeric fields must be JSON numbers,
        // not quoted strings.
        m_defendingBuildingAlive = int.Parse(JsonConvert.SerializeObject(update["defending_port_defense_alive"])) == 1;

        m_maxHealth = int.Parse(JsonConvert.SerializeObject(update["max_health"]));
        m_currentHealth = int.Parse(JsonConvert.SerializeObject(update["current_health"]));
        m_totalDamage = int.Parse(JsonConvert.SerializeObject(update["total_damage"]));
    }

    public string GetPortDefenseId()
    {
        return m_defendingPortDefenseId;
    }

    public bool GetDefendingBuildingAlive()
    {
        return m_defendingBuildingAlive;
    }

    public int GetMaxHealth()
    {
        return m_maxHealth;
    }

    public int GetCurrentHealth()
    {
        return m_currentHealth;
    }

    public int GetTotalDamage()
    {
        return m_totalDamage;
    }
}
