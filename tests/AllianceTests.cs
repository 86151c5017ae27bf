/*
 * Drives the alliance screens of the running game with scripted input and checks what the screens
 * print and what the server stores. Each test joins a sign-up script with `frames` waits, `call`,
 * `set` and `show` commands and runs it through Game.Play; the assertions then search the printed
 * text, where each entry is an object path, a colon and a value. Some tests first have a second
 * account, signed up through a protocol Client, create an alliance. The same client is used
 * afterwards to read what the game sent to the server.
 */
using Newtonsoft.Json.Linq;
using Xunit;

// The alliance screens: browse, create, request to join, the own alliance, donations and upgrade (issue 18).
public class AllianceTests
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so Game.StartServer runs before
    /// every test.
    /// </summary>
    public AllianceTests() => Game.StartServer();

    /// <summary>A new player opens the alliance screen from the social panel and creates "A" + its name, the emblem stepped once.</summary>
    static string CreateAlliance(string email, string name, string emblemStep = "Increase") => Game.SignUp(email, name) + $@"
        frames 10
        call SocialButtonLogic.ToggleAllianceCanvas
        call AlliancesLogic.OnCreateAllianceClick
        set AlliancesLogic.m_newAllianceNameInputField A{name}
        call AlliancesLogic.{emblemStep}AllianceImageIndex
        call AlliancesLogic.OnSendAllianceCreation
        ";

    /// <summary>A second account's alliance, listed last (the newest of the lowest level); its place in the list.</summary>
    static int AllianceOfAnother(Client admiral, string admiralName)
    {
        // The emblem index is sent as the string "7", and test 37 expects this value to come back
        // as the sprite AllianceImages/7.
        admiral.Send("create_alliance", ("alliance_name", "A" + admiralName), ("alliance_image_index", "7"));
        // The number of top-level properties in the stats reply is used as the new alliance's
        // position in the list. The `#n` selectors and the rank assertion rely on this position
        // being 1-based.
        return JObject.Parse(admiral.Send("get/alliance_stats_information")).Count;
    }

    [Fact]
    public void BrowsingShowsEachAllianceAndTheChosenOnesStats()
    {
        using var admiral = Client.SignUp(out string admiralName);
        // n selects the second account's alliance in the browse list, and is also the rank that
        // the stats panel should show for it.
        int n = AllianceOfAnother(admiral, admiralName);
        var (email, name) = Game.NewUser();
        // This opens the screen from the council building instead of the social panel, then clicks
        // the n-th alliance entry so that its stats fill the side panel.
        string shown = Game.Play(Game.SignUp(email, name) + $"frames 10\ncall CouncilBuildingLogic.OnEnterCouncilClick\ncall AllianceItemLogic#{n}.OnAllianceClick\nshow AlliancesLogic\n");
        Assert.Contains("AllianceItemLogic(Clone)/m_allianceNameText: A" + admiralName + "\n", shown);
        Assert.Contains("AlliancesLogic/m_allianceNameStatsText: A" + admiralName + "\n", shown);
        Assert.Contains($"AlliancesLogic/m_allianceRankText: {n}\n", shown);
        Assert.Contains("AlliancesLogic/m_allianceStatsImage: [sprite AllianceImages/7]", shown);
        // A new alliance is at level 1, so the level image is UI/1.
        Assert.Contains("AlliancesLogic/m_allianceLevelImage: [sprite UI/1]", shown);
        // Only the admiral is a member, and a level 1 alliance has room for 10.
        Assert.Contains("AlliancesLogic/m_allianceNumberOfMembersText: 1/10\n", shown);
        // The printed path has no value, and the player is in no alliance, so the navigation panel
        // for players without an alliance is the one listed.
        Assert.Contains("AlliancesLogic/m_noAllianceNavigationPanel\n", shown);
    }

    [Fact]
    public void CreatedAllianceIsListedWithThePlayerAsAdmiral()
    {
        var (email, name) = Game.NewUser();
        // Toggling the canvas twice closes the alliance screen and opens it again, so the list and
        // the navigation panel are rebuilt after the creation.
        string shown = Game.Play(CreateAlliance(email, name) + @"
            call SocialButtonLogic.ToggleAllianceCanvas
            call SocialButtonLogic.ToggleAllianceCanvas
            show AlliancesLogic
            call AlliancesLogic.OnEnterAllianceClick
            show UserAllianceLogic
            ");
        Assert.Contains("AllianceItemLogic(Clone)/m_allianceNameText: A" + name + "\n", shown);
        Assert.Contains("AlliancesLogic/m_allianceNavigationPanel\n", shown);
        Assert.Contains("UserAllianceLogic/m_admiralNameText: " + name + "\n", shown);
        // CreateAlliance steps the emblem up once from 1, so the new alliance has emblem 2.
        Assert.Contains("UserAllianceLogic/m_allianceImage: [sprite AllianceImages/2]", shown);
    }

    [Fact]
    public void EmblemSteppedBackFromTheFirstIsTheLast()
    {
        var (email, name) = Game.NewUser();
        // Decrease starts from emblem 1 and wraps around to 100, the last one. Both the preview
        // and the created alliance are expected to show this value.
        string shown = Game.Play(CreateAlliance(email, name, "Decrease") + "show AlliancesLogic\ncall AlliancesLogic.OnEnterAllianceClick\nshow UserAllianceLogic\n");
        Assert.Contains("AlliancesLogic/m_newAllianceImage: [sprite AllianceImages/100]", shown);
        Assert.Contains("UserAllianceLogic/m_allianceImage: [sprite AllianceImages/100]", shown);
    }

    [Fact]
    public void ReopenedScreenPreviewsTheFirstEmblemAndTheOneShownIsCreated()
    {
        var (email, name) = Game.NewUser();
        string step = "call AlliancesLogic.IncreaseAllianceImageIndex\n", toggle = "call SocialButtonLogic.ToggleAllianceCanvas\n";
        // The three steps before closing the screen would take the preview to 4. The close and
        // reopen resets it to 1, then two more steps give 3, and that is the emblem created.
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\n" + toggle + step + step + step + toggle + toggle + "show AlliancesLogic\n" + step + step
            + $"set AlliancesLogic.m_newAllianceNameInputField A{name}\ncall AlliancesLogic.OnSendAllianceCreation\n" + toggle + toggle
            + "show AlliancesLogic\ncall AlliancesLogic.OnEnterAllianceClick\nshow UserAllianceLogic\n");
        // Only the text before the first occurrence of "A"+name is checked, which is the first
        // show, printed before the alliance exists.
        Assert.Contains("AlliancesLogic/m_newAllianceImage: [sprite AllianceImages/1]", shown.Split("A" + name)[0]);
        // This matches the new alliance's list entry: its name line is followed directly by its
        // emblem, which should be the 3 shown when it was created.
        Assert.Contains($"m_allianceNameText: A{name}\nAlliancesLogic/m_alliancesScrollViewContentContainer/AllianceItemLogic(Clone)/m_allianceImage: [sprite AllianceImages/3]\n", shown);
        Assert.Contains("UserAllianceLogic/m_allianceImage: [sprite AllianceImages/3]", shown);
    }

    [Fact]
    public void RequestToJoinReachesTheAdmiral()
    {
        using var admiral = Client.SignUp(out string admiralName);
        int n = AllianceOfAnother(admiral, admiralName);
        var (email, name) = Game.NewUser();
        Game.Play(Game.SignUp(email, name) + $"frames 10\ncall SocialButtonLogic.ToggleAllianceCanvas\ncall AllianceItemLogic#{n}.OnAllianceClick\ncall AlliancesLogic.OnRequestAllianceClick\n");
        var requests = JObject.Parse(admiral.Send("get/alliance_membership_requests"));
        // Assert.Single requires exactly one pending request. Its user_name must be the player who
        // clicked the request button.
        Assert.Equal(name, (string)Assert.Single(requests.Properties()).Value["user_name"]);
    }

    [Fact]
    public void OwnAllianceShowsAboutAndMembers()
    {
        var (email, name) = Game.NewUser();
        string shown = Game.Play(CreateAlliance(email, name) + "call AlliancesLogic.OnEnterAllianceClick\ncall UserAllianceLogic.OnMembersButtonClick\nshow UserAllianceLogic\n");
        Assert.Contains("UserAllianceLogic/m_allianceNameText: A" + name + "\n", shown);
        Assert.Contains("UserAllianceLogic/m_allianceLevelText: Level: 1 / 10\n", shown);
        Assert.Contains("UserAllianceLogic/m_admiralNameText: " + name + "\n", shown);
        Assert.Contains("UserAllianceLogic/m_allianceNumberOfMembersText: Members: 1 / 10\n", shown);
        // The message of the day is printed without a value, so it is empty for a new alliance.
        Assert.Contains("UserAllianceLogic/m_messageOfTheDayText\n", shown);
        string member = "UserAllianceLogic/m_allianceUsersScrollViewContentContainer/AllianceMemberLogic(Clone)/";
        Assert.Contains(member + "m_userNameText: " + name + "\n", shown);
        Assert.Contains(member + "m_userPositionText: Admiral\n", shown);
        // Both dates are formatted with ToShortDateString under the test's culture, using today's
        // UTC date.
        Assert.Contains(member + "m_joinedTimestampText: " + DateTime.UtcNow.ToShortDateString() + "\n", shown);
        Assert.Contains(member + "m_lastOnlineText: " + DateTime.UtcNow.ToShortDateString() + "\n", shown);
    }

    [Fact]
    public void DonationIsKeptWithinTheResourcesAndUpgradeRaisesTheLevel()
    {
        var (email, name) = Game.NewUser();
        // 25 cash is typed in, but the player has only 10, so the field is cut to 10. The donation
        // spends all 10, leaving 0. The later calls reload the infrastructure and about panels, so
        // the second show prints values after the upgrade.
        string shown = Game.Play(CreateAlliance(email, name) + @"
            call AlliancesLogic.OnEnterAllianceClick
            call UserAllianceLogic.OnInfrastructureButtonClick
            set UserAllianceLogic.m_cashDonationInputField 25
            call UserAllianceLogic.OnDonationChange 3
            show UserAllianceLogic
            call UserAllianceLogic.OnDonateButtonClick 3
            call UserAllianceLogic.GetUserInfrastureInformation
            call UserAllianceLogic.OnUpgradeAllianceButtonClick
            call UserAllianceLogic.GetAllianceAboutInformation
            show UserAllianceLogic
            show ResourcesLogic
            ");
        Assert.Contains("UserAllianceLogic/m_cashDonationInputField: 10\n", shown);
        Assert.Contains("UserAllianceLogic/m_cashPreviouslyDonatedText: 10\n", shown);
        Assert.Contains("ResourcesLogic/m_cashText: 0\n", shown);
        // Cutting from the last printed "UserAllianceLogic" header keeps only the final show,
        // which comes after the upgrade.
        string afterwards = shown.Substring(shown.LastIndexOf("UserAllianceLogic\n"));
        Assert.Contains("AllianceMemberLogic(Clone)/m_userNameText: " + name + "\n", afterwards);
        Assert.Contains("UserAllianceLogic/m_allianceLevelText: Level: 2 / 10\n", afterwards);
        // Reaching level 2 raises the member limit from 10 to 15.
        Assert.Contains("UserAllianceLogic/m_allianceNumberOfMembersText: Members: 1 / 15\n", afterwards);
    }
}
