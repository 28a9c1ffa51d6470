using System;
using System.Runtime.InteropServices;
using System.Threading;
using FenbeRex.ZendaNex.UnmanagedInterface; 

namespace FenbeRex.ZendaNex.Heplers
{
    /// <summary>
    /// Class that is a wrapper to System.Threading.Timer, Supports simpler and more productive interface. 
    /// </summary>
    public class TimerWarpper
    {
        /// <summary>
        /// Method that changes the start time and the interval between method invocations for a timer, using TimeSpan values to measure time intervals.
        /// </summary>
        /// <param name="TimerObj">A delegate representing a System.Threading.Timer class.</param>
        /// <param name="tsDueTime">A TimeSpan representing the amount of time to delay before the invoking the callback method specified when the System.Threading.Timer was constructed. Specify System.Threading.Timeout.InfiniteTimeSpan to prevent the timer from restarting.</param>
        /// <param name="tsPeriod">The time interval between invocations of the callback method specified when the System.Threading.Timer was constructed. Specify System.Threading.Timeout.InfiniteTimeSpan to disable periodic signaling.</param>
        /// <returns>A value indicating if the operation was a successes.</returns>
        public static bool TimerChangeSetting(Timer TimerObj, TimeSpan tsDueTime, TimeSpan tsPeriod)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // Init return value.
            bool bSuccses = true;

            try
            {
                // Change returns false instead of throwing for some failures, so both paths report
                // false to the caller.
                bSuccses = TimerObj.Change(tsDueTime, tsPeriod);
                if (!bSuccses)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Patch Management, Failed in changing TimerObj"));
                }
            }
            catch (Exception excep)
            {
                // GetLastWin32Error is logged as-is; it is not set by Change, so the code may
                // reflect an earlier native call.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), excep.Message));
                bSuccses = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bSuccses;
        }

    }
}
