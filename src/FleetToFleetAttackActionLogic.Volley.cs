/*
 * Turns one slot's attack from a battle update into the data the grid reads while playing it. The
 * constructor parses the attacking and defending fleet JSON strings and keeps the defending fleet
 * id, alive flag, direction, engine and research text and the damage buff table. Only when the
 * attacking fleet has no moves left does it also build a SlotAttack from the slot data and a
 * DefendingSlot for each entry under defending_slots. SlotAttack carries the attacking slot, the
 * primary defending slot, dark matter figures, damage text and its own per-slot DefendingSlot map,
 * which is the map the grid animates. Most values are kept as serialized JSON text and parsed by
 * whoever reads them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class FleetToFleetAttackActionLogic : ActionLogic
{
    /// <summary>
    /// Id of the fleet on the receiving end. The grid looks it up on the side opposite to the
    /// acting fleet's attacker flag.
    /// </summary>
    private string m_defendingFleetId;
    private SlotAttack m_attack;
    /// <summary>
    /// Fleet-level slot map keyed by the integer form of each defending_slots key. The grid reads
    /// the separate map held by SlotAttack instead.
    /// </summary>
    private Dictionary<int, DefendingSlot> m_defendingSlots = new Dictionary<int, DefendingSlot>();

    /// <summary>
    /// The server's verdict on whether the defending fleet survives this attack. When it is false,
    /// the grid hides that fleet once the attack has played.
    /// </summary>
    private bool m_defendingFleetAlive;

    // Buffs
    // Attacking engine information
    private string m_attackingEngineColor;
    /// <summary>
    /// These engine fields and the research fields below hold the serialized JSON text of their
    /// values. The info panel glues them into sprite paths and labels as they are.
    /// </summary>
    private string m_attackingEngineTier;
    private string m_attackingEngineStatistic;

    private string m_researchRagingFusion;
    private string m_researchTier;

    /// <summary>
    /// Replaced in the constructor by the parsed attack_damage_multiplier_buffs object. The info
    /// panel looks for the keys tier, focus and attacking_type and shows 0 for any that is absent.
    /// </summary>
    private Dictionary<string, float> m_attackDamageMultiplierBuffs = new Dictionary<string, float>();

    // Defender's engine information. Does not appear on the front-end at the moment
    private string m_defendingEngineColor;
    private string m_defendingEngineTier;
    private string m_defendingEngineStatistic;

    /// <summary>
    /// Used as a key into the grid's slot layout table, which has entries only for NW, SW, NE and
    /// SE. Any other value makes that lookup throw.
    /// </summary>
    private string m_defendingFleetDirection;

    public FleetToFleetAttackActionLogic(string attackingFleetString, bool attackingFleetStatus, object slotAttackObject, string defendingFleetString, string defendingFleetDirection, bool defendingFleetAlive)
    {
        // Both strings must be JSON objects. Every key read below must be present, or the
        // dictionary indexer throws KeyNotFoundException.
        var attackingFleetDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(attackingFleetString);
        var defendingFleetDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(defendingFleetString);

        string attackingFleetPositionString = JsonConvert.SerializeObject(attackingFleetDictionary["position"]);
        string attackingFleetMovesRemainingString = JsonConvert.SerializeObject(attackingFleetDictionary["moves_remaining"]);

        // The id is serialized and then deserialized as a string, which yields the plain text
        // without JSON quotes. The engine and research fields below skip the second step and keep
        // the serialized text, quotes included for string values.
        string fleetId = JsonConvert.SerializeObject(attackingFleetDictionary["id"]);
        m_fleetId = JsonConvert.DeserializeObject<string>(fleetId);

        string defendingFleetId = JsonConvert.SerializeObject(defendingFleetDictionary["id"]);
        m_defendingFleetId = JsonConvert.DeserializeObject<string>(defendingFleetId);

        m_isAttacker = attackingFleetStatus;
        m_defendingFleetAlive = defendingFleetAlive;

        // Int32.Parse reads the serialized number, so moves_remaining 0 gives true. A fraction, or
        // a number sent as a JSON string, fails to parse and throws.
        bool attackingFleetDoneMoving = Int32.Parse(attackingFleetMovesRemainingString) == 0;

        m_attackingEngineColor = JsonConvert.SerializeObject(attackingFleetDictionary["engine_color"]);
        m_attackingEngineTier = JsonConvert.SerializeObject(attackingFleetDictionary["engine_tier"]);
        m_attackingEngineStatistic = JsonConvert.SerializeObject(attackingFleetDictionary["engine_statistic"]);
        // The round trip through JSON turns the loosely typed object into a string-to-float table
        // that the info panel can index by key.
        m_attackDamageMultiplierBuffs = JsonConvert.DeserializeObject<Dictionary<string, float>>(JsonConvert.SerializeObject(attackingFleetDictionary["attack_damage_multiplier_buffs"]));

        m_researchRagingFusion = JsonConvert.SerializeObject(attackingFleetDictionary["research_raging_fusion"]);
        m_researchTier = JsonConvert.SerializeObject(attackingFleetDictionary["research_tier"]);

        m_defendingFleetDirection = defendingFleetDirection;

        // A fleet that still has moves gets no attack or slot data. In that case m_attack stays
        // null and m_defendingSlots stays empty.
        if (attackingFleetDoneMoving)
        {
            // Without a slot object, only the defending slots below are read.
            if (slotAttackObject != null)
            {
                // The slot value arrives as an already parsed object. It is serialized and read
                // back as a string-keyed dictionary, which is the form SlotAttack expects.
                var slotAttackDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(slotAttackObject));

                m_attack = new SlotAttack(slotAttackDictionary);
                SetAdditions(slotAttackObject);
            }

            var defendingSlots = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(defendingFleetDictionary["defending_slots"]));

            foreach (KeyValuePair<string, object> currentDefendingSlotPair in defendingSlots)
            {
                string currentDefendingSlotString= JsonConvert.SerializeObject(currentDefendingSlotPair.Value);
                var currentDefendingSlotDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(currentDefendingSlotString);

                var defendingSlot = new DefendingSlot(currentDefendingSlotDictionary);

                // Keys are slot indices written as text, so "3" becomes 3. A non-numeric key
                // throws FormatException, and two keys that parse to the same number make Add
                // throw.
                int defenseSlotIndex = Int32.Parse(currentDefendingSlotPair.Key);
                m_defendingSlots.Add(defenseSlotIndex, defendingSlot);
            }
        }

    }

    // Assumes the damage is a ratio
    public List<int> GetAttackMinMaxDamageContainer()
    {
        // Returns [low, high, sign] in whole percent. Values are measured from 0.5 with sign 1
        // when the minimum is above 0.5, otherwise from 1.5 with sign -1 when the maximum is below
        // 1.5. Both strings are parsed again on every use.
        string minimumDamageString = GetAttack().GetAttackingMinDamage();
        string maximumDamageString = GetAttack().GetAttackingMaxDamage();

        bool checkMinimumDamageString = float.Parse(minimumDamageString) > 0.5;
        bool checkMaximumDamageString = float.Parse(maximumDamageString) < 1.5;

        if (checkMinimumDamageString)
        {
            // Example: minimum 0.75 and maximum 1.25 give [(0.75 - 0.5) * 100, (1.25 - 0.5) * 100,
            // 1] = [25, 75, 1]. The int cast truncates, so a float just under a whole percent
            // loses one.
            return new List<int> { (int)((float.Parse(minimumDamageString) - 0.5) * 100), (int)((float.Parse(maximumDamageString) - 0.5) * 100), 1 };
        }
        else if (checkMaximumDamageString)
        {
            // Example: minimum 0.25 and maximum 1.25 give [(1.5 - 1.25) * 100, (1.5 - 0.25) * 100,
            // -1] = [25, 125, -1]. Here the first entry comes from the maximum and the second from
            // the minimum.
            return new List<int> { (int)((1.5 - float.Parse(maximumDamageString)) * 100), (int)((1.5 - float.Parse(minimumDamageString)) * 100), -1 };
        }
        else
        {
            // A minimum at or below 0.5 together with a maximum at or above 1.5, such as exactly
            // 0.5 and 1.5, gives [0, 0, 1]. The info panel shows that as "+ 0%".
            return new List<int> { 0, 0, 1 };
        }
    }

    // Getters
    public SlotAttack GetAttack()
    {
        // Null when the attacking fleet still had moves left, or when no slot object was passed to
        // the constructor.
        return m_attack;
    }

    public Dictionary<int, DefendingSlot> GetDefendingSlots()
    {
        return m_defendingSlots;
    }

    public string GetDefendingFleetId()
    {
        return m_defendingFleetId;
    }

    public bool GetDefendingFleetAlive()
    {
        return m_defendingFleetAlive;
    }

    public string GetAttackingEngineColor()
    {
        return m_attackingEngineColor;
    }

    public string GetAttackingEngineTeir()
    {
        return m_attackingEngineTier;
    }

    public string GetAttackingEngineStatistic()
    {
        return m_attackingEngineStatistic;
    }

    public string GetResearchRagingFusion()
    {
        return m_researchRagingFusion;
    }

    public string GetResearchTier()
    {
        return m_researchTier;
    }

    public Dictionary<string, float> GetAttackDamageMultiplierBuffs()
    {
        return m_attackDamageMultiplierBuffs;
    }

    public string GetDefendingFleetDirection()
    {
        return m_defendingFleetDirection;
    }

    public partial class SlotAttack
    {
        /// <summary>
        /// Slot on the attacking fleet that fires. The grid uses it as the index into its attacking
        /// slot panels, both for the fire point and for the reflected damage panel.
        /// </summary>
        private int m_attackSlotIndex;
        /// <summary>
        /// Defending slot that takes the direct hit. At impact it gets the shield effect picked by
        /// m_doubleDefenseKey plus the weapon's collision effect, while other slots with shield
        /// damage get only the basic shield.
        /// </summary>
        private int m_defendingSlotPrimaryIndex;

        /// <summary>
        /// Dark matter before the attack. The grid starts each dark matter bar at initial divided
        /// by max, so 300 of 400 starts a bar at 0.75.
        /// </summary>
        public float m_attackingSlotInitialDarkMatter;
        public float m_defendingSlotInitialDarkMatter;

        public float m_attackingSlotMaxDarkMatter;
        public float m_defendingSlotMaxDarkMatter;

        /// <summary>
        /// Amount drained during the animation. Each bar loses consumed divided by max in total
        /// over the grid's wait time.
        /// </summary>
        public float m_attackingSlotDarkMatterConsumed;
        public float m_defendingSlotDarkMatterConsumed;

        private string m_weaponType;
        private string m_shieldType;

        /// <summary>
        /// Key into the grid's projectile, shield collision and sound tables.
        /// </summary>
        public AttackAdditionLogic.WeaponType m_weaponParticleSystemType;

        private string m_shieldCarry;
        private string m_damageMultiplier;
        private string m_totalDamage;

        private string m_shieldsDamageTotal;
        private string m_integrityDamageTotal;

        private string m_attackingMinDamage;
        private string m_attackingMaxDamage;

        /// <summary>
        /// Serialized projection_ratio text, kept as it arrives.
        /// </summary>
        public string m_shieldProjectionRatio;

        // Text print out for damage dealt
        private string m_defendingSlotIndex;
        private string m_defendingSlotShieldsDamage;
        private string m_defendingSlotIntegrityDamage;
        private string m_defendingSlotRemainingShips;

        // these dictionary keys are indices, but used for lookup by other update info
        private Dictionary<int, DefendingSlot> m_defendingSlots = new Dictionary<int, DefendingSlot>();

        // Double attack
        public string m_doubleAttackKey;
        /// <summary>
        /// Serialized defending_double_attack text. The grid uses it as the key of its shield
        /// effect table, which holds only "0" and "1", so any other text makes that lookup throw.
        /// </summary>
        public string m_doubleDefenseKey;

        // Handling abundance
        private bool m_attackingAbility;
        /// <summary>
        /// Each ability flag is true only when its value is 1. A set flag makes the matching
        /// captain portrait fade out and back in during the attack.
        /// </summary>
        private bool m_defendingAbility;

        public SlotAttack(Dictionary<string, object> slotAttackDictionary)
        {
            // Kept as text because it is parsed twice: once to decide the attacker's consumed
            // value and once for m_attackSlotIndex.
            string rawAttackSlotIndexString = JsonConvert.SerializeObject(slotAttackDictionary["attacking_slot"]);
            string attackingShipDesignIdString = JsonConvert.SerializeObject(slotAttackDictionary["attacking_ship_design_id"]);
            string weaponTypeString = JsonConvert.SerializeObject(slotAttackDictionary["weapon_type"]);

            // The dark matter figures must be plain JSON numbers. Single.Parse reads the
            // serialized text, so a number sent as a JSON string would throw.
            m_attackingSlotInitialDarkMatter = Single.Parse(JsonConvert.SerializeObject(slotAttackDictionary["attacking_ship_dark_matter_remaining"]));
            m_defendingSlotInitialDarkMatter = Single.Parse(JsonConvert.SerializeObject(slotAttackDictionary["defending_ship_dark_matter_remaining"]));

            m_attackingSlotMaxDarkMatter = Single.Parse(JsonConvert.SerializeObject(slotAttackDictionary["attacking_ship_max_dark_matter"]));
            m_defendingSlotMaxDarkMatter = Single.Parse(JsonConvert.SerializeObject(slotAttackDictionary["defending_ship_max_dark_matter"]));

            // An attacking slot of -1 records 0 consumed, and ship_dark_matter_consumed is then
            // not read at all, so it may be absent in that case.
            m_attackingSlotDarkMatterConsumed = (Int32.Parse(rawAttackSlotIndexString) != -1) ? Single.Parse(JsonConvert.SerializeObject(slotAttackDictionary["ship_dark_matter_consumed"])) : 0;
            // A double attack ("1", as m_doubleAttackKey below holds it) halves the defender's
            // consumed value.
            m_defendingSlotDarkMatterConsumed = (JsonConvert.SerializeObject(slotAttackDictionary["attacking_double_attack"]) == "1") ? Single.Parse(JsonConvert.SerializeObject(slotAttackDictionary["defending_ship_dark_matter_consumed"])) / 2 : Single.Parse(JsonConvert.SerializeObject(slotAttackDictionary["defending_ship_dark_matter_consumed"]));

            m_attackSlotIndex = Int32.Parse(rawAttackSlotIndexString);

            // Damage totals and buff values stay as serialized text. The info panel parses
            // damage_multiplier with Int32.Parse, so that value must be a whole number.
            m_totalDamage = JsonConvert.SerializeObject(slotAttackDictionary["total_damage"]);

            m_shieldsDamageTotal = JsonConvert.SerializeObject(slotAttackDictionary["shields_damage_dealt"]);
            m_integrityDamageTotal = JsonConvert.SerializeObject(slotAttackDictionary["integrity_damage_dealt"]);

            m_shieldCarry = JsonConvert.SerializeObject(slotAttackDictionary["shield_carry"]);
            m_damageMultiplier = JsonConvert.SerializeObject(slotAttackDictionary["damage_multiplier"]);
            m_attackingMinDamage = JsonConvert.SerializeObject(slotAttackDictionary["attacking_fleet_minimum_damage"]);
            m_attackingMaxDamage = JsonConvert.SerializeObject(slotAttackDictionary["attacking_fleet_maximum_damage"]);

            // The grid parses both with float.Parse at the moment of impact. It shows each one on
            // the attacking slot's panel only when the value is above 0.
            m_reflectedShieldsDamage = JsonConvert.SerializeObject(slotAttackDictionary["reflected_shield_damage"]);
            m_reflectedIntegrityDamage = JsonConvert.SerializeObject(slotAttackDictionary["reflected_integrity_damage"]);

            // Only slots listed under defending_slots are looped over at impact, so this index
            // gets the primary effects only when it is one of those keys.
            m_defendingSlotPrimaryIndex = Int32.Parse(JsonConvert.SerializeObject(slotAttackDictionary["primary_defending_slot"]));

            m_shieldProjectionRatio = JsonConvert.SerializeObject(slotAttackDictionary["projection_ratio"]);

            // For example, "beam" is deserialized to beam and mapped to WeaponType.BEAM. A name
            // missing from the table, including one in a different letter case, throws
            // KeyNotFoundException.
            m_weaponType = JsonConvert.DeserializeObject<string>(weaponTypeString);
            m_weaponParticleSystemType = AttackAdditionLogic.m_stringConversionDictionary[m_weaponType];

            // Handling abundant actions
            m_attackingAbility = Int32.Parse(JsonConvert.SerializeObject(slotAttackDictionary["attacking_ability"])) == 1;
            // Any value other than 1, including 0 or 2, leaves the flag false.
            m_defendingAbility = Int32.Parse(JsonConvert.SerializeObject(slotAttackDictionary["defending_ability"])) == 1;

            // Double attack
            m_doubleAttackKey = JsonConvert.SerializeObject(slotAttackDictionary["attacking_double_attack"]);
            // Both keys keep their serialized text, so the JSON number 1 becomes "1" but the JSON
            // string "1" keeps its quotes. Only the number matches the grid's checks against "1".
            m_doubleDefenseKey = JsonConvert.SerializeObject(slotAttackDictionary["defending_double_attack"]);

            // Each slot entry becomes a DefendingSlot keyed by its integer index. This map drives
            // the grid's per-slot effects, stats panels and ship count updates.
            var defendingSlotsDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(slotAttackDictionary["defending_slots"]));
            foreach (KeyValuePair<string, object> defendingSlotPair in defendingSlotsDictionary)
            {
                string defendingSlotIndexString = defendingSlotPair.Key;

                string defendingSlotString = JsonConvert.SerializeObject(defendingSlotPair.Value);

                var defendingSlotDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(defendingSlotString);

                // Two keys that parse to the same number, such as "1" and "01", make Add throw
                // ArgumentException.
                m_defendingSlots.Add(Int32.Parse(defendingSlotIndexString), new DefendingSlot(defendingSlotDictionary));
            }
        }

        public int GetDefendingSlotPrimaryIndex()
        {
            return m_defendingSlotPrimaryIndex;
        }

        public int GetAttackSlotIndex()
        {
            return m_attackSlotIndex;
        }

        public Dictionary<int, DefendingSlot> GetDefendingSlots()
        {
            return m_defendingSlots;
        }

        public float GetAttackingSlotInitialDarkMatter()
        {
            return m_attackingSlotInitialDarkMatter;
        }

        public float GetDefendingSlotInitialDarkMatter()
        {
            return m_defendingSlotInitialDarkMatter;
        }

        public float GetAttackingSlotMaxDarkMatter()
        {
            return m_attackingSlotMaxDarkMatter;
        }

        public float GetDefendingSlotMaxDarkMatter()
        {
            return m_defendingSlotMaxDarkMatter;
        }

        public float GetAttackingSlotDarkMatterConsumed()
        {
            return m_attackingSlotDarkMatterConsumed;
        }

        public float GetDefendingSlotDarkMatterConsumed()
        {
            return m_defendingSlotDarkMatterConsumed;
        }

        public AttackAdditionLogic.WeaponType GetWeaponParticleSystemType()
        {
            return m_weaponParticleSystemType;
        }

        public string GetDoubleAttackKey()
        {
            return m_doubleAttackKey;
        }

        public string GetDoubleDefenseKey()
        {
            return m_doubleDefenseKey;
        }

        public string GetWeaponType()
        {
            return m_weaponType;
        }

        public string GetShieldType()
        {
            return m_shieldType;
        }

        public string GetShieldCarry()
        {
            return m_shieldCarry;
        }

        public string GetDamageMultiplier()
        {
            return m_damageMultiplier;
        }

        public string GetTotalDamage()
        {
            return m_totalDamage;
        }

        public string GetAttackingMinDamage()
        {
            return m_attackingMinDamage;
        }

        public string GetAttackingMaxDamage()
        {
            return m_attackingMaxDamage;
        }
    }

    public partial class DefendingSlot
    {
        // Text print out for damage dealt
        private string m_defendingSlotShieldsDamage;
        private string m_defendingSlotIntegrityDamage;
        private string m_defendingSlotRemainingShips;
        private string m_defendingSlotMaxCapacity;
        /// <summary>
        /// Health of one ship in the slot. The stats panel multiplies it by max capacity to get the
        /// slot's full integrity.
        /// </summary>
        private float m_defendingSlotMaxHealth;

        public DefendingSlot(Dictionary<string, object> defendingSlotDictionary)
        {
            // All four values stay as serialized text and are parsed as numbers by the grid and
            // the stats panel. remaining_ships must be a whole number, because the grid reads it
            // with Int32.Parse.
            m_defendingSlotIntegrityDamage = JsonConvert.SerializeObject(defendingSlotDictionary["integrity_damage"]);
            m_defendingSlotShieldsDamage = JsonConvert.SerializeObject(defendingSlotDictionary["shield_damage"]);
            m_defendingSlotRemainingShips = JsonConvert.SerializeObject(defendingSlotDictionary["remaining_ships"]);
            m_defendingSlotMaxCapacity = JsonConvert.SerializeObject(defendingSlotDictionary["max_capacity"]);

            var defendingSlotMaxHealthString = JsonConvert.SerializeObject(defendingSlotDictionary["integrity_health"]);
            // Parsed once here, then turned back into text by GetDefendingSlotMaxHealth for the
            // stats panel, which parses it again.
            m_defendingSlotMaxHealth = Single.Parse(defendingSlotMaxHealthString);
            SetShieldsAndIntegrity(defendingSlotDictionary);
        }

        public string GetDefendingSlotIntegrityDamage()
        {
            return m_defendingSlotIntegrityDamage;
        }

        public string GetDefendingSlotShieldsDamage()
        {
            return m_defendingSlotShieldsDamage;
        }

        public string GetDefendingSlotRemainingShips()
        {
            return m_defendingSlotRemainingShips;
        }

        public string GetDefendingSlotMaxCapacity()
        {
            return m_defendingSlotMaxCapacity;
        }

        public string GetDefendingSlotMaxHealth()
        {
            // float.ToString and the panel's float.Parse both use the current culture, so the
            // value reads back unchanged on the same machine.
            return m_defendingSlotMaxHealth.ToString();
        }
    }
}
