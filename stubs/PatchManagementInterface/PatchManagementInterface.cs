// Stand-in for the native component that drove the third-party LANDETRO patch agent (a host not
// rebuilt here), in the namespace its callers use; see the class comment.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.BelveRex.UnmanagedInterface
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// Stand-in for the product's native component that drives the third-party LANDETRO patch
    /// agent (a host program not rebuilt here). The agent's protocol is not in the code, so every
    /// operation that needs the agent fails through the Error path with "the patch agent is not
    /// available": no canned success and no invented command lines. What needs no protocol is
    /// real: whether the agent executable is in the installation folder the code names, its file
    /// version, and removing an MSI product through Windows Installer's own msiexec command line.
    /// </summary>
    public class PatchManagementInterface : IDisposable
    {
        public enum ePatchState { Success, RebootRequired, XmlCommandIsInvalid, PatchDigestNotFoundInScanResults, BadScanResultsDatabase, UnexpectedException, TimeoutExpired }

        public enum eRelayServerState { eNotInitialized, eEnabled }

        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_NOT_SUPPORTED = 50;
        private const int ERROR_UNKNOWN_PRODUCT = 1605;
        private const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

        // The patch agent folder: <parent of the FenbeRex agent folder>\PatchManagementInstallation\Agent.
        protected string m_szAgentInstallationPath;

        public Error Init(string a_szMsiPath, string a_szDeploymentDataPath, bool a_bEnableLog, AutoResetEvent a_StopEvent, ref string a_szUnInstallMsiPath) { return AgentNotAvailable("Init"); }
        public Error PreparePatchManagementUnmanagedComponent(ref string a_szAgentPath) { return AgentNotAvailable("PreparePatchManagementUnmanagedComponent"); }
        public Error CreatePatchManagementInstance(string a_szSource, bool a_bForce) { return AgentNotAvailable("CreatePatchManagementInstance"); }
        public Error SetLANDETROAgentVersionInConfig() { return AgentNotAvailable("SetLANDETROAgentVersionInConfig"); }
        public Error SetNewPatchManagementLicense() { return AgentNotAvailable("SetNewPatchManagementLicense"); }
        public Error LANDETROUpdateAgentDefinition() { return AgentNotAvailable("LANDETROUpdateAgentDefinition"); }
        public Error ScanForPatch(string a_szTargetScanResultPath, ref string a_szOperationStatus) { return AgentNotAvailable("ScanForPatch"); }
        public Error InstallPatch(string a_szFileDigest, ref ePatchState a_ePatchState) { return AgentNotAvailable("InstallPatch"); }
        public Error SetRelayServerValues(string a_szRelayServerAddress, int a_iRelayServerPort, bool a_bDownloadPatchesFromInternet, ref bool a_bIsSetToProxy) { return AgentNotAvailable("SetRelayServerValues"); }
        public Error ResetRelayServerToDefault() { return AgentNotAvailable("ResetRelayServerToDefault"); }
        public Error EnableAgentAsRelayServer(string a_szCacheFolder, int a_iPort) { return AgentNotAvailable("EnableAgentAsRelayServer"); }
        public Error GetRelayServerState(ref eRelayServerState a_eRelayServerState) { return AgentNotAvailable("GetRelayServerState"); }

        // No agent operation is ever started here, so there is nothing to stop.
        public Error StopScan() { return new Error(); }

        public Error ValidatePatchManagementInstallation(ref bool a_bInstalled)
        {
            a_bInstalled = File.Exists(AgentExecutablePath());
            return new Error();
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
        /// The agent folder, and the PatchManagementInstallation folder above it.
        /// </summary>
        public Error GetAgentInstallationPath(ref string a_szAgentInstallationPath, ref string a_szSignaturesDatabasePath)
        {
            Error l_Error = AgentExecutableExists();

            if (l_Error.Success)
            {
                a_szAgentInstallationPath = AgentInstallationPath();
                a_szSignaturesDatabasePath = Path.GetDirectoryName(a_szAgentInstallationPath);
            }

            return l_Error;
        }

        /// <summary>
        /// Version is the agent executable's file version; build is its file date in the code's
        /// LANDETRO build format.
        /// </summary>
        public Error GetPatchManagementVersionAndBuild(ref string a_szVersion, ref string a_szBuild)
        {
            Error l_Error = AgentExecutableExists();

            if (l_Error.Success)
            {
                FileVersionInfo l_VersionInfo = FileVersionInfo.GetVersionInfo(AgentExecutablePath());
                a_szVersion = string.Format("{0}.{1}.{2}.{3}", l_VersionInfo.FileMajorPart, l_VersionInfo.FileMinorPart, l_VersionInfo.FileBuildPart, l_VersionInfo.FilePrivatePart);
                a_szBuild = File.GetLastWriteTime(AgentExecutablePath()).ToString(PatchManagementDefinitions.PATCH_MANAGEMENT_LANDETRO_BUILD_FORMAT);
            }

            return l_Error;
        }

        /// <summary>
        /// Removes the MSI product a_szProductGuid with msiexec /x; a product that is not
        /// installed counts as removed.
        /// </summary>
        public Error UnInstallPatchManagement(string a_szProductGuid)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            try
            {
                ProcessStartInfo l_StartInfo = new ProcessStartInfo("msiexec.exe", string.Format("/x{0} /qn", a_szProductGuid));
                l_StartInfo.CreateNoWindow = true;
                l_StartInfo.UseShellExecute = false;
                Log4cplus.INFO_LogMessage(string.Format("Run {0} {1}", l_StartInfo.FileName, l_StartInfo.Arguments));
                using (Process l_Process = Process.Start(l_StartInfo))
                {
                    l_Process.WaitForExit();
                    if (l_Process.ExitCode != 0 && l_Process.ExitCode != ERROR_UNKNOWN_PRODUCT && l_Process.ExitCode != ERROR_SUCCESS_REBOOT_REQUIRED)
                    {
                        l_Error.SetError(l_Process.ExitCode, string.Format("Failed to uninstall the patch management product {0}", a_szProductGuid));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }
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

        public void Dispose() { }

        protected Error AgentNotAvailable(string a_szOperation)
        {
            Error l_Error = new Error();
            l_Error.SetError(ERROR_NOT_SUPPORTED, string.Format("{0}: the patch agent is not available", a_szOperation));
            Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            return l_Error;
        }

        protected Error AgentExecutableExists()
        {
            Error l_Error = new Error();

            if (!File.Exists(AgentExecutablePath()))
            {
                l_Error.SetError(ERROR_FILE_NOT_FOUND, string.Format("The patch management agent not found in {0}", AgentInstallationPath()));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        protected string AgentInstallationPath()
        {
            if (string.IsNullOrEmpty(m_szAgentInstallationPath))
            {
                m_szAgentInstallationPath = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName,
                                                         PatchManagementDefinitions.PATCH_MANAGEMENT_AGENT_TARGET_FOLDER_NAME);
            }

            return m_szAgentInstallationPath;
        }

        protected string AgentExecutablePath()
        {
            return Path.Combine(AgentInstallationPath(), PatchManagementDefinitions.PATCH_MANAGEMENT_LANDETRO_EXECUTABLE_FILE_NAME);
        }
    }
}
