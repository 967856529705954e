using System;

namespace Core
{
    /// <summary>
    /// The user's chat account on the app's server.
    /// </summary>
    public static class ChatManager
    {
        public static bool DoesUserExist(string applicationInstanceId)
        {
            throw new NotImplementedException();
        }

        public static string GetSafeUserId(string applicationInstanceId)
        {
            throw new NotImplementedException();
        }
    }
}
