using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Core
{
    /// <summary>
    /// Signs a request for a host: the parameters, with the access key id and a timestamp, are
    /// sorted by ParamComparer and URL-encoded, and the HMAC-SHA256 under the secret key of
    /// "GET\n{host}\n/\n{query}" is appended as the Signature parameter.
    /// </summary>
    internal class SignedRequestHelper
    {
        private readonly string _accessKeyId;
        private readonly byte[] _secretKey;
        private readonly string _host;

        public SignedRequestHelper(string awsAccessKeyId, string awsSecretKey, string host)
        {
            _accessKeyId = awsAccessKeyId;
            _secretKey = Encoding.UTF8.GetBytes(awsSecretKey);
            _host = host;
        }

        public string Sign(Dictionary<string, string> parameters)
        {
            var sorted = new SortedDictionary<string, string>(parameters, new ParamComparer());
            sorted["AWSAccessKeyId"] = _accessKeyId;
            sorted["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            var query = string.Join("&", sorted.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
            using (var hmac = new HMACSHA256(_secretKey))
            {
                var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("GET\n" + _host + "\n/\n" + query)));
                return "https://" + _host + "/?" + query + "&Signature=" + Uri.EscapeDataString(signature);
            }
        }
    }
}
