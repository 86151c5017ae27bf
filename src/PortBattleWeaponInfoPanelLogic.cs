/*
 * One weapon addition slot. The hit rate panel shows while the pointer is over the slot and hides
 * when it leaves. SetInactive hides the image, count and hit rate panel together for an unused
 * slot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class PortBattleWeaponInfoPanelLogic : MonoBehaviour
{
    public Image m_weaponImage;
    public TMP_Text m_weaponCountText;
    public TMP_Text m_weaponHitRateText;
    public GameObject m_hitRatePanel;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnPanelPointerEnter()
    {
        m_hitRatePanel.SetActive(true);
    }

    public void OnPanelPointerLeave()
    {
        m_hitRatePanel.SetActive(false);
    }

    public void SetInactive()
    {
        m_weaponImage.gameObject.SetActive(false);
        m_weaponCountText.gameObject.SetActive(false);
        m_hitRatePanel.gameObject.SetActive(false);
    }
}
