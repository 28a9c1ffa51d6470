/*
 * Collects agent diagnostic files into an in-memory zip and hands the bytes to the owning handler.
 * EnqueueTask puts a random int on a SchedulerTasks queue whose processing callback, registered in
 * Init, is AgentLogNewTaskCallback. That callback runs Healthcheck.exe and waits for it to exit or
 * for the scheduler's stop event. It then builds a list of folders with file filters, zips them
 * into a byte array and raises SAHW_SEND_AGENT_LOG_FILES through m_Handler.Notify. Init must run
 * before tasks are processed so the callback and handler are in place. m_HealthcheckExitEvent is
 * shared between RunHealthcheck and the Process.Exited handler.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Diagnostics;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.AgentObjectsManager.Helpers.GenerateArchive;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using System.Security.AccessControl;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents;
using Error = FenbeRex.ZendaNex.Error;

namespace FenbeRex.AgentObjectsManager.Handlers.SendAgentLogs
{
    class SendAgentLogFilesManager
    {
        #region Members
        /// <summary>
        /// Looked up in the same folder as the executing assembly.
        /// </summary>
        const string HEALTHCHECK_EXE_NAME = "Healthcheck.exe";
        /// <summary>
        /// Created in the constructor, so Start and Stop have an object to call even before Init.
        /// Init attaches the processing callback.
        /// </summary>
        protected SchedulerTasks<int> m_SchedulerTasks;
        /// <summary>
        /// Owner used for Notify and for activity-log messages. It is null until Init runs.
        /// </summary>
        protected Handler m_Handler;
        /// <summary>
        /// Recreated on each health-check run. HealthcheckExitCallback signals it when the process
        /// exits.
        /// </summary>
        protected AutoResetEvent m_HealthcheckExitEvent;
        #endregion

        public SendAgentLogFilesManager()
        {
            m_SchedulerTasks = new SchedulerTasks<int>();
        }

        /// <summary>
        /// Registers AgentLogNewTaskCallback as the handler for each queued int, then stores the
        /// owner that the callback will notify.
        /// </summary>
        public void Init(Handler a_Handler)
        {
            m_SchedulerTasks.Init(new SchedulerTasks<int>.SchedulerProcessingCallback(AgentLogNewTaskCallback));
            m_Handler = a_Handler;
        }

        public void Start()
        {
            m_SchedulerTasks.Start();
        }

        public void Stop()
        {
            m_SchedulerTasks.Stop();
        }

        public void EnqueueTask()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // A fresh Random per call supplies the queued value. The value only marks one request;
            // the callback does not read it.
            m_SchedulerTasks.Enqueue((new Random()).Next());
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Runs one collect-and-send pass. If archive generation fails, Notify is skipped and the
        /// failed Error is returned to the scheduler. Otherwise the zip bytes go up as the event
        /// payload.
        /// </summary>
        protected Error.Error AgentLogNewTaskCallback(int a_TaskID, AutoResetEvent a_StopEvent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            byte[] zipFileBuffer = null;
            Object buffer = null;
            Error.Error error = null;

            try
            {
                error = new Error.Error();

                error = GenerateArchiveFile(ref zipFileBuffer);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to generate archive buffer");
                    goto ErrorFinally;
                }

                // Boxed into an object because Notify takes its payload as ref object.
                buffer = zipFileBuffer;

                // send an event up for the log uploader
                m_Handler.Notify(eSAHWEventID.SAHW_SEND_AGENT_LOG_FILES, ref buffer);

                ErrorFinally:
                ;
            }

            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;

        }

        /// <summary>
        /// Runs the health check first, so its fresh report is written before the folders are
        /// collected. The report goes under Logs beside the assembly, which on Windows'
        /// case-insensitive paths is the same logs folder that BuildAllRequiredDirectories adds.
        /// RunHealthcheck returns nothing, so a failed or cancelled check does not stop the
        /// archive.
        /// </summary>
        protected Error.Error GenerateArchiveFile(ref byte[] a_pZipBuffer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error error = null;

            try
            {
                error = new Error.Error();

                // Run health check
                RunHealthcheck();

                //-- Generating Archive Buffer 
                GenerateArchiveHelper generateArchiveHelper = new GenerateArchiveHelper();
                List<ZipFolderInformation> targetDirPrefixList = new List<ZipFolderInformation>();
                string rootdir = string.Empty;

                // -- Gather all the required log Directories
                error = BuildAllRequiredDirectories(targetDirPrefixList);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(" Failed to  gathering logs directory");
                    goto ErrorFinally;
                }


                // ToArray copies only the bytes written to the stream, not its spare capacity.
                using (MemoryStream memoryZipStream = new MemoryStream())
                {
                    error = generateArchiveHelper.ZipFoldresIntoBuffer(targetDirPrefixList, memoryZipStream);
                    if (!error.Success)
                    {
                        System.Console.WriteLine("Failed to Zip folders");
                        goto ErrorFinally;
                    }

                    a_pZipBuffer = memoryZipStream.ToArray();
                }

                // Sent once the zip bytes exist, before the caller raises Notify with them.
                AgentActionsHelper.SendActivityLog(m_Handler, "Retrieve agent logs", "The Agent logs have been sent to the server", null);

                ErrorFinally:
                ;
            }

            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            // Covers both the goto failure paths and caught exceptions, putting the error
            // description into the activity log.
            if (!error.Success)
            {
                AgentActionsHelper.SendActivityLog(m_Handler, "Retrieve agent logs",
                    string.Format("Failed to send the Agent logs file to the server, Description: {0}", error.FenbeRexErrorDescription), null);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Appends one ZipFolderInformation per source folder. Each entry is added only if its
        /// folder exists, in this order: logs, Configuration, PatchManagementUtility, the
        /// TeamViewer folder, the Automic log root, then folders under the configured installation
        /// path. A failed property lookup is downgraded to a warning, so the returned Error reports
        /// failure only when an exception is caught.
        /// </summary>
        protected Error.Error BuildAllRequiredDirectories(List<ZipFolderInformation> a_TargetRootDirectoriesList)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error error = null;
            List<string> RetlistFilesFullPath = new List<string>();
            string rootPath = string.Empty;
            string LandetroAgentRoot = string.Empty;
            string installationPath = string.Empty;


            try
            {
                error = new Error.Error();

                //-- Gather all the relevant Directory files:

                // - Root Directory
                string agentRootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // - Logs Directory :
                rootPath = Path.Combine(agentRootPath, "logs");

                if (Directory.Exists(rootPath))
                {
                    ZipFolderInformation targetZipFolderInformation = new ZipFolderInformation();
                    // Matches every file in the folder.
                    string[] filters = { "*.*" };
                    targetZipFolderInformation.AdditionalRelativeFromRootPath = string.Empty;
                    targetZipFolderInformation.FiltersArr = filters;
                    targetZipFolderInformation.BaseRootPath = rootPath;
                    a_TargetRootDirectoriesList.Add(targetZipFolderInformation);

                }

                // - Configuration Directory
                rootPath = Path.Combine(agentRootPath, "Configuration");

                if (Directory.Exists(rootPath))
                {
                    ZipFolderInformation targetZipFolderInformation = new ZipFolderInformation();
                    string[] filters = { "*.*" };
                    targetZipFolderInformation.AdditionalRelativeFromRootPath = string.Empty;
                    targetZipFolderInformation.FiltersArr = filters;
                    targetZipFolderInformation.BaseRootPath = rootPath;
                    a_TargetRootDirectoriesList.Add(targetZipFolderInformation);

                }

                // - Patch Management folder :
                rootPath = Path.Combine(agentRootPath, "PatchManagementUtility");

                if (Directory.Exists(rootPath))
                {
                    ZipFolderInformation targetZipFolderInformation = new ZipFolderInformation();
                    // Only text and XML files are taken from this folder.
                    string[] filters = { "*.txt", "*.xml" };
                    targetZipFolderInformation.AdditionalRelativeFromRootPath = string.Empty;
                    targetZipFolderInformation.FiltersArr = filters;
                    targetZipFolderInformation.BaseRootPath = rootPath;
                    a_TargetRootDirectoriesList.Add(targetZipFolderInformation);
                }


                // - Team viewer folder :
                BuildTeamViewerLogs(a_TargetRootDirectoriesList);

                // - Automic Folder
                BuildAutomicLogs(a_TargetRootDirectoriesList);


                //-- LANDETRO Agent root folder
                error = ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "PatchManagementHandler",
                    "LandetroInstallationPath", ref LandetroAgentRoot);
                if (!error.Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to get property value {0}", "LandetroInstallationPath"));
                    // Reset clears the lookup failure so a missing property does not fail the
                    // whole collection.
                    error.Reset();
                }

                // With no installation path, both of the next folder checks are skipped and only
                // the earlier entries are zipped.
                if (string.IsNullOrEmpty(LandetroAgentRoot))
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: There is no values in the property {0}, logs will not be collected for Patch Management",
                        "LandetroInstallationPath"));
                }

                else
                {
                    // - Scan Directory :
                    rootPath = Path.Combine(LandetroAgentRoot, Constants.Sasystm99ScanDirectory);

                    // Like the other entries, this one is added only if the folder is present.
                    if (Directory.Exists(rootPath))
                    {
                        ZipFolderInformation targetZipFolderInformation = new ZipFolderInformation();
                        string[] filters = { "*.txt", "*.xml" };
                        targetZipFolderInformation.AdditionalRelativeFromRootPath = string.Empty;
                        targetZipFolderInformation.FiltersArr = filters;
                        targetZipFolderInformation.BaseRootPath = rootPath;
                        a_TargetRootDirectoriesList.Add(targetZipFolderInformation);
                    }

                    // - Debug Log Directory :
                    rootPath = Path.Combine(LandetroAgentRoot, Constants.LogsFolderName);

                    if (Directory.Exists(rootPath))
                    {
                        ZipFolderInformation targetZipFolderInformation = new ZipFolderInformation();
                        string[] filters = { "*.csv" };
                        // This entry takes only .csv files and carries "DebugLogs" as its relative
                        // path.
                        targetZipFolderInformation.AdditionalRelativeFromRootPath = "DebugLogs";
                        targetZipFolderInformation.FiltersArr = filters;
                        targetZipFolderInformation.BaseRootPath = rootPath;
                        a_TargetRootDirectoriesList.Add(targetZipFolderInformation);
                    }


                    // - Operational Log Directory :
                    rootPath = Path.Combine(LandetroAgentRoot, Constants.LogsFolderName);

                    if (Directory.Exists(rootPath))
                    {
                        ZipFolderInformation targetZipFolderInformation = new ZipFolderInformation();
                        string[] filters = { "*.csv" };
                        // Built from the same base folder and filter as the entry above, but with
                        // "OperationalLogs" as its relative path.
                        targetZipFolderInformation.AdditionalRelativeFromRootPath = "OperationalLogs";
                        targetZipFolderInformation.FiltersArr = filters;
                        targetZipFolderInformation.BaseRootPath = rootPath;
                        a_TargetRootDirectoriesList.Add(targetZipFolderInformation);
                    }
                }
            }

            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Adds the folder holding the TeamViewer service binary, filtered to *.log files. It does
        /// nothing when the service is not installed or its binary path cannot be read. Returns the
        /// Error's Success flag.
        /// </summary>
        protected bool BuildTeamViewerLogs(List<ZipFolderInformation> a_TargetRootDirectoriesLis)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error error = null;
            string teamviewerDefaultPath = null;
            ZipFolderInformation targetZipFolderInformation = null;
            string[] filters = { "*.log" };
            try
            {
                error = new Error.Error();

                if (!ExternalCallServiceControlInterface.ServiceIsInstalled("TeamViewer"))
                {
                    Log4cplus.INFO_LogMessage("The team viewer not install on the machine");
                    goto ErrorFinally;
                }

                // Get the service path :
                error = ExternalCallServiceControlInterface.GetServiceBinPath("TeamViewer", ref teamviewerDefaultPath);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get service bin path {0}", "TeamViewer"));
                    goto ErrorFinally;
                }

                // Quotes become spaces and are trimmed away before the file name is dropped.
                // Example: "\"C:\Apps\Svc\svc.exe\"" becomes C:\Apps\Svc\svc.exe, and
                // GetDirectoryName then gives C:\Apps\Svc.
                teamviewerDefaultPath = teamviewerDefaultPath.Replace('"', ' ').Trim();
                teamviewerDefaultPath = Path.GetDirectoryName(teamviewerDefaultPath);

                targetZipFolderInformation = new ZipFolderInformation();
                targetZipFolderInformation.AdditionalRelativeFromRootPath = string.Empty;
                targetZipFolderInformation.FiltersArr = filters;
                targetZipFolderInformation.BaseRootPath = teamviewerDefaultPath;
                a_TargetRootDirectoriesLis.Add(targetZipFolderInformation);

                ErrorFinally:
                ;
            }

            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error.Success;
        }

        /// <summary>
        /// Uses the existence of AbstractAtomicAgent.GetLogRootPath() as the test for whether
        /// Automic is installed. If it exists, every file under it is added.
        /// </summary>
        protected void BuildAutomicLogs(List<ZipFolderInformation> a_TargetRootDirectoriesLis)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error error = null;
            ZipFolderInformation targetZipFolderInformation = null;
            string[] filters = { "*.*" };
            try
            {
                error = new Error.Error();

                if (!Directory.Exists(AbstractAtomicAgent.GetLogRootPath()))
                {
                    Log4cplus.INFO_LogMessage("The automic is not installed");
                    goto ErrorFinally;
                }

                targetZipFolderInformation = new ZipFolderInformation();
                targetZipFolderInformation.BaseRootPath = AbstractAtomicAgent.GetLogRootPath();
                targetZipFolderInformation.AdditionalRelativeFromRootPath = string.Empty;
                targetZipFolderInformation.FiltersArr = filters;

                a_TargetRootDirectoriesLis.Add(targetZipFolderInformation);

                ErrorFinally:
                ;
            }

            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Launches Healthcheck.exe beside the assembly, hidden, writing to
        /// Logs\HealthcheckReport.txt. It blocks this scheduler thread until the process exits or
        /// the scheduler's stop event fires. Failures are logged and not returned.
        /// </summary>
        protected void RunHealthcheck()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            ProcessStartInfo psi = null;
            Process proc = null;
            string healthcheckFile = null;
            Error.Error error = null;
            string cmdLineOutputFilename = null;
            int resIndex = 0;

            try
            {
                error = new Error.Error();

                healthcheckFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), HEALTHCHECK_EXE_NAME);

                if (!File.Exists(healthcheckFile))
                {
                    Log4cplus.WARN_LogMessage(string.Format("The Health check file is not found in the path {0}", healthcheckFile));
                    goto ErrorFinally;
                }

                // Delete the previous health check report
                cmdLineOutputFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Logs\\HealthcheckReport.txt");
                if (File.Exists(cmdLineOutputFilename))
                {
                    File.Delete(cmdLineOutputFilename);
                }

                psi = new ProcessStartInfo(healthcheckFile);
                // Each argument is quoted on its own, so a report path containing spaces reaches
                // the tool as a single argument.
                psi.Arguments =
                    string.Format("\"--QuietMode=YES\" \"--OutputFileName={0}\" \"--TraceMaximumHops=5\"", cmdLineOutputFilename);
                psi.CreateNoWindow = true;
                psi.LoadUserProfile = false;
                // CreateNoWindow only takes effect when UseShellExecute is false.
                psi.UseShellExecute = false;

                Log4cplus.Persistent_LogMessage(string.Format("Starting {0} {1}", healthcheckFile, psi.Arguments));

                using (proc = Process.Start(psi))
                {
                    Log4cplus.INFO_LogMessage(string.Format("The {0} Started with PID {1}", HEALTHCHECK_EXE_NAME, proc.Id));

                    // Created before the Exited subscription, so the callback always has an event
                    // to set.
                    m_HealthcheckExitEvent = new AutoResetEvent(false);

                    proc.Exited += new EventHandler(HealthcheckExitCallback);
                    proc.EnableRaisingEvents = true;

                    // WaitAny has no timeout here. It returns 0 when the stop event fires and 1
                    // when the process exit is signalled, matching the array order.
                    resIndex = WaitHandle.WaitAny(new WaitHandle[] { m_SchedulerTasks.StopEvent, m_HealthcheckExitEvent });

                    // Encounter Stop Event
                    if (resIndex == 0)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Stop Event occurred, try to kill {0}", HEALTHCHECK_EXE_NAME));

                        // Try to kill the process if still active
                        proc.Kill();

                        // Indicate that the task was canceled
                        error.SetError(0, "Stop event occurred");
                    }

                    else if (resIndex == 1)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("The {0} has been successful completed", HEALTHCHECK_EXE_NAME));
                    }
                }

                ErrorFinally:
                ;
            }

            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Raised by Process when the health-check process exits. Setting the event releases the
        /// WaitAny in RunHealthcheck.
        /// </summary>
        protected void HealthcheckExitCallback(object sender, EventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_HealthcheckExitEvent.Set();
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
