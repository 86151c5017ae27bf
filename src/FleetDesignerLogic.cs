using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

/// <summary>
/// Holds a fleet of nine slots with per-slot design, id, count and per-ship stats, and builds the
/// save dictionary.
/// </summary>
public class FleetDesignerLogic
{
    public enum PreferredWeaponRangeEnum : ushort { Minimum = 0, Maximum = 1 }
    public enum FleetToTargetEnum : ushort { Closest = 0, MinimumAttack = 1, MaximumAttack = 2, MinimumIntegrity = 3, MaximumIntegrity = 4 };

    public static Dictionary<PreferredWeaponRangeEnum, string> s_preferredWeaponRangeToStringMap = new Dictionary<PreferredWeaponRangeEnum, string>()
    {
        { PreferredWeaponRangeEnum.Minimum, "Min Range" },
        { PreferredWeaponRangeEnum.Maximum, "Max Range" },
    };

    public static Dictionary<FleetToTargetEnum, string> s_fleetToTargetToStringMap = new Dictionary<FleetToTargetEnum, string>()
    {
        { FleetToTargetEnum.Closest, "Closest" },
        { FleetToTargetEnum.MinimumAttack, "Min Attack" },
        { FleetToTargetEnum.MaximumAttack, "Max Attack" },
        { FleetToTargetEnum.MinimumIntegrity, "Min Integrity" },
        { FleetToTargetEnum.MaximumIntegrity, "Max Integrity" },
    };

    private string m_captainName;			// The name of the captain being used in logic.
    private int m_totalAttack, m_totalShields, m_totalIntegrity;    // The fleet's total attack, sheidls, and integrity.

    // Slot constants to keep track of the fleet inside object logic.
    private List<string> m_slotDesignNames = new List<string> { "None", "None", "None", "None", "None", "None", "None", "None", "None" };
    private List<string> m_slotShipIds = new List<string> { "None", "None", "None", "None", "None", "None", "None", "None", "None" };
    private List<int> m_slotShipCounts = new List<int> { 0, 0, 0, 0, 0, 0, 0, 0, 0 };	// Amount of ships to worry about for dictionary.
    private List<int> m_slotAttack = new List<int> { 0, 0, 0, 0, 0, 0, 0, 0, 0 };	    // The attack of the slot fleet containing the ship the number of ship. For example: 2xLeviathans
    private List<int> m_slotShields = new List<int> { 0, 0, 0, 0, 0, 0, 0, 0, 0 };	    // The slot fleet's defense.
    private List<int> m_slotIntegrity = new List<int> { 0, 0, 0, 0, 0, 0, 0, 0, 0 };	// The slot fleet's integrity.

    private int m_totalShips = 0;						// The total amount of ships being used in the fleet design.

    private string m_fleetName;							// The name of the fleet.

	private PreferredWeaponRangeEnum m_preferredWeaponRange = PreferredWeaponRangeEnum.Minimum;	// Enum representing ships attacked at min or max range.
	private FleetToTargetEnum m_fleetToTarget = FleetToTargetEnum.Closest;						// Enum representing targeted fleet type.

    public FleetDesignerLogic()
    {

    }

    public FleetDesignerLogic(Dictionary<string, object> fleetData)
    {
        List<string> shipDesignList = new List<string>();
        List<string> shipIdList = new List<string>();
        List<int> shipCountList = new List<int>();
        List<int> slotAttack = new List<int>();
        List<int> slotShields = new List<int>();
        List<int> slotIntegrity = new List<int>();

        // The slot lists take the server's slot order; slots its data leaves out of the nine stay empty.
        Dictionary<string, object> slotItems = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(fleetData["slots"]));
        foreach (KeyValuePair<string, object> slotItem in slotItems)
        {
            Dictionary<string, string> slotData = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(slotItem.Value));

            // Get the required ship data.
            string designName = slotData["ship_design_name"];
            string shipId = slotData["ship_id"];
            int numberOfShips = int.Parse(slotData["number_of_ships"]);
            int attack = int.Parse(slotData["total_attack"]);
            int shields = int.Parse(slotData["total_shields"]);
            int integrity = int.Parse(slotData["total_integrity"]);

