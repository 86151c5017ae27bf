/*
 * Runs the port's space base screen: it lays out a tiled background grid, loads the base's
 * buildings and fleets from the server and keeps both in sync with later server pushes. Initialize
 * must run first, because it creates the mutex and queue and fills the id-to-building map that
 * SetBuilding, GetBuilding and the building scripts look up. Other code hands server updates to
 * AddAsyncUpdate, which queues them under the mutex, and Update drains one per frame on Unity's
 * main thread. The static m_unsafeAreas map holds the footprints of placed buildings, which
 * building drags check against.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class GridPanelLogic : MonoBehaviour, ICommonFunctions
{
    /// <summary>
    /// Guards m_portLogicQueue between AddAsyncUpdate callers and the per-frame drain in Update and
    /// PerformAsyncUpdate.
    /// </summary>
    Mutex m_portBaseMutex;
    /// <summary>
    /// Pending server updates, each a dictionary carrying a "port_base_async_update_type" entry
    /// plus that type's payload keys.
    /// </summary>
    Queue<Dictionary<string, object>> m_portLogicQueue;

    // UI related.
    private Dictionary<int, BuildingLogic> m_buildingIdToLogicDictionary = new Dictionary<int, BuildingLogic>();
    public GameObject m_backgroundImage;
    public GameObject m_portBasePanel;
    public GameObject m_portBattlePanel;
    /// <summary>
    /// The grid is m_numberOfBlocks by m_numberOfBlocks tiles, with tile origins spaced
    /// m_sizeOfBlock units apart.
    /// </summary>
    private int m_sizeOfBlock = 75;
    private int m_numberOfBlocks = 24;
    /// <summary>
    /// Net arrow-key pan steps on each axis; GetUserInput keeps each within -10..10, so the panel
    /// moves at most 100 units from where it started.
    /// </summary>
    private int m_xClicks;
    private int m_yClicks;
    public AudioSource m_backgroundAmbienceAudioSource;

    public MoveFleetPanelLogic m_moveFleetPanel;
    public MoveBuildingPanelLogic m_moveBuildingPanel;

    public GameObject m_tile;
    public Transform m_parent;
    public PortBaseFleetLogic m_fleet;
    /// <summary>
    /// Fleet objects keyed by the id each PortBaseFleetLogic reports; created in Initialize before
    /// any fleet is parsed into it.
    /// </summary>
    private Dictionary<int, PortBaseFleetLogic> m_fleets;

    public FleetDesignerPanel m_fleetDesignerPanel;
    public ResourcesLogic m_resourcesLogic;
    public UpgradesLogic m_upgradesLogic;
    Vector3 m_initialCoordinates;

    // Allows the integration of the old scripts and new scripts.
    public NewPortBaseBuildingLogic m_newportBaseBuildingLogic;

    // Recursive links to management script due to the generic design.
    public PortLogic m_portLogic;

    // Buildings.
    public HedgehogLogic[] m_hedgehogLogic;
    public SentryTowerLogic[] m_sentryTowerLogic;

    /// <summary>
    /// Shared by every instance and read through PortBaseBuildingLogic.UnsafeAreas. Each entry maps
    /// a building id to its footprint; SetBuilding adds entries and NewPortBaseBuildingLogic.OnMove
    /// overwrites the placeholder's entry after a valid placement.
    /// </summary>
    public static Dictionary<int, List<float>> m_unsafeAreas = new Dictionary<int, List<float>>();

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Runs each time the object is enabled, so the battle check and the looping ambience restart
    /// on every re-entry, not just the first.
    /// </summary>
    private void OnEnable()
    {
        IsInSpaceBaseBattle();
        m_backgroundImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("Landscapes/SpaceLandscape");
        m_backgroundAmbienceAudioSource.loop = true;
        m_backgroundAmbienceAudioSource.Play();
    }

    /// <summary>
    /// Sets up everything the other methods rely on; calling it a second time throws, because
    /// Dictionary.Add rejects the building ids already present.
    /// </summary>
    public void Initialize()
    {
        m_portBaseMutex = new Mutex();
        m_portLogicQueue = new Queue<Dictionary<string, object>>();
        // Fixed slots: 100 is the port, 110-119 are ten hedgehogs and 150-153 are four sentry
        // towers. The inspector arrays need at least 10 and 4 entries, or indexing throws.
        m_buildingIdToLogicDictionary.Add(100, m_portLogic);
        m_buildingIdToLogicDictionary.Add(110, m_hedgehogLogic[0]);
        m_buildingIdToLogicDictionary.Add(111, m_hedgehogLogic[1]);
        m_buildingIdToLogicDictionary.Add(112, m_hedgehogLogic[2]);
        m_buildingIdToLogicDictionary.Add(113, m_hedgehogLogic[3]);
        m_buildingIdToLogicDictionary.Add(114, m_hedgehogLogic[4]);
        m_buildingIdToLogicDictionary.Add(115, m_hedgehogLogic[5]);
        m_buildingIdToLogicDictionary.Add(116, m_hedgehogLogic[6]);
        m_buildingIdToLogicDictionary.Add(117, m_hedgehogLogic[7]);
        m_buildingIdToLogicDictionary.Add(118, m_hedgehogLogic[8]);
        m_buildingIdToLogicDictionary.Add(119, m_hedgehogLogic[9]);
        m_buildingIdToLogicDictionary.Add(150, m_sentryTowerLogic[0]);
        m_buildingIdToLogicDictionary.Add(151, m_sentryTowerLogic[1]);
        m_buildingIdToLogicDictionary.Add(152, m_sentryTowerLogic[2]);
        m_buildingIdToLogicDictionary.Add(153, m_sentryTowerLogic[3]);
        // 255 is the new-building placeholder, matching the id
        // NewPortBaseBuildingLogic.SetNewBuildingBaseInformation assigns itself.
        m_buildingIdToLogicDictionary.Add(255, m_newportBaseBuildingLogic);
        m_xClicks = 0;
        m_yClicks = 0;
        // Tiles are made before buildings and fleets, and CreateGrid sends each one to sibling
        // index 0, so the grid sits behind everything later added under m_parent.
        CreateGrid();
        // Buildings are loaded before the map goes to the move panel, as on the ground base.
        GetBuildings();

        m_moveBuildingPanel.AddSpaceBaseBuildingIdToLogicMap(m_buildingIdToLogicDictionary);
        m_newportBaseBuildingLogic.SetNewBuildingBaseInformation(m_moveBuildingPanel, this, m_resourcesLogic, m_upgradesLogic);

        // Actual loading of coordinates on login.
        m_fleets = new Dictionary<int, PortBaseFleetLogic>();
        // The fleets reply is fetched once, and the same text feeds both the local fleet objects
        // and PortLogic.Initialize, so both start from one snapshot.
        string fleetsMessage = GetFleets();
        SetFleets(fleetsMessage);
        m_portLogic.Initialize(fleetsMessage);
        // The move panel gets the live dictionary, so fleets added or dismissed later show up
        // there without another call.
        m_moveFleetPanel.SetFleets(m_fleets);
    }

    /// <summary>
    /// Tile origins run from -950 to -950 + 23 * 75 = 775 on each axis, giving 24 * 24 = 576 tiles.
    /// </summary>
    private void CreateGrid()
    {
        int offsetX = -950;
        int offsetY = -950;

        for (int i = 0; i < m_numberOfBlocks; i++)
        {
            for (int j = 0; j < m_numberOfBlocks; j++)
            {
                int tileX = offsetX + i * m_sizeOfBlock;
                int tileY = offsetY + j * m_sizeOfBlock;
                GameObject tile = Instantiate(m_tile, m_parent);
                tile.transform.localPosition = new Vector3(tileX, tileY, 0);
                tile.transform.rotation = m_parent.localRotation;
                // Moving each new tile to index 0 puts it first among m_parent's children, and
                // Unity UI draws earlier siblings behind later ones.
                tile.transform.SetSiblingIndex(0);
            }
        }
    }

    /// <summary>
    /// The else-if chain handles at most one arrow key per frame, and a key at its cap is ignored.
    /// </summary>
    private void GetUserInput()
    {
        Vector3 offset = new Vector3();

        // Cap the click boundaries.
        if (Input.GetKeyDown(KeyCode.LeftArrow) && m_xClicks > -10)
        {
            // The panel moves opposite to the arrow: Left adds +10 to x, which slides the view so
            // the player appears to look further left.
            offset.x += 10f;
            m_xClicks--;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow) && m_xClicks < 10)
        {
            offset.x += -10f;
            m_xClicks++;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow) && m_yClicks > -10)
        {
            offset.y += 10f;
            m_yClicks--;
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow) && m_yClicks < 10)
        {
            offset.y += -10f;
            m_yClicks++;
        }

        // When no key qualifies the offset stays zero, so this line is a no-op on most frames.
        m_portBasePanel.transform.position += offset;
    }

    /// <summary>
    /// Requires Initialize to have run, since the mutex and queue are only created there.
    /// </summary>
    void Update()
    {
        if (!m_portBaseMutex.WaitOne())
        {
            return;
        }
        try
        {
            if (m_portLogicQueue.Count > 0)
            {
                Debug.Log("SHOULD PERFORM SOME STUFF!!!");
                // Only one queued update is applied per frame; a backlog of three updates takes
                // three frames.
                PerformAsyncUpdate();
            }
        }
        finally
        {
            m_portBaseMutex.ReleaseMutex();
        }

        // Input is read after the lock is released, so panning never waits on the queue.
        GetUserInput();
    }


    /// <summary>
    /// Can be called from another thread. The dictionary is only queued here and is applied later
    /// on the main thread by Update.
    /// </summary>
    public void AddAsyncUpdate(Dictionary<string, object> updatesDictionary)
    {
        if (!m_portBaseMutex.WaitOne())
        {
            return;
        }
        Debug.Log("adding an update");
        m_portLogicQueue.Enqueue(updatesDictionary);
        Debug.Log("added an update");
        m_portBaseMutex.ReleaseMutex();
    }

    /// <summary>
    /// Called from Update while the mutex is already held; a Mutex can be re-acquired by the thread
    /// that owns it, and the matching release below keeps the ownership count balanced.
    /// </summary>
    private void PerformAsyncUpdate()
    {
        if (!m_portBaseMutex.WaitOne())
        {
            return;
        }

        try
        {
            Debug.Log("removing an update");
            Dictionary<string, object> updatesDictionary = m_portLogicQueue.Dequeue();
            // The raw value is serialized back to JSON text and parsed, so a number 2 becomes "2",
            // then 2, then is cast through ushort to the enum.
            BackgroundLogic.PortBaseAsyncUpdatesEnum updateType = (BackgroundLogic.PortBaseAsyncUpdatesEnum)(ushort)int.Parse(JsonConvert.SerializeObject(updatesDictionary["port_base_async_update_type"]));

            // Types with no case here are dequeued and dropped without any effect.
            switch (updateType)
            {
                // A port building that was built or upgraded.
                case BackgroundLogic.PortBaseAsyncUpdatesEnum.NewBuilding:
                    // Serializing and deserializing turns the loosely typed payload into a
                    // Dictionary<string, object> that SetBuilding can index.
                    SetBuilding(JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(updatesDictionary["building_data"])));
                    break;
                case BackgroundLogic.PortBaseAsyncUpdatesEnum.NewMission:
                    m_portLogic.MaxMissionAsyncUpdate(updatesDictionary);
                    break;
                case BackgroundLogic.PortBaseAsyncUpdatesEnum.PreviousFleet:
                    AsyncPreviousFleetUpdate(updatesDictionary);
                    break;
            }
            Debug.Log("removed an update");
        }
        finally
        {
            m_portBaseMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// The four keys are applied in a fixed order: disable, destroy, edit, enable. Each is applied
    /// to the local fleets first and then to PortLogic. A name in both destroy_fleets and
    /// enable_fleets is destroyed first, so the enable step finds nothing to enable.
    /// </summary>
    private void AsyncPreviousFleetUpdate(Dictionary<string, object> updatesDictionary)
    {
        if (updatesDictionary.ContainsKey("disable_fleets"))
        {
            List<string> fleetNames = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(updatesDictionary["disable_fleets"]));
            DisableFleets(fleetNames);
            m_portLogic.DisableFleets(fleetNames);
        }
        if (updatesDictionary.ContainsKey("destroy_fleets"))
        {
            List<string> fleetNames = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(updatesDictionary["destroy_fleets"]));
            DestroyFleets(fleetNames);
            m_portLogic.DestroyFleets(fleetNames);
        }
        if (updatesDictionary.ContainsKey("edit_fleets"))
        {
            Dictionary<string, object> fleetNamesToData = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(updatesDictionary["edit_fleets"]));
            EditFleets(fleetNamesToData);
            m_portLogic.EditFleets(fleetNamesToData);
        }
        if (updatesDictionary.ContainsKey("enable_fleets"))
        {
            List<string> fleetNames = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(updatesDictionary["enable_fleets"]));
            EnableFleets(fleetNames);
            m_portLogic.EnableFleets(fleetNames);
        }
    }

    /// <summary>
    /// Names with no matching fleet are skipped, and for each name only the first fleet with that
    /// name is changed.
    /// </summary>
    private void SetFleetsEnabledStatus(List<string> fleetNames, bool isEnabled)
    {
        foreach (string fleetName in fleetNames)
        {
            foreach (PortBaseFleetLogic portBaseFleetLogic in m_fleets.Values)
            {
                if (portBaseFleetLogic.GetFleetName() == fleetName)
                {
                    portBaseFleetLogic.SetEnabled(isEnabled);
                    break;
                }
            }
        }
    }

    private void DisableFleets(List<string> fleetNames)
    {
        SetFleetsEnabledStatus(fleetNames, false);
    }

    private void EnableFleets(List<string> fleetNames)
    {
        Debug.Log(fleetNames.ToString());
        SetFleetsEnabledStatus(fleetNames, true);
    }

    /// <summary>
    /// Keys are fleet names. A matching fleet is re-initialized in place, so its id key and
    /// GameObject stay the same; names with no match are ignored.
    /// </summary>
    private void EditFleets(Dictionary<string, object> readableFleets)
    {
        foreach (string fleetName in readableFleets.Keys)
        {
            foreach (KeyValuePair<int, PortBaseFleetLogic> fleetIdToPortBaseFleetLogic in m_fleets)
            {
                PortBaseFleetLogic portBaseFleetLogic = fleetIdToPortBaseFleetLogic.Value;
            
                if (portBaseFleetLogic.GetFleetName() == fleetName)
                {
                    int fleetId = fleetIdToPortBaseFleetLogic.Key;
                    Dictionary<string, object> fleetData = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(readableFleets[fleetName]));

                    m_fleets[fleetId].InitPortBaseFleetLogic(
                        fleetName,
                        fleetData, 
                        this,
                        m_fleetDesignerPanel,
                        m_moveFleetPanel,
                        m_resourcesLogic);
                    
                    // Moves the port's transform to the last sibling index counted from m_parent's
                    // children, so that after an edit it is drawn above the fleets sharing that
                    // parent.
                    m_portLogic.transform.SetSiblingIndex(m_parent.childCount - 1);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Looks up each name among the current fleets and dismisses the first match; names with no
    /// match are ignored.
    /// </summary>
    private void DestroyFleets(List<string> fleetNames)
    {
        foreach(string fleetName in fleetNames)
        {
            foreach(KeyValuePair<int, PortBaseFleetLogic> fleetIdToPortBaseFleetLogicMap in m_fleets)
            {
                if(fleetIdToPortBaseFleetLogicMap.Value.GetFleetName() == fleetName)
                {
                    DismissFleet(fleetIdToPortBaseFleetLogicMap.Key);
                    // The break is required: DismissFleet removes the entry from m_fleets, and
                    // continuing the foreach over the changed dictionary would throw.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Clones the fleet prefab under m_parent, initializes it with the server key as its name, and
    /// registers it under the id it reports.
    /// </summary>
    private void ParseFleet(string key, Dictionary<string, object> fleetData)
    {
        Debug.Log(JsonConvert.SerializeObject(fleetData));

        PortBaseFleetLogic portBaseFleetLogic = Instantiate(m_fleet, m_parent).InitPortBaseFleetLogic(
            key,
            fleetData,
            this,
            m_fleetDesignerPanel,
            m_moveFleetPanel,
            m_resourcesLogic
        );
        // Dictionary.Add throws if a fleet with the same id is already registered.
        m_fleets.Add(portBaseFleetLogic.GetId(), portBaseFleetLogic);
    }

    /// <summary>
    /// Returns the raw reply text; SetFleets treats "-1" as no fleets.
    /// </summary>
    public string GetFleets()
    {
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "get/fleets");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);

        string incomingMessage = NetworkingLogic.SendAndReceiveData(keyValuePairs);
        return incomingMessage;        
    }

    /// <summary>
    /// The reply maps each fleet key to that fleet's data, and each entry becomes a new fleet
    /// object.
    /// </summary>
    private void SetFleets(string data)
    {
        Debug.Log(data);
        // Parse fleet.
        if (data != "-1")
        {
            // Each value is re-serialized so ParseFleet receives a plain Dictionary<string,
            // object> rather than a JSON token.
            Dictionary<string, object> fleetsIdToFleetData = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
            foreach (KeyValuePair<string, object> fleetIdToFleetDataPair in fleetsIdToFleetData)
            {
                Dictionary<string, object> fleetData = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(fleetIdToFleetDataPair.Value));
                ParseFleet(fleetIdToFleetDataPair.Key, fleetData);
            }
            // Runs once after all fleets are instantiated, so the port ends up above every new
            // fleet.
            m_portLogic.transform.SetSiblingIndex(m_parent.childCount - 1);
        }
    }

    /// <summary>
    /// Requests one fleet by name and passes the reply through the same SetFleets path used at
    /// login, then on to PortLogic.
    /// </summary>
    public void GetFleet(string fleetName)
    {
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "get/fleet");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);
        keyValuePairs.Add("fleet_name", fleetName);

        string incomingMessage = NetworkingLogic.SendAndReceiveData(keyValuePairs);
        SetFleets(incomingMessage);
        m_portLogic.SetFleets(incomingMessage);

    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown id. Unity's Destroy is deferred to the end of the
    /// frame, but the dictionary entry is removed at once.
    /// </summary>
    public void DismissFleet(int fleetId)
    {
        // This is how you do UI destruction.
        Destroy(m_fleets[fleetId].gameObject);
        // Remove information.
        m_fleets.Remove(fleetId);
    }

    // Description: Returns the dictionary that holds the fleet ids to PortBaseFleetLogic objects. 
    // Used to update the MoveFleetPanelLogic class.
    public Dictionary<int, PortBaseFleetLogic> GetFleetsDictionary()
    {
        // Returns the field itself, not a copy, so callers see later additions and removals.
        return m_fleets;
    }

    /// <summary>
    /// Any reply other than "-1" swaps the base panel for the battle panel.
    /// </summary>
    private void IsInSpaceBaseBattle()
    {
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "get/enter_space_base_battle");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);

        string incomingMessage = NetworkingLogic.SendAndReceiveData(keyValuePairs);
        if(incomingMessage != "-1")
        {
            m_portBasePanel.SetActive(false);
            m_portBattlePanel.SetActive(true);
        }
    }

    /// <summary>
    /// Applies one building's data to its pre-placed slot. The id must be one of the keys added in
    /// Initialize, and the order matters: the shared base info comes first, then the port
    /// back-reference, then the type-specific data, then the slot is shown and its footprint
    /// recorded.
    /// </summary>
    public void SetBuilding(Dictionary<string, object> buildingData)
    {
        // Since getting the buildings is a recursive call, and JsonConvert fails on null objects,
        // we check here.
        
        if(!buildingData.ContainsKey("coordinates"))
        {
            return;
        }

        // The id arrives as a JSON value and goes through the same serialize-then-parse step as
        // the update type.
        int buildingId = int.Parse(JsonConvert.SerializeObject(buildingData["building_id"]));
        m_buildingIdToLogicDictionary[buildingId].SetBaseBuildingInformation(m_moveBuildingPanel, buildingData, m_resourcesLogic, m_upgradesLogic);

        ((PortBaseBuildingLogic)m_buildingIdToLogicDictionary[buildingId]).SetGroundBaseBuildingInformation(this);
        m_buildingIdToLogicDictionary[buildingId].SetDerivedBuildingInformation(buildingData);
        // A defence's slot stays hidden until a building stands in it.
        m_buildingIdToLogicDictionary[buildingId].gameObject.SetActive(true);

        // TryAdd keeps the first footprint recorded for an id, so re-fetching a building after an
        // upgrade does not replace its stored box.
        m_unsafeAreas.TryAdd(buildingId, m_buildingIdToLogicDictionary[buildingId].GetBoundingBox());
    }

    /// <summary>
    /// Used after upgrades and new placements to refresh a single slot; a reply of "-1" changes
    /// nothing.
    /// </summary>
    public void GetBuilding(int buildingId)
    {
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "get/building");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);
        keyValuePairs.Add("building_id", buildingId.ToString());
        string incomingMessage = NetworkingLogic.SendAndReceiveData(keyValuePairs);

        if (incomingMessage != "-1")
        {
            Dictionary<string, object> buildingData = JsonConvert.DeserializeObject<Dictionary<string, object>>(incomingMessage);
            SetBuilding(buildingData);
        }
    }

    /// <summary>
    /// Loads every port building once during Initialize; a "-1" reply leaves all slots as they
    /// were.
    /// </summary>
    private void GetBuildings()
    {         
        // Retrieve building data from server.
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        keyValuePairs.Add("type", "get/buildings");
        keyValuePairs.Add("token", NetworkingLogic.m_authenticationToken);
        // "0" asks for the non-ground (port) base's buildings.
        keyValuePairs.Add("is_ground_base", "0");

        string incomingMessage = NetworkingLogic.SendAndReceiveData(keyValuePairs);

        if (incomingMessage != "-1")
        {
            Dictionary<string, object> buildingsDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(incomingMessage);
            foreach (var idToBuilding in buildingsDictionary)
            {
                // Re-serialized per entry so SetBuilding can index the building's fields by key.
                Dictionary<string, object> buildingData = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(idToBuilding.Value));
                SetBuilding(buildingData);
            }
        }
    }

    /// <summary>
    /// Returns the live map; NewPortBaseBuildingLogic and PortBaseBuildingLogic use it to find free
    /// slots and to close other panels.
    /// </summary>
    public Dictionary<int, BuildingLogic> GetBuildingIdToLogicMap()
    {
        return m_buildingIdToLogicDictionary;
    }

}
