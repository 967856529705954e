using System;

namespace Core
{
    /// <summary>
    /// A store's page could not be fetched.
    /// </summary>
    public class ContentFetchException : Exception
    {
        public ContentFetchException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
