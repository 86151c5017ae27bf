/*
 * Drives a change-password form. Tab cycles focus through the three password fields and the
 * confirm button, using a counter taken modulo 4. Return presses the button once all three fields
 * hold text. Each field's change handler copies its text into a private string.
 * OnResetPasswordClick checks those copies, sends the old and new password with the stored token
 * through NetworkingLogic, and reports the outcome in the error text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Net.Sockets;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public class ResetPasswordLogic : MonoBehaviour
{
    public GameObject m_resetPasswordPanel;
    public TMP_InputField m_oldPasswordInputField;
    public TMP_InputField m_newPasswordInputField;
    public TMP_InputField m_confirmPasswordInputField;
    public Button m_confirmPasswordResetButton;
    public TMP_Text m_errorMessageText;
    public TMP_Text m_passwordHelpText;
    public GameObject m_passwordHelpPanel;
    public EventSystem m_system;

    private string m_oldPassword = "";
    private string m_newPassword = "";
    private string m_confirmPassword = "";
    /// <summary>
    /// Starts at -1, so the first Tab makes it 0 and focuses the old password field; a count of 4
    /// wraps back to 0.
    /// </summary>
    private int m_tabClick = -1;

    // Start is called before the first frame update
    void Start()
    {
        m_system = EventSystem.current;

        m_passwordHelpText.text = "Password must be between 8 and 253 characters.";
    }

    // Update is called once per frame
    void Update()
    {
        //This if block deals with the password if statements
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            m_tabClick++;

            if (m_tabClick % 4 == 0)
            {
                // The input fields get a synthetic pointer click as well as selection. The button
                // at step 3 is only selected, so tabbing onto it does not press it.
                m_oldPasswordInputField.OnPointerClick(new PointerEventData(m_system));
                m_system.SetSelectedGameObject(m_oldPasswordInputField.gameObject, new BaseEventData(m_system));
            }
            else if (m_tabClick % 4 == 1)
            {
                m_newPasswordInputField.OnPointerClick(new PointerEventData(m_system));
                m_system.SetSelectedGameObject(m_newPasswordInputField.gameObject, new BaseEventData(m_system));
            }
            else if (m_tabClick % 4 == 2)
            {
                m_confirmPasswordInputField.OnPointerClick(new PointerEventData(m_system));
                m_system.SetSelectedGameObject(m_confirmPasswordInputField.gameObject, new BaseEventData(m_system));
            }
            else if (m_tabClick % 4 == 3)
            {
                m_system.SetSelectedGameObject(m_confirmPasswordResetButton.gameObject, new BaseEventData(m_system));
            }
        }
        else if (Input.GetKeyDown(KeyCode.Return))
        {
            // Checks the fields' live text rather than the copied strings.
            if (m_oldPasswordInputField.text.Length > 0 && m_newPasswordInputField.text.Length > 0 && m_confirmPasswordInputField.text.Length > 0)
            {
                m_confirmPasswordResetButton.GetComponent<Button>().OnPointerClick(new PointerEventData(m_system));
            }
        }                                
    }

    public void OnInputFieldClick(int inputFieldClicked)
    {
        // Lets Tab continue from a clicked field: if 1 is passed, the next Tab raises it to 2 and
        // focuses the confirm field.
        m_tabClick = inputFieldClicked;
    }

    public void OnCloseClick()
    {
        m_resetPasswordPanel.SetActive(false);
    }

    public void OnOldPasswordChange()
    {
        m_oldPassword = m_oldPasswordInputField.GetComponent<TMP_InputField>().text;
    }

    public void OnNewPasswordChange()
    {
        m_newPassword = m_newPasswordInputField.GetComponent<TMP_InputField>().text;
    }

    public void OnConfirmPasswordChange()
    {
        m_confirmPassword = m_confirmPasswordInputField.GetComponent<TMP_InputField>().text;
    }

    public void TogglePasswordHelpText()
    {
        bool isPasswordHelpTextActive = m_passwordHelpPanel.activeSelf;
        m_passwordHelpPanel.SetActive(!isPasswordHelpTextActive);
    }

    public void ResetCredentials()
    {
        m_oldPassword = "";
        m_oldPasswordInputField.GetComponent<TMP_InputField>().text = "";

        m_newPassword = "";
        m_newPasswordInputField.GetComponent<TMP_InputField>().text = "";

        m_confirmPassword = "";
        m_confirmPasswordInputField.GetComponent<TMP_InputField>().text = "";
    }

    public void OnResetPasswordClick()
    {
        // Compares the copies, which hold whatever the last change callbacks stored.
        if (m_newPassword != m_confirmPassword)
        {
            m_errorMessageText.text = "Passwords do no not match!";
            m_errorMessageText.gameObject.SetActive(true);
            // Any failed check clears all three fields, the old password included, so the user has
            // to enter everything again.
            ResetCredentials();
            return;
        }

        else if (m_newPassword.Length <= 7 || m_newPassword.Length >= 128)
        {
            // Accepted lengths are 8 through 127; passwords of 7 and of 128 characters both land
            // here.
            m_errorMessageText.text = "Password must be between 8 and 253 characters.";
            m_errorMessageText.gameObject.SetActive(true);
            ResetCredentials();
            return;
        }
        
        Dictionary<string, string> queryDictionary = new Dictionary<string, string>();
        queryDictionary.Add("type", "reset_password");
        queryDictionary.Add("token", NetworkingLogic.m_authenticationToken);
        queryDictionary.Add("old_password", m_oldPassword);
        queryDictionary.Add("new_password", m_newPassword);

        string totalData = NetworkingLogic.SendAndReceiveData(queryDictionary);

        // A "-1" reply is read as a wrong old password. Any other reply counts as success, and the
        // fields stay filled.
        if (totalData == "-1")
        {
            m_errorMessageText.text = "Old password did not match!";
        }
        else
        {
            m_errorMessageText.text = "Password changed successfully. You will receive an email shortly.";
        }

        // The same text object carries both the error and the success messages.
        m_errorMessageText.gameObject.SetActive(true);
    }
}
