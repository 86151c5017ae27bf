/*
 * Turns one fleet-to-fleet attack entry, passed as a loosely typed object, into typed values. The
 * outer constructor first builds a SlotAttack. That reads the attacking slot, the primary
 * defending slot, ability flags, ship counts, dark matter figures and one DefendingSlot per struck
 * slot. The constructor then fills the weapon and defense addition lists and stores the defending
 * fleet's id, direction and alive flag. Every read re-serializes a value with Newtonsoft and
 * parses that JSON text, so a missing or malformed field throws during construction; afterwards
 * the objects only hand values out through getters.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.UI;

public partial class FleetToFleetAttackActionLogic : ActionLogic
{
    public partial class SlotAttack
    {
        private int m_attackingSlot;
        private int m_defendingSlot; // primary slot only

        private int m_remainingShips;
        private string m_reflectedShieldsDamage;
        private string m_reflectedIntegrityDamage;

        private string m_doubleAttack;
        private string m_doubleDefense;

        public SlotAttack(object data)
        {
            // Round-tripping data through JSON lets it be indexed by key whatever object it is,
            // and a key absent from the entry makes the lookups below throw KeyNotFoundException.
            Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(data));

            // The integer fields must arrive as JSON numbers: 3 serializes to the text 3 and
            // parses, while the string "3" serializes with its quotes and int.Parse throws
            // FormatException.
            m_attackingSlot             = int.Parse(JsonConvert.SerializeObject(dict["as"]));
            m_defendingSlot             = int.Parse(JsonConvert.SerializeObject(dict["ds_pi"]));

            // Only exactly 1 sets a flag; 0, 2 or -1 all give false.
            m_attackingAbility          = int.Parse(JsonConvert.SerializeObject(dict["as_ab"])) == 1 ? true : false;
            m_defendingAbility          = int.Parse(JsonConvert.SerializeObject(dict["ds_ab"])) == 1 ? true : false;

            m_remainingShips            = int.Parse(JsonConvert.SerializeObject(dict["as_rs"]));
            // Damage values stay as raw JSON text: a number becomes its digits, a string keeps its
            // quotes and an array or object keeps its brackets.
            m_reflectedShieldsDamage    = JsonConvert.SerializeObject(dict["as_rsd"]);
            m_reflectedIntegrityDamage  = JsonConvert.SerializeObject(dict["as_rid"]);

            // defending slot is a bit more complicated since id and associated stats are given
            Dictionary<int, object> defendingSlotDictionary = JsonConvert.DeserializeObject<Dictionary<int, object>>(JsonConvert.SerializeObject(dict["ds"]));
            // The keys of "ds" must be integer text such as "0" or "2" for the Dictionary<int,
            // object> conversion above to succeed.
            m_defendingSlots = new Dictionary<int, DefendingSlot>();
            foreach ( KeyValuePair<int, object > kv in defendingSlotDictionary)
            {
                Dictionary<string, object> ds = 
                    JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(kv.Value));
                // Each slot is stored under the key it was read from and gets that key as its
                // index; nothing here ties the primary slot from "ds_pi" to these keys.
                m_defendingSlots[kv.Key] = new DefendingSlot(kv.Key, ds);
            }

            // The int passes through ushort before the enum cast, so in an unchecked context only
            // its low 16 bits survive: 2 stays 2, and 65538 also becomes 2.
            m_weaponParticleSystemType = (AttackAdditionLogic.WeaponType) (ushort) int.Parse(JsonConvert.SerializeObject(dict["as_wt"]));
            // Initial, max and consumed dark matter are read separately for each side and are not
            // compared here, so a consumed value above the initial one is kept as given.
            m_attackingSlotInitialDarkMatter = float.Parse(JsonConvert.SerializeObject(dict["as_idm"]));
            m_defendingSlotInitialDarkMatter = float.Parse(JsonConvert.SerializeObject(dict["ds_idm"]));
            m_attackingSlotMaxDarkMatter = float.Parse(JsonConvert.SerializeObject(dict["as_mdm"]));
            m_defendingSlotMaxDarkMatter = float.Parse(JsonConvert.SerializeObject(dict["ds_mdm"]));
            m_attackingSlotDarkMatterConsumed = float.Parse(JsonConvert.SerializeObject(dict["as_dmc"]));
            m_defendingSlotDarkMatterConsumed = float.Parse(JsonConvert.SerializeObject(dict["ds_dmc"]));

            m_doubleAttack = JsonConvert.SerializeObject(dict["da"]);
            m_doubleDefense = JsonConvert.SerializeObject(dict["dd"]);
        }

        public int GetAttackingSlot()
        {
            return m_attackingSlot;
        }
        public int GetPrimaryDefendingSlot()
        {
            return m_defendingSlot;
        }

        public string GetDoubleAttack()
            {
                return m_doubleAttack;
            }
        public string GetDoubleDefense()
        {
            return m_doubleDefense;
        }
        public bool GetAttackingAbility()
        {
            return m_attackingAbility;
        }
        public bool GetDefendingAbility()
        {
            return m_defendingAbility;
        }
        public int GetRemainingShips()
        {
            return m_remainingShips;
        }
        public string GetReflectedShieldsDamage()
        {
            return m_reflectedShieldsDamage;
        }
        public string GetReflectedIntegrityDamage()
        {
            return m_reflectedIntegrityDamage;
        }
    }    

    public partial class DefendingSlot
    {
        /// <summary>
        /// Index taken from the slot's key in "ds", not from a field inside its entry.
        /// </summary>
        private int m_defendingSlot;

        private float m_defendingSlotCurrentShields;
        private float m_defendingSlotCurrentIntegrity;
        private float m_defendingSlotMaxShields;
        private float m_defendingSlotMaxIntegrity;

        /// <summary>
        /// Shields and integrity are parsed to floats, while damage and remaining ships stay as
        /// JSON text; if any of the seven keys is missing, KeyNotFoundException is thrown.
        /// </summary>
        public DefendingSlot(int key, Dictionary<string, object> defendingSlotDictionary)
        {
            m_defendingSlot = key;
            SetShieldsAndIntegrity(defendingSlotDictionary);
            m_defendingSlotShieldsDamage = JsonConvert.SerializeObject(defendingSlotDictionary["ds_sd"]);
            m_defendingSlotIntegrityDamage = JsonConvert.SerializeObject(defendingSlotDictionary["ds_id"]);
            m_defendingSlotRemainingShips = JsonConvert.SerializeObject(defendingSlotDictionary["ds_rs"]);
        }

        /// <summary>
        /// The slot's shields and integrity before the hit and at their most, which the slot's bars
        /// show; both constructors read them from the slot's entry.
        /// </summary>
        private void SetShieldsAndIntegrity(Dictionary<string, object> defendingSlotDictionary)
        {
            m_defendingSlotCurrentShields = float.Parse(JsonConvert.SerializeObject(defendingSlotDictionary["ds_is"]));
            m_defendingSlotCurrentIntegrity = float.Parse(JsonConvert.SerializeObject(defendingSlotDictionary["ds_ii"]));
            m_defendingSlotMaxShields = float.Parse(JsonConvert.SerializeObject(defendingSlotDictionary["ds_ms"]));
            m_defendingSlotMaxIntegrity = float.Parse(JsonConvert.SerializeObject(defendingSlotDictionary["ds_mi"]));
        }

        public int GetDefendingSlotIndex()
        {
            return m_defendingSlot;
        }
        public float GetDefendingSlotCurrentShields()
        {
            return m_defendingSlotCurrentShields;
        }
        public float GetDefendingSlotCurrentIntegrity()
        {
            return m_defendingSlotCurrentIntegrity;
        }
        public float GetDefendingSlotMaxShields()
        {
            return m_defendingSlotMaxShields;
        }
        public float GetDefendingSlotMaxIntegrity()
        {
            return m_defendingSlotMaxIntegrity;
        }
    }  

    /// <summary>
    /// Filled once by SetAdditions in entry order and returned directly by the getters, so a caller
    /// that changes a returned list changes this action's list.
    /// </summary>
    private List<PortBattleWeaponAdditionLogic> m_attackAdditionTypes = new List<PortBattleWeaponAdditionLogic>();
    private List<PortBattleDefenseAdditionLogic> m_defenseAdditionTypes = new List<PortBattleDefenseAdditionLogic>();


    // The extra parameter only tells this constructor, which takes the ids as given and the slot's
    // short keys, apart from the one that reads the fleets' JSON; its value is not read.
    public FleetToFleetAttackActionLogic(string fleetId, bool isAttacker, object data, string id, string direction, bool defendingFleetAlive, bool baseFormat) : base(fleetId, isAttacker)
    {
        // SlotAttack parses first, so an entry missing a slot field throws before any weapon or
        // defense is read.
        m_attack = new SlotAttack(data);
        SetAdditions(data);

        m_defendingFleetId = id;
        m_defendingFleetDirection = direction;
        m_defendingFleetAlive = defendingFleetAlive;
    }

    /// <summary>
    /// Reads the attacking slot's weapons and the defending slot's defenses from the attack's
    /// entry, for either constructor. The "weapons" and "defenses" entries must be objects whose
    /// values are objects with string-convertible fields. The outer keys are ignored, and the lists
    /// keep the order in which the entries are enumerated.
    /// </summary>
    private void SetAdditions(object data)
    {
        Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(data));
        Dictionary<string, object> weaponDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(dict["weapons"]));
        foreach (KeyValuePair<string, object> kv in weaponDict)
        {
            // Reading into Dictionary<string, string> gives each field as plain text: a count of 4
            // becomes "4" and a string value loses its JSON quotes, unlike the SerializeObject
            // reads in SlotAttack.
            Dictionary<string, string> weapon = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(kv.Value));
            // Keys "weapon", "now" and "hp" become the weapon, the number of weapons and the hit
            // percentage, in that order.
            PortBattleWeaponAdditionLogic w = new PortBattleWeaponAdditionLogic(weapon["weapon"], weapon["now"], weapon["hp"]);
            m_attackAdditionTypes.Add(w);
        }

        Dictionary<string, object> defenseDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(dict["defenses"]));
        foreach (KeyValuePair<string, object> kv in defenseDict)
        {
            Dictionary<string, string> defense = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(kv.Value));
            // Keys "defense" and "nod" become the defense and its count.
            PortBattleDefenseAdditionLogic d = new PortBattleDefenseAdditionLogic(defense["defense"], defense["nod"]);
            m_defenseAdditionTypes.Add(d);
        }
    }

    public List<PortBattleWeaponAdditionLogic> GetAttackingAdditions()
    {
        return m_attackAdditionTypes;
    }

    public List<PortBattleDefenseAdditionLogic> GetDefendingAdditions()
    {
        return m_defenseAdditionTypes;
    }


}
