using UnityEngine;
using UnityEngine.UI;

public class DronesBranchLogic : KnowledgeTechLogic
{

	public Button m_baseDamageButton;
	// Start is called before the first frame update
	void Start()
	{
		InitKnowledgeTechLogic(KnowledgeUpgradesLogic.KnowledgeTechTypeEnum.Drones);
	}

	// Update is called once per frame
	void Update()
	{
		
	}

    void OnEnable()
    {
    }

	/// <summary>
	/// This takes a string, so it is a separate overload and does not override the base
	/// OnUpgradeClick(int, int).
	/// </summary>
	public virtual void OnUpgradeClick(string upgradeType)
	{
	}
}
