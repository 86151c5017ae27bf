/*
 * Shows one processor item. InitProcessorLogic reads the processor id, item id and color from an
 * integer map, stores the enhancements panel reference in a protected field, and calls Show. Show
 * picks the item's sprite and level label from the item id.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProcessorLogic : MonoBehaviour
{
    protected CaptainEnhancementsLogic m_captainEnhancementsLogic;

    protected ProcessorColor m_processorColor;

    public Image m_itemImage;
    public TMP_Text m_levelText;

    public enum ProcessorColor : ushort
    {
        Red = 0,
        Blue = 1,
        Green = 2,
        None = 255
    }

    protected int m_processorId;
    protected int m_itemId;

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    public ProcessorLogic InitProcessorLogic(Dictionary<string, int> processorItemDictionary, CaptainEnhancementsLogic captainEnhancementsLogic)
    {
        m_processorId = processorItemDictionary["processor_id"];
        m_itemId = processorItemDictionary["item_id"];

        // The color number is cast straight to the enum, so 1 becomes Blue.
        m_processorColor = (ProcessorColor)((ushort)processorItemDictionary["color"]);
        m_captainEnhancementsLogic = captainEnhancementsLogic;

        Show();

        return this;
    }

    public int GetProcessorId()
    {
        return m_processorId;
    }

    public int GetItemId()
    {
        return m_itemId;
    }

    public ProcessorColor GetProcessorColor()
    {
        return m_processorColor;
    }

    public void Show()
    {
        // Both values come from the item id. For 400012, the sprite is 12 / 5 = 2, loaded from
        // "Items/13/2", and the level is 12 % 5 + 1 = 3. For non-negative ids, levels run from 1
        // to 5.
        int spriteNumber = (m_itemId % 400000) / 5;
        m_itemImage.sprite = Resources.Load<Sprite>("Items/13/" + spriteNumber);
        m_itemImage.gameObject.SetActive(true);

        m_levelText.text = ((m_itemId % 5) + 1).ToString();
        m_levelText.gameObject.SetActive(true);
    }
}
