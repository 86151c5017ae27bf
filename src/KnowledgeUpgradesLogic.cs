/*
 * Switches between the ten knowledge branch views and tracks the single research upgrade the
 * server reports as running. Initialize builds the map from type to branch and must run before
 * Start, which walks that map to give every branch the StartResearchLogic panel and load its data.
 * GetKnowledgeInUpgrade reads the running upgrade and its end time, and Update then refreshes the
 * panel's countdown every frame from the branch's cached costs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using System.Net.Sockets;

public class KnowledgeUpgradesLogic : MonoBehaviour
{
    /// <summary>
    /// The numbers match the knowledge_type values the server sends and receives, and None marks
    /// that no upgrade is running.
    /// </summary>
    public enum KnowledgeTechTypeEnum : ushort
    {
        GroundBase = 0,
        SpacePort = 1,
        Bomb = 2,
        Railgun = 3,
        Beam = 4,
        Missile = 5,
        Drones = 6,
        Special = 7,
        Defense = 8,
        Passive = 9,
        None = 255
    };
    private Dictionary<KnowledgeTechTypeEnum, KnowledgeTechLogic> m_knowledgeTechTypeToScrollViewMap;
    /// <summary>
    /// Upgrade key from the server, parsed as an int tech key in Update and empty when nothing is
    /// running.
    /// </summary>
    private string m_knowledgeInUpgrade;
    private KnowledgeTechTypeEnum m_knowledgeInUpgradeType;
    private int m_knowledgeInUpgradeSubType;
    /// <summary>
    /// Unix time in seconds at which the running upgrade ends, or 0 when none is.
    /// </summary>
    private double m_endTime;

    public StartResearchLogic m_startResearchLogic;
    public GroundBaseBranchLogic m_groundBaseBranchScrollView;
    public SpacePortBranchLogic m_spacePortBranchScrollView;
    public BombBranchLogic m_bombBranchScrollView;
    public RailgunBranchLogic m_railgunBranchScrollView;
    public BeamBranchLogic m_beamBranchScrollView;
    public MissileBranchLogic m_missileBranchScrollView;
    public DronesBranchLogic m_dronesBranchScrollView;
    public SpecialBranchLogic m_specialBranchScrollView;
    public DefenseBranchLogic m_defenseBranchScrollView;
    public PassiveBranchLogic m_passiveBranchScrollView;

    // Start is called before the first frame update
    void Start()
    {
        // Each branch gets the panel before its data loads, since SetStartResearch on a branch
        // needs both.
        foreach (KeyValuePair<KnowledgeTechTypeEnum, KnowledgeTechLogic> keyValuePair in m_knowledgeTechTypeToScrollViewMap)
        {
            keyValuePair.Value.SetStartResearchLogic(m_startResearchLogic);
            keyValuePair.Value.InitKnowledgeTechLogic(keyValuePair.Key);
        }
        // The server lookup needs the panel, because GetKnowledgeInUpgrade writes to it in both of
        // its cases.
        if(m_startResearchLogic)
        {
            GetKnowledgeInUpgrade();
        }
    }
    // Update is called once per frame
    void Update()
    {
        // Seconds left, truncated: an end time of 1000 at 940.5 seconds since the epoch gives 59.
        // With m_endTime at 0 the value is negative, so nothing is shown.
        int timeRemaining = (int)(m_endTime - (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds);
        if (0 < timeRemaining && m_startResearchLogic)
        {
            Dictionary<int, Dictionary<int, Dictionary<string, string>>> upgradeInformation = m_knowledgeTechTypeToScrollViewMap[m_knowledgeInUpgradeType].GetTechUpgradeResources();
            Dictionary<int, int> tech = m_knowledgeTechTypeToScrollViewMap[m_knowledgeInUpgradeType].GetTech();

            int techUpgradeId = int.Parse(m_knowledgeInUpgrade);
            // Reads the cost from the subtype's table at the level after the one stored under the
            // parsed upgrade key, and pushes it with the countdown every frame.
            m_startResearchLogic.SetPanelInformation(timeRemaining, upgradeInformation[m_knowledgeInUpgradeSubType][tech[techUpgradeId] + 1]["prenium"], true);
        }
    }

    void OnEnable()
    {
    }

    public void Initialize()
    {
        // Every enum value except None has a branch, so only None or an unknown number fails a
        // lookup.
        m_knowledgeTechTypeToScrollViewMap = new Dictionary<KnowledgeTechTypeEnum, KnowledgeTechLogic>
        {
            { KnowledgeTechTypeEnum.GroundBase,     m_groundBaseBranchScrollView },
            { KnowledgeTechTypeEnum.SpacePort,      m_spacePortBranchScrollView },
            { KnowledgeTechTypeEnum.Bomb,           m_bombBranchScrollView },
            { KnowledgeTechTypeEnum.Railgun,        m_railgunBranchScrollView },
            { KnowledgeTechTypeEnum.Beam,           m_beamBranchScrollView },
            { KnowledgeTechTypeEnum.Missile,        m_missileBranchScrollView },
            { KnowledgeTechTypeEnum.Drones,         m_dronesBranchScrollView },
            { KnowledgeTechTypeEnum.Special,        m_specialBranchScrollView },
            { KnowledgeTechTypeEnum.Defense,        m_defenseBranchScrollView },
            { KnowledgeTechTypeEnum.Passive,        m_passiveBranchScrollView }
        };

        if (m_startResearchLogic)
        {
            GetKnowledgeInUpgrade();
        }

        // Hides every branch, then shows the ground base branch as the default view.
        SetAllInactive();
        m_groundBaseBranchScrollView.gameObject.SetActive(true);
    }

    public void OnUpgradeTypeClick(int upgradeTypeClicked)
    {
        SetAllInactive();

        // The UI passes the enum's number, for example 4 shows the beam branch. 255 or any number
        // without a branch throws KeyNotFoundException.
        m_knowledgeTechTypeToScrollViewMap[(KnowledgeTechTypeEnum)(ushort)upgradeTypeClicked].gameObject.SetActive(true);
    }

    public void SetAllInactive()
    {
        foreach(KeyValuePair<KnowledgeTechTypeEnum, KnowledgeTechLogic> keyValuePair in m_knowledgeTechTypeToScrollViewMap)
        {
            keyValuePair.Value.gameObject.SetActive(false);
        }
    }

    public void GetKnowledgeInUpgrade()
    {
        Dictionary<string, string> upgradesInProgress = new Dictionary<string, string>();
        upgradesInProgress.Add("type", "get/knowledge_in_upgrade");
        upgradesInProgress.Add("token", NetworkingLogic.m_authenticationToken);

        var deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(NetworkingLogic.SendAndReceiveData(upgradesInProgress));

        // An empty upgrade_key means no research is running. Otherwise the response must also
        // carry knowledge_type, knowledge_subtype and upgrade_end_time, each of which is parsed.
        if (deserializedResponse["upgrade_key"] != "")
        {
            m_knowledgeInUpgrade = deserializedResponse["upgrade_key"];
            m_knowledgeInUpgradeType = ((KnowledgeTechTypeEnum)(ushort)(int.Parse(deserializedResponse["knowledge_type"])));
            m_knowledgeInUpgradeSubType = int.Parse(deserializedResponse["knowledge_subtype"]);

            m_endTime = double.Parse(deserializedResponse["upgrade_end_time"]);
            m_startResearchLogic.SetUpgradeInformation((ushort)m_knowledgeInUpgradeType, m_knowledgeInUpgradeSubType.ToString(), "knowledge");
            // False and true select the panel's button mode for a running upgrade and for an idle
            // one.
            m_startResearchLogic.SetButtonType(false);
        } else
        {
            // The subtype keeps its earlier value here, but Update only reads it while the end
            // time is in the future.
            m_knowledgeInUpgrade = "";
            m_knowledgeInUpgradeType = KnowledgeTechTypeEnum.None;
            m_endTime = 0;
            m_startResearchLogic.SetButtonType(true);
        }
    }
}
