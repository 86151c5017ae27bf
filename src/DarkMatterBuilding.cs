/*
 * An extractor that adds no behaviour to ExtractorLogic.
 */
using UnityEngine;
using TMPro;

public class DarkMatterBuilding : ExtractorLogic
{
    void Start()
    {
        
    }
}
