/*
 * The constructor copies environment limits into static fields, attaches the load handler and runs
 * Setup. Setup sets paths and logging, loads settings from the SQLite database with defaults on
 * failure, settles location, currency and exchange rates, then builds the managers in dependency
 * order. It then binds manager and static helper events to this instance and creates timers, of
 * which only housekeeping starts enabled. It fetches server data and tries a login before choosing
 * whether auto-sync runs. Other members report source authentication errors once each, forward
 * credential and device requests, guard fixes and searches against running jobs, do housekeeping
 * and count playlist stores.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using APICommon;
using APICommon.ActionTracking;
using APICommon.Authentication;
using APICommon.Common;
using APICommon.Devices;
using Core.ActionTracking;
using Core.AutoSync;
using Core.Authentication;
using Core.InAppMessaging;
using Core.MediaPlayer;
using Core.ShoppingCartLogic;
using Core.SyncLogic;
using Core.ThirdPartyAPI;
using Core.TrackDatasourceConfiguration;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Core
{
    public partial class ApplicationLogic
    {
        /// <summary>
        /// These limits are static, so they are shared by every instance and each construction
        /// overwrites them with its environment's values. The constructor assigns them before Setup
        /// runs, so setup code and the managers it builds read the current values.
        /// </summary>
        public static int MaxSearchResults;
        public static int MaxTracklistItems;
        public static int MinDiskSpaceAllowedInMB;
        public static int ExchangeRateStaleThesholdDays;
        public static int MaxGetLatestDays;
        public static int MinGetLatestDays;

        /// <summary>
        /// Public const strings are copied into any referencing assembly when it is compiled, so
        /// changing a label here needs those callers rebuilt before they see the new text.
        /// </summary>
        public const string DirectFromArtistLabel = "Direct from artist";
        public const string EmptyGenreLabel = "Unspecified";
        public const string FormatNotAvailableLabel = "Not in this format";
        public const string ZeroPriceLabel = "Free";
        public const string GetLatestNotSupportedLabel = "This source doesn't support getting new tracks by genre at this time although new track information can still be obtained with the \"Use When Searching\" or \"Use When Rechecking Prices\" options";

        public const string SkipAccountCreationMessage = "You can connect to Facebook using the Account menu at the top when you'd like to try out the account based features, they're all free.\n\nOr click Cancel to do it now.";

        /// <summary>
        /// These addresses are private constants, so only this class, including its other partial
        /// files, can read them.
        /// </summary>
        private const string SupportPageURL = "http://www.musicfinder.example/Support";
        private const string PrivacyPolicyPageURL = "http://www.musicfinder.example/assets/legal/privacy.txt";
        private const string TermsAndConditionsPageURL = "http://www.musicfinder.example/assets/legal/terms.txt";
        private const string EULAPageURL = "http://www.musicfinder.example/assets/legal/eula.txt";

        /// <summary>
        /// The setter is private, so only this class can replace the profile. Outside callers can
        /// only read it.
        /// </summary>
        public TrackhunterAPI.ApplicationProfile RemoteAppProfile { get; private set; }
        private ConfigurationHelper _configHelper;
        private TrackHistoryManager _trackHistoryManager;
        /// <summary>
        /// The list reference is readonly but its contents are not. Setup adds three entries to it
        /// at startup.
        /// </summary>
        private readonly List<CustomFindItOnLink> _customFindItOnLinks = new List<CustomFindItOnLink>();
        private DatasourceManager _datasourceManager;
        private UpdateManager _updateManager;
        private FilterManager _filterManager;
        private TrackListManager _playlistManager;
        private TrackListManager _shortlistManager;

        private DLL_Settings _appSettings;
        private DataAccessManager _dataAccessManager;
        private StorageMigrator _storageMigrator;
        /// <summary>
        /// The file type in view starts as All until something in this class changes it.
        /// </summary>
        private MusicFileTypes _musicFileTypeInView = MusicFileTypes.All;
        private FacebookManager _facebookManager;
        private SpotifyAPIManager _spotifyManager;
        /// <summary>
        /// In a regular C# literal each pair of backslashes becomes one, so the stored value starts
        /// with two backslashes, not four.
        /// </summary>
        public const string EmptyMediaURL = "\\\\empty media url.mp3";
        private IEnvironmentSettings _envSettings;
        private IAudioConverter _audioConverter;
        private IMediaPlayer _boundMediaPlayer;
        private bool _bufferingMessageShown;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the handlers bound to
        /// these five timers run off the thread that created them and may overlap with other work.
        /// </summary>
        private System.Timers.Timer _fastListenTimer;
        private System.Timers.Timer _playNextTrackTimer;
        private System.Timers.Timer _replayCurrentTrackTimer;
        private System.Timers.Timer _autoSyncTimer;
        private System.Timers.Timer _housekeepingTimer;
        private TrackListType _activeTracklist;
        private bool _fastListenModeEnabled;
        private bool _installUpdateOnExit;
        private double _foregroundJobProgress;
        private double _foregroundJobProgressBarStep;
        private bool _trackFailedToPlay;
        private bool _debugModeEnabled;
        private bool _skippingCurrentTrack;
        /// <summary>
        /// The counter is static, so all instances share one running total. Housekeeping reads it
        /// and resets it to 0 after logging a listened event.
        /// </summary>
        private static long _playlistTracksListenedThisSession;
        public SearchCriteria LastSearch
        {
            get
            {
                // Before settings are loaded, the getter builds a new empty SearchCriteria on each
                // call, so changes to that object are not kept. After loading, it returns the
                // stored object itself.
                return _appSettings == null ? new SearchCriteria() : _appSettings.LastSearch;
            }
        }
        private const bool AutoSyncRemoveFromPlaylistBy = true;
        private const int HousekeepingPollIntervalSeconds = 300;

        public const int OptimiseAppEveryNoOfDays = 30;
        public const int MaxFilters = 500;
        /// <summary>
        /// The failed-login threshold is in seconds and is paired with the last failure time stored
        /// below.
        /// </summary>
        public const int FailedApiLoginThrottleThresholdSeconds = 60;
        public const FilterType FollowIgnoreFilterType = FilterType.Follow;

        /// <summary>
        /// The field starts at DateTime.MinValue until a failure time is stored. Any elapsed-time
        /// check against it then sees a very large gap.
        /// </summary>
        private DateTime _lastApiLoginFailTime = DateTime.MinValue;

        /// <summary>
        /// The preview playlist is described as private and not collaborative. The same settings
        /// object is reused wherever this field is read.
        /// </summary>
        private APICommon.ThirdPartyAPI.Spotify.PlaylistModel SpotifyPreviewPlaylistSettings = new APICommon.ThirdPartyAPI.Spotify.PlaylistModel
        {
            Name = "Trackhunter",
            Description = "Playlist for previewing tracks found with the Trackhunter app",
            IsCollaborative = false,
            IsPublic = false
        };

        public IEnvironmentSettings EnvironmentSettings
        {
            get
            {
                return _envSettings;
            }
        }

        public static string UserAgentString { get; private set; }

        public static string RefererString { get; private set; }

        /// <summary>
        /// These three values are set once near the middle of Setup. Anything that reads them
        /// before that point sees null.
        /// </summary>
        public static string ApplicationInstanceId { get; private set; }

        #region Events

        /// <summary>
        /// Most events below are instance events. The job label, auto-sync poll and local queue
        /// events are static, so every instance shares their subscribers, and a subscriber keeps
        /// its target alive until it unsubscribes.
        /// </summary>
        public delegate void LoadEventHandler(string status, bool helperInitialised);

        public delegate void TrackListClearedEventHandler(TrackListType trackListType);

        public delegate void CleanupProgressEventHandler(double value);

        public delegate void JobFrameUpdateEventHandler(double value);

        public delegate void ShowMessageEventHandler(string title, string message, MessageType messageType, MessageButtons messageButton);

        public delegate void ShowNotificationMessageEventHandler(string title, string message);

        public event LoadEventHandler AppLoadEvent;

        public event TrackListClearedEventHandler TrackListClearedEvent;

        public event CleanupProgressEventHandler CleanupProgressEvent;

        public event JobFrameUpdateEventHandler JobFrameUpdateEvent;

        public event ShowMessageEventHandler ShowMessageEvent;

        public event ShowNotificationMessageEventHandler ShowNotificationMessageEvent;

        public delegate void DownloadCompleteEventHandler();

        public event DownloadCompleteEventHandler DownloadCompleteEvent;

        public delegate void DownloadProgressEventHandler(double value);

        public event DownloadProgressEventHandler DownloadProgressEvent;

        public delegate void PlayNextTrackEventHandler();

        public event PlayNextTrackEventHandler PlayNextTrackEvent;

        public delegate void TracksAddedToPlaylistEventHandler();

        public event TracksAddedToPlaylistEventHandler TracksAddedToPlaylistEvent;

        public delegate void TracksUpdatedOnListEventHandler(long[] trackIds);

        public event TracksUpdatedOnListEventHandler TracksUpdatedOnPlaylistEvent;

        public event TracksUpdatedOnListEventHandler TracksUpdatedOnShortlistEvent;

        public delegate void TrackUpdateProgressEventHandler(double value, JobActionResult jobActionResult);

        public event TrackUpdateProgressEventHandler TrackUpdateProgressEvent;

        public delegate void PlaylistChangedEventHandler();

        public event PlaylistChangedEventHandler PlaylistChangedEvent;

        public delegate void TrackRemovedFromPlaylistEventHandler();

        public event TrackRemovedFromPlaylistEventHandler TrackRemovedFromPlaylistEvent;

        public delegate void TracksRemovedFromPlaylistEventHandler();

        public event TracksRemovedFromPlaylistEventHandler TracksRemovedFromPlaylistEvent;

        public delegate void TrackRemovedFromShortlistEventHandler();

        public event TrackRemovedFromShortlistEventHandler TrackRemovedFromShortlistEvent;

        public delegate void TrackLikedEventHandler();

        public event TrackLikedEventHandler TrackLikedEvent;

        public delegate void TrackUpdatedEventHandler();

        public event TrackUpdatedEventHandler TrackUpdatedEvent;

        public delegate void PreloadProgressEventHandler(double value, string text, JobActionResult jobActionResult, List<PreloadTrack> tracks);

        public event PreloadProgressEventHandler PreloadProgressEvent;

        public delegate void PreloadFinishedEventHandler();

        public event PreloadFinishedEventHandler PreloadFinishedEvent;

        public delegate void SendAppReportFinishedEventHandler(bool success);

        public event SendAppReportFinishedEventHandler SendAppReportFinishedEvent;

        public delegate void RecheckPricesProgressEventHandler(double value, JobActionResult jobActionResult);

        public event RecheckPricesProgressEventHandler RecheckPricesProgressEvent;

        public delegate void SearchTracksProgressEventHandler(double value);

        public event SearchTracksProgressEventHandler SearchTracksProgressEvent;

        public delegate void NotifyUserOfUpdateEventHandler(string version);

        public event NotifyUserOfUpdateEventHandler NotifyUserOfUpdateEvent;

        public delegate void ApplicationExitEventHandler();

        public event ApplicationExitEventHandler ApplicationExitEvent;

        public delegate void UpdateJobLabelEventHandler(string description);

        public static event UpdateJobLabelEventHandler UpdateJobLabelEvent;

        /// <summary>
        /// These static events reuse the handler types declared on AutoSyncManager, so their
        /// signatures follow that class.
        /// </summary>
        public static event AutoSyncManager.AutoSyncPollStartedEventHandler AutoSyncPollStarted;
        public static event AutoSyncManager.AutoSyncPollFinishedEventHandler AutoSyncPollFinished;

        public delegate void UpdatePlaylistUIEventHandler();

        public event UpdatePlaylistUIEventHandler UpdatePlaylistUIEvent;

        public delegate void UpdateShortlistUIEventHandler();

        public event UpdateShortlistUIEventHandler UpdateShortlistUIEvent;

        public delegate void RedrawPlaylistUIEventHandler();

        public event RedrawPlaylistUIEventHandler RedrawPlaylistUIEvent;

        public event FacebookManager.OpenWebDialogEventHandler OpenWebDialogEvent;

        public delegate void AccountConnectionStateChangedEventHandler(bool connected);

        public event AccountConnectionStateChangedEventHandler AccountConnectionStateChanged;

        public event EmptyEventHandler ThirdPartyConnectionStateChanged;

        public delegate void PreloadsChangedEventHandler();

        public event PreloadsChangedEventHandler PreloadsChangedEvent;

        public delegate void AutoSyncLocalQueueChangedEventHandler(int queueLength);

        public static event AutoSyncLocalQueueChangedEventHandler AutoSyncLocalQueueChanged;

        public event GetAccountDevicesEndedEventHandler GetAccountDevicesEndedEvent;

        public delegate void FixActionEventHandler(FixActionCode code, string message);

        public event FixActionEventHandler FixActionEvent;

        #endregion

        #region Startup/Shutdown

        /// <summary>
        /// A null environmentSettings throws on the first line, before any setup work starts. The
        /// load handler is attached before Setup so the first "Loading configuration.." progress
        /// call can reach it. Setup does all the work and may run for a long time, because it
        /// includes network lookups and database work.
        /// </summary>
        public ApplicationLogic(LoadEventHandler loadEventHandler, IEnvironmentSettings environmentSettings, IMediaPlayer mediaPlayer, IAudioConverter audioConverter, bool debugMode = false)
        {
            MaxSearchResults = environmentSettings.MaxSearchResults;
            MaxTracklistItems = environmentSettings.MaxTracklistItems;
            MinDiskSpaceAllowedInMB = environmentSettings.MinDiskSpaceAllowedInMB;
            ExchangeRateStaleThesholdDays = environmentSettings.ExchangeRateStaleThesholdDays;
            MaxGetLatestDays = environmentSettings.MaxGetLatestDays;
            MinGetLatestDays = environmentSettings.MinGetLatestDays;

            AppLoadEvent += loadEventHandler;
            Setup(environmentSettings, mediaPlayer, audioConverter, debugMode);
        }

        /// <summary>
        /// The order of steps matters throughout this method. The paths come before logging and the
        /// database, the settings before anything that reads them, currency before exchange rates,
        /// and the managers before the event bindings that use them.
        /// </summary>
        private void Setup(IEnvironmentSettings environmentSettings, IMediaPlayer mediaPlayer, IAudioConverter audioConverter, bool debugMode)
        {
            FireAppLoadEvent("Loading configuration..");

            // The configuration path must be set before the log folder and the database file are
            // built from ConfigurationHelper.sConfigurationPath further down.
            ConfigurationHelper.SetConfigurationPath(environmentSettings.ApplicationDataPath);
            ConfigurationHelper.SetApplicationInstallPath(environmentSettings.ApplicationInstallPath);
            ConfigurationHelper.SetApplicationReportLocation(environmentSettings.ApplicationReportPath);
            _envSettings = environmentSettings;

            _platformIdentifier = BuildPlatformIdentifier();
            // The static helpers are given this instance before the settings and the managers
            // exist, so they must not use it until Setup has finished.
            StatsHelper.SetAppLogic(this);
            SyncHelper.SetAppLogic(this, environmentSettings);
            ShoppingCartHelper.SetAppLogic(this);

            // Logging is configured only when an install path is given. Without one, log4net keeps
            // its default configuration and the log lines below may go nowhere.
            if (environmentSettings.ApplicationInstallPath != null)
            {
                var loggingConfigPath = Path.Combine(environmentSettings.ApplicationInstallPath, "core.logging.xml");
                // The LoggingPath global property is set before the XML file is read, so a log4net
                // pattern in that file can point its files at the logs folder under the
                // configuration path. ConfigureAndWatch also reloads the file when it changes on
                // disk.
                log4net.GlobalContext.Properties["LoggingPath"] = Path.Combine(ConfigurationHelper.sConfigurationPath, "logs");
                log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(loggingConfigPath));
            }
            LogWriter.Info("Starting Trackhunter");
            LogWriter.Info(string.Format("Version [{0}]", GetCodeVersion()));

            // Debugging is switched on only after logging is configured, so any log output from
            // SetDebugging goes to the configured appenders.
            if (debugMode)
                SetDebugging(true);

            // An update file left from an earlier run is removed at startup. A delete failure is
            // only logged, and startup goes on with the file still in place.
            if (File.Exists(_envSettings.TempAppUpdateFilePath))
            {
                LogWriter.Info("Deleting patch file");
                try
                {
                    File.Delete(_envSettings.TempAppUpdateFilePath);
                }
                catch (Exception ex)
                {
                    LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex, "Failed to remove old patch file [" + _envSettings.TempAppUpdateFilePath + "]", false));
                }
            }

            _boundMediaPlayer = mediaPlayer;
            _audioConverter = audioConverter;
            CurrencyManager.Setup(null);

            LogWriter.Info("Setting up helpers");
            LogWriter.Debug("Setting up configuration helper");
            _configHelper = new ConfigurationHelper();
            LogWriter.Debug("Setting up data access manager");
            // The database file sits in the configuration folder set at the start of this method,
            // so the folder path has to be set first.
            _dataAccessManager = new DataAccessManager(Path.Combine(ConfigurationHelper.sConfigurationPath, "trackhunter.s3db"));
            LogWriter.Debug("Setting up facebook manager");
            _facebookManager = new FacebookManager(_dataAccessManager, _envSettings.ApplicationDataPath);
            _spotifyManager = new SpotifyAPIManager(new SpotifyOAuthManager(new WebClientWrapper.WebClientExImpl()), new SpotifyStateManager(_dataAccessManager), new WebClientWrapper.WebClientExImpl(), _envSettings.ApplicationDataPath);
            LogWriter.Debug("Setting locked application settings");
            // Locked settings are registered before the saved settings are loaded.
            LockedAppSettingManager.SetLockedSettings(environmentSettings.LockedAppSettings);
            LogWriter.Debug("Loading application settings");
            // Every failure path below ends with a usable settings object, so startup never stops
            // here. Only the SQLite Corrupt code resets the database. Other SQLite errors and any
            // other exception keep the existing file and use defaults in memory.
            try
            {
                _appSettings = _dataAccessManager.LoadApplicationSettings();
            }
            catch (Mono.Data.Sqlite.SqliteException ex)
            {
                if (ex.ErrorCode.Equals(Mono.Data.Sqlite.SQLiteErrorCode.Corrupt))
                {
                    LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex, "SQLite Database is corrupt, resetting database", false));
                    _dataAccessManager.ResetToNewDatabase();
                    _appSettings = new DLL_Settings();
                }
                else
                {
                    LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex, "Problem with SQLite database, failed loading application settings", false));
                    _appSettings = new DLL_Settings();
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex, "Failed loading application settings", false));
                _appSettings = new DLL_Settings();
            }

            LogWriter.Info("Validating application settings");
            // This runs after every load path, including the fallback defaults, so the code below
            // can rely on validated settings.
            _appSettings.ValidateSettings();

            LogWriter.Info("Setting up managers");
            ActionManager.SetDataAccessManager(_dataAccessManager);
            InAppMessageManager.SetupManager(this, _dataAccessManager);

            AutoSyncManager.Initialise(this, environmentSettings);
            TrackDatasourceConfigFactory.Initialise(_dataAccessManager);
            CredentialsManager.Initialise(_dataAccessManager);
            // The proxy is set up after settings are loaded and before the geo location lookup and
            // exchange rate refresh below.
            SetupProxy();

            FireAppLoadEvent("Setting geo location and currency..");
            LogWriter.Info("Setting up geo location");
            // Location is resolved once and saved, so later starts skip the lookup. If the lookup
            // returns null, it is tried again on the next start.
            if (_appSettings.GeoLocationCountryCode == null)
            {
                LogWriter.Debug("No Geo Location set, trying to resolve current location");
                var geoLocation = CurrencyManager.ResolveGeoLocation();
                LogWriter.Info("Geo Location Resolved to [" + geoLocation + "]");
                _appSettings.GeoLocationCountryCode = geoLocation;
                SaveApplicationSettings();
            }
            else
            {
                LogWriter.Info("Geo Location [" + _appSettings.GeoLocationCountryCode + "]");
            }

            LogWriter.Info("Setting up currency");
            // Currency comes from the geo location only when no currency is set yet. If location
            // is still null, currency stays null and the else branch logs it as null.
            if (_appSettings.CurrencyCode == null && _appSettings.GeoLocationCountryCode != null)
            {
                LogWriter.Debug("No currency set, setting currency based on geo location");
                var currencyCode = CurrencyManager.ResolveGeoLocationToCurrency(_appSettings.GeoLocationCountryCode);
                LogWriter.Info("Currency Code Resolved to [" + currencyCode + "]");
                _appSettings.CurrencyCode = currencyCode;
                SaveApplicationSettings();
            }
            else
            {
                LogWriter.Info("Currency Code [" + _appSettings.CurrencyCode + "]");
            }

            // Exchange rates are refreshed before the datasource manager is built below, so prices
            // from the first search can already be converted.
            FireAppLoadEvent("Refreshing exchange rates..");

            LogWriter.Info("Refreshing exchange rates");
            // This call runs before the datasource manager is created further down.
            RefreshExchangeRates();
            LogWriter.Debug("Refreshed exchange rates");

            // These static strings are set once here and read through static properties by other
            // classes. They must be assigned before any network source is created.
            UserAgentString = MakeUserAgentString();
            RefererString = MakeRefererString();
            // The instance id is copied after ValidateSettings has run, so it comes from the
            // loaded settings or from the validated defaults.
            ApplicationInstanceId = _appSettings.ApplicationInstanceId;

            LogWriter.Info("Setting up more managers");
            // The datasource list is built after currency and location are settled, and before the
            // track list managers, which take it as a dependency.
            _datasourceManager = new DatasourceManager(TrackDatasourceConfigFactory.CreateDatasourceList(_appSettings, GetCodeVersion()), _dataAccessManager, _appSettings);
            LogWriter.Info("Setup datasource manager completed");
            _trackHistoryManager = new TrackHistoryManager(_configHelper, _dataAccessManager);
            // Only the playlist manager gets the track history manager. The shortlist passes null,
            // so listening on the shortlist is not recorded in history.
            _playlistManager = new TrackListManager(_configHelper, mediaPlayer, _trackHistoryManager, _configHelper.GetPlaylistStoragePath(), TrackListType.Playlist, _datasourceManager, _dataAccessManager, _envSettings.PreloadDirectory);
            // Both track list managers get the same media player, datasource manager and preload
            // directory. Only the storage path, the list type and the history manager differ.
            _shortlistManager = new TrackListManager(_configHelper, mediaPlayer, null, _configHelper.GetShortlistStoragePath(), TrackListType.Shortlist, _datasourceManager, _dataAccessManager, _envSettings.PreloadDirectory);
            _filterManager = new FilterManager(_dataAccessManager);
            _updateManager = new UpdateManager(_configHelper, _envSettings);
            // The migrator takes every manager built above, so it has to be constructed last among
            // them.
            _storageMigrator = new StorageMigrator(_configHelper, _dataAccessManager, _trackHistoryManager, _playlistManager, _shortlistManager, _datasourceManager);
            LogWriter.Debug("Manager objects setup");

            // SetupGeoLocation runs after the managers exist, unlike the geo location lookup
            // earlier in this method.
            SetupGeoLocation();

            LogWriter.Info("Setting up event bindings");
            // Handlers are attached once here. The AutoSyncManager, FixManager and ApiUtils events
            // are static, so their subscriptions hold a reference to this instance for as long as
            // the process runs, unless they are removed.
            _dataAccessManager.TracksLoadedToTracklistEvent += TracksLoadedToTrackList;
            _storageMigrator.MigrationProgressEvent += MigrateStorageProgressUpdate;
            _boundMediaPlayer.BufferingStartedEvent += MediaPlayerBufferingStartedHandler;
            _boundMediaPlayer.BufferingFinishedEvent += MediaPlayerBufferingFinishedHandler;
            AutoSyncManager.AutoSyncPollStarted += HandleAutoSyncPollStartedEvent;
            AutoSyncManager.AutoSyncPollFinished += HandleAutoSyncPollFinishedEvent;
            AutoSyncManager.AutoSyncPollError += HandleAutoSyncPollErrorEvent;
            AutoSyncManager.LocalQueueChanged += HandleAutoSyncLocalQueueChanged;
            AutoSyncManager.FullResyncStarted += HandleAutoSyncFullResyncStarted;
            AutoSyncManager.CollectFullSyncDataFinished += HandleAutoSyncCollectFullSyncDataFinished;
            _facebookManager.OpenWebDialogEvent += RaiseOpenWebDialogEvent;
            _playlistManager.NotificationMessageEvent += RaiseShowNotificationMessageEvent;

            // Fix results come in through FixManager's static event and are forwarded to this
            // instance's FixActionEvent.
            FixManager.FixActionEvent += RaiseFixActionEvent;

            ApiUtils.GetAccountDevicesEndedEvent += HandleGetAccountDevicesEndedEvent;

            // A source authentication failure is routed to a handler that shows at most one
            // message per source label.
            _datasourceManager.AuthenticationError += HandleDatasourceManager_AuthenticationError;
            LogWriter.Debug("Event bindings setup");

            // The interval is the fast preview length in milliseconds, for example 30 seconds
            // gives 30000. A setting of 0 would make the Timer constructor throw.
            _fastListenTimer = new System.Timers.Timer(1000 * _appSettings.iFastPreviewSeconds);
            _fastListenTimer.Elapsed += FastListenTimerTick;
            _fastListenTimer.Enabled = false;

            // A short 100 ms delay moves the next-track step off the caller's thread and out of
            // the player's event callback.
            _playNextTrackTimer = new System.Timers.Timer(100); //events after some milliseconds
            _playNextTrackTimer.Elapsed += PlayNextTrackTimerTick;
            _playNextTrackTimer.Enabled = false;
            
            _replayCurrentTrackTimer = new System.Timers.Timer(100); //events after some milliseconds
            _replayCurrentTrackTimer.Elapsed += ReplayCurrentTrackTimerTick;
            _replayCurrentTrackTimer.Enabled = false;
            
            // The auto-sync interval is also given in seconds and multiplied by 1000, so 60
            // seconds gives 60000 ms. The timer starts disabled, and near the end of Setup
            // SetAutoSyncTimer decides whether it runs.
            _autoSyncTimer = new System.Timers.Timer(1000 * environmentSettings.AutoSyncPollIntervalSeconds);
            _autoSyncTimer.Elapsed += AutoSyncTimerElapsed;
            _autoSyncTimer.Enabled = false;

            // Housekeeping runs every 300 seconds, which is five minutes, from startup onward. It
            // is the only timer here that starts enabled.
            _housekeepingTimer = new System.Timers.Timer(HousekeepingPollIntervalSeconds * 1000);
            _housekeepingTimer.Elapsed += HousekeepingTimerElapsed;
            _housekeepingTimer.Enabled = true;

            RecalculatePlaylistSkipBuffer();
            LogWriter.Debug("Timers and buffer setup");

            // Each link has a label, a base search address and a query template with __ARTIST__
            // and __TITLE__ placeholders. The entries are added in this order: SoundCloud,
            // YouTube, then Google.
            _customFindItOnLinks.Add(new CustomFindItOnLink("SoundCloud", "http://soundcloud.com/search?q=", "__ARTIST__ __TITLE__"));
            _customFindItOnLinks.Add(new CustomFindItOnLink("YouTube", "http://www.youtube.com/results?filters=video&lclk=video&search_query=", "__ARTIST__ __TITLE__"));
            _customFindItOnLinks.Add(new CustomFindItOnLink("Google", "https://www.google.co.uk/#q=", "__ARTIST__ __TITLE__"));

            LogWriter.Info("Cleaning up");
            // Dead actions and auto-sync leftovers are cleared before the optional database
            // optimisation, so the optimisation works on the cleaned data.
            ActionManager.CleanDeadActions();
            AutoSyncManager.Cleanup();
            // TimeSpan.Days counts only whole days, so optimising starts once 30 full days have
            // passed. With the default DateTime.MinValue, the first run always optimises.
            if ((DateTime.Now - _appSettings.AppLastOptimised).Days >= OptimiseAppEveryNoOfDays)
            {
                //time to optimise the app
                FireAppLoadEvent("Optimising..");
                LogWriter.Debug("Optimising..");
                _dataAccessManager.OptimiseDatabase();
                // The new optimise date is set only in memory here and is not saved in this
                // method.
                _appSettings.AppLastOptimised = DateTime.Now;
                LogWriter.Debug("Finished optimising");
            }

            FireAppLoadEvent("Checking sources..");
            LogWriter.Info("Checking sources");
            // This is called with 0 here and with 1 from housekeeping, to tell a startup call
            // apart from a periodic one.
            UpdateApplicationProfileAndFetchServerData(0);
            // The login attempt comes after the server data fetch and before the chat id check and
            // the auto-sync timer decision, which follow it.
            DoTrackhunterLoginUsingAnyThirdPartyAPI();

            // A chat user id is taken only when none is stored yet and the server already knows
            // this instance.
            if (string.IsNullOrEmpty(_appSettings.ChatUserId) && ChatManager.DoesUserExist(ApplicationInstanceId))
                _appSettings.ChatUserId = ChatManager.GetSafeUserId(ApplicationInstanceId);

            // The auto-sync timer starts only after login has been tried just above, because
            // whether auto-sync is active can depend on the account state.
            SetAutoSyncTimer(IsAutoSyncActive());

            CollectAndExposeDetailedVersionInformation();

            // The app start action is saved only once every manager above is in place. Preload
            // checking is the last step of Setup.
            ActionManager.SaveCustomEventAction(CustomEvent.AppStart);
            ValidatePreloads();
            LogWriter.Info("Setup complete");
        }

        /// <summary>
        /// The answer comes from the static login manager's state, not from anything stored on this
        /// instance.
        /// </summary>
        public bool HasExtendedPermissions()
        {
            return TrackhunterApiLoginManager.HasExtendedPermissions;
        }

        public static string DetailedVersionInformation
        {
            get
            {
                return _detailedVersionInformation;
            }
        }

        public static string PlatformIdentifier
        {
            get
            {
                return _platformIdentifier;
            }
        }

        /// <summary>
        /// This reads a static flag on DataAccessManager rather than this instance's
        /// _dataAccessManager. Housekeeping checks it before touching the database.
        /// </summary>
        public static bool DataAccessIsInitialised
        {
            get
            {
                return DataAccessManager.IsInitialised;
            }
        }

        /// <summary>
        /// Each source's authentication error is shown only once, until the shown list is cleared.
        /// </summary>
        private void HandleDatasourceManager_AuthenticationError(string sourceLabel)
        {
            // Because the label is recorded when the message is shown, later failures from the
            // same source stay silent until ClearDatasourceAuthenticationErrorShownList runs.
            if (DatasourceAuthenticationErrorShouldBeShown(sourceLabel))
                RaiseShowMessageEvent("Source Authentication Error", "Failed authenticating with " + sourceLabel + ", please check your connection or the credentials in your settings", MessageType.Error, MessageButtons.Ok);
        }

        /// <summary>
        /// The list holds each source label already reported and grows by one entry for each new
        /// label.
        /// </summary>
        private List<string> _authenticationErrorsShown = new List<string>();
        /// <summary>
        /// The check returns true the first time it sees a label and records it, so later errors
        /// from the same source are ignored. The match is case-sensitive because List.Contains uses
        /// string equality.
        /// </summary>
        private bool DatasourceAuthenticationErrorShouldBeShown(string sourceLabel)
        {
            if (!_authenticationErrorsShown.Contains(sourceLabel))
            {
                _authenticationErrorsShown.Add(sourceLabel);
                return true;
            }
            return false;
        }

        private void ClearDatasourceAuthenticationErrorShownList()
        {
            // After this clear, every source can show its authentication error once more.
            _authenticationErrorsShown.Clear();
        }

        private void HandleAutoSyncCollectFullSyncDataFinished()
        {
            // DoAutoSync runs on whatever thread raised the AutoSyncManager event, not on a thread
            // chosen here.
            DoAutoSync();
        }

        // for managed credentials
        public PublicCredentialModel GetManagedCredentialsData(string walletKey)
        {
            CredentialsModel credentials = CredentialsManager.GetCredentials(walletKey);
            WalletInfo walletInfo = CredentialsManager.GetWalletInfo(walletKey);

            if (walletInfo != null)
            {
                string username = string.Empty;
                if (credentials != null && credentials.HasCredentials())
                    username = credentials.Username;

                return new PublicCredentialModel(walletKey, walletInfo, username);
            }

            return null;
        }

        public void UpdateManagedCredentials(string walletKey, string username, string password)
        {
            // The update is dropped without an error when any of the three values is null or
            // empty, so a password can't be cleared through this method.
            if (!string.IsNullOrEmpty(walletKey) && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                CredentialsManager.UpdateCredentials(walletKey, username, password);
        }

        public void RemoveManagedCredentials(string walletKey)
        {
            // A null or empty key makes this a silent no-op.
            if (!string.IsNullOrEmpty(walletKey))
                CredentialsManager.RemoveCredentials(walletKey);
        }

        private void HandleGetAccountDevicesEndedEvent(int code, List<ProfileDevicesDataModel> devices)
        {
            // Devices are sorted only when someone is subscribed. The sort runs in place on the
            // caller's list, putting the most recently used device first.
            if (GetAccountDevicesEndedEvent != null)
            {
                // The comparison puts c2 before c1, so the order is newest first. For example, a
                // device last used one day ago comes before one last used five days ago.
                devices.Sort(delegate(ProfileDevicesDataModel c1, ProfileDevicesDataModel c2)
                    {
                        return c2.LastUsed.CompareTo(c1.LastUsed);
                    });

                GetAccountDevicesEndedEvent(code, devices);
            }
        }

        /// <summary>
        /// Nothing is returned here. The device list arrives later through the
        /// GetAccountDevicesEndedEvent path, and only when the connection check passes.
        /// </summary>
        public void GetAccountDevices()
        {
            if (IsConnectedToTrackhunterAPI(false))
                ApiUtils.GetAccountDevicesData(_appSettings.ProfileId, _appSettings.ApplicationInstanceId);
        }

        public bool RemoveDeviceFromAccount(string appInstanceId)
        {
            // The short-circuit means the remove call is never made when not connected.
            return IsConnectedToTrackhunterAPI(true) && ApiUtils.RemoveDeviceFromAccount(_appSettings.ProfileId, appInstanceId);
        }

        /// <summary>
        /// A null or empty code also returns false without starting anything.
        /// </summary>
        public bool ApplyFix(string code)
        {
            // The fix runs as a background job, and only when no other job is processing. A false
            // result means nothing was started.
            if(!string.IsNullOrEmpty(code) && !BackgroundJobManager.IsProcessing(true))
            {
                BackgroundJobManager.StartJob(() => FixManager.PerformApplyFix(code, this), "PerformApplyFix", "Applying fix..", true);
                return true;
            }

            return false;
        }

        private void RaiseFixActionEvent(FixActionCode code, string message)
        {
            // This forwards FixManager's static event to this instance's subscribers, and does
            // nothing when none are attached.
            if (FixActionEvent != null)
                FixActionEvent(code, message);
        }

        public void GetMoreByArtist(string artist)
        {
            // The search is skipped when another background job is running. The action is logged
            // only when the search really starts.
            if (!BackgroundJobManager.IsProcessing(true))
            {
                ActionManager.SaveGetMoreByArtistAction();
                // The artist is passed as the first criteria value, and the other criteria are
                // left null.
                DoSearchForTracks(new SearchCriteria(artist, null, false), false);
            }
        }

        public void GetMoreByPublishingLabel(string publishingLabel)
        {
            if (!BackgroundJobManager.IsProcessing(true))
            {
                ActionManager.SaveGetMoreByLabelAction();
                // This uses a different SearchCriteria overload, with the publishing label as the
                // third value and the artist and title null.
                DoSearchForTracks(new SearchCriteria(null, null, publishingLabel, false), false);
            }
        }
        #endregion

        #region Timers

        /// <summary>
        /// Nothing happens until the static data access flag is set. Normal runs and shutdown runs
        /// differ only in the cleanup arguments. Both log the listening event, fetch server data
        /// and clean up history and legacy paths.
        /// </summary>
        public void Housekeeping(bool calledFromShutdown = false)
        {
            if (DataAccessIsInitialised)
            {
                // Each housekeeping run logs either a listened or a not-listened event. The
                // counter is reset so that each interval is reported separately.
                if (_playlistTracksListenedThisSession > 0)
                {
                    ActionManager.SaveCustomEventAction(CustomEvent.PlaylistListenedTo);
                    _playlistTracksListenedThisSession = 0;
                }
                else
                {
                    ActionManager.SaveCustomEventAction(CustomEvent.NoPlaylistListenedTo);
                }

                UpdateApplicationProfileAndFetchServerData(1);

                // During normal runs, cleanup gets 0 and -1. At shutdown it gets start values and
                // spans of 70 and 20, then 10 and 90, which appear to fill 0 to 100 of one
                // progress bar.
                if (!calledFromShutdown)
                {
                    CleanupPreloads(0, -1);
                    CleanupCoverArt(0, -1);
                }
                else
                {
                    CleanupPreloads(70, 20);
                    CleanupCoverArt(10, 90);
                }

                // Track history and legacy paths are cleaned up in both modes, after the preload
                // and cover art cleanup.
                _trackHistoryManager.CleanupTrackHistory();
                CleanupLegacyPaths();
            }
        }

        /// <summary>
        /// Only the files at the top level of each listed directory are deleted, and subfolders are
        /// left alone. A failure on one path is logged and the next path is still tried.
        /// </summary>
        private void CleanupLegacyPaths()
        {
            // A null or empty path list, or a null or empty single path, is skipped with no error.
            if (_envSettings.LegacyCleanupPaths != null && _envSettings.LegacyCleanupPaths.Count > 0)
            {
                foreach (var path in _envSettings.LegacyCleanupPaths)
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        try
                        {
                            DirectoryInfo info = new DirectoryInfo(path);
                            if (info.Exists)
                            {
                                //only clean to root of found directory incase its including system path etc
                                foreach (var file in info.EnumerateFiles())
                                {
                                    if (file.Exists)
                                        file.Delete();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex, string.Format("Failed cleaning up legacy path {0}", path), false));
                        }
                    }
                }
            }
        }
        #endregion

        public bool IsPremium
        {
            // This premium flag is read from the static login manager on each access and is not
            // cached here.
            get { return TrackhunterApiLoginManager.IsPremium; }
        }

        public List<KeyValuePair<string, int>> GetPlaylistSourcesCounts()
        {
            // A SortedDictionary keeps the source names in ordinal or culture order, and that
            // order becomes the tie-break for the ranking below.
            SortedDictionary<string, int> playlistSources = new SortedDictionary<string, int>();
            foreach (var track in _playlistManager.GetTrackList())
            {
                // Only tracks with exactly one source are counted. Tracks found on several stores
                // are left out of every count.
                if (track.Sources.Count == 1)
                {
                    // The first time a source is seen it is added with 0 and then incremented, so
                    // its count becomes 1. For example, with tracks on X, X, Y and one track on
                    // both X and Y, the result is X with 2 and Y with 1. An empty playlist gives
                    // an empty list.
                    if (!playlistSources.ContainsKey(track.Sources[0].Source))
                        playlistSources.Add(track.Sources[0].Source, 0);
                    playlistSources[track.Sources[0].Source]++;
                }
            }

            // The SortedDictionary keys are in name order. OrderByDescending is a stable sort, so
            // sources with equal counts stay alphabetical, and only the top ten are kept.
            return playlistSources.OrderByDescending(pair => pair.Value).Take(10).ToList();
        }
    }
}
