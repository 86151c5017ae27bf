/*
 * Holds one fleet's summary built from a decoded JSON object. FleetLogicInit reads top-level fleet
 * fields and a nested captain object, and keeps most values as their JSON text. It then shows or
 * hides the GameObject according to in_use. Subclasses read the protected fields directly to fill
 * their own widgets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public class FleetLogic : MonoBehaviour
{
    protected string m_fleetName;

    protected string m_userName;

    protected string m_allianceName;

    protected string m_highestTierShipType;

    protected int m_numberOfShips;

    protected string m_captainId;

    protected string m_captainDisplayName;

    protected string m_captainRank;

    protected string m_captainLevel;

    protected string m_veterancy;

    protected string m_currentDarkMatter;

    protected string m_maxDarkMatter;

    protected bool m_enabled;

    public FleetLogic FleetLogicInit(string key, Dictionary<string, object> value)
    {
        // Round-trips the captain value through JSON so it can be indexed as a dictionary,
        // whatever type the parser produced for it.
        Dictionary<string, object> captain = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(value["captain"]));

        m_fleetName = key;
        // Direct casts need these values to be JSON strings; a number here throws an invalid cast.
        m_userName = (string)value["user_name"];
        m_allianceName = (string)value["alliance_name"];
        // SerializeObject yields the JSON text of the value, so a number 3 becomes "3" while a
        // string keeps its quotes.
        m_highestTierShipType = JsonConvert.SerializeObject(value["highest_tier_ship_type"]);
        // Parsing the JSON text requires the total to be a plain integer.
        m_numberOfShips = int.Parse(JsonConvert.SerializeObject(value["total_number_of_ships"]));

        m_captainId = JsonConvert.SerializeObject(captain["captain_id"]);
        m_captainDisplayName = (string)captain["display_name"];
        m_captainRank = JsonConvert.SerializeObject(captain["rank"]);
        m_captainLevel = JsonConvert.SerializeObject(captain["level"]);
        m_veterancy = JsonConvert.SerializeObject(captain["veterancy"]);

        m_currentDarkMatter = JsonConvert.SerializeObject(value["current_dark_matter"]);
        m_maxDarkMatter = JsonConvert.SerializeObject(value["max_dark_matter"]);

        // A missing in_use counts as enabled. Otherwise only a JSON text of exactly 0 enables;
        // e.g. in_use 1 gives "1", so the fleet is disabled.
        m_enabled = true;
        if (value.ContainsKey("in_use"))
        {
            m_enabled = JsonConvert.SerializeObject(value["in_use"]) == "0";
        }
        SetEnabled(m_enabled);

        return this;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public string GetFleetName()
    {
        return m_fleetName;
    }

    public string GetFleetUserName()
    {
        return m_userName;
    }

    public string GetFleetAllianceName()
    {
        return m_allianceName;
    }

    public string GetHighestTierShipType()
    {
        return m_highestTierShipType;
    }
    
    public int GetNumberOfShips()
    {
        return m_numberOfShips;
    }

    public void SetNumberOfShips(int numberOfShips)
    {
        m_numberOfShips = numberOfShips;
    }

    public string GetCaptainId()
    {
        return m_captainId;
    }

    public string GetCaptainDisplayName()
    {
        return m_captainDisplayName;
    }

    public string GetCaptainRank()
    {
        return m_captainRank;
    }

    public string GetCaptainLevel()
    {
        return m_captainLevel;
    }

    public string GetCurentDarkMatter()
    {
        return m_currentDarkMatter;
    }

    public string GetMaxDarkMatter()
    {
        return m_maxDarkMatter;
    }

    public bool GetEnabled()
    {
        return m_enabled;
    }

    public void SetEnabled(bool isEnabled)
    {
        // Hides or shows the whole GameObject as well as recording the flag.
        gameObject.SetActive(isEnabled);
        m_enabled = isEnabled;
    }
}
