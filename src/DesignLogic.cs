/*
 * Presents the ship being designed. It copies ShipDesigner's totals into text fields, fits the
 * hull sprite into a 100-unit box, and groups the fitted additions by key into up to 14 slots that
 * each show a count. Clicking a slot removes one addition with that slot's key and redraws the
 * panel. The add button posts the name and an id-count map to the server, then clears the panel
 * unless the reply is "-1". UpdateDesigner needs ShipDesigner.SetShip to have run first.
 */
using System.Collections.Generic;
using Unity;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using TMPro;

public class DesignLogic : MonoBehaviour
{

    /// <summary>
    /// ShipDesigner keeps its state in static fields, so this instance only reads that shared
    /// state. Replacing the instance does not clear the chosen ship or the additions.
    /// </summary>
    private ShipDesigner m_shipDesign;
    public Image m_shipImage;
    public TMP_Text m_shipNameText;
    public TMP_Text m_slotSpaceText;
    public TMP_Text m_timePerShipText;
    public TMP_Text m_orePerShipText;
    public TMP_Text m_darkMatterText;
    public TMP_Text m_preniumText;
    public TMP_Text m_movementText;
    public TMP_Text m_shieldsText;
    public TMP_Text m_integrityText;
    public TMP_Text m_storageText;
    public TMP_Text m_attackPowerText;
    public TMP_Text m_maneuverabilityText;
    public TMP_Text m_precisionText;
    public TMP_Text m_durabilityText;

    public DesignAdditionLogic[] m_designAdditions;

    public TMP_InputField m_designNameInputField;
    private string m_designName = "";

    public TMP_Text m_fleetCreationError;
    public Button m_addDesignButton;

    /// <summary>
    /// Maps a slot index to the addition key shown in that slot. It is rebuilt on every
    /// UpdateDesigner call and is null until the first call.
    /// </summary>
    public Dictionary<int, string> m_additionImageToKeyDictionary;

