/*
 * Holds one captain entry of the naval academy list. InitNavalAcademyCaptainLogic copies a
 * captain's server data into fields, builds hidden processor objects sorted by color, and paints
 * the entry's name and tier color. NavalAcademyLogic creates one entry per captain and passes
 * itself in. The entry keeps that reference so a click can make it the selected captain and push
 * it to the stats and enhancements panels. Those panels then read the stored values through the
 * getters, and GetEquippedProcessors returns the processors as one list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using Newtonsoft.Json;

public class NavalAcademyCaptainLogic : MonoBehaviour
{
    /// <summary>
    /// Set by InitNavalAcademyCaptainLogic; processor creation and OnCaptainClick both go through
    /// it.
    /// </summary>
    NavalAcademyLogic m_navalAcademyLogic;

    private string m_id;
    private string m_captainKey;
    private string m_displayName;
    private int m_tier;
    private int m_rank;
    private int m_level;
    private int m_veterancy;
    /// <summary>
    /// The stat fields hold JSON text made by JsonConvert.SerializeObject, not parsed values: a
    /// number 12 is stored as "12", while a string value keeps its surrounding quote marks.
    /// </summary>
    private string m_health;
    private string m_accuracy;
    private string m_reflex;
    private string m_sleightOfHand;
    private string m_volatility;
    private string m_willpower;
    private string m_totalAccuracy;
    private string m_totalReflex;
    private string m_totalSleightOfHand;
    private string m_totalVolatility;
    private string m_totalWillpower;

    public AvailableProcessorLogic m_availableProcessorPrefab;

    /// <summary>
    /// Equipped processors split by color. InitNavalAcademyCaptainLogic fills them, and
    /// GetEquippedProcessors joins them back in red, blue, green order.
    /// </summary>
    List<AvailableProcessorLogic> m_equippedRedProcessors = new List<AvailableProcessorLogic>();
    List<AvailableProcessorLogic> m_equippedBlueProcessors = new List<AvailableProcessorLogic>();
    List<AvailableProcessorLogic> m_equippedGreenProcessors = new List<AvailableProcessorLogic>();

    public enum CaptainAbilityTypeEnum : ushort
    {
        Defense = 0,
        Offense = 1,
        Energy = 2,
        Ability = 3
    }

    /// <summary>
    /// Every key read below must be present in captainData, or the dictionary indexer throws.
    /// Returns this so the caller can chain it onto Instantiate.
    /// </summary>
    public NavalAcademyCaptainLogic InitNavalAcademyCaptainLogic(Dictionary<string, object> captainData, NavalAcademyLogic navalAcademyLogic)
    {
        m_id = JsonConvert.SerializeObject(captainData["captain_id"]);
        m_captainKey = JsonConvert.SerializeObject(captainData["captain_key"]);
        m_displayName = (string)captainData["display_name"];
        // Integer fields go through JSON text and Int32.Parse: a stored number 3 serializes to "3"
        // and parses back to 3. A JSON string "3" would serialize with its quotes and fail to
        // parse.
        m_tier = Int32.Parse(JsonConvert.SerializeObject(captainData["captain_tier"]));
        m_rank = Int32.Parse(JsonConvert.SerializeObject(captainData["rank"]));
        m_level = Int32.Parse(JsonConvert.SerializeObject(captainData["level"]));
        m_veterancy = Int32.Parse(JsonConvert.SerializeObject(captainData["veterancy"]));
        m_health = JsonConvert.SerializeObject(captainData["health_status"]);
        m_accuracy = JsonConvert.SerializeObject(captainData["accuracy"]);
        m_reflex = JsonConvert.SerializeObject(captainData["reflex"]);
        m_sleightOfHand = JsonConvert.SerializeObject(captainData["sleight_of_hand"]);
        m_volatility = JsonConvert.SerializeObject(captainData["volatility"]);
        m_willpower = JsonConvert.SerializeObject(captainData["willpower"]);
        m_totalAccuracy = JsonConvert.SerializeObject(captainData["total_accuracy"]);
        m_totalReflex = JsonConvert.SerializeObject(captainData["total_reflex"]);
        m_totalSleightOfHand = JsonConvert.SerializeObject(captainData["total_sleight_of_hand"]);
        m_totalVolatility = JsonConvert.SerializeObject(captainData["total_volatility"]);
        m_totalWillpower = JsonConvert.SerializeObject(captainData["total_willpower"]);

        // Assigned before the processor loop, which reads the enhancements panel through this
        // reference.
        m_navalAcademyLogic = navalAcademyLogic;

        // set equipped processors from json data received, in place of those of an earlier call
        m_equippedRedProcessors.Clear();
        m_equippedBlueProcessors.Clear();
        m_equippedGreenProcessors.Clear();
        // The processors value is round-tripped through JSON so each item can be read again as a
        // string-to-int dictionary with keys such as processor_id, item_id and color.
        List<object> jsonProcessorsList = JsonConvert.DeserializeObject<List<object>>(
            JsonConvert.SerializeObject(captainData["processors"]));
        foreach (object processorItemJson in jsonProcessorsList)
        {
            Dictionary<string, int> processorItemDictionary = JsonConvert.DeserializeObject<Dictionary<string, int>>(
                JsonConvert.SerializeObject(processorItemJson));
            AvailableProcessorLogic processorItem = Instantiate(m_availableProcessorPrefab).
                InitAvailableProcessorLogic(processorItemDictionary, m_navalAcademyLogic.GetCaptainEnhancementsLogic());
            // Each processor copy is created without a parent and hidden straight away.
            processorItem.gameObject.SetActive(false);

            // Add processor to color list
            ProcessorLogic.ProcessorColor processorColor = processorItem.GetProcessorColor();
            // A color not listed here, such as None, puts the processor in no list, so
            // GetEquippedProcessors won't return it.
            switch (processorColor)
            {
                case ProcessorLogic.ProcessorColor.Red:
                    m_equippedRedProcessors.Add(processorItem);
                    break;
                case ProcessorLogic.ProcessorColor.Blue:
                    m_equippedBlueProcessors.Add(processorItem);
                    break;
                case ProcessorLogic.ProcessorColor.Green:
                    m_equippedGreenProcessors.Add(processorItem);
                    break;
            }
        }

        SetCaptain();

        return this;
    }

    // Name of the Captain
    public TMP_Text m_captainNameText;

    public void SetCaptain()
    {
        // Set Captain Name
        m_captainNameText.text = m_displayName;

        // Tiers 1 to 5 each set a fixed color on this object's Image, which must exist. Any other
        // tier keeps the Image's current color.
        switch (m_tier)
        {
            case 1:
                this.GetComponent<Image>().color = new Color(1f, 0f, 0f, 1f);
                break;
            case 2:
                this.GetComponent<Image>().color = new Color(0.66f, 0.33f, 0f, 1f);
                break;
            case 3:
                this.GetComponent<Image>().color = new Color(0.33f, 0.33f, 0.33f, 1f);
                break;
            case 4:
                this.GetComponent<Image>().color = new Color(0f, 0.33f, 0.66f, 1f);
                break;
            case 5:
                this.GetComponent<Image>().color = new Color(0f, 0f, 1f, 1f);
                break;
        }
    }

    public string GetCaptainId()
    {
        return m_id;
    }

    public string GetCaptainKey()
    {
        return m_captainKey;
    }

    public string GetCaptainDisplayName()
    {
        return m_displayName;
    }

    public int GetTier()
    {
        return m_tier;
    }

    /// <summary>
    /// Rank, level and veterancy are stored as ints and returned as decimal text, for example 7 as
    /// "7".
    /// </summary>
    public string GetRank()
    {
        return m_rank.ToString();
    }

    public string GetLevel()
    {
        return m_level.ToString();
    }

    public string GetVeterancy()
    {
        return m_veterancy.ToString();
    }

    public string GetHealth()
    {
        return m_health;
    }

    public string GetAccuracy()
    {
        return m_accuracy;
    }

    public string GetReflex()
    {
        return m_reflex;
    }

    public string GetSleightOfHand()
    {
        return m_sleightOfHand;
    }

    public string GetVolatility()
    {
        return m_volatility;
    }

    public string GetWillpower()
    {
        return m_willpower;
    }

    public string GetTotalAccuracy()
    {
        return m_totalAccuracy;
    }

    public string GetTotalReflex()
    {
        return m_totalReflex;
    }

    public string GetTotalSleightOfHand()
    {
        return m_totalSleightOfHand;
    }

    public string GetTotalVolatility()
    {
        return m_totalVolatility;
    }

    public string GetTotalWillpower()
    {
        return m_totalWillpower;
    }

    public List<AvailableProcessorLogic> GetEquippedProcessors()
    {
        // Builds a new list on each call, so changing it leaves the three color lists as they are.
        return m_equippedRedProcessors.Concat(m_equippedBlueProcessors).Concat(m_equippedGreenProcessors).ToList();
    }

    public void OnCaptainClick()
    {
        // The selection must be set first, because NavalAcademyLogic.SetCaptain reads the selected
        // captain and does nothing while none is set.
        m_navalAcademyLogic.SetSelectedCaptain(this);
        m_navalAcademyLogic.SetCaptain();
    }
}
