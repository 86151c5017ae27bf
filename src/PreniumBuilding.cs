using UnityEngine;

/// <summary>
/// Mine building; all behaviour comes from ExtractorLogic.
/// </summary>
public class PreniumBuilding : ExtractorLogic
{
    // Start is called before the first frame update
    void Start()
    {
    }
}
