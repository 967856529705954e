using System.Collections.Generic;
using APICommon.Common;

namespace Core.OperationResults
{
    /// <summary>
    /// The tracks that a push added to a list, and those already on it that it updated.
    /// </summary>
    public class PushTracksResult
    {
        public List<DLL_Track> TracksAdded { get; set; } = new List<DLL_Track>();

        public List<DLL_Track> TracksUpdated { get; set; } = new List<DLL_Track>();
    }
}
