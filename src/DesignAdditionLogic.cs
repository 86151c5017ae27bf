/*
 * Drives one addition slot in the design panel. SetDesignAddition shows a count and a sprite
 * loaded from Resources, then activates the slot. A click passes the slot index back to the
 * DesignLogic set through SetDesignLogic, which must be called before any click.
 */
using Unity;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using TMPro;

public class DesignAdditionLogic : MonoBehaviour
{
    private DesignLogic m_designLogic;
    public Image m_additionImage;
    public TMP_Text m_additionCountText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetDesignLogic(DesignLogic designLogic)
    {
        m_designLogic = designLogic;
    }

    public void SetDesignAddition(string count, string additionPath)
    {
        m_additionCountText.text = count;
        m_additionImage.sprite = Resources.Load<Sprite>(additionPath);
        this.gameObject.SetActive(true);
    }

    public void RemoveAdditionClick(int index)
    {
        m_designLogic.RemoveAdditionClick(index);
    }
}
