using UnityEngine;

/// <summary>
/// Safe house building; it adds no behaviour of its own.
/// </summary>
public class SafeHouseBuildingLogic : GroundBuildingLogic
{
    // Start is called before the first frame update
    void Start()
    {

    }

    public void GetInformation()
    {

    }
}
