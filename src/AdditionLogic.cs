/*
 * Holds one addition's data, parsed once from a string dictionary: identity, name, slot space,
 * production time, three integer costs and a dark matter consumption rate. It also holds a key, a
 * resource prefix and an enabled flag that the caller supplies. Only the enabled flag can change
 * after construction, through SetEnabled. Every other field is read back through getters, and the
 * data getters are virtual, so a subclass can return something other than the parsed value.
 */
using System.Collections.Generic;
using System.Globalization;

public class AdditionLogic
{
    private string m_key;
    private string m_resourcePrefix;

    /// <summary>
    /// Comes from the caller rather than the dictionary, and is the only field with a setter.
    /// </summary>
    private bool m_isEnabled;

    private int m_id;
    private string m_name;
    private int m_slotSpace;
    private float m_time;

    private int m_oreCost;
    private int m_darkMatterCost;
    private int m_preniumCost;
    /// <summary>
    /// Parsed as a float, unlike the three integer costs, so a value such as "0.5" parses here but
    /// would throw in one of the int fields.
    /// </summary>
    private float m_darkMatterConsumption;

    /// <summary>
    /// Every listed key must be present and numeric, or the constructor throws before the object
    /// exists. Decimals are read as the server writes them, with a point, whatever the device's
    /// locale.
    /// </summary>
    public AdditionLogic(string key, string resourcePrefix, bool isEnabled, Dictionary<string, string> dataDictionary)
    {
        this.m_key = key;
        this.m_resourcePrefix = resourcePrefix;
        this.m_isEnabled = isEnabled;

        this.m_id = int.Parse(dataDictionary["addition_id"]);
        this.m_name = dataDictionary["name"];
        this.m_slotSpace = int.Parse(dataDictionary["slot_space"]);
        this.m_time = float.Parse(dataDictionary["time_to_produce"], CultureInfo.InvariantCulture);

        this.m_oreCost = int.Parse(dataDictionary["ore_cost"]);
        this.m_darkMatterCost = int.Parse(dataDictionary["dark_matter_cost"]);
        this.m_preniumCost = int.Parse(dataDictionary["prenium_cost"]);
        this.m_darkMatterConsumption = float.Parse(dataDictionary["dark_matter_consumption"], CultureInfo.InvariantCulture);
    }

    public string GetKey()
    {
        return this.m_key;
    }

    public string GetResourcePrefix()
    {
        return this.m_resourcePrefix;
    }

    public bool GetEnabled()
    {
        return this.m_isEnabled;
    }

    public void SetEnabled(bool isEnabled)
    {
        this.m_isEnabled = isEnabled;
    }

    public virtual int GetID()
    {
        return this.m_id;
    }

    public virtual string GetName()
    {
        return this.m_name;
    }

    public virtual int GetSlotSpace()
    {
        return this.m_slotSpace;
    }

    public virtual float GetTime()
    {
        return this.m_time;
    }

    public virtual int GetOreCost()
    {
        return this.m_oreCost;
    }

    public virtual int GetDarkMatterCost()
    {
        return this.m_darkMatterCost;
    }

    public virtual int GetPreniumCost()
    {
        return this.m_preniumCost;
    }

    public virtual float GetDarkMatterConsumption()
    {
        return this.m_darkMatterConsumption;
    }
}
