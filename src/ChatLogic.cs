/*
 * Sends typed messages to the server and turns incoming chat payloads into wrapped lines in a
 * scroll view. Payloads come in through AddAsyncUpdate into a queue guarded by a mutex. Update
 * then drains them one per frame through PerformAsyncUpdate. Initialize must run before any
 * payload is queued, because it creates the queue and selects chat type 0.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatLogic : MonoBehaviour
{
    /// <summary>
    /// Guards the queue and its ready flag between AddAsyncUpdate and PerformAsyncUpdate.
    /// </summary>
    private static Mutex m_socialsMutex = new Mutex();
    private Queue<Dictionary<string, System.Object>> m_asyncUpdatesQueue;
    private bool m_readyForAsyncUpdate;

    private bool m_isUpdated = false;

    public UserPanelPrefabLogic m_userPanelLogic;

    public TMP_InputField m_chatInputField;

    public Button m_globalChatButton, m_allianceChatButton;

    private String m_chat;
    /// <summary>
    /// Selects which button looks active and colours the input text; it is sent with each message
    /// as chat_type.
    /// </summary>
    private int m_chatType;

    public NewChatPrefabLogic m_chatPrefab;

    public GameObject m_chatScrollView, m_chatScrollbar;
    public Transform m_chatScrollViewContentContainer;

    public EventSystem m_system;

    public void Initialize()
    {
        m_socialsMutex = new Mutex();
        m_asyncUpdatesQueue = new Queue<Dictionary<string, object>>();
        m_readyForAsyncUpdate = false;
        m_chatType = 0;
        ChangeChatType(0);
    }

    void Update()
    {
        // After a send, a simulated click plus selection gives focus back to the input field, so
        // the next message can be typed at once.
        if(Input.GetKeyDown(KeyCode.Return))
        {
            SendChat();
            TMP_InputField chatInputField = m_chatInputField.GetComponent<TMP_InputField>();
            chatInputField.OnPointerClick(new PointerEventData(m_system));
            m_system.SetSelectedGameObject(chatInputField.gameObject, new BaseEventData(m_system));
        }

        // The scrollbar is reset to 0 in the frame after new lines are added, not inside
        // AddNewChat.
        if(m_isUpdated)
        {
            m_chatScrollbar.GetComponent<Scrollbar>().value = 0;
            m_isUpdated = false;
        }

        if(m_readyForAsyncUpdate)
        {
            PerformAsyncUpdate();
        }
    }

    public void AddAsyncUpdate(Dictionary<string, System.Object> updatesDictionary)
    {
        // If the wait returns false, the payload is dropped and never enqueued.
        if(!m_socialsMutex.WaitOne())
        {
            return;
        }

        m_asyncUpdatesQueue.Enqueue(updatesDictionary);
        m_readyForAsyncUpdate = true;

        m_socialsMutex.ReleaseMutex();
    }

    /// <summary>
    /// Handles one queued payload per call. The flag is set again while entries remain, so a
    /// backlog of three messages takes three frames.
    /// </summary>
    private void PerformAsyncUpdate()
    {
        if(!m_socialsMutex.WaitOne())
        {
            return;
        }

        try
        {
            m_readyForAsyncUpdate = false;

            // The queued payload's "chat" entry is round-tripped through JSON to turn the loosely
            // typed object into string pairs; a missing "chat" key throws here, and the mutex is
            // still released.
            Dictionary<String, String> chat = JsonConvert.DeserializeObject<Dictionary<String, String>>(JsonConvert.SerializeObject(m_asyncUpdatesQueue.Dequeue()["chat"]));
            AddNewChat(chat);
            m_readyForAsyncUpdate = m_asyncUpdatesQueue.Count > 0;
        }
        finally
        {
            m_socialsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Words are split on single spaces, so two spaces in a row give an empty word. The first line
    /// carries the sender's name plus as many words as fit. Each loop pass then builds a
    /// continuation line from the words still left in the shared list.
    /// </summary>
    private void AddNewChat(Dictionary<string, string> chatData)
    {
        NewChatPrefabLogic chatPrefab = Instantiate(m_chatPrefab).InitNewFirstChatPrefab(chatData, m_userPanelLogic);

        int userNameWidth = ((int)(chatPrefab.m_chatUserNameText.preferredWidth));
        List<string> chatWords = ((chatData["chat"].Split(" "))).ToList();

        float chatWidth = chatPrefab.AddWordsToChat(chatWords, userNameWidth);
        Debug.Log(chatWidth);
        chatPrefab.m_newChatText.GetComponent<RectTransform>().sizeDelta = new Vector2(chatWidth, 40);
        // The text's left edge follows the name: with a name 60 wide and text 200 wide, the centre
        // sits at -180 + 60 + 100 = -20.
        chatPrefab.m_newChatText.GetComponent<RectTransform>().localPosition = new Vector2(-180 + userNameWidth + chatWidth / 2, 0);
        chatPrefab.transform.SetParent(m_chatScrollViewContentContainer);
        chatPrefab.transform.localScale = Vector2.one;

        while(chatWords.Count > 0)
        {
            NewChatPrefabLogic nextLine = Instantiate(m_chatPrefab).InitSubsequentChatPrefab(chatData);

            chatWidth = nextLine.AddWordsToOnlyChat(chatWords);
            nextLine.m_newChatText.GetComponent<RectTransform>().sizeDelta = new Vector2(chatWidth, 40);
            nextLine.m_newChatText.GetComponent<RectTransform>().localPosition = new Vector2(-180 + chatWidth / 2, 0);
            nextLine.transform.SetParent(m_chatScrollViewContentContainer);
            nextLine.transform.localScale = Vector2.one;
        }

        m_isUpdated = true;
    }

    /// <summary>
    /// Type 1 is green, 4 is yellow, and any other type is white. Chat lines use this too.
    /// </summary>
    public static Color GetChatColor(int chatType)
    {
        Color chatColor = new Color(1, 1, 1, 1);
        if (chatType == 1)
        {
            chatColor = new Color(0, 1, 0, 1);
        }
        else if(chatType == 4)
        {
            chatColor = new Color(1, 1, 0, 1);
        }

        return chatColor;
    }

    public void ChangeChatType(int chatType)
    {
        m_chatType = chatType;
        m_chatInputField.textComponent.color = GetChatColor(chatType);

        // The selected type's button gets the "n" sprite and the other gets "p"; a type other than
        // 0 or 1 gives both "p".
        m_globalChatButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("ChatImages/ItemButton01Cyan_" + (chatType == 0 ? "n" : "p"));
        m_allianceChatButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("ChatImages/ItemButton01Green_" + (chatType == 1 ? "n" : "p"));
    }

    /// <summary>
    /// SendChat sends whatever was last copied here, not the field's live text.
    /// </summary>
    public void ChangeChat()
    {
        m_chat = m_chatInputField.GetComponent<TMP_InputField>().text;
    }

    /// <summary>
    /// Only argument-null and socket errors are caught and logged. The text is then left in place,
    /// since the clearing lines are skipped.
    /// </summary>
    public void SendChat()
    {
        try
        {
            Dictionary<String, String> dataMap = new Dictionary<String, String>();
            dataMap.Add("type", "send_chat");
            dataMap.Add("token", NetworkingLogic.m_authenticationToken);
            dataMap.Add("chat", m_chat);
            dataMap.Add("chat_type", m_chatType.ToString());

            NetworkingLogic.TrySendData(dataMap);

            m_chat = "";
            m_chatInputField.GetComponent<TMP_InputField>().text = "";
        }
        catch (ArgumentNullException ane)
        {
            Debug.Log("ArgumentNullException: " + ane);
        }
        catch (SocketException se)
        {
            Debug.Log("SocketException: " + se);
        }
    }
}
