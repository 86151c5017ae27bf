using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Holds a ship design as read from server data, plus a count of ships still free to assign to
/// fleets.
/// </summary>
public class AvailableShipsLogic
{
    private string m_shipDesignName;							// The key name of the ship design. For example, ship design 1, 2, etc.
    private string ship_id;                                     // The database ship id.
    private int m_availableShips;								// The amount of available ships.
    private string m_shipName;									// The ship name, this could be a colored version of the shipDesignName.
    private int m_totalAttack, m_totalShields, m_totalIntegrity;	// The total attack, defense and integrity.
    private List<List<string>> m_weaponAdditions = new List<List<string>>();	// Dictionary containing key piece information of the weapon additions, such as the addition key (Laser Capacitor), number of additions in the slot (2) and name (Laser Capacitor).
    private List<List<string>> m_defenseAdditions = new List<List<string>>();	// Dictionary containing key piece information of the defense additions, such as the addition key (Infra-Red Cap), number of additions in the slot (2) and name (Infra-Red Cap).
    private List<List<string>> m_passiveAdditions = new List<List<string>>();   // Dictionary containing key piece information of the passive additions, such as the addition key, number of additions in the slot (2) and name.

    public AvailableShipsLogic(int availableShips, Dictionary<string, object> designData)
    {
        m_availableShips = availableShips;

        // Keys not matched below are ignored, and a missing key leaves its field at the default.
        foreach (KeyValuePair<string, object> designPair in designData)
        {
            // Set the ship design. For example ship design 1.
            if (designPair.Key == "ship_design_name")
            {
                m_shipDesignName = (string)designPair.Value;
            }
            // Set the ship name. This may be a player given ship name.
            else if (designPair.Key == "ship_name")
            {
                m_shipName = (string)designPair.Value;
            }
            else if (designPair.Key == "ship_id")
            {
                // Serialized rather than cast, so a numeric id becomes its digits and a string id
                // keeps its JSON quotes.
                ship_id = JsonConvert.SerializeObject(designPair.Value);
            }
            // Convert each slot item.
            else if (designPair.Key == "weapons")
            {
                // Deserialize.
                Dictionary<string, object> weaponItems = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(designPair.Value));

                // Each slot item contains a database addition id, slot number, number of additions.
                foreach (KeyValuePair<string, object> weaponItem in weaponItems)
                {
                    Dictionary<string, string> weaponDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(weaponItem.Value));

                    // Each entry is key, number_of_additions, name in that order; readers index
                    // these positions.
                    m_weaponAdditions.Add(new List<string> { weaponItem.Key, weaponDictionary["number_of_additions"], weaponDictionary["name"] });
                }
            }
            else if (designPair.Key == "defenses")
            {
                // Deserialize.
                Dictionary<string, object> defenseItems = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(designPair.Value));

                foreach (KeyValuePair<string, object> defenseItem in defenseItems)
                {
                    UnityEngine.Debug.Log(JsonConvert.SerializeObject(defenseItem));
                    Dictionary<string, string> defenseDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(defenseItem.Value));

                    m_defenseAdditions.Add(new List<string> { defenseItem.Key, defenseDictionary["number_of_additions"], defenseDictionary["name"] });
                }
            }
            else if (designPair.Key == "passive_additions")
            {
                Dictionary<string, object> passiveItems = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(designPair.Value));

                foreach (KeyValuePair<string, object> passiveItem in passiveItems)
                {
                    Dictionary<string, string> passiveDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(passiveItem.Value));

                    m_passiveAdditions.Add(new List<string> { passiveItem.Key, passiveDictionary["number_of_additions"], passiveDictionary["name"] });
                }
            }
            else if (designPair.Key == "total_attack")
            {
                // Round-trip through JSON turns a boxed number into text for int.Parse; a quoted
                // or fractional value throws.
                m_totalAttack = int.Parse(JsonConvert.SerializeObject(designPair.Value));
            }
            else if (designPair.Key == "total_shields")
            {
                m_totalShields = int.Parse(JsonConvert.SerializeObject(designPair.Value));
            }
            else if (designPair.Key == "total_integrity")
            {
                m_totalIntegrity = int.Parse(JsonConvert.SerializeObject(designPair.Value));
            }
        }
    }

    // Used for giving the server the design name so that it can get the database id.
    public string GetAvailableShipsDesignName()
    {
        return m_shipDesignName;
    }

    // Displays the current ship name.
    public string GetShipName()
    {
        return m_shipName;
    }

    public string GetShipId()
    {
        return ship_id;
    }

    // Increase or decrease the amount of ships by the difference.
    public void AddOrRemoveShips(int shipsDifference)
    {
        m_availableShips += shipsDifference;
    }

    // Return the amount of ships.
    public int GetAvailableShips()
    {
        return m_availableShips;
    }

    // Return the amount of ships as a string for flavour text.
    public string GetAvailableShipsString()
    {
        return m_availableShips.ToString();
    }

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

    public int GetTotalAttack()
    {
        return m_totalAttack;
    }

    public int GetTotalShields()
    {
        return m_totalShields;
    }

    public int GetTotalIntegrity()
    {
        return m_totalIntegrity;
    }
}
