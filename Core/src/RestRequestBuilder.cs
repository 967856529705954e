/*
 * Builds the URL for a REST call from a protocol, host, endpoint and parameter dictionary, and
 * passes signing to a SignedRequestHelper made from the same host and keys.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web;

namespace Core
{
    class RestRequestBuilder
    {
        private readonly string _protocol;
        private readonly string _host;
        private readonly string _endpoint;
        private readonly Dictionary<string, string> _parameters;
        private readonly SignedRequestHelper _signHelper;

        public RestRequestBuilder(string protocol, string host, string endpoint, Dictionary<string, string> parameters, string awsAccessKeyId, string awsSecretKey)
        {
            _protocol = protocol;
            _host = host;
            _endpoint = endpoint;
            _parameters = parameters;

            _signHelper = new SignedRequestHelper(awsAccessKeyId, awsSecretKey, _host);
        }

        /// <summary>
        /// Each key and value is URL-encoded and the pairs are joined with "&amp;" in dictionary
        /// enumeration order, so {a: "x y", b: "1"} gives "a=x+y&amp;b=1", and an empty dictionary
        /// gives "".
        /// </summary>
        public string GetQueryString()
        {
            string s = "";
            foreach (KeyValuePair<string, string> kvp in _parameters)
            {
                if (s.Length > 0)
                {
                    s += "&";
                }
                s += HttpUtility.UrlEncode(kvp.Key) + "=" + HttpUtility.UrlEncode(kvp.Value);
            }

            return s;
        }

        public string GetURLBase()
        {
            // Plain concatenation with no separators added, so protocol must already carry "://"
            // and endpoint its leading "/".
            return _protocol + _host + _endpoint;

        }

        public string GetURL()
        {
            return GetURLBase() + "?" + GetQueryString();
        }

        public string GetSignedURL()
        {
            // The signed URL comes wholly from the helper over the same parameters; the protocol
            // and endpoint held here are not passed to it.
            return _signHelper.Sign(_parameters);
        }
    }

    class ParamComparer : IComparer<string>
    {
        public int Compare(string p1, string p2)
        {
            // Ordinal comparison orders by UTF-16 code unit, so every upper-case ASCII letter
            // sorts before every lower-case one.
            return string.CompareOrdinal(p1, p2);
        }
    }
}
