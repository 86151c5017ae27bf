using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds the inspector-assigned UI elements of one attacking fleet slot. The getters return those
/// references unchanged.
/// </summary>
public partial class PortBattleAttackingFleetSlotLogic : MonoBehaviour
{

    public PortBattleFleetSlotStatsPanel m_slotStatsPanel;

    public Image m_shipImage;
    public TMP_Text m_shipCountText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public PortBattleFleetSlotStatsPanel GetAssignedSlotStatsPanel()
    {
        return m_slotStatsPanel;
    }
    public Image GetShipImage()
    {
        return m_shipImage;
    }
    public TMP_Text GetAssignedShipCountText()
    {
        return m_shipCountText;
    }
}
