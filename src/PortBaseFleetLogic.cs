using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PortBaseFleetLogic : FleetLogic 
{
    private int m_id;
    public static int s_portBaseFleetId;
    // Fleet coordinates //
    private GridPanelLogic m_portBaseGridPanelLogic;
    private FleetDesignerPanel m_fleetDesignerPanel;
    private List<int> m_coordinates                                                         = new List<int>();
    private int m_sizeOfBlock                                                               = 75;
    private int m_gridWidth                                                                 = 1800;
    private int m_gridHeight                                                                = 1800;
    private int m_numberOfBlocks                                                            = (1800 / 75);
    private ResourcesLogic m_resourcesLogic;

    // Fleet direction //
    private string m_direction; // : string["NE", "SE", "NW", "SW"]

    // Fleet click logic //
    private bool m_isClicked; // bool flag for fleet click (only after fleet is clicked we should be able to interact with the other options) //

    // Fleet dark matter variables //
    private int m_initialDarkMatter;
    private int m_darkMatter;
    private MoveFleetPanelLogic m_movePanel;
    // Fleet display variables //
    public GameObject m_fleetOptionsPanel;
    public GameObject m_fleetStatsPanel;
    public GameObject m_fleetDarkMatterPanel;
    public TMP_InputField m_fleetDarkMatterInputField;
    public Image m_fleetCaptainImage;
    public Image m_fleetShipTypeImage;
    public TMP_Text m_fleetShipCountText;
    public TMP_Text m_fleetDesignNameText;
    public TMP_Text m_fleetUserNameText;
    public TMP_Text m_fleetAllianceNameText;
    public TMP_Text m_fleetDarkMatterText;
    public TMP_Text m_fleetCaptainRankText;
    public TMP_Text m_fleetCaptainLevelText;
    public TMP_Text m_preferredFleetRangeText;
    public TMP_Text m_fleetToTargetText;
    private Vector3 m_initialCoordinates = new Vector3();

    // Initialization & data-processing methods //

    public PortBaseFleetLogic InitPortBaseFleetLogic(string key, Dictionary<string, object> value, GridPanelLogic gridPanelLogic, 
        FleetDesignerPanel fleetDesignerPanel, MoveFleetPanelLogic movePanel, ResourcesLogic resourcesLogic)
    {
        // Post-increment on the shared static counter, so every instance created in this session
        // gets a distinct id and the first one is 0. A fleet set up again (an edit) keeps its id,
        // the key the base holds it under.
        if (this.m_portBaseGridPanelLogic == null)
        {
            this.m_id = PortBaseFleetLogic.s_portBaseFleetId++;
        }

        // Fleet movement variables //
        this.m_portBaseGridPanelLogic = gridPanelLogic;

        // Fleet designer variables //
        this.m_fleetDesignerPanel = fleetDesignerPanel;

        // Initializing all the non-graphical fleet data, which is common for battle space, port base and portForEnemy fleets //
        FleetLogicInit(key, value);

        // Initializing fleets display fields // 
        Dictionary<string, string> coordinates = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(value["coordinates"]));

        // The direction becomes part of the sprite path, so it must match a folder entry under
        // Ships/<type>/.
        this.m_direction = (string)value["direction"];

        // Variables specific only this class //
        this.m_coordinates = new List<int> { int.Parse(coordinates["x"]), int.Parse(coordinates["y"]) };

        // Misc. variables //
        this.m_isClicked = false; // Created as non-clicked

        // Loading up the ship's picture //
        Sprite fleetShipTypeImageSprite = Resources.Load<Sprite>("Ships/" + this.GetHighestTierShipType() + "/" + this.GetDirection());

        // A sprite that is not found loads as null and fails this check, so the image keeps its
        // previous sprite and size.
        if (fleetShipTypeImageSprite)
        {
            RectTransform fleetShipTypeRect = this.m_fleetShipTypeImage.GetComponent<RectTransform>();
            // Fits the sprite into one 75-unit block along its longer side and keeps the aspect
            // ratio. A 150x100 sprite becomes 75x50, and a 100x150 sprite becomes 50x75.
            fleetShipTypeRect.sizeDelta = (fleetShipTypeImageSprite.rect.width > fleetShipTypeImageSprite.rect.height) ? (new Vector2(this.m_sizeOfBlock, (fleetShipTypeImageSprite.rect.height * this.m_sizeOfBlock) / fleetShipTypeImageSprite.rect.width)) : ((new Vector2((fleetShipTypeImageSprite.rect.width * this.m_sizeOfBlock) / fleetShipTypeImageSprite.rect.height, this.m_sizeOfBlock)));
            this.m_fleetShipTypeImage.sprite = fleetShipTypeImageSprite;
        }

        // Loading up the number of ships display //
        this.m_fleetShipCountText.text = this.GetNumberOfShips().ToString();

        // Loading up the captain's picture //
        this.m_fleetCaptainImage.sprite = Resources.Load<Sprite>("Captains/Face" + "/" + this.GetCaptainId());

        // Loading up the fleet name display //
        this.m_fleetDesignNameText.text = this.GetFleetName();

        // Loading up the user's name display //
        this.m_fleetUserNameText.text = this.GetFleetUserName();

        // Loading up the alliance name display //
        this.m_fleetAllianceNameText.text = this.GetFleetAllianceName();

        // Loading up the dark matter display //
        this.m_fleetDarkMatterText.text = this.GetCurentDarkMatter();

        // Loading up the captain's rank display //
        this.m_fleetCaptainRankText.text = this.GetCaptainRank();

        // Loading up the captain's level display //
        this.m_fleetCaptainLevelText.text = this.GetCaptainLevel();

        // Loading & positioning up the fleet ///
        int coordinatesX = ((this.GetCoordinates()[0] - (this.m_numberOfBlocks / 2)) * this.m_sizeOfBlock) - (this.m_sizeOfBlock / 2);
        // The grid has 24 blocks, so grid index x becomes a local position of (x - 12) * 75 - 37,
        // using integer division for 75/2. For example, x = 12 gives -37 and x = 0 gives -937.
        int coordinatesY = ((this.GetCoordinates()[1] - (this.m_numberOfBlocks / 2)) * this.m_sizeOfBlock) - (this.m_sizeOfBlock / 2);
        this.transform.localPosition = new Vector3(coordinatesX, coordinatesY, 0.0f); // the moment of truth //
        this.transform.rotation = this.m_portBaseGridPanelLogic.transform.localRotation;

        // Loading up the preferred fleet weapon distance display //
        FleetDesignerLogic.PreferredWeaponRangeEnum preferredWeaponRange = (FleetDesignerLogic.PreferredWeaponRangeEnum)((ushort)(int.Parse(JsonConvert.SerializeObject(value["preferred_weapon_range"]))));
        this.m_preferredFleetRangeText.text = FleetDesignerLogic.s_preferredWeaponRangeToStringMap[preferredWeaponRange];

        // Loading up the fleet to target display //
        FleetDesignerLogic.FleetToTargetEnum fleetToTarget = (FleetDesignerLogic.FleetToTargetEnum)((ushort)(int.Parse(JsonConvert.SerializeObject(value["fleet_to_target"]))));
        this.m_fleetToTargetText.text = FleetDesignerLogic.s_fleetToTargetToStringMap[fleetToTarget];

        // Obtaining a reference to the move fleet panel //
        this.m_movePanel = movePanel;

        // Obtaining a reference to the ResourcesLogic //
        this.m_resourcesLogic = resourcesLogic;

        // Obtaining the dark matter available on the starter fleet //
        this.m_darkMatter = int.Parse(this.GetCurentDarkMatter());
        // The last committed amount, which Cancel restores.
        this.m_initialDarkMatter = this.m_darkMatter;
        this.m_fleetDarkMatterInputField.placeholder.GetComponent<TMP_Text>().text = this.m_darkMatter.ToString();

        // Clamps the input field against the available maximum at start-up.
        this.SetFleetDarkMatter();

        return this;
    }

    // Getters & Setters to be used with/by other scripts //

    // PUBLIC methods //

    // Get fleet id
    public int GetId()
    {
        return this.m_id;
    }

    public string GetDirection()
    {
        return this.m_direction;
    }

    // Fleet coordinates
    public void SetCoordinates(List<int> coordinates)
    {
        // Stores the given list by reference, so later changes made by the caller show up here.
        this.m_coordinates = coordinates;
    }

    public List<int> GetCoordinates()
    {
        return this.m_coordinates;
    }

    // Fleet is clicked
    public bool GetIsClicked()
    {
        return this.m_isClicked;
    }

    public void SetIsClicked(bool isClicked)
    {
        this.m_isClicked = isClicked;
    }

    // Display-logic methods //

    // Fleet is Clicked/Not Clicked
    // Note: this will determine whether or not we can interact with the fleet's options (move, delete, etc.)
    public void OnFleetClick()
    {
        // Hides every other fleet's options panel first, so at most one is open, then toggles this
        // one.
        foreach (KeyValuePair<int, PortBaseFleetLogic> fleet in this.m_portBaseGridPanelLogic.GetFleetsDictionary())
        {
            if (fleet.Value != this)
            {
                fleet.Value.m_fleetOptionsPanel.SetActive(false);
            }
        }

        bool fleetOptionsPanelIsActive = this.m_fleetOptionsPanel.activeSelf;
        this.m_fleetOptionsPanel.SetActive(!fleetOptionsPanelIsActive);
    }

    // Fleet Mouse-Hover handling - EnterLeave
    public void OnFleetEnter()
    {
        this.m_fleetStatsPanel.SetActive(true);
    }

    public void OnFleetLeave()
    {
        this.m_fleetStatsPanel.SetActive(false);
    }

    // Fleet Dark Matter
    public void OnFleetAddDarkMatterOpen()
    {
        this.m_fleetDarkMatterPanel.SetActive(true);
    }

    public void OnFleetDarkMatterClose()
    {
        this.m_fleetDarkMatterPanel.SetActive(false);
    }

    public void OnFleetDarkMatterCancel()
    {
        this.m_darkMatter = this.m_initialDarkMatter;
        this.m_fleetDarkMatterInputField.text = this.m_darkMatter.ToString();
        this.m_fleetDarkMatterPanel.SetActive(false);
    }

    public void SetFleetDarkMatter()
    {
        string maxDarkMatter = this.GetDarkMatterLimit();
        // TryParse writes m_darkMatter even on failure, where it becomes 0.
        bool isNumeric = Int32.TryParse(this.m_fleetDarkMatterInputField.text, out this.m_darkMatter);
        Debug.Log(maxDarkMatter);
        // Rewrites the field text only: non-numeric or negative input shows "0", and input above
        // the maximum shows the maximum. m_darkMatter keeps the value that was parsed.
        if (!isNumeric || this.m_darkMatter < 0)
        {
            this.m_fleetDarkMatterInputField.text = "0";
        }
        else if (this.m_darkMatter > Int32.Parse(maxDarkMatter))
        {
            this.m_fleetDarkMatterInputField.text = maxDarkMatter;
        }
    }
    
    private string GetDarkMatterLimit()
    {
        Debug.Log(Int32.Parse(this.m_resourcesLogic.m_darkMatterText.text));
        Debug.Log(this.m_maxDarkMatter);
        // The smaller of the fleet's capacity and the player's available dark matter plus what the
        // fleet holds, both held as text; the capacity stays. Int32.Parse throws if either text is
        // not an integer.
        return Math.Min(Int32.Parse(this.m_maxDarkMatter), Int32.Parse(this.m_resourcesLogic.m_darkMatterText.text) + this.m_initialDarkMatter).ToString();
    }

    public void OnFleetAddDarkMatterClick()
    {
        // Int32.Parse throws on empty or non-numeric text, so SetFleetDarkMatter is expected to
        // have normalised the field first.
        this.m_darkMatter = Int32.Parse(this.m_fleetDarkMatterInputField.text);

        Dictionary<string, string> args = new Dictionary<string, string>
        {
            { "type", "add/set_dark_matter"},
            { "token", NetworkingLogic.m_authenticationToken },
            { "fleet_name", this.m_fleetName},
            { "dark_matter", this.m_darkMatter.ToString()}
        };
        string receivedData = NetworkingLogic.SendAndReceiveData(args);
        // Resources are refreshed from the reply before the "-1" check, so this also runs when the
        // request fails.
        this.m_resourcesLogic.UpdateResourcesNoTCPCall(receivedData);
        if (receivedData != "-1")
        {
            this.m_initialDarkMatter = this.m_darkMatter;
            this.m_fleetDarkMatterText.text = this.m_darkMatter.ToString();
        }

        // The panel closes whether or not the server accepted the change.
        this.OnFleetDarkMatterClose();
    }

    // Fleet Dismiss
    public void OnFleetDismissClick()
    {
        Dictionary<string, string> args = new Dictionary<string, string>
        {
            { "type", "dismiss_fleet"},
            { "token", NetworkingLogic.m_authenticationToken },
            {"fleet_name", this.m_fleetName}
        };

        // Dismissing fleet from database //
        string receivedData = NetworkingLogic.SendAndReceiveData(args);
        if (receivedData != "-1")
        {
            // The fleet is removed locally only after the server confirms the dismissal.
            m_portBaseGridPanelLogic.DismissFleet(this.m_id);
        }
    }

    // Fleet Turn //
    public string TurnFleet()
    {
        // Turns clockwise through SE -> SW -> NW -> NE -> SE. Any other value, including null,
        // becomes SE.
        if (this.m_direction == "SE")
        {
            this.m_direction = "SW";
        }
        else if (this.m_direction == "SW")
        {
            this.m_direction = "NW";
        }
        else if (this.m_direction == "NW")
        {
            this.m_direction = "NE";
        }
        else
        {
            this.m_direction = "SE";
        }

        return (this.m_direction);
    }

    public void OnFleetTurnClick()
    {
        Dictionary<string, string> args = new Dictionary<string, string>
        {
            { "type", "turn_fleet"},
            { "token", NetworkingLogic.m_authenticationToken },
            { "fleet_name", this.m_fleetName},
            { "direction", this.m_direction}
        };

        // Turning fleet from database //
        string receivedData = NetworkingLogic.SendAndReceiveData(args);
        if (receivedData != "-1")
        {
            // The request above sends the direction held before this turn. The local direction and
            // sprite change only after the server answers with something other than "-1".
            this.TurnFleet();
            // Loading up the ship's picture //
            Sprite fleetShipTypeImageSprite = Resources.Load<Sprite>("Ships/" + this.GetHighestTierShipType() + "/" + this.m_direction);
            if (fleetShipTypeImageSprite)
            {
                RectTransform fleetShipTypeRect = this.m_fleetShipTypeImage.GetComponent<RectTransform>();
                fleetShipTypeRect.sizeDelta = (fleetShipTypeImageSprite.rect.width > fleetShipTypeImageSprite.rect.height) ? (new Vector2(this.m_sizeOfBlock, (fleetShipTypeImageSprite.rect.height * this.m_sizeOfBlock) / fleetShipTypeImageSprite.rect.width)) : ((new Vector2((fleetShipTypeImageSprite.rect.width * this.m_sizeOfBlock) / fleetShipTypeImageSprite.rect.height, this.m_sizeOfBlock)));
                this.m_fleetShipTypeImage.sprite = fleetShipTypeImageSprite;
            }
        }
    }

    // Fleet Edit
    public void OnFleetEditClick()
    {
        // Loading Designer Panel with previous values //
        FleetDesignerPanel.m_fleetToEdit = this.m_fleetName;
        // Static fields, so the designer panel reads which fleet to edit from shared state set
        // just before it is activated.
        FleetDesignerPanel.m_portBaseFleetToEdit = this.m_id;
        m_fleetDesignerPanel.gameObject.SetActive(true);
    }

    // Fleet Move

    // Coordinate buttons change logic
    public void MovePanelCoordinatesChange()
    {
        // Focus is taken away from field only after clicking, so no need to call it
        List<int> coordinates = GetFleetCoordinates();
        int coordinatesX = -937;
        int coordinatesY = -937;
        // A grid index in 0..23 maps to -937 + index * 75, as the fleet is placed when loaded.
        // Index 0 gives -937 and index 23 gives 788.
        int fleetCoordinatesX = coordinatesX + (coordinates[0] * m_sizeOfBlock);
        int fleetCoordinatesY = coordinatesY + (coordinates[1] * m_sizeOfBlock);
        this.transform.localPosition = new Vector3(fleetCoordinatesX, fleetCoordinatesY, 0.0f); // the moment of truth // 
    }

    public void MovePanelCoordinatesCancel()
    {
        this.transform.localPosition = m_initialCoordinates;
        this.m_movePanel.gameObject.SetActive(false);
    }

    public void OnFleetMoveClick()
    {
        // Tells the move panel which fleet its coordinate buttons act on.
        m_movePanel.SetCurrentFleetId(this.m_id);

        // Save the logical coordinates //
        Vector3 coordinates = this.transform.localPosition;
        // Saved so that MovePanelCoordinatesCancel can put the fleet back. Until this runs it
        // holds the zero vector.
        this.m_initialCoordinates = coordinates;

        // This reverses the placement formula and shows the move panel an offset from the grid
        // centre. The "+ 12 - 12" cancels out, so a local x of -37 gives (0 / 75) = 0. The cast
        // truncates toward zero.
        string x_coordinate = ((int)((coordinates.x + (m_sizeOfBlock / 2)) / m_sizeOfBlock + (m_numberOfBlocks / 2) - 12)).ToString();
        string y_coordinate = ((int)((coordinates.y + (m_sizeOfBlock / 2)) / m_sizeOfBlock + (m_numberOfBlocks / 2) - 12)).ToString();
        m_movePanel.SetCoordinates(x_coordinate, y_coordinate);

        m_movePanel.gameObject.SetActive(true);
    }

    // Fleet coordinates //
    public List<int> GetFleetCoordinates()
    {
        int xCoordinate = 0;
        // If the parse fails, xCoordinate is 0, which is the centre offset and becomes index 12.
        Int32.TryParse(m_movePanel.m_xCoordinatesInputField.text, out xCoordinate);
        // Clamps to -12..11, the offsets that give indices 0..23 once 12 is added.
        if (xCoordinate < (-m_numberOfBlocks / 2))
        {
            xCoordinate = -m_numberOfBlocks / 2;
        }
        else if (xCoordinate > ((m_numberOfBlocks / 2) - 1))
        {
            xCoordinate = (m_numberOfBlocks / 2) - 1;
        }

        int yCoordinate = 0;
        Int32.TryParse(m_movePanel.m_yCoordinatesInputField.text, out yCoordinate);
        if (yCoordinate < (-m_numberOfBlocks / 2))
        {
            yCoordinate = -m_numberOfBlocks / 2;
        }
        else if (yCoordinate > ((m_numberOfBlocks / 2) - 1))
        {
            yCoordinate = (m_numberOfBlocks / 2) - 1;
        }

        // We add 12 to get the array corresponding values for our grid (12 was default grid width/height divided by 75) //
        xCoordinate += 12;
        yCoordinate += 12;

        List<int> fleetPanelCoordinates = new List<int>();
        fleetPanelCoordinates.Add(xCoordinate);
        fleetPanelCoordinates.Add(yCoordinate);

        return (fleetPanelCoordinates);
    }

    public void ChangeFleetCoordinates()
    {
        List<int> panelCoordinates = GetFleetCoordinates();
        // A new list is built so the stored coordinates do not share the list returned by
        // GetFleetCoordinates.
        List<int> changedCoordinates = new List<int>();
        changedCoordinates.Add(panelCoordinates[0]);
        changedCoordinates.Add(panelCoordinates[1]);
        List<int> previousCoordinates = GetCoordinates();
        SetCoordinates(changedCoordinates);

        List<int> serializedCoordinates = GetCoordinates();
        Dictionary<string, string> args = new Dictionary<string, string>
        {
            { "type", "change_fleet_coordinates"},
            { "token", NetworkingLogic.m_authenticationToken },
            { "fleet_name", this.m_fleetName},
            { "coordinates", JsonConvert.SerializeObject(serializedCoordinates)}
        };
        // A move the server refuses is undone: the fleet keeps its coordinates and place, and the
        // panel stays open.
        if (NetworkingLogic.SendAndReceiveData(args) == "-1")
        {
            SetCoordinates(previousCoordinates);
            this.transform.localPosition = m_initialCoordinates;
            return;
        }

        this.m_movePanel.gameObject.SetActive(false);
    }
}
