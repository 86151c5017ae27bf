using UnityEngine;

/// <summary>
/// Show and hide toggles for the social panel and its inventory, alliance, market, naval academy
/// and shop views.
/// </summary>
public class SocialButtonLogic : MonoBehaviour
{
    public GameObject m_socialPanel;
    public GameObject m_inventoryCanvas;
    public GameObject m_allianceCanvas;
    public GameObject m_marketCanvas;
    public GameObject m_navalAcademyCanvas;
    public GameObject m_shopPanel;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Each method flips the active flag of one object, so two presses bring it back to where it
    /// started.
    /// </summary>
    public void ToggleSocialPanel()
    {
        bool isActive = m_socialPanel.activeSelf;
        m_socialPanel.SetActive(!isActive);
    }

    public void ToggleInventoryCanvas()
    {
        bool isActive = m_inventoryCanvas.activeSelf;
        m_inventoryCanvas.SetActive(!isActive);
    }

    public void ToggleAllianceCanvas()
    {
        bool isActive = m_allianceCanvas.activeSelf;
        m_allianceCanvas.SetActive(!isActive);
    }

    public void ToggleMarketCanvas()
    {
        bool isActive = m_marketCanvas.activeSelf;
        m_marketCanvas.SetActive(!isActive);
    }

    public void ToggleNavalAcademyCanvas()
    {
        bool isActive = m_navalAcademyCanvas.activeSelf;
        m_navalAcademyCanvas.SetActive(!isActive);
    }

    public void ToggleShopPanel()
    {
        bool isActive = m_shopPanel.activeSelf;
        m_shopPanel.SetActive(!isActive);
    }
}
