using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class UsedItemPanelLogic : MonoBehaviour
{
    // Used to turn the used items panel on and off
    public GameObject m_itemsUsedPanel;
    public Transform m_usedItemPanelScrollViewContentContainer;
    public UsedItemPrefabLogic m_usedItemPrefab;
    
    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// Each entry maps an image resource path to its quantity text, in the order
    /// UsedItemPrefabLogic.Init takes them.
    /// </summary>
    public void SetUsedItemScrollView(Dictionary<string, string> itemsUsedData)
    {
        // Clear the content of the old item
        ICommonFunctions.ClearChildren(m_usedItemPanelScrollViewContentContainer);

        // for each used item, add it to the scroll view
        foreach(KeyValuePair<string, string> usedItemData in itemsUsedData)
        {
            // instantiate the new item
            Component newItem = Instantiate(m_usedItemPrefab).Init(usedItemData.Key, usedItemData.Value);

            // set the parent container as this so that it will be aligned properly
            newItem.transform.SetParent(m_usedItemPanelScrollViewContentContainer);
            // SetParent keeps world scale by default, which changes the local scale under a scaled
            // canvas. The reset restores the prefab's size.
            newItem.transform.localScale = Vector2.one;
        }
        // Turn it on when finished setting it
        m_itemsUsedPanel.SetActive(true);
    }
}
