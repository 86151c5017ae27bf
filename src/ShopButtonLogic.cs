using UnityEngine;

/// <summary>
/// Behaviour attached to the shop button object. It holds no state and defines no actions.
/// </summary>
public class ShopButtonLogic : MonoBehaviour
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
