/*
 * Runs the sign-up form. It checks the lengths of the username, email and password and sends them,
 * with the build version, as one 'user_sign_up' request through
 * NetworkingLogic.SendAndReceiveData. Any reply other than four known error strings becomes the
 * authentication token, and the 'ground-base' scene then loads behind a percentage display. Update
 * gives Tab a four-step cycle over the three fields and the sign-up button. The position is kept
 * in m_tabClick and can be set by OnInputFieldClick. No PlayerPrefs are read or written, so
 * nothing is remembered between launches.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class UserSignUpLogic : MonoBehaviour, IUserLoginInterface
{
    public NetworkAndGameInfoLogic m_networkAndGameInfoLogic;
    public GameObject m_signInPanel;
    public GameObject m_signUpPanel;
    public GameObject m_signUpImage;
    public GameObject m_networkAndGameInfoPanel;
    public GameObject m_signInPanelButton;
    public GameObject m_signUpPanelButton;
    public GameObject m_languageDropdown;
    public GameObject m_quitGameButton;
    public Button m_signUpButton;
    public TMP_InputField m_emailInputField;
    public TMP_InputField m_passwordInputField;
    public TMP_InputField m_usernameInputField;
    public string m_email;
    public string m_password;
    public string m_username;
    public TMP_Text m_emailHelpText;
    public TMP_Text m_passwordHelpText;
    public TMP_Text m_usernameHelpText;
    public GameObject m_emailHelpPanel;
    public GameObject m_passwordHelpPanel;
    public GameObject m_usernameHelpPanel;
    /// <summary>
    /// A GameObject rather than a text component, so each message is written through its TMP_Text
    /// component before it is shown.
    /// </summary>
    public GameObject m_errorMessageText;
    public GameObject m_loadingPercent;
    public GameObject m_loadingPercentText;

    /// <summary>
    /// -1 until the first Tab; remainders 0 to 3 select the username, email and password fields and
    /// then the sign-up button.
    /// </summary>
    private int m_tabClick = -1;
    public EventSystem m_system;

    void Start()
    {
        m_system = EventSystem.current;

        m_emailHelpText.text = "Email must contain '@' and be less than 254 characters.";
        m_passwordHelpText.text = "Password must be between 8 and 253 characters.";
        m_usernameHelpText.text = "Username must be between 4 and 23 characters.";
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // From -1 the first Tab selects the username field, and every fourth press after that
            // returns to it.
            m_tabClick += 1;
            if (m_tabClick % 4 == 0)
            {
                m_usernameInputField.OnPointerClick(new PointerEventData(m_system));
                m_system.SetSelectedGameObject(m_usernameInputField.gameObject, new BaseEventData(m_system));

                return;
            }
            else if (m_tabClick % 4 == 1)
            {
                m_emailInputField.OnPointerClick(new PointerEventData(m_system));
                m_system.SetSelectedGameObject(m_emailInputField.gameObject, new BaseEventData(m_system));

                return;
            }
            else if (m_tabClick % 4 == 2)
            {
                m_passwordInputField.OnPointerClick(new PointerEventData(m_system));
                m_system.SetSelectedGameObject(m_passwordInputField.gameObject, new BaseEventData(m_system));

                return;
            }
            else if (m_tabClick % 4 == 3)
            {
                m_system.SetSelectedGameObject(m_signUpButton.gameObject, new BaseEventData(m_system));

                return;
            }
        }
        else if (Input.GetKeyDown(KeyCode.Return))
        {
            // Return submits only when all three fields hold text, whichever control has focus;
            // the tab position plays no part.
            if ((m_usernameInputField.text.Length > 0) && (m_emailInputField.text.Length > 0) && (m_passwordInputField.text.Length > 0))
            {
                m_signUpButton.OnPointerClick(new PointerEventData(m_system));
            }
        }
    }

    /// <summary>
    /// Lets a click on a field set the tab position so the next Tab continues from that control.
    /// </summary>
    public void OnInputFieldClick(int inputFieldClicked)
    {
        m_tabClick = inputFieldClicked;
    }

    /// <summary>
    /// Resets the loading display whenever the component is enabled.
    /// </summary>
    void OnEnable()
    {
        m_loadingPercentText.GetComponent<Text>().text = "0%";
    }

    /// <summary>
    /// Clears all three fields and the cached strings whenever the component is disabled.
    /// </summary>
    void OnDisable()
    {
        ResetCredentials();
    }

    /// <summary>
    /// Hides the menu controls and the sign-in panel so sign-up stands alone. ShowButtons restores
    /// the controls but not the sign-in panel.
    /// </summary>
    public void HideButtons()
    {
        m_quitGameButton.SetActive(false);
        m_networkAndGameInfoPanel.SetActive(false);
        m_signUpPanelButton.SetActive(false);
        m_signInPanelButton.SetActive(false);
        m_languageDropdown.SetActive(false);

        m_signInPanel.SetActive(false);
    }

    public void ShowButtons()
    {
        m_quitGameButton.SetActive(true);
        m_networkAndGameInfoPanel.SetActive(true);
        m_signUpPanelButton.SetActive(true);
        m_signInPanelButton.SetActive(true);
        m_languageDropdown.SetActive(true);
    }

    /// <summary>
    /// Reads the panel state once so the panel and the menu end in opposite states: opening hides
    /// the menu, closing shows it.
    /// </summary>
    public void ToggleSignUpPanel()
    {
        bool isSignUpPanelBeingShown = m_signUpPanel.activeSelf;
        if (isSignUpPanelBeingShown)
        {
            ShowButtons();
        }
        else
        {
            HideButtons();
        }
        m_signUpPanel.SetActive(!isSignUpPanelBeingShown);
    }

    public void OnButtonEnter()
    {
        m_signUpImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Point_Red");
    }

    public void OnButtonLeave()
    {
        m_signUpImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Point_Blue");
    }

    public void ToggleEmailHelpText()
    {
        bool isEmailHelpBeingShown = m_emailHelpPanel.activeSelf;
        m_emailHelpPanel.SetActive(!isEmailHelpBeingShown);
    }

    public void TogglePasswordHelpText()
    {
        bool isPasswordHelpBeingShown = m_passwordHelpPanel.activeSelf;
        m_passwordHelpPanel.SetActive(!isPasswordHelpBeingShown);
    }

    public void ToggleUsernameHelpText()
    {
        bool isUsernameHelpBeingShown = m_usernameHelpPanel.activeSelf;
        m_usernameHelpPanel.SetActive(!isUsernameHelpBeingShown);
    }

    /// <summary>
    /// Caches the field text; SendUserSignUpData validates these cached strings.
    /// </summary>
    public void ChangeEmail()
    {
        m_email = m_emailInputField.GetComponent<TMP_InputField>().text;
    }

    public void ChangePassword()
    {
        m_password = m_passwordInputField.GetComponent<TMP_InputField>().text;
    }

    public void ChangeUsername()
    {
        m_username = m_usernameInputField.GetComponent<TMP_InputField>().text;
    }

    public void ResetCredentials()
    {
        m_username = "";
        m_usernameInputField.GetComponent<TMP_InputField>().text = "";

        m_email = "";
        m_emailInputField.GetComponent<TMP_InputField>().text = "";

        m_password = "";
        m_passwordInputField.GetComponent<TMP_InputField>().text = "";
    }

    /// <summary>
    /// Checks email, then password, then username, showing the first failing rule and clearing all
    /// three fields. Example: the username 'abc' (3 characters) fails, 'abcd' passes, and a
    /// 24-character name fails.
    /// </summary>
    public void SendUserSignUpData()
    {
        if (!m_email.Contains("@") || (m_email.Length >= 254))
        {
            m_errorMessageText.GetComponent<TMP_Text>().text = "Email must contain '@' and be less than 254 characters.";
            m_errorMessageText.SetActive(true);

            ResetCredentials();
            return;
        }
        if ((m_password.Length <= 7) || (m_password.Length >= 254))
        {
            m_errorMessageText.GetComponent<TMP_Text>().text = "Password must be between 8 and 253 characters.";
            m_errorMessageText.SetActive(true);

            ResetCredentials();
            return;
        }
        if ((m_username.Length <= 3) || (m_username.Length >= 24))
        {
            m_errorMessageText.GetComponent<TMP_Text>().text = "Username must be between 4 and 23 characters.";
            m_errorMessageText.SetActive(true);

            ResetCredentials();
            return;
        }

        Dictionary<string, string> sendInformation = new Dictionary<string, string>();
        sendInformation.Add("type", "user_sign_up");
        sendInformation.Add("email", m_email);
        sendInformation.Add("password", m_password);
        sendInformation.Add("username", m_username);
        sendInformation.Add("build_version", m_networkAndGameInfoLogic.GetBuildVersion());

        string receivedData = NetworkingLogic.SendAndReceiveData(sendInformation);
        // The server reports failures with these fixed strings; any other reply is taken as a
        // token.
        if (receivedData == "bad_sign_up")
        {
            m_errorMessageText.GetComponent<TMP_Text>().text = "Incorrect credentials. Try a new combo!";
            m_errorMessageText.SetActive(true);
        }
        else if (receivedData == "database_is_offline")
        {
            m_errorMessageText.GetComponent<TMP_Text>().text = "Database appears offline. Try again soon!";
            m_errorMessageText.SetActive(true);
        }
        else if (receivedData == "update_to_newest_build")
        {
            m_errorMessageText.GetComponent<TMP_Text>().text = "Update to newest build!";
            m_errorMessageText.gameObject.SetActive(true);
        }
        else if (receivedData == "too_many_users")
        {
            m_errorMessageText.GetComponent<TMP_Text>().text = "Too many users!";
            m_errorMessageText.gameObject.SetActive(true);
        }
        else
        {
            NetworkingLogic.m_authenticationToken = receivedData;

            // GetComponentsInChildren includes the panel itself, so it is switched off with its
            // children. It is then made transparent and switched on again as a blank backdrop for
            // the loading display.
            foreach (Transform child in m_signUpPanel.GetComponentsInChildren<Transform>())
            {
                child.gameObject.SetActive(false);
            }
            m_signUpPanel.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            m_signUpPanel.SetActive(true);

            m_loadingPercent.SetActive(true);
            StartCoroutine(LoadScene());
        }
    }

    /// <summary>
    /// Waits one frame so the cleared panel is drawn, then loads the scene in the background.
    /// Activation is held until Unity reports 0.9, where a held load stops. The shown percentage is
    /// truncated, so 0.456 reads '45%'.
    /// </summary>
    IEnumerator LoadScene()
    {
        yield return null;

        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("ground-base");
        asyncOperation.allowSceneActivation = false;
        Debug.Log("Pro :" + asyncOperation.progress);

        while (!asyncOperation.isDone)
        {
            m_loadingPercentText.GetComponent<Text>().text = "" + (int)(asyncOperation.progress * 100) + "%";
            if (asyncOperation.progress >= 0.9f)
            {
                asyncOperation.allowSceneActivation = true;
            }
            yield return null;
        }
    }
}
