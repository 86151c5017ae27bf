/*
 * Builds a paged catalog of ship additions (weapons, defenses and passives) and drives a five-slot
 * picker for it. Initialize asks the server, per category, first for the player's unlock flags and
 * then for every item, and sorts each item into a list for its sub-type through a type-to-list
 * map. The current category, sub-type and page are shared state. Each click handler changes some
 * of that state and then calls SetPanel, which draws items m_page*5 to m_page*5+4 of the chosen
 * list. Clicking an unlocked slot passes its addition to ShipDesigner.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AdditionPanelLogic : MonoBehaviour
{

    /// <summary>
    /// This and the next two fields are the category containers. Exactly one of them is active at a
    /// time; Initialize and OnAdditionTypeClicked set which one.
    /// </summary>
    public GameObject AttackAdditionPanel;
    public GameObject DefenseAdditionPanel;
    public GameObject PassiveAdditionPanel;
    /// <summary>
    /// Holds the addition from the slot clicked last, and is set even when that addition is locked.
    /// Only unlocked ones are sent on to ShipDesigner.
    /// </summary>
    public AdditionLogic m_selectedAddition;
    /// <summary>
    /// Each of these fields holds the last page index of one sub-type. Initialize computes them
    /// once as (Count - 1) / 5, so 7 items give 1 and 5 items give 0. IncreasePage compares m_page
    /// against them, and nothing here recomputes them after Initialize.
    /// </summary>
    private int m_bombMaxPages;
    private int m_railgunMaxPages;
    private int m_beamMaxPages;
    private int m_missileMaxPages;
    private int m_dronesMaxPages;
    private int m_specialMaxPages;
    private int m_shieldMaxPages;
    private int m_integrityMaxPages;
    private int m_interceptionMaxPages;
    private int m_hitRateMaxPages;
    private int m_storageMaxPages;
    private int m_movementMaxPages;
    /// <summary>
    /// The numbering matches the argument of OnAdditionTypeClicked (0, 1, 2). SetPanel and
    /// ToggleAdditionsPanel have no branch for None, while IncreasePage treats any value that is
    /// not Weapon or Defense as Passive.
    /// </summary>
    public enum AdditionType:  ushort
    {
        Weapon = 0,
        Defense = 1,
        Passive = 2,
        None = 254,
    };
    /// <summary>
    /// This is the current category. The sub-type fields that follow each hold the selection for
    /// one category, and only the current category's one is read. Initialize sets Weapon and Bomb;
    /// the defense sub-type keeps the enum's default value until a defense tab is clicked.
    /// </summary>
    private AdditionType m_additionType;
    private AttackAdditionLogic.WeaponType m_weaponType;
    private DefenseAdditionLogic.DefenseType m_defenseType;
    private PassiveAdditionLogic.PassiveType m_passiveAdditionType;
    /// <summary>
    /// Zero-based page within the current sub-type's list, shared by all categories. Every category
    /// or sub-type change sets it back to 0, so a page number from a longer list does not carry
    /// over to a shorter one.
    /// </summary>
    private int m_page;
    /// <summary>
    /// Per-slot state for the five visible slots. m_panelAdditions holds the addition drawn in each
    /// slot and is what OnAdditionClick reads. The GameObject arrays use the same slot index, and
    /// the Change*Panels loops always touch indices 0 to 4, so each array needs at least five
    /// elements.
    /// </summary>
    public AdditionLogic[] m_panelAdditions = new AdditionLogic[5];
    public GameObject[] m_panels = new GameObject[5];
    public GameObject[] m_additionPanelImage = new GameObject[5];
    public GameObject[] m_panelTexts = new GameObject[5];
    public GameObject[] m_clickPanels = new GameObject[5];
    public GameObject[] m_weaponsInformationPanels = new GameObject[5];
    public GameObject[] m_defensesInformationPanels = new GameObject[5];
    public GameObject[] m_passiveAdditionsInformationPanels = new GameObject[5];
    /// <summary>
    /// Routes a weapon to the list for its sub-type. The values are the same list objects as the
    /// public fields below, so adding through the map fills m_bombs and the others.
    /// EnableEquipmentTech and SetPanel also index this map by sub-type.
    /// </summary>
    private Dictionary<AttackAdditionLogic.WeaponType, List<AttackAdditionLogic>> m_attackAdditionToListMap;
    public List<AttackAdditionLogic> m_bombs;
    public List<AttackAdditionLogic> m_railguns;
    public List<AttackAdditionLogic> m_beams;
    public List<AttackAdditionLogic> m_missiles;
    public List<AttackAdditionLogic> m_drones;
    public List<AttackAdditionLogic> m_special;

    /// <summary>
    /// Defense counterpart of the weapon map; it holds the same list objects as m_shields,
    /// m_integrity and m_interception.
    /// </summary>
    private Dictionary<DefenseAdditionLogic.DefenseType, List<DefenseAdditionLogic>> m_defenseAdditionToListMap;
    public List<DefenseAdditionLogic> m_shields;
    public List<DefenseAdditionLogic> m_integrity;
    public List<DefenseAdditionLogic> m_interception;

    /// <summary>
    /// Passive counterpart; it holds the same list objects as m_hitRate, m_storage and m_movement.
    /// </summary>
    private Dictionary<PassiveAdditionLogic.PassiveType, List<PassiveAdditionLogic>> m_passiveAdditionToListMap;
    public List<PassiveAdditionLogic> m_hitRate;
    public List<PassiveAdditionLogic> m_storage;
    public List<PassiveAdditionLogic> m_movement;
    /// <summary>
    /// Maps an addition key from the server to whether the player has unlocked it. It is filled by
    /// the Parse*Tech calls and read by the Parse* constructors; a missing key reads as locked.
    /// </summary>
    public Dictionary<string, bool> m_enabledAdditions = new Dictionary<string, bool>();
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Builds all lists from the server and draws the first page. Start does nothing, so the maps
    /// and lists stay null until this method runs, and SetPanel and the click handlers rely on
    /// them. Each call creates fresh lists and maps. m_enabledAdditions is never cleared, though,
    /// so unlock flags from an earlier call remain unless a new response writes the same key.
    /// </summary>
    public void Initialize()
    {
        #region Parse_Attacks
        m_bombs = new List<AttackAdditionLogic>();
        m_railguns = new List<AttackAdditionLogic>();
        m_beams = new List<AttackAdditionLogic>();
        m_missiles = new List<AttackAdditionLogic>();
        m_drones = new List<AttackAdditionLogic>();
        m_special = new List<AttackAdditionLogic>();
        // The map must exist before the information request, because ParseWeapon adds each parsed
        // weapon through it.
        m_attackAdditionToListMap = new Dictionary<AttackAdditionLogic.WeaponType, List<AttackAdditionLogic>>
        {
            { AttackAdditionLogic.WeaponType.Bomb, m_bombs },
            {AttackAdditionLogic.WeaponType.Railgun, m_railguns },
            {AttackAdditionLogic.WeaponType.Beam, m_beams },
            {AttackAdditionLogic.WeaponType.Missile, m_missiles },
            {AttackAdditionLogic.WeaponType.Drones, m_drones },
            { AttackAdditionLogic.WeaponType.Special, m_special}
        };
        // The tech request must come first. ParseWeapon reads m_enabledAdditions[key]; a key with
        // no entry is locked.
        ParseWeaponTech();
        ParseWeaponsInformation();
        #endregion

        #region Parse_Defenses
        m_shields = new List<DefenseAdditionLogic>();
        m_integrity = new List<DefenseAdditionLogic>();
        m_interception = new List<DefenseAdditionLogic>();
        m_defenseAdditionToListMap = new Dictionary<DefenseAdditionLogic.DefenseType, List<DefenseAdditionLogic>>
        {
            { DefenseAdditionLogic.DefenseType.Shield, m_shields },
            {DefenseAdditionLogic.DefenseType.Integrity, m_integrity },
            {DefenseAdditionLogic.DefenseType.Interception, m_interception }
        };
        // Same order as for weapons: first the unlock flags, then the items that read them.
        ParseDefenseTech();
        ParseDefenseInformation();

        #endregion

        #region Parse_Passive
        m_hitRate = new List<PassiveAdditionLogic>();
        m_storage = new List<PassiveAdditionLogic>();
        m_movement = new List<PassiveAdditionLogic>();
        m_passiveAdditionToListMap = new Dictionary<PassiveAdditionLogic.PassiveType, List<PassiveAdditionLogic>>
        {
            { PassiveAdditionLogic.PassiveType.HitRate, m_hitRate},
            {PassiveAdditionLogic.PassiveType.StorageAndConsumption, m_storage },
            {PassiveAdditionLogic.PassiveType.Movement, m_movement }
        };
        // Same order again for passive additions.
        ParsePassiveTech();
        ParsePassiveAdditionInformation();
        #endregion

        //Compute page: the last page's index, 0 for an empty list
        m_bombMaxPages = (m_bombs.Count - 1) / 5;
        // Integer division truncates toward zero, which is why an empty list gives (0 - 1) / 5 = 0
        // instead of -1. Ten items give 9 / 5 = 1, that is, pages 0 and 1.
        m_railgunMaxPages = (m_railguns.Count - 1) / 5;
        m_beamMaxPages = (m_beams.Count - 1) / 5;
        m_missileMaxPages = (m_missiles.Count - 1) / 5;
        m_dronesMaxPages = (m_drones.Count - 1) / 5;
        m_specialMaxPages = (m_special.Count - 1) / 5;
        m_shieldMaxPages = (m_shields.Count - 1) / 5;
        m_integrityMaxPages = (m_integrity.Count - 1) / 5;
        m_interceptionMaxPages = (m_interception.Count - 1) / 5;

        m_hitRateMaxPages = (m_hitRate.Count - 1) / 5;
        m_storageMaxPages = (m_storage.Count - 1) / 5;
        m_movementMaxPages = (m_movement.Count - 1) / 5;

        //Set Panel to default values
        AttackAdditionPanel.SetActive(true);
        DefenseAdditionPanel.SetActive(false);
        PassiveAdditionPanel.SetActive(false);

        // This sets the same state as OnAdditionTypeClicked(0); SetPanel then draws page 0 of the
        // bomb list.
        m_additionType = AdditionType.Weapon;
        m_weaponType = AttackAdditionLogic.WeaponType.Bomb;
        m_page = 0;

        SetPanel();
    }

    /// <summary>
    /// Marks one addition that is already loaded as unlocked, then redraws the current page. If
    /// that addition is on screen, its slot goes from half to full opacity. additionSubType is the
    /// numeric value of the sub-type enum. m_enabledAdditions is not updated here, so a later
    /// Initialize uses only the server's flags.
    /// </summary>
    public void EnableEquipmentTech(AdditionType additionType, int additionSubType, string key)
    {
        // The key is parsed as an integer, and the remainder after dividing by 100000 is used
        // directly as the position in the sub-type's list. For example, "2300004" gives 4, the
        // fifth item, so the list order has to match this numbering. A key that is not numeric
        // makes int.Parse throw, and a remainder past the end of the list throws from the list
        // indexer.
        int additionIndex = int.Parse(key) % 100000;

        switch (additionType)
        {
            case AdditionType.Weapon:
                // The int is cast to ushort before the enum cast. A value with no entry in the map
                // makes the dictionary indexer throw KeyNotFoundException.
                AttackAdditionLogic.WeaponType weaponType = (AttackAdditionLogic.WeaponType)(ushort)additionSubType;
                m_attackAdditionToListMap[weaponType][additionIndex].SetEnabled(true);
                break;
            case AdditionType.Defense:
                DefenseAdditionLogic.DefenseType defenseType = (DefenseAdditionLogic.DefenseType)(ushort)additionSubType;
                m_defenseAdditionToListMap[defenseType][additionIndex].SetEnabled(true);

                break;
            case AdditionType.Passive:
                PassiveAdditionLogic.PassiveType passiveType = (PassiveAdditionLogic.PassiveType)(ushort)additionSubType;
                m_passiveAdditionToListMap[passiveType][additionIndex].SetEnabled(true);
                break;
        }
        // Redraws even when the changed item is on another page or sub-type; the current page is
        // simply rebuilt.
        SetPanel();
    }

    /// <summary>
    /// Creates the addition with its unlock flag from m_enabledAdditions. It is appended to the
    /// list for the sub-type the addition itself reports. Parse order therefore sets each item's
    /// slot and page position.
    /// </summary>
    private void ParseWeapon(string key, Dictionary<string, string> weaponDictionary)
    {
        AttackAdditionLogic currentAttack = new AttackAdditionLogic(key, m_enabledAdditions.GetValueOrDefault(key), weaponDictionary);

        AttackAdditionLogic.WeaponType weaponType = currentAttack.GetWeaponType();
        m_attackAdditionToListMap[weaponType].Add(currentAttack);

    }

    /// <summary>
    /// Fetches every weapon and parses each one. The response must be a JSON object whose keys are
    /// addition keys and whose values are objects of fields.
    /// </summary>
    private void ParseWeaponsInformation()
    {
        Dictionary<string, string> data = new Dictionary<string, string>
            {
                {"type", "get/weapons_information"},
                {"token", NetworkingLogic.m_authenticationToken }
            };

        // parsing all Weapons Start
        Dictionary<string, object> getWeaponsInformationDeserialized = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(data));
        foreach (var currentWeapon in getWeaponsInformationDeserialized)
        {
            // Each value comes back as an untyped object, so it is serialized to JSON again and
            // read back as a string-to-string dictionary. Numeric fields become their text, while
            // a nested object or array inside a value would make this deserialization throw.
            Dictionary<string, string> currentAttackDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(currentWeapon.Value));
            ParseWeapon(currentWeapon.Key, currentAttackDictionary);
        }
        // parsing all Weapons End
    }

    /// <summary>
    /// Loads the player's weapon unlock flags into m_enabledAdditions. The defense and passive tech
    /// requests write into the same dictionary.
    /// </summary>
    private void ParseWeaponTech()
    {
        Dictionary<string, string> data = new Dictionary<string, string>
            {
                {"type", "get/user_weapon_types"},
                {"token", NetworkingLogic.m_authenticationToken }
            };
        string weaponTech = NetworkingLogic.SendAndReceiveData(data);

        // The server answers "-1" instead of JSON when there is nothing to report. In that case no
        // keys are added, and ParseWeapon leaves every weapon locked.
        if (weaponTech != "-1")
        {
            Dictionary<string, string> weaponDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(weaponTech);
            foreach (var kv in weaponDictionary)
            {
                // Only the exact string "1" unlocks; "0", "true" or any other value stores false.
                // Assigning through the indexer overwrites an existing key instead of throwing, so
                // a key repeated in a later tech response takes the later value.
                m_enabledAdditions[kv.Key] = (kv.Value == "1");
            }
        }
    }

    /// <summary>
    /// Defense counterpart of ParseWeapon: the same flag lookup, appended to the list for the
    /// defense type the item reports.
    /// </summary>
    private void ParseDefense(string key, Dictionary<string, string> defenseDictionary)
    {
        DefenseAdditionLogic currentDefense = new DefenseAdditionLogic(key, m_enabledAdditions.GetValueOrDefault(key), defenseDictionary);
        DefenseAdditionLogic.DefenseType defenseType = currentDefense.GetDefenseType();
        m_defenseAdditionToListMap[defenseType].Add(currentDefense);
    }

    /// <summary>
    /// Same request-then-reparse flow as ParseWeaponsInformation, with defense records.
    /// </summary>
    private void ParseDefenseInformation()
    {
        Dictionary<string, string> data = new Dictionary<string, string>
            {
                {"type", "get/defenses_information"},
                {"token", NetworkingLogic.m_authenticationToken }
            };
        // parsing all defenses start
        Dictionary<string, object> getDefensesInformationDeserialized = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(data));
        foreach (var currentDefense in getDefensesInformationDeserialized)
        {
            // The round trip turns the untyped value into a flat string dictionary, as in the
            // weapon parser.
            Dictionary<string, string> currentDefenseDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(currentDefense.Value));
            ParseDefense(currentDefense.Key, currentDefenseDictionary);
        }
        // parsing all defenses end
    }

    /// <summary>
    /// Same as ParseWeaponTech for defense flags; a "-1" answer adds no keys.
    /// </summary>
    private void ParseDefenseTech()
    {
        Dictionary<string, string> data = new Dictionary<string, string>
            {
                {"type", "get/user_defense_types"},
                {"token", NetworkingLogic.m_authenticationToken }
            };
        string defenseTech = NetworkingLogic.SendAndReceiveData(data);

        if (defenseTech != "-1")
        {
            Dictionary<string, string> defenseDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(defenseTech);
            foreach (var kv in defenseDictionary)
            {
                m_enabledAdditions[kv.Key] = (kv.Value == "1");
            }
        }
    }

    /// <summary>
    /// Passive counterpart of ParseWeapon; items land in the list for the passive type they report.
    /// </summary>
    private void ParsePassiveAddition(string key, Dictionary<string, string> passiveAdditionDictionary)
    {
        PassiveAdditionLogic currentPassiveAddition = new PassiveAdditionLogic(key, m_enabledAdditions.GetValueOrDefault(key), passiveAdditionDictionary);
        PassiveAdditionLogic.PassiveType passiveAdditionType = currentPassiveAddition.GetPassiveAdditionType();
        m_passiveAdditionToListMap[passiveAdditionType].Add(currentPassiveAddition);
    }

    /// <summary>
    /// Same request-then-reparse flow as the weapon and defense parsers, with passive additions.
    /// </summary>
    private void ParsePassiveAdditionInformation()
    {
        Dictionary<string, string> data = new Dictionary<string, string>
            {
                {"type", "get/passive_additions_information"},
                {"token", NetworkingLogic.m_authenticationToken }
            };
        // parsing all passive additions start
        Dictionary<string, object> getPassiveAdditionsInformationDeserialized = JsonConvert.DeserializeObject<Dictionary<string, object>>(NetworkingLogic.SendAndReceiveData(data));
        foreach (var currentPassiveAddition in getPassiveAdditionsInformationDeserialized)
        {
            Dictionary<string, string> currentPassiveAdditionDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(currentPassiveAddition.Value));
            ParsePassiveAddition(currentPassiveAddition.Key, currentPassiveAdditionDictionary);
        }
        // parsing all passive additions end
    }
    
    /// <summary>
    /// Same as ParseWeaponTech for passive flags, with the same "-1" check.
    /// </summary>
    private void ParsePassiveTech()
    {
        Dictionary<string, string> data = new Dictionary<string, string>
            {
                {"type", "get/user_passive_types"},
                {"token", NetworkingLogic.m_authenticationToken }
            };
        string passiveTech = NetworkingLogic.SendAndReceiveData(data);

        if (passiveTech != "-1")
        {
            Dictionary<string, string> passiveAdditionDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(passiveTech);
            foreach (var kv in passiveAdditionDictionary)
            {
                m_enabledAdditions[kv.Key] = (kv.Value == "1");
            }
        }
    }

    /// <summary>
    /// Switches the category from a tab index: 0 for weapons, 1 for defenses, 2 for passives. Each
    /// branch shows only that category's container and resets its sub-type to the first tab. Any
    /// other value changes neither, but the page is still reset and the panel redrawn.
    /// </summary>
    public void OnAdditionTypeClicked(int additionTypeClicked)
    {
        if (additionTypeClicked == 0)
        {
            AttackAdditionPanel.SetActive(true);
            DefenseAdditionPanel.SetActive(false);
            PassiveAdditionPanel.SetActive(false);
            m_additionType = AdditionType.Weapon;
            m_weaponType = AttackAdditionLogic.WeaponType.Bomb;
        }
        else if (additionTypeClicked == 1)
        {
            AttackAdditionPanel.SetActive(false);
            DefenseAdditionPanel.SetActive(true);
            PassiveAdditionPanel.SetActive(false);
            m_additionType = AdditionType.Defense;
            m_defenseType = DefenseAdditionLogic.DefenseType.Shield;
        }
        else if (additionTypeClicked == 2)
        {
            AttackAdditionPanel.SetActive(false);
            DefenseAdditionPanel.SetActive(false);
            PassiveAdditionPanel.SetActive(true);
            m_additionType = AdditionType.Passive;
            m_passiveAdditionType = PassiveAdditionLogic.PassiveType.HitRate;
        }
        m_page = 0;
        SetPanel();
    }

    public void OnWeaponTypeClicked(int weaponTypeClicked)
    {
        // The argument is the sub-type's numeric value, cast through ushort. m_additionType is not
        // changed here, so the display reflects this choice only while weapons are the current
        // category.
        m_weaponType = (AttackAdditionLogic.WeaponType) (ushort) weaponTypeClicked;
        m_page = 0;
        SetPanel();
    }

    public void OnDefenseTypeClicked(int defenseTypeClicked)
    {
        // Same as OnWeaponTypeClicked for defenses; the display shows it only while defenses are
        // the current category.
        m_defenseType = (DefenseAdditionLogic.DefenseType)(ushort)defenseTypeClicked;
        m_page = 0;
        SetPanel();
    }

    public void OnPassiveTypeClicked(int passiveTypeClicked)
    {
        // Same pattern for passives; the display shows it only while passives are the current
        // category.
        m_passiveAdditionType = (PassiveAdditionLogic.PassiveType)(ushort)passiveTypeClicked;
        m_page = 0;
        SetPanel();
    }

    /// <summary>
    /// Receives a slot index from 0 to 4 from a click panel.
    /// </summary>
    public void OnAdditionClick(int additionClicked)
    {
        Debug.Log(additionClicked);
        // A slot that is turned off keeps the addition from an earlier page, but TurnOffPanel has
        // hidden its click panel.
        m_selectedAddition = m_panelAdditions[additionClicked];
        if(m_selectedAddition.GetEnabled())
            ShipDesigner.AddAddition(m_selectedAddition);

    }

    /// <summary>
    /// The page only advances while m_page is below that sub-type's last page index. With 7 bombs,
    /// that is 1, so m_page stops at 1 (items 5 and 6).
    /// </summary>
    public void IncreasePage()
    {
        // && binds tighter than ||, so each line pairs one sub-type with its own limit. Because
        // m_weaponType holds one value, at most one line can be true.
        if(m_additionType == AdditionType.Weapon)
        {
            if (m_weaponType == AttackAdditionLogic.WeaponType.Bomb &&  m_page < m_bombMaxPages ||
                m_weaponType == AttackAdditionLogic.WeaponType.Railgun && m_page < m_railgunMaxPages ||
                m_weaponType == AttackAdditionLogic.WeaponType.Beam && m_page < m_beamMaxPages ||
                m_weaponType == AttackAdditionLogic.WeaponType.Missile && m_page < m_missileMaxPages ||
                m_weaponType == AttackAdditionLogic.WeaponType.Drones && m_page < m_dronesMaxPages ||
                m_weaponType == AttackAdditionLogic.WeaponType.Special && m_page < m_specialMaxPages)
            {
                m_page += 1;
            }
        }
        else if (m_additionType == AdditionType.Defense)
        {
            if (m_defenseType == DefenseAdditionLogic.DefenseType.Shield && m_page < m_shieldMaxPages ||
                m_defenseType == DefenseAdditionLogic.DefenseType.Integrity && m_page < m_integrityMaxPages ||
                m_defenseType == DefenseAdditionLogic.DefenseType.Interception && m_page < m_interceptionMaxPages)
            {
                m_page += 1;
            }
        }
        else
        {
            // This branch also runs when the category is AdditionType.None.
            if (m_passiveAdditionType == PassiveAdditionLogic.PassiveType.HitRate && m_page < m_hitRateMaxPages ||
                m_passiveAdditionType == PassiveAdditionLogic.PassiveType.StorageAndConsumption && m_page < m_storageMaxPages ||
                m_passiveAdditionType == PassiveAdditionLogic.PassiveType.Movement && m_page < m_movementMaxPages)
            {
                m_page += 1;
            }
        }
        // Redraws even when the page did not change.
        SetPanel();
    }

    /// <summary>
    /// The lower bound is page 0. There is no upper check here; only IncreasePage limits the upper
    /// end.
    /// </summary>
    public void DecreasePage()
    {
        if(m_page > 0)
        {
            m_page -= 1;
        }
        SetPanel();
    }

    /// <summary>
    /// Shows a slot as unlocked or locked by changing only the alpha of its text and image: 1 when
    /// enabled, 0.5 when not. The current colors are read first, so each color's RGB stays as it
    /// was.
    /// </summary>
    public void SetPanelEnabledState(int index, bool isEnabled)
    {
        //Text
        Color textColor = m_panelTexts[index].GetComponent<TMP_Text>().color;
        Color panelImageColor = m_additionPanelImage[index].GetComponent<Image>().color;
        Debug.Log(index);
        Debug.Log(isEnabled);
        if (isEnabled)
        {
            m_panelTexts[index].GetComponent<TMP_Text>().color = new Color(textColor.r, textColor.g, textColor.b, 1);

            //Image
            m_additionPanelImage[index].GetComponent<Image>().color = new Color(panelImageColor.r, panelImageColor.g, panelImageColor.b, 1);
        }
        else
        {
            m_panelTexts[index].GetComponent<TMP_Text>().color = new Color(textColor.r, textColor.g, textColor.b, 0.5f);

            //Image
            m_additionPanelImage[index].GetComponent<Image>().color = new Color(panelImageColor.r, panelImageColor.g, panelImageColor.b, 0.5f);
        }

    }

    /// <summary>
    /// Hides a slot's text, image and click target. The slot's information panels are not touched.
    /// </summary>
    public void TurnOffPanel(int index)
    {
        m_panelTexts[index].SetActive(false);
        m_additionPanelImage[index].SetActive(false);
        m_clickPanels[index].SetActive(false);
    }

    /// <summary>
    /// Shows the text, image and click target again for a slot that has an item to display.
    /// </summary>
    public void TurnOnPanel(int index)
    {
        m_panelTexts[index].SetActive(true);
        m_additionPanelImage[index].SetActive(true);
        m_clickPanels[index].SetActive(true);
    }

    /// <summary>
    /// Flips one slot's weapon information panel between shown and hidden, based on that panel's
    /// own activeSelf.
    /// </summary>
    public void ToggleAttackAdditionsInformationPanel(int index)
    {
        bool isActive = m_weaponsInformationPanels[index].activeSelf;
        m_weaponsInformationPanels[index].SetActive(!isActive);
    }
    /// <summary>
    /// Fills a slot's weapon information panel by child path, so these paths must match the panel's
    /// hierarchy. Transform.Find returns null for a missing child, and calling GetComponent on that
    /// null would throw.
    /// </summary>
    public void SetAttackAdditionsInformationPanel(int index, AttackAdditionLogic attackAddition)
    {
        GameObject currentPanel = m_weaponsInformationPanels[index];
        currentPanel.transform.Find("WeaponNameText").GetComponent<TMP_Text>().text = attackAddition.GetName();
        // The damage type's display name comes from the static name map, and a damage type with no
        // entry there throws KeyNotFoundException.
        currentPanel.transform.Find("DamageTypeText").GetComponent<TMP_Text>().text = AttackAdditionLogic.s_damageTypeToNameString[attackAddition.GetDamageType()];
        currentPanel.transform.Find("StatsPanel/TimeText").GetComponent<TMP_Text>().text = attackAddition.GetTime().ToString();
        currentPanel.transform.Find("StatsPanel/OreText").GetComponent<TMP_Text>().text = attackAddition.GetOreCost().ToString();
        currentPanel.transform.Find("StatsPanel/DarkMatterText").GetComponent<TMP_Text>().text = attackAddition.GetDarkMatterCost().ToString();
        currentPanel.transform.Find("StatsPanel/PreniumText").GetComponent<TMP_Text>().text = attackAddition.GetPreniumCost().ToString();
        // Attack power and range are assigned without ToString, so these getters return text
        // themselves.
        currentPanel.transform.Find("StatsPanel/DamageText").GetComponent<TMP_Text>().text = attackAddition.GetAttackPower();
        currentPanel.transform.Find("StatsPanel/DamageRangeText").GetComponent<TMP_Text>().text = attackAddition.GetWeaponRange();
        currentPanel.transform.Find("StatsPanel/DarkMatterConsumptionText").GetComponent<TMP_Text>().text = attackAddition.GetDarkMatterConsumption().ToString();
        currentPanel.transform.Find("StatsPanel/NumberOfRoundsReloadText").GetComponent<TMP_Text>().text = attackAddition.GetNumberOfReloadRounds().ToString();
        currentPanel.transform.Find("StatsPanel/AdditionCostText").GetComponent<TMP_Text>().text = attackAddition.GetSlotSpace().ToString();
    }
    /// <summary>
    /// Draws page m_page of a weapon list into the five slots. With 7 items on page 1, slots 0 and
    /// 1 show items 5 and 6 and slots 2 to 4 are turned off. On page 0, all five slots show items 0
    /// to 4.
    /// </summary>
    public void ChangeAttackAdditionPanels(List<AttackAdditionLogic> attackAdditions)
    {
        // When the page starts past the end of a non-empty list, the method returns without
        // touching the slots; an empty list turns all five off below.
        if (attackAdditions.Count > 0 && (m_page * 5) >= attackAdditions.Count)
        {
            return;
        }
        for(int i = 0; i < 5; i += 1)
        {
            if((m_page * 5 + i) >= attackAdditions.Count)
            {
                TurnOffPanel(i);
            }
            else
            {
                // The sprite path is "Weapons/" plus the addition key under a Resources folder.
                // Resources.Load returns null when nothing is found, which leaves the image
                // without a sprite.
                TurnOnPanel(i);
                //Set Panel Image
                m_additionPanelImage[i].GetComponent<Image>().sprite = Resources.Load<Sprite>("Weapons/" + attackAdditions[m_page * 5 + i].GetKey());
                //Set Panel Text
                m_panelTexts[i].GetComponent<TMP_Text>().text = attackAdditions[m_page * 5 + i].GetName();
                // Locked items are only dimmed; the slot stays clickable, and OnAdditionClick
                // decides whether to use the item.
                SetPanelEnabledState(i, attackAdditions[m_page * 5 + i].GetEnabled());
                //Set Panel Specific
                m_panelAdditions[i] = attackAdditions[m_page * 5 + i];

                //Set Panel Information
                SetAttackAdditionsInformationPanel(i, attackAdditions[m_page * 5 + i]);
            }
        }
    }

    /// <summary>
    /// Defense counterpart of ToggleAttackAdditionsInformationPanel.
    /// </summary>
    public void ToggleDefenseAdditionsInformationPanel(int index)
    {
        bool isActive = m_defensesInformationPanels[index].activeSelf;
        m_defensesInformationPanels[index].SetActive(!isActive);
    }

    /// <summary>
    /// Like the weapon version but with fewer fields: no damage type, damage, range, consumption or
    /// reload values. The same child-path rule applies.
    /// </summary>
    public void SetDefenseAdditionsInformationPanel(int index, DefenseAdditionLogic defenseAddition)
    {
        GameObject currentPanel = m_defensesInformationPanels[index];
        currentPanel.transform.Find("DefenseNameText").GetComponent<TMP_Text>().text = defenseAddition.GetName();
        currentPanel.transform.Find("StatsPanel/TimeText").GetComponent<TMP_Text>().text = defenseAddition.GetTime().ToString();
        currentPanel.transform.Find("StatsPanel/OreText").GetComponent<TMP_Text>().text = defenseAddition.GetOreCost().ToString();
        currentPanel.transform.Find("StatsPanel/DarkMatterText").GetComponent<TMP_Text>().text = defenseAddition.GetDarkMatterCost().ToString();
        currentPanel.transform.Find("StatsPanel/PreniumText").GetComponent<TMP_Text>().text = defenseAddition.GetPreniumCost().ToString();
        currentPanel.transform.Find("StatsPanel/AdditionCostText").GetComponent<TMP_Text>().text = defenseAddition.GetSlotSpace().ToString();
    }

    /// <summary>
    /// Defense version of ChangeAttackAdditionPanels, with the same paging and early return.
    /// Sprites come from "Defenses/".
    /// </summary>
    public void ChangeDefenseAdditionPanels(List<DefenseAdditionLogic> defenseAdditions)
    {
        if (defenseAdditions.Count > 0 && (m_page * 5) >= defenseAdditions.Count)
        {
            return;
        }
        for (int i = 0; i < 5; i += 1)
        {
            if ((m_page * 5 + i) >= defenseAdditions.Count)
            {
                TurnOffPanel(i);
            }
            else
            {
                TurnOnPanel(i);
                //Set Panel Image
                m_additionPanelImage[i].GetComponent<Image>().sprite = Resources.Load<Sprite>("Defenses/" + defenseAdditions[m_page * 5 + i].GetKey());
                //Set Panel Text
                m_panelTexts[i].GetComponent<TMP_Text>().text = defenseAdditions[m_page * 5 + i].GetName();
                SetPanelEnabledState(i, defenseAdditions[m_page * 5 + i].GetEnabled());
                //Set Panel Specific
                m_panelAdditions[i] = defenseAdditions[m_page * 5 + i];

                //Set Panel Information
                SetDefenseAdditionsInformationPanel(i, defenseAdditions[m_page * 5 + i]);
            }
        }
    }

    /// <summary>
    /// Passive counterpart of ToggleAttackAdditionsInformationPanel.
    /// </summary>
    public void TogglePassiveAdditionsInformationPanel(int index)
    {
        bool isActive = m_passiveAdditionsInformationPanels[index].activeSelf;
        m_passiveAdditionsInformationPanels[index].SetActive(!isActive);
    }

    /// <summary>
    /// Fills the same cost and time fields as the defense panel, under the passive panel's own name
    /// child.
    /// </summary>
    public void SetPassiveAdditionsInformationPanel(int index, PassiveAdditionLogic passiveAddition)
    {
        GameObject currentPanel = m_passiveAdditionsInformationPanels[index];
        currentPanel.transform.Find("PassiveAdditionNameText").GetComponent<TMP_Text>().text = passiveAddition.GetName();
        currentPanel.transform.Find("StatsPanel/TimeText").GetComponent<TMP_Text>().text = passiveAddition.GetTime().ToString();
        currentPanel.transform.Find("StatsPanel/OreText").GetComponent<TMP_Text>().text = passiveAddition.GetOreCost().ToString();
        currentPanel.transform.Find("StatsPanel/DarkMatterText").GetComponent<TMP_Text>().text = passiveAddition.GetDarkMatterCost().ToString();
        currentPanel.transform.Find("StatsPanel/PreniumText").GetComponent<TMP_Text>().text = passiveAddition.GetPreniumCost().ToString();
        currentPanel.transform.Find("StatsPanel/AdditionCostText").GetComponent<TMP_Text>().text = passiveAddition.GetSlotSpace().ToString();
    }


    /// <summary>
    /// Toggles the slot's information panel for the current category. For AdditionType.None it does
    /// nothing.
    /// </summary>
    public void ToggleAdditionsPanel(int index)
    {
        if(m_additionType == AdditionType.Weapon)
        {
            ToggleAttackAdditionsInformationPanel(index);
        }
        else if(m_additionType == AdditionType.Defense)
        {
            ToggleDefenseAdditionsInformationPanel(index);
        }
        else if (m_additionType == AdditionType.Passive)
        {
            TogglePassiveAdditionsInformationPanel(index);
        }
    }

    /// <summary>
    /// Passive version of ChangeAttackAdditionPanels, with the same paging and early return.
    /// Sprites come from "PassiveAdditions/".
    /// </summary>
    public void ChangePassiveAdditionPanels(List<PassiveAdditionLogic> passiveAdditions)
    {
        if (passiveAdditions.Count > 0 && (m_page * 5) >= passiveAdditions.Count)
        {
            return;
        }
        for (int i = 0; i < 5; i += 1)
        {
            if ((m_page * 5 + i) >= passiveAdditions.Count)
            {
                TurnOffPanel(i);
            }
            else
            {
                TurnOnPanel(i);
                //Set Panel Image
                m_additionPanelImage[i].GetComponent<Image>().sprite = Resources.Load<Sprite>("PassiveAdditions/" + passiveAdditions[m_page * 5 + i].GetKey());
                //Set Panel Text
                m_panelTexts[i].GetComponent<TMP_Text>().text = passiveAdditions[m_page * 5 + i].GetName();
                SetPanelEnabledState(i, passiveAdditions[m_page * 5 + i].GetEnabled());
                //Set Panel Specific
                m_panelAdditions[i] = passiveAdditions[m_page * 5 + i];

                //Set Panel Information
                SetPassiveAdditionsInformationPanel(i, passiveAdditions[m_page * 5 + i]);
            }
        }
    }

    /// <summary>
    /// Every handler ends with this redraw. It picks the list for the current category and sub-type
    /// from the maps and draws the current page, so it needs the maps that Initialize builds.
    /// </summary>
    private void SetPanel()
    {
        if (m_additionType == AdditionType.Weapon)
        {
            ChangeAttackAdditionPanels(m_attackAdditionToListMap[m_weaponType]);
        }
        else if (m_additionType == AdditionType.Defense)
        {
            ChangeDefenseAdditionPanels(m_defenseAdditionToListMap[m_defenseType]);
        }
        else if (m_additionType == AdditionType.Passive)
        {
            ChangePassiveAdditionPanels(m_passiveAdditionToListMap[m_passiveAdditionType]);
        }
    }
}
