using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Info panel for one defense, with an image and a count label.
/// </summary>
public class PortBattleDefenseInfoPanelLogic : MonoBehaviour
{

    public Image m_defenseImage;
    public TMP_Text m_defenseCountText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Hides only the image and the count label; the panel object itself stays active.
    /// </summary>
    public void SetInactive()
    {
        m_defenseImage.gameObject.SetActive(false);
        m_defenseCountText.gameObject.SetActive(false);
    }
}
