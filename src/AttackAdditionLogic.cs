using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class AttackAdditionLogic : MonoBehaviour
{
    public enum WeaponType
    {
        BOMB,
        RAILGUN,
        BEAM,
        MISSILE,
        DRONES
    }

    public enum DoubleAttackType
    {
        GHOST_FIRE,
        IMPACT_BALANCE
    }

    /// <summary>
    /// Server weapon names mapped to effects. Keys are case-sensitive.
    /// </summary>
    public static Dictionary<string, WeaponType> m_stringConversionDictionary = new Dictionary<string, WeaponType>
    {
        { "bomb", WeaponType.BOMB },
        { "railgun", WeaponType.RAILGUN },
        { "beam", WeaponType.BEAM },
        { "missile", WeaponType.MISSILE },
        { "drones", WeaponType.DRONES }
    };
}
