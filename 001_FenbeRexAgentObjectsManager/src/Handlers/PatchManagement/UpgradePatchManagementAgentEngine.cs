/*
 * Runs patch management agent upgrades on one dedicated worker thread. Callers, or a periodic
 * config check, put task types on a locked queue and signal an event. The Run loop waits on four
 * events (stop, task, unblock, watchdog) and handles each one on that thread. An agent upgrade
 * compares the version and build stored in agent config with those in an XML file downloaded from
 * the server. It then blocks other patch management commands, moves the current installer aside,
 * downloads the new one, disables patch management, writes the new values to config and restarts
 * send status, rolling back on any failure. Init must run after construction and before Start.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Globalization;

namespace FenbeRex.AgentObjectsManager
{
    namespace Handlers
    {
        namespace PatchManagement
        {
            using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementInstallation;

            #region UpgradePatchManagementAgentEngine Class
            /// <summary>
            /// Owns one worker thread, two thread-pool timers and the queue that feeds them. All
            /// upgrade work runs on the worker thread, so only one upgrade or license task executes
            /// at a time. The timers only set events and never run upgrade steps themselves.
            /// </summary>
            internal class UpgradePatchManagementAgentEngine
            {
                #region - Constants Variables -
                /// <summary>
                /// With this period and the due time below, the first watchdog tick comes 30
                /// seconds after Init, and later ticks follow every 30 seconds, whether or not the
                /// worker has been started.
                /// </summary>
                protected const int WATCH_DOG_AGENT_TIMER_CONFIG_PERIOD = 30;// Sec
                protected const int WATCH_DOG_AGENT_TIMER_CONFIG_DUE_TIME = 30;// Sec
                /// <summary>
                /// Written back into PerformLandetroUpgrade once an upgrade has been triggered, so
                /// the same setting does not trigger again on the next tick.
                /// </summary>
                protected const string PERFORM_LANDETRO_UPGRADE_DEFAULT_PROPERTY_VALUE = "0";
                /// <summary>
                /// Only an exact, case-sensitive match of this string in PerformLandetroUpgrade
                /// triggers an upgrade. Values such as "0", "true" or " 1" leave the upgrade off.
                /// </summary>
                protected const string PERFORM_LANDETRO_UPGRADE_ENABLE_PROPERTY_VALUE = "1";
                /// <summary>
                /// Passed to the Timer constructor and to Timer.Change; -1 is Timeout.Infinite, so
                /// a timer given these values never fires until it is changed again.
                /// </summary>
                protected const int DISABLE_DUE_TIME_TIMER = -1;
                protected const int DISABLE_PERIODIC_TIMER = -1;
                /// <summary>
                /// Used for two different blocks: the handler's block on all patch management
                /// commands, and this class's own block on repeat upgrade requests.
                /// </summary>
                protected const bool PATCH_MANAGEMENT_UPGRADE_BLOCKING_ACTIVE_STATE = true;
                protected const bool PATCH_MANAGEMENT_UPGRADE_BLOCKING_INACTIVE_STATE = false;
                /// <summary>
                /// Fallback, in seconds, when MinTimeBetweenUpgradeCommandsSec is absent from
                /// config. Example: 180 seconds keeps repeat upgrade requests dropped for three
                /// minutes after each attempt.
                /// </summary>
                protected const int PATCH_MANAGEMENT_MIN_TIME_BETWEEN_UPGRADE_COMMANDS_DEFAULT_VALUE_SEC = 180;
                #endregion

                #region - Enumerations -

                /// <summary>
                /// Queue item type. HandleUpgradeTask switches on it to pick either the full agent
                /// upgrade or the license-only update.
                /// </summary>
                public enum UpgradeTaskType
                {
                    eUpgradePatchManagementAgent = 0,
                    eUpgradePatchManagementLANDETROLicense
                }
                #endregion


                #region - Datamembers -
                /// <summary>
                /// Passed to the installer download helper and to SendActivityLog, which reports
                /// download failures.
                /// </summary>
                protected Handler m_Handler;
                protected FenbeRex.ZendaNex.AgentConfiguration.AgentConfig m_pAgentConfig;
                /// <summary>
                /// Used to queue an install when version data is missing from config, and to reach
                /// the COM interface that checks the installation and applies a new license.
                /// </summary>
                protected PatchManagementInstallationEngine m_pPatchManagementInstallationEngine;
                /// <summary>
                /// Full path of the moved-aside installer. It stays null until the first backup.
                /// Rollback reads it to restore the installer, and a successful upgrade deletes the
                /// file it names.
                /// </summary>
                protected string m_szBackupPatchManagementAgentMsiFile;
                /// <summary>
                /// Receives the command-block changes, the disable request and the send-status
                /// Notify calls during an upgrade or rollback.
                /// </summary>
                protected PatchManagementHandler m_pPatchManagementHandler;
                /// <summary>
                /// Snapshot of version, build and encrypted license read from agent config. The
                /// backup serializes it, and the rollback writes it back. It is replaced on every
                /// verify or license check.
                /// </summary>
                protected PatchManagementUpgradeCommands m_pCurrentLANDETROAgentInformation;
                /// <summary>
                /// Snapshot parsed from the downloaded license information XML. Its values are
                /// written to config after a successful download, and CompareLandetroVersion reads
                /// it alongside the current snapshot.
                /// </summary>
                protected PatchManagementUpgradeCommands m_pNewLANDETROAgentInformation;
                /// <summary>
                /// Created in Init and started once by Start. Its body is Run.
                /// </summary>
                protected Thread m_WorkingThread;
                /// <summary>
                /// Signalled by Stop. It is also handed to both downloads, so a stop can end a
                /// download in progress.
                /// </summary>
                protected AutoResetEvent m_StopEvent;
                /// <summary>
                /// Auto-reset signal that the queue has work. One signal can stand for several
                /// queued items.
                /// </summary>
                protected AutoResetEvent m_UpgradeTaskEvent;
                /// <summary>
                /// Set by the watchdog timer callback on a thread-pool thread. The config read
                /// itself then happens on the worker thread.
                /// </summary>
                protected AutoResetEvent m_pWatchDogAgentConfigTimerEvent;
                /// <summary>
                /// Written by Start, Stop and Run, and read by Run, HandleUpgradeTask and the
                /// server download. It decides when those loops and checks stop.
                /// </summary>
                protected bool m_IsThreadOnLine;
                /// <summary>
                /// Holds pending task types in arrival order. Access goes through
                /// m_pUpgradeSynchronizationObject.
                /// </summary>
                protected Queue<UpgradeTaskType> m_pUpgradeTaskQueue;
                /// <summary>
                /// One lock guards both the task queue and m_bPatchManagementUpgradeBlockingFlag. A
                /// check of the flag and the enqueue that follows it are therefore atomic.
                /// </summary>
                protected object m_pUpgradeSynchronizationObject;
                /// <summary>
                /// Periodic timer whose callback signals m_pWatchDogAgentConfigTimerEvent.
                /// </summary>
                protected System.Threading.Timer m_pWatchDogAgentConfigTimer;
                /// <summary>
                /// One-shot timer armed after each upgrade attempt. When it fires, it signals
                /// m_pRemovingUpgradeBlockingTimerEvent.
                /// </summary>
                protected System.Threading.Timer m_pRemovingUpgradeBlockingTimer;
                protected AutoResetEvent m_pRemovingUpgradeBlockingTimerEvent;
                /// <summary>
                /// Holds seconds briefly during Init, then milliseconds for the rest of the
                /// object's life. It is the due time and period passed when the unblock timer is
                /// armed.
                /// </summary>
                protected int m_iMinTimeBetweenUpgradeCommands;
                /// <summary>
                /// True from the moment an upgrade starts blocking until the unblock timer's event
                /// is handled. While it is true, EnqueueUpgradePatchManagementAgent drops new
                /// upgrade requests.
                /// </summary>
                protected bool m_bPatchManagementUpgradeBlockingFlag;
                #endregion


                #region - Function members -
                #region - Public Functions -
                /// <summary>
                /// Only stores the handler. The thread, events, queue, lock and timers stay null
                /// until Init, so Start or Enqueue called before Init fails on a null field.
                /// </summary>
                public UpgradePatchManagementAgentEngine(Handler a_Handler)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    string szFunctionName = string.Empty;
                    try
                    {
                        m_pAgentConfig = null;
                        m_pPatchManagementInstallationEngine = null;
                        m_pPatchManagementHandler = null;
                        m_WorkingThread = null;
                        m_StopEvent = null;
                        m_UpgradeTaskEvent = null;
                        m_pUpgradeTaskQueue = null;
                        m_pUpgradeSynchronizationObject = null;
                        // Kept for the installer download and for activity log reporting, which
                        // both need the owning handler.
                        m_Handler = a_Handler;
                    }
                    catch (Exception oException)
                    {
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}",
                                                                             Marshal.GetLastWin32Error(),
                                                                             oException.Message));
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                }

                /// <summary>
                /// Must run once before Start. If an exception occurs partway, the fields assigned
                /// so far stay set, the rest stay null, and the returned Error carries the
                /// exception.
                /// </summary>
                public FenbeRex.ZendaNex.Error.Error Init(PatchManagementHandler a_pPatchManagementHandler, FenbeRex.ZendaNex.AgentConfiguration.AgentConfig a_pAgentConfig, PatchManagementInstallationEngine a_pPatchManagementInstallationEngine)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    try
                    {
                        m_pAgentConfig = a_pAgentConfig;
                        m_pPatchManagementInstallationEngine = a_pPatchManagementInstallationEngine;
                        m_pPatchManagementHandler = a_pPatchManagementHandler;
                        // The thread is created but not started. Run builds its wait array from
                        // the events, which must therefore exist before Start is called.
                        m_WorkingThread = new Thread(new ThreadStart(Run));
                        m_StopEvent = new AutoResetEvent(false);
                        m_UpgradeTaskEvent = new AutoResetEvent(false);
                        // Created before the watchdog timer, because the timer is live as soon as
                        // it is constructed and its callback sets this event.
                        m_pWatchDogAgentConfigTimerEvent = new AutoResetEvent(false);
                        // The queue and its lock are created together, because every reader and
                        // writer of the queue takes this lock.
                        m_pUpgradeTaskQueue = new Queue<UpgradeTaskType>();
                        m_pUpgradeSynchronizationObject = new object();

                        // TimeSpan(days, hours, minutes, seconds, milliseconds): with the constant
                        // of 30, both spans equal 30 seconds.
                        TimeSpan pDueTime = new TimeSpan(0, 0, 0, WATCH_DOG_AGENT_TIMER_CONFIG_DUE_TIME, 0);
                        TimeSpan pPeriodicTime = new TimeSpan(0, 0, 0, WATCH_DOG_AGENT_TIMER_CONFIG_PERIOD, 0);
                        TimerCallback pWatchDogAgentConfigTimerCallBack = new TimerCallback(PerformLandetroUpgradeTimerCallBack);
                        // The watchdog timer is created with the 30-second due time and period
                        // constants, so it signals the watchdog event periodically and the
                        // worker re-reads the config flag on each tick.
                        m_pWatchDogAgentConfigTimer = new Timer(pWatchDogAgentConfigTimerCallBack, null, pDueTime, pPeriodicTime);

                        TimerCallback pRemovingUpgradeBlockingTimerTimerCallBack = new TimerCallback(RemovingUpgradeBlockingTimerCallBack);
                        // This timer also starts disabled and is armed only in the finally block
                        // of UpgradePatchManagementAgent; its callback disables it again after the
                        // first tick, so it acts as a one-shot delay.
                        m_pRemovingUpgradeBlockingTimer = new Timer(pRemovingUpgradeBlockingTimerTimerCallBack, null, DISABLE_DUE_TIME_TIMER, DISABLE_PERIODIC_TIMER);
                        // Safe to create after its timer, because that timer is constructed
                        // disabled and is armed only after an upgrade attempt.
                        m_pRemovingUpgradeBlockingTimerEvent = new AutoResetEvent(false);

                        //Get Min time blocking between update milliseconds
                        FenbeRex.ZendaNex.AgentConfiguration.AgentConfig pAgentConfig = FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();
                        // The value from config is in seconds and falls back to 180 when the
                        // property is absent; it is converted to milliseconds below because
                        // Timer.Change takes milliseconds.
                        m_iMinTimeBetweenUpgradeCommands = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.GetPropertiesValueAsNumber( pAgentConfig, "PatchManagementHandler", "MinTimeBetweenUpgradeCommandsSec", PATCH_MANAGEMENT_MIN_TIME_BETWEEN_UPGRADE_COMMANDS_DEFAULT_VALUE_SEC);  
                        TimeSpan lMinTimeToWait = TimeSpan.FromSeconds(m_iMinTimeBetweenUpgradeCommands);
                        // Example: 180 seconds becomes 180000 ms. A config value above about
                        // 2147483 seconds would exceed int range in milliseconds, so the cast is
                        // only meaningful for values that fit.
                        m_iMinTimeBetweenUpgradeCommands = (int)lMinTimeToWait.TotalMilliseconds; 
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// Returns success both when the task is queued and when it is dropped because an
                /// upgrade block is active. The caller cannot tell the two cases apart from the
                /// result.
                /// </summary>
                public FenbeRex.ZendaNex.Error.Error EnqueueUpgradePatchManagementAgent()
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();

                    try
                    {
                        // The blocking flag check and the enqueue happen under the same lock as
                        // SetPatchManagementAgentUpgradeBlockingFlagState and DequeueUpgrateTask,
                        // so a command cannot slip into the queue between the flag being read and
                        // being set.
                        lock (m_pUpgradeSynchronizationObject)
                        {
                            // While an upgrade is running, and for the minimum interval after it,
                            // repeat upgrade requests are dropped rather than queued; they are not
                            // retried later.
                            if (true == m_bPatchManagementUpgradeBlockingFlag)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.Persistent_LogMessage(String.Format("The Agent is already performs patch management upgrade, cancel this upgrade command"));
                            }
                            else
                            {
                                // Always queues a full agent upgrade. The license-only type is
                                // handled by the worker if it appears in the queue.
                                UpgradeTaskType eUpgradeTaskType = UpgradeTaskType.eUpgradePatchManagementAgent;
                                m_pUpgradeTaskQueue.Enqueue(eUpgradeTaskType);
                                // The event is an AutoResetEvent, so several enqueues before the
                                // worker wakes collapse into one signal; HandleUpgradeTask
                                // therefore drains the whole queue on each wake-up.
                                m_UpgradeTaskEvent.Set();
                            }
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// Must follow Init, because m_WorkingThread is created there.
                /// </summary>
                public void Start()
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");

                    // m_IsThreadOnLine guards against a second Thread.Start, which would throw on
                    // an already started thread. A thread that has been stopped cannot be
                    // restarted by clearing the flag, because the same Thread object is reused.
                    if (m_IsThreadOnLine)
                    {
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Thread already initialized");
                    }
                    else
                    {
                        // The flag is set before the thread starts, so Run's do-while condition is
                        // already true when its first iteration ends.
                        m_IsThreadOnLine = true;
                        m_WorkingThread.Start();
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                }

                /// <summary>
                /// Returns an Error whose failure means the stop itself threw. A worker that
                /// ignores the stop and is aborted is logged but still reported as success.
                /// </summary>
                public FenbeRex.ZendaNex.Error.Error Stop()
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();

                    try
                    {
                        // Clearing the flag first lets loops that test m_IsThreadOnLine, such as
                        // the task drain and the post-download check, exit even if they do not
                        // observe the stop event.
                        m_IsThreadOnLine = false;
                        // Wakes Run if it is blocked in WaitAny, and ends any download that is
                        // waiting on the same event.
                        m_StopEvent.Set();
                        //Wait for the thread to exit
                        if (!m_WorkingThread.Join(1000))
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Thread not responds to the exit command, abort thread");
                            m_WorkingThread.Abort();
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                #endregion

                #region - Protected Functions -

                /// <summary>
                /// Thread body. Each wake-up handles exactly one signalled event, and the loop
                /// repeats until m_IsThreadOnLine is false.
                /// </summary>
                protected void Run()
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");

                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    // The array order defines the WaitAny indices used in the switch below: 0
                    // stop, 1 upgrade task, 2 blocking removal, 3 watchdog. WaitAny returns the
                    // lowest signalled index, so stop takes priority when several events are set
                    // together.
                    WaitHandle[] Events = new WaitHandle[] {m_StopEvent, m_UpgradeTaskEvent,m_pRemovingUpgradeBlockingTimerEvent,m_pWatchDogAgentConfigTimerEvent};
                    // WaitAny returns the array index of the event that woke the thread. That
                    // index is matched in the switch below.
                    int iResult = 0;
                    // Reused across watchdog ticks. ReadUpgradeLandetroValueFromAGentConfigFile
                    // clears it at the start of each read, so no value carries over between ticks.
                    bool bIsNeedToRunUpgrade = false;
                    try
                    {
                        do
                        {
                            // With an infinite timeout WaitAny only returns a signalled index, so
                            // the default branch is not reached in normal operation.
                            iResult =  WaitHandle.WaitAny(Events, System.Threading.Timeout.Infinite);
                            switch (iResult)
                            {
                                case 0://Stop event
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Stop event Occurred");
                                    // Clearing the flag here, as well as in Stop, ends the
                                    // do-while after this iteration even if the event was set from
                                    // elsewhere.
                                    m_IsThreadOnLine = false;
                                    break;
                                case 1:
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Upgrade task event occurred");
                                    // Runs synchronously. While an upgrade is in progress, later
                                    // task, unblock and watchdog signals wait, and each auto-reset
                                    // event keeps at most one pending signal.
                                    oError = HandleUpgradeTask();
                                    if (false == oError.Success)
                                    {
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to handle upgrade task");
                                    }
                                    break;
                                case 2:
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Removed upgrade blocking event occurred");
                                    // This lifts only the upgrade-repeat block; the block on all
                                    // other patch management commands is already lifted in the
                                    // finally block of UpgradePatchManagementAgent.
                                    oError = SetPatchManagementAgentUpgradeBlockingFlagState(PATCH_MANAGEMENT_UPGRADE_BLOCKING_INACTIVE_STATE);
                                    if (false == oError.Success)
                                    {
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to set patch management agent upgrade blocking flag state to inactive");
                                    }
                                    break;
                                case 3://Watch dog timer event occurred
                                    // The watchdog path turns the PerformLandetroUpgrade config flag
                                    // into an upgrade command; the flag is reset to "0" while
                                    // reading, so each setting of the flag yields at most one
                                    // command.
                                    oError = ReadUpgradeLandetroValueFromAGentConfigFile(ref bIsNeedToRunUpgrade);
                                    if (false == oError.Success)
                                    {
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to read upgrade landetro value from agent config file");
                                    }
                                    else if (false != bIsNeedToRunUpgrade)
                                    {
                                        // Goes through the same blocking check as any other
                                        // caller, so a watchdog-triggered request made during the
                                        // block period is dropped. The enqueue sets the task
                                        // event, which this loop picks up on its next WaitAny.
                                        oError = EnqueueUpgradePatchManagementAgent();
                                        if (false == oError.Success)
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to Enqueue Upgrade Patch Management Agent command");
                                        }
                                    }
                                    break;
                                default: //Timeout
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.WARN_LogMessage("Timeout event occurred");
                                    break;
                            }
                        }
                        while (true == m_IsThreadOnLine);
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                }

                /// <summary>
                /// Drains the queue one item at a time, under short lock holds, so callers can keep
                /// enqueuing while a task runs. It returns the Error of the last step it ran.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error HandleUpgradeTask()
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    // Overwritten by every DequeueUpgrateTask call. It is true only when that call
                    // actually removed an item.
                    bool bHasUpgradeTask = true;
                    UpgradeTaskType eUpgradeTaskType= UpgradeTaskType.eUpgradePatchManagementAgent;
                    try
                    {
                        // The loop drains every queued task on one wake-up and stops early when
                        // Stop clears m_IsThreadOnLine; remaining tasks stay in the queue.
                        do
                        {
                            // A failed dequeue leaves bHasUpgradeTask false, because
                            // DequeueUpgrateTask clears it before doing anything, so the loop
                            // cannot spin on a dequeue error.
                            oError = DequeueUpgrateTask(ref eUpgradeTaskType, ref bHasUpgradeTask);
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to dequeue update task");
                            }
                            else if(false == bHasUpgradeTask)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("No more update task for process");
                            }
                            else
                            {
                                // Each task is handled fully before the next dequeue, so two
                                // upgrades never overlap.
                                switch (eUpgradeTaskType)
                                {
                                    case UpgradePatchManagementAgentEngine.UpgradeTaskType.eUpgradePatchManagementAgent:
                                        oError = UpgradePatchManagementAgent();
                                        if (false == oError.Success)
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to upgrade patch management agent");
                                        }
                                        break;
                                    case UpgradePatchManagementAgentEngine.UpgradeTaskType.eUpgradePatchManagementLANDETROLicense:
                                        oError = UpgradePatchManagementLANDETROLicense();
                                        if (false == oError.Success)
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to upgrade patch management landetro license");
                                        }
                                        break;
                                    // Reached only for a value outside the two declared members.
                                    // Such a value is logged and skipped.
                                    default:
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.WARN_LogMessage(String.Format("Unknown type of command accepted {0}", eUpgradeTaskType.ToString()));
                                        break;
                                }
                            }
                        } while((true == bHasUpgradeTask) && (true == m_IsThreadOnLine));

                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                      
                }

                /// <summary>
                /// Fills a_eUpgradeTaskType only when an item is removed. On an empty queue the
                /// caller's previous value is left as it was, and a_bHasTask is false.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error DequeueUpgrateTask(ref UpgradeTaskType a_eUpgradeTaskType, ref bool a_bHasTask)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    // The out flag is cleared first so callers see "no task" if an exception
                    // occurs before the queue is read.
                    a_bHasTask = false;
                    try
                    {
                        lock (m_pUpgradeSynchronizationObject)
                        {
                            // Count and Dequeue are read under the same lock as Enqueue, so no
                            // item can be lost or removed twice.
                            if (0 == m_pUpgradeTaskQueue.Count)
                            {
                                a_bHasTask = false;
                            }
                            else
                            {
                                // FIFO order: tasks run in the order they were enqueued.
                                a_eUpgradeTaskType = m_pUpgradeTaskQueue.Dequeue();
                                a_bHasTask = true;
                            }
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// Full upgrade sequence. Each step runs only if the previous one succeeded. The
                /// finally block always attempts rollback after a failure, then unblocks commands
                /// and arms the repeat-block timer, even when no upgrade turned out to be needed.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error UpgradePatchManagementAgent()
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    bool bIsBackUpOldMSI = false;
                    bool bIsNeedToUpgrade = false;
                    // Both values are passed to ReceiveDisablePatchManagement, requesting a reboot
                    // and quiet mode for the disable.
                    bool bIsRebootNeeded = true;
                    bool bQuiet = true;
                    // The value sent through Notify to restart send status, on the success path
                    // here and in rollback alike.
                    FenbeRex.BelveRex.ePeriodicSendStatusNames ePeriodicSendStatus = FenbeRex.BelveRex.ePeriodicSendStatusNames.SEND_STATUS_REQUEST_PATCH_MANAGEMENT_SCHEDULING;
                    Object pObject  = null;

                    try
                    {
                        // This step also fills m_pCurrentLANDETROAgentInformation and
                        // m_pNewLANDETROAgentInformation, which the backup, the config update and the
                        // rollback below all depend on.
                        oError = VerifyCurrentAgentWithNewVersion(ref bIsNeedToUpgrade);
                        if (false == oError.Success)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to verify current agent with new version");
                        }
                        else if (false == bIsNeedToUpgrade)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("LANDETRO agent not need to be upgrade");
                        }
                        else
                        {
                            // Reached only after both snapshot fields have been filled, so the
                            // version and build values in this message are the ones the upgrade
                            // will act on.
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage
                                (string.Format("Info: Start to upgrade patch management agent form\nVersion {0} to {1}\nBuild   {2} to  {3}",
                                                m_pCurrentLANDETROAgentInformation.patchManagementAgentVersion,
                                                m_pNewLANDETROAgentInformation.patchManagementAgentVersion,
                                                m_pCurrentLANDETROAgentInformation.patchManagementAgentBuild,
                                                m_pNewLANDETROAgentInformation.patchManagementAgentBuild));

                            // Order matters: other patch management commands are blocked before
                            // any file is moved, so nothing uses the installer while it is being
                            // replaced. Both blocks are released in the finally block whatever the
                            // outcome.
                            oError = m_pPatchManagementHandler.SetPatchManagementCommandsBlockingFlagState(PATCH_MANAGEMENT_UPGRADE_BLOCKING_ACTIVE_STATE);
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to to set all patch management commands blocking flag to active state");
                            }
                            else
                            {
                                // From here on, new upgrade requests are dropped. The flag is
                                // cleared only when the unblock timer fires, not in the finally
                                // block.
                                oError = SetPatchManagementAgentUpgradeBlockingFlagState(PATCH_MANAGEMENT_UPGRADE_BLOCKING_ACTIVE_STATE);
                                if (false == oError.Success)
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to set patch management agent upgrade blocking flag to active state");
                                }
                                else
                                {
                                    // The backup must come before the download, since the download
                                    // writes the new installer over the same path; if the backup
                                    // fails nothing has been moved and the rollback finds no
                                    // backup file.
                                    oError = BackupCurrentPatchManagementAgentMsiFile(ref bIsBackUpOldMSI);
                                    if (false == oError.Success)
                                    {
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to backup current patch management agent msi file");
                                    }
                                    else
                                    {
                                        Helpers.PatchManagementHelper helper = new Helpers.PatchManagementHelper();
                                        // Helper uses m_StopEvent, so Stop can cut the download
                                        // short. The result is then a failure, and the finally
                                        // block rolls back.
                                        oError = DownloadPatchManagementAgentMsiFile(m_StopEvent);
                                        if (false == oError.Success)
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to download patch management agent msi file");
                                        }
                                        else
                                        {
                                            // Patch management is disabled with reboot and quiet
                                            // requested before the new license data is written, so
                                            // it restarts under the new settings when send status
                                            // resumes below.
                                            oError = m_pPatchManagementHandler.ReceiveDisablePatchManagement(bIsRebootNeeded,bQuiet);
                                            if (false == oError.Success)
                                            {
                                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to disable patch management capabilities");
                                            }
                                            else
                                            {
                                                // Writes the new version, build and license. If this
                                                // write fails after patch management was disabled,
                                                // the finally block restores the old installer and
                                                // the old values.
                                                oError = SetLANDETROAgentLicenseInformationInConfigFile(m_pNewLANDETROAgentInformation);
                                                if (false == oError.Success)
                                                {
                                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to set landetro agent information in config file");
                                                }
                                                else
                                                {
                                                    // The send-status start value is boxed into an
                                                    // object because Notify takes it by ref as object.
                                                    pObject = ePeriodicSendStatus;
                                                    // Notify takes the boxed status by ref as object.
                                                    // Passing the scheduling status value here restarts
                                                    // periodic status sending.
                                                    m_pPatchManagementHandler.Notify(FenbeRex.BelveRex.eSAHWEventID.SAHW_ENABLE_STATUS_CODE, ref pObject);
                                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Successfully restarting patch management send status");

                                                    // The backup is deleted only on full success; on any
                                                    // failure it remains for
                                                    // RollbackToLastPatchManagementAgent to restore.
                                                    File.Delete(m_szBackupPatchManagementAgentMsiFile);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }
                    finally
                    {
                        // Cleanup has its own try, so an exception in rollback or unblocking is
                        // logged and stored in oError instead of escaping from the finally block.
                        try
                        {
                            //Failed - if agent not responds after msi copy therefore the data that we put on the local system will be overwritten by new msi
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.Persistent_LogMessage(String.Format("Upgrading the Patch Management agent failed try to rollback to the previous agent"));
                                // The rollback result replaces the upgrade error. The original
                                // failure survives only in the log written at the step that
                                // failed.
                                oError = RollbackToLastPatchManagementAgent();
                                if (false == oError.Success)
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to role back to  patch management agent");
                                }
                            }


                            // This overwrites oError, so the value returned reflects the unblock
                            // and timer steps, not the upgrade itself; a failed upgrade whose
                            // cleanup succeeds returns success.
                            oError = m_pPatchManagementHandler.SetPatchManagementCommandsBlockingFlagState(PATCH_MANAGEMENT_UPGRADE_BLOCKING_INACTIVE_STATE);
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to set patch management upgrade in progress value to completed");
                            }

                            //Removing the upgrade command blocking after pre define time - Just like the normal time for enqueue the command
                            if (!m_pRemovingUpgradeBlockingTimer.Change(m_iMinTimeBetweenUpgradeCommands, m_iMinTimeBetweenUpgradeCommands))
                            {
                                // Timer.Change returning false is recorded as an error with code
                                // 0; in that case the repeat-upgrade block would stay active until
                                // the next successful arm.
                                oError.SetError(0, "Failed to Activate the timer that remove the only the patch management upgrade blocking");
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                            }
                        }
                        catch (Exception oException)
                        {
                            oError.SetError(oException);
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                        }

                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                
                }

                /// <summary>
                /// Applies a new license only when the server's version and build both match the
                /// installed ones, so a license is never attached to a different component build;
                /// with IgnoreBuildValueInUpgrade set to "1" the match is reported as not the same
                /// and the license is skipped.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error UpgradePatchManagementLANDETROLicense()
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    bool bIsTheSameVersion = false;
                    bool bIsPatchManagementInstalled = false;
                    
                    try
                    {
                        // Overwrites the same current-information field that the full upgrade
                        // uses, from config.
                        oError = GetCurrentLANDETROAgentVersionAndBuild(ref m_pCurrentLANDETROAgentInformation);
                        if (false == oError.Success)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to get current landetro agent version and build");
                        }
                        else
                        {
                            // Downloads and parses a fresh license information file even though no
                            // installer is replaced. Both snapshot fields must be present before
                            // CompareLandetroVersion runs.
                            oError = GetPatchManagementAgentNewVersionFromFenbeRexServer(ref m_pNewLANDETROAgentInformation);
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to get patch management agent new version from fenberex server");
                            }
                            else
                            {
                                // Versions that differ mean the license belongs to another build.
                                // The method then returns success without writing anything.
                                oError = CompareLandetroVersion(ref bIsTheSameVersion);
                                if (false == oError.Success)
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to compare landetro version");
                                }
                                else if (false == bIsTheSameVersion)
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("The landetro version are not the same aboard upgrade  landetro license");
                                }
                                else
                                {
                                    // Config is written before the COM check below, so a failed
                                    // COM update leaves the new license in config anyway.
                                    oError = SetLANDETROAgentLicenseInformationInConfigFile(m_pNewLANDETROAgentInformation);
                                    if (false == oError.Success)
                                    {
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to set landetro agent information in config file");
                                    }
                                    else
                                    {
                                        // The license is always written to config first; pushing
                                        // it into the COM object is done only when the component
                                        // is installed, otherwise the config value is picked up at
                                        // a later install.
                                        oError = m_pPatchManagementInstallationEngine.PatchManagementInterface.ValidatePatchManagementInstallation(ref bIsPatchManagementInstalled);
                                        if (false == oError.Success)
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to validate patch management installation");
                                        }
                                        else if (false == bIsPatchManagementInstalled)
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("The patch management is not installed no need to  apply new license in the com object");
                                        }
                                        else
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("The patch management is installed, apply new license in the com object");
                                            oError = m_pPatchManagementInstallationEngine.PatchManagementInterface.SetNewPatchManagementLicense();
                                            if (false == oError.Success)
                                            {
                                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to set new patch management license");
                                            }
                                            else
                                            {
                                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("The new patch management license successfully installed");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }


                /// <summary>
                /// Sets a_bIsNeedToUpgrade to true in only two cases: when VersionsHelper says so,
                /// or when version strings are identical and the new build date is strictly later.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error VerifyCurrentAgentWithNewVersion(ref bool a_bIsNeedToUpgrade)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    // The out flag starts false so every early exit and every error path means "do
                    // not upgrade".
                    a_bIsNeedToUpgrade = false;
                    // MinValue is only an initial value. TryParseExact overwrites both variables
                    // before they are compared.
                    DateTime pCurrentBuildSchemeDateTime = DateTime.MinValue;
                    DateTime pNewBuildSchemeDateTime = DateTime.MinValue;
                    string szIgnoreBuildValueInUpgrade =null;
                    
                    try
                    {
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Start to Verify need to upgrade the LANDETRO agent");
                        // Also fills m_pCurrentLANDETROAgentInformation, which
                        // BackupCurrentPatchManagementAgentMsiFile later serializes and rollback
                        // writes back.
                        oError = GetCurrentLANDETROAgentVersionAndBuild(ref m_pCurrentLANDETROAgentInformation);
                        if (false == oError.Success)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to get current landetro agent version and build");
                        }
                        else
                        {
                            // Failure here may already have produced an activity log entry inside
                            // the download method, so only a local log line is added.
                            oError = GetPatchManagementAgentNewVersionFromFenbeRexServer(ref m_pNewLANDETROAgentInformation);
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to get New landetro agent version and build");
                            }
                            else
                            {
                                // The first two version components decide the upgrade; only when
                                // they do not require one are the full version strings and then
                                // the build dates compared.
                                oError = FenbeRexHandlers.VersionsHelper.IfNeedToUpgrade(m_pCurrentLANDETROAgentInformation.patchManagementAgentVersion, m_pNewLANDETROAgentInformation.patchManagementAgentVersion, 2, ref a_bIsNeedToUpgrade);
                                if (false == oError.Success)
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to check LANDETRO agent need to upgrade");
                                }
                                else if (true == a_bIsNeedToUpgrade)
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(" LANDETRO agent need upgrade");
                                }
                                else
                                {
                                    //Get ignore build from the agent config file
                                    oError = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.GetPropertiesValue(FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance(), "PatchManagementHandler", "IgnoreBuildValueInUpgrade", ref szIgnoreBuildValueInUpgrade);
                                    if (false == oError.Success)
                                    {
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.WARN_LogMessage(String.Format("Failed to read properties value {0}", "IgnoreBuildValueInUpgrade"));
                                        // A missing or unreadable property is treated as not
                                        // ignoring builds. Reset clears the error, so the check
                                        // continues with the version comparison and the method can
                                        // still return success.
                                        szIgnoreBuildValueInUpgrade = String.Empty;
                                        oError.Reset();
                                    }
                                    else if (szIgnoreBuildValueInUpgrade == "1")
                                    {
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("Agent ignore landetro build value, agent not need upgrade from {0} to {1}",
                                                                            m_pCurrentLANDETROAgentInformation.patchManagementAgentVersion,
                                                                            m_pNewLANDETROAgentInformation.patchManagementAgentVersion));
                                    }
                                    else if (m_pCurrentLANDETROAgentInformation.patchManagementAgentVersion != m_pNewLANDETROAgentInformation.patchManagementAgentVersion)
                                    {
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("LANDETRO agent not need upgrade from {0} to {1}", 
                                                                            m_pCurrentLANDETROAgentInformation.patchManagementAgentVersion,
                                                                            m_pNewLANDETROAgentInformation.patchManagementAgentVersion));
                                    }
                                    else
                                    {
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("The version are identity try to compare the build version");

                                        // Builds are dates in yyyyMMdd form; example: current
                                        // "20200115" and new "20200301" upgrade, an equal or
                                        // earlier new date does not. A build that does not parse
                                        // leaves the flag false, so malformed builds never cause
                                        // an upgrade.
                                        if (DateTime.TryParseExact(m_pCurrentLANDETROAgentInformation.patchManagementAgentBuild,
                                                "yyyyMMdd",
                                                 CultureInfo.InvariantCulture,
                                                 DateTimeStyles.None, 
                                                 out pCurrentBuildSchemeDateTime) == false)
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("LANDETRO current build format are invalid");
                                        }
                                        else if (DateTime.TryParseExact(m_pNewLANDETROAgentInformation.patchManagementAgentBuild,
                                                "yyyyMMdd",
                                                CultureInfo.InvariantCulture,
                                                DateTimeStyles.None, 
                                                out pNewBuildSchemeDateTime) == false)
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("LANDETRO new build format are invalid");
                                        }
                                        else if (pNewBuildSchemeDateTime <= pCurrentBuildSchemeDateTime)
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("LANDETRO agent not need upgrade");
                                            a_bIsNeedToUpgrade = false;
                                        }
                                        else
                                        {
                                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("LANDETRO agent  need to upgrade from {0} to {1}",
                                                                                m_pCurrentLANDETROAgentInformation.patchManagementAgentBuild,
                                                                                m_pNewLANDETROAgentInformation.patchManagementAgentBuild));
                                            a_bIsNeedToUpgrade = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// Reads version and build from config and, when either is missing, first queues an
                /// install of the component. It returns success even when the values are still
                /// empty after that.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error GetCurrentLANDETROAgentVersionAndBuild(ref PatchManagementUpgradeCommands a_pCurrentLANDETROAgentInformation)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    // Passed as the last EnqueueCommand argument, so the queued install does not
                    // overwrite software already present.
                    bool bOverwriteInstalledSoftware = false;
                    try
                    {
                        oError = GetPatchManagementAgentVersionAndBuild(ref a_pCurrentLANDETROAgentInformation);
                        if (false == oError.Success)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to get patch management agent version and build");
                        }
                        else
                        {
                            // A missing version or build is taken to mean the component is not
                            // installed; an install command is queued with overwrite off and the
                            // values are then re-read.
                            if ((true == string.IsNullOrEmpty(a_pCurrentLANDETROAgentInformation.patchManagementAgentVersion)) ||
                                (true == string.IsNullOrEmpty(a_pCurrentLANDETROAgentInformation.patchManagementAgentBuild)))
                            {

                                // Queues an install without waiting for it. The re-read below runs
                                // immediately, before that install has necessarily done anything.
                                oError = m_pPatchManagementInstallationEngine.EnqueueCommand(PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement, true, bOverwriteInstalledSoftware);
                                if (false == oError.Success)
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to install  patch management");
                                }
                                else
                                {
                                    // EnqueueCommand only queues the install, so this re-read may
                                    // still find empty values; that is logged below as a warning
                                    // but still returned as success.
                                    oError = GetPatchManagementAgentVersionAndBuild(ref a_pCurrentLANDETROAgentInformation);
                                    if (false == oError.Success)
                                    {
                                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to get patch management agent version or build");
                                    }
                                }
                            }

                            // The check for empty values after a successful read only logs.
                            // Callers receive empty strings, and version comparison then works
                            // with them.
                            if (true == oError.Success)
                            {
                                if ((true == string.IsNullOrEmpty(a_pCurrentLANDETROAgentInformation.patchManagementAgentVersion)) ||
                                    (true == string.IsNullOrEmpty(a_pCurrentLANDETROAgentInformation.patchManagementAgentBuild)))
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.WARN_LogMessage("Failed to get current agent version or build");
                                }
                                else
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("Current agent version and build {0}, {1}",a_pCurrentLANDETROAgentInformation.patchManagementAgentVersion,a_pCurrentLANDETROAgentInformation.patchManagementAgentBuild));
                                }
                            }
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;


                }

                /// <summary>
                /// All three properties must read successfully before the result object is
                /// replaced; on any failure the caller's object is left unchanged.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error GetPatchManagementAgentVersionAndBuild(ref PatchManagementUpgradeCommands a_pCurrentLANDETROAgentInformation)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();

                    FenbeRex.ZendaNex.AgentConfiguration.AgentConfig pAgentConfig = null;
                    string szLandetroVersion=null;
                    string szLandetroBuild=null;
                    string szLandetroLicense = null;
                    try
                    {

                        // All three properties come from the same singleton instance, so they
                        // reflect one in-memory view of config.
                        pAgentConfig = FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();
                        oError = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.GetPropertiesValue(pAgentConfig, "PatchManagementHandler", "LANDETROVersion", ref szLandetroVersion);
                        if (false == oError.Success)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Failed to get properties value {0}","LANDETROVersion"));
                        }
                        else
                        {
                            oError = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.GetPropertiesValue(pAgentConfig, "PatchManagementHandler", "LANDETROBuild", ref szLandetroBuild);
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Failed to get properties value {0}", "LANDETROBuild"));
                            }
                            else
                            {
                                // The license is read along with version and build, so that
                                // rollback can restore all three together.
                                oError = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.GetPropertiesValue(pAgentConfig, "PatchManagementHandler", "EncryptedLicense", ref szLandetroLicense);
                                if (false == oError.Success)
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Failed to get properties value {0}", "EncryptedLicense"));
                                }
                                else
                                {
                                    // A new object is assigned to the ref parameter, replacing the
                                    // caller's reference instead of changing an object that might
                                    // be shared.
                                    a_pCurrentLANDETROAgentInformation = new PatchManagementUpgradeCommands();
                                    a_pCurrentLANDETROAgentInformation.patchManagementAgentVersion = szLandetroVersion;
                                    a_pCurrentLANDETROAgentInformation.patchManagementAgentBuild = szLandetroBuild;
                                    a_pCurrentLANDETROAgentInformation.patchManagementAgentLicenseEncrypted = szLandetroLicense;
                                }
                            }
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// Downloads the license information XML from the server into the
                /// PatchManagementUtility folder, reads it, deletes it and parses it into
                /// a_pNewLANDETROAgentInformation. Failures are reported through the returned
                /// Error, and some are also reported as an activity log entry.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error GetPatchManagementAgentNewVersionFromFenbeRexServer(ref PatchManagementUpgradeCommands a_pNewLANDETROAgentInformation) 
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    string szAgentLicenseInformationFileFullPath = null;
                    string szAgentLicenseInformationFileName = null;
                    FenbeRex.ZendaNex.AgentConfiguration.AgentConfig pAgentConfig = null;
                    string szAgentLicenseInformationFileStringContent = null;
                    FenbeRex.ZendaNex.TransactionFileHelper.TransactionFileCommand transactionFileCommand;
                    bool bUseFlippingMechanism = true;
                    string szErrorMessage = null;
                    try
                    {
                        //Delete the file if exist
                        szAgentLicenseInformationFileFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"PatchManagementUtility\AgentLicenseInformation.xml");
                        szAgentLicenseInformationFileName = Path.GetFileName(szAgentLicenseInformationFileFullPath);
                        // A stale copy is removed first so the File.Exists check after the
                        // download proves this run produced the file.
                        if (true == File.Exists(szAgentLicenseInformationFileFullPath))
                        {
                            File.Delete(szAgentLicenseInformationFileFullPath);
                        }

                        
                        // The outer CreateInstance returns the factory singleton. The inner call
                        // asks that factory for the transfer interface used below.
                        FenbeRex.ZendaNex.TransactionFileHelper.ITransactionFileInterface pTransactionFileInterface =
                            FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.TransactionFileHelper.TransactionFileFactory>.CreateInstance().CreateInstance();

                        pAgentConfig = FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();
                         //Download The file from FenbeRex
                        transactionFileCommand = new FenbeRex.ZendaNex.TransactionFileHelper.TransactionFileCommand();
                        // Server and RDS network settings, retries and timeout are all taken from
                        // the agent's HTTP configuration. This method adds no retry loop of its
                        // own.
                        transactionFileCommand.FenbeRexServerNetworkParameters = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters;
                        transactionFileCommand.FenbeRexRdsNetworkParameters = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;
                        transactionFileCommand.FileName = szAgentLicenseInformationFileName;
                        transactionFileCommand.TargetPath = szAgentLicenseInformationFileFullPath;
                        transactionFileCommand.UseFlippingMechanism = bUseFlippingMechanism;
                        transactionFileCommand.DownloadFileRetries = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileRetries;
                        transactionFileCommand.DownloadFileTimeOut = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileTimeOut;
                        // Only the file name and target path are set explicitly. The transfer
                        // interface resolves the remote location from the network parameters.
                        transactionFileCommand.ActionType = FenbeRex.ZendaNex.TransactionFileHelper.TransactionFileCommand.eActionType.DownloadFile;
                        // m_StopEvent is passed so the download can be cut short by Stop; since
                        // the event is auto-reset, the Run loop will not see that signal again.
                        oError = pTransactionFileInterface.TransactionFileManager(m_StopEvent,transactionFileCommand);
                        if (false == oError.Success)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Failed to download file from FenbeRex Server or RDS {0}", szAgentLicenseInformationFileName));

                            // A checksum failure gets its own activity message, naming the file.
                            // Any other transfer failure reports the Error's own description.
                            if (oError.FenbeRexError == FenbeRex.BelveRex.eSAEnumerationsError.SAHW_ERR_SHA256)
                            {
                                szErrorMessage = String.Format("{0} failed - {1} failed SHA256 checksum test - file deleted.", "Enable Patch Management", transactionFileCommand.FileName);
                            }
                            else
                            {
                                szErrorMessage = String.Format("{0} failed - {1}", "Enable Patch Management", oError.FenbeRexErrorDescription);
                            }
                        }
                        else if (!m_IsThreadOnLine)
                        {
                            //Check that the stop event not occurred while download was in progress
                            oError.SetError(0, "Stop Event Occurred");
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.WARN_LogMessage(oError.BuildErrorReport());
                        }
                        else if (false == File.Exists(szAgentLicenseInformationFileFullPath))
                        {
                            oError.SetError(0, String.Format("The Download file not found in the path {0}", szAgentLicenseInformationFileFullPath));
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                        }
                        else
                        {
                            // The whole file is read as text before it is deleted, so a later
                            // parse failure leaves nothing on disk to inspect.
                            szAgentLicenseInformationFileStringContent = File.ReadAllText(szAgentLicenseInformationFileFullPath);
                            // The downloaded file is removed as soon as it is read; its content
                            // lives only in the parsed object after this.
                            File.Delete(szAgentLicenseInformationFileFullPath);


                            // Deserializes the XML into the schema type. Its version, build and
                            // encrypted license fields become the new snapshot.
                            oError = FenbeRexHandlers.SchemaHelper.ConvertStringToObjectSchema<PatchManagementUpgradeCommands>(szAgentLicenseInformationFileStringContent, ref a_pNewLANDETROAgentInformation);
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to convert string to object schema {0}", szAgentLicenseInformationFileStringContent));
                            }
                            else
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("New agent version and build {0}, {1}",a_pNewLANDETROAgentInformation.patchManagementAgentVersion,a_pNewLANDETROAgentInformation.patchManagementAgentBuild));
                            }
                        }

                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        // The exception report becomes the activity message, so unexpected errors
                        // are also sent to the server.
                        szErrorMessage = oError.BuildErrorReport();
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(szErrorMessage);
                    }
                    finally
                    {
                        // An activity log is sent only for download failures and exceptions; the
                        // stop, missing-file and parse failures set no message and are only logged
                        // locally.
                        if (false == string.IsNullOrEmpty(szErrorMessage))
                        {
                            // Sent under the "Deployment" category with the handler as sender. A
                            // send failure is only logged and does not change the returned Error.
                            if (FenbeRex.AgentObjectsManager.FenbeRexHandlers.AgentActionsHelper.SendActivityLog(m_Handler, "Deployment", szErrorMessage, null))
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("The Activity Log was sent, the message is: {0}", szErrorMessage));
                            }
                            else
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Failed to send Activity Log to the server the message is: {0}", szErrorMessage));
                            }
                        }
                    }


                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// Moves the installer to an old_ name in the same folder, records that path in
                /// m_szBackupPatchManagementAgentMsiFile, and writes the current version
                /// information as XML next to it.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error BackupCurrentPatchManagementAgentMsiFile(ref bool a_bIsBackUpOldMSI)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    string szPatchManagementAgentFileName = null;
                    string szPatchManagementAgentDirPath = null;
                    string szNewPatchManagementAgentFileName = null;
                    string szAgentLicenseInformationFileFullPath = null;
                    string szLicenseInformationJsonString =null;
                    string szAgentLicenseInformationFileName=null;

                    try
                    {
                       
                        //Get file back up name
                        //Get the file name - old_FenbeRexPmComponent_12_10.msi
                        szPatchManagementAgentDirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        // The installer path is fixed relative to the executing assembly; rollback
                        // and the download helper must use the same name for the swap to work.
                        szPatchManagementAgentFileName = Path.Combine(szPatchManagementAgentDirPath, @"PatchManagementUtility\FenbeRexPmComponent_12_10.msi");


                        //Check if exist otherwise error
                        if (false == File.Exists(szPatchManagementAgentFileName))
                        {
                            oError.SetError(0,
                                            String.Format("Can not find patch management agent msi file {0}", szPatchManagementAgentFileName));
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                            a_bIsBackUpOldMSI = false;
                        }
                        else
                        {
                            //MoveBack
                            szNewPatchManagementAgentFileName = Path.GetFileName(szPatchManagementAgentFileName);
                            // Only the prefix changes, so the backup stays in the installer's
                            // folder, and rollback can restore it with a single move.
                            szNewPatchManagementAgentFileName = String.Format("old_{0}", szNewPatchManagementAgentFileName);
                            // Reassigned from the assembly folder to the installer's own
                            // PatchManagementUtility folder. Both the backup path and the XML path
                            // below are built from it.
                            szPatchManagementAgentDirPath = Path.GetDirectoryName(szPatchManagementAgentFileName);
                            // The backup path is kept in a field because the rollback and the
                            // success cleanup in UpgradePatchManagementAgent both need it after
                            // this method returns.
                            m_szBackupPatchManagementAgentMsiFile = Path.Combine(szPatchManagementAgentDirPath, szNewPatchManagementAgentFileName);

                            // Removes a backup left by an earlier attempt, so the new backup
                            // always reflects the installer present right now.
                            if (true == File.Exists(m_szBackupPatchManagementAgentMsiFile))
                            {
                                File.Delete(m_szBackupPatchManagementAgentMsiFile);
                            }

                            // File.Move fails if the target exists, which is why an old backup is
                            // deleted first.
                            File.Move(szPatchManagementAgentFileName, m_szBackupPatchManagementAgentMsiFile);

                            // Set as soon as the move succeeds. From this point, a failure in the
                            // XML step below still leaves a backup that rollback can restore.
                            a_bIsBackUpOldMSI = true;

                            //Write license info xml file
                            szAgentLicenseInformationFileName = Path.GetFileName(@"PatchManagementUtility\AgentLicenseInformation.xml");
                            szAgentLicenseInformationFileFullPath = Path.Combine(szPatchManagementAgentDirPath, szAgentLicenseInformationFileName);

                            if (true == File.Exists(szAgentLicenseInformationFileFullPath))
                            {
                                File.Delete(szAgentLicenseInformationFileFullPath);
                            }

                            // Despite the variable name, the current information is serialized as
                            // XML.
                            oError = FenbeRexHandlers.SchemaHelper.ConvertSchemaToXmlString<PatchManagementUpgradeCommands>(m_pCurrentLANDETROAgentInformation, ref szLicenseInformationJsonString);
                            // If serialization fails, the installer has already been moved. The
                            // failure is returned, and the caller's finally block then moves it
                            // back.
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to convert current landetro agent information schema to xml string");
                            }
                            else
                            {
                                File.WriteAllText(szAgentLicenseInformationFileFullPath, szLicenseInformationJsonString);
                            }
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// Thin wrapper that creates the download helper and passes it the stop event and
                /// the handler. The helper decides where the new installer is written.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error DownloadPatchManagementAgentMsiFile(AutoResetEvent a_StopEvent)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    try
                    {
                        Helpers.PatchManagementHelper helper = new Helpers.PatchManagementHelper();
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Start to download patch management agent msi file");
                        oError = helper.DownloadPatchManagementAgentMsiFile(a_StopEvent, m_Handler);
                        if (false == oError.Success)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to download patch management agent msi file");
                        }

                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }
                
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// Puts the moved-aside installer back under its original name, and writes the old
                /// version, build and license back to config. It returns success when there is no
                /// backup to restore.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error RollbackToLastPatchManagementAgent()
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    string szPatchManagementAgentFileName = null;
                    FenbeRex.BelveRex.ePeriodicSendStatusNames ePeriodicSendStatus = FenbeRex.BelveRex.ePeriodicSendStatusNames.SEND_STATUS_REQUEST_PATCH_MANAGEMENT_SCHEDULING;
                    Object pObject = null;
                    try
                    {
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Start to rollback LANDETRO agent");
                        // Must match the path used by BackupCurrentPatchManagementAgentMsiFile,
                        // since the two calls swap the same file.
                        szPatchManagementAgentFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"PatchManagementUtility\FenbeRexPmComponent_12_10.msi");

                        //Check if files not exist exit with no error becouse maybe you backup the file in HW iteration (Suppose to be very rare case)
                        if (false == File.Exists(m_szBackupPatchManagementAgentMsiFile))
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.WARN_LogMessage(String.Format("No patch management agent backup file found {0}", m_szBackupPatchManagementAgentMsiFile));
                        }
                        else
                        {
                            // Removes whatever sits at the installer path, such as a newly
                            // downloaded file, because File.Move will not overwrite an existing
                            // target.
                            if (true == File.Exists(szPatchManagementAgentFileName))
                            {
                                File.Delete(szPatchManagementAgentFileName);
                            }

                            // The restored installer and the old version, build and license are
                            // put back together so config matches the installer on disk.
                            File.Move(m_szBackupPatchManagementAgentMsiFile, szPatchManagementAgentFileName);
                            // Restores the snapshot taken during verification, so config matches
                            // the installer just put back.
                            oError = SetLANDETROAgentLicenseInformationInConfigFile(m_pCurrentLANDETROAgentInformation);
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to set landetro agent information in config file");
                            }
                            else
                            {
                                // Send status is restarted only when the config write succeeds.
                                // After a failed write, patch management stays as the upgrade left
                                // it.
                                pObject = ePeriodicSendStatus;
                                m_pPatchManagementHandler.Notify(FenbeRex.BelveRex.eSAHWEventID.SAHW_ENABLE_STATUS_CODE, ref pObject);
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Successfully restarting patch management send status");
                            }

                        }

                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// The three properties are written in order and the first failure stops the rest,
                /// so a partial failure can leave a new version with an old build or license in
                /// config.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error SetLANDETROAgentLicenseInformationInConfigFile(PatchManagementUpgradeCommands a_pPatchManagementUpgradeCommands)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    FenbeRex.ZendaNex.AgentConfiguration.AgentConfig pAgentConfig = null;
                    try
                    {
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Start to set landetro agent license information in config file");
                        // Writes go through the shared singleton, so the other readers in this
                        // class see the new values on their next read.
                        pAgentConfig = FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();
                        oError = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.SetPropertiesValues(pAgentConfig, "PatchManagementHandler", "LANDETROVersion", a_pPatchManagementUpgradeCommands.patchManagementAgentVersion);
                        if (false == oError.Success)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Failed to set properties values {0} - {1}", "LANDETROVersion", a_pPatchManagementUpgradeCommands.patchManagementAgentVersion));
                        }
                        else
                        {
                            oError = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.SetPropertiesValues(pAgentConfig, "PatchManagementHandler", "LANDETROBuild", a_pPatchManagementUpgradeCommands.patchManagementAgentBuild);
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Failed to set properties values {0} - {1}", "LANDETROBuild", a_pPatchManagementUpgradeCommands.patchManagementAgentBuild));
                            }
                            else
                            {
                                oError = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.SetPropertiesValues(pAgentConfig, "PatchManagementHandler", "EncryptedLicense", a_pPatchManagementUpgradeCommands.patchManagementAgentLicenseEncrypted);

                                if (false == oError.Success)
                                {
                                    // A failed license write is logged at info level but still
                                    // returned as a failure to the caller.
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("Failed to set properties values {0} - {1}", "EncryptedLicense", a_pPatchManagementUpgradeCommands.patchManagementAgentLicenseEncrypted));
                                }
                            }
                        }

                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }


                /// <summary>
                /// Compares current and new snapshots for exact equality of version and build. It
                /// is used by the license path to decide whether a downloaded license matches what
                /// is installed.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error CompareLandetroVersion(ref bool a_bIsTheSameVersion)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    string szIgnoreBuildValueInUpgrade = null;
                    FenbeRex.ZendaNex.AgentConfiguration.AgentConfig pAgentConfig = null;

                    try
                    {
                        // Fetched before the comparison but used only when the version strings are
                        // equal.
                        pAgentConfig = FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();

                        // Unlike VerifyCurrentAgentWithNewVersion, this compares build strings for
                        // exact equality rather than as dates.
                        if (m_pCurrentLANDETROAgentInformation.patchManagementAgentVersion != m_pNewLANDETROAgentInformation.patchManagementAgentVersion)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("The Agent Version are not the same current {0}, New {1}", m_pCurrentLANDETROAgentInformation.patchManagementAgentVersion,m_pNewLANDETROAgentInformation.patchManagementAgentVersion));
                            // If the IgnoreBuildValueInUpgrade read fails, the flag keeps its
                            // incoming value, which is false from
                            // UpgradePatchManagementLANDETROLicense, so the license is skipped.
                            a_bIsTheSameVersion = false;
                        }
                        else
                        {
                            //Get ignore build from the agent config file
                            oError = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.GetPropertiesValue(pAgentConfig, "PatchManagementHandler", "IgnoreBuildValueInUpgrade", ref szIgnoreBuildValueInUpgrade);
                            // After a read failure, Reset clears the error and the build
                            // comparison is skipped. With the incoming false flag, the license is
                            // not applied.
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.WARN_LogMessage(String.Format("Failed to read properties value {0}", "IgnoreBuildValueInUpgrade"));
                                szIgnoreBuildValueInUpgrade = String.Empty;
                                oError.Reset();
                            }
                            else if (szIgnoreBuildValueInUpgrade == "1")
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("Agent ignore landetro build value, agent not need upgrade from {0} to {1}",
                                                                    m_pCurrentLANDETROAgentInformation.patchManagementAgentVersion,
                                                                    m_pNewLANDETROAgentInformation.patchManagementAgentVersion));
                            }
                            else if (m_pCurrentLANDETROAgentInformation.patchManagementAgentBuild != m_pNewLANDETROAgentInformation.patchManagementAgentBuild)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("The Agent Version are not the same current {0}, New {1}", m_pCurrentLANDETROAgentInformation.patchManagementAgentBuild, m_pNewLANDETROAgentInformation.patchManagementAgentBuild));
                                a_bIsTheSameVersion = false;
                            }
                            else
                            {
                                // Only this branch reports a match, so the license is applied only
                                // when both version and build strings are identical.
                                a_bIsTheSameVersion = true;
                            }
                        }

                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }

                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// Runs on a thread-pool thread each watchdog period. It only signals the worker,
                /// so the config read and any enqueue happen on the worker thread, in order with
                /// upgrades.
                /// </summary>
                protected void  PerformLandetroUpgradeTimerCallBack(Object a_pDataObjet)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    try
                    {
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Perform landetro upgrade timer callback occurred");
                        // Ticks that arrive while the worker is busy collapse into one pending
                        // signal, giving at most one config read after a long upgrade.
                        m_pWatchDogAgentConfigTimerEvent.Set();
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                }

                /// <summary>
                /// Reports through the ref flag whether PerformLandetroUpgrade asks for an upgrade,
                /// and consumes that request by writing the default value back to the config file.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error ReadUpgradeLandetroValueFromAGentConfigFile(ref bool a_bRefIsNeedToRunUpgrade)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    FenbeRex.ZendaNex.AgentConfiguration.AgentConfig pAgentConfig = null;
                    string szPerformLandetroUpgradePropertyVale = String.Empty;

                    try
                    {
                        // Cleared before anything else, so a failed load or read leaves the caller
                        // with no upgrade request.
                        a_bRefIsNeedToRunUpgrade = false;
                        // A fresh AgentConfig is loaded from disk on every tick instead of using
                        // the singleton, so external edits to PerformLandetroUpgrade are seen without a
                        // restart.
                        pAgentConfig = new FenbeRex.ZendaNex.AgentConfiguration.AgentConfig();
                        // Any load failure ends the check for this tick. The next tick tries again
                        // from disk.
                        oError = pAgentConfig.LoadConf();
                        if (false == oError.Success)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format(" Failed to load agent config file"));
                        }
                        else
                        {
                            oError = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.GetPropertiesValue(pAgentConfig, "PatchManagementHandler", "PerformLandetroUpgrade", ref szPerformLandetroUpgradePropertyVale);
                            if (false == oError.Success)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Failed to get properties value: Handler = {0}, Propertie name {1}", "PatchManagementHandler", "PerformLandetroUpgrade"));
                            }
                            else if (PERFORM_LANDETRO_UPGRADE_ENABLE_PROPERTY_VALUE != szPerformLandetroUpgradePropertyVale)
                            {
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage(
                                                            String.Format("Debug: The properties {0} value :{1} is not equal to {2} therefore not perform patch management agent upgrade",
                                                            "PatchManagementHandler", szPerformLandetroUpgradePropertyVale,
                                                            PERFORM_LANDETRO_UPGRADE_ENABLE_PROPERTY_VALUE));
                                oError.Reset();
                                a_bRefIsNeedToRunUpgrade = false;
                            }
                            else
                            {
                                //Set config file Property to 0 otherwise we can get stuck in loop
                                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Start to perform patch management agent upgrade");
                                a_bRefIsNeedToRunUpgrade = true;
                                // The flag is reset right away so the next tick does not enqueue
                                // another upgrade; if the write fails, the method returns an error
                                // and Run does not enqueue even though the out flag is true.
                                oError = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.SetPropertiesValues(pAgentConfig, FenbeRex.ZendaNex.AgentConfiguration.AgentConfig.GetFilePath(), "PatchManagementHandler", "PerformLandetroUpgrade", PERFORM_LANDETRO_UPGRADE_DEFAULT_PROPERTY_VALUE);
                                if (false == oError.Success)
                                {
                                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Failed to set properties value: Handler = {0}, Propertie name {1}, Value {2}", "PatchManagementHandler", "PerformLandetroUpgrade", PERFORM_LANDETRO_UPGRADE_DEFAULT_PROPERTY_VALUE));
                                }
                            }
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }

                /// <summary>
                /// Runs on a thread-pool thread when the armed interval has elapsed. The flag
                /// itself is cleared by Run's case 2 on the worker thread.
                /// </summary>
                protected void RemovingUpgradeBlockingTimerCallBack(Object a_pDataObjet)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    try
                    {
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage("Removing upgrade blocking callback occurred");
                        // The event is set before the timer is disabled, so the worker clears the
                        // block even if disabling fails.
                        m_pRemovingUpgradeBlockingTimerEvent.Set();

                        //Disable the timer
                        if(!m_pRemovingUpgradeBlockingTimer.Change(DISABLE_DUE_TIME_TIMER, DISABLE_PERIODIC_TIMER))
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to disable the timer that remove the only the patch management upgrade blocking");
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                }


                /// <summary>
                /// Sets or clears the repeat-upgrade block. It returns success unless the
                /// assignment or the logging throws.
                /// </summary>
                protected FenbeRex.ZendaNex.Error.Error SetPatchManagementAgentUpgradeBlockingFlagState(bool a_bFlagState )
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                    FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                    try
                    {
                        // The log line depends only on the requested state, and the flag is
                        // written whether or not it already held that value.
                        if (true == a_bFlagState)
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("Info: Set the removing patch management agent upgrade blocking flag back to blocking state"));
                        }
                        else
                        {
                            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("Info: Reset the removing patch management agent upgrade blocking flag back to non blocking state"));
                        }

                        // The flag is written under the queue lock so
                        // EnqueueUpgradePatchManagementAgent sees a consistent value against its
                        // enqueue.
                        lock (m_pUpgradeSynchronizationObject)
                        {
                            m_bPatchManagementUpgradeBlockingFlag = a_bFlagState;
                        }
                    }
                    catch (Exception oException)
                    {
                        oError.SetError(oException);
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    }
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
                    return oError;
                }
                #endregion
                #endregion
            }
            #endregion
        }
    }
}
