/*
 * Handles the request to send agent logs, and passes the work to a SendAgentLogFilesManager. Init
 * looks up the "SendAgentLogFilesHandler" entry in the agent configuration. It stops early if the
 * handler is already initialized, has no entry, or has Enable set to 0. Only after those checks
 * does it create the manager and set the install flag. InvokeAction accepts only
 * SAHW_SEND_AGENT_LOG_FILES and queues a task on the manager. Start, Stop and Dispose forward to
 * the manager. Start uses the manager without a null check, so it must follow a successful Init.
 */
using System;
using System.Linq;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.AgentObjectsManager.Helpers.GenerateArchive;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents;
using Error = FenbeRex.ZendaNex.Error;

namespace FenbeRex.AgentObjectsManager.Handlers.SendAgentLogs
{
    class SendAgentLogFilesHandler : Handler, IDisposable
    {
        #region memebers
        /// <summary>
        /// Set to true only at the very end of a successful Init. InvokeAction and IsInstalled read
        /// it to decide whether the handler is usable, and Init reads it to refuse a second
        /// initialization.
        /// </summary>
        protected bool m_bIsInstall;
        /// <summary>
        /// Stays null until Init passes all of its checks. Stop tests for null, so Stop and Dispose
        /// are harmless after a failed Init.
        /// </summary>
        protected SendAgentLogFilesManager m_SendAgentLogFilesManager;
        #endregion

        #region Overriden methods

        /// <summary>
        /// Each failure path jumps to CleanUp with its own code and leaves the manager unset.
        /// Example: an entry whose Enable is 0 returns SAHW_WARNING_HANDLER_NOT_ENABLED,
        /// m_bIsInstall stays false, and later InvokeAction calls return
        /// SAHW_WARNING_HANDLER_NOT_INSTALL.
        /// </summary>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError resultCode = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig config = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig handlerconfig;

            if (m_bIsInstall)
            {
                resultCode = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                goto CleanUp;
            }

            handlerconfig = ConfigurationHelper.FindHandler("SendAgentLogFilesHandler", config);

            if (null == handlerconfig)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Missing Handler from config file :{0}", "SendAgentLogFilesHandler"));
                resultCode = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                goto CleanUp;
            }
            if (handlerconfig.Enable == 0)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Handler is not  enable :{0}", "SendAgentLogFilesHandler"));
                resultCode = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_ENABLED;
                goto CleanUp;
            }

            // The manager is created and given this handler before the flag is set. That order
            // means m_bIsInstall being true implies m_SendAgentLogFilesManager is ready to use.
            m_SendAgentLogFilesManager = new SendAgentLogFilesManager();
            m_SendAgentLogFilesManager.Init(this);

            m_bIsInstall = true;

        CleanUp:
            return resultCode;
        }

        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reports only the in-memory flag, so it reflects whether Init succeeded in this process.
        /// </summary>
        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError resultCode = eSAEnumerationsError.SAHW_NO_ERR;

            if (!m_bIsInstall)
            {
                resultCode = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return resultCode;
        }

        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_SendAgentLogFilesManager.Start();
            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }

        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            if (m_SendAgentLogFilesManager != null)
            {
                m_SendAgentLogFilesManager.Stop();
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Only queues work. The returned code therefore says whether the request was accepted, not
        /// whether the archive was built or sent.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, Object pData, ref Object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error oError = null;
            eSAEnumerationsError resultCode = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                oError = new Error.Error();
                if (!m_bIsInstall)
                {
                    resultCode = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                    Log4cplus.ERROR_LogMessage(String.Format("Error The handler {0} not install", "SendAgentLogFilesHandler"));
                    goto CleanUp;
                }

                if (iOpcode == eSAHWEventID.SAHW_SEND_AGENT_LOG_FILES)
                {
                    // Returns straight away; the manager's scheduler callback does the health
                    // check, zipping and Notify later.
                    m_SendAgentLogFilesManager.EnqueueTask();
                }
                else
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Unknown Type of iOpcode: {0} in \"Send handler logs\"", iOpcode));
                    resultCode = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                    goto CleanUp;
                }

                CleanUp:
                ;
            }

            catch (Exception exception)
            {
                // Any exception, including one from EnqueueTask, is logged and mapped to
                // SAHW_ERR_INTERNAL.
                oError.SetError(exception);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                resultCode = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return resultCode;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Stops the manager's scheduler only. The install flag is left as it is.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            this.Stop();
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion
    }
}
