/*
 * Runs a dedicated worker thread that makes this agent a patch-management relay server and
 * schedules its agent-definition update at a daily start hour. Settings messages from other
 * threads enter through Enqueue into a lock-guarded queue and wake the worker through an event.
 * The worker drains the queue and, for each setting, either disables the relay (timer disarmed,
 * cache folder deleted) or re-enables it and re-arms a System.Threading.Timer from the requested
 * start hour and frequency. The timer callback only signals an event, so updates, enable attempts
 * and message handling all run one at a time on the worker thread. Init must be called before
 * Start, and Stop ends the thread by clearing the online flag and then setting the stop event.
 */
using System;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;

using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementInstallation;
using FenbeRex.AgentObjectsManager.Handlers.PatchManagement;

using FenbeRex.BelveRex;
using FenbeRex.BelveRex.UnmanagedInterface;

using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Collections.Generic;

namespace FenbeRex.AgentObjectsManager.Handlers.ProxyPatchManagement
{
    /// <summary>
    /// Owns three auto-reset events (stop, update, message) that Run waits on together, one timer,
    /// and the installation engine taken from CSingleton; the expected call order is Init, Start,
    /// then Stop and Dispose.
    /// </summary>
    class PatchManagementProxyServerThread : IDisposable
    {
        /// <summary>
        /// Bounds of a schedule hour for pmRelayDefaultStartTime, 0 through 23 inclusive.
        /// </summary>
        public const int START_DAY_TIME_HOUR = 0;
        public const int END_DAY_TIME_HOUR = 23;

        /// <summary>
        /// A relay frequency is given in hours and must be a whole number of days; 24 is both the
        /// divisor in that check and the fallback frequency.
        /// </summary>
        public const int NUMBER_OF_HOURS_IN_DAY = 24;
        public const int DAY_DEFAULT_ONE_DAY_PERIODIC_MULTIPLICATION = NUMBER_OF_HOURS_IN_DAY;

        /// <summary>
        /// Fallback start hour, also the initial value of m_DefaultDueDateHour.
        /// </summary>
        public const int RELAY_PATCH_MANAGEMENT_DEFAULT_START_TIME = 2;

        /// <summary>
        /// Set only at the end of a successful Init, so a second Init returns at once and a failed
        /// Init can be retried.
        /// </summary>
        protected bool m_bIsInitialized;
        /// <summary>
        /// Handed to the relay server when enabling and deleted recursively when a disable setting
        /// arrives.
        /// </summary>
        protected string m_szRelayCacheFolder;
        protected int m_iRelayPort;
        protected AutoResetEvent m_StopEvent;
        protected Thread m_pWorkingThread;
        /// <summary>
        /// Loop condition of Run and of the enable retry loop; Start sets it before the thread
        /// starts, and Stop or a failed first enable clears it.
        /// </summary>
        protected bool m_IsThreadOnLine;

        protected PatchManagementInstallationEngine m_pPatchManagementInstallationEngine;

        /// <summary>
        /// Index 1 of Run's wait array; set by the timer callback, or by HandleMessage to run an
        /// update at once after the first enable.
        /// </summary>
        protected AutoResetEvent m_UpdatePatchManagementAgentEvent;
        /// <summary>
        /// Last due time and period the timer was armed with, written only by
        /// ChangePatchManagementScheduler.
        /// </summary>
        protected TimeSpan m_tsUpdatePatchManagementAgentDueDateTime;
        protected TimeSpan m_tsUpdatePatchManagementAgentPeriodicInHours;
        /// <summary>
        /// A -1 ms TimeSpan equals Timeout.InfiniteTimeSpan, so as a due time it keeps the timer
        /// from firing; used at creation and on disable.
        /// </summary>
        protected TimeSpan m_DisableDueDate = new TimeSpan(0, 0, 0, 0, -1);
        protected TimeSpan m_DisablePeriodic = new TimeSpan(0, 0, 0, 0, -1);
        protected int m_DefaultDueDateHour = RELAY_PATCH_MANAGEMENT_DEFAULT_START_TIME;
        /// <summary>
        /// One day, used only to print the "next scheduled update" time in Run's log.
        /// </summary>
        protected TimeSpan m_DefaulPeriodicUpdateTime = new TimeSpan(1, 0, 0, 0, 0);
        /// <summary>
        /// Five minutes; an immediate first update is triggered only when the scheduled one is
        /// further away than this.
        /// </summary>
        protected TimeSpan m_tsSaftyTimeIntervalForImediateUpdate = new TimeSpan( 0, 0, 5, 0, 0 );
        protected Timer m_pUpdatePatchManagementAgentPeriodicTimer;
        /// <summary>
        /// Serializes access to the settings queue between Enqueue, Dequeue and Stop.
        /// </summary>
        object m_Guard = new object();

