using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds ten addition image slots for a design display.
/// </summary>
public class AssemblyLineAdditionDesignLogic : MonoBehaviour
{
    // Start is called before the first frame update
    public GameObject[] m_additionImage = new GameObject[10];

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
