/*
 * Sets up a port defense on the battle grid from its init data. It keeps the defense's id and
 * capacities, places it by grid cell, and writes a label with the building name, the cell and any
 * structure action. It returns itself so the grid can store the instance.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class PortBattleBuildingLogic : MonoBehaviour
{
    private int m_portDefenseId;
    private int m_portDefenseCurrentCapacity;
    private int m_portDefenseMaxCapacity;

    public Image m_buildingShieldImage;
    public TMP_Text m_buildingBuildingText;

    public PortBattleBuildingLogic InitPortBattleBuilding(Dictionary<string, object> portBattleBuildingInitData, int sizeOfBlock)
    {
        m_sizeOfBlock = sizeOfBlock;

        string portDefenseIdString = JsonConvert.SerializeObject(portBattleBuildingInitData["port_defense_id"]);
        // The id and both capacity values must be whole JSON numbers for Int32.Parse to succeed.
        m_portDefenseId = Int32.Parse(portDefenseIdString);

        string portDefenseCurrentCapacityString = JsonConvert.SerializeObject(portBattleBuildingInitData["current_capacity"]);
        m_portDefenseCurrentCapacity = Int32.Parse(portDefenseCurrentCapacityString);

        string portDefenseMaxCapacityString = JsonConvert.SerializeObject(portBattleBuildingInitData["max_capacity"]);
        m_portDefenseMaxCapacity = Int32.Parse(portDefenseMaxCapacityString);

        string positionString = JsonConvert.SerializeObject(portBattleBuildingInitData["position"]);
        var location = JsonConvert.DeserializeObject<List<string>>(positionString);
       
        // Buildings treat cell 10 as the origin, while fleets use cell 12. With 75 units per
        // block, cell 12 lands at (12 - 10) * 75 = 150.
        int horizontalOffsetFromPortDefensePosition = (Int32.Parse(location[0]) - 10) * m_sizeOfBlock;
        int verticalOffsetFromPortDefensePosition = (Int32.Parse(location[1]) - 10) * m_sizeOfBlock;

        transform.localPosition = new Vector3(horizontalOffsetFromPortDefensePosition, verticalOffsetFromPortDefensePosition);
        Debug.Log(transform.position);

        string buildingLevelString = JsonConvert.SerializeObject(portBattleBuildingInitData["building_level"]);

        string buildingName = "Planetary Relay";

        // This compares serialized text, so only the JSON number 5 matches. Every other level
        // keeps the name "Planetary Relay".
        if (buildingLevelString == "5")
        {
            buildingName = "Planetary Citadel";
        }

        string structureActionText = " ";
        if (portBattleBuildingInitData.ContainsKey("structure_action"))
        {
            structureActionText = JsonConvert.SerializeObject(portBattleBuildingInitData["structure_action"]);
            // Strips the quotes the serializer puts around a string: the five characters of abc in
            // quotes keep characters 1 to 3, giving abc. When the key is absent, the label's
            // second line is a single space.
            structureActionText = structureActionText.Substring(1, structureActionText.Length - 2);
        }

        string locationXOffset = location[0];
        string locationYOffset = location[1];

        // Coordinates are shown as (y, x).
        m_buildingBuildingText.text = buildingName + " " + "(" + locationYOffset + ", " + locationXOffset + ")" + "\n" + structureActionText;

        return this;
    }
}
