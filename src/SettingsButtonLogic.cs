using UnityEngine;

/// <summary>
/// Show and hide toggles for the settings panel and the reset password panel. Each call flips the
/// current state.
/// </summary>
public class SettingsButtonLogic : MonoBehaviour
{
    public GameObject m_settingsButton;
    public GameObject m_settingsPanel;
    public GameObject m_resetPasswordButton;
    public GameObject m_resetPasswordPanel;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ToggleSettingsPanel()
    {
        bool isActive = m_settingsPanel.activeSelf;
        m_settingsPanel.SetActive(!isActive);
    }

    public void ToggleResetPasswordPanel()
    {
        bool isActive = m_resetPasswordPanel.activeSelf;
        m_resetPasswordPanel.SetActive(!isActive);
    }
}
