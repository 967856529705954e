/*
 * Coordinates a fixed list of TrackDatasource objects for the rest of the core. It loads
 * per-datasource user choices (suppressed genres, search and price-recheck flags) and last fetch
 * times through IDataAccessManager, drops entries for datasources that are no longer in the list,
 * and pushes the choices into each datasource. One cursor walks the list one chunk at a time and
 * is shared by GetNextChunk, GetPopularTracksChunk and GetTracksFromChartChunk. ResetAllCursors
 * must run before a second walk, and ChunksToFetch tells the caller when to stop. Price methods
 * send each DLL_TrackPrice to the datasource named in its Source, and static helpers wrap and
 * unwrap preview URLs tagged RESOLVE[...] or SESSION[...].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using APICommon.Common;
using Core.AutoSync;
using Core.DataAccess;
using log4net;

// ReSharper disable InconsistentNaming

namespace Core
{
    public class DatasourceManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so every instance shares it; the most recent constructor call decides which
        /// settings are held.
        /// </summary>
        private static DLL_Settings _appSettings;
        /// <summary>
        /// Static and shared by all instances. The constructor and SetDefaultFetchDays overwrite
        /// it, and GetDefaultFetchFromDate reads it to build the default window start.
        /// </summary>
        private static int _defaultFetchDays = 4;
        private readonly IDataAccessManager _dataAccessManager;
        /// <summary>
        /// Order matters: the cursor walk, the first-match lookups by name or domain, and
        /// GetDatasourceFromPreviewURL all follow list order.
        /// </summary>
        private readonly List<TrackDatasource> _datasources = new List<TrackDatasource>();
        /// <summary>
        /// Index into _datasources for the chunk walk. -1 means the walk has not started, and a
        /// value equal to Count means it has passed the end.
        /// </summary>
        private int _datasourceCursor = -1;
        /// <summary>
        /// Keyed by the filter mode name followed by a chunk fetch URL, for example "Include" plus
        /// the URL, so the same URL keeps separate times per filter mode.
        /// </summary>
        private SerializableDictionary<string, DateTime> _lastFetchTimes = new SerializableDictionary<string, DateTime>();
        /// <summary>
        /// Maps datasource name to genre key to a flag, where true means the genre is suppressed
        /// (not fetched) and false means it is selected.
        /// </summary>
        private SerializableDictionary<string, SerializableDictionary<string, bool>> _suppressedGenres = new SerializableDictionary<string, SerializableDictionary<string, bool>>();
        /// <summary>
        /// Maps datasource name to setting name ("UseWhenSearching" or "UseWhenRecheckingPrices")
        /// to its flag; a missing entry is read as true by CascadeDatasourceSettings.
        /// </summary>
        private SerializableDictionary<string, SerializableDictionary<string, bool>> _datasourceSettings = new SerializableDictionary<string, SerializableDictionary<string, bool>>();

        internal delegate void AuthenticationErrorEventHandler(string sourceLabel);

        /// <summary>
        /// Raised once for each authentication error reported by any registered datasource,
        /// carrying the name that datasource passed.
        /// </summary>
        internal event AuthenticationErrorEventHandler AuthenticationError;

        public DatasourceManager(List<TrackDatasource> datasources, IDataAccessManager dataAccessManager, DLL_Settings appSettings)
        {
            _appSettings = appSettings;
            _datasources = datasources;
            _dataAccessManager = dataAccessManager;

            // Loads all three stores before pruning, so the pruning below works on what was saved
            // last time.
            _lastFetchTimes = _dataAccessManager.LoadLastFetchTimes();
            _suppressedGenres = _dataAccessManager.LoadSupressedGenres();
            _datasourceSettings = _dataAccessManager.LoadDatasourceSettings();

            // Keys are copied with ToList because entries are removed inside the loop, and
            // removing from the live key collection during enumeration would throw.
            foreach (var datasource in _suppressedGenres.Keys.ToList())
            {
                var found = false;
                foreach (var registeredDatasource in GetAllRegisteredDatasources())
                {
                    // Names are compared with ordinal, case-sensitive string equality, so a saved
                    // key that differs only in case is treated as unregistered and removed.
                    if (datasource.Equals(registeredDatasource.GetName()))
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    _suppressedGenres.Remove(datasource);
                    LogWriter.Debug(string.Format("Supressed genres for Datasource [{0}] no longer valid so removed", datasource));
                }
            }

            // Same pruning as above, applied to the search and price-recheck flags.
            foreach (var datasource in _datasourceSettings.Keys.ToList())
            {
                var found = false;
                foreach (var registeredDatasource in GetAllRegisteredDatasources())
                {
                    if (datasource.Equals(registeredDatasource.GetName()))
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    _datasourceSettings.Remove(datasource);
                    LogWriter.Debug(string.Format("Datasource settings for Datasource [{0}] no longer valid so removed", datasource));
                }
            }

            // Only a positive timespan replaces the default. The cast truncates, so 2.5 days gives
            // 2, and a timespan of 0.5 days passes the check but gives 0.
            if (_appSettings.DefaultFetchTimespan.TotalDays > 0)
            {
                _defaultFetchDays = (int) _appSettings.DefaultFetchTimespan.TotalDays;
            }

            // New genres must be added before the cascade, so datasources are initialised with
            // their newly seen genres already marked as suppressed.
            SetNewGenresToSupressed();
            CascadeSupressedGenres();
            CascadeDatasourceSettings();

            // Subscribes once per datasource; building a second manager over the same list adds a
            // second handler to each datasource.
            foreach (var datasource in _datasources)
            {
                datasource.AuthenticationError += HandleTrackDatasourceAuthenticationError;
            }
        }

        private void HandleTrackDatasourceAuthenticationError(string sourceName)
        {
            // The null-conditional call means errors are dropped when nothing is subscribed.
            AuthenticationError?.Invoke(sourceName);
        }

        /// <summary>
        /// Collects the configuration version of each datasource that has a Configuration. Two
        /// datasources with the same name would make Dictionary.Add throw ArgumentException.
        /// </summary>
        internal Dictionary<string, long> GetConfigurationVersionInformation()
        {
            var configVersionInformation = new Dictionary<string, long>(); 
            foreach (var trackDatasource in _datasources)
            {
                if (trackDatasource.Configuration != null)
                {
                    configVersionInformation.Add(trackDatasource.GetName(), trackDatasource.Configuration.ConfigurationVersion);
                }
            }

            return configVersionInformation;
        }

        /// <summary>
        /// Returns the byte limit of the datasource whose domain appears in the URL. It returns 0
        /// when no datasource matches, when the Configuration is null, or when the limit is zero or
        /// negative.
        /// </summary>
        internal long GetMaxPreviewSizeFromPreviewURL(string url)
        {
            var datasource = GetDatasourceFromPreviewURL(url);
            
            if (datasource != null
                && datasource.Configuration != null
                && datasource.Configuration.MaxPreviewBytes > 0)
            {
                return datasource.Configuration.MaxPreviewBytes;
            }

            return 0;
        }

        /// <summary>
        /// Keeps the order of track.Sources and skips sources whose name is not registered. A
        /// source listed twice yields the same datasource twice.
        /// </summary>
        internal List<TrackDatasource> GetDatasourcesForTrack(DLL_Track track)
        {
            var datasources = new List<TrackDatasource>();
            foreach (var trackSource in track.Sources)
            {
                // See if the datasource associated with this source link is a registered datasource
                var datasource = GetRegisteredDatasourceByName(trackSource.Source);
                if (datasource != null)
                {
                    datasources.Add(datasource);
                }
            }

            return datasources;
        }

        /// <summary>
        /// Returns true if at least one datasource actively having offline content rights
        /// so the user MIGHT have content rights (depends on the track but we obviously
        /// can't tell that at this point)
        /// </summary>
        /// <returns></returns>
        internal bool AtLeastOneDatasourceHasContentRights(DLL_Track track)
        {
            // A datasource with no Configuration counts as having no rights, so a track whose
            // sources are all unregistered returns false.
            foreach (var datasource in GetDatasourcesForTrack(track))
            {
                if (datasource.Configuration != null
                    && datasource.Configuration.HasOfflineContentRights)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first datasource in list order whose PreviewDomain or BaseDatasourceDomain
        /// occurs anywhere in the URL as a case-sensitive substring. Because &amp;&amp; binds
        /// tighter than ||, each domain is tested only when it is non-empty.
        /// </summary>
        internal TrackDatasource GetDatasourceFromPreviewURL(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                foreach (var datasource in GetAllRegisteredDatasources())
                {
                    if (datasource.Configuration != null)
                    {
                        if (!string.IsNullOrEmpty(datasource.Configuration.PreviewDomain) && url.Contains(datasource.Configuration.PreviewDomain)
                         || !string.IsNullOrEmpty(datasource.Configuration.BaseDatasourceDomain) && url.Contains(datasource.Configuration.BaseDatasourceDomain))
                        {
                            return datasource;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by the caller alter what GetNextChunk reads
        /// and saves.
        /// </summary>
        internal SerializableDictionary<string, DateTime> GetLastFetchTimes()
        {
            return _lastFetchTimes;
        }

        /// <summary>
        /// Replaces the dictionary without saving it; it is written out at the next completed genre
        /// in GetNextChunk or the next Persist.
        /// </summary>
        internal void SetLastFetchTimes(SerializableDictionary<string, DateTime> lastFetchTimes)
        {
            _lastFetchTimes = lastFetchTimes;
        }

        /// <summary>
        /// The returned object holds the manager's own dictionaries, so editing them changes
        /// manager state before any call to SetDatasourceUserSettings.
        /// </summary>
        public DatasourceUserSettings GetDatasourceUserSettings()
        {
            return new DatasourceUserSettings()
            {
                DatasourceSettings = _datasourceSettings,
                SuppressedGenres = _suppressedGenres
            };
        }

        /// <summary>
        /// Replaces both stores and then calls Persist, which pushes them into the datasources and
        /// saves all three stores, fetch times included.
        /// </summary>
        public void SetDatasourceUserSettings(DatasourceUserSettings settings)
        {
            _datasourceSettings = settings.DatasourceSettings;
            _suppressedGenres = settings.SuppressedGenres;
            Persist();
        }

        /// <summary>
        /// When the source is not registered, the stored URL is returned unchanged.
        /// </summary>
        public string BuildSeeItOnURL(DLL_TrackSource source)
        {
            var datasource = GetRegisteredDatasourceByName(source.Source);
            if (datasource != null)
            {
                return datasource.BuildSeeItOnURL(source.URL);
            }

            return source.URL;
        }

        /// <summary>
        /// Passed to every datasource, including those that cannot get latest.
        /// </summary>
        public void SetGeoLocationOnDatasources(string geoLocationCountryCode)
        {
            foreach (var datasource in _datasources)
            {
                datasource.SetGeoLocation(geoLocationCountryCode);
            }
        }

        /// <summary>
        /// No range check is made. With 0, GetDefaultFetchFromDate gives Today.AddDays(1), which is
        /// tomorrow, and the fetch methods then clamp it back by MinGetLatestDays.
        /// </summary>
        public void SetDefaultFetchDays(int defaultFetchDays)
        {
            _defaultFetchDays = defaultFetchDays;
        }

        public void ReloadLastFetchTimes()
        {
            // Reloading replaces the dictionary and does not prune keys the way the constructor
            // does.
            _lastFetchTimes = _dataAccessManager.LoadLastFetchTimes();
        }

        public void ClearLastFetchTimes()
        {
            // Not saved here. The next completed genre in GetNextChunk saves the whole dictionary,
            // so the cleared times stay gone from then on.
            _lastFetchTimes = new SerializableDictionary<string, DateTime>();
        }

        public void ClearLastFetchTime(string key)
        {
            // Removing an absent key is a no-op. The change is saved only by a later save of the
            // whole dictionary.
            _lastFetchTimes.Remove(key);
        }

        /// <summary>
        /// Unlike the constructor, this neither prunes unknown datasources nor adds new genres
        /// before cascading.
        /// </summary>
        public void ReloadSupressedGenres()
        {
            _suppressedGenres = _dataAccessManager.LoadSupressedGenres();
            CascadeSupressedGenres();
        }

        public void ReloadDatasourceSettings()
        {
            _datasourceSettings = _dataAccessManager.LoadDatasourceSettings();
            CascadeDatasourceSettings();
        }

        /// <summary>
        /// Adds every genre a latest-capable datasource now offers but that is not yet stored,
        /// marking it suppressed (true), and leaves existing flags alone. For example, stored
        /// {House:false} with offered House and Techno becomes {House:false, Techno:true}. Nothing
        /// is saved or cascaded here.
        /// </summary>
        public void SetNewGenresToSupressed()
        {
            foreach (var datasource in GetAllRegisteredDatasources())
            {
                if (datasource.CanGetLatest)
                {
                    if (!_suppressedGenres.ContainsKey(datasource.GetName()))
                    {
                        _suppressedGenres.Add(datasource.GetName(), new SerializableDictionary<string, bool>());
                    }

                    var datasourceGenres = _suppressedGenres[datasource.GetName()];
                    foreach (var genre in datasource.GetAllGenres())
                    {
                        if (!datasourceGenres.ContainsKey(genre.Key))
                        {
                            datasourceGenres.Add(genre.Key, true);
                        }
                    }
                }
            }
        }

        public bool CurrentDatasourceRequiresFollow()
        {
            // Precondition: the cursor has been moved to a valid index by a chunk method, since
            // only the upper bound is checked before indexing.
            return _datasourceCursor < _datasources.Count && _datasources[_datasourceCursor].FollowRequired();
        }

        public bool CancelFetchingFromCurrentGenre()
        {
            // Forwards to the datasource under the cursor, with the same precondition as
            // CurrentDatasourceRequiresFollow.
            return _datasourceCursor < _datasources.Count && _datasources[_datasourceCursor].CancelFetchingFromCurrentGenre();
        }

        public bool ResolveExtendedTrackDataUsingCurrentDatasource(DLL_Track trackToResolve)
        {
            // Indexes with the cursor directly, so it must already point at a datasource.
            return _datasources[_datasourceCursor].ResolveExtendedTrackData(trackToResolve);
        }

        public bool ResolveExtendedTrackData(DLL_Track trackToResolve)
        {
            // Some datasources get their preview URLs in an indirect way - so here we figure out how to resolve that URLs
            // so we can get at the datasource properties (like the URLStreamFormat)
            if (UrlNeedsResolving(trackToResolve.GetPreviewURL()))
            {
                // The datasource name comes from the RESOLVE[name] prefix of the preview URL. An
                // unknown name makes this return false rather than throw.
                var datasource = GetRegisteredDatasourceByName(ExtractDatasourceNameFromPreviewUrl(trackToResolve.GetPreviewURL()));
                return datasource != null && datasource.ResolveExtendedTrackData(trackToResolve);
            }

            // URLs without the RESOLVE[ prefix need no extra resolution and report false.
            return false;
        }

        private void CascadeSupressedGenres()
        {
            foreach (var datasource in _datasources)
            {
                // Only latest-capable datasources receive genre filters; the rest are not
                // re-initialised here.
                if (datasource.CanGetLatest)
                {
                    // These changes will have persisted already since suppressed genres only get changed in the UI
                    if (_suppressedGenres.ContainsKey(datasource.GetName()))
                    {
                        // Each update is followed by Initialise, so every cascade re-initialises
                        // all latest-capable datasources, including those whose genres did not
                        // change.
                        datasource.SetSupressedGenres(_suppressedGenres[datasource.GetName()]);
                        datasource.Initialise();
                    }
                    else
                    {
                        // A datasource with no stored entry is initialised with an empty filter.
                        datasource.SetSupressedGenres(new Dictionary<string, bool>());
                        datasource.Initialise();
                    }
                }
            }
        }

        /// <summary>
        /// Pushes both flags into every datasource. A missing datasource entry or a missing flag
        /// means true, so new datasources take part in searching and price rechecks until the user
        /// turns them off.
        /// </summary>
        private void CascadeDatasourceSettings()
        {
            foreach (var datasource in _datasources)
            {
                if (_datasourceSettings.ContainsKey(datasource.GetName()) && _datasourceSettings[datasource.GetName()].ContainsKey("UseWhenSearching"))
                {
                    datasource.SetUseWhenSearching(_datasourceSettings[datasource.GetName()]["UseWhenSearching"]);
                }
                else
                {
                    datasource.SetUseWhenSearching(true);
                }

                if (_datasourceSettings.ContainsKey(datasource.GetName()) && _datasourceSettings[datasource.GetName()].ContainsKey("UseWhenRecheckingPrices"))
                {
                    datasource.SetUseWhenRecheckingPrices(_datasourceSettings[datasource.GetName()]["UseWhenRecheckingPrices"]);
                }
                else
                {
                    datasource.SetUseWhenRecheckingPrices(true);
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, so edits take effect in the manager but reach the
        /// datasources only after a cascade.
        /// </summary>
        public SerializableDictionary<string, SerializableDictionary<string, bool>> GetSupressedGenres()
        {
            return _suppressedGenres;
        }

        /// <summary>
        /// A datasource counts as selected when at least one of its genres has the flag false. One
        /// whose genres are all suppressed, or that has no genres stored, is left out.
        /// </summary>
        public List<string> GetAllSelectedDatasourceNames()
        {
            var datasourceNames = new List<string>();

            foreach (var datasource in _suppressedGenres.Keys)
            {
                foreach (var genre in _suppressedGenres[datasource])
                {
                    if (!genre.Value && !datasourceNames.Contains(datasource))
                    {
                        datasourceNames.Add(datasource);
                    }
                }
            }

            return datasourceNames;
        }

        /// <summary>
        /// Collects the unsuppressed genres of all datasources, normalised by GenreManager so that
        /// spellings from different datasources merge into one entry. The list is de-duplicated and
        /// sorted with the default culture-aware string comparer.
        /// </summary>
        public List<string> GetAllSelectedGenres()
        {
            var genreNames = new List<string>();

            foreach (var datasource in _suppressedGenres.Keys)
            {
                foreach (var genre in _suppressedGenres[datasource])
                {
                    if (!genre.Value)
                    {
                        var normalisedGenre = GenreManager.GetNormalisedGenreKey(genre.Key);
                        if (!genreNames.Contains(normalisedGenre))
                        {
                            genreNames.Add(normalisedGenre);
                        }
                    }
                }
            }
            genreNames.Sort();
            return genreNames;
        }

        public SerializableDictionary<string, SerializableDictionary<string, bool>> GetDatasourceSettings()
        {
            return _datasourceSettings;
        }

        /// <summary>
        /// Cascades but does not save; use SetDatasourceUserSettings or Persist to store the
        /// change.
        /// </summary>
        public void SetSupressedGenres(SerializableDictionary<string, SerializableDictionary<string, bool>> supressedGenres)
        {
            _suppressedGenres = supressedGenres;
            CascadeSupressedGenres();
        }

        /// <summary>
        /// With the default of 4 days this gives midnight three days before today, so the window
        /// covers today plus the three previous days.
        /// </summary>
        private static DateTime GetDefaultFetchFromDate()
        {
            return DateTime.Today.AddDays(1 - _defaultFetchDays);
        }

        public List<TrackDatasource> GetAllRegisteredDatasources()
        {
            return _datasources;
        }

        /// <summary>
        /// With areActive false, every datasource that UseForRecheckingPrices admits is returned.
        /// With areActive true, the stored flag must also be present and true; a missing flag
        /// counts as false here, although the cascade treats it as true.
        /// </summary>
        public List<TrackDatasource> GetRegisteredDatasourcesForRecheckingPrices(bool areActive)
        {
            var datasources = new List<TrackDatasource>();
            foreach (var datasource in _datasources)
            {
                var isUseForPriceRecheckEnabled = false;
                if (_datasourceSettings.ContainsKey(datasource.GetName()) && _datasourceSettings[datasource.GetName()].ContainsKey("UseWhenRecheckingPrices"))
                {
                    isUseForPriceRecheckEnabled = _datasourceSettings[datasource.GetName()]["UseWhenRecheckingPrices"];
                }

                if (datasource.UseForRecheckingPrices() && (!areActive || isUseForPriceRecheckEnabled))
                {
                    datasources.Add(datasource);
                }
            }
            return datasources;
        }

        /// <summary>
        /// Narrows the recheck list to datasources that cannot get latest, using the same areActive
        /// rule.
        /// </summary>
        public List<TrackDatasource> GetRegisteredDatasourcesWhichAreRecheckOnly(bool areActive)
        {
            var datasources = new List<TrackDatasource>();
            foreach (var datasource in GetRegisteredDatasourcesForRecheckingPrices(areActive))
            {
                if (!datasource.CanGetLatest)
                {
                    datasources.Add(datasource);
                }
            }
            return datasources;
        }
        
        public List<TrackDatasource> GetRegisteredDatasourcesForSearching()
        {
            var datasources = new List<TrackDatasource>();
            foreach (var datasource in _datasources)
            {
                if (datasource.UseForSearching())
                {
                    datasources.Add(datasource);
                }
            }
            return datasources;
        }

        public List<TrackDatasource> GetRegisteredDatasourcesForGetLatest()
        {
            var datasources = new List<TrackDatasource>();
            foreach (var datasource in _datasources)
            {
                if (datasource.CanGetLatest)
                {
                    datasources.Add(datasource);
                }
            }
            return datasources;
        }

        /// <summary>
        /// Ignores user selection; GetActiveDatasourcesForGetCharts also applies the genre
        /// selection and an optional name filter.
        /// </summary>
        public List<TrackDatasource> GetRegisteredDatasourcesForGetCharts()
        {
            var datasources = new List<TrackDatasource>();
            foreach (var datasource in _datasources)
            {
                if (datasource.Configuration != null
                    && datasource.Configuration.CanGetCharts)
                {
                    datasources.Add(datasource);
                }
            }
            return datasources;
        }

        /// <summary>
        /// Returns sourcs capable of charts fetching that the user has active
        /// </summary>
        /// <returns></returns>
        public List<TrackDatasource> GetActiveDatasourcesForGetCharts(List<string> storeNames = null)
        {
            var datasources = new List<TrackDatasource>();
            var enabledDatasources = GetAllSelectedDatasourceNames();
            foreach (var datasource in _datasources)
            {
                if (datasource.Configuration != null
                    && datasource.Configuration.CanGetCharts
                    && enabledDatasources.Contains(datasource.GetName()))
                {
                    // A null storeNames applies no name filter, while an empty list excludes every
                    // datasource.
                    if (storeNames == null || storeNames.Contains(datasource.GetName()))
                    { 
                        datasources.Add(datasource);
                    }
                }
            }
            return datasources;
        }

        public List<TrackDatasource> GetFindFriendlyRegisteredDatasources()
        {
            var datasources = new List<TrackDatasource>();
            foreach (var datasource in _datasources)
            {
                if (datasource.FindFriendly)
                {
                    datasources.Add(datasource);
                }
            }
            return datasources;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive equality and returns the first match in list order, or null
        /// when no name matches.
        /// </summary>
        public TrackDatasource GetRegisteredDatasourceByName(string name)
        {
            foreach (var datasource in _datasources)
            {
                if (datasource.GetName().Equals(name))
                {
                    return datasource;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by case-insensitive substring on each datasource's own BaseDatasourceDomain and
        /// returns the first in list order, so an empty domain matches the first datasource.
        /// </summary>
        public TrackDatasource GetRegisteredDatasourceByDomain(string domain)
        {
            foreach (var datasource in _datasources)
            {
                if (datasource.BaseDatasourceDomain.ToLower().Contains(domain.ToLower()))
                {
                    return datasource;
                }
            }
            return null;
        }

        /// <summary>
        /// Sums the chunk counts of latest-capable datasources only. The debug line calls
        /// GetTotalDataChunks a second time for each datasource.
        /// </summary>
        public int GetTotalDataChunks()
        {
            var chunks = 0;
            LogWriter.Debug("GetTotalDataChunks()");
            foreach (var datasource in _datasources)
            {
                if (datasource.CanGetLatest)
                {
                    chunks += datasource.GetTotalDataChunks();
                    LogWriter.Debug("Datasource[" + datasource.GetName() + "] DataChunks[" + datasource.GetTotalDataChunks() + "]");
                }
            }

            LogWriter.Debug("Total Data Chunks[" + chunks + "]");
            return chunks;
        }

        /// <summary>
        /// Sets the manager cursor back to "not started" and resets each datasource's own cursor,
        /// so the next chunk call starts again from the first datasource.
        /// </summary>
        public void ResetAllCursors()
        {
            _datasourceCursor = -1;
            foreach (var datasource in _datasources)
            {
                datasource.ResetCursor();
            }
        }

        /// <summary>
        /// The first datasource whose name equals the price Source builds the string. A lossless
        /// request to a datasource without lossless support returns the not-available label, and an
        /// unregistered source gives "&lt;Source&gt; Missing".
        /// </summary>
        public string BuildAccuratePriceString(DLL_TrackPrice baseTrackPrice, bool lossless, string targetCurrency)
        {
            foreach (var datasource in _datasources)
            {
                if (datasource.GetName().Equals(baseTrackPrice.Source))
                {
                    if (lossless)
                    {
                        if (!datasource.SupportsLosslessFormat())
                        {
                            return ApplicationLogic.FormatNotAvailableLabel;
                        }
                    }
                    return datasource.BuildAccuratePriceString(baseTrackPrice, lossless, targetCurrency);
                }
            }

            return baseTrackPrice.Source + " Missing";
        }

        /// <summary>
        /// Prices from unregistered sources are dropped. The rest are sorted ascending by converted
        /// amount; List.Sort is not stable, so equal amounts may come back in any order.
        /// </summary>
        public List<KeyValuePair<DLL_TrackPrice, double>> GetOrderedAccuratePricesForTrack(DLL_Track track, bool lossless, string targetCurrency)
        {
            var ordered = new List<KeyValuePair<DLL_TrackPrice, double>>();

            foreach (var trackPrice in track.Prices)
            {
                var datasource = GetRegisteredDatasourceByName(trackPrice.Source);

                if (datasource != null)
                {
                    ordered.Add(new KeyValuePair<DLL_TrackPrice, double>(trackPrice, datasource.BuildAccuratePrice(trackPrice, lossless, targetCurrency)));
                }
            }

            ordered.Sort((firstPair, nextPair) => firstPair.Value.CompareTo(nextPair.Value));
            
            return ordered;
        }

        /// <summary>
        ///     Very smart method that takes into account minimum price thresholds, currency conversion etc
        /// </summary>
        /// <param name="track"></param>
        /// <param name="lossless"></param>
        /// <param name="targetCurrency"></param>
        /// <param name="onlyPurchaseCapable">If true then ignore datasources without purchase capability</param>
        /// <returns></returns>
        public DLL_TrackPrice GetCheapestAccuratePrice(DLL_Track track, bool lossless, string targetCurrency, bool onlyPurchaseCapable)
        {
            LogWriter.Debug("Getting cheapest current price for [" + track.Title + "]");
            LogWriter.Debug("All prices [" + track.GetPricesString() + "]");

            // The null check below lets the first eligible price win whatever its amount, so this
            // start value does not cap the prices that can be chosen.
            var cheapestAmount = 32000.0;
            DLL_TrackPrice cheapestTrackPrice = null;

            foreach (var trackPrice in track.Prices)
            {
                // A price with no format passes for both modes. Lossy mode accepts formats
                // containing "mp3" or "stem-lossy", and lossless mode accepts "wav" or
                // "stem-lossless", matched case-insensitively.
                if (string.IsNullOrEmpty(trackPrice.Format)
                    || (!lossless && (trackPrice.Format.ToLower().Contains("mp3") || trackPrice.Format.ToLower().Contains("stem-lossy")))
                    || (lossless && (trackPrice.Format.ToLower().Contains("wav") || trackPrice.Format.ToLower().Contains("stem-lossless"))))
                {
                    var datasource = GetRegisteredDatasourceByName(trackPrice.Source);
                    
                    // When purchase capability is required, prices from unregistered sources or
                    // from datasources that cannot purchase are skipped before any conversion.
                    if (onlyPurchaseCapable && (datasource == null || !datasource.CanPurchase()))
                    {
                        continue;
                    }

                    LogWriter.Debug("Source[" + trackPrice.Source + "] BasePrice[" + trackPrice.Price + "]");
                    // The raw price is only a placeholder here; unregistered sources never reach
                    // the comparison below.
                    double amount = trackPrice.Price;
                    if (datasource != null)
                    {
                        amount = datasource.BuildAccuratePrice(trackPrice, lossless, targetCurrency);
                    }
                    else
                    {
                        LogWriter.Warn(string.Format("Datasource[{0}] not found when checking price, can't build accurate price", trackPrice.Source));
                    }


                    if (datasource != null)
                    {
                        // Amount looks good
                        if (cheapestTrackPrice == null || amount < cheapestAmount)
                        {
                            cheapestTrackPrice = trackPrice;
                            cheapestAmount = amount;
                            LogWriter.Debug("Cheapest");
                        }
                    }
                }
            }

            if (cheapestTrackPrice != null)
            {
                LogWriter.Info("Cheapest: Source[" + cheapestTrackPrice.Source + "] BasePrice[" + cheapestTrackPrice.Price + "]");
            }
            else
            {
                LogWriter.Error("No cheapest accurate price found for Track Title[" + track.Title + "] Artist[" + track.Artist + "]");
                // Make sure that we return the correct format. Even if the datasource has now been removed meaning that it's not on record as
                // having a default price, we can still have a price established by another source.
                foreach (var trackPrice in track.Prices)
                {
                    if (!lossless && (trackPrice.Format ?? "").ToLower().Contains("mp3"))
                    {
                        return trackPrice;
                    }
                    if (lossless && (trackPrice.Format ?? "").ToLower().Contains("wav"))
                    {
                        return trackPrice;
                    }
                }
            }

            return cheapestTrackPrice;
        }

        /// <summary>
        /// True while any later index remains, even when the datasources there cannot fetch, so the
        /// caller keeps calling and GetNextChunk skips them. With 3 datasources, cursor 1 gives
        /// true because 1 &lt; 2; at cursor 2 the answer comes from the last datasource.
        /// </summary>
        public bool ChunksToFetch()
        {
            // Need to iterate through all sources even if not fetchable, so that count is correct
            return _datasourceCursor < _datasources.Count - 1 || _datasourceCursor == _datasources.Count - 1 && _datasources[_datasourceCursor].ChunksToFetch();
        }

        /// <summary>
        /// The cursor index -1 is not guarded here, so this needs a chunk method to have moved the
        /// cursor first.
        /// </summary>
        public bool GenreHasMore()
        {
            // Need to iterate through all sources even if not fetchable, so that count is correct
            return _datasourceCursor < _datasources.Count && _datasources[_datasourceCursor].GenreHasMore();
        }

        /// <summary>
        /// Returns null both before the walk starts (-1) and after it has passed the last
        /// datasource.
        /// </summary>
        public TrackDatasource GetCurrentDatasource()
        {
            if (_datasourceCursor > -1 && _datasourceCursor < _datasources.Count)
            {
                return _datasources[_datasourceCursor];
            }
            return null;
        }

        public string GetCurrentDatasourceName()
        {
            var datasource = GetCurrentDatasource();
            // An empty string stands for "no current datasource", as the null cases above show.
            return datasource == null ? "" : datasource.GetName();
        }

        /// <summary>
        /// Keys are copied into lists before values are written, because changing a value through
        /// the indexer while enumerating the live collection invalidates the enumerator. The
        /// cascade follows, but nothing is saved.
        /// </summary>
        public void UnsupressAllGenres()
        {
            var datasources = new List<string>(_suppressedGenres.Keys);
            foreach (var datasource in datasources)
            {
                var genres = new List<string>(_suppressedGenres[datasource].Keys);
                foreach (var genre in genres)
                {
                    _suppressedGenres[datasource][genre] = false;
                }
            }

            CascadeSupressedGenres();
        }

        /// <summary>
        /// An unknown datasourceKey makes the indexer throw KeyNotFoundException. Only this
        /// datasource's flags change, but the cascade re-initialises every latest-capable
        /// datasource.
        /// </summary>
        public void UnsupressAllGenres(string datasourceKey)
        {
            var genres = new List<string>(_suppressedGenres[datasourceKey].Keys);
            foreach (var genre in genres)
            {
                _suppressedGenres[datasourceKey][genre] = false;
            }

            CascadeSupressedGenres();
        }

        /// <summary>
        /// The mirror of the keyed UnsupressAllGenres; it sets every flag to true and has the same
        /// KeyNotFoundException and cascade behaviour.
        /// </summary>
        public void SupressAllGenres(string datasourceKey)
        {
            var genres = new List<string>(_suppressedGenres[datasourceKey].Keys);
            foreach (var genre in genres)
            {
                _suppressedGenres[datasourceKey][genre] = true;
            }

            CascadeSupressedGenres();
        }
        
        /// <summary>
        /// daysFrom -1 means use the stored last fetch time for this filter mode and URL, or the
        /// default window when none is stored. Any other value fixes the window start at that many
        /// days before now and leaves the stored time unused.
        /// </summary>
        public List<DLL_Track> GetNextChunk(FilterMode filterMode, int daysFrom)
        {
            LogWriter.Debug("GetNextChunk()");

            // Moves the cursor off -1 and past datasources that are exhausted or cannot get
            // latest. The loop stops at the first datasource with chunks left or at Count, which
            // makes the method return an empty list.
            while (_datasourceCursor < _datasources.Count && (_datasourceCursor == -1 || (!_datasources[_datasourceCursor].ChunksToFetch() || !_datasources[_datasourceCursor].CanGetLatest)))
            {
                _datasourceCursor++;
            }

            List<DLL_Track> trackChunk;

            // After the loop, a cursor below Count already points at a datasource with chunks, so
            // ChunksToFetch adds no further filter here.
            if (_datasourceCursor < _datasources.Count && ChunksToFetch())
            {
                var lastFetchFromDate = GetDefaultFetchFromDate();
                var toDate = DateTime.Now;

                if (daysFrom != -1)
                {
                    lastFetchFromDate = DateTime.Now.AddDays(daysFrom*-1);
                }

                // A null URL from the datasource yields an empty chunk without touching the fetch
                // times.
                var url = _datasources[_datasourceCursor].GetCurrentChunkFetchURL();

                if (url != null)
                {
                    // Concatenating the enum with the URL produces its name followed by the URL,
                    // so the same URL keeps separate times under different filter modes.
                    var uniqueNameForLastFetchTimeLookup = filterMode + url;

                    if (daysFrom == -1 && _lastFetchTimes.ContainsKey(uniqueNameForLastFetchTimeLookup))
                    {
                        lastFetchFromDate = _lastFetchTimes[uniqueNameForLastFetchTimeLookup];
                    }

                    // Clamping keeps the window between MinGetLatestDays and MaxGetLatestDays
                    // long. A last fetch a few hours ago is pulled back to MinGetLatestDays before
                    // now, and a very old one is brought forward to MaxGetLatestDays before now.
                    var maxDateTime = DateTime.Now.AddDays(0 - ApplicationLogic.MinGetLatestDays);
                    if (lastFetchFromDate > maxDateTime)
                    {
                        LogWriter.Debug("Fetch date [" + lastFetchFromDate + "] exceeds threshold of [" + ApplicationLogic.MinGetLatestDays + "] changed to [" + maxDateTime + "]");
                        lastFetchFromDate = maxDateTime;
                    }

                    var minDateTime = DateTime.Now.AddDays(0 - ApplicationLogic.MaxGetLatestDays);
                    if (lastFetchFromDate < minDateTime)
                    {
                        LogWriter.Debug("Fetch date [" + lastFetchFromDate + "] exceeds threshold of [" + ApplicationLogic.MaxGetLatestDays + "] changed to [" + minDateTime + "]");
                        lastFetchFromDate = minDateTime;
                    }

                    try
                    {
                        LogWriter.Debug("Fetching [" + url + "] LastFetch [" + lastFetchFromDate + "]");
                        // Used only for the progress text; Math.Ceiling turns a span of 3.2 days
                        // into "4 days".
                        var fetchRange = toDate - lastFetchFromDate;
                        // This is par of what show in the UI as progress, so don't mess with these messages lightly

                        var fetchForSection = filterMode.Equals(FilterMode.Include) ? "followed " : "";
                        var fetchForAt = "";
                        // Genre more URL might identify the same music set being traversed by two different labels
                        if (!string.IsNullOrEmpty(_datasources[_datasourceCursor].GenreMoreURL))
                        {
                            // The first of the query keys "page", "pg" or "page_number" that is
                            // present supplies the page number. For example, a GenreMoreURL ending
                            // in "?pg=2" gives " (page 2 of data)".
                            var queryParams = _datasources[_datasourceCursor].GenreMoreURL.GetNameValuePairsFromQueryString();
                            if (queryParams.AllKeys.Contains("page"))
                            {
                                fetchForAt = "page " + queryParams.Get("page") + " of data";
                            }
                            else if (queryParams.AllKeys.Contains("pg"))
                            {
                                fetchForAt = "page " + queryParams.Get("pg") + " of data";
                            }
                            else if (queryParams.AllKeys.Contains("page_number"))
                            {
                                fetchForAt = "page " + queryParams.Get("page_number") + " of data";
                            }
                        }
                        if (string.IsNullOrEmpty(fetchForAt))
                        {
                            fetchForAt = "data since " + lastFetchFromDate.ToLongDateString();
                        }

                        if (!string.IsNullOrEmpty(fetchForAt))
                        {
                            fetchForAt = " (" + fetchForAt + ")";
                        }

                        var msg = "Fetching " + Math.Ceiling(fetchRange.TotalDays) + " days " + fetchForSection + "music from " + _datasources[_datasourceCursor].GetLabel() + fetchForAt + "..";
                        ApplicationLogic.RaiseUpdateJobLabelEvent(msg);
                        LogWriter.Info(msg);
                        // The datasource advances its own cursor while producing the chunk, which
                        // is what later ends the walk.
                        trackChunk = _datasources[_datasourceCursor].GetTrackDataChunk(lastFetchFromDate, toDate);
                    }
                    catch (ContentFetchException e)
                    {
                        LogWriter.Error("ContentFetchException [" + e.Message + "]");
                        // ContentFetchException is logged and rethrown, so no fetch time is
                        // recorded for a failed chunk.
                        throw;
                    }

                    //Update the fetch times - but only if this has finished the genre we are working on
                    //if the _datasources[_datasourceCursor].GenreHasMore() - there is more to come from this
                    //genre so don't log it as accomplished yet.
                    if (!_datasources[_datasourceCursor].GenreHasMore())
                    {
                        if (!_lastFetchTimes.ContainsKey(uniqueNameForLastFetchTimeLookup))
                        {
                            _lastFetchTimes.Add(uniqueNameForLastFetchTimeLookup, toDate);
                        }
                        else
                        {
                            _lastFetchTimes[uniqueNameForLastFetchTimeLookup] = toDate;
                        }
                        // The whole dictionary is saved and AutoSyncManager is notified each time
                        // a genre finishes, not only at the end of the walk.
                        _dataAccessManager.SaveLastFetchTimes(_lastFetchTimes);
                        AutoSyncManager.RecordLastFetchTimesChanged(_lastFetchTimes);
                    }
                }
                else
                {
                    trackChunk = new List<DLL_Track>();
                }
            }
            else
            {
                trackChunk = new List<DLL_Track>();
            }

            return trackChunk;
        }

        public List<DLL_Track> GetPopularTracksChunk(FilterMode filterMode, List<string> genres)
        {
            // This repeats GetNextChunk but always uses the default window and leaves the fetch
            // times alone, so a later latest fetch still starts from its own; the genres argument
            // is not read.
            LogWriter.Debug("GetNextChunk()");

            // Shares the manager cursor with GetNextChunk, so mixing calls to the two methods
            // continues a single walk rather than starting separate ones.
            while (_datasourceCursor < _datasources.Count && (_datasourceCursor == -1 || (!_datasources[_datasourceCursor].ChunksToFetch() || !_datasources[_datasourceCursor].CanGetLatest)))
            {
                _datasourceCursor++;
            }

            List<DLL_Track> trackChunk;

            if (_datasourceCursor < _datasources.Count && ChunksToFetch())
            {
                // The window always starts from the default fetch date, clamped the same way as in
                // GetNextChunk.
                var lastFetchFromDate = GetDefaultFetchFromDate();
                var toDate = DateTime.Now;

                var url = _datasources[_datasourceCursor].GetCurrentChunkFetchURL();

                if (url != null)
                {
                    var maxDateTime = DateTime.Now.AddDays(0 - ApplicationLogic.MinGetLatestDays);
                    if (lastFetchFromDate > maxDateTime)
                    {
                        LogWriter.Debug("Fetch date [" + lastFetchFromDate + "] exceeds threshold of [" + ApplicationLogic.MinGetLatestDays + "] changed to [" + maxDateTime + "]");
                        lastFetchFromDate = maxDateTime;
                    }

                    var minDateTime = DateTime.Now.AddDays(0 - ApplicationLogic.MaxGetLatestDays);
                    if (lastFetchFromDate < minDateTime)
                    {
                        LogWriter.Debug("Fetch date [" + lastFetchFromDate + "] exceeds threshold of [" + ApplicationLogic.MaxGetLatestDays + "] changed to [" + minDateTime + "]");
                        lastFetchFromDate = minDateTime;
                    }

                    try
                    {
                        LogWriter.Debug("Fetching [" + url + "] LastFetch [" + lastFetchFromDate + "]");
                        var fetchRange = toDate - lastFetchFromDate;
                        // This is par of what show in the UI as progress, so don't mess with these messages lightly

                        var fetchForSection = filterMode.Equals(FilterMode.Include) ? "followed " : "";
                        var fetchForAt = "";
                        // Genre more URL might identify the same music set being traversed by two different labels
                        if (!string.IsNullOrEmpty(_datasources[_datasourceCursor].GenreMoreURL))
                        {
                            var queryParams = _datasources[_datasourceCursor].GenreMoreURL.GetNameValuePairsFromQueryString();
                            if (queryParams.AllKeys.Contains("page"))
                            {
                                fetchForAt = "page " + queryParams.Get("page") + " of data";
                            }
                            else if (queryParams.AllKeys.Contains("pg"))
                            {
                                fetchForAt = "page " + queryParams.Get("pg") + " of data";
                            }
                            else if (queryParams.AllKeys.Contains("page_number"))
                            {
                                fetchForAt = "page " + queryParams.Get("page_number") + " of data";
                            }
                        }
                        if (string.IsNullOrEmpty(fetchForAt))
                        {
                            fetchForAt = "data since " + lastFetchFromDate.ToLongDateString();
                        }

                        if (!string.IsNullOrEmpty(fetchForAt))
                        {
                            fetchForAt = " (" + fetchForAt + ")";
                        }
                        ApplicationLogic.RaiseUpdateJobLabelEvent("Fetching " + Math.Ceiling(fetchRange.TotalDays) + " days " + fetchForSection + "music from " + _datasources[_datasourceCursor].GetLabel() + fetchForAt + "..");
                        // Fetch times are not updated here even when a genre finishes, so the next
                        // GetNextChunk call for the same URL still uses its saved start.
                        trackChunk = _datasources[_datasourceCursor].GetTrackDataChunk(lastFetchFromDate, toDate);
                    }
                    catch (ContentFetchException e)
                    {
                        LogWriter.Error("ContentFetchException [" + e.Message + "]");
                        throw;
                    }
                }
                else
                {
                    trackChunk = new List<DLL_Track>();
                }
            }
            else
            {
                trackChunk = new List<DLL_Track>();
            }

            return trackChunk;
        }

        public List<DLL_Track> GetTracksFromChartChunk(FilterMode filterMode, string dj)
        {
            // Same walk as GetNextChunk, but with the default window and the fetch times left
            // alone; the dj argument is not read.
            LogWriter.Debug("GetNextChunk()");

            // Uses the same shared cursor and skip rules as GetNextChunk.
            while (_datasourceCursor < _datasources.Count && (_datasourceCursor == -1 || (!_datasources[_datasourceCursor].ChunksToFetch() || !_datasources[_datasourceCursor].CanGetLatest)))
            {
                _datasourceCursor++;
            }

            List<DLL_Track> trackChunk;

            if (_datasourceCursor < _datasources.Count && ChunksToFetch())
            {
                var lastFetchFromDate = GetDefaultFetchFromDate();
                var toDate = DateTime.Now;

                var url = _datasources[_datasourceCursor].GetCurrentChunkFetchURL();

                if (url != null)
                {
                    var maxDateTime = DateTime.Now.AddDays(0 - ApplicationLogic.MinGetLatestDays);
                    if (lastFetchFromDate > maxDateTime)
                    {
                        LogWriter.Debug("Fetch date [" + lastFetchFromDate + "] exceeds threshold of [" + ApplicationLogic.MinGetLatestDays + "] changed to [" + maxDateTime + "]");
                        lastFetchFromDate = maxDateTime;
                    }

                    var minDateTime = DateTime.Now.AddDays(0 - ApplicationLogic.MaxGetLatestDays);
                    if (lastFetchFromDate < minDateTime)
                    {
                        LogWriter.Debug("Fetch date [" + lastFetchFromDate + "] exceeds threshold of [" + ApplicationLogic.MaxGetLatestDays + "] changed to [" + minDateTime + "]");
                        lastFetchFromDate = minDateTime;
                    }

                    try
                    {
                        LogWriter.Debug("Fetching [" + url + "] LastFetch [" + lastFetchFromDate + "]");
                        var fetchRange = toDate - lastFetchFromDate;
                        // This is par of what show in the UI as progress, so don't mess with these messages lightly

                        var fetchForSection = filterMode.Equals(FilterMode.Include) ? "followed " : "";
                        var fetchForAt = "";
                        // Genre more URL might identify the same music set being traversed by two different labels
                        if (!string.IsNullOrEmpty(_datasources[_datasourceCursor].GenreMoreURL))
                        {
                            var queryParams = _datasources[_datasourceCursor].GenreMoreURL.GetNameValuePairsFromQueryString();
                            if (queryParams.AllKeys.Contains("page"))
                            {
                                fetchForAt = "page " + queryParams.Get("page") + " of data";
                            }
                            else if (queryParams.AllKeys.Contains("pg"))
                            {
                                fetchForAt = "page " + queryParams.Get("pg") + " of data";
                            }
                            else if (queryParams.AllKeys.Contains("page_number"))
                            {
                                fetchForAt = "page " + queryParams.Get("page_number") + " of data";
                            }
                        }
                        if (string.IsNullOrEmpty(fetchForAt))
                        {
                            fetchForAt = "data since " + lastFetchFromDate.ToLongDateString();
                        }

                        if (!string.IsNullOrEmpty(fetchForAt))
                        {
                            fetchForAt = " (" + fetchForAt + ")";
                        }
                        ApplicationLogic.RaiseUpdateJobLabelEvent("Fetching " + Math.Ceiling(fetchRange.TotalDays) + " days " + fetchForSection + "music from " + _datasources[_datasourceCursor].GetLabel() + fetchForAt + "..");
                        // As in GetPopularTracksChunk, neither _lastFetchTimes nor AutoSyncManager
                        // is touched after the fetch.
                        trackChunk = _datasources[_datasourceCursor].GetTrackDataChunk(lastFetchFromDate, toDate);
                    }
                    catch (ContentFetchException e)
                    {
                        LogWriter.Error("ContentFetchException [" + e.Message + "]");
                        throw;
                    }
                }
                else
                {
                    trackChunk = new List<DLL_Track>();
                }
            }
            else
            {
                trackChunk = new List<DLL_Track>();
            }

            return trackChunk;
        }

        /// <summary>
        /// For example, a name of "Src" and a URL of "path" give "RESOLVE[Src]:path". The extract
        /// helpers split on the first "]:", so a datasource name containing "]:" would be cut short
        /// there.
        /// </summary>
        public static string FormatUrlAsNeedsResolving(string rawUrl, string datasourceName)
        {
            return "RESOLVE[" + datasourceName + "]:" + rawUrl;
        }

        /// <summary>
        /// Same layout as the resolve marker. The wrapped URL may contain the "__SESSION-KEY__"
        /// placeholder, which GetSessionPreviewUrl replaces with the session key.
        /// </summary>
        public static string FormatUrlAsNeedsSession(string rawUrl, string sessionSourceName)
        {
            return "SESSION[" + sessionSourceName + "]:" + rawUrl;
        }

        /// <summary>
        /// Returns the text after the first "]:" for RESOLVE-tagged URLs and null for all others.
        /// </summary>
        public static string GetResolveUrl(string url)
        {
            if (UrlNeedsResolving(url))
            {
                return ExtractFollowUrlFromPreviewUrl(url);
            }

            LogWriter.Warn("No resolve URL found from [" + url + "]");
            return null;
        }

        /// <summary>
        /// If the marker, the source name or the session key is missing or empty, the URL is
        /// returned unchanged, marker included, so callers get back what they passed in.
        /// </summary>
        public static string GetSessionPreviewUrl(string url)
        {
            if (UrlNeedsSession(url))
            {
                var sessionSourceName = ExtractSessionSourceNameFromPreviewUrl(url);
                if (sessionSourceName != null && !sessionSourceName.Equals(""))
                {
                    var sessionKey = SessionManager.GetSessionKey(sessionSourceName);
                    if (sessionKey != null && !sessionKey.Equals(""))
                    {
                        return ExtractSessionUrlFromPreviewUrl(url, sessionKey);
                    }
                }
            }

            LogWriter.Warn("No session based URL found from [" + url + "]");
            return url;
        }

        public bool TrackPreviewUrlNeedsResolving(DLL_Track trackToCheck)
        {
            return UrlNeedsResolving(trackToCheck.GetPreviewURL());
        }

        public bool TrackPreviewUrlNeedsSession(DLL_Track trackToCheck)
        {
            return UrlNeedsSession(trackToCheck.GetPreviewURL());
        }

        /// <summary>
        /// Case-sensitive prefix test; a null URL raises NullReferenceException.
        /// </summary>
        public static bool UrlNeedsResolving(string url)
        {
            return url.StartsWith("RESOLVE[");
        }

        public static bool UrlNeedsSession(string url)
        {
            return url.StartsWith("SESSION[");
        }

        private static string ExtractDatasourceNameFromPreviewUrl(string url)
        {
            var location = url.IndexOf("RESOLVE[", StringComparison.Ordinal);
            var separatorLocation = url.IndexOf("]:", StringComparison.Ordinal);
            if (location > -1 && separatorLocation > -1)
            {
                // Both markers are 8 characters long and the prefix sits at index 0, so for
                // "RESOLVE[Src]:path" the separator is at 11 and Substring(8, 3) yields "Src".
                var datasourceName = url.Substring(location + 8, separatorLocation - 8);
                LogWriter.Debug("Extracted datasource [" + datasourceName + "] from URL [" + url + "]");
                return datasourceName;
            }

            LogWriter.Debug("No datasource found in URL [" + url + "]");
            return null;
        }

        private static string ExtractSessionSourceNameFromPreviewUrl(string url)
        {
            var location = url.IndexOf("SESSION[", StringComparison.Ordinal);
            var separatorLocation = url.IndexOf("]:", StringComparison.Ordinal);
            if (location > -1 && separatorLocation > -1)
            {
                // Same arithmetic as the resolve case: "SESSION[" is also 8 characters long.
                var sourceName = url.Substring(location + 8, separatorLocation - 8);
                LogWriter.Debug("Extracted session source [" + sourceName + "] from URL [" + url + "]");
                return sourceName;
            }

            LogWriter.Debug("No session source found in URL [" + url + "]");
            return null;
        }

        private static string ExtractFollowUrlFromPreviewUrl(string url)
        {
            var separatorLocation = url.IndexOf("]:", StringComparison.Ordinal);
            // Everything after the first "]:" is returned; when the separator is missing, IndexOf
            // gives -1 and the whole string comes back from index 1.
            var followUrl = url.Substring(separatorLocation + 2);

            return followUrl;
        }

        private static string ExtractSessionUrlFromPreviewUrl(string url, string sessionKey)
        {
            var separatorLocation = url.IndexOf("]:", StringComparison.Ordinal);
            // Every occurrence of the placeholder is replaced with the session key.
            var sessionUrl = url.Substring(separatorLocation + 2).Replace("__SESSION-KEY__", sessionKey);

            return sessionUrl;
        }

        public void Persist()
        {
            // Cascades first, so the datasources reflect exactly what is about to be stored, and
            // then writes all three stores.
            CascadeSupressedGenres();
            CascadeDatasourceSettings();
            _dataAccessManager.SaveLastFetchTimes(_lastFetchTimes);
            _dataAccessManager.SaveSupressedGenres(_suppressedGenres);
            _dataAccessManager.SaveDatasourceSettings(_datasourceSettings);
        }

        public string DownloadCoverArt(DLL_Track track, string targetPath)
        {
            // Starts from a fixed default datasource name and switches when the cover URL contains
            // either of two host fragments. The second check runs last, so it wins when both
            // fragments appear.
            var datasource = GetRegisteredDatasourceByName("JunoDownload");
            if (track.CoverURL.Contains("traxsource.com")) datasource = GetRegisteredDatasourceByName("Traxsource");
            if (track.CoverURL.Contains("beatport")) datasource = GetRegisteredDatasourceByName("Beatport");

            return datasource.DownloadTrackCoverArt(track, targetPath);
        }
    }
}
