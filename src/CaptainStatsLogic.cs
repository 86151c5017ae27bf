/*
 * Shows the selected captain's stats and handles captain actions on the naval academy screen. The
 * two draw buttons send a draw request and pass the server's JSON to SetDrawnCaptain, which loads
 * sprites by captain id, ability type and tier, sets the name and opens the drawn-captain panel.
 * Reset and dismiss act on NavalAcademyLogic's selected captain and return early when none is
 * selected. Reset reinitializes the captain from the server's reply; a successful dismiss removes
 * the captain and selects the first one left. SetCaptain copies a captain's values into the text
 * fields and records it as selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using System;

public class CaptainStatsLogic : MonoBehaviour, ICommonFunctions {
    public NavalAcademyLogic m_navalAcademyLogic;

    public Image m_captainImage;

    public TMP_Text m_captainDisplayNameText;
    public TMP_Text m_rankText;
    public TMP_Text m_levelText;
    public TMP_Text m_veterancyText;
    public TMP_Text m_healthText;
    public TMP_Text m_accuracyStatText;
    public TMP_Text m_reflexStatText;
    public TMP_Text m_sleightOfHandStatText;
    public TMP_Text m_volatilityStatText;
    public TMP_Text m_willpowerStatText;
    public TMP_Text m_accuracyTotalText;
    public TMP_Text m_reflexTotalText;
    public TMP_Text m_sleightOfHandTotalText;
    public TMP_Text m_volatilityTotalText;
    public TMP_Text m_willpowerTotalText;

    public GameObject m_drawnCaptainPanel;
    public Image m_drawnCaptainImage;
    public Image m_drawnCaptainBorderImage;
    public Image m_drawnCaptainTierImage;
    public TMP_Text m_drawnCaptainDisplayNameText;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnEnable() {
       
    }

    public void SetDrawnCaptain(string totalData) {
        Debug.Log(totalData);
        Dictionary<string, object> drawnCaptain = JsonConvert.DeserializeObject<Dictionary<string, object>>(totalData);
        // A failed request returns "", which deserializes to null: then no captain is shown.
        if (drawnCaptain == null) {
            return;
        }
        // Sprites are loaded from Resources by path, e.g. "Captains/Drawn/" followed by the
        // captain id.
        m_drawnCaptainImage.sprite = Resources.Load<Sprite>("Captains/Drawn/" + drawnCaptain["captain_id"]);
        m_drawnCaptainBorderImage.sprite = Resources.Load<Sprite>("CaptainBorders/" + drawnCaptain["captain_ability_type"]);
        // The tier sprite name is the ability type directly followed by the tier, with no
        // separator.
        m_drawnCaptainTierImage.sprite = Resources.Load<Sprite>("CaptainBorders/" + drawnCaptain["captain_ability_type"] + drawnCaptain["captain_tier"]);
        // Width grows 25 per tier, e.g. tier 2 gives 75 + 25 * 2 = 125 wide by 50 high;
        // serializing the boxed value back to JSON text lets a numeric tier be parsed, so the tier
        // must be a JSON number, not a quoted string.
        m_drawnCaptainTierImage.rectTransform.sizeDelta = new Vector2(75 + 25 * Int32.Parse(JsonConvert.SerializeObject(drawnCaptain["captain_tier"])), 50);
        // The cast requires display_name to arrive as a JSON string.
        m_drawnCaptainDisplayNameText.text = (string) drawnCaptain["display_name"];
        m_drawnCaptainPanel.SetActive(true);
    }

    // Functionality for drawing ensigns
    public void OnDrawEnsignClick() {
        // The reply is the drawn captain's JSON, handled the same way as a random draw.
        Dictionary<string, string> drawnEnsignItem = new Dictionary<string, string>() { { "type", "draw_ensign_captain" }, { "token", NetworkingLogic.m_authenticationToken } };
        string drawnEnsignCaptain = NetworkingLogic.SendAndReceiveData(drawnEnsignItem);
        SetDrawnCaptain(drawnEnsignCaptain);
    }

    // Functionality for drawing random captains
    public void OnDrawRandomCaptainClick() {
        Dictionary<string, string> randomCaptainItem = new Dictionary<string, string>() { { "type", "draw_random_captain" }, { "token", NetworkingLogic.m_authenticationToken } };
        string drawnRandomCaptain = NetworkingLogic.SendAndReceiveData(randomCaptainItem);
        SetDrawnCaptain(drawnRandomCaptain);    
    }

    // Function to reset captain
    public void OnResetCaptainClick() {
        // Return if the selected captain is null
        if (!m_navalAcademyLogic.GetSelectedCaptain()) {
            return;
        }

        // The server resets the captain identified by its key and replies with the captain's
        // updated data.
        Dictionary<string, string> resetCaptainItem = new Dictionary<string, string>() {
                                                                                          { "type", "add/reset_captain" }
                                                                                        , { "token", NetworkingLogic.m_authenticationToken }
                                                                                        , { "captain_key", m_navalAcademyLogic.GetSelectedCaptain().GetCaptainKey() }
                                                                                      };

        Dictionary<string, object> responseDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(resetCaptainItem));

        // Re-initialize the selected captain to their updated backend status
        m_navalAcademyLogic.GetSelectedCaptain().InitNavalAcademyCaptainLogic(responseDictionary, m_navalAcademyLogic);

        // Set the captain images to what they need to update to
        m_navalAcademyLogic.SetCaptain();
    }

    // Function to dismiss captain
    public void DismissCaptainClick() {
        // Return if the selected captain is null
        if (!m_navalAcademyLogic.GetSelectedCaptain()) {
            return;
        }

        Dictionary<string, string> dismissedItem = new Dictionary<string, string>() {
                                                                                       { "type", "cancel/dismiss_captain" }
                                                                                     , { "token", NetworkingLogic.m_authenticationToken }
                                                                                     , { "captain_key", m_navalAcademyLogic.GetSelectedCaptain().GetCaptainKey() } 
                                                                                    };

        // Only a reply of exactly "1" counts as success; any other reply leaves the captain and
        // the list untouched.
        if (NetworkingLogic.SendAndReceiveData(dismissedItem) == "1") {
            // Destroy is deferred to the end of the frame, so the captain leaves the list first
            // and is not reselected.
            m_navalAcademyLogic.GetSelectedCaptain().transform.SetParent(null);
            Destroy(m_navalAcademyLogic.GetSelectedCaptain().gameObject);
            // A new captain is selected and shown only when at least one captain remains in the
            // list.
            if (m_navalAcademyLogic.GetCaptainsScrollViewContentContainer().transform.childCount > 0) {
                m_navalAcademyLogic.SetSelectedCaptain(m_navalAcademyLogic.GetCaptainsScrollViewContentContainer().transform.GetChild(0).GetComponent<NavalAcademyCaptainLogic>());
                m_navalAcademyLogic.SetCaptain();
            }
        }
    }

    // Set the captain in different ways
    public void SetCaptain(NavalAcademyCaptainLogic captain) {
        // Loads the full-size portrait by captain id; the remaining lines copy the captain's
        // preformatted strings into the text fields.
        m_captainImage.sprite = Resources.Load<Sprite>("Captains/Full/" + captain.GetCaptainId());
        m_captainDisplayNameText.text = captain.GetCaptainDisplayName();
        m_rankText.text = captain.GetRank();
        m_levelText.text = captain.GetLevel();
        m_veterancyText.text = captain.GetVeterancy();
        m_healthText.text = captain.GetHealth();
        m_accuracyStatText.text = captain.GetAccuracy();
        m_reflexStatText.text = captain.GetReflex();
        m_sleightOfHandStatText.text = captain.GetSleightOfHand();
        m_volatilityStatText.text = captain.GetVolatility();
        m_willpowerStatText.text = captain.GetWillpower();
        m_accuracyTotalText.text = captain.GetTotalAccuracy();
        m_reflexTotalText.text = captain.GetTotalReflex();
        m_sleightOfHandTotalText.text = captain.GetTotalSleightOfHand();
        m_volatilityTotalText.text = captain.GetTotalVolatility();
        m_willpowerTotalText.text = captain.GetTotalWillpower();
        // Recorded last, so the selection points at the captain whose values were just shown.
        m_navalAcademyLogic.SetSelectedCaptain(captain);
    }
}
