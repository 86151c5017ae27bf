/*
 * Signs up a fresh player in the player program, runs commands against its ground base and checks
 * printed positions, texts and resource amounts. Base and Move build the command scripts; some
 * tests also use a Client over the protocol to prepare buildings before the player signs in, or to
 * read what the server stored afterwards. Resource amounts are checked as exact printed runs, so
 * they hold only for a new account starting from what the server gives it, such as 1000 ore, 500
 * dark matter and 100 prenium.
 */
using System.Text.RegularExpressions;
using Xunit;

// The ground base: buildings, upgrades, moves, new buildings, the resource bank, resources (issue 8).
public class GroundBaseTests
{
    /// <summary>
    /// One shared server for all tests; StartServer does nothing after its first call.
    /// </summary>
    public GroundBaseTests() => Game.StartServer();

    /// <summary>A new player's ground base, then these commands.</summary>
    static string Base(string commands, string culture = null)
    {
        var (email, name) = Game.NewUser();
        return Game.Play(Game.SignUp(email, name) + "frames 10\n" + commands, culture: culture);
    }

    /// <summary>
    /// Each Move prints two views of the building: the preview after the coordinates change, and
    /// the result after confirming.
    /// </summary>
    static string Move(string building, int x, int y) => $@"
        call {building}.OnMove
        set MoveBuildingPanelLogic.m_xCoordinatesInputField {x}
        set MoveBuildingPanelLogic.m_yCoordinatesInputField {y}
        call MoveBuildingPanelLogic.MovePanelCoordinatesChange
        show {building}
        call MoveBuildingPanelLogic.MovePanelConfirmClick
        show {building}
        ";

    [Fact]
    public void BuildingsStandWhereTheServerPutsThemAndTheViewPans()
    {
        string shown = Base("show GovernmentPlazaLogic\nshow AerospaceEngineeringBuildingLogic\nshow GroundBaseLogic\nkey LeftArrow\nkey UpArrow\nshow GroundBaseLogic\n");
        // Position, level and boost come from what the server sent for a new account.
        Assert.Contains("GovernmentPlazaLogic: [position (-800.00, 300.00, 0.00)]", shown);
        Assert.Contains("GovernmentPlazaLogic/m_levelText: Lvl: 1", shown);
        Assert.Contains("AerospaceEngineeringBuildingLogic/m_researchBoostText: 10%", shown);
        Assert.Contains("GroundBaseLogic/m_quarriesLogic[0]: [position (-800.00, -300.00, 0.00)]", shown);
        // A new base has a single quarry.
        Assert.DoesNotContain("m_quarriesLogic[1]", shown);
        // LeftArrow then UpArrow move the base and its background to (10, -10): ten units right
        // and ten down, the opposite of the keys.
        Assert.Contains("GroundBaseLogic: [position (10.00, -10.00, 0.00)]", shown);
        Assert.Contains("GroundBaseLogic/m_backgroundImage: [position (10.00, -10.00, 0.00)]", shown);
    }

    [Fact]
    public void BoostsAreReadAlikeUnderACommaDecimalCulture()
    {
        // de_DE writes decimals with a comma; the boosts must still print 10%, as they do under
        // the default culture.
        string shown = Base("show AssemblyLineLogic\nshow AerospaceEngineeringBuildingLogic\nshow EquipmentEngineeringBuildingLogic\n", "de_DE.UTF-8");
        Assert.Contains("AssemblyLineLogic/m_productionBoostText: 10%", shown);
        Assert.Contains("AerospaceEngineeringBuildingLogic/m_researchBoostText: 10%", shown);
        Assert.Contains("EquipmentEngineeringBuildingLogic/m_researchBoost: 10%", shown);
    }

