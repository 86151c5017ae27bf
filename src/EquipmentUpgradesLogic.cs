/*
 * Builds and drives an equipment research screen: during Initialize it fetches tech state,
 * prerequisite flags, equipment definitions and upgrade costs from the server, creates one hidden
 * upgrade panel per researchable weapon, defense or passive addition, and files each panel in a
 * dictionary for its subtype. Clicks on the class and subtype buttons choose which dictionary
 * SetAdditions hands to ChangeAdditions, which hides the previous panels, shows the new ones and
 * refreshes the selected-equipment summary. The item currently under research, read in
 * GetEquipmentInUpgrade, overrides the selection and feeds StartResearchLogic. Server pushes
 * queued through AddAsyncUpdate are drained one per frame in Update, which destroys the finished
 * item's panel, enables the newly unlocked ones and rebuilds the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EquipmentUpgradesLogic : MonoBehaviour, ICommonFunctions {

    /// <summary>
    /// Static so that other components can ask for a research start: setting this flag together
    /// with m_equipmentKey makes the next Update call OnUpgradeClick, which reads that key.
    /// </summary>
    public static bool          m_equipmentChange = false;
    public static string        m_equipmentKey = "";

    /// <summary>
    /// Guards m_asyncUpdatesQueue and m_readyForAsyncUpdate, so enqueuing in AddAsyncUpdate and
    /// dequeuing in PerformAsyncUpdate never touch them at the same time.
    /// </summary>
    private Mutex                           m_equipmentUpgradesMutex;
    private Queue<Dictionary<string, object>>  m_asyncUpdatesQueue;
    private bool                            m_readyForAsyncUpdate;

    public StartResearchLogic               m_startResearchLogic;
    public GameObject                       m_attackAdditionPanel;
    public GameObject                       m_defenseAdditionPanel;
    public GameObject                       m_passiveAdditionPanel;
    /// <summary>
    /// Holds the panels currently on screen. It starts empty, and after the first ChangeAdditions
    /// it refers to the same dictionary object as one of the subtype dictionaries below, not to a
    /// copy.
    /// </summary>
    public Dictionary<string, AdditionUpgradeLogic> m_additions;
    private AdditionUpgradeLogic            m_selectedEquipment;

    public Image                            m_selectedEquipmentImage;
    public TMP_Text                         m_selectedEquipmentName;

    /// <summary>
    /// Class and subclass of the equipment under research, set by GetEquipmentInUpgrade; None means
    /// nothing is being researched.
    /// </summary>
    private AdditionPanelLogic.AdditionType m_equipmentInUpgradeClass;
    private AttackAdditionLogic.WeaponType  m_equipmentInUpgradeWeaponSubClass;
    private DefenseAdditionLogic.DefenseType m_equipmentInUpgradeDefenseSubClass;
    private PassiveAdditionLogic.PassiveType m_equipmentInUpgradePassiveSubClass;
    private string                          m_equipmentInUpgrade = "";
    private double                          m_endTime;

    /// <summary>
    /// Class and subtype the player is currently viewing. Only the subtype field that matches
    /// m_additionType is used by SetAdditions.
    /// </summary>
    private AdditionPanelLogic.AdditionType m_additionType;
    private AttackAdditionLogic.WeaponType  m_weaponType;
    private DefenseAdditionLogic.DefenseType m_defenseType;
    private PassiveAdditionLogic.PassiveType m_passiveAdditionType;

    /// <summary>
    /// Upgrade costs keyed by equipment key; each inner dictionary holds at least "time_to_upgrade"
    /// and "prenium", as read by OnUpgradeClick and GetEquipmentInUpgrade.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> m_equipmentTechUpgradeResources;
    public Dictionary<string, string>       m_equipmentAdditionTech;
    public Dictionary<string, string>       m_equipmentTechHasPrereqs;

    // main panel
    public AttackAdditionUpgradeLogic       m_attackAdditionUpgradePrefab;
    public DefenseAdditionUpgradeLogic      m_defenseAdditionUpgradePrefab;
    public PassiveAdditionUpgradeLogic      m_passiveAdditionUpgradePrefab;
    public Transform                        m_parent;
    /// <summary>
    /// Maps each weapon subtype to the dictionary object held in the matching public field, so
    /// adding to a map entry also fills that field. The defense and passive maps below work the
    /// same way.
    /// </summary>
    private Dictionary<AttackAdditionLogic.WeaponType, Dictionary<string, AdditionUpgradeLogic>> m_attackAdditionToListMap;
    public Dictionary<string, AdditionUpgradeLogic> m_bombs;
    public Dictionary<string, AdditionUpgradeLogic> m_railguns;
    public Dictionary<string, AdditionUpgradeLogic> m_beams;
    public Dictionary<string, AdditionUpgradeLogic> m_missiles;
    public Dictionary<string, AdditionUpgradeLogic> m_drones;
    public Dictionary<string, AdditionUpgradeLogic> m_special;
    private Dictionary<DefenseAdditionLogic.DefenseType, Dictionary<string, AdditionUpgradeLogic>> m_defenseAdditionToListMap;
    public Dictionary<string, AdditionUpgradeLogic> m_shields;
    public Dictionary<string, AdditionUpgradeLogic> m_integrity;
    public Dictionary<string, AdditionUpgradeLogic> m_interception;
    private Dictionary<PassiveAdditionLogic.PassiveType, Dictionary<string, AdditionUpgradeLogic>> m_passiveAdditionToListMap;
    public Dictionary<string, AdditionUpgradeLogic> m_hitRate;
    public Dictionary<string, AdditionUpgradeLogic> m_storage;
    public Dictionary<string, AdditionUpgradeLogic> m_movement;

    public TMP_Text                         m_selectedEquipmentSlotSpaceText;
    public TMP_Text                         m_selectedEquipmentTimePerAdditionText;
    public TMP_Text                         m_selectedEquipmentDMCText;
    private void Start() {
    }

    /// <summary>
    /// Runs on the main thread each frame. A pending research request is handled before at most one
    /// queued server update.
    /// </summary>
    void Update() {

        if(m_equipmentChange) {
            m_equipmentChange = false;
            OnUpgradeClick();
        }

        if(m_readyForAsyncUpdate) {
            PerformAsyncUpdate();
        }
    }

    void OnEnable() {

    }

    /// <summary>
    /// Must run before any click handler or async update, since it creates every dictionary, the
    /// mutex and the queue. The fetch order matters: the Parse methods index
    /// m_equipmentAdditionTech and m_equipmentTechHasPrereqs, and GetEquipmentInUpgrade reads
    /// m_equipmentTechUpgradeResources, so those are filled first.
    /// </summary>
    public void Initialize() {
        m_equipmentUpgradesMutex                    = new Mutex();
        m_asyncUpdatesQueue                         = new Queue<Dictionary<string, object>>();
        m_readyForAsyncUpdate                       = false;

        m_equipmentTechUpgradeResources             = new Dictionary<string, Dictionary<string, string>>();
        m_equipmentAdditionTech                     = new Dictionary<string, string>();
        m_equipmentTechHasPrereqs                   = new Dictionary<string, string>();        

        m_additions                                 = new Dictionary<string, AdditionUpgradeLogic>();
        m_bombs                                     = new Dictionary<string, AdditionUpgradeLogic>();
        m_railguns                                  = new Dictionary<string, AdditionUpgradeLogic>();
        m_beams                                     = new Dictionary<string, AdditionUpgradeLogic>();
        m_missiles                                  = new Dictionary<string, AdditionUpgradeLogic>();
        m_drones                                    = new Dictionary<string, AdditionUpgradeLogic>();
        m_special                                   = new Dictionary<string, AdditionUpgradeLogic>();

        m_attackAdditionToListMap                   = new Dictionary<AttackAdditionLogic.WeaponType, Dictionary<string, AdditionUpgradeLogic>> {
            [AttackAdditionLogic.WeaponType.Bomb]   = m_bombs,
            [AttackAdditionLogic.WeaponType.Railgun] = m_railguns,
            [AttackAdditionLogic.WeaponType.Beam]   = m_beams,
            [AttackAdditionLogic.WeaponType.Missile] = m_missiles,
            [AttackAdditionLogic.WeaponType.Drones]  = m_drones,
            [AttackAdditionLogic.WeaponType.Special] = m_special
        };

        m_shields                                   = new Dictionary<string, AdditionUpgradeLogic>();
        m_integrity                                 = new Dictionary<string, AdditionUpgradeLogic>();
        m_interception                              = new Dictionary<string, AdditionUpgradeLogic>();

        m_defenseAdditionToListMap                  = new Dictionary<DefenseAdditionLogic.DefenseType, Dictionary<string, AdditionUpgradeLogic>> {
            [DefenseAdditionLogic.DefenseType.Shield]   = m_shields,
            [DefenseAdditionLogic.DefenseType.Integrity] = m_integrity,
            [DefenseAdditionLogic.DefenseType.Interception] = m_interception,
        };

        m_hitRate                                   = new Dictionary<string, AdditionUpgradeLogic>();
        m_storage                                   = new Dictionary<string, AdditionUpgradeLogic>();
        m_movement                                  = new Dictionary<string, AdditionUpgradeLogic>();

        m_passiveAdditionToListMap                  = new Dictionary<PassiveAdditionLogic.PassiveType, Dictionary<string, AdditionUpgradeLogic>> {
            [PassiveAdditionLogic.PassiveType.HitRate]      = m_hitRate,
            [PassiveAdditionLogic.PassiveType.StorageAndConsumption]      = m_storage,
            [PassiveAdditionLogic.PassiveType.Movement]     = m_movement
        };

        // Each call adds its server response to a shared dictionary with Add, so a key repeated
        // across the weapon, defense and passive responses throws ArgumentException.
        GetTech("weapon");
        GetTech("defense_addition");
        GetTech("passive_addition");
        GetTechHasPrereqs("weapon");
        GetTechHasPrereqs("defense");
        GetTechHasPrereqs("passive");
        ParseWeaponsInformation();
        ParseDefenseInformation();
        ParsePassiveAdditionInformation();
        GetTechUpgradeRequiredResources("weapon");
        GetTechUpgradeRequiredResources("defense_addition");
        GetTechUpgradeRequiredResources("passive_addition");

        // The view opens on the attack panel with the Bomb subtype; GetEquipmentInUpgrade may
        // switch it to the class of an item already under research.
        m_attackAdditionPanel.SetActive(true);
        m_defenseAdditionPanel.SetActive(false);
        m_passiveAdditionPanel.SetActive(false);

        m_additionType = AdditionPanelLogic.AdditionType.Weapon;
        m_weaponType = AttackAdditionLogic.WeaponType.Bomb;

        GetEquipmentInUpgrade();
    }

    /// <summary>
    /// Only queues the payload and raises the ready flag. The actual UI work waits for Update on
    /// the main thread, where the panels can be destroyed and activated.
    /// </summary>
    public void AddAsyncUpdate(Dictionary<string, object> updatesDictionary) {

        if(!m_equipmentUpgradesMutex.WaitOne()) {
            return;
        }

        m_asyncUpdatesQueue.Enqueue(updatesDictionary);
        m_readyForAsyncUpdate = true;

        m_equipmentUpgradesMutex.ReleaseMutex();
    }

    /// <summary>
    /// Applies one queued update per call. The flag is computed before dequeuing, so with two items
    /// queued, Count is 2 and the flag stays true, and the second item is handled next frame; with
    /// one item, Count is 1 and the flag is cleared.
    /// </summary>
    private void PerformAsyncUpdate() {

        if(!m_equipmentUpgradesMutex.WaitOne()) {
            return;
        }

        try {
            m_readyForAsyncUpdate = m_asyncUpdatesQueue.Count > 1;

            var updatesDictionary = m_asyncUpdatesQueue.Dequeue();
            EquipmentUpgradesAsyncUpdate(updatesDictionary);
        }
        finally {
            // Released in finally so that an exception from a malformed payload in
            // EquipmentUpgradesAsyncUpdate cannot leave the mutex held and block later
            // AddAsyncUpdate calls.
            m_equipmentUpgradesMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Expects "equipment_to_remove_dict" with addition_class, addition_subclass and addition_id,
    /// and "equipments_to_enable_dict" mapping a subclass number (as a string key) to a list of
    /// equipment keys. Each nested value is serialized and deserialized again to turn the untyped
    /// JSON object into a typed dictionary or list.
    /// </summary>
    private void EquipmentUpgradesAsyncUpdate(Dictionary<string, object> updatesDictionary) {

        var equipmentRemoveDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(updatesDictionary["equipment_to_remove_dict"]));
        var additionClass = (AdditionPanelLogic.AdditionType)int.Parse(equipmentRemoveDictionary["addition_class"]);
        var additionSubclass = int.Parse(equipmentRemoveDictionary["addition_subclass"]);
        var additionKey = equipmentRemoveDictionary["addition_id"];
        RemoveEquipmentTech(additionClass, additionSubclass, additionKey);

        var equipmentsToEnableDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(updatesDictionary["equipments_to_enable_dict"]));
        // The unlocked keys are enabled under the class of the removed item, so every entry in
        // this payload is treated as the same class, with only the subclass varying per key.
        foreach(var equipment in equipmentsToEnableDictionary) {
            var equipmentSubclass = int.Parse(equipment.Key);
            var equipmentKeysList = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(equipment.Value));
            foreach(var equipmentKey in equipmentKeysList) {
                EnableEquipmentTech(additionClass, equipmentSubclass, equipmentKey);
            }

        }

        // Rebuilds the visible list after the removal. If the removed key was the one recorded as
        // under research, ChangeSelectedEquipment no longer finds it and falls back to the first
        // panel of that subtype.
        SetAdditions();

        if(m_selectedEquipment != null) {
            m_startResearchLogic.SetPanelInformation(int.Parse(m_equipmentTechUpgradeResources[m_selectedEquipment.GetAdditionKey()]["time_to_upgrade"]), m_equipmentTechUpgradeResources[m_selectedEquipment.GetAdditionKey()]["prenium"], true);
        }

        // Called with true here, matching the branch of GetEquipmentInUpgrade that runs when
        // nothing is under research.
        m_startResearchLogic.SetButtonType(true);
    }

    /// <summary>
    /// Destroys the panel for one finished item and drops it from both the subtype map and the
    /// visible list. The subclass integer is cast to the class's own enum, and a value with no
    /// entry in the matching map makes the indexer throw KeyNotFoundException.
    /// </summary>
    private void RemoveEquipmentTech(AdditionPanelLogic.AdditionType additionType, int additionSubType, string key) {

        Action<Dictionary<string, AdditionUpgradeLogic>, string> delete = (additionMap, additionKey) => {
            // m_additions is often the same dictionary object as additionMap. In that case this
            // first branch destroys and removes the panel, and the second check then finds
            // nothing, so the object is never destroyed twice.
            if(m_additions.ContainsKey(additionKey)) {
                Destroy(m_additions[additionKey].gameObject);
                m_additions.Remove(additionKey);
            }
            if(additionMap.ContainsKey(additionKey)) {
                Destroy(additionMap[additionKey].gameObject);
                additionMap.Remove(additionKey);
            }
            return;
        };

        switch(additionType) {
            // An unknown class, including None, removes nothing.
            default:
                return;
            case AdditionPanelLogic.AdditionType.Weapon: {
                var weaponType = (AttackAdditionLogic.WeaponType)additionSubType;
                delete(m_attackAdditionToListMap[weaponType], key);
                return;
            }
            case AdditionPanelLogic.AdditionType.Defense: {
                var defenseType = (DefenseAdditionLogic.DefenseType)additionSubType;
                delete(m_defenseAdditionToListMap[defenseType], key);
                return;
            }
            case AdditionPanelLogic.AdditionType.Passive: {
                var passiveAdditionType = (PassiveAdditionLogic.PassiveType)additionSubType;
                delete(m_passiveAdditionToListMap[passiveAdditionType], key);
                return;
            }
        }
    }

    /// <summary>
    /// Marks an already created panel as available and refreshes its displayed data. A key with no
    /// panel in that subtype map is skipped silently, because panels only exist for items that
    /// passed the Parse filters.
    /// </summary>
    private void EnableEquipmentTech(AdditionPanelLogic.AdditionType additionType, int additionSubType, string key) {

        Action<Dictionary<string, AdditionUpgradeLogic>, string> enable = (additionMap, additionKey) => {
            if(additionMap.ContainsKey(additionKey)) {
                additionMap[additionKey].SetEnabled(true);
                additionMap[additionKey].SetBaseInformation();
            }
            return;
        };

        switch(additionType) {
            default:
                return;
            case AdditionPanelLogic.AdditionType.Weapon: {
                var weaponType = (AttackAdditionLogic.WeaponType)additionSubType;
                enable(m_attackAdditionToListMap[weaponType], key);
                return;
            }
            case AdditionPanelLogic.AdditionType.Defense: {
                var defenseType = (DefenseAdditionLogic.DefenseType)additionSubType;
                enable(m_defenseAdditionToListMap[defenseType], key);
                return;
            }
            case AdditionPanelLogic.AdditionType.Passive: {
                var passiveAdditionType = (PassiveAdditionLogic.PassiveType)additionSubType;
                enable(m_passiveAdditionToListMap[passiveAdditionType], key);
                return;
            }
        }


    }

    /// <summary>
    /// Reached at the end of GetEquipmentInUpgrade. With nothing under research the view falls back
    /// to the Weapon class, and the first visible panel becomes the selection; FirstOrDefault on an
    /// empty dictionary yields a null Value, which SetSelectedEquipmentInfo ignores.
    /// </summary>
    private void UpdateSelectedEquipmentInfo() {

        m_additionType = (m_equipmentInUpgradeClass == AdditionPanelLogic.AdditionType.None) ? AdditionPanelLogic.AdditionType.Weapon : m_equipmentInUpgradeClass;
        ChangeSelectedEquipment();
        SetAdditions();

        if(m_equipmentInUpgrade == "") {
            m_selectedEquipment = m_additions.FirstOrDefault().Value;
        }

        SetSelectedEquipmentInfo();
    }

    /// <summary>
    /// Sends a "get/&lt;name&gt;_tech" request and merges the reply into m_equipmentAdditionTech.
    /// The Parse filters later treat a value of "0" as eligible for research.
    /// </summary>
    private void GetTech(string additionName) {
        var packetData = new Dictionary<string, string> {
            { "type", "get/" + additionName + "_tech" },
            { "token", NetworkingLogic.m_authenticationToken }
        };

        var receivedTechDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(NetworkingLogic.SendAndReceiveData(packetData));
        foreach(var equipmentTech in receivedTechDictionary) {
            m_equipmentAdditionTech.Add(equipmentTech.Key, equipmentTech.Value);
        }
    }

    /// <summary>
    /// Presence of a key in the reply is what lets an item be parsed at all. Its value, compared
    /// with "1", is the flag handed to each panel's Init method.
    /// </summary>
    private void GetTechHasPrereqs(string additionName) {
        var packetData = new Dictionary<string, string> {
            { "type", "get/" + additionName + "_tech_has_prereqs" },
            { "token", NetworkingLogic.m_authenticationToken }
        };

        var hasTechPrereqsDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(NetworkingLogic.SendAndReceiveData(packetData));
        foreach(var techHasPrereq in hasTechPrereqsDictionary) {
            m_equipmentTechHasPrereqs.Add(techHasPrereq.Key, techHasPrereq.Value);
        }
    }

    /// <summary>
    /// Each reply value is a nested object that is round-tripped through JSON into a string
    /// dictionary, keyed by equipment key.
    /// </summary>
    private void GetTechUpgradeRequiredResources(string additionName) {
        var packetData = new Dictionary<string, string> {
            { "type", "get/" + additionName + "_tech_upgrade_resources" },
            { "token", NetworkingLogic.m_authenticationToken }
        };

        var receivedUpgradeRequiredResourcesDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(packetData));

        foreach(var upgradeInfo in receivedUpgradeRequiredResourcesDictionary) {
            var upgradeInfoDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(upgradeInfo.Value));
            m_equipmentTechUpgradeResources.Add(upgradeInfo.Key, upgradeInfoDictionary);
        }
    }

    /// <summary>
    /// Uses the static m_equipmentKey, not m_selectedEquipment, so the caller must have set that
    /// key to an entry of m_equipmentTechUpgradeResources; a missing key throws, and a non-numeric
    /// "time_to_upgrade" makes int.Parse throw. The current m_additionType is passed as the class
    /// number.
    /// </summary>
    public virtual void OnUpgradeClick() {

        m_startResearchLogic.SetPanelInformation(int.Parse(m_equipmentTechUpgradeResources[m_equipmentKey]["time_to_upgrade"]), m_equipmentTechUpgradeResources[m_equipmentKey]["prenium"], true);
        m_startResearchLogic.SetUpgradeInformation((ushort)m_additionType, m_equipmentKey, "equipment");
    }

    /// <summary>
    /// Copies the selected panel's own sprite and texts into the summary area, so the summary shows
    /// whatever that panel currently displays.
    /// </summary>
    private void SetSelectedEquipmentInfo() {

        if(m_selectedEquipment == null) {
            return;
        }

        m_selectedEquipmentImage.sprite = m_selectedEquipment.m_additionImage.sprite;
        m_selectedEquipmentName.text = m_selectedEquipment.m_additionText.text;
        m_selectedEquipmentSlotSpaceText.text = m_selectedEquipment.GetSlotSpace().ToString();
        m_selectedEquipmentTimePerAdditionText.text = m_selectedEquipment.m_timeText.text;
        m_selectedEquipmentDMCText.text = m_selectedEquipment.GetDMC().ToString();
    }

    /// <summary>
    /// Creates the panel under m_parent and hides it. It is filed under the subtype the panel
    /// itself reports, not one taken from the caller, so the filing follows the panel's own reading
    /// of the data.
    /// </summary>
    private void ParseWeapon(string key, Dictionary<string, string> weaponDictionary) {

        var weaponPanel = Instantiate(m_attackAdditionUpgradePrefab, m_parent).InitAttackAdditionUpgradeLogic(key, weaponDictionary, m_equipmentTechHasPrereqs[key] == "1");
        weaponPanel.gameObject.SetActive(false);

        var weaponType = weaponPanel.GetWeaponType();
        m_attackAdditionToListMap[weaponType].Add(key, weaponPanel);
    }

    /// <summary>
    /// Only items with obtained_through_blueprint "0", tech value "0" and an entry in the
    /// prerequisite reply get a panel. Every key in the weapons reply must also exist in
    /// m_equipmentAdditionTech, or the lookup throws before the prerequisite check runs.
    /// </summary>
    private void ParseWeaponsInformation() {

        var packetData = new Dictionary<string, string> {
            { "type", "get/weapons_information" },
            { "token", NetworkingLogic.m_authenticationToken }
        };

        var weaponsInformationDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(packetData));

        foreach(var weaponInfo in weaponsInformationDictionary) {
            var weaponDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(weaponInfo.Value));
            if(weaponDictionary["obtained_through_blueprint"] == "0" &&
               m_equipmentAdditionTech[weaponInfo.Key] == "0" && m_equipmentTechHasPrereqs.ContainsKey(weaponInfo.Key)) {
                ParseWeapon(weaponInfo.Key, weaponDictionary);
            }
        }
    }

    /// <summary>
    /// Same steps as ParseWeapon, filing the panel under its reported defense subtype.
    /// </summary>
    private void ParseDefense(string key, Dictionary<string, string> defenseDictionary) {

        var defensePanel = Instantiate(m_defenseAdditionUpgradePrefab, m_parent).InitDefenseAdditionUpgradeLogic(key, defenseDictionary, m_equipmentTechHasPrereqs[key] == "1");
        defensePanel.gameObject.SetActive(false);

        var defenseType = defensePanel.GetDefenseType();
        m_defenseAdditionToListMap[defenseType].Add(key, defensePanel);
    }

    /// <summary>
    /// Applies the same three-part filter as ParseWeaponsInformation to the defenses reply.
    /// </summary>
    private void ParseDefenseInformation() {

        var packetData = new Dictionary<string, string> {
            { "type", "get/defenses_information" },
            { "token", NetworkingLogic.m_authenticationToken }
        };

        var defensesInformationDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(packetData));

        foreach(var defenseInfo in defensesInformationDictionary) {
            var defenseDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(defenseInfo.Value));
            if(defenseDictionary["obtained_through_blueprint"] == "0" &&
               m_equipmentAdditionTech[defenseInfo.Key] == "0" && m_equipmentTechHasPrereqs.ContainsKey(defenseInfo.Key)) {
                ParseDefense(defenseInfo.Key, defenseDictionary);
            }
        }
    }

    /// <summary>
    /// Same steps as ParseWeapon, filing the panel under its reported passive subtype.
    /// </summary>
    private void ParsePassiveAddition(string key, Dictionary<string, string> passiveAdditionDictionary) {

        var passiveAdditionPanel = Instantiate(m_passiveAdditionUpgradePrefab, m_parent).InitPassiveAdditionUpgradeLogic(key, passiveAdditionDictionary, m_equipmentTechHasPrereqs[key] == "1");
        passiveAdditionPanel.gameObject.SetActive(false);

        var passiveAdditionType = passiveAdditionPanel.GetPassiveAdditionType();
        m_passiveAdditionToListMap[passiveAdditionType].Add(key, passiveAdditionPanel);
    }

    /// <summary>
    /// Applies the same three-part filter as ParseWeaponsInformation to the passive additions
    /// reply.
    /// </summary>
    private void ParsePassiveAdditionInformation() {

        var packetData = new Dictionary<string, string> {
            { "type", "get/passive_additions_information" },
            { "token", NetworkingLogic.m_authenticationToken }
        };

        var passiveAdditionsInformationDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(packetData));

        foreach(var passiveAdditionInfo in passiveAdditionsInformationDictionary) {
            var passiveAdditionDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(passiveAdditionInfo.Value));
            if(passiveAdditionDictionary["obtained_through_blueprint"] == "0" &&
               m_equipmentAdditionTech[passiveAdditionInfo.Key] == "0" && m_equipmentTechHasPrereqs.ContainsKey(passiveAdditionInfo.Key)) {
                ParsePassiveAddition(passiveAdditionInfo.Key, passiveAdditionDictionary);
            }
        }
    }

    /// <summary>
    /// Asks the server which item is under research. An empty "upgrade_key" means none, and the
    /// research panel is then set up from the selected item's cost. Either way, the view switches
    /// to the in-research subtype when there is one and the selection is refreshed.
    /// </summary>
    public void GetEquipmentInUpgrade() {
        var packetData = new Dictionary<string, string> {
            { "type", "get/equipment_in_upgrade" },
            { "token", NetworkingLogic.m_authenticationToken }
        };

        var receivedEquipmentInUpgradeDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(NetworkingLogic.SendAndReceiveData(packetData));
        if(receivedEquipmentInUpgradeDictionary["upgrade_key"] != "") {
            m_equipmentInUpgrade = receivedEquipmentInUpgradeDictionary["upgrade_key"];
            m_equipmentInUpgradeClass = (AdditionPanelLogic.AdditionType)int.Parse(receivedEquipmentInUpgradeDictionary["addition_class"]);

            m_additionType = m_equipmentInUpgradeClass;
            switch(m_equipmentInUpgradeClass) {
                case AdditionPanelLogic.AdditionType.Weapon: {
                    m_equipmentInUpgradeWeaponSubClass = (AttackAdditionLogic.WeaponType)int.Parse(receivedEquipmentInUpgradeDictionary["addition_subclass"]);
                    break;
                }
                case AdditionPanelLogic.AdditionType.Defense: {
                    m_equipmentInUpgradeDefenseSubClass = (DefenseAdditionLogic.DefenseType)int.Parse(receivedEquipmentInUpgradeDictionary["addition_subclass"]);
                    break;
                }
                case AdditionPanelLogic.AdditionType.Passive: {
                    m_equipmentInUpgradePassiveSubClass = (PassiveAdditionLogic.PassiveType)int.Parse(receivedEquipmentInUpgradeDictionary["addition_subclass"]);
                    break;
                }
            }
            // The end time is parsed as a double and truncated to int for SetPanelInformation,
            // which receives false here. The idle branch passes the cost's time_to_upgrade with
            // true instead.
            m_endTime = double.Parse(receivedEquipmentInUpgradeDictionary["upgrade_end_time"]);
            m_startResearchLogic.SetUpgradeInformation((ushort)m_equipmentInUpgradeClass, m_equipmentInUpgrade, "equipment");
            m_startResearchLogic.SetButtonType(false);
            // Requires the in-research key to appear in the cost dictionary, which is why
            // Initialize fetches costs before calling this method.
            m_startResearchLogic.SetPanelInformation((int)(m_endTime), m_equipmentTechUpgradeResources[m_equipmentInUpgrade]["prenium"], false);
        } else {
            m_equipmentInUpgrade = "";
            m_equipmentInUpgradeClass = AdditionPanelLogic.AdditionType.None;
            m_endTime = 0;
            m_startResearchLogic.SetButtonType(true);

            if(m_selectedEquipment != null) {
                m_startResearchLogic.SetPanelInformation(int.Parse(m_equipmentTechUpgradeResources[m_selectedEquipment.GetAdditionKey()]["time_to_upgrade"]), m_equipmentTechUpgradeResources[m_selectedEquipment.GetAdditionKey()]["prenium"], true);
            }
        }

        // With class None no case matches, so the subtype fields keep their current values, for
        // example Bomb from Initialize.
        switch(m_equipmentInUpgradeClass) {
            case AdditionPanelLogic.AdditionType.Weapon:
                m_weaponType = m_equipmentInUpgradeWeaponSubClass;
                break;
            case AdditionPanelLogic.AdditionType.Defense:
                m_defenseType = m_equipmentInUpgradeDefenseSubClass;
                break;
            case AdditionPanelLogic.AdditionType.Passive:
                m_passiveAdditionType = m_equipmentInUpgradePassiveSubClass;
                break;
        }

        UpdateSelectedEquipmentInfo();
    }

    /// <summary>
    /// 0, 1 and 2 select Weapon, Defense and Passive, and each resets the subtype to the first tab.
    /// Any other value leaves the panels and the class unchanged but still rebuilds the list.
    /// </summary>
    public void OnAdditionTypeClicked(int additionTypeClicked) {

        if(additionTypeClicked == 0) {
            m_attackAdditionPanel.SetActive(true);
            m_defenseAdditionPanel.SetActive(false);
            m_passiveAdditionPanel.SetActive(false);
            m_additionType = AdditionPanelLogic.AdditionType.Weapon;
            m_weaponType = AttackAdditionLogic.WeaponType.Bomb;
        } else if (additionTypeClicked == 1) {
            m_attackAdditionPanel.SetActive(false);
            m_defenseAdditionPanel.SetActive(true);
            m_passiveAdditionPanel.SetActive(false);
            m_additionType = AdditionPanelLogic.AdditionType.Defense;
            m_defenseType = DefenseAdditionLogic.DefenseType.Shield;
        } else if (additionTypeClicked == 2) {
            m_attackAdditionPanel.SetActive(false);
            m_defenseAdditionPanel.SetActive(false);
            m_passiveAdditionPanel.SetActive(true);
            m_additionType = AdditionPanelLogic.AdditionType.Passive;
            m_passiveAdditionType = PassiveAdditionLogic.PassiveType.HitRate;
        }

        SetAdditions();
    }

    /// <summary>
    /// The int is cast straight to the enum, so a button value with no entry in the map makes
    /// SetAdditions throw KeyNotFoundException.
    /// </summary>
    public void OnWeaponTypeClicked(int weaponTypeClicked) {
        m_weaponType = (AttackAdditionLogic.WeaponType)weaponTypeClicked;

        SetAdditions();
    }

    public void OnDefenseTypeClicked(int defenseTypeClicked) {
        m_defenseType = (DefenseAdditionLogic.DefenseType)defenseTypeClicked;

        SetAdditions();
    }

    public void OnPassiveTypeClicked(int passiveTypeClicked) {
        m_passiveAdditionType = (PassiveAdditionLogic.PassiveType)passiveTypeClicked;

        SetAdditions();
    }

    /// <summary>
    /// While something is under research, this forces the subtype field of that class back to the
    /// research subclass and selects the research panel, or that subtype's first panel if the key
    /// is absent. Example: with a Missile under research, clicking the Beam tab still shows the
    /// beam panels, because SetAdditions already picked m_beams, but m_weaponType is reset to
    /// Missile and the summary keeps showing the missile.
    /// </summary>
    private void ChangeSelectedEquipment() {

        switch(m_equipmentInUpgradeClass) {
            // With nothing under research this returns without touching the selection, and
            // ChangeAdditions then picks the first visible panel.
            default:
                return;
            case AdditionPanelLogic.AdditionType.Weapon: {
                m_weaponType = m_equipmentInUpgradeWeaponSubClass;
                var weaponType = m_weaponType;
                m_selectedEquipment = (m_attackAdditionToListMap[weaponType].ContainsKey(m_equipmentInUpgrade)) ?
                    m_attackAdditionToListMap[weaponType][m_equipmentInUpgrade] : m_attackAdditionToListMap[weaponType].FirstOrDefault().Value;
                return;
            }
            case AdditionPanelLogic.AdditionType.Defense: {
                m_defenseType = m_equipmentInUpgradeDefenseSubClass;
                var defenseType = m_defenseType;
                m_selectedEquipment = (m_defenseAdditionToListMap[defenseType].ContainsKey(m_equipmentInUpgrade)) ?
                    m_defenseAdditionToListMap[defenseType][m_equipmentInUpgrade] : m_defenseAdditionToListMap[defenseType].FirstOrDefault().Value;
                return;
            }
            case AdditionPanelLogic.AdditionType.Passive: {
                m_passiveAdditionType = m_equipmentInUpgradePassiveSubClass;
                var passiveAdditionType = m_passiveAdditionType;
                m_selectedEquipment = (m_passiveAdditionToListMap[passiveAdditionType].ContainsKey(m_equipmentInUpgrade)) ?
                    m_passiveAdditionToListMap[passiveAdditionType][m_equipmentInUpgrade] : m_passiveAdditionToListMap[passiveAdditionType].FirstOrDefault().Value;
                return;
            }
        }
    }

    /// <summary>
    /// The order matters: the old panels are hidden through the previous m_additions before the
    /// reference is replaced, and ChangeSelectedEquipment runs before the empty-key check so that
    /// an item under research keeps priority over the first panel.
    /// </summary>
    public void ChangeAdditions(Dictionary<string, AdditionUpgradeLogic> additions) {

        foreach(var addition in m_additions.Values) {
            addition.gameObject.SetActive(false);
        }

        ChangeSelectedEquipment();

        // Stores the caller's dictionary itself, not a copy, so later removals from that subtype
        // map also change the visible list.
        m_additions = additions;
        if(m_equipmentInUpgrade == "") {
            m_selectedEquipment = m_additions.FirstOrDefault().Value;
        }

        SetSelectedEquipmentInfo();

        // Each shown panel is re-parented under m_parent and given unit scale before being
        // activated, so it is laid out in the list container.
        foreach(AdditionUpgradeLogic addition in additions.Values) {
            addition.transform.SetParent(m_parent);
            addition.transform.localScale = Vector2.one;
            addition.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Chooses the subtype dictionary from m_additionType and the matching subtype field. For class
    /// None nothing is shown, and the previous panels stay as they were.
    /// </summary>
    private void SetAdditions() {
        switch(m_additionType) {
            default:
                return;
            case AdditionPanelLogic.AdditionType.Weapon: {
                ChangeAdditions(m_attackAdditionToListMap[m_weaponType]);
                return;
            }
            case AdditionPanelLogic.AdditionType.Defense: {
                ChangeAdditions(m_defenseAdditionToListMap[m_defenseType]);
                return;
            }
            case AdditionPanelLogic.AdditionType.Passive: {
                ChangeAdditions(m_passiveAdditionToListMap[m_passiveAdditionType]);
                return;
            }
        }
    }
}
