using System;
using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.BelveRex;


namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.Redirecting
{
    /// <summary>
    /// Handles the server's move of the agent to another server (SAWH_SERVER_REDIRECTING, a
    /// getAgentRedirect XML) and its change of account (SAHW_UPDATE_ACCOUNT_ID). A redirect is
    /// applied only when the new server accepts the account and serial (TestConnectHelper); it is
    /// then saved and the worker is asked to shut down so it restarts on it, as after an RDS
    /// redirect. Each outcome is reported to the server as an activity log entry.
    /// </summary>
    class ServerRedirectingHandler : Handler, IDisposable
    {
        protected const int MAX_RETRY_TIMES = 3;
        /// <summary>
        /// The prefix the update account request carries before the account (UpdateAccountIdVisitor).
        /// </summary>
        protected const string UPDATE_ACCOUNT_ID_DELIMITER = ",updateAccountId";
        protected const string REDIRECTION_ACTIVITY_TYPE = "Redirection";

        protected bool m_bIsInstall;

        protected eSAEnumerationsError ServerRedirecting(string a_szData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;
            getAgentRedirect oRedirect = null;
            getAgentRedirectAgentRedirectParams oParams = null;
            NetworkParameters oServerParameters = null;
            AgentConfig oAgentConfig = null;
            Error oError = null;
            int iProxyPort = 0;

            try
            {
                if (!SchemaHelper.ConvertStringToObjectSchema<getAgentRedirect>(a_szData, ref oRedirect).Success || oRedirect.AgentRedirectParams == null)
                {
                    Log4cplus.ERROR_LogMessage("Error: The redirect request is not a valid getAgentRedirect");
                    eErr = eSAEnumerationsError.SAHW_ERR_REDIRECTING_SCHEMA_NOT_VALID;
                    goto Leave;
                }

                oParams = oRedirect.AgentRedirectParams;
                int.TryParse(oParams.proxyPort, out iProxyPort);
                oServerParameters = new NetworkParameters();
                oServerParameters.URL = oParams.serverUrl;
                oServerParameters.ProxyAddress = oParams.proxyUrl ?? string.Empty;
                oServerParameters.ProxyPort = iProxyPort;

                Log4cplus.INFO_LogMessage(string.Format("Info: Redirect request {0} to server {1}, account {2}", oRedirect.command, oParams.serverUrl, oParams.accountId));

                oError = TestConnectHelper.TestConnectToNewServer(oServerParameters, null, oParams.accountId, oParams.serverSerial, MAX_RETRY_TIMES);
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: The server {0} is not valid, the agent stays on its server", oParams.serverUrl));
                    HandlerHelper.SendActivityLog(this, REDIRECTION_ACTIVITY_TYPE,
                        string.Format("Redirect to {0} was refused: {1}", oParams.serverUrl, oError.FenbeRexErrorDescription));
                    eErr = eSAEnumerationsError.SAHW_ERR_REDIRECTING_TARGET_SERVER_OFF_LINE;
                    goto Leave;
                }

                // The RDS belongs to the old server, so it is dropped with it.
                oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters = oServerParameters;
                oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account = oParams.accountId;
                oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Serial = oParams.serverSerial;
                oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName = string.Empty;
                oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters.URL = string.Empty;
                if (!oAgentConfig.FlushConfig().Success)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to save the redirected configuration");
                    eErr = eSAEnumerationsError.SAHW_ERR_REDIRECTING_CAN_SET_CONFIG_FILE;
                    goto Leave;
                }

                Log4cplus.Persistent_LogMessage(string.Format("Info: The agent has been redirected to {0}, account {1}", oParams.serverUrl, oParams.accountId));
                HandlerHelper.SendActivityLog(this, REDIRECTION_ACTIVITY_TYPE, string.Format("The agent has been redirected to {0}", oParams.serverUrl));

                if (!new ShoutDownWorkerHelper().ShutdownWorker(this))
                {
                    eErr = eSAEnumerationsError.SAHW_ERR_REDIRECTING_RESRT_FENBEREX_WORKER;
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception happened in Server Redirecting, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                eErr = eSAEnumerationsError.SAHW_ERR_SERVER_REDIRECTING_EXCEPTION;
            }

        Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
        }

        /// <summary>
        /// Saves the new account and has the communication reload it, so the next requests carry it.
        /// </summary>
        protected eSAEnumerationsError UpdateAccountId(string a_szData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig oAgentConfig = null;
            string szAccount = a_szData ?? string.Empty;
            object pData = null;

            try
            {
                if (szAccount.StartsWith(UPDATE_ACCOUNT_ID_DELIMITER, StringComparison.OrdinalIgnoreCase))
                {
                    szAccount = szAccount.Substring(UPDATE_ACCOUNT_ID_DELIMITER.Length);
                }
                szAccount = szAccount.Trim();
                if (szAccount.Length == 0)
                {
                    Log4cplus.ERROR_LogMessage("Error: The update account request carries no account");
                    eErr = eSAEnumerationsError.SAHW_ERR_REDIRECTING_SCHEMA_NOT_VALID;
                    goto Leave;
                }

                oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account = szAccount;
                if (!oAgentConfig.FlushConfig().Success)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to save the new account");
                    eErr = eSAEnumerationsError.SAHW_ERR_REDIRECTING_CAN_SET_CONFIG_FILE;
                    goto Leave;
                }

                Log4cplus.Persistent_LogMessage(string.Format("Info: The account has been changed to {0}", szAccount));
                Notify(eSAHWEventID.eHWResendAgentCommParam, ref pData);
                HandlerHelper.SendActivityLog(this, REDIRECTION_ACTIVITY_TYPE, string.Format("The account has been changed to {0}", szAccount));
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception happened in Update Account Id, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                eErr = eSAEnumerationsError.SAHW_ERR_SERVER_REDIRECTING_EXCEPTION;
            }

        Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
        }

        #region Handler Member

        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;

            if (m_bIsInstall)
            {
                eErr = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
            }
            else if (ConfigurationHelper.FindHandler(AgentHandlerName.SA_SERVER_REDIRECTING_HANDLER, CSingleton<AgentConfig>.CreateInstance()) == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Missing Handler from config file :{0}", AgentHandlerName.SA_SERVER_REDIRECTING_HANDLER));
                eErr = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
            }
            else
            {
                m_bIsInstall = true;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
        }

        public override eSAEnumerationsError IsInstalled()
        {
            return m_bIsInstall ? eSAEnumerationsError.SAHW_NO_ERR : eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
        }

        public override bool Start()
        {
            return true;
        }

        public override void Stop()
        {
        }

        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;

            if (!m_bIsInstall)
            {
                eErr = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(string.Format("Error The handler {0} not install", AgentHandlerName.SA_SERVER_REDIRECTING_HANDLER));
            }
            else
            {
                switch (iOpcode)
                {
                    case eSAHWEventID.SAWH_SERVER_REDIRECTING:
                        eErr = ServerRedirecting(pData as string);
                        break;
                    case eSAHWEventID.SAHW_UPDATE_ACCOUNT_ID:
                        eErr = UpdateAccountId(pData as string);
                        break;
                    default:
                        Log4cplus.ERROR_LogMessage(string.Format("Unknown Type of iOpcode: {0} in ServerRedirectingHandler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                        eErr = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                        break;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
        }
        #endregion

        public void Dispose()
        {
        }
    }
}
