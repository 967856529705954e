namespace Core
{
    /// <summary>
    /// Titles of the notifications that ShowNotificationMessageEvent carries.
    /// </summary>
    public static class NotificationMessage
    {
        public const string General = "General";
    }
}
