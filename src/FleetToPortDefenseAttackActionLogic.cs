/*
 * Reads one fleet-to-port-defense attack update in the constructor: the struck defense's id and
 * alive flag, its maximum and current health and the total damage; the id and health values are
 * then handed out by getters.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.UI;

public partial class FleetToPortDefenseAttackActionLogic : ActionLogic
{

    private string m_defendingPortDefenseId;

    private int m_defendingMaxHealth;
    private int m_currentHealth;

    // The extra parameter only tells this constructor, which reads "max_health" and "current_health",
    // apart from the one that reads "burned"; its value is not read.
    public FleetToPortDefenseAttackActionLogic(Dictionary<string, object> update, bool baseFormat)
    {
        // The id keeps its JSON form, so a string id includes its quotes.
        m_defendingPortDefenseId = JsonConvert.SerializeObject(update["defending_port_defense"]);
        // Only the value 1 counts as alive; health and damage must be JSON numbers or int.Parse
        // throws.
        m_defendingBuildingAlive = int.Parse(JsonConvert.SerializeObject(update["defending_port_defense_alive"])) == 1;

        m_defendingMaxHealth = int.Parse(JsonConvert.SerializeObject(update["max_health"]));
        m_currentHealth = int.Parse(JsonConvert.SerializeObject(update["current_health"]));
        m_totalDamage = int.Parse(JsonConvert.SerializeObject(update["total_damage"]));
    }

    public string GetDefendingPortDefenseId()
    {
        return m_defendingPortDefenseId;
    }

    public int GetDefendingMaxHealth()
    {
        return m_defendingMaxHealth;
    }

    public int GetCurrentHealth()
    {
        return m_currentHealth;
    }
}
