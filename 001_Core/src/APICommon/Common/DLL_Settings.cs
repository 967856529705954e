using System;

namespace APICommon.Common
{
    /// <summary>
    /// The user's application settings, stored whole.
    /// </summary>
    [Serializable]
    public class DLL_Settings
    {
        public SearchCriteria LastSearch { get; set; } = new SearchCriteria();

        public DateTime AppLastOptimised { get; set; }

        public string ChatUserId { get; set; }

        public string ProfileId { get; set; }

        public string ApplicationInstanceId { get; set; }

        public string GeoLocationCountryCode { get; set; }

        public string CurrencyCode { get; set; }

        public int iFastPreviewSeconds { get; set; } = 30;

        public bool ExcludeTracksOnCompilations { get; set; }

        public bool bAutoPreloadAfterGetLatest { get; set; }

        public int batchPreloadAmount { get; set; } = 20;

        public bool bPreferredFormatIsLossless { get; set; }

        public bool VoteForUnavailableTracks { get; set; }

        public bool bMediaPlayerSkipTracksBySameArtist { get; set; }

        public bool bMediaPlayerSkipMixesOfSameTrack { get; set; }

        public bool DontStreamPlayback { get; set; }

        public bool bShowMessageOnPlaybackErrors { get; set; } = true;

        public bool bWarnOnStreamingPlayback { get; set; }

        public TimeSpan DefaultFetchTimespan { get; set; } = TimeSpan.FromDays(4);

        public DateTime LastAutoSync { get; set; }

        /// <summary>
        /// Puts back what a setting must hold for the rest of the program: an instance id, a
        /// positive fast preview length (the timer refuses 0), a preload batch of zero or more
        /// and a search to repeat.
        /// </summary>
        public void ValidateSettings()
        {
            if (string.IsNullOrEmpty(ApplicationInstanceId))
            {
                ApplicationInstanceId = Guid.NewGuid().ToString();
            }
            if (iFastPreviewSeconds <= 0)
            {
                iFastPreviewSeconds = 30;
            }
            if (batchPreloadAmount < 0)
            {
                batchPreloadAmount = 0;
            }
            if (LastSearch == null)
            {
                LastSearch = new SearchCriteria();
            }
        }
    }
}
