using System;
using System.Collections.Generic;
using APICommon;

namespace Core
{
    /// <summary>
    /// Calls to the app's own server.
    /// </summary>
    public static class ApiUtils
    {
        public const int TracksToReturnDuringGet = 100;

        public static event GetAccountDevicesEndedEventHandler GetAccountDevicesEndedEvent;

        public static void GetAccountDevicesData(string profileId, string applicationInstanceId)
        {
            throw new NotImplementedException();
        }

        public static bool RemoveDeviceFromAccount(string profileId, string applicationInstanceId)
        {
            throw new NotImplementedException();
        }

        public static GetTracksResponse GetPopularTracks(List<string> genres, int start, string applicationInstanceId)
        {
            throw new NotImplementedException();
        }

        public static GetTracksResponse GetChartTracks(string chartId, int start, string applicationInstanceId)
        {
            throw new NotImplementedException();
        }
    }
}
