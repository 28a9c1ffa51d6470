/*
 * Polls the server for this agent's embedded services list and hands the list it gets back to an
 * EmbeddedServicesManager. Init reads the handler settings and builds a disabled timer and the
 * manager. It also copies an installation utility DLL for MSI removal and makes sure a root folder
 * setting exists. Start arms the timer, and each tick sends the account id, agent version and
 * asset id through Notify. When the server answers with SAHW_APPLY_EMBEDDED_SERVICES, InvokeAction
 * queues the list and turns the timer off, which ends the polling.
 */
using System;
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using Microsoft.Win32;
using System.IO;
using System.Reflection;

namespace FenbeRex.AgentObjectsManager.Handlers.EmbeddedServices
{
    /// <summary>
    /// Handler whose public members assume Init has succeeded: Start and InvokeAction use the timer
    /// and manager that only Init creates.
    /// </summary>
    class EmbeddedServicesHandler : Handler, IDisposable
    {
        #region consts
        /// <summary>
        /// Milliseconds between status requests when the SendStatusInterval property does not
        /// override it.
        /// </summary>
        private const int SEND_STATUS_INTERVAL_DEFAULT = 5 * 60 * 1000; //5 minutes
        /// <summary>
        /// Delay in milliseconds before the first request after Start; the first tick replaces it
        /// with m_SendStatusInterval.
        /// </summary>
        private const int SEND_STATUS_FIRST_TIME_DELAY = 30 * 1000; //30 seconds
        #endregion

        #region members
        /// <summary>
        /// Set only at the end of a successful Init, after every setup step has run; IsInstalled
        /// and InvokeAction read it.
        /// </summary>
        protected bool m_bIsInstall;
        private int m_SendStatusInterval;

        /// <summary>
        /// AutoReset timer; its Elapsed handler runs on a thread-pool thread, not on the thread
        /// that called Start.
        /// </summary>
        private System.Timers.Timer m_SendStatusTimer;
        private EmbeddedServicesManager m_EmbeddedServicesManager;
        #endregion

        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError enError = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig agentMgr = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig handlerConfig = null;
            // The EnableEmbeddedServices switch is checked before the already-initialized test, so
            // a disabled setting returns the not-enabled warning even on a repeated call.
            if (ConfigurationHelper.GetPropertiesValueAsNumber(agentMgr, "EmbeddedServicesHandler", "EnableEmbeddedServices", 0) == 0)
            {
                Log4cplus.Persistent_LogMessage("The Embedded Services is disable, To Enable set Property EnableEmbeddedServices value to 1");
                return eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_ENABLED;
            }

            if (m_bIsInstall)
            {
                return eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
            }
            ConfigurationHelper Cnf = new ConfigurationHelper();
            handlerConfig = ConfigurationHelper.FindHandler("EmbeddedServicesHandler", agentMgr);
            if (handlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Missing Handler from config file :{0}", "EmbeddedServicesHandler"));
                return eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
            }

            if (handlerConfig.Enable == 0)
            {
                Log4cplus.Persistent_LogMessage(string.Format("Handler is not enable :{0}", "EmbeddedServicesHandler"));
                return eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_ENABLED;
            }
            m_SendStatusInterval = ConfigurationHelper.GetPropertiesValueAsNumber(agentMgr, "EmbeddedServicesHandler", "SendStatusInterval", SEND_STATUS_INTERVAL_DEFAULT);
            m_SendStatusTimer = new System.Timers.Timer();
            // Only the first wait uses the short delay. The callback then sets the configured
            // interval, so with defaults the first request comes 30 s after Start and later ones
            // every 5 minutes.
            m_SendStatusTimer.Interval = SEND_STATUS_FIRST_TIME_DELAY;
            m_SendStatusTimer.Elapsed += GetEmbeddedServicesListTimerCallback;
            // The timer stays off here; only Start turns it on.
            m_SendStatusTimer.Enabled = false;
            m_SendStatusTimer.AutoReset = true;
            m_EmbeddedServicesManager = new EmbeddedServicesManager(this);
            // Both preparation steps log their own problems and do not report failure, so Init
            // still succeeds when they cannot complete.
            PreparationForRemoveAgentUsingMSI();
            SetupAutomicRootFolder();
            m_bIsInstall = true;

            return enError;
        }

