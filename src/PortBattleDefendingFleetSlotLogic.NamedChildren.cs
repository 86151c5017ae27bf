/*
 * Each getter looks up a named direct child of this defending slot every time it is called. A
 * missing child makes the GetComponent call throw.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class PortBattleDefendingFleetSlotLogic : MonoBehaviour
{
    public PortBattleFleetSlotStatsPanel GetSlotsStatsPanel()
    {
        Transform portBattleSlotStatsPanel = transform.Find("PortBattleFleetSlotStatsPanel");
        return portBattleSlotStatsPanel.GetComponent<PortBattleFleetSlotStatsPanel>();
    }

    public TMP_Text GetShipCountText()
    {
        Transform shipCountText = transform.Find("FleetSlotCountText");
        return shipCountText.GetComponent<TMP_Text>();
    }
}
