/*
 * Stores one named string per user action, stamped with the current local time, through a
 * DataAccessManager. SetDataAccessManager must be called before any other method, since every one
 * of them uses that field directly. Each Save method passes a fixed name to SaveAction, and
 * CleanDeadActions deletes entries older than the cutoff.
 */
using System;
using System.Reflection;
using APICommon.ActionTracking;
using log4net;

namespace Core.ActionTracking
{
    /// <summary>
    /// Records in the database what the user did. Actions older than DeadActionDays are dead.
    /// </summary>
    public static class ActionManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Entries saved more than 30 days before the clean runs are removed.
        /// </summary>
        private const int DeadActionDays = 30;
        private static DataAccessManager _dataAccessManager;

        public static void SetDataAccessManager(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
        }

        public static void CleanDeadActions()
        {
            // The cutoff is local time minus DeadActionDays, which matches the DateTime.Now stamps
            // that SaveAction writes. The logged count is whatever RemoveActionsBefore returns.
            LogWriter.Debug($"Removed [{_dataAccessManager.RemoveActionsBefore(DateTime.Now.AddDays(-DeadActionDays))}] dead actions");
        }

        private static void SaveAction(string action)
        {
            _dataAccessManager.SaveAction(action, DateTime.Now);
        }

        public static void SaveCustomEventAction(CustomEvent customEvent)
        {
            // The event's ToString output follows the "CustomEvent:" prefix, so the stored name
            // depends on how CustomEvent formats itself.
            SaveAction("CustomEvent:" + customEvent);
        }

        public static void SaveGetMoreByArtistAction()
        {
            SaveAction("GetMoreByArtist");
        }

        public static void SaveGetMoreByLabelAction()
        {
            SaveAction("GetMoreByLabel");
        }

        public static void SaveGetLatestAction()
        {
            SaveAction("GetLatest");
        }

        public static void SaveGetLatestFollowedAction()
        {
            SaveAction("GetLatestFollowed");
        }

        public static void SaveGetCancelledAction()
        {
            SaveAction("GetCancelled");
        }

        public static void SaveGetFinishedAction()
        {
            SaveAction("GetFinished");
        }

        public static void SaveGetPopularAction()
        {
            SaveAction("GetPopular");
        }

        public static void SaveGetChartPlaylistAction()
        {
            SaveAction("GetChartPlaylist");
        }

        public static void SaveRecheckPricesAction()
        {
            SaveAction("RecheckPrices");
        }
    }
}
