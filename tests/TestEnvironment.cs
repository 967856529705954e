/*
 * Gives a test's program its settings. The constructor sets the data folder, paths for reports,
 * preloads and the update file are derived beneath it, and limits are small fixed values. FreePort
 * supplies a port for the stub server.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Core;

namespace Tests
{
    /// <summary>
    /// The settings a test's program runs with: the data folder given, small limits, this
    /// assembly's folder as the install path.
    /// </summary>
    public class TestEnvironment : IEnvironmentSettings
    {
        public TestEnvironment(string dataFolder)
        {
            ApplicationDataPath = dataFolder;
            // Set once here and writable, unlike the paths below, which are recomputed from
            // ApplicationDataPath on each read.
            PreloadDirectory = Path.Combine(dataFolder, "preloads");
        }

        /// <summary>
        /// A port that nothing listens on now.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port. Stopping the listener releases it, so
            // the port is free when returned, though anything may take it before the caller binds.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public int MaxSearchResults => 50;
        public int MaxTracklistItems => 1000;
        public int MinDiskSpaceAllowedInMB => 1;
        public int ExchangeRateStaleThesholdDays => 1;
        public int MaxGetLatestDays => 30;
        public int MinGetLatestDays => 1;
        /// <summary>
        /// Settable so a test can poll at a shorter interval than the default 3600 seconds.
        /// </summary>
        public int AutoSyncPollIntervalSeconds { get; set; } = 3600;
        public bool OverrideOfflineContentRightsRestriction => false;
        public string ApplicationDataPath { get; }
        /// <summary>
        /// The install path is the folder that holds the test assembly.
        /// </summary>
        public string ApplicationInstallPath => Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location);
        public string ApplicationReportPath => Path.Combine(ApplicationDataPath, "reports");
        public string TempAppUpdateFilePath => Path.Combine(ApplicationDataPath, "update.tmp");
        public string PreloadDirectory { get; set; }
        public Dictionary<string, object> LockedAppSettings { get; } = new Dictionary<string, object>();
        public List<string> LegacyCleanupPaths { get; } = new List<string>();
    }
}
