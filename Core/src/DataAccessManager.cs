/*
 * Every public call builds parameterised commands on one SqliteConnection through Command and
 * Execute. Each is marked Synchronized, so calls on one instance run one after another. Whole
 * objects pass through ToXml and FromXml with DataContractSerializer and sit in KeyValues under a
 * fixed key, read by LoadValue and replaced by SaveValue. Times are stored as round-trip "o" text,
 * so SQL text comparison follows time order when the values share Kind and offset. If the first
 * open fails, the connection stays null and the error is kept until ResetToNewDatabase deletes the
 * file and opens a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml;
using APICommon.Common;
using APICommon.TrackDatasourceConfig;
using Core.DataAccess;
using log4net;
using Mono.Data.Sqlite;

namespace Core
{
    /// <summary>
    /// The program's SQLite database. Filters and the tracks of the lists are rows; what is kept
    /// whole (settings, login states, fetch times, genre choices) is XML in a key/value table.
    /// The schema is made on first open. One call runs at a time, as timers and background jobs
    /// share the connection.
    /// </summary>
    public class DataAccessManager : IDataAccessManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS lets this run on every open: an existing file keeps its rows,
        /// and only missing tables are added. ListTracks is keyed by Id and ListType together, so
        /// one track Id can appear once in each list.
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS KeyValues (Key TEXT PRIMARY KEY, Value TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS Filters (Id INTEGER PRIMARY KEY AUTOINCREMENT, FilterKey TEXT NOT NULL, FilterType TEXT NOT NULL, Value TEXT NOT NULL, Inclusive INTEGER NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS ListTracks (Id INTEGER NOT NULL, ListType INTEGER NOT NULL, Data TEXT NOT NULL, PRIMARY KEY (Id, ListType));" +
            "CREATE TABLE IF NOT EXISTS Credentials (WalletKey TEXT PRIMARY KEY, Username TEXT NOT NULL, Password TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS History (TrackKey TEXT PRIMARY KEY, ListenedAt TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS Actions (Id INTEGER PRIMARY KEY AUTOINCREMENT, Action TEXT NOT NULL, Time TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS SyncQueue (Id INTEGER PRIMARY KEY AUTOINCREMENT, ChangeType TEXT NOT NULL, Data TEXT NOT NULL, Sent INTEGER NOT NULL DEFAULT 0);";

        /// <summary>
        /// Each constant names the KeyValues row that one kind of value lives in. Renaming one
        /// leaves the values stored under the old key unread.
        /// </summary>
        private const string ApplicationSettingsKey = "ApplicationSettings";
        private const string FacebookStateKey = "FacebookState";
        private const string LastFetchTimesKey = "LastFetchTimes";
        private const string SupressedGenresKey = "SupressedGenres";
        private const string DatasourceSettingsKey = "DatasourceSettings";
        private const string DatasourceConfigurationsKey = "DatasourceConfigurations";
        private const string DatasourceConfigurationsVersionKey = "DatasourceConfigurationsVersion";
        private const string ExchangeRatesKey = "ExchangeRates";
        private const string SpotifyStateKey = "SpotifyState";
        private const string ExchangeRatesTimeKey = "ExchangeRatesTime";

        private readonly string _databasePath;
        private SqliteConnection _connection;
        /// <summary>
        /// Set when the constructor's Open fails, and cleared by the next successful Open.
        /// LoadApplicationSettings uses its message.
        /// </summary>
        private SqliteException _openError;

        /// <summary>
        /// Raised by LoadTracksInList with the list it read, after the rows are read.
        /// </summary>
        public delegate void TracksLoadedToTracklistEventHandler(TrackListType trackListType);

        public event TracksLoadedToTracklistEventHandler TracksLoadedToTracklistEvent;

        /// <summary>
        /// Static, so it is shared by all instances. It becomes true after any instance opens
        /// successfully.
        /// </summary>
        public static bool IsInitialised { get; private set; }

        /// <summary>
        /// A file that can't be opened as a database is left alone here: LoadApplicationSettings
        /// then reports it as corrupt, and ResetToNewDatabase replaces it.
        /// </summary>
        public DataAccessManager(string databasePath)
        {
            _databasePath = databasePath;
            // Only SqliteException is caught; any other error from Open propagates out of the
            // constructor.
            try
            {
                Open();
            }
            catch (SqliteException ex)
            {
                LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex, "Failed opening database [" + databasePath + "]"));
                _openError = ex;
            }
        }

        private void Open()
        {
            _connection = new SqliteConnection("Data Source=" + _databasePath);
            try
            {
                _connection.Open();
                Execute(Schema);
            }
            catch (SqliteException)
            {
                // A null connection is the not-open state that the loads check. The error is
                // rethrown to the constructor or to ResetToNewDatabase's caller.
                _connection.Dispose();
                _connection = null;
                throw;
            }
            _openError = null;
            IsInitialised = true;
        }

        private SqliteCommand Command(string sql, params object[] namesAndValues)
        {
            var command = _connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
            }
            return command;
        }

        private void Execute(string sql, params object[] namesAndValues)
        {
            using (var command = Command(sql, namesAndValues))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The inner using closes the XmlWriter before the text is read, so all buffered output is
        /// in the StringWriter.
        /// </summary>
        internal static string ToXml<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(writer))
                {
                    new DataContractSerializer(typeof(T)).WriteObject(xmlWriter, value);
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// T must be the type the XML was written as; otherwise DataContractSerializer throws.
        /// </summary>
        internal static T FromXml<T>(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }

        /// <summary>
        /// ExecuteScalar gives null when no row has the key. A null return lets callers substitute
        /// a default with ??. T is limited to reference types for that null, which is why numbers
        /// and times are stored as strings.
        /// </summary>
        private T LoadValue<T>(string key) where T : class
        {
            using (var command = Command("SELECT Value FROM KeyValues WHERE Key = @key", "@key", key))
            {
                var xml = command.ExecuteScalar() as string;
                return xml == null ? null : FromXml<T>(xml);
            }
        }

        private void SaveValue<T>(string key, T value)
        {
            // INSERT OR REPLACE on the primary key keeps one row per key and overwrites the old
            // value.
            Execute("INSERT OR REPLACE INTO KeyValues (Key, Value) VALUES (@key, @value)", "@key", key, "@value", ToXml(value));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void OptimiseDatabase()
        {
            // VACUUM rebuilds the file to reclaim the space left by deleted rows.
            Execute("VACUUM");
        }

        /// <summary>
        /// Puts a new, empty database in place of the file.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ResetToNewDatabase()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
            // Clearing the pools means no pooled connection keeps the file open when it is
            // deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(_databasePath);
            // File.Delete does not throw for a missing file. If Open fails here, the exception
            // reaches the caller and the connection stays null.
            Open();
        }

        /// <summary>
        /// Defaults when none are stored. A database that could not be opened throws a
        /// SqliteException with the Corrupt code.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public DLL_Settings LoadApplicationSettings()
        {
            if (_connection == null)
            {
                // Reports the not-open state with the same exception type as a failed open, and
                // with the open error's message when there is one.
                throw new SqliteException((int)SQLiteErrorCode.Corrupt, _openError == null ? "Database is not open" : _openError.Message);
            }
            return LoadValue<DLL_Settings>(ApplicationSettingsKey) ?? new DLL_Settings();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveApplicationSettings(DLL_Settings settings)
        {
            SaveValue(ApplicationSettingsKey, settings);
        }

        /// <summary>
        /// A new state when none is stored or the database could not be opened.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FacebookState LoadFacebookState()
        {
            // The null check comes first, so this load returns a new state rather than using a
            // missing connection.
            return (_connection == null ? null : LoadValue<FacebookState>(FacebookStateKey)) ?? new FacebookState();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveFacebookState(FacebookState facebookState)
        {
            SaveValue(FacebookStateKey, facebookState);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public SerializableDictionary<string, DateTime> LoadLastFetchTimes()
        {
            return LoadValue<SerializableDictionary<string, DateTime>>(LastFetchTimesKey) ?? new SerializableDictionary<string, DateTime>();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveLastFetchTimes(SerializableDictionary<string, DateTime> lastFetchTimes)
        {
            SaveValue(LastFetchTimesKey, lastFetchTimes);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public SerializableDictionary<string, SerializableDictionary<string, bool>> LoadSupressedGenres()
        {
            return LoadValue<SerializableDictionary<string, SerializableDictionary<string, bool>>>(SupressedGenresKey) ?? new SerializableDictionary<string, SerializableDictionary<string, bool>>();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveSupressedGenres(SerializableDictionary<string, SerializableDictionary<string, bool>> supressedGenres)
        {
            SaveValue(SupressedGenresKey, supressedGenres);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public SerializableDictionary<string, SerializableDictionary<string, bool>> LoadDatasourceSettings()
        {
            return LoadValue<SerializableDictionary<string, SerializableDictionary<string, bool>>>(DatasourceSettingsKey) ?? new SerializableDictionary<string, SerializableDictionary<string, bool>>();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveDatasourceSettings(SerializableDictionary<string, SerializableDictionary<string, bool>> datasourceSettings)
        {
            SaveValue(DatasourceSettingsKey, datasourceSettings);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<TrackDatasourceConfig> LoadDatasourceConfigurations()
        {
            return LoadValue<List<TrackDatasourceConfig>>(DatasourceConfigurationsKey) ?? new List<TrackDatasourceConfig>();
        }

        /// <summary>
        /// The version of the server's store configurations that are stored; 0 when none are.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public long LoadDatasourceConfigurationsVersion()
        {
            var version = LoadValue<string>(DatasourceConfigurationsVersionKey);
            // The version is stored as decimal text, e.g. "42" loads as 42. Text that is not a
            // number makes long.Parse throw.
            return version == null ? 0 : long.Parse(version);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveDatasourceConfigurations(List<TrackDatasourceConfig> configurations, long version)
        {
            SaveValue(DatasourceConfigurationsKey, configurations);
            // The version is written as text because LoadValue only reads reference types.
            SaveValue(DatasourceConfigurationsVersionKey, version.ToString());
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public SerializableDictionary<string, double> LoadExchangeRates()
        {
            return LoadValue<SerializableDictionary<string, double>>(ExchangeRatesKey) ?? new SerializableDictionary<string, double>();
        }

        /// <summary>
        /// When the stored rates were fetched; DateTime.MinValue when none are stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public DateTime LoadExchangeRatesTime()
        {
            var time = LoadValue<string>(ExchangeRatesTimeKey);
            // RoundtripKind restores the DateTime Kind that the "o" format wrote.
            return time == null ? DateTime.MinValue : DateTime.Parse(time, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveExchangeRates(SerializableDictionary<string, double> exchangeRates, DateTime fetched)
        {
            SaveValue(ExchangeRatesKey, exchangeRates);
            SaveValue(ExchangeRatesTimeKey, fetched.ToString("o"));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public APICommon.Authentication.CredentialsModel LoadCredentials(string walletKey)
        {
            using (var command = Command("SELECT Username, Password FROM Credentials WHERE WalletKey = @key", "@key", walletKey))
            using (var reader = command.ExecuteReader())
            {
                // Null when no row has this wallet key. Only the first row is read; WalletKey is
                // the primary key, so there is at most one.
                return reader.Read() ? new APICommon.Authentication.CredentialsModel { Username = reader.GetString(0), Password = reader.GetString(1) } : null;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveCredentials(string walletKey, string username, string password)
        {
            // One row per wallet key; saving again replaces the username and password.
            Execute("INSERT OR REPLACE INTO Credentials (WalletKey, Username, Password) VALUES (@key, @user, @password)", "@key", walletKey, "@user", username, "@password", password);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveCredentials(string walletKey)
        {
            Execute("DELETE FROM Credentials WHERE WalletKey = @key", "@key", walletKey);
        }

        /// <summary>
        /// The stored Spotify login's access token; null when none is stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string LoadSpotifyAccessToken()
        {
            return LoadValue<string>(SpotifyStateKey);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveSpotifyAccessToken(string accessToken)
        {
            SaveValue(SpotifyStateKey, accessToken);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddToHistory(string trackKey, DateTime listenedAt)
        {
            // One row per track key, so listening again replaces the earlier time with this one.
            Execute("INSERT OR REPLACE INTO History (TrackKey, ListenedAt) VALUES (@key, @time)", "@key", trackKey, "@time", listenedAt.ToString("o"));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool IsInHistory(string trackKey)
        {
            using (var command = Command("SELECT COUNT(*) FROM History WHERE TrackKey = @key", "@key", trackKey))
            {
                // TrackKey is the primary key, so the count is 0 or 1.
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// How many tracks the history holds, and when the first and the last were listened to
        /// (DateTime.MinValue for an empty history).
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Tuple<int, DateTime, DateTime> GetHistorySummary()
        {
            using (var command = Command("SELECT COUNT(*), MIN(ListenedAt), MAX(ListenedAt) FROM History"))
            using (var reader = command.ExecuteReader())
            {
                // An aggregate query returns one row even on an empty table, so Read is not
                // checked. On an empty table MIN and MAX are NULL, and the count-0 branch avoids
                // calling GetString on them.
                reader.Read();
                var count = Convert.ToInt32(reader.GetValue(0));
                return count == 0
                    ? Tuple.Create(0, DateTime.MinValue, DateTime.MinValue)
                    : Tuple.Create(count, DateTime.Parse(reader.GetString(1), null, System.Globalization.DateTimeStyles.RoundtripKind), DateTime.Parse(reader.GetString(2), null, System.Globalization.DateTimeStyles.RoundtripKind));
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int RemoveHistoryBefore(DateTime time)
        {
            // Rows are compared as "o" text, e.g. "2020-01-01T…" sorts before "2020-02-01T…" when
            // both share Kind and offset. Returns how many rows were deleted.
            using (var command = Command("DELETE FROM History WHERE ListenedAt < @time", "@time", time.ToString("o")))
            {
                return command.ExecuteNonQuery();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveAction(string action, DateTime time)
        {
            // Each call adds a row; nothing is replaced.
            Execute("INSERT INTO Actions (Action, Time) VALUES (@action, @time)", "@action", action, "@time", time.ToString("o"));
        }

        /// <summary>
        /// Removes the actions recorded before the time and returns how many there were.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int RemoveActionsBefore(DateTime time)
        {
            using (var command = Command("DELETE FROM Actions WHERE Time < @time", "@time", time.ToString("o")))
            {
                return command.ExecuteNonQuery();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<TrackFilter> LoadFilters()
        {
            var filters = new List<TrackFilter>();
            // ORDER BY Id returns the rules in the order SaveFilters inserted them, because
            // AUTOINCREMENT ids rise. A stored name that is no longer an enum member makes
            // Enum.Parse throw.
            using (var command = Command("SELECT FilterKey, FilterType, Value, Inclusive FROM Filters ORDER BY Id"))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    filters.Add(new TrackFilter(
                        (FilterKey)Enum.Parse(typeof(FilterKey), reader.GetString(0)),
                        (FilterType)Enum.Parse(typeof(FilterType), reader.GetString(1)),
                        reader.GetString(2),
                        reader.GetInt64(3) != 0));
                }
            }
            return filters;
        }

        /// <summary>
        /// Replaces the stored rules with these.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveFilters(List<TrackFilter> filters)
        {
            // The delete and the inserts commit together. If an insert throws, disposing the
            // uncommitted transaction rolls it back and keeps the old rules. An empty list leaves
            // the table empty.
            using (var transaction = _connection.BeginTransaction())
            {
                Execute("DELETE FROM Filters");
                foreach (var filter in filters)
                {
                    Execute("INSERT INTO Filters (FilterKey, FilterType, Value, Inclusive) VALUES (@key, @type, @value, @inclusive)",
                        "@key", filter.Key.ToString(), "@type", filter.Type.ToString(), "@value", filter.Value, "@inclusive", filter.Inclusive ? 1 : 0);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Queues a change for sync and returns the length of the queue.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int AddToSyncQueue<T>(string changeType, T change)
        {
            Execute("INSERT INTO SyncQueue (ChangeType, Data) VALUES (@type, @data)", "@type", changeType, "@data", ToXml(change));
            // The length counts only unsent changes, including this one.
            return GetSyncQueueLength();
        }

        /// <summary>
        /// The changes not sent yet, oldest first.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<AutoSync.SyncChange> LoadSyncQueue()
        {
            var changes = new List<AutoSync.SyncChange>();
            // AUTOINCREMENT ids rise with each insert, so ordering by Id gives the oldest change
            // first.
            using (var command = Command("SELECT Id, ChangeType, Data FROM SyncQueue WHERE Sent = 0 ORDER BY Id"))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    changes.Add(new AutoSync.SyncChange { Id = reader.GetInt64(0), ChangeType = reader.GetString(1), Data = reader.GetString(2) });
                }
            }
            return changes;
        }

        /// <summary>
        /// Marks the changes up to this one as sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void MarkSyncQueueSent(long lastSentId)
        {
            // Every queued change with an Id up to this one is marked, e.g. unsent ids 3, 4 and 5
            // with lastSentId 4 leaves only 5 unsent. The value passed should be the Id of the
            // last change that was actually sent in order.
            Execute("UPDATE SyncQueue SET Sent = 1 WHERE Id <= @id", "@id", lastSentId);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int GetSyncQueueLength()
        {
            using (var command = Command("SELECT COUNT(*) FROM SyncQueue WHERE Sent = 0"))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Drops the queued changes that were sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveSentFromSyncQueue()
        {
            // Sent rows are not counted by GetSyncQueueLength or returned by LoadSyncQueue, but
            // they stay in the table until this call.
            Execute("DELETE FROM SyncQueue WHERE Sent = 1");
        }

        /// <summary>
        /// Adds the track to the list. A track without an Id gets a new one; a track keeps its Id
        /// on every list that holds it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddTrackToList(DLL_Track track, TrackListType trackListType)
        {
            if (track.Id == 0)
            {
                // The new Id is one above the highest Id on any list, e.g. Ids 1 and 4 give 5, and
                // an empty table gives 1. So a new Id is unused on every list. The caller's track
                // object receives the Id.
                using (var command = Command("SELECT IFNULL(MAX(Id), 0) + 1 FROM ListTracks"))
                {
                    track.Id = (long)command.ExecuteScalar();
                }
            }
            // A plain INSERT: adding a track whose Id is already on this list breaks the primary
            // key and throws.
            Execute("INSERT INTO ListTracks (Id, ListType, Data) VALUES (@id, @type, @data)", "@id", track.Id, "@type", (int)trackListType, "@data", ToXml(track));
        }

        /// <summary>
        /// The tracks of a list in the order they were added, each with its Id.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<DLL_Track> LoadTracksInList(TrackListType trackListType)
        {
            var tracks = new List<DLL_Track>();
            // ListTracks has a composite key, so rowid is a separate column that rises with each
            // insert; ordering by it gives insertion order.
            using (var command = Command("SELECT Id, Data FROM ListTracks WHERE ListType = @type ORDER BY rowid", "@type", (int)trackListType))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var track = FromXml<DLL_Track>(reader.GetString(1));
                    // The Id column is the stored key, so it replaces whatever Id the XML holds.
                    track.Id = reader.GetInt64(0);
                    tracks.Add(track);
                }
            }

            // Handlers run on the caller's thread while this instance's lock is held, and after
            // the rows are read.
            if (TracksLoadedToTracklistEvent != null)
                TracksLoadedToTracklistEvent(trackListType);

            return tracks;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateTrackInList(DLL_Track track, TrackListType trackListType, string reason)
        {
            LogWriter.Debug($"Updating track [{track.Id}] in [{trackListType}] for [{reason}]");
            // Only the row with this Id on this list changes. If no row matches, nothing is
            // written and no error is raised. The reason is used only in the log line.
            Execute("UPDATE ListTracks SET Data = @data WHERE Id = @id AND ListType = @type",
                "@data", ToXml(track), "@id", track.Id, "@type", (int)trackListType);
        }
    }
}
