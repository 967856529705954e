/*
 * Handles Facebook sign-in through an OAuth flow that returns the access token directly, opens
 * Facebook feed dialogs for sharing, and caches the signed-in profile. GetLoginUrl embeds a random
 * state value held by this instance. PerformLogin then takes the redirect's parameters, checks
 * that state, stores the token and its expiry in the FacebookState, and fetches id, name, email
 * and avatar from the Graph API. Share methods build a WebDialogSpec and hand it to
 * OpenWebDialogEvent subscribers instead of opening anything themselves. Profile and token data
 * live in the FacebookState loaded at construction, which is written back only when SaveState is
 * called.
 */
using System;
using System.Linq;
using Core.ThirdPartyAPI;
using APICommon.Common;
using Core.WebClientWrapper;
using Core.WebDialog;

namespace Core
{
    public class FacebookManager : BaseAPIManager, IThirdPartyAPILoginManager
    {
        /// <summary>
        /// Sent as client_id in the login URL and as app_id in both feed dialog URLs.
        /// </summary>
        private const string ApplicationId = "YOUR_FACEBOOK_APP_ID";

        public delegate void OpenWebDialogEventHandler(WebDialogSpec webDialogSpec);

        /// <summary>
        /// Subscribers open the dialog the spec describes. With no subscriber, share requests do
        /// nothing.
        /// </summary>
        public event OpenWebDialogEventHandler OpenWebDialogEvent;

        /// <summary>
        /// Used as redirect_uri in the login, share and logout URLs. Its host is also what
        /// URLIsFacebookCancelLoginUrl compares against.
        /// </summary>
        public const string RedirectUrl = "https://www.musicapp.example/connected";

        private const string PermissionsScope = "email";

        private const string ShareTrackHunterLinkTarget = "http://musicapp.example";

        private const string FacebookGraphUrlRoot = "https://graph.facebook.com/v2.12/";

        /// <summary>
        /// Null until GetAuthCodeRequestState first runs, then fixed for the life of this instance.
        /// </summary>
        private string _authCodeRequestState;

        private readonly FacebookState _facebookState;

        private readonly DataAccessManager _dataAccessManager;

        /// <summary>
        /// Counts WebExceptions raised while opening the application share dialog since the last
        /// token registration. IsFirstBadRequest reads it and RegisterAccessToken resets it to
        /// zero.
        /// </summary>
        private int _deauthorisedCount;

        private readonly string _tempFilePath;

        /// <summary>
        /// Set by PerformLogin when a login returned no email, so GetLoginUrl asks for the email
        /// permission again. It is an instance field and is not part of the saved FacebookState.
        /// </summary>
        private bool _emailPermsDeclinedByUser;

        /// <summary>
        /// Thirty days, used by the constructor to expire the stored shared state.
        /// </summary>
        private static readonly TimeSpan ResetSharedRecentlyTimespan = new TimeSpan(30, 0, 0, 0);

        public FacebookManager(DataAccessManager dataAccessManager, string tempFilePath)
        {
            LogWriter.Debug("Setting up FacebookManager");

            _dataAccessManager = dataAccessManager;

            LogWriter.Debug("Loading Facebook state");

            _facebookState = _dataAccessManager.LoadFacebookState();

            _tempFilePath = tempFilePath;

            // If it's been longer than ResetSharedRecentlyTimespan since this profile shared TH then reset the shared state
            LogWriter.Debug("Checking whether to reset application shared state");
            // Example: for a share recorded 31 days ago, its time plus 30 days is already past, so
            // the shared state is cleared. A share 10 days ago is kept. A never-shared state holds
            // DateTime.MinValue, also passes, and is simply reset again.
            if (_facebookState.ApplicationSharedDateTime.Add(ResetSharedRecentlyTimespan) <= DateTime.Now)
            {
                LogWriter.Debug("Resetting shared state");
                _facebookState.ResetApplicationSharedState();
            }

            LogWriter.Debug("Finished setting up FacebookManager");
        }

        public string ApiName
        {
            get { return "Facebook"; }
        }

        // A unique string that's send to FB as a login flow check
        private string GetAuthCodeRequestState()
        {
            // Created once with Utils.RandomString(10) and reused, so the value put into the login
            // URL is the one PerformLogin later compares. A response to a URL built by another
            // FacebookManager instance fails that check.
            return _authCodeRequestState ?? (_authCodeRequestState = Utils.RandomString(10));
        }

