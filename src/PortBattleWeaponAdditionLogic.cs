/*
 * Holds one weapon addition of an attack: the weapon, how many there are and the hit percentage,
 * kept unparsed as strings; FleetToFleetAttackActionLogic builds one per weapon entry.
 */
using UnityEngine;

public class PortBattleWeaponAdditionLogic
{
    private string m_weapon;
    private string m_numberOfWeapons;
    private string m_hitPercentage;

    public PortBattleWeaponAdditionLogic(string weapon, string numberOfWeapons, string hitPercentage)
    {
        m_weapon = weapon;
        m_numberOfWeapons = numberOfWeapons;
        m_hitPercentage = hitPercentage;
    }

    public string GetWeapon()
    {
        return m_weapon;
    }

    public string GetNumberOfWeapons()
    {
        return m_numberOfWeapons;
    }

    public string GetHitPercentage()
    {
        return m_hitPercentage;
    }
}
