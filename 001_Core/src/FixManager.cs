using System;

namespace Core
{
    /// <summary>
    /// Support fixes, each run by its code.
    /// </summary>
    public static class FixManager
    {
        public static event ApplicationLogic.FixActionEventHandler FixActionEvent;

        public static void PerformApplyFix(string code, ApplicationLogic applicationLogic)
        {
            throw new NotImplementedException();
        }
    }
}
