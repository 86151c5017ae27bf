/*
 * Fills the naval academy scroll list with one entry per captain fetched from the server and
 * tracks which entry is selected. OnEnable rebuilds the list through GetCaptains, selects the
 * first new entry and hands it to the stats and enhancements panels through SetCaptain. Entries
 * call SetSelectedCaptain and SetCaptain themselves when clicked. The two panel toggles keep only
 * one of the panels visible.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class NavalAcademyLogic : MonoBehaviour, ICommonFunctions
{
    public CaptainStatsLogic m_captainStatsPanel;
    public CaptainEnhancementsLogic m_captainEnhancementsPanel;

    public NavalAcademyCaptainLogic m_captainPrefab;
    public Transform m_captainsScrollViewContentContainer;

    NavalAcademyCaptainLogic m_selectedCaptain;

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    private void OnEnable()
    {
        // ClearChildren destroys the old entries only at the end of the frame, so the new list
        // starts after them.
        int oldEntries = m_captainsScrollViewContentContainer.transform.childCount;
        GetCaptains();

        if (m_captainsScrollViewContentContainer.transform.childCount > oldEntries)
        {
            // Set selected captain
            SetSelectedCaptain(m_captainsScrollViewContentContainer.transform.GetChild(oldEntries).
                                GetComponent<NavalAcademyCaptainLogic>());
            SetCaptain();
        }
    }

    /// <summary>
    /// Waits on a synchronous request. The response is an object whose values are captain objects.
    /// Each value is serialized again so it can be read as a string-to-object dictionary and passed
    /// to a new entry under the container. The keys are only logged.
    /// </summary>
    public void GetCaptains()
    {
        ICommonFunctions.ClearChildren(m_captainsScrollViewContentContainer);

        Dictionary<string, string> jsonData = new Dictionary<string, string>();
        jsonData.Add("type", "get/captains");
        jsonData.Add("token", NetworkingLogic.m_authenticationToken);

        string response = NetworkingLogic.SendAndReceiveData(jsonData);

        Debug.Log(response);

        // A failed request returns "", which deserializes to null: then no captain is listed.
        Dictionary<string, object> jsonResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(response) ?? new Dictionary<string, object>();
        foreach (KeyValuePair<string, object> dataItem in jsonResponse)
        {
            Debug.Log(dataItem.Key);

            // Captain object
            Dictionary<string, object> jsonCaptainObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(
                                                            JsonConvert.SerializeObject(dataItem.Value));
            Instantiate(m_captainPrefab, m_captainsScrollViewContentContainer).InitNavalAcademyCaptainLogic(jsonCaptainObject, this);
        }
    }

    public Transform GetCaptainsScrollViewContentContainer()
    {
        return m_captainsScrollViewContentContainer;
    }

    public NavalAcademyCaptainLogic GetSelectedCaptain()
    {
        return m_selectedCaptain;
    }

    public void SetSelectedCaptain(NavalAcademyCaptainLogic captain)
    {
        m_selectedCaptain = captain;
    }

    public void SetCaptain()
    {
        // Unity's object test is false for both null and destroyed objects, so a selection whose
        // entry was destroyed is skipped too.
        if (!m_selectedCaptain)
        {
            return;
        }

        m_captainEnhancementsPanel.SetCaptain(m_selectedCaptain);
        m_captainStatsPanel.SetCaptain(m_selectedCaptain);
    }

    public void SetCaptainStatsActive()
    {
        // Hides one panel before showing the other, so exactly one of the two is active
        // afterwards.
        m_captainEnhancementsPanel.gameObject.SetActive(false);
        m_captainStatsPanel.gameObject.SetActive(true);
    }

    public void SetCaptainEnhancementsActive()
    {
        m_captainStatsPanel.gameObject.SetActive(false);
        m_captainEnhancementsPanel.gameObject.SetActive(true);
    }

    public CaptainEnhancementsLogic GetCaptainEnhancementsLogic()
    {
        return m_captainEnhancementsPanel;
    }
}
