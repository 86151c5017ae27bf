/*
 * Show-or-hide handlers for the ships panel and the ship and fleet designer canvases. Each method
 * negates its target's own active flag, so two calls restore the original state.
 */
using UnityEngine;

public class ShipsButtonLogic : MonoBehaviour
{
    public GameObject m_shipsButton;
    public GameObject m_shipsPanel;
    public GameObject m_createDesignButton;
    public GameObject m_shipDesignerCanvas;
    public GameObject m_fleetDesignerCanvas;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ToggleShipsPanel()
    {
        bool isActive = m_shipsPanel.activeSelf;
        m_shipsPanel.SetActive(!isActive);
    }

    /// <summary>
    /// Each toggle works on the object's own flag rather than its visibility in the hierarchy.
    /// </summary>
    public void ToggleShipDesignerCanvas()
    {
        bool isActive = m_shipDesignerCanvas.activeSelf;
        m_shipDesignerCanvas.SetActive(!isActive);
    }

    public void ToggleFleetDesignerCanvas()
    {
        bool isActive = m_fleetDesignerCanvas.activeSelf;
        m_fleetDesignerCanvas.SetActive(!isActive);
    }
}
