/*
 * Builds one fleet marker on the battle grid from its fleet data and keeps its per-slot ship types
 * and counts. The grid reads those lists to fill the slot panels and updates them as attacks land.
 * Init fills all nine slots, places the fleet by cell, picks the highest ship tier among filled
 * slots for the fleet sprite, and shows the total ship count. UpdateFleetShipsCountText later
 * clears emptied slots, refreshes the total and hides the fleet when no ships remain.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class PortBattleFleetLogic : FleetLogic
{
    private string m_fleetId;
    private string m_fleetFocus;
    public TMP_Text m_fleetShipCountText;

    private int[] m_endPosition = new int[] { 12, 12 };

    private List<List<int>> m_moves;

    /// <summary>
    /// Both lists hold nine entries after init, indexed by slot number. A null type with a count of
    /// 0 marks an empty slot.
    /// </summary>
    private List<string> m_slotShipTypes = new List<string>();
    private List<int> m_slotShipCounts = new List<int>();

    public PortBattleFleetLogic PortBattleFleetLogicInit(string fleetId, Dictionary<string, object> fleetData, int sizeOfBlock)
    {
        // The fleet's name, owner, alliance, captain and dark matter, as every fleet reads them.
        FleetLogicInit((string)fleetData["fleet_name"], fleetData);
        m_sizeOfBlock = sizeOfBlock;
        m_fleetId = fleetId;

        // Pre-filling keeps slots missing from fleet_slots present in the lists, so later writes
        // by slot index stay in range.
        for (int i = 0; i < 9; i++)
        {
            m_slotShipTypes.Add(null);
            m_slotShipCounts.Add(0);
        }

        // Baseline tier, kept when no filled slot raises it.
        m_highestTierShipType = "interceptor";

        string fleetPositionString = JsonConvert.SerializeObject(fleetData["position"]);
        var fleetPositionList = JsonConvert.DeserializeObject<List<string>>(fleetPositionString);
        
        // Cell 12 is the origin. With 75 units per block, cell 14 gives (14 - 12) * 75 = 150 and
        // cell 10 gives -150.
        int horizontalPositionOffset = (Int32.Parse(fleetPositionList[0]) - 12) * m_sizeOfBlock;
        int verticalPositionOffset = (Int32.Parse(fleetPositionList[1]) - 12) * m_sizeOfBlock;
        transform.localPosition = new Vector3(horizontalPositionOffset, verticalPositionOffset);

        string attackingPositionString = JsonConvert.SerializeObject(fleetData["attacking_position"]);
        string movesString = JsonConvert.SerializeObject(fleetData["moves"]);
        string directionString = JsonConvert.SerializeObject(fleetData["direction"]);
        string fleetSlotsString = JsonConvert.SerializeObject(fleetData["fleet_slots"]);

        string fleetPositionSingleCompassCoordinate = JsonConvert.DeserializeObject<string>(attackingPositionString);
        m_direction = JsonConvert.DeserializeObject<string>(directionString);

        m_moves = JsonConvert.DeserializeObject<List<List<int>>>(movesString);

        var fleetSlotsDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(fleetSlotsString);
        
        int fleetShipTotal = 0;

        int fleetDps = 0;
        int fleetDc = 0;
        int fleetDd = 0;
      
        for (int i = 0; i < 9; i++)
        {
            string shipDesignIndex = "-1";
            if (i.ToString() != "-1")
            {
                // Slot entries are looked up under design_id_slot_0 to design_id_slot_8. A slot
                // without its key keeps the empty defaults.
                shipDesignIndex = "design_id_slot_" + i.ToString();
            }

            if (fleetSlotsDictionary.ContainsKey(shipDesignIndex))
            {
                // Each slot entry is read as a list of text. Index 1 is the slot's max capacity,
                // index 2 the ship type, and index 3 a size that is added to the per-type totals.
                var currentFleetSlotData = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(fleetSlotsDictionary[shipDesignIndex]));
                string slotMaxCapacityString = currentFleetSlotData[1];

                string currentShipType = currentFleetSlotData[2];
                m_slotShipTypes[i] = currentShipType;

                int currentSlotSize = Int32.Parse(currentFleetSlotData[3]);
                // Tiers rank interceptor, courier, cruiser, then dreadnought, and a slot can only
                // move the fleet tier upward. For example, a cruiser slot followed by a courier
                // slot leaves the tier at cruiser.
                if (currentShipType == "interceptor")
                {
                    fleetDps += currentSlotSize;
                    if (m_highestTierShipType != "courier" && m_highestTierShipType != "cruiser" && m_highestTierShipType != "dreadnought")
                    {
                        m_highestTierShipType = "interceptor";
                    }
                }
                else if (currentShipType == "courier")
                {
                    fleetDc += currentSlotSize;
                    if (m_highestTierShipType != "dreadnought" && m_highestTierShipType != "cruiser")
                    {
                        m_highestTierShipType = "courier";
                    }
                }
                else if (currentShipType == "cruiser")
                {
                    fleetDc += currentSlotSize;
                    if (m_highestTierShipType == "interceptor" || m_highestTierShipType == "courier")
                    {
                        m_highestTierShipType = "cruiser";
                    }
                }
                else
                {
                    // Any type other than the three named above is counted as a dreadnought and
                    // sets the top tier.
                    fleetDd += currentSlotSize;
                    m_highestTierShipType = "dreadnought";
                }

                // A slot starts at its max capacity, and the total shown on the fleet is the sum
                // over all filled slots.
                int slotMaxCapacityInt = Int32.Parse(slotMaxCapacityString);
                fleetShipTotal += slotMaxCapacityInt;
                m_slotShipCounts[i] = slotMaxCapacityInt;
            }
        }

        // A null direction falls back to the SE sprite.
        string fleetSpriteDirection = (attackingPositionString != null && m_direction != null) ? m_direction : "SE";

        Sprite sprite = Resources.Load<Sprite>("Ships/" + m_highestTierShipType + "/" + fleetSpriteDirection);
        if (sprite)
        {
            var highestTierShipTypeComponent = transform.Find("FleetHighestTierImage").GetComponent<Image>();

            // Fits the sprite into a one-block square while keeping its shape, so a 150 by 100
            // sprite becomes 75 by 50.
            highestTierShipTypeComponent.GetComponent<RectTransform>().sizeDelta = sprite.rect.width > sprite.rect.height ? new Vector2(m_sizeOfBlock, (sprite.rect.height * m_sizeOfBlock) / (sprite.rect.width)) : new Vector2((sprite.rect.width * m_sizeOfBlock) / sprite.rect.height, m_sizeOfBlock);
            highestTierShipTypeComponent.sprite = sprite;
        }

        m_fleetShipCountText.text = fleetShipTotal.ToString();
        SetFleetStatsPanel(fleetData);

        return this;
    }

    public List<string> GetSlotShipTypes()
    {
        return m_slotShipTypes;
    }

    public List<int> GetSlotShipCounts()
    {
        return m_slotShipCounts;
    }

    public void SetSlotShipCount(int slotIndex, int count)
    {
        // The list holds nine entries, so an index outside 0 to 8 throws
        // ArgumentOutOfRangeException.
        m_slotShipCounts[slotIndex] = count;
    }

    public string GetFleetFocus()
    {
        return m_fleetFocus;
    }

    // Changes the text on the fleet based on the ships left
    public void UpdateFleetShipsCountText()
    {
        int fleetShipCount = 0;

        for (int i = 0; i < m_slotShipCounts.Count; i++)
        {
            // Positive counts are added to the total. A zero clears the slot's type, and a
            // negative count is only logged and adds nothing.
            if (m_slotShipCounts[i] > 0)
            {
                fleetShipCount += m_slotShipCounts[i];
            }
            else if (m_slotShipCounts[i] == 0)
            {
                m_slotShipTypes[i] = null;
                m_slotShipCounts[i] = 0;
            }
            else
            {
                Debug.Log("Something went wrong here");
            }
        }

        if (fleetShipCount == 0)
        {
            // With no ships left, the whole fleet object is hidden; the count text below is still
            // written.
            gameObject.SetActive(false);
        }

        m_fleetShipCountText.text = fleetShipCount.ToString();
    }
}
