/*
 * Implements IWebClient with a new System.Net.WebClient for each call, disposed when the call
 * returns, so no client state carries from one call to the next. String calls use UTF-8, and
 * uploads are sent with a JSON content type.
 */
using System.Net;
using System.Text;

namespace Core.WebClientWrapper
{
    public class WebClientExImpl : IWebClient
    {
        public string DownloadString(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(url);
            }
        }

        public string UploadString(string url, string data)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(url, data);
            }
        }

        public byte[] DownloadData(string url)
        {
            // No encoding is set here, because bytes are returned as received.
            using (var client = new WebClient())
            {
                return client.DownloadData(url);
            }
        }
    }
}
