using System;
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

        protected string CacheAvatar(IWebClient webClient, string url, string targetPath)
        {
            throw new NotImplementedException();
        }
    }
}
