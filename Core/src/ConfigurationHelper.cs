using System.IO;

namespace Core
{
    /// <summary>
    /// Where the program keeps its data: the configuration folder (database, logs, lists) and
    /// the folders it was installed to and reports to.
    /// </summary>
    public class ConfigurationHelper
    {
        public static string sConfigurationPath { get; private set; }

        public static string sApplicationInstallPath { get; private set; }

        public static string sApplicationReportLocation { get; private set; }

        public static void SetConfigurationPath(string configurationPath)
        {
            sConfigurationPath = configurationPath;
            Directory.CreateDirectory(configurationPath);
        }

        public static void SetApplicationInstallPath(string applicationInstallPath)
        {
            sApplicationInstallPath = applicationInstallPath;
        }

        public static void SetApplicationReportLocation(string applicationReportLocation)
        {
            sApplicationReportLocation = applicationReportLocation;
        }

        public string GetPlaylistStoragePath()
        {
            return Path.Combine(sConfigurationPath, "playlist.xml");
        }

        public string GetShortlistStoragePath()
        {
            return Path.Combine(sConfigurationPath, "shortlist.xml");
        }
    }
}
