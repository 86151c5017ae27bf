/*
 * Holds one ship design parsed from a server dictionary: the constructor reads every value once,
 * and the getters return what it stored. Identification and stat totals are kept as the JSON text
 * of each value, production costs as numbers, and each optional additions section as a list of
 * triples. Nested values arrive as untyped objects, so each is serialized back to JSON and then
 * deserialized into a typed dictionary before it is read. A required key that is missing makes the
 * dictionary indexer throw, so a design lacking any of them cannot be built.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public class AssemblyLineDesignInformationLogic
{
    //Identification
    private string m_shipDesignName;
    private string m_shipName;
    private string m_shipId;

    //Parameters
    private string m_totalShields;
    private string m_totalIntegrity; 
    private string m_totalMovement;
    private string m_totalDefense;
    private string m_totalManeuverability; 
    private string m_totalDarkMatterStorage;
    private string m_totalAttack;
    private string m_totalPrecision; 
    private string m_mechanicalShieldsReduction;
    private string m_thermalShieldsReduction;
    private string m_electromagneticShieldsReduction;
    private string m_explosiveShieldsReduction;

    //Production
    private float m_timePerShip;
    private int m_orePerShip;
    private int m_darkMatterPerShip;
    private int m_preniumPerShip;

    //Additions
    private List<List<string>> m_weaponAdditions = new List<List<string>>();
    /// <summary>
    /// Each of the three additions lists holds one [entry key, number_of_additions, name] triple
    /// per entry of its section; if a section is absent from the data, its list stays empty.
    /// </summary>
    private List<List<string>> m_defenseAdditions = new List<List<string>>();
    private List<List<string>> m_passiveAdditions = new List<List<string>>();

    public AssemblyLineDesignInformationLogic(Dictionary<string, object> designData)
    {
        m_shipDesignName = (string)designData["ship_design_name"];
        m_shipName = (string)designData["ship_name"];
        // The value is re-serialized rather than cast, so the id is kept as JSON text whatever its
        // JSON type.
        m_shipId = JsonConvert.SerializeObject(designData["ship_id"]);

        // JSON text always uses '.' as the decimal mark, so it is parsed in the invariant culture.
        m_timePerShip = float.Parse(JsonConvert.SerializeObject(designData["time_per_ship"]), CultureInfo.InvariantCulture);

        // Costs are parsed as floats so that fractional values are accepted.
        Dictionary<string, float> resourcesPerShip = JsonConvert.DeserializeObject<Dictionary<string, float>>(JsonConvert.SerializeObject(designData["resources_per_ship"]));
        // The casts truncate toward zero, so 12.7 ore becomes 12.
        m_orePerShip = (int)resourcesPerShip["ore"];
        m_darkMatterPerShip = (int)resourcesPerShip["dark_matter"];
        m_preniumPerShip = (int)resourcesPerShip["prenium"];

        // Each additions section is optional, but every entry inside one must have both
        // number_of_additions and name.
        if (designData.ContainsKey("weapons"))
        {
            Dictionary<string, object> weaponsDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(designData["weapons"]));
            foreach (KeyValuePair<string, object> weapon in weaponsDictionary)
            {
                Dictionary<string, string> weaponDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(weapon.Value));
                m_weaponAdditions.Add(new List<string> { weapon.Key, weaponDictionary["number_of_additions"], weaponDictionary["name"] });
            }
        }

        if (designData.ContainsKey("defenses"))
        {
            Dictionary<string, object> defensesDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(designData["defenses"]));
            foreach (KeyValuePair<string, object> defense in defensesDictionary)
            {
                Debug.Log(JsonConvert.SerializeObject(defense));
                Dictionary<string, string> defenseDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(defense.Value));
                m_defenseAdditions.Add(new List<string> { defense.Key, defenseDictionary["number_of_additions"], defenseDictionary["name"] });
            }
        }

        if (designData.ContainsKey("passive_additions"))
        {
            Dictionary<string, object> passiveDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(designData["passive_additions"]));
            foreach (KeyValuePair<string, object> passive in passiveDictionary)
            {
                Debug.Log(JsonConvert.SerializeObject(passive));
                Dictionary<string, string> passiveDictionarySub = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(passive.Value));
                m_passiveAdditions.Add(new List<string> { passive.Key, passiveDictionarySub["number_of_additions"], passiveDictionarySub["name"] });
            }
        }

        // Totals are stored as JSON text, so 120 becomes "120" and 1.5 becomes "1.5";
        // GetTotalAttack later needs its text to be an integer literal.
        m_totalAttack = JsonConvert.SerializeObject(designData["total_attack"]);
        m_totalPrecision = JsonConvert.SerializeObject(designData["total_precision"]);
        m_totalShields = JsonConvert.SerializeObject(designData["total_shields"]);
        m_totalIntegrity = JsonConvert.SerializeObject(designData["total_integrity"]);
        m_totalMovement = JsonConvert.SerializeObject(designData["total_movement"]);
        m_totalDefense = JsonConvert.SerializeObject(designData["total_defense"]);
        m_totalManeuverability = JsonConvert.SerializeObject(designData["total_maneuverability"]);
        m_totalDarkMatterStorage = JsonConvert.SerializeObject(designData["total_dark_matter_storage"]);

        // All four shield reduction keys are required, and each is read as a string.
        Dictionary<string, string> shieldReductions = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(designData["shield_reductions"]));
        m_mechanicalShieldsReduction = shieldReductions["mechanical_shield_reduction"];
        m_thermalShieldsReduction = shieldReductions["thermal_shield_reduction"];
        m_electromagneticShieldsReduction = shieldReductions["electromagnetic_shield_reduction"];
        m_explosiveShieldsReduction = shieldReductions["explosive_shield_reduction"];
    }

    public string GetShipDesignName()
    {
        return m_shipDesignName;
    }

    public string GetShipName()
    {
        return m_shipName;
    }

    public string GetShipId()
    {
        return m_shipId;
    }

    public string GetTotalShields()
    {
        return m_totalShields;
    }

    public string GetTotalIntegrity()
    {
        return m_totalIntegrity;
    }

    public string GetTotalMovement()
    {
        return m_totalMovement;
    }

    public string GetTotalDefense()
    {
        return m_totalDefense;
    }

    public string GetTotalManeuverability()
    {
        return m_totalManeuverability;
    }

    public string GetTotalDarkMatterStorage()
    {
        return m_totalDarkMatterStorage;
    }

    public string GetTotalAttack()
    {
        // Shows attack as a range of plus or minus 20%, with the offset truncated: 123 gives an
        // offset of 24 and the text "[99, 147]". A stored total that is not an integer literal
        // makes int.Parse throw.
        int rawTotalAttack = int.Parse(m_totalAttack);
        int totalAttackOffset = (int)(0.2 * rawTotalAttack);
        return "[" + (rawTotalAttack - totalAttackOffset).ToString() + ", " + (rawTotalAttack + totalAttackOffset).ToString() + "]";
    }

    public string GetTotalPrecision()
    {
        return m_totalPrecision;
    }

    public string GetMechanicalShieldsReduction()
    {
        return m_mechanicalShieldsReduction;
    }

    public string GetThermalShieldsReduction()
    {
        return m_thermalShieldsReduction;
    }

    public string GetElectromagneticShieldsReduction()
    {
        return m_electromagneticShieldsReduction;
    }

    public string GetExplosiveShieldsReduction()
    {
        return m_explosiveShieldsReduction;
    }

    public float GetTimePerShip()
    {
        return m_timePerShip;
    }

    public int GetOrePerShip()
    {
        return m_orePerShip;
    }

    public int GetDarkMatterPerShip()
    {
        return m_darkMatterPerShip;
    }

    public int GetPreniumPerShip()
    {
        return m_preniumPerShip;
    }

    /// <summary>
    /// Returns the stored list itself, so changes the caller makes also change this design.
    /// </summary>
    public List<List<string>> GetWeaponAdditionsDictionary()
    {
        return m_weaponAdditions;
    }

    public List<List<string>> GetDefenseAdditionsDictionary()
    {
        return m_defenseAdditions;
    }

    public List<List<string>> GetPassiveAdditionsDictionary()
    {
        return m_passiveAdditions;
    }
}
