using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Signs a request's parameters with a secret key, for the host that will check it.
    /// </summary>
    internal class SignedRequestHelper
    {
        private readonly string _accessKeyId;
        private readonly string _secretKey;
        private readonly string _host;

        public SignedRequestHelper(string awsAccessKeyId, string awsSecretKey, string host)
        {
            _accessKeyId = awsAccessKeyId;
            _secretKey = awsSecretKey;
            _host = host;
        }

        public string Sign(Dictionary<string, string> parameters)
        {
            throw new NotImplementedException();
        }
    }
}
