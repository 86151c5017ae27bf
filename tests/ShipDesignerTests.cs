/*
 * Drives the ship designer through scripts given to Game.Play and checks the text it returns,
 * where a "show" command yields lines of the form "Component/field: value". Each test signs up a
 * fresh user from Game.NewUser, so designs and research from one test do not reach another. Fitted
 * builds a shared script prefix that three tests extend, so they start from a design already
 * holding a bomb and two railguns. Assertions match whole lines including the trailing newline, so
 * a field with no value appears as its bare path followed by a newline.
 */
using Xunit;

// The ship designer: hulls, equipment within the slot space, removing it, naming and submitting (issue 10).
public class ShipDesignerTests
{
    /// <summary>
    /// xUnit builds a new instance for each test method, so the server is started before every
    /// test, since each one signs up over it.
    /// </summary>
    public ShipDesignerTests() => Game.StartServer();

    /// <summary>A new player (Starter Frigate, Light Bomb, Railgun, Deflector Shield researched) fits a bomb and two railguns; each click is followed by the designer's redraw, as the scene's buttons do.</summary>
    static string Fitted()
    {
        var (email, name) = Game.NewUser();
        // Weapon type 0 is selected when the designer opens, so the first click adds the Light
        // Bomb. Switching to type 1 makes the next two clicks add railguns. That gives bomb 2 +
        // railguns 1 + 1 = 4 of the frigate's 6 slot units, which the naming test sees as 4/6.
        return Game.SignUp(email, name) + @"
            frames 10
            call ShipsButtonLogic.ToggleShipDesignerCanvas
            call AdditionPanelLogic.OnAdditionClick 0
            call AdditionPanelLogic.OnWeaponTypeClicked 1
            call AdditionPanelLogic.OnAdditionClick 0
            call AdditionPanelLogic.OnAdditionClick 0
            call DesignLogic.UpdateDesigner
            ";
    }

