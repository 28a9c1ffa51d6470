/*
 * Applies a server redirect received as a string payload. InvokeAction hands the payload to
 * RDSRedirecting, which parses it into a getRdsRedirect object, writes the new name and URL into
 * the AgentConfig object and flushes it, and then asks the worker to shut down through
 * ShoutDownWorkerHelper. The only state is m_bIsInstall: Init sets it, and InvokeAction refuses to
 * work until it is set, so Init must succeed first. Start, Stop and Dispose only log, and Start
 * returns true.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.BelveRex;


namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.Redirecting
{
    /// <summary>
    /// Handles the SAWH_RDS_REDIRECTING action: it stores the new remote server name and URL in
    /// the agent configuration and then asks the worker to shut down so the new settings take
    /// effect.
    /// </summary>
    class RDSRedirectingHandler : Handler, IDisposable
    {
        /// <summary>
        /// Set by a successful Init and not cleared anywhere in this class. It gates InvokeAction,
        /// drives IsInstalled, and makes a second Init return the already-initialized code.
        /// </summary>
        protected bool m_bIsInstall;
        /// <summary>
        /// Returns the schema-not-valid code when parsing reports failure or when anything in the
        /// try block throws. Otherwise it returns no-error once the configuration step and the
        /// worker reset have both run.
        /// </summary>
        protected eSAEnumerationsError RDSRedirecting(string pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;
            Error ocDataContractHandler;
            getRdsRedirect getRdsRedirect = null;
            try
            {
                // The parsed object comes back through the ref argument. Success is read only from
                // the Success flag of the returned Error.
                ocDataContractHandler = SchemaHelper.ConvertStringToObjectSchema<getRdsRedirect>(pData, ref getRdsRedirect);
                if (!ocDataContractHandler.Success)
                {
                    eErr = eSAEnumerationsError.SAHW_ERR_REDIRECTING_SCHEMA_NOT_VALID;
                }
                else
                {
                    // The configuration is written and flushed before the shutdown signal is sent,
                    // so the stored values are already updated when the worker is told to stop.
                    ApplyRDSRedirectingInConfiguration(getRdsRedirect);
                    ResetFenbeRexWorker();
                }
            }
            catch (Exception e)
            {
                // Marshal.GetLastWin32Error reports the last Win32 error recorded on this thread,
                // which need not relate to the managed exception being logged.
                Log4cplus.ERROR_LogMessage(string.Format("Exception happened in RDS Redirecting,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                eErr = eSAEnumerationsError.SAHW_ERR_REDIRECTING_SCHEMA_NOT_VALID;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
           
        }

        /// <summary>
        /// Returns false only when FlushConfig fails or an exception is caught. When
        /// RdsRedirectParams is null it returns true without writing or flushing anything.
        /// </summary>
        protected bool ApplyRDSRedirectingInConfiguration(getRdsRedirect a_agetRdsRedirect)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            AgentConfig oAgentConfig = null;
            bool bRet = true;
            string rdsName = string.Empty;
            string rdsUrl = string.Empty;
            NetworkParameters pNetworkParameters = null;
            try
            {
                // The object from CreateInstance is changed in place, and FlushConfig below
                // persists it.
                oAgentConfig = CSingleton<AgentConfig>.CreateInstance();


                if (a_agetRdsRedirect.RdsRedirectParams != null)
                {

                    oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName = a_agetRdsRedirect.RdsRedirectParams.rdsName;

                    pNetworkParameters = oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;

                    pNetworkParameters.URL = a_agetRdsRedirect.RdsRedirectParams.rdsUrl;
                    // The proxy address and port are reset to empty and 0, so the new URL replaces
                    // the old one without the previously configured proxy values.
                    pNetworkParameters.ProxyAddress = string.Empty;
                    pNetworkParameters.ProxyPort = 0;

                    // The modified parameters object is assigned back through the property after
                    // its fields are set.
                    oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters = pNetworkParameters;

                }
             
                else
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: RdsRedirectParams is initialized"));
                    Log4cplus.DEBUG_LogMessage("Leave");
                    return true;
                }


                // If the flush fails, the in-memory values changed above stay changed while bRet
                // becomes false.
                if (!oAgentConfig.FlushConfig().Success)
                {
                    bRet = false;
                    Log4cplus.ERROR_LogMessage(string.Format("Error: FlushConfig failed"));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Pgfi Redirect message has been applied, and saved to agent configuration. RdsUrl {0}, RdsName {1}", pNetworkParameters.URL, oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName));
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                bRet = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }

        /// <summary>
        /// The handler passes itself to ShutdownWorker. A failure is only logged and is not
        /// reported to the caller.
        /// </summary>
        protected void ResetFenbeRexWorker()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.INFO_LogMessage("Signal to Fenberex  Worker to Shutdown itself");
            ShoutDownWorkerHelper oShoutDownWorkerHelper = new ShoutDownWorkerHelper();
            if (!oShoutDownWorkerHelper.ShutdownWorker(this))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to Shutdown the worker"));
               
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #region Handler Member

        /// <summary>
        /// Looks up the config entry named "ServerRedirectingHandler", not the class name. A
        /// missing entry returns missing-settings and leaves the handler uninstalled, so Init can
        /// be called again.
        /// </summary>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig config = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig pHandlerConfig;

            if (m_bIsInstall == true)
            {
                eErr = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
            }
            else
            {
                pHandlerConfig = ConfigurationHelper.FindHandler("ServerRedirectingHandler", config);
                if (pHandlerConfig == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Missing Handler from config file :{0}", nameof(RDSRedirectingHandler)));
                    eErr = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
                }
                else
                {
                    m_bIsInstall = true;                    
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
        }

        /// <summary>
        /// Throws for every argument.
        /// </summary>
        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;
            if (m_bIsInstall == false)
            {
                eErr = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
        }

        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }

        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Only SAWH_RDS_REDIRECTING is acted on, and pResultData is left untouched. The (string)
        /// cast runs outside any try block, so a payload of another type throws to the caller.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;


            if (m_bIsInstall == false)
            {
                eErr = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(string.Format("Error The handler {0} not install", nameof(RDSRedirectingHandler)));
            }
            else
            {
                switch (iOpcode)
                {
                    case eSAHWEventID.SAWH_RDS_REDIRECTING:
                        eErr = RDSRedirecting((string)pData);
                        if (eErr != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error Can not Redirecting RDS, Error {0}", Enum.GetName(typeof(eSAEnumerationsError), eErr)));
                        }
                        break;
                    default:
                        Log4cplus.ERROR_LogMessage(string.Format("Unknown Type of  iOpcode: {0} in  PerformanceMonitoringHandler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                        eErr = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                        break;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion
    }
}
