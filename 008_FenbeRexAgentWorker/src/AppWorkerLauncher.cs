using System;
using System.Runtime.InteropServices;
using System.Threading;

using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentWorker
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// The worker's life cycle: Init loads the configuration, sets the log level and initialises
    /// the connection manager it owns; Start starts it; Run blocks until the close event (set by
    /// the reset-worker request) is signalled; Stop stops whatever was initialised.
    /// </summary>
    public class AppWorkerLauncher
    {
        private AgentConnectionMgr m_AgentConnectionMgr;
        private EventWaitHandle m_CloseAgentEvent;

        /// <summary>
        /// Start and Run call m_AgentConnectionMgr and m_CloseAgentEvent without null checks. They
        /// must therefore follow an Init that returned true, since a configuration failure leaves
        /// both null.
        /// </summary>
        public bool Init()
        {
            // The logger is initialised before the first message so that the "Enter" line is
            // written.
            Log4cplus.InitLogger();
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                Error oError = oAgentConfig.LoadConf();
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to load the agent configuration {0}", oError.BuildErrorReport()));
                    bRes = false;
                }
                else
                {
                    Log4cplus.SetLogLevel(oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.LogLevel);
                    // A failure to load the persistent hashes is only logged; Init still goes on
                    // and can return true.
                    if (!CSingleton<AgentHashPersistent>.CreateInstance().Init())
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to load the persistent hashes");
                    }
                    // This is a named, auto-reset, initially unsignalled event. If the name
                    // already exists the existing event is opened, so a Set from another process
                    // wakes Run, and each signal releases one wait.
                    m_CloseAgentEvent = new EventWaitHandle(false, EventResetMode.AutoReset, ApplicationDefinitions.FENBEREX_CLOSE_AGENT_EVENT_NAME);
                    m_AgentConnectionMgr = new AgentConnectionMgr();
                    bRes = m_AgentConnectionMgr.Init();
                    if (!bRes)
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to init the agent connection manager");
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }

        public bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = m_AgentConnectionMgr.Start();
            if (!bRes)
            {
                Log4cplus.ERROR_LogMessage("Error: Failed to start the agent connection manager");
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }

        public bool Run()
        {
            Log4cplus.INFO_LogMessage("Info: FenbeRex worker is running, waiting for the close event");
            m_CloseAgentEvent.WaitOne();
            Log4cplus.INFO_LogMessage("Info: FenbeRex worker close event was signalled");
            return true;
        }

        /// <summary>
        /// Stop can follow a failed or partial Init, because each member is checked for null. A
        /// second call after a full Stop does nothing more.
        /// </summary>
        public bool Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                if (m_AgentConnectionMgr != null)
                {
                    // The event below is closed even when the manager's Stop reports failure; only
                    // the result carries it.
                    bRes = m_AgentConnectionMgr.Stop();
                }
                if (m_CloseAgentEvent != null)
                {
                    m_CloseAgentEvent.Close();
                    m_CloseAgentEvent = null;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }
    }
}
