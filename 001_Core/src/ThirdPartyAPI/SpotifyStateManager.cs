namespace Core.ThirdPartyAPI
{
    /// <summary>
    /// Keeps the Spotify login state in the database.
    /// </summary>
    public class SpotifyStateManager
    {
        private readonly DataAccessManager _dataAccessManager;

        public SpotifyStateManager(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
        }
    }
}
