/*
 * Drives the forgot-password panel. It copies the email field into m_email, lets Tab move focus
 * and Return submit, and on submit checks the address and sends a "forgot_password" request
 * through NetworkingLogic.SendAndReceiveData. A request that goes through hides this panel and
 * shows the sign-in panel. A failed check shows the error text and clears the field instead.
 * m_tabClick is shared by Update and OnInputFieldClick, so a mouse click sets where the next Tab
 * press continues from.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;
using System.Net.Sockets;

public class ForgotPasswordLogic : MonoBehaviour, IUserLoginInterface
{
  private string m_email = "";
  public GameObject m_forgotPasswordPanel, m_signInPanel;
  public Button m_forgotPasswordButton;
  public TMP_InputField m_emailInputField;
  /// <summary>
  /// Starts at -1 so the first Tab press makes it 0 and focuses the email field; only remainders 0
  /// and 1 of the count mod 4 move focus.
  /// </summary>
  private int m_tabClick = -1;
  public TMP_Text m_errorMessageText, m_emailHelpText;
  public GameObject m_emailHelpPanel;

  public EventSystem m_system;
  // Start is called before the first frame update
  private void Start()
  {
    m_system = EventSystem.current;
    m_emailHelpText.text = "Email must contain \'@\' and be less than 254 characters.";
  }


  // Holds logic for the forgot password input field
  private void Update()
  {
    // If user presses tab button, select next applicable input field
    if (Input.GetKeyDown(KeyCode.Tab))
    {
      m_tabClick += 1;
      if (m_tabClick % 4 == 0)
      {
        m_emailInputField.OnPointerClick(new PointerEventData(m_system));
        m_system.SetSelectedGameObject(m_emailInputField.gameObject, new BaseEventData(m_system));
      }
      else if (m_tabClick % 4 == 1)
      {
        m_forgotPasswordButton.OnPointerClick(new PointerEventData(m_system));
        m_system.SetSelectedGameObject(m_forgotPasswordButton.gameObject, new BaseEventData(m_system));
      }
    }
    else if (Input.GetKeyDown(KeyCode.Return) && m_emailInputField.text.Length > 0)
    {
      // If user presses enter and an email was entered, send the request
      m_forgotPasswordButton.OnPointerClick(new PointerEventData(m_system));
    }
  }

  public void OnInputFieldClick(int inputFieldClicked)
  {
    // Keeps Tab order in step with mouse clicks: after the field with index 0 is clicked, the next
    // Tab gives 1 and selects the button.
    m_tabClick = inputFieldClicked;
  }

  public void OnCloseClick()
  {
    m_forgotPasswordPanel.SetActive(false);
    m_signInPanel.SetActive(true);
  }

  public void OnEmailChange()
  {
    m_email = m_emailInputField.GetComponent<TMP_InputField>().text;
  }

  public void ToggleEmailHelpText()
  {
    var activeState = m_emailHelpPanel.activeSelf;
    m_emailHelpPanel.SetActive(!activeState);
  }

  public void ResetCredentials()
  {
    m_email = "";
    // Both the cached value and the visible field are cleared, so the check in
    // OnForgotPasswordClick sees the same empty address the user sees.
    m_emailInputField.GetComponent<TMP_InputField>().text = "";
  }

  public void OnForgotPasswordClick()
  {
    // Reject if email does not match requirements
    if (!m_email.Contains("@") || m_email.Length >= 254)
    {
      // A 254-character address fails the length test, as does any address without '@'.
      m_errorMessageText.text = "Email must contain \'@\' and be less than 254 characters.";
      m_errorMessageText.gameObject.SetActive(true);
      ResetCredentials();
      return;
    }

    try
    {
      // Request a password reset for the entered email and return to sign in
      var forgotPasswordDictionary = new Dictionary<string, string>();
      forgotPasswordDictionary.Add("type", "forgot_password");
      forgotPasswordDictionary.Add("email", m_email);

      // If this call throws one of the two caught exceptions, the panel switch below is skipped
      // and the user stays here with only a log entry.
      NetworkingLogic.SendAndReceiveData(forgotPasswordDictionary);
      m_forgotPasswordPanel.SetActive(false);
      m_signInPanel.SetActive(true);
    }
    catch (ArgumentNullException e)
    {
      Debug.Log("ArgumentNullException: " + e);
    }
    catch (SocketException e)
    {
      Debug.Log("SocketException: " + e);
    }
  }
}
