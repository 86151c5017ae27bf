/*
 * Runs a fleet-building screen. Each time it is enabled it fetches the player's captains and ship
 * designs from the server, shows them in paged image slots, and keeps a nine-slot fleet in a
 * FleetDesignerLogic. The player picks up a design, clicks to drop it on the nearest slot, and
 * confirms a count in a popup, which moves ships from that design's available pool into the slot;
 * a second popup moves ships back. A captain, a fleet name and two dropdown choices complete the
 * fleet. When the static edit fields name an existing fleet, that fleet is loaded first and the
 * final button sends an edit instead of a create; both paths refresh the port base grid and reset
 * the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using Newtonsoft.Json;

public class FleetDesignerPanel : MonoBehaviour {
    public GridPanelLogic m_portBaseGridPanelLogic;
    public GameObject m_fleetDesignerPanel;

    /// <summary>
    /// Captains not marked in use, in server order. An index here is a position across all pages,
    /// while the panel arrays are indexed by position on the current page.
    /// </summary>
    private List<CaptainLogic> m_captainList;
    /// <summary>
    /// Captains already marked in use, keyed by the JSON-serialized name with its quotes included.
    /// The edited fleet takes its own captain back out of this dictionary in GetFleetToEdit.
    /// </summary>
    Dictionary<string, CaptainLogic> m_inUseCaptainDictionary;

    /// <summary>
    /// Zero-based captain page; each page holds m_captainImages.Length captains.
    /// </summary>
    private int m_currentCaptainPage;
    private int m_currentCaptainSelected;

    public GameObject[] m_captainImages;
    public GameObject[] m_captainInformationPanels;

    public FleetDesignerLogic m_fleetLogic;
    public GameObject[] m_fleetSlotPanels;
    public GameObject[] m_fleetSlotDesignInformationPanels;
    public GameObject m_designInformationPanelText;
    public GameObject[] m_designInformationPanels;

    public TMP_Text m_captainNameText;
    public TMP_Text m_totalAttackText;
    public TMP_Text m_totalShieldsText;
    public TMP_Text m_totalIntegrityText;

    public TMP_InputField m_fleetNameInputField;

    /// <summary>
    /// Static, so a value set before the panel is enabled is still there in OnEnable. An empty
    /// string means create mode; any other value is the name of the fleet to load and edit.
    /// </summary>
    public static string m_fleetToEdit = "";
    /// <summary>
    /// Index passed to the port base grid to dismiss the old fleet after a successful edit; -1 when
    /// not editing.
    /// </summary>
    public static int m_portBaseFleetToEdit = -1;

    private int m_currentShipsPage;
    /// <summary>
    /// Designs with their remaining ship counts. Adding ships to a slot subtracts from these, and
    /// removing or replacing ships adds back.
    /// </summary>
    private List<AvailableShipsLogic> m_availableShipsList;
    public GameObject[] m_shipsAvailablePanels;

    /// <summary>
    /// True from OnShipsAvailableClick until OnPlaceholderSlotClick, while Update moves the dragged
    /// image with the mouse.
    /// </summary>
    private bool m_draggingShips;
    /// <summary>
    /// Index into m_availableShipsList of the design picked up last. It stays set after the drop so
    /// the add popup knows which design to use.
    /// </summary>
    private int m_shipTypeDragging;
    public GameObject m_shipTypeDraggedImage;

    /// <summary>
    /// Slot chosen by the drop, read when the add popup is confirmed.
    /// </summary>
    private int m_shipsToAddFleetSlot;
    /// <summary>
    /// Slot clicked while not dragging, read when the remove popup is confirmed.
    /// </summary>
    private int m_shipsToRemoveFleetSlot;
    public GameObject m_shipsToAddPanel;
    public GameObject m_shipsToAddInputField;
    public GameObject m_shipsToRemovePanel;
    public GameObject m_shipsToRemoveInputField;

    public Dropdown m_preferredWeaponRangeDropdown;
    public Dropdown m_fleetToTargetDropdown;

    /// <summary>
    /// Every activation rebuilds the whole screen from fresh server data.
    /// </summary>
    void OnEnable() {
        ResetFleetDesigner();
    }

    void Update() {
        if (m_draggingShips) {
            // The mouse's screen position is converted through the main camera, and z is set to 0
            // before the image is moved, on every frame of the drag.
            Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

            Debug.Log(mousePosition);

            m_shipTypeDraggedImage.transform.position = new Vector3(mousePosition.x, mousePosition.y, 0);
        }
    }

    /// <summary>
    /// Rebuilds every list and panel. The order of steps matters, because later steps read what
    /// earlier ones filled.
    /// </summary>
    public void ResetFleetDesigner() {
        m_preferredWeaponRangeDropdown.ClearOptions();
        m_preferredWeaponRangeDropdown.AddOptions(new List<string> { "Min Range", "Max Range" });
        // The listener reads the dropdown's current value each time it fires.
        m_preferredWeaponRangeDropdown.onValueChanged.AddListener(delegate {
            PreferredWeaponRangeDropdownValueChanged(m_preferredWeaponRangeDropdown);
        });

        m_fleetToTargetDropdown.ClearOptions();
        m_fleetToTargetDropdown.AddOptions(new List<string> { "Closest", "Min Attack", "Max Attack", "Min Integrity", "Max Integrity" });
        m_fleetToTargetDropdown.onValueChanged.AddListener(delegate {
            FleetToTargetDropdownValueChanged(m_fleetToTargetDropdown);
        });

        // A blank fleet; GetFleetToEdit replaces it when editing.
        m_fleetLogic = new FleetDesignerLogic();

        m_fleetNameInputField.GetComponent<TMP_InputField>().placeholder.GetComponent<TMP_Text>().text = "Enter fleet name...";
        m_fleetNameInputField.GetComponent<TMP_InputField>().text = "";

        m_shipsToAddPanel.SetActive(false);
        m_shipsToRemovePanel.SetActive(false);

        m_captainList = new List<CaptainLogic>();
        m_inUseCaptainDictionary = new Dictionary<string, CaptainLogic>();

        // Captains must be loaded before GetFleetToEdit, which looks up the edited fleet's captain
        // in m_inUseCaptainDictionary.
        GetCaptains();

        m_currentCaptainSelected = -1;
        m_currentCaptainPage = 0;
        m_captainNameText.GetComponent<TMP_Text>().text = "No Captain";

        SetCaptains();

        m_availableShipsList = new List<AvailableShipsLogic>();

        // Ships must be loaded before SetSlotInformation, which matches slot design names against
        // this list.
        GetShips();

        m_currentShipsPage = 0;

        SetShips();

        // In edit mode the loaded fleet replaces the blank one, and each of the nine slots gets
        // its design details.
        if (m_fleetToEdit != "") {
            GetFleetToEdit();

            for (int fleetSlotPanelIndex = 0; fleetSlotPanelIndex < 9; fleetSlotPanelIndex++) {
                SetSlotInformation(fleetSlotPanelIndex);
            }
        }

        // Runs in both modes; for a blank fleet it hides every slot's count and image.
        SetInitialFleet();

        // Totals are recomputed before the stats panel reads them.
        m_fleetLogic.UpdateFleetStats();

        UpdateFleetStatsPanel();

        m_draggingShips = false;
        m_shipTypeDragging = -1;
        m_shipTypeDraggedImage.SetActive(false);
    }

    public void OnCloseFleetDesignerClick() {
        // Closing leaves edit mode, so the designer opens next on a new fleet.
        m_fleetToEdit = "";
        m_portBaseFleetToEdit = -1;
        m_fleetDesignerPanel.SetActive(false);
    }

    public void ToggleCaptainPanelInformation(int index) {
        // The index is compared against the total captain count, not against the current page.
        if (index < m_captainList.Count) {
            bool isActive = m_captainInformationPanels[index].activeSelf;
            m_captainInformationPanels[index].SetActive(!isActive);
        }
    }

    /// <summary>
    /// Writes one captain's stats into the named text children of an information panel. The first
    /// argument indexes m_captainList and the second indexes the panel array. If either is out of
    /// range the method returns with no change, which also covers slots past the last captain.
    /// </summary>
    public void SetCaptainPanelInformation(int captainImageIndex, int captainPanelIndex) {
        if (captainImageIndex >= m_captainList.Count || captainPanelIndex >= m_captainInformationPanels.Length) {
            return;
        }

        m_captainInformationPanels[captainPanelIndex].transform.Find("DisplayNameText").GetComponent<TMP_Text>().text = m_captainList[captainImageIndex].GetCaptainDisplayName();

        m_captainInformationPanels[captainPanelIndex].transform.Find("RankText").GetComponent<TMP_Text>().text = m_captainList[captainImageIndex].GetRank();

        m_captainInformationPanels[captainPanelIndex].transform.Find("LevelText").GetComponent<TMP_Text>().text = m_captainList[captainImageIndex].GetLevel();

        m_captainInformationPanels[captainPanelIndex].transform.Find("VeterancyText").GetComponent<TMP_Text>().text = m_captainList[captainImageIndex].GetVeterancy();
        m_captainInformationPanels[captainPanelIndex].transform.Find("EffectiveSlotSizeText").GetComponent<TMP_Text>().text = m_captainList[captainImageIndex].GetEffectiveSlotSize();
        m_captainInformationPanels[captainPanelIndex].transform.Find("AccuracyText").GetComponent<TMP_Text>().text = m_captainList[captainImageIndex].GetAccuracy();
        m_captainInformationPanels[captainPanelIndex].transform.Find("ReflexText").GetComponent<TMP_Text>().text = m_captainList[captainImageIndex].GetReflex();
        m_captainInformationPanels[captainPanelIndex].transform.Find("SleightOfHandText").GetComponent<TMP_Text>().text = m_captainList[captainImageIndex].GetSleightOfHand();

        m_captainInformationPanels[captainPanelIndex].transform.Find("VolatilityText").GetComponent<TMP_Text>().text = m_captainList[captainImageIndex].GetVolatility();
        m_captainInformationPanels[captainPanelIndex].transform.Find("WillpowerText").GetComponent<TMP_Text>().text = m_captainList[captainImageIndex].GetWillpower();
    }

    /// <summary>
    /// Splits the server reply into selectable captains and in-use captains. Nested objects come
    /// back as untyped JSON values, so each one is serialized and parsed again into a dictionary.
    /// Free captains get consecutive indices and have their panels filled as they are added; the
    /// guard in SetCaptainPanelInformation skips indices past the panel count.
    /// </summary>
    public void ParseCaptains(Dictionary<string, object> captainsDictionary) {
        int captainIndex = 0;

        foreach (KeyValuePair<string, object> captainsInfo in captainsDictionary) {
            Dictionary<string, object> captainInformationDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(captainsInfo.Value));

            // The in_use value is serialized back to text and parsed as an int, so it must be a
            // bare number; only 1 counts as in use.
            bool inUse = int.Parse(JsonConvert.SerializeObject(captainInformationDictionary["in_use"])) == 1;
            // Serializing a string name gives it back with its JSON quotes. That quoted form is
            // the key used both here and in GetFleetToEdit.
            string captainKey = JsonConvert.SerializeObject(captainInformationDictionary["name"]);

            CaptainLogic captainLogic = new CaptainLogic(captainKey, captainInformationDictionary);

            if (!inUse) {
                m_captainList.Add(captainLogic);

                SetCaptainPanelInformation(captainIndex, captainIndex);

                captainIndex++;
            } else {
                // Dictionary.Add throws on a repeated key, so two in-use captains with the same
                // name stop the parse at the second one.
                m_inUseCaptainDictionary.Add(captainKey, captainLogic);
            }
        }
    }

    /// <summary>
    /// Requests the captains with the stored token. A reply of "-1" counts as failure and leaves
    /// both captain collections empty.
    /// </summary>
    public void GetCaptains() {
        Dictionary<string, string> captainsSendDictionary = new Dictionary<string, string> {
            { "type", "get/captains" },
            { "token", NetworkingLogic.m_authenticationToken }
        };

        string receiveData = NetworkingLogic.SendAndReceiveData(captainsSendDictionary);

        if (receiveData != "-1") {
            Dictionary<string, object> captainsPanelDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(receiveData);

            ParseCaptains(captainsPanelDictionary);
        }
    }

    /// <summary>
    /// index is a position in m_captainList, and captainImageIndex is the on-screen slot. The
    /// border is reset to white first, which clears a yellow selection on that slot even when its
    /// face image is then hidden.
    /// </summary>
    public void SetCaptain(int index, int captainImageIndex) {
        Transform captainImageTransform = m_captainImages[captainImageIndex].transform.Find("FleetCaptainImage");

        m_captainImages[captainImageIndex].transform.Find("FleetCaptainBorderImage").GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 1);

        if (index >= m_captainList.Count) {
            captainImageTransform.gameObject.SetActive(false);

            return;
        }

        // Face sprites are loaded from Resources by captain id.
        captainImageTransform.GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("Captains/Face/" + m_captainList[index].GetCaptainId());

        captainImageTransform.gameObject.SetActive(true);
    }

    /// <summary>
    /// With N image slots and page p, captains p*N through p*N+N-1 go to slots 0 through N-1. For
    /// example, N = 4 and p = 1 puts captains 4–7 in slots 0–3, and any position past the end of
    /// the list hides its slot.
    /// </summary>
    public void SetCaptains() {
        for (int captainIndex = m_currentCaptainPage * m_captainImages.Length; captainIndex < m_currentCaptainPage * m_captainImages.Length + m_captainImages.Length; captainIndex++) {
            SetCaptain(captainIndex, captainIndex - m_currentCaptainPage * m_captainImages.Length);
            SetCaptainPanelInformation(captainIndex, captainIndex - m_currentCaptainPage * m_captainImages.Length);
        }
    }

    public void OnPreviousCaptainPageClick() {
        if (m_currentCaptainPage <= 0) {
            return;
        }

        m_currentCaptainPage--;

        SetCaptains();
    }

    public void OnNextCaptainPageClick() {
        // Stops when the next page would start past the last captain.
        if ((m_currentCaptainPage + 1) * m_captainImages.Length >= m_captainList.Count) {
            return;
        }

        // Example: with 4 slots and 9 captains, page 1 moves on to page 2 because 8 < 9, and page
        // 2 stops because 12 >= 9.
        m_currentCaptainPage++;

        SetCaptains();
    }

    public void ToggleSlotDesignPanelInformation(int index) {
        // An empty slot has no design to show, so its panel is never opened.
        if (m_fleetLogic.GetSlotShipCount(index) > 0) {
            bool isActive = m_fleetSlotDesignInformationPanels[index].activeSelf;
            m_fleetSlotDesignInformationPanels[index].SetActive(!isActive);
        }
    }

    public void ToggleDesignPanelInformation(int index) {
        // Only panels that have a design behind them can be toggled.
        if (index < m_availableShipsList.Count) {
            bool isActive = m_designInformationPanels[index].activeSelf;
            m_designInformationPanels[index].SetActive(!isActive);
        }
    }

    /// <summary>
    /// Builds one text line for each of: the design name, the ship name, and each weapon, defense
    /// and passive addition. The lines are stacked downward from totalHeight in steps of 30. The
    /// panel's earlier lines go first, so an index of -1 (no matching design) leaves it empty.
    /// </summary>
    public void SetDesignPanelInformation(int designPanelIndex, GameObject designInformationPanel) {
        ICommonFunctions.ClearChildren(designInformationPanel.transform);

        if (designPanelIndex < 0 || designPanelIndex >= m_availableShipsList.Count) {
            return;
        }

        // Two fixed lines (design name and ship name) plus one line for each weapon, defense and
        // passive entry.
        int infoPanelCount = 2 + m_availableShipsList[designPanelIndex].GetWeaponAdditionsDictionary().Count + m_availableShipsList[designPanelIndex].GetDefenseAdditionsDictionary().Count + m_availableShipsList[designPanelIndex].GetPassiveAdditionsDictionary().Count;
        // Starting height is 15*count-15 for an even count and 15*count for an odd count. For 4
        // lines it is 45, giving y = 45, 15, -15, -45; for 3 lines it is also 45, giving 45, 15,
        // -15.
        int totalHeight = infoPanelCount % 2 == 0 ? (infoPanelCount * 15) - 15 : infoPanelCount * 15;
        int heightOffset = 30;
        int heightInfoPanelOffset = 0;

        GameObject shipDesignNameInfoPanel = Instantiate(m_designInformationPanelText, designInformationPanel.transform);
        shipDesignNameInfoPanel.GetComponent<TMP_Text>().text = m_availableShipsList[designPanelIndex].GetAvailableShipsDesignName();
        shipDesignNameInfoPanel.transform.localPosition = new Vector3(0, totalHeight - (heightInfoPanelOffset++ * heightOffset), 0);

        GameObject shipNameInfoPanel = Instantiate(m_designInformationPanelText, designInformationPanel.transform);
        shipNameInfoPanel.GetComponent<TMP_Text>().text = m_availableShipsList[designPanelIndex].GetShipName();
        shipNameInfoPanel.transform.localPosition = new Vector3(0, totalHeight - (heightInfoPanelOffset++ * heightOffset), 0);

        foreach (List<string> weaponAdditions in m_availableShipsList[designPanelIndex].GetWeaponAdditionsDictionary()) {
            GameObject weaponAdditionsInfoPanel = Instantiate(m_designInformationPanelText, designInformationPanel.transform);
            // Each entry is a string list. Element 2 is printed before " x" and element 1 after
            // it.
            weaponAdditionsInfoPanel.GetComponent<TMP_Text>().text = weaponAdditions[2] + " x" + weaponAdditions[1];
            weaponAdditionsInfoPanel.transform.localPosition = new Vector3(0, totalHeight - (heightInfoPanelOffset++ * heightOffset), 0);
        }

        foreach (List<string> defenseAdditions in m_availableShipsList[designPanelIndex].GetDefenseAdditionsDictionary()) {
            GameObject defenseAdditionsInfoPanel = Instantiate(m_designInformationPanelText, designInformationPanel.transform);
            defenseAdditionsInfoPanel.GetComponent<TMP_Text>().text = defenseAdditions[2] + " x" + defenseAdditions[1];
            defenseAdditionsInfoPanel.transform.localPosition = new Vector3(0, totalHeight - (heightInfoPanelOffset++ * heightOffset), 0);
        }

        foreach (List<string> passiveAdditions in m_availableShipsList[designPanelIndex].GetPassiveAdditionsDictionary()) {
            GameObject passiveAdditionsInfoPanel = Instantiate(m_designInformationPanelText, designInformationPanel.transform);
            passiveAdditionsInfoPanel.GetComponent<TMP_Text>().text = passiveAdditions[2] + " x" + passiveAdditions[1];
            passiveAdditionsInfoPanel.transform.localPosition = new Vector3(0, totalHeight - (heightInfoPanelOffset++ * heightOffset), 0);
        }
    }

    /// <summary>
    /// Each server entry becomes one AvailableShipsLogic, with number_of_ships parsed the same way
    /// as the captain fields (serialize, then parse). List order follows the key order of the
    /// reply.
    /// </summary>
    public void ParseShips(Dictionary<string, object> shipsDictionary) {
        foreach (KeyValuePair<string, object> shipsInfo in shipsDictionary) {
            Dictionary<string, object> shipsInformationDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(shipsInfo.Value));

            m_availableShipsList.Add(new AvailableShipsLogic(int.Parse(JsonConvert.SerializeObject(shipsInformationDictionary["number_of_ships"])), shipsInformationDictionary));
        }
    }

    /// <summary>
    /// Uses the same convention as GetCaptains: a "-1" reply leaves the list empty.
    /// </summary>
    public void GetShips() {
        Dictionary<string, string> shipsSendDictionary = new Dictionary<string, string> {
            { "type", "get/ships" },
            { "token", NetworkingLogic.m_authenticationToken }
        };

        string receiveData = NetworkingLogic.SendAndReceiveData(shipsSendDictionary);

        if (receiveData != "-1") {
            Dictionary<string, object> shipDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(receiveData);

            ParseShips(shipDictionary);
        }
    }

    /// <summary>
    /// Fills each available-design panel. Positions past the end of the list for the current page
    /// hide both the image and the count.
    /// </summary>
    public void SetShips() {
        for (int shipImageIndex = 0; shipImageIndex < m_shipsAvailablePanels.Length; shipImageIndex++) {
            Transform shipsImage = m_shipsAvailablePanels[shipImageIndex].transform.Find("ShipImage");
            Transform shipsAvailableText = m_shipsAvailablePanels[shipImageIndex].transform.Find("ShipsAvailableText");

            if (m_currentShipsPage * m_shipsAvailablePanels.Length + shipImageIndex >= m_availableShipsList.Count) {
                shipsImage.gameObject.SetActive(false);
                shipsAvailableText.gameObject.SetActive(false);

                continue;
            }

            SetDesignPanelInformation(shipImageIndex, m_designInformationPanels[shipImageIndex]);

            // Sprites are loaded from Resources at Ships/<id>/SE. When none loads, Resources.Load
            // returns null and the slot keeps its previous sprite and size.
            Sprite shipSprite = Resources.Load<Sprite>("Ships/" + m_availableShipsList[shipImageIndex].GetShipId() + "/SE");

            if (shipSprite) {
                // The longer side is scaled to 100 and the other side kept in proportion: a 200 by
                // 100 sprite becomes 100 by 50, and a 60 by 120 sprite becomes 50 by 100.
                shipsImage.GetComponent<UnityEngine.UI.Image>().GetComponent<RectTransform>().sizeDelta = shipSprite.rect.width > shipSprite.rect.height ? new Vector2(100, shipSprite.rect.height * 100 / shipSprite.rect.width) : new Vector2(shipSprite.rect.width * 100 / shipSprite.rect.height, 100);

                shipsImage.GetComponent<UnityEngine.UI.Image>().sprite = shipSprite;
            }

            shipsImage.gameObject.SetActive(true);

            shipsAvailableText.GetComponent<TMP_Text>().text = m_availableShipsList[shipImageIndex].GetAvailableShipsString();
            shipsAvailableText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Picks up a design. The dragged image gets the design's sprite, sized as in SetShips, and is
    /// placed at the mouse; Update then moves it every frame until OnPlaceholderSlotClick drops it.
    /// Clicks on panels past the end of the list do nothing.
    /// </summary>
    public void OnShipsAvailableClick(int shipTypeClicked) {
        if (shipTypeClicked >= m_availableShipsList.Count) {
            return;
        }

        Sprite shipSprite = Resources.Load<Sprite>("Ships/" + m_availableShipsList[shipTypeClicked].GetShipId() + "/SE");

        if (shipSprite) {
            m_shipTypeDraggedImage.GetComponent<UnityEngine.UI.Image>().GetComponent<RectTransform>().sizeDelta = shipSprite.rect.width > shipSprite.rect.height ? new Vector2(100, shipSprite.rect.height * 100 / shipSprite.rect.width) : new Vector2(shipSprite.rect.width * 100 / shipSprite.rect.height, 100);

            m_shipTypeDraggedImage.GetComponent<UnityEngine.UI.Image>().sprite = shipSprite;
        }

        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        m_shipTypeDraggedImage.transform.position = new Vector3(mousePosition.x, mousePosition.y, 0);
        m_shipTypeDraggedImage.SetActive(true);

        m_shipTypeDragging = shipTypeClicked;
        m_draggingShips = true;
    }

    /// <summary>
    /// Searches for the first available design whose name equals the slot's design name. Returns -1
    /// when none matches, such as for an empty slot or a design that is not in the list.
    /// </summary>
    public int GetAvailableShipsIndexFromFleetSlot(int fleetSlotIndex) {
        int availableShipsIndex = -1;

        for (int availableShipIndex = 0; availableShipIndex < m_availableShipsList.Count; availableShipIndex++) {
            Debug.Log(m_availableShipsList[availableShipIndex].GetAvailableShipsDesignName());
            Debug.Log(m_fleetLogic.GetSlotShipDesignName(fleetSlotIndex));

            if (m_availableShipsList[availableShipIndex].GetAvailableShipsDesignName() == m_fleetLogic.GetSlotShipDesignName(fleetSlotIndex)) {
                availableShipsIndex = availableShipIndex;

                break;
            }
        }

        return availableShipsIndex;
    }

    /// <summary>
    /// Refreshes one slot's design details. A -1 from the lookup makes SetDesignPanelInformation
    /// leave the panel cleared.
    /// </summary>
    public void SetSlotInformation(int index) {
        int availableShipsIndex = GetAvailableShipsIndexFromFleetSlot(index);

        SetDesignPanelInformation(availableShipsIndex, m_fleetSlotDesignInformationPanels[index]);
    }

    /// <summary>
    /// Slot clicks are ignored here while a drag is in progress, so only a drop can lead to the add
    /// popup.
    /// </summary>
    public void OnFleetSlotClick(int indexClicked) {
        if (!m_draggingShips) {
            m_shipsToRemoveFleetSlot = indexClicked;
            m_shipsToRemovePanel.SetActive(true);
        }
    }

    /// <summary>
    /// Ends the drag and picks the slot whose local position is nearest to the dragged image's
    /// local position, then opens the add popup for that slot. The image is hidden first, but its
    /// position is still read for the distance.
    /// </summary>
    public void OnPlaceholderSlotClick() {
        m_draggingShips = false;
        m_shipTypeDraggedImage.SetActive(false);

        int closestSlotIndex = -1;
        // Any slot closer than this starting bound wins; with no slot panels the index stays -1.
        float minSlotDistance = 1000000f;

        for (int slotIndex = 0; slotIndex < m_fleetSlotPanels.Length; slotIndex++) {
            float slotDistance = Vector3.Distance(m_shipTypeDraggedImage.transform.localPosition, m_fleetSlotPanels[slotIndex].transform.localPosition);

            if (slotDistance < minSlotDistance) {
                minSlotDistance = slotDistance;
                closestSlotIndex = slotIndex;
            }
        }

        m_shipsToAddFleetSlot = closestSlotIndex;

        m_shipsToAddPanel.SetActive(true);
    }

    /// <summary>
    /// Reads the totals, so it must run after UpdateFleetStats has recomputed them.
    /// </summary>
    public void UpdateFleetStatsPanel() {
        m_totalAttackText.GetComponent<TMP_Text>().text = m_fleetLogic.GetTotalAttack().ToString();
        m_totalShieldsText.GetComponent<TMP_Text>().text = m_fleetLogic.GetTotalShields().ToString();
        m_totalIntegrityText.GetComponent<TMP_Text>().text = m_fleetLogic.GetTotalIntegrity().ToString();
    }

    /// <summary>
    /// Normalizes the add popup's text as it changes. Non-numbers and values of 0 or less become
    /// "0", values above the design's available count become that count, and values that would push
    /// the slot past 1000 become "1000". The button handler checks the limits again before changing
    /// anything.
    /// </summary>
    public void OnShipsToAddChange() {
        int shipsToAdd;

        if (!int.TryParse(m_shipsToAddInputField.GetComponent<TMP_InputField>().text, out shipsToAdd) || shipsToAdd <= 0) {
            m_shipsToAddInputField.GetComponent<TMP_InputField>().text = "0";

            return;
        }

        // m_shipTypeDragging must already have been set by OnShipsAvailableClick.
        if (shipsToAdd > m_availableShipsList[m_shipTypeDragging].GetAvailableShips()) {
            m_shipsToAddInputField.GetComponent<TMP_InputField>().text = m_availableShipsList[m_shipTypeDragging].GetAvailableShips().ToString();

            return;
        }

        if (shipsToAdd + m_fleetLogic.GetSlotShipCounts()[m_shipsToAddFleetSlot] > 1000) {
            m_shipsToAddInputField.GetComponent<TMP_InputField>().text = "1000";

            return;
        }
    }

    public void OnShipsToAddButtonClick() {
        // The lookup runs before the slot is renamed, so it finds the design the slot held before
        // this add.
        int availableShipsIndex = GetAvailableShipsIndexFromFleetSlot(m_shipsToAddFleetSlot);

        // Dropping a different design replaces the slot's design. If the old design is found, the
        // slot's earlier ships go back to its pool and the slot count drops to 0 before the new
        // ships are added. Dropping the same design adds to the existing count.
        if (m_shipTypeDragging != availableShipsIndex) {
            m_fleetLogic.SetSlotShipDesignName(m_shipsToAddFleetSlot, m_availableShipsList[m_shipTypeDragging].GetAvailableShipsDesignName());

            if (availableShipsIndex >= 0) {
                m_availableShipsList[availableShipsIndex].AddOrRemoveShips(m_fleetLogic.GetSlotShipCounts()[m_shipsToAddFleetSlot]);

                m_fleetLogic.SetShipCount(m_shipsToAddFleetSlot, 0);

                // The list index also serves as the index of the available-ships panel whose count
                // text is refreshed.
                m_shipsAvailablePanels[availableShipsIndex].transform.Find("ShipsAvailableText").GetComponent<TMP_Text>().text = m_availableShipsList[availableShipsIndex].GetAvailableShipsString();
            }
        }

        // int.Parse needs this text to be a number; OnShipsToAddChange rewrites non-numbers to
        // "0".
        int shipsToAdd = int.Parse(m_shipsToAddInputField.GetComponent<TMP_InputField>().text);

        Transform fleetSlotCountText = m_fleetSlotPanels[m_shipsToAddFleetSlot].transform.Find("FleetSlotCountText");
        Transform fleetSlotImage = m_fleetSlotPanels[m_shipsToAddFleetSlot].transform.Find("FleetSlotImage");

        // The add goes through only if the new slot total stays within 0 to 1000 and the design
        // has enough ships left. For example, 400 in the slot plus 300 entered gives 700, and
        // needs at least 300 available.
        if (shipsToAdd + m_fleetLogic.GetSlotShipCounts()[m_shipsToAddFleetSlot] >= 0 && shipsToAdd + m_fleetLogic.GetSlotShipCounts()[m_shipsToAddFleetSlot] <= 1000 && m_availableShipsList[m_shipTypeDragging].GetAvailableShips() - shipsToAdd >= 0) {
            m_fleetLogic.SetShipCount(m_shipsToAddFleetSlot, shipsToAdd + m_fleetLogic.GetSlotShipCounts()[m_shipsToAddFleetSlot]);

            // The design's attack, shields and integrity are stored with the slot.
            m_fleetLogic.SetShipStats(m_shipsToAddFleetSlot, m_availableShipsList[m_shipTypeDragging].GetTotalAttack(), m_availableShipsList[m_shipTypeDragging].GetTotalShields(), m_availableShipsList[m_shipTypeDragging].GetTotalIntegrity());

            // A negative amount takes the added ships out of the design's available pool.
            m_availableShipsList[m_shipTypeDragging].AddOrRemoveShips(-shipsToAdd);

            m_shipsAvailablePanels[m_shipTypeDragging].transform.Find("ShipsAvailableText").GetComponent<TMP_Text>().text = m_availableShipsList[m_shipTypeDragging].GetAvailableShipsString();
        }

        // A slot with ships shows its count, the design sprite scaled so its longer side is 120,
        // and its design details; otherwise the count and image are hidden.
        if (m_fleetLogic.GetSlotShipCounts()[m_shipsToAddFleetSlot] > 0) {
            fleetSlotCountText.GetComponent<TMP_Text>().text = m_fleetLogic.GetSlotShipCounts()[m_shipsToAddFleetSlot].ToString();

            Sprite shipSprite = Resources.Load<Sprite>("Ships/" + m_availableShipsList[m_shipTypeDragging].GetShipId() + "/SE");

            if (shipSprite) {
                fleetSlotImage.GetComponent<UnityEngine.UI.Image>().GetComponent<RectTransform>().sizeDelta = shipSprite.rect.width > shipSprite.rect.height ? new Vector2(120, shipSprite.rect.height * 120 / shipSprite.rect.width) : new Vector2(shipSprite.rect.width * 120 / shipSprite.rect.height, 120);

                fleetSlotImage.GetComponent<UnityEngine.UI.Image>().sprite = shipSprite;
            }

            SetSlotInformation(m_shipsToAddFleetSlot);

            fleetSlotCountText.gameObject.SetActive(true);
            fleetSlotImage.gameObject.SetActive(true);
        } else {
            fleetSlotCountText.gameObject.SetActive(false);
            fleetSlotImage.gameObject.SetActive(false);
        }

        m_fleetLogic.UpdateFleetStats();

        UpdateFleetStatsPanel();

        m_shipsToAddPanel.SetActive(false);
    }

    /// <summary>
    /// Clamps the remove popup's text. Non-numbers and values of 0 or less become "0", and amounts
    /// above the slot's count become that count; for example, 25 entered against 10 in the slot
    /// becomes 10.
    /// </summary>
    public void OnShipsToRemoveChange() {
        int shipsToRemove;

        if (!int.TryParse(m_shipsToRemoveInputField.GetComponent<TMP_InputField>().text, out shipsToRemove) || shipsToRemove <= 0) {
            m_shipsToRemoveInputField.GetComponent<TMP_InputField>().text = "0";

            return;
        }

        if (m_fleetLogic.GetSlotShipCounts()[m_shipsToRemoveFleetSlot] - shipsToRemove < 0) {
            m_shipsToRemoveInputField.GetComponent<TMP_InputField>().text = m_fleetLogic.GetSlotShipCounts()[m_shipsToRemoveFleetSlot].ToString();

            return;
        }
    }

    /// <summary>
    /// Takes ships out of the slot chosen in OnFleetSlotClick and returns them to the pool of the
    /// design found by name.
    /// </summary>
    public void OnShipsToRemoveButtonClick() {
        int shipsToRemove = int.Parse(m_shipsToRemoveInputField.GetComponent<TMP_InputField>().text);

        Transform fleetSlotCountText = m_fleetSlotPanels[m_shipsToRemoveFleetSlot].transform.Find("FleetSlotCountText");
        Transform fleetSlotImage = m_fleetSlotPanels[m_shipsToRemoveFleetSlot].transform.Find("FleetSlotImage");

        // Found by the slot's design name before the count changes.
        int availableShipsIndex = GetAvailableShipsIndexFromFleetSlot(m_shipsToRemoveFleetSlot);

        // The change is applied only if the remaining count is between 0 and 1000.
        if (m_fleetLogic.GetSlotShipCounts()[m_shipsToRemoveFleetSlot] - shipsToRemove >= 0 && m_fleetLogic.GetSlotShipCounts()[m_shipsToRemoveFleetSlot] - shipsToRemove <= 1000) {
            m_fleetLogic.SetShipCount(m_shipsToRemoveFleetSlot, m_fleetLogic.GetSlotShipCounts()[m_shipsToRemoveFleetSlot] - shipsToRemove);

            m_availableShipsList[availableShipsIndex].AddOrRemoveShips(shipsToRemove);

            m_shipsAvailablePanels[availableShipsIndex].transform.Find("ShipsAvailableText").GetComponent<TMP_Text>().text = m_availableShipsList[availableShipsIndex].GetAvailableShipsString();
        }

        // A slot emptied to 0 hides its count and image; its design panel is not rebuilt here.
        if (m_fleetLogic.GetSlotShipCounts()[m_shipsToRemoveFleetSlot] > 0) {
            fleetSlotCountText.GetComponent<TMP_Text>().text = m_fleetLogic.GetSlotShipCounts()[m_shipsToRemoveFleetSlot].ToString();
        } else {
            fleetSlotCountText.gameObject.SetActive(false);
            fleetSlotImage.gameObject.SetActive(false);
        }

        m_fleetLogic.UpdateFleetStats();

        UpdateFleetStatsPanel();

        m_shipsToRemovePanel.SetActive(false);
    }

    /// <summary>
    /// Passes the current text to the fleet logic on every change.
    /// </summary>
    public void OnFleetNameChange() {
        string fleetName = m_fleetNameInputField.GetComponent<TMP_InputField>().text;

        m_fleetLogic.UpdateFleetName(fleetName);
    }

    /// <summary>
    /// captainClicked is the on-screen slot, and the captain is at page*N + slot; for example, slot
    /// 2 on page 1 with 4 slots is captain 6. Clicks on slots past the last captain are ignored.
    /// </summary>
    public void OnCaptainClick(int captainClicked) {
        if (m_currentCaptainPage * m_captainImages.Length + captainClicked >= m_captainList.Count) {
            return;
        }

        int captainPlacement = m_currentCaptainPage * m_captainImages.Length + captainClicked;

        // The fleet stores the captain's key (the quoted name form), while the label shows the
        // display name.
        m_fleetLogic.SetCaptainName(m_captainList[captainPlacement].GetCaptainKey());

        m_captainNameText.GetComponent<TMP_Text>().text = m_captainList[captainPlacement].GetCaptainDisplayName();

        // Only the clicked slot's border turns yellow; every other border is reset to white.
        for (int captainIndex = 0; captainIndex < m_captainImages.Length; captainIndex++) {
            Transform captainBorderTransform = m_captainImages[captainIndex].transform.Find("FleetCaptainBorderImage");

            if (captainIndex == captainClicked) {
                captainBorderTransform.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 0, 1);

                continue;
            }

            captainBorderTransform.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 1);
        }
    }

    /// <summary>
    /// A non-empty m_fleetToEdit sends the button to EditFleet; otherwise a new fleet is created.
    /// </summary>
    public void OnCreateFleetButtonClicked() {
        if (m_fleetToEdit != "") {
            EditFleet();

            return;
        }

        CreateFleet();
    }

    public void EditFleet() {
        // The fleet name must be 1 to 12 characters with no spaces, and the fleet must hold at
        // least one ship; otherwise nothing is sent.
        if (m_fleetNameInputField.GetComponent<TMP_InputField>().text.Length <= 0 || m_fleetNameInputField.GetComponent<TMP_InputField>().text.Length > 12 || m_fleetNameInputField.GetComponent<TMP_InputField>().text.Contains(" ")) {
            return;
        }

        if (m_fleetLogic.GetTotalShips() <= 0) {
            return;
        }

        Dictionary<string, string> fleetDictionary = m_fleetLogic.GetFleetDictionary();

        // The request names the fleet by m_fleetToEdit, the name it was loaded under, and carries
        // the designed fleet as a JSON string.
        Dictionary<string, string> sendEditFleetDictionary = new Dictionary<string, string> {
            { "type", "edit_fleet" },
            { "token", NetworkingLogic.m_authenticationToken },
            { "fleet_name", m_fleetToEdit },
            { "fleet", JsonConvert.SerializeObject(fleetDictionary) }
        };

        string receiveData = NetworkingLogic.SendAndReceiveData(sendEditFleetDictionary);

        if (receiveData != "-1") {
            // On success the old entry is dismissed from the port base grid by index, and the
            // fleet is fetched again by the name now in the input field. This must happen before
            // ResetFleetDesigner clears that field.
            m_portBaseGridPanelLogic.DismissFleet(m_portBaseFleetToEdit);

            m_portBaseGridPanelLogic.GetFleet(m_fleetNameInputField.text);

            // Edit mode is cleared before the reset, so ResetFleetDesigner starts a blank fleet
            // instead of loading this one again.
            m_fleetToEdit = "";
            m_portBaseFleetToEdit = -1;

            ResetFleetDesigner();
        }
    }

    /// <summary>
    /// Uses the same name and ship-count checks as EditFleet.
    /// </summary>
    public void CreateFleet() {
        if (m_fleetNameInputField.GetComponent<TMP_InputField>().text.Length <= 0 || m_fleetNameInputField.GetComponent<TMP_InputField>().text.Length > 12 || m_fleetNameInputField.GetComponent<TMP_InputField>().text.Contains(" ")) {
            return;
        }

        if (m_fleetLogic.GetTotalShips() <= 0) {
            return;
        }

        Dictionary<string, string> fleetDictionary = m_fleetLogic.GetFleetDictionary();

        Dictionary<string, string> sendCreateFleetDictionary = new Dictionary<string, string> {
            { "type", "create_fleet" },
            { "token", NetworkingLogic.m_authenticationToken },
            { "fleet", JsonConvert.SerializeObject(fleetDictionary) }
        };

        string receiveData = NetworkingLogic.SendAndReceiveData(sendCreateFleetDictionary);

        if (receiveData != "-1") {
            // The grid fetches the new fleet by the entered name before the reset empties the
            // input field.
            m_portBaseGridPanelLogic.GetFleet(m_fleetNameInputField.text);

            ResetFleetDesigner();

            return;
        }
    }

    /// <summary>
    /// Loads the fleet named by m_fleetToEdit. The reply is keyed by that name, and its entry
    /// builds a new FleetDesignerLogic that replaces the blank one.
    /// </summary>
    public void GetFleetToEdit() {
        Dictionary<string, string> sendGetFleetDictionary = new Dictionary<string, string> {
            { "type", "get/fleet" },
            { "token", NetworkingLogic.m_authenticationToken },
            { "fleet_name", m_fleetToEdit }
        };

        string receiveData = NetworkingLogic.SendAndReceiveData(sendGetFleetDictionary);

        if (receiveData != "-1") {
            Dictionary<string, object> receiveFleetDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(receiveData);

            Dictionary<string, object> fleetInformationDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(receiveFleetDictionary[m_fleetToEdit]));

            m_fleetLogic = new FleetDesignerLogic(fleetInformationDictionary);
            m_fleetLogic.UpdateFleetStats();

            UpdateFleetStatsPanel();

            m_fleetNameInputField.GetComponent<TMP_InputField>().text = m_fleetToEdit;

            // Setting a dropdown's value fires its onValueChanged listener when the value changes,
            // which writes the same value back into m_fleetLogic.
            m_preferredWeaponRangeDropdown.value = m_fleetLogic.GetPreferredWeaponRange();
            m_fleetToTargetDropdown.value = m_fleetLogic.GetFleetToTarget();

            // The captain key comes from the nested captain object and is serialized the same way
            // as in ParseCaptains, so it matches the in-use dictionary's keys. The indexer throws
            // KeyNotFoundException if that captain is missing.
            string captainKey = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(fleetInformationDictionary["captain"]))["captain_key"]);
            CaptainLogic captainLogic = m_inUseCaptainDictionary[captainKey];

            m_fleetLogic.SetCaptainName(captainLogic.GetCaptainKey());

            m_captainNameText.GetComponent<TMP_Text>().text = captainLogic.GetCaptainDisplayName();

            // Moving the captain from the in-use dictionary to the selectable list lets the edited
            // fleet keep it. It is appended, so it appears on the last page.
            m_captainList.Add(captainLogic);
            m_inUseCaptainDictionary.Remove(captainKey);

            SetCaptains();

            m_currentCaptainSelected = m_captainList.Count;

            // When every captain fits on the first page, the last list index is also that
            // captain's slot index, so clicking that slot selects and highlights the fleet's own
            // captain.
            if (m_captainList.Count < m_captainImages.Length) {
                SetCaptainPanelInformation(m_captainList.Count, m_captainList.Count);

                OnCaptainClick(m_captainList.Count - 1);
            }
        }
    }

    /// <summary>
    /// Draws the nine slots from m_fleetLogic. Empty slots hide their count and image; filled slots
    /// show the count and the design sprite, scaled so its longer side is 120.
    /// </summary>
    public void SetInitialFleet() {
        for (int fleetSlot = 0; fleetSlot < 9; fleetSlot++) {
            int shipCount = m_fleetLogic.GetSlotShipCount(fleetSlot);

            Transform fleetSlotCountText = m_fleetSlotPanels[fleetSlot].transform.Find("FleetSlotCountText");
            Transform fleetSlotImage = m_fleetSlotPanels[fleetSlot].transform.Find("FleetSlotImage");

            if (shipCount <= 0) {
                fleetSlotCountText.gameObject.SetActive(false);
                fleetSlotImage.gameObject.SetActive(false);

                continue;
            }

            fleetSlotCountText.GetComponent<TMP_Text>().text = shipCount.ToString();
            fleetSlotCountText.gameObject.SetActive(true);

            // Uses the slot's ship type id from the fleet logic rather than an entry of the
            // available list.
            Sprite shipSprite = Resources.Load<Sprite>("Ships/" + m_fleetLogic.GetSlotShipTypeId(fleetSlot) + "/SE");
            Debug.Log("Ships/" + m_fleetLogic.GetSlotShipTypeId(fleetSlot) + "/SE");

            if (shipSprite) {
                fleetSlotImage.GetComponent<UnityEngine.UI.Image>().GetComponent<RectTransform>().sizeDelta = shipSprite.rect.width > shipSprite.rect.height ? new Vector2(120, shipSprite.rect.height * 120 / shipSprite.rect.width) : new Vector2(shipSprite.rect.width * 120 / shipSprite.rect.height, 120);

                fleetSlotImage.GetComponent<UnityEngine.UI.Image>().sprite = shipSprite;
            }

            fleetSlotImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The dropdown index is cast straight to the enum, so the option order set in
    /// ResetFleetDesigner decides which enum value each choice becomes.
    /// </summary>
    private void PreferredWeaponRangeDropdownValueChanged(Dropdown change) {
        Debug.Log(change.value);

        m_fleetLogic.SetPreferredWeaponRange((FleetDesignerLogic.PreferredWeaponRangeEnum)change.value);
    }

    /// <summary>
    /// Same direct cast as above: "Closest" is index 0, and each later option is the next index.
    /// </summary>
    private void FleetToTargetDropdownValueChanged(Dropdown change) {
        m_fleetLogic.SetFleetToTarget((FleetDesignerLogic.FleetToTargetEnum)change.value);
    }
}
