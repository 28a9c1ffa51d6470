/*
 * Runs a periodic check that counts the calendar days on which the agent cannot reach its server.
 * Once that count reaches a configured threshold, it either disables and stops the agent service
 * or writes an uninstall request. Init loads the action type, threshold, stored counter, last
 * offline date and check interval from the agent configuration, and replaces and saves any missing
 * or bad values. Start relies on those loaded values to arm a timer that fires first after five
 * minutes and then at the configured hour interval. Each tick tests the connection, then resets or
 * advances the counter and persists it. Stop disposes the timer and waits for any running callback
 * before clearing the installed flag.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Handlers.SelfDestruct
{
    /// <summary>
    /// Plugs into the agent's handler framework through the Handler overrides. Init must succeed
    /// before InvokeAction and IsInstalled report the handler as installed, and Start needs the
    /// type, threshold and interval that Init read.
    /// </summary>
    internal class SelfDestructHandler : Handler, IDisposable
    {

        #region Constructors.
        #endregion Constructors.

        #region Consts
        /// <summary>
        /// Lowest accepted threshold. A configured value below it is replaced by
        /// DEFAULT_UNINSTALL_THRESHOLD_VALUE rather than clamped to it, so 10 becomes 60, not 30.
        /// </summary>
        private const int MINIMUM_UNINSTALL_THRESHOLD_VALUE = 30;
        /// <summary>
        /// The counter rises at most once per calendar date, so 60 means 60 separate offline days
        /// before the action runs.
        /// </summary>
        private const int DEFAULT_UNINSTALL_THRESHOLD_VALUE = 60;
        /// <summary>
        /// Default hours between timer ticks, used when the configuration has no
        /// LicenceCheckInterval value.
        /// </summary>
        private const int TIMER_INTERVAL_IN_HOURS = 8;
        /// <summary>
        /// Delay before the first tick after Start, so the first check runs 5 minutes after the
        /// service starts rather than one full interval later.
        /// </summary>
        private const int TIMER_DELAY_IN_MINUTES = 5;
        /// <summary>
        /// Passed to the connection test helper as its retry count.
        /// </summary>
        private const int MAX_RETRY_TIMES = 3;
        /// <summary>
        /// Event source name registered on first use by WriteAgentUninstallErrorIntoWindowsEventLog
        /// if it does not already exist.
        /// </summary>
        private const string WINDOWS_EVENT_SOURCE = "FenbeRex Agent";
        private const string WINDOWS_EVENT_TYPE = "Application";
        #endregion Consts

        #region ProtectedVariables

        /// <summary>
        /// Set only by a successful Init and cleared by Stop. A second Init while set returns
        /// success without rereading the configuration.
        /// </summary>
        protected bool m_bIsInstall = false;
        protected eSAEnumerationsError m_eInitLastError = eSAEnumerationsError.SAHW_NO_ERR;
        /// <summary>
        /// Holds a date at midnight, parsed from a short date string, so it can be compared for
        /// equality with today's date in DetectIfNeedToInvokeSelfDestruct. DateTime.MinValue means
        /// no offline day is recorded.
        /// </summary>
        protected DateTime m_LastOfflineDate = DateTime.MinValue;
        protected eSelfDestructType m_eSelfDestructType;
        /// <summary>
        /// Number of distinct offline dates seen since the last successful connection. It is read
        /// at Init, increased by the timer, and persisted after each change.
        /// </summary>
        protected int m_iOfflineCounter = 0;
        /// <summary>
        /// Offline-day count at which the self destruct action fires. After
        /// ReadValuesFromConfiguration it is always at least 30.
        /// </summary>
        protected int m_iAutomaticUninstallThreshold = 0;
        protected int m_iTimerIntervalInHours = TIMER_INTERVAL_IN_HOURS;

        /// <summary>
        /// Null when the type is DoNothing, before Start, or after Stop. Stop tests it to decide
        /// whether there is anything to dispose.
        /// </summary>
        protected System.Threading.Timer m_pWorkingTimer = null;

        #endregion ProtectedVariables

        #region Methods
        /// <summary>
        /// Runs HandlerInit once and marks the handler installed only when it returns SAHW_NO_ERR.
        /// A failure leaves m_bIsInstall false, so a later Init call retries the whole
        /// configuration read.
        /// </summary>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError iResult = eSAEnumerationsError.SAHW_NO_ERR;
            m_eInitLastError = iResult;
            try
            {
                if (m_bIsInstall)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: The Handler self destruct already initialized"));
                    iResult = eSAEnumerationsError.SAHW_NO_ERR;
                }
                else
                {
                    iResult = HandlerInit();
                    if (iResult != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to init handler"));
                        // Skipping the flag assignment keeps IsInstalled and InvokeAction
                        // reporting the handler as not installed after a failed configuration
                        // read.
                        goto l_Done;
                    }
                    m_bIsInstall = true;
                }
                l_Done:;
            }
            catch (Exception pEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), pEx.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return iResult;
        }

        /// <summary>
        /// Always throws, so callers must not use Enable on this handler.
        /// </summary>
        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reports only the flag that Init sets and Stop clears. It performs no check of the timer
        /// itself.
        /// </summary>
        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError iResult = eSAEnumerationsError.SAHW_NO_ERR;
            if (!m_bIsInstall)
            {
                iResult = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return iResult;
        }

        /// <summary>
        /// Returns false when StartTimer reports an error. When the type is DoNothing, StartTimer
        /// succeeds without creating a timer, so Start still returns true.
        /// </summary>
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;
            try
            {
                eErr = StartTimer();
                if (eErr != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to start the timer, {0}", eErr.ToString()));
                    bResult = false;
                    goto Done;
                }
            }
            catch (Exception pEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), pEx.Message));
                eErr = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
        Done:;
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;

        }

        /// <summary>
        /// Uses Timer.Dispose(WaitHandle), which signals the event only after all queued callbacks
        /// have finished. WaitOne therefore guarantees that no tick is still using the shared
        /// counter or configuration when Stop returns.
        /// </summary>
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            AutoResetEvent pWaitHandle = null;
            try
            {
                if (m_pWorkingTimer != null)
                {
                    pWaitHandle = new AutoResetEvent(false);
                    m_pWorkingTimer.Dispose(pWaitHandle);
                    pWaitHandle.WaitOne();
                    // Clearing the reference keeps a second Stop call from disposing the same
                    // timer again.
                    m_pWorkingTimer = null;
                }
            }
            catch (Exception pEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), pEx.Message));
            }
            // Cleared even when disposal threw, so InvokeAction rejects commands after any Stop.
            m_bIsInstall = false;
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Accepts only SAHW_NO_COMMUNICATION_HANDLING, which is logged and otherwise ignored. The
        /// offline handling runs from the timer, not from this event. Any other opcode returns
        /// SAHW_ERR_UNKNOWN_HW_TYPE, and calls before Init return SAHW_WARNING_HANDLER_NOT_INSTALL.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
             Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError iResult = eSAEnumerationsError.SAHW_NO_ERR;
            if (!m_bIsInstall)
            {
                iResult = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(string.Format("The handler {0} not install", "HotKeyHandler"));
            }
            else
            {
                switch (iOpcode)
                {
                    case eSAHWEventID.SAHW_NO_COMMUNICATION_HANDLING:
                        {
                            Log4cplus.DEBUG_LogMessage(string.Format("The no communication event received"));
                            break;
                        }
                    default:
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Unknown type of command id: {0}r", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                            iResult = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                            break;
                        }
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return iResult;
        }

        /// <summary>
        /// Wraps ReadValuesFromConfiguration so that any exception becomes SAHW_ERR_INTERNAL
        /// instead of escaping into Init.
        /// </summary>
        protected eSAEnumerationsError HandlerInit()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError iResult = eSAEnumerationsError.SAHW_NO_ERR;
            Error pError = new Error();
            try
            {
                iResult = ReadValuesFromConfiguration();
                if (iResult != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to read Values From Configuration, {0}",iResult.ToString()));
                    goto Done;
                }
            }
            catch (Exception pEx)
            {
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                iResult = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
        Done:;
            Log4cplus.DEBUG_LogMessage("Leave");
            return iResult;
        }

        /// <summary>
        /// Fills the five configuration-backed fields. Invalid action types and thresholds are
        /// replaced with defaults and written back to the file at AgentConfig.GetFilePath(). Save
        /// failures are only logged, and the method returns an error only when an exception is
        /// thrown.
        /// </summary>
        protected eSAEnumerationsError ReadValuesFromConfiguration()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            eSAEnumerationsError iResult = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig pConfig = null;
            bool bResult = true;
            string strValueHolder = null;
            bool bIsNeedToFlash = false;

            try
            {
                // The configuration is a shared singleton, so the values read here and the ones
                // written by FlashChangesToConfigurationFile go through the same instance.
                pConfig = CSingleton<AgentConfig>.CreateInstance();

                //
                // Handle AutomaticUninstallType
                //
                pError = ConfigurationHelper.GetPropertiesValue(pConfig, "SelfDestructHandler", "AutomaticUninstallType", ref strValueHolder);
                // A failed read, an empty value and an undefined name all fall through to the same
                // path: the value is replaced with Uninstall and marked for saving.
                if (!pError.Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Failed to read properties {0} Set the default {1}",
                        "AutomaticUninstallType", eSelfDestructType.DoNothing.ToString()));
                    strValueHolder = eSelfDestructType.Uninstall.ToString();
                    bResult = true;
                    bIsNeedToFlash = true;
                }
                if (string.IsNullOrEmpty(strValueHolder))
                {
                    Log4cplus.WARN_LogMessage(string.Format("The properties {0} has no value set the default {1}",
                        "AutomaticUninstallType", eSelfDestructType.Uninstall.ToString()));
                    strValueHolder = eSelfDestructType.Uninstall.ToString();
                    bIsNeedToFlash = true;
                }

                // Enum.IsDefined on a string matches member names exactly and case-sensitively. A
                // value such as "uninstall" or "1" is therefore treated as unsupported and
                // replaced, even though the case-insensitive Parse below would have accepted it.
                bResult = Enum.IsDefined(typeof(eSelfDestructType), strValueHolder);
                if (!bResult)
                {
                    Log4cplus.WARN_LogMessage(string.Format("The properties {0} has unsupported value {1}  set the default {2}",
                      "AutomaticUninstallType", strValueHolder, eSelfDestructType.Uninstall.ToString()));
                    strValueHolder = eSelfDestructType.Uninstall.ToString();
                    bIsNeedToFlash = true;

                }
                // This cannot throw for a bad name, because every path above leaves strValueHolder
                // as a defined member name.
                this.m_eSelfDestructType = (eSelfDestructType)Enum.Parse(typeof(eSelfDestructType), strValueHolder, true);

                // Writes back only when a default was substituted, so a valid stored type leaves
                // the file untouched.
                if (bIsNeedToFlash)
                {
                    pError = ConfigurationHelper.SetPropertiesValues(pConfig, AgentConfig.GetFilePath(), "SelfDestructHandler", "AutomaticUninstallType", strValueHolder);
                    if (!pError.Success)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Failed to save defult value for {0}", "AutomaticUninstallType"));
                        bResult = true;
                    }
                    bIsNeedToFlash = false;
                }

                //
                // Handle AutomaticUninstallThreshold
                //

                this.m_iAutomaticUninstallThreshold = ConfigurationHelper.GetPropertiesValueAsNumber(pConfig, "SelfDestructHandler", "AutomaticUninstallThreshold", 0);
                // A stored value equal to the default is written back anyway, so 60 is rewritten
                // on every Init. A valid value such as 45 is kept and not rewritten.
                if (this.m_iAutomaticUninstallThreshold == DEFAULT_UNINSTALL_THRESHOLD_VALUE)
                {
                    bIsNeedToFlash = true;
                }
              
                // Example: a stored 10 becomes 60 and is saved, while a stored 30 passes unchanged
                // because the test is strictly less than.
                if (this.m_iAutomaticUninstallThreshold < MINIMUM_UNINSTALL_THRESHOLD_VALUE)
                {
                    Log4cplus.WARN_LogMessage(string.Format("The Uninstall threshold value is lower then minimum value {0}, set the default {1}",
                        this.m_iAutomaticUninstallThreshold, DEFAULT_UNINSTALL_THRESHOLD_VALUE));
                    this.m_iAutomaticUninstallThreshold = DEFAULT_UNINSTALL_THRESHOLD_VALUE;
                    bIsNeedToFlash = true;
                    bResult = true;
                }
               
                if (bIsNeedToFlash)
                {
                    pError = ConfigurationHelper.SetPropertiesValues(pConfig, AgentConfig.GetFilePath(), "SelfDestructHandler", "AutomaticUninstallThreshold", this.m_iAutomaticUninstallThreshold.ToString());
                    if (!pError.Success)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Failed to save default value for {0}", "AutomaticUninstallThreshold"));
                        bResult = true;
                        pError.Reset();
                    }
                    bIsNeedToFlash = false;
                }
                //
                // Handle OfflineCounter
                //
                this.m_iOfflineCounter = ConfigurationHelper.GetPropertiesValueAsNumber(pConfig, "SelfDestructHandler", "OfflineCounter", 0);


                //
                // Handle LastOfflineDate
                //
                strValueHolder = null;

                // Missing or empty dates are replaced with today's short date, so after a restart
                // today already counts as the last offline date. A failed connection later the
                // same day then does not increase the counter.
                pError = ConfigurationHelper.GetPropertiesValue(pConfig, "SelfDestructHandler", "LastOfflineDate", ref strValueHolder);
                if (!pError.Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Failed to read properties {0} Set the to current time",
                       "LastOfflineDate"));
                    strValueHolder = DateTime.Now.ToShortDateString();
                    bResult = true;
                }
                if (string.IsNullOrEmpty(strValueHolder))
                {
                    Log4cplus.WARN_LogMessage(string.Format("The properties {0} has no value - setting to current time",
                        "LastOfflineDate"));
                    strValueHolder = DateTime.Now.ToShortDateString();
                    bResult = true;
                }
                // On failure, TryParse writes DateTime.MinValue into the field. An unparseable
                // stored date therefore never equals today, and the next failed check counts as a
                // new offline day.
                bResult = DateTime.TryParse(strValueHolder, out m_LastOfflineDate);
                if (!bResult)
                {
                    Log4cplus.WARN_LogMessage(string.Format("The properties {0} has invalid value, {1}  Set the to current time",
                     "LastOfflineDate", strValueHolder));
                    strValueHolder = DateTime.Now.ToShortDateString();
                    bResult = true;
                }

                //
                // Handle LicenceCheckInterval
                //
                this.m_iTimerIntervalInHours = ConfigurationHelper.GetPropertiesValueAsNumber(pConfig, "SelfDestructHandler", "LicenceCheckInterval", TIMER_INTERVAL_IN_HOURS);


            }
            catch (Exception pEx)
            {
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                iResult = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return iResult;
        }

        /// <summary>
        /// Creates the only timer for this handler. The first tick runs after
        /// TIMER_DELAY_IN_MINUTES and later ticks run every m_iTimerIntervalInHours. With the
        /// default 8, a start at 10:00 checks at 10:05, 18:05 and 02:05.
        /// </summary>
        protected eSAEnumerationsError StartTimer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError iResult = eSAEnumerationsError.SAHW_NO_ERR;
            TimeSpan tsDelayDue = TimeSpan.MinValue;
            TimeSpan tsInterval = TimeSpan.MinValue;
            DateTime pTimeForExamination = DateTime.MinValue;
            Error pError = new Error();

            try
            {
                // The DoNothing type disables the whole mechanism: no timer means no connection
                // tests and no counter updates.
                if (m_eSelfDestructType == eSelfDestructType.DoNothing)
                {
                    Log4cplus.Persistent_LogMessage(string.Format("The self destruct define to do {0} the timer will not work at all",
                        m_eSelfDestructType.ToString()));
                    m_pWorkingTimer = null;
                    goto Done;
                }

                tsDelayDue = TimeSpan.FromMinutes(TIMER_DELAY_IN_MINUTES);
                // Per Timer's rules, an interval of 0 gives one run only, and a negative interval
                // other than -1 ms makes the constructor throw, which the catch turns into
                // SAHW_ERR_INTERNAL.
                tsInterval = TimeSpan.FromHours((double)m_iTimerIntervalInHours);

                pTimeForExamination = DateTime.Now;
                pTimeForExamination = pTimeForExamination.Add(tsDelayDue);
                Log4cplus.INFO_LogMessage(string.Format("The Next examination will be at {0}  {1}", pTimeForExamination.ToShortDateString(), pTimeForExamination.ToLongTimeString()));
                m_pWorkingTimer = new System.Threading.Timer(new TimerCallback(TimerCallBack), null, tsDelayDue, tsInterval);

            }
            catch (Exception pEx)
            {
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                iResult = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
        Done:;
            Log4cplus.DEBUG_LogMessage("Leave");
            return iResult;
        }

        /// <summary>
        /// Runs on a thread-pool thread at each tick. Every path ends at Done, and exceptions are
        /// caught, so the timer stays alive after a failed tick.
        /// </summary>
        protected void TimerCallBack(object a_pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            TimeSpan tsDelayDue = TimeSpan.MinValue;
            TimeSpan tsInterval = TimeSpan.MinValue;
            DateTime pTimeForExamination = DateTime.MinValue;
            bool bIsNeedToInvokeSelfDestruct = true;
            Error pError = new Error();

            try
            {
                AgentConfig pConfig = CSingleton<AgentConfig>.CreateInstance();

                pTimeForExamination = DateTime.Now;
                // Used only in the log text, to show when the following tick should run.
                pTimeForExamination = pTimeForExamination.AddHours(m_iTimerIntervalInHours);
                // Only the exact string "Y" counts as disabled. While disabled, no connection test
                // runs and the counter is neither raised nor reset.
                if (pConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent == "Y")
                {
                    Log4cplus.Persistent_LogMessage(string.Format("Self destruct was activated but since the FenbeRex agent currently in disable mode no action will be performed" +
                           "Current Off-line Counter {0}\nThe Next activated will be at {1} {2}",m_iOfflineCounter,pTimeForExamination.ToShortDateString(), pTimeForExamination.ToLongTimeString()));
                    goto Done;

                }


                // A false return means the check itself threw. In that case nothing is changed and
                // the next tick tries again.
                if (!DetectIfNeedToInvokeSelfDestruct(ref bIsNeedToInvokeSelfDestruct))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to detect if need to invoke self destruct"));
                    goto Done;
                }
                if (!bIsNeedToInvokeSelfDestruct)
                {
                    Log4cplus.Persistent_LogMessage(string.Format("Self destruct was activated with result: No need to Invoke self destruct operation" +
                        "\nCurrent Offline Counter {0}\nThe Next activated will be at {1} {2}",
                       m_iOfflineCounter,pTimeForExamination.ToShortDateString(), pTimeForExamination.ToLongTimeString()));
                    goto Done;
                }

                // Resets the stored counter and date before acting, while keeping the in-memory
                // counter so the action's log and event messages can still report how many offline
                // days were reached.
                if (!FlashChangesToConfigurationFile(0, string.Empty))
                {
                    Log4cplus.WARN_LogMessage("Failed to flash values to the configuration file");
                }

                Log4cplus.Persistent_LogMessage(string.Format("Attentio. Self Destruct criteria was met!!! The self destruct Type is {0} ", m_eSelfDestructType.ToString()));
                // DoNothing cannot normally get here, because StartTimer creates no timer for that
                // type. Failures of either action are logged only and leave the tick to finish
                // normally.
                switch (m_eSelfDestructType)
                {
                    case eSelfDestructType.DoNothing:
                        {
                            break;
                        }
                    case eSelfDestructType.StopService:
                        {
                            if (!InvokeStopAgentService())
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Failed to invoke stop agent service"));
                            }
                            break;
                        }
                    case eSelfDestructType.Uninstall:
                        {
                            if (!InvokeUninstallAgent())
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Failed to invoke uninstall agent"));
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

            }
            catch (Exception pEx)
            {
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        Done:;

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Decides through the ref flag whether the action is due. The flag is cleared first, so
        /// the early exits and an exception all mean no action. The return value is false only when
        /// an exception was caught.
        /// </summary>
        protected bool DetectIfNeedToInvokeSelfDestruct(ref bool a_bIsNeedToInvokeSelfDestruct)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            TimeSpan tsDelayDue = TimeSpan.MinValue;
            TimeSpan tsInterval = TimeSpan.MinValue;
            DateTime pTimeForExamination = DateTime.MinValue;
            AgentConfig pConfig = null;
            Error pError = new Error();


            try
            {
                a_bIsNeedToInvokeSelfDestruct = false;
                pConfig = CSingleton<AgentConfig>.CreateInstance();

                // Success here means the server was reached, which clears the offline history. Any
                // failure moves on to the day-counting logic below.
                pError = PerformTestConnections(pConfig);
                if (pError.Success)
                {
                    Log4cplus.INFO_LogMessage(string.Format("The FenbeRex server network parameters valid or the Rds is available"));
                    // A successful connection resets the counter to 0 and the date to empty, in
                    // memory and in the configuration, so a later offline day counts from 1.
                    m_iOfflineCounter = 0;
                    m_LastOfflineDate = DateTime.MinValue;
                    bResult = FlashChangesToConfigurationFile(0, string.Empty);
                    if (!bResult)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Failed to flash values to the configuration file"));
                        bResult = true;
                    }
                    goto Done;
                }
                bResult = true;

                //
                // Handle Launch Test
                //
                DateTime pCurrentTime = DateTime.Parse(DateTime.Now.ToShortDateString());
                // Limits counting to one step per calendar date, so several failed ticks on the
                // same day, for example three at the 8-hour default, add only 1.
                if (m_LastOfflineDate == pCurrentTime)
                {
                    Log4cplus.INFO_LogMessage(string.Format("The FenbeRex server network parameters not valid but date has not changed since last time"));
                    goto Done;
                }

                //
                // Handle self destruct test
                //
                this.m_iOfflineCounter++;
                m_LastOfflineDate = pCurrentTime;
                if (this.m_iOfflineCounter < this.m_iAutomaticUninstallThreshold)
                {
                    Log4cplus.Persistent_LogMessage(string.Format("The FenbeRex server network parameters not valid the date has changed since last time, increases the counter to {0} ", m_iOfflineCounter));

                    // The new counter and date are written before returning so that they survive a
                    // service restart. A save failure is logged but does not change the result.
                    bResult = FlashChangesToConfigurationFile(m_iOfflineCounter, m_LastOfflineDate.ToShortDateString());
                    if (!bResult)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Failed to flash values to the configuration file"));
                        bResult = true;
                    }
                    goto Done;
                }
                // When the threshold is reached, the counter and date are not saved here.
                // TimerCallBack resets them in the file before performing the action.
                a_bIsNeedToInvokeSelfDestruct = true;


            }
            catch (Exception pEx)
            {
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                bResult = false;
            }
        Done:;
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Collects the server and secondary network parameters, account and serial from the HTTP
        /// section of the configuration and hands them to the connection test helper. The helper's
        /// Error is returned unchanged, and its Success flag is what
        /// DetectIfNeedToInvokeSelfDestruct tests.
        /// </summary>
        protected Error PerformTestConnections(AgentConfig a_pAgentConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            NetworkParameters pRdsParameters = null;
            string strAccountname = null;
            string strSerial = null;
            try
            {
                NetworkParameters pFenbeRexServerParameters = a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters;
                pRdsParameters = a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;
                strAccountname = a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                strSerial = a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Serial;

                // The helper is given MAX_RETRY_TIMES attempts, so a single lost connection does
                // not by itself count as an offline day.
                pError = FenbeRexHandlers.TestConnectHelper.TestConnectToNewServer(pFenbeRexServerParameters, pRdsParameters, strAccountname, strSerial, MAX_RETRY_TIMES);
                if (!pError.Success)
                {
                    Log4cplus.INFO_LogMessage(string.Format("The FenbeRex server network parameters valid"));
                    goto Done;
                }
            }
            catch (Exception pEx)
            {
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        Done:;
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Disables the service's start type first and then stops it, so the agent does not come
        /// back at the next boot. If disabling fails, the service is left running. The return value
        /// is the Success flag of the last Error produced.
        /// </summary>
        protected bool InvokeStopAgentService()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                pError = new Error();

                pError = ExternalCallServiceControlInterface.SetServiceStartType("FenbeRexAgent", ExternalCallServiceControlInterface.eServiceStartType.SERVICE_DISABLED);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to Set to the service new  start type Description: {0}",
                        pError.FenbeRexErrorDescription));
                    goto Done;
                }


                // The service name must match the one passed to SetServiceStartType above, or a
                // different service would be stopped than the one disabled.
                pError = ServiceControlNetInterface.StopService("FenbeRexAgent", false);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to stop service"));
                    goto Done;
                }
                Log4cplus.Persistent_LogMessage(string.Format("The Self destruct was activated with result: Stop service\nThe Agent service are been disable after {0} days that been inactive ",
                    m_iOfflineCounter));
            }
            catch (Exception pEx)
            {
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        Done:;
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError.Success;
        }

        /// <summary>
        /// Writing the system event log entry is best effort. Only a failure to write the uninstall
        /// request makes this return false.
        /// </summary>
        protected bool InvokeUninstallAgent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            Error pError = new Error();

            try
            {
                Log4cplus.Persistent_LogMessage(string.Format("The Self destruct was activated with result: uninstall\nThe Agent been uninstall after {0} days that been inactive ",
               m_iOfflineCounter));
                bResult = WriteAgentUninstallErrorIntoWindowsEventLog();
                if (!bResult)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Failed to write message to windows event log"));
                    bResult = true;
                }

                bResult = LaunchAgentUninstallCommand();
                if (!bResult)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to launch agent uninstall command"));
                    goto Done;
                }
            }
            catch (Exception pEx)
            {
                bResult = false;
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        Done:;
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Builds an AgentUpdateParameters request with Uninstall set and one ForceUninstall
        /// operation. It serialises the request to XML and writes it as a file into the
        /// PackManagerUpdater folder beside the running assembly. It starts no process itself, and
        /// returns false if serialisation fails, the folder is missing, or the write throws.
        /// </summary>
        protected bool LaunchAgentUninstallCommand()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            bool bResult = true;
            string strXmlInput = null;
            string strParamDir = null;
            string strParamFile = null;
            Random pRandom = null;
            try
            {

                AgentUpdateParameters updateInput = new AgentUpdateParameters();
                updateInput.Uninstall = 1;
                // Exactly one operation entry is created, and it is filled in on the next lines
                // before serialisation.
                updateInput.RequiredAgentOperation = new AgentTypes[1];

                updateInput.RequiredAgentOperation[0] = new AgentTypes();
                updateInput.RequiredAgentOperation[0].SelectFeatureOperation = AgentTypesSelectFeatureOperation.ForceUninstall;

                pError = FenbeRexHandlers.SchemaHelper.ConvertSchemaToXmlString<AgentUpdateParameters>(updateInput, ref strXmlInput);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to convert {0} class into Xml string", typeof(AgentUpdateParameters).Name));
                    bResult = false;
                    goto Done;
                }
                // The folder is resolved from the executing assembly's location, so it depends on
                // where the agent binaries are installed, not on the current directory.
                strParamDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PackManagerUpdater");

                if (!Directory.Exists(strParamDir))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("The agent listening not found {0}", strParamDir));
                    bResult = false;
                    goto Done;
                }

                
                pRandom = new Random();
                // The prefix is from 0 to 99, giving names such as
                // "42_AgentUpdateModuleParam.xml". Two requests that draw the same number write to
                // the same file, and the later one replaces the earlier content.
                strParamFile = string.Format("{0}_{1}", pRandom.Next(100), "AgentUpdateModuleParam.xml");

                
                // File.WriteAllText creates or overwrites the file in one call, so the whole XML
                // document is written at once.
                File.WriteAllText(Path.Combine(strParamDir, strParamFile), strXmlInput);
            }
            catch (Exception pEx)
            {
                bResult = false;
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        Done:;
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Writes an Error entry to the Application log that records the offline-day count and
        /// where backup logs are kept. Any exception, including one from creating the event source
        /// without enough rights, is caught and turns into a false return.
        /// </summary>
        protected bool WriteAgentUninstallErrorIntoWindowsEventLog()
        {

            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            string strSourceName = null;
            string strLogName = null;
            string strWinEventMsg = null;

            string strAssemblyPath = null;
            string strSelfDestructAgentLogFolder = null;
            Error pError = new Error();
            try
            {
                strLogName = WINDOWS_EVENT_TYPE;
                strSourceName = WINDOWS_EVENT_SOURCE;
                strAssemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // The folder name is taken from the assembly's own directory. An assembly in a
                // directory named Agent gives ApplicationData\Agent\AgentBackupLogs.
                strSelfDestructAgentLogFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.GetFileName(strAssemblyPath)), "AgentBackupLogs");
                strWinEventMsg = string.Format("The FenbeRex Agent was automatically uninstalled from the local machine due to communication inactivity after {0} days\n" +
                "The FenbeRex Agent Log can be found  in the path: {1}", m_iOfflineCounter, strSelfDestructAgentLogFolder);


                // An event source must be registered before WriteEntry can use it. Registration
                // happens only once, on the first uninstall attempt on a machine.
                if (!EventLog.SourceExists(strSourceName))
                {
                    EventLog.CreateEventSource(strSourceName, strLogName);
                }
                EventLog.WriteEntry(strSourceName, strWinEventMsg, EventLogEntryType.Error);
            }
            catch (Exception pEx)
            {
                bResult = false;
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;

        }

        /// <summary>
        /// Writes the two persisted offline values as separate properties, so a failure on one does
        /// not stop the other. Failures are logged and reset, and only an exception makes the
        /// method return false. Passing 0 with an empty date is how callers clear the history.
        /// </summary>
        protected bool FlashChangesToConfigurationFile(int a_iOfflineCounter, string a_LastOfflineDate)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            bool bResult = true;
            try
            {
                AgentConfig pConfig = CSingleton<AgentConfig>.CreateInstance();

                //
                // Handle LastOfflineDate
                //
                pError = ConfigurationHelper.SetPropertiesValues(pConfig, AgentConfig.GetFilePath(), "SelfDestructHandler", "LastOfflineDate", a_LastOfflineDate);
                if (!pError.Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Failed to set properties values {0}", "LastOfflineDate"));
                    pError.Reset();
                }

                //
                // Handle OfflineCounter
                //
                pError = ConfigurationHelper.SetPropertiesValues(pConfig, AgentConfig.GetFilePath(), "SelfDestructHandler", "OfflineCounter", a_iOfflineCounter.ToString());
                if (!pError.Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Failed to set properties values {0}", "OfflineCounter"));
                    pError.Reset();
                }

            }
            catch (Exception pEx)
            {
                pError.SetError(pEx);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Only logs entry and exit. It releases nothing, and the timer is disposed only through
        /// Stop.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion Methods
    }
}
