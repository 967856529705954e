/*
 * The constructor gathers every manager a migration needs: configuration, data access, track
 * history, the two track lists and the stores. The playlist and the shortlist are two separate
 * TrackListManager instances, so the order of those two constructor arguments decides which list
 * is which.
 */
namespace Core
{
    /// <summary>
    /// Moves lists and history kept in older storage into the database.
    /// </summary>
    public class StorageMigrator
    {
        private readonly ConfigurationHelper _configHelper;
        private readonly DataAccessManager _dataAccessManager;
        private readonly TrackHistoryManager _trackHistoryManager;
        private readonly TrackListManager _playlistManager;
        private readonly TrackListManager _shortlistManager;
        private readonly DatasourceManager _datasourceManager;

        /// <summary>
        /// Carries a status text that tells how far a migration has got.
        /// </summary>
        public delegate void MigrationProgressEventHandler(string status);

        public event MigrationProgressEventHandler MigrationProgressEvent;

        public StorageMigrator(ConfigurationHelper configHelper, DataAccessManager dataAccessManager, TrackHistoryManager trackHistoryManager, TrackListManager playlistManager, TrackListManager shortlistManager, DatasourceManager datasourceManager)
        {
            _configHelper = configHelper;
            _dataAccessManager = dataAccessManager;
            _trackHistoryManager = trackHistoryManager;
            _playlistManager = playlistManager;
            _shortlistManager = shortlistManager;
            _datasourceManager = datasourceManager;
        }
    }
}
