/*
 * Records why a notification finished, such as an error, a timeout, the user opening the app, a
 * logout or another notification.
 */
namespace Brirelor.Models
{
    public enum FinishedNotificationOrigin
    {
        Error,
        Window,
        Timeout,
        DontShow,
        AppOpen,
        Skipped,
        Logout,
        OtherNotification
    }
}
