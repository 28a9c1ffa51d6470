/*
 * Installs, checks, upgrades and removes a TeamViewer host as an embedded service of the agent,
 * and reports its rollout data to the server. Whether the agent installed TeamViewer is tracked in
 * the SharedMemoryForEmbeddedServices singleton and mirrored in the Installed_By_FenbeRex value
 * under the agent's TeamViewer registry key, which the constructor reads back at start.
 * m_ExtraData is the key/value set sent to the server as ExtData: the constructor seeds it,
 * ReadRolloutFile fills it from rolloutfile.tv13, and the install, upgrade and uninstall paths
 * switch its actionType entry. The server's registration reply then decides, in
 * PostActionAfterRegistration, whether the installed TeamViewer is kept and its service disabled,
 * or uninstalled. Registry, service and process work all goes through the ISystemCall made by the
 * SystemCallFactory singleton, and most methods turn exceptions into a failed Error instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;
using Microsoft.Win32;
using FenbeRex.ZendaNex.SystemCallFactory;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Diagnostics;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Heplers;
using System.Runtime.InteropServices;
using System.IO;


namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines
{
    /// <summary>
    /// One engine per agent process. It is built only when the EmbeddedServicesHandler
    /// configuration turns TeamViewer on; otherwise the constructor throws and no engine exists.
    /// </summary>
    public class TeamViewerEmbeddedServicesEngineV13 : AbstractServiceEngines
    {
        /// <summary>
        /// Milliseconds to wait between checks for the rollout file. Together with
        /// AMOUNT_FIND_ROLLOUT_FILE this gives checks at about 0, 2, 4 and 6 seconds before
        /// ReadRolloutFile gives up.
        /// </summary>
        private const int INTERVAL_FIND_ROLLOUT_FILE = 2000;
        /// <summary>
        /// Number of wait rounds in ReadRolloutFile's polling loop; one more existence check
        /// follows the loop.
        /// </summary>
        private const int AMOUNT_FIND_ROLLOUT_FILE = 3;
        /// <summary>
        /// Win32 system error code compared with Error.SystemErrorCode after StartWindowsService,
        /// so a start that fails only because the service already runs counts as started.
        /// </summary>
        private const int SERVICE_IS_ALREADY_RUNNING = 1056;

        private EmbeddedServicesResultWithCallback m_EmbeddedServicesResultWithCallback = null;
        /// <summary>
        /// Values sent to the server as ExtData. Keys are every eTeamViewerRolloutFileFields name,
        /// plus protocolVersion and actionType; AddExtraData copies them into the result in
        /// dictionary order.
        /// </summary>
        protected Dictionary<string, string> m_ExtraData = null;
        /// <summary>
        /// Key/value data that came with the server's request. It stays null until
        /// InstallEmbeddedService converts it, and CheckAndSetSettingsPassword reads
        /// SettingsPassword from it, so that check depends on an install having run first.
        /// </summary>
        protected Dictionary<string, string> m_ExtraDataFromServer = null;
        /// <summary>
        /// Set only to true, by PostActionAfterRegistrationInDeployMode, when the server's reply
        /// says TeamViewer is registered.
        /// </summary>
        private bool m_IsRegisteredByFenberex = false;

        protected const int CSIDL_COMMON_DESKTOPDIRECTORY = 0X19;
        protected Dictionary<int, EmbeddedServicesResultWithCallback> m_EmbeddedServicesCallback;
        AgentConfig m_AgentConfig = null;
        /// <summary>
        /// Agent registry key shared by PostActionAfterRegistrationInUndeployMode and
        /// OpenAndSetToRegistry. Each opens it writable, writes Installed_By_FenbeRex and then
        /// closes it.
        /// </summary>
        RegistryKey l_AgentRegistryEmbeddedServices;
        /// <summary>
        /// Milliseconds ReadRolloutFile waits on the stop event before a Deploy read; the
        /// constructor overrides the default from the TeamViewerHandler configuration.
        /// </summary>
        private int m_WaitBeforReadRolloutFile = DEFAULT_WAIT_BEFOR_READ_ROLLOUT_FILE;
        /// <summary>
        /// 60 000 ms. Used when the WaitBeforReadRolloutFile property is absent.
        /// </summary>
        private const int DEFAULT_WAIT_BEFOR_READ_ROLLOUT_FILE = 1000 * 60; // 1 minute 
        private const string WAIT_BEFOR_READ_ROLLOUT_FILE_PROPERTY_NAME = "WaitBeforReadRolloutFile";

        /// <summary>
        /// Order matters: the enable check runs first so a disabled TeamViewer never touches the
        /// registry, then the shared memory is loaded from the registry, and m_ExtraData is seeded
        /// last.
        /// </summary>
        public TeamViewerEmbeddedServicesEngineV13()
        {
            Log4cplus.DEBUG_LogMessage("Enter");


            string GEN_PROPERTY_ENABLE_EMBEDDED_SERVICES_TEAM_VIEWER = "EnableTeamViewer";

            m_AgentConfig = CSingleton<AgentConfig>.CreateInstance();

            // The default is 0, so a missing EnableTeamViewer property counts as disabled and
            // stops construction.
            int l_IsEnableTeamViewer = ConfigurationHelper.GetPropertiesValueAsNumber(m_AgentConfig, "EmbeddedServicesHandler", GEN_PROPERTY_ENABLE_EMBEDDED_SERVICES_TEAM_VIEWER, 0);
            if (l_IsEnableTeamViewer == 0)
            {
                // Throwing here is how a disabled TeamViewer is reported; the caller gets no
                // engine object.
                throw new Exception("The embedded services team viewer is not enable");
            }

            // The value is read as a number of milliseconds and later passed straight to
            // m_StopEvent.WaitOne.
            m_WaitBeforReadRolloutFile = ConfigurationHelper.GetPropertiesValueAsNumber(m_AgentConfig, "TeamViewerHandler", WAIT_BEFOR_READ_ROLLOUT_FILE_PROPERTY_NAME, DEFAULT_WAIT_BEFOR_READ_ROLLOUT_FILE);


            // Loads the Installed_By_FenbeRex state into shared memory, so
            // IsEmbeddedServiceInstalledByFenbeRex reflects earlier runs of the agent.
            GetOrCreateEmbeddedServicesTeamViewerRegistry();

            m_EmbeddedServicesResultWithCallback = new EmbeddedServicesResultWithCallback();

            m_ExtraData = new Dictionary<string, string>();
            // Enum.GetName is called with the loop index as the enum value, so a rollout field
            // gets a key only if its enum value falls within 0 to Length - 1. ReadRolloutFile
            // later finds the same keys by position in the same way.
            for (int i = 0; i < Enum.GetValues(typeof(eTeamViewerRolloutFileFields)).Length; i++)
            {
                string l_EnumVal = Enum.GetName(typeof(eTeamViewerRolloutFileFields), i);
                // Every rollout field starts empty, so a rollout file with fewer fields still
                // sends all keys, and the missing ones are blank.
                m_ExtraData.Add(l_EnumVal, "");
            }
            // A fixed entry that is sent with every ExtData set, whether or not the rollout file
            // was read.
            m_ExtraData.Add("protocolVersion", "2");

            // Counter used by PostActionAfterRegistrationInUndeployMode to act on at most two
            // replies in a row.
            m_NumberOfPostToServer = 0;
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Creates the agent's TeamViewer key under HKLM if it is missing, then syncs shared memory
        /// with it. A stored name is copied into shared memory; an empty value is overwritten with
        /// the shared memory's current state. Any exception is only logged, so construction goes on
        /// with shared memory unchanged.
        /// </summary>
        private void GetOrCreateEmbeddedServicesTeamViewerRegistry()
        {
            SharedMemoryForEmbeddedServices l_SharedMemory = CSingleton<SharedMemoryForEmbeddedServices>.CreateInstance();
            string l_RegistryTeamViewerEmbeddedServices = "SOFTWARE\\FenbeRex\\SAEmbeddedServices\\TeamViewer\\";
            string l_KeyNameInRegistry = "Installed_By_FenbeRex";
            ISystemCall l_ISystemCall = null;
            RegistryKey l_TeamViewerRegistry = null;
            string l_IsInstalledByFenberex = string.Empty;
            Error l_BuildErrorReport = new Error();

            try
            {
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                // The key is opened only for this read or write and is disposed at the end of the
                // using block.
                using (l_TeamViewerRegistry = l_ISystemCall.RegistryLocalMachineCreateSubKey(l_RegistryTeamViewerEmbeddedServices))
                {
                    if (l_TeamViewerRegistry == null)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to create sub key in registry = {0}", l_RegistryTeamViewerEmbeddedServices));
                        throw new Exception(String.Format("Failed to create sub key in registry = {0}", l_RegistryTeamViewerEmbeddedServices));
                    }

                    // Missing values read as "unknown". A non-null value must be an
                    // eInstalledbyFenbeRex name, or Enum.Parse throws and the catch only logs it,
                    // which leaves shared memory as it was.
                    l_IsInstalledByFenberex = (string)l_ISystemCall.RegistryGetValue(l_TeamViewerRegistry, "Installed_By_FenbeRex", "unknown");
                    Log4cplus.INFO_LogMessage(string.Format("The value in registry {0} is {1}", l_KeyNameInRegistry, l_IsInstalledByFenberex));

                    // Reached only when the stored value is empty, since a missing value comes
                    // back as the default "unknown". The shared memory's current state is then
                    // written over it instead of being read from it.
                    if (string.IsNullOrEmpty(l_IsInstalledByFenberex))
                    {
                        Log4cplus.WARN_LogMessage(String.Format("Failed to get registry value = {0}", l_KeyNameInRegistry));
                        l_ISystemCall.RegistrySetValue(l_TeamViewerRegistry, l_KeyNameInRegistry, l_SharedMemory.IsInstalled, RegistryValueKind.String);
                    }
                    else
                    {
                        l_SharedMemory.IsInstalled = (SharedMemoryForEmbeddedServices.eInstalledbyFenbeRex)Enum.Parse(typeof(SharedMemoryForEmbeddedServices.eInstalledbyFenbeRex), l_IsInstalledByFenberex);
                    }
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

        }

        /// <summary>
        /// Returns true when a Windows service named TeamViewer exists. The check ignores the
        /// passed data, and any exception is logged and reported as not installed.
        /// </summary>
        public override bool IsEmbeddedServiceInstalled(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_IsInstalled = false;
            ISystemCall l_ISystemCall;
            const string TEAM_VIEWER_SERVICE_NAME = "TeamViewer";
            Error l_BuildErrorReport = new Error();
            try
            {
                SystemCallFactory l_LocalSystemCallFactory = CSingleton<SystemCallFactory>.CreateInstance();
                l_ISystemCall = l_LocalSystemCallFactory.CreateInstance();
                l_IsInstalled = l_ISystemCall.IsWindowsServiceinstalled(TEAM_VIEWER_SERVICE_NAME);
                if (!l_IsInstalled)
                {
                    Log4cplus.INFO_LogMessage("The Team Viewer is not found in the machine");
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_IsInstalled;

        }

        /// <summary>
        /// Reports true only when shared memory holds installed. Unknown, uninstalled and any other
        /// state all return false; only unknown gets its own log line.
        /// </summary>
        public override bool IsEmbeddedServiceInstalledByFenbeRex(EmbeddedServiceData a_EmbeddedServiceData)
        {
            SharedMemoryForEmbeddedServices l_SharedMemory = CSingleton<SharedMemoryForEmbeddedServices>.CreateInstance();

            if (l_SharedMemory.IsInstalled == SharedMemoryForEmbeddedServices.eInstalledbyFenbeRex.installed)
            {
                Log4cplus.INFO_LogMessage("TeamViewer installed by FenbeRex");
                return true;
            }
            else if (l_SharedMemory.IsInstalled == SharedMemoryForEmbeddedServices.eInstalledbyFenbeRex.unknown)
            {
                Log4cplus.INFO_LogMessage("Unknown if TeamViewer installed by FenbeRex");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Runs the install steps in order and stops at the first failure: convert the server's
        /// ExtData, mark actionType as Deploy, run the silent setup, mark shared memory installed,
        /// append the description signature, then set TeamViewer's registry options. Shared memory
        /// is set to installed as soon as the setup returns, so a later failure leaves it
        /// installed.
        /// </summary>
        public override Error InstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_BuildErrorReport = new Error();

            try
            {
                // Fills m_ExtraDataFromServer, which CheckAndSetSettingsPassword needs later in
                // this same method.
                l_BuildErrorReport = ConvertExtraDataToDictionary(a_EmbeddedServiceData.ExtData, out m_ExtraDataFromServer);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary object");
                }
                else
                {
                    AddItemToDictionary("actionType", eTeamViewerActionType.Deploy.ToString());

                    l_BuildErrorReport = RunSetup(a_EmbeddedServiceData, a_SeupFolderPath);
                    if (!l_BuildErrorReport.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to run team viewer setup fie");
                    }
                    else
                    {
                        CSingleton<SharedMemoryForEmbeddedServices>.CreateInstance().IsInstalled = SharedMemoryForEmbeddedServices.eInstalledbyFenbeRex.installed;

                        l_BuildErrorReport = SetFenbeRexSignature();
                        if (!l_BuildErrorReport.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to set fenberex signature");
                        }
                        else
                        {
                            // Feature failures are not fatal in general: only the
                            // settings-password error code is kept as a failure, and any other
                            // error is reset to success.
                            l_BuildErrorReport = DisableTeamViewerFeatures();
                            if (!l_BuildErrorReport.Success)
                            {
                                Log4cplus.WARN_LogMessage("Failed to disable TeamViewer features");

                                // With this code the error is returned to the caller, and the log
                                // says the agent will remove TeamViewer.
                                if (l_BuildErrorReport.FenbeRexError == eSAEnumerationsError.SAHW_ERR_TEAM_VIEWER_SETTING_PASSWORD_FAILED)
                                {
                                    Log4cplus.ERROR_LogMessage("Failed to set TeamViewer settings with password. The agent will uninstall the TeamViewer");
                                }
                                else
                                {
                                    l_BuildErrorReport.Reset();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;

        }


        /// <summary>
        /// Fills m_ExtraData from rolloutfile.tv13, found next to the TeamViewer service binary.
        /// For Deploy it first waits m_WaitBeforReadRolloutFile on the stop event. It then polls
        /// for the file, splits its text on commas and stores each part under the rollout field
        /// name for its position. A stop event at either wait ends the read with an error.
        /// </summary>
        private Error ReadRolloutFile(EmbeddedServicesDTO.eEmbeddedServiceAction a_ActionType)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_BuildErrorReport = new Error();
            string l_TeamViewerServiceBinPath = null;
            string l_updatedTeamviewerFilePath = null;
            int MAX_NUMBER_TO_SPLIT = 3;
            string[] l_RolloutFileFields = null;
            ISystemCall l_ISystemCall = null;
            try
            {
                if (a_ActionType == EmbeddedServicesDTO.eEmbeddedServiceAction.Deploy)
                {
                    Log4cplus.INFO_LogMessage("Wait before read the rollout file until the team viewer ready");
                    // WaitOne returns true only when the stop event is signalled within the
                    // timeout, so a normal wait falls through after the full delay.
                    if (m_StopEvent.WaitOne(m_WaitBeforReadRolloutFile))
                    {
                        l_BuildErrorReport.SetError(eSAEnumerationsError.STOP_EVENT_OCCURRED, "Stop event occurred");
                        Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
                        return l_BuildErrorReport;
                    }
                }

                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                l_BuildErrorReport = l_ISystemCall.GetServiceBinPath("TeamViewer", ref l_TeamViewerServiceBinPath);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get service bin path {0}", "TeamViewer"));
                    return l_BuildErrorReport;
                }
                // Each quote in the service path becomes a space and Trim removes those at the
                // ends. For example "\"C:\\Program Files\\TeamViewer\\TeamViewer_Service.exe\""
                // becomes C:\\Program Files\\TeamViewer\\TeamViewer_Service.exe, whose folder
                // holds rolloutfile.tv13.
                l_TeamViewerServiceBinPath = l_TeamViewerServiceBinPath.Replace('"', ' ').Trim();
                l_updatedTeamviewerFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(l_TeamViewerServiceBinPath), "rolloutfile.tv13");

                // Checks the file, and if it is missing waits INTERVAL_FIND_ROLLOUT_FILE on the
                // stop event, at most AMOUNT_FIND_ROLLOUT_FILE times. A file that appears during
                // the last wait is caught by the check after the loop.
                for (int i = 0; i < AMOUNT_FIND_ROLLOUT_FILE; i++)
                {
                    if (l_ISystemCall.FileExists(l_updatedTeamviewerFilePath))
                    {
                        break;
                    }
                    if (m_StopEvent.WaitOne(INTERVAL_FIND_ROLLOUT_FILE))
                    {
                        l_BuildErrorReport.SetError(0, "stop event occurred");
                        Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
                        return l_BuildErrorReport;
                    }
                }

                // Final check after the last wait; only this one decides that the file is missing.
                if (false == l_ISystemCall.FileExists(l_updatedTeamviewerFilePath))
                {
                    l_BuildErrorReport.SetError(eSAEnumerationsError.SAHW_ERR_TEAM_VIEWER_ROLLOUT_FILE_NOT_EXIST, string.Format("Failed to find Rollout file in {0}", l_updatedTeamviewerFilePath));
                    Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
                    return l_BuildErrorReport;
                }
                // Splits into at most three parts, and the last part keeps any further commas. For
                // example "a,b,c,d" gives a, b and "c,d"; "a,b" gives two parts, and the third
                // field keeps its earlier value.
                l_RolloutFileFields = l_ISystemCall.ReadAllText(l_updatedTeamviewerFilePath).Split(new char[] { ',' }, MAX_NUMBER_TO_SPLIT);

                for (int i = 0; i < l_RolloutFileFields.Length; i++)
                {
                    string enumName = Enum.GetName(typeof(eTeamViewerRolloutFileFields), i);
                    // The field name is taken from the enum by the part's position, so part 0 goes
                    // to the enum member with value 0, and so on.
                    m_ExtraData[enumName] = l_RolloutFileFields[i];
                    Log4cplus.INFO_LogMessage(string.Format("Add field {0} = {1}", enumName, m_ExtraData[enumName]));
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;
        }


        /// <summary>
        /// Does nothing but log when no TeamViewer service exists, and the fresh Error means
        /// success in that case. Otherwise it starts the service, builds the result with actionType
        /// Undeploy and the rollout data, sends it through the register callback, and runs the
        /// uninstaller only if the reply says TeamViewer is registered by FenbeRex.
        /// </summary>
        public override Error UnInstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            EmbeddedServicesResult l_EmbeddedServicesResult = null;
            EmbeddedServicesReturnRegistration l_EmbeddedServicesReturnRegistration = null;
            Error l_BuildErrorReport = new Error();

            try
            {
                if (false == IsEmbeddedServiceInstalled(a_EmbeddedServiceData))
                {
                    Log4cplus.WARN_LogMessage("Team viewer is not installed on this machine");
                }
                else
                {
                    // The result carries the request's version and name and this engine's sender
                    // id; AddExtraData adds the ExtData pairs.
                    l_EmbeddedServicesResult = new EmbeddedServicesResult();
                    l_EmbeddedServicesResult.EmbeddedServiceVersion = a_EmbeddedServiceData.EmbeddedServiceVersion;
                    l_EmbeddedServicesResult.Name = a_EmbeddedServiceData.Name;
                    l_EmbeddedServicesResult.SenderID = m_SenderID;

                    l_BuildErrorReport = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().StartWindowsService("TeamViewer");
                    // A failure with the already-running code is treated as a running service, and
                    // the uninstall goes on.
                    if (false == l_BuildErrorReport.Success && l_BuildErrorReport.SystemErrorCode != SERVICE_IS_ALREADY_RUNNING)
                    {
                        Log4cplus.ERROR_LogMessage("Failed start windows service team viewer");
                    }
                    else
                    {
                        AddItemToDictionary("actionType", eTeamViewerActionType.Undeploy.ToString());

                        // AddExtraData reads the rollout file when the installed major version is
                        // not 12, and a failed read fails this step and stops the uninstall.
                        l_BuildErrorReport = AddExtraData(a_EmbeddedServiceData, l_EmbeddedServicesResult);
                        if (!l_BuildErrorReport.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to add extra data to result object");
                        }
                        else if (m_EmbeddedServicesRegisterCallback != null)
                        {
                            // The callback fills l_EmbeddedServicesReturnRegistration with the
                            // server's reply, which the checks below read.
                            l_BuildErrorReport = m_EmbeddedServicesRegisterCallback(l_EmbeddedServicesResult, ref l_EmbeddedServicesReturnRegistration);
                            if (!l_BuildErrorReport.Success)
                            {
                                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.FenbeRexErrorDescription);
                            }
                            else
                            {
                                // Blanks the actionType value in the result's ExtData after the
                                // reply has come back.
                                l_BuildErrorReport = CheckAndReplaceActionType(l_EmbeddedServicesResult);
                                if (!l_BuildErrorReport.Success)
                                {
                                    Log4cplus.Persistent_LogMessage("Failed to check and replace action type");
                                }
                                else if (l_EmbeddedServicesReturnRegistration == null || (!l_EmbeddedServicesReturnRegistration.isRegisteredByFenberex))
                                {
                                    Log4cplus.Persistent_LogMessage("Team Viewer is not registered by Fenberex");
                                }
                                else
                                {
                                    Log4cplus.Persistent_LogMessage("Team Viewer is registered by Fenberex");
                                    UninstallTvOnllyWhenFenbeRexAsks();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;
        }


        /// <summary>
        /// Blanks the value of the actionType pair in the result's ExtData and keeps every other
        /// pair. Single throws when there is no actionType key or more than one, and the catch
        /// turns that into a failed Error, so the pairs stay unchanged in that case.
        /// </summary>
        private Error CheckAndReplaceActionType(EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            string l_Search = "actionType";
            Error l_BuildErrorReport = new Error();
            KeyValuePair<string, string> l_SingleActionTypeKey = new KeyValuePair<string, string>();
            IList<KeyValuePair<string, string>> l_ExtDataAsList = null;

            try
            {
                l_ExtDataAsList = a_EmbeddedServicesResult.ExtData.AsQueryable().ToList();
                if (l_ExtDataAsList == null)
                {
                    l_BuildErrorReport.SetError(eSAEnumerationsError.SAHW_ERR_CONVERT, "Can't convert ExtData to list");
                    Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
                    return l_BuildErrorReport;
                }

                l_SingleActionTypeKey = l_ExtDataAsList.Single((x => x.Key == l_Search));

                if (!l_ExtDataAsList.Contains(l_SingleActionTypeKey))
                {
                    l_BuildErrorReport.SetError(eSAEnumerationsError.SAHW_ERR_CONTAINS, string.Format("ExtData not contain - {0}", l_Search));
                    Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
                    return l_BuildErrorReport;
                }

                Log4cplus.INFO_LogMessage(string.Format("ExtData contain - {0}", l_Search));

                int l_CounIndexOfExtData = 0;
                // KeyValuePair cannot be changed in place, so each element is replaced with a new
                // pair at the same index; l_CounIndexOfExtData tracks that index.
                foreach (KeyValuePair<string, string> l_ExtDataValue in a_EmbeddedServicesResult.ExtData)
                {
                    if (l_ExtDataValue.Key == l_Search)
                    {
                        a_EmbeddedServicesResult.ExtData[l_CounIndexOfExtData] = new KeyValuePair<string, string>(l_ExtDataValue.Key, string.Empty);
                    }
                    else
                    {
                        a_EmbeddedServicesResult.ExtData[l_CounIndexOfExtData] = new KeyValuePair<string, string>(l_ExtDataValue.Key, l_ExtDataValue.Value);
                    }

                    l_CounIndexOfExtData++;
                }

            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            return l_BuildErrorReport;
        }


        /// <summary>
        /// Adds the key or overwrites its value, and logs which of the two happened. Used to switch
        /// actionType between Deploy and Undeploy.
        /// </summary>
        private void AddItemToDictionary(string a_Key, string a_Value)
        {
            if (m_ExtraData.ContainsKey(a_Key))
            {
                m_ExtraData[a_Key] = a_Value;
                Log4cplus.INFO_LogMessage(string.Format("Set to ExtraData key = {0} value = {1}", a_Key, a_Value));
            }
            else
            {
                m_ExtraData.Add(a_Key, a_Value);
                Log4cplus.INFO_LogMessage(string.Format("Add to ExtraData key = {0} value = {1}", a_Key, a_Value));
            }
        }

        /// <summary>
        /// Runs uninstall.exe from the folder of the TeamViewer service binary, silently, and waits
        /// for it to exit. Quotes are stripped from the service path first, as in ReadRolloutFile.
        /// Callers run it only after a reply or state says FenbeRex installed or registered
        /// TeamViewer.
        /// </summary>
        private Error UninstallTvOnllyWhenFenbeRexAsks()
        {
            Error l_BuildErrorReport = new Error();
            string l_TeamViewerServiceBinPath = null;
            string l_TeamViewerUninstallPath = null;

            try
            {
                l_BuildErrorReport = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().GetServiceBinPath("TeamViewer", ref l_TeamViewerServiceBinPath);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get service bin path {0}", "TeamViewer"));
                    return l_BuildErrorReport;
                }
                l_TeamViewerServiceBinPath = l_TeamViewerServiceBinPath.Replace('"', ' ').Trim();
                l_TeamViewerUninstallPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(l_TeamViewerServiceBinPath), "uninstall.exe");

                l_BuildErrorReport = RunUninstall(l_TeamViewerUninstallPath);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to uninstall TeamViewer");
                    return l_BuildErrorReport;
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            return l_BuildErrorReport;
        }

        /// <summary>
        /// Sets actionType to Deploy before anything else, so m_ExtraData changes even when the
        /// check ends in false. It then makes sure the service is started, reads the installed
        /// product version and compares it with the version the server sent. Any failure or
        /// exception gives false.
        /// </summary>
        public override bool IsNeedtoUpgrade(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_IsNeedToUpgrade = false;
            Error l_BuildErrorReport = new Error();
            string l_TeamViewerVersion = null;
            string[] l_NewUpdatedServiceVersionData = null;
            string[] l_CurrentServiceVersionData = null;

            try
            {
                AddItemToDictionary("actionType", eTeamViewerActionType.Deploy.ToString());

                l_BuildErrorReport = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().StartWindowsService("TeamViewer");
                if (false == l_BuildErrorReport.Success && l_BuildErrorReport.SystemErrorCode != SERVICE_IS_ALREADY_RUNNING)
                {
                    Log4cplus.ERROR_LogMessage("Failed start windows service team viewer");
                }
                else
                {
                    // A failed version read leaves the answer false, so no upgrade is tried.
                    l_BuildErrorReport = GetTeamViewerVersion(a_EmbeddedServiceData, ref l_TeamViewerVersion);
                    if (!l_BuildErrorReport.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to get Team Viewer Version");
                        l_IsNeedToUpgrade = false;
                    }
                    else
                    {
                        // Both versions are split on dots. An installed version that is null makes
                        // Split throw, and the catch returns false.
                        l_NewUpdatedServiceVersionData = a_EmbeddedServiceData.EmbeddedServiceVersion.Split('.'); //version from FenbeRex server
                        l_CurrentServiceVersionData = l_TeamViewerVersion.Split('.');

                        // Versions are compared part by part from the left, and the first part
                        // that differs decides. Lower means no upgrade, higher means upgrade, and
                        // all parts equal means no upgrade. For example, 13.2 against 13.5
                        // returns false, while 13.6 or 14.0 against 13.5 returns true. Parts past the end
                        // of the installed version are ignored, and a part that is not a number
                        // throws, which ends in false.
                        for (int i = 0; i < l_NewUpdatedServiceVersionData.Length; i++)
                        {
                            if (i < l_CurrentServiceVersionData.Length)
                            {
                                int l_NewData = int.Parse(l_NewUpdatedServiceVersionData[i]);
                                int l_CurrentData = int.Parse(l_CurrentServiceVersionData[i]);

                                if (l_NewData < l_CurrentData)
                                {
                                    break;
                                }
                                else if (l_NewData > l_CurrentData)
                                {
                                    l_IsNeedToUpgrade = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
                l_IsNeedToUpgrade = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_IsNeedToUpgrade;
        }


        /// <summary>
        /// Upgrade is uninstall then install with the same data. Since the uninstall reports
        /// success when TeamViewer is missing, or when the server does not say it is registered,
        /// the install still runs in those cases over whatever is there.
        /// </summary>
        public override Error Upgrade(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_BuildErrorReport = new Error();

            try
            {
                l_BuildErrorReport = UnInstallEmbeddedService(a_EmbeddedServiceData);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to Uninstall the team viewer");
                }
                else
                {
                    l_BuildErrorReport = InstallEmbeddedService(a_EmbeddedServiceData, a_SeupFolderPath);
                    if (!l_BuildErrorReport.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to install the team viewer");
                    }
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;
        }

        /// <summary>
        /// Copies m_ExtraData into the result's ExtData, first refreshing it from the rollout file
        /// unless the installed major version is 12. A failed rollout read is logged and returned,
        /// but the copy still runs with the values m_ExtraData already had.
        /// </summary>
        public override Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_BuildErrorReport = new Error();

            try
            {
                // GetCurrrentVersion returns null when the version can't be read, and Split then
                // throws. The catch returns a failed Error, and ExtData is not built.
                if (GetCurrrentVersion(a_EmbeddedServiceData).Split('.')[0] != "12")
                {

                    l_BuildErrorReport = ReadRolloutFile(a_EmbeddedServiceData.Action);
                    if (!l_BuildErrorReport.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to read rollout file");
                    }

                    // For a Deploy request the actionType entry is set to Undeploy after the
                    // rollout read, so that is the value sent with this ExtData.
                    if (a_EmbeddedServiceData.Action == EmbeddedServicesDTO.eEmbeddedServiceAction.Deploy)
                    {
                        AddItemToDictionary("actionType", eTeamViewerActionType.Undeploy.ToString());
                    }

                }

                // The array is sized to the dictionary, and the pairs are copied in the
                // dictionary's enumeration order.
                a_EmbeddedServicesResult.ExtData = new KeyValuePair<string, string>[m_ExtraData.Count];
                int l_CountIndex = 0;
                foreach (KeyValuePair<string, string> l_ExtDataValue in m_ExtraData)
                {
                    a_EmbeddedServicesResult.ExtData[l_CountIndex] = new KeyValuePair<string, string>(l_ExtDataValue.Key, l_ExtDataValue.Value);

                    l_CountIndex++;
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;
        }


        /// <summary>
        /// Returns the TeamViewer service binary's product version, or null when the service path
        /// or version info can't be read.
        /// </summary>
        public override string GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_BuildErrorReport = new Error();
            string l_TeamViewerVersion = null;

            try
            {
                l_BuildErrorReport = GetTeamViewerVersion(a_EmbeddedServiceData, ref l_TeamViewerVersion);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to get team viewer version");
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
                l_TeamViewerVersion = null;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_TeamViewerVersion;
        }

        /// <summary>
        /// Runs TeamViewer_Host_Setup.exe from the setup folder silently, adding the agent's proxy
        /// settings when a proxy is configured, and waits for it to exit. A missing setup file
        /// returns SAHW_ERR_FILE_NOT_FOUND without starting anything. The Error stays successful
        /// once the process has exited; the exit code is not read.
        /// </summary>
        protected Error RunSetup(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_BuildErrorReport = new Error();

            ProcessStartInfo l_ProcessStartInfo = null;
            string l_TeamViewerPath = null;
            Process l_Process = null;

            AgentConfig l_AgentConfig = null;
            ExamineProxyAvailabilityHelper l_ExamineProxyAvailabilityHelper = null;
            string l_PlainTextProxyPasswordToSetInProcessAgrument = null;

            ISystemCall l_SystemCall = null;

            try
            {
                l_SystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                l_TeamViewerPath = Path.Combine(a_SeupFolderPath, @"TeamViewer_Host_Setup.exe");

                bool l_CheckIfFileExists = l_SystemCall.FileExists(l_TeamViewerPath);
                if (!l_CheckIfFileExists)
                {
                    l_BuildErrorReport.SetError(eSAEnumerationsError.SAHW_ERR_FILE_NOT_FOUND, string.Format("File {0} not exists", l_TeamViewerPath));
                    l_BuildErrorReport.BuildErrorReport();

                    return l_BuildErrorReport;

                }

                l_AgentConfig = CSingleton<AgentConfig>.CreateInstance();
                l_ExamineProxyAvailabilityHelper = new ExamineProxyAvailabilityHelper();


                l_ProcessStartInfo = new ProcessStartInfo(l_TeamViewerPath);
                // Formatting with an empty string leaves "/S " with a trailing space, so the proxy
                // options appended below start after a double space.
                l_ProcessStartInfo.Arguments = string.Format(@"/S {0}", "");

                // Proxy options are added only when a proxy address is set. For example address
                // host and port 8080 add " /ProxyType=2 /ProxyIP=host:8080".
                if (!string.IsNullOrEmpty(l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.ProxyAddress))
                {
                    l_ProcessStartInfo.Arguments += string.Format(@" /ProxyType=2 /ProxyIP={0}:{1}", l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.ProxyAddress, l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.ProxyPort);

                    // A user name adds credentials. The stored password is decrypted first, and a
                    // failed decrypt stops the setup before the process starts.
                    if (!string.IsNullOrEmpty(l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.ProxyUserName))
                    {

                        l_BuildErrorReport = l_ExamineProxyAvailabilityHelper.DecryptProxyPassword(
                                                                                                                    l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.ProxyPassword,
                                                                                                                    ref l_PlainTextProxyPasswordToSetInProcessAgrument);
                        if (!l_BuildErrorReport.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to decrypt proxy user password");
                            return l_BuildErrorReport;
                        }

                        // The decrypted password is trimmed before it is put into the argument
                        // string.
                        l_ProcessStartInfo.Arguments += string.Format(@" /ProxyUser={0} /ProxyPassword={1}", l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.ProxyUserName, l_PlainTextProxyPasswordToSetInProcessAgrument.Trim());
                    }
                }

                l_ProcessStartInfo.CreateNoWindow = true;
                l_ProcessStartInfo.LoadUserProfile = true;
                // UseShellExecute must be false for CreateNoWindow to take effect when starting
                // the process.
                l_ProcessStartInfo.UseShellExecute = false;

                // Waits for the setup to exit before returning, so the later steps in
                // InstallEmbeddedService see the finished install; the process handle is disposed
                // after the wait.
                using (l_Process = l_SystemCall.StartProcess(l_ProcessStartInfo))
                {
                    l_SystemCall.ProcessWaitForExit(l_Process);
                    Log4cplus.Persistent_LogMessage("The Team Viewer setup have been completed");
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;
        }

        /// <summary>
        /// Runs the given uninstaller with /S, no window, and waits for it to exit. As in RunSetup,
        /// only an exception makes the result a failure; the exit code is not read.
        /// </summary>
        protected Error RunUninstall(string l_TeamViewerUninstallPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_BuildErrorReport = new Error();
            ProcessStartInfo l_ProcessStartInfo = null;
            Process l_Process = null;
            ISystemCall l_SystemCall = null;
            try
            {
                l_ProcessStartInfo = new ProcessStartInfo(l_TeamViewerUninstallPath);
                l_ProcessStartInfo.Arguments = "/S";
                l_ProcessStartInfo.CreateNoWindow = true;
                l_ProcessStartInfo.LoadUserProfile = true;
                l_ProcessStartInfo.UseShellExecute = false;

                l_SystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                using (l_Process = l_SystemCall.StartProcess(l_ProcessStartInfo))
                {
                    l_SystemCall.ProcessWaitForExit(l_Process);
                    Log4cplus.Persistent_LogMessage("The Team Viewer Uninstall have been completed");
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;
        }

        /// <summary>
        /// Appends " Provided by FenbeRex" to the TeamViewer service description. For example the
        /// description "X" becomes "X Provided by FenbeRex". Each call appends again, and a failure
        /// to read the description skips the write.
        /// </summary>
        protected Error SetFenbeRexSignature()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_BuildErrorReport = new Error();
            string l_CurrentDescription = null;
            ISystemCall l_SystemCall = null;

            try
            {
                l_SystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                l_BuildErrorReport = l_SystemCall.GetServiceDescription("TeamViewer", ref l_CurrentDescription);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to get team viewer service description");
                }
                else
                {
                    l_CurrentDescription = string.Format("{0} {1}", l_CurrentDescription, "Provided by FenbeRex");

                    l_BuildErrorReport = l_SystemCall.SetServiceDescription("TeamViewer", l_CurrentDescription);
                    if (!l_BuildErrorReport.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set service description");
                    }
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;
        }

        /// <summary>
        /// Finds the TeamViewer service binary path, strips its quotes, and returns the file's
        /// ProductVersion in a_ProductVersion. On failure a_ProductVersion keeps the value it had,
        /// and the error is returned.
        /// </summary>
        protected Error GetTeamViewerVersion(EmbeddedServiceData a_EmbeddedServiceData, ref string a_ProductVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_BuildErrorReport = new Error();
            string l_TeamViewerServiceBinPath = null;
            ISystemCall l_SystemCall = null;
            FileVersion l_ReturnedObject = null;
            try
            {
                l_SystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                l_BuildErrorReport = l_SystemCall.GetServiceBinPath("TeamViewer", ref l_TeamViewerServiceBinPath);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get service {0} bin path value: {1}", "TeamViewer", l_TeamViewerServiceBinPath));
                }
                else
                {
                    l_TeamViewerServiceBinPath = l_TeamViewerServiceBinPath.Replace('"', ' ').Trim();

                    l_ReturnedObject = l_SystemCall.GetVersionInfo(l_TeamViewerServiceBinPath);

                    a_ProductVersion = l_ReturnedObject.ProductVersion;

                    Log4cplus.INFO_LogMessage(string.Format("The {0} product version are: {1}", a_EmbeddedServiceData.Name, a_ProductVersion));
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;
        }

        /// <summary>
        /// Opens HKLM\\SOFTWARE\\TeamViewer for writing and returns it through
        /// a_TeamViewerRegistry. On a 64-bit OS the key is opened with OpenRegistryWow, otherwise
        /// with LocalMachineOpenSubKey. The caller owns the key and must close it, as
        /// DisableTeamViewerFeatures does in its finally block.
        /// </summary>
        protected Error OpenTeamViewerRegistry(ref RegistryKey a_TeamViewerRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_BuildErrorReport = new Error();
            ISystemCall l_ISystemCall = null;

            try
            {
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                if (Wow64Utilities.IsRuningIn64OS())
                {
                    string l_TeamViewerVersion13 = @"SOFTWARE\TeamViewer";

                    l_BuildErrorReport = l_ISystemCall.OpenRegistryWow(l_TeamViewerVersion13, ref a_TeamViewerRegistry);
                    if (!l_BuildErrorReport.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to open registry key {0}", l_TeamViewerVersion13));
                    }
                }
                else
                {
                    string l_TeamViewerVersion13 = @"SOFTWARE\TeamViewer";
                    a_TeamViewerRegistry = l_ISystemCall.LocalMachineOpenSubKey(l_TeamViewerVersion13, true);
                    if (a_TeamViewerRegistry == null)
                    {
                        // The null return gives no reason of its own, so the last Win32 error is
                        // taken as the system code.
                        l_BuildErrorReport.SetError(Marshal.GetLastWin32Error(), string.Format("Failed to open registry key {0}", l_TeamViewerVersion13));
                        Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
                    }
                }
            }
            catch (Exception e)
            {

                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;
        }

        /// <summary>
        /// Opens TeamViewer's registry key and writes its options: AutoUpdateMode as DWord 2,
        /// UnattendedAccessWizardShown as DWord 1, then the settings password from the server data.
        /// The Error returned is the result of the password step, or of opening the key, and the
        /// key is closed in all cases.
        /// </summary>
        protected Error DisableTeamViewerFeatures()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_BuildErrorReport = null;
            RegistryKey l_TeamViewerRegistry = null;

            ISystemCall l_ISystemCall = null;

            byte[] l_BytesPassword = null;
            try
            {
                l_BuildErrorReport = new Error();

                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                l_BuildErrorReport = OpenTeamViewerRegistry(ref l_TeamViewerRegistry);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to open teamviewer registry");
                }
                else
                {
                    // The log lines name what each write is for: the first turns auto update off,
                    // the second marks the unattended access wizard as already shown.
                    l_ISystemCall.RegistrySetValue(l_TeamViewerRegistry, "AutoUpdateMode", 2, RegistryValueKind.DWord);
                    Log4cplus.INFO_LogMessage("The teamviewer auto update is disabled");

                    l_ISystemCall.RegistrySetValue(l_TeamViewerRegistry, "UnattendedAccessWizardShown", 1, RegistryValueKind.DWord);
                    Log4cplus.INFO_LogMessage("The teamviewer unattended access wizard is disabled");

                    l_BuildErrorReport = CheckAndSetSettingsPassword(l_TeamViewerRegistry, l_ISystemCall, ref l_BytesPassword);
                    if (!l_BuildErrorReport.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to check and set settings password");
                    }
                }

            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }
            finally
            {
                if (l_TeamViewerRegistry != null)
                {
                    l_TeamViewerRegistry.Close();
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_BuildErrorReport;
        }

        /// <summary>
        /// Writes the server's SettingsPassword as the binary OptionsPasswordAES value. An absent
        /// or empty password writes nothing and succeeds. A value without a comma, or one that
        /// fails to convert or converts to null, gives
        /// SAHW_ERR_TEAM_VIEWER_SETTING_PASSWORD_FAILED, the one code InstallEmbeddedService keeps
        /// as fatal.
        /// </summary>
        private Error CheckAndSetSettingsPassword(RegistryKey l_TeamViewerRegistry, ISystemCall l_ISystemCall, ref byte[] l_BytesPassword)
        {
            Error l_BuildErrorReport = new Error();

            if ((m_ExtraDataFromServer.ContainsKey("SettingsPassword")) && (!string.IsNullOrEmpty(m_ExtraDataFromServer["SettingsPassword"])))
            {
                // The value has to be a comma-separated list for
                // StringManipulation.ConvertStringToHexBytes; a value without a comma is rejected
                // before any conversion is tried.
                if (m_ExtraDataFromServer["SettingsPassword"].Contains(','))
                {
                    l_BuildErrorReport = StringManipulation.ConvertStringToHexBytes(m_ExtraDataFromServer["SettingsPassword"], ref l_BytesPassword);
                    if (!l_BuildErrorReport.Success)
                    {
                        // The conversion's own error is dropped and replaced with the
                        // settings-password code, so InstallEmbeddedService treats it as fatal.
                        l_BuildErrorReport.Reset();
                        l_BuildErrorReport.SetError(eSAEnumerationsError.SAHW_ERR_TEAM_VIEWER_SETTING_PASSWORD_FAILED, "Failed to set TeamViewer settings password - Failed to convert password" + "\n" + "TeamViewer will not be installed");
                        return l_BuildErrorReport;
                    }

                    if (l_BytesPassword != null)
                    {
                        l_ISystemCall.RegistrySetValue(l_TeamViewerRegistry, "OptionsPasswordAES", l_BytesPassword, RegistryValueKind.Binary);
                        Log4cplus.Persistent_LogMessage("The TeamViewer settings is locked by password");
                    }
                    else
                    {
                        string l_ErrorDesc = "Failed to set TeamViewer settings password - Failed to convert password" + "\n" + "TeamViewer will not be installed";
                        l_BuildErrorReport.SetError(eSAEnumerationsError.SAHW_ERR_TEAM_VIEWER_SETTING_PASSWORD_FAILED, l_ErrorDesc);
                        Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
                    }
                }
                else
                {
                    string l_ErrorDesc = "Failed to set TeamViewer settings password - the password not valid " + "\n" + "TeamViewer will not be installed";
                    l_BuildErrorReport.SetError(eSAEnumerationsError.SAHW_ERR_TEAM_VIEWER_SETTING_PASSWORD_FAILED, l_ErrorDesc);
                    Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());

                }
            }

            return l_BuildErrorReport;
        }


        #region Register & UnRegister & Vulnerabilities check
        public override void Dispose()
        {

        }

        /// <summary>
        /// Acts on the server's reply to a registration. A null reply or a missing TeamViewer
        /// service returns false at once. A Deploy request goes to the deploy-mode handler; any
        /// other action goes to the undeploy-mode handler. Each handler sets the returned flag.
        /// </summary>
        public override bool PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_BuildErrorReport = new Error();
            bool l_IsActionAfterRegistrationSuccesses = false;

            try
            {
                if (a_EmbeddedServicesReturnRegistration == null)
                {
                    Log4cplus.WARN_LogMessage("The field that return from the server is null. Agent don't know if the Team Viewer installed by the agent");
                    return false;
                }

                Log4cplus.Persistent_LogMessage(string.Format("The response from the server about the registration is - {0}", a_EmbeddedServicesReturnRegistration.isRegisteredByFenberex.ToString()));

                if (false == IsEmbeddedServiceInstalled(a_EmbeddedServiceData))
                {
                    Log4cplus.INFO_LogMessage("TeamViewer not installed on this machine");
                    return false;
                }

                if (a_EmbeddedServiceData.Action == EmbeddedServicesDTO.eEmbeddedServiceAction.Deploy)
                {
                    PostActionAfterRegistrationInDeployMode(a_EmbeddedServicesReturnRegistration, a_EmbeddedServiceData, ref l_IsActionAfterRegistrationSuccesses);
                    return l_IsActionAfterRegistrationSuccesses;
                }

                PostActionAfterRegistrationInUndeployMode(a_EmbeddedServicesReturnRegistration, a_EmbeddedServiceData, ref a_EmbeddedServicesResult, ref l_IsActionAfterRegistrationSuccesses);
                return l_IsActionAfterRegistrationSuccesses;

            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_IsActionAfterRegistrationSuccesses;

        }

        /// <summary>
        /// Runs for non-Deploy requests. On the first and second calls in a row, a reply saying
        /// registered leads to: action changed to Undeploy, uninstall, actionType blanked in the
        /// result, and uninstalled stored in shared memory and the registry. The third call resets
        /// the counter instead of acting, so the pattern repeats as act, act, skip. A missing agent
        /// key or any failed step leaves the flag false.
        /// </summary>
        private void PostActionAfterRegistrationInUndeployMode(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult, ref bool l_IsActionAfterRegistrationSuccesses)
        {
            ISystemCall l_ISystemCall = null;
            SharedMemoryForEmbeddedServices l_SharedMemory = null;

            Error l_BuildErrorReport = new Error();


            try
            {
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                l_SharedMemory = CSingleton<SharedMemoryForEmbeddedServices>.CreateInstance();

                l_AgentRegistryEmbeddedServices = l_ISystemCall.LocalMachineOpenSubKey("SOFTWARE\\FenbeRex\\SAEmbeddedServices\\TeamViewer\\", true);
                if (l_AgentRegistryEmbeddedServices == null)
                {
                    l_BuildErrorReport.SetError(eSAEnumerationsError.SAHW_ERR_CANT_OPEN_KEY, string.Format("The path agent embedded services in registry is not found {0}", "SOFTWARE\\FenbeRex\\SAEmbeddedServices\\TeamViewer\\"));
                    l_IsActionAfterRegistrationSuccesses = false;
                    return;
                }

                // The counter is shared across calls on this engine. For example calls 1 and 2 see
                // 1 and 2 and may act, call 3 sees 3 and resets it to 0, and call 4 sees 1 again.
                m_NumberOfPostToServer++;
                if (m_NumberOfPostToServer <= 2)
                {
                    if (a_EmbeddedServicesReturnRegistration.isRegisteredByFenberex)
                    {
                        // The request's action is changed in place, so the caller sees Undeploy
                        // after this call.
                        a_EmbeddedServiceData.Action = EmbeddedServicesDTO.eEmbeddedServiceAction.Undeploy;

                        l_BuildErrorReport = UninstallTvOnllyWhenFenbeRexAsks();
                        if (!l_BuildErrorReport.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to uninstall Team Viewer embedded service after failing to register. " + "\n" + "Error description {0}", l_BuildErrorReport.FenbeRexErrorDescription));
                            l_IsActionAfterRegistrationSuccesses = false;
                            return;
                        }

                        l_BuildErrorReport = CheckAndReplaceActionType(a_EmbeddedServicesResult);
                        if (!l_BuildErrorReport.Success)
                        {
                            Log4cplus.Persistent_LogMessage(string.Format("Failed to check and replace action type." + "\n" + "Error description {0}", l_BuildErrorReport.FenbeRexErrorDescription));
                            l_IsActionAfterRegistrationSuccesses = false;
                            return;
                        }

                        // Shared memory and the registry both record uninstalled, so later runs
                        // and IsEmbeddedServiceInstalledByFenbeRex see that the agent removed
                        // TeamViewer.
                        l_SharedMemory.IsInstalled = SharedMemoryForEmbeddedServices.eInstalledbyFenbeRex.uninstalled;

                        // The state is written as a string and read back by Enum.Parse in
                        // GetOrCreateEmbeddedServicesTeamViewerRegistry, so the stored text has to
                        // be a member name of the enum.
                        l_ISystemCall.RegistrySetValue(l_AgentRegistryEmbeddedServices, "Installed_By_FenbeRex", l_SharedMemory.IsInstalled, RegistryValueKind.String);
                        l_ISystemCall.RegisteryClose(l_AgentRegistryEmbeddedServices);

                        l_IsActionAfterRegistrationSuccesses = true;
                        return;
                    }

                }
                else
                {
                    m_NumberOfPostToServer = 0;

                }

            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

        }

        /// <summary>
        /// Runs for Deploy requests. A reply saying registered keeps TeamViewer: it marks it
        /// installed and lets ActAfterRegisteredByFenbeRex stop and reconfigure the service. A
        /// reply saying not registered uninstalls TeamViewer only when shared memory says the agent
        /// installed it, and the flag ends false either way.
        /// </summary>
        private void PostActionAfterRegistrationInDeployMode(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref bool l_IsActionAfterRegistrationSuccesses)
        {
            Error l_BuildErrorReport = new Error();
            try
            {
                SharedMemoryForEmbeddedServices l_SharedMemory = CSingleton<SharedMemoryForEmbeddedServices>.CreateInstance();

                if (a_EmbeddedServicesReturnRegistration.isRegisteredByFenberex)
                {
                    m_IsRegisteredByFenberex = a_EmbeddedServicesReturnRegistration.isRegisteredByFenberex;
                    l_SharedMemory.IsInstalled = SharedMemoryForEmbeddedServices.eInstalledbyFenbeRex.installed;

                    l_BuildErrorReport = ActAfterRegisteredByFenbeRex(ref l_IsActionAfterRegistrationSuccesses);
                    if (!l_BuildErrorReport.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to act after registration by FenbeRex, error description {0}", l_BuildErrorReport.FenbeRexErrorDescription));

                        l_IsActionAfterRegistrationSuccesses = false;
                    }

                    return;
                }
                else if (!(a_EmbeddedServicesReturnRegistration.isRegisteredByFenberex))
                {
                    if (l_SharedMemory.IsInstalled == SharedMemoryForEmbeddedServices.eInstalledbyFenbeRex.installed)
                    {
                        // As in undeploy mode, the caller's data is switched to Undeploy before
                        // the uninstall runs.
                        a_EmbeddedServiceData.Action = EmbeddedServicesDTO.eEmbeddedServiceAction.Undeploy;
                        l_BuildErrorReport = UninstallTvOnllyWhenFenbeRexAsks();
                        if (!l_BuildErrorReport.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to uninstall Team Viewer embedded service because Team Viewer wasn't registered by Fenberex, error description {0}", l_BuildErrorReport.FenbeRexErrorDescription));
                        }
                    }

                    l_IsActionAfterRegistrationSuccesses = false;
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

        }

        /// <summary>
        /// Stops the TeamViewer service, sets its start type from GENERAL_SET_TO_DISABLED_SVCE,
        /// then records installed in shared memory and the registry. Stop and start-type failures
        /// are only logged; the returned Error and the flag both come from the registry step.
        /// </summary>
        private Error ActAfterRegisteredByFenbeRex(ref bool l_IsActionAfterRegistrationSuccesses)
        {
            Error l_BuildErrorReport = new Error();
            bool l_TeamViewerHaveStoped = false;
            bool l_TeamViewerStartTypeChanged = false;

            l_IsActionAfterRegistrationSuccesses = false;

            try
            {
                const string TEAM_VIEWER_SERVICE_NAME = "TeamViewer";
                const int GENERAL_SET_TO_DISABLED_SVCE = 3;

                ISystemCall l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                // A failed stop is logged, and its Error is then overwritten by the start-type
                // step, so the failure is not returned.
                l_BuildErrorReport = l_ISystemCall.StopWindowsService(TEAM_VIEWER_SERVICE_NAME, true);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to stop service {0}", TEAM_VIEWER_SERVICE_NAME));
                    l_TeamViewerHaveStoped = false;

                }
                else
                {
                    l_TeamViewerHaveStoped = true;
                    Log4cplus.INFO_LogMessage(string.Format("The service {0} is stopped", TEAM_VIEWER_SERVICE_NAME));
                }

                // The constant is cast straight to eServiceStartType; a failure here is reset to
                // success.
                l_BuildErrorReport = l_ISystemCall.SetServiceStartType(TEAM_VIEWER_SERVICE_NAME, (ExternalCallServiceControlInterface.eServiceStartType)GENERAL_SET_TO_DISABLED_SVCE);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.WARN_LogMessage("Failed to set service startup type");
                    l_BuildErrorReport.Reset();
                    l_TeamViewerStartTypeChanged = false;

                }
                else
                {
                    l_TeamViewerStartTypeChanged = true;

                }

                // Sets l_IsActionAfterRegistrationSuccesses to true on success, and the check
                // below keeps that value.
                l_BuildErrorReport = OpenAndSetToRegistry(ref l_IsActionAfterRegistrationSuccesses);
                if (!l_BuildErrorReport.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to open and set registry. Error description {0}", l_BuildErrorReport.FenbeRexErrorDescription));
                    return l_BuildErrorReport;
                }

                if (l_TeamViewerHaveStoped && l_TeamViewerStartTypeChanged && l_IsActionAfterRegistrationSuccesses)
                {
                    l_IsActionAfterRegistrationSuccesses = true;
                }
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            return l_BuildErrorReport;
        }

        /// <summary>
        /// Opens the agent's TeamViewer key for writing, stores installed in shared memory and in
        /// the Installed_By_FenbeRex value, closes the key and sets the flag. A missing key returns
        /// SAHW_ERR_CANT_OPEN_KEY with the flag false and nothing written.
        /// </summary>
        private Error OpenAndSetToRegistry(ref bool l_IsActionAfterRegistrationSuccesses)
        {
            Error l_BuildErrorReport = new Error();
            SharedMemoryForEmbeddedServices l_SharedMemory;
            ISystemCall l_ISystemCall = null;

            try
            {
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                l_SharedMemory = CSingleton<SharedMemoryForEmbeddedServices>.CreateInstance();

                l_AgentRegistryEmbeddedServices = l_ISystemCall.LocalMachineOpenSubKey("SOFTWARE\\FenbeRex\\SAEmbeddedServices\\TeamViewer\\", true);

                if (l_AgentRegistryEmbeddedServices == null)
                {
                    l_IsActionAfterRegistrationSuccesses = false;
                    l_BuildErrorReport.SetError(eSAEnumerationsError.SAHW_ERR_CANT_OPEN_KEY, string.Format("The path agent embedded services in registry is not found {0}", "SOFTWARE\\FenbeRex\\SAEmbeddedServices\\TeamViewer\\"));
                    Log4cplus.WARN_LogMessage(l_BuildErrorReport.BuildErrorReport());
                    return l_BuildErrorReport;
                }

                l_SharedMemory.IsInstalled = SharedMemoryForEmbeddedServices.eInstalledbyFenbeRex.installed;

                // The registry value is written from shared memory right after it is set, so the
                // two agree for the next start of the agent.
                l_ISystemCall.RegistrySetValue(l_AgentRegistryEmbeddedServices, "Installed_By_FenbeRex", l_SharedMemory.IsInstalled, RegistryValueKind.String);
                l_ISystemCall.RegisteryClose(l_AgentRegistryEmbeddedServices);

                l_IsActionAfterRegistrationSuccesses = true;
            }
            catch (Exception e)
            {
                l_BuildErrorReport.SetError(e);
                Log4cplus.ERROR_LogMessage(l_BuildErrorReport.BuildErrorReport());
            }

            return l_BuildErrorReport;
        }
        #endregion
    }

}
