/*
 * Holds the saved Facebook session: the access token and its expiry, the profile id, name and
 * email, the cached avatar path, and when and by which profile the application was last shared. It
 * is Serializable and exposes the fields as properties, and most of them also through Get/Set
 * methods over the same backing fields. Connected only requires a known profile id. Logged in also
 * requires a non-null, unexpired token.
 */
using System;

namespace Core
{
    [Serializable]
    public class FacebookState
    {
        private string _accessToken;
        private DateTime _accessTokenExpireTime;
        private string _profileId;
        private string _profileName;
        private string _profileEmail;
        private string _profileAvatar;

        /// <summary>
        /// DateTime.MinValue marks "never shared". ApplicationSharedRecently tests for it and
        /// ResetApplicationSharedState restores it.
        /// </summary>
        private DateTime _applicationSharedDateTime = DateTime.MinValue;
        private string _applicationSharedByProfileId;

        public string AccessToken
        {
            get { return _accessToken; }
            set { this._accessToken = value; }
        }

        public DateTime AccessTokenExpireTime
        {
            get { return _accessTokenExpireTime; }
            set { _accessTokenExpireTime = value; }
        }

        public string ProfileId
        {
            get { return _profileId; }
            set { _profileId = value; }
        }

        public string ProfileName
        {
            get { return _profileName; }
            set { _profileName = value; }
        }

        public string ProfileEmail
        {
            get { return _profileEmail; }
            set { _profileEmail = value; }
        }

        public string ProfileAvatarPath
        {
            get { return _profileAvatar; }
            set { _profileAvatar = value; }
        }

        public DateTime ApplicationSharedDateTime
        {
            get { return _applicationSharedDateTime; }
            set { _applicationSharedDateTime = value; }
        }

        public string ApplicationSharedByProfileId
        {
            get { return _applicationSharedByProfileId; }
            set { _applicationSharedByProfileId = value; }
        }

        public FacebookState()
        {
        }

        /// <summary>
        /// Email, avatar path and the shared fields keep their defaults.
        /// </summary>
        public FacebookState(string accessToken, DateTime accessTokenExpireTime, string profileId, string profileName)
        {
            this._accessToken = accessToken;
            this._accessTokenExpireTime = accessTokenExpireTime;
            this._profileId = profileId;
            this._profileName = profileName;
        }

        #region Public Getters/Setters

        public string GetAccessToken()
        {
            return _accessToken;
        }

        public void SetApplicationShared()
        {
            _applicationSharedDateTime = DateTime.Now;
            // Records the current profile as the sharer, so a different profile signing in later
            // does not count as having shared.
            _applicationSharedByProfileId = this._profileId;
        }

        public void ResetApplicationSharedState()
        {
            _applicationSharedDateTime = DateTime.MinValue;
            _applicationSharedByProfileId = "";
        }

        public bool ApplicationSharedRecently()
        {
            // Example: profile A shares, then profile B's id is stored. The date is set but the
            // ids differ, so the result is false.
            return
                (!_applicationSharedDateTime.Equals(DateTime.MinValue)) &&
                (_profileId == _applicationSharedByProfileId);
        }

        public void SetAccessToken(string accessToken)
        {
            this._accessToken = accessToken;
        }

        public DateTime GetAccessTokenExpireTime()
        {
            return _accessTokenExpireTime;
        }

        public void SetAccessTokenExpireTime(DateTime accessTokenExpireTime)
        {
            _accessTokenExpireTime = accessTokenExpireTime;
        }

        public string GetProfileId()
        {
            return _profileId;
        }

        public void SetProfileId(string profileId)
        {
            _profileId = profileId;
        }

        public string GetProfileName()
        {
            return _profileName;
        }

        public string GetProfileEmailAddress()
        {
            return _profileEmail;
        }

        public void SetProfileName(string profileName)
        {
            _profileName = profileName;
        }

        public void SetProfileEmail(string profileEmail)
        {
            _profileEmail = profileEmail;
        }

        #endregion

        private bool AccessTokenValid()
        {
            // An expiry equal to now still counts as valid, since CompareTo <= 0 means now is not
            // later than the expiry. Local time is used on both sides.
            return _accessToken != null && (DateTime.Now.CompareTo(_accessTokenExpireTime) <= 0);
        }

        public bool IsLoggedIn()
        {
            return IsConnected() && AccessTokenValid();
        }

        public bool IsConnected()
        {
            // Only the profile id is checked, so a connected user may still have a missing or
            // expired token.
            return _profileId != null;
        }

        public bool HasExpiredToken()
        {
            // True only when a profile and a token both exist and the token is past its expiry. A
            // missing token gives false.
            return _profileId != null && _accessToken != null && !AccessTokenValid();
        }

        public void ClearLoggedInState()
        {
            // The expiry becomes now and the token, avatar, id and name are nulled. Email and the
            // shared fields keep their values.
            this._accessToken = null;
            this._accessTokenExpireTime = DateTime.Now;
            this._profileAvatar = null;
            this._profileId = null;
            this._profileName = null;
        }
    }
}
