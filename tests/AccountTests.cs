/*
 * Runs the account screens end to end: sign-up, sign-in with remember me, forgot password, change
 * password, and the connection status box. Each test builds a script of player commands (frames,
 * show, set, call, scene) and passes it to Game.Play, then checks the printed state of the named
 * scripts. A test that needs several runs calls Game.Play again with the same user from
 * Game.NewUser. Passing the same prefs folder carries saved PlayerPrefs from one run to the next.
 */
using Xunit;

// The sign-in screen's jobs against the server stand-in (issue 3).
public class AccountTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the server is started before every test.
    /// </summary>
    public AccountTests() => Game.StartServer();

    [Fact]
    public void StatusBoxShowsTheConnection()
    {
        string shown = Game.Play("frames 3\nshow NetworkAndGameInfoLogic\n");
        Assert.Contains("m_onlineStatusInputField: Online", shown);
        Assert.Matches(@"m_pingInputField: \d+ ms", shown);
        Assert.Contains("m_buildInfoInputField: v0.0.1t", shown);
        Assert.Contains("m_buildStatusInputField: Up To Date", shown);
    }

    [Fact]
    public void StatusBoxStaysWithoutAServer()
    {
        string shown = Game.Play("frames 3\nshow NetworkAndGameInfoLogic\n", server: "127.0.0.2");
        Assert.DoesNotContain("Online", shown);
        // The ping field is expected to appear by its path alone, with nothing after it on the
        // line.
        Assert.Contains("NetworkAndGameInfoLogic/m_pingInputField\n", shown);
    }

    [Fact]
    public void SignUpStartsTheGame()
    {
        var (email, name) = Game.NewUser();
        // The first scene command shows the load under way. The ten frames leave room for the
        // stub's loading steps: progress reaches 0.9 after three frames, and activation comes a
        // frame later. The second scene command shows the scene that was loaded.
        string shown = Game.Play(Game.SignUp(email, name) + "scene\nframes 10\nscene\n");
        Assert.Contains("loading: ground-base", shown);
        Assert.Contains("scene: ground-base", shown);
    }

    [Fact]
    public void SignUpWithATakenEmailIsRefused()
    {
        var (email, name) = Game.NewUser();
        Game.Play(Game.SignUp(email, name));
        // Same email, different name: the refusal must show the error and start no load.
        string shown = Game.Play(Game.SignUp(email, name + "x") + "show UserSignUpLogic\n");
        Assert.Contains("m_errorMessageText: Incorrect credentials. Try a new combo!", shown);
        Assert.DoesNotContain("loading: ground-base", shown);
    }

    [Fact]
    public void SignInWithAWrongPasswordIsRefused()
    {
        var (email, name) = Game.NewUser();
        Game.Play(Game.SignUp(email, name));
        string shown = Game.Play(Game.SignIn(email, "wrongpass1") + "show UserSignInLogic\n");
        Assert.Contains("m_errorMessageText: Incorrect email or password!", shown);
    }

    [Fact]
    public void SignInRemembersTheUserOnlyWhileAsked()
    {
        var (email, name) = Game.NewUser();
        Game.Play(Game.SignUp(email, name));
        string prefs = Game.NewPrefs();
        string shown = Game.Play("set UserSignInLogic.m_rememberMeToggle on\n" + Game.SignIn(email) + "frames 10\nscene\n", prefs);
        Assert.Contains("scene: ground-base", shown);
        // Single expects exactly one PlayerPrefs.json anywhere under the prefs folder and throws
        // if there are none or several.
        string kept = File.ReadAllText(Directory.GetFiles(prefs, "PlayerPrefs.json", SearchOption.AllDirectories).Single());
        Assert.Contains(email, kept);
        Assert.Contains("partial_hash", kept);
        Assert.Contains("guid", kept);

        // A new start fills the form, so the user only presses sign in; this time without remember me.
        shown = Game.Play("show UserSignInLogic\nset UserSignInLogic.m_rememberMeToggle off\ncall UserSignInLogic.SendUserSignInData\nframes 10\nscene\n", prefs);
        Assert.Contains($"m_emailInputField: {email}", shown);
        Assert.Contains("m_rememberMeToggle: [on]", shown);
        Assert.Contains("scene: ground-base", shown);

        // Because remember me was off at the last sign-in, a third run must show neither the email
        // nor the toggle on.
        shown = Game.Play("show UserSignInLogic\n", prefs);
        Assert.DoesNotContain(email, shown);
        Assert.Contains("m_rememberMeToggle: [off]", shown);
    }

    [Fact]
    public void ForgotPasswordSendsTheRequestAndReturnsToSignIn()
    {
        var (email, name) = Game.NewUser();
        string shown = Game.Play($@"call UserSignInLogic.OnResetPasswordClick
            set ForgotPasswordLogic.m_emailInputField {email}
            call ForgotPasswordLogic.OnEmailChange
            call ForgotPasswordLogic.OnForgotPasswordClick
            show ForgotPasswordLogic
            show UserSignInLogic
            ");
        Assert.Contains("ForgotPasswordLogic (inactive)", shown);
        Assert.Contains("UserSignInLogic/m_signInPanel\n", shown);
    }

    /// <summary>
    /// The leading frames 10 lets the scene that sign-up loads become active before the settings
    /// panel is used. The tests treat secret123 as the password Game.SignUp gives.
    /// </summary>
    static string ChangePassword(string oldPassword, string newPassword, string confirm) => $@"
        frames 10
        call SettingsButtonLogic.ToggleSettingsPanel
        call SettingsButtonLogic.ToggleResetPasswordPanel
        set ResetPasswordLogic.m_oldPasswordInputField {oldPassword}
        call ResetPasswordLogic.OnOldPasswordChange
        set ResetPasswordLogic.m_newPasswordInputField {newPassword}
        call ResetPasswordLogic.OnNewPasswordChange
        set ResetPasswordLogic.m_confirmPasswordInputField {confirm}
        call ResetPasswordLogic.OnConfirmPasswordChange
        call ResetPasswordLogic.OnResetPasswordClick
        show ResetPasswordLogic
        ";

    [Fact]
    public void ChangePasswordChecksTheFormThenChangesIt()
    {
        var (email, name) = Game.NewUser();
        // Both attempts share one run: the first has a confirmation that differs from the new
        // password, the second a matching one.
        string shown = Game.Play(Game.SignUp(email, name)
            + ChangePassword("secret123", "newsecret1", "newsecret2")
            + ChangePassword("secret123", "newsecret1", "newsecret1"));
        Assert.Contains("m_errorMessageText: Passwords do no not match!", shown);
        Assert.Contains("m_errorMessageText: Password changed successfully. You will receive an email shortly.", shown);

        // A fresh run signs in with the new password to prove the change was kept.
        shown = Game.Play(Game.SignIn(email, "newsecret1") + "frames 10\nscene\n");
        Assert.Contains("scene: ground-base", shown);
    }

    [Fact]
    public void ChangePasswordWithAWrongOldPasswordIsRefused()
    {
        var (email, name) = Game.NewUser();
        string shown = Game.Play(Game.SignUp(email, name) + ChangePassword("notmine12", "newsecret1", "newsecret1"));
        Assert.Contains("m_errorMessageText: Old password did not match!", shown);
    }
}
