/*
 * Holds a defense addition's type, shields and integrity, parsed as integers from its data
 * dictionary at construction. ShipDesigner adds the shields and integrity to a ship's totals when
 * the addition is fitted and subtracts them when it is removed.
 */
using System.Collections.Generic;
using Unity;
using UnityEngine;
using Newtonsoft.Json;

public class DefenseAdditionLogic : AdditionLogic
{
    

    private DefenseType m_defenseType;
    private int m_shields;
    private int m_integrity;
    public DefenseAdditionLogic(string key, bool isEnabled, Dictionary<string, string> defenseDataDictionary) : base(key, "Defenses", isEnabled, defenseDataDictionary)
    {

        // Each key must exist and hold an integer, or construction throws.
        m_defenseType = (DefenseType)int.Parse(defenseDataDictionary["defense_type"]);
        m_shields = int.Parse(defenseDataDictionary["shields"]);
        m_integrity = int.Parse(defenseDataDictionary["integrity"]);
    }

    public DefenseType GetDefenseType()
    {

        return m_defenseType;
    }
    
    public int GetShields()
    {

        return m_shields;
    }
    
    public int GetIntegrity()
    {

        return m_integrity;
    }

    public enum DefenseType : ushort
    {Shield = 0, Integrity = 1, Interception = 2};
}
