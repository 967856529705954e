/*
 * Supplies the core's environment settings. The data folder given at construction is made absolute
 * once and the report, update and preload paths are built from it on each read. Every numeric and
 * boolean limit is read again from the application's appSettings on each property access, so a
 * missing or malformed entry fails only when that property is read.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using Core;

namespace App
{
    /// <summary>
    /// The program's settings for the core: the data folder from the command line, limits and
    /// intervals from App.exe.config, and App.exe's folder as the install path.
    /// </summary>
    public class EnvironmentSettings : IEnvironmentSettings
    {
        public EnvironmentSettings(string dataFolder)
        {
            // GetFullPath resolves a relative folder against the current directory at construction
            // time, so later changes of the current directory don't move any of the derived paths.
            ApplicationDataPath = Path.GetFullPath(dataFolder);
        }

        /// <summary>
        /// A missing key gives null and int.Parse then throws ArgumentNullException; text that
        /// isn't a whole number throws FormatException.
        /// </summary>
        private static int Number(string key)
        {
            return int.Parse(ConfigurationManager.AppSettings[key]);
        }

        public int MaxSearchResults => Number("MaxSearchResults");

        public int MaxTracklistItems => Number("MaxTracklistItems");

        public int MinDiskSpaceAllowedInMB => Number("MinDiskSpaceAllowedInMB");

        public int ExchangeRateStaleThesholdDays => Number("ExchangeRateStaleThesholdDays");

        public int MaxGetLatestDays => Number("MaxGetLatestDays");

        public int MinGetLatestDays => Number("MinGetLatestDays");

        public int AutoSyncPollIntervalSeconds => Number("AutoSyncPollIntervalSeconds");

        public bool OverrideOfflineContentRightsRestriction => bool.Parse(ConfigurationManager.AppSettings["OverrideOfflineContentRightsRestriction"]);

        public string ApplicationDataPath { get; }

        /// <summary>
        /// Uses the location of the assembly holding this code, so this is App.exe's folder only
        /// while the class is built into App.exe.
        /// </summary>
        public string ApplicationInstallPath => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public string ApplicationReportPath => Path.Combine(ApplicationDataPath, "reports");

        public string TempAppUpdateFilePath => Path.Combine(ApplicationDataPath, "update.tmp");

        public string PreloadDirectory => Path.Combine(ApplicationDataPath, "preloads");

        public Dictionary<string, object> LockedAppSettings { get; } = new Dictionary<string, object>();

        public List<string> LegacyCleanupPaths { get; } = new List<string>();
    }
}
