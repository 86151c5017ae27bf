/*
 * Rebuilds the shop each time its object is enabled. It fetches every item from the server, makes
 * one hidden card per item, and files each card both in the all-items list and in its category's
 * list. A category click hides the cards of the current page, then shows up to eight cards of the
 * chosen category on a grid of four columns and two rows. The current category and page are shared
 * by the hide and show steps, so hiding must happen before either changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class GalacticShopLogic : MonoBehaviour
{
    /// <summary>
    /// Category values arrive from the server as shop_item_type. All selects the list that holds
    /// every card.
    /// </summary>
    public enum ShopItemTypeEnum: ushort
    {
        Blueprint = 0,
        Captain = 1,
        Equipment = 2,
        Consumable = 3,
        Event = 4,
        All = 255
    }
    
    public ResourcesLogic m_resourcesLogic;
    private Dictionary<ItemLogic.ItemTypeEnum, ShopItemTypeEnum> m_itemTypeToShopItemTypeMap;
    /// <summary>
    /// These values are the same list objects as the fields below, so a card added through the map
    /// appears in the matching field.
    /// </summary>
    private Dictionary<ShopItemTypeEnum, List<ShopItemLogic>> m_shopItemTypeToShopItemListMap;

    public GameObject m_shopItemsPanel;
    public ShopItemLogic m_shopItemPrefab;

    private List<ShopItemLogic> m_allItemsList;
    private List<ShopItemLogic> m_blueprintItemsList;
    private List<ShopItemLogic> m_captainItemsList;
    private List<ShopItemLogic> m_equipmentItemsList;
    private List<ShopItemLogic> m_consumableItemsList;
    private List<ShopItemLogic> m_eventItemsList;

    /// <summary>
    /// Category whose page is on screen; TurnOffCurrentShopItems reads it to know which cards to
    /// hide.
    /// </summary>
    private ShopItemTypeEnum m_currentShopType;
    /// <summary>
    /// Index of the eight-card page on screen; page p covers list indexes 8p to 8p+7.
    /// </summary>
    private int m_currentPage;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Creating new maps and lists on every enable means each visit starts with empty lists before
    /// the fetch fills them.
    /// </summary>
    void OnEnable()
    {
        m_itemTypeToShopItemTypeMap = new Dictionary<ItemLogic.ItemTypeEnum, ShopItemTypeEnum>
        {
            {ItemLogic.ItemTypeEnum.All, ShopItemTypeEnum.All},
            {ItemLogic.ItemTypeEnum.WarpCore, ShopItemTypeEnum.Blueprint},
            {ItemLogic.ItemTypeEnum.MainEngine, ShopItemTypeEnum.Blueprint},
            {ItemLogic.ItemTypeEnum.PortThruster, ShopItemTypeEnum.Blueprint},
            {ItemLogic.ItemTypeEnum.StarboardThruster, ShopItemTypeEnum.Blueprint},
            {ItemLogic.ItemTypeEnum.Captain, ShopItemTypeEnum.Captain},
            {ItemLogic.ItemTypeEnum.Equipment, ShopItemTypeEnum.Equipment}
        };
        
        m_allItemsList = new List<ShopItemLogic>();
        m_blueprintItemsList = new List<ShopItemLogic>();
        m_captainItemsList = new List<ShopItemLogic>();
        m_equipmentItemsList = new List<ShopItemLogic>();
        m_consumableItemsList = new List<ShopItemLogic>();
        m_eventItemsList = new List<ShopItemLogic>();

        m_shopItemTypeToShopItemListMap = new Dictionary<ShopItemTypeEnum, List<ShopItemLogic>>
        {
            {ShopItemTypeEnum.All, m_allItemsList},
            {ShopItemTypeEnum.Blueprint, m_blueprintItemsList},
            {ShopItemTypeEnum.Captain, m_captainItemsList},
            {ShopItemTypeEnum.Equipment, m_equipmentItemsList},
            {ShopItemTypeEnum.Consumable, m_consumableItemsList},
            {ShopItemTypeEnum.Event, m_eventItemsList}
        };

        // Reset before the fetch so the first category click hides and shows page 0 of the All
        // list.
        m_currentPage = 0;
        m_currentShopType = ShopItemTypeEnum.All;

        // The last visit's cards go, or they would stay beside the new page.
        ICommonFunctions.ClearChildren(m_shopItemsPanel.transform);
        // Cards must exist before the click below, which shows the first page of All.
        GetShopItems();
        OnCategoryButtonClick((int)ShopItemTypeEnum.All);
    }

    /// <summary>
    /// Sends a get/shop_items request with the session token. The returned JSON object maps keys to
    /// item records, and each record becomes one card.
    /// </summary>
    private void GetShopItems()
    {
        // Setup the dictionary that will be sent to the server.
        Dictionary<string, string> getDictionary = new Dictionary<string, string>();
        getDictionary.Add("type", "get/shop_items");
        getDictionary.Add("token", NetworkingLogic.m_authenticationToken);

        // Send the information and retrieve the information returned from the server.
        string jsonReturned = NetworkingLogic.SendAndReceiveData(getDictionary);
        Dictionary<string, object> shopItemsDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonReturned);

        // For every shop item, get the item logic, create a GameObject, set the information, and put it in the correct list.
        foreach (KeyValuePair<string, object> shopItem in shopItemsDictionary)
        {
            // Round-tripping through JSON turns the untyped record into a string dictionary, with
            // numbers becoming their text.
            Dictionary<string, string> shopItemDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Newtonsoft.Json.JsonConvert.SerializeObject(shopItem.Value));
            ShopItemLogic shopItemLogic = Instantiate(m_shopItemPrefab, m_shopItemsPanel.transform).InitShopItemLogic(shopItemDictionary, m_resourcesLogic);
            // Kept hidden until a category page selects it.
            shopItemLogic.gameObject.SetActive(false);
            m_allItemsList.Add(shopItemLogic);
            // A shop_item_type with no list in the map throws KeyNotFoundException here.
            m_shopItemTypeToShopItemListMap[shopItemLogic.GetShopItemType()].Add(shopItemLogic);
        }
    }

    /// <summary>
    /// The loop stops at the first index past the list's end. For example, with 11 cards on page 1
    /// it hides indexes 8 to 10.
    /// </summary>
    private void TurnOffCurrentShopItems()
    {
        for (int i = m_currentPage * 8; i < m_currentPage * 8 + 8; i++)
        {
            if (i < m_shopItemTypeToShopItemListMap[m_currentShopType].Count)
            {
                m_shopItemTypeToShopItemListMap[m_currentShopType][i].gameObject.SetActive(false);
            }
            else
            {
                break;
            }
        }
    }
    
    private void ChangeShopItems()
    {
        // Place new ones.
        for (int i = m_currentPage * 8; i < m_currentPage * 8 + 8; i++)
        {
            if (i < m_shopItemTypeToShopItemListMap[m_currentShopType].Count)
            {
                Component shopItemSelected = m_shopItemTypeToShopItemListMap[m_currentShopType][i];

                int index = i % 8;
                // index % 4 picks the column and index / 4 the row. Index 5 gives column 1 and row
                // 1, so x = -262 + 174 = -88 and y = 120 - 240 = -120, local to the panel.
                shopItemSelected.transform.localPosition = new Vector3(-262 + (index % 4 * 174), 120 - (index / 4 * 240));
                shopItemSelected.gameObject.SetActive(true);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// The current cards must be hidden before the type changes, because TurnOffCurrentShopItems
    /// reads m_currentShopType. The button's int is cast unchecked, so a value with no list throws
    /// when its cards are looked up.
    /// </summary>
    public void OnCategoryButtonClick(int shopItemIndex)
    {
        TurnOffCurrentShopItems();

        m_currentShopType = (ShopItemTypeEnum) shopItemIndex;

        ChangeShopItems();
    }
}
