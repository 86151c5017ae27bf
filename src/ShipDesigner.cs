/*
 * Tracks one ship design in static fields that every instance shares. SetShip picks a hull, copies
 * its stats as the starting totals and empties the addition list. AddAddition and RemoveAddition
 * then adjust slot space, costs and type-specific stats as additions come and go. Instance getters
 * format the totals as text, and GetShipDesignerDictionary turns the design into an id-to-count
 * map. SetShip must run before AddAddition and before any getter that reads m_ship.
 */
using System.Collections.Generic;
using Unity;
using UnityEngine;

public class ShipDesigner
{
    /// <summary>
    /// Holds each fitted addition, duplicates included. DesignLogic reads this list directly to
    /// group additions into slots.
    /// </summary>
    public static List<AdditionLogic> m_additions = new List<AdditionLogic>();
    public static ShipLogic m_ship;

    public static int m_currentSlotSpace;
    public static float m_currentTimePerShip;

    public static int m_currentOrePerShip;
    public static int m_currentDarkMatterPerShip;
    public static int m_currentPreniumPerShip;

    public static int m_currentMovementPerShip;
    public static int m_currentShieldsPerShip;
    public static int m_currentIntegrityPerShip;
    public static float m_currentStoragePerShip;
    public static int m_currentAttackPowerPerShip;

    public static float m_currentManeuverabilityPerShip;
    public static float m_currentPrecisionPerShip;
    public static float m_currentDurabilityPerShip;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public static void SetShip(ShipLogic ship)
    {
        m_ship = ship;
  
        // Slot space and attack power start at zero because only additions raise them.
        // Maneuverability, precision and durability come from the hull alone, and no addition
        // changes them.
        m_currentSlotSpace = 0;
        m_currentTimePerShip = ship.GetTime();

        m_currentOrePerShip = ship.GetOreCost();
        m_currentDarkMatterPerShip = ship.GetDarkMatterCost();
        m_currentPreniumPerShip = ship.GetPreniumCost();

        m_currentShieldsPerShip = ship.GetShields();
        m_currentIntegrityPerShip = ship.GetIntegrity();
        m_currentMovementPerShip = ship.GetMovement();
        m_currentStoragePerShip = ship.GetStorage();
        m_currentAttackPowerPerShip = 0;
        m_currentManeuverabilityPerShip = ship.GetManeuverability();
        m_currentPrecisionPerShip = ship.GetPrecision();
        m_currentDurabilityPerShip = ship.GetDurability();

        m_additions.Clear();
    }

    public static void AddAddition(AdditionLogic addition)
    {
        Debug.Log("Start");

        // An addition that would exceed the hull's slot space is dropped without notice. With 10
        // slots, 8 used and a 3-slot addition, 11 > 10, so nothing changes.
        if (m_currentSlotSpace + addition.GetSlotSpace() <= m_ship.GetSlotSpace())
        {
            m_additions.Add(addition);
            m_currentSlotSpace += addition.GetSlotSpace();

            m_currentTimePerShip += addition.GetTime();

            m_currentOrePerShip += addition.GetOreCost();
            m_currentDarkMatterPerShip += addition.GetDarkMatterCost();
            m_currentPreniumPerShip += addition.GetPreniumCost();

            // Compares exact runtime types, so a subclass of these three types gets only the
            // shared slot, time and cost changes.
            if (addition.GetType() == typeof(AttackAdditionLogic))
            {

                AttackAdditionLogic attackAddition = addition as AttackAdditionLogic;
                m_currentAttackPowerPerShip += attackAddition.GetWeaponDamage();

            }
            else if (addition.GetType() == typeof(DefenseAdditionLogic))
            {

                DefenseAdditionLogic defenseAddition = addition as DefenseAdditionLogic;

                m_currentShieldsPerShip += defenseAddition.GetShields();
                m_currentIntegrityPerShip += defenseAddition.GetIntegrity();

            }
            else if (addition.GetType() == typeof(PassiveAdditionLogic))
            {

                PassiveAdditionLogic passiveAddition = addition as PassiveAdditionLogic;

                m_currentMovementPerShip += passiveAddition.GetMovement();
                m_currentStoragePerShip += passiveAddition.GetStorage();

            }
        }
    }

