using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using APICommon.ThirdPartyAPI.Spotify;
using Core.WebClientWrapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.ThirdPartyAPI
{
    /// <summary>
    /// The Spotify Web API at the SpotifyApiUrl setting (a caller may set another): tracks
    /// found by artist and title, and the app's playlist. Calls carry the stored login's token.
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

        public static string ApiUrl { get; set; } = ConfigurationManager.AppSettings["SpotifyApiUrl"];

        public bool IsConnected()
        {
            return !string.IsNullOrEmpty(_stateManager.GetAccessToken());
        }

        private string Url(string path, string query = "")
        {
            return ApiUrl.TrimEnd('/') + "/" + path + "?access_token=" + Uri.EscapeDataString(_stateManager.GetAccessToken()) + query;
        }

        /// <summary>
        /// The id of the user's playlist of that name, made when there is none.
        /// </summary>
        public string CreateDistinctPlaylist(PlaylistModel playlist)
        {
            var existing = JArray.Parse(_webClient.DownloadString(Url("playlists")))
                .FirstOrDefault(found => (string)found["Name"] == playlist.Name);
            return existing != null
                ? (string)existing["Id"]
                : (string)JObject.Parse(_webClient.UploadString(Url("playlists"), JsonConvert.SerializeObject(playlist)))["Id"];
        }

        public List<string> GetPlaylistTracks(string playlistId)
        {
            return JsonConvert.DeserializeObject<List<string>>(_webClient.DownloadString(Url("playlists/" + Uri.EscapeDataString(playlistId) + "/tracks")));
        }

        /// <summary>
        /// The Spotify id of the track, or null when Spotify has none.
        /// </summary>
        public string GetTrackId(string artist, string title)
        {
            return (string)JObject.Parse(_webClient.DownloadString(Url("search", "&artist=" + Uri.EscapeDataString(artist) + "&title=" + Uri.EscapeDataString(title))))["Id"];
        }

        public bool AddTracksToPlaylist(string playlistId, List<string> trackIds)
        {
            return (bool)JObject.Parse(_webClient.UploadString(Url("playlists/" + Uri.EscapeDataString(playlistId) + "/tracks"), JsonConvert.SerializeObject(trackIds)))["Added"];
        }
    }
}
