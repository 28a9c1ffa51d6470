using System;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using System.IO;
using FenbeRex.ZendaNex.SystemCallFactory;
using FenbeRex.ZendaNex.AgentConfiguration;
using System.Collections.Generic;
using System.Diagnostics;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using Newtonsoft.Json;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines;
using FenbeRex.BelveRex;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.AtomicAgents
{
    /// <summary>
    /// This is the engine for automoc agents services and agent data.
    /// This class is responsible for installing, uninstalling and managing automic agent configurations.
    /// </summary>
    class AutomicServicesManagerEngines : AbstractServiceEngines
    {
        #region Members
        /// <summary>
        /// This member will hold the extra data.
        /// </summary>
        protected Dictionary<string, string> m_ExtraData;

        /// <summary>
        /// path of the atutomic services manager.
        /// </summary>
        protected string m_AutomicServicesManagerPath;

        /// <summary>
        /// Root folder of automic agents.
        /// </summary>
        protected string m_AtomicRootFolder;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public AutomicServicesManagerEngines()
            : base()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // Every path this engine uses hangs off m_AtomicRootFolder, read here from the
            // EmbeddedServicesHandler section under the AutomicRootFolder key. Install, uninstall,
            // version lookup and the service-manager runs all combine paths with it, so it has to
            // be set before any of them is called.
            ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(),
                                                    "EmbeddedServicesHandler",
                                                    "AutomicRootFolder",
                                                    ref m_AtomicRootFolder);

            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion

        /// <summary>
        /// Checks if the service is installed\
        /// </summary>
        /// <param name="a_EmbeddedServiceData">Contains the metadata for installing the service.</param>
        /// <returns>True if the service installed, false otherwise.</returns>
        public override bool IsEmbeddedServiceInstalled(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool installed = false;
            Error error = new Error();

            try
            {
                // Detection uses only the Windows service name, not the files under the root
                // folder, and ignores the argument. A ServiceManager copy that is on disk but not
                // registered as UC4.ServiceManager therefore counts as not installed.
                installed = CSingleton<SystemCallFactory>.CreateInstance().
                                                                            CreateInstance().
                                                                            IsWindowsServiceinstalled("UC4.ServiceManager");


                if (!installed)
                {
                    Log4cplus.INFO_LogMessage("The automic service is not found in the machine");
                }
            }
            catch (Exception ex)
            {
                // An exception from the system-call layer is logged and swallowed while installed
                // keeps its false value. A failed check therefore reads the same as a missing
                // service.
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return installed;
        }

        /// <summary>
        /// Checks if the service is installed by fenberex.
        /// </summary>
        /// <param name="a_EmbeddedServiceData">Contains the metadata for installing the service.</param>
        /// <returns>True if the service installed by fenberex, false otherwise.</returns>
        public override bool IsEmbeddedServiceInstalledByFenbeRex(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // In Automic agent configuration case, we always want to install the remote agent again 
            // in case the remote agent is installed outside of FenbeRex we want to overwrite it.
            Log4cplus.DEBUG_LogMessage("Leave");
            // The value depends neither on the argument nor on what is present on the machine.
            return true;
        }

        /// <summary>
        /// Installs the specified service.
        /// </summary>
        /// <param name="a_EmbeddedServiceData">Contains the metadata for installing the service.</param>
        /// <param name="a_SeupFolderPath">This is the path of the embdded services to extract.</param>
        public override Error InstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();

            try
            {
                // m_ExtraData is replaced with the request's ExtData. Each key is an agent type
                // name, and each value is the JSON of that agent's EmbeddedServiceData, which is
                // how DoAutomicAgentInstall later reads it.
                error = this.ConvertExtraDataToDictionary(a_EmbeddedServiceData.ExtData, out m_ExtraData);

                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary object");
                }
                else
                {
                    // With a root of D:\Root this gives D:\Root\ServiceManager, the same folder
                    // that AtutomicServicesManagerExecutablePath and UninstalllAutomicForUpgrude
                    // use. This is the only place m_AutomicServicesManagerPath is assigned.
                    m_AutomicServicesManagerPath = Path.Combine(m_AtomicRootFolder, "ServiceManager");

                    // The ServiceManager subfolder of the extracted setup folder becomes the
                    // installed service manager, with the final flag passed as true. The copy runs
                    // only when the extra data converted without error.
                    CSingleton<SystemCallFactory>.CreateInstance().
                                                                    CreateInstance().
                                                                    CopyDirectory(Path.Combine(a_SeupFolderPath, "ServiceManager"),
                                                                                   m_AutomicServicesManagerPath, true);

                    // Runs after the copy, so the ucybsmgr.ini it edits is already in place, and
                    // after the assignment above, because it builds the ini path from
                    // m_AutomicServicesManagerPath. It returns nothing and sends its failures only
                    // to the log, so the Error returned here never reflects them.
                    ConfigLogsFile(a_EmbeddedServiceData);
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            // On a normal run this is the Error returned by ConvertExtraDataToDictionary, because
            // the copy and the log setup do not change it. An exception replaces it with the
            // exception details.
            return error;
        }

        /// <summary>
        /// Does the action on the service (install or uninstall)
        /// </summary>
        /// <param name="a_EmbeddedServiceData">Contains the metadata for installing the service.</param>
        /// <returns>On error error will "return.</returns>
        public override Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();

            try
            {
                // Any action other than Deploy, Undeploy for example, installs and stops nothing.
                // It only fills a_EmbeddedServicesResult.ExtData with a removal state for each
                // agent.
                if (a_EmbeddedServiceData.Action != eEmbeddedServiceAction.Deploy)
                {
                    error = BuildRemovedAutomicAgentList(a_EmbeddedServiceData,
                                                        a_EmbeddedServicesResult);

                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to build removed atomic agent list");
                    }
                }
                else
                {
                    // m_ExtraData is refilled from this request because InstallAutomicAgents
                    // iterates it. Without this step the agents installed would be whichever ones
                    // the last assignment to m_ExtraData named.
                    error = this.ConvertExtraDataToDictionary(a_EmbeddedServiceData.ExtData, out m_ExtraData);

                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary object");
                    }
                    else
                    {
                        // Stop and uninstall automic services manager service for deployment.
                        error = this.RunActionOnAtutomicServicesManager("-remove");
                        // The steps are chained, and the first failure ends the chain. If -remove
                        // fails, no agent is touched and the service is not re-created.
                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to stop and delete automic services manager windows services");
                        }
                        else
                        {
                            // Install the automic atomic agents
                            error = InstallAutomicAgents(a_EmbeddedServicesResult);

                            // A failure of one agent does not arrive here, because
                            // InstallAutomicAgents resets it after logging. Only a failure to load
                            // or flush the register files, or an exception, does, and in that case
                            // the manager service stays removed since -install is not run.
                            if (!error.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to install automic agents");
                            }
                            else
                            {
                                // Re Install automic services manager service for deployment.
                                error = this.RunActionOnAtutomicServicesManager("-install");
                                // If -install fails the agents are already installed and
                                // registered, but the service is neither re-created nor started.
                                if (!error.Success)
                                {
                                    Log4cplus.ERROR_LogMessage("Failed to create automic services manager windows services");
                                }
                                else
                                {
                                    // Starts the service under the same UC4.ServiceManager name
                                    // that IsEmbeddedServiceInstalled checks. This runs only after
                                    // the -install run ended without an error.
                                    error = CSingleton<SystemCallFactory>.CreateInstance().
                                                                                            CreateInstance().
                                                                                            StartWindowsService("UC4.ServiceManager");

                                    if (!error.Success)
                                    {
                                        Log4cplus.ERROR_LogMessage("Failed to start automic services manager windows service");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is folded into the returned Error. The service is then left in
                // whatever state the chain had reached.
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Gets the current version for installing the service.
        /// </summary>
        /// <param name="a_EmbeddedServiceData">Contains the metadata for installing the service.</param>
        /// <returns>The curent version null in case of error.</returns>
        /// <remarks>If the current version is null then FenbeRex will not be able to determine if upgrade is required or not.</remarks>
        public override string GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            string currentVersion = null;
            string automicWindowsServiceManager = null;
            FileVersion fileVersion = null;

            try
            {
                // I am using the executable here, in the registry I could not found the version of automic services manager.
                automicWindowsServiceManager = AtutomicServicesManagerExecutablePath;
                // The version is taken from the file version resource of bin\UCYBSMgr.exe under
                // the configured root, and the argument plays no part. Any exception from this
                // lookup ends in a null return.
                fileVersion = CSingleton<SystemCallFactory>.CreateInstance().
                                                                              CreateInstance().
                                                                              GetVersionInfo(automicWindowsServiceManager);

                currentVersion = String.Format("{0}.{1}.{2}.{3}",
                                                fileVersion.FileMajorPart,
                                                fileVersion.FileMinorPart,
                                                fileVersion.FileBuildPart,
                                                fileVersion.FilePrivatePart);
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                // Null tells callers the version could not be read. IsNeedtoUpgrade turns that
                // into false.
                currentVersion = null;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return currentVersion;
        }

        /// <summary>
        /// Returns true if the embedded service needs to be upgraded.
        /// </summary>
        /// <param name="a_EmbeddedServiceData">Holds the data for the current operation.</param>
        /// <returns>True if upgrade needed, false otherwise.</returns>
        public override bool IsNeedtoUpgrade(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool needToBeUpgrade = false;
            Error error = new Error();
            string existingVersion = null;
            string[] currentVersionParts = null;
            string[] serverVersionParts = null;

            try
            {
                // If GetCurrrentVersion returned null, the Split call on existingVersion throws.
                // The catch then returns false, so an installed version that cannot be read never
                // leads to an upgrade.
                existingVersion = this.GetCurrrentVersion(a_EmbeddedServiceData);
                // currentVersionParts holds the version requested in a_EmbeddedServiceData, and
                // serverVersionParts holds the installed version read just above.
                currentVersionParts = a_EmbeddedServiceData.EmbeddedServiceVersion.Split('.');
                serverVersionParts = existingVersion.Split('.');

                for (int i = 0; i < currentVersionParts.Length; i++)
                {
                    if (i < serverVersionParts.Length)
                    {
                        // A part that is not a valid integer makes Int32.Parse throw, and the
                        // catch below turns that into false.
                        int currentVersionPart = Int32.Parse(currentVersionParts[i]);
                        int seveVrsionPart = Int32.Parse(serverVersionParts[i]);

                        if (currentVersionPart != seveVrsionPart)
                        {
                            // Only a requested part greater than the installed one asks for an
                            // upgrade. A lower requested version gives false and never leads to a
                            // downgrade.
                            needToBeUpgrade = currentVersionPart > seveVrsionPart;
                            break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                // Any exception, including a null version or a bad part, answers that no upgrade
                // is needed.
                needToBeUpgrade = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return needToBeUpgrade;
        }

        /// <summary>
        /// UnIinstall the specified service.
        /// </summary>
        /// <param name="a_EmbeddedServiceData">Contains the metadata for installing the service.</param>
        public override Error UnInstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();

            try
            {
                // Stop and uninstall automic services manager service for deployment.
                error = this.RunActionOnAtutomicServicesManager("-remove");
                // The folder is deleted only when the -remove run did not raise an error.
                // Otherwise the files are kept and the returned Error describes the failure.
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to stop and delete atutomic services manager services");
                }
                else
                {
                    // Deletes the whole configured root folder recursively, including everything
                    // under it besides ServiceManager. The upgrade path, by contrast, deletes only
                    // the ServiceManager subfolder.
                    CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().DirectoryDelete(m_AtomicRootFolder, true);
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Upgrades the specified service.
        /// </summary>
        /// <param name="a_EmbeddedServiceData">Contains the metadata for installing the service.</param>
        /// <param name="a_SetupFolderPath">This is the path of the embdded services to extract.</param>
        public override Error Upgrade(EmbeddedServiceData a_EmbeddedServiceData, string a_SetupFolderPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();

            try
            {
                // Uninstalll atutomic services manager services.
                error = this.UninstalllAutomicForUpgrude(a_EmbeddedServiceData);
                // If removing the old manager fails, the reinstall is skipped and the existing
                // files stay in place.
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to uninstalll automic services manager");
                }
                else
                {
                    // Re install embedded service.
                    error = this.InstallEmbeddedService(a_EmbeddedServiceData, a_SetupFolderPath);
                    // Reinstalls through InstallEmbeddedService, which copies the new
                    // ServiceManager and rewrites the LOGGING setting. The Windows service itself
                    // is not re-created or started here; only AddExtraData runs -install and
                    // starts it.
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to install embedded service");
                    }
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Allow the implementor of this function to perform post registration actions.
        /// </summary>
        /// <param name="a_EmbeddedServicesReturnRegistration">Holds the registration results.</param> 
        /// <param name="a_EmbeddedServiceData">The list of embedded services from the server.</param>
        /// <param name="a_EmbeddedServicesResult">Contains the result of installing the service.</param>
        /// <returns>True if a service needs to be restarted, false otherwise.</returns>
        public override bool PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration,
                                                         EmbeddedServiceData a_EmbeddedServiceData,
                                                         ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            // No restart required.
            return false;
        }

        #region Functions
        /// <summary>
        /// Installs the atomic agents based on the m_ExtraData field.
        /// </summary>
        /// <param name="a_EmbeddedServicesResult">This parameter will hold the result of the embedded services.</param>
        /// <returns>Error object in case of an error.</returns>
        protected Error InstallAutomicAgents(EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            ProcessEmbeddedServicesManager embeddedServicesManager = null;
            List<KeyValuePair<string, string>> automicAgentsResults = null;
            AutomicAgentsRegisterManager automicAgentsRegisterManager = null;

            try
            {
                // One register manager is used for the whole run, so that every agent's
                // registration collects in it before a single flush at the end.
                automicAgentsRegisterManager = new AutomicAgentsRegisterManager();

                // Register files are loaded before we install the agents,
                // This pre loading of the register files is allowed the agents to save their registration in the registration file.
                error = automicAgentsRegisterManager.LoadRegisterAgents(AtutomicServicesManagerExecutablePath);
                // If the register files cannot be loaded, the result is marked InstalledFailed and
                // no agent is attempted.
                if (!error.Success)
                {
                    a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                    a_EmbeddedServicesResult.ErrorDescription = String.Format("Failed to read atutomic agents register files");
                    Log4cplus.ERROR_LogMessage("failed to read atutomic agents register files");
                    return error;
                }

                // One ProcessEmbeddedServicesManager is shared by every agent and by any JDK
                // install. It is initialised with the inherited unzip delegate and stop event.
                embeddedServicesManager = new ProcessEmbeddedServicesManager();
                embeddedServicesManager.Init(m_UnZipDlegate, m_StopEvent);
                automicAgentsResults = new List<KeyValuePair<string, string>>();

                // Install the enabled agents.
                foreach (string embeddedServiceName in m_ExtraData.Keys)
                {
                    // Keys are agent type names, visited in the dictionary's order. Each agent
                    // appends at most one pair, its type and its JSON result, to
                    // automicAgentsResults.
                    error = DoAutomicAgentInstall(embeddedServiceName,
                                                  automicAgentsResults,
                                                  embeddedServicesManager,
                                                  automicAgentsRegisterManager );

                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("failed to install agent {0} type", embeddedServiceName));
                        // Reset keeps the loop going with the next agent and keeps one agent's
                        // failure out of this method's result. The failure still shows in that
                        // agent's JSON entry when one was written.
                        error.Reset();
                    }
                }

                // The per-agent results are published before the flush, so the caller receives
                // them even if the flush below fails.
                a_EmbeddedServicesResult.ExtData = automicAgentsResults.ToArray();

                // Save the register files.
                error = automicAgentsRegisterManager.FlashRegistersFiles(AtutomicServicesManagerExecutablePath);
                // The collected registrations are written out only here, after all agents have
                // run. A flush failure marks the whole result InstalledFailed and overwrites its
                // ErrorDescription.
                if (!error.Success)
                {
                    a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                    a_EmbeddedServicesResult.ErrorDescription = String.Format("Failed to registers the automic agent in services manager, Description {0}",
                                                                               error.FenbeRexErrorDescription);
                    Log4cplus.ERROR_LogMessage(a_EmbeddedServicesResult.ErrorDescription);
                    return error;
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Does The atomic agent installation.
        /// </summary>
        /// <param name="a_AtomicAgentType">The atomic agent type.</param>
        /// <param name="a_AutomicAgentsResults">This object will hold the results of the installation.</param>
        /// <param name="a_ProcessEmbeddedServicesManager">This object is used to run the task.</param>
        /// <param name="a_AutomicAgentsRegisterManager">This object will help in registrating the automic agents in the automic services manager.</param>
        /// <returns>Error object in case of an eror.</returns>
        private Error DoAutomicAgentInstall(string a_AtomicAgentType,
                                            List<KeyValuePair<string, string>> a_AutomicAgentsResults,
                                            ProcessEmbeddedServicesManager a_ProcessEmbeddedServicesManager,
                                            AutomicAgentsRegisterManager a_AutomicAgentsRegisterManager)
        {
            // The returned Error is only logged by InstallAutomicAgents. The agent's real outcome
            // travels in the JSON entry added to a_AutomicAgentsResults.
            Error error = new Error();
            EmbeddedServicesResult automicAgentsResult = null;
            EmbeddedServiceData atutomiAgentEmbeddedServiceData = null;
            AbstractAtomicAgent abstractAtomicAgent = null;
            bool isInstallJdk = false;

            // The value stored under the type key is parsed as that agent's EmbeddedServiceData.
            // This method has no catch, so a JSON error leaves it and ends the whole loop in
            // InstallAutomicAgents' catch, and the register files are then not flushed.
            atutomiAgentEmbeddedServiceData = JsonConvert.DeserializeObject<EmbeddedServiceData>(m_ExtraData[a_AtomicAgentType]);
            // A null engine marks a type that the factory does not produce. It is handled just
            // below.
            abstractAtomicAgent = EmbeddedServicesFactory.GenerateAutomicAgentEngine(a_AtomicAgentType);

            // In case that the current agent type not supported (For e.g. deprecated type) we will continue to the rest of the agents type
            if (abstractAtomicAgent == null)
            {
                automicAgentsResult = new EmbeddedServicesResult();
                automicAgentsResult.ErrorDescription = String.Format("The atomic agent type {0} is not supported", a_AtomicAgentType);
                // The account details are set on the failure result before it is serialized. This
                // happens without any call to the agent engine, because none exists for this type.
                a_ProcessEmbeddedServicesManager.SetAccountInResultFile(automicAgentsResult, m_SenderID);
                automicAgentsResult.Name = a_AtomicAgentType;
                automicAgentsResult.State = EmbeddedServicesState.InstalledFailed;
                a_AutomicAgentsResults.Add(new KeyValuePair<string, string>(a_AtomicAgentType, JsonConvert.SerializeObject(automicAgentsResult)));
                Log4cplus.ERROR_LogMessage(automicAgentsResult.ErrorDescription);
                // SetError is never called on the returned Error, so InstallAutomicAgents does not
                // log this type as a failed install. The InstalledFailed entry above is the only
                // trace of it.
                return error;
            }

            // Install the JDK for the JBOSS and Tomcat (only if needed its is only once for all agents).
            error = DownloadJdkForJavaBaseAgents(atutomiAgentEmbeddedServiceData,
                                                 abstractAtomicAgent,
                                                 a_ProcessEmbeddedServicesManager,
                                                 ref isInstallJdk,
                                                 ref automicAgentsResult);

            // automicAgentsResult holds whatever the JDK step left in it. After a failed version
            // lookup that is a filled InstalledFailed result, which is then recorded under this
            // agent's type.
            if (!error.Success)
            {
                if (automicAgentsResult != null)
                {
                   a_AutomicAgentsResults.Add(new KeyValuePair<string, string>(a_AtomicAgentType,
                                               JsonConvert.SerializeObject(automicAgentsResult)));
                }

                // The agent's own task is skipped when its JDK could not be provided.
                return error;
            }

            // Run the deployment task.
            error = a_ProcessEmbeddedServicesManager.ProcessEmbeddedServicesTask(abstractAtomicAgent,
                                                                                 atutomiAgentEmbeddedServiceData,
                                                                                 0,
                                                                                 m_SenderID,
                                                                                 ref automicAgentsResult);

            // When the task fails, registration is skipped, but any result the task wrote is still
            // recorded below.
            if (!error.Success)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Failed to run task on atomic agent type {0}", a_AtomicAgentType));
            }
            else
            {
                // Register the automic agent in the automic service manager.
                error = a_AutomicAgentsRegisterManager.RegisterAutomicAgentInServicesManager(
                                                       atutomiAgentEmbeddedServiceData,
                                                       abstractAtomicAgent);

                if (!error.Success)
                {
                    // A registration failure overrides the state the task reported with
                    // InstalledFailed and names the agent type in the description.
                    automicAgentsResult.State = EmbeddedServicesState.InstalledFailed;
                    automicAgentsResult.ErrorDescription = String.Format("Failed to register automic agent {0} in services manager, Description: {1}",
                                                                          a_AtomicAgentType ,error.FenbeRexErrorDescription);
                    Log4cplus.ERROR_LogMessage(automicAgentsResult.ErrorDescription);
                }
            }
  
            // Null means neither the JDK step nor the task produced a result, and in that case
            // nothing is recorded for this type.
            if (automicAgentsResult != null)
            {
                a_AutomicAgentsResults.Add(new KeyValuePair<string, string>(a_AtomicAgentType, JsonConvert.SerializeObject(automicAgentsResult)));
            }

            return error;
        }

        /// <summary>
        /// This property will return the path of the automic services manager executable.
        /// </summary>
        protected string AtutomicServicesManagerExecutablePath
        {
            get
            {
                // For example, a root of D:\Root gives D:\Root\ServiceManager\bin\UCYBSMgr.exe.
                // The path is recomputed on every read from the configured root and does not
                // depend on m_AutomicServicesManagerPath, so it also works on paths where
                // InstallEmbeddedService has not run, such as uninstall.
                return Path.Combine(Path.Combine(m_AtomicRootFolder, "ServiceManager"), "bin\\UCYBSMgr.exe");
            }
        }

        /// <summary>
        /// Runs the automic services manager.
        /// </summary>
        /// <param name="a_CommandLineArgument">The command line argument.</param>
        protected Error RunActionOnAtutomicServicesManager(string a_CommandLineArgument)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            ProcessStartInfo processStartInfo = null;
            Process exeProcess = null;
            ISystemCall systemCallFactoryInstance = null;

            try
            {
                systemCallFactoryInstance = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                // The callers in this class pass -remove or -install as the argument.
                processStartInfo = new ProcessStartInfo(AtutomicServicesManagerExecutablePath);

                processStartInfo.Arguments = a_CommandLineArgument;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.LoadUserProfile = false;
                // UseShellExecute set to false starts the executable directly rather than through
                // the shell, and CreateNoWindow keeps it from opening a console window.
                processStartInfo.UseShellExecute = false;

                // Blocks until the process exits and disposes it afterwards. The exit code is not
                // read, so the returned Error reflects only exceptions raised while starting or
                // waiting.
                using (exeProcess = systemCallFactoryInstance.StartProcess(processStartInfo))
                {
                    systemCallFactoryInstance.ProcessWaitForExit(exeProcess);
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Configure the logs file to the agent logs forlder.
        /// </summary>
        /// <param name="a_EmbeddedServiceData">The embedded service data.</param>
        protected void ConfigLogsFile(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            string inifilePath = null;
            string logFilePath = null;
            string logFileName = null;
            ISystemCall systemCallInstance = null;

            try
            {
                systemCallInstance = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                // The ini edited is the copy inside m_AutomicServicesManagerPath, so this method
                // depends on InstallEmbeddedService having set that field first.
                inifilePath = Path.Combine(m_AutomicServicesManagerPath, "bin\\ucybsmgr.ini");
                logFilePath = Path.Combine(AbstractAtomicAgent.GetLogRootPath(), a_EmbeddedServiceData.Name);
                // For a service Name of SM, the value written is the log root, then SM, then
                // SM__##.txt, giving one log folder per embedded service name.
                logFileName = String.Format("{0}__##.txt", a_EmbeddedServiceData.Name);

                // The folder for this service's logs is created when it is missing, before its
                // path is written into the ini.
                if (!systemCallInstance.DirectoryExists(logFilePath))
                {
                    systemCallInstance.CreateDirectory(logFilePath);
                }

                // Sets LOGGING in the GLOBAL section of ucybsmgr.ini. WritePrivateProfileString
                // returns 0 on failure, and the Win32 last error is captured then.
                if (systemCallInstance.WritePrivateProfileString("GLOBAL",
                                                                  "LOGGING",
                                                                  Path.Combine(logFilePath, logFileName),
                                                                  inifilePath) == 0)
                {
                    error.SetError((Int32)ExternCalls.GetLastError(),
                                    String.Format("Failed to set the property {0} into the configuration file {1}",
                                                   String.Format("{0}\\{1}", "GLOBAL", "LOGGING"), inifilePath));

                    // The failure is only logged as a warning and then reset, so a LOGGING value
                    // that could not be written never stops the install.
                    Log4cplus.WARN_LogMessage(error.BuildErrorReport());
                    error.Reset();
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Install the jdk if case is a java base agents.
        /// </summary>
        /// <param name="a_AtomicAgentEmbeddedServiceData">This parameter will hold the embedded data of the atomic agent.</param>
        /// <param name="a_AbstractAtomicAgent">The atomic agent engine instance.</param>
        /// <param name="a_ProcessEmbeddedServicesManager">Process embedded services manager instance.</param>
        /// <param name="a_IsInstallJdk">This member will hold the detail that if jdk already installed.</param>
        /// <param name="a_EmbeddedServicesResult">This parameter will hold the result.</param>
        /// <returns>Error object in case of an error.</returns>
        protected Error DownloadJdkForJavaBaseAgents(EmbeddedServiceData a_AtomicAgentEmbeddedServiceData,
                                                     AbstractAtomicAgent a_AbstractAtomicAgent,
                                                     ProcessEmbeddedServicesManager a_ProcessEmbeddedServicesManager,
                                                     ref bool a_IsInstallJdk,
                                                     ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            String jdkVersion = null;
            IEmbeddedServicesEngine iEmbeddedServicesEngine = null;
            EmbeddedServiceData embeddedServiceData = null;

            try
            {
                // Deiscover if current agent is java based, 
                // In case yes we install the jdk with the defined version
                if (a_AbstractAtomicAgent is AbstractJavaBasedAtomicAgent &&
                    a_AtomicAgentEmbeddedServiceData.Action == eEmbeddedServiceAction.Deploy &&
                    !a_IsInstallJdk)
                {
                    // Runs only when the engine is Java-based, the agent's action is Deploy and
                    // a_IsInstallJdk is still false. In every other case nothing happens and the
                    // Error created above is returned.
                    error = this.GetJdkVersionFromEmbeddedServiceData(a_AtomicAgentEmbeddedServiceData,
                                                                      a_ProcessEmbeddedServicesManager,
                                                                      ref jdkVersion,
                                                                      ref a_EmbeddedServicesResult);

                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to get the jdk version");
                    }
                    else
                    {
                        // A JDK request is built in code: Deploy, the version taken from the
                        // agent's settings, the agent's x64 flag, the name JDK and an empty
                        // ExtData array. It then runs through the same task pipeline as an agent.
                        embeddedServiceData = new EmbeddedServiceData();
                        embeddedServiceData.Action = eEmbeddedServiceAction.Deploy;
                        embeddedServiceData.EmbeddedServiceVersion = jdkVersion;
                        embeddedServiceData.HasX64Installation = a_AtomicAgentEmbeddedServiceData.HasX64Installation;
                        embeddedServiceData.Name = "JDK";
                        embeddedServiceData.ExtData = new KeyValuePair<string, string>[0];
                        iEmbeddedServicesEngine = new JdkEmbeddedServicesEngine();

                        // The JDK task writes its result into the caller's result through ref, so
                        // DoAutomicAgentInstall records it under the agent's type if this step
                        // fails.
                        error = a_ProcessEmbeddedServicesManager.ProcessEmbeddedServicesTask(iEmbeddedServicesEngine,
                                                                                             embeddedServiceData,
                                                                                             0,
                                                                                             m_SenderID,
                                                                                             ref a_EmbeddedServicesResult);

                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to install jdk");
                        }
                        else
                        {
                            // Update the flag that  jdk installed.
                            a_IsInstallJdk = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Gets the Jdk version from the atomic embedded service data.
        /// </summary>
        /// <param name="a_AtomicAgentEmbeddedServiceData">This object will hold the embedded data of the atomic agent.</param>
        /// <param name="a_ProcessEmbeddedServicesManager">The process embedded services manager instance.</param>
        /// <param name="a_JdkVersion">This parameter will hold the jdk version.</param>
        /// <param name="a_EmbeddedServicesResult">Embedded services result object.</param>
        /// <returns>Error object in case of an error.</returns>
        protected Error GetJdkVersionFromEmbeddedServiceData(EmbeddedServiceData a_AtomicAgentEmbeddedServiceData,
                                                             ProcessEmbeddedServicesManager a_ProcessEmbeddedServicesManager,
                                                             ref String a_JdkVersion,
                                                             ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            Dictionary<string, string> atomicEmebeddedServicesExtendedData = null;

            try
            {
                // A result object is created up front so that every failure branch has something
                // to fill. The finally block drops it again on success.
                a_EmbeddedServicesResult = new EmbeddedServicesResult();
                // The agent's own ExtData holds its settings, and one of them names the JDK
                // version to install.
                error = this.ConvertExtraDataToDictionary(a_AtomicAgentEmbeddedServiceData.ExtData, out atomicEmebeddedServicesExtendedData);

                if(!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary");
                    a_EmbeddedServicesResult.ErrorDescription = error.FenbeRexErrorDescription;
                }
                else if (!atomicEmebeddedServicesExtendedData.ContainsKey(eAtomicAgentSettingsKeys.automicJdkVersion.ToString()) ||
                    String.IsNullOrEmpty(atomicEmebeddedServicesExtendedData[eAtomicAgentSettingsKeys.automicJdkVersion.ToString()]))
                {
                    // A missing key and an empty value are treated the same way. The lookup key is
                    // the enum member's name, since Enum.ToString returns that name.
                    error.SetError(0, string.Format("The Jdk version not been provided for the agent {0}", a_AtomicAgentEmbeddedServiceData.Name));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    a_EmbeddedServicesResult.ErrorDescription = error.FenbeRexErrorDescription;
                }
                else
                {
                    // Only this branch leaves the Error successful, and only here is a_JdkVersion
                    // set.
                    a_JdkVersion = atomicEmebeddedServicesExtendedData[eAtomicAgentSettingsKeys.automicJdkVersion.ToString()];
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                // On success the caller receives a null result, so nothing is recorded for the JDK
                // lookup. On failure the result is completed with the agent's name and version, a
                // ServerLogID of 0 and InstalledFailed.
                if (error.Success)
                {
                    a_EmbeddedServicesResult = null;
                }
                else
                {
                    a_ProcessEmbeddedServicesManager.SetAccountInResultFile(a_EmbeddedServicesResult, m_SenderID);
                    a_EmbeddedServicesResult.EmbeddedServiceVersion = a_AtomicAgentEmbeddedServiceData.EmbeddedServiceVersion;
                    a_EmbeddedServicesResult.ServerLogID = 0;
                    a_EmbeddedServicesResult.Name = a_AtomicAgentEmbeddedServiceData.Name;
                    a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Build the removed atomic agent list.
        /// </summary>
        /// <param name="a_EmbeddedServiceData"></param>
        /// <param name="a_EmbeddedServicesResult"></param>
        /// <returns></returns>
        protected Error BuildRemovedAutomicAgentList(EmbeddedServiceData a_EmbeddedServiceData,
                                                     EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            List<KeyValuePair<string, string>> removedAtomicAgents = null;
            AgentConfig agentConfigInstance = null;

            try
            {
                // Null or empty ExtData means no particular agents were named, so every known
                // agent type is reported instead.
                if (a_EmbeddedServiceData.ExtData == null ||
                    a_EmbeddedServiceData.ExtData.Length == 0)
                {
                    error = this.BuildRemovedAllAutomicAgentList(a_EmbeddedServicesResult);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to build removed all automic agent list");
                    }
                }
                else
                {
                    agentConfigInstance = CSingleton<AgentConfig>.CreateInstance();
                    removedAtomicAgents = new List<KeyValuePair<string, string>>();

                    // Each pair maps an agent type name to that agent's EmbeddedServiceData as
                    // JSON, the same layout Deploy uses.
                    foreach (KeyValuePair<string, string> removedAutomicAgent in a_EmbeddedServiceData.ExtData)
                    {
                        try
                        {
                            EmbeddedServicesResult embeddedServicesResult = new EmbeddedServicesResult();
                            AbstractAtomicAgent abstractAtomicAgent = EmbeddedServicesFactory.GenerateAutomicAgentEngine(removedAutomicAgent.Key);
                            EmbeddedServiceData embeddedServiceData = JsonConvert.DeserializeObject<EmbeddedServiceData>(removedAutomicAgent.Value);

                            // Unknown types and values that deserialize to null are skipped
                            // silently, with no result entry.
                            if (abstractAtomicAgent == null || embeddedServiceData == null)
                            {
                                continue;
                            }

                            // The state reflects whether the agent is detected at this moment:
                            // present gives UninstallSuccess and absent gives NotExists.
                            if (abstractAtomicAgent.IsEmbeddedServiceInstalled(embeddedServiceData))
                            {
                                embeddedServicesResult.State = EmbeddedServicesState.UninstallSuccess;
                            }
                            else
                            {
                                embeddedServicesResult.State = EmbeddedServicesState.NotExists;
                            }

                            // Account comes from the agent's HTTP configuration. Version and name
                            // come from the request entry, and ExtData is cleared so the nested
                            // result carries no further data.
                            embeddedServicesResult.Account = agentConfigInstance.m_AgentCommunication.m_oAgentHttpConfig.Account;
                            embeddedServicesResult.EmbeddedServiceVersion = embeddedServiceData.EmbeddedServiceVersion;
                            embeddedServicesResult.Name = embeddedServiceData.Name;
                            embeddedServicesResult.SenderID = m_SenderID;
                            embeddedServicesResult.ExtData = null;
                            removedAtomicAgents.Add(new KeyValuePair<string, string>(removedAutomicAgent.Key, JsonConvert.SerializeObject(embeddedServicesResult)));
                        }
                        catch (Exception ex)
                        {
                            // A failure on one entry is logged and reset, so the remaining entries
                            // are still reported and the method's result stays unaffected.
                            error.SetError(ex);
                            Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                            error.Reset();
                        }
                    }

                    // The list replaces ExtData on the outer result, keyed by the type names as
                    // they arrived.
                    a_EmbeddedServicesResult.ExtData = removedAtomicAgents.ToArray();
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Build removed all automic agent list.
        /// </summary>
        /// <param name="a_EmbeddedServicesResult"></param>
        /// <returns></returns>
        protected Error BuildRemovedAllAutomicAgentList(EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();
            List<KeyValuePair<string, string>> removedAtomicAgents = null;
            AgentConfig agentConfigInstance = null;

            try
            {
                agentConfigInstance = CSingleton<AgentConfig>.CreateInstance();
                removedAtomicAgents = new List<KeyValuePair<string, string>>();

                // Every name of the eAutomicAgentTypes enum is checked, using a minimal request
                // that carries only Undeploy and the name.
                foreach (String embeddedServiceName in Enum.GetNames(typeof(EmbeddedServicesFactory.eAutomicAgentTypes)))
                {
                    try
                    {
                        EmbeddedServicesResult embeddedServicesResult = new EmbeddedServicesResult();
                        AbstractAtomicAgent abstractAtomicAgent = EmbeddedServicesFactory.GenerateAutomicAgentEngine(embeddedServiceName);
                        EmbeddedServiceData embeddedServiceData = new EmbeddedServiceData();

                        embeddedServiceData.Action = eEmbeddedServiceAction.Undeploy;
                        embeddedServiceData.Name = embeddedServiceName;

                        // A name for which the factory returns no engine is skipped with no entry.
                        if (abstractAtomicAgent == null)
                        {
                            continue;
                        }

                        if (abstractAtomicAgent.IsEmbeddedServiceInstalled(embeddedServiceData))
                        {
                            embeddedServicesResult.State = EmbeddedServicesState.UninstallSuccess;
                        }
                        else
                        {
                            embeddedServicesResult.State = EmbeddedServicesState.NotExists;
                        }

                        embeddedServicesResult.Account = agentConfigInstance.m_AgentCommunication.m_oAgentHttpConfig.Account;
                        // The version copied here is whatever a new EmbeddedServiceData holds,
                        // since nothing above sets it.
                        embeddedServicesResult.EmbeddedServiceVersion = embeddedServiceData.EmbeddedServiceVersion;
                        embeddedServicesResult.Name = embeddedServiceData.Name;
                        embeddedServicesResult.SenderID = m_SenderID;
                        embeddedServicesResult.ExtData = null;
                        removedAtomicAgents.Add(new KeyValuePair<string, string>(embeddedServiceName, JsonConvert.SerializeObject(embeddedServicesResult)));
                    }
                    catch (Exception ex)
                    {
                        error.SetError(ex);
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        // One failing type is logged and reset so the remaining enum names are
                        // still reported.
                        error.Reset();
                    }
                }

                a_EmbeddedServicesResult.ExtData = removedAtomicAgents.ToArray();
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// Uninstalls the automic services manager for upgrade.
        /// </summary>
        /// <param name="a_EmbeddedServiceDat">The embedded service data.</param>
        /// <returns>Error object in case of an error.</returns>
        private Error UninstalllAutomicForUpgrude(EmbeddedServiceData a_EmbeddedServiceDat)
        {
            Error error = new Error();
            string tempPath = null;

            try
            {
                // The service is removed first. If that fails, the method returns at once and
                // deletes no files.
                error = this.RunActionOnAtutomicServicesManager("-remove");
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to stop and delete atutomic services manager services");
                    return error;
                }

                // Only the ServiceManager subfolder is deleted, unlike UnInstallEmbeddedService,
                // which deletes the whole root. The rest of the root stays in place for the
                // reinstall that follows.
                tempPath = Path.Combine(m_AtomicRootFolder, "ServiceManager");

                CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().DirectoryDelete(tempPath, true);
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            // Exceptions from either step are logged and returned in the Error. Nothing is written
            // to the debug log on entry or exit here.
            return error;
        }
        #endregion

        /// <summary>
        /// Release unmanaged resources
        /// </summary>
        public override void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // There are no unmanaged resources.

            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
