using UnityEngine;
using UnityEngine.UI;

public class PassiveBranchLogic : KnowledgeTechLogic
{
    public GameObject m_researchTimeBoost;
    // Start is called before the first frame update
    void Start()
    {
        // Loads Passive levels and upgrade costs. KnowledgeUpgradesLogic.Start repeats this for
        // every branch.
        InitKnowledgeTechLogic(KnowledgeUpgradesLogic.KnowledgeTechTypeEnum.Passive);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

        void OnEnable()
    {
    }
}
