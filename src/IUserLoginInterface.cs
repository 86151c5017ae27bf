// The functions that the sign-in, sign-up and forgot-password forms share.
public interface IUserLoginInterface
{
    void OnInputFieldClick(int inputFieldClicked);
    void ResetCredentials();
    void ToggleEmailHelpText();
}
