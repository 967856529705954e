/*
 * Holds the user's application settings as one serializable object, with defaults set by the
 * property initialisers. ValidateSettings builds a fresh instance and copies its default into any
 * value that is empty, out of range or null. This lets an instance read back from storage be
 * repaired in place without duplicating the default values.
 */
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

        /// <summary>
        /// Each new instance draws a fresh random GUID, so the value ValidateSettings copies in is
        /// new on each call.
        /// </summary>
        public string ApplicationInstanceId { get; set; } = Guid.NewGuid().ToString();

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
        /// Puts any value out of its range back to its default.
        /// </summary>
        public void ValidateSettings()
        {
            // A new instance supplies the defaults, so the default values are defined only in the
            // initialisers.
            var defaults = new DLL_Settings();
            if (string.IsNullOrEmpty(ApplicationInstanceId))
            {
                ApplicationInstanceId = defaults.ApplicationInstanceId;
            }
            if (iFastPreviewSeconds <= 0)
            {
                iFastPreviewSeconds = defaults.iFastPreviewSeconds;
            }
            // Zero is kept as valid here, whereas iFastPreviewSeconds must be above zero.
            if (batchPreloadAmount < 0)
            {
                batchPreloadAmount = defaults.batchPreloadAmount;
            }
            // For example, a stored span of zero or negative days is reset to the default of 4
            // days.
            if (DefaultFetchTimespan <= TimeSpan.Zero)
            {
                DefaultFetchTimespan = defaults.DefaultFetchTimespan;
            }
            if (LastSearch == null)
            {
                LastSearch = defaults.LastSearch;
            }
        }
    }
}
