/*
 * Starts a process in a chosen user session from a worker thread, connects to that process's named
 * pipe, sends it a data object, and then waits for either a stop request or an exit notice.
 * Callers construct the object, call Init and SetProcessInitializationValues, then Start. Run then
 * executes on the worker and calls the derived LaunchThread, which uses LaunchProcess and
 * HandleCommunication. The worker waits on two events: Stop sets m_pStopEvent, and Notify, reached
 * through the PopUpManager registration made in Run, sets m_pClientEvent. When Run ends it sets
 * m_ThreadCompletedEvent, which SynchronizeCompletion waits on.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject;
using FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;

namespace FenbeRex.AgentObjectsManager.NamePipeCommunication
{
    public abstract class BaseNamePipeCommunicationThread : IObserver, IDisposable
    {
        /// <summary>
        /// Set only after both the process utility and the pipe wrapper initialize successfully; a
        /// later Init call then only logs a warning and returns its freshly created Error.
        /// </summary>
        protected bool m_bIsInitialized;
        /// <summary>
        /// Created in Init and released in Dispose; it is null before Init, so LaunchProcess and
        /// both handlers depend on Init having succeeded first.
        /// </summary>
        protected NamePipeCommunicationWrapper m_pNamePipeCommunicationWrapper;
        /// <summary>
        /// The message sent over the pipe; HandleSessionUtilitiesExit passes it by ref to
        /// ReceiveMessage, so the stored object can be replaced by the reply.
        /// </summary>
        protected BaseNamePipeDataObject m_pNamePipeDataObject;
        /// <summary>
        /// Built around Run in the constructor; a Thread can be started once, so Start works only
        /// one time per instance.
        /// </summary>
        protected Thread m_pWorkerThread;
        protected CreateProcessInSessionUtility m_oCreateProcessInSessionUtility;
        /// <summary>
        /// Signalled by Stop; it is wait index 0 in HandleCommunication.
        /// </summary>
        protected AutoResetEvent m_pStopEvent;
        /// <summary>
        /// Signalled by Notify; it is wait index 1 in HandleCommunication.
        /// </summary>
        protected AutoResetEvent m_pClientEvent;
        /// <summary>
        /// Set in Run's finally block when the worker finishes; SynchronizeCompletion waits on it
        /// as index 1.
        /// </summary>
        protected AutoResetEvent m_ThreadCompletedEvent;
        /// <summary>
        /// Written by Stop and Notify from the caller's thread and by HandleCommunication on the
        /// worker, which overwrites it from the signalled event before acting on it.
        /// </summary>
        protected eSessionManagementCommands m_eSessionManagementCommands;
        protected string m_szCommandLine;
        /// <summary>
        /// Stays UInt32.MaxValue until SetProcessInitializationValues stores a session;
        /// NamePipeCommunicationThreadList matches threads by this value.
        /// </summary>
        protected uint m_iSessionID = UInt32.MaxValue;
        /// <summary>
        /// Passed unchanged to CreateProcessInSession; the patch-management Init passes the same
        /// value.
        /// </summary>
        protected int m_iRunAsSystemUser = 2;

        /// <summary>
        /// Builds the worker thread and the three events but starts nothing; an exception here is
        /// only logged, leaving the remaining fields unset.
        /// </summary>
        public BaseNamePipeCommunicationThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            ThreadStart pThreadStart;
            try
            {
                m_pNamePipeCommunicationWrapper = null;
                pThreadStart = new ThreadStart(this.Run);
                m_pWorkerThread = new Thread(pThreadStart);
                m_oCreateProcessInSessionUtility = CSingleton<CreateProcessInSessionUtility>.CreateInstance();
                m_pStopEvent = new AutoResetEvent(false);
                m_pClientEvent = new AutoResetEvent(false);
                m_ThreadCompletedEvent = new AutoResetEvent(false);
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                    Marshal.GetLastWin32Error(),
                    ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// The finalizer only logs; the pipe wrapper and the process utility are released only
        /// through Dispose.
        /// </summary>
        ~BaseNamePipeCommunicationThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Order matters: the process utility is initialized first, then the pipe wrapper with the
        /// pipe name and the data object's runtime type. The instance is marked initialized only
        /// when both succeed. A failure leaves the wrapper created but uninitialized, and
        /// m_bIsInitialized stays false.
        /// </summary>
        public virtual Error Init(BaseNamePipeDataObject a_pNamePipeDataObject, string a_szPipieName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                if (m_bIsInitialized)
                {
                    Log4cplus.WARN_LogMessage(
                        string.Format("Warning: the object already initialized"));
                }
                else
                {
                    m_pNamePipeDataObject = a_pNamePipeDataObject;
                    m_pNamePipeCommunicationWrapper = new NamePipeCommunicationWrapper();
                    pError = m_oCreateProcessInSessionUtility.Init();
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(
                            "Failed to init create process in session utility");
                    }
                    else
                    {
                        // GetType passes the concrete runtime type of the data object, not
                        // BaseNamePipeDataObject.
                        pError = m_pNamePipeCommunicationWrapper.Init(a_szPipieName, a_pNamePipeDataObject.GetType());
                        if (!pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(
                                "Failed to init name pipe communication wrapper object");
                        }
                        else
                        {
                            // Replaces the stop event created in the constructor with a fresh
                            // unsignalled one, so a Set made on the old event before this point
                            // does not reach the worker.
                            m_pStopEvent = new AutoResetEvent(false);
                            m_bIsInitialized = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Only stores the values; LaunchProcess reads them on the worker, so this must run before
        /// Start.
        /// </summary>
        public Error SetProcessInitializationValues(string a_szCommandLine, uint a_iSessionID, int a_iRunAsSystemUser)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            var pError = new Error();
            try
            {
                m_szCommandLine = a_szCommandLine;
                m_iSessionID = a_iSessionID;
                m_iRunAsSystemUser = a_iRunAsSystemUser;
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Starts Run on the worker thread and returns at once. A second call throws
        /// ThreadStateException, which is reported through the returned Error.
        /// </summary>
        public Error Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                m_pWorkerThread.Start();
                Log4cplus.DEBUG_LogMessage(string.Format(
                    "Name pipe client thread launched successfully"));
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Records the exit command, signals the stop event, and then waits up to one second for
        /// the worker. A worker still running after that is only logged; it is not aborted, and the
        /// Error keeps its initial state.
        /// </summary>
        public Error Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                Log4cplus.INFO_LogMessage("Name pipe client thread received stop comman");
                m_eSessionManagementCommands = eSessionManagementCommands.eSendExitCommmandToSessionUtilities;
                m_pStopEvent.Set();
                if (m_pWorkerThread.Join(1000) == false)
                {
                    Log4cplus.WARN_LogMessage(
                        "The Name pipe client thread was not responds to stop command");
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        public Error SynchronizeCompletion(AutoResetEvent a_pFenberexAgentStopEvent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            // WaitAny returns the index of the handle that fired, so this array order fixes what 0
            // and 1 mean below.
            AutoResetEvent[] pWaitHandles = {
                a_pFenberexAgentStopEvent,
                m_ThreadCompletedEvent
            };
            int iEvent = 0;
            try
            {
                // Blocks with no timeout. Index 0 (the caller's stop event) is reported as an
                // error and triggers Stop; index 1 means Run has already finished.
                iEvent = WaitHandle.WaitAny(pWaitHandles);
                switch (iEvent)
                {
                    case 0:
                        pError.SetError(0, "Stop event occurred");
                        Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                        Stop();
                        break;
                    case 1:
                        Log4cplus.INFO_LogMessage("The update and scan operation completed");
                        break;
                    default:
                        pError.SetError(0, "The operation received timeout event");
                        Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                        break;
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Worker entry point. It registers this object with PopUpManager for the pop-up exit
        /// event, so Notify can wake the worker, and then runs the derived LaunchThread. In finally
        /// it deregisters and then sets m_ThreadCompletedEvent, releasing SynchronizeCompletion
        /// whether LaunchThread succeeded or not.
        /// </summary>
        private void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            PopUpManager pPopUpManager = null;
            try
            {
                pPopUpManager = CSingleton<PopUpManager>.CreateInstance();
                pPopUpManager.Register(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);

                // The Error from LaunchThread is only logged; Run returns nothing to the thread's
                // starter.
                pError = LaunchThread();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(
                        string.Format("Failed to Launch thread"));
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            finally
            {
                try
                {
                    pPopUpManager.DeRegister(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);
                    m_ThreadCompletedEvent.Set();
                }
                catch (Exception ex)
                {
                    pError.SetError(ex);

                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                }                                   
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected abstract Error LaunchThread();

        /// <summary>
        /// Creates the process in m_iSessionID with m_szCommandLine, connects to the pipe server,
        /// and sends the current data object. Each step runs only if the previous one succeeded, so
        /// the returned Error belongs to the first failing step.
        /// </summary>
        protected Error LaunchProcess()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            uint iProcessID = 0;
            try
            {
                iProcessID = m_oCreateProcessInSessionUtility.CreateProcessInSession(
                    m_iSessionID, m_szCommandLine, m_iRunAsSystemUser);
                // CreateProcessInSession signals failure by returning UInt32.MaxValue rather than
                // an Error, so that value is turned into one here.
                if (iProcessID == UInt32.MaxValue)
                {
                    pError.SetError(0, string.Format("Failed to crate process in session {0}, command line: {1}",
                     m_iSessionID,
                     m_szCommandLine));
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Process created successfully\nPID: {0}\nsession {1}\ncommand line: {2}",
                        iProcessID,
                        m_iSessionID,
                        m_szCommandLine));

                    // Connects as a client to the pipe name given in Init, after the process has
                    // been created.
                    pError = m_pNamePipeCommunicationWrapper.ConnectToPipeServer();
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(
                            string.Format("Failed to connect to pipe Server {0}, System Error {1}",
                            m_pNamePipeCommunicationWrapper.PipeName,
                            Marshal.GetLastWin32Error()));
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(
                            string.Format("Connected to the pipe server {0} successfully",
                            m_pNamePipeCommunicationWrapper.PipeName));

                        pError = m_pNamePipeCommunicationWrapper.BroadcastMessage(m_pNamePipeDataObject);
                        if (!pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(
                                string.Format("Failed to send  message through pipe {0},System Error {1}",
                                m_pNamePipeCommunicationWrapper.PipeName,
                                Marshal.GetLastWin32Error()));
                        }
                        else
                        {
                            Log4cplus.INFO_LogMessage(
                                string.Format("Send the object  data to the pipe server {0}",
                                m_pNamePipeCommunicationWrapper.PipeName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Loops on the stop and client events until bExit becomes true. On each wake it sets
        /// m_eSessionManagementCommands from the event index and then acts on it. A stop sends
        /// ProcessExit through HandleStopEvent and ends the loop. A client event asks for status
        /// through HandleSessionUtilitiesExit, which decides whether to continue. Example: Notify
        /// fires and the reply is ProcessOnLine, so bExit stays false and the worker waits again; a
        /// later reply of ProcessExit sets it true and the method returns.
        /// </summary>
        protected Error HandleCommunication()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            bool bExit = false;
            int iEvent = 0;
            try
            {
                WaitHandle[] pWaitHandles = {
                    m_pStopEvent,
                    m_pClientEvent
                };
                do
                {
                    iEvent = WaitHandle.WaitAny(pWaitHandles);
                    switch (iEvent)
                    {
                        case 0:
                            m_eSessionManagementCommands = eSessionManagementCommands.eSendExitCommmandToSessionUtilities;
                            Log4cplus.INFO_LogMessage(string.Format("Stop event occurred"));
                            break;
                        case 1:
                            m_eSessionManagementCommands = eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities;
                            Log4cplus.INFO_LogMessage(string.Format("The process need to be exit"));
                            break;
                        default:
                            Log4cplus.INFO_LogMessage(
                                string.Format("Wait timeout event occurred send close event to the process"));
                            m_eSessionManagementCommands = eSessionManagementCommands.eSendExitCommmandToSessionUtilities;
                            break;
                    }

                    switch (m_eSessionManagementCommands)
                    {
                        case eSessionManagementCommands.eSendExitCommmandToSessionUtilities:
                            // HandleStopEvent does not change bExit; the assignment below decides
                            // the exit.
                            pError = HandleStopEvent(ref bExit);
                            if (!pError.Success)
                            {
                                Log4cplus.ERROR_LogMessage(
                                    string.Format("Failed to handle stop event"));
                            }
                            // Set after HandleStopEvent, so the loop ends even when sending the
                            // exit message failed.
                            bExit = true;
                            break;
                        case eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities:
                            pError = HandleSessionUtilitiesExit(ref bExit);
                            if (!pError.Success)
                            {
                                Log4cplus.ERROR_LogMessage(
                                    string.Format("Failed to handle session utilities exit"));
                            }
                            break;
                    }
                } while (bExit == false);
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Sends the object with status RequestStatus, then reads the reply and compares its status
        /// case-insensitively. ProcessOnLine sets the flag false and ProcessExit sets it true, and
        /// a send or receive failure also sets it true. Any other status leaves the flag unchanged;
        /// coming from HandleCommunication that value is false, so the loop keeps waiting.
        /// </summary>
        protected Error HandleSessionUtilitiesExit(ref bool a_SessionUtilitiesAsExit)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                m_pNamePipeDataObject.CurrentStatus = "RequestStatus";
                pError = m_pNamePipeCommunicationWrapper.BroadcastMessage(m_pNamePipeDataObject);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(
                        string.Format("Failed to broadcast message"));
                    a_SessionUtilitiesAsExit = true;
                }
                else
                {
                    pError = m_pNamePipeCommunicationWrapper.ReceiveMessage(ref m_pNamePipeDataObject);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(
                            string.Format("Failed to receive message"));
                        a_SessionUtilitiesAsExit = true;
                    }
                    else if (m_pNamePipeDataObject.CurrentStatus.ToLower() == "ProcessOnLine".ToLower())
                    {
                        a_SessionUtilitiesAsExit = false;
                    }
                    else if (m_pNamePipeDataObject.CurrentStatus.ToLower() == "ProcessExit".ToLower())
                    {
                        Log4cplus.INFO_LogMessage(
                            string.Format("The session utilities need to be exit"));
                        a_SessionUtilitiesAsExit = true;
                    }
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Sends ProcessExit to the process over the pipe without waiting for a reply and without
        /// touching the flag, which HandleCommunication sets to true itself.
        /// </summary>
        protected Error HandleStopEvent(ref bool a_SessionUtilitiesAsExit)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                m_pNamePipeDataObject.CurrentStatus = "ProcessExit";

                Log4cplus.INFO_LogMessage(
                    string.Format("Send close command to the process {0}", m_pNamePipeDataObject.CurrentStatus));

                pError = m_pNamePipeCommunicationWrapper.BroadcastMessage(m_pNamePipeDataObject);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(
                        string.Format("Failed to broadcast message"));
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        public uint SessionID
        {
            get { return m_iSessionID; }
        }

        /// <summary>
        /// False when the worker thread is null or not running, which includes a thread that was
        /// created but never started.
        /// </summary>
        public bool IsLive
        {
            get
            {
                var bLive = true;
                try
                {
                    if (m_pWorkerThread != null && m_pWorkerThread.IsAlive)
                        bLive = true;
                    else
                        bLive = false;
                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                        Marshal.GetLastWin32Error(),
                        ex.Message));

                    bLive = false;
                }
                return bLive;
            }
        }

        public BaseNamePipeDataObject NamePipeDataObject
        {
            get { return m_pNamePipeDataObject; }
            set { m_pNamePipeDataObject = value; }
        }

        /// <summary>
        /// IObserver callback reached through the registration made in Run. It ignores its
        /// arguments, records the received-exit command, and wakes HandleCommunication through the
        /// client event.
        /// </summary>
        public void Notify(long DeviceId, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                Log4cplus.INFO_LogMessage(
                    string.Format("Info: Notify event occurred: {0}", eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities.ToString()));
                m_eSessionManagementCommands = eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities;
                m_pClientEvent.Set();
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                    Marshal.GetLastWin32Error(),
                    ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Disposes the process utility and the pipe wrapper and nulls each one, so a second call
        /// skips both. It neither stops the worker nor closes the events;
        /// NamePipeCommunicationThreadList.Stop calls Stop before Dispose.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                if (m_oCreateProcessInSessionUtility != null)
                {
                    m_oCreateProcessInSessionUtility.Dispose();
                    m_oCreateProcessInSessionUtility = null;
                }
                if (null != m_pNamePipeCommunicationWrapper)
                {
                    m_pNamePipeCommunicationWrapper.Dispose();
                    m_pNamePipeCommunicationWrapper = null;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                    Marshal.GetLastWin32Error(),
                    ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
