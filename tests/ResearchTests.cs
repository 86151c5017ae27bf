/*
 * Drives the ship, equipment and knowledge research screens through scripted game runs, checking
 * premium cost, countdown, and how the tech lists change once research ends. Start opens a new
 * player's session before a test's own commands. Many tests split the output on a premium balance
 * line that appears only after payment, so the part before it shows the old state and the part
 * after shows the new. Speed-up and cancel are read from the countdown and balance. A second
 * session is used where the state must persist on the server, such as a running research or a
 * finished level. A tech whose prerequisite is missing leaves the balance untouched.
 */
using System.Text.RegularExpressions;
using Xunit;

// Research: ship, equipment and knowledge techs; speed up and cancel (issue 9).
public class ResearchTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test starts the server.
    /// </summary>
    public ResearchTests() => Game.StartServer();

    /// <summary>
    /// Signs up a new player and runs the commands after ten frames of that session.
    /// </summary>
    static string Start(string commands)
    {
        var (email, name) = Game.NewUser();
        return Game.SignUp(email, name) + "frames 10\n" + commands;
    }

    /// <summary>
    /// The script lines that open each screen, prepended to a test's own commands.
    /// </summary>
    const string Ships = "call AerospaceEngineeringBuildingLogic.OnEnterAerospaceEngineeringClick\n", Equipment = "call EquipmentEngineeringBuildingLogic.OnEnterEquipmentEngineering\n",
        Knowledge = "call UniversityBuildingLogic.OnEnterUniversityClick\n", Designer = "call ShipsButtonLogic.ToggleShipDesignerCanvas\n";

    /// <summary>The research panel's countdown, in seconds (the last one shown).</summary>
    static int TimeShown(string shown) =>
        Regex.Matches(shown, @"m_timeRequiredText: 00:00:00:(\d\d)").Last().Groups[1].Value is var s ? int.Parse(s) : -1;

    [Fact]
    public void ResearchedShipLeavesTheListAndReachesTheDesigner()
    {
        // The split is on the balance after paying 10 from 100. shown[0] is the state before
        // research and shown[1] the state after.
        string[] shown = Game.Play(Start(Designer + Ships + @"
            show ShipPanelLogic
            call ShipUpgradeLogic#1.OnShipUpgradeClick
            show StartResearchLogic
            call StartResearchLogic.OnStartResearchClick
            call ShipUpgradesLogic.GetShipInUpgrade
            show ResourcesLogic
            frames 200
            show ShipUpgradesLogic
            call ShipUpgradesLogic.OnShipClassClick 1
            show ShipUpgradesLogic
            show ShipPanelLogic
            ")).Split("m_preniumText: 90");
        // Before research the ship's image is dimmed.
        Assert.Contains("m_images[1]: [sprite Ships/10001/SE] [dimmed]", shown[0]);
        Assert.Contains("m_preniumRequiredText: 10\nStartResearchLogic/m_timeRequiredText: 00:00:00:03", shown[0]);
        // Exactly one split point means the balance of 90 was printed once, after paying.
        Assert.Equal(2, shown.Length);
        // The researched ship leaves the list, and the next ship, Line Cruiser, is listed
        // undimmed.
        Assert.DoesNotContain("m_shipName: Raider", shown[1]);
        Assert.Contains("m_shipName: Line Cruiser\n", shown[1]);
        Assert.Contains("m_images[1]: [sprite Ships/10001/SE]\n", shown[1]);
    }

    [Fact]
    public void ResearchedWeaponLeavesTheListAndUnlocksTheNext()
    {
        // Weapon types 4 and 3 are looked at, and the second attack addition of type 3 is
        // researched.
        string[] shown = Game.Play(Start(Designer + Equipment + @"
            call EquipmentUpgradesLogic.OnWeaponTypeClicked 4
            show EquipmentUpgradesLogic
            call EquipmentUpgradesLogic.OnWeaponTypeClicked 3
            call AttackAdditionUpgradeLogic#2.OnAdditionUpgradeClick
            call StartResearchLogic.OnStartResearchClick
            call EquipmentUpgradesLogic.GetEquipmentInUpgrade
            show ResourcesLogic
            frames 200
            show EquipmentUpgradesLogic
            call EquipmentUpgradesLogic.OnWeaponTypeClicked 4
            show EquipmentUpgradesLogic
            call AdditionPanelLogic.OnWeaponTypeClicked 3
            show AdditionPanelLogic
            call EquipmentUpgradesLogic.OnAdditionTypeClicked 1
            call EquipmentUpgradesLogic.OnDefenseTypeClicked 2
            show EquipmentUpgradesLogic
            call EquipmentUpgradesLogic.OnAdditionTypeClicked 2
            call EquipmentUpgradesLogic.OnPassiveTypeClicked 2
            show EquipmentUpgradesLogic
            ")).Split("m_preniumText: 90");
        // Drone Bay is dimmed before research and undimmed after it, so the research unlocked the
        // next item.
        Assert.Contains("m_additionText: Drone Bay [dimmed]", shown[0]);
        Assert.Equal(2, shown.Length);
        Assert.DoesNotContain("m_additionText: Missile Pod", shown[1]);
        Assert.Contains("m_additionText: Drone Bay\n", shown[1]);
        // The researched Missile Pod now appears in the addition panel as well.
        Assert.Contains("AdditionPanelLogic/m_panelTexts[0]: Missile Pod\n", shown[1]);
        Assert.Contains("m_additionText: Point Defence\n", shown[1]);
        // Thrusters stays dimmed because nothing here unlocks it.
        Assert.Contains("m_additionText: Thrusters [dimmed]", shown[1]);
    }

    /// <summary>
    /// The position of each name is the index passed to OnUpgradeTypeClick: 3 selects Railgun and 7
    /// selects Special, as the other tests use them.
    /// </summary>
    static readonly string[] s_branches = { "GroundBase", "SpacePort", "Bomb", "Railgun", "Beam", "Missile", "Drones", "Special", "Defense", "Passive" };

    [Fact]
    public void EveryBranchShowsItsNextLevelAndAFinishedTechRisesALevel()
    {
        var (email, name) = Game.NewUser();
        // One block per branch: select it, choose its first research and show the panel, giving
        // ten costs in branch order.
        string choose = string.Concat(s_branches.Select((branch, i) =>
            $"call KnowledgeUpgradesLogic.OnUpgradeTypeClick {i}\ncall {branch}BranchLogic.SetStartResearch 0\nshow StartResearchLogic\n"));
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\n" + Knowledge + choose + @"
            call KnowledgeUpgradesLogic.OnUpgradeTypeClick 7
            call SpecialBranchLogic.SetStartResearch 0
            call StartResearchLogic.OnStartResearchClick
            call KnowledgeUpgradesLogic.GetKnowledgeInUpgrade
            frames 10
            show ResourcesLogic
            show StartResearchLogic
            frames 150
            ");
        var prenium = Regex.Matches(shown, @"m_preniumRequiredText: (\d+)\n").Select(m => m.Groups[1].Value);
        // The first ten values are the branches in s_branches order. The eleventh is shown after
        // Special's research starts, costing 7, which leaves 93 from 100.
        Assert.Equal(new[] { "5", "6", "5", "5", "5", "5", "5", "7", "5", "5", "7" }, prenium);
        Assert.Contains("m_preniumText: 93", shown);
        // After ten frames the last countdown shown is 1 or 2 seconds.
        Assert.InRange(TimeShown(shown), 1, 2);

        // A fresh session on the same player shows Special at cost 14 and 6 seconds, so the
        // finished research raised its level.
        shown = Game.Play(Game.SignIn(email) + "frames 10\n" + Knowledge + "call KnowledgeUpgradesLogic.OnUpgradeTypeClick 7\ncall SpecialBranchLogic.SetStartResearch 0\nshow StartResearchLogic\n");
        Assert.Contains("m_preniumRequiredText: 14\nStartResearchLogic/m_timeRequiredText: 00:00:00:06", shown);
    }

    [Fact]
    public void UniversityOpensOnGroundBaseWithARailgunResearchRunning()
    {
        var (email, name) = Game.NewUser();
        // The first session only starts a Railgun research and ends.
        Game.Play(Game.SignUp(email, name) + "frames 10\n" + Knowledge + "call KnowledgeUpgradesLogic.OnUpgradeTypeClick 3\ncall RailgunBranchLogic.SetStartResearch 0\ncall StartResearchLogic.OnStartResearchClick\n");
        string shown = Game.Play(Game.SignIn(email) + "frames 10\n" + Knowledge + @"
            show KnowledgeUpgradesLogic
            show StartResearchLogic
            call StartResearchLogic.OnDecreaseResearchTimeClick
            call KnowledgeUpgradesLogic.GetKnowledgeInUpgrade
            show StartResearchLogic
            call StartResearchLogic.OnCancelResearchClick
            call KnowledgeUpgradesLogic.GetKnowledgeInUpgrade
            show ResourcesLogic
            show StartResearchLogic
            ");
        // Only panels with cost 5 are matched; times[0] is taken before the speed-up and times[1]
        // after it.
        var times = Regex.Matches(shown, @"m_preniumRequiredText: 5\nStartResearchLogic/m_timeRequiredText: 00:00:00:(\d\d)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        Assert.DoesNotContain("Exception", shown);
        // The university opens on the GroundBase branch even though Railgun is running.
        Assert.Contains("KnowledgeUpgradesLogic/GroundBaseBranchLogic\n", shown);
        Assert.InRange(times[0], 20, 29);
        Assert.InRange(times[1], 10, 15);
        // After cancelling, the balance reads 95 and the start button is back.
        Assert.Contains("m_preniumText: 95", shown);
        Assert.Contains("StartResearchLogic/m_startResearchButton", shown);
    }

    [Fact]
    public void RunningResearchIsSpedUpAndCancelled()
    {
        // The split is on a balance of 80, which must appear exactly once, between the speed-up
        // and the cancel.
        string[] shown = Game.Play(Start(Ships + @"
            call ShipUpgradesLogic.OnShipClassClick 3
            call ShipUpgradeLogic#4.OnShipUpgradeClick
            call StartResearchLogic.OnStartResearchClick
            call ShipUpgradesLogic.GetShipInUpgrade
            call StartResearchLogic.OnDecreaseResearchTimeClick
            frames 2
            show StartResearchLogic
            show ResourcesLogic
            call StartResearchLogic.OnCancelResearchClick
            call ShipUpgradesLogic.GetShipInUpgrade
            show ResourcesLogic
            show StartResearchLogic
            ")).Split("m_preniumText: 80");
        Assert.Equal(2, shown.Length);
        Assert.Contains("StartResearchLogic/m_cancelResearchButton", shown[0]);
        // After the speed-up and two frames, the countdown lies between 13 and 15 seconds.
        Assert.InRange(TimeShown(shown[0]), 13, 15);
        Assert.Contains("m_preniumText: 95", shown[1]);
        Assert.Contains("StartResearchLogic/m_startResearchButton", shown[1]);
    }

    [Fact]
    public void ResearchWithoutItsPrerequisiteIsRefused()
    {
        string shown = Game.Play(Start(Ships + @"
            call ShipUpgradesLogic.OnShipClassClick 1
            show ShipUpgradesLogic
            call ShipUpgradeLogic#2.OnShipUpgradeClick
            call StartResearchLogic.OnStartResearchClick
            call ShipUpgradesLogic.GetShipInUpgrade
            show ResourcesLogic
            show StartResearchLogic
            "));
        // Line Cruiser is dimmed, the balance stays at 100 and the start button remains, so
        // nothing was started.
        Assert.Contains("m_shipName: Line Cruiser [dimmed]", shown);
        Assert.Contains("m_preniumText: 100", shown);
        Assert.Contains("StartResearchLogic/m_startResearchButton", shown);
    }
}
