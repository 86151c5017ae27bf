/*
 * Opens the naval academy for a fresh player and checks the captain list, the chosen captain's
 * stats, drawing, reset, dismiss and processor equipment through the printed views. Views keeps
 * only shows headed by the academy's three panels, so views[n] counts those shows alone. Reopen
 * closes and reopens the academy canvas, after which the tests expect the first captain to be
 * shown again.
 */
using System.Text.RegularExpressions;
using Xunit;

// The naval academy: captains, drawing captains, reset and dismiss, processors (issue 12). A new
// player has Alpha Legionnaire (tier 1, trained, one processor) and Gamma Engineer (tier 2).
public class NavalAcademyTests
{
    public NavalAcademyTests() => Game.StartServer();

    /// <summary>
    /// Ten frames pass before the academy is entered; both Views and the offline test use it as a
    /// prefix.
    /// </summary>
    const string Open = "frames 10\ncall NavalAcademyBuildingLogic.OnEnterNavalAcademyClick\n";
    const string Reopen = "call SocialButtonLogic.ToggleNavalAcademyCanvas\ncall SocialButtonLogic.ToggleNavalAcademyCanvas\n";

    /// <summary>Signs a new player up, opens the academy, runs the commands and returns each show's output in turn.</summary>
    static string[] Views(string commands)
    {
        var (email, name) = Game.NewUser();
        string shown = Game.Play(Game.SignUp(email, name) + Open + commands);
        Assert.DoesNotContain("Exception", shown);
        // Any piece not headed by NavalAcademyLogic, CaptainStatsLogic or CaptainEnhancementsLogic
        // is dropped, including output before the first show.
        return Regex.Split(shown, @"(?m)^(?=\w+\n)").Where(v => Regex.IsMatch(v, @"^(NavalAcademyLogic|CaptainStatsLogic|CaptainEnhancementsLogic)\n")).ToArray();
    }

    /// <summary>
    /// Captain names in printed order, which is the list order the tests compare.
    /// </summary>
    static string[] Names(string view) => Regex.Matches(view, "m_captainNameText: (.*)").Select(m => m.Groups[1].Value).ToArray();

    [Fact]
    public void CaptainsAreListedAndTheChosenOneShown()
    {
        var views = Views("show NavalAcademyLogic\nshow CaptainStatsLogic\ncall NavalAcademyCaptainLogic#2.OnCaptainClick\nshow CaptainStatsLogic\n"
            + Reopen + "show CaptainStatsLogic\n");
        Assert.Equal(new[] { "Alpha Legionnaire", "Gamma Engineer" }, Names(views[0]));
        Assert.Contains("(Clone): [color RGBA(1.000, 0.000, 0.000, 1.000)]\n", views[0]);
        Assert.Contains("(Clone): [color RGBA(0.660, 0.330, 0.000, 1.000)]\n", views[0]);
        Assert.Contains("m_captainImage: [sprite Captains/Full/1]", views[1]);
        // Alpha's accuracy stat is 13 and its total 17; the reset test expects 10 and 14 after a
        // reset.
        Assert.Contains("m_accuracyStatText: 13\n", views[1]);
        Assert.Contains("m_accuracyTotalText: 17\n", views[1]);
        Assert.Contains("m_captainImage: [sprite Captains/Full/3]", views[2]);
        Assert.Contains("m_captainDisplayNameText: Gamma Engineer", views[2]);
        // After Reopen the first captain is shown again, not the one clicked before.
        Assert.Contains("m_captainDisplayNameText: Alpha Legionnaire", views[3]);
    }

    [Fact]
    public void DrawnCaptainsAreShownAndJoinTheList()
    {
        var views = Views("call CaptainStatsLogic.OnDrawEnsignClick\nshow CaptainStatsLogic\ncall CaptainStatsLogic.OnDrawRandomCaptainClick\nshow CaptainStatsLogic\n"
            + Reopen + "show NavalAcademyLogic\n");
        // Each drawn view needs a drawn image, a border digit, a tier image whose name repeats
        // that border digit followed by the tier digit, and a display name. The first draw's tier
        // must be 1.
        var drawn = views.Take(2).Select(v => Regex.Match(v, @"m_drawnCaptainImage: \[sprite Captains/Drawn/\d\]\n.*m_drawnCaptainBorderImage: \[sprite CaptainBorders/(\d)\]\n"
            + @".*m_drawnCaptainTierImage: \[sprite CaptainBorders/\1(\d)\]\n.*m_drawnCaptainDisplayNameText: (.*)\n")).ToArray();
        Assert.True(drawn.All(m => m.Success), string.Join("\n", views));
        Assert.Equal("1", drawn[0].Groups[2].Value);
        // Both drawn captains are appended after the two starting ones, in draw order.
        Assert.Equal(new[] { "Alpha Legionnaire", "Gamma Engineer", drawn[0].Groups[3].Value, drawn[1].Groups[3].Value }, Names(views[2]));
    }

