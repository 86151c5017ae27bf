/*
 * Weapon variant of the upgrade entry: it reads weapon stats from the same row, runs the shared
 * init, then loads the icon from Resources under Weapons/ plus the key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AttackAdditionUpgradeLogic : AdditionUpgradeLogic
{
    // Privates
    private AttackAdditionLogic.WeaponType m_weaponType;

    private string m_damageType;

    private string m_weaponRange;

    private int m_weaponDamage;

    private float m_precision;

    private int m_numberOfReloadRounds;

    // Publics methods
    public AttackAdditionUpgradeLogic InitAttackAdditionUpgradeLogic(string key, Dictionary<string, string> weaponDictionary, bool hasPrereqs)
    {
        m_weaponType = (AttackAdditionLogic.WeaponType)int.Parse(weaponDictionary["weapon_type"]);
		m_damageType = weaponDictionary["damage_type"];
		// Range is kept only as display text, e.g. minimum 2 and maximum 5 give "[2,5]".
		m_weaponRange = "[" + weaponDictionary["weapon_range_minimum"] + "," + weaponDictionary["weapon_range_maximum"] + "]";
		m_weaponDamage = int.Parse(weaponDictionary["weapon_damage"]);
		m_precision = float.Parse(weaponDictionary["precision"]);
        m_numberOfReloadRounds = int.Parse(weaponDictionary["number_of_reload_rounds"]);

        // Must precede SetInformation, which builds the sprite path from the key this call stores.
        InitAdditionUpgradeLogic(key, weaponDictionary, hasPrereqs);

        SetInformation();

        // Draws name and alpha after the sprite is in place.
        SetBaseInformation();

        return this;
    }

    public void SetInformation()
    {
        m_additionImage.sprite = Resources.Load<Sprite>("Weapons/" + m_additionKey);
    }

    public AttackAdditionLogic.WeaponType GetWeaponType()
    {
        return m_weaponType;
    }

    public int GetWeaponDamage()
    {
        return m_weaponDamage;
    }
}
