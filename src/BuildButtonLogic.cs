/*
 * Show-or-hide handlers for the build menu. Each public method flips one object's own active flag,
 * so a second call restores the first state.
 */
using UnityEngine;

public class BuildButtonLogic : MonoBehaviour
{
    public GameObject m_buildButton;
    public GameObject m_buildPanel;
    public GameObject m_buildBuildingsButton;
    public GameObject m_buildingsCanvas;
    public GameObject m_assemblyLineCanvas;
    public FabricationPanelLogic m_fabricationCenterPanel;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ToggleBuildPanel()
    {
        // Flipping activeSelf leaves the panel hidden while a parent object is inactive.
        bool isActive = m_buildPanel.activeSelf;
        m_buildPanel.SetActive(!isActive);
    }

    public void ToggleBuildingsCanvas()
    {
        bool isActive = m_buildingsCanvas.activeSelf;
        m_buildingsCanvas.SetActive(!isActive);
    }

    public void ToggleAssemblyLineCanvas()
    {
        bool isActive = m_assemblyLineCanvas.activeSelf;
        m_assemblyLineCanvas.SetActive(!isActive);
    }

    /// <summary>
    /// Toggles the GameObject that carries the fabrication panel component, not the component's
    /// enabled flag.
    /// </summary>
    public void ToggleFabricationCenterPanel()
    {
        bool isActive = m_fabricationCenterPanel.gameObject.activeSelf;
        m_fabricationCenterPanel.gameObject.SetActive(!isActive);
    }
}
