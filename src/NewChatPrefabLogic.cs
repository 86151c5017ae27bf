/*
 * Shows one line of a chat message in the scroll view. A message's first line shows the sender's
 * name, coloured by permission level, and opens the user panel on click. Continuation lines hide
 * the name and the arrow. The two word-adding methods fill a line's text from the front of a
 * shared word list and remove each word they keep, so the caller can keep making lines until the
 * list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewChatPrefabLogic : MonoBehaviour
{
    private UserPanelPrefabLogic m_userPanelLogic;

    private String m_userId;
    private Color m_chatColor;

    public GameObject m_chatUserPanel;

    public Image m_chatArrowImage;

    public Text m_chatUserNameText, m_newChatText;

    void Start()
    {
     
    }

    void Update()
    {
    }

    /// <summary>
    /// Needs the keys user_id, user_name, permissions and chat_type; a missing key throws, and so
    /// do non-numeric permissions or chat_type.
    /// </summary>
    public NewChatPrefabLogic InitNewFirstChatPrefab(Dictionary<string, string> chatData, UserPanelPrefabLogic userPanelLogic)
    {
        m_userId = chatData["user_id"];

        m_chatUserNameText.text = chatData["user_name"] + ": ";
        m_chatUserNameText.color = GetUserNameColor(Int32.Parse(chatData["permissions"]));

        m_chatColor = ChatLogic.GetChatColor(Int32.Parse(chatData["chat_type"]));

        int userNameWidth = ((int)(m_chatUserNameText.preferredWidth));

        m_chatUserPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(userNameWidth, 40);
        // The name panel is as wide as the name, with its left edge at -180: a name 60 wide is
        // centred at -150.
        m_chatUserPanel.GetComponent<RectTransform>().localPosition = new Vector2(-180 + userNameWidth / 2, 0);
        m_chatUserNameText.GetComponent<RectTransform>().sizeDelta = new Vector2(userNameWidth, 40);

        m_newChatText.text = "";

        m_newChatText.color = m_chatColor;

        m_userPanelLogic = userPanelLogic;

        return this;
    }

    public NewChatPrefabLogic InitSubsequentChatPrefab(Dictionary<string, string> chatData)
    {
        // m_userPanelLogic stays null on these lines, so a click on them does nothing.
        m_chatArrowImage.gameObject.SetActive(false);
        m_chatUserNameText.gameObject.SetActive(false);

        m_chatColor = ChatLogic.GetChatColor(Int32.Parse(chatData["chat_type"]));

        m_newChatText.text = "";

        m_newChatText.color = m_chatColor;

        return this;
    }

    public void OnUserNamePanelClick()
    {
        // Continuation lines never set the user panel, so this guard keeps their clicks harmless.
        if(m_userPanelLogic == null)
        {
            return;
        }

        m_userPanelLogic.GetAndSetUserPanelInformation(m_userId);
        m_userPanelLogic.gameObject.SetActive(true);
    }

    public Color GetChatColor()
    {
        return m_chatColor;
    }

    /// <summary>
    /// The 410 limit includes previousLength, the name's width. A word that overflows is cut from
    /// the text but left in the list for the next line. If it was the only word, the text becomes
    /// empty and the word still stays in the list.
    /// </summary>
    public float AddWordsToChat(List<String> chatWords, int previousLength)
    {
        float chatWidth = 0;

        while (chatWords.Count > 0)
        {
            m_newChatText.text += chatWords[0] + " ";

            chatWidth = m_newChatText.preferredWidth;
            Debug.Log(chatWidth);
            if (previousLength + chatWidth > 410)
            {
                if (m_newChatText.text.Length - chatWords[0].Length - 1 > 0)
                {
                    // Remove cuts the word and its space: "hi there " with "there" becomes "hi ".
                    m_newChatText.text = m_newChatText.text.Remove(m_newChatText.text.Length - chatWords[0].Length - 1);
                }
                else
                {
                    m_newChatText.text = "";
                }

                chatWidth = m_newChatText.preferredWidth;

                return chatWidth;
            }

            chatWords.RemoveAt(0);
        }

        return chatWidth;
    }

    /// <summary>
    /// Same wrapping without a name offset. A single word wider than 410 is removed from the list
    /// and dropped, so each call uses up at least one word and the caller's loop always ends.
    /// </summary>
    public float AddWordsToOnlyChat(List<String> chatWords)
    {
        float chatWidth = 0;

        while (chatWords.Count > 0)
        {
            m_newChatText.text += chatWords[0] + " ";

            chatWidth = m_newChatText.preferredWidth;

            if (chatWidth > 410)
            {
                if (m_newChatText.text.Length - chatWords[0].Length - 1 > 0)
                {
                    m_newChatText.text = m_newChatText.text.Remove(m_newChatText.text.Length - chatWords[0].Length - 1);
                }
                else
                {
                    chatWords.RemoveAt(0);
                    m_newChatText.text = "";
                }

                chatWidth = m_newChatText.preferredWidth;

                return chatWidth;
            }

            chatWords.RemoveAt(0);
        }

        return chatWidth;
    }

    /// <summary>
    /// 1 green, 2 red, 3 magenta, 4 yellow, and any other level white.
    /// </summary>
    private Color GetUserNameColor(int permissions)
    {
        Color chatUserNameColor = new Color(1, 1, 1, 1);
        if (permissions == 1)
        {
            chatUserNameColor = new Color(0, 1, 0, 1);
        }
        else if (permissions == 2)
        {
            chatUserNameColor = new Color(1, 0, 0, 1);
        }
        else if (permissions == 3)
        {
            chatUserNameColor = new Color(1, 0, 1, 1);
        }
        else if (permissions == 4)
        {
            chatUserNameColor = new Color(1, 1, 0, 1);
        }

        return chatUserNameColor;
    }
}
