using System;
using System.Collections.Generic;
using APICommon.ThirdPartyAPI.Spotify;
using Core.WebClientWrapper;

namespace Core.ThirdPartyAPI
{
    /// <summary>
    /// The Spotify Web API: tracks found by artist and title, and the app's playlist.
    /// </summary>
    public class SpotifyAPIManager
    {
        private readonly SpotifyOAuthManager _oAuthManager;
        private readonly SpotifyStateManager _stateManager;
        private readonly IWebClient _webClient;
        private readonly string _appDataPath;

        public SpotifyAPIManager(SpotifyOAuthManager oAuthManager, SpotifyStateManager stateManager, IWebClient webClient, string appDataPath)
        {
            _oAuthManager = oAuthManager;
            _stateManager = stateManager;
            _webClient = webClient;
            _appDataPath = appDataPath;
        }

        public string CreateDistinctPlaylist(PlaylistModel playlist)
        {
            throw new NotImplementedException();
        }

        public List<string> GetPlaylistTracks(string playlistId)
        {
            throw new NotImplementedException();
        }

        public string GetTrackId(string artist, string title)
        {
            throw new NotImplementedException();
        }

        public bool AddTracksToPlaylist(string playlistId, List<string> trackIds)
        {
            throw new NotImplementedException();
        }
    }
}
