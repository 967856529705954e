using System.IO;
using System.Reflection;
using Core.WebClientWrapper;
using log4net;

namespace Core.ThirdPartyAPI
{
    /// <summary>
    /// What the managers of third-party accounts share.
    /// </summary>
    public abstract class BaseAPIManager
    {
        protected static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Saves the avatar at the URL into the target file and returns the file. A failure
        /// throws WebException.
        /// </summary>
        protected string CacheAvatar(IWebClient webClient, string url, string targetPath)
        {
            File.WriteAllBytes(targetPath, webClient.DownloadData(url));
            return targetPath;
        }
    }
}
