using System;
using System.Linq;
using System.Net;
using System.Reflection;
using APICommon.Common;
using log4net;
using Newtonsoft.Json;

namespace Core
{
    /// <summary>
    /// The user's chat account on the app's server.
    /// </summary>
    public static class ChatManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private class ChatUserAnswer
        {
            public bool Exists { get; set; }
        }

        /// <summary>
        /// Whether the server has a chat user for this id; false when it can't be asked.
        /// </summary>
        public static bool DoesUserExist(string applicationInstanceId)
        {
            try
            {
                return ApiUtils.Call<ChatUserAnswer>("chat/user?id=" + Uri.EscapeDataString(GetSafeUserId(applicationInstanceId))).Exists;
            }
            catch (Exception ex) when (ex is WebException || ex is JsonException)
            {
                LogWriter.Warn(ErrorHandler.ExtractExceptionInfo(ex, "Failed checking chat user"));
                return false;
            }
        }

        /// <summary>
        /// The id with only its letters and digits, as chat user ids are.
        /// </summary>
        public static string GetSafeUserId(string applicationInstanceId)
        {
            return new string((applicationInstanceId ?? "").Where(char.IsLetterOrDigit).ToArray());
        }
    }
}
