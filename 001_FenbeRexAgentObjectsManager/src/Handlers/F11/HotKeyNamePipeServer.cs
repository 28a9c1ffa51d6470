using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Handlers.F11
{
    /// <summary>
    /// Accepts hot key connections on a named pipe in a background thread and queues each connected
    /// server pipe handle for a consumer. Init must be called before Start, and Stop releases any
    /// handles still queued.
    /// </summary>
    class HotKeyNamePipeServer
    {
        /// <summary>  sleep time before try again to create name pipe if failed </summary>
        protected const int CAN_NOT_CREATE_PIPE_SLEEP_TIME = 1000 * 30;
        /// <summary> Thread to hold the name pipe server loop </summary>
        protected Thread m_pNamePipeServerThread;
        /// <summary> Name Pipe full path </summary>
        protected string m_szHotKeyPipeName = @"\\.\pipe\FenberexHotKeyPipe";
        /// <summary> the server side of the Hot Key Pipe handle </summary>
        protected IntPtr m_oHotKeyServerPipe = IntPtr.Zero;
        /// <summary> Logical no managed interface Event used for pipe creation and conversation </summary>
        protected UnmanagedNamePipeUtility m_oUnmangedNamePipeUtility;
        /// <summary> true if HotKey Thread is run state </summary>
        protected bool m_bIsHotKeyThreadOnLine;
        /// <summary>This object is used to synchronize access to internal members</summary>
        protected object m_pSynchronizationObject;
        /// <summary> HotKey queue pipe handle </summary>
        protected Queue<IntPtr> m_pHotKeyQueueEventPipe;
        /// <summary>An event that is set when a new pipe is connected </summary>
        protected AutoResetEvent m_NewPipeConnectEvent;
        /// <summary>An event that is set when the Stop method is called </summary>
        protected AutoResetEvent m_StopEvent;

        /// <summary>
        /// Init the name pipe server
        /// </summary>
        /// <param name="a_oUnmangedNamePipeUtility">Logical unmanaged name pipe utility</param>
        /// <param name="a_StopEvent">Shut down event handle</param>
        /// <param name="a_NewPipeConnectEvent"> New pipe connection event handle</param> 
        /// <returns>true if success, false otherwise</returns>
        public virtual bool Init(UnmanagedNamePipeUtility a_oUnmangedNamePipeUtility, AutoResetEvent a_StopEvent, AutoResetEvent a_NewPipeConnectEvent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            String szErrorMsg = string.Empty;
            try
            {
                m_oUnmangedNamePipeUtility = a_oUnmangedNamePipeUtility;
                m_NewPipeConnectEvent = a_NewPipeConnectEvent;
                m_StopEvent = a_StopEvent;
                m_pSynchronizationObject = new object();
                // The thread is created here but started only by Start, so a second Start on the
                // same instance throws and returns false.
                m_pNamePipeServerThread = new Thread(new ThreadStart(Run));
                m_pHotKeyQueueEventPipe = new Queue<IntPtr>();
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage("Exception: Occurred error Code " +
                                            Marshal.GetLastWin32Error().ToString() +
                                            ", System Description " + ex.Message);
                bRetVal = false;
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// run the name pipe server
        /// </summary>
        /// <returns>true if success, false otherwise</returns>
        public virtual bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            String szErrorMsg = string.Empty;
            try
            {
                // The flag is set before the thread starts, so the do/while loop in Run sees it as
                // true on its first check.
                m_bIsHotKeyThreadOnLine = true;
                m_pNamePipeServerThread.Start();
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage("Exception: Occurred error Code " +
                                            Marshal.GetLastWin32Error().ToString() +
                                            ", System Description " + ex.Message);
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Stop the HotKey Name Pipe
        /// </summary>
        /// <returns>true if success, false otherwise</returns>
        public virtual bool Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            String szErrorMsg = string.Empty;
            try
            {
                // Clearing the flag first makes Run leave its loop after the current connection
                // attempt instead of queuing another handle.
                m_bIsHotKeyThreadOnLine = false;
                // Pipes are released before the join so a thread blocked on the current server
                // pipe has a chance to return before the one second wait below.
                bRetVal = FreePipeResources();
                if (!bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to free name pipe resources"));
                    bRetVal = false;
                }
                // The join only happens while the thread is Running. A thread blocked in a wait
                // reports WaitSleepJoin, so it is neither joined nor aborted here.
                if (m_pNamePipeServerThread.ThreadState == ThreadState.Running)
                {
                    if (!m_pNamePipeServerThread.Join(1000))
                    {
                        // Abort is used only when the thread is still running after one second,
                        // and the call returns false in that case.
                        m_pNamePipeServerThread.Abort();
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to stop Server pipe thread, need to call abort"));
                        bRetVal = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage("Exception: Occurred error Code " +
                                            Marshal.GetLastWin32Error().ToString() +
                                            ", System Description " + ex.Message);
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }
        /// <summary>
        /// thread method that called on Start in order to create name pipe server
        /// </summary>
        protected virtual void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error objError = new Error();
            String szCanNotCreatePipeErrorMessage = string.Empty;
            String szFailedToCreatePipeErrorMessage = string.Empty;
            String szFailedWaitRespErrorMessage = string.Empty;
            bool bPipeCreated = false;
            m_oHotKeyServerPipe = IntPtr.Zero; ;
            do
            {
                try
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Start HotKey Server pipe"));

                    // Stop frees the current pipe under the same lock, so a pipe is created only
                    // while the server is online, and never freed while it is being created.
                    lock (m_pSynchronizationObject)
                    {
                        if (!m_bIsHotKeyThreadOnLine)
                        {
                            break;
                        }

                        // A failure to allocate the unmanaged pipe object ends the thread entirely,
                        // and it is not retried.
                        if (!m_oUnmangedNamePipeUtility.CreateNamePipeUnmanagedObject(ref m_oHotKeyServerPipe).Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to create unmanaged name pipe object"));
                            break;
                        }

                        bPipeCreated = m_oUnmangedNamePipeUtility.CreatePipe(m_oHotKeyServerPipe, m_szHotKeyPipeName, true).Success;
                    }

                    if (!bPipeCreated)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Can not create pipe: {0}, Error Code {1}",
                                   m_szHotKeyPipeName, ExternCalls.GetLastError()));
                        // This waits up to 30 seconds (1000 * 30 ms) before retrying, but returns
                        // early if the stop event is set. The stop event is an AutoResetEvent, so
                        // this wait consumes that signal.
                        m_StopEvent.WaitOne(CAN_NOT_CREATE_PIPE_SLEEP_TIME); 
                        continue;
                    }

                    Log4cplus.INFO_LogMessage(string.Format("Info: HotKey server pipe wait for connection"));

                    // When the wait fails, the loop retries with the same handle, and that handle
                    // is passed back to CreateNamePipeUnmanagedObject by ref.
                    if (!m_oUnmangedNamePipeUtility.WaitForConnection(m_oHotKeyServerPipe).Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to Wait For Connection"));
                        continue;
                    }
                    // This check comes after the connection returns, so a connection accepted
                    // during shutdown is not queued and is left in m_oHotKeyServerPipe for
                    // FreePipeResources.
                    if (!m_bIsHotKeyThreadOnLine)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: Stop event occurred"));
                        break;
                    }

                    Log4cplus.DEBUG_LogMessage(string.Format("New HotKey Event Happened"));

                    // queue the hot key pipe handle
                    lock (m_pSynchronizationObject)
                    {
                        // Ownership of the handle moves to the queue, and the field is zeroed so
                        // FreePipeResources never releases the handle both here and in the queue.
                        m_pHotKeyQueueEventPipe.Enqueue(m_oHotKeyServerPipe);
                        m_oHotKeyServerPipe = IntPtr.Zero;
                    }
                    // One Set may cover several queued handles, because AutoResetEvent does not
                    // count signals. Consumers should drain the queue by QueueCount instead of
                    // taking one handle per signal.
                    m_NewPipeConnectEvent.Set();    // signal new pipe event

                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage("Exception: Occurred error Code " +
                                             Marshal.GetLastWin32Error().ToString() +
                                             ", System Description " + ex.Message);
                }
            }
            while (m_bIsHotKeyThreadOnLine);
            Log4cplus.INFO_LogMessage(string.Format("Info: HotKey Server pipe is stooped"));
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Release all allocated pipe resources in use
        /// </summary>
        /// <return>true of success , false otherwise</return>
        protected bool FreePipeResources()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            String szErrorMag = string.Empty;
            IntPtr[] arrHotKeyHandle = null;
            try
            {
                lock (m_pSynchronizationObject)
                {
                    // The queued handles only get ReleaseResources, while the current server pipe
                    // also gets DeletePipe first.
                    arrHotKeyHandle = m_pHotKeyQueueEventPipe.ToArray();
                    for (int iIndex = 0; iIndex < arrHotKeyHandle.Length; ++iIndex)
                    {
                        if (IntPtr.Zero != arrHotKeyHandle[iIndex])
                        {
                            m_oUnmangedNamePipeUtility.ReleaseResources(arrHotKeyHandle[iIndex]);
                            arrHotKeyHandle[iIndex] = IntPtr.Zero;
                        }
                    }
                    m_pHotKeyQueueEventPipe.Clear();

                    if (IntPtr.Zero != m_oHotKeyServerPipe)
                    {
                        m_oUnmangedNamePipeUtility.DeletePipe(m_oHotKeyServerPipe);
                        m_oUnmangedNamePipeUtility.ReleaseResources(m_oHotKeyServerPipe);
                        m_oHotKeyServerPipe = System.IntPtr.Zero;
                    }

                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage("Exception: Occurred error Code " +
                                            Marshal.GetLastWin32Error().ToString() +
                                            ", System Description " + ex.Message);
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }
        /// <summary>
        /// Dequeue the next connected hot key pipe handle from the queue
        /// </summary>
        /// <returns>the next hot key pipe handle in the queue </returns>
        public virtual IntPtr Dequeue
        {
            get
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                IntPtr nextHotKeyServerPipeHandle = IntPtr.Zero;
                lock (m_pSynchronizationObject)
                {
                    // Queue.Dequeue throws InvalidOperationException on an empty queue, so callers
                    // should check QueueCount first. The count and the dequeue are not under a
                    // single lock.
                    nextHotKeyServerPipeHandle = m_pHotKeyQueueEventPipe.Dequeue();
                }
                Log4cplus.DEBUG_LogMessage("Leave");
                return nextHotKeyServerPipeHandle;
            }
        }

        /// <summary>
        /// Get the number of object in the queue
        /// </summary>
        /// <returns>the current queue size</returns>
        public virtual int QueueCount
        {
            get
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                int nQueueCount = 0;
                lock (m_pSynchronizationObject)
                {
                    nQueueCount = m_pHotKeyQueueEventPipe.Count;
                }
                Log4cplus.DEBUG_LogMessage("Leave");
                return nQueueCount;
            }
        }
    }
}
