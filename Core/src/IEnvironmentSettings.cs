using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// What the program that hosts the core tells it about its machine: folders, limits and
    /// intervals.
    /// </summary>
    public interface IEnvironmentSettings
    {
        int MaxSearchResults { get; }

        int MaxTracklistItems { get; }

        int MinDiskSpaceAllowedInMB { get; }

        int ExchangeRateStaleThesholdDays { get; }

        int MaxGetLatestDays { get; }

        int MinGetLatestDays { get; }

        string ApplicationDataPath { get; }

        string ApplicationInstallPath { get; }

        string ApplicationReportPath { get; }

        string TempAppUpdateFilePath { get; }

        Dictionary<string, object> LockedAppSettings { get; }

        string PreloadDirectory { get; }

        int AutoSyncPollIntervalSeconds { get; }

        List<string> LegacyCleanupPaths { get; }

        bool OverrideOfflineContentRightsRestriction { get; }
    }
}
