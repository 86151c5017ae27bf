using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

// implements the beam branch of available knowledge to research on the server.

public class BeamBranchLogic : KnowledgeTechLogic
{
    // damage upgrade button
    public Button m_baseDamageButton;
    public Button m_scatterDamageButton;
    public Button m_pierceDamageButton;
    // Start is called before the first frame update
    void Start()
    {
        // Loads this branch's tech levels and upgrade costs from the server.
        // KnowledgeUpgradesLogic.Start makes the same call again for every branch.
        InitKnowledgeTechLogic(KnowledgeUpgradesLogic.KnowledgeTechTypeEnum.Beam);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnEnable()
    {
    }
}
