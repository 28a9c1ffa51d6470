using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace UnInstallAgentUtilities
{
    /// <summary>
    /// The uninstaller's entry. Its launchers start it in the copy stage,
    ///   "/c" type mode [progress parameters file]
    /// which copies it out of the agent folder (into the application data folder named after the
    /// agent folder, where the agent's backed-up logs stay) and starts that copy in the running
    /// stage, type mode agent-folder parent-process-id [progress parameters file].
    /// </summary>
    public class Program : UninstallAgentEngine
    {
        /// <summary>
        /// Two stages share this entry. With "/c" first, the copy stage starts a copy of this
        /// program and returns; otherwise this process is that copy and runs the uninstall.
        /// </summary>
        static int Main(string[] args)
        {
            Log4cplus.InitLogger();
            Log4cplus.Persistent_LogMessage(string.Format("Command line: {0}", string.Join(" ", args)));

            int iResult = (int)eSAEnumerationsError.SAHW_NO_ERR;
            // Argument positions depend on the stage. In the copy stage everything sits one place
            // to the right of "/c", so type and mode are args[1] and args[2] instead of args[0]
            // and args[1].
            bool bCopyStage = args.Length > 0 && args[0] == UnInstallDefines.UNINSTALL_COPY_YOURSELF_COMMAND;
            int iOffset = bCopyStage ? 1 : 0;
            int iProgress = bCopyStage ? (int)UnUnInstallAgentCopyMode.eServerReportProgressURL : (int)UnUnInstallAgentRunningMode.eServerReportProgressURL;

            // iProgress is the position of the optional progress file (see below). Requiring at
            // least that many arguments means every argument before it is present, so the indexing
            // here and below cannot run past the array.
            if (args.Length < iProgress ||
                Array.IndexOf(new[] { UnInstallDefines.UNINSTALL_FORCE_COMMAND, UnInstallDefines.UNINSTALL_CLEAN_MSI,
                    UnInstallDefines.UNINSTALL_CLASSIC_COMMAND, UnInstallDefines.UNINSTALL_PROXY_PATCH_MANAGEMENT_COMMAND }, args[iOffset]) < 0 ||
                (args[iOffset + 1] != UnInstallDefines.UNINSTALL_QUIET_COMMAND && args[iOffset + 1] != UnInstallDefines.UNINSTALL_WITH_USER_INTERFACE_COMMAND))
            {
                Log4cplus.ERROR_LogMessage("Usage: \"/c\" <ForceUninstall|CleanMSI|ClassicUninstall|ProxyPatchManagementUninstall> <QuietMode|UserInterfaceMode> [progress file]");
                return (int)eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
            }
            // The progress file is the only optional argument, and it is null when absent.
            string szProgressFile = args.Length > iProgress ? args[iProgress] : null;

            try
            {
                if (bCopyStage)
                {
                    iResult = CopyAndRunUninstaller(args[1], args[2], szProgressFile);
                }
                else
                {
                    // A process id that is not a number throws here, and the catch below turns
                    // that into SAHW_ERR_INTERNAL.
                    iResult = new Program().RunUninstall(args[0], args[2], int.Parse(args[3]), szProgressFile);
                }
            }
            catch (Exception l_pException)
            {
                // Every exception becomes SAHW_ERR_INTERNAL, and the logger is still closed below.
                Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Description {0}", l_pException.Message));
                iResult = (int)eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }

            Log4cplus.Persistent_LogMessage(string.Format("Exit code {0}", iResult));
            Log4cplus.Close();
            return iResult;
        }

        /// <summary>
        /// Copies this program and the libraries beside it out of the agent folder and starts the copy.
        /// </summary>
        static int CopyAndRunUninstaller(string a_szType, string a_szMode, string a_szProgressFile)
        {
            string szAgentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The copy folder takes the last segment of the agent folder, so an agent in
            // C:\X\Agent is copied to <application data>\Agent.
            string szCopyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.GetFileName(szAgentPath));
            Directory.CreateDirectory(szCopyPath);

            string szExe = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            // The libraries are copied too, so the copy can load them from its own folder rather
            // than the agent folder.
            foreach (string szFile in Directory.GetFiles(szAgentPath, "*.dll"))
            {
                // Overwriting replaces files left by an earlier run.
                File.Copy(szFile, Path.Combine(szCopyPath, Path.GetFileName(szFile)), true);
            }
            File.Copy(Path.Combine(szAgentPath, szExe), Path.Combine(szCopyPath, szExe), true);

            // Arguments are quoted so paths with spaces stay whole. The current process id becomes
            // the running stage's parent-process-id.
            string szArguments = string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\" {4}", a_szType, a_szMode, szAgentPath,
                Process.GetCurrentProcess().Id, a_szProgressFile == null ? "" : "\"" + a_szProgressFile + "\"");
            Log4cplus.INFO_LogMessage(string.Format("Info: Run {0} {1}", Path.Combine(szCopyPath, szExe), szArguments));
            // The handle is released at once without waiting, so the copy stage reports success as
            // soon as the copy starts, not the uninstall's result. The working directory is kept
            // out of the agent folder.
            using (Process.Start(new ProcessStartInfo(Path.Combine(szCopyPath, szExe), szArguments) { UseShellExecute = false, WorkingDirectory = szCopyPath }))
            {
            }
            return (int)eSAEnumerationsError.SAHW_NO_ERR;
        }

        /// <summary>
        /// ForceUninstall removes the agent, CleanMSI cleans up for a new MSI, and ClassicUninstall or
        /// ProxyPatchManagementUninstall asks the agent (PackManagerUpdater) to remove that feature pack.
        /// </summary>
        int RunUninstall(string a_szType, string a_szAgentPath, int a_iParentProcessId, string a_szProgressFile)
        {
            string szError = null;
            ReportProgressParameters pProgress = null;
            if (a_szProgressFile != null)
            {
                using (FileStream oStream = File.OpenRead(a_szProgressFile))
                {
                    pProgress = (ReportProgressParameters)new XmlSerializer(typeof(ReportProgressParameters)).Deserialize(oStream);
                }
            }
            // pProgress is null without a progress file, and the status is then sent with null
            // parameters.
            OnNewStatus += szStatus => new SendSnmpErrorLogHelper().SendLogToServerSnmpServlet(szStatus, pProgress);

            bool bResult = Init(a_szAgentPath, a_iParentProcessId, ref szError);
            if (bResult && a_szType == UnInstallDefines.UNINSTALL_FORCE_COMMAND)
            {
                bResult = ForceUninstallAgent(ref szError);
                // The server is told the outcome whether or not the removal succeeded.
                SendServiceUninstalledMessageXmlFormat(bResult ? "Agent was uninstalled" : string.Format("Failed to uninstall the agent: {0}", szError));
            }
            else if (bResult && a_szType == UnInstallDefines.UNINSTALL_CLEAN_MSI)
            {
                bResult = CleanUpForNewMSI().Success;
            }
            else if (bResult && (bResult = BuildAgentUpdateParameters(a_szType, ref szError)))
            {
                m_pAgentUpdateParameters.ReportProgressParameters = pProgress;
                // This type removes nothing itself. It writes the request file that the agent's
                // PackManagerUpdater reads, and File.Create replaces any earlier request.
                using (FileStream oStream = File.Create(Path.Combine(a_szAgentPath, "PackManagerUpdater", "AgentUpdateModuleParam.xml")))
                {
                    new XmlSerializer(typeof(AgentUpdateParameters)).Serialize(oStream, m_pAgentUpdateParameters);
                }
            }

            if (!bResult)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: {0} failed: {1}", a_szType, szError));
            }
            return bResult ? (int)eSAEnumerationsError.SAHW_NO_ERR : (int)eSAEnumerationsError.SAHW_ERR_INTERNAL;
        }
    }
}
