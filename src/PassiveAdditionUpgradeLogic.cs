/*
 * Upgrade entry for a passive addition: reads its passive type, movement and storage, runs the
 * shared addition setup, then loads its sprite by addition key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class PassiveAdditionUpgradeLogic : AdditionUpgradeLogic
{
    private PassiveAdditionLogic.PassiveType m_passiveAdditionType;

    private int m_movement;
    private int m_storage;

    public PassiveAdditionUpgradeLogic InitPassiveAdditionUpgradeLogic(string key, Dictionary<string, string> passiveAdditionDictionary, bool hasPrereqs)
    {
        // Each of these keys must be present and hold an integer string, or the indexer or
        // int.Parse throws.
        m_passiveAdditionType = (PassiveAdditionLogic.PassiveType)int.Parse(passiveAdditionDictionary["passive_type"]);

        m_movement = int.Parse(passiveAdditionDictionary["movement"]);
        m_storage = int.Parse(passiveAdditionDictionary["dark_matter_storage"]);

        InitAdditionUpgradeLogic(key, passiveAdditionDictionary, hasPrereqs);

        SetInformation();
        SetBaseInformation();

        return this;
    }

    public void SetInformation()
    {
        // The path is the PassiveAdditions resources folder plus the key; a missing asset leaves
        // the sprite null.
        m_additionImage.sprite = Resources.Load<Sprite>("PassiveAdditions/" + m_additionKey);
    }

    public PassiveAdditionLogic.PassiveType GetPassiveAdditionType()
    {
        return m_passiveAdditionType;
    }

    public int GetMovement()
    {
        return m_movement;
    }

    public int GetStorage()
    {
        return m_storage;
    }
}
