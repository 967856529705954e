using System;
using APICommon.Common;

namespace Core
{
    /// <summary>
    /// Puts tracks from different stores into one form, so that the same track is known as the
    /// same wherever it was found.
    /// </summary>
    public static class TrackComparisonManager
    {
        public static string BuildComparisonTrackKey(DLL_Track track)
        {
            throw new NotImplementedException();
        }

        public static string TransformTitleToAlternativeSearchTitle(string title)
        {
            throw new NotImplementedException();
        }

        public static DLL_Track TransformRawTrackToStandardFormat(DLL_Track track)
        {
            throw new NotImplementedException();
        }
    }
}
