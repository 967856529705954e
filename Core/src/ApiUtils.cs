using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Reflection;
using System.Text;
using APICommon;
using log4net;
using Newtonsoft.Json;

namespace Core
{
    /// <summary>
    /// Calls to the app's own server, whose address is the ServerUrl setting of the program's
    /// configuration file (a caller may set another). Answers are JSON.
    /// </summary>
    public static class ApiUtils
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const int TracksToReturnDuringGet = 100;

        public static event GetAccountDevicesEndedEventHandler GetAccountDevicesEndedEvent;

        public static string ServerUrl { get; set; } = ConfigurationManager.AppSettings["ServerUrl"];

        /// <summary>
        /// GETs the path from the server, or POSTs the body as JSON when one is given, and reads
        /// the answer. Failures throw WebException.
        /// </summary>
        internal static T Call<T>(string path, object body = null)
        {
            if (string.IsNullOrEmpty(ServerUrl))
            {
                throw new WebException("No ServerUrl is set");
            }

            var url = ServerUrl.TrimEnd('/') + "/" + path;
            LogWriter.Debug("Calling [" + url + "]");
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var answer = body == null ? client.DownloadString(url) : client.UploadString(url, JsonConvert.SerializeObject(body));
                return JsonConvert.DeserializeObject<T>(answer);
            }
        }

        internal static TrackhunterAPI.ApplicationProfile GetApplicationProfile(string applicationInstanceId)
        {
            return Call<TrackhunterAPI.ApplicationProfile>("profile?instance=" + Uri.EscapeDataString(applicationInstanceId));
        }

        internal static List<APICommon.TrackDatasourceConfig.TrackDatasourceConfig> GetDatasourceConfigurations()
        {
            return Call<List<APICommon.TrackDatasourceConfig.TrackDatasourceConfig>>("configurations");
        }

        /// <summary>
        /// Raises GetAccountDevicesEndedEvent with the profile's devices (code 0), or with none and
        /// code -1 when the server can't be asked.
        /// </summary>
        public static void GetAccountDevicesData(string profileId, string applicationInstanceId)
        {
            var code = 0;
            List<APICommon.Devices.ProfileDevicesDataModel> devices;
            try
            {
                devices = Call<List<APICommon.Devices.ProfileDevicesDataModel>>($"devices?profile={Uri.EscapeDataString(profileId)}&instance={Uri.EscapeDataString(applicationInstanceId)}");
            }
            catch (Exception ex) when (ex is WebException || ex is JsonException)
            {
                LogWriter.Warn(APICommon.Common.ErrorHandler.ExtractExceptionInfo(ex, "Failed getting the account's devices"));
                code = -1;
                devices = new List<APICommon.Devices.ProfileDevicesDataModel>();
            }

            if (GetAccountDevicesEndedEvent != null)
                GetAccountDevicesEndedEvent(code, devices);
        }

        private class RemoveDeviceAnswer
        {
            public bool Removed { get; set; }
        }

        public static bool RemoveDeviceFromAccount(string profileId, string applicationInstanceId)
        {
            try
            {
                return Call<RemoveDeviceAnswer>("devices/remove", new { ProfileId = profileId, ApplicationInstanceId = applicationInstanceId }).Removed;
            }
            catch (Exception ex) when (ex is WebException || ex is JsonException)
            {
                LogWriter.Warn(APICommon.Common.ErrorHandler.ExtractExceptionInfo(ex, "Failed removing a device"));
                return false;
            }
        }

        /// <summary>
        /// A page of the most popular tracks of the genres, from start.
        /// </summary>
        public static GetTracksResponse GetPopularTracks(List<string> genres, int start, string applicationInstanceId)
        {
            return Call<GetTracksResponse>($"popular?genres={Uri.EscapeDataString(string.Join(",", genres))}&start={start}&count={TracksToReturnDuringGet}&instance={Uri.EscapeDataString(applicationInstanceId)}");
        }

        /// <summary>
        /// A page of the chart's tracks, from start.
        /// </summary>
        public static GetTracksResponse GetChartTracks(string chartId, int start, string applicationInstanceId)
        {
            return Call<GetTracksResponse>($"charts/{Uri.EscapeDataString(chartId)}?start={start}&count={TracksToReturnDuringGet}&instance={Uri.EscapeDataString(applicationInstanceId)}");
        }
    }
}
