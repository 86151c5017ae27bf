/*
 * Shows who is fighting and what boosts the attack being played. The grid calls the two captain
 * setters when it prepares a fleet-to-fleet attack, SetAdditions on the attack's first frame, and
 * the Zero, Increment and Maximize alpha methods during the attack to fade each captain portrait
 * out and back in. SetAdditions fills each buff icon and label from the attack action and shows 0
 * where a value is absent.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class PortBattleInfoPanel : MonoBehaviour
{
    public GameObject m_attackingFleetCaptainImage;
    public GameObject m_attackingFleetMovementImage;
    public GameObject m_shieldCarryImage;
    public GameObject m_firstDoubleAttackImage;
    public GameObject m_secondDoubleAttackImage;
    public GameObject m_attackerTierDamageMultiplierImage;
    public GameObject m_attackerResearchDamageMultiplierImage;
    public GameObject m_attackerFocusDamageMultiplierImage;
    public GameObject m_minimumDamageImage;
    public GameObject m_maximumDamageImage;

    public TMP_Text m_attackingFleetCaptainText;
    public TMP_Text m_attackingFleetMovementText;
    public TMP_Text m_shieldCarryText;
    public TMP_Text m_firstDoubleAttackText;
    public TMP_Text m_secondDoubleAttackText;
    public TMP_Text m_attackerTierDamageMultiplierText;
    public TMP_Text m_attackerResearchDamageMultiplierText;
    public TMP_Text m_attackerFocusDamageMultiplierText;
    public TMP_Text m_minimumDamageText;
    public TMP_Text m_maximumDamageText;

    public GameObject m_defendingFleetCaptainImage;
    public TMP_Text m_defendingFleetCaptainText;

    // Attacking fleet Buffs

    public void SetAttackingFleetCaptain(PortBattleFleetLogic fleet)
    {
        SetAttackingCaptainInfo(fleet);
        InitAttackerImage(m_attackingFleetCaptainImage, fleet.GetFleetFocus());
        // The ability label is reset to "Ability: -" each time a captain is set.
        m_attackingFleetCaptainText.text = "Ability: -";
    }

    public void SetDefendingFleetCaptain(PortBattleFleetLogic fleet)
    {
        SetDefendingCaptainInfo(fleet);
        InitAttackerImage(m_defendingFleetCaptainImage, fleet.GetFleetFocus());
        m_defendingFleetCaptainText.text = "Ability: -";
    }

    /// <summary>
    /// Only the focus "defending" picks the defense portrait. "attacking", null and every other
    /// value pick the attack portrait.
    /// </summary>
    public void InitAttackerImage(GameObject captainImage, string focus)
    {
        // Straight attack
        if (focus == "attacking")
        {
            captainImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Captains/StraightAttack");
            return;
        }
        else if (focus == "defending")
        {
            captainImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Captains/StraightDefense");
            return;
        }
        else
        {
            captainImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Captains/StraightAttack");
        }
    }

    public void ZeroAttackingFleetCaptainImageAlpha()
    {
        ZeroAttackingCaptainPortraitAlpha();
        m_attackingFleetCaptainImage.GetComponent<Image>().color = new Color(1, 1, 1, 0);
    }

    public void IncrementAttackingFleetCaptainImageAlpha()
    {
        IncrementAttackingCaptainPortraitAlpha();
        var attackingFleetCaptainImageAlpha = m_attackingFleetCaptainImage.GetComponent<Image>().color.a;
        // Adds 0.02 per call and resets the colour to white with the new alpha. The grid's 49
        // calls from frame 1 to 49 give 0.98 before Maximize sets it to 1.
        m_attackingFleetCaptainImage.GetComponent<Image>().color = new Color(1, 1, 1, attackingFleetCaptainImageAlpha + 0.02f);
    }

    public void MaximizeAttackingFleetCaptainImageAlpha()
    {
        MaximizeAttackingCaptainPortraitAlpha();
        m_attackingFleetCaptainImage.GetComponent<Image>().color = new Color(1, 1, 1, 1);
    }

    public void ZeroDefendingFleetCaptainImageAlpha()
    {
        ZeroDefendingCaptainPortraitAlpha();
        m_defendingFleetCaptainImage.GetComponent<Image>().color = new Color(1, 1, 1, 0);
    }

    public void IncrementDefendingFleetCaptainImageAlpha()
    {
        IncrementDefendingCaptainPortraitAlpha();
        var defendingFleetCaptainImageAlpha = m_defendingFleetCaptainImage.GetComponent<Image>().color.a;
        // The defender gets 50 calls, frames 51 to 100, which brings it to 1.0 before Maximize
        // runs at the end of the attack.
        m_defendingFleetCaptainImage.GetComponent<Image>().color = new Color(1, 1, 1, defendingFleetCaptainImageAlpha + 0.02f);
    }

    public void MaximizeDefendingFleetCaptainImageAlpha()
    {
        MaximizeDefendingCaptainPortraitAlpha();
        m_defendingFleetCaptainImage.GetComponent<Image>().color = new Color(1, 1, 1, 1);
    }

    public void SetAdditions(FleetToFleetAttackActionLogic logic)
    {
        SetAdditionSlots(logic);
        // attacking engines
        var attackingEnginesColor = logic.GetAttackingEngineColor();
        var attackingEnginesTeir = logic.GetAttackingEngineTeir();
        var attackingEnginesStatistic = logic.GetAttackingEngineStatistic();

        // The sprite path joins the engine colour and tier text, as stored, under UI/Buffs/.
        m_attackingFleetMovementImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/" + attackingEnginesColor + attackingEnginesTeir);
        m_attackingFleetMovementText.text = "+ " + attackingEnginesStatistic + "%";

        // shield carry
        m_shieldCarryImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/shield_carry");
        // Shield carry is shown as its stored text, wrapped as "+ " and "%".
        m_shieldCarryText.text = "+ " + logic.GetAttack().GetShieldCarry() + "%";

        // double attack
        if (System.Int32.Parse(logic.GetAttack().GetDamageMultiplier()) > 100)
        {
            // A damage multiplier above 100, such as 150, shows "+ 150%" on both double attack
            // icons. The multiplier must be a whole number, or Int32.Parse throws.
            m_firstDoubleAttackImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/double_attack");
            m_secondDoubleAttackImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/double_attack");

            m_firstDoubleAttackText.text = "+ " + logic.GetAttack().GetDamageMultiplier() + "%";
            m_secondDoubleAttackText.text = "+ " + logic.GetAttack().GetDamageMultiplier() + "%";
        }
        else
        {
            // At 100 or below, both icons switch to the research sprites. The first text shows the
            // raw multiplier, and the second reads "+ 0%" because its own test above 100 fails for
            // these values.
            m_firstDoubleAttackImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/Research/1");
            m_secondDoubleAttackImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/Research/2");

            m_firstDoubleAttackText.text = logic.GetAttack().GetDamageMultiplier();
            m_secondDoubleAttackText.text = System.Int32.Parse(logic.GetAttack().GetDamageMultiplier()) > 100 ? "+ 100%" : "+ 0%";
        }

        // attacker tier
        var attackDamageMultiplierBuffs = logic.GetAttackDamageMultiplierBuffs();
        // Buff values are shown as floats, so a tier buff of 12.5 reads "+ 12.5%". A missing key
        // shows "+ 0%" with the same icon.
        if (attackDamageMultiplierBuffs.ContainsKey("tier"))
        {
            float attackerTierStatistic = attackDamageMultiplierBuffs["tier"];

            m_attackerTierDamageMultiplierImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/fleet_tier");
            m_attackerTierDamageMultiplierText.text = "+ " + attackerTierStatistic + "%";
        }
        else
        {
            m_attackerTierDamageMultiplierImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/fleet_tier");
            m_attackerTierDamageMultiplierText.text = "+ " + 0 + "%";
        }

        if (attackDamageMultiplierBuffs.ContainsKey("focus"))
        {
            float attackerFocusStatistic = attackDamageMultiplierBuffs["focus"];

            m_attackerFocusDamageMultiplierImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/fleet_focus");
            m_attackerFocusDamageMultiplierText.text = "+ " + attackerFocusStatistic + "%";
        }
        else
        {
            m_attackerFocusDamageMultiplierImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/fleet_focus");
            m_attackerFocusDamageMultiplierText.text = "+ " + 0 + "%";
        }

        if (attackDamageMultiplierBuffs.ContainsKey("attacking_type"))
        {
            // The research icon path joins the research fusion and tier text. Without an
            // attacking_type buff, the blank icon is used instead.
            float attackerResearchStatistic = attackDamageMultiplierBuffs["attacking_type"];
            var researchType = logic.GetResearchRagingFusion();
            var researchTier = logic.GetResearchTier();

            m_attackerResearchDamageMultiplierImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/Research/" + researchType + researchTier);
            m_attackerResearchDamageMultiplierText.text = "+ " + attackerResearchStatistic + "%";
        }
        else
        {
            m_attackerResearchDamageMultiplierImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/focus_blank");
            m_attackerResearchDamageMultiplierText.text = "+ " + 0 + "%";
        }

        // minumum damage
        var minMaxContainer = logic.GetAttackMinMaxDamageContainer();

        // Only the sign-1 form with a positive low value is shown. [25, 75, 1] reads "+ 25%" and
        // "+ 75%", while [25, 125, -1] and [0, 0, 1] both read "+ 0%".
        if (minMaxContainer[2] == 1 && minMaxContainer[0] > 0f)
        {
            m_minimumDamageImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/minimum");
            m_minimumDamageText.text = "+ " + minMaxContainer[0] + "%";

            m_maximumDamageImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/maximum");
            m_maximumDamageText.text = "+ " + minMaxContainer[1] + "%";
        }
        else
        {
            m_minimumDamageImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/minimum");
            m_minimumDamageText.text = "+ " + 0 + "%";

            m_maximumDamageImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Buffs/maximum");
            m_maximumDamageText.text = "+ " + 0 + "%";
        }
    }
}
