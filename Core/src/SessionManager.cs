using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// The session keys that some stores put into their preview URLs, by store.
    /// </summary>
    public static class SessionManager
    {
        private static readonly Dictionary<string, string> SessionKeys = new Dictionary<string, string>();

        /// <summary>
        /// Null while the store has given no session.
        /// </summary>
        public static string GetSessionKey(string sessionSourceName)
        {
            lock (SessionKeys)
            {
                string key;
                return SessionKeys.TryGetValue(sessionSourceName, out key) ? key : null;
            }
        }

        internal static void SetSessionKey(string sessionSourceName, string sessionKey)
        {
            lock (SessionKeys)
            {
                SessionKeys[sessionSourceName] = sessionKey;
            }
        }
    }
}