        /// <summary>
        /// Because the signal is auto-reset, several Enqueue calls before the worker wakes leave a
        /// single pending signal, which is why HandleMessage drains the whole queue per wake.
        /// </summary>
        private Queue<pmRelaySettings> m_MsgActivationCommandQueue;
        private AutoResetEvent m_MsgEnqueueSignal;

        /// <summary>
        /// Starting value only; Init replaces it with the computed day cap.
        /// </summary>
        protected int m_CalculateMaxDaysCapacityTimer = 10;

        /// <summary>
        /// True until the first enabled setting has been applied successfully; after that, new
        /// settings only re-arm the timer and never trigger an immediate update.
        /// </summary>
        private bool m_FirstUpdateTime = true;
        public bool FirstUpdateTime {
            get { return m_FirstUpdateTime; }
            set { m_FirstUpdateTime = value; }
        }

        private Object m_lockUpdateFlag = new Object();

        public Object LockUpdateFlag
        {
            get { return m_lockUpdateFlag; }
            set { m_lockUpdateFlag = value; }
        }

        /// <summary>
        /// Creates the events, queue, engine, unstarted thread and disarmed timer; repeated calls
        /// after success return an empty error without touching state.
        /// </summary>
        public Error Init(string a_szRelayCacheFolder, int a_iRelayPort)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();

