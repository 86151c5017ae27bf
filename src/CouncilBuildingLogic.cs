/*
 * Shows the council building's level and opens the council view.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class CouncilBuildingLogic : GroundBuildingLogic
{
    public TMP_Text m_levelText;

    public GameObject m_council;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// The derived information is ignored; only the inherited level is shown.
    /// </summary>
    public override void SetDerivedBuildingInformation(Dictionary<string, object> derivedInformation)
    {
        m_levelText.text = "Lvl: " + m_level;
    }

    public void OnEnterCouncilClick()
    {
        // Unlike the other buildings here, this does not hide m_panel.
        m_council.SetActive(true);
    }
}
