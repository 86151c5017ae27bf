/*
 * Base for the ten research branch views: it fetches a branch's current tech levels and per-level
 * upgrade costs from the server, caches them in fields, and hands the next level's time and cost
 * to the shared StartResearchLogic panel. InitKnowledgeTechLogic must run before the getters,
 * GetTechHasPrereqs or SetStartResearch are used, and SetStartResearchLogic must run before
 * SetStartResearch, because each reads state those calls fill in. KnowledgeUpgradesLogic also
 * reads the cached maps each frame while research is running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;

// Base class for deducing common core functionality in all of the branches

public class KnowledgeTechLogic : MonoBehaviour
{
    /// <summary>
    /// Makes two blocking server requests, first for the tech levels and then for the upgrade
    /// costs, both keyed by this branch's type cast to its ushort number.
    /// </summary>
    public void InitKnowledgeTechLogic(KnowledgeUpgradesLogic.KnowledgeTechTypeEnum knowledgeType)
    {
        m_knowledgeType = knowledgeType;
        m_tech = GetTech((ushort)m_knowledgeType);
        m_techUpgradeResources = GetTechUpgradeRequiredResources((ushort)m_knowledgeType);
    }

    public void SetStartResearchLogic(StartResearchLogic startResearchLogic)
    {
        m_startResearchLogic = startResearchLogic;
    }

    /// <summary>
    /// Discards the cached cost map and rebuilds it from a fresh server response for the given
    /// type, using the same parsing as GetTechUpgradeRequiredResources.
    /// </summary>
    public virtual void OnUpgradeClick(int knowledgeTechUpgradeType, int upgradeId)
    {
        m_techUpgradeResources = new Dictionary<int, Dictionary<int, Dictionary<string, string>>>();
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("type", "get/tech_upgrade_resources");
        request.Add("token", NetworkingLogic.m_authenticationToken);
        request.Add("knowledge_tech_type", knowledgeTechUpgradeType.ToString());

        var resourceRequestResponse = NetworkingLogic.SendAndReceiveData(request);
            // Newtonsoft converts the JSON object's string keys to ints here, so a non-numeric key
            // makes deserialization throw.
            var deserializedResourceRequestResponse = JsonConvert.DeserializeObject<Dictionary<int, System.Object>>(resourceRequestResponse);

            foreach (KeyValuePair<int, System.Object> upgradeToTechInfo in deserializedResourceRequestResponse)
            {
                // Serializing and deserializing again turns the untyped nested JSON value into a
                // dictionary with int keys, and then each level's attributes into string pairs.
                Dictionary<int, System.Object> techTypeToTechInfo = JsonConvert.DeserializeObject<Dictionary<int, System.Object>>(JsonConvert.SerializeObject(upgradeToTechInfo.Value));
                Dictionary<int, Dictionary<string, string>> techLevelToTechInfoMap = new Dictionary<int, Dictionary<string, string>>();

                foreach (KeyValuePair<int, System.Object> techAttributes in techTypeToTechInfo)
                {
                    techLevelToTechInfoMap.Add(techAttributes.Key, JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(techAttributes.Value)));
                }

                m_techUpgradeResources.Add(upgradeToTechInfo.Key, techLevelToTechInfoMap);
            }
    }
    /// <summary>
    /// Returns a map of tech type to upgrade level to attribute strings such as "time_to_upgrade"
    /// and "prenium", for example result[3][2]["prenium"] is the cost for reaching level 2 of tech
    /// 3.
    /// </summary>
    public Dictionary<int, Dictionary<int, Dictionary<string, string>>> GetTechUpgradeRequiredResources(int knowledgeTechUpgradeType)
        {
            Dictionary<int, Dictionary<int, Dictionary<string, string>>> techUpgradeResources = new Dictionary<int, Dictionary<int, Dictionary<string, string>>>();
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add("type", "get/tech_upgrade_resources");
            request.Add("token", NetworkingLogic.m_authenticationToken);
            request.Add("knowledge_tech_type", knowledgeTechUpgradeType.ToString());

            var resourceRequestResponse = NetworkingLogic.SendAndReceiveData(request);
            var deserializedResourceRequestResponse = JsonConvert.DeserializeObject<Dictionary<int, System.Object>>(resourceRequestResponse);
 
            foreach (KeyValuePair<int, System.Object> upgradeToTechInfo in deserializedResourceRequestResponse)
            {
                Dictionary<int, System.Object> techTypeToTechInfo = JsonConvert.DeserializeObject<Dictionary<int, System.Object>>(JsonConvert.SerializeObject(upgradeToTechInfo.Value));
                Dictionary<int, Dictionary<string, string>> techLevelToTechInfoMap = new Dictionary<int, Dictionary<string, string>>();

                foreach (KeyValuePair<int, System.Object> techAttributes in techTypeToTechInfo)
                {
                    techLevelToTechInfoMap.Add(techAttributes.Key, JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(techAttributes.Value)));
                }

                techUpgradeResources.Add(upgradeToTechInfo.Key, techLevelToTechInfoMap);
            }

            return techUpgradeResources;
        }

        /// <summary>
        /// Returns each tech type of the branch mapped to its current level.
        /// </summary>
        public Dictionary<int, int> GetTech(int knowledgeTechUpgradeType)
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            request.Add("type", "get/knowledge_tech_branch");
            request.Add("token", NetworkingLogic.m_authenticationToken);
            request.Add("knowledge_tech_type", knowledgeTechUpgradeType.ToString());
            // deserialize the return dictionary data
            return JsonConvert.DeserializeObject<Dictionary<int,int>>(NetworkingLogic.SendAndReceiveData(request));
        }

		/// <summary>
		/// Reads m_knowledgeType, so it reports the branch set by the last InitKnowledgeTechLogic
		/// call.
		/// </summary>
		public Dictionary<string, string> GetTechHasPrereqs()
		{
			Dictionary<string, string> request = new Dictionary<string, string>();
			request.Add("type", "get/knowledge_tech_has_prereqs");
			request.Add("token", NetworkingLogic.m_authenticationToken);
			request.Add("knowledge_tech_type", ((int)m_knowledgeType).ToString());

			return JsonConvert.DeserializeObject<Dictionary<string, string>>(NetworkingLogic.SendAndReceiveData(request));
		}

        /// <summary>
        /// Looks up the level after the current one: if m_tech[3] is 2, both values come from
        /// m_techUpgradeResources[3][3]. A tech with no entry for its next level makes the lookup
        /// throw KeyNotFoundException.
        /// </summary>
        public void SetStartResearch(int techType)
        {
            m_startResearchLogic.SetPanelInformation(int.Parse(m_techUpgradeResources[techType][m_tech[techType] + 1]["time_to_upgrade"]), m_techUpgradeResources[techType][m_tech[techType] + 1]["prenium"], true);
            // The tech type travels as a string together with the branch number and the
            // "knowledge" category.
            m_startResearchLogic.SetUpgradeInformation((ushort)m_knowledgeType, techType.ToString(), "knowledge");
        }

        public Dictionary<int, Dictionary<int, Dictionary<string, string>>> GetTechUpgradeResources()
        {

            return m_techUpgradeResources;
        }

        public Dictionary<int, int> GetTech()
        {

            return m_tech;
        }

    protected KnowledgeUpgradesLogic.KnowledgeTechTypeEnum m_knowledgeType;
    /// <summary>
    /// Tech type to level to attribute name to value, as built by GetTechUpgradeRequiredResources
    /// or OnUpgradeClick.
    /// </summary>
    protected Dictionary<int, Dictionary<int, Dictionary<string, string>>> m_techUpgradeResources;
    /// <summary>
    /// Tech type to current level.
    /// </summary>
    protected Dictionary<int, int> m_tech;
    protected StartResearchLogic m_startResearchLogic;
}