    [Fact]
    public void HullsByClassLockedOnesDimmedAndNotPicked()
    {
        var (email, name) = Game.NewUser();
        // Hull 1 is clicked before its panel is opened, so the test can check that a locked hull
        // is not taken into the design. IncreasePage on the cruiser class, which has a single
        // page, leaves index 0 showing.
        string shown = Game.Play(Game.SignUp(email, name) + @"
            frames 10
            call ShipsButtonLogic.ToggleShipDesignerCanvas
            call ShipPanelLogic.OnShipClick 1
            call DesignLogic.UpdateDesigner
            call ShipPanelLogic.ToggleShipInformationPanel 1
            show ShipPanelLogic
            show DesignLogic
            call ShipPanelLogic.OnShipClassClick 1
            call ShipPanelLogic.IncreasePage
            show ShipPanelLogic
            ");
        Assert.Contains("ShipPanelLogic/m_images[0]: [sprite Ships/10000/SE]\n", shown);
        Assert.Contains("ShipPanelLogic/m_images[1]: [sprite Ships/10001/SE] [dimmed]\n", shown);
        Assert.Contains("ShipPanelLogic/m_shipInformationPanels[1]/ShipNameText: Raider\n", shown);
        Assert.Contains("ShipPanelLogic/m_shipInformationPanels[1]/ArmorTypeText: Elastic\n", shown);
        Assert.Contains("ShipPanelLogic/m_shipInformationPanels[1]/IntegrityText: 80\n", shown);
        // Only panel 1 was toggled open, so no line for panel 0 may appear anywhere in the output.
        Assert.DoesNotContain("m_shipInformationPanels[0]/", shown);
        // The locked Raider was not picked: the designer keeps the Starter Frigate.
        Assert.Contains("DesignLogic/m_shipNameText: Starter Frigate\n", shown);
        // The cruisers: one page, its one hull locked.
        Assert.Contains("ShipPanelLogic/m_images[0]: [sprite Ships/20000/SE] [dimmed]\n", shown);
    }

    [Fact]
    public void WeaponInformationShowsItsConsumption()
    {
        var (email, name) = Game.NewUser();
        // Nothing is selected after opening, so the dump shows weapon type 0's panels.
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\ncall ShipsButtonLogic.ToggleShipDesignerCanvas\nshow AdditionPanelLogic\n");
        // The Light Bomb: 5 dark matter to make, 1 a shot.
        Assert.Contains("m_weaponsInformationPanels[0]/StatsPanel/DarkMatterText: 5\n", shown);
        Assert.Contains("m_weaponsInformationPanels[0]/StatsPanel/DarkMatterConsumptionText: 1\n", shown);
    }

    [Fact]
    public void DecimalsAreReadUnderACommaLocale()
    {
        var (email, name) = Game.NewUser();
        // The culture argument runs the game under a comma-decimal locale, so values such as 20.5
        // must still be parsed correctly and then printed with a comma.
        string shown = Game.Play(Game.SignUp(email, name) + @"
            frames 10
            call ShipsButtonLogic.ToggleShipDesignerCanvas
            call ShipPanelLogic.OnShipClassClick 1
            call ShipPanelLogic.ToggleShipInformationPanel 0
            show ShipPanelLogic
            call AdditionPanelLogic.OnWeaponTypeClicked 4
            show AdditionPanelLogic
            call EquipmentEngineeringBuildingLogic.OnEnterEquipmentEngineering
            call EquipmentUpgradesLogic.OnWeaponTypeClicked 4
            show EquipmentUpgradesLogic
            ", culture: "de_DE.UTF-8");
        // The Line Cruiser stores 20.5 dark matter and the Drone Bay uses 2.5 a shot, shown in the locale's form.
        Assert.Contains("m_shipInformationPanels[0]/DarkMatterStorageText: 20,5\n", shown);
        Assert.Contains("m_weaponsInformationPanels[0]/StatsPanel/DarkMatterConsumptionText: 2,5\n", shown);
        // The same 2.5 is checked on the equipment upgrades screen, so both screens must format it
        // under the locale.
        Assert.Contains("EquipmentUpgradesLogic/m_selectedEquipmentDMCText: 2,5\n", shown);
    }

    [Fact]
    public void EquipmentIsAddedWithinTheSlotSpace()
    {
        // Defense type 1 is chosen and its locked item 1 is clicked once. Item 0 is clicked three
        // times: two shields take the design from 4/6 to 6/6, and the third no longer fits.
        string shown = Game.Play(Fitted() + @"
            call AdditionPanelLogic.OnAdditionTypeClicked 1
            call AdditionPanelLogic.OnAdditionClick 1
            call AdditionPanelLogic.OnAdditionClick 0
            call AdditionPanelLogic.OnAdditionClick 0
            call AdditionPanelLogic.OnAdditionClick 0
            call DesignLogic.UpdateDesigner
            show AdditionPanelLogic
            show DesignLogic
            ");
        Assert.Contains("AdditionPanelLogic/m_additionPanelImage[1]: [sprite Defenses/700001] [dimmed]\n", shown);
        // Bomb 2 + railguns 2 + shields 2 fill the frigate's 6; the third shield and the locked one are not added.
        Assert.Contains("DesignLogic/m_slotSpaceText: 6/6\n", shown);
        // Entries are listed in the order their types were first added: bomb, railguns, then
        // shields.
        Assert.Contains("DesignLogic/m_designAdditions[0]/m_additionImage: [sprite Weapons/100000]\nDesignLogic/m_designAdditions[0]/m_additionCountText: 1\n", shown);
        Assert.Contains("DesignLogic/m_designAdditions[1]/m_additionImage: [sprite Weapons/200000]\nDesignLogic/m_designAdditions[1]/m_additionCountText: 2\n", shown);
        Assert.Contains("DesignLogic/m_designAdditions[2]/m_additionImage: [sprite Defenses/700000]\nDesignLogic/m_designAdditions[2]/m_additionCountText: 2\n", shown);
        // A fourth entry would mean the locked shield or an over-capacity item had been added.
        Assert.DoesNotContain("m_designAdditions[3]", shown);
        Assert.Contains("DesignLogic/m_timePerShipText: 106\n", shown);
        Assert.Contains("DesignLogic/m_orePerShipText: 190\n", shown);
        Assert.Contains("DesignLogic/m_shieldsText: 130\n", shown);
        // Against the [40, 60] of bomb plus one railgun in the removal test, one extra railgun
        // adds [16, 24].
        Assert.Contains("DesignLogic/m_attackPowerText: [56, 84]\n", shown);
    }

    [Fact]
    public void RemovedItemTakesItsTotalsAway()
    {
        // RemoveAdditionClick 1 takes one item from entry 1, the railguns, rather than the whole
        // entry, so the entry stays with a count of 1.
        string shown = Game.Play(Fitted() + "call DesignLogic.RemoveAdditionClick 1\nshow DesignLogic\n");
        Assert.Contains("DesignLogic/m_designAdditions[1]/m_additionCountText: 1\n", shown);
        // Removing one railgun frees 1 unit: 4/6 becomes 3/6.
        Assert.Contains("DesignLogic/m_slotSpaceText: 3/6\n", shown);
        Assert.Contains("DesignLogic/m_timePerShipText: 78\n", shown);
        Assert.Contains("DesignLogic/m_orePerShipText: 135\n", shown);
        Assert.Contains("DesignLogic/m_attackPowerText: [40, 60]\n", shown);
    }

    [Fact]
    public void NamedDesignIsStoredAndReachesTheAssemblyLine()
    {
        // The design is submitted three times: with no name, with "Starter" and with "Gunboat".
        // Only the last is expected to be accepted before the assembly line is opened.
        string shown = Game.Play(Fitted() + @"
            call DesignLogic.OnAddDesignButtonClick
            show DesignLogic
            set DesignLogic.m_designNameInputField Starter
            call DesignLogic.ChangeDesignName
            call DesignLogic.OnAddDesignButtonClick
            show DesignLogic
            set DesignLogic.m_designNameInputField Gunboat
            call DesignLogic.ChangeDesignName
            call DesignLogic.OnAddDesignButtonClick
            call AssemblyLineLogic.OnEnterAssemblyLineClick
            frames 5
            show DesignLogic
            show AssemblyLinePanelLogic
            ");
        Assert.Contains("DesignLogic/m_fleetCreationError: Add a fleet name!\n", shown);
        // "Starter" is taken (the new player's design): refused, the design stays for another try.
        Assert.Contains("DesignLogic/m_designNameInputField: Starter\nDesignLogic/m_fleetCreationError", shown);
        // Splitting into 3 pieces means 4/6 appears exactly twice. The design survives both
        // refused submits and is gone after the accepted one.
        Assert.Equal(3, shown.Split("DesignLogic/m_slotSpaceText: 4/6\n").Length);
        // An accepted submit clears the name field, which then prints as a bare path.
        Assert.Contains("DesignLogic/m_designNameInputField\n", shown);
        Assert.Contains("m_designInformationPanels[1]/m_designInformationPanelText(Clone): Gunboat\n", shown);
        // The assembly line panel for the new design lists its name and its two railguns.
        Assert.Contains("m_designInformationPanels[1]/m_designInformationPanelText(Clone): Railgun x2\n", shown);
    }

    [Fact]
    public void ResearchesEndedWhileClosedAreBothOffered()
    {
        var (email, name) = Game.NewUser();
        // Clicks upgrade button #1 for the currently chosen weapon type, starts the research and
        // waits 200 frames for it to end. It is run once for type 2 and once for type 3, both
        // before the designer is opened.
        string research = "call AttackAdditionUpgradeLogic#1.OnAdditionUpgradeClick\ncall StartResearchLogic.OnStartResearchClick\nframes 200\n";
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\ncall EquipmentEngineeringBuildingLogic.OnEnterEquipmentEngineering\ncall EquipmentUpgradesLogic.OnWeaponTypeClicked 2\n"
            + research + "call EquipmentUpgradesLogic.OnWeaponTypeClicked 3\n" + research + @"
            call ShipsButtonLogic.ToggleShipDesignerCanvas
            frames 3
            call AdditionPanelLogic.OnWeaponTypeClicked 2
            call AdditionPanelLogic.OnAdditionClick 0
            call AdditionPanelLogic.OnWeaponTypeClicked 3
            call AdditionPanelLogic.OnAdditionClick 0
            call DesignLogic.UpdateDesigner
            show DesignLogic
            ");
        // The Beam Laser and the Missile Pod, researched with the designer closed, are both added.
        Assert.Contains("DesignLogic/m_designAdditions[0]/m_additionImage: [sprite Weapons/300000]\n", shown);
        // Both weapons must be offered, not only the one whose research ended last.
        Assert.Contains("DesignLogic/m_designAdditions[1]/m_additionImage: [sprite Weapons/400000]\n", shown);
    }
}
