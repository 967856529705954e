/*
 * Signs in to the app's server through ApiUtils.Call using the identity of a third-party login
 * manager. The result is kept in three static flags that any caller can read. Login sets all three
 * flags from the server's answer, and Logout clears them. A web or JSON failure during sign-in
 * also clears them.
 */
using System;
using System.Net;
using System.Reflection;
using APICommon.Common;
using Core.ThirdPartyAPI;
using log4net;
using Newtonsoft.Json;

namespace Core
{
    /// <summary>
    /// The sign-in to the app's server with a third-party account, and what the account may do.
    /// </summary>
    public static class TrackhunterApiLoginManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The shape into which the server's login answer is deserialized.
        /// </summary>
        private class LoginAnswer
        {
            public string ProfileId { get; set; }

            public bool IsPremium { get; set; }

            public bool HasExtendedPermissions { get; set; }
        }

        /// <summary>
        /// These setters are private, so only Login and Logout change the flags.
        /// </summary>
        public static bool HasExtendedPermissions { get; private set; }

        public static bool IsPremium { get; private set; }

        public static bool IsLoggedIn { get; private set; }

        /// <summary>
        /// Signs in with the connected account; the profile id that the server gives, or null when
        /// the sign-in failed.
        /// </summary>
        public static string Login(IThirdPartyAPILoginManager loginManager, string applicationInstanceId)
        {
            try
            {
                var answer = ApiUtils.Call<LoginAnswer>("login", new
                {
                    Provider = loginManager.ApiName,
                    ThirdPartyId = loginManager.Id,
                    loginManager.Email,
                    Name = loginManager.DisplayName,
                    ApplicationInstanceId = applicationInstanceId
                });
                // An empty or missing profile id counts as a failed sign-in. Premium and extended
                // permissions are then forced false, whatever the answer says.
                IsLoggedIn = !string.IsNullOrEmpty(answer.ProfileId);
                IsPremium = IsLoggedIn && answer.IsPremium;
                HasExtendedPermissions = IsLoggedIn && answer.HasExtendedPermissions;
                return IsLoggedIn ? answer.ProfileId : null;
            }
            catch (Exception ex) when (ex is WebException || ex is JsonException)
            {
                // Other exception types are not caught here, and they leave the flags as they were
                // before the call.
                LogWriter.Warn(ErrorHandler.ExtractExceptionInfo(ex, "Failed signing in to the server with " + loginManager.ApiName));
                Logout();
                return null;
            }
        }

        public static void Logout()
        {
            IsLoggedIn = false;
            IsPremium = false;
            HasExtendedPermissions = false;
        }
    }
}
