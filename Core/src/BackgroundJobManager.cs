/*
 * Tracks the running job in three static fields guarded by JobLock. StartJob marks a job as
 * running, records its name, passes the description to ApplicationLogic, then runs the action on a
 * new background thread. Whatever the action does, that thread's finally calls FinishJob, which
 * clears the flags. StartJob sets the flag without reading it first, so IsProcessing is the way to
 * learn whether a job is already running.
 */
using System;
using System.Reflection;
using System.Threading;
using APICommon.Common;
using log4net;

namespace Core
{
    /// <summary>
    /// Runs one background job at a time, on its own thread. A job ends with FinishJob
    /// (ApplicationLogic's FinishBackgroundJob), and in any case when its thread returns.
    /// </summary>
    public static class BackgroundJobManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object JobLock = new object();
        private static bool _processing;
        private static bool _stopPending;
        private static string _jobName;

        /// <summary>
        /// The flag is read under the lock. The job's name is logged only when a job is running and
        /// the caller asks for it.
        /// </summary>
        public static bool IsProcessing(bool logIfBusy)
        {
            lock (JobLock)
            {
                if (_processing && logIfBusy)
                {
                    LogWriter.Info("Background job [" + _jobName + "] is running");
                }
                return _processing;
            }
        }

        public static void StartJob(Action job, string description)
        {
            StartJob(job, description, description, false);
        }

        public static void StartJob(Action job, string name, string description, bool canBeStopped)
        {
            // The fields are set before the thread starts, so IsProcessing is already true when
            // StartJob returns.
            lock (JobLock)
            {
                _processing = true;
                _stopPending = false;
                _jobName = name;
            }

            LogWriter.Info("Starting background job [" + name + "]");
            ApplicationLogic.RaiseUpdateJobLabelEvent(description);
            // IsBackground lets the process exit without waiting for the job.
            new Thread(() =>
            {
                try
                {
                    job();
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown, because an unhandled exception on
                    // this thread would end the process.
                    LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex, "Background job [" + name + "] failed", true));
                }
                finally
                {
                    // This runs even after a failure. If the job already called FinishJob,
                    // clearing the flags a second time changes nothing.
                    FinishJob();
                }
            }) { IsBackground = true, Name = name }.Start();
        }

        public static bool StopIsPending()
        {
            return _stopPending;
        }

        public static void FinishJob()
        {
            lock (JobLock)
            {
                _processing = false;
                _stopPending = false;
            }
        }
    }
}
