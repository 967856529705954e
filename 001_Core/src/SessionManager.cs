using System;

namespace Core
{
    /// <summary>
    /// The session keys that some stores put into their preview URLs.
    /// </summary>
    public static class SessionManager
    {
        public static string GetSessionKey(string sessionSourceName)
        {
            throw new NotImplementedException();
        }
    }
}
