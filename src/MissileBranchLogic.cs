using UnityEngine;
using UnityEngine.UI;

public class MissileBranchLogic : KnowledgeTechLogic
{	
    public Button m_baseDamageButton;
    public Button m_scatterDamageButton;
    /// <summary>
    /// Loads Missile levels and upgrade costs. KnowledgeUpgradesLogic.Start repeats this call for
    /// every branch.
    /// </summary>
    public Button m_pierceDamageButton;

	// Start is called before the first frame update
    void Start()
    {
        InitKnowledgeTechLogic(KnowledgeUpgradesLogic.KnowledgeTechTypeEnum.Missile);
    }

	// Update is called once per frame
	void Update()
    {
        
    }

    void OnEnable()
    {
    }
}
