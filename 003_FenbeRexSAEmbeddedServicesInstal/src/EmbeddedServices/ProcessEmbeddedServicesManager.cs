/*
 * Runs deploy and undeploy tasks for embedded services through a pluggable engine. It fills an
 * EmbeddedServicesResult with the outcome state, error text, version and account details.
 * ProcessEmbeddedServicesTask is the entry point: a deploy goes through InstallEmbeddedService,
 * which checks whether the service is present and installed by FenbeRex, then either upgrades it
 * or downloads, unzips and installs it, and a failed deploy can trigger PerformRollback. An
 * undeploy goes through UnInstallEmbeddedService. The unzip delegate and stop event stored by Init
 * are shared by every later call, handed to the engine and used for downloads, so Init has to run
 * first. Each step returns an Error rather than throwing, and callers branch on its Success flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.SystemCallFactory;
using FenbeRex.ZendaNex.TransactionFileHelper;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices
{
    /// <summary>
    /// Holds no per-task state besides the two values from Init; each task's outcome lives in the
    /// Error it returns and in the result object passed by reference.
    /// </summary>
    public class ProcessEmbeddedServicesManager
    {
        /// <summary>
        /// Callback that extracts a downloaded zip given its full path; the fresh-install path
        /// refuses to continue when it is null, and the upgrade path calls it directly.
        /// </summary>
        protected UnZipDlegate m_UnZipDlegate;
        /// <summary>
        /// Passed to every engine in ProcessEmbeddedServicesTask and to the transaction-file
        /// download, so the same event reaches both.
        /// </summary>
        protected AutoResetEvent m_StopEvent;

        /// <summary>
        /// Stores the two shared values; calling it again replaces them for all later tasks.
        /// </summary>
        public void Init(UnZipDlegate a_UnZipDlegate, AutoResetEvent a_StopEvent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_UnZipDlegate = a_UnZipDlegate;
            m_StopEvent = a_StopEvent;
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public Error ProcessEmbeddedServicesTask(IEmbeddedServicesEngine a_IEmbeddedServicesEngine, EmbeddedServiceData a_EmbeddedServiceData, int a_LogId, string a_SenderID, ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            // Starts false and is set by InstallEmbeddedService; it is then handed to
            // PerformRollback to choose between a plain uninstall and an uninstall followed by a
            // reinstall.
            bool wasInstalled = false;
            try {
                error = new Error();
                // The engine is initialised again with the manager's shared values and this sender
                // on every task, so one engine instance can serve many tasks.
                a_IEmbeddedServicesEngine.Init(m_UnZipDlegate, m_StopEvent, a_SenderID);
                switch (a_EmbeddedServiceData.Action) {
                    case eEmbeddedServiceAction.Deploy:
                        {
                            error = InstallEmbeddedService(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_LogId, a_SenderID, ref a_EmbeddedServicesResult, ref wasInstalled);
                            // Rollback runs on any deploy failure except the single error code
                            // compared here. The returned error stays the install error;
                            // PerformRollback's own result shows only in the log and, when it
                            // reinstalls, in the result object it replaces.
                            if (!error.Success && error.FenbeRexError != eSAEnumerationsError.AGENT_CRITICAL_ERROR_01524) {
                                PerformRollback(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_LogId, a_SenderID, ref a_EmbeddedServicesResult, wasInstalled);
                            }
                        }

                        break;
                    // Any other action value skips both cases, leaving the fresh Error created
                    // above and the result object untouched.
                    case eEmbeddedServiceAction.Undeploy:
                        {
                            error = UnInstallEmbeddedService(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_LogId, a_SenderID, ref a_EmbeddedServicesResult);
                        }

                        break;
                }

                // Enum.GetName turns the action into its member name, so a Deploy task logs the
                // word Deploy.
                if (error.Success) {
                    Log4cplus.INFO_LogMessage(String.Format("The embedded service {0} have been {1} successfully", a_EmbeddedServiceData.Name, Enum.GetName(typeof(eEmbeddedServiceAction), a_EmbeddedServiceData.Action)));
                } else {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to {0} the embedded service {1}", Enum.GetName(typeof(eEmbeddedServiceAction), a_EmbeddedServiceData.Action), a_EmbeddedServiceData.Name));
                }
            }
            catch (Exception ex) {
                // Exceptions from the engine or the helpers become the returned Error instead of
                // reaching the caller.
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// a_WasInstalled tells it which case failed. If the service was not present before the
        /// deploy, it uninstalls whatever the failed install left and stops. If it was present,
        /// meaning an upgrade or a later step failed, it uninstalls and then installs again; the
        /// second InstallEmbeddedService finds the service gone and takes the download-and-install
        /// path.
        /// </summary>
        protected Error PerformRollback(IEmbeddedServicesEngine a_IEmbeddedServicesEngine, EmbeddedServiceData a_EmbeddedServiceData, int a_ServerLogID, string a_SenderID, ref EmbeddedServicesResult a_EmbeddedServicesResult, bool a_WasInstalled)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            // The uninstall steps write into this local result, so the caller's result object
            // keeps the failed-deploy details unless the reinstall replaces it.
            EmbeddedServicesResult UninstallEmbeddedServicesResult = null;
            bool isReinstalled = false;
            try {
                error = new Error();

                // try to uninstall
                error = UnInstallEmbeddedService(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_ServerLogID, a_SenderID, ref UninstallEmbeddedServicesResult);
                if (!error.Success) {
                    Log4cplus.ERROR_LogMessage("Failed to uninstall embedded service as part of the rollback");
                }

                // When a_WasInstalled is false the returned error is the uninstall outcome; this
                // log line only records that the original install failed.
                if (!a_WasInstalled) {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to install embedded service {0} perform rollback", a_EmbeddedServiceData.Name));
                } else {
                    Log4cplus.INFO_LogMessage("The current embedded service is not responding try to reinstall it as rollback");
                    // isReinstalled is a separate flag so the caller's a_WasInstalled stays as it
                    // was; this call overwrites the caller's result object with the reinstall
                    // outcome.
                    error = InstallEmbeddedService(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_ServerLogID, a_SenderID, ref a_EmbeddedServicesResult, ref isReinstalled);
                    if (!error.Success) {
                        // A failed reinstall is uninstalled again and that outcome is not checked,
                        // so the returned error remains the reinstall failure.
                        UnInstallEmbeddedService(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_ServerLogID, a_SenderID, ref UninstallEmbeddedServicesResult);
                        Log4cplus.ERROR_LogMessage("Failed to install embedded service as part of the rollback");
                    }
                }
            }
            catch (Exception ex) {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Creates a new result object on each call, so any result passed in is replaced. The order
        /// matters: the account fields are filled first, the installed check then decides between
        /// upgrade and fresh install, and only after either succeeds is the version read and extra
        /// data added. a_WasInstalled tells the caller whether the service was already present and
        /// installed by FenbeRex.
        /// </summary>
        public Error InstallEmbeddedService(IEmbeddedServicesEngine a_IEmbeddedServicesEngine, EmbeddedServiceData a_EmbeddedServiceData, int a_ServerLogID, string a_SenderID, ref EmbeddedServicesResult a_EmbeddedServicesResult, ref bool a_WasInstalled)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            try {
                error = new Error();
                a_EmbeddedServicesResult = new EmbeddedServicesResult();
                a_EmbeddedServicesResult.Name = a_EmbeddedServiceData.Name;
                error = SetAccountInResultFile(a_EmbeddedServicesResult, a_SenderID);
                if (!error.Success) {
                    // if this have failed we are unable to continue and get the client to notifty the server
                    Log4cplus.ERROR_LogMessage("Failed to set account and asset ID in the Embedded task result file");
                } else {
                    // If the service exists but was not installed by FenbeRex, this returns a
                    // failure with a_WasInstalled false and the result already marked failed, so
                    // neither upgrade nor install is tried.
                    error = IsEmbeddedServiceInstalled(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_EmbeddedServicesResult, a_ServerLogID, ref a_WasInstalled);
                    if (error.Success) {
                        if (a_WasInstalled) {
                            error = PerformUpgrade(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_EmbeddedServicesResult, a_ServerLogID);
                            if (!error.Success) {
                                Log4cplus.ERROR_LogMessage(String.Format("Failed to Perform Upgrade on the Embedded Service {0}", a_EmbeddedServiceData.Name));
                            }
                        } else {
                            error = DownloadAndInstallEmbeddedService(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_EmbeddedServicesResult, a_ServerLogID);
                            if (!error.Success) {
                                Log4cplus.ERROR_LogMessage(String.Format("Failed to download and install the embedded service {0}", a_EmbeddedServiceData.Name));
                            }
                        }

                        // An empty version after a successful upgrade or install overrides the
                        // Installed, UpgradeSuccess or AlreadyExists state set earlier with
                        // InstalledFailed. For example, an engine that installs but then reports
                        // null for the version makes this method fail, and
                        // ProcessEmbeddedServicesTask can then roll back.
                        if (error.Success) {
                            a_EmbeddedServicesResult.EmbeddedServiceVersion = a_IEmbeddedServicesEngine.GetCurrrentVersion(a_EmbeddedServiceData);
                            if (string.IsNullOrEmpty(a_EmbeddedServicesResult.EmbeddedServiceVersion)) {
                                a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                                a_EmbeddedServicesResult.ErrorDescription = String.Format("Failed to get version for the {0}", a_EmbeddedServiceData.Name);
                                error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, a_EmbeddedServicesResult.ErrorDescription);
                            } else {
                                // A failure here marks the result InstalledFailed even when the
                                // step before it was an upgrade.
                                error = a_IEmbeddedServicesEngine.AddExtraData(a_EmbeddedServiceData, a_EmbeddedServicesResult);
                                if (!error.Success) {
                                    Log4cplus.ERROR_LogMessage(String.Format("Failed to add extra data to result object for embedded service {0}", a_EmbeddedServiceData.Name));
                                    a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                                    a_EmbeddedServicesResult.ErrorDescription = error.FenbeRexErrorDescription;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Unlike the install path, extra data is added before the installed check, and a failure
        /// there is reset so removal still goes ahead. The result reports NotExists when nothing is
        /// installed, UninstallFailed or UninstallSuccess from the engine, and the installed
        /// check's own failure state when the service was installed some other way.
        /// </summary>
        protected Error UnInstallEmbeddedService(IEmbeddedServicesEngine a_IEmbeddedServicesEngine, EmbeddedServiceData a_EmbeddedServiceData, int a_ServerLogID, string a_SenderID, ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            bool isInstalled = false;
            try {
                error = new Error();
                a_EmbeddedServicesResult = new EmbeddedServicesResult();
                a_EmbeddedServicesResult.Name = a_EmbeddedServiceData.Name;
                error = SetAccountInResultFile(a_EmbeddedServicesResult, a_SenderID);
                if (!error.Success) {
                    // if this have failed we are unable to continue and get the client to notifty the server
                    Log4cplus.ERROR_LogMessage("Failed to set account and asset ID in the Embedded task result file");
                } else {
                    error = a_IEmbeddedServicesEngine.AddExtraData(a_EmbeddedServiceData, a_EmbeddedServicesResult);
                    if (!error.Success) {
                        Log4cplus.WARN_LogMessage(String.Format("Failed to add extra data to result  embedded services {0}", a_EmbeddedServiceData.Name));
                        error.Reset(); // we eat this error since some remove tasks maybe an upload from server that might not have this information yet
                    }

                    Log4cplus.INFO_LogMessage(String.Format("Start to uninstall embedded service {0}", a_EmbeddedServiceData.Name));

                    error = IsEmbeddedServiceInstalled(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_EmbeddedServicesResult, a_ServerLogID, ref isInstalled);
                    // Reached when the service is present but not installed by FenbeRex. The log
                    // text says it does not exist, but the failure error is returned, and the
                    // result already carries the state set by IsEmbeddedServiceInstalled.
                    if (!error.Success) {
                        Log4cplus.INFO_LogMessage(String.Format("The embedded service {0} not exists on the machine", a_EmbeddedServiceData.Name));
                    } else if (!isInstalled) {
                        // A missing service is not an error: this branch is reached only with a
                        // successful Error, and only the state says NotExists.
                        a_EmbeddedServicesResult.State = EmbeddedServicesState.NotExists;
                    } else {
                        error = a_IEmbeddedServicesEngine.UnInstallEmbeddedService(a_EmbeddedServiceData);
                        if (!error.Success) {
                            Log4cplus.ERROR_LogMessage(String.Format("Failed to uninstall the Embedded Service {0}", a_EmbeddedServiceData.Name));
                            a_EmbeddedServicesResult.State = EmbeddedServicesState.UninstallFailed;
                            a_EmbeddedServicesResult.ErrorDescription = String.Format("The Embedded Service {0} uninstall have failed, Description {1}", a_EmbeddedServiceData.Name, error.FenbeRexErrorDescription);
                        } else {
                            a_EmbeddedServicesResult.State = EmbeddedServicesState.UninstallSuccess;
                            Log4cplus.Persistent_LogMessage(String.Format("The embedded service {0} uninstalled Successfully", a_EmbeddedServiceData.Name));
                        }
                    }
                }
            }
            catch (Exception ex) {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                // The result object is created near the start of the try, so the catch can record
                // the failure state and exception message on it.
                a_EmbeddedServicesResult.State = EmbeddedServicesState.UninstallFailed;
                a_EmbeddedServicesResult.ErrorDescription = String.Format("Failed to uninstall {0}, Description {1}", a_EmbeddedServiceData.Name, ex.Message);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Has three outcomes. Not present gives success with a_installed false. Present and
        /// installed by FenbeRex gives success with a_installed true. Present but installed some
        /// other way gives a failure, a_installed false and a failed state on the result. That
        /// state follows the task's Action, so during a rollback uninstall of a Deploy task it
        /// writes InstalledFailed rather than UninstallFailed.
        /// </summary>
        protected Error IsEmbeddedServiceInstalled(IEmbeddedServicesEngine a_IEmbeddedServicesEngine, EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult, int a_ServerLogID, ref bool a_installed)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            // Cleared up front so a caller never sees true left over from earlier when the engine
            // throws.
            a_installed = false;
            try {
                error = new Error();

                if (!a_IEmbeddedServicesEngine.IsEmbeddedServiceInstalled(a_EmbeddedServiceData)) {
                    a_installed = false;
                } else if (!a_IEmbeddedServicesEngine.IsEmbeddedServiceInstalledByFenbeRex(a_EmbeddedServiceData)) {
                    error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, String.Format("The embedded service {0} already exists on the machine but it was not installed through FenbeRex", a_EmbeddedServiceData.Name));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    if (a_EmbeddedServiceData.Action == eEmbeddedServiceAction.Deploy) {
                        a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                        a_EmbeddedServicesResult.ErrorDescription = String.Format("FenbeRex agent failed to install {0} - TeamViewer host has already been installed", a_EmbeddedServiceData.Name);
                    } else {
                        a_EmbeddedServicesResult.State = EmbeddedServicesState.UninstallFailed;
                        a_EmbeddedServicesResult.ErrorDescription = String.Format("FenbeRex agent failed to uninstall {0} - TeamViewer host has already been installed but it was not installed by FenbeRex", a_EmbeddedServiceData.Name);
                    }
                } else {
                    a_installed = true;
                }
            }
            catch (Exception ex) {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Copies the account, sender ID and agent version into the result object from the shared
        /// AgentConfig singleton; nothing is written to disk here. Install and uninstall both call
        /// it first and go no further when it fails.
        /// </summary>
        public Error SetAccountInResultFile(EmbeddedServicesResult a_EmbeddedServicesResult, string a_SenderID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // Created outside the try, so the catch always has an Error to record on.
            Error error = new Error();
            AgentConfig agentConfig = null;
            try {
                agentConfig = CSingleton<AgentConfig>.CreateInstance();
                a_EmbeddedServicesResult.Account = agentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                a_EmbeddedServicesResult.SenderID = a_SenderID;
                a_EmbeddedServicesResult.FenbeRexAgentVersion = agentConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;
            }
            catch (Exception ex) {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Builds the local target path, clears any earlier zip at that path and asks the
        /// transaction-file service to download the package into it. a_EmbeddedServiceSetupPath is
        /// set before the download starts, so callers get the path even when the download fails and
        /// can still delete it.
        /// </summary>
        protected Error DownloadEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData, ref string a_EmbeddedServiceSetupPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            string agentPath = null;
            string relativeSetupFilePath = null;
            TransactionFileCommand commandParameters = new TransactionFileCommand();
            AgentConfig agentConfig = null;
            ISystemCall systemCall = null;
            try {
                error = new Error();
                systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                agentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // For a service named Svc at version 1.2 this gives
                // EmbeddedServices\Svc\1.2\install.zip, which is then combined with the folder of
                // the running assembly, so each version gets its own folder.
                relativeSetupFilePath = String.Format("{0}\\{1}\\{2}\\{3}", "EmbeddedServices", a_EmbeddedServiceData.Name, a_EmbeddedServiceData.EmbeddedServiceVersion, "install.zip");
                a_EmbeddedServiceSetupPath = Path.Combine(agentPath, relativeSetupFilePath);

                if (!systemCall.DirectoryExists(Path.GetDirectoryName(a_EmbeddedServiceSetupPath))) {
                    systemCall.CreateDirectory(Path.GetDirectoryName(a_EmbeddedServiceSetupPath));
                }

                if (systemCall.FileExists(a_EmbeddedServiceSetupPath)) {
                    // in case we download the zip file without extracting it previously than delete it 
                    systemCall.FileDelete(a_EmbeddedServiceSetupPath);
                }

                agentConfig = CSingleton<AgentConfig>.CreateInstance();
                commandParameters.ActionType = TransactionFileCommand.eActionType.eDownloadEmbeddedServices;
                commandParameters.DownloadFileRetries = agentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileRetries;
                commandParameters.DownloadFileTimeOut = agentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileTimeOut;
                commandParameters.FileName = string.Empty;
                commandParameters.m_AccountId = agentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                commandParameters.m_EmbeddedServiceData = new EmbeddedServiceInformation();
                commandParameters.m_EmbeddedServiceData.Name = a_EmbeddedServiceData.Name;
                commandParameters.m_EmbeddedServiceData.EmbeddedServiceVersion = a_EmbeddedServiceData.EmbeddedServiceVersion;
                commandParameters.ProgressChangedEvent = null;
                commandParameters.FenbeRexRdsNetworkParameters = agentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;
                commandParameters.FenbeRexServerNetworkParameters = agentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters;
                commandParameters.TargetPath = a_EmbeddedServiceSetupPath;
                commandParameters.UploadUrlParameters = null;
                commandParameters.UseFlippingMechanism = true;
                // The 64-bit package is requested only when the service offers one and the OS is
                // 64-bit; a 64-bit OS with a service that has no x64 build still gets win32.
                if (a_EmbeddedServiceData.HasX64Installation && Wow64Utilities.IsRuningIn64OS()) {
                    commandParameters.EmbeddedServicePlatformType = TransactionFileCommand.eEmbeddedServicePlatformType.win64;
                } else {
                    commandParameters.EmbeddedServicePlatformType = TransactionFileCommand.eEmbeddedServicePlatformType.win32;
                }

                // m_StopEvent is passed on here, so Init has to run before any download.
                error = CSingleton<TransactionFileFactory>.CreateInstance().CreateInstance().TransactionFileManager(m_StopEvent, commandParameters);
                if (!error.Success) {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to download {0} embedded services", a_EmbeddedServiceData.Name));
                }
            }
            catch (Exception ex) {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Needs the unzip delegate set by Init. Download, unzip and engine install each run only
        /// if the step before succeeded. The first failure sets InstalledFailed with its
        /// description, and success sets Installed. The engine receives the zip's folder, not the
        /// zip path.
        /// </summary>
        protected Error DownloadAndInstallEmbeddedService(IEmbeddedServicesEngine a_IEmbeddedServicesEngine, EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult, int a_ServerLogID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            string zipFile = null;
            ISystemCall systemCall = null;
            try {
                systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                error = new Error();
                if (m_UnZipDlegate == null) {
                    error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, "The uzip method was not provide");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                } else {
                    error = DownloadEmbeddedService(a_EmbeddedServiceData, ref zipFile);
                    if (!error.Success) {
                        a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                        a_EmbeddedServicesResult.ErrorDescription = String.Format("Failed to download {0} installation , Description {1}", a_EmbeddedServiceData.Name, error.FenbeRexErrorDescription);
                        Log4cplus.ERROR_LogMessage(a_EmbeddedServicesResult.ErrorDescription);
                    } else {
                        error = m_UnZipDlegate(zipFile);
                        if (!error.Success) {
                            a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                            a_EmbeddedServicesResult.ErrorDescription = String.Format("Failed to unzip the {0} file {1} , Description {2}", a_EmbeddedServiceData.Name, zipFile, error.FenbeRexErrorDescription);
                            Log4cplus.ERROR_LogMessage(a_EmbeddedServicesResult.ErrorDescription);
                        } else {
                            error = a_IEmbeddedServicesEngine.InstallEmbeddedService(a_EmbeddedServiceData, Path.GetDirectoryName(zipFile));
                            if (!error.Success) {
                                a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                                a_EmbeddedServicesResult.ErrorDescription = String.Format("Failed to install {0} , Description: {1}", a_EmbeddedServiceData.Name, error.FenbeRexErrorDescription);
                                Log4cplus.ERROR_LogMessage(a_EmbeddedServicesResult.ErrorDescription);
                            } else {
                                a_EmbeddedServicesResult.State = EmbeddedServicesState.Installed;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                error.SetError(ex);
                a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                a_EmbeddedServicesResult.ErrorDescription = String.Format("Failed to install embedded service Description {0}", ex.Message);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally {
                // Runs whether the install succeeded, failed or threw, and deletes only the
                // downloaded zip. zipFile is set only once the download step has begun, which is
                // after systemCall was created, so this check keeps cleanup away from a null
                // systemCall. A cleanup failure is logged and does not change the returned error.
                try {
                    if (!string.IsNullOrEmpty(zipFile))
                    {
                        if (systemCall.FileExists(zipFile))
                        {
                            systemCall.FileDelete(zipFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Description {0}", ex.Message));
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Reached only when the service is already installed by FenbeRex. If the engine says no
        /// upgrade is needed, the result is AlreadyExists with the current version and the returned
        /// error stays successful. Otherwise it downloads, unzips and hands the zip's folder to the
        /// engine's Upgrade, setting UpgradeFailed at the first failing step or UpgradeSuccess.
        /// </summary>
        protected Error PerformUpgrade(IEmbeddedServicesEngine a_IEmbeddedServicesEngine, EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult, int a_ServerLogID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            string zipFile = null;
            string oldVersion = null;
            try {
                error = new Error();

                // Read before any change so the failure message can show both versions, for
                // example from 1.0 to the requested 1.2.
                oldVersion = a_IEmbeddedServicesEngine.GetCurrrentVersion(a_EmbeddedServiceData);
                if (!a_IEmbeddedServicesEngine.IsNeedtoUpgrade(a_EmbeddedServiceData)) {
                    Log4cplus.INFO_LogMessage(String.Format("The embedded service {0} updated", a_EmbeddedServiceData.Name));
                    a_EmbeddedServicesResult.State = EmbeddedServicesState.AlreadyExists;
                    a_EmbeddedServicesResult.EmbeddedServiceVersion = oldVersion;
                } else {
                    // we have to download and extarct and than call setup
                    error = DownloadEmbeddedService(a_EmbeddedServiceData, ref zipFile);
                    if (!error.Success) {
                        a_EmbeddedServicesResult.State = EmbeddedServicesState.UpgradeFailed;
                        a_EmbeddedServicesResult.ErrorDescription = String.Format("Failed to download latest {0} installation , Description {1}", a_EmbeddedServiceData.Name, error.FenbeRexErrorDescription);
                        Log4cplus.ERROR_LogMessage(a_EmbeddedServicesResult.ErrorDescription);
                    } else {
                        // The same unzip delegate used for fresh installs extracts the upgrade
                        // package.
                        error = m_UnZipDlegate(zipFile);
                        if (!error.Success) {
                            a_EmbeddedServicesResult.State = EmbeddedServicesState.UpgradeFailed;
                            a_EmbeddedServicesResult.ErrorDescription = String.Format("Failed to unzip the {0} file {1} , Description {2}", a_EmbeddedServiceData.Name, zipFile, error.FenbeRexErrorDescription);
                            Log4cplus.ERROR_LogMessage(a_EmbeddedServicesResult.ErrorDescription);
                        } else {
                            Log4cplus.INFO_LogMessage(String.Format("The embedded service {0} need be upgrade", a_EmbeddedServiceData.Name));
                            error = a_IEmbeddedServicesEngine.Upgrade(a_EmbeddedServiceData, Path.GetDirectoryName(zipFile));

                            if (!error.Success) {
                                Log4cplus.ERROR_LogMessage(String.Format("Failed to upgrade the embedded service {0}", a_EmbeddedServiceData.Name));
                                a_EmbeddedServicesResult.State = EmbeddedServicesState.UpgradeFailed;
                                a_EmbeddedServicesResult.ErrorDescription = String.Format("FenbeRex agent failed to upgrades {0} from {1} to {2}, Description {3}", a_EmbeddedServiceData.Name, oldVersion, a_EmbeddedServiceData.EmbeddedServiceVersion, error.FenbeRexErrorDescription);
                            } else {
                                a_EmbeddedServicesResult.State = EmbeddedServicesState.UpgradeSuccess;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Exceptions here set only the returned error; the result state keeps whatever
                // value it had when the exception was thrown.
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }
    }
}