        public override bool Enable(bool _Enable, long ID)
        {
            // Always throws; enabling goes through Init's configuration checks instead.
            throw new Exception("The method or operation is not implemented.");
        }

        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError enError = eSAEnumerationsError.SAHW_NO_ERR;
            // Reports only whether Init finished; a later Stop does not clear this flag.
            if (m_bIsInstall == false)
            {
                enError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return enError;
        }

        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // Throws if Init did not succeed, because the timer and manager would still be null.
            m_SendStatusTimer.Enabled = true;
            m_EmbeddedServicesManager.Start();
            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }

        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                // The null check lets Stop run more than once. After Stop the timer is gone, so
                // Start needs a new timer from Init.
                if (m_SendStatusTimer != null)
                {
                    m_SendStatusTimer.Enabled = false;
                    m_SendStatusTimer.Close();
                    m_SendStatusTimer.Dispose();
                    m_SendStatusTimer = null;
                }

                // Runs inside the try, so if the manager was never created the exception is logged
                // and Stop still returns normally.
                m_EmbeddedServicesManager.Stop();
            }
            catch (Exception oEx)
            {
                FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
                oError.SetError(oEx);

                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
            EmbeddedServicesList embeddedServicesList = null;

            // Not being installed only records an error code in oError, which becomes the return
            // value; nothing throws.
            if (m_bIsInstall == false)
            {
                oError.SetError(eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL, string.Format("The handler {0} not install", "EmbeddedServicesHandler"));
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            else
            {
                // need to handle all the server's actions
                switch (iOpcode)
                {
                    case eSAHWEventID.SAHW_APPLY_EMBEDDED_SERVICES:
                        //we got the embedded services list, queue it and stop requesting it.
                        embeddedServicesList = (EmbeddedServicesList)pData;
                        m_EmbeddedServicesManager.Enqueue(embeddedServicesList);
                        // Getting a list ends the polling; the timer stays off unless something
                        // enables it again.
                        m_SendStatusTimer.Enabled = false;
                        break;
                    default:
                        oError.SetError(eSAEnumerationsError.SAHW_ERR_BAD_PARAMS, string.Format("Unknown Type of  iOpcode: {0} in  Credential Providers", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                        Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                        break;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            // Stays SAHW_NO_ERR unless one of the branches above set an error.
            return oError.FenbeRexError;
        }
        #region Private method
        protected void GetEmbeddedServicesListTimerCallback(Object sender, System.Timers.ElapsedEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
            try
            {
                // Captured before the request so that the logged next-try time is this tick plus
                // the interval.
                DateTime now = DateTime.Now;
                // Set on every tick, but this only changes anything on the first tick, when it
                // replaces the 30-second startup delay.
                m_SendStatusTimer.Interval = m_SendStatusInterval;
                AgentConfig agentConfig = CSingleton<AgentConfig>.CreateInstance();
                EmbeddedServiceStatus embeddedServiceStatus = new EmbeddedServiceStatus();
                IMachineID m_MachineID = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();
                bool bSendRequest = true;
                embeddedServiceStatus.accountId = agentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                embeddedServiceStatus.agentVersion = agentConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;
                embeddedServiceStatus.assetId = m_MachineID.MachineID;
                // Each field is checked separately so that every missing value gets its own
                // warning before the send is skipped.
                if (string.IsNullOrEmpty(embeddedServiceStatus.accountId))
                {
                    bSendRequest = false;
                    Log4cplus.WARN_LogMessage("The agent can not send request to embedded services list Because it missing account Id)");
                }
                if (string.IsNullOrEmpty(embeddedServiceStatus.agentVersion))
                {
                    bSendRequest = false;
                    Log4cplus.WARN_LogMessage("The agent can not send request to embedded services list Because it missing agent version)");
                }
                if (string.IsNullOrEmpty(embeddedServiceStatus.assetId))
                {
                    bSendRequest = false;
                    Log4cplus.WARN_LogMessage("The agent can not send request to embedded services list Because it missing asset Id)");
                }
                if (bSendRequest)
                {
                    object pData = embeddedServiceStatus;
                    // Notify comes from the Handler base; the server's reply comes back later
                    // through InvokeAction as SAHW_APPLY_EMBEDDED_SERVICES.
                    Notify(eSAHWEventID.SAHW_EMBEDDED_SERVICES_STATUS_CODE, ref pData);
                }
                // The log line shows this time even when the request was skipped. For example, a
                // tick at 10:00:00 with the default 300000 ms logs 10:05:00.
                now = now.AddMilliseconds(m_SendStatusInterval);
                Log4cplus.Persistent_LogMessage(string.Format("Send embedded services status code, next try will be in {0} {1}", now.ToShortDateString(), now.ToLongTimeString()));
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Copies SAEmbeddedServicesInstallationUtility.dll from the agent's own folder into a
        /// FenbeRex folder under Public Documents, only when the agent has an MSI uninstall product
        /// code; every missing prerequisite ends the step with a log entry and no exception.
        /// </summary>
        protected void PreparationForRemoveAgentUsingMSI()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            FenbeRex.ZendaNex.Error.Error oError = new FenbeRex.ZendaNex.Error.Error();
            string strUninstallProductCode = null, strFileToCopyToCommonDocuments = null, strPathToCommonDocuments = null, strPathToCommonDocumentsFolder = null;
            RegistryKey regShellFolders = null;
            try
            {
                // A failed read and an empty value end the step differently: the first is logged
                // as an error, the second as an agent not installed through MSI.
                oError = ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "AgentUpgradeHandler", "MsiUninstallGUID", ref strUninstallProductCode);
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get properties valu for {0}", "MsiUninstallGUID"));
                    return;
                }
                if (string.IsNullOrEmpty(strUninstallProductCode))
                {
                    Log4cplus.INFO_LogMessage("The Agent is not install usiung MSI, not need to copy the missing file");
                    return;
                }
                // The source is the DLL next to the executing assembly, not the process working
                // directory.
                strFileToCopyToCommonDocuments = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SAEmbeddedServicesInstallationUtility.dll");
                if (!File.Exists(strFileToCopyToCommonDocuments))
                {
                    Log4cplus.WARN_LogMessage(string.Format("The File {0} not found", strFileToCopyToCommonDocuments));
                    return;
                }
                // Returning inside the using block still disposes the registry key.
                using (regShellFolders = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders"))
                {
                    if (regShellFolders == null)
                    {
                        Log4cplus.ERROR_LogMessage("Can't find the path to Public Documents in registry");
                        return;
                    }
                    // An absent value gives string.Empty, which the next check turns into the same
                    // error as a missing key. A value that is not a string makes the cast throw,
                    // and the catch below logs it.
                    strPathToCommonDocuments = (string)regShellFolders.GetValue("Common Documents", string.Empty, RegistryValueOptions.None);
                }
                if (string.IsNullOrEmpty(strPathToCommonDocuments))
                {
                    Log4cplus.ERROR_LogMessage("Can't find the path to Public Documents in registry");
                    return;
                }

                strPathToCommonDocumentsFolder = Path.Combine(strPathToCommonDocuments, "FenbeRex");
                if (!Directory.Exists(strPathToCommonDocumentsFolder))
                {
                    Directory.CreateDirectory(strPathToCommonDocumentsFolder);
                }
                // Reuses the folder variable as the full target file path.
                strPathToCommonDocumentsFolder = Path.Combine(strPathToCommonDocumentsFolder, "SAEmbeddedServicesInstallationUtility.dll");
                // Overwrite is on, so each Init replaces the copy with the DLL from the current
                // install.
                File.Copy(strFileToCopyToCommonDocuments, strPathToCommonDocumentsFolder, true);
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected void SetupAutomicRootFolder()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string strAutomicRootFolder = null;
            AgentConfig agentConfig = CSingleton<AgentConfig>.CreateInstance();
            // The result of the read is ignored; if it leaves the value null or empty, the default
            // below is used.
            ConfigurationHelper.GetPropertiesValue(agentConfig, "EmbeddedServicesHandler", "AutomicRootFolder", ref strAutomicRootFolder);
            if (string.IsNullOrEmpty(strAutomicRootFolder))
            {
                strAutomicRootFolder = ApplicationDefinitions.AUTOMIC_DEFAULT_ROOT_FOLDER;
                // Writes the default back into the configuration so that later readers of
                // AutomicRootFolder find it set.
                ConfigurationHelper.SetPropertiesValues(agentConfig, "EmbeddedServicesHandler", "AutomicRootFolder", strAutomicRootFolder);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion

        #region IDisposable Members

		public void Dispose()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			// Disposal is simply Stop; Stop's catch keeps Dispose from throwing even when Init
			// never ran.
			Stop();
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion
    }
}
