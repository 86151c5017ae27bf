using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// A port defense building hitting a fleet. The server's "defending_fleet" is the fleet being hit.
/// </summary>
public partial class PortDefenseToFleetAttackActionLogic : ActionLogic
{
    private string m_portDefenseId;

    // The extra parameter only tells this constructor, which reads "defending_fleet", apart from
    // the one that reads "attacked_fleet_id" and "burned"; its value is not read.
    public PortDefenseToFleetAttackActionLogic(Dictionary<string, object> update, bool baseFormat)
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
}
