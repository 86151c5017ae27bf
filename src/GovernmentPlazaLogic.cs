using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Displays only the level. It has no enter action.
/// </summary>
public class GovernmentPlazaLogic : GroundBuildingLogic
{
    public TMP_Text m_levelText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public override void SetDerivedBuildingInformation(Dictionary<string, object> derivedInformation)
    {
        m_levelText.text = "Lvl: " + m_level;
    }
}
