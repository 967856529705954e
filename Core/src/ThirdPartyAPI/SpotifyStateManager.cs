namespace Core.ThirdPartyAPI
{
    /// <summary>
    /// The Spotify login as a connect leaves it in the database: its access token.
    /// </summary>
    public class SpotifyStateManager
    {
        private readonly DataAccessManager _dataAccessManager;

        public SpotifyStateManager(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
        }

        public string GetAccessToken()
        {
            return _dataAccessManager.LoadSpotifyAccessToken();
        }
    }
}
