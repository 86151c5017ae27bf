/*
 * Holds one weapon addition's stats, parsed from a string-to-string data dictionary when the
 * object is constructed, and returns them through getters. ShipDesigner reads the weapon damage to
 * total a ship's attack power, and GetAttackPower formats that damage as a min–max band.
 */
using System.Collections.Generic;
using System.Globalization;
using Unity;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public partial class AttackAdditionLogic : AdditionLogic
{

    /// <summary>
    /// Maps each DamageType to a display name. A value cast from data outside 0 to 3 has no entry
    /// here, so indexing with it throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<DamageType, string> s_damageTypeToNameString = new Dictionary<DamageType, string>()
    {{DamageType.Mechanical, "Mechanical"}, {DamageType.Thermal, "Thermal"}, {DamageType.Electromagnetic, "Electromagnetic"}, {DamageType.Explosive, "Explosive"}};

    private bool m_isEnabled;
    private WeaponType m_weaponType;
    private DamageType m_damageType;
    private string m_weaponRange;
    private int m_weaponDamage;
    private float m_precision;
    private int m_numberOfReloadRounds;

    /// <summary>
    /// Every key read below must be present and numeric where parsed, or construction throws. The
    /// same dictionary goes to the base with the category "Weapons". The int-to-enum casts do not
    /// check the value.
    /// </summary>
    public AttackAdditionLogic(string key, bool isEnabled, Dictionary<string, string> weaponDataDictionary) : base(key, "Weapons", isEnabled, weaponDataDictionary)
    {

        m_weaponType = (WeaponType)int.Parse(weaponDataDictionary["weapon_type"]);
        m_damageType = (DamageType)int.Parse(weaponDataDictionary["damage_type"]);
        // Kept as text. For example, minimum 2 and maximum 5 give "[2,5]", with no space, which
        // differs from the format of GetAttackPower.
        m_weaponRange = "[" + weaponDataDictionary["weapon_range_minimum"] + "," + weaponDataDictionary["weapon_range_maximum"] + "]";
        m_weaponDamage = int.Parse(weaponDataDictionary["weapon_damage"]);
        m_precision = float.Parse(weaponDataDictionary["precision"], CultureInfo.InvariantCulture);
        m_numberOfReloadRounds = int.Parse(weaponDataDictionary["number_of_reload_rounds"]);
    }

    public WeaponType GetWeaponType()
    {

        return m_weaponType;
    }

    public DamageType GetDamageType()
    {

        return m_damageType;
    }

    public int GetWeaponDamage()
    {

        return m_weaponDamage;
    }

    public string GetAttackPower()
    {

        float damage = m_weaponDamage;
        // Spreads damage by 20% truncated toward zero. Damage 50 gives a range of 10 and "[40,
        // 60]". Damage 4 gives 0.8, truncated to 0, and "[4, 4]".
        int range = (int)(0.2 * damage);

        string min = (damage - range).ToString();
        string max = (damage + range).ToString();

        return "[" + min + ", " + max + "]";
    }

    public string GetWeaponRange()
    {

        return m_weaponRange;
    }

    public int GetNumberOfReloadRounds()
    {

        return m_numberOfReloadRounds;
    }

    public enum DamageType : ushort
    {Mechanical = 0, Thermal = 1, Electromagnetic = 2, Explosive = 3};
}
