/*
 * Reads a fleet's attack on a port defense from one update: the attacking fleet id, the defense
 * id, the total damage, the defense's max health and whether the defense was destroyed. The grid
 * uses these values to drain the building's health bar and to hide the building when it is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public partial class FleetToPortDefenseAttackActionLogic : ActionLogic
{
    private string m_portDefenseId;
    private float m_maxHealth;
    private int m_totalDamage;

    private bool m_defendingBuildingAlive;

    public FleetToPortDefenseAttackActionLogic(Dictionary<string, object> updatesTotalDictionary)
    {
        string attackingFleetIdString = JsonConvert.SerializeObject(updatesTotalDictionary["attacking_fleet_id"]);
        string attackingFleetPortDefenseIdString = JsonConvert.SerializeObject(updatesTotalDictionary["attacked_port_defense_id"]);

        m_maxHealth = Single.Parse(JsonConvert.SerializeObject(updatesTotalDictionary["max_port_defense_health"]));
        // total_damage must be a whole JSON number. The grid divides it by m_maxHealth to size the
        // health bar drop.
        m_totalDamage = Int32.Parse(JsonConvert.SerializeObject(updatesTotalDictionary["total_damage"]));

        m_fleetId = JsonConvert.DeserializeObject<string>(attackingFleetIdString);
        m_portDefenseId = JsonConvert.DeserializeObject<string>(attackingFleetPortDefenseIdString);

        string defendingBuildingDestroyedString = JsonConvert.SerializeObject(updatesTotalDictionary["burned"]);
        // A burned value of 1 means destroyed; any other whole number counts as alive.
        m_defendingBuildingAlive = Int32.Parse(defendingBuildingDestroyedString) != 1;

    }

    public string GetPortDefenseId()
    {
        return m_portDefenseId;
    }

    public float GetMaxHealth()
    {
        return m_maxHealth;
    }

    public int GetTotalDamage()
    {
        return m_totalDamage;
    }

    public bool GetDefendingBuildingAlive()
    {
        return m_defendingBuildingAlive;
    }
}
