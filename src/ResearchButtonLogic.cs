/*
 * Show-or-hide handlers for the research menu and its ship, equipment and knowledge upgrade
 * canvases. Each method negates the target's own active flag, so two calls cancel out.
 */
using UnityEngine;

public class ResearchButtonLogic : MonoBehaviour
{
    public GameObject m_researchButton;
    public GameObject m_researchPanel;
    public GameObject m_shipUpgradesCanvas;
    public GameObject m_equipmentUpgradeCanvas;
    public GameObject m_knowledgeUpgradesCanvas;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ToggleResearchPanel()
    {
        // Reads activeSelf, so a canvas under an inactive parent stays hidden even after its
        // toggle turns it on.
        bool isActive = m_researchPanel.activeSelf;
        m_researchPanel.SetActive(!isActive);
    }

    public void ToggleShipUpgradesCanvas()
    {
        bool isActive = m_shipUpgradesCanvas.activeSelf;
        m_shipUpgradesCanvas.SetActive(!isActive);
    }

    public void ToggleEquipmentUpgradesCanvas()
    {
        bool isActive = m_equipmentUpgradeCanvas.activeSelf;
        m_equipmentUpgradeCanvas.SetActive(!isActive);
    }

    public void ToggleKnowledgeUpgradesCanvas()
    {
        bool isActive = m_knowledgeUpgradesCanvas.activeSelf;
        m_knowledgeUpgradesCanvas.SetActive(!isActive);
    }
}
