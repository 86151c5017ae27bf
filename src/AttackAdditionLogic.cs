/*
 * Defines the weapon and double attack enumerations and the table that turns a lowercase weapon
 * name from battle data into a WeaponType. The mixed-case members share values 0 to 4 with the
 * uppercase ones, and Special is 5.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public partial class AttackAdditionLogic
{
    public enum WeaponType : ushort
    {
        BOMB,
        RAILGUN,
        BEAM,
        MISSILE,
        DRONES,
        Bomb = 0, Railgun = 1, Beam = 2, Missile = 3, Drones = 4, Special = 5
    }

    public enum DoubleAttackType
    {
        GHOST_FIRE,
        IMPACT_BALANCE
    }

    public static Dictionary<string, WeaponType> m_stringConversionDictionary = new Dictionary<string, WeaponType>
    {
        { "bomb", WeaponType.BOMB },
        { "railgun", WeaponType.RAILGUN },
        { "beam", WeaponType.BEAM },
        { "missile", WeaponType.MISSILE },
        { "drones", WeaponType.DRONES }
    };
}
