/*
 * Shows the galaxy map. Planets and solar centers fetched from the server are placed on a 500-unit
 * grid and panned with the arrow keys, and the player's fleets that are not in use are listed as
 * send options. A planet's buttons store the chosen target through SetCurrentlySelectedUserId;
 * OnSendFleetsClick and OnEnterPlanetClick then send that target to the server. Initialize must
 * run before the first pan or send, because m_planets and m_portOptionsFleets stay null until
 * then. After that, each re-enable clears and refetches both.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GalaxyPanelLogic : MonoBehaviour, ICommonFunctions
{
    public Image m_backgroundImage;
    public GameObject m_galaxyPanel;
    public GameObject m_portBattle;
    public PortBattleGridLogic m_portBattleGridLogic;

    /// <summary>
    /// Pan steps taken on each axis. The bounds checks keep them within -20 to 20, so the map moves
    /// at most 20 steps of 500 units from where it started.
    /// </summary>
    private int m_xClicks;
    private int m_yClicks;

    public PlanetPrefab m_planet;
    private List<PlanetPrefab> m_planets;

    public PortOptionFleetLogic m_fleet;
    private List<PortOptionFleetLogic> m_portOptionsFleets;

    public GameObject m_fleetOptionsPanel;
    public Transform m_fleetOptionsContentContainer;

    void Start()
    {
        m_xClicks = 0;
        m_yClicks = 0;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 viewPortMovement = new Vector3();
        // Only one arrow is handled per frame, in this order, so Left wins when Left and Right go
        // down together. Pressing Left moves every planet +500 in x.
        if (Input.GetKeyDown(KeyCode.LeftArrow) && m_xClicks > -20)
        {
            viewPortMovement.x += 500.0f;
            m_xClicks--;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow) && m_xClicks < 20)
        {
            viewPortMovement.x -= 500.0f;
            m_xClicks++;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow) && m_yClicks > -20)
        {
            viewPortMovement.y += 500.0f;
            m_yClicks--;
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow) && m_yClicks < 20)
        {
            viewPortMovement.y -= 500.0f;
            m_yClicks++;
        }

        // The planet objects themselves are shifted; the panel and background stay put. m_planets
        // must not be null when a key is pressed.
        if (viewPortMovement.x != 0.0f || viewPortMovement.y != 0.0f)
        {
            foreach (PlanetPrefab planetPrefab in m_planets)
            {
                planetPrefab.transform.localPosition += viewPortMovement;
            }
        }
    }

    public void OnEnable()
    {
        // The background sprite is reloaded from Resources on every enable.
        m_backgroundImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("Landscapes/SpaceLandscape");

        // Each opening after sign-in destroys the planets and fleet options made before and makes
        // them anew, as the galaxy and the player's fleets are now.
        if (m_planets != null)
        {
            // Skipped on an enable before Initialize has run, since m_planets is still null then.
            OnDisable();
            Initialize();
        }
    }

    /// <summary>
    /// The lists are created before fetching because both fetch methods add to them. GetFleets also
    /// lays out cards by the fleet list's count, so that list must start empty.
    /// </summary>
    public void Initialize()
    {
        m_planets = new List<PlanetPrefab>();
        GetAllGalaxyViewPlanets();
        m_portOptionsFleets = new List<PortOptionFleetLogic>();
        GetFleets();
    }

    void OnDisable()
    {
        // Destroys the planet objects and fleet options; m_planets still holds references to them
        // until OnEnable runs Initialize again.
        ICommonFunctions.ClearChildren(m_galaxyPanel.transform);
        ICommonFunctions.ClearChildren(m_fleetOptionsContentContainer);
    }

    /// <summary>
    /// The reply holds two objects, "players" and "solar_centers", each mapping ids to attribute
    /// records. Both kinds use the same prefab and go into m_planets, so both pan together.
    /// </summary>
    void GetAllGalaxyViewPlanets()
    {
        Dictionary<string, string> getDictionary = new Dictionary<string, string>();
        getDictionary.Add("type", "get/all_galaxy_view_planets");
        getDictionary.Add("token", NetworkingLogic.m_authenticationToken);

        // Send the information and retrieve the information returned from the server.
        string jsonReturned = NetworkingLogic.SendAndReceiveData(getDictionary);
        Dictionary<string, object> galaxyViewPlanetsDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonReturned);

        // The nested value is re-serialized and parsed again to get a dictionary of its entries.
        foreach (KeyValuePair<string, object> planetKeyValue in Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(galaxyViewPlanetsDictionary["players"])))
        {
            Dictionary<string, object> planetAttributesDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(planetKeyValue.Value));
            PlanetPrefab planetPrefab = Instantiate(m_planet, m_galaxyPanel.transform).PlanetPrefabInit(planetAttributesDictionary, m_fleetOptionsPanel, this);
            m_planets.Add(planetPrefab);
        }

        foreach (KeyValuePair<string, object> planetKeyValue in Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(galaxyViewPlanetsDictionary["solar_centers"])))
        {
            Dictionary<string, object> planetAttributesDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(planetKeyValue.Value));
            PlanetPrefab planetPrefab = Instantiate(m_planet, m_galaxyPanel.transform).PlanetPrefabInit(planetAttributesDictionary, m_fleetOptionsPanel, this);
            m_planets.Add(planetPrefab);
        }
    }
    
    /// <summary>
    /// Lists the fleets the player can send. A "-1" reply adds nothing.
    /// </summary>
    public void GetFleets()
    {
        Dictionary<string, string> getDictionary = new Dictionary<string, string>();
        getDictionary.Add("type", "get/fleets");
        getDictionary.Add("token", NetworkingLogic.m_authenticationToken);

        string jsonReturned = NetworkingLogic.SendAndReceiveData(getDictionary);
        Debug.Log(jsonReturned);
        if (jsonReturned != "-1")
        {
            Dictionary<string, object> fleetsDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonReturned);
            foreach (KeyValuePair<string, object> fleet in fleetsDictionary)
            {
                Debug.Log(fleet.Value);
                Dictionary<string, object> fleetDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(fleet.Value));
                // Only a JSON number 1 serializes to "1"; a string "1" would serialize with quotes
                // and not match.
                if (Newtonsoft.Json.JsonConvert.SerializeObject(fleetDictionary["in_use"]) == "1")
                {
                    continue;
                }
                PortOptionFleetLogic portOptionFleetLogic = Instantiate(m_fleet, m_fleetOptionsContentContainer).InitPortOptionFleetLogic(fleet.Key, fleetDictionary);
                // Cards go three to a row, 250 units apart, with rows 140 units down. The fourth
                // card (count 3) is offset by (15, -150) from the prefab's position.
                portOptionFleetLogic.transform.localPosition += new Vector3(15 + 250 * (m_portOptionsFleets.Count % 3), -10 - 140 * (m_portOptionsFleets.Count / 3));
                m_portOptionsFleets.Add(portOptionFleetLogic);
            }
        }
    }

    /// <summary>
    /// Stays "-1" until a planet button stores its id. It is sent as defending_user_id or
    /// planet_id.
    /// </summary>
    private string m_currentlySelectedUserId = "-1";
    

    public void SetCurrentlySelectedUserId(string currentlySelectedUserId)
    {
        m_currentlySelectedUserId = currentlySelectedUserId;
    }
    
    /// <summary>
    /// Joins the names of the clicked fleets, each followed by ";", for example "A;B;". With
    /// nothing selected it returns before clearing the grid or contacting the server.
    /// </summary>
    public void OnSendFleetsClick()
    {
        string fleetsString = "";
        foreach (PortOptionFleetLogic portOptionFleetLogic in m_portOptionsFleets)
        {
            if (portOptionFleetLogic.GetIsClicked())
            {
                fleetsString = fleetsString + portOptionFleetLogic.GetFleetName() + ";";
            }
        }

        if (fleetsString == "")
        {
            return;
        }

        // The battle these fleets start is shown from a clear grid.
        m_portBattleGridLogic.TryClearData();

        // The request carries the token, the stored target id and the fleet name list.
        Dictionary<string, string> sendFleetsDictionary = new Dictionary<string, string>();
        sendFleetsDictionary.Add("type", "add/send_fleets");
        sendFleetsDictionary.Add("token", NetworkingLogic.m_authenticationToken);
        sendFleetsDictionary.Add("defending_user_id", m_currentlySelectedUserId);
        sendFleetsDictionary.Add("fleets", fleetsString);
        
        string jsonReturned = NetworkingLogic.SendAndReceiveData(sendFleetsDictionary);
        // The fleet options panel closes only when the reply is not "-1"; otherwise it stays open.
        if(jsonReturned != "-1")
            this.m_fleetOptionsPanel.SetActive(false);
    }

    /// <summary>
    /// The grid is cleared before the request, so even a "-1" reply leaves it empty. On success the
    /// fleet and galaxy panels hide and the port battle opens.
    /// </summary>
    public void OnEnterPlanetClick()
    {
        m_portBattleGridLogic.TryClearData();

        Dictionary<string, string> getDictionary = new Dictionary<string, string>();
        getDictionary.Add("type", "get/enter_planet");
        getDictionary.Add("token", NetworkingLogic.m_authenticationToken);
        getDictionary.Add("planet_id", m_currentlySelectedUserId);

        string jsonReturned = NetworkingLogic.SendAndReceiveData(getDictionary);

        if (jsonReturned != "-1")
        {
            this.m_fleetOptionsPanel.SetActive(false);
            this.m_galaxyPanel.SetActive(false);
            this.m_portBattle.SetActive(true);
        }
    }
}
