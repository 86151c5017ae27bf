/*
 * Loads a building's state from one server record, shows its upgrade costs, and lets the player
 * drag the building to a new spot on its base. SetBaseBuildingInformation must run first, because
 * it fills the id, level, costs, position and bounding box that the panels and the move code read.
 * A move starts and ends through OnMove. Starting stores the old position and opens the move
 * panel. Each derived type supplies UpdateMove, and two protected checks test the current position
 * against the base's shared bounds and the other buildings' boxes. Ending either sends the new
 * coordinates to the server and records the new box in the shared map, or puts the building back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class BuildingLogic : MonoBehaviour
{
    /// <summary>
    /// Stored as ushort and filled by casting the parsed "building_type" number, so a number with
    /// no member still casts and gives an unnamed enum value.
    /// </summary>
    public enum BuildingType : ushort
    {
        GovernmentPlaza = 0,
        ResourceBank = 1,
        Quarry = 2,
        ProcessingPlant = 3,
        Mine = 4,
        AssemblyLine = 5,
        AerospaceEngineering = 6,
        EquipmentEngineering = 7,
        University = 8,
        Market = 9,
        Council = 10,
        NavalAcademy = 11,
        SafeHouse = 12,
        FabricationCenter = 13,
        Port = 100,
        Hedgehog = 101,
        SentryTower = 102,
        NewPortBaseBuilding = 254,
        NewGroundBaseBuilding = 255
    }

    /// <summary>
    /// Numeric keys of the "resources_for_next_upgrade" record. The setup reads only these four
    /// keys, so values 3 and 4 have no member.
    /// </summary>
    public enum UpgradeResourcesEnum : ushort
    {
        Ore = 0,
        DarkMatter = 1,
        Prenium = 2,
        TimeToUpgrade = 5
    }

    /// <summary>
    /// Both placeholder types share the "New Building" label. Indexing with a type that has no
    /// entry throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<BuildingType, String> s_buildingTypeToNameMap = new Dictionary<BuildingType, string>(){
        {BuildingType.GovernmentPlaza, BuildingTypeNames.GovernmentPlazaString},
        {BuildingType.ResourceBank, BuildingTypeNames.ResourceBankString},
        {BuildingType.Quarry, BuildingTypeNames.QuarryString},
        {BuildingType.ProcessingPlant, BuildingTypeNames.ProcessingPlantString},
        {BuildingType.Mine, BuildingTypeNames.MineString},
        {BuildingType.AssemblyLine, BuildingTypeNames.AssemblyLineString},
        {BuildingType.AerospaceEngineering, BuildingTypeNames.AerospaceEngineeringString},
        {BuildingType.EquipmentEngineering, BuildingTypeNames.EquipmentEngineeringString},
        {BuildingType.University, BuildingTypeNames.UniversityString},
        {BuildingType.Market, BuildingTypeNames.MarketString},
        {BuildingType.Council, BuildingTypeNames.CouncilString},
        {BuildingType.NavalAcademy, BuildingTypeNames.NavalAcademyString},
        {BuildingType.SafeHouse, BuildingTypeNames.SafeHouseString},
        {BuildingType.FabricationCenter, BuildingTypeNames.FabricationCenterString},
        {BuildingType.Port, BuildingTypeNames.PortString},
        {BuildingType.Hedgehog, BuildingTypeNames.HedgehogString},
        {BuildingType.SentryTower, BuildingTypeNames.SentryTowerString},
        {BuildingType.NewPortBaseBuilding, BuildingTypeNames.NewBuildingString},
        {BuildingType.NewGroundBaseBuilding, BuildingTypeNames.NewBuildingString}
    };

    /// <summary>
    /// Holds entries only for Port, Hedgehog and SentryTower, so indexing with any other type
    /// throws.
    /// </summary>
    public static Dictionary<BuildingType, String> s_buildingTypeToPath = new Dictionary<BuildingType, String>()
    {
        {BuildingType.Port, "Port"},
        {BuildingType.Hedgehog, "Hedgehog"},
        {BuildingType.SentryTower, "SentryTower"}
    };

    public static class BuildingTypeNames
    {
        public const String GovernmentPlazaString = "Government Plaza";
        public const String ResourceBankString = "Resource Bank";
        public const String QuarryString = "Quarry";
        public const String ProcessingPlantString = "Processing Plant";
        public const String MineString = "Mine";
        public const String AssemblyLineString = "Assembly Line";
        public const String AerospaceEngineeringString = "Aerospace Engineering";
        public const String EquipmentEngineeringString = "Equipment Engineering";
        public const String UniversityString = "University";
        public const String MarketString = "Market";
        public const String CouncilString = "Council";
        public const String NavalAcademyString = "Naval Academy";
        public const String SafeHouseString = "Safe House";
        public const String FabricationCenterString = "Fabrication Center";
        public const String PortString = "Port";
        public const String HedgehogString = "Hedgehog";
        public const String SentryTowerString = "Sentry Tower";
        public const String NewBuildingString = "New Building";
    }

    /// <summary>
    /// The building's own panel; OnBuildingCloseClick hides it, and so does the start of a move.
    /// </summary>
    public GameObject m_panel;

    public GameObject m_informationPanel;

    /// <summary>
    /// Shown only while the pointer is over the upgrade button. SetUpgradeResources finds its cost
    /// texts by child path.
    /// </summary>
    public GameObject m_upgradePanel;

    /// <summary>
    /// Its alpha drops to 0.5 while an upgrade runs, and its size sets the bounding box at setup.
    /// </summary>
    public Image m_buildingImage;

    /// <summary>
    /// Read when a move ends: false sends the building back to m_initialPosition. It is reset to
    /// true at each move start.
    /// </summary>
    protected bool m_validDragPosition = true;

    protected ResourcesLogic m_resourcesLogic;
    protected UpgradesLogic m_upgradesLogic;

    protected MoveBuildingPanelLogic m_movePanel;

    protected BuildingType m_buildingType;

    protected int m_buildingId;
    protected Vector3 m_coordinates;
    protected int m_level;
    protected int m_maxLevel;
    /// <summary>
    /// Stays -1 until setup; only a value above 0 dims the building image.
    /// </summary>
    protected double m_timeToUpgrade = -1;
    protected int m_secondsForNextUpgrade;
    protected int m_oreForNextUpgrade;
    protected int m_darkMatterForNextUpgrade;
    protected int m_preniumForNextUpgrade;

    protected bool m_isDragging;
    /// <summary>
    /// Position at move start, restored by CancelMove or by a drop on an invalid spot.
    /// </summary>
    protected Vector3 m_initialPosition;
    protected Vector3 m_currentPosition;
    protected bool m_changeInValidDragPosition;

    protected bool m_requiresUpdate;

    //leftBound, bottomBound, rightBound, topBound
    protected List<float> m_boundingBox;

    public abstract void UpdateMove();

    /// <summary>
    /// The bounding boxes of the buildings on this building's own base.
    /// </summary>
    protected virtual Dictionary<int, List<float>> UnsafeAreas => GroundBaseLogic.m_unsafeAreas;

    /// <summary>
    /// Each value below is read by key, and a missing key throws, so every field is either set or
    /// the call fails partway.
    /// </summary>
    public void SetBaseBuildingInformation(MoveBuildingPanelLogic movePanel, Dictionary<String, System.Object> buildingData, ResourcesLogic resources, UpgradesLogic upgrades)
    {
        m_movePanel = movePanel;
        // Values arrive as loose JSON objects, so each is converted or re-serialized and parsed; a
        // non-integer value throws.
        m_buildingId = Convert.ToInt32(buildingData["building_id"]);
        Dictionary<String, String> coordinates = JsonConvert.DeserializeObject<Dictionary<String, String>>(JsonConvert.SerializeObject(buildingData["coordinates"]));
        int cordinateX = Int32.Parse(coordinates["x"]);
        int cordinateY = Int32.Parse(coordinates["y"]);
        int cordinateZ = Int32.Parse(coordinates["z"]);
        // Cost keys are numeric, as UpgradeResourcesEnum: 0 ore, 1 dark matter, 2 prenium and 5
        // seconds; a missing key throws.
        Dictionary<int, int> resourcesForNextUpgrade = JsonConvert.DeserializeObject<Dictionary<int, int>>(JsonConvert.SerializeObject(buildingData["resources_for_next_upgrade"]));

        // The value is written back to JSON text and parsed, so it must be a bare number. A JSON
        // string serializes with quotes and fails Int32.Parse. A value of 2 becomes Quarry.
        m_buildingType = (BuildingType)(ushort)Int32.Parse(JsonConvert.SerializeObject(buildingData["building_type"]));
        m_coordinates = new Vector3(cordinateX, cordinateY, cordinateZ);
        // Coordinates are whole numbers and are applied relative to the parent, not in world
        // space.
        transform.localPosition = m_coordinates;
        m_level = Int32.Parse(JsonConvert.SerializeObject(buildingData["level"]));
        m_maxLevel = Int32.Parse(JsonConvert.SerializeObject(buildingData["max_level"]));
        m_secondsForNextUpgrade = resourcesForNextUpgrade[(int)UpgradeResourcesEnum.TimeToUpgrade];
        m_oreForNextUpgrade = resourcesForNextUpgrade[(int)UpgradeResourcesEnum.Ore];
        m_darkMatterForNextUpgrade = resourcesForNextUpgrade[(int)UpgradeResourcesEnum.DarkMatter];
        m_preniumForNextUpgrade = resourcesForNextUpgrade[(int)UpgradeResourcesEnum.Prenium];

        m_timeToUpgrade = Double.Parse(JsonConvert.SerializeObject(buildingData["time_to_upgrade"]));

        if(m_timeToUpgrade > 0)
        {
            Color imageColor = m_buildingImage.color;
            m_buildingImage.color = new Color(imageColor.r, imageColor.g, imageColor.b, 0.5f);
        }

        Vector2 buildingSize = m_buildingImage.GetComponent<RectTransform>().sizeDelta;

        // The coordinates are the image's centre, so a building at (100, 50) sized 80x40 gets left
        // 60, right 140, bottom 30 and top 70.
        float leftBound = m_coordinates.x - buildingSize.x / 2;
        float rightBound = m_coordinates.x + buildingSize.x / 2;
        float bottomBound = m_coordinates.y - buildingSize.y / 2;
        float topBound = m_coordinates.y + buildingSize.y / 2;

        m_boundingBox = new List<float>() { leftBound, bottomBound, rightBound, topBound };

        m_resourcesLogic = resources;
        m_upgradesLogic = upgrades;

        // Must come after the cost fields are set, because it copies them into the upgrade panel
        // text.
        SetUpgradeResources();
    }

    /// <summary>
    /// Hook for derived types to read their own fields from a record; the base does nothing.
    /// </summary>
    public virtual void SetDerivedBuildingInformation(Dictionary<string, System.Object> derivedInformation)
    {
    }

    void Start()
    {
        
    }

    public virtual void Update()
    {
        
    }

    public void OnInformationToggle()
    {
        bool isActive = m_informationPanel.activeSelf;
        m_informationPanel.SetActive(!isActive);
    }

    /// <summary>
    /// The size comes from this object's own Image, not m_buildingImage. Bounds are read in left,
    /// bottom, right, top order, and the tests are strict, so an edge lying exactly on a bound
    /// still counts as inside.
    /// </summary>
    protected bool CheckInBounds()
    {
        Vector3 position = transform.localPosition;
        float width = GetComponent<Image>().GetComponent<RectTransform>().sizeDelta.x / 2;
        float height = GetComponent<Image>().GetComponent<RectTransform>().sizeDelta.y / 2;

        List<float> bounds = GroundBaseLogic.m_bounds;

        if (position.x - width < bounds[0] || position.y - height < bounds[1] || position.x + width > bounds[2] || position.y + height > bounds[3])
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false at the first other building whose box overlaps this one at its current
    /// position. It returns true when none do or the map is empty. The entry under this building's
    /// id is skipped, so the building never collides with its own stored box.
    /// </summary>
    protected bool CheckUnsafeAreas()
    {
        Vector3 position = transform.localPosition;
        float width = GetComponent<Image>().GetComponent<RectTransform>().sizeDelta.x / 2;
        float height = GetComponent<Image>().GetComponent<RectTransform>().sizeDelta.y / 2;

        foreach (KeyValuePair<int, List<float>> pair in UnsafeAreas)
        {
            if (pair.Key == m_buildingId)
            {
                continue;
            }

            List<float> bounds = pair.Value;

            // The areas overlap when they overlap along both axes, whatever their sizes, also where
            // no corner of either lies inside the other.
            if(position.x - width <= bounds[2] && position.x + width >= bounds[0] && position.y - height <= bounds[3] && position.y + height >= bounds[1])
            {
                return false;
            }

            if (bounds[0] >= position.x- width && bounds[0] <= position.x + width && bounds[1] >= position.y - height && bounds[1] <= position.y + height ||
                bounds[2] >= position.x - width && bounds[2] <= position.x + width && bounds[1] >= position.y - height && bounds[1] <= position.y + height ||
                bounds[0] >= position.x - width && bounds[0] <= position.x + width && bounds[3] >= position.y - height && bounds[3] <= position.y + height ||
                bounds[2] >= position.x - width && bounds[2] <= position.x + width && bounds[3] >= position.y - height && bounds[3] <= position.y + height)
            {
                return false;
            }
        }

        return true;
    }

    public void OnBuildingCloseClick()
    {
        m_panel.SetActive(false);
    }

    /// <summary>
    /// Find returns null if a child path is renamed, and the GetComponent call then throws.
    /// </summary>
    public void SetUpgradeResources()
    {
        // Days and hours are shown too, as in the upgrade list, so 3700 seconds shows as 00:01:01:40.
        m_upgradePanel.transform.Find("TimeRequiredPanel/TimeCostText").GetComponent<TMP_Text>().text = TimeSpan.FromSeconds(m_secondsForNextUpgrade).ToString(@"dd\:hh\:mm\:ss");
        // Costs are shown as plain integers with no separators.
        m_upgradePanel.transform.Find("OreRequiredPanel/OreCostText").GetComponent<TMP_Text>().text = m_oreForNextUpgrade.ToString();
        m_upgradePanel.transform.Find("DarkMatterRequiredPanel/DarkMatterCostText").GetComponent<TMP_Text>().text = m_darkMatterForNextUpgrade.ToString();
        m_upgradePanel.transform.Find("PreniumRequiredPanel/PreniumCostText").GetComponent<TMP_Text>().text = m_preniumForNextUpgrade.ToString();
    }

    public void OnUpgradeButtonEnter()
    {
        m_upgradePanel.SetActive(true);
    }

    public void OnUpgradeButtonLeave()
    {
        m_upgradePanel.SetActive(false);
    }

    /// <summary>
    /// Sends the request and returns the raw response text unparsed. This call does not change the
    /// building's fields.
    /// </summary>
    public String GetBuilding(int buildingId)
    {
        Dictionary<string, string> dataMap = new Dictionary<string, string>();
        dataMap.Add("type", "get/building");
        dataMap.Add("token", NetworkingLogic.m_authenticationToken);
        dataMap.Add("building_id", buildingId.ToString());

        return NetworkingLogic.SendAndReceiveData(dataMap);
    }

    protected virtual void MoveBuilding()
    {
        // The int cast truncates toward zero: 12.7 is sent as "12" and -3.9 as "-3".
        Dictionary<string, string> moveCoordinates = new Dictionary<string, string>() {
                    {"x", ((int)transform.localPosition.x).ToString()},
                    {"y", ((int)transform.localPosition.y).ToString()},
                    {"z", ((int)transform.localPosition.z).ToString()}
                };
        Dictionary<string, string> dataMap = new Dictionary<string, string>();
        dataMap.Add("type", "move_building");
        dataMap.Add("token", NetworkingLogic.m_authenticationToken);
        dataMap.Add("building_id", m_buildingId.ToString());
        // The coordinates go as a JSON string nested inside the request map. The reply to this
        // request is not read.
        dataMap.Add("coordinates", JsonConvert.SerializeObject(moveCoordinates));

        NetworkingLogic.SendAndReceiveData(dataMap);
    }

    /// <summary>
    /// Each call flips between starting and ending a move, so the same control both begins a drag
    /// and drops the building.
    /// </summary>
    public virtual void OnMove()
    {
        Debug.Log("moving");
        m_isDragging = !m_isDragging;
        Debug.Log(m_isDragging);
        if (!m_isDragging)
        {
            m_movePanel.gameObject.SetActive(false);
            GetComponent<Image>().color = new Color(0, 1, 0, 0);
            m_changeInValidDragPosition = false;

            // On a valid drop the server is told first. Then the box is stored in UnsafeAreas
            // under the id the move panel got at move start, so later checks by other buildings
            // see the new spot.
            if (m_validDragPosition)
            {
                MoveBuilding();
                Vector2 imageSize = GetComponent<Image>().GetComponent<RectTransform>().sizeDelta;
                float leftBound = transform.localPosition.x - imageSize.x / 2;
                float rightBound = transform.localPosition.x + imageSize.x / 2;
                float bottomBound = transform.localPosition.y - imageSize.y / 2;
                float topBound = transform.localPosition.y + imageSize.y / 2;

                UnsafeAreas[m_movePanel.GetMoveBuildingId()] = new List<float>() { leftBound, bottomBound, rightBound, topBound };
            }
            else
            {
                transform.localPosition = m_initialPosition;
            }
        }
        else
        {
            // Saving the position before anything changes is what lets an invalid drop or
            // CancelMove restore it.
            m_initialPosition = transform.localPosition;
            m_movePanel.SetCurrentMoveBuildingId(m_buildingId);
            m_movePanel.SetCoordinates(transform.localPosition.x.ToString(), transform.localPosition.y.ToString());
            m_panel.SetActive(false);
            m_movePanel.gameObject.SetActive(true);
            m_validDragPosition = true;
            m_changeInValidDragPosition = true;
            m_currentPosition = transform.localPosition;
            // A half-transparent green tint marks the building while it is being moved; alpha 0
            // hides the tint again at the end.
            GetComponent<Image>().color = new Color(0, 1, 0, 0.5f);
        }
    }

    /// <summary>
    /// Ends a move without contacting the server. It flips the drag flag, hides the move panel,
    /// clears the tint and restores m_initialPosition, leaving UnsafeAreas as it was.
    /// </summary>
    public virtual void CancelMove()
    {
        m_isDragging = !m_isDragging;
        m_changeInValidDragPosition = false;
        m_movePanel.gameObject.SetActive(false);
        GetComponent<Image>().color = new Color(0, 1, 0, 0f);
        transform.localPosition = m_initialPosition;
    }

    /// <summary>
    /// The box is computed once at setup; OnMove updates UnsafeAreas but not this field.
    /// </summary>
    public List<float> GetBoundingBox()
    {
        return m_boundingBox;
    }

    public GameObject GetPanel()
    {
        return m_panel;
    }
}
