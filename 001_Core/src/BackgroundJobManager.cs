using System;

namespace Core
{
    /// <summary>
    /// Runs one background job at a time.
    /// </summary>
    public static class BackgroundJobManager
    {
        public static bool IsProcessing(bool logIfBusy)
        {
            throw new NotImplementedException();
        }

        public static void StartJob(Action job, string description)
        {
            throw new NotImplementedException();
        }

        public static void StartJob(Action job, string name, string description, bool canBeStopped)
        {
            throw new NotImplementedException();
        }

        public static bool StopIsPending()
        {
            throw new NotImplementedException();
        }
    }
}
