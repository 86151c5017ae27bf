/*
 * Acts as one map marker per planet or solar center. It instantiates its look from a texture-type
 * prefab, places itself at its grid coordinates, and passes its button clicks on to
 * GalaxyPanelLogic. The texture lookup is a static map reassigned on each marker's enable, so it
 * holds the prefabs from whichever marker was enabled last.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlanetPrefab : MonoBehaviour
{
    /// <summary>
    /// Only Sand and RedSun have map entries, so a BlueSun or GreenSun texture type throws at
    /// lookup.
    /// </summary>
    public enum TextureTypeEnum: ushort
    {
        Sand = 0,
        RedSun = 100,
        BlueSun = 101,
        GreenSun = 102
    }

    public static Dictionary<TextureTypeEnum, GameObject> s_textureTypeToGameObjectMap;

    public GameObject m_sandPlanetPrefab;
    public GameObject m_redSunPrefab;

    private GalaxyPanelLogic m_galaxyPanelLogic;

    public GameObject m_panel;
    private GameObject m_planet;

    private string m_userId;
    private string m_userName;
    private string m_allianceName;
    private List<int> m_coordinates;

    public GameObject m_planetOptionsPanel;
    private GameObject m_fleetOptionsPanel;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnEnable()
    {
        // For an active instance, Instantiate runs OnEnable before PlanetPrefabInit, so the map is
        // filled when PlanetPrefabInit reads it.
        s_textureTypeToGameObjectMap = new Dictionary<TextureTypeEnum, GameObject>
        {
            {TextureTypeEnum.Sand, m_sandPlanetPrefab},
            {TextureTypeEnum.RedSun, m_redSunPrefab}
        };
    }

    public PlanetPrefab PlanetPrefabInit(Dictionary<string, object> planetData, GameObject fleetOptionsPanel, GalaxyPanelLogic galaxyPanelLogic)
    {
        TextureTypeEnum textureType = (TextureTypeEnum) int.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(planetData["texture_type"]));
        m_planet = Instantiate(s_textureTypeToGameObjectMap[textureType], m_panel.transform);
        // This holds the value's JSON text, so a string id keeps its quotes and a number does not.
        m_userId = Newtonsoft.Json.JsonConvert.SerializeObject(planetData["user_id"]);
        Dictionary<string, int> coordinate = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(Newtonsoft.Json.JsonConvert.SerializeObject(planetData["coordinates"]));
        // Coordinates (2, -1) place the marker at (1000, -500), keeping z. This is the same
        // 500-unit step the arrow keys pan by, so one press shifts one cell.
        transform.localPosition = new Vector3(coordinate["x"] * 500, coordinate["y"] * 500, transform.localPosition.z);

        m_fleetOptionsPanel = fleetOptionsPanel;
        m_galaxyPanelLogic = galaxyPanelLogic;

        return this;
    }

    public void OnPlanetClick()
    {
        m_planetOptionsPanel.SetActive(true);
    }

    public void OnSendFleetsButtonClick()
    {

        // The target is stored before the fleet panel opens, so OnSendFleetsClick sends this
        // planet's id.
        m_galaxyPanelLogic.SetCurrentlySelectedUserId(m_userId);
        m_planetOptionsPanel.SetActive(false);
        m_fleetOptionsPanel.SetActive(true);
    }

    public void OnEnterPlanetClick()
    {
        m_galaxyPanelLogic.SetCurrentlySelectedUserId(m_userId);
        // The id must be set first because the panel's OnEnterPlanetClick sends it as planet_id.
        m_galaxyPanelLogic.OnEnterPlanetClick();
    }
}
