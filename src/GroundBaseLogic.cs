/*
 * Runs the ground base screen. Initialize maps numeric building ids to their building components,
 * stores the parent image's half-size as bounds, loads every ground-base building from the server
 * through SetBuilding, then passes the map to the move panel and sorts layers. Other threads hand
 * in building updates through AddAsyncUpdate, which queues them under a mutex. Update applies at
 * most one queued update per frame and pans the view with the arrow keys. Initialize must run
 * before AddAsyncUpdate or any queued update, because it creates the mutex and the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

using Newtonsoft.Json.Linq;

public class GroundBaseLogic : MonoBehaviour, ICommonFunctions
{
    /// <summary>
    /// Guards the queue and the ready flag between AddAsyncUpdate callers and PerformAsyncUpdate on
    /// the main loop; it is created in Initialize.
    /// </summary>
    Mutex m_groundBaseMutex;

    /// <summary>
    /// Each queued message must carry a "building_data" entry holding one building's fields, which
    /// PerformAsyncUpdate unwraps.
    /// </summary>
    Queue<Dictionary<string, object>> m_asyncUpdatesQueue;
    /// <summary>
    /// Set by AddAsyncUpdate and cleared by PerformAsyncUpdate once the last queued item is taken;
    /// Update polls it every frame.
    /// </summary>
    bool m_readyForAsyncUpdate;

    /// <summary>
    /// Ids used here: 0 and 1 for plaza and bank, 5 to 13 for single buildings, 40–43, 60–63 and
    /// 80–83 for the four slots of each extractor array, and 255 for the new-building placeholder.
    /// </summary>
    Dictionary<int, BuildingLogic> m_buildingIdToLogicDictionary = new Dictionary<int, BuildingLogic>();


    /// <summary>
    /// Static, so every instance shares it: building id to the bounding box recorded by
    /// SetBuilding, used when checking drag positions.
    /// </summary>
    public static Dictionary<int, List<float>> m_unsafeAreas = new Dictionary<int, List<float>>();

    public Transform m_parent;
    public GameObject m_backgroundImage;
    public AudioSource m_backgroundWindAudioSource;
    public MoveBuildingPanelLogic m_movePanel;
    public ResourcesLogic m_resourcesLogic;
    public UpgradesLogic m_upgradesLogic;
    public GovernmentPlazaLogic m_governmentPlazaLogic;
    public ResourceBankLogic m_resourceBankLogic;

    public AssemblyLineLogic m_assemblyLineLogic;
    public AerospaceEngineeringBuildingLogic m_aerospaceEngineeringLogic;
    public EquipmentEngineeringBuildingLogic m_equipmentEngineeringLogic;

    public UniversityBuildingLogic m_universityLogic;
    public MarketBuildingLogic m_marketLogic;
    public CouncilBuildingLogic m_councilLogic;
    public NavalAcademyBuildingLogic m_navalAcademyLogic;
    public SafeHouseBuildingLogic m_safeHouseLogic;
    public FabricationCenterLogic m_fabricationCenterLogic;

    public OreBuildingLogic[] m_quarriesLogic;
    public DarkMatterBuilding[] m_processingPlantsLogic;
    public PreniumBuilding[] m_minesLogic;

    public NewGroundBaseBuildingLogic m_newBuildingLogic;

    /// <summary>
    /// Static [minX, minY, maxX, maxY] around the parent's centre; a 2000 by 1000 parent gives
    /// -1000, -500, 1000, 500.
    /// </summary>
    public static List<float> m_bounds;

    /// <summary>
    /// Net arrow presses so far on each axis, each kept within -10 to 10.
    /// </summary>
    int m_xClicks;
    int m_yClicks;

    // Start is called before the first frame update
    void Start()
    {
    }

    void OnEnable()
    {
        // Runs on every enable, so the landscape sprite is reloaded and the looping wind sound
        // restarts each time the base is shown.
        m_backgroundImage.GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("Landscapes/DesertLandscape");
        m_backgroundWindAudioSource.loop = true;
        m_backgroundWindAudioSource.Play();
    }

    public void Initialize()
    {
        m_groundBaseMutex = new Mutex();

        m_asyncUpdatesQueue = new Queue<Dictionary<string, object>>();
        m_readyForAsyncUpdate = false;

        Vector2 size = m_parent.gameObject.GetComponent<UnityEngine.UI.Image>().GetComponent<RectTransform>().sizeDelta;

        List<float> bounds = new List<float>();
        bounds.Add(-size.x / 2);
        bounds.Add(-size.y / 2);
        bounds.Add(size.x / 2);
        bounds.Add(size.y / 2);
        m_bounds = bounds;

        // Dictionary.Add throws ArgumentException on a repeated key, so Initialize can succeed
        // only once per instance.
        m_buildingIdToLogicDictionary.Add(0, m_governmentPlazaLogic);
        m_buildingIdToLogicDictionary.Add(1, m_resourceBankLogic);

        // Each extractor array needs at least four elements, or these lookups throw
        // IndexOutOfRangeException.
        m_buildingIdToLogicDictionary.Add(40, m_quarriesLogic[0]);
        m_buildingIdToLogicDictionary.Add(40 + 1, m_quarriesLogic[1]);
        m_buildingIdToLogicDictionary.Add(40 + 2, m_quarriesLogic[2]);
        m_buildingIdToLogicDictionary.Add(40 + 3, m_quarriesLogic[3]);

        m_buildingIdToLogicDictionary.Add(60, m_processingPlantsLogic[0]);
        m_buildingIdToLogicDictionary.Add(60 + 1, m_processingPlantsLogic[1]);
        m_buildingIdToLogicDictionary.Add(60 + 2, m_processingPlantsLogic[2]);
        m_buildingIdToLogicDictionary.Add(60 + 3, m_processingPlantsLogic[3]);

        m_buildingIdToLogicDictionary.Add(80, m_minesLogic[0]);
        m_buildingIdToLogicDictionary.Add(80 + 1, m_minesLogic[1]);
        m_buildingIdToLogicDictionary.Add(80 + 2, m_minesLogic[2]);
        m_buildingIdToLogicDictionary.Add(80 + 3, m_minesLogic[3]);

        m_buildingIdToLogicDictionary.Add(5, m_assemblyLineLogic);
        m_buildingIdToLogicDictionary.Add(6, m_aerospaceEngineeringLogic);
        m_buildingIdToLogicDictionary.Add(7, m_equipmentEngineeringLogic);
        m_buildingIdToLogicDictionary.Add(8, m_universityLogic);
        m_buildingIdToLogicDictionary.Add(9, m_marketLogic);
        m_buildingIdToLogicDictionary.Add(10, m_councilLogic);
        m_buildingIdToLogicDictionary.Add(11, m_navalAcademyLogic);
        m_buildingIdToLogicDictionary.Add(12, m_safeHouseLogic);
        m_buildingIdToLogicDictionary.Add(13, m_fabricationCenterLogic);

        m_buildingIdToLogicDictionary.Add(255, m_newBuildingLogic);

        m_xClicks = 0;
        m_yClicks = 0;

        // Buildings are fetched only after the map is complete, because SetBuilding looks every id
        // up in it; the move panel and layer sort then see the filled-in buildings.
        GetBuildings();

        m_movePanel.AddGroundBaseBuildingIdToLogicMap(m_buildingIdToLogicDictionary);
        m_newBuildingLogic.SetNewBuildingBaseInformation(m_movePanel, this, m_resourcesLogic, m_upgradesLogic);

        ICommonFunctions.SortBuildingLayers(m_buildingIdToLogicDictionary);
    }

    public void AddAsyncUpdate(Dictionary<string, object> updatesDictionary)
    {
        // WaitOne with no timeout blocks until the queue is free.
        if (!m_groundBaseMutex.WaitOne())
        {
            return;
        }
        // add to queue for async updates
        m_asyncUpdatesQueue.Enqueue(updatesDictionary);
        m_readyForAsyncUpdate = true;

        m_groundBaseMutex.ReleaseMutex();
    }

    void PerformAsyncUpdate()
    {
        // One item per frame: with three items queued, the flag stays set for the first two calls
        // and clears when the third is taken.
        if (!m_groundBaseMutex.WaitOne())
        {
            return;
        }

        // The finally releases the mutex even if unwrapping, deserializing or SetBuilding throws.
        try
        {
            // Stays set while more than this item is queued, so the rest follow on later frames.
            m_readyForAsyncUpdate = m_asyncUpdatesQueue.Count > 1;
            // de-queue async updates
            Dictionary<string, object> updatesDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(
                JsonConvert.SerializeObject(m_asyncUpdatesQueue.Dequeue()["building_data"])
                );

            // SetBuilding runs while the mutex is held, so AddAsyncUpdate callers wait until this
            // building is applied.
            SetBuilding(updatesDictionary);
        }
        finally
        {
            m_groundBaseMutex.ReleaseMutex();
        }
    }

    void CheckKeyboardInput()
    {
        // Only one key is handled per frame, checked left, right, down, up. Left moves content +10
        // on x; after ten left presses m_xClicks is -10 and further left presses do nothing.
        Vector3 vector = new Vector3();
        if (Input.GetKeyDown(KeyCode.LeftArrow) && m_xClicks > -10)
        {
            vector.x += 10;
            m_xClicks--;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow) && m_xClicks < 10)
        {
            vector.x -= 10;
            m_xClicks++;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow) && m_yClicks > -10)
        {
            vector.y += 10;
            m_yClicks--;
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow) && m_yClicks < 10)
        {
            vector.y -= 10;
            m_yClicks++;
        }
        // Background and base move by the same vector so buildings stay aligned with the
        // landscape.
        m_backgroundImage.transform.position += vector;
        transform.position += vector;
    }

    void Update()
    {
        CheckKeyboardInput();

        // if there are updates
        if (m_readyForAsyncUpdate)
        {
            PerformAsyncUpdate();
        }
    }

    public void SetBuilding(Dictionary<string, object> buildingData)
    {
        if (!buildingData.ContainsKey("coordinates")) // if the building data is that of a default message from the server (Nothing was found from the query)
        {
            return;
        }
        // The parsed value may be a long or a string, not an int.
        int buildingId = Convert.ToInt32(buildingData["building_id"]);
        // An id missing from the map throws KeyNotFoundException. Base information is set first,
        // then the ground base link, then the subclass's derived fields.
        m_buildingIdToLogicDictionary[buildingId].SetBaseBuildingInformation(m_movePanel, buildingData, m_resourcesLogic, m_upgradesLogic);
        (m_buildingIdToLogicDictionary[buildingId] as GroundBuildingLogic).SetGroundBaseBuildingInformation(this);
        m_buildingIdToLogicDictionary[buildingId].SetDerivedBuildingInformation(buildingData);
        // TryAdd keeps the first box stored for an id; later updates of the same building do not
        // replace it.
        m_unsafeAreas.TryAdd(buildingId, m_buildingIdToLogicDictionary[buildingId].GetBoundingBox());
    }

    public void GetBuilding(int buildingId)
    {
        // Make the JSON string
        Dictionary<string, string> requestDataDictionary = new Dictionary<string, string>
        {
            { "type", "get/building" },
            { "token", NetworkingLogic.m_authenticationToken },
            { "building_id", buildingId.ToString()}
        };

        // The call is synchronous; a reply of "-1" marks failure, and then nothing is applied.
        string jsonReceived = NetworkingLogic.SendAndReceiveData(requestDataDictionary);

        if (jsonReceived != "-1")
        {
            // parse received JSON string
            Dictionary<string, object> buildingInformation = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonReceived);
            SetBuilding(buildingInformation);
        }
    }

    private void GetBuildings()
    {
        // Make the JSON string
        Dictionary<string, string> requestDataDictionary = new Dictionary<string, string>
        {
            { "type", "get/buildings" },
            { "token", NetworkingLogic.m_authenticationToken },
            { "is_ground_base", "1" }
        };

        string jsonReceived = NetworkingLogic.SendAndReceiveData(requestDataDictionary);

        if (jsonReceived != "-1")
        {
            // parse received JSON string
            Dictionary<string, object> buildingsResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonReceived);
            // Each top-level value in the reply is one building's data.
            foreach (KeyValuePair<string, object> pair in buildingsResponse)
            {
                // Serializing and deserializing again turns the nested JSON object into the plain
                // dictionary SetBuilding expects.
                Dictionary<string, object> buildingInformation = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(pair.Value));
                SetBuilding(buildingInformation);
            }
        }
    }
    /// <summary>
    /// Returns the live map itself, which CloseAllOpenPanels iterates.
    /// </summary>
    public Dictionary<int, BuildingLogic> GetBuildingIdToLogicMap()
    {
        return m_buildingIdToLogicDictionary;
    }
}
