using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class GroundBaseBranchLogic : KnowledgeTechLogic
{
    /// <summary>
    /// The explicit values 0 to 2 keep integer casts mapping to the same members if entries are
    /// reordered.
    /// </summary>
    public enum ProductionBoostEnum : ushort
    {
        OreProductionLevel = 0,
        DarkMatterProductionLevel = 1,
        PreniumProductionLevel = 2
    };
    // upgrade history variables
    public Button m_oreBaseProductionTechButton;
    public Button m_darkMatterBaseProductionTechButton;
    public Button m_preniumBaseProductionTechButton;
    // Start is called before the first frame update
    void Start()
    {
        // Loads GroundBase levels and costs. KnowledgeUpgradesLogic.Start repeats this call.
        InitKnowledgeTechLogic(KnowledgeUpgradesLogic.KnowledgeTechTypeEnum.GroundBase);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnEnable()
    {
    }
}
