/*
 * Checks the URL that RestRequestBuilder signs. The query names must be in ordinal order, with
 * AWSAccessKeyId and Timestamp added. Spaces must be encoded as %20. The Signature must be the
 * Base64 HMAC-SHA256, keyed by the secret, of the method, host, path and query joined by newlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Core;
using Xunit;

namespace Tests.Core
{
    public class RestRequestBuilderTests
    {
        [Fact]
        public void SignedUrlHasOrdinallySortedParametersAndAValidSignature()
        {
            // "Z" is upper case so that the ordinal order can be seen: capitals sort before
            // lowercase letters.
            var parameters = new Dictionary<string, string> { { "b", "2" }, { "a", "x y" }, { "Z", "3" } };
            var url = new RestRequestBuilder("https://", "api.example", "/", parameters, "KEY", "secret").GetSignedURL();

            var query = url.Substring(url.IndexOf('?') + 1);
            var signatureAt = query.IndexOf("&Signature=", StringComparison.Ordinal);
            // Everything before &Signature= is exactly the text that gets signed.
            var signed = query.Substring(0, signatureAt);
            var names = signed.Split('&').Select(pair => pair.Split('=')[0]).ToList();
            Assert.Equal(new[] { "AWSAccessKeyId", "Timestamp", "Z", "a", "b" }, names);
            Assert.Contains("a=x%20y", signed);

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("secret")))
            {
                var expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("GET\napi.example\n/\n" + signed)));
                // The signature is percent-encoded inside the URL, so it is decoded before
                // comparing.
                Assert.Equal(expected, Uri.UnescapeDataString(query.Substring(signatureAt + "&Signature=".Length)));
            }
        }
    }
}
