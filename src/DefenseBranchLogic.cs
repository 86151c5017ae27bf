using UnityEngine;
using UnityEngine.UI;

public class DefenseBranchLogic : KnowledgeTechLogic
{
    public GameObject m_researchTimeBoost;

    // Start is called before the first frame update
    void Start()
    {
        // Loads Defense levels and upgrade costs. KnowledgeUpgradesLogic.Start repeats this for
        // every branch.
        InitKnowledgeTechLogic(KnowledgeUpgradesLogic.KnowledgeTechTypeEnum.Defense);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

        void OnEnable()
    {
    }
}
