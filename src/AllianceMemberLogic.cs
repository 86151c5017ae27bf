/*
 * Shows one alliance member row. InitAllianceMemberLogic reads the id, name, position and two Unix
 * timestamps from a string dictionary, and writes both timestamps straight to their texts as short
 * dates. SetInformation then writes the name and the position title. The numeric position is
 * stored as an enum and turned into display text through the static map.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AllianceMemberLogic : MonoBehaviour
{

    /// <summary>
    /// The ushort values 0 to 4 are the numbers expected in the member data's "position" field.
    /// </summary>
    public enum AlliancePositionsEnum : ushort
    {
        Lieutenant = 0,
        LieutenantCommander = 1,
        Commander = 2,
        Captain = 3,
        Admiral = 4,
    };

    // translates AlliancePositionsEnum to actual string
    public static Dictionary<AlliancePositionsEnum, string> s_alliancePositionEnumToStringMap = new Dictionary<AlliancePositionsEnum, string>()
    {
        { AlliancePositionsEnum.Lieutenant, "Lieutenant"},
        { AlliancePositionsEnum.LieutenantCommander, "Lieutenant Commander"},
        { AlliancePositionsEnum.Commander, "Commander"},
        { AlliancePositionsEnum.Captain, "Captain"},
        { AlliancePositionsEnum.Admiral, "Admiral"},
    };

    public TMP_Text m_userNameText;
    public TMP_Text m_userPositionText;
    public TMP_Text m_joinedTimestampText;
    public TMP_Text m_lastOnlineText;

    private string m_userId;
    private string m_userName;
    private string m_pointsDonated;
    private AlliancePositionsEnum m_position;

    public AllianceMemberLogic InitAllianceMemberLogic(Dictionary<string, string> memberDictionary)
    {
        m_userId = memberDictionary["user_id"];
        m_userName = memberDictionary["user_name"];
        // The cast does not check the range, so a value outside 0 to 4 produces an enum with no
        // map entry, and the lookup in SetInformation then throws KeyNotFoundException.
        m_position = (AlliancePositionsEnum)int.Parse(memberDictionary["position"]);

        // Parses as double so fractional timestamps are accepted, then truncates to whole seconds:
        // "12.9" becomes 12 seconds after the epoch. ToShortDateString formats with the current
        // culture.
        DateTime joinedDateTime = DateTime.UnixEpoch.AddSeconds((double)(int)double.Parse(memberDictionary["joined_timestamp"]));
        m_joinedTimestampText.text = joinedDateTime.ToShortDateString();

        DateTime lastOnlineDateTime = DateTime.UnixEpoch.AddSeconds((double)(int)double.Parse(memberDictionary["last_online_timestamp"]));
        m_lastOnlineText.text = lastOnlineDateTime.ToShortDateString();
        SetInformation();

        return this;
    }

    private void SetInformation()
    {
        m_userNameText.text = m_userName;
        // Uses the static map, so the rank shows as a spaced title such as "Lieutenant Commander".
        m_userPositionText.text = s_alliancePositionEnumToStringMap[m_position];
    }


    public string GetUserName()
    {
        return m_userName;
    }
}