        private static string MaskSecret(string secret)
        {
            // Null or empty input comes back unchanged, and anything else becomes "***". Logs
            // therefore show whether a value was present without showing its content.
            return string.IsNullOrEmpty(secret) ? secret : "***";
        }

        private bool RegisterAccessToken(string accessToken, string expires)
        {
            int expiresIn;
            // expires is the expires_in value in seconds. A missing or non-numeric value rejects
            // the login before anything is stored.
            if (!Int32.TryParse(expires, out expiresIn))
                return false;

            _facebookState.SetAccessToken(accessToken);
            // Example: expires "7200" gives an expiry two hours from now in local time, which
            // FacebookState compares with DateTime.Now.
            _facebookState.SetAccessTokenExpireTime(DateTime.Now.AddSeconds(expiresIn));

            // A fresh token clears the failure count, so IsFirstBadRequest returns true again.
            _deauthorisedCount = 0;

            return true;
        }

        public bool IsFirstBadRequest()
        {
            return _deauthorisedCount <= 0;
        }

        public bool IsLoggedIn()
        {
            bool loggedIn = _facebookState.IsLoggedIn();
            LogWriter.Debug($"Checking whether logged into Facebook: {nameof(IsLoggedIn)}[{loggedIn}]");
            return loggedIn;
        }

        /// <summary>
        /// Explicit interface implementation that exposes the IsConnected method as the interface's
        /// property.
        /// </summary>
        bool IThirdPartyAPILoginManager.IsConnected
        {
            get { return IsConnected(); }
        }

        public bool IsConnected()
        {
            bool connected = _facebookState.IsConnected();
            LogWriter.Debug($"Checking whether connected to Facebook: {nameof(IsConnected)}[{connected}]");
            return connected;
        }

        public bool HasExpiredAccessToken()
        {
            return _facebookState.HasExpiredToken();
        }

        public string GetFanpageUrl()
        {
            return @"http://www.facebook.com/musicapppage";
        }

        public string GetLoginUrl()
        {
            // auth_type=rerequest is added only after a login came back without an email, so
            // Facebook asks for the declined permission again.
            string reauthString = _emailPermsDeclinedByUser ? "&auth_type=rerequest" : "";

            // response_type=token makes Facebook put the access token, expiry and state straight
            // into the redirect that PerformLogin parses. The email scope is what fills the
            // profile email.
            var loginString =
                "https://www.facebook.com/v3.1/dialog/oauth?client_id=" + ApplicationId +
                "&redirect_uri=" + Utils.URLEncode(RedirectUrl) +
                "&state=" + GetAuthCodeRequestState() +
                "&response_type=token&display=popup" +
                "&scope=" + PermissionsScope + reauthString;

            return loginString;
        }

        public string GetProfilePictureUrl()
        {
            if (_facebookState != null)
                return FacebookGraphUrlRoot + _facebookState.GetProfileId() + @"/picture?type=square";

            return null;
        }

        internal bool URLIsFacebookCancelLoginUrl(string url)
        {
            // Url request has been cancelled when redirect URL is given and error_reason == user_denied
            var structure = new APICommon.Common.URLStructure(url);
            // Only the hosts are compared, so any path on the redirect host counts. The
            // error_reason value must be exactly user_denied.
            var redirectStructure = new APICommon.Common.URLStructure(RedirectUrl);

            if (structure.Host.Equals(redirectStructure.Host) &&
                 structure.Parameters.ContainsKey("error_reason") &&
                 structure.Parameters["error_reason"].Equals("user_denied"))
            {
                return true;
            }

            return false;
        }

        public void ShareTrackWithDialog(string trackName, string targetUrl)
        {
            LogWriter.Debug($"Sharing track [{trackName}] URL[{targetUrl}]");

            var dialogParameters =
                $"app_id={ApplicationId}&display=popup&link={Utils.URLEncode(targetUrl)}&redirect_uri={Utils.URLEncode(RedirectUrl)}";

            // Builds a feed dialog URL for the given link with the same redirect used at login,
            // and raises it for the subscriber to open.
            RaiseOpenDialogEvent(new WebDialogSpec
            {
                URL = "https://www.facebook.com/dialog/feed?" + dialogParameters,
                Action = WebDialogActions.FacebookShare,
                Title = "Share Track On Facebook"
            });
        }

