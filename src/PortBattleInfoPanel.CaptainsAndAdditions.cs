/*
 * Fills part of a port battle info panel: captain portraits with rank and level for both sides,
 * fades for those portraits, and the weapon and defense addition slots of an attack action. Each
 * attacking or defending public method only picks that side's fields and passes them to a shared
 * helper, so both sides behave the same. The alpha helpers change only a portrait's alpha and keep
 * its colour. A caller fades a portrait in by zeroing it, stepping it, then forcing it to full.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Net.Sockets;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public partial class PortBattleInfoPanel : MonoBehaviour
{
    /// <summary>
    /// Slot i shows addition i of the matching list in SetAdditionSlots, so the array length caps
    /// how many additions can appear.
    /// </summary>
    public PortBattleWeaponInfoPanelLogic[] m_attackingFleetWeaponPrefabs;
    public PortBattleDefenseInfoPanelLogic[] m_defendingFleetDefensePrefabs;

    public Image m_attackingCaptainImage;
    public Image m_defendingCaptainImage;

    public TMP_Text m_attackingCaptainRank;
    public TMP_Text m_attackingCaptainLevel;

    public TMP_Text m_defendingCaptainRank;
    public TMP_Text m_defendingCaptainLevel;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    void SetFleetCaptainInfo(PortBattleFleetLogic fleet, Image captainImage, TMP_Text captainRank, TMP_Text captainLevel)
    {
        // The sprite path is built from the captain id, so a portrait must exist under a Resources
        // folder at Captains/Face, named by that id.
        captainImage.sprite = Resources.Load<Sprite>("Captains/Face/" + fleet.GetCaptainId());
        captainRank.text = fleet.GetCaptainRank();
        captainLevel.text = fleet.GetCaptainLevel();
    }


    public void SetAttackingCaptainInfo(PortBattleFleetLogic fleet)
    {
        SetFleetCaptainInfo(fleet, m_attackingCaptainImage, m_attackingCaptainRank, m_attackingCaptainLevel);
    }

    public void SetDefendingCaptainInfo(PortBattleFleetLogic fleet)
    {
        SetFleetCaptainInfo(fleet, m_defendingCaptainImage, m_defendingCaptainRank, m_defendingCaptainLevel);
    }


    void ZeroFleetCaptainImageAlpha(Image captainImage)
    {
        Color prevColor = captainImage.color;
        captainImage.color = new Color(prevColor.r, prevColor.g, prevColor.b, 0.0f);
    }

    public void ZeroAttackingCaptainPortraitAlpha()
    {
        ZeroFleetCaptainImageAlpha(m_attackingCaptainImage);
    }

    public void ZeroDefendingCaptainPortraitAlpha()
    {
        ZeroFleetCaptainImageAlpha(m_defendingCaptainImage);
    }


    public void IncrementFleetCaptainImageAlpha(Image captainImage)
    {
        Color prevColor = captainImage.color;
        // Each call adds 0.02, so going from 0 to fully opaque takes about 50 calls; Maximize then
        // sets exactly 1.
        captainImage.color = new Color(prevColor.r, prevColor.g, prevColor.b, prevColor.a + 0.02f);
    }

    public void IncrementAttackingCaptainPortraitAlpha()
    {
        IncrementFleetCaptainImageAlpha(m_attackingCaptainImage);
    }

    public void IncrementDefendingCaptainPortraitAlpha()
    {
        IncrementFleetCaptainImageAlpha(m_defendingCaptainImage);
    }


    public void MaximizeFleetCaptainImageAlpha(Image captainImage)
    {
        Color prevColor = captainImage.color;
        captainImage.color = new Color(prevColor.r, prevColor.g, prevColor.b, 1.0f);
    }

    public void MaximizeAttackingCaptainPortraitAlpha()
    {
        MaximizeFleetCaptainImageAlpha(m_attackingCaptainImage);
    }

    public void MaximizeDefendingCaptainPortraitAlpha()
    {
        MaximizeFleetCaptainImageAlpha(m_defendingCaptainImage);
    }


    public void SetAdditionSlots(FleetToFleetAttackActionLogic action)
    {
        List<PortBattleWeaponAdditionLogic> attackingAdditions = action.GetAttackingAdditions();
        // Runs up to the smaller of the list length and the slot count; with 5 additions and 4
        // slots, the fifth addition is not shown.
        for(int i = 0; i < attackingAdditions.Count && i < m_attackingFleetWeaponPrefabs.Length; i++)
        {
            m_attackingFleetWeaponPrefabs[i].m_weaponImage.sprite = Resources.Load<Sprite>("Weapons/" + attackingAdditions[i].GetWeapon());
            // The image and count text are activated again because an earlier call may have hidden
            // this slot through SetInactive.
            m_attackingFleetWeaponPrefabs[i].m_weaponImage.gameObject.SetActive(true);

            m_attackingFleetWeaponPrefabs[i].m_weaponCountText.text = attackingAdditions[i].GetNumberOfWeapons();
            m_attackingFleetWeaponPrefabs[i].m_weaponCountText.gameObject.SetActive(true);

            // The hit rate goes only into the tooltip text; its panel stays hidden until the
            // pointer enters the slot.
            m_attackingFleetWeaponPrefabs[i].m_weaponHitRateText.text = attackingAdditions[i].GetHitPercentage() + "%";
        }

        // Hides the leftover slots: with 2 additions and 4 slots, slots 2 and 3 are cleared. When
        // the additions fill every slot, this loop does not run.
        for(int i = attackingAdditions.Count; i < m_attackingFleetWeaponPrefabs.Length; i++)
        {
            m_attackingFleetWeaponPrefabs[i].SetInactive();
        }

        List<PortBattleDefenseAdditionLogic> defendingAdditions = action.GetDefendingAdditions();
        for(int i = 0; i < defendingAdditions.Count && i < m_defendingFleetDefensePrefabs.Length; i++)
        {
            m_defendingFleetDefensePrefabs[i].m_defenseImage.sprite = Resources.Load<Sprite>("Defenses/" + defendingAdditions[i].GetDefense());
            m_defendingFleetDefensePrefabs[i].m_defenseImage.gameObject.SetActive(true);

            m_defendingFleetDefensePrefabs[i].m_defenseCountText.text = defendingAdditions[i].GetNumberOfDefenses();
            m_defendingFleetDefensePrefabs[i].m_defenseCountText.gameObject.SetActive(true);
        }

        for(int i = defendingAdditions.Count; i < m_defendingFleetDefensePrefabs.Length; i++)
        {
            m_defendingFleetDefensePrefabs[i].SetInactive();
        }
    }
}
