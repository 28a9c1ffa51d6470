using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentWorker.Common;
using FenbeRex.AgentWorker.Visitors;

namespace FenbeRex.AgentWorker
{
    /// <summary>
    /// The agent's incoming message queue: the poller and the internal sources enqueue, one worker
    /// thread hands each item to the compiler registered for its method. While the blocking flag
    /// is set (an upgrade is running) the items wait in the queue and run once it is cleared.
    /// </summary>
    public class HandleAgentMsgQMgr
    {
        private const int STOP_TIMEOUT = 5 * 1000;

        private Dictionary<IncomingMessageMethod, AgentCompiler> m_AgentCompiler = new Dictionary<IncomingMessageMethod, AgentCompiler>();
        private Queue<KeyValueConnSource> m_MsgQueue = new Queue<KeyValueConnSource>();
        private object m_Guard = new object();
        /// <summary>
        /// This is an auto-reset event. Several Enqueue calls before the thread wakes leave a
        /// single signal, so Run drains the whole queue on each wake.
        /// </summary>
        private AutoResetEvent m_MsgEnqueueSignal = new AutoResetEvent(false);
        private ManualResetEvent m_StopSignal = new ManualResetEvent(false);
        /// <summary>Set while execution is allowed, reset while the blocking flag is raised.</summary>
        private ManualResetEvent m_ExecuteAllowedSignal = new ManualResetEvent(true);
        private Thread m_MainThread;

        public Dictionary<IncomingMessageMethod, AgentCompiler> AgentCompiler
        {
            get { return m_AgentCompiler; }
        }

        public bool Listen()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                // A second Listen only logs and still returns true; no second thread is started.
                if (m_MainThread != null)
                {
                    Log4cplus.WARN_LogMessage("Warning: The messages handler is already listening");
                }
                else
                {
                    // The stop signal is manual-reset and stays set after Stop. It has to be
                    // cleared here, or a restarted thread would exit at once.
                    m_StopSignal.Reset();
                    m_MainThread = new Thread(new ThreadStart(Run));
                    m_MainThread.IsBackground = true;
                    m_MainThread.Start();
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }

