/*
 * Builds and runs the ship research list. Initialize loads tech flags, prerequisite flags, ship
 * data and upgrade costs from the server, creates one hidden ShipUpgradeLogic per eligible ship
 * filed under its class, then asks which ship is being upgraded. Showing a class points m_ships at
 * that class's dictionary, activates its entries and copies the selected ship's stats into the
 * detail panel, while StartResearchLogic gets time, premium cost and button state. Updates passed
 * to AddAsyncUpdate are queued under a mutex and applied one per frame in Update. Other code
 * requests the upgrade panel by setting the static m_shipKey and m_shipChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Threading;

public class ShipUpgradesLogic : MonoBehaviour, ICommonFunctions
{
  /// <summary>
  /// Guards m_asyncUpdatesQueue and m_readyForAsyncUpdate; both are read or changed only while it
  /// is held.
  /// </summary>
  private Mutex m_shipUpgradesMutex;
  private Queue<Dictionary<string, object>> m_asyncUpdatesQueue;
  private bool m_readyForAsyncUpdate;
  private string m_shipInUpgrade = "";
  public StartResearchLogic m_startResearchLogic;
  public static bool m_shipChange = false;
  public static string m_shipKey = "";
  public Button m_frigateButton, m_cruiserButton, m_heavyButton, m_auxiliaryButton, m_titanButton, m_specialButton;
  /// <summary>
  /// Owns the per-class dictionaries; after the first SetShips, m_ships is not a separate list but
  /// the same dictionary object as the shown class's entry.
  /// </summary>
  private Dictionary<ShipLogic.ShipClass, Dictionary<string, ShipUpgradeLogic>> m_shipClassToListMap;
  public Dictionary<string, ShipUpgradeLogic> m_ships, m_frigates, m_cruisers, m_heavies, m_auxiliaries, m_titans, m_specials;
  public Dictionary<string, Dictionary<string, string>> m_shipTechUpgradeResources;
  public Dictionary<string, string> m_shipTech, m_shipTechHasPrereqs;
  private ShipLogic.ShipClass m_shipClass;
  public ShipUpgradeLogic m_shipUpgradePrefab;
  public Transform m_parent;
  private ShipUpgradeLogic m_selectedShip;
  public Image m_selectedShipImage;
  public TMP_Text m_selectedShipName, m_selectedShipSlotSpaceText,
    m_selectedShipTimePerShipText, m_selectedShipShieldsText, m_selectedShipIntegrityText,
    m_selectedShipMovementText, m_selectedShipStorageText;
  private ShipLogic.ShipClass m_shipInUpgradeClass;
  private double m_endTime;

  // Start is called before the first frame update
  private void Start()
  {

  }

  // Update is called once per frame
  private void Update()
  {
    if (m_shipChange)
    {
      m_shipChange = false;
      OnUpgradeClick();
    }
    if (m_readyForAsyncUpdate)
    {
      PerformAsyncUpdate();
    }
  }

  private void OnEnable()
  {
  }

  public void Initialize()
  {
    m_shipUpgradesMutex = new Mutex();
    m_asyncUpdatesQueue = new Queue<Dictionary<string, object>>();
    m_readyForAsyncUpdate = false;
    m_ships = new Dictionary<string, ShipUpgradeLogic>();
    m_frigates = new Dictionary<string, ShipUpgradeLogic>();
    m_cruisers = new Dictionary<string, ShipUpgradeLogic>();
    m_heavies = new Dictionary<string, ShipUpgradeLogic>();
    m_specials = new Dictionary<string, ShipUpgradeLogic>();
    m_auxiliaries = new Dictionary<string, ShipUpgradeLogic>();
    m_titans = new Dictionary<string, ShipUpgradeLogic>();

    m_shipClassToListMap = new Dictionary<ShipLogic.ShipClass, Dictionary<string, ShipUpgradeLogic>>()
    {
      { ShipLogic.ShipClass.Frigate, m_frigates },
      { ShipLogic.ShipClass.Cruiser, m_cruisers },
      { ShipLogic.ShipClass.Heavy, m_heavies },
      { ShipLogic.ShipClass.Auxiliary, m_auxiliaries },
      { ShipLogic.ShipClass.Titan, m_titans },
      { ShipLogic.ShipClass.Special, m_specials }
    };

    // Order matters: ParseShipsInformation indexes m_shipTech and m_shipTechHasPrereqs, and
    // GetShipInUpgrade reads m_shipTechUpgradeResources and needs the parsed ships to pick a
    // selection.
    m_shipTech = GetTech();
    m_shipTechHasPrereqs = GetTechHasPrereqs();

    ParseShipsInformation();
    m_shipTechUpgradeResources = GetTechUpgradeRequiredResources();

    GetShipInUpgrade();
  }

  public void AddAsyncUpdate(Dictionary<string, object> updatesDictionary)
  {
    if (!m_shipUpgradesMutex.WaitOne())
    {
      return;
    }
    // Queued updates keep their arrival order and are drained one per frame by PerformAsyncUpdate.
    m_asyncUpdatesQueue.Enqueue(updatesDictionary);
    m_readyForAsyncUpdate = true;
    m_shipUpgradesMutex.ReleaseMutex();
  }

  private void PerformAsyncUpdate()
  {
    if (!m_shipUpgradesMutex.WaitOne())
    {
      return;
    }
    // Computed before the dequeue: with 3 queued the flag stays true and 2 remain; with 1 queued
    // it turns false and the queue empties, so one update runs per frame.
    m_readyForAsyncUpdate = m_asyncUpdatesQueue.Count > 1;
    Dictionary<string, object> updatesDictionary = m_asyncUpdatesQueue.Dequeue();
    ShipUpgradesAsyncUpdate(updatesDictionary);
    m_shipUpgradesMutex.ReleaseMutex();
  }

  private void ShipUpgradesAsyncUpdate(Dictionary<string, object> updatesDictionary)
  {
    // The value arrives as a general object, so serializing and deserializing it again turns it
    // into a string dictionary; "ship_class" holds the enum's integer as text.
    var shipToRemoveDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(updatesDictionary["ship_to_remove_dict"]));
    ShipLogic.ShipClass shipClass = (ShipLogic.ShipClass)int.Parse(shipToRemoveDictionary["ship_class"]);
    string shipKey = shipToRemoveDictionary["ship_key"];
    RemoveShipTech(shipClass, shipKey);

    var shipsToEnableDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(updatesDictionary["ships_to_enable_dict"]));
    foreach (var pair in shipsToEnableDictionary)
    {
      ShipLogic.ShipClass classToEnable = (ShipLogic.ShipClass)int.Parse(pair.Key);
      var shipKeyList = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(pair.Value));
      foreach (string keyToEnable in shipKeyList)
      {
        EnableShipTech(classToEnable, keyToEnable);
      }
    }

    // Reselects after the change, since the removed ship's GameObject has been destroyed and may
    // have been the selected one.
    UpdateSelectedShipInfo();

    if (m_selectedShip)
    {
      m_startResearchLogic.SetPanelInformation(int.Parse(m_shipTechUpgradeResources[m_selectedShip.GetShipKey()]["time_to_upgrade"]),
        m_shipTechUpgradeResources[m_selectedShip.GetShipKey()]["prenium"], true);
    }
    m_startResearchLogic.SetButtonType(true);
  }

  private void RemoveShipTech(ShipLogic.ShipClass shipClass, string key)
  {
    // Because m_ships is usually the same dictionary as the shown class's entry, this branch can
    // already remove the key; the second ContainsKey check then fails, so the object is destroyed
    // only once.
    if (m_ships.ContainsKey(key))
    {
      GameObject.Destroy(m_ships[key].gameObject);
      m_ships.Remove(key);
    }

    if (m_shipClassToListMap[shipClass].ContainsKey(key))
    {
      GameObject.Destroy(m_shipClassToListMap[shipClass][key].gameObject);
      m_shipClassToListMap[shipClass].Remove(key);
    }



  }

  private void EnableShipTech(ShipLogic.ShipClass shipClass, string key)
  {
    // Keys not in the class dictionary, such as ships filtered out by ParseShipsInformation, are
    // ignored.
    if (m_shipClassToListMap[shipClass].ContainsKey(key))
    {
      m_shipClassToListMap[shipClass][key].SetEnabled(true);
      m_shipClassToListMap[shipClass][key].SetShip();
    }
  }

  private void UpdateSelectedShipInfo()
  {
    // Shows the class of the ship being upgraded, or Frigate when none is in progress.
    m_shipClass = m_shipInUpgradeClass != ShipLogic.ShipClass.None ? m_shipInUpgradeClass : ShipLogic.ShipClass.Frigate;
    SetShips();
    // The empty-key test comes first so the map is never indexed with ShipClass.None; otherwise
    // the first entry of m_ships is chosen, or null when the class has no ships.
    m_selectedShip = m_shipInUpgrade != "" && m_shipClassToListMap[m_shipInUpgradeClass].ContainsKey(m_shipInUpgrade) ? 
      m_shipClassToListMap[m_shipInUpgradeClass][m_shipInUpgrade] : m_ships.FirstOrDefault().Value;
    SetSelectedShipInfo();
  }

  public Dictionary<string, string> GetTech()
  {
    var getShipTechInformationDictionary = new Dictionary<string, string>();
    getShipTechInformationDictionary.Add("type", "get/ship_tech");
    getShipTechInformationDictionary.Add("token", NetworkingLogic.m_authenticationToken);

    var response = NetworkingLogic.SendAndReceiveData(getShipTechInformationDictionary);
    // Maps each ship key to a flag string; ParseShipsInformation lists a ship only when its flag
    // is "0".
    return JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
  }

  public Dictionary<string, string> GetTechHasPrereqs()
  {
    var getShipTechInformationDictionary = new Dictionary<string, string>();
    getShipTechInformationDictionary.Add("type", "get/ship_tech_has_prereqs");
    getShipTechInformationDictionary.Add("token", NetworkingLogic.m_authenticationToken);

    var response = NetworkingLogic.SendAndReceiveData(getShipTechInformationDictionary);
    // A value of "1" marks a ship that has prerequisites and is passed on to
    // ShipUpgradeLogic.Init.
    return JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
  }

  public Dictionary<string, Dictionary<string, string>> GetTechUpgradeRequiredResources()
  {
    var getShipTechInformationDictionary = new Dictionary<string, string>();
    getShipTechInformationDictionary.Add("type", "get/ship_tech_upgrade_resources");
    getShipTechInformationDictionary.Add("token", NetworkingLogic.m_authenticationToken);

    var response = NetworkingLogic.SendAndReceiveData(getShipTechInformationDictionary);
    var deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);
    var shipTechUpgradeResources = new Dictionary<string, Dictionary<string, string>>();

    foreach (var keyvalue in deserializedResponse)
    {
      // Each nested value is round-tripped through JSON into a string dictionary; other methods
      // read its "time_to_upgrade" (parsed as int) and "prenium" entries.
      var shipUpgradeResourcesDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(keyvalue.Value));
      shipTechUpgradeResources.Add(keyvalue.Key, shipUpgradeResourcesDictionary);
    }

    return shipTechUpgradeResources;
  }

  public void OnUpgradeClick()
  {
    // m_shipKey must be a key of m_shipTechUpgradeResources; the class sent with it is the one
    // currently shown, not one looked up from the key.
    m_startResearchLogic.SetPanelInformation(int.Parse(m_shipTechUpgradeResources[m_shipKey]["time_to_upgrade"]), 
      m_shipTechUpgradeResources[m_shipKey]["prenium"], true);
    m_startResearchLogic.SetUpgradeInformation((ushort)m_shipClass, m_shipKey, "ship");
  }


  private void ParseShip(string shipKey, Dictionary<string, string> shipDictionary)
  {
    // Create instance of prefab, set the key used for the text we use to query from the text assets
    var shipUpgradeObject = Instantiate(m_shipUpgradePrefab, m_parent).Init(shipKey, shipDictionary, m_shipTechHasPrereqs[shipKey] == "1");
    // Stays hidden until ChangeShips shows its class.
    shipUpgradeObject.gameObject.SetActive(false);

    // Store ship in ship class category
    var shipClass = shipUpgradeObject.GetShipClass();
    m_shipClassToListMap[shipClass].Add(shipKey, shipUpgradeObject);
  }

  private void ParseShipsInformation()
  {
    var getShipsInformationDictionary = new Dictionary<string, string>();
    getShipsInformationDictionary.Add("type", "get/ships_information");
    getShipsInformationDictionary.Add("token", NetworkingLogic.m_authenticationToken);

    var response = NetworkingLogic.SendAndReceiveData(getShipsInformationDictionary);
    var deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);

    foreach (KeyValuePair<string, object> pair in deserializedResponse)
    {
      var shipDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(pair.Value));
      // Skip ship if we dont have it, unrevealed through blueprint, or enabled already
      if (shipDictionary["obtained_through_blueprint"] == "0" && m_shipTech[pair.Key] == "0")
      {
        // Both flags must be exactly "0"; any other text for either one leaves the ship out of
        // every list.
        ParseShip(pair.Key, shipDictionary);
      }
    }
  }

  public void GetShipInUpgrade()
  {
    var getShipInUpgradeDictionary = new Dictionary<string, string>();
    getShipInUpgradeDictionary.Add("type", "get/ship_in_upgrade");
    getShipInUpgradeDictionary.Add("token", NetworkingLogic.m_authenticationToken);

    var response = NetworkingLogic.SendAndReceiveData(getShipInUpgradeDictionary);
   
    var deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
    // An empty "upgrade_key" means nothing is being researched; otherwise the response also
    // carries "ship_class" and "upgrade_end_time".
    if (deserializedResponse["upgrade_key"] != "")
    {
      m_shipInUpgrade = deserializedResponse["upgrade_key"];
      m_shipInUpgradeClass = (ShipLogic.ShipClass)int.Parse(deserializedResponse["ship_class"]);
      m_shipClass = m_shipInUpgradeClass;
      m_endTime = double.Parse(deserializedResponse["upgrade_end_time"]);


      m_startResearchLogic.SetUpgradeInformation((ushort)m_shipInUpgradeClass, m_shipInUpgrade, "ship");
      m_startResearchLogic.SetButtonType(false);
      // The end time is truncated to int before being passed on; SetButtonType gets false while an
      // upgrade is running and true when none is.
      m_startResearchLogic.SetPanelInformation((int)m_endTime, m_shipTechUpgradeResources[m_shipInUpgrade]["prenium"], false);
    }
    else
    {
      m_shipInUpgrade = "";
      m_shipInUpgradeClass = ShipLogic.ShipClass.None;
      m_endTime = 0f;
      m_startResearchLogic.SetButtonType(true);

      // On the call from Initialize no ship is selected yet, so this is skipped and
      // UpdateSelectedShipInfo below makes the first selection.
      if (m_selectedShip)
      {
        m_startResearchLogic.SetPanelInformation(int.Parse(m_shipTechUpgradeResources[m_selectedShip.GetShipKey()]["time_to_upgrade"]),
          m_shipTechUpgradeResources[m_selectedShip.GetShipKey()]["prenium"], true);
      }

    }

    UpdateSelectedShipInfo();
  }

  public void OnShipClassClick(int shipClassClicked)
  {
    // The int comes from the UI and must match a ShipClass that is a key in m_shipClassToListMap,
    // so None is not valid here.
    m_shipClass = (ShipLogic.ShipClass)shipClassClicked;
    SetShips();
  }

  public void ChangeShips(Dictionary<string, ShipUpgradeLogic> ships)
  {
    // Deactivate all ships
    foreach (var shipUpgradeLogic in m_ships.Values)
    {
      shipUpgradeLogic.gameObject.SetActive(false);
    }

    // Stores a reference, not a copy, so later removals in RemoveShipTech affect both this and the
    // class entry.
    m_ships = ships;
    Debug.Log(m_ships.Count);

    m_selectedShip = m_shipInUpgrade != "" && m_shipClassToListMap[m_shipInUpgradeClass].ContainsKey(m_shipInUpgrade) ? 
      m_shipClassToListMap[m_shipInUpgradeClass][m_shipInUpgrade] : m_ships.FirstOrDefault().Value;
    SetSelectedShipInfo();

    foreach (var shipLogic in ships)
    {
      // Reparents each entry under m_parent and resets its scale to one before it is shown.
      shipLogic.Value.transform.SetParent(m_parent);
      shipLogic.Value.transform.localScale = Vector2.one;
      // Activate all ships in the current dictionary
      shipLogic.Value.gameObject.SetActive(true);
    }
  }

  private void SetSelectedShipInfo()
  {
    if (m_selectedShip == null)
    {
      return;
    }
    // Copying image and resizing image
    var shipSprite = m_selectedShip.m_shipImage.sprite;
    if (shipSprite)
    {
      // Fits the sprite in a 70-unit box, keeping its aspect: a 200x100 sprite becomes 70x35, a
      // 50x100 one 35x70, and a square one 70x70.
      m_selectedShipImage.GetComponent<Image>().GetComponent<RectTransform>().sizeDelta =
        shipSprite.rect.width > shipSprite.rect.height ? new Vector2(70, shipSprite.rect.height * 70 / shipSprite.rect.width)
        : new Vector2(shipSprite.rect.width * 70 / shipSprite.rect.height, 70);
      m_selectedShipImage.GetComponent<Image>().sprite = shipSprite;
    }

    // Copying text
    m_selectedShipName.text = m_selectedShip.m_shipName.text;
    m_selectedShipSlotSpaceText.text = m_selectedShip.GetSlotSpace().ToString();
    m_selectedShipTimePerShipText.text = m_selectedShip.m_time.text;
    m_selectedShipShieldsText.text = m_selectedShip.m_shields.text;
    m_selectedShipIntegrityText.text = m_selectedShip.m_integrity.text;
    m_selectedShipMovementText.text = m_selectedShip.m_movement.text;
    m_selectedShipStorageText.text = m_selectedShip.m_storage.text;
  }

  private void SetShips()
  {
    ChangeShips(m_shipClassToListMap[m_shipClass]);
  }
}
