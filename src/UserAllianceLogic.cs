/*
 * Runs the user's own alliance screen, which has five tabs; CloseAllPanels followed by one click
 * handler leaves only the chosen tab active. OnEnable first builds the map from donation type to
 * input field, which the donation handlers need, then loads the about data and the member list and
 * opens the about tab. Each server call sends a request type plus the stored authentication token
 * and parses the JSON reply into dictionaries that fill texts or spawn row prefabs. Donation
 * inputs are clamped against the resource counts shown by the linked ResourcesLogic, and the
 * replies to donate and upgrade requests are handed back to it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

public class UserAllianceLogic : MonoBehaviour, ICommonFunctions
{
    /// <summary>
    /// Its texts supply the resource counts used to clamp donations, and it receives the replies to
    /// donate and upgrade requests.
    /// </summary>
    public ResourcesLogic m_resourcesLogic;

    //Panels
    public GameObject m_aboutPanel;
    public GameObject m_membersPanel;
    public GameObject m_recruitmentPanel;
    public GameObject m_infrastructurePanel;
    public GameObject m_managementPanel;

    //About texts
    public TMP_Text m_allianceNameText;
    public TMP_Text m_admiralNameText;
    public TMP_Text m_corporationText;
    public TMP_Text m_allianceLevelText;
    public TMP_Text m_allianceRankText;
    public TMP_Text m_allianceNumberOfMembersText;
    public TMP_Text m_messageOfTheDayText;
    public UnityEngine.UI.Image m_allianceImage;
    public TMP_InputField m_newMessageOfTheDayInputField;

    //Members texts
    public GameObject m_allianceUsersScrollView;
    public Transform m_allianceUsersScrollViewContentContainer;
    public AllianceMemberLogic m_allianceMemberPrefab;

    //Requests management
    public GameObject m_requestedMemberScrollView;
    public Transform m_requestedMemberScrollViewContentContainer;
    public RequestedMemberLogic m_requestedMemberPrefab;

    //Total Donations
    public TMP_Text m_orePreviouslyDonatedText;
    public TMP_Text m_darkMatterPreviouslyDonatedText;
    public TMP_Text m_preniumPreviouslyDonatedText;
    public TMP_Text m_cashPreviouslyDonatedText;

    //Donations
    public TMP_InputField m_oreDonationInputField;
    public TMP_InputField m_darkMatterDonationInputField;
    public TMP_InputField m_preniumDonationInputField;
    public TMP_InputField m_cashDonationInputField;
    /// <summary>
    /// Built in OnEnable; the donation handlers look fields up here, so they fail if called before
    /// it exists or with an index that has no entry.
    /// </summary>
    private Dictionary<AllianceDonationTypeEnum, TMP_InputField> m_donationTypeToInputFieldMap;

    /// <summary>
    /// The donation handlers cast their int index to this enum, so 0 is Ore, 1 DarkMatter, 2
    /// Prenium and 3 Cash; the same number is sent to the server as donation_type.
    /// </summary>
    public enum AllianceDonationTypeEnum : ushort
    {
        Ore,
        DarkMatter,
        Prenium,
        Cash
    }

    /// <summary>
    /// Resource units needed for one contribution point: 10000 of ore, dark matter or prenium, and
    /// 1 of cash. OnDonationChange treats each unit typed in a field as costing this much.
    /// </summary>
    public static Dictionary<AllianceDonationTypeEnum, int> s_donationTypeToContributionPointsMap = new Dictionary<AllianceDonationTypeEnum, int>()
    {
        { AllianceDonationTypeEnum.Ore, 10000 },
        { AllianceDonationTypeEnum.DarkMatter, 10000 },
        { AllianceDonationTypeEnum.Prenium, 10000 },
        { AllianceDonationTypeEnum.Cash, 1 }
    };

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
        // Rebuilt on every enable, before the fetches run, pairing each donation type with its
        // field.
        this.m_donationTypeToInputFieldMap = new Dictionary<AllianceDonationTypeEnum, TMP_InputField>()
        {
            { AllianceDonationTypeEnum.Ore, this.m_oreDonationInputField },
            { AllianceDonationTypeEnum.DarkMatter, this.m_darkMatterDonationInputField },
            { AllianceDonationTypeEnum.Prenium, this.m_preniumDonationInputField },
            { AllianceDonationTypeEnum.Cash, this.m_cashDonationInputField },
        };

        this.GetAllianceAboutInformation();
        this.GetAllianceMembersInformation();

        // Opening the about tab last makes it the visible tab each time the screen is enabled.
        this.OnAboutButtonClick();
    }

    void OnDisable()
    {
        
    }

    public void GetAllianceAboutInformation()
    {
        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        dataToSend.Add("type", "get/alliance_about_information");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);

        string response = NetworkingLogic.SendAndReceiveData(dataToSend);
        Debug.Log(response);
        // Every key read below must be present, or the indexer throws KeyNotFoundException and the
        // remaining texts keep their old values.
        Dictionary<string, object> allianceInformationDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);

        //Update text
        m_allianceImage.sprite = Resources.Load<Sprite>("AllianceImages/" + allianceInformationDictionary["alliance_image_index"]?.ToString());
        m_allianceNameText.text = (string)allianceInformationDictionary["alliance_name"];
        // Numbers are turned back into JSON text for display, so a level of 3 gives "Level: 3 /
        // 10"; the 10 is fixed in the string.
        m_allianceLevelText.text = "Level: " + JsonConvert.SerializeObject(allianceInformationDictionary["level"]) + " / 10";
        m_messageOfTheDayText.text = (string)allianceInformationDictionary["message_of_the_day"];
        // The admiral is a nested object, and only its user_name is shown.
        Dictionary<string, string> admiralInformation = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(allianceInformationDictionary["admiral"]));
        m_admiralNameText.text = admiralInformation["user_name"];
        // Shows current over maximum: 12 and 30 give "Members: 12 / 30".
        m_allianceNumberOfMembersText.text = "Members: " + JsonConvert.SerializeObject(allianceInformationDictionary["current_number_of_members"]) + " / " + JsonConvert.SerializeObject(allianceInformationDictionary["max_number_of_members"]);
    }

    public void GetAllianceMembersInformation()
    {
        // Existing rows are cleared first so each reload shows only the latest reply.
        ICommonFunctions.ClearChildren(m_allianceUsersScrollViewContentContainer);

        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        dataToSend.Add("type", "get/alliance_members_information");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);

        string response = NetworkingLogic.SendAndReceiveData(dataToSend);
        Dictionary<string, object> membersDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);
        // Keys are ignored here; each value becomes one member row built from its string fields.
        foreach(KeyValuePair<string, object> member in membersDictionary)
        {
            Dictionary<string, string> memberInformation = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(member.Value));
            Instantiate(m_allianceMemberPrefab, m_allianceUsersScrollViewContentContainer).InitAllianceMemberLogic(memberInformation);
        }
    }

    public void GetAllianceInformation()
    {
        // Fetches pending membership requests, not general alliance data; old request rows are
        // cleared first.
        ICommonFunctions.ClearChildren(m_requestedMemberScrollViewContentContainer);

        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        dataToSend.Add("type", "get/alliance_membership_requests");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);

        string response = NetworkingLogic.SendAndReceiveData(dataToSend);
        Dictionary<string, object> membersDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);
        foreach (KeyValuePair<string, object> member in membersDictionary)
        {
            Dictionary<string, string> memberInformation = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(member.Value));
            // The entry key is passed to the row, which keeps it as the requester's id.
            Instantiate(m_requestedMemberPrefab, m_requestedMemberScrollViewContentContainer).InitRequestedMemberLogic(member.Key, memberInformation);
        }
    }

    public void GetUserInfrastureInformation()
    {
        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        dataToSend.Add("type", "get/alliance_member_infrastucture_information");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);

        string response = NetworkingLogic.SendAndReceiveData(dataToSend);
        // The reply must be a flat object with ore, dark_matter, prenium and cash, and each value
        // is shown in the matching previously-donated text.
        Dictionary<string, string> donationsDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);

        m_orePreviouslyDonatedText.text = donationsDictionary["ore"];
        m_darkMatterPreviouslyDonatedText.text = donationsDictionary["dark_matter"];
        m_preniumPreviouslyDonatedText.text = donationsDictionary["prenium"];
        m_cashPreviouslyDonatedText.text = donationsDictionary["cash"];
    }

    /// <summary>
    /// Turns off all five tabs so each click handler below can switch on just its own.
    /// </summary>
    public void CloseAllPanels()
    {
        this.m_aboutPanel.SetActive(false);
        this.m_membersPanel.SetActive(false);
        this.m_recruitmentPanel.SetActive(false);
        this.m_infrastructurePanel.SetActive(false);
        m_managementPanel.SetActive(false);
    }

    public void OnAboutButtonClick()
    {
        CloseAllPanels();
        this.m_aboutPanel.SetActive(true);
    }

    public void OnMembersButtonClick()
    {
        CloseAllPanels();
        this.m_membersPanel.SetActive(true);
    }

    public void OnRecruitmentButtonClick()
    {
        CloseAllPanels();
        this.m_recruitmentPanel.SetActive(true);
    }

    public void OnInfrastructureButtonClick()
    {
        CloseAllPanels();
        this.m_infrastructurePanel.SetActive(true);
    }

    public void OnManagementButtonClick()
    {
        CloseAllPanels();
        m_managementPanel.SetActive(true);
    }

    //Tributes
    public void OnDonationChange(int donationTypeIndex)
    {
        // Any int casts to the enum, but only 0 to 3 have map entries and switch cases.
        AllianceDonationTypeEnum donationType = (AllianceDonationTypeEnum)donationTypeIndex;

        int result = 0;
        // When the text is not a whole number, TryParse leaves result at 0, the field is set to
        // "0", and clamping goes on with 0.
        if (!int.TryParse(this.m_donationTypeToInputFieldMap[donationType].text, out result))
        {
            this.m_donationTypeToInputFieldMap[donationType].text = result.ToString();
        }

        int resourcesInInventory = 0;
        // Inventory is read by parsing the counts shown in ResourcesLogic's texts, so those must
        // be plain integers or int.Parse throws.
        switch (donationType)
        {
            case AllianceDonationTypeEnum.Ore:
                resourcesInInventory = int.Parse(this.m_resourcesLogic.m_oreText.text);
                break;
            case AllianceDonationTypeEnum.DarkMatter:
                resourcesInInventory = int.Parse(this.m_resourcesLogic.m_darkMatterText.text);
                break;
            case AllianceDonationTypeEnum.Prenium:
                resourcesInInventory = int.Parse(this.m_resourcesLogic.m_preniumText.text);
                break;
            case AllianceDonationTypeEnum.Cash:
                resourcesInInventory = int.Parse(this.m_resourcesLogic.m_cashText.text);
                break;
        }

        // Negative input becomes 0. Otherwise the cost is units times rate, computed as a long so
        // that a large entry cannot overflow int before the check: 300000 ore units would cost
        // 3,000,000,000.
        if (result < 0)
        {
            result = 0;
        }
        //Cannot donate more resources than amount divided by required amount to get one point
        else if ((long)result * UserAllianceLogic.s_donationTypeToContributionPointsMap[donationType] > resourcesInInventory)
        {
            // Caps the value at the most whole units the inventory can pay for: 25000 ore at a
            // rate of 10000 gives 2, and the remainder is dropped.
            result = resourcesInInventory / UserAllianceLogic.s_donationTypeToContributionPointsMap[donationType];
        }

        // The field always ends with the clamped value, so typing 5 with 25000 ore shows 2.
        this.m_donationTypeToInputFieldMap[donationType].text = result.ToString();
    }

    public void OnDonateButtonClick(int donationTypeIndex)
    {
        AllianceDonationTypeEnum donationType = (AllianceDonationTypeEnum)donationTypeIndex;
        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        dataToSend.Add("type", "add/donate_to_alliance");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);
        // The numeric enum value, 0 to 3, is sent rather than its name.
        dataToSend.Add("donation_type", donationTypeIndex.ToString());
        // The amount is the field's current text, as OnDonationChange last left it.
        dataToSend.Add("donation_amount", this.m_donationTypeToInputFieldMap[donationType].text);

        string response = NetworkingLogic.SendAndReceiveData(dataToSend);
        // The reply is passed to the resource component rather than parsed here, and the field is
        // then reset to "0" for the next donation.
        this.m_resourcesLogic.UpdateResourcesNoTCPCall(response);

        this.m_donationTypeToInputFieldMap[donationType].text = "0";
    }

    public void OnUpgradeAllianceButtonClick()
    {
        Dictionary<string, string> dataToSend = new Dictionary<string, string>();
        dataToSend.Add("type", "add/upgrade_alliance");
        dataToSend.Add("token", NetworkingLogic.m_authenticationToken);
        
        // Only the token is sent, with no amount or type; the reply goes to the resource
        // component, as it does for donations.
        string response = NetworkingLogic.SendAndReceiveData(dataToSend);
        this.m_resourcesLogic.UpdateResourcesNoTCPCall(response);
    }
}
