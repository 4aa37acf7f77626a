/*
 * Changes the machine's system clock through the Win32 helper of the same name and returns true on
 * success; any exception is logged as an error event report and turned into false.
 */
using System;

using Lorlerix.Utils.Win32;
using Lorlerix.API;
using Lorlerix.API.Logging;

namespace Lorlerix.LD6.Infrastructure
{
    public static class SysTime
    {
        public static bool ModifySystemTime(DateTime newTime)
        {
            try
            {
                Lorlerix.Utils.Win32.SysTime.ModifySystemTime(newTime);
            }
            catch (Exception exp)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", exp.Message);
                EventLogger.TheEventLog.Add(report);
                return false;
            }
            return true;
        }
    }
}
