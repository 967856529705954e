namespace Core.WebClientWrapper
{
    public interface IWebClient
    {
        string DownloadString(string url);

        byte[] DownloadData(string url);
    }
}
