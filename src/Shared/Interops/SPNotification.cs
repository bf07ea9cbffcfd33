namespace Shared.Interops
{
    /// <summary>
    /// Notifications the engine sends about a session.
    /// </summary>
    public enum SPNotification
    {
        SP_NOTIFICATION_SP_HIGH_LOAD,
    }

    /// <summary>
    /// Code of a notification delivered through DelegateNotify and carried by SPMessage; the
    /// program names none of its values.
    /// </summary>
    public enum SPNotificationType
    {
    }
}