        public void ShareTrackhunterWithDialog()
        {
            try
            {
                // The spec is built without any network call. A WebException can therefore only
                // come from the event subscriber.
                RaiseOpenDialogEvent(GetFacebookShareApplicationWebDialog());
            }
            catch (System.Net.WebException)
            {
                // Counts the failure for IsFirstBadRequest, then rethrows so the caller still sees
                // the WebException.
                _deauthorisedCount++;
                throw;
            }
        }

        public WebDialogSpec GetFacebookShareApplicationWebDialog()
        {
            LogWriter.Debug($"Sharing Trackhunter URL[{ShareTrackHunterLinkTarget}]");

            var dialogParameters =
                $"app_id={ApplicationId}&display=popup&link={Utils.URLEncode(ShareTrackHunterLinkTarget)}&redirect_uri={Utils.URLEncode(RedirectUrl)}";

            return new WebDialogSpec
            {
                URL = "https://www.facebook.com/dialog/feed?" + dialogParameters,
                Action = WebDialogActions.FacebookShare,
                Title = "Share Trackhunter on Facebook"
            };
        }

        private void RaiseOpenDialogEvent(WebDialogSpec webDialogSpec)
        {
            // The null check avoids a NullReferenceException when nobody has subscribed.
            if (OpenWebDialogEvent != null)
            {
                OpenWebDialogEvent(webDialogSpec);
            }
        }

        internal void ClearLogin()
        {
            _facebookState.ClearLoggedInState();
        }

        public string GetLogoutUrl()
        {
            return "https://www.facebook.com/logout.php?next=" + Utils.URLEncode(RedirectUrl) + "&access_token=" + _facebookState.GetAccessToken();
        }

        private string BuildBasicDataUrl()
        {
            // Requests only id, email, name and picture, with %2C as an encoded comma. The access
            // token is the last parameter, which the logging in FetchBasicData relies on.
            return FacebookGraphUrlRoot + "me?fields=id%2Cemail%2Cname%2Cpicture&access_token=" + _facebookState.GetAccessToken();
        }

        public string DisplayName
        {
            get { return GetUsersName(); }
        }

        public string GetUsersName()
        {
            return _facebookState.GetProfileName();
        }

        public string Email
        {
            get { return GetUsersEmailAddress(); }
        }

        public string GetUsersEmailAddress()
        {
            return _facebookState.GetProfileEmailAddress();
        }

        public string Id
        {
            get { return GetUserId(); }
        }

        public string GetUserId()
        {
            return _facebookState.GetProfileId();
        }

        public string AvatarPath
        {
            get
            {
                return GetUserAvatarPath();
            }
        }

        public string GetUserAvatarPath()
        {
            // Return the cached path
            if (IsConnected() && string.IsNullOrEmpty(_facebookState.ProfileAvatarPath))
            {
                FetchBasicData();
            }
            if (string.IsNullOrEmpty(_facebookState.ProfileAvatarPath))
            {
                return null;
            }
            return _facebookState.ProfileAvatarPath;
        }

        private bool FetchBasicData()
        {
            LogWriter.Debug("Fetching basic profile data");

            // Without a token, no request is made and the method returns false.
            if (_facebookState.GetAccessToken() != null)
            {
                var url = BuildBasicDataUrl();
                // Cutting at the first '&' keeps the access token out of the log.
                LogWriter.Debug($"Fetching from URL[{url.Split('&')[0]}]");

                try
                {
                    IWebClient wc = new WebClientExImpl();
                    // One web client serves both the profile JSON and the avatar download.
                    var jObj = JSONHelper.ParseJson(wc.DownloadString(url));

                    var id = (string)jObj["id"];
                    var name = (string)jObj["name"];
                    // A missing key casts to null. The email is absent when the user declined that
                    // permission, and PerformLogin checks for that.
                    var email = (string)jObj["email"];

                    // The id must be stored before GetProfilePictureUrl runs, because the picture
                    // URL is built from it.
                    _facebookState.SetProfileId(id);
                    _facebookState.SetProfileName(name);
                    _facebookState.SetProfileEmail(email);

                    LogWriter.Debug($"Got ID[{id}] Name[{name}] Email[{email}]");

                    // Retrieve the avatar
                    var avatarUrl = GetProfilePictureUrl();
                    // The avatar goes to facebookAvatar.jpg under the temp folder given to the
                    // constructor. The value CacheAvatar returns becomes the path that
                    // GetUserAvatarPath serves.
                    _facebookState.ProfileAvatarPath = CacheAvatar(wc, avatarUrl, System.IO.Path.Combine(_tempFilePath, @"facebookAvatar.jpg"));

                   return true;
                }
                catch (System.Net.WebException)
                {

                }
            }
            else
            {
                LogWriter.Debug("Can't fetch, no access token");
                return false;
            }

            // Reached only after a WebException. Other exceptions, such as a JSON parse failure,
            // propagate to the caller.
            return false;
        }

