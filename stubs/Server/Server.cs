// Stand-in for the app's own server: a small HTTP server on 127.0.0.1 over a data folder.
// It answers what the client calls: the application profile, the store configurations
// (configurations.json), sign-in with a third-party identity (any identity is accepted;
// premium and extended permissions are always false), the chat-user check (chat-users.json),
// the caller's country (geolocation.json), exchange rates (rates.json), and pages of the popular
// tracks of genres and of a chart's tracks from its catalogue (catalogue.json, charts.json),
// each profile's devices (the instances that signed in to it), and under /spotify/ a stand-in
// for the Spotify Web API: tracks found in the catalogue by artist and title, and playlists,
// kept in memory. Sync keeps each profile's changes and hands each device those that the
// profile's other devices sent since it last asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;
        private readonly Thread _thread;
        private readonly Dictionary<string, Dictionary<string, DateTime>> _devices = new Dictionary<string, Dictionary<string, DateTime>>();
        private readonly List<JObject> _spotifyPlaylists = new List<JObject>();
        private readonly Dictionary<string, List<JObject>> _syncChanges = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, int> _syncDelivered = new Dictionary<string, int>();

        private Server(int port, string dataFolder)
        {
            _dataFolder = dataFolder;
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public string Url { get; }

        public static Server Start(int port, string dataFolder)
        {
            return new Server(port, dataFolder);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var status = 200;
                string answer;
                try
                {
                    lock (this)
                    {
                        answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), context.Request.QueryString, body);
                    }
                    if (answer == null)
                    {
                        status = 404;
                        answer = "{\"error\":\"not found\"}";
                    }
                }
                catch (Exception ex)
                {
                    status = 500;
                    answer = JsonConvert.SerializeObject(new { error = ex.Message });
                }

                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string DataFile(string name)
        {
            var path = Path.Combine(_dataFolder, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private string Answer(string path, System.Collections.Specialized.NameValueCollection query, string body)
        {
            switch (path)
            {
                case "profile":
                    var configurations = JArray.Parse(DataFile("configurations.json") ?? "[]");
                    return JsonConvert.SerializeObject(new { ConfigurationsVersion = configurations.Sum(c => (long?)c["ConfigurationVersion"] ?? 0) });
                case "configurations":
                    return DataFile("configurations.json") ?? "[]";
                case "login":
                    var identity = JObject.Parse(body);
                    var profileId = ProfileId((string)identity["Provider"], (string)identity["ThirdPartyId"]);
                    if (!_devices.ContainsKey(profileId))
                    {
                        _devices.Add(profileId, new Dictionary<string, DateTime>());
                    }
                    _devices[profileId][(string)identity["ApplicationInstanceId"]] = DateTime.UtcNow;
                    return JsonConvert.SerializeObject(new { ProfileId = profileId, IsPremium = false, HasExtendedPermissions = false });
                case "devices":
                    Dictionary<string, DateTime> devices;
                    _devices.TryGetValue(query["profile"] ?? "", out devices);
                    return JsonConvert.SerializeObject((devices ?? new Dictionary<string, DateTime>()).Select(entry => new { ApplicationInstanceId = entry.Key, LastUsed = entry.Value }));
                case "devices/remove":
                    var device = JObject.Parse(body);
                    return JsonConvert.SerializeObject(new
                    {
                        Removed = _devices.ContainsKey((string)device["ProfileId"] ?? "") && _devices[(string)device["ProfileId"]].Remove((string)device["ApplicationInstanceId"] ?? "")
                    });
                case "chat/user":
                    var chatUsers = JsonConvert.DeserializeObject<List<string>>(DataFile("chat-users.json") ?? "[]");
                    return JsonConvert.SerializeObject(new { Exists = chatUsers.Contains(query["id"]) });
                case "geolocation":
                    return DataFile("geolocation.json");
                case "rates":
                    return DataFile("rates.json");
                case "sync":
                    var sync = JObject.Parse(body);
                    var profile = (string)sync["ProfileId"];
                    var instance = (string)sync["ApplicationInstanceId"];
                    if (!_syncChanges.ContainsKey(profile))
                    {
                        _syncChanges.Add(profile, new List<JObject>());
                    }
                    var log = _syncChanges[profile];
                    foreach (JObject change in sync["Changes"])
                    {
                        log.Add(new JObject { ["Origin"] = instance, ["ChangeType"] = change["ChangeType"], ["Data"] = change["Data"] });
                    }
                    int delivered;
                    _syncDelivered.TryGetValue(profile + "/" + instance, out delivered);
                    _syncDelivered[profile + "/" + instance] = log.Count;
                    return JsonConvert.SerializeObject(new { Changes = log.Skip(delivered).Where(change => (string)change["Origin"] != instance) });
                case "popular":
                    var genres = new HashSet<string>(query["genres"].Split(',').Select(GenreKey));
                    var popular = JArray.Parse(DataFile("catalogue.json") ?? "[]")
                        .Where(track => track["Genres"].Any(genre => genres.Contains(GenreKey((string)genre))))
                        .OrderByDescending(track => (int?)track["Popularity"] ?? 0);
                    return Page(popular, query);
                default:
                    if (path.StartsWith("spotify/"))
                    {
                        return Spotify(path.Substring("spotify/".Length), query, body);
                    }
                    if (path.StartsWith("charts/"))
                    {
                        var chart = JObject.Parse(DataFile("charts.json") ?? "{}")[path.Substring("charts/".Length)];
                        return chart == null ? null : Page(chart, query);
                    }
                    return null;
            }
        }

        /// <summary>
        /// The Spotify stand-in; every call needs an access token.
        /// </summary>
        private string Spotify(string path, System.Collections.Specialized.NameValueCollection query, string body)
        {
            if (string.IsNullOrEmpty(query["access_token"]))
            {
                // A call without a token throws here, so Serve answers status 500 with the
                // message, while the Spotify Web API answers a missing token with 401
                // Unauthorized.
                throw new UnauthorizedAccessException("No access token");
            }

            if (path == "search")
            {
                var catalogue = JArray.Parse(DataFile("catalogue.json") ?? "[]");
                var index = catalogue.ToList().FindIndex(track => string.Equals((string)track["Artist"], query["artist"], StringComparison.OrdinalIgnoreCase)
                    && string.Equals((string)track["Title"], query["title"], StringComparison.OrdinalIgnoreCase));
                // The search gives a single Id built from the track's position in catalogue.json,
                // or null when no track matches, while the Spotify Web API's search answers with a
                // paged list of track objects.
                return JsonConvert.SerializeObject(new { Id = index < 0 ? null : "spotify-track-" + index });
            }
            if (path == "playlists")
            {
                if (body.Length == 0)
                {
                    return JsonConvert.SerializeObject(_spotifyPlaylists);
                }
                var playlist = JObject.Parse(body);
                playlist["Id"] = "spotify-playlist-" + (_spotifyPlaylists.Count + 1);
                playlist["Tracks"] = new JArray();
                _spotifyPlaylists.Add(playlist);
                return playlist.ToString();
            }

            var found = _spotifyPlaylists.FirstOrDefault(p => path == "playlists/" + p["Id"] + "/tracks");
            if (found == null)
            {
                return null;
            }
            if (body.Length > 0)
            {
                // Track ids are appended with no check, so a repeated id is stored twice, and the
                // answer is Added true, while the Spotify Web API answers an addition with a
                // snapshot id.
                foreach (var trackId in JArray.Parse(body))
                {
                    ((JArray)found["Tracks"]).Add(trackId);
                }
                return JsonConvert.SerializeObject(new { Added = true });
            }
            return found["Tracks"].ToString();
        }

        private static string GenreKey(string genre)
        {
            return new string(genre.Replace("&", "and").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        }

        /// <summary>
        /// The tracks from start, count of them, with the total.
        /// </summary>
        private static string Page(IEnumerable<JToken> tracks, System.Collections.Specialized.NameValueCollection query)
        {
            var all = tracks.ToList();
            var start = int.Parse(query["start"] ?? "0");
            var count = int.Parse(query["count"] ?? "100");
            return JsonConvert.SerializeObject(new { TotalTracks = all.Count, Offset = start, Tracks = all.Skip(start).Take(count) });
        }

        /// <summary>
        /// One profile for each third-party identity.
        /// </summary>
        private static string ProfileId(string provider, string thirdPartyId)
        {
            if (string.IsNullOrEmpty(provider) || string.IsNullOrEmpty(thirdPartyId))
            {
                throw new ArgumentException("An identity needs a provider and an id");
            }
            return provider.ToLowerInvariant() + "-" + thirdPartyId;
        }
    }
}
