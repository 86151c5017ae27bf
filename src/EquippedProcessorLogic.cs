using UnityEngine;

public class EquippedProcessorLogic : ProcessorLogic {
    private bool m_isEquipped = false;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public bool GetIsEquipped() {
        return m_isEquipped;
    }

    // Set the equipped processor from an available one
    public void SetEquippedItem(AvailableProcessorLogic processor) {
        // Do a normal initialization
        m_processorId = processor.GetProcessorId();
        m_itemId = processor.GetItemId();

        // Set to equipped when this is done
        m_isEquipped = true;

        // Show the item after it's done
        Show();
    }

    // Empty the slot
    public void ClearEquippedItem() {
        m_isEquipped = false;
        m_itemImage.gameObject.SetActive(false);
        m_levelText.gameObject.SetActive(false);
    }
}
