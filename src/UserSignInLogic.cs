/*
 * Runs the sign-in form. It checks the typed email and password and sends them, with the build
 * version, through NetworkingLogic.SendAndReceiveData. Any reply other than three known error
 * strings is stored as the shared authentication token, and the 'ground-base' scene loads behind a
 * percentage display. With 'remember me' on, the password is AES-encrypted under a fresh random
 * key. The key and the first half of the ciphertext go to PlayerPrefs, the second half goes to the
 * server, and Start rebuilds the ciphertext from both on the next launch. Update adds Tab and
 * Return navigation over four controls, tracked in m_tabClick.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.EventSystems;


public class UserSignInLogic : MonoBehaviour, IUserLoginInterface
{
    public NetworkAndGameInfoLogic m_networkAndGameInfoLogic;
    public GameObject m_signInPanel;
    public GameObject m_signUpPanel;
    public GameObject m_resetPasswordPanel;
    public GameObject m_signInImage;
    public GameObject m_networkAndGameInfoPanel;
    public GameObject m_signInPanelButton;
    public GameObject m_signUpPanelButton;
    public GameObject m_languageDropdown;
    public GameObject m_quitGameButton;
    public Button m_signInButton;
    public Button m_resetPasswordPanelButton;
    public TMP_InputField m_emailInputField;
    public TMP_InputField m_passwordInputField;
    public string m_email;
    public string m_password;
    public TMP_Text m_emailHelpText;
    public TMP_Text m_passwordHelpText;
    public GameObject m_emailHelpPanel;
    public GameObject m_passwordHelpPanel;
    public Toggle m_rememberMeToggle;
    public TMP_Text m_errorMessageText;
    public GameObject m_loadingPercent;
    public GameObject m_loadingPercentText;

    /// <summary>
    /// Index of the control Tab last selected, -1 before any. Its remainder mod 4 picks the email
    /// field, password field, sign-in button or reset-password button.
    /// </summary>
    private int m_tabClick = -1;
    public EventSystem m_system;

    void Start()
    {
        m_system = EventSystem.current;

        m_emailHelpText.text = "Email must contain '@' and be less than 254 characters.";
        m_passwordHelpText.text = "Password must be between 8 and 253 characters.";

        // A remembered sign-in fills the form: the key and the first half are kept here, the
        // second half by the server.
        m_email = PlayerPrefs.GetString("email", "");
        // DecryptString needs the whole ciphertext, so the stored first half is joined with the
        // half the server returns for this email, in the order the halves were cut.
        if (m_email != "")
        {
            m_password = DecryptString(PlayerPrefs.GetString("guid", ""), PlayerPrefs.GetString("partial_hash", "") + GetRememberMeToken(m_email));
            m_emailInputField.text = m_email;
            m_passwordInputField.text = m_password;
            m_rememberMeToggle.isOn = true;
        }
    }

    /// <summary>
    /// Encrypts with AES under the UTF-8 bytes of the key, so the key must be 16, 24 or 32
    /// characters; the 32-character hex key from SendUserSignInData gives a 256-bit key. The IV is
    /// the same fixed one DecryptString uses, so the two agree. Example: an 8-character password
    /// pads to one 16-byte block, which Base64 turns into 24 characters.
    /// </summary>
    public string EncryptString(string key, string plainText)
    {
        byte[] iv = new byte[16];
        byte[] array;

        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = iv;

            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter streamWriter = new StreamWriter((Stream)cryptoStream))
                    {
                        streamWriter.Write(plainText);
                    }

                    // The array is taken only after the writer is disposed. Disposing flushes the
                    // CryptoStream and writes the final padded block, which an earlier read would
                    // miss.
                    array = memoryStream.ToArray();
                }
            }
        }

        return Convert.ToBase64String(array);
    }
   
    /// <summary>
    /// Reverses EncryptString with the same key rule and IV. Text that is not valid Base64 throws
    /// before any decryption.
    /// </summary>
    public string DecryptString(string key, string cipherText)
    {
        byte[] iv = new byte[16];
        byte[] buffer = Convert.FromBase64String(cipherText);

        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = iv;
            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            using (MemoryStream memoryStream = new MemoryStream(buffer))
            {
                using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader streamReader = new StreamReader((Stream)cryptoStream))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
        }
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Tab))
        {
            // Each Tab moves one step. From -1 the first press lands on 0, the email field, and
            // the fifth press returns there.
            m_tabClick += 1;
            if (m_tabClick % 4 == 0)
            {
                m_emailInputField.OnPointerClick(new PointerEventData(m_system));
                m_system.SetSelectedGameObject(m_emailInputField.gameObject, new BaseEventData(m_system));

                return;
            }
            else if (m_tabClick % 4 == 1)
            {
                m_passwordInputField.OnPointerClick(new PointerEventData(m_system));
                m_system.SetSelectedGameObject(m_passwordInputField.gameObject, new BaseEventData(m_system));

                return;
            }
            else if (m_tabClick % 4 == 2)
            {
                m_system.SetSelectedGameObject(m_signInButton.gameObject, new BaseEventData(m_system));

                return;
            }
            else if (m_tabClick % 4 == 3)
            {
                m_system.SetSelectedGameObject(m_resetPasswordPanelButton.gameObject, new BaseEventData(m_system));

                return;
            }
        }
        else if(Input.GetKeyDown(KeyCode.Return))
        {
            // Return signs in from either text field, or from the sign-in button once both fields
            // hold text, and opens the reset panel from the fourth control. Before any Tab
            // m_tabClick is -1, and -1 % 4 is -1 in C#, so Return does nothing.
            if ((m_tabClick % 4 == 0) || (m_tabClick % 4 == 1) || ((m_tabClick % 4 == 2) && (m_emailInputField.text.Length > 0) && (m_passwordInputField.text.Length > 0)))
            {
                m_signInButton.OnPointerClick(new PointerEventData(m_system));
            }
            else if(m_tabClick % 4 == 3)
            {
                m_resetPasswordPanelButton.OnPointerClick(new PointerEventData(m_system));
            }
        }
    }

    /// <summary>
    /// Lets a mouse click on a field set the tab position, so the next Tab continues from the
    /// clicked control.
    /// </summary>
    public void OnInputFieldClick(int inputFieldClicked)
    {
        m_tabClick = inputFieldClicked;
    }

    /// <summary>
    /// Resets the loading display each time the component is enabled, before any scene load starts.
    /// </summary>
    void OnEnable()
    {
        m_loadingPercentText.GetComponent<Text>().text = "0%";
    }

    /// <summary>
    /// Clears the fields and the cached strings whenever the component is disabled.
    /// </summary>
    void OnDisable()
    {
        ResetCredentials();   
    }

    /// <summary>
    /// Hides the menu controls and the sign-up panel so only sign-in remains. ShowButtons brings
    /// the controls back but leaves the sign-up panel closed.
    /// </summary>
    public void HideButtons()
    {
        m_quitGameButton.SetActive(false);
        m_networkAndGameInfoPanel.SetActive(false);
        m_signUpPanelButton.SetActive(false);
        m_signInPanelButton.SetActive(false);
        m_languageDropdown.SetActive(false);
        m_signUpPanel.SetActive(false);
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
    public void ToggleSignInPanel()
    {
        bool isSignInPanelBeingShown = m_signInPanel.activeSelf;
        if(isSignInPanelBeingShown)
        {
            ShowButtons();
        }
        else
        {
            HideButtons();
        }
        m_signInPanel.SetActive(!isSignInPanelBeingShown);
    }

    public void OnButtonEnter()
    {
        m_signInImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Point_Red");
    }

    public void OnButtonLeave()
    {
        m_signInImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Point_Blue");
    }

    public void OnResetPasswordClick()
    {
        m_signInPanel.SetActive(false);
        m_resetPasswordPanel.SetActive(true);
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

    public void ChangeEmail()
    {
        // Caches the field text; SendUserSignInData validates these strings, not the fields.
        m_email = m_emailInputField.GetComponent<TMP_InputField>().text;
    }

    public void ChangePassword()
    {
        m_password = m_passwordInputField.GetComponent<TMP_InputField>().text;
    }

    public void ResetCredentials()
    {
        m_email = "";
        m_emailInputField.GetComponent<TMP_InputField>().text = "";

        m_password = "";
        m_passwordInputField.GetComponent<TMP_InputField>().text = "";
    }

    /// <summary>
    /// Validates the cached email and password, showing the first failing rule and clearing both on
    /// failure; valid input sends one request and the reply is acted on. Example: a 7-character
    /// password is rejected and 8 to 253 characters pass. An email of 254 characters or more is
    /// rejected even when it contains '@'.
    /// </summary>
    public void SendUserSignInData()
    {
        if (!m_email.Contains("@") || (m_email.Length >= 254))
        {
            m_errorMessageText.text = "Email must contain '@' and be less than 254 characters.";
            m_errorMessageText.gameObject.SetActive(true);

            ResetCredentials();
            return;
        }
        if ((m_password.Length <= 7) || (m_password.Length >= 254))
        {
            m_errorMessageText.text = "Password must be between 8 and 253 characters.";
            m_errorMessageText.gameObject.SetActive(true);

            ResetCredentials();
            return;
        }

        string firstHalfOfPassword = "";
        string secondHalfOfPassowrd = "";
        string guid = "";
        if (m_rememberMeToggle.isOn)
        {
            // A new 16-byte random key for each sign-in, written as 32 hex characters. That text
            // is the AES key for EncryptString and is also the value stored under 'guid'.
            byte[] keyBytes = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(keyBytes);
            }
            guid = BitConverter.ToString(keyBytes).Replace("-", "");
            string encryptedPassword = EncryptString(guid, m_password);
            // Base64 length is a multiple of 4, so the halves are equal: 44 characters split 22
            // and 22. The first half stays on this machine and the second goes to the server as
            // remember_me_token. With remember-me off, both are empty strings.
            firstHalfOfPassword = encryptedPassword.Substring(0, encryptedPassword.Length / 2);
            secondHalfOfPassowrd = encryptedPassword.Substring(encryptedPassword.Length / 2);
        }

        Dictionary<string, string> sendInformation = new Dictionary<string, string>();
        sendInformation.Add("type", "user_sign_in");
        sendInformation.Add("email", m_email);
        sendInformation.Add("password", m_password);
        sendInformation.Add("remember_me_token", secondHalfOfPassowrd);
        sendInformation.Add("build_version", m_networkAndGameInfoLogic.GetBuildVersion());

        string receivedData = NetworkingLogic.SendAndReceiveData(sendInformation);
        if (receivedData == "bad_sign_in")
        {
            m_errorMessageText.text = "Incorrect email or password!";
            m_errorMessageText.gameObject.SetActive(true);
        }
        else if (receivedData == "database_is_offline")
        {
            m_errorMessageText.text = "Database appears offline. Try again soon!";
            m_errorMessageText.gameObject.SetActive(true);
        }
        else if (receivedData == "update_to_newest_build")
        {
            m_errorMessageText.text = "Update to newest build!";
            m_errorMessageText.gameObject.SetActive(true);
        }
        else
        {
            // Any other reply becomes the session token, shared through NetworkingLogic for later
            // requests such as pings.
            NetworkingLogic.m_authenticationToken = receivedData;

            // The three keys are saved or deleted together, so Start's check on 'email' always
            // matches the key and ciphertext half it decrypts with.
            if (m_rememberMeToggle.isOn)
            {
                PlayerPrefs.SetString("email", m_email);
                PlayerPrefs.SetString("partial_hash", firstHalfOfPassword);
                PlayerPrefs.SetString("guid", guid);
            }
            else if (!m_rememberMeToggle.isOn)
            {
                PlayerPrefs.DeleteKey("email");
                PlayerPrefs.DeleteKey("partial_hash");
                PlayerPrefs.DeleteKey("guid");
            }

            // GetComponentsInChildren also returns the panel's own Transform, so the panel is
            // switched off with its children. It is then made transparent and switched back on as
            // a blank backdrop during loading.
            foreach (Transform child in m_signInPanel.GetComponentsInChildren<Transform>())
            {
                child.gameObject.SetActive(false);
            }
            m_signInPanel.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            m_signInPanel.SetActive(true);

            m_loadingPercent.SetActive(true);
            StartCoroutine(LoadScene());
        }
    }

    /// <summary>
    /// Asks the server for the ciphertext half it kept for this email. The reply is returned as is,
    /// and is empty if both send attempts fail.
    /// </summary>
    public string GetRememberMeToken(string email)
    {
        Dictionary<string, string> sendInformation = new Dictionary<string, string>();
        sendInformation.Add("type", "get/remember_me_token");
        sendInformation.Add("email", email);

        return NetworkingLogic.SendAndReceiveData(sendInformation);
    }

    /// <summary>
    /// Waits one frame so the UI changes are drawn, then loads 'ground-base' in the background.
    /// While activation is held, Unity stops progress at 0.9; the loop then allows activation so
    /// isDone can become true. The percentage is truncated, so 0.9 shows '90%'.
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
