/*
 * Places one fleet on the port battle grid and fills its hover stats panel from a server-style
 * dictionary. The init method reads coordinates, the nine ship slots and the direction, turns the
 * grid cell into a local position and picks a ship sprite from the highest-tier type and the
 * direction. It then shows the ship total and fills the stats panel. After that, slot counts can
 * be changed with the total recomputed from all slots, and the panel is shown or hidden as the
 * pointer enters or leaves the fleet.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.UI;
using TMPro;

public partial class PortBattleFleetLogic : FleetLogic
{
    /// <summary>
    /// Index 0 holds x and index 1 holds y, appended in that order during init.
    /// </summary>
    private List<int> m_coordinates = new List<int>();
    private List<string> m_shipTypes;
    private string m_direction;
    private int m_sizeOfBlock;
    public GameObject m_fleetStatsPanel;
    public TMP_Text m_fleetShipsCountText;
    public Image m_fleetCaptainImage;
    public Image m_fleetShipTypeImage;
    public TMP_Text m_fleetDesignNameText;
    public TMP_Text m_fleetUserNameText;
    public TMP_Text m_fleetAllianceNameText;
    public TMP_Text m_fleetDarkMatterText;
    public TMP_Text m_fleetCaptainRankText;
    public TMP_Text m_fleetCaptainLevelText;
    public TMP_Text m_preferredFleetRangeText;
    public TMP_Text m_fleetToTargetText;
    public TMP_Text m_fleetDamageText;

    /// <summary>
    /// Returns itself so creation and setup can be chained. The nested "coordinates" and "slots"
    /// objects are round-tripped through JSON text so they can be read as typed dictionaries
    /// whatever shape the deserializer first gave them.
    /// </summary>
    public PortBattleFleetLogic PortBattleFleetLogicInitFromCoordinates(string key, Dictionary<string, System.Object> value, int sizeOfBlock)
    {
        FleetLogicInit(key, value);

        Dictionary<string, string> ValueCoordinates = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(value["coordinates"]));
        Dictionary<string, System.Object> slotShipInformationList = JsonConvert.DeserializeObject<Dictionary<string, System.Object>>(JsonConvert.SerializeObject(value["slots"]));

        m_coordinates.Add(int.Parse(ValueCoordinates["x"]));
        m_coordinates.Add(int.Parse(ValueCoordinates["y"]));

        // Nine slots start empty, and any slot missing from "slots" keeps "None" with zero ships.
        m_shipTypes = new List<string>() { "None", "None", "None", "None", "None", "None", "None", "None", "None" };
        m_slotShipCounts = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 0, 0 };

        foreach (KeyValuePair<string, System.Object> slot in slotShipInformationList)
        {
            Dictionary<string, string> slotShipInformation = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(slot.Value));

            // "sn" is 1-based, so slot 1 lands at index 0. A value outside 1 to 9 throws on the
            // list index.
            int slotNumber = int.Parse(slotShipInformation["sn"]) - 1;
            string shipType = slotShipInformation["st"];
            int numberOfShips = int.Parse(slotShipInformation["nos"]);

            m_shipTypes[slotNumber] = shipType;
            m_slotShipCounts[slotNumber] = numberOfShips;
        }

        m_direction = (string)value["direction"];
        m_sizeOfBlock = sizeOfBlock;

        // Cell 12 is treated as the origin, and each cell is shifted back half a block. With a
        // block size of 40, x = 12 gives 0*40 - 20 = -20 and x = 13 gives 20. The half block uses
        // integer division, so 41 gives 20.
        int positionX = (GetCoordinates()[0] - 12) * m_sizeOfBlock - m_sizeOfBlock / 2;
        int positionY = (GetCoordinates()[1] - 12) * m_sizeOfBlock - m_sizeOfBlock / 2;

        transform.localPosition = new Vector3(positionX, positionY, 0);

        // The resource path is built from the highest-tier ship type, then the direction. If no
        // sprite is found, the image keeps its current sprite and size.
        Sprite shipSprite = Resources.Load<Sprite>("Ships/" + GetHighestTierShipType() + "/" + GetDirection());
        if (shipSprite)
        {
            // Fits the sprite in one block while keeping its aspect, so the longer side equals the
            // block size. A 200x100 sprite with a block of 40 gets 40 by 20.
            m_fleetShipTypeImage.GetComponent<RectTransform>().sizeDelta = (shipSprite.rect.width > shipSprite.rect.height) ? 
                                            new Vector2(m_sizeOfBlock, (shipSprite.rect.height * m_sizeOfBlock) / shipSprite.rect.width) : 
                                            new Vector2((shipSprite.rect.width * m_sizeOfBlock) / shipSprite.rect.height, m_sizeOfBlock);
            m_fleetShipTypeImage.sprite = shipSprite;
        }
        ShowNumberOfShips();
        SetFleetStatsPanel(value);

        return this;
    }

    /// <summary>
    /// Fills the hover stats panel from the fleet's data: "preferred_weapon_range" and
    /// "fleet_to_target" must be JSON numbers with an entry in their maps.
    /// </summary>
    public void SetFleetStatsPanel(Dictionary<string, System.Object> value)
    {
        m_fleetCaptainImage.sprite = Resources.Load<Sprite>("Captains/Face/" + GetCaptainId());
        m_fleetDesignNameText.text = GetFleetName();
        m_fleetUserNameText.text = GetFleetUserName();
        m_fleetAllianceNameText.text = GetFleetAllianceName();
        m_fleetDarkMatterText.text = GetCurentDarkMatter();
        m_fleetCaptainRankText.text = GetCaptainRank();
        m_fleetCaptainLevelText.text = GetCaptainLevel();
        // A boxed number such as 2 serializes to "2", which int.Parse accepts. A quoted JSON
        // string serializes with quotes and fails to parse.
        FleetDesignerLogic.PreferredWeaponRangeEnum ValuePreferredWeaponRange = (FleetDesignerLogic.PreferredWeaponRangeEnum)(ushort)int.Parse(JsonConvert.SerializeObject(value["preferred_weapon_range"]));
        m_preferredFleetRangeText.text = FleetDesignerLogic.s_preferredWeaponRangeToStringMap[ValuePreferredWeaponRange];
        FleetDesignerLogic.FleetToTargetEnum ValueFleetToTarget = (FleetDesignerLogic.FleetToTargetEnum)(ushort)int.Parse(JsonConvert.SerializeObject(value["fleet_to_target"]));
        m_fleetToTargetText.text = FleetDesignerLogic.s_fleetToTargetToStringMap[ValueFleetToTarget];
    }

    public List<int> GetCoordinates()
    {
        return m_coordinates;
    }

    public List<string> GetShipTypes()
    {
        return m_shipTypes;
    }

    /// <summary>
    /// Recomputes the total from every slot instead of adjusting it by a difference. Slots {3, 0,
    /// 5} with slot 1 set to 4 give 12. The count text is not refreshed here; ShowNumberOfShips
    /// does that.
    /// </summary>
    public void SetSlotShipCountAndTotal(int slotIndex, int shipCount)
    {
        m_slotShipCounts[slotIndex] = shipCount;
        int numberOfShips = 0;
        foreach (int shipCountOfSlot in m_slotShipCounts)
        {
            numberOfShips += shipCountOfSlot;
        }
        SetNumberOfShips(numberOfShips);
    }

    /// <summary>
    /// Only the stored name changes. The panel text is updated on the next SetFleetStatsPanel call.
    /// </summary>
    public void UpdateFleetName(string fleetName)
    {
        m_fleetName = fleetName;
    }

    public string GetDirection()
    {
        return m_direction;
    }

    public void ShowNumberOfShips()
    {
        m_fleetShipsCountText.GetComponent<TMP_Text>().text = GetNumberOfShips().ToString();
    }

    public void OnFleetEnter()
    {
        m_fleetStatsPanel.SetActive(true);
    }

    public void OnFleetLeave()
    {
        m_fleetStatsPanel.SetActive(false);
    }
}
