/*
 * Brings the agent's HTTP messaging up, starts it and shuts it down. Init creates or fetches
 * components through CSingleton and stores them in fields: the outgoing post queue, the HTTP
 * request handler, machine-ID retrieval, message functions, the message-queue manager with its
 * HTTP compiler, and the periodic status sender. Start then sets these components listening, and
 * Stop tears them down while logging how long each step took. The calls must come in the order
 * Init, Start, Stop, because Start and Stop use the fields that only Init fills.
 */
using System;
using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.ZendaNex;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager;
using FenbeRex.ZendaNex.Communication;
using System.Diagnostics;

namespace FenbeRex.AgentWorker.CommunicationsLogic
{
    /// <summary>
    /// 
    /// </summary>
    public class HttpCommunicationLogic
    {
        /// <summary>
        /// Init fills these fields and Start and Stop read them; Start has no try block, so calling
        /// it before a successful Init throws a NullReferenceException out to the caller.
        /// </summary>
        private AgentConnectionMgr m_opConnMgr;
        private HandleAgentMsgQMgr m_opAgentMsgHandler;
        private IPostToServerMsgQ m_PostToServerMsgQ;
        private FenbeRex.AgentObjectsManager.Configuration.MessageFunctions m_MessageFunctions;
        private SendPeriodingStatus m_oSendPeriodingStatus;
        private HttpGetReqHandler m_AgenHttpConn;
        private bool m_bInit;

        /// <summary>
        /// Initializes the specified connection manager.
        /// </summary>
        /// <param name="pConnMgr">The connection manager.</param>
        /// <returns></returns>
        public bool Init(AgentConnectionMgr pConnMgr)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            AgentHttpCompiler l_oInternalMessagesCompiler = null;
            // bRes stays true unless a step fails; each failure sets it false and jumps to L0,
            // which skips the later steps and leaves the components already initialized as they
            // are.
            bool bRes = true;

            try
            {
                if (m_bInit)
                {
                    Log4cplus.WARN_LogMessage("Warning: AgenHttpConn.Init already init");
                    goto L0;

                }

                m_opConnMgr = pConnMgr;

                // The post queue is created and initialized first because the machine-ID retrieval
                // below takes it as its argument.
                m_PostToServerMsgQ = CSingleton<PostToServerMsgQ>.CreateInstance();

                bRes = m_PostToServerMsgQ.Init();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed m_PostToServerMsgQ.Init");
                    bRes = false;
                    goto L0;

                }

                m_AgenHttpConn = CSingleton<HttpGetReqHandler>.CreateInstance();
                // Network security is set on the HTTP handler here, but the handler's own Init
                // runs only after the HTTP compiler has been registered.
                m_AgenHttpConn.InitNetWorkSecurity();

                //Init machine ID
                IMachineID oMachineId = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();
                // Only SAHW_NO_ERR counts as success; any other code makes Init return false.
                if (oMachineId.Init(m_PostToServerMsgQ) != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage("Failed to get machine id");
                    bRes = false;
                    goto L0;
                }

                m_MessageFunctions = CSingleton<FenbeRex.AgentObjectsManager.Configuration.MessageFunctions>.CreateInstance();
                m_MessageFunctions.Init();


                m_opAgentMsgHandler = CSingleton<HandleAgentMsgQMgr>.CreateInstance();

