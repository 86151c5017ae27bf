using UnityEngine;

/// <summary>
/// Hedgehog base building; all behaviour comes from PortBaseBuildingLogic.
/// </summary>
public class HedgehogLogic : PortBaseBuildingLogic
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
