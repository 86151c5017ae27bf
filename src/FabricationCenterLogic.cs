using UnityEngine;
using TMPro;

/// <summary>
/// A building type that adds no derived information to its base class.
/// </summary>
public class FabricationCenterLogic : GroundBuildingLogic
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void GetInformation()
    {}
}
