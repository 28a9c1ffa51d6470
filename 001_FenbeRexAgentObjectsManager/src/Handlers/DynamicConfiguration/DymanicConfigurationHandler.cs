/*
 * Applies agent-settings change requests that arrive as handler actions: a versioned settings
 * message becomes a list of setting tasks, every task is verified, and the tasks are applied to
 * the shared AgentConfig singleton, which is then stamped with the new settings ID and flushed.
 * Init has to run first, because IsInstalled and Start only report the m_bIsInstall flag it sets.
 * InvokeAction passes the accepted-message event to ActivateRequiredOperationAccepted, which calls
 * BuildAgentSettingTasks, VerifySettingsOnTasksList and ApplyChangeSettingsOnTasksList in that
 * order. Each of those returns a bool and hands its error code and description back through ref
 * parameters. When applying fails, a copy of the config loaded before any change is flushed back
 * and the worker is shut down, and every pipeline failure that reaches the exit path is reported
 * to the server through Notify. After a successful apply the handler raises a worker-reset event
 * that names the periodic socket request loop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using System.Xml.Serialization;
using System.Security;
using System.Security.Policy;
using System.Security.Permissions;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.SAEmbeddedServicesInstallationUtility;
using FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration.AgentSettingTasks;
using FenbeRex.AgentObjectsManager.Helpers;

namespace FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration
{
    /// <summary>
    /// Handler that owns the dynamic-configuration pipeline; it holds no per-request state, so each
    /// accepted message builds its own task list from scratch.
    /// </summary>
    class DymanicConfigurationHandler : Handler, IDisposable
    {
        /// <summary>
        /// Set only by Init: true once the handler entry was found and its properties and
        /// configuration were read. IsInstalled and Start report this flag directly.
        /// </summary>
        private bool m_bIsInstall;
        /// <summary>
        /// Filled by ConfigurationHelper.ReadHandlerProperties through a ref parameter during Init;
        /// nothing else in this class reads it.
        /// </summary>
        private Dictionary<string, HandlerProperty> m_pHandlerPropertiesList;

        /// <summary>
        /// Does nothing; all state is set up by Init.
        /// </summary>
        public DymanicConfigurationHandler()
        {
        }

        /// <summary>
        /// Looks up the "DynamicConfigurationHandler" entry in the agent configuration, loads its
        /// properties and sets m_bIsInstall. A second call after a successful one only logs and
        /// changes nothing.
        /// </summary>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();
            string l_sError = string.Empty;
            string l_sErrorDescription = string.Empty;
            string l_sDescription = string.Empty;

            eSAEnumerationsError enError = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                // The process-wide AgentConfig instance; this same object is later modified by the
                // setting tasks and flushed.
                AgentConfig l_pAgentConf = CSingleton<AgentConfig>.CreateInstance();

                // Guards against repeated initialisation, so properties are not read twice into
                // m_pHandlerPropertiesList.
                if (m_bIsInstall)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Remote control handler already installed"));
                }
                else
                {
                    // The handler name must match the entry in the agent configuration; the same
                    // string is used later when reading and writing the AgentSettingsID property.
                    HandlerConfig l_pCurrentHandler = ConfigurationHelper.FindHandler("DynamicConfigurationHandler", l_pAgentConf);
                    // A missing handler entry is the only Init failure that changes the returned
                    // code to SAHW_ERR_INTERNAL.
                    if (l_pCurrentHandler == null)
                    {
                        enError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                        m_bIsInstall = false;
                        goto function_Exit;
                    }

                    // On failure here or in ReadHandlerConfiguration, enError stays SAHW_NO_ERR.
                    // The failure is visible only through m_bIsInstall, so IsInstalled returns the
                    // not-installed warning and Start returns false.
                    l_oError = ConfigurationHelper.ReadHandlerProperties(ref l_pCurrentHandler, ref m_pHandlerPropertiesList);
                    if (!l_oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: failed in ReadHandlerProperties"));
                        m_bIsInstall = false;
                        goto function_Exit;
                    }

                    // ReadHandlerConfiguration returns false only if its own logging throws.
                    if (!ReadHandlerConfiguration())
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: failed in ReadHandlerConfiguration"));
                        m_bIsInstall = false;
                        goto function_Exit;
                    }

                    // Only reached when all three steps succeeded.
                    m_bIsInstall = true;
                }
                function_Exit:
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            catch (Exception l_oExp)
            {
                // Logs the last Win32 error code next to the exception message; that code comes
                // from the last platform call and may be unrelated to this exception.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                                     Marshal.GetLastWin32Error(), l_oExp.Message));

                enError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return enError;
        }

        public override bool Enable(bool _Enable, long ID)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Turns the m_bIsInstall flag into a status code: a warning when Init has not succeeded,
        /// SAHW_NO_ERR otherwise.
        /// </summary>
        public override eSAEnumerationsError IsInstalled()
        {
            if (m_bIsInstall == false)
            {
                return eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            return eSAEnumerationsError.SAHW_NO_ERR;
        }

        /// <summary>
        /// Starting does no work of its own; it succeeds exactly when Init installed the handler.
        /// </summary>
        public override bool Start()
        {
            return m_bIsInstall;
        }

        /// <summary>
        /// Nothing to stop, because the handler runs no background work of its own; this method
        /// only logs.
        /// </summary>
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Entry point for events sent to this handler. pResultData is never written, so callers
        /// get only the status code.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            
            string l_sError = string.Empty;
            string l_sErrorDescription = string.Empty;
            string l_sDescription = string.Empty;
            eSAEnumerationsError enError = eSAEnumerationsError.SAHW_NO_ERR;

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                switch (iOpcode)
                {
                    // The only opcode handled. A failed settings request still returns
                    // SAHW_NO_ERR, because ActivateRequiredOperationAccepted reports its own
                    // failures to the server; here it is only logged.
                    case eSAHWEventID.SAHW_DYNAMIC_CONFIGURATION_MSG_ACCEPTED:
                        if (!ActivateRequiredOperationAccepted(pData))
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error:Dynamic Configuration function has been failed "));
                        }
                        break;
                    // Any other opcode is rejected with the analysis-command error and nothing is
                    // changed.
                    default:
                        Log4cplus.ERROR_LogMessage(string.Format("Unknown Type of iOpcode: {0} in Dynamic configuration", iOpcode));
                        enError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_ANALYSIS_COMMAND;
                        break;
                }
            }
            catch (Exception l_oExp)
            {
                // An exception, for example from a cast inside the pipeline that was not caught
                // there, is turned into SAHW_ERR_INTERNAL.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), l_oExp.Message));

                enError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
            Log4cplus.DEBUG_LogMessage("Enter");
            return enError;
        }

        /// <summary>
        /// Reads no configuration; it returns true unless the debug logging itself throws, so it
        /// never blocks Init in practice.
        /// </summary>
        protected bool ReadHandlerConfiguration()
        {
            bool bOperationSucceded = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
            }
            catch (Exception l_oExp)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                                     Marshal.GetLastWin32Error(), l_oExp.Message));

                bOperationSucceded = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bOperationSucceded;
        }

        /// <summary>
        /// Runs one settings request end to end: build tasks, verify all, apply all, then raise a
        /// worker reset. Every failure that reaches the exit path is reported to the server, and
        /// the value returned in that case is the result of sending the report, not of applying the
        /// settings.
        /// </summary>
        protected bool ActivateRequiredOperationAccepted(object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bOperationSucceded = true;
            string l_sError = string.Empty;
            string l_sErrorDescription = string.Empty;
            string l_sDescription = string.Empty;
            BaseAgentSettings l_pSettingData = null;
            eAgentSettingsProtocolID l_enAgentSettingsProtocolID = eAgentSettingsProtocolID.eUnsupportedAgentSettings;
            List<IAgentSettingTask> l_pAgentSettingTaskList = null;
            int l_iAgentSettingsID = 0;
            object l_pEventID = null;

            eSAEnumerationsError l_eError = eSAEnumerationsError.SAHW_NO_ERR;
            string l_szErrorDescription = null;

            try
            {
                // A null payload is logged and skipped before any task is built.
                if (pData == null)
                {
                    l_eError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_ANALYSIS_COMMAND;
                    Log4cplus.ERROR_LogMessage(string.Format("Error: The Settings data has not been provided"));
                    goto function_exit;
                }

                // The payload must be a BaseAgentSettings; any other type throws
                // InvalidCastException, which the catch below turns into a failure report.
                l_pSettingData = (BaseAgentSettings)pData;
                if (l_pSettingData == null)
                {
                    l_eError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_ANALYSIS_COMMAND;
                    Log4cplus.ERROR_LogMessage(string.Format("Error: The Settings data has not been provided"));
                    goto function_exit;
                }

                l_pAgentSettingTaskList = new List<IAgentSettingTask>();
                // protocolId selects the message version; its numeric value is cast straight to
                // eAgentSettingsProtocolID, so an unknown number falls into the default case.
                l_enAgentSettingsProtocolID = (eAgentSettingsProtocolID)(l_pSettingData.protocolId);

                // create task
                switch (l_enAgentSettingsProtocolID)
                {
                    // Version 0 messages carry no settings ID, so 0 is used as the ID in logs, in
                    // the failure report and when the ID is stored after a successful apply.
                    case eAgentSettingsProtocolID.eAgentSettingsV0:
                        bOperationSucceded = BuildAgentSettingTasks((AgentSettingV0)l_pSettingData, l_pAgentSettingTaskList, ref l_eError, ref l_szErrorDescription);
                        l_iAgentSettingsID = 0;
                        break;
                    // Version 2 carries its own settingsId. It is read after the build, so even a
                    // failed build reports the new ID to the server.
                    case eAgentSettingsProtocolID.eAgentSettingsV2:
                        bOperationSucceded = BuildAgentSettingTasks((agentSettingsv2)l_pSettingData, l_pAgentSettingTaskList, ref l_eError, ref l_szErrorDescription);
                        l_iAgentSettingsID = ((agentSettingsv2)l_pSettingData).settingsId;
                        break;
                    // Unsupported protocol: the description is set here so the server report
                    // states which protocol ID was refused; l_iAgentSettingsID stays 0.
                    default:
                        l_eError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_PROTOCOLID_UNSUPPORTED;
                        Log4cplus.ERROR_LogMessage(l_szErrorDescription = string.Format("Error: The Protocol ID {0} is unsupported", l_pSettingData.protocolId));
                        bOperationSucceded = false;
                        break;
                }
                
                // Build failures already filled l_eError and l_szErrorDescription through the ref
                // parameters, which the exit path sends to the server.
                if (!bOperationSucceded)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to build agent change settings tasks"));
                    goto function_exit;
                }

                // task is empty
                if (l_pAgentSettingTaskList.Count == 0)
                {
                    // A message with no applicable sections counts as success: nothing is verified
                    // or applied, no worker reset is raised and nothing is sent to the server.
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Agent received empty task command"));
                    bOperationSucceded = true;
                    goto function_exit;
                }

                // log task info
                Log4cplus.Persistent_LogMessage(string.Format("Info AgentSetting request has been received with settings ID : {0}", l_iAgentSettingsID));
                // Example: a version 2 message with general settings but no server network, proxy
                // or functionality sections yields 4 tasks (log level, shortcut, credential
                // provider, action-center notification).
                Log4cplus.INFO_LogMessage(string.Format("Info: Found {0} task for change settings", l_pAgentSettingTaskList.Count));
                
                // verify setting ready for deploy
                bOperationSucceded = VerifySettingsOnTasksList(l_pAgentSettingTaskList, ref l_eError, ref l_szErrorDescription);
                // Verification runs over the whole list before any task is applied, so one bad
                // section stops the whole request before any change is made.
                if (!bOperationSucceded)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to verify change settings on tasks list"));
                    bOperationSucceded = false;
                    goto function_exit;
                }

                // apply tasks settigns
                bOperationSucceded = ApplyChangeSettingsOnTasksList(l_pAgentSettingTaskList, l_iAgentSettingsID, ref l_eError, ref l_szErrorDescription);
                // By this point ApplyChangeSettingsOnTasksList has already attempted a rollback;
                // this branch only routes the error to the server report.
                if (!bOperationSucceded)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to apply change settings on tasks list"));
                    bOperationSucceded = false;
                    goto function_exit;
                }

                // The event data names the periodic socket request loop as the worker to reset; it
                // is passed by ref, as Notify requires.
                l_pEventID = ePeriodicSendStatusNames.PERIODIC_SOCKET_REQUEST_LOOP;
                // Raised only after every task applied and the config was flushed.
                Notify(eSAHWEventID.SAHW_RESET_AGENT_WORKER_EVENT, ref l_pEventID);
                Log4cplus.Persistent_LogMessage(string.Format("Info: AgentSetting request has been applied successfully"));
            }
            catch (Exception l_oExp)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_oExp.Message));
                bOperationSucceded = false;
            }

        // Reached by goto from the checks above, by falling out of the try block, or after the
        // catch.
        function_exit:
            
            if (!bOperationSucceded)
            {
                // The send result overwrites bOperationSucceded. A failed request whose report was
                // sent returns true, and InvokeAction then logs no error.
                bOperationSucceded = SendFailureDescriptionToServer(l_eError, l_szErrorDescription, l_iAgentSettingsID);
                if (!bOperationSucceded)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to send failure description to server"));
                }
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return bOperationSucceded;
        }

        /// <summary>
        /// Builds tasks from a version 0 message. Only the log level inside
        /// OldAgentSettings.AgentGeneralSettings is supported, so the list gets at most one
        /// ChangeLogLeveTask.
        /// </summary>
        protected bool BuildAgentSettingTasks(AgentSettingV0 a_pAgentSettingData, List<IAgentSettingTask> a_pAgentSettingTaskList, ref eSAEnumerationsError a_eError, ref string a_szErrorDescription)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bOperationSucceded = true;
            string l_szErrorDescription = string.Empty;
            string l_szError = string.Empty;
            string l_szDescription = string.Empty;
            agentSettings l_pAgentSettings = null;
            object[] l_pConfigurationList = null; 
            ChangeLogLeveTask l_pChangeLogLeveTask = null;
          
            try
            {
                // A missing section is treated as an empty request, not an error: the method
                // returns true with an empty list, and the caller then takes its empty-task path.
                if (a_pAgentSettingData.OldAgentSettings == null)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Agent setting command has no data"));
                    bOperationSucceded = true;
                    goto function_exit;
                }

                l_pAgentSettings = a_pAgentSettingData.OldAgentSettings;
                if (l_pAgentSettings.AgentGeneralSettings == null)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Agent setting command has no data \"AgentGeneralSettings\""));
                    bOperationSucceded = true;
                    goto function_exit;
                }

                // InitSettings takes its inputs as a positional object array; for the log-level
                // task, slot 0 is the log level.
                l_pConfigurationList = new object[1];
                l_pConfigurationList[0] = l_pAgentSettings.AgentGeneralSettings.LogLevel;
                l_pChangeLogLeveTask = new ChangeLogLeveTask();
                // On failure the task's own error code and description are copied into the
                // caller's ref parameters; the generic message built below is only logged.
                bOperationSucceded = l_pChangeLogLeveTask.InitSettings(l_pConfigurationList);
                if (!bOperationSucceded)
                {
                    l_pChangeLogLeveTask.GetErrorDetails(ref a_eError, ref a_szErrorDescription);
                    l_szErrorDescription = string.Format("Error: Failed to init change log level task settings");
                    Log4cplus.ERROR_LogMessage(l_szErrorDescription);
                    goto function_exit;
                }
                // The task is added only after InitSettings succeeded, so the list never holds an
                // uninitialised task.
                a_pAgentSettingTaskList.Add(l_pChangeLogLeveTask);
                Log4cplus.INFO_LogMessage(string.Format("Info: Add agent settings task: {0}", l_pChangeLogLeveTask.GetType().Name));
            }
            catch (Exception l_oExp)
            {
                a_eError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_ANALYSIS_COMMAND;
                l_szErrorDescription = string.Format("Exception occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_oExp.Message);
                a_szErrorDescription = l_szErrorDescription;
                Log4cplus.ERROR_LogMessage(l_szErrorDescription);
                bOperationSucceded = false;
            }

        function_exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bOperationSucceded;
        }

        /// <summary>
        /// Builds tasks from a version 2 message, one group per section that is present. The list
        /// order (communication, log level, shortcut, credential provider, action-center
        /// notification, remote control) is the order used for verifying and applying. A message
        /// with every section yields all 6 tasks; missing sections are skipped without error.
        /// </summary>
        protected bool BuildAgentSettingTasks(agentSettingsv2 a_pAgentSettingData, List<IAgentSettingTask> a_pAgentSettingTaskList, ref eSAEnumerationsError a_eError, ref string a_szErrorDescription)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bOperationSucceded = true;
            string l_szErrorDescription = string.Empty;
            string l_szError = string.Empty;
            string l_szDescription = string.Empty;
            object[] l_pConfigurationList = null;
            ChangeLogLeveTask l_pChangeLogLeveTask = null;
            ChangeShortcutSettingsTask l_pChangeShortcutSettingsTask = null;
            RemoteControlSettingTask l_pRemoteControlSettingTask = null;
            CommunicationSettingsTask l_pCommunicationSettingsTask = null;
            CredentialProviderSettingsTask l_pCredentialProviderSettingsTask = null;
            EnableActionCenterNotificationTask l_pEnableActionCenterNotificationTask = null;
            AgentConfig l_pAgentConfig = null;
            
            try
            {
                // The current config supplies the values that the message does not carry, such as
                // the RDS name and URL below.
                l_pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

                // create CommunicationSettingsTask
                if (a_pAgentSettingData.AgentGeneralSettings != null &&
                    a_pAgentSettingData.ServerNetwork != null &&
                    a_pAgentSettingData.ProxySettings != null)
                {
                    // The communication task needs general, server-network and proxy settings
                    // together; if any of the three is null this task is skipped entirely.
                    l_pCommunicationSettingsTask = new CommunicationSettingsTask();
                    // The slot positions are fixed: InitSettings reads each value by index, so
                    // reordering or resizing this array changes which setting each value feeds.
                    l_pConfigurationList = new object[14];
                    l_pConfigurationList[0] = a_pAgentSettingData.ServerNetwork.Url; // "URL"
                    l_pConfigurationList[1] = a_pAgentSettingData.ServerNetwork.useProxy; // "useProxy"
                    l_pConfigurationList[2] = a_pAgentSettingData.ServerNetwork.useSystemProxy; // "useSystemProxy"
                    l_pConfigurationList[3] = a_pAgentSettingData.AgentGeneralSettings.accountId; // "accountId"
                    l_pConfigurationList[4] = a_pAgentSettingData.AgentGeneralSettings.accountSerial; // "accountSerial"
                    l_pConfigurationList[5] = a_pAgentSettingData.AgentGeneralSettings.pollingTimeInterval; // "pollingTimeInterval"
                    // Slots 6 and 7 keep the RDS name and URL that are already in the config
                    // instead of taking them from the message.
                    l_pConfigurationList[6] = l_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName; // "rdsKey"
                    l_pConfigurationList[7] = l_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsURL; // "rdsUrl"
                    // Slots 8 and 9 are always false for settings that arrive this way.
                    l_pConfigurationList[8] = false; // "acceptInvalidCrt"
                    l_pConfigurationList[9] = false; // "enableJsonCommunication"
                    l_pConfigurationList[10] = a_pAgentSettingData.ProxySettings.Url; // "proxystring"
                    l_pConfigurationList[11] = a_pAgentSettingData.ProxySettings.Port; // "proxyport"
                    l_pConfigurationList[12] = a_pAgentSettingData.ProxySettings.UserName; // "proxyusername"
                    l_pConfigurationList[13] = a_pAgentSettingData.ProxySettings.Password; // "proxypassword"

                    bOperationSucceded = l_pCommunicationSettingsTask.InitSettings(l_pConfigurationList);
                    if (!bOperationSucceded)
                    {
                        // Each InitSettings failure copies the task's own error details into the
                        // ref parameters and stops building, so later sections are not examined.
                        l_pCommunicationSettingsTask.GetErrorDetails(ref a_eError, ref a_szErrorDescription);
                        l_szErrorDescription = string.Format("Error: Failed to init communication task settings");
                        Log4cplus.ERROR_LogMessage(l_szErrorDescription);
                        bOperationSucceded = false;
                        goto function_exit;
                    }
                    a_pAgentSettingTaskList.Add(l_pCommunicationSettingsTask);
                    Log4cplus.INFO_LogMessage(string.Format("Info: Add agent settings task: {0}", l_pCommunicationSettingsTask.GetType().Name));
                }

                // create ChangeLogLeveTask
                if (a_pAgentSettingData.AgentGeneralSettings != null)
                {
                    // The four tasks in this block all read AgentGeneralSettings, so they are
                    // built only when that section is present.
                    l_pChangeLogLeveTask = new ChangeLogLeveTask();
                    l_pConfigurationList = new object[1];
                    l_pConfigurationList[0] = a_pAgentSettingData.AgentGeneralSettings.LogLevel; // "logLevel"
                    bOperationSucceded = l_pChangeLogLeveTask.InitSettings(l_pConfigurationList);
                    if (!bOperationSucceded)
                    {
                        l_pChangeLogLeveTask.GetErrorDetails(ref a_eError, ref a_szErrorDescription);
                        l_szErrorDescription = string.Format("Error: Failed to init change log level task settings");
                        Log4cplus.ERROR_LogMessage(l_szErrorDescription);
                        bOperationSucceded = false;
                        goto function_exit;
                    }
                    a_pAgentSettingTaskList.Add(l_pChangeLogLeveTask);
                    Log4cplus.INFO_LogMessage(string.Format("Info: Add agent settings task: {0}", l_pChangeLogLeveTask.GetType().Name));

                    //create ChangeShortcutSettingsTask
                    l_pChangeShortcutSettingsTask = new ChangeShortcutSettingsTask();
                    // Five positional values for the shortcut task: hot key, shortcut name,
                    // video-recording flag, submit shortcut and icon buffer, in that order.
                    l_pConfigurationList = new object[5];
                    l_pConfigurationList[0] = a_pAgentSettingData.AgentGeneralSettings.hotKey;//"hotkey";
                    l_pConfigurationList[1] = a_pAgentSettingData.AgentGeneralSettings.shortcutName;//"shortcutName";
                    l_pConfigurationList[2] = a_pAgentSettingData.AgentGeneralSettings.enableVideoRecording;//"enableVideoRecording";
                    l_pConfigurationList[3] = a_pAgentSettingData.AgentGeneralSettings.submitSrShortcut;//"submitSrShortcut";
                    l_pConfigurationList[4] = a_pAgentSettingData.AgentGeneralSettings.hotkeyIconBuffer;//"hotkeyIconBuffer";
                    bOperationSucceded = l_pChangeShortcutSettingsTask.InitSettings(l_pConfigurationList);
                    if (!bOperationSucceded)
                    {
                        l_pChangeShortcutSettingsTask.GetErrorDetails(ref a_eError, ref a_szErrorDescription);
                        l_szErrorDescription = string.Format("Error: Failed to init change shortcut task settings");
                        Log4cplus.ERROR_LogMessage(l_szErrorDescription);
                        bOperationSucceded = false;
                        goto function_exit;
                    }
                    a_pAgentSettingTaskList.Add(l_pChangeShortcutSettingsTask);
                    Log4cplus.INFO_LogMessage(string.Format("Info: Add agent settings task: {0}", l_pChangeShortcutSettingsTask.GetType().Name));

                    //create Credential Provider Setting Task
                    l_pCredentialProviderSettingsTask = new CredentialProviderSettingsTask();
                    // Single flag feeding the credential provider task.
                    l_pConfigurationList = new object[1];
                    l_pConfigurationList[0] = a_pAgentSettingData.AgentGeneralSettings.enableFenberexPS; // "enableFenberexPS"
                    bOperationSucceded = l_pCredentialProviderSettingsTask.InitSettings(l_pConfigurationList);
                    if (!bOperationSucceded)
                    {
                        l_pCredentialProviderSettingsTask.GetErrorDetails(ref a_eError, ref a_szErrorDescription);
                        l_szErrorDescription = string.Format("Error: Failed to init credential provider task settings");
                        Log4cplus.ERROR_LogMessage(l_szErrorDescription);
                        bOperationSucceded = false;
                        goto function_exit;
                    }
                    a_pAgentSettingTaskList.Add(l_pCredentialProviderSettingsTask);
                    Log4cplus.INFO_LogMessage(string.Format("Info: Add agent settings task: {0}", l_pCredentialProviderSettingsTask.GetType().Name));

                    // create Enable Action center Notification
                    l_pEnableActionCenterNotificationTask = new EnableActionCenterNotificationTask();
                    // Single flag feeding the action-center notification task.
                    l_pConfigurationList = new object[1];
                    l_pConfigurationList[0] = a_pAgentSettingData.AgentGeneralSettings.enableActionCenterNotification; // "enableActionCenterNotification"
                    bOperationSucceded = l_pEnableActionCenterNotificationTask.InitSettings(l_pConfigurationList);
                    if (!bOperationSucceded)
                    {
                        l_pEnableActionCenterNotificationTask.GetErrorDetails(ref a_eError, ref a_szErrorDescription);
                        l_szErrorDescription = string.Format("Error: Failed to init enable action center notification settings");
                        Log4cplus.ERROR_LogMessage(l_szErrorDescription);
                        bOperationSucceded = false;
                        goto function_exit;
                    }
                    a_pAgentSettingTaskList.Add(l_pEnableActionCenterNotificationTask);
                    Log4cplus.INFO_LogMessage(string.Format("Info: Add agent settings task: {0}", l_pEnableActionCenterNotificationTask.GetType().Name));
                }

                // create RemoteControlSettingTask
                if (a_pAgentSettingData.Functionality != null && a_pAgentSettingData.Functionality.RemoteControl != null)
                {
                    // Built only when both Functionality and its RemoteControl part exist; six
                    // positional values from the enable flag to the refuse-button text.
                    l_pRemoteControlSettingTask = new RemoteControlSettingTask();
                    l_pConfigurationList = new object[6];
                    l_pConfigurationList[0] = a_pAgentSettingData.Functionality.RemoteControl.enable; // "enable"
                    l_pConfigurationList[1] = a_pAgentSettingData.Functionality.RemoteControl.endUserConfirm; // "endUserConfirm"
                    l_pConfigurationList[2] = a_pAgentSettingData.Functionality.RemoteControl.confirmationHeader; // "confirmationHeader"
                    l_pConfigurationList[3] = a_pAgentSettingData.Functionality.RemoteControl.confirmationMessage; // "confirmationMessage"
                    l_pConfigurationList[4] = a_pAgentSettingData.Functionality.RemoteControl.acceptButton; // "acceptButton"
                    l_pConfigurationList[5] = a_pAgentSettingData.Functionality.RemoteControl.refuseButton; // "refuseButton"
                    bOperationSucceded = l_pRemoteControlSettingTask.InitSettings(l_pConfigurationList);
                    if (!bOperationSucceded)
                    {
                        l_pRemoteControlSettingTask.GetErrorDetails(ref a_eError, ref a_szErrorDescription);
                        l_szErrorDescription = string.Format("Error: Failed to init remote control task settings");
                        Log4cplus.ERROR_LogMessage(l_szErrorDescription);
                        // No goto is needed here because this is the last section; the false
                        // result is returned through the normal exit.
                        bOperationSucceded = false;
                    }
                    else
                    {
                        a_pAgentSettingTaskList.Add(l_pRemoteControlSettingTask);
                        Log4cplus.INFO_LogMessage(string.Format("Info: Add agent settings task: {0}", l_pRemoteControlSettingTask.GetType().Name));
                    }
                }
            }
            catch (Exception l_oExp)
            {
                // Any exception while reading the message, for example a null nested section, is
                // reported as an analysis-command error that carries the exception message.
                a_eError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_ANALYSIS_COMMAND;
                l_szErrorDescription = string.Format("Exception occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_oExp.Message);
                a_szErrorDescription = l_szErrorDescription;
                Log4cplus.ERROR_LogMessage(l_szErrorDescription);
                bOperationSucceded = false;
            }

        function_exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bOperationSucceded;
        }

        /// <summary>
        /// Calls VerifySettings on each task in list order and stops at the first failure, copying
        /// that task's error details into the ref parameters. An exception is logged and returns
        /// false without touching the ref error fields.
        /// </summary>
        protected bool VerifySettingsOnTasksList(List<IAgentSettingTask> a_pAgentSettingTaskList, ref eSAEnumerationsError a_eError, ref string a_szErrorDescription)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bOperationSucceded = true;
            string l_szError = string.Empty;
            string l_szDescription = string.Empty;

            try
            {
                // An empty list passes verification, because bOperationSucceded starts true.
                foreach (IAgentSettingTask l_pAgentSettingTask in a_pAgentSettingTaskList)
                {
                    bOperationSucceded = l_pAgentSettingTask.VerifySettings();
                    if (!bOperationSucceded)
                    {
                        l_pAgentSettingTask.GetErrorDetails(ref a_eError, ref a_szErrorDescription);
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to Verify task {0} settings", l_pAgentSettingTask.GetType().Name));
                        bOperationSucceded = false;
                        break;
                    }
                    Log4cplus.INFO_LogMessage(string.Format("Info: The Task settings was verify: {0}", l_pAgentSettingTask.GetType().Name));
                }
            }
            catch (Exception l_oExp)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_oExp.Message));
                bOperationSucceded = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bOperationSucceded;
        }

        /// <summary>
        /// Applies every task to the shared AgentConfig, stores a_pSettingsID as the handler's
        /// AgentSettingsID property and flushes the config. On any failure after the backup was
        /// loaded, the finally block restores the backup through RollbackAgentSetting, and the
        /// method then returns false even if the rollback worked.
        /// </summary>
        protected bool ApplyChangeSettingsOnTasksList(List<IAgentSettingTask> a_pAgentSettingTaskList, int a_pSettingsID, ref eSAEnumerationsError a_eError, ref string a_szErrorDescription)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_oError = new Error();
     
            bool bOperationSucceded = true;
            string l_szError = string.Empty;
            string l_szDescription = string.Empty;
            AgentConfig l_pAgentConfig = null, l_pBackUpAgentConfig = null;
                    
            try
            {
                // A fresh AgentConfig is loaded from the persisted configuration before any task
                // runs, so it holds the pre-change state for a rollback.
                l_pBackUpAgentConfig = new AgentConfig();
                // If the backup cannot be loaded, the method stops before touching the singleton.
                // l_pAgentConfig is still null then, so the finally block skips the rollback.
                l_oError = l_pBackUpAgentConfig.LoadConf();
                if (!l_oError.Success)
                {
                    a_eError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_FAILED_LOAD_AGENT_CONFIG;
                    l_szDescription = string.Format("Error: Failed to load the agent config to backup object");
                    Log4cplus.ERROR_LogMessage(l_szDescription);
                    a_szErrorDescription = l_szDescription;
                    bOperationSucceded = false;
                    goto function_exit;
                }

                // Tasks write into this shared instance; changes are visible in memory before
                // FlushConfig persists them.
                l_pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                foreach (IAgentSettingTask l_pAgentSettingTask in a_pAgentSettingTaskList)
                {
                    // Each task gets the config and this handler. The loop stops at the first
                    // failure, leaving later tasks unapplied and earlier ones already applied in
                    // memory.
                    bOperationSucceded = l_pAgentSettingTask.ApplySettings(l_pAgentConfig, this);
                    if (!bOperationSucceded)
                    {
                        // The failing task's own error code and description become the values
                        // reported to the server.
                        l_pAgentSettingTask.GetErrorDetails(ref a_eError, ref a_szErrorDescription);
                        l_szDescription = string.Format("Error: Failed to Apply Settings on task {0} "
                                            , l_pAgentSettingTask.GetType().Name);
                        Log4cplus.ERROR_LogMessage(l_szDescription);
                        bOperationSucceded = false;
                        break;
                    }
                    Log4cplus.INFO_LogMessage(string.Format("Info: The Task settings was apply: {0}", l_pAgentSettingTask.GetType().Name));
                }

                //  set setting ID only if all the actions apply succeeded.
                if (!bOperationSucceded)
                {
                    l_szDescription = string.Format("Error: Failed to apply settings");
                    Log4cplus.ERROR_LogMessage(l_szDescription);
                    bOperationSucceded = false;
                    goto function_exit;
                }

                // The new ID is written only after all tasks applied, so a failed request leaves
                // the stored AgentSettingsID unchanged in memory.
                ConfigurationHelper.SetPropertiesValues(l_pAgentConfig, "DynamicConfigurationHandler", "AgentSettingsID", a_pSettingsID.ToString());
                if (!bOperationSucceded)
                {
                    a_eError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_FAILED_SET_SETTING_ID_IN_CONFIG;
                    l_szDescription = string.Format("Error: Failed to set the property value: Handler: {0}, Property {1}", "DynamicConfigurationHandler", "AgentSettingsID");
                    Log4cplus.ERROR_LogMessage(l_szDescription);
                    a_szErrorDescription = l_szDescription;
                    bOperationSucceded = false;
                    goto function_exit;
                }

                // Persists the modified singleton; a flush failure is set as the error and
                // triggers the rollback in the finally block.
                l_oError = l_pAgentConfig.FlushConfig();
                if (!l_oError.Success)
                {
                    a_eError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_FAILED_FLASH_AGENT_CONFIG;
                    l_szDescription = string.Format("Error: Failed to flash the agent config file with the new settings");
                    a_szErrorDescription = l_szDescription;
                    Log4cplus.ERROR_LogMessage(l_szDescription);
                    bOperationSucceded = false;
                }
            }
            catch (Exception l_oExp)
            {
                a_eError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_FAILED_APPLY_NEW_SETTINGS;
                l_szDescription = string.Format("Exception occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_oExp.Message);
                a_szErrorDescription = l_szDescription;
                Log4cplus.ERROR_LogMessage(l_szDescription);
                bOperationSucceded = false;
            }
            finally
            {
                // in case of failure, rollback on all agent configuration
                try
                {
                    // The finally block also runs when a goto leaves the try block, so every
                    // failure path after the backup load reaches this rollback.
                    if (!bOperationSucceded && l_pBackUpAgentConfig != null && l_pAgentConfig != null)
                    {
                        // Both null checks matter: a failed backup load reaches here with
                        // l_pAgentConfig still null.
                        bOperationSucceded = RollbackAgentSetting(l_pBackUpAgentConfig);
                        if (!bOperationSucceded)
                        {
                            l_szDescription = string.Format("Error: Failed to rollback agent setting");
                            Log4cplus.ERROR_LogMessage(l_szDescription);
                            bOperationSucceded = false;
                        }
                        // Whatever the rollback returned, the request itself failed, so false is
                        // returned to the caller.
                        bOperationSucceded = false;
                    }
                }
                catch (Exception l_oExp)
                {
                    l_szDescription = string.Format("Exception occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_oExp.Message);
                    Log4cplus.ERROR_LogMessage(l_szDescription);
                    bOperationSucceded = false;
                }
            }
        function_exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bOperationSucceded;
        }

        /// <summary>
        /// Writes the pre-change backup back to the persisted configuration and shuts the worker
        /// down; the persistent log records that the agent is expected to restart. The return value
        /// is the result of the worker shutdown.
        /// </summary>
        protected bool RollbackAgentSetting(AgentConfig a_pBackUpAgentConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_oError = new Error();

            bool bOperationSucceded = true;
            string l_szError = string.Empty;
            string l_szDescription = string.Empty;

            try
            {
                // FirstTime is set to "Y" on the backup before it is flushed, so the restored file
                // carries that value.
                a_pBackUpAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.FirstTime = "Y";
                // Flushes the backup object, not the singleton, so the in-memory singleton still
                // holds the partly applied settings.
                l_oError = a_pBackUpAgentConfig.FlushConfig();
                if (!l_oError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to flash backup agent config"));
                    bOperationSucceded = false;
                }

                // The worker is shut down with this handler passed in, which is where the expected
                // restart comes from.
                ShoutDownWorkerHelper l_oWorkerHelper = new ShoutDownWorkerHelper();
                bOperationSucceded = l_oWorkerHelper.ShutdownWorker(this); 
                if(!bOperationSucceded)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to shutdown worker for force rollback"));
                    bOperationSucceded = false;
                }

				Log4cplus.Persistent_LogMessage(string.Format("Info: The agent  setting as been rollback and expected to restart"));
            }
            catch (Exception l_oExp)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_oExp.Message));
                bOperationSucceded = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bOperationSucceded;
        }

        /// <summary>
        /// Builds a text report of a failed request and posts it through Notify. It returns true
        /// whenever no exception was thrown, because Notify gives back no result that is checked
        /// here.
        /// </summary>
        protected bool SendFailureDescriptionToServer(eSAEnumerationsError a_eError, string a_szErrorDescription, int a_iNewSettingID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bOperationSucceded = true;
            string l_szError = string.Empty;
            string l_szDescription = string.Empty;
            string l_pAgentSettingFailureDescription = null;
            object l_pHandlerPostInformationData = null;
            int l_iSettingID = 0;


            try
            {
                // Reads the AgentSettingsID stored in the current config, defaulting to 0 when the
                // property is absent. Because the new ID is written only after every task applied,
                // this is normally the ID from before the request.
                l_iSettingID = ConfigurationHelper.GetPropertiesValueAsNumber(CSingleton<AgentConfig>.CreateInstance(), "DynamicConfigurationHandler", "AgentSettingsID", 0);

                // Example: stored ID 5, new ID 7 and error description "bad url" give three
                // CRLF-separated lines: "Apply setting id from 5 to 7 has been failed", "Error
                // code: " followed by the numeric enum value, and "Error Description: bad url".
                l_pAgentSettingFailureDescription = string.Format("Apply setting id from {0} to {1} has been failed\r\n" +
                                                   "Error code: {2}\r\n" +
                                                   "Error Description: {3}", l_iSettingID, a_iNewSettingID, (int)a_eError, a_szErrorDescription);

				Log4cplus.INFO_LogMessage(string.Format("Info: Sending failure description to server message: \n{0}", l_pAgentSettingFailureDescription));

                // Request for the "agententry" servlet with a server response expected. It is not
                // forced when the agent is disabled, and the report text is sent as UTF-16
                // little-endian bytes via Encoding.Unicode.
                l_pHandlerPostInformationData = new HandlerPostInformationData()
                {
                    ActionDescription = "DynamicConfigurationHandler",
                    GetServerResp = true,
                    LogInUserName = Environment.UserName,
                    ForceSendRequestInDisableAgentState = false,
                    ServletName = "agententry",
                    HandlerData = Encoding.Unicode.GetBytes(l_pAgentSettingFailureDescription)
                };

                // The data object is passed by ref, as Notify requires; the report is sent under
                // the dynamic-configuration error event.
                Notify(eSAHWEventID.SAHW_DYNAMIC_CONFIGURATION_REPORT_ERROR, ref l_pHandlerPostInformationData);

            }
            catch (Exception l_oExp)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_oExp.Message));
                bOperationSucceded = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bOperationSucceded;
        }

        /// <summary>
        /// Holds no resources; Dispose only logs entry and exit.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
