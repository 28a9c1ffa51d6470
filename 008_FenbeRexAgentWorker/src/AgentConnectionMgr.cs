/*
 * Wires together the HTTP communication logic and the internal-message component, each created in
 * the constructor and initialized in Init with a reference back to this manager. Init initializes
 * the HTTP side first and the internal messages second, and stops at the first failure. Start
 * starts only the HTTP logic, and Stop sets the stopped flag before stopping it. Failures come
 * back as false rather than exceptions. The compiler object is never created here and stays null
 * until the AgentNetworkMainCompiler property is assigned.
 */
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentWorker.CommunicationsLogic;
using FenbeRex.AgentWorker.Network;
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace FenbeRex.AgentWorker
{
    public class AgentConnectionMgr
    {

        /// <summary>
        /// Only read or written through AgentNetworkMainCompiler, so callers see null until
        /// something assigns it.
        /// </summary>
        private AgentHttpCompiler m_AgentHttpCompiler;
        private HttpCommunicationLogic m_HttpCommunicationLogic;
        private GetInternalMessages m_GetInternalMessages;


        /// <summary>
        /// Set to true by Stop and also writable through the property, so a component holding this
        /// manager can read or reset it.
        /// </summary>
        private bool m_bIsConnectionManagerStopped;
        private bool m_bInit;

        public AgentConnectionMgr()
        {
            // The components are only constructed here; Init must run before Start, because Start
            // calls into the HTTP logic and assumes it has been initialized.
            m_HttpCommunicationLogic = new HttpCommunicationLogic();
            m_GetInternalMessages = new GetInternalMessages();
            return;
        }

        public bool Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                if (m_bInit)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Error: Failed in AgentConnectionMgr already init"));
                }
                else
                {
                    // Passing this lets the component reach back into the manager's properties. If
                    // this step fails, the internal-message component is left uninitialized and
                    // false is returned.
                    bRes = m_HttpCommunicationLogic.Init(this);
                    if (!bRes)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in m_HttpCommunicationLogic.Init"));
                    }
                    else
                    {
                        bRes = this.m_GetInternalMessages.Init(this);
                        if (!bRes)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in m_GetInternalMessages.Init"));
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Any exception from either Init call is logged and turned into false. The Win32
                // error code is logged as it stands at this point, next to the exception message.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }


        public bool Start()
        {
            bool bRes = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            //
            // HTTP
            //

            bRes = this.m_HttpCommunicationLogic.Start();
            // Only the HTTP side is started; the internal-message component gets no start call
            // here.
            if (!bRes)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to start communication logic thread"));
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
                // The flag is raised before the HTTP logic is asked to stop, so it reads true even
                // when that Stop returns false or throws.
                m_bIsConnectionManagerStopped = true;
                bRes = m_HttpCommunicationLogic.Stop();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in m_HttpCommunicationLogic.Stop"));
                }


            }
            catch (System.Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }

        public bool IsConnectionManagerStopped
        {
            get { return m_bIsConnectionManagerStopped; }
            set { m_bIsConnectionManagerStopped = value; }
        }

        /// <summary>
        /// The public name differs from the backing field; the getter returns whatever was last
        /// assigned, or null.
        /// </summary>
        public AgentHttpCompiler AgentNetworkMainCompiler
        {
            get { return m_AgentHttpCompiler; }
            set { m_AgentHttpCompiler = value; }
        }
    }
}
