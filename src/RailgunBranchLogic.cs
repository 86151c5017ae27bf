using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RailgunBranchLogic : KnowledgeTechLogic
{
    public Button m_baseDamageButton;
    public Button m_scatterDamageButton;
    public Button m_pierceDamageButton;

    // Start is called before the first frame update
    void Start()
    {
        // Loads Railgun levels and upgrade costs. KnowledgeUpgradesLogic.Start repeats this same
        // call for every branch.
        InitKnowledgeTechLogic(KnowledgeUpgradesLogic.KnowledgeTechTypeEnum.Railgun);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

        void OnEnable()
    {
    }
}