            // Add the ship data.
            shipDesignList.Add(designName);
            shipIdList.Add(shipId);
            shipCountList.Add(numberOfShips);
            slotAttack.Add(attack);
            slotShields.Add(shields);
            slotIntegrity.Add(integrity);
        }

        while (shipDesignList.Count < 9)
        {
            shipDesignList.Add("None");
            shipIdList.Add("None");
            shipCountList.Add(0);
            slotAttack.Add(0);
            slotShields.Add(0);
            slotIntegrity.Add(0);
        }

        m_slotDesignNames = shipDesignList;
        m_slotShipIds = shipIdList;
        m_slotShipCounts = shipCountList;

        m_totalShips = 0;
        foreach (int shipCount in shipCountList)
        {
            m_totalShips += shipCount;
        }

        m_slotAttack = slotAttack;
        m_slotShields = slotShields;
        m_slotIntegrity = slotIntegrity;

        // Serialized then parsed so a boxed JSON integer becomes an int; the enum cast is not
        // range checked.
        m_preferredWeaponRange = (PreferredWeaponRangeEnum)int.Parse(JsonConvert.SerializeObject(fleetData["preferred_weapon_range"]));
        m_fleetToTarget = (FleetToTargetEnum)int.Parse(JsonConvert.SerializeObject(fleetData["fleet_to_target"]));
    }

    // Sets the design name for the particular ship index. For example; design name at index 5 being *Design 3*, *Design 4*, is "Star Dreadnought". 
    public void SetSlotShipDesignName(int index, string shipDesignName)
    {
        m_slotDesignNames[index] = shipDesignName;
    }

    // Returns a particular name at a particular slot. For example: Star Dreadnought at slot 5.
    public string GetSlotShipDesignName(int index)
    {
        return m_slotDesignNames[index];
    }

    // Sets the ship type id depending on the slot.
    public void SetSlotShipId(int index, string shipId)
    {
        m_slotShipIds[index] = shipId;
    }

    public string GetSlotShipTypeId(int index)
    {
        return m_slotShipIds[index];
    }

    // Sets the ship count for the specified slot.
    public void SetShipCount(int index, int numberOfShips)
    {
        m_slotShipCounts[index] = numberOfShips;

        // The total is rebuilt from all slots, so it always matches the counts.
        m_totalShips = 0;
        foreach (int shipCount in m_slotShipCounts)
        {
            m_totalShips += shipCount;
        }
    }

    public void SetShipStats(int index, int totalAttack, int totalShields, int totalIntegrity)
    {
        m_slotAttack[index] = totalAttack;
        m_slotShields[index] = totalShields;
        m_slotIntegrity[index] = totalIntegrity;
    }

    // Gets the ship count for the slot index.
    public int GetSlotShipCount(int index)
    {
        return m_slotShipCounts[index];
    }

    // Sets the captain name passed in.
    public void SetCaptainName(string captainName)
    {
        m_captainName = captainName;
    }

    // Return all ship counts.
    public List<int> GetSlotShipCounts()
    {
        return m_slotShipCounts;
    }

    // Update the fleet name.
    public void UpdateFleetName(string fleetName)
    {
        m_fleetName = fleetName;
    }

    public List<List<string>> GetFleetSlotsDictionary()
    {
        List<List<string>> fleetList = new List<List<string>>();

        for (int i = 0; i < m_slotDesignNames.Count; i++)
        {
            fleetList.Add(new List<string> { m_slotDesignNames[i], m_slotShipCounts[i].ToString() });
        }

        return fleetList;
    }

    public void UpdateFleetStats()
    {
        int totalAttack = 0, totalShields = 0, totalIntegrity = 0;
        // For example attack 50 with 3 ships adds 150.
        for (int i = 0; i < 9; i += 1)
        {
            totalAttack += m_slotAttack[i] * m_slotShipCounts[i];
            totalShields += m_slotShields[i] * m_slotShipCounts[i];
            totalIntegrity += m_slotIntegrity[i] * m_slotShipCounts[i];
        }

        Debug.Log(totalAttack);
        Debug.Log(totalShields);
        Debug.Log(totalIntegrity);
        m_totalAttack = totalAttack;
        m_totalShields = totalShields;
        m_totalIntegrity = totalIntegrity;
    }

    // Return the total attack of the fleet.
    public int GetTotalAttack()
    {
        return m_totalAttack;
    }

    // Return the total shields of the fleet.
    public int GetTotalShields()
    {
        return m_totalShields;
    }
    
    // Return the integrity of the fleet.
    public int GetTotalIntegrity()
    {
        return m_totalIntegrity;
    }

    public int GetTotalShips()
    {
        return m_totalShips;
    }

    public void SetPreferredWeaponRange(PreferredWeaponRangeEnum preferredWeaponRange)
    {
        m_preferredWeaponRange = preferredWeaponRange;
    }

    public int GetPreferredWeaponRange()
    {
        return (ushort)m_preferredWeaponRange;
    }

    public void SetFleetToTarget(FleetToTargetEnum fleetToTarget)
    {
        m_fleetToTarget = fleetToTarget;
    }

    public int GetFleetToTarget()
    {
        return (ushort)m_fleetToTarget;
    }

    // Used for saving the fleet.
    public Dictionary<string, string> GetFleetDictionary()
    {
        if (string.IsNullOrEmpty(m_captainName))
        {
            return null;
        }

        // Stays true only when every slot is zero; a fleet with no captain or no ships gives null.
        bool allSlotsEmpty = true;
        foreach (int shipCount in m_slotShipCounts)
        {
            if (shipCount > 0)
            {
                allSlotsEmpty = false;
                break;
            }
        }

        if (allSlotsEmpty)
        {
            return null;
        }

        Dictionary<string, string> fleetDictionary = new Dictionary<string, string>()
        {
            { "fleet_name", m_fleetName },
            { "captain", m_captainName },
            { "slots", JsonConvert.SerializeObject(GetFleetSlotsDictionary()) }
        };

        fleetDictionary["preferred_weapon_range"] = ((ushort)m_preferredWeaponRange).ToString();
        fleetDictionary["fleet_to_target"] = ((ushort)m_fleetToTarget).ToString();

        return fleetDictionary;
    }
}
