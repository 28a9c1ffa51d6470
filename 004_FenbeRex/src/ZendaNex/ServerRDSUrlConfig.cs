/*
 * Keeps the network settings the agent currently talks to, loaded from the AgentConfig singleton
 * either as the Rds target or as the main server. CurrentServerRDSConf holds a clone of the
 * NetworkParameters, the current Rds name and two flags. ServerRDSUrlConfig reloads that holder
 * under m_RdsGuard and clears a half-specified proxy, so address and port end up both valid or
 * both empty. The Current* properties read under the same lock. Until one of the Read methods has
 * run, they show only the constructor defaults, with proxy port 0.
 */
using System;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex
{

    public class CurrentServerRDSConf
    {
        /// <summary>
        /// SetNetworkParameters replaces this field as a whole, and the Read methods then edit the
        /// proxy fields of the stored object in place.
        /// </summary>
        protected NetworkParameters m_pNetworkParameters;
        public string m_CurrentRdsName;

        /// <summary>
        /// m_UseRds and m_RdsConfigured start true. The Read methods report through their ref
        /// parameters and do not change these fields.
        /// </summary>
        public bool m_UseRds = true;
        
        public bool m_RdsConfigured = true;

        public CurrentServerRDSConf()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_pNetworkParameters = new NetworkParameters();
            m_pNetworkParameters.ProxyPort = 0;
            
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Stores a clone rather than the caller's object. If a_pNetworkParameters is null or Clone
        /// throws, the previous parameters stay and false is returned.
        /// </summary>
        public bool SetNetworkParameters(NetworkParameters a_pNetworkParameters)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            String l_ServerUrl = string.Empty;
            String l_ProxyURL = string.Empty;
            bool l_bStatus = true;

            try
            {
                m_pNetworkParameters = (NetworkParameters )a_pNetworkParameters.Clone();

                Log4cplus.INFO_LogMessage(string.Format("Info: New Network parameters set in the Http Communication"));
            }
            catch (System.Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", (uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_Exception.Message));
                l_bStatus = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bStatus;
        }

        /// <summary>
        /// Returns the stored object itself without taking the lock, so changes made through it
        /// show up in the getters of ServerRDSUrlConfig.
        /// </summary>
        public NetworkParameters CurrentParameters { get { return m_pNetworkParameters; } }

        /// <summary>
        /// Writes the current URL, proxy, Rds name and m_UseRds to the info log without taking any
        /// lock.
        /// </summary>
        public  void Print() 
        {
            Log4cplus.DEBUG_LogMessage("Enter");            
            Log4cplus.INFO_LogMessage(string.Format("Info: ServerUrl = {0} \n ProxyURL = {1} ProxyPort = {2} \n m_CurrentRdsName = {3} \n UseRds = {4}",
                                        this.m_pNetworkParameters.URL, m_pNetworkParameters.ProxyAddress, m_pNetworkParameters.ProxyPort,
                                        this.m_CurrentRdsName, this.m_UseRds));
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }

    public class ServerRDSUrlConfig
    {
        public CurrentServerRDSConf m_CurrentServerRDSConf = new CurrentServerRDSConf();

        /// <summary>
        /// Serialises both Read methods against every getter below, so a getter never sees a reload
        /// half done.
        /// </summary>
        private object m_RdsGuard = new object();


        /// <summary>
        /// Loads the Rds parameters and name. The ref flags are only ever set to false, when the
        /// URL or the Rds name is empty, so callers must preset them. A null Rds name throws at
        /// Length; the catch returns false with the flags unchanged but the parameters already
        /// replaced.
        /// </summary>
        public bool ReadFenbeRexRDSConfiguration(ref bool bUseRds, ref bool ServerConfigured)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
                       
            bool l_bstatus = true;
            AgentCommunicationConfig l_pAgentCommunication = null;

            try
            {
                lock (m_RdsGuard)
                {
                    l_pAgentCommunication = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication;
                    
                    // The bool result is ignored. If the clone fails, the old parameters stay
                    // while the name on the next line is still updated.
                    m_CurrentServerRDSConf.SetNetworkParameters(l_pAgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters);
                    m_CurrentServerRDSConf.m_CurrentRdsName = l_pAgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName;

                    if ( ( string.IsNullOrEmpty(m_CurrentServerRDSConf.CurrentParameters.URL)) ||
                         (m_CurrentServerRDSConf.CurrentParameters.URL.Length < 1) ||
                         (m_CurrentServerRDSConf.m_CurrentRdsName.Length < 1) )
                    {
                        ServerConfigured    = false;
                        bUseRds             = false;
                    }
                    else
                    {
                        // A proxy is kept only with a non-empty address and a port in 1..65535.
                        // Example: an address with port 0 or 70000, or port 8080 with no address,
                        // leaves null and 0.
                        if ((string.IsNullOrEmpty(m_CurrentServerRDSConf.CurrentParameters.ProxyAddress) == true) ||
                            (m_CurrentServerRDSConf.CurrentParameters.ProxyAddress.Length < 1) ||
                            ((m_CurrentServerRDSConf.CurrentParameters.ProxyPort <= 0)
                            || (m_CurrentServerRDSConf.CurrentParameters.ProxyPort > 65535)))
                        {
                            m_CurrentServerRDSConf.CurrentParameters.ProxyAddress = null;
                            m_CurrentServerRDSConf.CurrentParameters.ProxyPort = 0;
                        }
                    }                               
                }
            }
            catch (System.Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", (uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_Exception.Message));
                l_bstatus = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bstatus;
        }

        /// <summary>
        /// Loads the main server parameters. bServerConfigured is only ever set to false, when the
        /// URL is empty; the name then stays "FenbeRex Server".
        /// </summary>
        public bool ReadFenbeRexServerConfiguration(ref Boolean bServerConfigured)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Boolean l_bstatus = true;
            AgentCommunicationConfig l_pAgentCommunication = null;

            try
            {
                lock (m_RdsGuard)
                {
                    l_pAgentCommunication = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication;
                    
                    m_CurrentServerRDSConf.SetNetworkParameters(l_pAgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters);
                    m_CurrentServerRDSConf.m_CurrentRdsName = "FenbeRex Server";

                    if ( (string.IsNullOrEmpty(m_CurrentServerRDSConf.CurrentParameters.URL)) ||
                        (m_CurrentServerRDSConf.CurrentParameters.URL.Length < 1) )
                    {
                        bServerConfigured = false;
                    }
                    else
                    {
                        // When the URL is configured, a non-empty Rds name from configuration
                        // replaces the default name.
                        if(string.IsNullOrEmpty(l_pAgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName))
                        {
                            m_CurrentServerRDSConf.m_CurrentRdsName = "FenbeRex Server";
                        }
                        else
                        {
                            m_CurrentServerRDSConf.m_CurrentRdsName = l_pAgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName;
                        }

                        // Same proxy rule as in ReadFenbeRexRDSConfiguration: address and port are
                        // kept together or cleared together.
                        if ((string.IsNullOrEmpty(m_CurrentServerRDSConf.CurrentParameters.ProxyAddress) == true) ||
                            (m_CurrentServerRDSConf.CurrentParameters.ProxyAddress.Length < 1) ||
                            ((m_CurrentServerRDSConf.CurrentParameters.ProxyPort <= 0)
                            || (m_CurrentServerRDSConf.CurrentParameters.ProxyPort > 65535)))
                        {
                            m_CurrentServerRDSConf.CurrentParameters.ProxyAddress = null;
                            m_CurrentServerRDSConf.CurrentParameters.ProxyPort = 0;
                        }
                    }
                }
            }
            catch (System.Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", (uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_Exception.Message));
                l_bstatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bstatus;
        }

        /// <summary>
        /// Each getter copies its value under the lock; the next reload may change it right after
        /// the getter returns.
        /// </summary>
        public string CurrentServerUrl
        {
            get
            {
                string l_szCurrentServerUrl = null;
                lock (m_RdsGuard)
                {
                    l_szCurrentServerUrl = this.m_CurrentServerRDSConf.CurrentParameters.URL;
                }
                return l_szCurrentServerUrl;
            }
        }

        public string CurrentServerProxyURL
        {
            get
            {
                string l_szProxyURL = null;
                lock (m_RdsGuard)
                {
                    l_szProxyURL = m_CurrentServerRDSConf.CurrentParameters.ProxyAddress;
                }
                return l_szProxyURL;
            }
        }

        public int CurrentServerProxyPort
        {
            get
            {
                int l_iProxyPort = 0;
                lock (m_RdsGuard)
                {
                    l_iProxyPort = m_CurrentServerRDSConf.CurrentParameters.ProxyPort;
                }
                return l_iProxyPort;
            }
        }

        public string CurrentRdsName
        {
            get
            {
                string l_szCurrentRdsName = null;
                lock (m_RdsGuard)
                {
                    l_szCurrentRdsName = this.m_CurrentServerRDSConf.m_CurrentRdsName;
                }
                return l_szCurrentRdsName;
            }
        }

        public bool UseRds
        {
            get
            {
                bool l_UseRds = false;
                lock (m_RdsGuard)
                {
                    l_UseRds = this.m_CurrentServerRDSConf.m_UseRds;
                }
                return l_UseRds;
            }
        }

        public bool RdsConfigured
        {
            get
            {
                bool l_RdsConfigured = false;
                lock (m_RdsGuard)
                {
                    l_RdsConfigured = this.m_CurrentServerRDSConf.m_RdsConfigured;
                }
                return l_RdsConfigured;
            }
        }
    }
}
