/*
 * Holds one hull's data. The constructor parses a string-to-string dictionary into typed fields,
 * and the getters return those values for ShipDesigner, which copies them as a design's starting
 * totals. After construction, only the enabled flag changes, through SetEnabled.
 */
using System.Collections.Generic;
using System.Globalization;
using Unity;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using TMPro;

public class ShipLogic
{

    /// <summary>
    /// Turns the numeric armor_type from data into its display name. Only 0 to 3 have entries.
    /// </summary>
    public static Dictionary<ShipArmorTypeEnum, string> s_shipArmorTypeToStringMap = new Dictionary<ShipArmorTypeEnum, string>()
    {{ShipArmorTypeEnum.Plated, "Plated"}, {ShipArmorTypeEnum.Neutral, "Neutral"}, {ShipArmorTypeEnum.Deflection, "Deflection"}, {ShipArmorTypeEnum.Elastic, "Elastic"}};
    

    private bool m_isEnabled;
    private string m_shipKey;

    /// <summary>
    /// Read from the addition_id key. ShipDesigner.GetShipDesignerDictionary uses it as the hull's
    /// key alongside the addition ids.
    /// </summary>
    private int m_id;
    private string m_name;
    /// <summary>
    /// Stores the display name rather than the enum value, so callers get text such as "Plated".
    /// </summary>
    private string m_armorType;
    private int m_slotSpace;

    private float m_time;
    private int m_oreCost;
    private int m_darkMatterCost;
    private int m_preniumCost;

    private int m_movement;
    private int m_shields;
    private int m_integrity;
    private float m_storage;
    private int m_attackPower;

    private ShipClass m_shipClass;
    private float m_maneuverablity;
    private float m_precision;
    private float m_durability;

    public ShipLogic(bool isEnabled, string shipKey, Dictionary<string, string> shipDictionary) {

        m_isEnabled = isEnabled;
        m_shipKey = shipKey;
        
        // Every key read here must be present and numeric where parsed, or construction throws. An
        // armor_type outside 0 to 3 throws KeyNotFoundException from the map lookup.
        m_id = int.Parse(shipDictionary["addition_id"]);
        m_name = shipDictionary["name"];
        m_armorType = s_shipArmorTypeToStringMap[(ShipArmorTypeEnum)int.Parse(shipDictionary["armor_type"])];
        m_slotSpace = int.Parse(shipDictionary["slot_space"]);

        // Floats are parsed with the invariant culture, so a decimal point is expected whatever
        // the device's locale. Integers use the default int.Parse.
        m_time = float.Parse(shipDictionary["time_to_produce"], CultureInfo.InvariantCulture);
        m_oreCost = int.Parse(shipDictionary["ore_cost"]);
        m_darkMatterCost = int.Parse(shipDictionary["dark_matter_cost"]);
        m_preniumCost = int.Parse(shipDictionary["prenium_cost"]);

        // The cast does not check the number, so any value other than 0 to 5 or 254 gives an
        // unnamed ShipClass.
        m_shipClass = (ShipClass)int.Parse(shipDictionary["ship_class"]);
        m_shields = int.Parse(shipDictionary["shields"]);
        m_integrity = int.Parse(shipDictionary["integrity"]);
        m_movement = int.Parse(shipDictionary["movement"]);

        m_storage = float.Parse(shipDictionary["dark_matter_storage"], CultureInfo.InvariantCulture);

        m_maneuverablity = float.Parse(shipDictionary["maneuverability"], CultureInfo.InvariantCulture);
        m_precision = float.Parse(shipDictionary["precision"], CultureInfo.InvariantCulture);
        m_durability = float.Parse(shipDictionary["durability"], CultureInfo.InvariantCulture);
    }

    public void SetEnabled (bool isEnabled){
        m_isEnabled = isEnabled;
    }

    public bool GetEnabled(){
        return m_isEnabled;
    }

    public string GetShipKey()
    {
        return m_shipKey;
    }

    public int GetID()
    {
        return m_id;
    }
    public string GetName()
    {
        return m_name;
    }

    public string GetArmorType()
    {
        return m_armorType;
    }

    public int GetSlotSpace()
    {
        return m_slotSpace;
    }

    public int GetOreCost()
    {
        return m_oreCost;
    }

    public int GetDarkMatterCost()
    {
        return m_darkMatterCost;
    }

    public int GetPreniumCost()
    {
        return m_preniumCost;
    }

    public ShipClass GetShipClass()
    {
        return m_shipClass;
    }

    public int GetShields()
    {
        return m_shields;
    }

    public int GetIntegrity()
    {
        return m_integrity;
    }

    public int GetMovement()
    {
        return m_movement;
    }

    public float GetTime()
    {
        return m_time;
    }

    public float GetStorage()
    {
        return m_storage;
    }

    public float GetManeuverability()
    {
        return m_maneuverablity;
    }

    public float GetPrecision()
    {
        return m_precision;
    }

    public float GetDurability()
    {
        return m_durability;
    }

    public enum ShipArmorTypeEnum : ushort
    {Plated = 0, Neutral = 1, Deflection = 2, Elastic = 3};

    public enum ShipClass : ushort
    { Frigate = 0, Cruiser = 1, Heavy = 2, Auxiliary = 3, Titan = 4, Special = 5, None =254 };
}
