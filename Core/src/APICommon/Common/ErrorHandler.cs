using System;

namespace APICommon.Common
{
    public static class ErrorHandler
    {
        /// <summary>
        /// The message followed by the exception's type and message, and those of its inner
        /// exceptions; the stack trace is added when asked for.
        /// </summary>
        public static string ExtractExceptionInfo(Exception ex, string message, bool includeStackTrace = false)
        {
            var info = message;
            for (var inner = ex; inner != null; inner = inner.InnerException)
            {
                info += " [" + inner.GetType().Name + ": " + inner.Message + "]";
            }

            if (includeStackTrace && ex != null)
            {
                info += Environment.NewLine + ex.StackTrace;
            }

            return info;
        }
    }
}
