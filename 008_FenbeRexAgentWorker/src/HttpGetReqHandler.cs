using System;
using System.Runtime.InteropServices;
using System.Threading;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Communication;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.Configuration;

namespace FenbeRex.AgentWorker
{
    /// <summary>
    /// Polls the server for requests: a timer wakes the polling thread every PollingTime (every
    /// few minutes while the agent is disabled), "wakeupflag" wakes it at once through
    /// MainThreadSignal. Each poll is a GET to getmsg through the post queue's synchronous path, so
    /// it takes the same RDS or server route as the other messages; each non-empty reply is queued
    /// for the message handler.
    /// </summary>
    public class HttpGetReqHandler
    {
        private const string GET_MESSAGE_SERVLET_NAME = "getmsg";
        /// <summary>Poll interval while the agent is disabled, when the caller gives none.</summary>
        private const int DEFAULT_DISABLED_POLLING_TIME_SEC = 300;
        private const int STOP_TIMEOUT = 5 * 1000;

        private IPostToServerMsgQ m_PostToServerMsgQ;
        private Thread m_MainThread;
        private AutoResetEvent m_MainThreadSignal = new AutoResetEvent(false);
        private ManualResetEvent m_StopSignal = new ManualResetEvent(false);
        private Timer m_ScheduleGetTimer;
        /// <summary>
        /// Serialises Timer.Change calls from Listen, Stop and rescheduling callers.
        /// </summary>
        private object m_pSynchronizationObject = new object();
        private object m_SyncForceFlipToFenbeRexServer = new object();
        private bool m_bForceFlipToFenbeRexServer;
        /// <summary>Set when the RDS settings are (re)read; the next poll through RDS asks it to register the agent.</summary>
        private bool m_bForceRegisterRds;
        private CurrentServerRDSConf m_CurrentServerRDSConf;
        private loginInformationType m_LoginInformation;

        public void InitNetWorkSecurity()
        {
            ManagedToolLib.SetSecurityProtocol();
        }