        public bool Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                m_StopSignal.Set();
                if (m_MainThread != null && !m_MainThread.Join(STOP_TIMEOUT))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Stop Thread timeout = {0} abort thread ", STOP_TIMEOUT));
                    m_MainThread.Abort();
                    bRes = false;
                }
                // The field is cleared even after a timed-out join, so a later Listen starts a new
                // thread.
                m_MainThread = null;
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }

        /// <summary>
        /// A null message is refused with false. The signal is set only after the lock is released,
        /// so the woken thread can take the item at once.
        /// </summary>
        public bool Enqueue(ref KeyValueConnSource pKeyValConnSource)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            if (pKeyValConnSource == null)
            {
                Log4cplus.ERROR_LogMessage("Error: Null message was not enqueued");
                bRes = false;
            }
            else
            {
                lock (m_Guard)
                {
                    m_MsgQueue.Enqueue(pKeyValConnSource);
                }
                m_MsgEnqueueSignal.Set();
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }

        /// <summary>
        /// Takes the oldest message; pKeyValConnSource is null when the queue is empty.
        /// </summary>
        public bool Dequeue(ref KeyValueConnSource pKeyValConnSource)
        {
            lock (m_Guard)
            {
                // Always returns true; an empty queue is reported through a null out value only.
                pKeyValConnSource = m_MsgQueue.Count > 0 ? m_MsgQueue.Dequeue() : null;
            }
            return true;
        }

        /// <summary>
        /// While blocked, Run waits between messages and items keep queuing. Clearing the flag
        /// resumes the drain with the oldest item.
        /// </summary>
        public bool SetMessagesBlockingExecuteFlag(bool a_bBlockingExecuteFlag)
        {
            Log4cplus.INFO_LogMessage(String.Format("Info: Messages blocking execute flag = {0}", a_bBlockingExecuteFlag));
            if (a_bBlockingExecuteFlag)
            {
                return m_ExecuteAllowedSignal.Reset();
            }
            return m_ExecuteAllowedSignal.Set();
        }

        /// <summary>
        /// Runs each parsed server request: a new element from the request's visitor factory,
        /// filled with the payload, the request name and the SSL flag, visited by the device
        /// manager visitor. Requests without a factory are logged and dropped.
        /// </summary>
        public bool HandleHttpCompilerCommandMsgQ(ref DictionaryGuard<string, string> CommandLineDictionary, bool a_bMessagesReachedFromSSL)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                // Throws KeyNotFoundException, caught below with a false result, unless a
                // POLLING_SERVER_HTTP compiler has been registered first. The relay patch path
                // needs it too.
                AgentHttpCompiler pHttpCompiler = (AgentHttpCompiler)m_AgentCompiler[IncomingMessageMethod.POLLING_SERVER_HTTP];
                if (CommandLineDictionary.Count == 0)
                {
                    Log4cplus.ERROR_LogMessage("Error: Message recieved from server has no supported request");
                    bRes = false;
                }
                // An unsupported or failed request does not stop the rest, but any one makes the
                // result false. An exception ends the whole batch.
                foreach (KeyValuePair<string, string> pRequest in CommandLineDictionary)
                {
                    object pFactory = null;
                    if (!pHttpCompiler.ServerReq2VisitorFactotyInst.TryGetValue(pRequest.Key, out pFactory))
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Message recieved from server is not supported {0}", pRequest.Key));
                        bRes = false;
                        continue;
                    }
                    // The factory's product must be both an AgentElement and an
                    // AgentElementFunctinality, or the cast throws and the remaining requests are
                    // skipped.
                    AgentElement pElement = (AgentElement)((IFactory)pFactory).Create();
                    AgentElementFunctinality pElementData = (AgentElementFunctinality)pElement;
                    pElementData.AgentData = pRequest.Value;
                    pElementData.CommandLineOperation = pRequest.Key;
                    pElementData.MessagesReachedFromSSL = a_bMessagesReachedFromSSL;
                    Log4cplus.INFO_LogMessage(String.Format("Info: Server request {0} to device {1}", pRequest.Key, pElementData.DeviceName));
                    if (!pElement.accept(new VisitDeviceManagerImpl()))
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to run server request {0}", pRequest.Key));
                        bRes = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }

        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // WaitAny returns the lowest signalled index, so with the stop signal first, a stop
            // wins over pending messages.
            WaitHandle[] arrTriggers = new WaitHandle[] { m_StopSignal, m_MsgEnqueueSignal };
            WaitHandle[] arrExecuteTriggers = new WaitHandle[] { m_StopSignal, m_ExecuteAllowedSignal };
            while (WaitHandle.WaitAny(arrTriggers) != 0)
            {
                KeyValueConnSource pKeyValConnSource = null;
                // Stop and the blocking flag are checked before every item, so each takes effect
                // between messages and never in the middle of one.
                while (WaitHandle.WaitAny(arrExecuteTriggers) != 0 && Dequeue(ref pKeyValConnSource) && pKeyValConnSource != null)
                {
                    HandleMessage(pKeyValConnSource);
                }
                // Messages still queued at stop are left in the queue, not handled.
                if (m_StopSignal.WaitOne(0))
                {
                    break;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// The relay patch settings come from the relay timer's callback, not from the poll: they
        /// go to the server request path directly as the request of that name.
        /// </summary>
        protected void HandleMessage(KeyValueConnSource pKeyValConnSource)
        {
            // Each message has its own catch, so a bad message is dropped without ending the
            // worker thread.
            try
            {
                IncomingMessageMethod eMethod = pKeyValConnSource.KeyNameValue.Key;
                AgentCompiler pCompiler = null;
                if (eMethod == IncomingMessageMethod.relayPatchManagementSettings)
                {
                    DictionaryGuard<string, string> pRequests = new DictionaryGuard<string, string>();
                    // The value must be a string, or the cast throws and the message is dropped.
                    // The key is the enum name, which must match an entry in the visitor factory
                    // map.
                    pRequests.Add(eServerRequests.relayPatchManagementSettings.ToString(), (string)pKeyValConnSource.KeyNameValue.Value);
                    HandleHttpCompilerCommandMsgQ(ref pRequests, pKeyValConnSource.GetMessagesUsingSSL);
                }
                else if (m_AgentCompiler.TryGetValue(eMethod, out pCompiler))
                {
                    pCompiler.OnReceive(ref pKeyValConnSource);
                }
                else
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: No compiler for message method {0}, message dropped", eMethod));
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }
        }
    }
}