    [Fact]
    public void ResetAndDismissActOnTheCaptainOfTheReopenedAcademy()
    {
        var views = Views(Reopen + "call CaptainStatsLogic.OnResetCaptainClick\nshow CaptainStatsLogic\n"
            + "call CaptainStatsLogic.DismissCaptainClick\nshow NavalAcademyLogic\nshow CaptainStatsLogic\n");
        // Reset lowers accuracy from 13 to 10 and the total from 17 to 14, the same 3 points.
        Assert.Contains("m_accuracyStatText: 10\n", views[0]);
        Assert.Contains("m_willpowerStatText: 10\n", views[0]);
        Assert.Contains("m_accuracyTotalText: 14\n", views[0]);
        // Dismissing removes Alpha, and the stats panel moves on to Gamma.
        Assert.Equal(new[] { "Gamma Engineer" }, Names(views[1]));
        Assert.Contains("m_captainDisplayNameText: Gamma Engineer", views[2]);
    }

    [Fact]
    public void AcademyOpenedOfflineListsAndDrawsNoCaptains()
    {
        string shown = Game.Play(Open + "call CaptainStatsLogic.OnDrawEnsignClick\nshow NavalAcademyLogic\n", server: "127.0.0.2");
        Assert.DoesNotContain("Exception", shown);
        Assert.Contains("NavalAcademyLogic/m_captainsScrollViewContentContainer\n", shown);
    }

    // Dismissing a captain who is in a fleet (refused): FleetTests.DismissingACaptainInAFleetIsRefused.

    [Fact]
    public void ProcessorsAreEquippedOnTheChosenCaptainOnly()
    {
        // Matches equipped slot lines, capturing the slot colour and the processor sprite digit.
        const string Slots = @"m_(red|blue|green)Processors\[\d+\]/m_itemImage: \[sprite Items/13/(\d)\]";
        // Switches to enhancements, stats and enhancements again before the first show. It then
        // applies available card #2 to Alpha, shows Alpha's stats, and finally chooses Gamma.
        var views = Views("call NavalAcademyLogic.SetCaptainEnhancementsActive\ncall NavalAcademyLogic.SetCaptainStatsActive\n"
            + "call NavalAcademyLogic.SetCaptainEnhancementsActive\nshow CaptainEnhancementsLogic\n"
            + "call AvailableProcessorLogic#2.OnItemClick\ncall CaptainEnhancementsLogic.ApplyCaptainProcessors\nshow CaptainEnhancementsLogic\n"
            + "call NavalAcademyLogic.SetCaptainStatsActive\nshow CaptainStatsLogic\n"
            + "call NavalAcademyCaptainLogic#2.OnCaptainClick\ncall NavalAcademyLogic.SetCaptainEnhancementsActive\nshow CaptainEnhancementsLogic\n");
        var cards = Regex.Matches(views[0], @"AvailableProcessorLogic\(Clone\)/m_itemImage: \[sprite Items/13/(\d)\]").Select(m => m.Groups[1].Value).OrderBy(c => c);
        // The three available processor sprites are sorted before comparing, so card order is not
        // part of the check.
        Assert.Equal(new[] { "0", "1", "2" }, cards);
        Assert.Equal(new[] { "red 0" }, Regex.Matches(views[0], Slots).Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));
        // Applying adds a second red slot holding sprite 0.
        Assert.Equal(new[] { "red 0", "red 0" }, Regex.Matches(views[1], Slots).Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));
        // Alpha's accuracy total rises from 17 to 19.
        Assert.Contains("m_accuracyTotalText: 19\n", views[2]);
        // Gamma shows no equipped processor slots.
        Assert.DoesNotMatch(Slots, views[3]);
    }
}
