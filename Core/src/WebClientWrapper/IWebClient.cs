/*
 * Three HTTP calls behind one interface: text download, byte download and text upload.
 */
namespace Core.WebClientWrapper
{
    public interface IWebClient
    {
        string DownloadString(string url);

        byte[] DownloadData(string url);

        string UploadString(string url, string data);
    }
}
