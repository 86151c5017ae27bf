/*
 * Row for one pending membership request. InitRequestedMemberLogic keeps the key as the user id,
 * copies name, level and rank into the texts, and returns itself so it can follow Instantiate
 * directly.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class RequestedMemberLogic : MonoBehaviour
{
    public UnityEngine.UI.Image m_userImage;
    public TMP_Text m_userNameText;
    public TMP_Text m_userLevelText;
    public TMP_Text m_userRankingText;

    private string m_userId;

    public RequestedMemberLogic InitRequestedMemberLogic(string key, Dictionary<string, string> requestedMemberDictionary)
    {
        m_userId = key;
        m_userNameText.text = requestedMemberDictionary["user_name"];
        m_userLevelText.text = requestedMemberDictionary["level"];
        m_userRankingText.text = requestedMemberDictionary["rank"];
        m_userImage.sprite = Resources.Load<Sprite>("");

        return this;
    }
}
