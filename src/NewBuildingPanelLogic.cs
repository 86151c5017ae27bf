/*
 * Drives the new-building menu. At start it fetches how many buildings of each type exist, how
 * many may exist and what each type costs, then feeds those numbers into five per-type selection
 * panels. SetBuildingsAvailable also records each type's maximum in a static map that
 * NewGroundBaseBuildingLogic later reads to find a free building slot. When a selection panel
 * reports a choice, SetNewBuildingSelection passes the type to the new-building object of
 * whichever base is active. It then shows the building's sprite in the move square and starts the
 * placement drag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public class NewBuildingPanelLogic : MonoBehaviour
{
    public GroundBaseLogic m_groundBaseLogic;
    public GridPanelLogic m_portBaseLogic;

    int m_totalQuarriesBuilt;
    int m_totalProcessingPlantsBuilt;
    int m_totalMinesBuilt;
    int m_totalHedgehogsBuilt;
    int m_totalSentryTowersBuilt;

    public NewBuildingSelectionPanelLogic m_quarrySelectionPanel;
    public NewBuildingSelectionPanelLogic m_processingPlantSelectionPanel;
    public NewBuildingSelectionPanelLogic m_mineSelectionPanel;
    public NewBuildingSelectionPanelLogic m_hedgehogSelectionPanel;
    public NewBuildingSelectionPanelLogic m_sentryTowerSelectionPanel;

    public NewGroundBaseBuildingLogic m_newGroundBaseBuildingLogic;
    public NewPortBaseBuildingLogic m_newPortBaseBuildingLogic;

    public MoveBuildingPanelLogic m_movePanel;

    public GameObject m_newBuildingsPanel;

    public Image m_buildingSquare;

    /// <summary>
    /// Shared across instances and filled by SetBuildingsAvailable. It must be filled before a new
    /// ground building is confirmed, because the confirm indexes it by the chosen type.
    /// </summary>
    public static Dictionary<BuildingLogic.BuildingType, int> s_buildingTypeToMaxNumberOfBuildings = new();

    /// <summary>
    /// The move panel is handed to both new-building objects before any selection can start a drag.
    /// Both server requests then run synchronously, one after the other.
    /// </summary>
    private void Start()
    {
        m_newGroundBaseBuildingLogic.SetNewBuildingMovePanel(m_movePanel);
        m_newPortBaseBuildingLogic.SetNewBuildingMovePanel(m_movePanel);

        SetBuildingsAvailable(GetBuildingsAvailable());

        SetResourcesRequired(GetResourcesRequired());
    }

    private void Update()
    {
        
    }

    private void OnEnable()
    {
        
    }

    /// <summary>
    /// data must be a JSON object whose ten keys below are all present with integer text, or the
    /// indexer or int.Parse throws. For example, total_mines_built "2" and max_mines "4" show 2 / 4
    /// on the mine panel and store 4 for Mine.
    /// </summary>
    public void SetBuildingsAvailable(string data)
    {
        Dictionary<string, string> jsonObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);

        m_totalQuarriesBuilt = int.Parse(jsonObject["total_quarries_built"]);
        int maxQuarries = int.Parse(jsonObject["max_quarries"]);
        // The map is static, so each start sets the maximum over the one an earlier start left.
        s_buildingTypeToMaxNumberOfBuildings[BuildingLogic.BuildingType.Quarry] = maxQuarries;
        m_quarrySelectionPanel.SetTotalBuiltInfo(this, 
                                                    m_totalQuarriesBuilt,
                                                    maxQuarries,
                                                    BuildingLogic.BuildingType.Quarry);

        m_totalProcessingPlantsBuilt = int.Parse(jsonObject["total_processing_plants_built"]);
        int maxProcessingPlants = int.Parse(jsonObject["max_processing_plants"]);
        s_buildingTypeToMaxNumberOfBuildings[BuildingLogic.BuildingType.ProcessingPlant] = maxProcessingPlants;
        m_processingPlantSelectionPanel.SetTotalBuiltInfo(this,
                                                            m_totalProcessingPlantsBuilt,
                                                            maxProcessingPlants,
                                                            BuildingLogic.BuildingType.ProcessingPlant);

        m_totalMinesBuilt = int.Parse(jsonObject["total_mines_built"]);
        int maxMines = int.Parse(jsonObject["max_mines"]);
        s_buildingTypeToMaxNumberOfBuildings[BuildingLogic.BuildingType.Mine] = maxMines;
        m_mineSelectionPanel.SetTotalBuiltInfo(this, m_totalMinesBuilt, maxMines, BuildingLogic.BuildingType.Mine);

        m_totalHedgehogsBuilt = int.Parse(jsonObject["total_hedgehogs_built"]);
        int maxHedgehogs = int.Parse(jsonObject["max_hedgehogs"]);
        s_buildingTypeToMaxNumberOfBuildings[BuildingLogic.BuildingType.Hedgehog] = maxHedgehogs;
        m_hedgehogSelectionPanel.SetTotalBuiltInfo(this, m_totalHedgehogsBuilt, maxHedgehogs, BuildingLogic.BuildingType.Hedgehog);

        m_totalSentryTowersBuilt = int.Parse(jsonObject["total_sentry_towers_built"]);
        int maxSentryTowers = int.Parse(jsonObject["max_sentry_towers"]);
        s_buildingTypeToMaxNumberOfBuildings[BuildingLogic.BuildingType.SentryTower] = maxSentryTowers;
        m_sentryTowerSelectionPanel.SetTotalBuiltInfo(this, m_totalSentryTowersBuilt, maxSentryTowers, BuildingLogic.BuildingType.SentryTower);
    }

    public void SetResourcesRequired(string data)
    {
        // Each key is a building type number as text, and each value is an object mapping resource
        // numbers to amounts.
        Dictionary<string, object> jsonObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);

        foreach (KeyValuePair<string, object> dataItem in jsonObject)
        {
            // For example, the key "2" becomes the BuildingType with value 2. A type not handled
            // in the switch below is skipped.
            BuildingLogic.BuildingType buildingType = (BuildingLogic.BuildingType)((ushort)int.Parse(dataItem.Key));
            // Round-tripped through JSON so the inner object can be read with integer keys, which
            // the resources panel indexes by UpgradeResourcesEnum values.
            Dictionary<int, int> resourcesRequired = JsonConvert.DeserializeObject<Dictionary<int, int>>(
                                                        JsonConvert.SerializeObject(dataItem.Value));

            switch (buildingType)
            {
                case BuildingLogic.BuildingType.Quarry:
                    m_quarrySelectionPanel.UpdateResourcesRequiredPanel(resourcesRequired);
                    break;
                case BuildingLogic.BuildingType.ProcessingPlant:
                    m_processingPlantSelectionPanel.UpdateResourcesRequiredPanel(resourcesRequired);
                    break;
                case BuildingLogic.BuildingType.Mine:
                    m_mineSelectionPanel.UpdateResourcesRequiredPanel(resourcesRequired);
                    break;
                case BuildingLogic.BuildingType.Hedgehog:
                    m_hedgehogSelectionPanel.UpdateResourcesRequiredPanel(resourcesRequired);
                    break;
                case BuildingLogic.BuildingType.SentryTower:
                    m_sentryTowerSelectionPanel.UpdateResourcesRequiredPanel(resourcesRequired);
                    break;
            }
        }
    }

    public string GetBuildingsAvailable()
    {
        Dictionary<string, string> jsonData = new Dictionary<string, string>();
        jsonData.Add("type", "get/buildings_available");
        jsonData.Add("token", NetworkingLogic.m_authenticationToken);

        return NetworkingLogic.SendAndReceiveData(jsonData);
    }

    public string GetResourcesRequired()
    {
        Dictionary<string, string> jsonObject = new Dictionary<string, string>();
        jsonObject.Add("type", "get/new_building_required_resources");
        jsonObject.Add("token", NetworkingLogic.m_authenticationToken);

        return NetworkingLogic.SendAndReceiveData(jsonObject);
    }

    /// <summary>
    /// Called after the type has been passed to the active base's new-building object.
    /// </summary>
    private void NewBuildingSelection(BuildingLogic.BuildingType buildingType)
    {
        // Set images in move panel
        Sprite buildingMoveSprite;
        switch (buildingType)
        {
            case BuildingLogic.BuildingType.Quarry:
                buildingMoveSprite = Resources.Load<Sprite>("Buildings/Quarry");
                break;
            case BuildingLogic.BuildingType.ProcessingPlant:
                buildingMoveSprite = Resources.Load<Sprite>("Buildings/ProcessingPlant");
                break;
            case BuildingLogic.BuildingType.Mine:
                buildingMoveSprite = Resources.Load<Sprite>("Buildings/Mine");
                break;
            case BuildingLogic.BuildingType.Hedgehog:
                buildingMoveSprite = Resources.Load<Sprite>("Buildings/Hedgehog");
                break;
            case BuildingLogic.BuildingType.SentryTower:
                buildingMoveSprite = Resources.Load<Sprite>("Buildings/SentryTower");
                break;
            // Any type not listed falls back to the quarry sprite, so buildingMoveSprite is always
            // assigned.
            default:
                buildingMoveSprite = Resources.Load<Sprite>("Buildings/Quarry");
                break;
        }
        // Sizes the square to the sprite's own rectangle, so a sprite 128 wide and 96 high gives a
        // 128 by 96 square.
        m_buildingSquare.GetComponent<RectTransform>().sizeDelta = new Vector2(buildingMoveSprite.rect.width,
                                                                buildingMoveSprite.rect.height);
        m_buildingSquare.sprite = buildingMoveSprite;

        // The ground base is checked first. If neither base is active, no drag starts, but the
        // menu still closes.
        if (m_groundBaseLogic.gameObject.activeSelf)
        {
            m_newGroundBaseBuildingLogic.OnMove();
        }
        else if (m_portBaseLogic.gameObject.activeSelf)
        {
            m_newPortBaseBuildingLogic.OnMove();
        }
        m_newBuildingsPanel.SetActive(false);
    }

    public void SetNewBuildingSelection(BuildingLogic.BuildingType buildingType)
    {
        // Must run before NewBuildingSelection, which starts the drag whose confirm sends the
        // stored type.
        if (m_groundBaseLogic.gameObject.activeSelf)
        {
            m_newGroundBaseBuildingLogic.SetBuildingType(buildingType);
        }
        else if (m_portBaseLogic.gameObject.activeSelf)
        {
            m_newPortBaseBuildingLogic.SetBuildingType(buildingType);
        }

        NewBuildingSelection(buildingType);
    }

}