        /// <summary>
        /// m_PostToServerMsgQ must be set before ReadInitialConfiguration, which hands the RDS
        /// settings to it.
        /// </summary>
        public bool Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                m_PostToServerMsgQ = CSingleton<PostToServerMsgQ>.CreateInstance();
                bRes = ReadInitialConfiguration();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to read fenberex server configuration");
                }
                else
                {
                    m_LoginInformation = CSingleton<MessageFunctions>.CreateInstance().LoginInformationType;
                    if (m_ScheduleGetTimer == null)
                    {
                        // Created disarmed, because an Infinite due time never fires until Listen
                        // reschedules it. The timer is kept across repeated Init calls.
                        m_ScheduleGetTimer = new Timer(new TimerCallback(SetGetMessageTimerEvent), null, Timeout.Infinite, Timeout.Infinite);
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

        /// <summary>
        /// Starts the polling thread and the poll timer: at once, then every PollingTime.
        /// </summary>
        public bool Listen()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                m_StopSignal.Reset();
                m_MainThread = new Thread(new ThreadStart(Run));
                m_MainThread.IsBackground = true;
                m_MainThread.Start();

                // Used only while the agent is disabled: 300 s, which is 300000 ms between polls.
                int iDurationInSeconds = DEFAULT_DISABLED_POLLING_TIME_SEC;
                bRes = SchedPollingDisableAssetTime(CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent, ref iDurationInSeconds);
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
                if (m_ScheduleGetTimer != null)
                {
                    // The timer is disarmed before the thread stops, so no further tick sets the
                    // poll signal.
                    TimerChangeSetting(m_ScheduleGetTimer, Timeout.Infinite, Timeout.Infinite);
                }
                m_StopSignal.Set();
                if (m_MainThread != null && !m_MainThread.Join(STOP_TIMEOUT))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Stop Thread timeout = {0} abort thread ", STOP_TIMEOUT));
                    m_MainThread.Abort();
                    bRes = false;
                }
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
        /// Reads the RDS settings (RDS is used when it is configured) and hands them to the post
        /// queue, which applies them before its next message.
        /// </summary>
        public bool ReadInitialConfiguration()
        {
            return ReadRdsConfiguration(true);
        }

        /// <summary>
        /// Reschedules the poll: every PollingTime when the agent is enabled, every
        /// a_iDurationInSeconds (300 when none is given) while a_szDisableAgent is Y, 1 or YES.
        /// a_iDurationInSeconds returns the interval used.
        /// </summary>
        public bool SchedPollingDisableAssetTime(string a_szDisableAgent, ref int a_iDurationInSeconds)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                // A null or unrecognised value means enabled. The match ignores case, so "yes" and
                // "y" also disable.
                string szDisableAgent = (a_szDisableAgent ?? string.Empty).ToUpper();
                bool bDisabled = (szDisableAgent == "Y" || szDisableAgent == "1" || szDisableAgent == "YES");
                int iPeriod;
                if (bDisabled)
                {
                    // Zero or a negative value falls back to 300 s, and the fallback is written
                    // back to the caller.
                    if (a_iDurationInSeconds <= 0)
                    {
                        a_iDurationInSeconds = DEFAULT_DISABLED_POLLING_TIME_SEC;
                    }
                    // Durations up to 2147483 s fit in int milliseconds.
                    iPeriod = a_iDurationInSeconds * 1000;
                }
                else
                {
                    // PollingTime is in milliseconds; 60000 reports a_iDurationInSeconds = 60.
                    iPeriod = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentHttpConfig.PollingTime;
                    a_iDurationInSeconds = iPeriod / 1000;
                }
                Log4cplus.INFO_LogMessage(String.Format("Info: Get messages every {0} ms, agent disabled = {1}", iPeriod, bDisabled));
                // Enabled, the first poll is immediate (due 0). Disabled, it waits one full
                // period. A PollingTime of 0 gives a period of 0, which fires only once.
                bRes = TimerChangeSetting(m_ScheduleGetTimer, bDisabled ? iPeriod : 0, iPeriod);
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
        /// A null timer, as when called before Init, throws inside the try and returns false.
        /// </summary>
        public bool TimerChangeSetting(Timer TimerObj, int iDueTime, int iPeriod)
        {
            bool bRes = true;
            try
            {
                lock (m_pSynchronizationObject)
                {
                    bRes = TimerObj.Change(iDueTime, iPeriod);
                }
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed in changing TimerObj");
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            return bRes;
        }

        public bool Enqueue(ref KeyValueConnSource pKeyValConnSource)
        {
            return CSingleton<HandleAgentMsgQMgr>.CreateInstance().Enqueue(ref pKeyValConnSource);
        }

        /// <summary>
        /// Setting this wakes a poll at once. Several sets before the thread wakes give one poll.
        /// </summary>
        public EventWaitHandle MainThreadSignal
        {
            get { return m_MainThreadSignal; }
        }

        /// <summary>
        /// Writers of ForceFlipToFenbeRexServer should lock this object; the property itself does
        /// not lock, and GetMessageFromServer reads and clears the flag under it.
        /// </summary>
        public object SyncForceFlipToFenbeRexServer
        {
            get { return m_SyncForceFlipToFenbeRexServer; }
        }

        /// <summary>
        /// Set by the RDS "forceFlip" request: from the next poll on, messages go to the FenbeRex
        /// server until the communication settings are read again.
        /// </summary>
        public bool ForceFlipToFenbeRexServer
        {
            get { return m_bForceFlipToFenbeRexServer; }
            set { m_bForceFlipToFenbeRexServer = value; }
        }

        public loginInformationType LoginInformation
        {
            get { return m_LoginInformation; }
            set { m_LoginInformation = value; }
        }

        public Timer ScheduleGetTimer
        {
            get { return m_ScheduleGetTimer; }
        }

        /// <summary>
        /// Runs on a pool thread and only signals, so polls run one at a time on the polling
        /// thread. Ticks that come during a slow poll collapse into one pending poll.
        /// </summary>
        protected void SetGetMessageTimerEvent(object obj)
        {
            m_MainThreadSignal.Set();
        }

        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            WaitHandle[] arrTriggers = new WaitHandle[] { m_StopSignal, m_MainThreadSignal };
            while (WaitHandle.WaitAny(arrTriggers) == 1)
            {
                GetMessageFromServer();
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// With a_bUseRds false, as in the forced flip, bUseRds normally comes back false and the
        /// register request is switched off too. On failure the previous settings stay in use.
        /// </summary>
        protected bool ReadRdsConfiguration(bool a_bUseRds)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bUseRds = a_bUseRds;
            bool bRdsConfigured = true;
            ServerRDSUrlConfig oServerRDSUrlConfig = new ServerRDSUrlConfig();
            bool bRes = oServerRDSUrlConfig.ReadFenbeRexRDSConfiguration(ref bUseRds, ref bRdsConfigured);
            if (bRes)
            {
                CurrentServerRDSConf oCurrentServerRDSConf = oServerRDSUrlConfig.m_CurrentServerRDSConf;
                oCurrentServerRDSConf.m_UseRds = bUseRds;
                oCurrentServerRDSConf.m_RdsConfigured = bRdsConfigured;
                m_CurrentServerRDSConf = oCurrentServerRDSConf;
                m_bForceRegisterRds = bUseRds;
                // The settings are kept locally even when the post queue refuses them.
                bRes = m_PostToServerMsgQ.FlipServerCommunicationSettings(ref oCurrentServerRDSConf);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }

        /// <summary>
        /// One poll: GET {server}/getmsg?accountID=..&amp;compID=.. (through RDS when it is in use,
        /// then with forceRegisterRds=true until a poll succeeds). A non-empty reply is queued as
        /// an HTTP message, marked SSL when every address it may have come from is https.
        /// </summary>
        protected bool GetMessageFromServer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                bool bForceFlip = false;
                // Reading and clearing under the lock means a flip requested during a poll is kept
                // for the next poll. A flip that fails is still consumed.
                lock (m_SyncForceFlipToFenbeRexServer)
                {
                    bForceFlip = m_bForceFlipToFenbeRexServer;
                    m_bForceFlipToFenbeRexServer = false;
                }
                if (bForceFlip && ReadRdsConfiguration(false) == false)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to flip to the FenbeRex server");
                }

                AgentHttpConfig oHttpConfig = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentHttpConfig;
                // Read after the possible flip, so this poll uses the RDS state it has just set.
                bool bUseRds = m_CurrentServerRDSConf.m_UseRds;
                string szReply = null;
                bool bReplyOk = false;
                HwImplPostStructure oGetMessage = new HwImplPostStructure();
                oGetMessage.m_ActionDescription = GET_MESSAGE_SERVLET_NAME;
                oGetMessage.m_ServletName = GET_MESSAGE_SERVLET_NAME;
                oGetMessage.m_bPost = false;
                oGetMessage.m_bUseRds = true;
                oGetMessage.m_bForceSendRequestInDisableAgentState = true;
                // Null login fields become empty values, and escaping turns "a b" into "a%20b".
                oGetMessage.m_UrlTail = String.Format("?accountID={0}&compID={1}",
                    Uri.EscapeDataString(m_LoginInformation.account ?? string.Empty), Uri.EscapeDataString(m_LoginInformation.SenderID ?? string.Empty));
                if (bUseRds && m_bForceRegisterRds)
                {
                    oGetMessage.m_UrlTail += ApplicationDefinitions.GET_MESG_RDS_FORCE_REGISTER;
                }
                // The locals are only filled by the callback. If it never runs, bReplyOk stays
                // false and the poll counts as failed.
                oGetMessage.PostFinalizeOperationDelegate = delegate (object a_Reply, bool a_bOk, object a_Sender)
                {
                    szReply = a_Reply as string;
                    bReplyOk = a_bOk;
                    return true;
                };

                m_PostToServerMsgQ.CheckAndCopyNewHttpServerUrl();
                bRes = m_PostToServerMsgQ.PostToServer(oGetMessage) && bReplyOk;
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to get messages from the server");
                }
                else
                {
                    // Cleared only after a successful poll, so failing polls keep asking RDS to
                    // register.
                    m_bForceRegisterRds = false;
                    // Whitespace-only replies are treated as "no requests" and not queued.
                    if (!String.IsNullOrEmpty(szReply) && szReply.Trim().Length > 0)
                    {
                        // The server URL must be https, and the RDS URL too when RDS is in use. An
                        // https server behind an http RDS gives false.
                        bool bSsl = IsHttps(oHttpConfig.FenbeRexServerNetworkParameters.URL) && (!bUseRds || IsHttps(oHttpConfig.FenbeRexRdsURL));
                        object oReply = szReply;
                        KeyValueConnSource oKeyValueConnSource = new KeyValueConnSource(IncomingMessageMethod.POLLING_SERVER_HTTP, ref oReply, bSsl);
                        bRes = Enqueue(ref oKeyValueConnSource);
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

        private static bool IsHttps(string a_szUrl)
        {
            return a_szUrl != null && a_szUrl.StartsWith("https:", StringComparison.OrdinalIgnoreCase);
        }
    }
}
