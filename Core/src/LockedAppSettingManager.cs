using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Settings that the host locks: a locked value is used in place of the user's.
    /// </summary>
    public static class LockedAppSettingManager
    {
        private static Dictionary<string, object> _lockedSettings = new Dictionary<string, object>();

        public static void SetLockedSettings(Dictionary<string, object> lockedSettings)
        {
            _lockedSettings = lockedSettings ?? new Dictionary<string, object>();
        }

        public static object GetAppSetting(string key, object defaultValue)
        {
            object lockedValue;
            return _lockedSettings.TryGetValue(key, out lockedValue) ? lockedValue : defaultValue;
        }
    }
}
