/*
 * Runs a support fix chosen by its code and reports how it went through one static event.
 * PerformApplyFix looks the code up in a fixed table of actions and runs that action against the
 * given application logic. It then raises FixActionEvent with Succeeded or Failed and a message.
 * An unknown code is reported as Failed without anything being run. A fix that throws is logged
 * and also reported as Failed, with the exception's message.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using APICommon.Common;
using log4net;

namespace Core
{
    /// <summary>
    /// Support fixes, each run by its code: clearing the fetch times, resetting the database or
    /// optimising it. Each raises FixActionEvent with its outcome.
    /// </summary>
    public static class FixManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static event ApplicationLogic.FixActionEventHandler FixActionEvent;

        /// <summary>
        /// The codes match case-sensitively, because the dictionary uses the default string
        /// comparer. Clearing the fetch times persists the store settings straight away.
        /// </summary>
        private static readonly Dictionary<string, Action<ApplicationLogic>> Fixes = new Dictionary<string, Action<ApplicationLogic>>
        {
            { "clear-fetch-times", app => { app.GetDatasourceManager().ClearLastFetchTimes(); app.GetDatasourceManager().Persist(); } },
            { "reset-database", app => app.GetDataAccessManager().ResetToNewDatabase() },
            { "optimise-database", app => app.GetDataAccessManager().OptimiseDatabase() }
        };

        public static void PerformApplyFix(string code, ApplicationLogic applicationLogic)
        {
            Action<ApplicationLogic> fix;
            if (!Fixes.TryGetValue(code, out fix))
            {
                Raise(FixActionCode.Failed, "Unknown fix [" + code + "]");
                return;
            }

            try
            {
                fix(applicationLogic);
                Raise(FixActionCode.Succeeded, "Fix [" + code + "] applied");
            }
            catch (Exception ex)
            {
                LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex, "Fix [" + code + "] failed", true));
                Raise(FixActionCode.Failed, "Fix [" + code + "] failed: " + ex.Message);
            }
        }

        private static void Raise(FixActionCode code, string message)
        {
            // With no subscriber attached, the outcome is not passed on anywhere.
            if (FixActionEvent != null)
                FixActionEvent(code, message);
        }
    }
}
