/*
 * Shows and edits a captain's processor enhancements. On enable it fetches the player's available
 * processors from the server, creates one clickable item per entry in a panel, and lays them out
 * on a twelve-slot page. Clicking an item passes it to PopulateEquippedProcessors, which puts it
 * in the first free red, blue or green equipped slot matching its color. ApplyCaptainProcessors
 * sends the equipped item ids per color for the selected captain and reinitializes that captain
 * from the reply. SetCaptain empties every slot and refills them from a captain's equipped
 * processors. GetCaptainProcessors fills m_availableProcessors and must run before
 * SetAvailableProcessors reads it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// One clickable entry in the available-processors panel; a click asks the owning
/// CaptainEnhancementsLogic to equip it.
/// </summary>
public class AvailableProcessorLogic : ProcessorLogic {

    /// <summary>
    /// Returns this so it can be chained straight after Instantiate, as GetCaptainProcessors does.
    /// </summary>
    public AvailableProcessorLogic InitAvailableProcessorLogic(Dictionary<string, int> processorItemDictionary, CaptainEnhancementsLogic captainEnhancementsLogic) {
        base.InitProcessorLogic(processorItemDictionary, captainEnhancementsLogic);
        return this;
    }

    /// <summary>
    /// If every slot of this processor's color is already equipped, the click has no effect.
    /// </summary>
    public void OnItemClick() {
        m_captainEnhancementsLogic.PopulateEquippedProcessors(this);
    }
}

public class CaptainEnhancementsLogic : MonoBehaviour {

    public NavalAcademyLogic m_navalAcademyLogic;

    // Page stuff and logic
    private int m_numberOfSlotsPerPage = 12;
    /// <summary>
    /// Zero-based page index; the first item on a page is m_pageNumber * m_numberOfSlotsPerPage.
    /// </summary>
    private int m_pageNumber;
    public GameObject m_availableProcessorsPanel;

    // Different colors:
    public EquippedProcessorLogic[] m_redProcessors;
    public EquippedProcessorLogic[] m_blueProcessors;
    public EquippedProcessorLogic[] m_greenProcessors;

    // The prefab
    public AvailableProcessorLogic m_availableProcessorPrefab;

    // The list for the processors
    private List<AvailableProcessorLogic> m_availableProcessors;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// The panel and list are emptied before fetching so that reopening the screen does not stack a
    /// second copy of every item.
    /// </summary>
    private void OnEnable() {
        ICommonFunctions.ClearChildren(m_availableProcessorsPanel.transform);
        m_availableProcessors = new List<AvailableProcessorLogic>();
        GetCaptainProcessors();
        SetAvailableProcessors();
    }

    // Get all of the available processors for the class
    public void GetCaptainProcessors() {
        Dictionary<string, string> availableProcessorsItem = new Dictionary<string, string>() {
                                                                                                   { "type", "get/captain_processors" }
                                                                                                 , { "token", NetworkingLogic.m_authenticationToken }
                                                                                               };
        string serializedAvailableProcessors = NetworkingLogic.SendAndReceiveData(availableProcessorsItem);
        // Keys of the reply are ignored; each value holds the fields of one processor.
        Dictionary<string, object> responseDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(serializedAvailableProcessors);
        foreach (var kvp in responseDictionary) {
            // Re-serializing the loosely typed value turns it into a string-to-int dictionary, so
            // every field of a processor must convert to an int.
            Dictionary<string, int> processorDictionary = JsonConvert.DeserializeObject<Dictionary<string, int>>(JsonConvert.SerializeObject(kvp.Value));
            AvailableProcessorLogic availableProcessorLogic = Instantiate(m_availableProcessorPrefab, m_availableProcessorsPanel.transform).InitAvailableProcessorLogic(processorDictionary, this);
            m_availableProcessors.Add(availableProcessorLogic);
        }
    }

    // Set the available processors
    public void SetAvailableProcessors() {
        for (int i = 0; i < m_numberOfSlotsPerPage; i++) {
            // Absolute index into the list, e.g. page 1, slot 3 gives 1 * 12 + 3 = 15.
            int currentItemIndex = m_pageNumber * m_numberOfSlotsPerPage + i;

            // Real items are shown; past the end, blank prefabs are appended, and because slots go
            // in order each blank lands at currentItemIndex, padding the page to twelve entries.
            if (currentItemIndex < m_availableProcessors.Count) {
                m_availableProcessors[currentItemIndex].gameObject.SetActive(true);
                m_availableProcessors[currentItemIndex].Show();
            } else {
                // Just create a new one
                m_availableProcessors.Add(Instantiate(m_availableProcessorPrefab, m_availableProcessorsPanel.transform));
            }

            // Two rows of six, 140 units apart; slot 7 gives x = 1 * 140 - 350 = -210 and y = 70 -
            // 140 = -70.
            int xPosition = (i % 6) * 140 - 350;
            int yPosition = 70 - (i / 6) * 140;
            m_availableProcessors[currentItemIndex].transform.localPosition = new Vector2(xPosition, yPosition);
        }

        ICommonFunctions.SortInventoryItems(m_availableProcessorsPanel, m_numberOfSlotsPerPage, 2);
    }

    // Serialize processors for a selected color
    private string SerializeProcessor(EquippedProcessorLogic[] coloredProcessors) {
        // Builds a JSON array of the item ids of equipped slots in slot order, e.g. "[4,9]"; empty
        // slots are skipped, so a color with nothing equipped gives "[]".
        List<int> processorIds = new List<int>();
        foreach (EquippedProcessorLogic equippedProcessorLogic in coloredProcessors) {
            if (equippedProcessorLogic.GetIsEquipped()) {
                processorIds.Add(equippedProcessorLogic.GetItemId());
            }   
        }

        return JsonConvert.SerializeObject(processorIds);
    }

    // Convert processor data
    private string GetSerializedProcessors() {
        // Keyed by color: red, blue, green
        Dictionary<int, string> serializedProcessorDictionary = new Dictionary<int, string>();
        
        // Each value is already a JSON string, so the outer object carries the per-color arrays as
        // encoded strings rather than nested arrays.
        serializedProcessorDictionary[(int)ProcessorLogic.ProcessorColor.Red] = SerializeProcessor(m_redProcessors);
        serializedProcessorDictionary[(int)ProcessorLogic.ProcessorColor.Blue] = SerializeProcessor(m_blueProcessors);
        serializedProcessorDictionary[(int)ProcessorLogic.ProcessorColor.Green] = SerializeProcessor(m_greenProcessors);

        return JsonConvert.SerializeObject(serializedProcessorDictionary);
    }

    // Add the captain processors
    public void ApplyCaptainProcessors() {
        // Assumes a captain is selected; GetSelectedCaptain is used without a null check.
        Dictionary<string, string> equippedProcessorsItem = new Dictionary<string, string>() {
                                                                                                 { "type", "add/captain_processors" }
                                                                                               , { "token", NetworkingLogic.m_authenticationToken }
                                                                                               , { "captain_key", m_navalAcademyLogic.GetSelectedCaptain().GetCaptainKey() }
                                                                                               // Make sure to serialize the processors here
                                                                                               , { "processor_ids", GetSerializedProcessors() }
                                                                                             };
        // Same logic here as in ResetCaptain
        Dictionary<string, object> responseDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(equippedProcessorsItem));
        // The reply replaces the captain's data, then SetCaptain refreshes the views from it.
        m_navalAcademyLogic.GetSelectedCaptain().InitNavalAcademyCaptainLogic(responseDictionary, m_navalAcademyLogic);
        m_navalAcademyLogic.SetCaptain();
    }

    /// <summary>
    /// Places the processor in the first unequipped slot and stops; when all slots are full,
    /// nothing changes.
    /// </summary>
    private void PopulateColoredProcessors(AvailableProcessorLogic processor, EquippedProcessorLogic[] coloredProcessors) {
        foreach (EquippedProcessorLogic equippedProcessor in coloredProcessors) {
            if (!equippedProcessor.GetIsEquipped()) {
                equippedProcessor.SetEquippedItem(processor);
                return;
            }
        }
    }
    
    // Populate the equipped processors
    public void PopulateEquippedProcessors(AvailableProcessorLogic processor) {
        // A color other than the three handled cases falls through with no effect.
        switch (processor.GetProcessorColor()) {
            case ProcessorLogic.ProcessorColor.Red: 
                PopulateColoredProcessors(processor, m_redProcessors);
                break;

            case ProcessorLogic.ProcessorColor.Blue:
                PopulateColoredProcessors(processor, m_blueProcessors);
                break;

            case ProcessorLogic.ProcessorColor.Green: 
                PopulateColoredProcessors(processor, m_greenProcessors);
                break;
        }
    }

    // Show the captain's equipped processors in the slots, and only those
    public void SetCaptain(NavalAcademyCaptainLogic captain) {
        // Every slot is cleared first so processors of the previously shown captain do not remain.
        foreach (EquippedProcessorLogic equippedProcessor in m_redProcessors.Concat(m_blueProcessors).Concat(m_greenProcessors)) {
            equippedProcessor.ClearEquippedItem();
        }

        // Processors fill slots in list order; any beyond a color's slot count are left out.
        foreach (AvailableProcessorLogic processor in captain.GetEquippedProcessors()) {
            PopulateEquippedProcessors(processor);
        }
    }
}
