/*
 * Drives the core from a console. Main checks for the single data-folder argument, hooks the
 * static events before the core object is built and the instance events right after it, then fills
 * the command table and reads lines until "quit" or end of input. Each line is split on spaces:
 * the first word selects a handler from the table and the remaining words become its arguments.
 * Handlers that start background work go through RunJob, which waits until the job manager is
 * idle, so a command's output is printed before the next line is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Threading;
using APICommon.Common;
using Core;

namespace App
{
    /// <summary>
    /// The program's start: App.exe &lt;data folder&gt; sets the core up, prints a line for each
    /// event it raises, then runs the commands typed on standard input, one a line, until quit
    /// or the end of input.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Set once in Main before any command runs; every handler reads it.
        /// </summary>
        private static ApplicationLogic _app;
        /// <summary>
        /// Maps a command name to its usage text and its handler. The usage is printed on bad input
        /// and in the help list. Dictionary.Add throws on a repeated name, so each name can be
        /// registered once.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<string, Action<string[]>>> Commands = new Dictionary<string, KeyValuePair<string, Action<string[]>>>();

        public static int Main(string[] args)
        {
            // Exactly one argument is required; otherwise the program exits with code 1 before any
            // core setup.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: App.exe <data folder>");
                return 1;
            }

            // Static events are hooked before construction, so any raised while the constructor
            // runs are printed as well.
            SubscribeStaticEvents();
            // PlayerSecondsPerTrack is parsed here, so a missing or non-numeric value throws
            // before the core exists. The loading callback prints each status and ignores its
            // second argument, and the last constructor argument is passed as null.
            _app = new ApplicationLogic((status, helperInitialised) => Console.WriteLine("Loading: " + status), new EnvironmentSettings(args[0]), new ConsoleMediaPlayer(TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["PlayerSecondsPerTrack"]))), null);
            // Instance events can be hooked only once the object exists, so anything they raise
            // during construction is not printed.
            SubscribeEvents();
            Console.WriteLine("Setup complete");

            AddCommands();
            string line;
            // ReadLine returns null at end of input, which ends the loop the same way "quit" does,
            // with exit code 0.
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries collapses runs of spaces: "  chart   5" gives ["chart", "5"],
                // and a blank line gives no words and is skipped.
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "quit")
                {
                    break;
                }

                KeyValuePair<string, Action<string[]>> command;
                if (Commands.TryGetValue(words[0], out command))
                {
                    try
                    {
                        // The handler receives only the words after the name, e.g. "artist Foo
                        // Bar" passes ["Foo", "Bar"].
                        command.Value(words.Skip(1).ToArray());
                    }
                    catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException)
                    {
                        // Parse errors, unknown enum names and bad indexes print the usage line
                        // and the loop keeps running. ArgumentOutOfRangeException from a list
                        // index is caught here because it derives from ArgumentException. Any
                        // other exception leaves Main.
                        Console.WriteLine("Usage: " + command.Key);
                    }
                }
                else
                {
                    // An unknown command word prints the help: quit plus every registered usage
                    // text.
                    Console.WriteLine("Commands:");
                    Console.WriteLine("  quit");
                    foreach (var known in Commands.Values)
                    {
                        Console.WriteLine("  " + known.Key);
                    }
                }
            }
            return 0;
        }

        private static void Add(string name, string usage, Action<string[]> action)
        {
            Commands.Add(name, new KeyValuePair<string, Action<string[]>>(usage, action));
        }

        private static void AddCommands()
        {
            // latest and followed differ only in the filter mode, Exclude versus Include. Days
            // gives -1 when no day count is typed.
            Add("latest", "latest [days]", words => RunJob(() => _app.GetLatestTracks(FilterMode.Exclude, Days(words))));
            Add("followed", "followed [days]", words => RunJob(() => _app.GetLatestTracks(FilterMode.Include, Days(words))));
            // The words are rejoined and split on commas, so "popular deep house, techno" passes
            // ["deep house", "techno"].
            Add("popular", "popular <genre>,...", words => RunJob(() => _app.GetPopularTracks(string.Join(" ", words).Split(',').Select(genre => genre.Trim()).ToList())));
            // With no id an empty string is passed rather than null.
            Add("chart", "chart <id>", words => RunJob(() => _app.GetChartTracks(words.FirstOrDefault() ?? "")));
            Add("playlist", "playlist", words => PrintList(TrackListType.Playlist));
            Add("artist", "artist <name>", words => RunJob(() => _app.GetMoreByArtist(string.Join(" ", words))));
            Add("label", "label <name>", words => RunJob(() => _app.GetMoreByPublishingLabel(string.Join(" ", words))));
            // like takes the 1-based playlist number that PrintList shows, and the result of
            // AddTrackToShortlist picks the message.
            Add("like", "like <n>", words => Console.WriteLine(_app.AddTrackToShortlist(PlaylistTrack(words)) ? "Added to the shortlist" : "Already on the shortlist"));
            Add("shortlist", "shortlist", words => PrintList(TrackListType.Shortlist));
            Add("recheck", "recheck", words => RunJob(() => _app.RecheckPrices()));
            Add("prices", "prices <n>", words => PrintPrices(PlaylistTrack(words)));
            // next and prev run directly rather than through RunJob, and then report the track now
            // playing.
            Add("next", "next", words => { _app.PlayNextPlaylistTrack(); PrintPlaying(); });
            Add("prev", "prev", words => { _app.PlayPreviousPlaylistTrack(); PrintPlaying(); });
            Add("playing", "playing", words => PrintPlaying());
            // With no word the parameterless overload runs; any word other than "shortlist"
            // selects the playlist.
            Add("preload", "preload [playlist|shortlist]", words => RunJob(() =>
            {
                if (words.Length == 0)
                    _app.PreloadTracks();
                else
                    _app.PreloadTracks(words[0] == "shortlist" ? TrackListType.Shortlist : TrackListType.Playlist);
            }));
            Add("housekeeping", "housekeeping", words => { _app.Housekeeping(); Console.WriteLine("Housekeeping done"); });
            Add("facebook", "facebook url|login <redirect url>|logout|share", Facebook);
            Add("premium", "premium", words => Console.WriteLine($"Premium: {_app.IsPremium}, extended permissions: {_app.HasExtendedPermissions()}"));
            // Nothing is printed here; the results arrive through GetAccountDevicesEndedEvent,
            // which SubscribeEvents prints.
            Add("devices", "devices", words => _app.GetAccountDevices());
            // && short-circuits, so RemoveDeviceFromAccount is called only for exactly "remove
            // <id>".
            Add("device", "device remove <instance id>", words => Console.WriteLine(words.Length == 2 && words[0] == "remove" && _app.RemoveDeviceFromAccount(words[1]) ? "Device removed" : "No device removed"));
            Add("credentials", "credentials <wallet> [<user> <password>|remove]", Credentials);
            Add("spotify", "spotify", words => RunJob(() => _app.PreviewShortlistInSpotify()));
            // ApplyFix receives null when no code is given.
            Add("fix", "fix <code>", words => RunJob(() => Console.WriteLine(_app.ApplyFix(words.FirstOrDefault()) ? "Fix started" : "No fix started")));
            Add("filter", "filter list | filter add <include|exclude> <key> <type> <value> | filter remove <key> <type> <value> | filter test <key> <type> <value>", Filter);
            Add("sources", "sources", words => PrintSources());
            Add("source", "source <store> search|recheck on|off", SetSource);
            Add("genres", "genres [<store> on|off]", Genres);
            Add("stats", "stats", words => PrintStats());
        }

        /// <summary>
        /// Key, type and value start at index 2 for add, after the include/exclude word, and at
        /// index 1 otherwise. The value is all the remaining words joined, so it may contain
        /// spaces. For example, "filter add include artist contains Daft Punk" gives at = 2, key
        /// Artist, type Contains and value "Daft Punk".
        /// </summary>
        private static void Filter(string[] words)
        {
            var filters = _app.GetFilterManager();
            // No words, or "list", prints every rule and then the count.
            if (words.Length == 0 || words[0] == "list")
            {
                foreach (var rule in filters.GetFilters())
                {
                    Console.WriteLine($"{rule.GetActionString()} {rule.Key} {rule.Type} {rule.Value}");
                }
                Console.WriteLine($"{filters.GetFilters().Count} filters");
                return;
            }

            var add = words[0] == "add";
            var at = add ? 2 : 1;
            // At least key, type and one value word must follow the offset: 5 words for add and 4
            // otherwise.
            if (words.Length < at + 3)
            {
                Console.WriteLine("Usage: " + Commands["filter"].Key);
                return;
            }
            // The enum names are parsed case-insensitively. An unknown name throws
            // ArgumentException, which the input loop turns into the usage line.
            var key = (FilterKey)Enum.Parse(typeof(FilterKey), words[at], true);
            var type = (FilterType)Enum.Parse(typeof(FilterType), words[at + 1], true);
            var value = string.Join(" ", words.Skip(at + 2));
            // Any subcommand other than add or remove, such as test, reaches the default branch.
            switch (words[0])
            {
                case "add":
                    // Any word other than "include" in position 1 makes an exclude rule.
                    var rule = new TrackFilter(key, type, value, words[1] == "include");
                    // The duplicate check runs first, and only a successful add is persisted.
                    if (filters.FilterExists(rule))
                    {
                        Console.WriteLine("Filter exists");
                    }
                    else if (!filters.AddFilter(rule, true))
                    {
                        Console.WriteLine("No room for more filters");
                    }
                    else
                    {
                        filters.Persist();
                        Console.WriteLine("Filter added");
                    }
                    break;
                case "remove":
                    // The result of RemoveFilter is not checked, so the list is persisted and the
                    // count printed even when no rule matched.
                    filters.RemoveFilter(key, value, type, true);
                    filters.Persist();
                    Console.WriteLine($"{filters.GetFilters().Count} filters");
                    break;
                default:
                    // test builds a rule with the include flag false and counts the playlist
                    // tracks it would drop, without adding the rule.
                    Console.WriteLine($"The filter would drop {FilterManager.TestFilter(new TrackFilter(key, type, value, false), _app.GetTrackList(TrackListType.Playlist))} playlist tracks");
                    break;
            }
        }

        private static void PrintSources()
        {
            var datasources = _app.GetDatasourceManager();
            // The recheck set is fetched once before the loop, and each store is then tested for
            // membership in it.
            var rechecked = datasources.GetRegisteredDatasourcesForRecheckingPrices(true);
            foreach (var datasource in datasources.GetAllRegisteredDatasources())
            {
                SerializableDictionary<string, bool> genres;
                // TryGetValue leaves genres null for a store with no genre entry, which prints
                // empty brackets.
                datasources.GetSupressedGenres().TryGetValue(datasource.GetName(), out genres);
                // Genres whose flag is false are listed; a true flag marks a suppressed genre.
                var selected = genres == null ? "" : string.Join(", ", genres.Where(genre => !genre.Value).Select(genre => genre.Key));
                Console.WriteLine($"{datasource.GetName()}: search {OnOff(datasource.UseForSearching())}, recheck {OnOff(rechecked.Contains(datasource))}, latest {OnOff(datasource.CanGetLatest)}, genres [{selected}]");
            }
        }

        private static string OnOff(bool on)
        {
            return on ? "on" : "off";
        }

        private static void SetSource(string[] words)
        {
            // At least 3 words are needed, with search or recheck as the second-to-last word.
            if (words.Length < 3 || (words[words.Length - 2] != "search" && words[words.Length - 2] != "recheck"))
            {
                Console.WriteLine("Usage: " + Commands["source"].Key);
                return;
            }
            // Everything before the last two words is the store name: "source Beat Port search
            // off" gives store "Beat Port" and sets UseWhenSearching to false.
            var store = string.Join(" ", words.Take(words.Length - 2));
            var settings = _app.GetDatasourceManager().GetDatasourceUserSettings();
            if (!settings.DatasourceSettings.ContainsKey(store))
            {
                // An unseen store name gets a new empty entry, so a setting is stored for any name
                // typed.
                settings.DatasourceSettings.Add(store, new SerializableDictionary<string, bool>());
            }
            // Any last word other than "on" turns the setting off.
            settings.DatasourceSettings[store][words[words.Length - 2] == "search" ? "UseWhenSearching" : "UseWhenRecheckingPrices"] = words[words.Length - 1] == "on";
            // The whole settings object is written back, then the store list is printed again.
            _app.GetDatasourceManager().SetDatasourceUserSettings(settings);
            PrintSources();
        }

        private static void Genres(string[] words)
        {
            var datasources = _app.GetDatasourceManager();
            // With two or more words the last word is on/off and the rest name the store. "on"
            // unsuppresses all of that store's genres and any other word suppresses them all, then
            // the change is persisted.
            if (words.Length >= 2)
            {
                var store = string.Join(" ", words.Take(words.Length - 1));
                // An unknown store returns early, so no genre list is printed.
                if (!datasources.GetSupressedGenres().ContainsKey(store))
                {
                    Console.WriteLine("No genres for " + store);
                    return;
                }
                if (words[words.Length - 1] == "on")
                {
                    datasources.UnsupressAllGenres(store);
                }
                else
                {
                    datasources.SupressAllGenres(store);
                }
                datasources.Persist();
            }
            foreach (var store in datasources.GetSupressedGenres())
            {
                // A true flag means suppressed, so OnOff(!Value) shows "on" for genres in use.
                Console.WriteLine($"{store.Key}: {string.Join(", ", store.Value.Select(genre => genre.Key + " " + OnOff(!genre.Value)))}");
            }
        }

        private static void PrintStats()
        {
            var history = StatsHelper.GetListenHistoryData();
            // Dates are printed as year-month-day.
            Console.WriteLine($"Listened tracks: {history.ListeningTrackCount} (oldest {history.OldestTrack:yyyy-MM-dd}, most recent {history.MostRecentTrack:yyyy-MM-dd})");
            foreach (var fetch in StatsHelper.GetLastFetchTimesData())
            {
                Console.WriteLine($"Last fetch: {fetch.FriendlyKey} {StatsHelper.GetFriendlyAgeString(fetch.LastFetchDate)} ago");
            }
            Console.WriteLine($"Last sync: {StatsHelper.GetLastAutoSyncTime()}");
            foreach (var source in _app.GetPlaylistSourcesCounts())
            {
                Console.WriteLine($"Playlist tracks from {source.Key}: {source.Value}");
            }
        }

        private static int Days(string[] words)
        {
            // Returns -1 when no word is given. A non-numeric word throws FormatException, which
            // the loop reports as usage.
            return words.Length > 0 ? int.Parse(words[0]) : -1;
        }

        /// <summary>
        /// Starts a background job and returns when it, and any job it starts, has finished.
        /// </summary>
        private static void RunJob(Action start)
        {
            start();
            // IsProcessing(false) is polled every 100 ms, and the calling thread blocks until it
            // returns false.
            while (BackgroundJobManager.IsProcessing(false))
            {
                Thread.Sleep(100);
            }
        }

        private static void Facebook(string[] words)
        {
            var facebook = _app.GetFacebookManager();
            // No subcommand, or an unknown one, prints the connection and login state.
            switch (words.FirstOrDefault())
            {
                case "url":
                    Console.WriteLine(facebook.GetLoginUrl());
                    break;
                case "login":
                    // login needs exactly the redirect URL as its second word; otherwise the login
                    // handler is not called and "Not logged in" is printed.
                    Console.WriteLine(words.Length == 2 && _app.HandleFacebookLoginRedirect(words[1]) ? "Logged in as " + facebook.GetUsersName() : "Not logged in");
                    break;
                case "logout":
                    _app.DisconnectFacebook();
                    Console.WriteLine("Logged out");
                    break;
                case "share":
                    facebook.ShareTrackhunterWithDialog();
                    break;
                default:
                    Console.WriteLine($"Facebook: connected {facebook.IsConnected()}, logged in {facebook.IsLoggedIn()}");
                    break;
            }
        }

        private static void Credentials(string[] words)
        {
            // Three words update the login, and "<wallet> remove" removes it. In every case the
            // wallet's current state is then printed. With no words, words[0] throws
            // IndexOutOfRangeException and the loop prints the usage.
            if (words.Length == 3)
            {
                _app.UpdateManagedCredentials(words[0], words[1], words[2]);
            }
            else if (words.Length == 2 && words[1] == "remove")
            {
                _app.RemoveManagedCredentials(words[0]);
            }
            var credentials = _app.GetManagedCredentialsData(words[0]);
            // A null result means no store uses that wallet; an empty user name means no login is
            // kept.
            Console.WriteLine(credentials == null ? "No store uses that wallet" : $"{credentials.WalletKey} ({credentials.WalletInfo.StoreName}): {(credentials.Username.Length == 0 ? "no login kept" : "user " + credentials.Username)}");
        }

        private static void PrintPlaying()
        {
            var track = _app.GetPlayingPlaylistTrack();
            // The number is the track's index in the current playlist plus one, matching the
            // numbering PrintList shows.
            Console.WriteLine(track == null ? "Nothing is playing" : $"Playing {_app.GetTrackList(TrackListType.Playlist).IndexOf(track) + 1}. {track.Artist} - {track.Title}{(track.IsPreloaded() ? " (preloaded)" : "")}");
        }

        private static DLL_Track PlaylistTrack(string[] words)
        {
            // Turns the 1-based number into a 0-based index: "like 3" picks index 2. A number of 0
            // or beyond the end throws ArgumentOutOfRangeException, which the loop catches as
            // ArgumentException.
            return _app.GetTrackList(TrackListType.Playlist)[int.Parse(words[0]) - 1];
        }

        private static void PrintPrices(DLL_Track track)
        {
            var settings = _app.GetApplicationSettings();
            var datasources = _app.GetDatasourceManager();
            Console.WriteLine($"{track.Artist} - {track.Title}");
            foreach (var price in datasources.GetOrderedAccuratePricesForTrack(track, settings.bPreferredFormatIsLossless, settings.CurrencyCode))
            {
                // The price's store is matched to the track's source entry to show that store's
                // page link; a price with no matching source shows no link.
                var source = track.Sources.FirstOrDefault(s => s.Source == price.Key.Source);
                Console.WriteLine($"  {price.Key.Source} {price.Key.Format}: {datasources.BuildAccuratePriceString(price.Key, settings.bPreferredFormatIsLossless, settings.CurrencyCode)}  {(source == null ? "" : datasources.BuildSeeItOnURL(source))}");
            }
        }

        private static void PrintList(TrackListType listType)
        {
            var settings = _app.GetApplicationSettings();
            var datasources = _app.GetDatasourceManager();
            var number = 0;
            foreach (var track in _app.GetTrackList(listType))
            {
                // The cheapest price uses the preferred format and currency from the settings; a
                // null result prints "no price".
                var price = datasources.GetCheapestAccuratePrice(track, settings.bPreferredFormatIsLossless, settings.CurrencyCode, false);
                var priceText = price == null ? "no price" : datasources.BuildAccuratePriceString(price, settings.bPreferredFormatIsLossless, settings.CurrencyCode);
                // ++number numbers the tracks from 1, so after the loop number equals the track
                // count.
                Console.WriteLine($"{++number}. {track.Artist} - {track.Title}  {priceText}  [{string.Join(", ", track.Sources.Select(source => source.Source))}]");
            }
            Console.WriteLine($"{number} tracks");
        }

        private static void SubscribeStaticEvents()
        {
            // These events are static on ApplicationLogic, so they can be hooked before any
            // instance exists.
            ApplicationLogic.UpdateJobLabelEvent += description => Console.WriteLine("Job: " + description);
            ApplicationLogic.AutoSyncPollStarted += () => Console.WriteLine("Sync started");
            ApplicationLogic.AutoSyncPollFinished += () => Console.WriteLine("Sync finished");
            ApplicationLogic.AutoSyncLocalQueueChanged += length => Console.WriteLine("Sync queue: " + length);
        }

        private static void SubscribeEvents()
        {
            // Only title, message and type are printed; the buttons argument is not used.
            _app.ShowMessageEvent += (title, message, type, buttons) => Console.WriteLine($"Message ({type}): {title}: {message}");
            _app.ShowNotificationMessageEvent += (title, message) => Console.WriteLine($"Notification: {title}: {message}");
            _app.TrackUpdateProgressEvent += (value, result) => Console.WriteLine($"Progress: {value}% {result}");
            _app.RecheckPricesProgressEvent += (value, result) => Console.WriteLine($"Recheck progress: {value}% {result}");
            _app.SearchTracksProgressEvent += value => Console.WriteLine($"Search progress: {value}%");
            _app.PreloadProgressEvent += (value, text, result, tracks) => Console.WriteLine($"Preload: {value}% {text} {result}");
            _app.PreloadFinishedEvent += () => Console.WriteLine("Preload finished");
            _app.JobFrameUpdateEvent += value => Console.WriteLine($"Job progress: {value}%");
            _app.CleanupProgressEvent += value => Console.WriteLine($"Cleanup progress: {value}%");
            _app.TrackLikedEvent += () => Console.WriteLine("Track liked");
            _app.TracksUpdatedOnShortlistEvent += ids => Console.WriteLine("Shortlist tracks updated: " + string.Join(",", ids));
            _app.TracksUpdatedOnPlaylistEvent += ids => Console.WriteLine("Playlist tracks updated: " + string.Join(",", ids));
            _app.TracksAddedToPlaylistEvent += () => Console.WriteLine("Tracks added to playlist");
            _app.PlayNextTrackEvent += () => Console.WriteLine("Playing next track");
            _app.PreloadsChangedEvent += () => Console.WriteLine("Preloads changed");
            _app.OpenWebDialogEvent += spec => Console.WriteLine($"Web dialog: {spec.Title} {spec.Action} {spec.URL}");
            _app.AccountConnectionStateChanged += connected => Console.WriteLine("Account connected: " + connected);
            _app.GetAccountDevicesEndedEvent += (code, devices) =>
            {
                // Prints the device count and the returned code, then one line per device with its
                // last use in the universal "u" date format.
                Console.WriteLine($"Devices: {devices.Count} (code {code})");
                foreach (var device in devices)
                {
                    Console.WriteLine($"  {device.ApplicationInstanceId} last used {device.LastUsed:u}");
                }
            };
            _app.FixActionEvent += (code, message) => Console.WriteLine($"Fix {code}: {message}");
        }
    }
}
