using UnityEngine;
using UnityEngine.UI;

public class MergableItemLogic : ItemLogic
{
    void Start()
    {

    }

    void Update()
    {

    }

    // Resonsible for showing the merge icon and the item count.
    public void SetMergableItem(FabricationItemLogic item)
    {
        m_itemId = item.GetItemId();
        m_itemType = item.GetItemType();
        m_itemCount = 1;

        Show();
    }
}
