using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Quarry building; all behaviour comes from ExtractorLogic.
/// </summary>
public class OreBuildingLogic : ExtractorLogic
{
    // Start is called before the first frame update
    void Start()
    {
    }
}
