namespace Shared.Analytics
{
    /// <summary>
    /// Sent lower-cased as "logoutnotificationwindow" in label1 of signin_attempt.
    /// </summary>
    public enum SigninOrigin
    {
        LogoutNotificationWindow
    }
}
