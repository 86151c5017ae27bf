using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

// https://stackoverflow.com/questions/24445871/what-is-the-c-sharp-version-of-a-python-interface
internal interface ICommonFunctions
{
    // ICommonFunctions is an interface which can be used to create common C# functions
    // but, it isn't necessary to use this class since you can just write the functions in a class
    // and then access the functions with an instance of that class

    public static void DisableChildren(Transform scrollView)
    {
        // Children are copied to an array first so the loop does not walk the live child list
        // while it changes.
        foreach (var child in scrollView.Cast<Transform>().ToArray())
        {
            child.gameObject.SetActive(false);
        }
    }

    public static void ClearChildren(Transform scrollView)
    {
        foreach (var child in scrollView.Cast<Transform>().ToArray())
        {
            // Destroy is deferred to the end of the frame, so the children still count toward
            // childCount until then.
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public static void SortBuildingLayers(Dictionary<int, BuildingLogic> buildingTypeToLogicDictionary)
    {
        // Larger local x gets a lower sibling index, so it is drawn first and buildings further
        // left draw on top.
        List<BuildingLogic> buildingLogics = 
        buildingTypeToLogicDictionary.Values.OrderByDescending(v => v.transform.localPosition.x).ToList();
        for(int buildingLogicsIndex = 0; buildingLogicsIndex < buildingLogics.Count; buildingLogicsIndex++)
        {
            buildingLogics[buildingLogicsIndex].transform.SetSiblingIndex(buildingLogicsIndex);
        }
    }
    
    public static void SortInventoryItems(GameObject itemPanel, int numberOfSlotsPerPage, int height)
    {
        Transform[] subPanels = itemPanel.transform.Cast<Transform>().ToArray();
        // serialized does so that items are read "in order": left-to-right per "row", top-to-bottom per "columns"
        // however, in the UI, the first item read appears at the bottom left; the second item at the second row of the left column, and so on
        // after reading the leftmost "column", we repeat for the next column to the right
        for (int subPanelsColumnIndex = numberOfSlotsPerPage / height - 1; subPanelsColumnIndex >= 0; subPanelsColumnIndex--)
        {
            for (int subPanelsRowIndex = 0; subPanelsRowIndex < height; subPanelsRowIndex++)
            {
                subPanels[subPanelsColumnIndex * height + subPanelsRowIndex].SetSiblingIndex(
                    numberOfSlotsPerPage -
                    (subPanelsColumnIndex * height + subPanelsRowIndex + 1)
                );
            }
        }
    }
}
