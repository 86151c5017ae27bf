/*
 * Checks the sign-in screen's form checks, its panel toggles, tab order, language choice and quit,
 * using only scripts from Game.SignIn, Game.SignUp or literal commands. Neither class starts the
 * server, so every expected result here comes from the client alone.
 */
using Xunit;

// The sign-in screen's own jobs, which need no server (issue 2).
public class FormCheckTests
{
    [Fact]
    public void SignInRejectsAnEmailWithoutAtAndClearsBothFields()
    {
        // "ab.cd" has no '@', so the email check fails before any sign-in attempt.
        string shown = Game.Play(Game.SignIn("ab.cd", "password1") + "show UserSignInLogic\n");
        Assert.Contains("m_errorMessageText: Email must contain '@' and be less than 254 characters.", shown);
        // Both fields print as bare paths, meaning the password was cleared too even though it was
        // valid.
        Assert.Contains("UserSignInLogic/m_emailInputField\n", shown);
        Assert.Contains("UserSignInLogic/m_passwordInputField\n", shown);
    }

    [Fact]
    public void SignInRejectsAShortPassword()
    {
        // "abcde" has 5 characters, below the minimum of 8.
        string shown = Game.Play(Game.SignIn("a@b.cd", "abcde") + "show UserSignInLogic\n");
        Assert.Contains("m_errorMessageText: Password must be between 8 and 253 characters.", shown);
    }

    [Fact]
    public void SignUpRejectsAShortUsername()
    {
        // "abc" has 3 characters, below the minimum of 4.
        string shown = Game.Play(Game.SignUp("a@b.cd", "abc", "password1") + "show UserSignUpLogic\n");
        Assert.Contains("m_errorMessageText: Username must be between 4 and 23 characters.", shown);
    }

    [Fact]
    public void ForgotPasswordRejectsAnEmailWithoutAt()
    {
        // OnEmailChange is called after the set so that the typed address reaches the logic before
        // the click checks it.
        string shown = Game.Play(@"call UserSignInLogic.OnResetPasswordClick
            set ForgotPasswordLogic.m_emailInputField nobody.example.com
            call ForgotPasswordLogic.OnEmailChange
            call ForgotPasswordLogic.OnForgotPasswordClick
            show ForgotPasswordLogic
            ");
        Assert.Contains("m_errorMessageText: Email must contain '@' and be less than 254 characters.", shown);
    }
}

public class SignInScreenTests
{
    [Fact]
    public void PanelTogglesShowAndHideWhatTheyName()
    {
        const string toggles = @"call UserSignInLogic.ToggleSignInPanel
            call UserSignInLogic.ToggleEmailHelpText
            call UserSignInLogic.TogglePasswordHelpText
            show UserSignInLogic
            ";
        // Splitting on the component's header line leaves shown[1] as the state before any toggle,
        // shown[2] after one round and shown[3] after two.
        string[] shown = Game.Play("show UserSignInLogic\n" + toggles + toggles).Split("UserSignInLogic\n");
        foreach (var panel in new[] { "m_signInPanel", "m_emailHelpPanel", "m_passwordHelpPanel" })
        {
            Assert.NotEqual(shown[1].Contains($"/{panel}\n"), shown[2].Contains($"/{panel}\n"));
            // One toggle must flip each panel's presence, and a second must restore it.
            Assert.Equal(shown[1].Contains($"/{panel}\n"), shown[3].Contains($"/{panel}\n"));
        }

        string opened = Game.Play("call UserSignInLogic.OnResetPasswordClick\nshow ForgotPasswordLogic\nshow UserSignInLogic\n");
        Assert.Contains("ForgotPasswordLogic/m_emailHelpText", opened);
        // Opening the reset screen must hide the sign-in panel in the UserSignInLogic dump.
        Assert.DoesNotContain("/m_signInPanel\n", opened.Split("UserSignInLogic\n")[1]);
    }

    [Fact]
    public void TabMovesThroughTheSignInForm()
    {
        // Each Tab press is followed by "scene", which reports the selected control as a
        // "selected: " line. The fifth press wraps back to the email field.
        string shown = Game.Play(string.Concat(Enumerable.Repeat("key Tab\nscene\n", 5)));
        var selected = shown.Split('\n').Where(l => l.StartsWith("selected: ")).ToArray();
        Assert.Equal(new[] { "m_emailInputField", "m_passwordInputField", "m_signInButton", "m_resetPasswordPanelButton", "m_emailInputField" },
            selected.Select(l => l.Substring("selected: ".Length)));
    }

    [Fact]
    public void LanguageDropdownOffersBothLanguagesAndSetsTheChoice()
    {
        string shown = Game.Play(@"show LanguageDropdownLogic
            set LanguageDropdownLogic.m_languageDropdown Espanol
            show LanguageDropdownLogic
            set LanguageDropdownLogic.m_languageDropdown English
            ");
        Assert.Contains("LanguageDropdownLogic: English", shown);
        Assert.Contains("LanguageDropdownLogic: Espanol", shown);
        var logged = shown.Split('\n');
        // Each choice logs its language in lower case, in the order chosen.
        Assert.Equal(new[] { "espanol", "english" }, logged.Where(l => l == "espanol" || l == "english"));
    }

    [Fact]
    public void QuitEndsThePlayer()
    {
        string shown = Game.Play("call CloseGameLogic.OnQuitGameClick\nscene\n");
        // After quitting, "scene" must no longer report the sign-in scene.
        Assert.DoesNotContain("scene: sign-in", shown);
    }
}
