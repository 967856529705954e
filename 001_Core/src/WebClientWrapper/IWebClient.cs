namespace Core.WebClientWrapper
{
    public interface IWebClient
    {
        string DownloadString(string url);
    }
}
