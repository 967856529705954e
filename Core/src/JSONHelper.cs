/*
 * Static helpers around Json.NET that flatten a JSON object into string pairs, parse text into a
 * JObject, and deserialize into typed objects. The two deserializers differ on failure.
 * ParseITunesJSON logs and returns an empty AppleiTunesFetchResult, while ParseAndCastJson logs
 * and rethrows.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using APICommon.Common;

namespace Core
{
    public static class JSONHelper
    {
        private static readonly log4net.ILog LogWriter = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reads only top-level properties. A nested object or array value is stored as its JSON
        /// text via ToString.
        /// </summary>
        public static Dictionary<string, string> JSONToDictionary(string jsonString)
        {
            //Parse the response using Json.NET
            JObject jsonObject = JObject.Parse(jsonString);

            //Intialize the dictionary which you will return
            var jsonParameters = new Dictionary<string, string>();

            //Just iterate through each item
            foreach (var item in jsonObject)
            {
                //Add all the parameters to the dictionary
                jsonParameters.Add(item.Key, item.Value.ToString());
            }

            return jsonParameters;
        }

        public static JObject ParseJson(string jsonString)
        {
            // Throws on invalid JSON or a top-level array, because JObject.Parse needs an object.
            return JObject.Parse(jsonString);
        }

        public static AppleiTunesFetchResult ParseITunesJSON(string jsonString)
        {
            try
            {
                return JsonConvert.DeserializeObject<AppleiTunesFetchResult>(jsonString);
            }
            catch (Exception exception)
            {
                LogWriter.Error(ErrorHandler.ExtractExceptionInfo(exception, "Exception raised while trying to parse JSON iTunes data"));
            }

            // After a parse failure, callers get an empty result instead of null or an exception.
            return new AppleiTunesFetchResult();
        }

        public static T ParseAndCastJson<T>(string jsonString)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(jsonString);
            }
            catch (Exception exception)
            {
                LogWriter.Error(ErrorHandler.ExtractExceptionInfo(exception, "Exception raised while trying to parse and cast JSON data"));
                throw;
            }
        }
    }
}