    // Start is called before the first frame update
    void Start()
    {

        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnDisable()
    {
        // The input field's text is left as it was, so a name must come in again through
        // ChangeDesignName before the add button accepts it.
        m_designName = "";
    }

    public void Initialize()
    {
        m_shipDesign = new ShipDesigner();

        foreach (DesignAdditionLogic designAddition in m_designAdditions)
        {
            designAddition.SetDesignLogic(this);
        }
    }

    public void ResetDesigner()
    {

        m_shipDesign = new ShipDesigner();
        m_designName = "";

        m_shipImage.gameObject.SetActive(false);
        m_designNameInputField.text = "";
        m_shipNameText.text = "";
        m_timePerShipText.text = "";
        m_slotSpaceText.text = "";
        m_orePerShipText.text = "";
        m_darkMatterText.text = "";
        m_preniumText.text = "";
        m_shieldsText.text = "";
        m_integrityText.text = "";
        m_movementText.text = "";
        m_storageText.text = "";
        m_attackPowerText.text = "";
        m_maneuverabilityText.text = "";
        m_precisionText.text = "";
        m_durabilityText.text = "";

        // Assumes m_designAdditions holds at least 14 slots. With fewer, this loop throws
        // IndexOutOfRangeException.
        for (int i = 0; i < 14; i++)
        {
            m_designAdditions[i].gameObject.SetActive(false);
        }
    }

    public void UpdateDesigner()
    {
        m_shipNameText.text = m_shipDesign.GetName();
        m_timePerShipText.text = m_shipDesign.GetTime();
        m_slotSpaceText.text = m_shipDesign.GetSlotSpace();
        m_orePerShipText.text = m_shipDesign.GetOreCost();
        m_darkMatterText.text = m_shipDesign.GetDarkMatterCost();
        m_preniumText.text = m_shipDesign.GetPreniumCost();

        m_shieldsText.text = m_shipDesign.GetShields();
        m_integrityText.text = m_shipDesign.GetIntegrity();
        m_movementText.text = m_shipDesign.GetMovement();
        m_storageText.text = m_shipDesign.GetStorage();
        m_attackPowerText.text = m_shipDesign.GetAttackPower();
        m_maneuverabilityText.text = m_shipDesign.GetManeuverability();

        m_precisionText.text = m_shipDesign.GetPrecision();
        m_durabilityText.text = m_shipDesign.GetDurability();

        Sprite shipSprite = Resources.Load<Sprite>("Ships/" + m_shipDesign.GetShipKeyName() + "/SE");

        if (shipSprite)
        {

            // Scales the longer side to 100 and keeps the aspect ratio. A 200×100 sprite gets
            // (100, 50), and a 100×400 sprite gets (25, 100). A missing sprite leaves the image as
            // it was.
            m_shipImage.GetComponent<RectTransform>().sizeDelta = shipSprite.rect.width > shipSprite.rect.height ? new Vector2(100, shipSprite.rect.height * 100 / shipSprite.rect.width) : new Vector2(shipSprite.rect.width * 100 / shipSprite.rect.height, 100);
            m_shipImage.sprite = shipSprite;
            m_shipImage.gameObject.SetActive(true);
        }

        Dictionary<string, string> keyToPathDictionary = new Dictionary<string, string>();
        Dictionary<string, int> additionToCountDictionary = new Dictionary<string, int>();

        // Counts additions per key, and the first occurrence of each key also records its resource
        // prefix. Three additions of key A and one of key B give {A:3, B:1}.
        foreach (AdditionLogic addition in ShipDesigner.m_additions)
        {
            if (additionToCountDictionary.ContainsKey(addition.GetKey())){
                additionToCountDictionary[addition.GetKey()] += 1;
            }
            else
            {
                keyToPathDictionary.Add(addition.GetKey(), addition.GetResourcePrefix());
                additionToCountDictionary.Add(addition.GetKey(), 1);
            }
        }

        int index = 0; 

        m_additionImageToKeyDictionary = new Dictionary<int, string>();

        foreach (var pair in additionToCountDictionary)
        {
            m_additionImageToKeyDictionary[index] = pair.Key;
            // Slot i shows the i-th distinct key in the dictionary's enumeration order, with its
            // sprite loaded from prefix/key.
            m_designAdditions[index].SetDesignAddition(pair.Value.ToString(), keyToPathDictionary[pair.Key] + "/" + pair.Key);
            
            index++;
        }

        for (int i = index; i < 14; i++)
        {
            m_designAdditions[i].gameObject.SetActive(false);
        }
    }

    public void ChangeDesignName()
    {
        m_designName = m_designNameInputField.text;
    }

    public void RemoveAdditionClick(int index)
    {
        // An index with no key, such as that of a hidden slot, is ignored.
        if (!m_additionImageToKeyDictionary.ContainsKey(index))
        {
            return;
        }

        // Removes only the first addition with the slot's key, so a count of 3 shows as 2 after
        // the redraw.
        ShipDesigner.RemoveAddition(ShipDesigner.m_additions.Find(x => x.GetKey() == m_additionImageToKeyDictionary[index]));
        UpdateDesigner();
    }

    public void OnAddDesignButtonClick()
    {
        if (m_designName.Length == 0)
        {
            m_fleetCreationError.text = "Add a fleet name!";
            m_fleetCreationError.gameObject.SetActive(true);
            return;
        }

        // For example, hull id 5 with two additions of id 12 serializes as {"5":1,"12":2}, because
        // Json.NET writes dictionary keys as strings.
        Dictionary<int, int> shipDesignDictionary = m_shipDesign.GetShipDesignerDictionary();

        Dictionary<string, string> updateData = new Dictionary<string, string>();

        updateData.Add("type", "add/ship_design");
        updateData.Add("token", NetworkingLogic.m_authenticationToken);
        updateData.Add("ship_design_name", m_designName);
        updateData.Add("ship_design", JsonConvert.SerializeObject(shipDesignDictionary));

        // Any reply other than "-1" counts as success and resets the designer. On "-1" the panel
        // keeps its state and shows no error.
        if (NetworkingLogic.SendAndReceiveData(updateData) != "-1")
        {
            ResetDesigner();
        }
    }
}
