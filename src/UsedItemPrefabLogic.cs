using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UsedItemPrefabLogic : MonoBehaviour
{
    public TMP_Text m_usedItemQuantity;
    public Image m_usedItemImage;
    
    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// usedItemImagePath is a Resources path without a file extension. A missing asset leaves the
    /// sprite null.
    /// </summary>
    public UsedItemPrefabLogic Init(string usedItemImagePath, string usedItemQuantity)
    {            
        // we need to get the specific image for the item, since we don't have the resources
        // to start programming and render it's data
        m_usedItemImage.sprite = Resources.Load<Sprite>(usedItemImagePath);
        m_usedItemQuantity.text = usedItemQuantity;

        // Returns itself so the call can be chained after Instantiate.
        return this;
    }
}
