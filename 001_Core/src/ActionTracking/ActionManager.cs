using System;
using APICommon.ActionTracking;

namespace Core.ActionTracking
{
    /// <summary>
    /// Records what the user did, for the app's server.
    /// </summary>
    public static class ActionManager
    {
        private static DataAccessManager _dataAccessManager;

        public static void SetDataAccessManager(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
        }

        public static void CleanDeadActions()
        {
            throw new NotImplementedException();
        }

        public static void SaveCustomEventAction(CustomEvent customEvent)
        {
            throw new NotImplementedException();
        }

        public static void SaveGetMoreByArtistAction()
        {
            throw new NotImplementedException();
        }

        public static void SaveGetMoreByLabelAction()
        {
            throw new NotImplementedException();
        }

        public static void SaveGetLatestAction()
        {
            throw new NotImplementedException();
        }

        public static void SaveGetLatestFollowedAction()
        {
            throw new NotImplementedException();
        }

        public static void SaveGetCancelledAction()
        {
            throw new NotImplementedException();
        }

        public static void SaveGetFinishedAction()
        {
            throw new NotImplementedException();
        }

        public static void SaveGetPopularAction()
        {
            throw new NotImplementedException();
        }

        public static void SaveGetChartPlaylistAction()
        {
            throw new NotImplementedException();
        }

        public static void SaveRecheckPricesAction()
        {
            throw new NotImplementedException();
        }
    }
}
