/*
 * A static holder of the application logic and environment settings for sync code. SetAppLogic
 * sets both together and replaces any earlier values.
 */
namespace Core.SyncLogic
{
    public static class SyncHelper
    {
        private static ApplicationLogic _applicationLogic;
        private static IEnvironmentSettings _environmentSettings;

        public static void SetAppLogic(ApplicationLogic applicationLogic, IEnvironmentSettings environmentSettings)
        {
            _applicationLogic = applicationLogic;
            _environmentSettings = environmentSettings;
        }
    }
}
