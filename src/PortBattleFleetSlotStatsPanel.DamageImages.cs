/*
 * Shows damage numbers and drains the shield and integrity fill images on a fleet slot's stats
 * panel during a fleet attack. The defending-slot methods colour the numbers by fixed thresholds
 * and drain each bar a little per call, so a run of calls over the wait time removes the slot's
 * full share. The attacking-fleet methods show reflected damage on the attacking slot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class PortBattleFleetSlotStatsPanel : MonoBehaviour
{
    public GameObject m_shieldsDamageImage;
    public GameObject m_integrityDamageImage;

    public Color m_soonToDieColor;
    public Color m_deadColor;

    public void SetAttackingFleetShieldsDamageImage(FleetToFleetAttackActionLogic logic)
    {
        Debug.Log("Setting shields damage text attacking fleet");
        // Shows the reflected damage text exactly as stored and switches the icon to the shield
        // sprite.
        m_shieldsDamageText.text = logic.GetAttack().GetReflectedShieldsDamage();
        m_shieldsDamageText.enabled = true;
        m_shieldsDamageImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("PortBattle/fleet_shields");
        Debug.Log("Setting shields damage text attacking fleet");
    }

    public void SetAttackingFleetIntegrityDamageImage(FleetToFleetAttackActionLogic logic)
    {
        Debug.Log("Setting integrity damage text attacking fleet");
        m_integrityDamageText.text = logic.GetAttack().GetReflectedIntegrityDamage();
        m_integrityDamageText.enabled = true;
        m_integrityDamageImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("PortBattle/fleet_health");
        Debug.Log("Setting integrity damage text attacking fleet");
    }


    public void SetDefendingSlotDamageImages(FleetToFleetAttackActionLogic.DefendingSlot defendingSlot)
    {
        m_shieldsDamageText.text = defendingSlot.GetDefendingSlotShieldsDamage();

        // Shield damage of 20000 or more turns the number red. 20000 is also the full scale of the
        // shield bar drained below.
        m_shieldsDamageText.color = (float.Parse(defendingSlot.GetDefendingSlotShieldsDamage()) >= 20000) ? new Color(1, 0, 0, 1) : new Color(1, 1, 1, 1);

        m_shieldsDamageText.enabled = true;
        m_shieldsDamageImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("PortBattle/fleet_shields");

        m_integrityDamageText.text = defendingSlot.GetDefendingSlotIntegrityDamage();

        // The ratio is remaining ships over capacity: 2 of 10 gives 0.2, which is below 0.25, so
        // the integrity number turns red. A zero capacity gives infinity or NaN, and the number
        // stays white.
        var defendingSlotRemainingShipsPercentage = float.Parse(defendingSlot.GetDefendingSlotRemainingShips()) / float.Parse(defendingSlot.GetDefendingSlotMaxCapacity());
        m_integrityDamageText.color = (defendingSlotRemainingShipsPercentage < 0.25) ? new Color(1, 0, 0, 1) : new Color(1, 1, 1, 1);

        m_integrityDamageText.enabled =  true;
        m_integrityDamageImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("PortBattle/fleet_health");
    }

    public void DisableDamageTexts()
    {
        m_shieldsDamageText.enabled = false;
        m_integrityDamageText.enabled = false;
    }

    public void DecrementIntegrityDamageImageFillAmount(FleetToFleetAttackActionLogic.DefendingSlot defendingSlot, float waitTime)
    {
        if (float.Parse(defendingSlot.GetDefendingSlotIntegrityDamage()) > 0)
        {
            // Full integrity is per-ship health times capacity, and each call removes the damage's
            // share of it scaled by this frame's part of waitTime. For example, 500 damage with
            // health 100 and capacity 10 takes half the bar over waitTime seconds of calls.
            var amountToDecrement = ((float.Parse(defendingSlot.GetDefendingSlotIntegrityDamage())) / (float.Parse(defendingSlot.GetDefendingSlotMaxHealth()) * float.Parse(defendingSlot.GetDefendingSlotMaxCapacity()))) * (Time.deltaTime / waitTime);
            m_integrityDamageImage.GetComponent<Image>().fillAmount -= amountToDecrement;
        }
    }

    public void DecrementShieldsDamageImageFillAmount(FleetToFleetAttackActionLogic.DefendingSlot defendingSlot, float waitTime)
    {
        if (float.Parse(defendingSlot.GetDefendingSlotShieldsDamage()) > 0)
        {
            // Drains against a fixed full scale of 20000, so 5000 shield damage takes a quarter of
            // the bar over waitTime seconds of calls.
            var amountToDecrement = ((float.Parse(defendingSlot.GetDefendingSlotShieldsDamage())) / (20000)) * (Time.deltaTime / waitTime);
            m_shieldsDamageImage.GetComponent<Image>().fillAmount -= amountToDecrement;
        }
    }
}