    public static void RemoveAddition(AdditionLogic addition)
    {
        // List.Remove drops only the first equal element, but the totals below are subtracted
        // whether or not an element was found. The caller must therefore pass an addition that is
        // in the list.
        m_additions.Remove(addition);
        m_currentSlotSpace -= addition.GetSlotSpace();
        m_currentTimePerShip -= addition.GetTime();

        m_currentOrePerShip -= addition.GetOreCost();
        m_currentDarkMatterPerShip -= addition.GetDarkMatterCost();
        m_currentPreniumPerShip -= addition.GetPreniumCost();

        // Mirrors the type checks in AddAddition, so each fitted addition's type-specific
        // contribution is undone.
        if (addition.GetType() == typeof(AttackAdditionLogic))
        {

            AttackAdditionLogic attackAddition = addition as AttackAdditionLogic;
            m_currentAttackPowerPerShip -= attackAddition.GetWeaponDamage();
        }
        else if (addition.GetType() == typeof(DefenseAdditionLogic))
        {

            DefenseAdditionLogic defenseAddition = addition as DefenseAdditionLogic;

            m_currentShieldsPerShip -= defenseAddition.GetShields();
            m_currentIntegrityPerShip -= defenseAddition.GetIntegrity();

        }
        else if (addition.GetType() == typeof(PassiveAdditionLogic))
        {

            PassiveAdditionLogic passiveAddition = addition as PassiveAdditionLogic;

            m_currentMovementPerShip -= passiveAddition.GetMovement();
            m_currentStoragePerShip -= passiveAddition.GetStorage();
        }
    }

    public string GetName()
    {
        return m_ship.GetName();
    }

    public string GetShipKeyName()
    {
        return m_ship.GetShipKey();
    }

    public string GetSlotSpace()
    {
        // Shown as used/capacity, for example "8/10".
        return m_currentSlotSpace.ToString() + "/" + m_ship.GetSlotSpace().ToString();
    }

    public string GetTime()
    {
        return m_currentTimePerShip.ToString();
    }

    public string GetOreCost()
    {
        return m_currentOrePerShip.ToString();
    }

    public string GetDarkMatterCost()
    {
        return m_currentDarkMatterPerShip.ToString();
    }

    public string GetPreniumCost()
    {
        return m_currentPreniumPerShip.ToString();
    }

    public string GetShields()
    {
        return m_currentShieldsPerShip.ToString();
    }

    public string GetIntegrity()
    {
        return m_currentIntegrityPerShip.ToString();
    }

    public string GetMovement()
    {
        return m_currentMovementPerShip.ToString();
    }

    public string GetStorage()
    {
        return m_currentStoragePerShip.ToString();
    }

    public string GetAttackPower()
    {
        float damage = m_currentAttackPowerPerShip;
        // Uses the same ±20% band as AttackAdditionLogic.GetAttackPower, applied to the summed
        // weapon damage. A total of 120 gives a range of 24 and "[96, 144]".
        int range = (int)(0.2 * damage);

        string min = (damage - range).ToString();
        string max = (damage + range).ToString();

        return "[" + min + ", " + max + "]";
    }

    public string GetManeuverability()
    {
        return m_currentManeuverabilityPerShip.ToString();
    }

    public string GetPrecision()
    {
        return m_currentPrecisionPerShip.ToString();
    }

    public string GetDurability()
    {
        return m_currentDurabilityPerShip.ToString();
    }

    public Dictionary<int, int> GetShipDesignerDictionary()
    {


        Dictionary<int, int> shipDesignDictionary = new Dictionary<int, int>();

        // Hull and addition ids share one key space. The hull always counts 1, and an addition
        // whose id matched the hull's id would add to that entry. Hull 5 with additions 12, 12 and
        // 30 gives {5:1, 12:2, 30:1}.
        shipDesignDictionary.Add(m_ship.GetID(), 1);

        foreach (AdditionLogic addition in m_additions)
        {
            if (shipDesignDictionary.ContainsKey(addition.GetID()))
            {
                shipDesignDictionary[addition.GetID()] += 1;

            }
            else
            {
                shipDesignDictionary.Add(addition.GetID(), 1);
            }
        }

        return shipDesignDictionary;
    }

}
