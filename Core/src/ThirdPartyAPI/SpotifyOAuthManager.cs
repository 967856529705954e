using Core.WebClientWrapper;

namespace Core.ThirdPartyAPI
{
    /// <summary>
    /// The user's authorisation of the app on Spotify.
    /// </summary>
    public class SpotifyOAuthManager
    {
        private readonly IWebClient _webClient;

        public SpotifyOAuthManager(IWebClient webClient)
        {
            _webClient = webClient;
        }
    }
}
