/*
 * Finds the operating system's last boot time and formats it with a format string the caller
 * supplies. GetLastBootTime tries three sources in turn: performance counter uptime, the WMI
 * Win32_OperatingSystem LastBootUpTime property and workstation network statistics. It moves to
 * the next source whenever one returns an error or an empty string. Each source clears the output
 * on entry and on exception. Each passes Year, Month, Day, Hour, Minute, Second and Millisecond as
 * format arguments {0} through {6}, so a single format string works for all three. Results come
 * back through an Error object rather than exceptions.
 */
namespace FenbeRex.ZendaNex.Heplers
{
    using System;
    using System.Management;
    using System.Runtime.InteropServices;

    using FenbeRex.BelveRex;
    using FenbeRex.ZendaNex.Error;
    using FenbeRex.ZendaNex.UnmanagedInterface;

    /// <summary>
    /// Provides helper methods manipulate system information and configuration.
    /// </summary>
    public class SystemHelper
    {
        #region Methods

        /// <summary>
        /// Gets the operating system last boot time.
        /// </summary>
        /// <param name="a_szFormatString">
        /// [In] Boot time output format.
        /// </param>
        /// <param name="a_pBootTime">
        /// [Out] Boot time.
        /// </param>
        /// <returns>
        /// Error: an SAT error object, its Success is true if the function completed successfully.
        /// </returns>
        public static Error GetLastBootTime(string a_szFormatString, ref string a_pBootTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            // The output is cleared up front so the caller sees an empty string, not a stale
            // value, when all three sources fail.
            a_pBootTime = string.Empty;

            try
            {
                error = GetLastBootTimeUsingPerformanceCounter(
                    a_szFormatString,
                    ref a_pBootTime); 
                // Both checks are needed because a source can report success yet leave the output
                // empty, for example when the System counter category or the WMI boot time value
                // is absent.
                if (error.Success && !string.IsNullOrEmpty(a_pBootTime))
                {
                    Log4cplus.INFO_LogMessage(string.Format("Get last boot time using performance counter - {0}", a_pBootTime));
                }
                else
                {
                    // The next call returns a fresh Error that replaces this one, so its result
                    // alone decides whether the fallback succeeded.
                    error.Reset();
                    Log4cplus.WARN_LogMessage(" Failed to get last boot time using performance counter");
                   
                    error = GetLastBootTimeUsingWMI(
                        a_szFormatString,
                        ref a_pBootTime);
                    if (error.Success && !string.IsNullOrEmpty(a_pBootTime))
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Get last boot time using wmi - {0}", a_pBootTime));
                    }
                    else
                    {
                        error.Reset();
                        Log4cplus.WARN_LogMessage("Failed to get last boot time using wmi");

                        error = GetLastBootTimeUsingNetStatistics(
                            a_szFormatString,
                            ref a_pBootTime);
                        if (error.Success && !string.IsNullOrEmpty(a_pBootTime))
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Get last boot time using net statistics - {0}", a_pBootTime));
                        }
                        else
                        {
                            // If the net statistics call already recorded an error, this SetError
                            // is ignored because Error keeps only its first error. Otherwise the
                            // system code 0 leaves out the OS error line from the report, and
                            // FenbeRexError reads as SAHW_ERR_INTERNAL.
                            error.SetError(0, "Failed to get last boot time using net statistics");
                            Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        }
                    }
                }
            }
            catch (Exception unhandledException)
            {
                error.SetError(unhandledException);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Gets the operating system last boot time.
        /// The function gets the value accurate only with performance counters access rights.
        /// </summary>
        /// <param name="a_szFormatString">
        /// [In] Boot time output format.
        /// </param>
        /// <param name="a_pBootTime">
        /// [Out] Boot time.
        /// </param>
        /// <returns>
        /// Error: an SAT error object, its Success is true if the function completed successfully.
        /// </returns>
        protected static Error GetLastBootTimeUsingPerformanceCounter(string a_szFormatString, ref string a_pBootTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            TimeSpan UpTime = TimeSpan.MinValue;
            DateTime lastTime = DateTime.MinValue;
            a_pBootTime = string.Empty;

            try
            {
                // When the System category is missing, nothing is read and the method returns
                // success with an empty string, which the caller treats as a failure and falls
                // back.
                if (System.Diagnostics.PerformanceCounterCategory.Exists("System"))
                {
                    System.Diagnostics.PerformanceCounter UpTimeCounter = new System.Diagnostics.PerformanceCounter("System", "System Up Time");
                    // The first NextValue call only takes the counter's initial sample; the second
                    // returns the elapsed uptime in seconds.
                    UpTimeCounter.NextValue();
                    UpTime = TimeSpan.FromSeconds(UpTimeCounter.NextValue());
                    lastTime = DateTime.Now;
                    // Boot time is the local current time minus the uptime: at 10:00:00.000 with
                    // an uptime of 3600.5 seconds, the result is 08:59:59.500.
                    lastTime = lastTime.AddTicks((-1) * UpTime.Ticks);
                    // A format string that refers to an index above {6} makes string.Format throw
                    // a FormatException, which the catch below returns as an error with an empty
                    // result.
                    a_pBootTime = string.Format(
                        a_szFormatString, 
                        lastTime.Year,
                        lastTime.Month,
                        lastTime.Day,
                        lastTime.Hour,
                        lastTime.Minute,
                        lastTime.Second,
                        lastTime.Millisecond);
                }
            }
            catch (Exception unhandledException)
            {
                // An exception here, for example from reading the counter, is returned as an error
                // with the output cleared, which sends the caller on to WMI.
                error.SetError(unhandledException);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                a_pBootTime = string.Empty;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Gets the operating systrem last boot time using WMI interface
        /// </summary>
        /// <param name="a_szFormatString">
        /// [In] Boot time output format.
        /// </param>
        /// <param name="a_pBootTime">
        /// [Out] Boot time.
        /// </param>
        /// <returns>
        /// Error: an SAT error object, its Success is true if the function completed successfully.
        /// </returns>
        protected static Error GetLastBootTimeUsingWMI(string a_szFormatString, ref string a_pBootTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            a_pBootTime = string.Empty;
            ManagementObjectSearcher searcher = null;
            DateTime lastTime = DateTime.MinValue;
            string currentBootTime = null;

            try
            {
                // The query asks only for LastBootUpTime, and disposing the searcher releases its
                // WMI resources after the loop.
                using (searcher = new ManagementObjectSearcher(new SelectQuery("SELECT LastBootUpTime FROM Win32_OperatingSystem")))
                {
                    foreach (ManagementObject mObject in searcher.Get())
                    {
                        // Instances whose property is missing or null are skipped. If none has a
                        // value, the method returns success with an empty string and the caller
                        // moves on to net statistics.
                        if (mObject.Properties["LastBootUpTime"] != null && mObject.Properties["LastBootUpTime"].Value != null)
                        {
                            currentBootTime = mObject.Properties["LastBootUpTime"].Value.ToString();
                            if (!string.IsNullOrEmpty(currentBootTime))
                            {
                                // LastBootUpTime is a CIM datetime string, which
                                // ManagementDateTimeConverter converts to a local DateTime.
                                lastTime = ManagementDateTimeConverter.ToDateTime(currentBootTime);
                                a_pBootTime = string.Format(
                                    a_szFormatString, 
                                    lastTime.Year,
                                    lastTime.Month,
                                    lastTime.Day,
                                    lastTime.Hour,
                                    lastTime.Minute,
                                    lastTime.Second,
                                    lastTime.Millisecond);
                                // Only the first instance with a usable value is used.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception unhandledException)
            {
                error.SetError(unhandledException);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                a_pBootTime = string.Empty;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Gets the operating system last boot time
        /// using Net Api statistics function.
        /// </summary>
        /// <param name="a_szFormatString">
        /// [In] Boot time output format.
        /// </param>
        /// <param name="a_pBootTime">
        /// [Out] Boot time.
        /// </param>
        /// <returns>
        /// Error: an SAT error object, its Success is true if the function completed successfully.
        /// </returns>
        protected static Error GetLastBootTimeUsingNetStatistics(string a_szFormatString, ref string a_pBootTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            DateTime lastTime = DateTime.MinValue;
            a_pBootTime = string.Empty;
            IntPtr pWorkstationStats = IntPtr.Zero;
            int stat = 0;

            try
            {
                // A null server name queries the local computer. Level 0 and options 0 request a
                // STAT_WORKSTATION_0 structure, which the API allocates and returns through
                // pWorkstationStats.
                stat = ExternCalls.NetStatisticsGet(null, "LanmanWorkstation", 0, 0, ref pWorkstationStats);
                if (stat != 0)
                {
                    // A non-zero status is stored as the system error code, so BuildErrorReport
                    // adds its Win32 message to the log.
                    error.SetError(stat, "Failed get Net Statistics API");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    a_pBootTime = string.Empty;
                }
                else
                {
                    STAT_WORKSTATION_0 statWorkstation0 = (STAT_WORKSTATION_0)Marshal.PtrToStructure(pWorkstationStats, typeof(STAT_WORKSTATION_0));
                    // StatisticsStartTime is a FILETIME value for when the workstation service
                    // began collecting statistics, and FromFileTime converts it to local time.
                    lastTime = DateTime.FromFileTime(statWorkstation0.StatisticsStartTime);
                    a_pBootTime = string.Format(
                        a_szFormatString, 
                        lastTime.Year,
                        lastTime.Month,
                        lastTime.Day,
                        lastTime.Hour,
                        lastTime.Minute,
                        lastTime.Second,
                        lastTime.Millisecond);
                }
            }
            catch (Exception unhandledException)
            {
                error.SetError(unhandledException);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                a_pBootTime = string.Empty;
            }
            finally
            {
                if (pWorkstationStats != IntPtr.Zero)
                {
                    // The buffer the API allocated is freed here whenever one was returned,
                    // including when marshalling or formatting threw.
                    ExternCalls.NetApiBufferFree(pWorkstationStats);
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        #endregion
    }
}
