/*
 * Handles a quit confirmation. Hovering dims the close button's red channel to 0.7. Leaving, or
 * opening the panel, restores it to 1. Confirming calls Application.Quit and cancelling hides the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloseGameLogic : MonoBehaviour
{
    public GameObject m_windowsCloseButton;

    public GameObject m_windowsClosePanel;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnQuitGameClick()
    {
        // Application.Quit has no effect in the editor; it only closes a built player.
        Application.Quit();
    }

    /// <summary>
    /// Unity sends OnApplicationQuit before the application exits. Here it does nothing.
    /// </summary>
    public void OnApplicationQuit()
    {
    }

    public void OnOpenQuitGamePanel()
    {
        // Each colour change keeps the current green, blue and alpha and replaces only red, so any
        // tint set elsewhere survives hover changes.
        Color currentColor = m_windowsCloseButton.GetComponent<Image>().color;
        m_windowsCloseButton.GetComponent<Image>().color = new Color(1f, currentColor.g, currentColor.b, currentColor.a);
        m_windowsClosePanel.SetActive(true);
    }

    public void OnQuitGameCancel()
    {
        m_windowsClosePanel.SetActive(false);
    }

    public void OnQuitButtonEnter()
    {
        Color currentColor = m_windowsCloseButton.GetComponent<Image>().color;
        m_windowsCloseButton.GetComponent<Image>().color = new Color(0.7f, currentColor.g, currentColor.b, currentColor.a);
    }

    public void OnQuitButtonLeave()
    {
        Color currentColor = m_windowsCloseButton.GetComponent<Image>().color;
        m_windowsCloseButton.GetComponent<Image>().color = new Color(1f, currentColor.g, currentColor.b, currentColor.a);
    }
}
