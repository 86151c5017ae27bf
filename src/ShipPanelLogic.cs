/*
 * Builds a paged ship picker that shows five ships at a time for one ship class. Initialize first
 * asks the server which ship keys the player has unlocked, then loads the ship catalogue and sorts
 * each ship into a per-class list. The unlock query has to come first, because ParseShip reads
 * m_enabledShips when it builds each ship. Class buttons, page buttons and slot clicks change
 * m_shipClass or m_page and then call SetImages, which refills m_images, m_ships and the
 * information panels from the current five-ship slice.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using TMPro;

public class ShipPanelLogic : MonoBehaviour
{
    /// <summary>
    /// Filled from the server by ship key; a catalogue key missing here is a locked ship.
    /// </summary>
    public Dictionary<string, bool> m_enabledShips = new Dictionary<string, bool>();

    /// <summary>
    /// Class whose list is currently paged; Initialize starts it at Frigate.
    /// </summary>
    private ShipLogic.ShipClass m_shipClass;

    /// <summary>
    /// Zero-based page within the current class, so page p covers list indices p*5 to p*5+4.
    /// </summary>
    private int m_page;

    /// <summary>
    /// Highest page index IncreasePage may reach for each class, computed once in Initialize from
    /// the list counts.
    /// </summary>
    private int m_frigateMaxPages;
    private int m_cruiserMaxPages;
    private int m_heavyMaxPages;
    private int m_auxiliaryMaxPages;
    private int m_titanMaxPages;
    private int m_specialMaxPages;

    public ShipLogic m_selectedShip;

    public Image[] m_images = new Image[5];
    /// <summary>
    /// Ships now shown in the five slots, parallel to m_images and m_shipInformationPanels;
    /// OnShipClick and SetShipInformationPanel index into it by slot.
    /// </summary>
    public ShipLogic[] m_ships = new ShipLogic[5];

    public GameObject[] m_shipInformationPanels = new GameObject[5];

    /// <summary>
    /// Holds the same list objects as the public per-class fields, so ships added through the map
    /// also appear in those fields.
    /// </summary>
    private Dictionary<ShipLogic.ShipClass, List<ShipLogic>> m_shipClassToListMap;

    public List<ShipLogic> m_frigates;
    public List<ShipLogic> m_cruisers;
    public List<ShipLogic> m_heavies;
    public List<ShipLogic> m_auxiliaries;
    public List<ShipLogic> m_titans;
    public List<ShipLogic> m_specials;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void Initialize()
    {
        m_frigates = new List<ShipLogic>();
        m_cruisers = new List<ShipLogic>();
        m_heavies = new List<ShipLogic>();
        m_auxiliaries = new List<ShipLogic>();
        m_titans = new List<ShipLogic>();
        m_specials = new List<ShipLogic>();

        m_shipClassToListMap = new Dictionary<ShipLogic.ShipClass, List<ShipLogic>>
        {
            { ShipLogic.ShipClass.Frigate, m_frigates },
            { ShipLogic.ShipClass.Cruiser, m_cruisers },
            { ShipLogic.ShipClass.Heavy, m_heavies },
            { ShipLogic.ShipClass.Auxiliary, m_auxiliaries },
            { ShipLogic.ShipClass.Titan, m_titans },
            { ShipLogic.ShipClass.Special, m_specials }
        };

        ParseShipTech();
        ParseShipsInformation();

        // Integer division, so 12 frigates give 2 and pages 0 to 2 are reachable, covering indices
        // 0 to 14.
        m_frigateMaxPages = m_frigates.Count / 5;
        m_cruiserMaxPages = m_cruisers.Count / 5;
        m_heavyMaxPages = m_heavies.Count / 5;
        m_auxiliaryMaxPages = m_auxiliaries.Count / 5;
        m_titanMaxPages = m_titans.Count / 5;
        m_specialMaxPages = m_specials.Count / 5;

        m_shipClass = ShipLogic.ShipClass.Frigate;
        m_page = 0;

        SetImages();

        // Runs after SetImages so slot 0 already holds the first frigate.
        OnShipClick(0);

        m_designLogic.UpdateDesigner();
    }

    public void EnableShipTech(ShipLogic.ShipClass shipClass, string key)
    {
        // The remainder of the numeric key is the ship's position in its class list, so key
        // "20003" picks index 3; a non-numeric key throws.
        int shipIndex = int.Parse(key) % 10000;
        m_shipClassToListMap[shipClass][shipIndex].SetEnabled(true);
        SetImages();
    }

    private void ParseShip(string shipKey, Dictionary<string,string> shipDictionary)
    {
        // A key with no entry in m_enabledShips defaults to false, so the ship starts locked.
        ShipLogic ship = new ShipLogic(m_enabledShips.GetValueOrDefault(shipKey), shipKey, shipDictionary);
        
        ShipLogic.ShipClass shipClass = ship.GetShipClass();
        // Ships land in each class list in the order the server response lists them.
        m_shipClassToListMap[shipClass].Add(ship);
    }

    public DesignLogic m_designLogic;

    private void ParseShipsInformation()
    {
        var sendDictionary = new Dictionary<string, string>();
        sendDictionary.Add("type", "get/ships_information");
        sendDictionary.Add("token", NetworkingLogic.m_authenticationToken);

        var retrieve = NetworkingLogic.SendAndReceiveData(sendDictionary);
        var deserializedJson = JsonConvert.DeserializeObject<Dictionary<string, object>>(retrieve);

        foreach (KeyValuePair<string, object> entry in deserializedJson)
        {
            // Re-serializing the entry and reading it back turns its nested object into a
            // string-to-string map for ShipLogic.
            var shipDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(entry.Value));
            ParseShip(entry.Key, shipDictionary);
        }
    }

    private void ParseShipTech()
    {
        var sendDictionary = new Dictionary<string, string>();
        sendDictionary.Add("type", "get/user_ship_types");
        sendDictionary.Add("token", NetworkingLogic.m_authenticationToken);

        var retrieve = NetworkingLogic.SendAndReceiveData(sendDictionary);

        // "-1" from the server adds no keys, and ParseShip then leaves every ship locked.
        if (retrieve != "-1")
        {
            var deserializedJson = JsonConvert.DeserializeObject<Dictionary<string, string>>(retrieve);

            foreach (KeyValuePair<string, string> entry in deserializedJson)
            {
                // Only the value "1" unlocks a ship; any other value stores false.
                m_enabledShips[entry.Key] = entry.Value == "1";
            }
        }
    }


    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnShipClassClick(int shipClassClicked)
    {
        // The button passes the enum's integer value, and the page resets so a page from another
        // class is not reused.
        m_shipClass = (ShipLogic.ShipClass)shipClassClicked;
        m_page = 0;

        SetImages();
    }

    public void OnShipClick(int shipClicked)
    {
        m_selectedShip = m_ships[shipClicked];

        // A locked ship still becomes m_selectedShip but is not handed to the designer.
        if (m_selectedShip.GetEnabled())
        {
            ShipDesigner.SetShip(m_selectedShip);
        }
    }

    public void IncreasePage()
    {
        // Paging forward is allowed only while the page is below the current class's maximum.
        if ((m_shipClass == ShipLogic.ShipClass.Frigate && m_page < m_frigateMaxPages) ||
            (m_shipClass == ShipLogic.ShipClass.Cruiser && m_page < m_cruiserMaxPages) ||
            (m_shipClass == ShipLogic.ShipClass.Heavy && m_page < m_heavyMaxPages) ||
            (m_shipClass == ShipLogic.ShipClass.Auxiliary && m_page < m_auxiliaryMaxPages) ||
            (m_shipClass == ShipLogic.ShipClass.Titan && m_page < m_titanMaxPages) ||
            (m_shipClass == ShipLogic.ShipClass.Special && m_page < m_specialMaxPages))
        {
            ++ m_page;
        }

        SetImages();
    }

    public void DecreasePage()
    {
        // Page 0 is the floor; both page buttons refresh the slots even when the page does not
        // change.
        if (m_page > 0)
        {
            -- m_page;
        }

        SetImages();
    }

    public void ToggleShipInformationPanel(int index)
    {
        // A slot past the end of the current class list is empty, so its panel is left as it is.
        if (m_page * 5 + index >= m_shipClassToListMap[m_shipClass].Count)
        {
            return;
        }

        var isEnabled = m_shipInformationPanels[index].activeSelf;

        m_shipInformationPanels[index].SetActive(!isEnabled);
    }

    public void SetShipInformationPanel(int index)
    {
        // Reads m_ships[index], so ChangeShipPanel assigns that slot before calling this; each
        // text child is found by its object name.
        GameObject panel = m_shipInformationPanels[index];
        panel.transform.Find("ShipNameText").GetComponent<TMP_Text>().text = m_ships[index].GetName();
        panel.transform.Find("ArmorTypeText").GetComponent<TMP_Text>().text = m_ships[index].GetArmorType();
        panel.transform.Find("TimeText").GetComponent<TMP_Text>().text = m_ships[index].GetTime().ToString();
        panel.transform.Find("OreText").GetComponent<TMP_Text>().text = m_ships[index].GetOreCost().ToString();
        panel.transform.Find("DarkMatterText").GetComponent<TMP_Text>().text = m_ships[index].GetDarkMatterCost().ToString();
        panel.transform.Find("PreniumText").GetComponent<TMP_Text>().text = m_ships[index].GetPreniumCost().ToString();
        panel.transform.Find("ShieldsText").GetComponent<TMP_Text>().text = m_ships[index].GetShields().ToString();
        panel.transform.Find("IntegrityText").GetComponent<TMP_Text>().text = m_ships[index].GetIntegrity().ToString();
        panel.transform.Find("DarkMatterStorageText").GetComponent<TMP_Text>().text = m_ships[index].GetStorage().ToString();
        panel.transform.Find("MovementText").GetComponent<TMP_Text>().text = m_ships[index].GetMovement().ToString();
    }

    public void ChangeShipPanel(List<ShipLogic> ships)
    {
        for (int i = 0; i < 5; ++i)
        {
            // Slots past the end of the list are hidden, so a last page with two ships shows two
            // images.
            if (m_page * 5 + i >= ships.Count)
            {
                m_images[i].gameObject.SetActive(false);
            }
            else
            {
                m_images[i].gameObject.SetActive(true);
                
                Debug.Log("Ships/" + ships[m_page * 5 + i].GetShipKey() + "/SE");
                // The sprite path is built from the ship key, with "SE" as the file name.
                var sprite = Resources.Load<Sprite>("Ships/" + ships[m_page * 5 + i].GetShipKey() + "/SE");
                
                // When no sprite is found, the image keeps its previous sprite and colour, but the
                // slot's ship and panel are still updated.
                if (sprite)
                {
                    // Fits the sprite into a 100-unit box while keeping its aspect ratio, so a
                    // 200x100 sprite becomes 100x50 and a 50x100 one becomes 50x100.
                    m_images[i].GetComponent<RectTransform>().sizeDelta = (sprite.rect.width > sprite.rect.height) ? new Vector2(100, sprite.rect.height * 100 / sprite.rect.width) : new Vector2(sprite.rect.width * 100 / sprite.rect.height, 100);
                    m_images[i].sprite = sprite;
                    Color tempColor = m_images[i].color;

                    // Locked ships are drawn at half opacity and unlocked ones fully opaque,
                    // keeping the image's RGB.
                    if (ships[m_page * 5 + i].GetEnabled())
                    {
                        m_images[i].color = new Color(tempColor.r, tempColor.g, tempColor.b, 1.0f);
                    }
                    else
                    {
                        m_images[i].color = new Color(tempColor.r, tempColor.g, tempColor.b, 0.5f);
                    }
                }

                m_ships[i] = ships[m_page * 5 + i];
                SetShipInformationPanel(i);
            }
        }
    }

    // Change the images based on the current page
    private void SetImages()
    {
        // Uses whichever class list is current together with m_page.
        ChangeShipPanel(m_shipClassToListMap[m_shipClass]);
    }
}
