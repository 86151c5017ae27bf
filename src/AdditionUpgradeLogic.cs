/*
 * Shows one equipment upgrade entry. InitAdditionUpgradeLogic copies a row of string fields into
 * the entry and into its cost and time labels. A subclass's init then calls SetBaseInformation to
 * draw the name and icon, faded to half alpha while the entry is not enabled. Getters expose the
 * parsed values and OnInfoHover toggles the details panel. A click publishes this entry's key
 * through two static fields on EquipmentUpgradesLogic.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AdditionUpgradeLogic : MonoBehaviour
{
    // Publics
    public Image m_additionImage;

    public TMP_Text m_additionText;

    public GameObject m_infoPanel;

    public TMP_Text m_timeText;

    public TMP_Text m_oreCostText;

    public TMP_Text m_darkMatterCostText;

    public TMP_Text m_preniumCostText;

    // Privates
    protected bool m_isEnabled;

    protected string m_additionKey;

    protected string m_name;

    protected int m_slotSpace;

    protected float m_darkMatterConsumption;

    // Publics methods
    public AdditionUpgradeLogic InitAdditionUpgradeLogic(string key, Dictionary<string, string> additionDictionary, bool hasPrereqs)
    {
        // Every key read below must exist in the dictionary, or the indexer throws. slot_space
        // must be an integer, and dark_matter_consumption must be a dot-decimal number because it
        // is parsed with the invariant culture.
        m_isEnabled = hasPrereqs;
        m_additionKey = key;
        m_name = additionDictionary["name"];
        m_slotSpace = int.Parse(additionDictionary["slot_space"]);
        m_timeText.text = additionDictionary["time_to_produce"];
        m_oreCostText.text = additionDictionary["ore_cost"];
        m_darkMatterCostText.text = additionDictionary["dark_matter_cost"];
        m_preniumCostText.text = additionDictionary["prenium_cost"];
        m_darkMatterConsumption =  float.Parse(additionDictionary["dark_matter_consumption"], CultureInfo.InvariantCulture);
        return this;
    }

    public void SetBaseInformation()
    {
        // Only alpha changes; red, green and blue are kept from the current image colour, so any
        // existing tint survives.
        Color alphaChange = m_additionImage.color;
        if (m_isEnabled)
        {
            m_additionImage.color = new Color(alphaChange.r, alphaChange.g, alphaChange.b, 1f);
        }
        else
        {
            m_additionImage.color = new Color(alphaChange.r, alphaChange.g, alphaChange.b, 0.5f);
        }
        m_additionText.text = m_name;
        m_additionText.color = m_isEnabled ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.5f);
    }

    /// <summary>
    /// Does not redraw; SetBaseInformation must run again for the fade to change.
    /// </summary>
    public void SetEnabled(bool isEnabled)
    {
        m_isEnabled = isEnabled;
    }

    public virtual bool GetIsEnabled()
    {
        return m_isEnabled;
    }

    public virtual string GetAdditionKey()
    {
        return m_additionKey;
    }

    public virtual string GetName()
    {
        return m_name;
    }

    public virtual int GetSlotSpace()
    {
        return m_slotSpace;
    }

    public float GetDMC()
    {
        return m_darkMatterConsumption;
    }

    public void OnInfoHover()
    {
        bool isActive = m_infoPanel.activeSelf;
        m_infoPanel.SetActive(!isActive);
    }

    public void OnAdditionUpgradeClick()
    {
        EquipmentUpgradesLogic.m_equipmentKey = m_additionKey;
        EquipmentUpgradesLogic.m_equipmentChange = true;
    }
}