                // Only one compiler is registered under POLLING_SERVER_HTTP per queue manager; the
                // new one is built from the connection manager passed in by ref.
                if (!m_opAgentMsgHandler.AgentCompiler.ContainsKey(IncomingMessageMethod.POLLING_SERVER_HTTP))
                {

                    l_oInternalMessagesCompiler = new AgentHttpCompiler(ref pConnMgr);

                    // On this failure Init reports failure, since no Http compiler was
                    // registered.
                    if (!l_oInternalMessagesCompiler.Init())
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed m_PostToServerMsgQ.Init");
                        bRes = false;
                        goto L0;

                    }
                    m_opAgentMsgHandler.AgentCompiler.Add(IncomingMessageMethod.POLLING_SERVER_HTTP, l_oInternalMessagesCompiler);

                }
                else
                {
                    // When a compiler is already registered, this is logged as an error, but bRes
                    // stays true and Init goes on using the existing compiler.
                    Log4cplus.ERROR_LogMessage(String.Format("Error: trying to add compiler that already exists: {0} ", IncomingMessageMethod.POLLING_SERVER_HTTP.ToString()));
                }
                // bRes takes the handler's Init result, so a failure here ends Init before the
                // periodic sender is set up.
                bRes = m_AgenHttpConn.Init();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed AgenHttpConn.Init");
                    bRes = false;
                    goto L0;

                }

                //Periodic timers init
                m_oSendPeriodingStatus = CSingleton<SendPeriodingStatus>.CreateInstance();

                bRes = m_oSendPeriodingStatus.Init();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to init Send Periodic status");
                    bRes = false;
                    goto L0;

                }
            // L0 is an empty labeled block, so every early exit falls through to the Leave log and
            // the return.
            L0:
            {
            }
            }
            catch (Exception ex)
            {
                // GetLastWin32Error reports the last error set by a P/Invoke call, which need not
                // relate to this exception.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }
        /// <summary>
        /// Starts this instance.
        /// </summary>
        /// <returns></returns>
        public  bool Start()
        {
            bool bRes = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            // Start brings components up in this order and stops at the first one that fails;
            // components already listening are not stopped here.
            bRes=m_opAgentMsgHandler.Listen();
            if (!bRes)
            {
                Log4cplus.ERROR_LogMessage("Error: Failed to listen messages handler");
                goto L0;
            }

            bRes = m_PostToServerMsgQ.Start();
            if (!bRes)
            {
                Log4cplus.ERROR_LogMessage("Error: Failed m_PostToServerMsgQ.Listen");
                goto L0;
            }

            //Periodic timers start
            bRes = m_oSendPeriodingStatus.Listen();
            if (!bRes)
            {
                Log4cplus.ERROR_LogMessage("Error: Failed to listen Periodic status");
                goto L0;
            }

            // The HTTP listener is started last, after the queues and the periodic sender are
            // running.
            bRes = m_AgenHttpConn.Listen();
            if (!bRes)
            {
                Log4cplus.ERROR_LogMessage("Error: Failed AgenHttpConn.Listen");
                goto L0;
            }

        L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            // The result is true only if all four Listen or Start calls succeed; otherwise it is
            // the false from the step that failed.
            return bRes;
        }
        /// <summary>
        /// Stops this instance.
        /// </summary>
        /// <returns></returns>
        public  bool Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            Stopwatch timer = null;
            TimeSpan ts = TimeSpan.MinValue;

            try
            {
                timer = new Stopwatch();
                ts = timer.Elapsed;

                // Only the periodic sender is null-checked; if Init never set m_PostToServerMsgQ,
                // the call to it throws, the catch returns false, and the HTTP handler and message
                // handler are not stopped.
                if (null != m_oSendPeriodingStatus)
                {
                    timer.Start();
                    m_oSendPeriodingStatus.Stop();
                    timer.Stop();
                    ts = timer.Elapsed;
                    // Hundredths come from Milliseconds / 10; for example, 1234 ms gives 1 second
                    // and 234 ms, logged as 00:00:01.23.
                    Log4cplus.INFO_LogMessage(String.Format("Info: Periodic timers Stopped in {0:00}:{1:00}:{2:00}.{3:00}",
                        ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));
                }

                // Stopwatch.Start resumes without a reset, so each logged time adds up the earlier
                // steps: a 2 s periodic stop followed by a 3 s DeviceManager dispose logs
                // 00:00:02.00 and then 00:00:05.00.
                timer.Start();
                CSingleton<DeviceManager>.CreateInstance().Dispose();
                timer.Stop();
                ts = timer.Elapsed;
                Log4cplus.INFO_LogMessage(String.Format("Info: DeviceManager Stopped in {0:00}:{1:00}:{2:00}.{3:00}",
                                ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));

                timer.Start();
                // A failed queue stop is logged only at info level, and the next step overwrites
                // bRes.
                bRes = m_PostToServerMsgQ.Stop();
                if (!bRes)
                {
                    Log4cplus.INFO_LogMessage("Info  m_PostToServerMsgQ.Stop");

                }
                timer.Stop();
                ts = timer.Elapsed;
                Log4cplus.INFO_LogMessage(String.Format("Info:: PostToServerMsgQ Stopped in {0:00}:{1:00}:{2:00}.{3:00}",
                                ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));

                timer.Start();
                // The HTTP handler is stopped through CSingleton.CreateInstance rather than
                // through m_AgenHttpConn.
                bRes = CSingleton<HttpGetReqHandler>.CreateInstance().Stop();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed AgenHttpConn.Stop");
                }
                timer.Stop();
                ts = timer.Elapsed;
                Log4cplus.INFO_LogMessage(String.Format("Info:: AgenHttpConn Stopped in {0:00}:{1:00}:{2:00}.{3:00}",
                                ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));

                timer.Start();
                // Each step overwrites bRes, so unless an exception occurs, the return value is
                // this last Stop's result.
                bRes = m_opAgentMsgHandler.Stop();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed m_opAgentMsgHandler.Stop");
                }
                timer.Stop();
                ts = timer.Elapsed;
                Log4cplus.INFO_LogMessage(String.Format("Info::AgentMsgHandler Stopped in {0:00}:{1:00}:{2:00}.{3:00}",
                                ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));


            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }


    }
}
