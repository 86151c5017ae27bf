/*
 * Runs the port battle view. Start lays out a 24 by 24 tile grid, a hidden red target marker and
 * the weapon, shield and slot layout tables. Each frame, Update takes at most one raw JSON message
 * from the static data queue under the static mutex: GetPortBattleData creates new fleets and port
 * defenses, and ParseUpdatesData turns each update into ActionLogic objects appended to m_actions.
 * When the head action has not been prepared, Update calls SetNewUpdateInformation to pick the
 * tile or battle panel and set m_newUpdate. FixedUpdate then plays the head one frame per call
 * through a Slow method, which counts m_currentFrameNumber, removes the action and clears
 * m_newUpdate when done, and skips ahead with QuickActions when more than one route is queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PortBattleGridLogic: MonoBehaviour, ICommonFunctions
{
    /// <summary>
    /// Side of one grid cell in local units, passed to every fleet and port defense. 24 cells of 75
    /// make the 1800 by 1800 grid.
    /// </summary>
    private int m_sizeOfBlock = 75;
    private int m_gridWidth = 1800;
    private int m_gridHeight = 1800;
    private int m_numberOfBlocks = 24;
    /// <summary>
    /// Both numbers stay -1 until a message carries round_number or update_number.
    /// </summary>
    private int m_roundNumber = -1;
    private int m_updateNumber = -1;

    /// <summary>
    /// These tables are filled in Start and map a weapon type to its sound, projectile and shield
    /// collision effect. A weapon type without an entry, such as Special, makes the lookup throw.
    /// </summary>
    private Dictionary<AttackAdditionLogic.WeaponType, AudioSource> m_attackAudioSourceLookupDictionary = new Dictionary<AttackAdditionLogic.WeaponType, AudioSource>();
    private Dictionary<AttackAdditionLogic.WeaponType, GameObject> m_attackParticleSystemLookupDictionary = new Dictionary<AttackAdditionLogic.WeaponType, GameObject>();
    private Dictionary<AttackAdditionLogic.WeaponType, GameObject> m_shieldCollisionParticleSystemLookupDictionary = new Dictionary<AttackAdditionLogic.WeaponType, GameObject>();
    /// <summary>
    /// Keyed by an attack's double-defense text: "0" selects the basic shield and "1" the double
    /// shield.
    /// </summary>
    private Dictionary<string, GameObject> m_shieldTypeParticleSystemLookupDictionary = new Dictionary<string, GameObject>();

    public GameObject m_backgroundImage;
    public GameObject m_gridPanel;

    /// <summary>
    /// Net arrow presses on each axis, used to stop panning beyond 10 presses in either direction.
    /// </summary>
    private int m_xClicks;
    private int m_yClicks;

    // Game objects
    public GameObject m_portBattle;
    public GameObject m_spaceBase;
    public GameObject m_userInformationPanel;
    public GameObject m_exploreToolbarPanel;
    public GameObject m_userResourcesPanel;

    public GameObject m_tilePanel;
    public GameObject m_battlePanel;

    /// <summary>
    /// Info panel that shows the captain portraits and attack buffs for the fleet attack being
    /// played.
    /// </summary>
    public PortBattleInfoPanel m_battleSceneInformation;

    public GameObject m_tile;
    public Transform m_parent;

    public GameObject m_roundNumberDigitOne;
    public GameObject m_roundNumberDigitTwo;

    // Action objects
    public PortBattleFleetLogic m_fleet;
    public PortBattleBuildingLogic m_portDefense;

    /// <summary>
    /// Keyed by the fleet or port defense id taken from the message keys. An id is created once,
    /// and later data for it is ignored, so fleet positions change only through route actions.
    /// </summary>
    public Dictionary<string, PortBattleFleetLogic> m_attackers = new Dictionary<string, PortBattleFleetLogic>();
    public Dictionary<string, PortBattleFleetLogic> m_defenders = new Dictionary<string, PortBattleFleetLogic>();
    public Dictionary<string, PortBattleBuildingLogic> m_portDefenses = new Dictionary<string, PortBattleBuildingLogic>();

    // Attacker ship slot variables
    public PortBattleAttackingFleetSlotLogic[] m_attackingFleetSlotPanels;

    // Battle sound sources
    public AudioSource m_bombAudioSource;
    public AudioSource m_railgunAudioSource;
    public AudioSource m_beamAudioSource;
    public AudioSource m_missileAudioSource;
    public AudioSource m_dronesAudioSource;

    // Battle particle systemss
    public GameObject m_bombProjectile;
    public GameObject m_railgunProjectile;
    public GameObject m_beamProjectile;
    public GameObject m_missileProjectile;
    public GameObject m_dronesProjectile;

    // Shield collision particle systemss
    public GameObject m_bombShieldCollision;
    public GameObject m_railgunShieldCollision;
    public GameObject m_beamShieldCollision;
    public GameObject m_missileShieldCollision;
    public GameObject m_dronesShieldCollision;

    // Shield particle system and sound source
    public AudioSource m_shieldAudioSource;
    public GameObject m_basicShield;
    public GameObject m_doubleShield;

    // Integrity particle system and sound source
    public AudioSource m_basicCollisionAudioSource;
    public GameObject m_basicShipExplosion;

    // Stack destroyed
    public AudioSource m_explosionAudioSource;
    public GameObject m_stackDestroyedExplosion;

    // Defender ship slot variables
    private Dictionary<string, Dictionary<int, int>> m_directionSlotDictionary;
    /// <summary>
    /// Defending-side slot panels, indexed through m_directionSlotDictionary, which maps each
    /// facing to a table from data slot to panel index. The attacking panels above are indexed
    /// directly by slot number.
    /// </summary>
    public PortBattleDefendingFleetSlotLogic[] m_defendingFleetSlotPanels;

    // Attacking fleet stats image and text
    public GameObject m_attackingFleetDarkMatterImage;
    public GameObject m_attackingFleetUserName;
    public GameObject m_attackingFleetAllianceName;

    // Defending fleet stats image and text
    public GameObject m_defendingFleetDarkMatterImage;
    public GameObject m_defendingFleetUserName;
    public GameObject m_defendingFleetAllianceName;

    /// <summary>
    /// Step under way in SlowMoveAction, as an x, y cell offset. Null means the next call fetches
    /// the next step.
    /// </summary>
    private List<int> m_currentMove;

    private string m_currentAttackingFleetDirection = "";

    /// <summary>
    /// A single red tile shared by every target action; each Slow target method shows it, moves it
    /// and hides it again.
    /// </summary>
    private GameObject m_currentTargetObject;
    /// <summary>
    /// Attack of the fleet-to-fleet action being played, refreshed from the head on every call.
    /// </summary>
    private FleetToFleetAttackActionLogic.SlotAttack m_currentAttack;

    private bool m_shouldSetShips;
    /// <summary>
    /// Hand-off flag between the two update loops. False means the head action still needs
    /// SetNewUpdateInformation, which Update runs; true means FixedUpdate may play it. Each Slow
    /// method clears the flag when it removes its action.
    /// </summary>
    private bool m_newUpdate;

    // Battle Data Variables
    public static Mutex m_portBattleMutex = new Mutex();
    public static int m_currentlyStreamingBattleId = -1;
    /// <summary>
    /// Static queue of raw battle messages as JSON text, consumed from the front. It is read under
    /// m_portBattleMutex, the static lock that Update and FixedUpdate each wait on for at most 100
    /// ms.
    /// </summary>
    public static List<string> data = new List<string>();

    public GameObject m_stopMissionButton;

    // Combat Action Logs
    public List<ActionLogic> m_actions = new List<ActionLogic>();

    // End of battle objects
    public Transform m_endOfBattleScrollViewContentContainer;
    public GameObject m_endOfBattlePanel;
    public GameObject m_endOfBattleStatsPanelPrefab;

    public GameObject m_attackersTotalLost;
    public GameObject m_attackersTotalShips;

    public GameObject m_defendersTotalLost;
    public GameObject m_defendersTotalShips;

    // Slow down variables
    public float m_healthWaitTime = 1.0f;

    private void Start()
    {
        int horizontalEndPointBackground = -950;
        int verticalEndPointBackground = -950;

        int horizontalTileOffSet;
        int verticalTileOffset;

        int horizontalTilePositionBackground;
        int verticalTilePositionBackground;

        Vector3 currentSpawnPosition;

        // Lays out tiles from -950 in steps of 75 on both axes, so the last row and column sit at
        // -950 + 23 * 75 = 775.
        for (int i = 0; i < m_numberOfBlocks; i++)
        {
            for (int j = 0; j < m_numberOfBlocks; j++)
            {
                horizontalTileOffSet = i * m_sizeOfBlock;
                verticalTileOffset = j * m_sizeOfBlock;

                horizontalTilePositionBackground = horizontalEndPointBackground + horizontalTileOffSet;
                verticalTilePositionBackground = verticalEndPointBackground + verticalTileOffset;

                GameObject currentSpawnTile = Instantiate(m_tile, m_parent);
                currentSpawnPosition = new Vector3(horizontalTilePositionBackground, verticalTilePositionBackground, 0);
                currentSpawnTile.transform.localPosition = currentSpawnPosition;
            }
        }

        m_xClicks = 0;
        m_yClicks = 0;
        
        // Attack Target Prefab
        m_currentTargetObject = Instantiate(m_tile, m_parent);
        // A copy of the tile, tinted red and hidden, serves as the shared target marker.
        m_currentTargetObject.GetComponent<Image>().color = new Color(1, 0, 0, 1);
        m_currentTargetObject.SetActive(false);

        m_attackAudioSourceLookupDictionary.Add(AttackAdditionLogic.WeaponType.BOMB, m_bombAudioSource);
        m_attackAudioSourceLookupDictionary.Add(AttackAdditionLogic.WeaponType.RAILGUN, m_railgunAudioSource);
        m_attackAudioSourceLookupDictionary.Add(AttackAdditionLogic.WeaponType.BEAM, m_beamAudioSource);
        m_attackAudioSourceLookupDictionary.Add(AttackAdditionLogic.WeaponType.MISSILE, m_missileAudioSource);
        m_attackAudioSourceLookupDictionary.Add(AttackAdditionLogic.WeaponType.DRONES, m_dronesAudioSource);

        m_attackParticleSystemLookupDictionary.Add(AttackAdditionLogic.WeaponType.BOMB, m_bombProjectile);
        m_attackParticleSystemLookupDictionary.Add(AttackAdditionLogic.WeaponType.RAILGUN, m_railgunProjectile);
        m_attackParticleSystemLookupDictionary.Add(AttackAdditionLogic.WeaponType.BEAM, m_beamProjectile);
        m_attackParticleSystemLookupDictionary.Add(AttackAdditionLogic.WeaponType.MISSILE, m_missileProjectile);
        m_attackParticleSystemLookupDictionary.Add(AttackAdditionLogic.WeaponType.DRONES, m_dronesProjectile);

        m_shieldCollisionParticleSystemLookupDictionary.Add(AttackAdditionLogic.WeaponType.BOMB, m_bombShieldCollision);
        m_shieldCollisionParticleSystemLookupDictionary.Add(AttackAdditionLogic.WeaponType.RAILGUN, m_railgunShieldCollision);
        m_shieldCollisionParticleSystemLookupDictionary.Add(AttackAdditionLogic.WeaponType.BEAM, m_beamShieldCollision);
        m_shieldCollisionParticleSystemLookupDictionary.Add(AttackAdditionLogic.WeaponType.MISSILE, m_missileShieldCollision);
        m_shieldCollisionParticleSystemLookupDictionary.Add(AttackAdditionLogic.WeaponType.DRONES, m_dronesShieldCollision);

        m_shieldTypeParticleSystemLookupDictionary.Add("0", m_basicShield);
        m_shieldTypeParticleSystemLookupDictionary.Add("1", m_doubleShield);

        // NW keeps the slot order, SE reverses it so slot 0 shows on panel 8, and SW and NE are
        // the two quarter turns of the 3 by 3 grid. The centre slot 4 stays put in all four
        // layouts.
        m_directionSlotDictionary = new Dictionary<string, Dictionary<int, int>>
        {
            {"NW", new Dictionary<int, int>{{0, 0},{1, 1},{2, 2},{3, 3},{4, 4},{5, 5},{6, 6},{7, 7},{8, 8}}},
            {"SW", new Dictionary<int, int>{{0, 2},{1, 5},{2, 8},{3, 1},{4, 4},{5, 7},{6, 0},{7, 3},{8, 6}}},
            {"NE", new Dictionary<int, int>{{0, 6},{1, 3},{2, 0},{3, 7},{4, 4},{5, 1},{6, 8},{7, 5},{8, 2}}},
            {"SE", new Dictionary<int, int>{{0, 8},{1, 7},{2, 6},{3, 5},{4, 4},{5, 3},{6, 2},{7, 1},{8, 0}}}
        };
    }

    private void OnEnable()
    {
        // Reloads the background sprite every time this object is enabled.
        m_backgroundImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("Landscapes/SpaceLandscape");
    }

    public void SetCurrentlyStreamingId(int battleId)
    {
        // Writes a static field, so the id is shared by every instance of this class.
        m_currentlyStreamingBattleId = battleId;
    }

    /// <summary>
    /// Destroys fleet and port defense objects, drops queued messages, actions and the action
    /// under way, and hides the last battle's end panel and stop button, so the next battle starts
    /// from a clear grid.
    /// </summary>
    public void TryClearData()
    {
        m_actions.Clear();
        // The queue is static, so clearing it also drops messages that arrived before this call.
        data.Clear();
        m_newUpdate = false;
        m_currentMove = null;
        m_endOfBattlePanel.SetActive(false);
        m_stopMissionButton.SetActive(false);

        foreach (PortBattleBuildingLogic portDefense in m_portDefenses.Values)
        {
            // Destroy takes effect later in the frame, while each dictionary is cleared at once,
            // so lookups by id fail immediately after this method.
            Destroy(portDefense.gameObject);
        }
        m_portDefenses.Clear();

        foreach (PortBattleFleetLogic attackingFleet in m_attackers.Values)
        {
            Destroy(attackingFleet.gameObject);
        }
        m_attackers.Clear();

        foreach (PortBattleFleetLogic defendingFleet in m_defenders.Values)
        {
            Destroy(defendingFleet.gameObject);
        }
        m_defenders.Clear();
    }

    public void CheckKeyBoardInput()
    {
        Vector3 deltaPosition;
        deltaPosition = new Vector3();

        // Only one arrow counts per frame, checked in the order left, right, down, up. The panel
        // moves against the arrow (left adds 10 to x), and with the 10-press limit it moves at
        // most 100 units from its start on each axis.
        if (Input.GetKeyDown(KeyCode.LeftArrow) && m_xClicks > -10)
        {
            deltaPosition.x += 10;
            m_xClicks -= 1;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow) && m_xClicks < 10)
        {
            deltaPosition.x -= 10;
            m_xClicks += 1;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow) && m_yClicks > -10)
        {
            deltaPosition.y += 10;
            m_yClicks -= 1;
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow) && m_yClicks < 10)
        {
            deltaPosition.y -= 10;
            m_yClicks += 1;
        }

        // When no key is pressed, the delta is zero and the panel stays where it is.
        m_gridPanel.transform.position += deltaPosition;
    }

    private void Update()
    {
        // Panning runs on every frame, even when the lock is busy.
        CheckKeyBoardInput();

        // WaitOne with a timeout returns false after 100 ms without the lock. That frame then
        // handles no message and prepares no action.
        if (!m_portBattleMutex.WaitOne(100))
        {
            return;
        }

        try
        {
            if (data.Count > 0)
            {
                // Only one message is handled per frame. The message is taken off the queue before
                // parsing, so one that throws is lost, while the finally still frees the lock.
                string currentData = data[0];
                data.RemoveAt(0);
                int parseResult = GetPortBattleData(currentData);

                // GetPortBattleData currently always returns 1, so this early return only runs if
                // that changes.
                if (parseResult == -1)
                {
                    return;
                }
            }

            // Actions are prepared here, on Update, and played on FixedUpdate. The flag keeps a
            // head from being prepared twice.
            if (m_actions.Count > 0 && !m_newUpdate)
            {
                SetNewUpdateInformation();
            }
        }
        finally
        {
            // Update takes and frees the lock within this one call.
            m_portBattleMutex.ReleaseMutex();
        }
    }

    public int GetPortBattleData(string totalData)
    {
        // Every message key is optional, and the keys are handled in a fixed order. Updates are
        // parsed before the fleets of the same message are created; this works because actions
        // look fleets up by id only when they are played later.
        Dictionary<string, object> dataDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(totalData);

        if (dataDictionary.ContainsKey("update_number"))
        {
            string updateNumber = JsonConvert.SerializeObject(dataDictionary["update_number"]);
            m_updateNumber = Int32.Parse(updateNumber);
        }

        if (dataDictionary.ContainsKey("updates"))
        {
            string updatesString = JsonConvert.SerializeObject(dataDictionary["updates"]);
            Dictionary<string, object> updatesData = JsonConvert.DeserializeObject<Dictionary<string, object>>(updatesString);
            // Each update is passed on in enumeration order, which fixes the order its actions
            // join the queue.
            foreach (KeyValuePair<string, object> currentUpdatesPair in updatesData)
            {
                ParseUpdatesData(currentUpdatesPair.Value);
            }
        }

        if (dataDictionary.ContainsKey("is_mission"))
        {
            string isMissionString = JsonConvert.SerializeObject(dataDictionary["is_mission"]);

            // This compares serialized text, so only the JSON number 1 shows the stop button.
            // Nothing here hides the button again.
            if (isMissionString == "1")
            {
                m_stopMissionButton.SetActive(true);
            }
        }

        if (dataDictionary.ContainsKey("round_number"))
        {
            string roundNumber = JsonConvert.SerializeObject(dataDictionary["round_number"]);
            m_roundNumber = Int32.Parse(roundNumber);

            // Round 7 loads the sprites UI/0 and UI/7, and round 23 loads UI/2 and UI/3. Two
            // digits cover rounds 0 to 99.
            int digitOne = m_roundNumber / 10;
            int digitTwo = m_roundNumber % 10;

            m_roundNumberDigitOne.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/" + (digitOne).ToString());
            m_roundNumberDigitTwo.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/" + (digitTwo).ToString());
        }

        // Attackers
        if (dataDictionary.ContainsKey("attackers"))
        {
            // info is fleetid and object
            string attackerFleetStringsData = JsonConvert.SerializeObject(dataDictionary["attackers"]);
            Dictionary<string, object> attackerFleetDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(attackerFleetStringsData);

            foreach (KeyValuePair<string, object> currentAttackerObject in attackerFleetDictionary)
            {
                string currentAttackerFleetId = currentAttackerObject.Key;
                string currentAttackerObjectString = JsonConvert.SerializeObject(currentAttackerObject.Value);

                Dictionary<string, object> currentAttackerFleetData = JsonConvert.DeserializeObject<Dictionary<string, object>>(currentAttackerObjectString);

                // Only unseen ids are instantiated and initialised with the grid's block size;
                // data for a known id is skipped.
                if (!m_attackers.ContainsKey(currentAttackerFleetId))
                {
                    PortBattleFleetLogic attackingFleet = Instantiate(m_fleet, m_parent);
                    attackingFleet = attackingFleet.PortBattleFleetLogicInit(currentAttackerFleetId, currentAttackerFleetData, m_sizeOfBlock);
                    m_attackers[currentAttackerFleetId] = attackingFleet;
                }
            }
        }

        // Defenders
        if (dataDictionary.ContainsKey("defenders"))
        {
            // info is fleetid and object
            string defenderFleetStringsData = JsonConvert.SerializeObject(dataDictionary["defenders"]);
            Dictionary<string, object> defenderFleetDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(defenderFleetStringsData);

            foreach (KeyValuePair<string, object> currentDefenderObject in defenderFleetDictionary)
            {
                string currentDefenderFleetId = currentDefenderObject.Key;
                string currentDefenderObjectString = JsonConvert.SerializeObject(currentDefenderObject.Value);

                Dictionary<string, object> currentDefenderFleetData = JsonConvert.DeserializeObject<Dictionary<string, object>>(currentDefenderObjectString);

                if (!m_defenders.ContainsKey(currentDefenderFleetId))
                {
                    var defendingFleet = Instantiate(m_fleet, m_parent);
                    defendingFleet = defendingFleet.PortBattleFleetLogicInit(currentDefenderFleetId, currentDefenderFleetData, m_sizeOfBlock);
                    m_defenders[currentDefenderFleetId] = defendingFleet;
                }
            }
        }

        // Port Defense
        if (dataDictionary.ContainsKey("port_defenses"))
        {
            // info is port_defense_id and object

            string portDefenseStringData = JsonConvert.SerializeObject(dataDictionary["port_defenses"]);
            Dictionary<string, object> portDefenseDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(portDefenseStringData);

            foreach (KeyValuePair<string, object> currentPortDefense in portDefenseDictionary)
            {
                string currentPortDefenseStringData = JsonConvert.SerializeObject(currentPortDefense.Value);
                Dictionary<string, object> portDefenseIdDataDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(currentPortDefenseStringData);

                if (!m_portDefenses.ContainsKey(currentPortDefense.Key))
                {
                    PortBattleBuildingLogic newPortDefense = Instantiate(m_portDefense, m_parent);
                    newPortDefense = newPortDefense.InitPortBattleBuilding(portDefenseIdDataDictionary, m_sizeOfBlock);
                    // Add would throw on a repeated key, which the ContainsKey check above rules
                    // out.
                    m_portDefenses.Add(currentPortDefense.Key, newPortDefense);
                }
            }
        }
        return 1;
    }

    public void ParseUpdatesData(object updateObject)
    {
        string updateTotalResultString = JsonConvert.SerializeObject(updateObject);

        Dictionary<string, object> updateTotalResultDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(updateTotalResultString);

        // An end-of-battle update fills the result panel and returns without queuing any action.
        if (updateTotalResultDictionary.ContainsKey("end_of_battle"))
        {
            string endOfBattleString = JsonConvert.SerializeObject(updateTotalResultDictionary["end_of_battle"]);
            Dictionary<string, object> endOfBattleData = JsonConvert.DeserializeObject<Dictionary<string, object>>(endOfBattleString);

            string battleWinnersString = (string)endOfBattleData["winners"];
            // Each total is shown as its serialized JSON text.
            string attackersTotalLostString = JsonConvert.SerializeObject(endOfBattleData["attackers_total_ships_lost"]);
            string attackersTotalShipsString = JsonConvert.SerializeObject(endOfBattleData["total_attackers"]);

            string defendersTotalLostString = JsonConvert.SerializeObject(endOfBattleData["defenders_total_ships_lost"]);
            string defendersTotalShipsString = JsonConvert.SerializeObject(endOfBattleData["total_defenders"]);

            m_attackersTotalLost.GetComponent<TMP_Text>().text = attackersTotalLostString;
            m_attackersTotalShips.GetComponent<TMP_Text>().text = attackersTotalShipsString;

            m_defendersTotalLost.GetComponent<TMP_Text>().text = defendersTotalLostString;
            m_defendersTotalShips.GetComponent<TMP_Text>().text = defendersTotalShipsString;

            // Each row is a stats list from the server with two keys appended. Index 0 names the
            // ship sprite folder, 1 the user name, 2 the alliance name and 3 the kill count. With
            // four entries from the server, the user key and ship design key land at 4 and 5, and
            // index 5 is shown as the design name.
            List<List<string>> statsLists = new List<List<string>>();

            string battleStatsString = JsonConvert.SerializeObject(endOfBattleData["battle_stats"]);
            var battleStatsDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(battleStatsString);
            foreach (KeyValuePair<string, object> shipDesignShipStatsPair in battleStatsDictionary)
            {
                string shipDesignString = shipDesignShipStatsPair.Key;
                var singleShipStats = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(shipDesignShipStatsPair.Value));

                foreach (KeyValuePair<string, object> userDataPair in singleShipStats)
                {
                    string userDataString = userDataPair.Key;
                    var userDataList = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(userDataPair.Value));
                    userDataList.Add(userDataString);
                    userDataList.Add(shipDesignString);

                    statsLists.Add(userDataList);
                }
            }

            // Rows are sorted by kill count, highest first. Every row's index 3 must parse as a
            // whole number, or the sort throws.
            statsLists = statsLists.OrderByDescending((List<string> a) => Int32.Parse(a[3])).ToList();
            // Old rows are removed before the new ones are added.
            ICommonFunctions.ClearChildren(m_endOfBattleScrollViewContentContainer);

            foreach (List<string> statsList in statsLists)
            {
                // Rows with no kills are left out of the list.
                if (Int32.Parse(statsList[3]) > 0)
                {
                    GameObject statsPrefab = Instantiate(m_endOfBattleStatsPanelPrefab);
                    statsPrefab.transform.SetParent(m_endOfBattleScrollViewContentContainer);
                    statsPrefab.transform.localScale = Vector2.one;

                    Transform spriteComponent = statsPrefab.transform.Find("ShipPanel/ShipImage");
                    Sprite sprite = Resources.Load<Sprite>("Ships/" + statsList[0] + "/SE");
                    if (sprite)
                    {
                        // The ship image is fitted into a 100 by 100 box while keeping its shape,
                        // so a 200 by 100 sprite becomes 100 by 50.
                        spriteComponent.GetComponent<Image>().GetComponent<RectTransform>().sizeDelta = sprite.rect.width > sprite.rect.height ? new Vector2(100, (sprite.rect.height * 100) / (sprite.rect.width)) : new Vector2((sprite.rect.width * 100) / sprite.rect.height, 100);
                        spriteComponent.GetComponent<Image>().sprite = sprite;
                    }

                    statsPrefab.transform.Find("UserNameText").GetComponent<TMP_Text>().text = statsList[1];
                    statsPrefab.transform.Find("AllianceNameText").GetComponent<TMP_Text>().text = statsList[2];
                    statsPrefab.transform.Find("ShipDesignNameText").GetComponent<TMP_Text>().text = statsList[5];
                    statsPrefab.transform.Find("ShipsKilledText").GetComponent<TMP_Text>().text = "Ships Killed: " + statsList[3];
                }
            }

            // End of battle panel stuff
            m_stopMissionButton.SetActive(false);
            // The end panel replaces the battle panel, and the stop button is hidden.
            m_battlePanel.gameObject.SetActive(false);
            m_endOfBattlePanel.SetActive(true);

            return;
        }
        else if (updateTotalResultDictionary.ContainsKey("attacking_fleet"))
        {
            string attackingFleetString = JsonConvert.SerializeObject(updateTotalResultDictionary["attacking_fleet"]);

            string attackerStatusString = JsonConvert.SerializeObject(updateTotalResultDictionary["attacker_status"]);
            // True when the acting fleet is stored in m_attackers, false when it is in
            // m_defenders. Every action queued from this update carries this flag.
            bool attackerStatus = Int32.Parse(attackerStatusString) == 1;

            // Change location of attacking fleet.
            m_actions.Add(new RouteActionLogic(attackingFleetString, attackerStatus, updateTotalResultDictionary));

            // Check for defenders and target action
            if (updateTotalResultDictionary.ContainsKey("defending_fleet"))
            {
                // Every fleet turn starts with one route action, which is what
                // CompleteActionsRemaining counts.
                string defendingFleetString = JsonConvert.SerializeObject(updateTotalResultDictionary["defending_fleet"]);

                // Queue order for the turn is the route, then the target marker, then one attack
                // for each slot key present from slot_0 to slot_8.
                m_actions.Add(new FleetToFleetTargetActionLogic(attackingFleetString, attackerStatus, defendingFleetString));

                string defendingDirection = JsonConvert.DeserializeObject<string>(JsonConvert.SerializeObject(updateTotalResultDictionary["defending_direction"]));

                string defendingFleetAliveString = JsonConvert.SerializeObject(updateTotalResultDictionary["defending_fleet_alive"]);
                // The same alive flag goes into every slot attack of this update.
                bool defendingFleetAlive = Int32.Parse(defendingFleetAliveString) == 1;

                for (int i = 0; i < 9; i++)
                {
                    string slotString = "slot_" + i.ToString();
                    if (updateTotalResultDictionary.ContainsKey(slotString))
                    {
                        object slotAttackObject = updateTotalResultDictionary[slotString];
                        // Each attack re-parses both fleet strings, and only slots that have a key
                        // get an action.
                        m_actions.Add(new FleetToFleetAttackActionLogic(attackingFleetString, attackerStatus, slotAttackObject, defendingFleetString, defendingDirection, defendingFleetAlive));
                    }
                }
            }

            if (updateTotalResultDictionary.ContainsKey("defending_port_defense"))
            {
                string defendingPortDefenseString = JsonConvert.SerializeObject(updateTotalResultDictionary["defending_port_defense"]);

                // The port defense target and attack are queued after any fleet attacks from the
                // same update.
                m_actions.Add(new FleetToPortDefenseTargetActionLogic(attackingFleetString, defendingPortDefenseString));
                m_actions.Add(new FleetToPortDefenseAttackActionLogic(updateTotalResultDictionary));
            }
        }

        // Attcacking user's building
        if (updateTotalResultDictionary.ContainsKey("attacking_building"))
        {
            // Checked independently of the branches above, so these two actions come after
            // anything queued for the acting fleet in the same update.
            m_actions.Add(new PortDefenseToFleetTargetActionLogic(updateTotalResultDictionary));
            m_actions.Add(new PortDefenseToFleetAttackActionLogic(updateTotalResultDictionary));
        }
    }

    /// <summary>
    /// Applies the head action instantly with no animation, so a backlog can catch up with the
    /// server. A route puts the fleet on its end cell. For attacks, only the end state is
    /// applied: ship counts and destroyed objects.
    /// </summary>
    public void QuickActions()
    {
        if (m_actions[0] is RouteActionLogic)
        {
            RouteActionLogic routeAction = (RouteActionLogic)m_actions[0];

            string currentFleetId = routeAction.GetFleetId();
            bool isAttacker = routeAction.GetIsAttacker();

            // The fleet is looked up by the route's attacker flag. An id missing from that side
            // throws KeyNotFoundException.
            PortBattleFleetLogic currentFleet = isAttacker ? m_attackers[currentFleetId] : m_defenders[currentFleetId];

            // The moves left are taken, and the fleet goes to the route's end cell, which also
            // counts a step already under way.
            m_currentMove = routeAction.GetMove();
            while (m_currentMove != null)
            {
                m_currentMove = routeAction.GetMove();
            }
            currentFleet.transform.localPosition = EndCellPosition(routeAction);

            m_currentAttackingFleetDirection = routeAction.GetAttackingDirection();
            if (m_currentAttackingFleetDirection != null)
            {
                Transform highestTierShipTypeComponent = currentFleet.transform.Find("FleetHighestTierImage");
                Sprite sprite = Resources.Load<Sprite>("Ships/" + currentFleet.GetHighestTierShipType() + "/" + m_currentAttackingFleetDirection);
                if (sprite)
                {
                    highestTierShipTypeComponent.GetComponent<Image>().GetComponent<RectTransform>().sizeDelta = sprite.rect.width > sprite.rect.height ? new Vector2(m_sizeOfBlock, (sprite.rect.height * m_sizeOfBlock) / (sprite.rect.width)) : new Vector2((sprite.rect.width * m_sizeOfBlock) / sprite.rect.height, m_sizeOfBlock);
                    highestTierShipTypeComponent.GetComponent<Image>().sprite = sprite;
                }
            }

        }
        else if (m_actions[0] is FleetToFleetAttackActionLogic)
        {
            FleetToFleetAttackActionLogic attackAction = (FleetToFleetAttackActionLogic)m_actions[0];
            // The action's attacker flag describes the acting fleet, so the defending fleet is
            // taken from the other side.
            PortBattleFleetLogic defendingFleet = !attackAction.GetIsAttacker() ? m_attackers[attackAction.GetDefendingFleetId()] : m_defenders[attackAction.GetDefendingFleetId()];
            foreach (KeyValuePair<int, FleetToFleetAttackActionLogic.DefendingSlot> defendingSlot in attackAction.GetAttack().GetDefendingSlots())
            {
                // Writes the final counts straight into the fleet model; the slot panels are not
                // touched.
                defendingFleet.SetSlotShipCount(defendingSlot.Key, Int32.Parse(defendingSlot.Value.GetDefendingSlotRemainingShips()));
            }
            // Refreshes the count text and hides the fleet if it is empty or was reported dead.
            UpdateFleetToFleetPostActionLogic(attackAction);
        }
        else if (m_actions[0] is PortDefenseToFleetAttackActionLogic)
        {
            PortDefenseToFleetAttackActionLogic attackAction = (PortDefenseToFleetAttackActionLogic)m_actions[0];

            // Hides the fleet named by GetAttackingFleetId when it did not survive.
            if (!attackAction.GetDefendingFleetAlive())
            {
                m_attackers[attackAction.GetAttackingFleetId()].gameObject.SetActive(false);
            }
        }
        else if (m_actions[0] is FleetToPortDefenseAttackActionLogic)
        {
            FleetToPortDefenseAttackActionLogic attackAction = (FleetToPortDefenseAttackActionLogic)m_actions[0];

            if (!attackAction.GetDefendingBuildingAlive())
            {
                m_portDefenses[attackAction.GetPortDefenseId()].gameObject.SetActive(false);
            }
        }

        // Every head is removed here, including target actions, which have no instant effect and
        // are simply dropped.
        m_actions.RemoveAt(0);
    }

    public void SlowMoveAction()
    {
        RouteActionLogic routeAction = (RouteActionLogic)m_actions[0];

        string currentFleetId = routeAction.GetFleetId();

        bool isAttacker = routeAction.GetIsAttacker();
        PortBattleFleetLogic currentFleet = isAttacker ? m_attackers[currentFleetId] : m_defenders[currentFleetId];

        // On the first call for a step, this fetches the step, turns the fleet sprite to the
        // attacking direction and, when no step is left, drops the action at once.
        if (m_currentMove == null)
        {
            m_currentMove = routeAction.GetMove();

            m_currentAttackingFleetDirection = routeAction.GetAttackingDirection();

            Transform highestTierShipTypeComponent = currentFleet.transform.Find("FleetHighestTierImage");
            Sprite sprite = Resources.Load<Sprite>("Ships/" + currentFleet.GetHighestTierShipType() + "/" + m_currentAttackingFleetDirection);
            if (sprite)
            {
                highestTierShipTypeComponent.GetComponent<Image>().GetComponent<RectTransform>().sizeDelta = sprite.rect.width > sprite.rect.height ? new Vector2(m_sizeOfBlock, (sprite.rect.height * m_sizeOfBlock) / (sprite.rect.width)) : new Vector2((sprite.rect.width * m_sizeOfBlock) / sprite.rect.height, m_sizeOfBlock);
                highestTierShipTypeComponent.GetComponent<Image>().sprite = sprite;
            }

            // No moves. Alternatively, a message saying the fleet is trying to move out of bounds
            if (m_currentMove == null)
            {
                m_actions.RemoveAt(0);
                // Frees the lock that FixedUpdate holds before returning. FixedUpdate's finally
                // then frees it again, and its catch logs the ApplicationException that follows.
                m_portBattleMutex.ReleaseMutex();
                return;
            }
        }

        // Each call moves 2 * 75 * step / 50 = 3 units per cell of the step, so 25 calls cover
        // exactly one block. A step of (1, 0) adds 3 to x on each call.
        float amountToMoveX = (((2) * (m_sizeOfBlock * m_currentMove[0])) / 50f);
        float amountToMoveY = (((2) * (m_sizeOfBlock * m_currentMove[1])) / 50f);

        // Subtracting the negated offset adds it to the position.
        currentFleet.transform.localPosition -= new Vector3(-amountToMoveX, -amountToMoveY, 0);

        m_actions[0].m_currentFrameNumber += 1;
        if (m_actions[0].m_currentFrameNumber >= 25)
        {
            // After 25 calls the step ends and the counter resets. If moves are left, the next
            // call fetches the next step under the same action.
            m_currentMove = null;
            m_actions[0].m_currentFrameNumber = 0;
            // Finish action at end of while loop. Not doing so allows for combination moves in the same direction (e.g. Up 2 squares)
            if (routeAction.MovesRemaining() == 0)
            {
                // On the last step the fleet snaps to the route's end cell. This removes any drift
                // from the per-frame moves and applies the half-block shift from EndCellPosition.
                currentFleet.transform.localPosition = EndCellPosition(routeAction);

                m_currentAttackingFleetDirection = routeAction.GetAttackingDirection();
                if (m_currentAttackingFleetDirection != null)
                {
                    Transform highestTierShipTypeComponent = currentFleet.transform.Find("FleetHighestTierImage");
                    Sprite sprite = Resources.Load<Sprite>("Ships/" + currentFleet.GetHighestTierShipType() + "/" + m_currentAttackingFleetDirection);
                    if (sprite)
                    {
                        highestTierShipTypeComponent.GetComponent<Image>().GetComponent<RectTransform>().sizeDelta = sprite.rect.width > sprite.rect.height ? new Vector2(m_sizeOfBlock, (sprite.rect.height * m_sizeOfBlock) / (sprite.rect.width)) : new Vector2((sprite.rect.width * m_sizeOfBlock) / sprite.rect.height, m_sizeOfBlock);
                        highestTierShipTypeComponent.GetComponent<Image>().sprite = sprite;
                    }
                }

                m_actions.RemoveAt(0);

                m_newUpdate = false;
            }
        }
    }

    /// <summary>
    /// Converts the route's end cell to local units, with cell 12 at the origin and shifted half a
    /// block: cell 14 gives (14 - 12) * 75 - 37 = 113.
    /// </summary>
    private Vector3 EndCellPosition(RouteActionLogic routeAction)
    {
        int deltaXPosOffset = (routeAction.GetEndPosition()[0] - 12) * m_sizeOfBlock - m_sizeOfBlock / 2;
        int deltaYPosOffset = (routeAction.GetEndPosition()[1] - 12) * m_sizeOfBlock - m_sizeOfBlock / 2;
        return new Vector3(deltaXPosOffset, deltaYPosOffset, 0);
    }

    public void SlowFleetToFleetTargetAction()
    {
        // The action runs over 125 calls. Frame 0 spawns the marker, frames 25 to 74 move it,
        // frame 100 hides it, and the action leaves the queue after frame 124; the frames in
        // between only count.
        FleetToFleetTargetActionLogic fleetToFleetTargetAction = (FleetToFleetTargetActionLogic)m_actions[0];

        // Spawn the attack target
        if (m_actions[0].m_currentFrameNumber == 0)
        {
            // Runs once per action, because each call appends to the action's coordinate list.
            fleetToFleetTargetAction.SetCurrentTargetDelta(m_attackers, m_defenders);

            var targetCoordinates = fleetToFleetTargetAction.GetCurrentTargetCoordinates();
            m_currentTargetObject.transform.localPosition = new Vector3(targetCoordinates[0], targetCoordinates[1], targetCoordinates[2]);
            m_currentTargetObject.SetActive(true);
        }
        // Eliptical motion
        else if (m_actions[0].m_currentFrameNumber >= 25 && m_actions[0].m_currentFrameNumber < 75)
        {
            var targetDelta = fleetToFleetTargetAction.GetCurrentTargetDelta();

            // Each of the 50 moving frames adds one fiftieth of the delta, so the whole path is
            // covered. With 2 moves left the delta is (-150, 150, 0), and each frame adds (-3, 3,
            // 0).
            float amountToMoveX = (targetDelta[0] / (50));
            float amountToMoveY = (targetDelta[1] / (50));
            float amountToMoveZ = (targetDelta[2] / (50));

            m_currentTargetObject.transform.localPosition += new Vector3(amountToMoveX, amountToMoveY, amountToMoveZ);
        }
        // destory the magnifying glass
        else if (m_actions[0].m_currentFrameNumber == 100)
        {
            m_currentTargetObject.SetActive(false);
        }

        m_actions[0].m_currentFrameNumber += 1;

        if (m_actions[0].m_currentFrameNumber >= 125)
        {

            // Clearing the flag hands the next head to Update for preparation.
            m_actions.RemoveAt(0);
            m_newUpdate = false;
        }

    }

    public void SlowFleetToPortDefenseTargetAction()
    {
        FleetToPortDefenseTargetActionLogic fleetToPortDefenseTargetAction = (FleetToPortDefenseTargetActionLogic)m_actions[0];

        // Spawn the attack target
        if (m_actions[0].m_currentFrameNumber == 0)
        {
            // Follows the same 125-call timeline as the fleet target. The source is the first
            // attacker and the destination is the first port defense.
            fleetToPortDefenseTargetAction.SetCurrentTargetDelta(m_attackers, m_portDefenses);

            var targetCoordinates = fleetToPortDefenseTargetAction.GetCurrentTargetCoordinates();
            m_currentTargetObject.transform.localPosition = new Vector3(targetCoordinates[0], targetCoordinates[1], targetCoordinates[2]);
            m_currentTargetObject.SetActive(true);
        }
        // Eliptical motion
        else if (m_actions[0].m_currentFrameNumber >= 25 && m_actions[0].m_currentFrameNumber < 75)
        {
            var targetDelta = fleetToPortDefenseTargetAction.GetCurrentTargetDelta();

            float amountToMoveX = (targetDelta[0] / (50));
            float amountToMoveY = (targetDelta[1] / (50));
            float amountToMoveZ = (targetDelta[2] / (50));

            m_currentTargetObject.transform.localPosition += new Vector3(amountToMoveX, amountToMoveY, amountToMoveZ);
        }
        // destory the magnifying glass
        else if (m_actions[0].m_currentFrameNumber == 100)
        {
            m_currentTargetObject.SetActive(false);
        }

        m_actions[0].m_currentFrameNumber += 1;

        if (m_actions[0].m_currentFrameNumber >= 125)
        {
            m_actions.RemoveAt(0);
            m_newUpdate = false;
        }
    }

    public void UpdateFleetToFleetPostActionLogic(FleetToFleetAttackActionLogic action)
    {
        string fleetId = action.GetDefendingFleetId();
        bool isAttacker = action.GetIsAttacker();
        // The defending fleet sits on the side opposite the acting fleet.
        PortBattleFleetLogic fleet = !isAttacker ? m_attackers[fleetId] : m_defenders[fleetId];

        // Hides the fleet when all its slot counts are 0, even if the server still reports it
        // alive.
        fleet.UpdateFleetShipsCountText();

        bool defendingFleetAlive = action.GetDefendingFleetAlive();

        // A dead report from the server also hides the fleet when counts remain.
        if (!defendingFleetAlive)
        {
            fleet.gameObject.SetActive(defendingFleetAlive);
        }
    }

    public void SlowPortDefenseToFleetTargetAction()
    {
        PortDefenseToFleetTargetActionLogic portDefenseToFleetTargetAction = (PortDefenseToFleetTargetActionLogic)m_actions[0];

        // Spawn the attack target
        if (m_actions[0].m_currentFrameNumber == 0)
        {
            // The first port defense is the source, and the marker moves by this action's delta,
            // with the first attacker as destination.
            portDefenseToFleetTargetAction.SetCurrentTargetDelta(m_attackers, m_portDefenses);

            var targetCoordinates = portDefenseToFleetTargetAction.GetCurrentTargetCoordinates();
            m_currentTargetObject.transform.localPosition = new Vector3(targetCoordinates[0], targetCoordinates[1], targetCoordinates[2]);
            m_currentTargetObject.SetActive(true);
        }
        // Eliptical motion
        else if (m_actions[0].m_currentFrameNumber >= 25 && m_actions[0].m_currentFrameNumber < 75)
        {
            var targetDelta = portDefenseToFleetTargetAction.GetCurrentTargetDelta();

            float amountToMoveX = (targetDelta[0] / (50));
            float amountToMoveY = (targetDelta[1] / (50));
            float amountToMoveZ = (targetDelta[2] / (50));

            m_currentTargetObject.transform.localPosition += new Vector3(amountToMoveX, amountToMoveY, amountToMoveZ);
        }
        // destory the magnifying glass
        else if (m_actions[0].m_currentFrameNumber == 100)
        {
            m_currentTargetObject.SetActive(false);
        }

        m_actions[0].m_currentFrameNumber += 1;

        if (m_actions[0].m_currentFrameNumber >= 125)
        {
            m_actions.RemoveAt(0);
            m_newUpdate = false;
        }
    }

    public void SlowFleetToFleetAttackAction()
    {
        // Arrow from one fleet to next
        FleetToFleetAttackActionLogic fleetToFleetAttackAction = (FleetToFleetAttackActionLogic)m_actions[0];
        // The attack and the panel map below are rebuilt from the head action on every call.
        m_currentAttack = fleetToFleetAttackAction.GetAttack();

        int attackingSlotIndex = m_currentAttack.GetAttackSlotIndex();
        int defendingSlotPrimaryIndex = m_currentAttack.GetDefendingSlotPrimaryIndex();

        // Defending fleet slot stats
        Dictionary<int, PortBattleFleetSlotStatsPanel> defendingFleetSlotStatsPanels = new Dictionary<int, PortBattleFleetSlotStatsPanel>();
        // Maps each hit data slot to the defending panel that shows it, through the direction
        // table. Facing SE, data slot 0 shows on panel 8.
        foreach (KeyValuePair<int, FleetToFleetAttackActionLogic.DefendingSlot> currentDefendingSlot in m_currentAttack.GetDefendingSlots())
        {
            int currentDefendingSlotIndex = currentDefendingSlot.Key;
            int uiSlotIndex = m_directionSlotDictionary[fleetToFleetAttackAction.GetDefendingFleetDirection()][currentDefendingSlotIndex];
            defendingFleetSlotStatsPanels.Add(currentDefendingSlot.Key, m_defendingFleetSlotPanels[uiSlotIndex].GetSlotsStatsPanel());
        }

        // Spawn the is attacking gameobject
        if (m_actions[0].m_currentFrameNumber == 0)
        {
            // Frame 0 fires the projectile from the attacking slot's FirePoint, plays the weapon
            // sound, fills the info panel and sets both dark matter bars to initial over max.
            Transform attackFromShipTransform = m_attackingFleetSlotPanels[attackingSlotIndex].transform.Find("FirePoint");
            Vector3 attackingFromPosition = new Vector3(attackFromShipTransform.position.x, attackFromShipTransform.position.y, 0);
            Quaternion attackingFromRotation = Quaternion.Euler(-206.658f, -90, 0);
            Instantiate(m_attackParticleSystemLookupDictionary[m_currentAttack.GetWeaponParticleSystemType()], attackingFromPosition, attackingFromRotation, m_backgroundImage.transform);

            m_attackAudioSourceLookupDictionary[m_currentAttack.GetWeaponParticleSystemType()].Play();

            m_battleSceneInformation.SetAdditions(fleetToFleetAttackAction);

            // Reduce alpha for attacking captain image
            if (fleetToFleetAttackAction.GetAttack().GetAttackingAbility())
            {
                m_battleSceneInformation.ZeroAttackingFleetCaptainImageAlpha();
            }

            // For example, 300 of 400 dark matter starts the bar at 0.75.
            m_attackingFleetDarkMatterImage.GetComponent<Image>().fillAmount = m_currentAttack.m_attackingSlotInitialDarkMatter / m_currentAttack.m_attackingSlotMaxDarkMatter;
            m_defendingFleetDarkMatterImage.GetComponent<Image>().fillAmount = m_currentAttack.m_defendingSlotInitialDarkMatter / m_currentAttack.m_defendingSlotMaxDarkMatter;
        }
        // Dark Matter and ammunition spent 
        else if (m_actions[0].m_currentFrameNumber > 0 && m_actions[0].m_currentFrameNumber < 50)
        {
            // ghost fire for a certain section
            if (m_actions[0].m_currentFrameNumber == 5 || m_actions[0].m_currentFrameNumber == 10) {
                // A double attack fires two extra projectiles: one at frame 5, shifted 15 units
                // right, and one at frame 10, shifted 15 units down.
                if (m_currentAttack.m_doubleAttackKey == "1")
                {
                    var offsetDelta = m_actions[0].m_currentFrameNumber == 5 ? new Vector2(15, 0) : new Vector2(0, -15);
                    Transform attackFromShipTransform = m_attackingFleetSlotPanels[attackingSlotIndex].transform.Find("FirePoint");
                    Vector3 attackingFromPosition = new Vector3(attackFromShipTransform.position.x + offsetDelta.x, attackFromShipTransform.position.y + offsetDelta.y, 0);
                    Quaternion attackingFromRotation = Quaternion.Euler(-206.658f, -90, 0);
                    Instantiate(m_attackParticleSystemLookupDictionary[m_currentAttack.m_weaponParticleSystemType], attackingFromPosition, attackingFromRotation, m_backgroundImage.transform);
                }
            }

            if (fleetToFleetAttackAction.GetAttack().GetAttackingAbility())
            {
                // 49 calls of +0.02 raise the faded portrait to about 0.98 before frame 50 sets it
                // to full.
                m_battleSceneInformation.IncrementAttackingFleetCaptainImageAlpha();
            }

            // Drains consumed over max in total across m_healthWaitTime seconds of calls. For
            // example, 100 of 400 consumed lowers the bar by 0.25 over that time.
            float amountToMoveAttack = (m_currentAttack.m_attackingSlotDarkMatterConsumed / m_currentAttack.m_attackingSlotMaxDarkMatter) * (Time.deltaTime / m_healthWaitTime);
            m_attackingFleetDarkMatterImage.GetComponent<Image>().fillAmount -= amountToMoveAttack;
        }
        else if (m_actions[0].m_currentFrameNumber == 50)
        {
            // Frame 50 is the impact. The attacker's portrait returns, the defender's fades if it
            // has the ability, reflected damage shows on the attacking slot, and every hit slot
            // gets its effects, panel and new ship count.
            if (fleetToFleetAttackAction.GetAttack().GetAttackingAbility())
            {
                m_battleSceneInformation.MaximizeAttackingFleetCaptainImageAlpha();
            }

            if (fleetToFleetAttackAction.GetAttack().GetDefendingAbility())
            {
                m_battleSceneInformation.ZeroDefendingFleetCaptainImageAlpha();
            }

            // Reflected values are parsed as floats. Each one shows only when above 0 and makes
            // the attacking slot's stats panel visible.
            if (float.Parse(fleetToFleetAttackAction.GetAttack().GetReflectedShieldsDamage()) > 0)
            {
                m_attackingFleetSlotPanels[attackingSlotIndex].GetSlotsStatsPanel().gameObject.SetActive(true);
                m_attackingFleetSlotPanels[attackingSlotIndex].GetSlotsStatsPanel().SetAttackingFleetShieldsDamageText(fleetToFleetAttackAction);
            }

            if (float.Parse(fleetToFleetAttackAction.GetAttack().GetReflectedIntegrityDamage()) > 0)
            {
                m_attackingFleetSlotPanels[attackingSlotIndex].GetSlotsStatsPanel().gameObject.SetActive(true);
                m_attackingFleetSlotPanels[attackingSlotIndex].GetSlotsStatsPanel().SetAttackingFleetIntegrityDamageText(fleetToFleetAttackAction);
            }

            foreach (KeyValuePair<int, PortBattleFleetSlotStatsPanel> currentDefendingSlotStatsPanel in defendingFleetSlotStatsPanels)
            {
                FleetToFleetAttackActionLogic.DefendingSlot currentDefendingSlot = m_currentAttack.GetDefendingSlots()[currentDefendingSlotStatsPanel.Key];

                int currentDefendingSlotIndex = currentDefendingSlotStatsPanel.Key;
                int uiSlotIndex = m_directionSlotDictionary[fleetToFleetAttackAction.GetDefendingFleetDirection()][currentDefendingSlotIndex];

                // Spawn basic ship explosion
                Transform attackToShipTransform = m_defendingFleetSlotPanels[uiSlotIndex].transform.Find("ShieldPoint");
                // Effects spawn 5 units above the slot's ShieldPoint.
                Vector3 basicShipExplosionPosition = new Vector3(attackToShipTransform.position.x, attackToShipTransform.position.y + 5, 0);
                // The explosion and hit sound play only for slots that lost integrity.
                if (float.Parse(currentDefendingSlot.GetDefendingSlotIntegrityDamage()) > 0)
                {
                    GameObject basicShipParticlesObject = Instantiate(m_basicShipExplosion, m_backgroundImage.transform);
                    basicShipParticlesObject.transform.position = basicShipExplosionPosition;
                    m_basicCollisionAudioSource.Play();
                }

                // Spawn shield impacts
                if (float.Parse(currentDefendingSlot.GetDefendingSlotShieldsDamage()) > 0)
                {
                    // The primary slot gets the shield picked by m_doubleDefenseKey, "0" basic or
                    // "1" double, plus the weapon's collision effect placed 20 units left and 20
                    // up. Other slots with shield damage get the basic shield.
                    if (currentDefendingSlotIndex == defendingSlotPrimaryIndex)
                    {
                        GameObject shieldsParticlesObject = Instantiate(m_shieldTypeParticleSystemLookupDictionary[m_currentAttack.m_doubleDefenseKey], m_backgroundImage.transform);
                        shieldsParticlesObject.transform.position = basicShipExplosionPosition;

                        Vector3 attackCollisionPosition = new Vector3(attackToShipTransform.position.x - 20, attackToShipTransform.position.y + 20, 0);
                        GameObject attackCollisionParticlesObject = Instantiate(m_shieldCollisionParticleSystemLookupDictionary[m_currentAttack.m_weaponParticleSystemType], m_backgroundImage.transform);
                        attackCollisionParticlesObject.transform.position = attackCollisionPosition;
                    }
                    else
                    {
                        GameObject particlesObject = Instantiate(m_shieldTypeParticleSystemLookupDictionary["0"], m_backgroundImage.transform);
                        particlesObject.transform.position = basicShipExplosionPosition;
                    }

                    // The shield sound plays once for each slot that took shield damage.
                    m_shieldAudioSource.Play();
                }

                currentDefendingSlotStatsPanel.Value.gameObject.SetActive(true);
                currentDefendingSlotStatsPanel.Value.SetDefendingSlotInfo(currentDefendingSlot);

                // Update the amount of ships remaining
                string fleetId = fleetToFleetAttackAction.GetDefendingFleetId();
                bool isAttacker = fleetToFleetAttackAction.GetIsAttacker();
                PortBattleFleetLogic fleet = !isAttacker ? m_attackers[fleetId] : m_defenders[fleetId];

                // The fleet model gets the remaining ships now, so later reads and
                // UpdateFleetShipsCountText see the new value.
                fleet.SetSlotShipCount(currentDefendingSlotIndex, Int32.Parse(currentDefendingSlot.GetDefendingSlotRemainingShips()));

                TMP_Text shipCountText = m_defendingFleetSlotPanels[uiSlotIndex].GetShipCountText();
                List<int> slotShipCounts = fleet.GetSlotShipCounts();
                // A slot left empty hides its count text and plays the stack explosion with its
                // sound.
                if (slotShipCounts[currentDefendingSlotIndex] > 0)
                {
                    shipCountText.text = slotShipCounts[currentDefendingSlotIndex].ToString();
                    shipCountText.gameObject.SetActive(true);
                }
                else
                {
                    shipCountText.gameObject.SetActive(false);

                    GameObject stackDestroyedExplosion = Instantiate(m_stackDestroyedExplosion, m_backgroundImage.transform);
                    stackDestroyedExplosion.transform.position = basicShipExplosionPosition;
                    m_explosionAudioSource.Play();
                }
            }
        }
        else if (m_actions[0].m_currentFrameNumber > 50 && m_actions[0].m_currentFrameNumber <= 100)
        {
            // Frames 51 to 100 drain the defender's dark matter bar, raise the defender's
            // portrait, and drain each hit slot's shield and integrity bars.
            float amountToMoveDefend = (m_currentAttack.m_defendingSlotDarkMatterConsumed / m_currentAttack.m_defendingSlotMaxDarkMatter) * (Time.deltaTime / m_healthWaitTime);
            m_defendingFleetDarkMatterImage.GetComponent<Image>().fillAmount -= amountToMoveDefend;

            if (fleetToFleetAttackAction.GetAttack().GetDefendingAbility())
            {
                m_battleSceneInformation.IncrementDefendingFleetCaptainImageAlpha();
            }

            foreach (KeyValuePair<int, PortBattleFleetSlotStatsPanel> currentDefendingSlotStatsPanel in defendingFleetSlotStatsPanels)
            {
                FleetToFleetAttackActionLogic.DefendingSlot currentDefendingSlot = m_currentAttack.GetDefendingSlots()[currentDefendingSlotStatsPanel.Key];

                currentDefendingSlotStatsPanel.Value.DecrementShieldsImageFillAmount(currentDefendingSlot, m_healthWaitTime);
                currentDefendingSlotStatsPanel.Value.DecrementIntegrityImageFillAmount(currentDefendingSlot, m_healthWaitTime);
            }
        }

        fleetToFleetAttackAction.m_currentFrameNumber += 1;

        // The check runs after the increment, so the action takes 101 calls, frames 0 to 100. Then
        // the defending fleet is updated, the panels are hidden and the action is removed.
        if (fleetToFleetAttackAction.m_currentFrameNumber > 100)
        {
            UpdateFleetToFleetPostActionLogic(fleetToFleetAttackAction);

            m_attackingFleetSlotPanels[attackingSlotIndex].GetSlotsStatsPanel().gameObject.SetActive(false);

            if (fleetToFleetAttackAction.GetAttack().GetDefendingAbility())
            {
                m_battleSceneInformation.MaximizeDefendingFleetCaptainImageAlpha();
            }

            foreach (KeyValuePair<int, PortBattleFleetSlotStatsPanel> currentDefendingSlotStatsPanel in defendingFleetSlotStatsPanels)
            {
                currentDefendingSlotStatsPanel.Value.SetDefendingSlotInfoInactive();
                currentDefendingSlotStatsPanel.Value.gameObject.SetActive(false);
            }

            m_actions.RemoveAt(0);
            m_newUpdate = false;
        }
    }

    public void SlowFleetToPortDefenseAttackAction()
    {
        // Arrow from one fleet to next
        FleetToPortDefenseAttackActionLogic fleetToPortDefenseAttackAction = (FleetToPortDefenseAttackActionLogic)m_actions[0];

        // Spawn the is attacking gameobject
        if (m_actions[0].m_currentFrameNumber == 0)
        {
            // The action runs over 100 calls. Frame 0 puts an explosion on the defense and shows
            // its damage text and health bar, frames 1 to 50 drain the bar, frame 75 hides both
            // and hides the defense if it was destroyed, and the action leaves after frame 99.
            GameObject stackDestroyedExplosion = Instantiate(m_stackDestroyedExplosion, m_backgroundImage.transform);
            var position = m_portDefenses[fleetToPortDefenseAttackAction.GetPortDefenseId()].transform.position;
            stackDestroyedExplosion.transform.position = new Vector3(position.x, position.y, 0);

            m_portDefenses[fleetToPortDefenseAttackAction.GetPortDefenseId()].m_buildingDamageText.gameObject.SetActive(true);
            m_portDefenses[fleetToPortDefenseAttackAction.GetPortDefenseId()].m_buildingDamageText.text = fleetToPortDefenseAttackAction.GetTotalDamage().ToString();

            m_portDefenses[fleetToPortDefenseAttackAction.GetPortDefenseId()].m_buildingHealthImage.gameObject.SetActive(true);
        }
        // Dark Matter and ammunition spent 
        else if (m_actions[0].m_currentFrameNumber > 0 && m_actions[0].m_currentFrameNumber <= 50)
        {
            
            // The total drop is damage over max health across m_healthWaitTime seconds. For
            // example, 500 damage on 2000 max health lowers the bar by 0.25.
            float amountToMove = (fleetToPortDefenseAttackAction.GetTotalDamage() / fleetToPortDefenseAttackAction.GetMaxHealth()) * (Time.deltaTime / m_healthWaitTime);
            m_portDefenses[fleetToPortDefenseAttackAction.GetPortDefenseId()].m_buildingHealthImage.fillAmount -= amountToMove;
        }
        else if (m_actions[0].m_currentFrameNumber == 75)
        {
            m_portDefenses[fleetToPortDefenseAttackAction.GetPortDefenseId()].m_buildingDamageText.gameObject.SetActive(false);
            m_portDefenses[fleetToPortDefenseAttackAction.GetPortDefenseId()].m_buildingHealthImage.gameObject.SetActive(false);

            if (!fleetToPortDefenseAttackAction.GetDefendingBuildingAlive())
            {
                m_portDefenses[fleetToPortDefenseAttackAction.GetPortDefenseId()].gameObject.SetActive(false);
            }
        }

        m_actions[0].m_currentFrameNumber += 1;

        if (m_actions[0].m_currentFrameNumber >= 100)
        {
            m_actions.RemoveAt(0);
            m_newUpdate = false;
        }
    }

    public void SlowPortDefenseToFleetAttackAction()
    {
        // Arrow from one fleet to next
        PortDefenseToFleetAttackActionLogic portDefenseToFleetAttackAction = (PortDefenseToFleetAttackActionLogic)m_actions[0];

        // Spawn the is attacking gameobject
        if (m_actions[0].m_currentFrameNumber == 0)
        {
            // The action runs over 75 calls. Frame 0 puts an explosion and the damage text on the
            // attacked fleet, frame 50 hides the text and hides the fleet if it did not survive,
            // and the action leaves after frame 74.
            GameObject stackDestroyedExplosion = Instantiate(m_stackDestroyedExplosion, m_backgroundImage.transform);
            var position = m_attackers[portDefenseToFleetAttackAction.GetAttackingFleetId()].transform.position;
            stackDestroyedExplosion.transform.position = new Vector3(position.x, position.y, 0);

            m_attackers[portDefenseToFleetAttackAction.GetAttackingFleetId()].m_fleetDamageText.text = portDefenseToFleetAttackAction.GetTotalDamage().ToString();
            m_attackers[portDefenseToFleetAttackAction.GetAttackingFleetId()].m_fleetDamageText.gameObject.SetActive(true);
        }
        else if (m_actions[0].m_currentFrameNumber == 50)
        {
            m_attackers[portDefenseToFleetAttackAction.GetAttackingFleetId()].m_fleetDamageText.gameObject.SetActive(false);

            if (!portDefenseToFleetAttackAction.GetDefendingFleetAlive())
            {
                m_attackers[portDefenseToFleetAttackAction.GetAttackingFleetId()].gameObject.SetActive(false);
            }
        }

        m_actions[0].m_currentFrameNumber += 1;

        if (m_actions[0].m_currentFrameNumber >= 75)
        {
            m_actions.RemoveAt(0);
            m_newUpdate = false;
        }
    }

    public int CompleteActionsRemaining()
    {
        // Counts queued route actions, which is one per fleet turn parsed by ParseUpdatesData.
        int returnCount = 0;

        foreach (ActionLogic action in m_actions)
        {
            if (action is RouteActionLogic)
            {
                returnCount += 1;
            }
        }

        return returnCount;
    }

    void FixedUpdate()
    {
        // Uses the same 100 ms wait as Update; when the wait fails, nothing plays this step.
        if (!m_portBattleMutex.WaitOne(100))
        {
            return;
        }

        try
        {
            int totalNumberOfActionsInFlightgroup = CompleteActionsRemaining();

            // Catch-up loop. With routes A, B and C queued and A prepared at the head, A's route
            // and its other actions are applied instantly, then B's route. The loop stops with B's
            // next action at the head, which Update prepares and FixedUpdate plays at normal
            // speed.
            while (totalNumberOfActionsInFlightgroup > 1 && m_newUpdate)
            {

                // Routes are counted down as they are applied, so the loop ends once only one
                // route is left queued.
                if (m_actions[0] is RouteActionLogic)
                {
                    totalNumberOfActionsInFlightgroup -= 1;
                }

                // Have to do this to keep the pace with the server results
                QuickActions();
                // Once the skipping ends, the new head waits for Update to prepare it.
                m_newUpdate = totalNumberOfActionsInFlightgroup > 1;
            }

            // Exactly one Slow method runs per FixedUpdate, picked by the head's type.
            if (m_actions.Count > 0 && m_newUpdate)
            {
                if (m_actions[0] is RouteActionLogic)
                {
                    SlowMoveAction();
                }
                else if (m_actions[0] is FleetToFleetTargetActionLogic)
                {
                    SlowFleetToFleetTargetAction();
                }
                else if (m_actions[0] is FleetToPortDefenseTargetActionLogic)
                {
                    SlowFleetToPortDefenseTargetAction();
                }
                else if (m_actions[0] is PortDefenseToFleetTargetActionLogic)
                {
                    SlowPortDefenseToFleetTargetAction();
                }
                else if (m_actions[0] is FleetToFleetAttackActionLogic)
                {
                    SlowFleetToFleetAttackAction();
                }
                else if (m_actions[0] is FleetToPortDefenseAttackActionLogic)
                {
                    SlowFleetToPortDefenseAttackAction();
                }
                else if (m_actions[0] is PortDefenseToFleetAttackActionLogic)
                {
                    SlowPortDefenseToFleetAttackAction();
                }
            }
        }
        finally
        {
            try
            {
                // ReleaseMutex throws ApplicationException when this thread no longer owns the
                // lock, as after SlowMoveAction has already released it; the catch logs that
                // exception.
                m_portBattleMutex.ReleaseMutex();
            }
            catch (ApplicationException err)
            {
                Debug.Log(err);
            }
        }

    }

    public void SetNewUpdateInformation()
    {
        // Routes and port defense targets show the map with the user panels. Fleet-to-fleet
        // attacks fill both slot panels and switch to the battle panel, and other types leave the
        // panels as they are. In every case the head is marked ready.
        if (m_actions[0] is RouteActionLogic || m_actions[0] is FleetToPortDefenseTargetActionLogic || m_actions[0] is PortDefenseToFleetTargetActionLogic)
        {
            SetTilePanel();

            m_userInformationPanel.SetActive(true);
            m_exploreToolbarPanel.SetActive(true);
            m_userResourcesPanel.SetActive(true);
        }
        else if (m_actions[0] is FleetToFleetAttackActionLogic)
        {
            FleetToFleetAttackActionLogic attackAction = (FleetToFleetAttackActionLogic)m_actions[0];

            bool attackingFleetIsAttacker = attackAction.GetIsAttacker();

            SetAttackingFleetSlots(attackAction.GetFleetId(), attackingFleetIsAttacker);
            // The defending fleet is on the side opposite the acting fleet, and its slots are laid
            // out by the defending direction.
            SetDefendingFleetSlots(attackAction.GetDefendingFleetId(), !attackingFleetIsAttacker, attackAction.GetDefendingFleetDirection());

            m_userInformationPanel.SetActive(false);
            m_exploreToolbarPanel.SetActive(false);
            m_userResourcesPanel.SetActive(false);

            SetBattlePanel();
        }

        m_newUpdate = true;
    }

    public void SetTilePanel()
    {
        m_tilePanel.SetActive(true);
        m_battlePanel.gameObject.SetActive(false);
    }

    public void SetAttackingFleetSlots(string fleetId, bool isAttacker)
    {
        var currentFleet = isAttacker ? m_attackers[fleetId] : m_defenders[fleetId];

        m_attackingFleetUserName.GetComponent<TMP_Text>().text = currentFleet.GetFleetUserName();
        m_attackingFleetAllianceName.GetComponent<TMP_Text>().text = currentFleet.GetFleetAllianceName();

        m_battleSceneInformation.SetAttackingFleetCaptain(currentFleet);

        List<string> slotShipTypes = currentFleet.GetSlotShipTypes();
        List<int> slotShipCounts = currentFleet.GetSlotShipCounts();

        // Panel i shows slot i with its sprite facing SE. An empty slot hides its image and count.
        for (var i = 0; i < slotShipTypes.Count; i++)
        {
            Transform shipImageComponent = m_attackingFleetSlotPanels[i].transform.Find("Image");
            Transform shipCountTextComponent = m_attackingFleetSlotPanels[i].transform.Find("FleetSlotCountText");

            if (slotShipCounts[i] > 0)
            {
                Sprite sprite = Resources.Load<Sprite>("Ships/" + slotShipTypes[i] + "/SE");
                if (sprite)
                {
                    // The ship image is fitted into an 80 by 80 box while keeping its shape, so a
                    // 160 by 80 sprite becomes 80 by 40.
                    shipImageComponent.GetComponent<Image>().GetComponent<RectTransform>().sizeDelta = sprite.rect.width > sprite.rect.height ? new Vector2(80, (sprite.rect.height * 80) / (sprite.rect.width)) : new Vector2((sprite.rect.width * 80) / sprite.rect.height, 80);
                    shipImageComponent.GetComponent<Image>().sprite = sprite;
                }

                shipImageComponent.gameObject.SetActive(true);

                shipCountTextComponent.GetComponent<TMP_Text>().text = slotShipCounts[i].ToString();
                shipCountTextComponent.gameObject.SetActive(true);
            }
            else
            {
                shipImageComponent.gameObject.SetActive(false);
                shipCountTextComponent.gameObject.SetActive(false);
            }
        }
    }

    public void SetDefendingFleetSlots(string fleetId, bool isAttacker, string direction)
    {
        var currentFleet = isAttacker ? m_attackers[fleetId] : m_defenders[fleetId];

        m_defendingFleetUserName.GetComponent<TMP_Text>().text = currentFleet.GetFleetUserName();
        m_defendingFleetAllianceName.GetComponent<TMP_Text>().text = currentFleet.GetFleetAllianceName();

        m_battleSceneInformation.SetDefendingFleetCaptain(currentFleet);

        List<string> slotShipTypes = currentFleet.GetSlotShipTypes();
        List<int> slotShipCounts = currentFleet.GetSlotShipCounts();

        for (var i = 0; i < slotShipTypes.Count; i++)
        {
            // Data slot i shows on the panel given by the direction table, using the sprite for
            // that direction. An unknown direction throws KeyNotFoundException.
            int uiSlotIndex = m_directionSlotDictionary[direction][i];

            Transform shipImageComponent = m_defendingFleetSlotPanels[uiSlotIndex].transform.Find("Image");
            Transform shipCountTextComponent = m_defendingFleetSlotPanels[uiSlotIndex].transform.Find("FleetSlotCountText");

            if (slotShipCounts[i] > 0)
            {
                Sprite sprite = Resources.Load<Sprite>("Ships/" + slotShipTypes[i] + "/" + direction);
                if (sprite)
                {
                    shipImageComponent.GetComponent<Image>().GetComponent<RectTransform>().sizeDelta = sprite.rect.width > sprite.rect.height ? new Vector2(80, (sprite.rect.height * 80) / (sprite.rect.width)) : new Vector2((sprite.rect.width * 80) / sprite.rect.height, 80);
                    shipImageComponent.GetComponent<Image>().sprite = sprite;
                }

                shipImageComponent.gameObject.SetActive(true);

                shipCountTextComponent.GetComponent<TMP_Text>().text = slotShipCounts[i].ToString();
                shipCountTextComponent.gameObject.SetActive(true);
            }
            else
            {
                shipImageComponent.gameObject.SetActive(false);
                shipCountTextComponent.gameObject.SetActive(false);
            }
        }
    }

    public void SetBattlePanel()
    {
        m_tilePanel.SetActive(false);
        m_battlePanel.gameObject.SetActive(true);
    }

    public void OnStopBattleClick()
    {
        // Stop Battle
        Dictionary<string, string> stopBattleData = new Dictionary<string, string>();
        // Sends a stop request with the stored token through NetworkingLogic, then closes the
        // battle view right after the call.
        stopBattleData.Add("type", "cancel/stop_battle");
        stopBattleData.Add("token", NetworkingLogic.m_authenticationToken);

        NetworkingLogic.SendAndReceiveData(stopBattleData);

        // Move onto end of battle
        CloseEndOfBattlePanel();

    }

    public void OnTransitionOutOfBattleSceneClick()
    {
        // Does nothing when the battle view is already hidden.
        if (!m_portBattle.activeSelf)
        {
            return;
        }

        m_portBattle.SetActive(false);
    }

    public void CloseEndOfBattlePanel()
    {
        // Restores the user panels, hides the end panel and the battle, and shows the space base.
        m_userInformationPanel.SetActive(true);
        m_exploreToolbarPanel.SetActive(true);
        m_userResourcesPanel.SetActive(true);

        m_endOfBattlePanel.SetActive(false);
        m_portBattle.SetActive(false);
        m_spaceBase.SetActive(true);
    }

}
