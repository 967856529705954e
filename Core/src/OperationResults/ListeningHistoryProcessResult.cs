using System.Collections.Generic;
using APICommon.Common;

namespace Core.OperationResults
{
    /// <summary>
    /// The tracks left after those already listened to were dropped or marked, and how many
    /// were.
    /// </summary>
    public class ListeningHistoryProcessResult
    {
        public List<DLL_Track> TracksAfterProcessing { get; set; } = new List<DLL_Track>();

        public int NoOfTracksListened { get; set; }
    }
}