            TimeSpan tsExpectedDueDateTime = TimeSpan.MinValue;
            TimeSpan tsCurTime = TimeSpan.MinValue;
            try
            {
                if (m_bIsInitialized)
                {
                    Log4cplus.DEBUG_LogMessage("Patch management proxy server thread already initialized");
                    return lError;
                }


                // Worked number: 4294967296 / 86400000 ≈ 49.71, truncated by the cast to 49 days,
                // which becomes the largest periodic interval ChangePatchManagementScheduler
                // accepts and stays within the 2^32 millisecond range a Timer period can hold.
                m_CalculateMaxDaysCapacityTimer = (int)(Math.Pow(2, 32) / TimeSpan.FromDays(1).TotalMilliseconds);

                m_szRelayCacheFolder = a_szRelayCacheFolder;
                m_iRelayPort = a_iRelayPort;

                m_UpdatePatchManagementAgentEvent = new AutoResetEvent(false);
                m_StopEvent = new AutoResetEvent(false);
                
                m_MsgEnqueueSignal = new AutoResetEvent(false);

                m_IsThreadOnLine = false;

                m_MsgActivationCommandQueue = new Queue<pmRelaySettings>();

                // The same engine instance is obtained again in Start before being started.
                m_pPatchManagementInstallationEngine = CSingleton<PatchManagementInstallationEngine>.CreateInstance();

                // Only created here; Start launches it, so Start before Init fails on this null
                // reference and is returned as an error.
                m_pWorkingThread = new Thread(Run);

                // Created disarmed with infinite due time and period;
                // ChangePatchManagementScheduler arms it once an enabled setting arrives.
                m_pUpdatePatchManagementAgentPeriodicTimer = new Timer(UpdatePatchManagementAgentTimerCallBack, null, m_DisableDueDate , m_DisablePeriodic);

                m_bIsInitialized = true;

            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Drains every queued setting on the worker thread; the ref parameter is not read, and
        /// each item comes from Dequeue instead. A failed apply is logged and reset so later items
        /// still run, and an empty queue ends the loop with success.
        /// </summary>
        public Error HandleMessage(ref pmRelaySettings l_oPmRelaySettings, DateTime dtCurTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();
            try
            {
                bool bContinue = true;

                pmRelaySettings lCurrentpmRelaySettings = null;
                do
                {
                    // A Dequeue error ends the loop; the continue jumps to the while test, which
                    // is now false.
                    lError = Dequeue(ref lCurrentpmRelaySettings);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to dequeue task from queue");
                        bContinue = false;
                        continue;
                    }

                    // Null means the queue is empty, the normal way the loop ends.
                    if (null == lCurrentpmRelaySettings)
                    {
                        Log4cplus.INFO_LogMessage("Agent network messages queue is empty");
                        bContinue = false;
                        break;
                    }

                    // Stays zero on the disable path, where no schedule is computed.
                    TimeSpan lExpectedScheduleTime = TimeSpan.FromSeconds(0);
                    lError = ApplyNewRelayServerSetting(lCurrentpmRelaySettings, dtCurTime, ref lExpectedScheduleTime);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to apply new relay server setting");
                        // Reset so one bad setting neither stops the remaining items nor becomes
                        // the returned error.
                        lError.Reset();
                    }
                    else if( lCurrentpmRelaySettings.pmEnabled && FirstUpdateTime )
                    {
                        //apply relay trigger immediately, only for the first time enable
                        if( lExpectedScheduleTime > m_tsSaftyTimeIntervalForImediateUpdate )
                        {
                            // Example: at 14:00 with start hour 2 the due time is 12 h, above 5
                            // min, so the update runs now and the timer repeats it at 02:00; a due
                            // time within five minutes is left to the timer.
                            m_UpdatePatchManagementAgentEvent.Set();
                        }
                        // Cleared whether or not the event was set, so only the first successful
                        // enable can trigger this.
                        FirstUpdateTime = false;
                    }
                } while (bContinue);
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Gives the delay from dtCurTime to the next occurrence of the start hour, anchored on
        /// DateTime.Today; a negative result rolls forward one day. Example: now 14:30, hour 2
        /// gives 02:00 − 14:30 = −12:30, plus one day = 11:30.
        /// </summary>
        protected Error GenearteExpectedDateTime(pmRelaySettings l_oPmRelaySettings, DateTime dtCurTime, ref TimeSpan tsExpectedDueDateTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();
            try
            {
                DateTime dtTodayTime = DateTime.Today;
                int iScheduleTimeToDay = l_oPmRelaySettings.pmRelayDefaultStartTime;
                if (iScheduleTimeToDay < START_DAY_TIME_HOUR && iScheduleTimeToDay > END_DAY_TIME_HOUR)
                {
                    lError.SetError(0, string.Format("Received illegal start time {0}, change to default start hour {1} ", iScheduleTimeToDay, RELAY_PATCH_MANAGEMENT_DEFAULT_START_TIME));
                    Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                    iScheduleTimeToDay = RELAY_PATCH_MANAGEMENT_DEFAULT_START_TIME;
                }

                DateTime dtExpectedTime = dtTodayTime + TimeSpan.FromHours(iScheduleTimeToDay);
                tsExpectedDueDateTime = dtExpectedTime - dtCurTime;
                // Zero is not negative, so a start time exactly equal to now yields a zero due
                // time and the timer fires at once.
                if (tsExpectedDueDateTime < TimeSpan.FromDays(0))
                {
                    tsExpectedDueDateTime += TimeSpan.FromDays(1);
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Under m_Guard, returns the oldest setting, or null with a successful error when the
        /// queue is empty; callers treat null as "nothing left".
        /// </summary>
        public Error Dequeue(ref pmRelaySettings l_oPmRelaySettings)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();

            try
            {
                lock (m_Guard)
                {
                    if (m_MsgActivationCommandQueue.Count > 0)
                    {
                        l_oPmRelaySettings = m_MsgActivationCommandQueue.Dequeue();
                    }
                    else
                    {
                        l_oPmRelaySettings = null;
                    }
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Producer side, callable from any thread; the item is queued and the worker woken while
        /// holding m_Guard, so the worker can never wake on the signal before the item is in the
        /// queue.
        /// </summary>
        public Error Enqueue(ref pmRelaySettings l_oPmRelaySettings)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();

            try
            {
                lock (m_Guard)
                {
                    m_MsgActivationCommandQueue.Enqueue(l_oPmRelaySettings);
                    // Signal the dequeue function that a task is ready
                    m_MsgEnqueueSignal.Set();
                }

            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Disable settings cancel the timer and delete the cache folder; enable settings first
        /// bring the relay up and only then re-arm the schedule, so a failed enable leaves the
        /// previous timer setting in place.
        /// </summary>
        protected Error ApplyNewRelayServerSetting(pmRelaySettings l_oPmRelaySettings, DateTime dtCurTime, ref TimeSpan tsExpectedDueDateTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();
            try
            {
                if (!l_oPmRelaySettings.pmEnabled)
                {
                    Log4cplus.INFO_LogMessage("Received Disable Command disable proxy Patch management");
                    lError = CleanRelayPatchManagementTraces();
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to clean relay patch management traces");
                    }
                }
                else
                {
                    
                    // Blocks the worker until the relay reports enabled, interface init fails, or
                    // the thread goes offline; each enable message repeats the reset-and-enable
                    // sequence.
                    lError = EnablePatchManagementRelayServerManager();
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to Enable Patch hManagement Relay Server");
                    }
                    else
                    {
                        lError = ChangePatchManagementScheduler(l_oPmRelaySettings, dtCurTime, l_oPmRelaySettings.pmRelayDefaultStartTime, l_oPmRelaySettings.pmRelayFrequency, ref tsExpectedDueDateTime);
                        if (!lError.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to change patch management scheduler");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Computes the due time, normalizes the frequency in hours to a whole number of days
        /// within the 49-day cap, stores both values and re-arms the timer, which replaces any
        /// earlier schedule from this moment on.
        /// </summary>
        public Error ChangePatchManagementScheduler(pmRelaySettings l_oPmRelaySettings, DateTime dtCurTime, int l_iPmRelayDefaultStartTime, int l_iPmRelayFrequency, ref TimeSpan tsExpectedDueDateTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();

            try
            {
                
                lError = GenearteExpectedDateTime(l_oPmRelaySettings, dtCurTime, ref tsExpectedDueDateTime);
                if (!lError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to genearte expected date time");
                }
                else 
                {
                    // Example: 36 hours is not a multiple of 24 and becomes 24; 48 passes and
                    // gives a two-day period.
                    if (l_iPmRelayFrequency % DAY_DEFAULT_ONE_DAY_PERIODIC_MULTIPLICATION != 0)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Ferequency update time is a day, has to be multiplication of 24 hours, {0}, changing to default {1} ", l_iPmRelayFrequency, DAY_DEFAULT_ONE_DAY_PERIODIC_MULTIPLICATION));
                        l_iPmRelayFrequency = DAY_DEFAULT_ONE_DAY_PERIODIC_MULTIPLICATION;
                    }


                    TimeSpan tsReceivedPeriodicTime = TimeSpan.FromHours(l_iPmRelayFrequency);
                    // With the 49-day cap this is 1176 hours; for example 1200 hours exceeds it
                    // and falls back to 24.
                    TimeSpan tsCalculateMaxCapacityTimer = TimeSpan.FromDays(m_CalculateMaxDaysCapacityTimer);

                    if (tsCalculateMaxCapacityTimer < tsReceivedPeriodicTime)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Ferequency update time has been exceeded max time, {0}, change to default {1} days ", tsCalculateMaxCapacityTimer, tsReceivedPeriodicTime));
                        l_iPmRelayFrequency = DAY_DEFAULT_ONE_DAY_PERIODIC_MULTIPLICATION;
                        
                    }

                    TimeSpan tsDailyPeriodicTime = TimeSpan.FromHours(l_iPmRelayFrequency);

                    // Stored before the timer is re-armed, so the fields reflect the request even
                    // if Change fails.
                    m_tsUpdatePatchManagementAgentPeriodicInHours = tsDailyPeriodicTime;
                    m_tsUpdatePatchManagementAgentDueDateTime = tsExpectedDueDateTime;

                    Log4cplus.INFO_LogMessage(string.Format("Schedule update time is expected to run at {0}, with repetition time interval of {1} days", (dtCurTime + tsExpectedDueDateTime), tsDailyPeriodicTime));
                    // A failure here is returned to the caller, which logs it and carries on.
                    lError = TimerChangeSetting(m_pUpdatePatchManagementAgentPeriodicTimer, tsExpectedDueDateTime, tsDailyPeriodicTime);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Received too big update time interval {0}, to default {1} ", tsExpectedDueDateTime, tsDailyPeriodicTime));
                        

                    }
                }

            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Disarms the timer before deleting the cache folder, so no scheduled update can start
        /// after the folder is gone; the folder is deleted only if the timer change succeeded.
        /// </summary>
        protected Error CleanRelayPatchManagementTraces()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();
            string szDirPath = string.Empty;

            try
            {
                Log4cplus.INFO_LogMessage("Disabling proxy patch management update timer");
                lError = TimerChangeSetting(m_pUpdatePatchManagementAgentPeriodicTimer, m_DisableDueDate , m_DisablePeriodic);
                if( !lError.Success )
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to Change Timer Setting {0}, to default {1} ", m_DisableDueDate, m_DisableDueDate));
                }
                else
                {
                    //the cache location the relay was given in Init
                    szDirPath = m_szRelayCacheFolder;
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to get properties value {0}", "RelayCacheFolder"));
                        szDirPath = string.Empty;
                    }
                    else
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(szDirPath))
                            {
                                Log4cplus.INFO_LogMessage(string.Format("deleting folder {0}", szDirPath));
                                // Recursive delete removes the folder and everything beneath it.
                                Directory.Delete(szDirPath, true);
                            }
                            else
                            {
                                Log4cplus.INFO_LogMessage("Not find relay cache folder");
                            }
                        }
                        catch (Exception e)
                        {
                            // This inner catch keeps a delete failure in the returned error while
                            // the outer steps still log normally.
                            lError.SetError(e);
                            Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Queues the install-patch-management command on the engine first, then initializes the
        /// engine's patch management interface; the second step runs only if queuing succeeded.
        /// </summary>
        protected Error InitPatchManagementInterface()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();
            bool bCheckForLastCommandExecution = false;

            try
            {
                lError = m_pPatchManagementInstallationEngine.EnqueueCommand(PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement, true, bCheckForLastCommandExecution);
                if (!lError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to enqueue install patch management command");
                }
                else
                {
                    lError = m_pPatchManagementInstallationEngine.InitPatchManagementInterface();
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to init patch management interface");
                    }
                }

            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Body of the worker thread; enables the relay first and then loops on WaitAny until the
        /// online flag is cleared, handling stop, scheduled update and queued settings.
        /// </summary>
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();
            WaitHandle[] arrWaitHandles = null;
            int iSignalledHandleIndex = 0;
            try
            {
                // Returns only once the relay is enabled, interface init has failed, or the thread
                // is going offline.
                lError = EnablePatchManagementRelayServerManager();
                if( !lError.Success )
                {
                    Log4cplus.ERROR_LogMessage("Failed to Enable Patch Management Relay Server Manager");
                    // Clearing the flag here means the wait loop below is never entered after a
                    // failed enable.
                    m_IsThreadOnLine = false;
                }

                // WaitAny returns the lowest index when several handles are signalled, so stop
                // wins over an update, and an update over queued messages.
                WaitHandle[] oRelayPatchManagementHandlers = new WaitHandle[] { m_StopEvent, m_UpdatePatchManagementAgentEvent, m_MsgEnqueueSignal };
                arrWaitHandles = oRelayPatchManagementHandlers;
                
                DateTime dtCurTime = DateTime.MinValue;

                while (m_IsThreadOnLine)
                {
                    iSignalledHandleIndex = WaitHandle.WaitAny(arrWaitHandles, Timeout.Infinite);
                    // Sampled after each wake and passed to HandleMessage as the reference time
                    // for the next due time.
                    dtCurTime = DateTime.Now;
                    switch (iSignalledHandleIndex)
                    {
                        case 0: //m_StopEvent;

                            m_IsThreadOnLine = false;
                            Log4cplus.INFO_LogMessage("Stop Event occurred");
                            break;
                        case 1: //m_UpdatePatchManagementAgentEvent

                            Log4cplus.Persistent_LogMessage("Start Update patch management agent");
                            // Runs synchronously, so queued settings and stop requests wait until
                            // the update call returns.
                            lError = UpdatePatchManagementAgent();
                            if (!lError.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to update patch management agent");
                                lError.Reset();
                            }
                            
                            Log4cplus.Persistent_LogMessage(string.Format("Next scheduled update {0}", dtCurTime+m_DefaulPeriodicUpdateTime));
                            break;
                        case 2: //m_MsgEnqueueSignal

                            pmRelaySettings lpmRelaySettings = null;
                            // The null argument is not used; HandleMessage pulls its items from
                            // the queue itself.
                            lError = HandleMessage(ref lpmRelaySettings, dtCurTime);
                            if (!lError.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to handle message");
                                lError.Reset();
                            }

                            break;
                        default:
                            Log4cplus.DEBUG_LogMessage("Timeout  Event occurred");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Retries interface init plus relay enable until the relay reports enabled or the online
        /// flag is cleared; pacing between attempts comes from the 500 ms and 3 s waits inside
        /// EnablePatchManagementRelayServer.
        /// </summary>
        protected Error EnablePatchManagementRelayServerManager()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();
            bool isSucceeded = false;
            TimeSpan DelayOnFailure = TimeSpan.FromMilliseconds(3000);

            do
            {
                Log4cplus.Persistent_LogMessage("Enabling Patch management relay server");

                lError = InitPatchManagementInterface();
                if( !lError.Success )
                {
                    Log4cplus.ERROR_LogMessage("Failed to init patch management interface");
                    // An interface init failure leaves the loop at once and is returned without
                    // retry.
                    break;
                }

                // isSucceeded is only changed by this call; an error from it is logged and the
                // loop decides from the flag alone.
                lError = EnablePatchManagementRelayServer(ref isSucceeded);
                if( !lError.Success )
                {
                    Log4cplus.ERROR_LogMessage("Failed to enable patch management relay server");
                }

                if( isSucceeded )
                {
                    Log4cplus.Persistent_LogMessage("The patch management relay server was enable successfully");
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("Start to Wait for {0} Seconds ", DelayOnFailure.Seconds));
               }

            }
            while (m_IsThreadOnLine && !isSucceeded );

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Resets the relay to defaults, enables it with the cache folder and port, waits 500 ms,
        /// then reads its state; eEnabled sets the flag true, and any other state waits 3 s more
        /// and sets it false. A stop signal during either wait leaves the flag unchanged.
        /// </summary>
        protected Error EnablePatchManagementRelayServer(ref bool a_bSucceeded)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();

            PatchManagementInterface.eRelayServerState eRelayServerState = PatchManagementInterface.eRelayServerState.eNotInitialized;

            try
            {
                lError = m_pPatchManagementInstallationEngine.PatchManagementInterface.ResetRelayServerToDefault();
                if (!lError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to reset relay server to default");
                }
                else
                {
                    lError = m_pPatchManagementInstallationEngine.PatchManagementInterface.EnableAgentAsRelayServer(m_szRelayCacheFolder, m_iRelayPort);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to enable relay server");
                    }
                    //waiting for reply, if event signaled, break.
                    else if (m_StopEvent.WaitOne(500))
                    {
                        // m_StopEvent is auto-reset, so this wait consumes the stop signal; Run
                        // then ends through m_IsThreadOnLine, which Stop clears before setting the
                        // event.
                        Log4cplus.INFO_LogMessage("Stop Event occurred");
                    }
                    else
                    {
                        lError = m_pPatchManagementInstallationEngine.PatchManagementInterface.GetRelayServerState(ref eRelayServerState);

                        if (!lError.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to check relay server state");
                        }
                        else
                        {
                            // Enum.GetName gives the state's name for the log, or null for a value
                            // outside the enum.
                            Log4cplus.INFO_LogMessage(string.Format("Relay server state: {0}", Enum.GetName(typeof(PatchManagementInterface.eRelayServerState), eRelayServerState)));

                            if (eRelayServerState != PatchManagementInterface.eRelayServerState.eEnabled)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Failed to enable patch management relay server, agent will try to enable it again, current state : {0}", Enum.GetName(typeof(PatchManagementInterface.eRelayServerState), eRelayServerState)));

                                //Also wait in order to continue with the Next trying
                                if (m_StopEvent.WaitOne(3000))
                                {
                                    Log4cplus.INFO_LogMessage("Stop Event occurred");
                                }
                                else
                                {
                                    // Set only after the 3 s wait, so the retry loop in the caller
                                    // is spaced by at least 3.5 s in this case.
                                    a_bSucceeded = false;
                                }
                            }
                            else
                            {
                                Log4cplus.INFO_LogMessage("Patch management relay server enable");
                                a_bSucceeded = true;
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Starts the engine and the worker thread; a call while the flag is already set returns
        /// success without doing anything.
        /// </summary>
        public Error Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();

            try
            {
                if (m_IsThreadOnLine)
                {
                    Log4cplus.WARN_LogMessage("Proxy patch management thread is already running");
                    return lError;
                }

                if(m_pPatchManagementInstallationEngine != null)
                {
                    // The engine is taken from the singleton again and started before the worker
                    // uses it.
                    m_pPatchManagementInstallationEngine = CSingleton<PatchManagementInstallationEngine>.CreateInstance();

                    m_pPatchManagementInstallationEngine.Start();
                }

                // Set before the thread starts so Run's enable loop and wait loop see the thread
                // as online from their first check.
                m_IsThreadOnLine = true;

                m_pWorkingThread.Start();
                Log4cplus.INFO_LogMessage("Proxy patch management thread Start");

            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Stops the worker and releases the timer and engine; the thread gets 1.5 s to end on its
        /// own before being aborted.
        /// </summary>
        public Error Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();

            try
            {
                Log4cplus.INFO_LogMessage("Proxy patch management thread starting to Stop");

                // Cleared before the event is set, because the enable waits may consume the
                // auto-reset stop signal, leaving this flag as the only stop cue Run still sees.
                m_IsThreadOnLine = false;
                m_StopEvent.Set();
                
                lock (m_Guard)
                {
                    // Pending settings are dropped rather than applied.
                    m_MsgActivationCommandQueue.Clear();
                }


                if (m_pUpdatePatchManagementAgentPeriodicTimer != null)
                {
                    m_pUpdatePatchManagementAgentPeriodicTimer.Dispose();
                    // Set to null so Dispose skips this timer.
                    m_pUpdatePatchManagementAgentPeriodicTimer = null;

                }

                if (m_pPatchManagementInstallationEngine != null)
                {
                    m_pPatchManagementInstallationEngine.Stop();
                    m_pPatchManagementInstallationEngine.Dispose();
                }

                // Join returns false if the thread is still running after 1500 ms.
                if (!m_pWorkingThread.Join(1500))
                {
                    Log4cplus.ERROR_LogMessage("Thread was not Responds to the stop event at time, thread will be abort");

                    m_pWorkingThread.Abort();
                }


                Log4cplus.INFO_LogMessage("Proxy patch management stopped successfully");
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }


        /// <summary>
        /// Clears the init flag and disposes the engine and timer; it does not signal or join the
        /// worker thread, so Stop is what ends it.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            string szDescription = null;

            try
            {
                m_bIsInitialized = false;

                if (m_pPatchManagementInstallationEngine != null)
                {
                    m_pPatchManagementInstallationEngine.Dispose();
                }

                if (m_pUpdatePatchManagementAgentPeriodicTimer != null)
                {
                    m_pUpdatePatchManagementAgentPeriodicTimer.Dispose();
                    m_pUpdatePatchManagementAgentPeriodicTimer = null;
                }
            }
            catch (Exception e)
            {
                szDescription = string.Format("Exception Occurred,Proxy Patch Management,  System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message);

                Log4cplus.ERROR_LogMessage(szDescription);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }


        /// <summary>
        /// Calls the engine's agent-definition update and logs its duration as
        /// hours:minutes:seconds:milliseconds; for example, 62.5 s prints as 00:01:02:500.
        /// </summary>
        protected Error UpdatePatchManagementAgent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();
            DateTime dtStartTime = DateTime.MinValue;
            DateTime dtEndTime = DateTime.MinValue;
            TimeSpan tsDurationTime = TimeSpan.MinValue;

            try
            {
                Log4cplus.INFO_LogMessage("Start to update Patch management agent");
                dtStartTime = DateTime.Now;

                lError = m_pPatchManagementInstallationEngine.PatchManagementInterface.LANDETROUpdateAgentDefinition();

                dtEndTime = DateTime.Now;
                tsDurationTime = dtEndTime - dtStartTime;

                if (!lError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to update patch management agent definition, Total Work Time {0:00}:{1:00}:{2:00}:{3:000}", tsDurationTime.Hours, tsDurationTime.Minutes, tsDurationTime.Seconds, tsDurationTime.Milliseconds));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("Patch management agent update is been updated, Total Work Time {0:00}:{1:00}:{2:00}:{3:000}", tsDurationTime.Hours, tsDurationTime.Minutes, tsDurationTime.Seconds, tsDurationTime.Milliseconds));
                }

            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Runs on a thread-pool thread and only sets the update event, so the update itself runs
        /// on the worker thread; several firings before the worker wakes collapse into one pending
        /// signal.
        /// </summary>
        protected void UpdatePatchManagementAgentTimerCallBack(object a_pObj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                m_UpdatePatchManagementAgentEvent.Set();
                Log4cplus.INFO_LogMessage("Update Patch Management Agent Event Rise");
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Applies a new due time and period to a timer; a false return from Change becomes an
        /// error with code 0, and any exception Change or a null timer raises is caught and
        /// returned as an error.
        /// </summary>
        protected Error TimerChangeSetting(Timer TimerObj, TimeSpan tsDueTime, TimeSpan tsPeriod)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = new Error();

            try
            {
                if (!TimerObj.Change(tsDueTime, tsPeriod))
                {
                    lError.SetError(0, string.Format("Failed to changing the Timer object Duedate {0},period {1}", tsDueTime, tsPeriod));
                    Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
    }
}
