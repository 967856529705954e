/*
 * Keeps static references to the application logic and the data access manager. Each SetupManager
 * call replaces both for the whole process.
 */
namespace Core.InAppMessaging
{
    public static class InAppMessageManager
    {
        private static ApplicationLogic _applicationLogic;
        private static DataAccessManager _dataAccessManager;

        public static void SetupManager(ApplicationLogic applicationLogic, DataAccessManager dataAccessManager)
        {
            _applicationLogic = applicationLogic;
            _dataAccessManager = dataAccessManager;
        }
    }
}
