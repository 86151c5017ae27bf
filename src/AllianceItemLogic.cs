/*
 * Shows one alliance entry in a list. InitAllianceItemLogic copies the values from a string
 * dictionary, parses the two member counts and keeps the owning AlliancesLogic. It then fills the
 * rank, name and image widgets. The getters return the stored values, and a click passes this item
 * back to its owner.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AllianceItemLogic : MonoBehaviour
{
    private AlliancesLogic m_alliancesLogic;

    public TMP_Text m_allianceRankText;

    public TMP_Text m_allianceNameText;
    public Image m_allianceImage;

    private string m_allianceName;
    private string m_allianceRank;
    private string m_allianceLevel;
    private string m_allianceImageIndex;
    private int m_allianceCurrentNumberOfMembers;
    private int m_allianceMaxNumberOfMembers;
    private string m_allianceNumberOfMembers;

    /// <summary>
    /// Reads six keys. A missing key throws KeyNotFoundException, and a non-integer member count
    /// makes int.Parse throw FormatException after the string fields are already set. Returns this
    /// so the call can be chained onto instantiation.
    /// </summary>
    public AllianceItemLogic InitAllianceItemLogic(Dictionary<string, string> allianceDictionary, AlliancesLogic alliancesLogic)
    {
        m_allianceName = allianceDictionary["alliance_name"];
        m_allianceRank = allianceDictionary["rank"];
        m_allianceLevel = allianceDictionary["level"];
        m_allianceImageIndex = allianceDictionary["alliance_image_index"];
        
        m_allianceCurrentNumberOfMembers = int.Parse(allianceDictionary["current_number_of_members"]);
        m_allianceMaxNumberOfMembers = int.Parse(allianceDictionary["max_number_of_members"]);

        m_alliancesLogic = alliancesLogic;
        SetInformation();

        return this;
    }

    private void SetInformation()
    {
        m_allianceRankText.text = m_allianceRank;
        m_allianceNameText.text = m_allianceName;
        // Builds a Resources path from the index string, so index "3" loads "AllianceImages/3".
        // Resources.Load returns null when no sprite exists at that path, which leaves the Image
        // with no sprite.
        m_allianceImage.sprite = Resources.Load<Sprite>("AllianceImages/" + m_allianceImageIndex);

    }


    public string GetAllianceName()
    {
        return m_allianceName;
    }

    public string GetAllianceRank()
    {
        return m_allianceRank;
    }

    public string GetAllianceLevel()
    {
        return m_allianceLevel;
    }

    public string GetAllianceImageIndex()
    {
        return m_allianceImageIndex;
    }

    /// <summary>
    /// Built from the two parsed counts on each call, so 12 current and 30 maximum give "12/30".
    /// </summary>
    public string GetNumberOfMembers()
    {
        return m_allianceCurrentNumberOfMembers.ToString() + "/" + m_allianceMaxNumberOfMembers.ToString(); 
    }

    /// <summary>
    /// Works only after InitAllianceItemLogic has stored the owner it forwards to.
    /// </summary>
    public void OnAllianceClick()
    {
        m_alliancesLogic.OnAllianceClick(this);
    }
}
