/*
 * Sets up one defense building on the port battle grid from its data entry. It picks the sprite
 * for the building's type and places it at its grid coordinates scaled by the block size.
 * InitPortBattleBuildingByType returns the same component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public partial class PortBattleBuildingLogic : MonoBehaviour
{
    private PortBattleGridLogic m_parent;

    public Image m_buildingImage;
    public Image m_buildingHealthImage;
    public TMP_Text m_buildingDamageText;

    private int m_sizeOfBlock;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public PortBattleBuildingLogic InitPortBattleBuildingByType(Dictionary<string, object> buildingData, int sizeOfBlock)
    {
        // Fetch/assing defense building sprites
        BuildingLogic.BuildingType buildingType = (BuildingLogic.BuildingType) (ushort) int.Parse(JsonConvert.SerializeObject(buildingData["building_type"]));
        m_buildingImage.sprite = Resources.Load<Sprite>("Buildings/" + BuildingLogic.s_buildingTypeToPath[buildingType]);


        Dictionary<string, int> coordinate = JsonConvert.DeserializeObject<Dictionary<string, int>>(JsonConvert.SerializeObject(buildingData["coordinates"]));

        m_sizeOfBlock = sizeOfBlock;

        // Grid coordinates are shifted by 12, scaled by the block size, then moved back half a
        // block. With size 40, x = 15 gives (15 - 12) * 40 - 20 = 100 and x = 12 gives -20.
        // Integer division drops the half for an odd size: 41 / 2 is 20.
        int xCoord = (coordinate["x"] - 12) * m_sizeOfBlock - m_sizeOfBlock / 2;
        int yCoord = (coordinate["y"] - 12) * m_sizeOfBlock - m_sizeOfBlock / 2;

        transform.localPosition = new Vector3(xCoord, yCoord, 0);

        return this;
    }
}
