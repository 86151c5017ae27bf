using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

/// <summary>
/// Stores captain fields as JSON text, so numbers keep their digits and strings keep their quotes.
/// </summary>
public class CaptainLogic
{
    private string m_key;                      // The key name of the captain. For example: Alpha Legionnaire.
    private string m_captainId;                // The database id of the captain.
    private string m_displayName;              // The captain display name.
    private string m_captainTier;              // The captain rarity tier.
    private string m_rank, m_level, m_veterancy;
    private string m_effectiveSlotSize;
    private string m_accuracy, m_reflex, m_sleightOfHand, m_volatility, m_willpower;

    /// <summary>
    /// Every key below is required; a missing one throws KeyNotFoundException.
    /// </summary>
    public CaptainLogic(string key, Dictionary<string, object> captainDictionary)
    {
        m_key = key;
        m_captainId = JsonConvert.SerializeObject(captainDictionary["captain_id"]);
        // Direct cast, so display_name must be a JSON string or this throws.
        m_displayName = (string)captainDictionary["display_name"];
        m_captainTier = JsonConvert.SerializeObject(captainDictionary["captain_tier"]);
        m_rank = JsonConvert.SerializeObject(captainDictionary["rank"]);
        m_level = JsonConvert.SerializeObject(captainDictionary["level"]);
        m_veterancy = JsonConvert.SerializeObject(captainDictionary["veterancy"]);

        m_effectiveSlotSize = JsonConvert.SerializeObject(captainDictionary["effective_slot_size"]);
        m_accuracy = JsonConvert.SerializeObject(captainDictionary["total_accuracy"]);
        m_reflex = JsonConvert.SerializeObject(captainDictionary["total_reflex"]);
        m_sleightOfHand = JsonConvert.SerializeObject(captainDictionary["total_sleight_of_hand"]);
        m_volatility = JsonConvert.SerializeObject(captainDictionary["total_volatility"]);
        m_willpower = JsonConvert.SerializeObject(captainDictionary["total_willpower"]);
    }

    // Return the key name. For example: Alpha Legionnaire, Beta Pioneer, Gamma Engineer.
    public string GetCaptainKey()
    {
        return m_key;
    }

    // Return the database id.
    public string GetCaptainId()
    {
        return m_captainId;
    }

    // Return the display name.
    public string GetCaptainDisplayName()
    {
        return m_displayName;
    }

    // Return the captain rank.
    public string GetRank()
    {
        return m_rank;
    }

    // Return the captain level.
    public string GetLevel()
    {
        return m_level;
    }

    // Return the veterancy.
    public string GetVeterancy()
    {
        return m_veterancy;
    }

    // Return the effective slot size, the max number of additions you can slot onto your ship.
    public string GetEffectiveSlotSize()
    {
        return m_effectiveSlotSize;
    }

    // Return the accuracy of the captain.
    public string GetAccuracy()
    {
        return m_accuracy;
    }

    // Return the reflex of the captain.
    public string GetReflex()
    {
        return m_reflex;
    }

    // Return the sleight of hand of the captain.
    public string GetSleightOfHand()
    {
        return m_sleightOfHand;
    }

    // Return the volatility of the captain.
    public string GetVolatility()
    {
        return m_volatility;
    }

    // Return the willpower of the captain.
    public string GetWillpower()
    {
        return m_willpower;
    }
}
