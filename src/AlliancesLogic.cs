/*
 * Drives the alliance browser screen. Each time the object is enabled it rebuilds the alliance
 * list from the server, asks the server for the user's alliance status, and shows the matching
 * navigation panel. The order matters: the dictionary must be recreated before GetAlliances fills
 * it, and GetAllianceStatus must run before SetNavigation reads its result. Clicking a list item
 * fills the stats panel and records the name that a join request later sends. The create panel
 * keeps an emblem counter that the arrow buttons step through, and the create request sends that
 * emblem.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AlliancesLogic : MonoBehaviour, ICommonFunctions
{
    [Header("Alliance Description")]
    public TMP_Text m_allianceNameStatsText;
    public TMP_Text m_allianceRankText;
    public TMP_Text m_allianceNumberOfMembersText;
    public UnityEngine.UI.Image m_allianceLevelImage;
    public UnityEngine.UI.Image m_allianceStatsImage;

    [Header("Alliance List")]
    public GameObject m_allianceSummaryPanel;
    public GameObject m_alliancesScrollView;
    public Transform m_alliancesScrollViewContentContainer;
    public AllianceItemLogic m_allianceSummaryPrefab;
    /// <summary>
    /// Maps each key of the server's alliance reply to the list item built for it; it is replaced
    /// on every enable, together with the cleared scroll view.
    /// </summary>
    public Dictionary<string, AllianceItemLogic> m_alliancesDictionary;

    //Navigation
    private int m_allianceStatus; //-1, not in an alliance
    public GameObject m_allianceNavigationPanel;
    public GameObject m_noAllianceNavigationPanel;

    //Create alliance
    public GameObject m_createAlliancePanel;
    /// <summary>
    /// Emblem counter for the create panel; the emblem shown and sent is always (index % 100) + 1,
    /// so files 1 to 100.
    /// </summary>
    private int m_newAllianceImageIndex;
    public UnityEngine.UI.Image m_newAllianceImage;
    public TMP_InputField m_newAllianceNameInputField;

    /// <summary>
    /// Name of the alliance last clicked in the list; it stays null until a click, and it is the
    /// value OnRequestAllianceClick sends as alliance_name.
    /// </summary>
    private string m_allianceSelected;

    //User alliance
    public GameObject m_userAlliancePanel;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnEnable()
    {
        // A fresh dictionary is needed because CreateAllianceItem uses Add, which throws on a key
        // already present, so keeping the old one would fail on the second enable.
        m_alliancesDictionary = new Dictionary<string, AllianceItemLogic>(); 
        GetAlliances();
        GetAllianceStatus();
        SetNavigation();

        m_userAlliancePanel.SetActive(false);
        m_allianceSummaryPanel.SetActive(true);

        // Back to the first emblem (file 1), and the preview shows it.
        m_newAllianceImageIndex = 0;
        m_newAllianceImage.sprite = Resources.Load<Sprite>("AllianceImages/1");
    }

    void OnDisable()
    {
        
    }

    //Generic
    public void OnAllianceClick(AllianceItemLogic alliance)
    {
        // Emblems load from AllianceImages by the item's image index, and level badges load from
        // UI by the level value, both as Resources paths.
        m_allianceStatsImage.sprite = Resources.Load<Sprite>("AllianceImages/" + alliance.GetAllianceImageIndex());
        m_allianceNameStatsText.text = alliance.GetAllianceName();
        m_allianceLevelImage.sprite = Resources.Load<Sprite>("UI/" + alliance.GetAllianceLevel());
        m_allianceRankText.text = alliance.GetAllianceRank();
        m_allianceNumberOfMembersText.text = alliance.GetNumberOfMembers();

        m_allianceSelected = alliance.GetAllianceName();
    }

    public void CreateAllianceItem(string allianceName, object allianceData)
    {
        // Round-trips the untyped JSON value through serialization to get a flat string-to-string
        // map the item can read.
        Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(allianceData));
        AllianceItemLogic item = Instantiate(m_allianceSummaryPrefab, m_alliancesScrollViewContentContainer).InitAllianceItemLogic(data, this);
        m_alliancesDictionary.Add(allianceName, item);
    }

    public void GetAlliances()
    {
        // Old rows are removed first so repeated calls don't stack duplicate items in the scroll
        // view.
        ICommonFunctions.ClearChildren(m_alliancesScrollViewContentContainer);

        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        dataToSend.Add("type", "get/alliance_stats_information");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);

        string response = NetworkingLogic.SendAndReceiveData(dataToSend);
        Debug.Log(response);
        // The reply is one JSON object with an entry per alliance; each key becomes that item's
        // dictionary key and each value its data.
        Dictionary<string, object> alliancesDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);
        foreach(KeyValuePair<string, object> alliance in alliancesDictionary)
        {
            CreateAllianceItem(alliance.Key, alliance.Value);
        }
    }

    public void GetAllianceStatus()
    {
        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        dataToSend.Add("type", "get/alliance_status");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);

        string response = NetworkingLogic.SendAndReceiveData(dataToSend);
        Debug.Log(response);
        // A reply that is not a plain integer makes int.Parse throw, which stops OnEnable before
        // SetNavigation runs.
        m_allianceStatus = int.Parse(response);
    }

    public void SetNavigation()
    {
        // Only -1 counts as no alliance; every other status value shows the member navigation.
        if(m_allianceStatus == -1)
        {
            m_allianceNavigationPanel.SetActive(false);
            m_noAllianceNavigationPanel.SetActive(true);
        }
        else
        {
            m_noAllianceNavigationPanel.SetActive(false);
            m_allianceNavigationPanel.SetActive(true);
        }
    }

    public void OnEnterAllianceClick()
    {
        // Swaps the alliance list for the user's own alliance panel; OnEnable switches back to the
        // list.
        m_allianceSummaryPanel.SetActive(false);
        m_userAlliancePanel.SetActive(true);
    }

    public void OnLeaveAllianceClick()
    {

    }

    //Create alliance
    public void OnCreateAllianceClick()
    {
        m_createAlliancePanel.SetActive(true);
    }

    public void IncreaseAllianceImageIndex()
    {
        m_newAllianceImageIndex++;
        // The counter only grows here, and the modulo keeps the file in range: index 99 shows file
        // 100, and index 100 shows file 1 again.
        m_newAllianceImage.sprite = Resources.Load<Sprite>("AllianceImages/" + ((m_newAllianceImageIndex % 100) + 1).ToString());
    }

    public void DecreaseAllianceImageIndex()
    {
        // Steps back within 0 to 99, so stepping back from the first emblem (file 1) shows the last
        // one (file 100).
        m_newAllianceImageIndex = (m_newAllianceImageIndex + 99) % 100;
        // This also works after IncreaseAllianceImageIndex has pushed the index past 99: index 100
        // shows file 1, and stepping back gives 199 % 100 = 99, which shows file 100.
        m_newAllianceImage.sprite = Resources.Load<Sprite>("AllianceImages/" + ((m_newAllianceImageIndex % 100) + 1).ToString());
    }

    public void OnSendAllianceCreation()
    {
        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        dataToSend.Add("type", "create_alliance");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);
        dataToSend.Add("alliance_name", m_newAllianceNameInputField.text);
        // Sends the same number the preview shows, so the server gets a file number from 1 to 100.
        dataToSend.Add("alliance_image_index", ((m_newAllianceImageIndex%100) + 1).ToString());

        NetworkingLogic.SendAndReceiveData(dataToSend);
        // The reply is not read; the panel closes whatever the server answered.
        m_createAlliancePanel.SetActive(false);
    }

    //Alliance request to join
    public void OnRequestAllianceClick()
    {
        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        dataToSend.Add("type", "add/request_to_join");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);
        dataToSend.Add("alliance_name", m_allianceSelected);

        NetworkingLogic.SendAndReceiveData(dataToSend);
    }
}
