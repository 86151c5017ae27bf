using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SpecialBranchLogic : KnowledgeTechLogic
{
    // Start is called before the first frame update
    void Start()
    {
        // Loads Special levels and costs. KnowledgeUpgradesLogic.Start repeats this call.
        InitKnowledgeTechLogic(KnowledgeUpgradesLogic.KnowledgeTechTypeEnum.Special);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

        void OnEnable()
    {
    }
}
