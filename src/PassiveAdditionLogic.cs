/*
 * Holds a passive addition's type, movement bonus and dark matter storage bonus, parsed from its
 * data dictionary at construction. ShipDesigner adds the movement and storage to a ship's totals
 * when the addition is fitted and subtracts them when it is removed.
 */
using System.Collections.Generic;
using Unity;
using UnityEngine;
using Newtonsoft.Json;


public class PassiveAdditionLogic : AdditionLogic
{
    
    private PassiveType m_passiveAdditionType;
    private int m_movement;
    private float m_storage;
    public PassiveAdditionLogic(string key, bool isEnabled, Dictionary<string, string> passiveDataDictionary) : base(key, "PassiveAdditions", isEnabled, passiveDataDictionary)
    {

        // Missing keys or non-numeric text throw during construction.
        m_passiveAdditionType = (PassiveType)int.Parse(passiveDataDictionary["passive_type"]);
        m_movement = int.Parse(passiveDataDictionary["movement"]);
        m_storage = float.Parse(passiveDataDictionary["dark_matter_storage"]);
    }

    public PassiveType GetPassiveAdditionType()
    {

        return m_passiveAdditionType;
    }
    
    public int GetMovement()
    {

        return m_movement;
    }
    
    public float GetStorage()
    {

        return m_storage;
    }
    
    public enum PassiveType : ushort
    {HitRate = 0, StorageAndConsumption = 1, Movement = 2};
}
