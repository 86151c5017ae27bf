/*
 * Both getters find a named direct child of the slot on every call and return its component. If
 * the child is missing, the GetComponent call throws.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class PortBattleAttackingFleetSlotLogic : MonoBehaviour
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
