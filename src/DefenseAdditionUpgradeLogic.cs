/*
 * Defense variant of the upgrade entry: it parses type, shields and integrity as integers from the
 * row, runs the shared init, then loads the icon from Resources under Defenses/ plus the key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DefenseAdditionUpgradeLogic : AdditionUpgradeLogic
{
    // Privates
    private DefenseAdditionLogic.DefenseType m_defenseType;

    private int m_shields;

    private int m_integrity;

    // Publics methods
    public DefenseAdditionUpgradeLogic InitDefenseAdditionUpgradeLogic(string key, Dictionary<string, string> defenseDictionary, bool hasPrereqs)
    {
        m_defenseType = (DefenseAdditionLogic.DefenseType)int.Parse(defenseDictionary["defense_type"]);
        m_shields = int.Parse(defenseDictionary["shields"]);
        m_integrity = int.Parse(defenseDictionary["integrity"]);

        // Base init sets the key that SetInformation needs for the sprite path, so the order of
        // these three calls matters.
        InitAdditionUpgradeLogic(key, defenseDictionary, hasPrereqs);

        SetInformation();

        SetBaseInformation();

        return this;
    }

    public void SetInformation()
    {
        m_additionImage.sprite = Resources.Load<Sprite>("Defenses/" + m_additionKey);
    }

    public DefenseAdditionLogic.DefenseType GetDefenseType()
    {
        return m_defenseType;
    }

    public int GetShields()
    {
        return m_shields;
    }
    
    public int GetIntegrity()
    {
        return m_integrity;
    }
}
