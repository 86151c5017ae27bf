/*
 * Inventory item that forwards clicks to its fabrication panel, which fills the merge slots
 * according to the panel's current filter.
 */
using System.Collections.Generic;

public class FabricationItemLogic : ItemLogic
{
    private FabricationPanelLogic m_fabricationPanelLogic;

    /// <summary>
    /// Returns itself so it chains onto Instantiate; the panel must be set here before any click.
    /// </summary>
    public FabricationItemLogic InitFabricationItemLogic(string itemId, Dictionary<string, string> fabricationItemDictionary, FabricationPanelLogic fabricationPanelLogic)
    {
        InitItemLogic(itemId, fabricationItemDictionary);

        m_fabricationPanelLogic = fabricationPanelLogic;

        return this;
    }

    public void OnItemClick()
    {
        m_fabricationPanelLogic.PopulateMergableItems(this);
    }
}