    [Fact]
    public void ABuildingsPanelOpensAloneAndLeadsToItsScreen()
    {
        string shown = Base(@"call GovernmentPlazaLogic.OnBuildingClick
            show GovernmentPlazaLogic
            call AssemblyLineLogic.OnBuildingClick
            show GovernmentPlazaLogic
            show AssemblyLineLogic
            call AssemblyLineLogic.OnEnterAssemblyLineClick
            show AssemblyLineLogic
            ");
        // Across two shows of the plaza its panel appears once, so opening the assembly line's
        // panel closed it; the assembly line's panel likewise appears once across its two shows,
        // so entering the screen closed it too.
        Assert.Single(Regex.Matches(shown, "GovernmentPlazaLogic/m_panel\n"));
        Assert.Single(Regex.Matches(shown, "AssemblyLineLogic/m_panel\n"));
    }

    [Fact]
    public void UpgradePanelShowsTheServersCost()
    {
        string shown = Base("call GovernmentPlazaLogic.OnUpgradeButtonEnter\nshow GovernmentPlazaLogic\ncall SafeHouseBuildingLogic.OnUpgradeButtonEnter\nshow SafeHouseBuildingLogic\n");
        // The first match, without a path, comes from the plaza's show; the safe house line is
        // matched with its full path.
        Assert.Contains("TimeCostText: 00:00:00:03", shown);
        Assert.Contains("SafeHouseBuildingLogic/m_upgradePanel/TimeRequiredPanel/TimeCostText: 00:01:01:40", shown);
        Assert.Contains("OreCostText: 200", shown);
        Assert.Contains("DarkMatterCostText: 100", shown);
        Assert.Contains("PreniumCostText: 5", shown);
    }

    [Fact]
    public void UpgradeIsPaidListedAndRaisesTheLevelUnlessThePlayerCannotPay()
    {
        // frames 200 give the plaza's short upgrade time to finish before it is shown again.
        string shown = Base(@"call GovernmentPlazaLogic.UpgradeBuilding
            show ResourcesLogic
            show UpgradesLogic
            frames 200
            show GovernmentPlazaLogic
            call NavalAcademyBuildingLogic.UpgradeBuilding
            show ResourcesLogic
            show UpgradesLogic
            ");
        // The same run appears twice: after the plaza upgrade (1000 - 200 ore, 500 - 100 dark
        // matter, 100 - 5 prenium, the costs the upgrade panel shows) and unchanged after the
        // refused naval academy upgrade.
        Assert.Equal(2, Regex.Matches(shown, "m_oreText: 800\nResourcesLogic/m_darkMatterText: 400\nResourcesLogic/m_preniumText: 95\n").Count);
        Assert.Contains("m_upgrades[0]/m_buildingInUpgrade: Government Plaza", shown);
        // The remaining time may already have fallen below the 3 seconds the plaza upgrade costs.
        Assert.Matches(@"m_upgrades\[0\]/m_timeRemainingText: 00:00:00:0[0-3]", shown);
        Assert.Contains("GovernmentPlazaLogic/m_levelText: Lvl: 2", shown);
        Assert.DoesNotContain("Naval Academy", shown);
    }

    [Fact]
    public void UpgradesEndedOnThePortViewAreAllAppliedBack()
    {
        // Both upgrades are started and then left to finish while the space base is shown; back on
        // the ground base, three frames let the levels refresh.
        string shown = Base("call GovernmentPlazaLogic.UpgradeBuilding\ncall ResourceBankLogic.UpgradeBuilding\ncall ButtonsLogic.OnSpaceBaseClick\nframes 200\n"
            + "call ButtonsLogic.OnGroundBaseClick\nframes 3\nshow GovernmentPlazaLogic\nshow ResourceBankLogic\n");
        Assert.Contains("GovernmentPlazaLogic/m_levelText: Lvl: 2", shown);
        Assert.Contains("ResourceBankLogic/m_levelText: Lvl: 2", shown);
    }

    [Fact]
    public void SpeedUpSpendsPreniumForTimeAndCancelRefunds()
    {
        string shown = Base(@"call CouncilBuildingLogic.UpgradeBuilding
            show UpgradesLogic
            call UpgradesLogic.m_upgrades[0].OnDecreaseResearchTimeClick
            show UpgradesLogic
            show ResourcesLogic
            call UpgradesLogic.m_upgrades[0].CancelBuilding
            frames 2
            show ResourcesLogic
            show UpgradesLogic
            ");
        // The remaining time is in the fifties before the speed-up and in the twenties after it.
        Assert.Matches(@"(?s)m_timeRemainingText: 00:00:00:5\d\n.*m_timeRemainingText: 00:00:00:2\d\n", shown);
        // After the upgrade and the speed-up: 300 ore, 150 dark matter and 15 prenium spent in
        // all.
        Assert.Contains("m_oreText: 700\nResourcesLogic/m_darkMatterText: 350\nResourcesLogic/m_preniumText: 85\n", shown);
        // After cancelling, all ore and dark matter are back, but only 5 of the 15 prenium.
        Assert.Contains("m_oreText: 1000\nResourcesLogic/m_darkMatterText: 500\nResourcesLogic/m_preniumText: 90\n", shown);
        // UpgradesLogic followed by no child line means the upgrade list is empty.
        Assert.Matches(@"\nUpgradesLogic\n(?!UpgradesLogic/)", shown);
    }

    [Fact]
    public void MoveKeepsAFreeSpotAndPutsBackOneOverABuildingOrOutside()
    {
        var (email, name) = Game.NewUser();
        // The plaza moves to a free spot; the council is then tried at (520, -180), overlapping
        // the plaza's new place, and at (980, 0), which the test takes as outside the base.
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\n" + Move("GovernmentPlazaLogic", 500, -200)
            + Move("CouncilBuildingLogic", 520, -180) + Move("CouncilBuildingLogic", 980, 0));
        Assert.Contains("GovernmentPlazaLogic: [position (500.00, -200.00, 0.00)]", shown);
        // Both refused moves preview the council in half-transparent red.
        Assert.Equal(2, Regex.Matches(shown, @"CouncilBuildingLogic: \[color RGBA\(1.000, 0.000, 0.000, 0.500\)\]").Count);
        // After each refused move the council is back at (-800, 0), in both the preview and the
        // confirmed view.
        Assert.Equal(2, Regex.Matches(shown, @"CouncilBuildingLogic: \[position \(-800.00, 0.00, 0.00\)\]").Count);
        using var client = new Client();
        // Signed in after the player run has ended, as Client requires.
        client.Token = client.Send("user_sign_in", ("email", email), ("password", "secret123"), ("build_version", "v0.0.1t"));
        // The check expects building 0 to be the plaza, stored at its new coordinates.
        Assert.Contains("\"coordinates\":{\"x\":\"500\",\"y\":\"-200\",\"z\":\"0\"}", client.Send("get/building", ("building_id", "0")));
    }

    [Fact]
    public void NewQuarryIsPaidForAndStandsWherePlaced()
    {
        string shown = Base(@"show NewBuildingPanelLogic.m_quarrySelectionPanel
            show NewBuildingPanelLogic.m_quarrySelectionPanel.m_resourcesRequiredToBuildPanel
            call NewBuildingPanelLogic.m_quarrySelectionPanel.SelectBuilding
            set MoveBuildingPanelLogic.m_xCoordinatesInputField 300
            set MoveBuildingPanelLogic.m_yCoordinatesInputField -300
            call MoveBuildingPanelLogic.MovePanelCoordinatesChange
            call MoveBuildingPanelLogic.MovePanelConfirmClick
            show ResourcesLogic
            show GroundBaseLogic.m_quarriesLogic[1]
            show UpgradesLogic
            ");
        // One quarry owned out of a maximum of four.
        Assert.Contains("m_currentBuildingsText: 1 / 4", shown);
        Assert.Contains("m_oreCostText: 100", shown);
        // The quarry costs 100 ore and 20 dark matter: 1000 - 100 = 900 and 500 - 20 = 480.
        Assert.Contains("m_oreText: 900\nResourcesLogic/m_darkMatterText: 480\n", shown);
        Assert.Contains("m_quarriesLogic[1]: [position (300.00, -300.00, 0.00)]", shown);
        // The placed quarry is listed among the upgrades while it is being built.
        Assert.Contains("m_buildingInUpgrade: Quarry", shown);
    }

    [Fact]
    public void SigningInAgainShowsTheNewBuildingCountsAgain()
    {
        var (email, name) = Game.NewUser();
        string show = "frames 10\nshow NewBuildingPanelLogic.m_quarrySelectionPanel\n";
        string shown = Game.Play(Game.SignUp(email, name) + show + Game.SignIn(email) + show);
        // Both shows must give 1 / 4, so signing in again in the same run reloads the count.
        Assert.Equal(2, Regex.Matches(shown, "m_currentBuildingsText: 1 / 4").Count);
    }

    [Fact]
    public void AtTheMaximumANewQuarryIsRefused()
    {
        var (email, name) = Game.NewUser();
        using (Client client = Client.SignUp(email, name))
            for (int i = 1; i <= 3; i++)
                client.Send("add/building", ("coordinates", $"{{\"x\":{200 * i},\"y\":-300,\"z\":0}}"), ("building_type", "2"));
        string shown = Game.Play(Game.SignIn(email) + @"frames 10
            call NewBuildingPanelLogic.m_quarrySelectionPanel.SelectBuilding
            show NewBuildingPanelLogic
            show NewBuildingPanelLogic.m_quarrySelectionPanel
            ");
        // At 4 / 4, selecting a quarry leaves the new buildings panel showing.
        Assert.Contains("m_currentBuildingsText: 4 / 4", shown);
        Assert.Contains("NewBuildingPanelLogic/m_newBuildingsPanel\n", shown);
    }

    [Fact]
    public void BankFillsWithTimeAndCollectMovesItToTheResources()
    {
        // 100 frames let the bank fill before it is opened.
        string shown = Base(@"frames 100
            call ResourceBankLogic.OnResourceBankClick
            show ResourceBankLogic
            call ResourceBankLogic.CollectResources
            show ResourceBankLogic
            call ResourcesLogic.UpdateResources
            show ResourcesLogic
            ");
        var banked = Regex.Matches(shown, @"m_currentOreText: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        int ore = int.Parse(Regex.Match(shown, @"m_oreText: (\d+)").Groups[1].Value);
        // The bank holds ore before collecting and none after; ore must be at least 1000 plus what
        // was banked, since production can add more meanwhile.
        Assert.True(banked[0] > 0 && banked[1] == 0 && ore >= 1000 + banked[0], shown);
        Assert.Contains("m_maxOreText: 5000", shown);
    }

    [Fact]
    public void TopBarShowsResourcesAndTheExtractorsRates()
    {
        var (email, name) = Game.NewUser();
        using (Client client = Client.SignUp(email, name))
            client.Send("upgrade_building", ("building_id", "40"));
        // 3.5 seconds so the upgrade has ended before the sign-in reads the base.
        Thread.Sleep(3500);
        string shown = Game.Play(Game.SignIn(email) + "frames 10\nshow ResourcesLogic\n");
        Assert.Contains("m_oreText: 850\nResourcesLogic/m_darkMatterText: 460\nResourcesLogic/m_preniumText: 100\n", shown);
        // The rates are checked exactly as the top bar prints them.
        Assert.Contains("m_oreProductionRateText: 7200\nResourcesLogic/m_darkMatterProductionRateText: 1800\nResourcesLogic/m_preniumProductionRateText: 360\n", shown);
    }
}