        internal FacebookLoginResult PerformLogin(string responseData)
        {
            LogWriter.Debug("Performing Facebook Login from response data");

            var response = Utils.ParseQueryString(responseData, false);

            if (LogWriter.IsDebugEnabled)
            {
                foreach (var key in response.AllKeys)
                {
                    // Logs every received parameter, masking only the access_token value.
                    LogWriter.Debug($"Key[{Utils.URLDecode(key)}] Value[{("access_token".Equals(key) ? MaskSecret(response[key]) : Utils.URLDecode(response[key]))}]");
                }
            }

            // The value of the state query string parameter we received which should
            // match the one sent.
            var authState = Utils.URLDecode(response["state"]);

            // The access token that can be used to make API calls.
            var accessToken = response["access_token"];

            // The number of seconds that the token will be valid for.
            var expires = response["expires_in"];

            LogWriter.Debug($"State[{authState}] AccessToken[{MaskSecret(accessToken)}] Expires[{expires}]");

            // All three parameters are required. A response without one, such as an error
            // redirect, falls through to the failure at the end.
            if (authState != null && accessToken != null && expires != null)
            {
                // A state that differs from the one this instance generated rejects the response
                // without storing the token.
                if (authState.Equals(GetAuthCodeRequestState()))
                {
                    LogWriter.Debug("SUCCESS AccessToken [" + MaskSecret(accessToken) + "] Expires [" + expires + "]");
                    
                    // Short-circuit order matters: the token is stored first because
                    // FetchBasicData needs it for the Graph request.
                    if (RegisterAccessToken(accessToken, expires) &&
                        FetchBasicData())
                    {
                        LogWriter.Debug("Hello, " + GetUsersName());

                        // If we didn't get an email address then don't save the login so next time we are prompted
                        // to give the perms again
                        if (String.IsNullOrEmpty(GetUsersEmailAddress()))
                        {
                            _emailPermsDeclinedByUser = true;
                            ClearLogin();

                            return new FacebookLoginResult
                            {
                                LoginSuccessful = false,
                                ErrorCode = "MissingEmail"
                            };
                        }
                        else
                        {
                            _emailPermsDeclinedByUser = false;
                        }

                        return new FacebookLoginResult
                        {
                            LoginSuccessful = true
                        };
                    }
                    else
                    {
                        LogWriter.Debug("Failed getting basic data");
                        return new FacebookLoginResult
                        {
                            LoginSuccessful = false
                        };
                    }
                }
                else
                {
                    LogWriter.Debug("Invalid AuthState[" + authState + @"] should be [" + GetAuthCodeRequestState() + "]");

                    return new FacebookLoginResult
                    {
                        LoginSuccessful = false
                    };
                }
            }

            LogWriter.Debug("authState, accessToken or expires ARE NULL");
            return new FacebookLoginResult
            {
                LoginSuccessful = false
            };
        }

        public bool LoginIsLikely(string responseData)
        {
            // like: access_token=xxx&token_type=Bearer&expires_in=7200&scope=basic_info%20public_profile&state=pZjzgPBX3W

            var response = Utils.ParseQueryString(responseData, false);

            // Checks only that the three keys exist, not their values or the state match.
            // PerformLogin does the actual validation.
            return response.AllKeys.Contains("state") && response.AllKeys.Contains("access_token") && response.AllKeys.Contains("expires_in");
        }

        public void SaveState()
        {
            LogWriter.Debug("Saving Facebook state");
            // Changes made by login, profile fetch or ClearLogin stay in memory until this is
            // called.
            _dataAccessManager.SaveFacebookState(_facebookState);
        }
    }

    // Facebook Login Response Parameters:
    // State - Client state - The random string passed in earlier, unique to each request to Facebook and should be verified on response.
    // Access_Token - Indicates the Access Token
    // Expires_In - Indicates the time in seconds the Access Token will be valid for.

    internal class FacebookLoginResult
    {
        public bool LoginSuccessful
        {
            get; set;
        }

        /// <summary>
        /// Set only to MissingEmail, by PerformLogin. It stays null on every other failure and on
        /// success.
        /// </summary>
        public string ErrorCode
        {
            get; set;
        }
    }
}
