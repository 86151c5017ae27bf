/*
 * Represents one inventory slot. InitItemLogic parses the id, type and count. Show picks an icon
 * and level label from the type and from arithmetic on the id, and Disable hides the slot's
 * widgets. The enums give the numeric type codes that also appear in sprite paths, such as
 * Items/9/ for captain implants. ParseItem is a static helper, independent of any slot, that turns
 * a server description of used items into a map from resource path to amount.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using System.Linq;

public class ItemLogic : MonoBehaviour
{
    // Publics
    public Image m_itemImage;
    
    public TMP_Text m_levelText;
    
    public TMP_Text m_numberOfItemsText;

    // Privates
    protected int m_itemId;

    protected ItemTypeEnum m_itemType;

    protected int m_itemCount;  

    protected bool m_isEnabled;    

    // Enums
    public enum ItemTypeEnum : ushort
    {
        /// <summary>
        /// Values start at 0 and run consecutively, so Processor is 13 and the explicit 14
        /// continues the sequence without a gap.
        /// </summary>
        Ore,
        DarkMatter,
        Prenium,
        Cash,
        Coupons,
        ShipBlueprint,
        WeaponBlueprint,
        DefenseBlueprint,
        PassiveBlueprint,
        CaptainNeuralImplant,
        MysteryBox,
        CaptainMysteryBox,
        ResourceBoost,
        Processor,
        // Types named by the inventory, shop, market and fabrication screens that have no
        // counterpart above: each gets its own value after the existing ones.
        Rocketfuel = 14,
        Powercell = 15,
        Raw_material = 16,
        Reward = 17,
        WarpCore = 18,
        MainEngine = 19,
        PortThruster = 20,
        StarboardThruster = 21,
        Equipment = 22,
        ITEM_TYPE_TIME_SAVE = 23,
        ITEM_TYPE_BUILDING = 24,
        ITEM_TYPE_FIGHTER = 25,
        ITEM_TYPE_BOMBER = 26,
        ITEM_TYPE_DESTROYER = 27,
        ITEM_TYPE_CRUISER = 28,
        // Other names those screens use for types listed above.
        Blueprint = ShipBlueprint,
        Blueprints = ShipBlueprint,
        Passive = PassiveBlueprint,
        Captain = CaptainNeuralImplant,
        CaptainItem = CaptainNeuralImplant,
        All = 255,
    }

    // just in case we need to make proccessors that can level themselves up indefinetly
    public enum ProcessorTypeEnum : ushort
    {
        Accuracy,
        Reflex,
        SleightOfHand,
        Volatility,
        Willpower,
        None = 255,
    }
    // Publics methods
    public ItemLogic InitItemLogic(string itemId, Dictionary<string, string> itemDictionary)
    {
        // Throws if a key is missing or if the id or count is not an integer. No range check is
        // made on item_type, so an unlisted number still casts.
        m_itemId = int.Parse(itemId);
        m_itemType = (ItemTypeEnum)int.Parse(itemDictionary["item_type"]);
        m_itemCount = int.Parse(itemDictionary["number_of_items"]);
        return this;
    }

    public int GetItemId()
    {
        return m_itemId;
    }

    public ItemTypeEnum GetItemType()
    {
        return m_itemType;
    }

    public int GetItemCount()
    {
        return m_itemCount;
    }

    public void SetItemCount(int newItemCount)
    {
        m_itemCount = newItemCount;
    }

    public int DecreaseItemCount(int itemsUsed)
    {
        // Returns the count after subtraction, e.g. 5 held and 2 used leave and return 3.
        return m_itemCount -= itemsUsed;
    }

    public void Show()
    {
        int descriptionMagnitude;
        // magnitude of item id
        if (m_itemType == ItemTypeEnum.CaptainNeuralImplant)
        {
            // For captain implants the id is split: id 12345 gives sprite 1234 % 10000 + 100 =
            // 1334 under Items/9/, and level 12345 % 10 + 1 = 6.
            descriptionMagnitude = ((m_itemId / 10) % 10000) + 100;
            m_itemImage.sprite = Resources.Load<Sprite>("Items/"+ (ushort)m_itemType + "/" + descriptionMagnitude);
            m_itemImage.gameObject.SetActive(true);
            m_levelText.text = ((m_itemId % 10)+1).ToString();
            m_levelText.gameObject.SetActive(true);
        }
        else if (m_itemType == ItemTypeEnum.MysteryBox)
        {
            // Every mystery box uses sprite 300000, and the level is the id's offset from 300000
            // plus one, e.g. id 300002 shows level 3.
            m_itemImage.sprite = Resources.Load<Sprite>("Items/"+ (ushort)m_itemType + "/" + 300000);
            m_itemImage.gameObject.SetActive(true);
            m_levelText.text = ((m_itemId % 300000) + 1).ToString();
            m_levelText.gameObject.SetActive(true);
        }
        else if (m_itemType == ItemTypeEnum.ShipBlueprint)
        {
            // replace the height of the square with the width, the width of the square with the height, preserving proportion
            string spriteName = "Items/"+ (ushort)m_itemType + "/" + m_itemId;
            Sprite sprite = Resources.Load<Sprite>(spriteName);
            // If no sprite is found, the image is still shown, keeping whatever sprite it had.
            if (sprite != null)
            {
                // Fits the sprite in an 80-unit square while keeping its aspect, e.g. 160 by 40
                // becomes 80 by 20 and 40 by 160 becomes 20 by 80.
                if (sprite.rect.width > sprite.rect.height)
                {
                    m_itemImage.GetComponent<RectTransform>().sizeDelta = new Vector2(80, sprite.rect.height * 80 / sprite.rect.width);      
                }
                else
                {
                    m_itemImage.GetComponent<RectTransform>().sizeDelta = new Vector2(sprite.rect.width * 80 / sprite.rect.height, 80);    
                }
                m_itemImage.sprite = sprite;
            }
            m_itemImage.gameObject.SetActive(true);
            m_levelText.gameObject.SetActive(false);
        }
        else if (m_itemType == ItemTypeEnum.WeaponBlueprint || m_itemType == ItemTypeEnum.DefenseBlueprint || m_itemType == ItemTypeEnum.PassiveBlueprint)
        {
            // These blueprints use the item id itself as the sprite name and show no level.
            m_itemImage.sprite = Resources.Load<Sprite>("Items/"+ (ushort)m_itemType + "/" + m_itemId);
            m_itemImage.gameObject.SetActive(true);
            m_levelText.gameObject.SetActive(false);

        }
        else if (m_itemType == ItemTypeEnum.Processor)
        {
            // Processor ids encode sprite and level in steps of five, e.g. id 400012 gives sprite
            // 12 / 5 = 2 and level 12 % 5 + 1 = 3.
            descriptionMagnitude = ((m_itemId % 400000) / 5) ;
            m_itemImage.sprite = Resources.Load<Sprite>("Items/"+ (ushort)m_itemType + "/" + descriptionMagnitude);
            m_itemImage.gameObject.SetActive(true);
            m_levelText.text = ((m_itemId % 5) + 1).ToString();
            m_levelText.gameObject.SetActive(true);

        }
        else
        {
            // Any other type returns here, so the slot counts as enabled but its image, level and
            // count text are left as they were.
            m_isEnabled = true;
            return;
        }
        // Only the branches above reach this, so only they show the stack count.
        m_numberOfItemsText.text = GetItemCount().ToString();
        m_numberOfItemsText.gameObject.SetActive(true);
        m_isEnabled = true;
    }

    public static Dictionary<string, string> ParseItem(Dictionary<string, object> itemsUsedData)
    {
        // various item types; this allows one function to deal with a variety of paths
        // also, not all descriptions of items coming in will just have one key-value pair,
        // so we have to parse accordingly
        Dictionary<string, string> itemTypeWithNumberOfItems = new Dictionary<string, string>();
        // Keys are built from the input and Dictionary.Add throws on a duplicate, so two entries
        // that resolve to the same path fail the whole call.
        foreach (KeyValuePair<string, object> item in itemsUsedData)
        {
            if (item.Key == "ore")
            {
                // Raw resources map to a fixed Materials path, with the amount kept as its JSON
                // text, e.g. ore 250 gives Materials/Ore/Ore with "250".
                itemTypeWithNumberOfItems.Add(
                    "Materials" + "/" +
                    "Ore" + "/" +
                    "Ore",
                    JsonConvert.SerializeObject(item.Value)
                );
            }
            else if (item.Key == "dark_matter")
            {
                itemTypeWithNumberOfItems.Add(
                    "Materials" + "/" +
                    "DarkMatter" + "/" +
                    "DarkMatter",
                    JsonConvert.SerializeObject(item.Value)
                );

            }
            else if (item.Key == "prenium")
            {
                itemTypeWithNumberOfItems.Add(
                    "Materials" + "/" +
                    "Prenium" + "/" +
                    "Prenium",
                    JsonConvert.SerializeObject(item.Value)
                );
            }
            else if (item.Key == "used_blueprint")
            {
                // The value is cast to string and used as both key and amount, so it must be a
                // JSON string.
                itemTypeWithNumberOfItems.Add(
                    (string)item.Value,
                    (string)item.Value
                );
            }
            else if (item.Key == "used_captain")
            {
                itemTypeWithNumberOfItems.Add(
                    (string)item.Value,
                    (string)item.Value
                );
            }
            else if (item.Key.Contains("blueprint"))
            {
                // The nested object must carry item_type, item_id and number_of_items; e.g. type
                // 6, id 42 and count 2 give Items/6/42 with "2".
                Dictionary<string, string> itemDescription = JsonConvert.DeserializeObject<Dictionary<string, string>>
                (
                    JsonConvert.SerializeObject(item.Value)
                );
                itemTypeWithNumberOfItems.Add(
                    "Items" + "/" +
                    itemDescription["item_type"] + "/" +
                    itemDescription["item_id"],
                    itemDescription["number_of_items"]
                );
            }
            else
            {
                // Any key not matched above is read the same way as a blueprint entry, so every
                // such value must be an object with those three fields.
                Dictionary<string, string> itemDescription = JsonConvert.DeserializeObject<Dictionary<string, string>>
                (
                    JsonConvert.SerializeObject(item.Value)
                );
                itemTypeWithNumberOfItems.Add(
                    "Items" + "/" +
                    itemDescription["item_type"] + "/" +
                    itemDescription["item_id"],
                    itemDescription["number_of_items"]
                );
            }
        }
        return itemTypeWithNumberOfItems;
    }

    public void Disable()
    {
        // Hides all three widgets without clearing their contents.
        m_itemImage.gameObject.SetActive(false);
        m_levelText.gameObject.SetActive(false);
        m_numberOfItemsText.gameObject.SetActive(false);
        m_isEnabled = false;
    }
}
