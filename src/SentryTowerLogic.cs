/*
 * Declares a PortBaseBuildingLogic subclass whose Start and Update methods are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class SentryTowerLogic : PortBaseBuildingLogic {
    void Start()
    {
    
    }

    void Update()
    {

    }
}
