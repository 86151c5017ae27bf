using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SpacePortBranchLogic : KnowledgeTechLogic
{
    // Start is called before the first frame update
    void Start()
    {
        // Loads SpacePort levels and costs. KnowledgeUpgradesLogic.Start repeats this call.
        InitKnowledgeTechLogic(KnowledgeUpgradesLogic.KnowledgeTechTypeEnum.SpacePort);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    void OnEnable()
    {
    }
}
