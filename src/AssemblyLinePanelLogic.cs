/*
 * Drives the assembly-line panel: it loads ship designs from the server, shows them five per page
 * as sprite buttons with text summaries, shows the selected design's additions and stats, and
 * sends build orders. Designs arrive either by a blocking request in GetDesigns or by pushed
 * updates queued through AddAsyncUpdate under a mutex and applied one per frame in Update. Both
 * paths go through ParseDesigns, which refills m_listOfDesigns and redraws the buttons. The
 * selected design is always found as m_page*5 + m_currentButtonSelected. Initialize must run
 * before any update is queued, since it creates the list, mutex and queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System.Threading;
using TMPro;
 
using Newtonsoft.Json;
using System.Linq;

/// <summary>
/// Every index into m_listOfDesigns is built from a zero-based page and a slot 0–4 on that page, so
/// slot 2 on page 1 is design 7.
/// </summary>
public class AssemblyLinePanelLogic : MonoBehaviour
{
    // Thread Safety 
    private System.Threading.Mutex m_assemblyLineMutex;
    /// <summary>
    /// Each queued dictionary is read only for its "ship_designs" entry when it is applied.
    /// </summary>
    private Queue<Dictionary<string, System.Object>> m_asyncUpdatesQueue;
    /// <summary>
    /// Set by AddAsyncUpdate and read by Update, so the frame loop skips the mutex entirely while
    /// nothing is waiting.
    /// </summary>
    private bool m_readyForAsyncUpdate;

    // Public References 
    public ResourcesLogic m_resourcesLogic;

    // UI - Assembly Line
    public GameObject m_assemblyLinePanel;
    /// <summary>
    /// One frame per slot, tinted yellow for the selected slot and white otherwise.
    /// </summary>
    public GameObject[] m_designButtonFrames;

    // Design Information Panels
    public GameObject[] m_designInformationPanels;
    /// <summary>
    /// Prefab cloned once per line of text in a slot's summary panel.
    /// </summary>
    public GameObject m_designInformationPanelText;

    /// <summary>
    /// Five buttons, one per design slot on a page; SetDesignButtons fills all five each time the
    /// page changes.
    /// </summary>
    public GameObject[] m_designButtons = new GameObject[5];

    /// <summary>
    /// Holds every enabled design in server order; the page and slot select from it.
    /// </summary>
    public List<AssemblyLineDesignInformationLogic> m_listOfDesigns; 
    /// <summary>
    /// A slot number 0–4 on the current page, not a position in m_listOfDesigns.
    /// </summary>
    private int m_currentButtonSelected;

    // UI - Design Information 
    public GameObject m_shipDesignNameText;
    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public Transform m_parent;
    /// <summary>
    /// Holds the fifteen fixed image slots, each with a child quantity text, that
    /// SetDesignInformation fills.
    /// </summary>
    public GameObject m_additionsPanel;

    // UI - Ship Stats 
    public GameObject m_totalAttackText, m_totalPrecision, m_totalShieldsText, m_totalIntegrityText, m_totalMovementText;
    public GameObject m_totalDefense, m_totalManeuverabilityText, m_totalDarkMatterStorageText;
    public GameObject m_mechanicalShieldReductionText, m_thermalShieldReductionText, m_electromagneticShieldReductionText, m_explosiveShieldReductionText;
    /// <summary>
    /// The input field holds the ship count, and the four texts below it show the total time and
    /// the costs that OnNumberOfShipsChange computes for that count.
    /// </summary>
    public GameObject m_numberOfShipsInputField, m_totalTimeText, m_oreText, m_darkMatterText, m_preniumText;

    public GameObject m_createShipsButton;

    /// <summary>
    /// Build queue panels in display order; ResetShipBuild moves entries up when one finishes.
    /// </summary>
    public ShipsInBuildPanelLogic[] m_shipsBeingBuiltPanel;

    /// <summary>
    /// Zero-based page; each page covers five designs starting at m_page*5.
    /// </summary>
    private int m_page;

    /// <summary>
    /// Both requests run synchronously over NetworkingLogic, so the call blocks until the designs
    /// and the build times have come back.
    /// </summary>
    public void Initialize()
    {
        m_listOfDesigns = new List<AssemblyLineDesignInformationLogic>();
        m_assemblyLineMutex = new System.Threading.Mutex();
        m_asyncUpdatesQueue = new Queue<Dictionary<string, System.Object>>();
        m_readyForAsyncUpdate = false;
        GetDesigns();
        UpdateShipsBeingBuiltPanel();
    }

    /// <summary>
    /// Each time the panel opens it returns to page 0 and slot 0 and redraws everything, so the
    /// view left from the last visit is discarded.
    /// </summary>
    void OnEnable()
    {
        m_page = 0;
        // The old selection is un-tinted before the index is reset, because
        // m_currentButtonSelected still names the slot tinted last time.
        m_designButtonFrames[m_currentButtonSelected].GetComponent<Image>().color = new Color(1, 1, 1, 1);
        m_currentButtonSelected = 0;
        SetDesignButtons();
        if(m_listOfDesigns.Count > 0)
        {
            m_designButtonFrames[m_currentButtonSelected].GetComponent<Image>().color = new Color(1, 1, 0, 1);
        }
        else
        {
            SetBlankDesignInformation();
        }

        SetDesignInformation();
        
    }
    // Update is called once per frame
    void Update()
    {
        // Update runs on Unity's main thread, so the queued designs are applied there and never on
        // the thread that queued them.
        if(m_readyForAsyncUpdate)
        {
            PerformAsyncUpdate();
        }
    }

    /// <summary>
    /// May be called from another thread: the queue and flag are changed only while the mutex is
    /// held, and Update does the UI work later.
    /// </summary>
    public void AddAsyncUpdate(Dictionary<string, System.Object> updatesDictionary)
    {
        if(!m_assemblyLineMutex.WaitOne())
        {
            return;
        }
        m_asyncUpdatesQueue.Enqueue(updatesDictionary);
        m_readyForAsyncUpdate = true;
        m_assemblyLineMutex.ReleaseMutex();
    }

    /// <summary>
    /// Runs with the mutex held for the whole parse and button redraw, so AddAsyncUpdate waits
    /// until the update has been applied.
    /// </summary>
    private void PerformAsyncUpdate()
    {
        if(!m_assemblyLineMutex.WaitOne())
        {
            return;
        }

        // One queued update is handled per frame; the flag stays set while more are waiting.
        m_readyForAsyncUpdate = m_asyncUpdatesQueue.Count > 1;
  
        // The "ship_designs" value is serialized back to JSON and read again to turn whatever
        // object type it holds into a plain string-keyed dictionary for ParseDesigns.
        Dictionary<string, object> shipDesigns = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(m_asyncUpdatesQueue.Dequeue()["ship_designs"]));
        ParseDesigns(shipDesigns);

        m_assemblyLineMutex.ReleaseMutex();
    }

    public void OnCloseAssemblyLineClick()
    {
        m_assemblyLinePanel.SetActive(false);
    }

    /// <summary>
    /// The argument is the slot 0–4 on the current page. Clicking an empty slot, such as slot 3 on
    /// a page holding designs 5 and 6 only (5+3 = 8 ≥ 7), changes nothing.
    /// </summary>
    public void OnDesignButtonClicked(int designButtonClicked)
    {
        // Making sure it points to an actual design
        if(m_page*5 + designButtonClicked >= m_listOfDesigns.Count ||
           m_page*5 + designButtonClicked < 0)
        {
            return;
        }

        // only changing colors if it points to an actual design
        m_designButtonFrames[m_currentButtonSelected].GetComponent<Image>().color = new Color(1, 1, 1, 1);
        
        // Stores the slot number and not the list index; every later lookup adds m_page*5.
        m_currentButtonSelected = designButtonClicked;
        m_designButtonFrames[m_currentButtonSelected].GetComponent<Image>().color = new Color(1, 1, 0, 1);

        // Sets the design information 
        SetDesignInformation();
    }

    /// <summary>
    /// Shows design index on button buttonIndex, using the design's "SE" sprite from the Resources
    /// folder named after its ship id. An index past the end hides the button. If the sprite does
    /// not load, the button keeps whatever sprite and visibility it had.
    /// </summary>
    private void SetDesignButton(int index, int buttonIndex)
    {
        if(index < m_listOfDesigns.Count)
        {
            Sprite sprite = Resources.Load<Sprite>("Ships/" + m_listOfDesigns[index].GetShipId() + "/SE");
            if(sprite)
            {
                RectTransform rectTransform = m_designButtons[buttonIndex].GetComponent<Image>().GetComponent<RectTransform>();
                // Scales the image so that its longer side is 110 units and the aspect ratio is
                // kept; a 220×110 sprite becomes 110×55, and a 50×100 sprite becomes 55×110.
                if(sprite.rect.width > sprite.rect.height)
                {
                    rectTransform.sizeDelta = new Vector2(110, sprite.rect.height*110/sprite.rect.width);
                }

                else
                {
                    rectTransform.sizeDelta = new Vector2(sprite.rect.width*110/sprite.rect.height, 110);
                }
                m_designButtons[buttonIndex].GetComponent<Image>().sprite = sprite;
                m_designButtons[buttonIndex].SetActive(true);
            }
        }
        else
        {
            m_designButtons[buttonIndex].SetActive(false);
        }
    }

    /// <summary>
    /// Redraws all five slots for the current page; on page 2, i runs over designs 10–14 and fills
    /// slots 0–4.
    /// </summary>
    public void SetDesignButtons()
    {
        for(int i = m_page*5; i < m_page*5+5; i++)
        {
            SetDesignButton(i, i-m_page*5);
            SetDesignPanelInformation(i-m_page*5);
        }
    }

    /// <summary>
    /// The selected slot number is kept across page changes, so if it has no design on the new
    /// page, SetDesignInformation shows the blank view.
    /// </summary>
    public void OnPreviousDesignPageClick()
    {
        if(m_page <= 0)
        {
            return;
        }

        m_page--;
        SetDesignButtons();
        SetDesignInformation();
    }

    /// <summary>
    /// A next page exists only if its first index is a real design: with 10 designs, page 0 may
    /// advance (5 &gt; 9 is false), but page 1 may not (10 &gt; 9).
    /// </summary>
    public void OnNextDesignPageClick()
    {
        if(5*(m_page+1) > m_listOfDesigns.Count-1)
        {
            return;
        }

        m_page++;
        SetDesignButtons();
        SetDesignInformation();
    }

    /// <summary>
    /// Nothing is sent unless the input parses to a positive integer. The design name sent is taken
    /// from the name label, which SetDesignInformation fills from the selected design.
    /// </summary>
    public void OnCreateButtonClicked()
    {
        int numberOfShipsBuild;
        if(!int.TryParse(m_numberOfShipsInputField.GetComponent<TMP_InputField>().text, out numberOfShipsBuild))
        {
            return;
        }

        if(numberOfShipsBuild > 0)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("type", "create_ships");
            data.Add("token", NetworkingLogic.m_authenticationToken);
            data.Add("ship_design_name", m_shipDesignNameText.GetComponent<TMP_Text>().text);
            data.Add("number_of_ships", numberOfShipsBuild.ToString());
            string returnBuffer =  NetworkingLogic.SendAndReceiveData(data);
            
            // "-1" is the failure value of SendAndReceiveData; any other reply is passed to the
            // resources panel so the resource totals follow the purchase.
            if(returnBuffer != "-1")
            {
                m_resourcesLogic.UpdateResourcesNoTCPCall(returnBuffer);
            }

            // Runs whether or not the request succeeded, so the build queue is always reloaded
            // from the server.
            UpdateShipsBeingBuiltPanel();
        }
    }

    /// <summary>
    /// Shows or hides the summary panel of the given slot. An index not below the total number of
    /// designs changes nothing.
    /// </summary>
    public void ToggleDesignPanelInformation(int index)
    {
        if(index < m_listOfDesigns.Count)
        {
            bool active = m_designInformationPanels[index].activeSelf;
            m_designInformationPanels[index].SetActive(!active);  
        }
    }

    /// <summary>
    /// Fills a slot's summary panel with text lines: the design name, the ship name, then one line
    /// per weapon, defense and passive addition, in that order.
    /// </summary>
    public void SetDesignPanelInformation(int designPanelIndex)
    {
        // The slot's labels are made anew on each call, so those of the design shown before go.
        ICommonFunctions.ClearChildren(m_designInformationPanels[designPanelIndex].transform);

        // Invalid information
        if(designPanelIndex < 0 || m_page*5+designPanelIndex >= m_listOfDesigns.Count)
        {
            return;
        }

        int index = m_page*5+designPanelIndex;

        // Counts the lines to place: two name lines plus one per addition entry, so the column can
        // be centred.
        int itemCount = 2 + m_listOfDesigns[index].GetWeaponAdditionsDictionary().Count + m_listOfDesigns[index].GetDefenseAdditionsDictionary().Count + m_listOfDesigns[index].GetPassiveAdditionsDictionary().Count;
        // Items above the names are spaced 30 apart and the block is centred on the panel's
        // origin. With 2 name lines and 3 additions, itemCount is 5, so startY is 75 and rows go
        // 75, 45, 15, -15, -45. With an even count such as 4, startY is 45, which gives 45, 15,
        // -15, -45.
        int startY = itemCount % 2 == 0 ? itemCount*15 - 15: itemCount*15;
        int spaceSizeY = 30;
        int counter = 0; 

        GameObject shipDesignName = Instantiate(m_designInformationPanelText, m_designInformationPanels[designPanelIndex].transform);
        shipDesignName.GetComponent<TMP_Text>().text = m_listOfDesigns[index].GetShipDesignName();
        shipDesignName.transform.localPosition = new Vector3(0, startY-spaceSizeY*counter++, 0);

        GameObject shipType = Instantiate(m_designInformationPanelText, m_designInformationPanels[designPanelIndex].transform);
        shipType.GetComponent<TMP_Text>().text = m_listOfDesigns[index].GetShipName();
        shipType.transform.localPosition = new Vector3(0, startY-spaceSizeY*counter++, 0);

        foreach(List<string> weaponStatsList in m_listOfDesigns[index].GetWeaponAdditionsDictionary())
        {
            GameObject designText = Instantiate(m_designInformationPanelText, m_designInformationPanels[designPanelIndex].transform);
            // Entries are string lists: item 1 is the quantity, item 2 the label, so ["a","3","b"]
            // reads "b x3". SetDesignInformation uses item 0 as the sprite name.
            designText.GetComponent<TMP_Text>().text = weaponStatsList[2] + " x" + weaponStatsList[1];
            designText.transform.localPosition = new Vector3(0, startY-spaceSizeY*counter++, 0);            
        }

        foreach(List<string> defenseStatsList in m_listOfDesigns[index].GetDefenseAdditionsDictionary())
        {
            GameObject designText = Instantiate(m_designInformationPanelText, m_designInformationPanels[designPanelIndex].transform);
            designText.GetComponent<TMP_Text>().text = defenseStatsList[2] + " x" + defenseStatsList[1];
            designText.transform.localPosition = new Vector3(0, startY-spaceSizeY*counter++, 0);  
        }

        foreach(List<string> passiveStatsList in m_listOfDesigns[index].GetPassiveAdditionsDictionary())
        {
            GameObject designText = Instantiate(m_designInformationPanelText, m_designInformationPanels[designPanelIndex].transform);
            designText.GetComponent<TMP_Text>().text = passiveStatsList[2] + " x" + passiveStatsList[1];
            designText.transform.localPosition = new Vector3(0, startY-spaceSizeY*counter++, 0);  
        }
    }

    /// <summary>
    /// Shows the selected design in the large panel: its name, up to fifteen addition icons with
    /// their counts, and its stats. If page*5+slot is not a real design, the blank view is shown
    /// instead.
    /// </summary>
    public void SetDesignInformation()
    {
        if(m_page*5+m_currentButtonSelected >= m_listOfDesigns.Count ||
           m_page*5+m_currentButtonSelected < 0)
        {
            SetBlankDesignInformation();
            return;
        }
        AssemblyLineDesignInformationLogic assemblyLineDesignInfo = m_listOfDesigns[m_page*5+m_currentButtonSelected];

        // Setting the design name
        m_shipDesignNameText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetShipDesignName();

        // Getting all the additions and passive additions 
        List<string> paths = new List<string>{  "ImageOne", "ImageTwo", "ImageThree", "ImageFour", "ImageFive",
                                                "ImageSix", "ImageSeven", "ImageEight", "ImageNine", "ImageTen",
                                                "ImageEleven", "ImageTwelve", "ImageThirteen", "ImageFourteen", "ImageFifteen"};

        // Each entry pairs with the image at the same position in paths; both lists must stay
        // fifteen long, in the same order as the children of the additions panel.
        List<string> textPaths = new List<string>{  "ImageOne/AdditionOneText", "ImageTwo/AdditionTwoText", "ImageThree/AdditionThreeText", "ImageFour/AdditionFourText", "ImageFive/AdditionFiveText",
                                                    "ImageSix/AdditionSixText", "ImageSeven/AdditionSevenText", "ImageEight/AdditionEightText", "ImageNine/AdditionNineText", "ImageTen/AdditionTenText",
                                                    "ImageEleven/AdditionElevenText", "ImageTwelve/AdditionTwelveText", "ImageThirteen/AdditionThirteenText", "ImageFourteen/AdditionFourteenText", "ImageFifteen/AdditionFifteenText"};

        // Shared by all three loops, so weapons take the first slots, then defenses, then
        // passives. With 4 weapons, 2 defenses and 1 passive, slots 0–6 are filled and 7–14
        // hidden.
        int count = 0;

        foreach(List<string> weaponStatsList in assemblyLineDesignInfo.GetWeaponAdditionsDictionary())
        {
            if(count >= 15)
            {
                break;
            }

            Transform weaponAddition = m_additionsPanel.transform.Find(paths[count]);
            // Each kind loads its sprite from its own Resources folder, named by item 0 of the
            // entry.
            weaponAddition.GetComponent<Image>().sprite = Resources.Load<Sprite>("Weapons/" + weaponStatsList[0]);
            weaponAddition.gameObject.SetActive(true);

            Transform quantityPanel = m_additionsPanel.transform.Find(textPaths[count]);
            quantityPanel.GetComponent<TMP_Text>().text = weaponStatsList[1];
            quantityPanel.gameObject.SetActive(true);

            count++;
        }

        foreach(List<string> defenseStatsList in assemblyLineDesignInfo.GetDefenseAdditionsDictionary())
        {
            if(count >= 15)
            {
                break;
            }
            
            Transform defenseAddition = m_additionsPanel.transform.Find(paths[count]);
            defenseAddition.GetComponent<Image>().sprite = Resources.Load<Sprite>("Defenses/" + defenseStatsList[0]);
            defenseAddition.gameObject.SetActive(true);

            Transform quantityPanel = m_additionsPanel.transform.Find(textPaths[count]);
            quantityPanel.GetComponent<TMP_Text>().text = defenseStatsList[1];
            quantityPanel.gameObject.SetActive(true);

            count++;
        }

        foreach(List<string> passiveStatsList in assemblyLineDesignInfo.GetPassiveAdditionsDictionary())
        {
            if(count >= 15)
            {
                break;
            }
            
            Transform passiveAddition = m_additionsPanel.transform.Find(paths[count]);
            passiveAddition.GetComponent<Image>().sprite = Resources.Load<Sprite>("PassiveAdditions/" + passiveStatsList[0]);
            passiveAddition.gameObject.SetActive(true);

            Transform quantityPanel = m_additionsPanel.transform.Find(textPaths[count]);
            quantityPanel.GetComponent<TMP_Text>().text = passiveStatsList[1];
            quantityPanel.gameObject.SetActive(true);

            count++;
        }

        // Hides the slots left over from a design that had more additions than this one.
        for(int i = count; i < 15; i++)
        {
            m_additionsPanel.transform.Find(paths[i]).gameObject.SetActive(false);
            m_additionsPanel.transform.Find(textPaths[i]).gameObject.SetActive(false);
        }

        // Called only after the range check above, which SetShipsStatsPanel relies on because it
        // does no check of its own.
        SetShipsStatsPanel();
        
        // The count and costs belong to the previous design, so they go back to zero until the
        // player enters a new count.
        m_numberOfShipsInputField.GetComponent<TMP_InputField>().text = "0";
        m_totalTimeText.GetComponent<TMP_Text>().text = "0";
        m_oreText.GetComponent<TMP_Text>().text = "0";
        m_darkMatterText.GetComponent<TMP_Text>().text = "0";
        m_preniumText.GetComponent<TMP_Text>().text = "0";
    }

    // Set the ships stat panels
    public void SetShipsStatsPanel()
    {
        // No range check: the caller must already have confirmed that m_page*5 +
        // m_currentButtonSelected is a valid index.
        AssemblyLineDesignInformationLogic assemblyLineDesignInfo = m_listOfDesigns[m_page*5+m_currentButtonSelected];
        m_totalAttackText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetTotalAttack();
        m_totalPrecision.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetTotalPrecision();
        m_totalShieldsText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetTotalShields();
        m_totalIntegrityText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetTotalIntegrity();
        m_totalMovementText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetTotalMovement();
        m_totalDefense.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetTotalDefense();
        m_totalManeuverabilityText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetTotalManeuverability();
        m_totalDarkMatterStorageText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetTotalDarkMatterStorage();

        m_mechanicalShieldReductionText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetMechanicalShieldsReduction();
        m_thermalShieldReductionText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetThermalShieldsReduction();
        m_electromagneticShieldReductionText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetElectromagneticShieldsReduction();
        m_explosiveShieldReductionText.GetComponent<TMP_Text>().text = assemblyLineDesignInfo.GetExplosiveShieldsReduction();
    }

    /// <summary>
    /// Sets the panel to a neutral state: a placeholder name, all fifteen addition slots hidden,
    /// and every stat, count and cost shown as zero.
    /// </summary>
    public void SetBlankDesignInformation()
    {
        // Setting the design name
        m_shipDesignNameText.GetComponent<TMP_Text>().text = "No Design Selected";

        // Getting all the additions and passive additions 
        List<string> paths = new List<string>{  "ImageOne", "ImageTwo", "ImageThree", "ImageFour", "ImageFive",
                                                "ImageSix", "ImageSeven", "ImageEight", "ImageNine", "ImageTen",
                                                "ImageEleven", "ImageTwelve", "ImageThirteen", "ImageFourteen", "ImageFifteen"};

        List<string> textPaths = new List<string>{  "ImageOne/AdditionOneText", "ImageTwo/AdditionTwoText", "ImageThree/AdditionThreeText", "ImageFour/AdditionFourText", "ImageFive/AdditionFiveText",
                                                    "ImageSix/AdditionSixText", "ImageSeven/AdditionSevenText", "ImageEight/AdditionEightText", "ImageNine/AdditionNineText", "ImageTen/AdditionTenText",
                                                    "ImageEleven/AdditionElevenText", "ImageTwelve/AdditionTwelveText", "ImageThirteen/AdditionThirteenText", "ImageFourteen/AdditionFourteenText", "ImageFifteen/AdditionFifteenText"};

        // Precaution, in case that the number of additions added are less than 15
        for(int i = 0; i < 15; i++)
        {
            m_additionsPanel.transform.Find(paths[i]).gameObject.SetActive(false);
            m_additionsPanel.transform.Find(textPaths[i]).gameObject.SetActive(false);
        }

        m_totalAttackText.GetComponent<TMP_Text>().text = "0";
        m_totalPrecision.GetComponent<TMP_Text>().text = "0";
        m_totalShieldsText.GetComponent<TMP_Text>().text = "0";
        m_totalIntegrityText.GetComponent<TMP_Text>().text = "0";
        m_totalMovementText.GetComponent<TMP_Text>().text = "0";
        m_totalDefense.GetComponent<TMP_Text>().text = "0";
        m_totalManeuverabilityText.GetComponent<TMP_Text>().text = "0";
        m_totalDarkMatterStorageText.GetComponent<TMP_Text>().text = "0";

        m_mechanicalShieldReductionText.GetComponent<TMP_Text>().text = "0";
        m_thermalShieldReductionText.GetComponent<TMP_Text>().text = "0";
        m_electromagneticShieldReductionText.GetComponent<TMP_Text>().text = "0";
        m_explosiveShieldReductionText.GetComponent<TMP_Text>().text = "0";
        
        m_numberOfShipsInputField.GetComponent<TMP_InputField>().text = "0";
        m_totalTimeText.GetComponent<TMP_Text>().text = "0";
        m_oreText.GetComponent<TMP_Text>().text = "0";
        m_darkMatterText.GetComponent<TMP_Text>().text = "0";
        m_preniumText.GetComponent<TMP_Text>().text = "0";
    }

    /// <summary>
    /// Limits the typed count to what the player can afford and fills in the total time and costs.
    /// Example: with 1000 ore at 300 per ship (3 ships), 500 dark matter at 100 per ship (5) and a
    /// prenium cost of 0 (no limit), the cap is 3, so typing 10 becomes 3.
    /// </summary>
    public void OnNumberOfShipsChange()
    {
        int designIndex = m_page*5 + m_currentButtonSelected;
        if(designIndex >= 0 && designIndex < m_listOfDesigns.Count)
        {
            AssemblyLineDesignInformationLogic assemblyLineDesignInfo = m_listOfDesigns[designIndex];

            // The amounts the player holds are parsed from the resource panel's display text. A
            // resource the design costs none of sets no limit, and text that is not an integer
            // throws FormatException.
            int totalNumberOfShipsBasedOnOre = assemblyLineDesignInfo.GetOrePerShip() == 0 ? int.MaxValue : int.Parse(m_resourcesLogic.m_oreText.text)/assemblyLineDesignInfo.GetOrePerShip();
            int totalNumberOfShipsBasedOnDarkMatter = assemblyLineDesignInfo.GetDarkMatterPerShip() == 0 ? int.MaxValue : int.Parse(m_resourcesLogic.m_darkMatterText.text)/assemblyLineDesignInfo.GetDarkMatterPerShip();
            // Keeps the smaller of the ore and dark-matter limits.
            totalNumberOfShipsBasedOnDarkMatter = totalNumberOfShipsBasedOnDarkMatter > totalNumberOfShipsBasedOnOre ? totalNumberOfShipsBasedOnOre : totalNumberOfShipsBasedOnDarkMatter;

            int totalNumberOfShipsBasedOnPrenium = assemblyLineDesignInfo.GetPreniumPerShip() == 0 ? int.MaxValue : int.Parse(m_resourcesLogic.m_preniumText.text)/assemblyLineDesignInfo.GetPreniumPerShip();
            // Despite its name, this now holds the smallest of all three limits and serves as the
            // overall cap.
            totalNumberOfShipsBasedOnPrenium = totalNumberOfShipsBasedOnDarkMatter > totalNumberOfShipsBasedOnPrenium ? totalNumberOfShipsBasedOnPrenium : totalNumberOfShipsBasedOnDarkMatter;

            int numberOfShips;
            // Text that is not a number, or a count of zero or less, resets the field to "0", and
            // zero totals are shown.
            if(int.TryParse(m_numberOfShipsInputField.GetComponent<TMP_InputField>().text, out numberOfShips) && numberOfShips > 0)
            {
                if(numberOfShips > totalNumberOfShipsBasedOnPrenium)
                {
                    numberOfShips = totalNumberOfShipsBasedOnPrenium;
                }
                m_numberOfShipsInputField.GetComponent<TMP_InputField>().text = numberOfShips.ToString();
            }
            else
            {
                numberOfShips = 0;
                m_numberOfShipsInputField.GetComponent<TMP_InputField>().text = "0";
            }
            
            // The total time is cast to whole seconds and shown as days:hours:minutes:seconds; 3
            // ships at 1500 seconds each give 4500 seconds, which shows as "0:01:15:00".
            System.TimeSpan t = System.TimeSpan.FromSeconds((int)(numberOfShips * assemblyLineDesignInfo.GetTimePerShip()));
            m_totalTimeText.GetComponent<TMP_Text>().text = t.ToString(@"d\:hh\:mm\:ss");

            m_oreText.GetComponent<TMP_Text>().text = (numberOfShips * assemblyLineDesignInfo.GetOrePerShip()).ToString(); 
            m_darkMatterText.GetComponent<TMP_Text>().text = (numberOfShips * assemblyLineDesignInfo.GetDarkMatterPerShip()).ToString(); 
            m_preniumText.GetComponent<TMP_Text>().text = (numberOfShips * assemblyLineDesignInfo.GetPreniumPerShip()).ToString(); 

        }
    }

    /// <summary>
    /// The keys of the incoming dictionary are not used; each value is turned into a string-keyed
    /// dictionary and passed to the design constructor. Afterwards the buttons for the current page
    /// are redrawn.
    /// </summary>
    void ParseDesigns(Dictionary<string, object> designsDictionary)
    {
        Debug.Log(designsDictionary);
        foreach(KeyValuePair<string, System.Object> designEntry in designsDictionary)
        {
            Debug.Log(JsonConvert.SerializeObject(designEntry.Value));
            AssemblyLineDesignInformationLogic assemblyLineDesignInfo = new AssemblyLineDesignInformationLogic(JsonConvert.DeserializeObject<Dictionary<string, System.Object>>(JsonConvert.SerializeObject(designEntry.Value)));
            // Designs are appended after the ones already held: a pushed design adds to the list,
            // while GetDesigns empties it first, so a reload replaces it.
            m_listOfDesigns.Add(assemblyLineDesignInfo);
        }
        SetDesignButtons();
    }

    /// <summary>
    /// Blocking request for every design. On a "-1" reply the list is left untouched, so the old
    /// designs stay on screen.
    /// </summary>
    public void GetDesigns()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("type", "get/designs");
        data.Add("token", NetworkingLogic.m_authenticationToken);
        string returnBuffer =  NetworkingLogic.SendAndReceiveData(data);

        if(returnBuffer != "-1")
        {
            Dictionary<string, System.Object> shipDesignsDictionary = JsonConvert.DeserializeObject<Dictionary<string, System.Object>>(returnBuffer); 
            // Cleared only after a good reply, just before ParseDesigns appends the new set.
            m_listOfDesigns.Clear();
            ParseDesigns(shipDesignsDictionary);
        }
    }

    // This is reset the ship build after the server sends showing that everything is ready
    public void ResetShipBuild(ShipsInBuildPanelLogic shipsInBuildPanel)
    {
        // Uses the panel's m_index as its position in the array. Each later entry moves up one
        // place; with 4 panels and slot 1 finished, 1 takes 2, 2 takes 3, and 3 is cleared.
        for(int i = shipsInBuildPanel.m_index; i < m_shipsBeingBuiltPanel.Length-1; i++)
        {
            m_shipsBeingBuiltPanel[i].ReceiveShipBuildInfo(m_shipsBeingBuiltPanel[i+1]);
        }
        m_shipsBeingBuiltPanel[m_shipsBeingBuiltPanel.Length-1].Reset();
    }

    /// <summary>
    /// Fills the build panels in the order the server lists the builds. Panels past the end of the
    /// list are left as they were, and the list must not hold more entries than there are panels.
    /// </summary>
    public void UpdateShipsBeingBuiltPanel()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("type", "get/ship_building_times");
        data.Add("token", NetworkingLogic.m_authenticationToken);
        string returnBuffer =  NetworkingLogic.SendAndReceiveData(data);
        if(returnBuffer != "-1")
        {
            // Will receive a list of dictionaries
            List<object> shipsBeingBuildTimeList = JsonConvert.DeserializeObject<List<object>>(returnBuffer);
            int index = 0;
            foreach(object shipsBuildTimeObject in shipsBeingBuildTimeList)
            {
                // Each entry is serialized and read again as a string-to-string dictionary, which
                // is the form ShipsInBuildPanelLogicInit takes.
                Dictionary<string, string> shipsBuildTimeDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(shipsBuildTimeObject));
                // Each panel also gets this object and the resources panel, which lets it call
                // back, for example into ResetShipBuild.
                m_shipsBeingBuiltPanel[index].ShipsInBuildPanelLogicInit(shipsBuildTimeDict, this, m_resourcesLogic);
                index++;
            }
        }
    }

    // Code to disable the ship design
    public void DisableShipDesign(int index)
    {
        // Invalid 
        if(index < 0 || index >= m_listOfDesigns.Count)
        {
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("type", "cancel/disable_ship_design");
        data.Add("token", NetworkingLogic.m_authenticationToken);
        data.Add("ship_design_name", m_listOfDesigns[index].GetShipDesignName());
        string returnBuffer =  NetworkingLogic.SendAndReceiveData(data);
        if(returnBuffer != "-1")
        {   
            // GetDesigns replaces m_listOfDesigns with the designs still enabled.
            GetDesigns();

            // Updating the information 
            if(m_currentButtonSelected >= m_listOfDesigns.Count)
            {
                m_currentButtonSelected--;
                
            }
            SetDesignInformation();
        }
    }

}
