/*
 * Fills the attached dropdown with two languages. On each change it sets the static s_language to
 * "english" for index 0 or "espanol" for any other index, and sets m_languageChange; nothing here
 * clears that flag, so other code polls it.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public class LanguageDropdownLogic : MonoBehaviour
{
  public static string s_language = "english";
  public static bool m_languageChange = false;
  public Dropdown m_languageDropdown;
  // Start is called before the first frame update
  private void Start()
  {
    m_languageDropdown = GetComponent<Dropdown>();
    m_languageDropdown.ClearOptions();
    m_languageDropdown.AddOptions(new List<string>()
    {
      "English",
      "Espanol",
    });
    m_languageDropdown.onValueChanged.AddListener((int num) =>
    {
      DropdownValueChanged(m_languageDropdown);
    });
  }

  // Update is called once per frame
  private void Update()
  {

  }

  private void DropdownValueChanged(Dropdown change)
  {
    s_language = change.value == 0 ? "english" : "espanol";
    Debug.Log(s_language);
    m_languageChange = true;
  }
}
