/*
 * Drives the per-slot combat overlay: shield and integrity bars that show what remains, and text
 * that shows damage. SetDefendingSlotInfo sets the damage images, the bars and the damage texts
 * for a defending slot, and SetDefendingSlotInfoInactive hides them again. While the overlay is
 * shown, the Decrement methods are called each frame to drain the bars over a wait time. The
 * attacking-side setters show the reflected damage of an attack instead.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class PortBattleFleetSlotStatsPanel : MonoBehaviour
{
    public TMP_Text m_shieldsDamageText;
    public TMP_Text m_integrityDamageText;
    public Image m_shieldsRemainingImage;
    public Image m_integrityRemainingImage;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void SetDefendingFleetShieldsRemainingImage(FleetToFleetAttackActionLogic.DefendingSlot ds)
    {
        m_shieldsRemainingImage.gameObject.SetActive(true);
        // Sets the bar to current over max. Unity clamps fillAmount to the range 0 to 1.
        m_shieldsRemainingImage.fillAmount = ds.GetDefendingSlotCurrentShields() / ds.GetDefendingSlotMaxShields();
    }

    public void SetDefendingFleetIntegrityRemainingImage(FleetToFleetAttackActionLogic.DefendingSlot ds)
    {
        m_integrityRemainingImage.gameObject.SetActive(true);
        m_integrityRemainingImage.fillAmount = ds.GetDefendingSlotCurrentIntegrity() / ds.GetDefendingSlotMaxIntegrity();
    }

    public void SetAttackingFleetShieldsDamageText(FleetToFleetAttackActionLogic attackAction)
    {
        SetAttackingFleetShieldsDamageImage(attackAction);
        m_shieldsDamageText.gameObject.SetActive(true);
        // The attacking fleet shows the damage reflected back from its attack, not the damage it
        // dealt.
        m_shieldsDamageText.text = attackAction.GetAttack().GetReflectedShieldsDamage();
    }

    public void SetAttackingFleetIntegrityDamageText(FleetToFleetAttackActionLogic attackAction)
    {
        SetAttackingFleetIntegrityDamageImage(attackAction);
        m_integrityDamageText.gameObject.SetActive(true);
        m_integrityDamageText.text = attackAction.GetAttack().GetReflectedIntegrityDamage();
    }

    public void SetDefendingFleetShieldsDamageText(FleetToFleetAttackActionLogic.DefendingSlot ds)
    {
        m_shieldsDamageText.gameObject.SetActive(true);
        // Drops everything after the first dot, so "12.75" shows as 12.
        m_shieldsDamageText.text = ds.GetDefendingSlotShieldsDamage().Split(".")[0];
    }

    public void SetDefendingFleetIntegrityDamageText(FleetToFleetAttackActionLogic.DefendingSlot ds)
    {
        m_integrityDamageText.gameObject.SetActive(true);
        m_integrityDamageText.text = ds.GetDefendingSlotIntegrityDamage().Split(".")[0];
    }

    public void SetDefendingSlotInfo(FleetToFleetAttackActionLogic.DefendingSlot defendingSlot)
    {
        SetDefendingSlotDamageImages(defendingSlot);
        SetDefendingFleetShieldsRemainingImage(defendingSlot);
        SetDefendingFleetIntegrityRemainingImage(defendingSlot);
        SetDefendingFleetShieldsDamageText(defendingSlot);
        SetDefendingFleetIntegrityDamageText(defendingSlot);
    }

    public void SetDefendingSlotInfoInactive()
    {
        DisableDamageTexts();
        m_shieldsRemainingImage.gameObject.SetActive(false);
        m_integrityRemainingImage.gameObject.SetActive(false);
        m_shieldsDamageText.gameObject.SetActive(false);
        m_integrityDamageText.gameObject.SetActive(false);
    }

    public void DecrementShieldsImageFillAmount(FleetToFleetAttackActionLogic.DefendingSlot ds, float healthWaitTime)
    {
        DecrementShieldsDamageImageFillAmount(ds, healthWaitTime);
        // Drains damage/max of the bar spread over healthWaitTime seconds, scaled by frame time.
        // With 50 damage, 200 max shields and a wait of 2 seconds, the bar loses 0.125 per second,
        // about 0.25 in total.
        float decrementPercentage = (float.Parse(ds.GetDefendingSlotShieldsDamage()) / ds.GetDefendingSlotMaxShields()) * Time.deltaTime / healthWaitTime;
        m_shieldsRemainingImage.fillAmount -= decrementPercentage;
    }

    public void DecrementIntegrityImageFillAmount(FleetToFleetAttackActionLogic.DefendingSlot ds, float healthWaitTime)
    {
        DecrementIntegrityDamageImageFillAmount(ds, healthWaitTime);
        // The integrity bar drains the same way as the shields bar, using integrity damage over
        // max integrity.
        float decrementPercentage = (float.Parse(ds.GetDefendingSlotIntegrityDamage()) / ds.GetDefendingSlotMaxIntegrity()) * Time.deltaTime / healthWaitTime;
        m_integrityRemainingImage.fillAmount -= decrementPercentage;
    }
}
