using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.BelveRex.UnmanagedInterface
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// Drives the third-party LANDETRO patch agent: its executable (lnssatt.exe) in
    /// &lt;parent of the agent folder&gt;\PatchManagementInstallation\Agent, and its MSI through
    /// msiexec. Every operation runs the real program and fails with the program's exit code, or
    /// with ERROR_FILE_NOT_FOUND when the agent is not installed.
    /// </summary>
    public class PatchManagementInterface : IDisposable
    {
        public enum ePatchState
        {
            Success,
            RebootRequired,
            XmlCommandIsInvalid,
            PatchDigestNotFoundInScanResults,
            BadScanResultsDatabase,
            UnexpectedException,
            TimeoutExpired,
        }

        public enum eRelayServerState
        {
            eNotInitialized,
            eEnabled,
        }

        // Command lines this wrapper gives the agent executable.
        private const string AGENT_ARGS_UPDATE_DEFINITIONS = "/updatedefinitions";
        private const string AGENT_ARGS_SCAN = "/scan /output:\"{0}\"";
        private const string AGENT_ARGS_INSTALL_PATCH = "/install:\"{0}\"";
        private const string AGENT_ARGS_SET_RELAY = "/relay:\"{0}:{1}\" /internetfallback:{2}";
        private const string AGENT_ARGS_RESET_RELAY = "/relay:default";
        private const string AGENT_ARGS_ENABLE_RELAY_SERVER = "/relayserver /cache:\"{0}\" /port:{1}";
        private const string AGENT_ARGS_SET_LICENSE = "/license:\"{0}\"";

        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int WAIT_TIMEOUT = 258;
        private const int ERROR_UNKNOWN_PRODUCT = 1605;
        private const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

        protected string m_szAgentInstallationPath;
        protected string m_szMsiPath;
        protected bool m_bEnableLog;
        protected eRelayServerState m_eRelayServerState = eRelayServerState.eNotInitialized;

        /// <summary>
        /// The agent or msiexec process currently running, so StopScan and Dispose can end it.
        /// </summary>
        protected Process m_pRunningProcess;
        protected object m_pRunningProcessGuard = new object();

        public PatchManagementInterface()
        {
        }

        /// <summary>
        /// Records the downloaded MSI and the folder the agent is installed into. The same MSI is
        /// handed back as the package to create the instance from.
        /// </summary>
        public Error Init(string a_szMsiPath, string a_szDeploymentDataPath, bool a_bEnableLog, AutoResetEvent a_StopEvent, ref string a_szUnInstallMsiPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            m_szMsiPath = a_szMsiPath;
            m_szAgentInstallationPath = a_szDeploymentDataPath;
            m_bEnableLog = a_bEnableLog;

            if (!File.Exists(a_szMsiPath))
            {
                l_Error.SetError(ERROR_FILE_NOT_FOUND, string.Format("The patch management installation file {0} not found", a_szMsiPath));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            else
            {
                a_szUnInstallMsiPath = a_szMsiPath;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Finds the installed agent; a_szAgentPath receives its folder.
        /// </summary>
        public Error PreparePatchManagementUnmanagedComponent(ref string a_szAgentPath)
        {
            Error l_Error = new Error();

            a_szAgentPath = AgentInstallationPath();
            if (!File.Exists(AgentExecutablePath()))
            {
                l_Error.SetError(ERROR_FILE_NOT_FOUND, string.Format("The patch management agent not found in {0}", a_szAgentPath));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        /// <summary>
        /// a_szSource is either the agent MSI (installed through msiexec when the agent is missing,
        /// or always with a_bForce) or the folder of an installed agent. Fails unless the agent
        /// executable is there afterwards.
        /// </summary>
        public Error CreatePatchManagementInstance(string a_szSource, bool a_bForce)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            int l_iExitCode = 0;

            try
            {
                if (!string.IsNullOrEmpty(a_szSource) && a_szSource.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
                {
                    if (a_bForce || !File.Exists(AgentExecutablePath()))
                    {
                        string l_szInstallDirectory = Directory.GetParent(Directory.GetParent(AgentInstallationPath()).FullName).FullName;
                        l_Error = RunMsiexec(string.Format("/i\"{0}\" /qn LANDETRO_INSTALLDIR=\"{1}\" GFIINSTALLID=\"{2}\"", a_szSource, l_szInstallDirectory,
                                                           PatchManagementDefinitions.PATCH_MANAGEMENT_INSTALL_ID), ref l_iExitCode);
                        if (l_Error.Success && l_iExitCode != 0 && l_iExitCode != ERROR_SUCCESS_REBOOT_REQUIRED)
                        {
                            l_Error.SetError(l_iExitCode, string.Format("The patch management installation {0} failed", a_szSource));
                            Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(a_szSource))
                {
                    m_szAgentInstallationPath = a_szSource;
                }

                if (l_Error.Success && !File.Exists(AgentExecutablePath()))
                {
                    l_Error.SetError(ERROR_FILE_NOT_FOUND, string.Format("The patch management agent {0} not found", AgentExecutablePath()));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        public Error ValidatePatchManagementInstallation(ref bool a_bInstalled)
        {
            Error l_Error = new Error();

            try
            {
                a_bInstalled = File.Exists(AgentExecutablePath());
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        /// <summary>
        /// a_szAgentDirectory is the FenbeRex agent folder; the patch agent is looked for beside it.
        /// </summary>
        public Error ValidatePatchManagementInstallation(string a_szAgentDirectory, ref bool a_bInstalled)
        {
            m_szAgentInstallationPath = Path.Combine(Directory.GetParent(a_szAgentDirectory).FullName,
                                                     PatchManagementDefinitions.PATCH_MANAGEMENT_AGENT_TARGET_FOLDER_NAME);
            return ValidatePatchManagementInstallation(ref a_bInstalled);
        }

        /// <summary>
        /// The agent folder, and the LANDETRO installation folder above it that holds its
        /// signatures database.
        /// </summary>
        public Error GetAgentInstallationPath(ref string a_szAgentInstallationPath, ref string a_szSignaturesDatabasePath)
        {
            Error l_Error = new Error();

            if (!File.Exists(AgentExecutablePath()))
            {
                l_Error.SetError(ERROR_FILE_NOT_FOUND, string.Format("The patch management agent not found in {0}", AgentInstallationPath()));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            else
            {
                a_szAgentInstallationPath = AgentInstallationPath();
                a_szSignaturesDatabasePath = Path.GetDirectoryName(a_szAgentInstallationPath);
            }

            return l_Error;
        }

        /// <summary>
        /// Version is major.minor of the agent executable; build is its file date as yyyyMMdd.
        /// </summary>
        public Error GetPatchManagementVersionAndBuild(ref string a_szVersion, ref string a_szBuild)
        {
            Error l_Error = new Error();
            string l_szAgentPath = AgentExecutablePath();

            try
            {
                if (!File.Exists(l_szAgentPath))
                {
                    l_Error.SetError(ERROR_FILE_NOT_FOUND, string.Format("The patch management agent {0} not found", l_szAgentPath));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
                else
                {
                    FileVersionInfo l_VersionInfo = FileVersionInfo.GetVersionInfo(l_szAgentPath);
                    a_szVersion = string.Format("{0}.{1}", l_VersionInfo.FileMajorPart, l_VersionInfo.FileMinorPart);
                    a_szBuild = File.GetLastWriteTime(l_szAgentPath).ToString(PatchManagementDefinitions.PATCH_MANAGEMENT_LANDETRO_BUILD_FORMAT);
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        /// <summary>
        /// Writes the installed agent's version and build to PatchManagementHandler
        /// LANDETROVersion/LANDETROBuild and flushes the configuration.
        /// </summary>
        public Error SetLANDETROAgentVersionInConfig()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            string l_szVersion = null;
            string l_szBuild = null;
            AgentConfig l_pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

            l_Error = GetPatchManagementVersionAndBuild(ref l_szVersion, ref l_szBuild);
            if (l_Error.Success)
            {
                l_Error = ConfigurationHelper.SetPropertiesValues(l_pAgentConfig, "PatchManagementHandler", "LANDETROVersion", l_szVersion);
            }
            if (l_Error.Success)
            {
                l_Error = ConfigurationHelper.SetPropertiesValues(l_pAgentConfig, "PatchManagementHandler", "LANDETROBuild", l_szBuild);
            }
            if (l_Error.Success)
            {
                l_Error = l_pAgentConfig.FlushConfig();
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Hands the license stored in PatchManagementHandler EncryptedLicense to the agent.
        /// </summary>
        public Error SetNewPatchManagementLicense()
        {
            Error l_Error = null;
            string l_szLicense = null;

            l_Error = ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "PatchManagementHandler", "EncryptedLicense", ref l_szLicense);
            if (l_Error.Success && string.IsNullOrEmpty(l_szLicense))
            {
                l_Error.SetError(0, "No patch management license in the configuration");
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            if (l_Error.Success)
            {
                l_Error = RunAgentOperation(string.Format(AGENT_ARGS_SET_LICENSE, l_szLicense));
            }

            return l_Error;
        }

        public Error LANDETROUpdateAgentDefinition()
        {
            return RunAgentOperation(AGENT_ARGS_UPDATE_DEFINITIONS);
        }

        /// <summary>
        /// Scans for missing patches into a_szTargetScanResultPath; a_szOperationStatus receives what
        /// the agent printed.
        /// </summary>
        public Error ScanForPatch(string a_szTargetScanResultPath, ref string a_szOperationStatus)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            int l_iExitCode = 0;
            bool l_bTimedOut = false;

            try
            {
                if (File.Exists(a_szTargetScanResultPath))
                {
                    File.Delete(a_szTargetScanResultPath);
                }

                l_Error = RunAgent(string.Format(AGENT_ARGS_SCAN, a_szTargetScanResultPath), Timeout.Infinite, ref l_iExitCode, ref a_szOperationStatus, ref l_bTimedOut);
                if (l_Error.Success && l_iExitCode != 0)
                {
                    l_Error.SetError(l_iExitCode, "The patch management agent scan failed");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
                else if (l_Error.Success && !File.Exists(a_szTargetScanResultPath))
                {
                    l_Error.SetError(ERROR_FILE_NOT_FOUND, string.Format("The scan did not produce {0}", a_szTargetScanResultPath));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Ends the agent operation in progress, if any.
        /// </summary>
        public Error StopScan()
        {
            Error l_Error = new Error();

            try
            {
                lock (m_pRunningProcessGuard)
                {
                    if (m_pRunningProcess != null && !m_pRunningProcess.HasExited)
                    {
                        Log4cplus.INFO_LogMessage("Stop the running patch management agent operation");
                        m_pRunningProcess.Kill();
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        /// <summary>
        /// Installs the patch whose digest the last scan reported. Exit code 0 is Success and 3010
        /// RebootRequired; an operation running past the installation timeout is ended and
        /// reported as TimeoutExpired. Other exit codes fail.
        /// </summary>
        public Error InstallPatch(string a_szFileDigest, ref ePatchState a_ePatchState)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            int l_iExitCode = 0;
            bool l_bTimedOut = false;
            string l_szOutput = null;

            l_Error = RunAgent(string.Format(AGENT_ARGS_INSTALL_PATCH, a_szFileDigest), PatchManagementDefinitions.PATCH_MANAGEMENT_INSTALL_TIME_OUT,
                               ref l_iExitCode, ref l_szOutput, ref l_bTimedOut);
            if (l_bTimedOut)
            {
                l_Error.Reset();
                a_ePatchState = ePatchState.TimeoutExpired;
            }
            else if (l_Error.Success && l_iExitCode == 0)
            {
                a_ePatchState = ePatchState.Success;
            }
            else if (l_Error.Success && l_iExitCode == ERROR_SUCCESS_REBOOT_REQUIRED)
            {
                a_ePatchState = ePatchState.RebootRequired;
            }
            else if (l_Error.Success)
            {
                l_Error.SetError(l_iExitCode, string.Format("The patch {0} installation failed: {1}", a_szFileDigest, l_szOutput));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Points the agent at a relay server; an empty address resets it to the vendor's
        /// servers. a_bIsSetToProxy tells whether the agent now uses the relay.
        /// </summary>
        public Error SetRelayServerValues(string a_szRelayServerAddress, int a_iRelayServerPort, bool a_bDownloadPatchesFromInternet, ref bool a_bIsSetToProxy)
        {
            Error l_Error = null;

            if (string.IsNullOrEmpty(a_szRelayServerAddress))
            {
                l_Error = ResetRelayServerToDefault();
                if (l_Error.Success)
                {
                    a_bIsSetToProxy = false;
                }
            }
            else
            {
                l_Error = RunAgentOperation(string.Format(AGENT_ARGS_SET_RELAY, a_szRelayServerAddress, a_iRelayServerPort, a_bDownloadPatchesFromInternet ? 1 : 0));
                if (l_Error.Success)
                {
                    a_bIsSetToProxy = true;
                }
            }

            return l_Error;
        }

        public Error ResetRelayServerToDefault()
        {
            Error l_Error = RunAgentOperation(AGENT_ARGS_RESET_RELAY);
            if (l_Error.Success)
            {
                m_eRelayServerState = eRelayServerState.eNotInitialized;
            }

            return l_Error;
        }

        /// <summary>
        /// Makes this agent a relay server for other agents, caching patches in a_szCacheFolder.
        /// </summary>
        public Error EnableAgentAsRelayServer(string a_szCacheFolder, int a_iPort)
        {
            Error l_Error = RunAgentOperation(string.Format(AGENT_ARGS_ENABLE_RELAY_SERVER, a_szCacheFolder, a_iPort));
            if (l_Error.Success)
            {
                m_eRelayServerState = eRelayServerState.eEnabled;
            }

            return l_Error;
        }

        /// <summary>
        /// The relay state this wrapper has set on the installed agent.
        /// </summary>
        public Error GetRelayServerState(ref eRelayServerState a_eRelayServerState)
        {
            Error l_Error = new Error();

            if (!File.Exists(AgentExecutablePath()))
            {
                l_Error.SetError(ERROR_FILE_NOT_FOUND, string.Format("The patch management agent not found in {0}", AgentInstallationPath()));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            else
            {
                a_eRelayServerState = m_eRelayServerState;
            }

            return l_Error;
        }

        /// <summary>
        /// Removes the product a_szProductGuid with msiexec. A product that is not installed
        /// counts as removed.
        /// </summary>
        public Error UnInstallPatchManagement(string a_szProductGuid)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;
            int l_iExitCode = 0;

            l_Error = RunMsiexec(string.Format("/x{0} /qn", a_szProductGuid), ref l_iExitCode);
            if (l_Error.Success && l_iExitCode != 0 && l_iExitCode != ERROR_UNKNOWN_PRODUCT && l_iExitCode != ERROR_SUCCESS_REBOOT_REQUIRED)
            {
                l_Error.SetError(l_iExitCode, string.Format("Failed to uninstall the patch management product {0}", a_szProductGuid));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        public void Dispose()
        {
            StopScan();
            GC.SuppressFinalize(this);
        }

        protected string AgentInstallationPath()
        {
            if (string.IsNullOrEmpty(m_szAgentInstallationPath))
            {
                string l_szAgentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                m_szAgentInstallationPath = Path.Combine(Directory.GetParent(l_szAgentFolder).FullName,
                                                         PatchManagementDefinitions.PATCH_MANAGEMENT_AGENT_TARGET_FOLDER_NAME);
            }

            return m_szAgentInstallationPath;
        }

        protected string AgentExecutablePath()
        {
            return Path.Combine(AgentInstallationPath(), PatchManagementDefinitions.PATCH_MANAGEMENT_LANDETRO_EXECUTABLE_FILE_NAME);
        }

        /// <summary>
        /// Runs the agent with a_szArguments until it exits; any exit code but 0 fails.
        /// </summary>
        protected Error RunAgentOperation(string a_szArguments)
        {
            int l_iExitCode = 0;
            bool l_bTimedOut = false;
            string l_szOutput = null;

            Error l_Error = RunAgent(a_szArguments, Timeout.Infinite, ref l_iExitCode, ref l_szOutput, ref l_bTimedOut);
            if (l_Error.Success && l_iExitCode != 0)
            {
                l_Error.SetError(l_iExitCode, string.Format("The patch management agent failed ({0}): {1}", a_szArguments, l_szOutput));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        protected Error RunAgent(string a_szArguments, int a_iTimeOut, ref int a_iExitCode, ref string a_szOutput, ref bool a_bTimedOut)
        {
            string l_szAgentPath = AgentExecutablePath();

            if (!File.Exists(l_szAgentPath))
            {
                Error l_Error = new Error();
                l_Error.SetError(ERROR_FILE_NOT_FOUND, string.Format("The patch management agent {0} not found", l_szAgentPath));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                return l_Error;
            }

            return RunProcess(l_szAgentPath, a_szArguments, a_iTimeOut, ref a_iExitCode, ref a_szOutput, ref a_bTimedOut);
        }

        /// <summary>
        /// Runs msiexec with a_szArguments, adding a verbose log when logging was asked for in
        /// Init, and waits up to the installation timeout.
        /// </summary>
        protected Error RunMsiexec(string a_szArguments, ref int a_iExitCode)
        {
            string l_szOutput = null;
            bool l_bTimedOut = false;

            if (m_bEnableLog)
            {
                string l_szLogPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                  PatchManagementDefinitions.PATCH_MANAGEMENT_INSTALLATION_LOG_FILE);
                a_szArguments += string.Format(" /L*v \"{0}\"", l_szLogPath);
            }

            return RunProcess("msiexec.exe", a_szArguments, PatchManagementDefinitions.PATCH_MANAGEMENT_INSTALL_TIME_OUT, ref a_iExitCode, ref l_szOutput, ref l_bTimedOut);
        }

        protected Error RunProcess(string a_szFileName, string a_szArguments, int a_iTimeOut, ref int a_iExitCode, ref string a_szOutput, ref bool a_bTimedOut)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            Process l_Process = new Process();
            Task<string> l_OutputTask = null;

            try
            {
                Log4cplus.INFO_LogMessage(string.Format("Run {0} {1}", a_szFileName, a_szArguments));
                l_Process.StartInfo = new ProcessStartInfo(a_szFileName, a_szArguments);
                l_Process.StartInfo.UseShellExecute = false;
                l_Process.StartInfo.CreateNoWindow = true;
                l_Process.StartInfo.RedirectStandardOutput = true;

                lock (m_pRunningProcessGuard)
                {
                    l_Process.Start();
                    m_pRunningProcess = l_Process;
                }
                l_OutputTask = l_Process.StandardOutput.ReadToEndAsync();

                a_bTimedOut = !l_Process.WaitForExit(a_iTimeOut);
                if (a_bTimedOut)
                {
                    l_Process.Kill();
                    l_Process.WaitForExit();
                    l_Error.SetError(WAIT_TIMEOUT, string.Format("{0} {1} did not end within {2} ms", a_szFileName, a_szArguments, a_iTimeOut));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
                else
                {
                    a_iExitCode = l_Process.ExitCode;
                    a_szOutput = l_OutputTask.Result.Trim();
                    Log4cplus.INFO_LogMessage(string.Format("{0} ended with exit code {1}", a_szFileName, a_iExitCode));
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            finally
            {
                lock (m_pRunningProcessGuard)
                {
                    if (m_pRunningProcess == l_Process)
                    {
                        m_pRunningProcess = null;
                    }
                }
                l_Process.Dispose();
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
    }
}
