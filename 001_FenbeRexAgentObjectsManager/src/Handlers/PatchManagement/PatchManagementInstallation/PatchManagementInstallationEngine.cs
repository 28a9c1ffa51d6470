/*
 * Runs install and uninstall requests for the LANDETRO patch management agent one at a time on a
 * background worker thread, and keeps the relay settings the agent should use. Callers go through
 * EnqueueCommand, which works under a single lock. When nothing is queued it rechecks the
 * installed state and drops a request that already matches it. When tasks are pending it cancels
 * waiting requests of the opposite kind and merges a repeat into the task at the tail, then wakes
 * the worker. Run drains the queue oldest-first through HandleInstallEvent, keeping each task
 * listed until it finishes and then refreshing the state. Tasks only run after Start has launched
 * the worker, and synchronous callers block until their task completes or the stop event fires.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.BelveRex;
using FenbeRex.BelveRex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementInstallation
{
    /// <summary>
    /// Owns one worker thread, two auto-reset events and the command list. Dispose releases only
    /// the patch management interface, so ending the worker is left to Stop.
    /// </summary>
    class PatchManagementInstallationEngine : IDisposable
    {
        #region Public Variables

        /// <summary>
        /// The worker keeps one of these values. The two in-progress values are set only by
        /// GetInstallTaskFromQueue while a task runs. Every other write maps a validation result to
        /// eInstalled or eUnInstalled.
        /// </summary>
        public enum eInstallationStatus
        {
            eInstalled,
            eUnInstalled,
            eInstallInProgress,
            eUnInstallInProgress
        };

        #endregion

        #region Members

        /// <summary>
        /// Set true after an install succeeds while the worker is still online. Set false after any
        /// uninstall attempt, or when a stop arrives during an install.
        /// </summary>
        protected bool m_bIsPatchManagementInterfaceInitialized;

        /// <summary>
        /// Empty means no relay. When set, GetLandetroProxyAddress and DecideAndSetPLandetroAddress
        /// parse it as an absolute URI and keep only its host. The port always comes from
        /// m_iRelayServerPort, never from the URI.
        /// </summary>
        protected string m_szRelayServerAddress;
        protected int m_iRelayServerPort;
        protected bool m_bDownloadPatchesFromInternet;

        /// <summary>
        /// The one lock for relay settings, the command list, the counters, the installation status
        /// and the proxy flag. Monitor locks are reentrant, so the nested locks taken while
        /// EnqueueCommand holds it do not deadlock. These include the locks in
        /// BuildPatchManagementInstallationOperation and in the property getters.
        /// </summary>
        protected object m_pInitPatchManagementInterfaceSynchronization;
        /// <summary>
        /// Created on first use through the CSingleton factory, either by validation or by
        /// InitPatchManagementInterface. PreparePatchManagementEnvironment may replace it through a
        /// ref argument during an install, and Dispose releases it.
        /// </summary>
        protected PatchManagementInterface m_pPatchManagementInterface;
        /// <summary>
        /// Counter values recorded by UpdateIncredimailNumber for the last accepted install and
        /// uninstall requests. The value -1 means no such request yet.
        /// </summary>
        protected int m_iLastInstallIncredimailNumber = -1;
        protected int m_LastUnnstallIncredimailNumber = -1;

        #endregion

        #region Thread Variables

        /// <summary>
        /// Bound to Run in the constructor. A Thread object can be started only once, so calling
        /// Start again after Stop throws, and the exception comes back as an error.
        /// </summary>
        protected Thread m_pWorkingThread;
        /// <summary>
        /// Set by Start and cleared by Stop and by Run on the stop event. The worker loop,
        /// HandleInstallEvent and InstallPatchManagement read it to stop early.
        /// </summary>
        protected bool m_bIsThreadOnLine;
        /// <summary>
        /// Auto-reset, so each Set releases a single waiter. Run and synchronous callers in
        /// HandleSynchronizationCommand wait on it, and PreparePatchManagementEnvironment is handed
        /// it during an install.
        /// </summary>
        protected AutoResetEvent m_pStopEvent;
        /// <summary>
        /// Set after each new task is added. Several Sets before the worker wakes collapse into one
        /// wake, so HandleInstallEvent drains the whole list on each wake.
        /// </summary>
        protected AutoResetEvent m_pInstallationEvent;
        /// <summary>
        /// New tasks go in at First and the worker reads Last, so Last is the oldest entry: the
        /// task running or next to run. That task stays listed until RemoveCompletedTaskFromQueue
        /// removes it, which lets enqueuers merge into it. Example: with an install running, a
        /// queued uninstall followed by a new install request leaves only the running install.
        /// </summary>
        protected LinkedList<PatchManagementInstallationInfo> m_pCommandQueue;

        #endregion


        #region Internal Members
        /// <summary>
        /// Incremented by every BuildPatchManagementInstallationOperation call, whether or not that
        /// call produces a task. UpdateIncredimailNumber copies it into the last-number fields.
        /// </summary>
        protected int m_iCurrentIncredimailNumber;
        /// <summary>
        /// Refreshed from validation when a request finds the list empty and after each finished
        /// task. GetInstallTaskFromQueue compares it with the next task to skip work that is
        /// already done.
        /// </summary>
        protected eInstallationStatus m_eCurrentInstallationStatus;
        /// <summary>
        /// The interface fills this in through a ref argument in DecideAndSetPLandetroAddress, and
        /// SetLandetroAgentToDefaultServer clears it.
        /// </summary>
        protected bool m_bIsLandetroAgentSetToProxy;
        /// <summary>
        /// Handed to each install run on the worker. It is null until Init runs.
        /// </summary>
        protected Handler m_Handler;
        #endregion

        #region  Class Functions

        /// <summary>
        /// Builds the thread and events but starts nothing, and the list starts empty. Both last
        /// numbers are -1, so the first request, numbered 1, is newer than either. The status reads
        /// uninstalled until validation runs.
        /// </summary>
        public PatchManagementInstallationEngine()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_pInitPatchManagementInterfaceSynchronization = new object();
            m_pWorkingThread = new Thread(Run);
            m_pStopEvent = new AutoResetEvent(false);
            m_pInstallationEvent = new AutoResetEvent(false);
            m_pCommandQueue = new LinkedList<PatchManagementInstallationInfo>();
            m_iLastInstallIncredimailNumber = -1;
            m_LastUnnstallIncredimailNumber = -1;
            m_iCurrentIncredimailNumber = 0;
            m_eCurrentInstallationStatus = eInstallationStatus.eUnInstalled;
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Function will init the hanlder installation engine
        /// </summary>
        public void Init(Handler a_Handler)
        {
            m_Handler = a_Handler;
        }

        /// <summary>
        /// Function will insert install command to process queue
        /// </summary>
        protected Error InsertInstallationCommandToPMInstallationQueue(bool a_bLandetroPatchManagementInstalled)
        {
            // Called once by Run at start-up. When the agent is not installed, it only records
            // eUnInstalled. When it is installed, it queues an install, which
            // BuildPatchManagementInstallationOperation drops if its own recheck still finds the
            // agent installed with nothing queued.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            bool bIgnoreProxyPatchManagementEnableState = false;
            bool bSynchronization = false;
            try
            {
                if (!a_bLandetroPatchManagementInstalled)
                {
                    Log4cplus.INFO_LogMessage("The LANDETRO patch management is not installed set installation engine state to uninstalled value");
                    // Only the status is written and nothing is queued, so the agent stays
                    // uninstalled until some caller enqueues an install.
                    m_eCurrentInstallationStatus = eInstallationStatus.eUnInstalled;
                }
                else
                {
                    // Not synchronous: Run is the thread that executes queued tasks, so waiting
                    // here for completion would block it until the stop event. The proxy enable
                    // state is not ignored for this request.
                    retVal = EnqueueCommand(PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement,
                                                   bSynchronization, bIgnoreProxyPatchManagementEnableState);
                    if (!retVal.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to install patch management agent");
                    }

                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        /// <summary>
        /// Creates the interface singleton on first use. On failure or exception,
        /// a_bLandetroPatchManagementInstalled is forced to false, so callers treat an unreadable state
        /// as uninstalled. Callers write m_eCurrentInstallationStatus themselves; this method only
        /// reports.
        /// </summary>
        protected virtual Error ValidatePatchManagementInstallationState(ref bool a_bLandetroPatchManagementInstalled)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            try
            {
                if (m_pPatchManagementInterface == null)
                {
                    m_pPatchManagementInterface = CSingleton<PatchManagementInterface>.CreateInstance();
                }

                // The interface reports through the ref argument. The flag is used only when the
                // call succeeds, and is forced to false otherwise.
                retVal = m_pPatchManagementInterface.ValidatePatchManagementInstallation(ref a_bLandetroPatchManagementInstalled);
                if (!retVal.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to validate patch management installation");
                    a_bLandetroPatchManagementInstalled = false;
                }
                else
                {
                    if (!a_bLandetroPatchManagementInstalled)
                    {
                        Log4cplus.INFO_LogMessage("The LANDETRO patch management is not installed set installation engine state to uninstalled value");
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage("The LANDETRO patch management is installed set installation engine state to installed value");
                    }
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
                a_bLandetroPatchManagementInstalled = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        /// <summary>
        /// Function will set relay setting
        /// </summary>
        public Error SetRelaySetting(string a_szRelayServerAddress, int a_iRelayServerPort, bool a_bDownloadPatchesFromInternet)
        {
            // Only updates the stored fields and does not push anything to the interface;
            // DecideAndSetPLandetroAddress does that.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            patchManagementPolicySettings pmPolicySettings = null;
            try
            {
                // All relay fields are written under the lock that readers take, so
                // GetLandetroProxyAddress sees the values of one call, not a new address with an
                // old port.
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    if (a_bDownloadPatchesFromInternet)
                    {
                        Log4cplus.INFO_LogMessage("The agent authorized to access internet resources");
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage("The agent can not authorized to access internet resources");
                    }

                    // Stored before the address check, so the download flag changes even when the
                    // call returns early for the LANDETRO URL or fails on a null address.
                    m_bDownloadPatchesFromInternet = a_bDownloadPatchesFromInternet;

                    pmPolicySettings = new patchManagementPolicySettings();

                    // An address equal to the LANDETRO URL, compared case-insensitively, clears the
                    // relay address and returns success. The previous port is kept. A null
                    // a_szRelayServerAddress throws here and is returned as an error, and in that
                    // case no address is stored.
                    if (a_szRelayServerAddress.ToLower() == pmPolicySettings.pLandetroUrl.ToLower())
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Invalid patch management proxy url: {0}, Set to LANDETRO cloud server", a_szRelayServerAddress));
                        m_szRelayServerAddress = string.Empty;
                        return retVal;
                    }

                    // Stored as given. Readers parse it with new Uri, so a value that is not an
                    // absolute URI makes them return an error later rather than failing here.
                    m_szRelayServerAddress = a_szRelayServerAddress;
                    m_iRelayServerPort = a_iRelayServerPort;

                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        /// <summary>
        /// Get the landetro proxy address and port
        /// </summary>
        public virtual Error GetLandetroProxyAddress(ref string a_szLandetroProxyAddress, ref int a_iLandetroProxyPort, ref bool a_bDownloadPatchesFromInternet)
        {
            // The outputs are filled only on success. On failure the ref arguments keep whatever
            // the caller passed in.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            string szTempAddr = null;
            int iTempPort = 0;
            bool bTempDownloadPatchesFromInternet = false;
            Uri pUri = null;

            try
            {
                // The three fields are copied under the lock and parsed outside it, so the outputs
                // come from one consistent snapshot.
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    szTempAddr = m_szRelayServerAddress;
                    iTempPort = m_iRelayServerPort;
                    bTempDownloadPatchesFromInternet = m_bDownloadPatchesFromInternet;
                }

                // An empty address still returns the stored port and download flag. The address
                // may be empty because no relay was set or because it matched the LANDETRO URL.
                if (string.IsNullOrEmpty(szTempAddr))
                {
                    a_szLandetroProxyAddress = string.Empty;
                    a_iLandetroProxyPort = iTempPort;
                    a_bDownloadPatchesFromInternet = bTempDownloadPatchesFromInternet;
                }
                else
                {
                    // Only the host is returned, and the port is the separately stored one. If
                    // parsing throws, none of the three outputs is assigned and the error is
                    // returned.
                    pUri = new Uri(szTempAddr);
                    a_szLandetroProxyAddress = pUri.Host;
                    a_iLandetroProxyPort = iTempPort;
                    a_bDownloadPatchesFromInternet = bTempDownloadPatchesFromInternet;
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        /// <summary>
        /// Function will reset landetro agent to the default server
        /// </summary>
        public Error SetLandetroAgentToDefaultServer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            try
            {
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    // Cleared before the reset call, so the flag reads false even if the reset
                    // fails. The interface must already exist; if it is null, the member access
                    // throws and the exception is returned as an error.
                    m_bIsLandetroAgentSetToProxy = false;
                    retVal = m_pPatchManagementInterface.ResetRelayServerToDefault();
                    if (!retVal.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to reset relay server to default");
                    }
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        /// <summary>
        /// Initial patch management installation thread
        /// </summary>
        public Error Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            try
            {
                // A second Start while the flag is set is a no-op that returns success.
                if (m_bIsThreadOnLine)
                {
                    Log4cplus.DEBUG_LogMessage("Thread already initialized");
                    return retVal;
                }
                // The flag is set before the thread starts, so Run's loop condition sees the
                // worker as online.
                m_bIsThreadOnLine = true;
                m_pWorkingThread.Start();
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        /// <summary>
        /// Function will stop the installation thread
        /// </summary>
        public Error Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            try
            {
                // Cleared first, so the worker's loops end after their current step even if the
                // stop event is taken by another waiter.
                m_bIsThreadOnLine = false;
                m_pStopEvent.Set();
                // Join gives up after 1000 ms if Run is still busy, for example inside a long
                // install, and the thread is then aborted.
                if (!m_pWorkingThread.Join(1000))
                {
                    Log4cplus.ERROR_LogMessage("Thread not responds to the exit command, abort thread");
                    m_pWorkingThread.Abort();
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        /// <summary>
        /// Decide landetro address
        /// </summary>
        public virtual Error DecideAndSetPLandetroAddress()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            string szRelayServerAddressWithoutScheme = null;
            try
            {
                // Pushes the stored relay to the interface. The address is reduced to its host, or
                // empty for no relay, and the port and download flag are passed as stored. The
                // interface reports through the ref argument whether the agent now uses the proxy.
                // The interface must have been created first.
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    if (!string.IsNullOrEmpty(m_szRelayServerAddress))
                    {
                        // new Uri throws for a value that is not an absolute URI. The exception is
                        // caught below and returned, and nothing is sent to the interface.
                        Uri pUri = new Uri(m_szRelayServerAddress);
                        szRelayServerAddressWithoutScheme = pUri.Host;
                    }
                    else
                    {
                        szRelayServerAddressWithoutScheme = string.Empty;
                    }

                    // DownloadPatchesFromInternet takes the same lock again, which is allowed
                    // because the lock is reentrant.
                    retVal = m_pPatchManagementInterface.SetRelayServerValues(szRelayServerAddressWithoutScheme, m_iRelayServerPort, DownloadPatchesFromInternet, ref m_bIsLandetroAgentSetToProxy);
                    if (!retVal.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set relay server values");
                    }
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        /// <summary>
        /// Init patch management interface
        /// </summary>
        public Error InitPatchManagementInterface()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            string szLandetroDrive = null;

            try
            {
                // Created here unless validation already did so. The check is not made under the
                // lock.
                if (m_pPatchManagementInterface == null)
                {
                    m_pPatchManagementInterface = CSingleton<PatchManagementInterface>.CreateInstance();
                }

                // Two steps in order: preparing the unmanaged component yields a drive string, and
                // the instance is then created on that drive. The second step runs only if the
                // first succeeds.
                retVal = m_pPatchManagementInterface.PreparePatchManagementUnmanagedComponent(ref szLandetroDrive);
                if (!retVal.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to prepare patch management unmanaged component");
                }
                else
                {
                    retVal = m_pPatchManagementInterface.CreatePatchManagementInstance(szLandetroDrive, true);
                    if (!retVal.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to create patch management instance");
                    }
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }


        public virtual Error EnqueueCommand(PatchManagementInstallationInfo.eCommandType a_eCommandType, bool a_bNeedToSynchronization, bool a_bIgnoreProxyPatchManagementEnableState)
        {
            // Decides and enqueues under the lock, then waits outside it, so the worker can take
            // the lock while a synchronous caller blocks.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            Error commandStatus = null;
            PatchManagementInstallationInfo pPatchManagementInstallationInfo = null;
            AutoResetEvent pSynchronizationCommandCompletedEvent = null;
            bool bEnqueueCommand = false;
            try
            {
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    // The call may create a new task, merge into the tail task, or produce
                    // nothing. bEnqueueCommand is true only when a new task must be added.
                    retVal = BuildPatchManagementInstallationOperation(a_eCommandType, a_bNeedToSynchronization,
                                                                       a_bIgnoreProxyPatchManagementEnableState,
                                                                       ref pSynchronizationCommandCompletedEvent,
                                                                       ref pPatchManagementInstallationInfo,
                                                                       ref bEnqueueCommand);
                    if (!retVal.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to analysis current state");
                        return retVal;
                    }


                    // A null task means the request was dropped, either because the state already
                    // matches or because validation failed. The counters are not updated in that
                    // case.
                    if (pPatchManagementInstallationInfo == null)
                    {
                        Log4cplus.INFO_LogMessage("No need to run installation command");
                        return retVal;
                    }

                    if (bEnqueueCommand)
                    {
                        // AddFirst keeps the oldest task at Last, where the worker reads it. A
                        // merged request sets no event because its task is already listed.
                        m_pCommandQueue.AddFirst(pPatchManagementInstallationInfo);
                        m_pInstallationEvent.Set();
                    }

                    // Records this request's counter value as the newest of its kind, for both new
                    // and merged tasks.
                    retVal = UpdateIncredimailNumber(a_eCommandType);
                    if (!retVal.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to update command times");
                        return retVal;
                    }

                }

                //Check need to wait for command completion
                if (!a_bNeedToSynchronization)
                {
                    Log4cplus.INFO_LogMessage("No need to wait for synchronization completion");
                    return retVal;
                }

                // The returned error is the task's completion status, or a stop error if the stop
                // event fires first.
                retVal = HandleSynchronizationCommand(pPatchManagementInstallationInfo, pSynchronizationCommandCompletedEvent, ref commandStatus);
                if (!retVal.Success)
                {
                    Log4cplus.INFO_LogMessage("Failed to handle synchronization command");
                    retVal.Reset();
                }
                retVal = commandStatus;
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        protected Error BuildPatchManagementInstallationOperation(PatchManagementInstallationInfo.eCommandType a_eCommandType,
            bool a_bNeedToSynchronization, bool a_bIgnoreProxyPatchManagementEnableState,
            ref AutoResetEvent a_pSynchronizationCommandCompletedEvent, ref PatchManagementInstallationInfo a_pPatchManagementInstallationInfo, ref bool a_bEnqueueCommand)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            bool bLandetroPatchManagementInstalled = false;
            try
            {
                // Chooses between a new task, a merge, or nothing. The counter goes up on every
                // call, before any check, while EnqueueCommand holds the lock.
                a_bEnqueueCommand = false;
                m_iCurrentIncredimailNumber++;
                // An empty list means nothing is pending, so the live state is read again and
                // decides whether the request is needed. A validation failure drops the request
                // but still returns success.
                if (m_pCommandQueue.Count == 0)
                {
                    lock (m_pInitPatchManagementInterfaceSynchronization)
                    {
                        retVal = ValidatePatchManagementInstallationState(ref bLandetroPatchManagementInstalled);
                        if (!retVal.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to validate patch management installation state");
                            retVal.Reset();
                            return retVal;
                        }
                        if (!(bLandetroPatchManagementInstalled))
                        {
                            Log4cplus.INFO_LogMessage("The FenbeRex patch management COM interface is not initialized, set patch management installation state to uninstall");
                            bLandetroPatchManagementInstalled = false;
                        }

                        if (!bLandetroPatchManagementInstalled)
                        {
                            m_eCurrentInstallationStatus = eInstallationStatus.eUnInstalled;
                        }
                        else
                        {
                            m_eCurrentInstallationStatus = eInstallationStatus.eInstalled;
                        }

                        Log4cplus.INFO_LogMessage(string.Format("Current state of install task is {0}, And the Command type is: {1}", m_eCurrentInstallationStatus.ToString(), a_eCommandType.ToString()));
                        // Current state = new state return
                        if (a_eCommandType == PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement &&
                            m_eCurrentInstallationStatus == eInstallationStatus.eInstalled)
                        {
                            Log4cplus.INFO_LogMessage(string.Format("No need to run the task current state {0}", m_eCurrentInstallationStatus.ToString()));
                            return retVal;
                        }
                        if (a_eCommandType == PatchManagementInstallationInfo.eCommandType.eUnInstallPatchManagement && m_eCurrentInstallationStatus == eInstallationStatus.eUnInstalled)
                        {
                            Log4cplus.INFO_LogMessage(string.Format("No need to run the task current state {0}", m_eCurrentInstallationStatus.ToString()));
                            return retVal;
                        }
                    }

                    // Example: an uninstall request with the agent found installed reaches this
                    // point and gets a new task. An install request in the same state has already
                    // returned above with no task.
                    a_pPatchManagementInstallationInfo = new PatchManagementInstallationInfo(a_eCommandType);
                    // A synchronous request asks the task for a wait event, which
                    // HandleSynchronizationCommand then waits on.
                    if (a_bNeedToSynchronization)
                    {
                        retVal = a_pPatchManagementInstallationInfo.GenerateWaitEvent(ref a_pSynchronizationCommandCompletedEvent);
                        if (!retVal.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to generate wait event");
                            return retVal;
                        }
                    }
                    a_pPatchManagementInstallationInfo.IgnoreProxyPatchManagementEnableState = a_bIgnoreProxyPatchManagementEnableState;
                    Log4cplus.INFO_LogMessage(string.Format("New task put into the queue: {0}", a_eCommandType.ToString()));
                    a_bEnqueueCommand = true;
                }
                else
                {
                    // With tasks pending, the live state is not read; the list's own contents
                    // decide what happens.
                    Log4cplus.INFO_LogMessage(string.Format("The Aegnt is currently  {0}, The  Command type is: {1}", m_eCurrentInstallationStatus.ToString(), a_eCommandType.ToString()));
                    // Current state + evnets 
                    if (a_eCommandType == PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement &&
                        m_iCurrentIncredimailNumber > m_LastUnnstallIncredimailNumber)
                    {
                        // Cancels each waiting uninstall except the tail task. The counter was
                        // just incremented and the last numbers hold earlier counter values, so
                        // the comparison is true until the int counter wraps. Example: current 5
                        // against last uninstall 4.
                        retVal = RemoveWaitingTasksFromQueue(PatchManagementInstallationInfo.eCommandType.eUnInstallPatchManagement);
                        if (!retVal.Success)
                        {
                            Log4cplus.WARN_LogMessage(string.Format("Failed to remove tasks from queue {0}", PatchManagementInstallationInfo.eCommandType.eUnInstallPatchManagement.ToString()));
                            retVal.Reset();
                        }
                    }

                    if (a_eCommandType == PatchManagementInstallationInfo.eCommandType.eUnInstallPatchManagement &&
                        m_iCurrentIncredimailNumber > m_iLastInstallIncredimailNumber)
                    {
                        // The mirror case: an uninstall request cancels each waiting install
                        // except the tail task.
                        retVal = RemoveWaitingTasksFromQueue(PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement);
                        if (!retVal.Success)
                        {
                            Log4cplus.WARN_LogMessage(string.Format("Failed to remove tasks from queue {0}", PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement.ToString()));
                            retVal.Reset();
                        }
                    }
                    
                    // The tail task is running or next to run, and RemoveWaitingTasksFromQueue
                    // never removes it. A request of the same kind joins it instead of adding a
                    // duplicate, and any other kind becomes a new task at the front, to run after
                    // it.
                    if (m_pCommandQueue.Last.Value.CommandType == a_eCommandType)
                    {
                        a_pPatchManagementInstallationInfo = m_pCommandQueue.Last.Value;
                        Log4cplus.INFO_LogMessage(string.Format("The new task merge into current running task : {0}", a_eCommandType.ToString()));
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(string.Format("New task put into the queue: {0}", a_eCommandType.ToString()));
                        a_pPatchManagementInstallationInfo = new PatchManagementInstallationInfo(a_eCommandType);
                        a_bEnqueueCommand = true;
                    }
                    // On a merge this overwrites the shared task's flag. The latest request's
                    // value is what an uninstall uses if the worker has not yet started that task.
                    a_pPatchManagementInstallationInfo.IgnoreProxyPatchManagementEnableState = a_bIgnoreProxyPatchManagementEnableState;
                    if (a_bNeedToSynchronization)
                    {
                        retVal = a_pPatchManagementInstallationInfo.GenerateWaitEvent(ref a_pSynchronizationCommandCompletedEvent);
                        if (!retVal.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to generate wait event");
                            return retVal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        protected Error UpdateIncredimailNumber(PatchManagementInstallationInfo.eCommandType a_eCommandType)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            try
            {
                switch (a_eCommandType)
                {
                    case PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement:
                        // Example: the third request overall, an install, sets this to 3, and the
                        // uninstall number keeps its older value. Any other command type leaves
                        // both numbers unchanged.
                        m_iLastInstallIncredimailNumber = m_iCurrentIncredimailNumber;
                        break;
                    case PatchManagementInstallationInfo.eCommandType.eUnInstallPatchManagement:
                        m_LastUnnstallIncredimailNumber = m_iCurrentIncredimailNumber;
                        break;
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        protected Error RemoveWaitingTasksFromQueue(PatchManagementInstallationInfo.eCommandType a_eCommandType)
        {
            // Walks from First, the newest task, toward Last, removing each task of the given kind
            // and signalling its completion. Synchronous waiters on a cancelled task therefore
            // wake with a status the worker never set. With a single task, First equals Last and
            // the loop exits at once. An empty list also exits, since First and Last are both
            // null.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            LinkedListNode<PatchManagementInstallationInfo> pNode = null;
            LinkedListNode<PatchManagementInstallationInfo> pNodeToRemove = null;
            try
            {
                pNode = m_pCommandQueue.First;
                do
                {
                    // The tail node is never examined, so a running task is never cancelled.
                    if (pNode != m_pCommandQueue.Last)
                    {
                        if (pNode.Value.CommandType != a_eCommandType)
                        {
                            pNode = pNode.Next;
                        }
                        else
                        {
                            pNodeToRemove = pNode;
                            // The next node is taken before the removal, because a removed node is
                            // unlinked from the list.
                            pNode = pNode.Next;

                            // LinkedList.Remove by value deletes the first equal entry, searching
                            // from First.
                            m_pCommandQueue.Remove(pNodeToRemove.Value);
                            retVal = pNodeToRemove.Value.SetCompletedEventToList();
                            if (!retVal.Success)
                            {
                                Log4cplus.WARN_LogMessage("Failed to set completed event");
                                retVal.Reset();
                            }
                        }
                    }
                } while (pNode != m_pCommandQueue.Last);
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        protected Error HandleSynchronizationCommand(PatchManagementInstallationInfo a_pPatchManagementInstallationInfo, AutoResetEvent a_pSynchronizationCommandCompletedEvent, ref Error a_CommandStatus)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            int iWaitResult = 0;
            try
            {
                a_CommandStatus = new Error();
                // Waits with no timeout until the stop event or the task's completion event is
                // signalled. Index 0 is stop and 1 is completion, matching the array order.
                iWaitResult = WaitHandle.WaitAny(new WaitHandle[] { m_pStopEvent, a_pSynchronizationCommandCompletedEvent }, Timeout.Infinite);
                switch (iWaitResult)
                {
                    case 0:
                        a_CommandStatus.SetError(0, "Stop event occurred");
                        break;
                    case 1:
                        Log4cplus.INFO_LogMessage(string.Format("Command was completed {0}", a_pPatchManagementInstallationInfo.CommandType.ToString()));
                        // The worker sets this status in HandleInstallEvent before removing the
                        // task. A task cancelled from the list still holds the status it was
                        // created with.
                        a_CommandStatus = a_pPatchManagementInstallationInfo.CommandStatus;
                        break;
                    default:
                        a_CommandStatus.SetError(0, "Time synchronization occurred");
                        break;
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
                a_CommandStatus = retVal;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        #endregion

        #region Thread Functions

        protected void Run()
        {
            // Worker body. It first reads the installed state and queues the start-up install,
            // then loops until the online flag drops. A failure in either start-up step is logged
            // and the loop still runs.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            WaitHandle[] vWaitHandles = new WaitHandle[] { m_pStopEvent, m_pInstallationEvent };
            int iWaitResult = 0;
            bool bLandetroPatchManagementInstalled = false;
            try
            {
                // Runs on the worker thread without the list lock, before the first wait.
                retVal = ValidatePatchManagementInstallationState(ref bLandetroPatchManagementInstalled);
                if (!retVal.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to validate patch management installation stat");
                    retVal.Reset();
                }

                Log4cplus.INFO_LogMessage("Prepare patch management installation environment");
                retVal = InsertInstallationCommandToPMInstallationQueue(bLandetroPatchManagementInstalled);
                if (!retVal.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to prepare patch management installation environment");
                    retVal.Reset();
                }

                do
                {
                    // Index 0 is the stop event and 1 the install event, by position in
                    // vWaitHandles. If both are set, WaitAny returns the lower index, so stop
                    // wins.
                    iWaitResult = WaitHandle.WaitAny(vWaitHandles, Timeout.Infinite);
                    switch (iWaitResult)
                    {
                        case 0: //Stop event
                            Log4cplus.INFO_LogMessage("Stop event occurred");
                            m_bIsThreadOnLine = false;
                            break;
                        case 1: //Install event
                            Log4cplus.INFO_LogMessage("Install event occurred");
                            // Errors are only logged; the loop goes back to waiting for the next
                            // event.
                            retVal = HandleInstallEvent();
                            if (!retVal.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to handle scan event");
                            }
                            break;
                        default:
                            Log4cplus.WARN_LogMessage("Wait timeout event occurred");
                            break;
                    }
                } while (m_bIsThreadOnLine);
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected Error HandleInstallEvent()
        {
            // Processes tasks one at a time from the tail until the list is empty, a step fails,
            // or the worker goes offline. Each task runs outside the lock, so new requests can be
            // added or merged while it runs.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            PatchManagementInstallationInfo pPatchManagementInstallationInfo = null;
            bool bIsNeedToRunTask = false;
            bool bHasTask = false;
            try
            {
                do
                {

                    retVal = GetInstallTaskFromQueue(ref pPatchManagementInstallationInfo, ref bHasTask, ref bIsNeedToRunTask);
                    if (!retVal.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to dequeue install task");
                        break;
                    }

                    // With no task, bHasTask is false and the loop condition ends the loop.
                    if (!bHasTask)
                    {
                        Log4cplus.INFO_LogMessage("No more install task for process");
                    }
                    else
                    {
                        if (!bIsNeedToRunTask)
                        {
                            Log4cplus.INFO_LogMessage("No need to process the  install task");
                            // The task leaves the queue with its default status, and the loop goes
                            // on with the next queued task.
                            retVal = RemoveCompletedTaskFromQueue();
                            if (!retVal.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to remove completed task from the queue");
                                break;
                            }
                            continue;
                        }

                        // The status stored on the task is what synchronous callers receive once
                        // RemoveCompletedTaskFromQueue signals them.
                        switch (pPatchManagementInstallationInfo.CommandType)
                        {
                            case PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement:
                                retVal = InstallPatchManagement(m_Handler);
                                if (!retVal.Success)
                                {
                                    Log4cplus.ERROR_LogMessage("Failed to install patch management");
                                    pPatchManagementInstallationInfo.CommandStatus = retVal;
                                }
                                else
                                {
                                    Log4cplus.INFO_LogMessage("The LANDETRO patch management agent was installed successfully");
                                    pPatchManagementInstallationInfo.CommandStatus = retVal;
                                }
                                break;
                            case PatchManagementInstallationInfo.eCommandType.eUnInstallPatchManagement:
                                // Uses the task's ignore flag together with the product identifier
                                // string, which is passed to the helper unchanged.
                                retVal = UnInitializePatchManagement(pPatchManagementInstallationInfo.IgnoreProxyPatchManagementEnableState, "{160301DE-306A-4ADE-8A47-BC5790AF0486}");
                                if (!retVal.Success)
                                {
                                    Log4cplus.ERROR_LogMessage("Failed to uninstall patch management");
                                    pPatchManagementInstallationInfo.CommandStatus = retVal;
                                }
                                else
                                {
                                    Log4cplus.INFO_LogMessage("The LANDETRO patch management agent was uninstalled successfully");
                                    pPatchManagementInstallationInfo.CommandStatus = retVal;
                                }
                                break;
                            default:
                                Log4cplus.WARN_LogMessage(string.Format("Unknown type of command accepted {0}", pPatchManagementInstallationInfo.CommandType.ToString()));
                                // Reached only for a command type outside the two handled kinds;
                                // this error becomes the task status.
                                retVal.SetError(0, string.Format("Unknown type of command accepted {0}", pPatchManagementInstallationInfo.CommandType.ToString()));
                                pPatchManagementInstallationInfo.CommandStatus = retVal;
                                break;
                        }

                        // Removal also refreshes the installed state, so the next task is judged
                        // against the outcome of this one.
                        retVal = RemoveCompletedTaskFromQueue();
                        if (!retVal.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to remove completed task from the queue");
                            break;
                        }
                    }
                } while (bHasTask && m_bIsThreadOnLine);
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        protected Error GetInstallTaskFromQueue(ref PatchManagementInstallationInfo a_pPatchManagementInstallationInfo, ref bool a_bHasTask, ref bool a_IsNeedToRunTask)
        {
            // Peeks at Last without removing it, so enqueuers can still merge into the task while
            // it runs. A task whose kind matches the current status is reported as not needing a
            // run. Otherwise the status moves to the matching in-progress value.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            a_IsNeedToRunTask = false;
            try
            {
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    if (m_pCommandQueue.Count == 0)
                    {
                        a_bHasTask = false;
                        a_pPatchManagementInstallationInfo = null;
                        a_IsNeedToRunTask = false;
                        return retVal;
                    }

                    a_pPatchManagementInstallationInfo = m_pCommandQueue.Last.Value;
                    a_bHasTask = true;
                    // Example: an uninstall fails and the agent is still found installed, so the
                    // status is eInstalled. A queued install behind that uninstall is then skipped
                    // here.
                    if (a_pPatchManagementInstallationInfo.CommandType == PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement &&
                        m_eCurrentInstallationStatus == eInstallationStatus.eInstalled)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("No need to run the task current state {0}", m_eCurrentInstallationStatus.ToString()));
                        a_IsNeedToRunTask = false;
                        return retVal;
                    }
        
                    if (a_pPatchManagementInstallationInfo.CommandType == PatchManagementInstallationInfo.eCommandType.eUnInstallPatchManagement &&
                        m_eCurrentInstallationStatus == eInstallationStatus.eUnInstalled)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("No need to run the task current state {0}", m_eCurrentInstallationStatus.ToString()));
                        a_IsNeedToRunTask = false;
                        return retVal;
                    }
                    if (a_pPatchManagementInstallationInfo.CommandType == PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement)
                    {
                        // Only the worker sets the in-progress values. They last until
                        // RemoveCompletedTaskFromQueue reads the state again.
                        m_eCurrentInstallationStatus = eInstallationStatus.eInstallInProgress;
                    }
                    if (a_pPatchManagementInstallationInfo.CommandType == PatchManagementInstallationInfo.eCommandType.eUnInstallPatchManagement)
                    {
                        m_eCurrentInstallationStatus = eInstallationStatus.eUnInstallInProgress;
                    }
                }

                // Set after the lock is released. The early returns above leave it false.
                a_IsNeedToRunTask = true;
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        protected Error RemoveCompletedTaskFromQueue()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            bool bLandetroPatchManagementInstalled = false;
            try
            {
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    // Callers reach this only after GetInstallTaskFromQueue returned a task, so
                    // Last is present. On an empty list the access throws and the error is
                    // returned.
                    PatchManagementInstallationInfo pTemp = m_pCommandQueue.Last.Value;

                    m_pCommandQueue.RemoveLast();
                    // Waiters are released as soon as the task leaves the list. Their result comes
                    // from the task's status, not from the state refreshed below.
                    retVal = pTemp.SetCompletedEventToList();
                    if (!retVal.Success)
                    {
                        Log4cplus.WARN_LogMessage("Failed to Set Completed Event");
                        retVal.Reset();
                    }

                    // A validation failure counts as uninstalled, because the validator forces the
                    // flag to false. Removal, signalling and the status update all happen under
                    // one lock.
                    retVal = ValidatePatchManagementInstallationState(ref bLandetroPatchManagementInstalled);
                    if (!retVal.Success)
                    {
                        Log4cplus.WARN_LogMessage("Failed to  validate patch management installation stat");
                        retVal.Reset();
                    }

                    if (!bLandetroPatchManagementInstalled)
                    {
                        m_eCurrentInstallationStatus = eInstallationStatus.eUnInstalled;
                    }
                    else
                    {
                        m_eCurrentInstallationStatus = eInstallationStatus.eInstalled;
                    }

                }

            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        /// <summary>
        /// Install patch management handler
        /// </summary>
        protected Error InstallPatchManagement(Handler a_Handler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            bool bIsNeedEnableLandetroLog = false;
            try
            {
                PatchManagementHelper pPatchManagementHelper = new PatchManagementHelper();
                // A failure to read the log setting only disables that logging; the install still
                // goes ahead.
                retVal = pPatchManagementHelper.IsNeedEnableLandetroLog("PatchManagementHandler", ref bIsNeedEnableLandetroLog);
                if (!retVal.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to read is need enable landetro log");
                    bIsNeedEnableLandetroLog = false;
                    retVal.Reset();
                }

                // The helper is handed the stop event and may replace m_pPatchManagementInterface
                // through the ref argument. Its error is returned as the install result.
                retVal = pPatchManagementHelper.PreparePatchManagementEnvironment(m_pStopEvent, bIsNeedEnableLandetroLog, ref m_pPatchManagementInterface, a_Handler);
                if (!retVal.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to prepare patch management environment");
                }
                else
                {
                    // Check is need to stop.
                    if (!m_bIsThreadOnLine)
                    {
                        // Stop ran during preparation: the interface is marked not initialized,
                        // and the success result is still returned, so the task status reads as
                        // success.
                        Log4cplus.WARN_LogMessage("Stop event occurred");
                        m_bIsPatchManagementInterfaceInitialized = false;
                        return retVal;
                    }
                    lock (m_pInitPatchManagementInterfaceSynchronization)
                    {
                        m_bIsPatchManagementInterfaceInitialized = true;
                    }
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        protected Error UnInitializePatchManagement(bool a_bIgnoreRelayServerPatchManagementEnableState, string a_PatchManagementProductGuid)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error retVal = new Error();
            try
            {
                PatchManagementHelper pPatchManagementHelper = new PatchManagementHelper();
                // Runs with whatever interface the engine holds at that moment, using the ignore
                // flag and the product identifier from HandleInstallEvent.
                retVal = pPatchManagementHelper.UnInitializePatchManagement(m_pPatchManagementInterface, a_PatchManagementProductGuid, a_bIgnoreRelayServerPatchManagementEnableState);
                if (!retVal.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to uninitialized patch management");
                }

                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    // Cleared whether or not the helper succeeded; the helper's error is still
                    // returned.
                    m_bIsPatchManagementInterfaceInitialized = false;
                }
            }
            catch (Exception ex)
            {
                retVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(retVal.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                // Releases only the interface and clears the field, so a second call does nothing.
                // It neither stops the worker nor closes the events. An exception is logged with
                // the last Win32 error code and is not rethrown.
                if (m_pPatchManagementInterface != null)
                {
                    m_pPatchManagementInterface.Dispose();
                    m_pPatchManagementInterface = null;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion

        #region External Interface

        /// <summary>
        /// Getter for the patch management interface.
        /// </summary>
        public PatchManagementInterface PatchManagementInterface
        {
            get
            {
                // Read without the lock. It is null before the interface is created and after
                // Dispose.
                return m_pPatchManagementInterface;
            }
        }

        /// <summary>
        /// Written by DecideAndSetPLandetroAddress and cleared by SetLandetroAgentToDefaultServer. It is read
        /// under the lock so callers see a consistent value.
        /// </summary>
        public bool IsLandetroAgentSetToProxy
        {
            get
            {
                bool bLandetroAgentSetToProxy = false;
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    bLandetroAgentSetToProxy = m_bIsLandetroAgentSetToProxy;
                }

                return bLandetroAgentSetToProxy;
            }
        }

        public bool DownloadPatchesFromInternet
        {

            // Written by SetRelaySetting and read under the lock. It is also read from locked code
            // in DecideAndSetPLandetroAddress, which works because the lock is reentrant.
            get
            {
                bool bDownloadPatchesFromInternet = false;
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    bDownloadPatchesFromInternet = m_bDownloadPatchesFromInternet;
                }

                return bDownloadPatchesFromInternet;
            }
        }

        #endregion
    }
}
