/*
 * Selectable fleet card. InitPortOptionFleetLogic runs the base fleet init, then fills the captain
 * face, rank, level, ship icon and ship count. Clicks toggle a selection flag that is shown
 * through the alpha of the card's own Image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

// Uneditable portion for when we create a new ship
public class PortOptionFleetLogic : FleetLogic
{
    // Privates
    private bool m_isClicked;

    // Publics
    public Image m_fleetCaptainImage;

    public Image m_fleetShipTypeImage;
    
    public TMP_Text m_captainRankText;
    
    public TMP_Text m_captainLevelText;

    public TMP_Text m_fleetShipCountText;

    // Publics methods
    public PortOptionFleetLogic InitPortOptionFleetLogic(string key, Dictionary<string, object> value)
    {
        FleetLogicInit(key, value);
        // The captain id is the JSON text of the value, so a number 7 loads Captains/Face/7.
        m_fleetCaptainImage.sprite = Resources.Load<Sprite>("Captains/Face/" + m_captainId);
        m_captainRankText.text = m_captainRank;
        m_captainLevelText.text = m_captainLevel;

        // Ship type is likewise JSON text, e.g. 3 gives Ships/3/SE. The sprite is scaled to fit an
        // 80-unit square keeping its aspect, and a missing sprite leaves the image unchanged.
        Sprite sprite = Resources.Load<Sprite>("Ships/" + m_highestTierShipType + "/" + "SE");
        if (sprite != null)
        {
            if (sprite.rect.width > sprite.rect.height)
            {
                m_fleetShipTypeImage.GetComponent<RectTransform>().sizeDelta = new Vector2(80, sprite.rect.height * 80 / sprite.rect.width);      
            }
            else
            {
                m_fleetShipTypeImage.GetComponent<RectTransform>().sizeDelta = new Vector2(sprite.rect.width * 80 / sprite.rect.height, 80);    
            }
            m_fleetShipTypeImage.sprite = sprite;
        }
        m_fleetShipCountText.text = GetNumberOfShips().ToString();
        return this;
    }

    public void OnFleetPanelClick()
    {
        bool newIsClickedValue = !GetIsClicked();
        SetIsClicked(newIsClickedValue);
        // Selected cards are drawn at full alpha and unselected ones at half.
        if (newIsClickedValue)
        {
            GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
        }
    }

    public bool GetIsClicked()
    {
        return m_isClicked;
    }

    public void ResetIsClicked()
    {
        // Clears the selection and dims the card in one call, unlike SetIsClicked, which changes
        // only the flag.
        SetIsClicked(false);
        GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
    }

    public void SetIsClicked(bool isClicked)
    {
        m_isClicked = isClicked;
    }
}
