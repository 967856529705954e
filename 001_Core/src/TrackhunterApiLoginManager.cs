namespace Core
{
    /// <summary>
    /// The sign-in to the app's server and what the account may do.
    /// </summary>
    public static class TrackhunterApiLoginManager
    {
        public static bool HasExtendedPermissions { get; private set; }

        public static bool IsPremium { get; private set; }
    }
}
