/*
 * Drives one ship-upgrade tile: Init reads a server dictionary of ship fields, parses the id, slot
 * space, class and armor type, copies the stat strings straight into its text fields, and then
 * calls SetShip to draw the sprite and name. Locked tiles are drawn at half opacity. A click
 * stores the ship key in static fields on ShipUpgradesLogic and raises its change flag.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShipUpgradeLogic : MonoBehaviour
{
    public Image m_shipImage;
    public TMP_Text m_shipName;
    public GameObject m_shipInfoPanel;

    public TMP_Text m_armorType;
    public TMP_Text m_time;
    public TMP_Text m_oreCost;
    public TMP_Text m_darkMatterCost;
    public TMP_Text m_preniumCost;
    public TMP_Text m_shields;
    public TMP_Text m_integrity;
    public TMP_Text m_storage;
    public TMP_Text m_movement;

    private bool m_isEnabled;

    private string m_shipKey;
    private int m_id;
    private string m_name;
    private int m_slotSpace;

    private ShipLogic.ShipClass m_shipClass;

    /// <summary>
    /// Returns itself so the call can be chained after instantiation; a missing key or a
    /// non-integer numeric field throws.
    /// </summary>
    public ShipUpgradeLogic Init(string shipKey, Dictionary<string, string> shipDictionary, bool hasPrereqs)
    {
        m_isEnabled = hasPrereqs;
        
        m_shipKey     = shipKey;
        m_id          = Int32.Parse(shipDictionary["addition_id"]);
        m_name        = shipDictionary["name"];
        m_slotSpace   = Int32.Parse(shipDictionary["slot_space"]);

        m_shipClass = (ShipLogic.ShipClass)Int32.Parse(shipDictionary["ship_class"]);
        // The armor number is cast to the enum and turned into display text through ShipLogic's
        // shared map.
        m_armorType.text = ShipLogic.s_shipArmorTypeToStringMap[(ShipLogic.ShipArmorTypeEnum)Int32.Parse(shipDictionary["armor_type"])];

        // Stats are shown exactly as received, without parsing.
        m_time.text = shipDictionary["time_to_produce"];
        m_oreCost.text = shipDictionary["ore_cost"];
        m_darkMatterCost.text = shipDictionary["dark_matter_cost"];
        m_preniumCost.text = shipDictionary["prenium_cost"];
        m_shields.text = shipDictionary["shields"];
        m_integrity.text = shipDictionary["integrity"];
        m_movement.text = shipDictionary["movement"];
        m_storage.text = shipDictionary["dark_matter_storage"];

        SetShip();

        return this;
    }

    /// <summary>
    /// Fits the sprite into a 70-unit box, so a 140x70 sprite becomes 70x35; the fade is applied
    /// even when no sprite loads.
    /// </summary>
    public void SetShip()
    {
        Sprite shipSprite = Resources.Load<Sprite>("Ships/" + GetShipKey() + "/SE");

        if (shipSprite)
        {
            m_shipImage.GetComponent<Image>().GetComponent<RectTransform>().sizeDelta = (shipSprite.rect.width > shipSprite.rect.height) ? new Vector2(70, shipSprite.rect.height * 70 / shipSprite.rect.width) : new Vector2(shipSprite.rect.width * 70 / shipSprite.rect.height, 70);
            m_shipImage.GetComponent<Image>().sprite = shipSprite;
        }

        Color shipColor = m_shipImage.color;
        
        m_shipImage.color = new Color(shipColor.r, shipColor.g, shipColor.b, m_isEnabled ? 1.0f : 0.5f);
        m_shipName.text = m_name;
        m_shipName.color = new Color(1f, 1f, 1f, m_isEnabled ? 1.0f : 0.5f);
    }

    /// <summary>
    /// Only stores the flag; call SetShip afterwards to redraw with the new opacity.
    /// </summary>
    public void SetEnabled(bool isEnabled)
    {
        m_isEnabled = isEnabled;
    }

    public string GetShipKey()
    {
        return m_shipKey;
    }

    public int GetID()
    {
        return m_id;
    }

    public string GetName()
    {
        return m_name;
    }

    public int GetSlotSpace()
    {
        return m_slotSpace;
    }

    public ShipLogic.ShipClass GetShipClass()
    {
        return m_shipClass;
    }

    /// <summary>
    /// Each call flips the panel, so hover enter and exit both route here.
    /// </summary>
    public void OnShipInfoHover()
    {
        var isEnabled = m_shipInfoPanel.activeSelf;

        m_shipInfoPanel.SetActive(!isEnabled);
    }

    public void OnShipUpgradeClick()
    {
        Debug.Log("in ship upgrade click");
        // Writes static fields, so the most recent click wins; nothing here clears the change
        // flag.
        ShipUpgradesLogic.m_shipKey = m_shipKey;
        ShipUpgradesLogic.m_shipChange = true;
    }
}
