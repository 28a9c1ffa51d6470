/*
 * Runs remote-support requests in the target user's interactive session. Each queued command
 * reaches InvokAttendedSession through the SchedulerTasks callback registered in Init.
 * InvokAttendedSession finds the user's active session and refuses a locked one. It then either
 * launches the quick support executable directly or first asks the user to accept or deny. The
 * direct path downloads and caches a versioned zip, extracts it with a decrypted password, copies
 * the executable to the machine-wide application data folder and asks SessionsManager to run it in
 * that session. The confirmation path keeps the command in m_TeamViewerAttendedSessionDictionary,
 * keyed by notification id, while the download runs, and OnWinformSuccess launches once the
 * download's completion event is set. Failures, and the outcome reported by the launch callbacks,
 * go to the handler given to Init through SendTaskResultBackToServer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer;
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.AgentObjectsManager.FenbeRexHandler;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.AgentObjectsManager.UserInterfaceManager;
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices;
using EmbeddedServicesDTO = FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.ZendaNex.TransactionFileHelper;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Handlers.TeamViewer
{
    /// <summary>
    /// Implements IDisposable, but Dispose releases nothing; the scheduler is halted only through
    /// Stop.
    /// </summary>
    internal class TeamViewerAttendedSessionManager:IDisposable
    {
        /// <summary>
        /// Queue and worker that pass each enqueued command to InvokAttendedSession.
        /// OnWinformSuccess also waits on its StopEvent, so a pending launch is dropped when the
        /// scheduler stops.
        /// </summary>
        protected Helpers.SchedulerTasks<TeamViewerStartAttendedSessionDTO> m_SchedulerTasks;
        /// <summary>
        /// Shows notifications inside a given user session. It is assigned only when the scheduler
        /// initialised successfully, so it stays null after a failed Init.
        /// </summary>
        protected UserInterfaceManager.SessionsManager m_SessionsManager;
        /// <summary>
        /// Receives the result DTOs. When it is null, SendTaskResultBackToServer builds the result
        /// but sends nothing.
        /// </summary>
        protected IHandler m_SendResultCallBack;
        /// <summary>
        /// Pending confirmations, keyed by the NotificationID of the accept/deny notification.
        /// ShowConfirmationForm adds entries and OnWinformSuccess or OnWinformFailure removes them.
        /// Every access locks on the dictionary itself, because the scheduler callback and the
        /// notification callbacks both touch it.
        /// </summary>
        protected Dictionary<int, DownloadTeamViewerQSUnsynchronizedInformation> m_TeamViewerAttendedSessionDictionary;

        /// <summary>
        /// Leaves every field null. The dictionary, callback, scheduler and sessions manager are
        /// set only in Init, so no other method is usable before Init.
        /// </summary>
        public TeamViewerAttendedSessionManager() 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_SchedulerTasks = null;
            m_SessionsManager = null;
            this.m_SendResultCallBack = null;

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Creates the pending-confirmation dictionary, stores the result handler and builds the
        /// scheduler with InvokAttendedSession as its work callback. The sessions manager is
        /// fetched only if scheduler init succeeds. Any exception is captured in the returned Error
        /// rather than thrown, so the caller must check Success.
        /// </summary>
        public Error Init(IHandler a_SendResultCallBack)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();

            try
            {
                this.m_TeamViewerAttendedSessionDictionary = new Dictionary<int, DownloadTeamViewerQSUnsynchronizedInformation>();
                this.m_SendResultCallBack = a_SendResultCallBack;
                m_SchedulerTasks = new Helpers.SchedulerTasks<TeamViewerStartAttendedSessionDTO>();

                // From here on, the scheduler calls InvokAttendedSession for each dequeued command
                // and passes in its stop event.
                t_Error = this.m_SchedulerTasks.Init(this.InvokAttendedSession);

                if (t_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init Scheduler Tasks object");
                }
                else 
                {
                    this.m_SessionsManager = CSingleton<SessionsManager>.CreateInstance();
                }


            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return t_Error;
        }
        
        /// <summary>
        /// Does nothing when Init never created the scheduler.
        /// </summary>
        public void Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            if (m_SchedulerTasks != null)
            {
                 m_SchedulerTasks.Start();
            }
            
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Like Start, a no-op before Init. A wait already blocked in OnWinformSuccess is released
        /// through the scheduler's StopEvent.
        /// </summary>
        public void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            if (m_SchedulerTasks != null)
            {
                m_SchedulerTasks.Stop();
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Hands the command to the scheduler and returns at once; processing happens later in
        /// InvokAttendedSession. Errors here, including the null scheduler before Init, are only
        /// logged, and no result is sent to the server for a command that was never queued.
        /// </summary>
        public void EnqueueCommand(TeamViewerStartAttendedSessionDTO a_Command)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();

            try
            {
                m_SchedulerTasks.Enqueue(a_Command);
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Scheduler callback for one command. It resolves the user's session id, rejects a locked
        /// session, and then takes either the confirmation path or the direct download-and-run
        /// path. The Error returned goes back to the scheduler. Failures are also reported to the
        /// server in the finally block. A success result is reported later, by the notification
        /// callbacks, once the user session answers.
        /// </summary>
        protected Error InvokAttendedSession(TeamViewerStartAttendedSessionDTO a_Command, AutoResetEvent a_StopEvent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            // Stays -1 unless GetSessionID succeeds. Every branch that uses it runs only after
            // that success.
            int t_SessionID = -1;
            bool t_IsLockedSession = false;

            try
            {
                Log4cplus.Persistent_LogMessage(string.Format("Start Team Viewer attended session with the follow parameters:\n\tTarget user name: {0}\n\tAdmin: {1}\n\tTeam Viewer session: {2}\n\tFenbeRex request id: {3}"
                                                        , a_Command.UserName, a_Command.AdminUserName, a_Command.TeamViewerSession, a_Command.RequestId));

                // UserName may carry a domain part; GetSessionID splits it before the query.
                t_Error = GetSessionID(a_Command.UserName, ref t_SessionID);

                if (t_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to get user session id");
                }

                else 
                {
                    // The check can succeed while still setting t_IsLockedSession. A locked
                    // session is then turned into an error, so no dialog or launch is attempted on
                    // a locked screen.
                    t_Error = ReportSessionHelper.CheckIfUserIsActiveAndNotLocked(t_SessionID, a_Command.UserName, ref t_IsLockedSession);

                    if (t_Error.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to check if user is active and not locked");
                    }

                    else if (t_IsLockedSession) 
                    {
                        t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, "The user's machine is currently locked");
                        Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                    }

                    else if (a_Command.DisplayConfirmationFrom)
                    {
                        // Confirmation path. ShowConfirmationForm also downloads and unzips before
                        // it returns, but the launch itself happens later in OnWinformSuccess,
                        // after the user accepts.
                        t_Error = ShowConfirmationForm(a_Command, t_SessionID, a_StopEvent);

                        if (t_Error.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to Show Confirmation Form to user: {0}", a_Command.UserName));
                        }
                    }
                    else 
                    {
                        // No confirmation requested: download, extract and launch right away in
                        // this call.
                        t_Error = DownloadAndRunTeamViewerQS(a_Command, t_SessionID, a_StopEvent);

                        if (t_Error.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to download and run teamviewer quick support");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            finally 
            {
                // Only failures are reported here. Success from this method means the notification
                // was handed to the user session, and the final ready or not-ready result is sent
                // by OnSuccess, OnFailure or the confirmation callbacks.
                if (t_Error.Success == false) 
                {
                    this.SendTaskResultBackToServer(a_Command.RequestId, t_Error);
                }
            }

           

            Log4cplus.DEBUG_LogMessage("Leave");

            return t_Error;
        }

        /// <summary>
        /// Chains download, extraction and launch. Each step runs only if the previous one
        /// succeeded, and the Error of the first failing step is returned.
        /// </summary>
        protected Error DownloadAndRunTeamViewerQS(TeamViewerStartAttendedSessionDTO a_Command, int a_SessionID,AutoResetEvent a_StopEvent) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();

            string t_TeamViewerQSZipPath = null;
            string t_TeamViewerQSPath = null;

            try
            {
                t_Error = DownloadTeamViewerQS(a_StopEvent,a_Command, ref t_TeamViewerQSZipPath);

                if (t_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to download team viewer quick support file");
                }

                else 
                {
                    t_Error = UnZipTeamViewerQS(a_Command, t_TeamViewerQSZipPath, ref t_TeamViewerQSPath);

                    if (t_Error.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to unzip team viewer quick support file");
                    }

                    else
                    {
                        t_Error = RunTeamViewerQS(a_Command, t_TeamViewerQSPath, a_SessionID);

                        if (t_Error.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to run team viewer quick support file");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            finally 
            {
                // Removes the extracted executable next to the cached zip whatever the outcome.
                // RunTeamViewerQS has already copied it to its own destination, so the launched
                // copy is unaffected. The cached zip itself is kept for later requests.
                if (!String.IsNullOrEmpty(t_TeamViewerQSPath) && File.Exists(t_TeamViewerQSPath))
                {
                    File.Delete(t_TeamViewerQSPath);
                }

            }
            
            Log4cplus.DEBUG_LogMessage("Leave");

            return t_Error;

        }

        /// <summary>
        /// Ensures the versioned, password-protected zip is cached beside the agent assembly and
        /// returns its path through a_TeamViewerQSZipPath. If that zip already exists, nothing is
        /// downloaded. Otherwise an intermediate install.zip is fetched into the same version
        /// folder and extracted there. On success, folders of other versions are removed. The
        /// intermediate archive is deleted in every case.
        /// </summary>
        protected Error DownloadTeamViewerQS(AutoResetEvent a_StopEvent ,TeamViewerStartAttendedSessionDTO a_Command, ref string a_TeamViewerQSZipPath) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            TransactionFileCommand t_UploadDownloadInformation = new TransactionFileCommand();
            AgentConfig t_AgentConfig = null;
            EmbeddedServicesDTO.EmbeddedServiceData t_EmbeddedServicesInformation = null;
            string t_InstallationPath = null;
            string t_DownloadSubPath = null;
            string t_UnZipFileName = null;

            try
            {
                
                // Only Name and EmbeddedServiceVersion of this descriptor feed the paths and the
                // download request below.
                t_EmbeddedServicesInformation = new EmbeddedServicesDTO.EmbeddedServiceData();
                t_EmbeddedServicesInformation.Action = EmbeddedServicesDTO.eEmbeddedServiceAction.Deploy;
                t_EmbeddedServicesInformation.EmbeddedServiceVersion = a_Command.TeamViewerVersion;
                t_EmbeddedServicesInformation.HasX64Installation = false;
                t_EmbeddedServicesInformation.Name = "TeamViewerQuickSupport";

                t_InstallationPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // Both paths sit in the same version folder. Example: with the assembly in
                // C:\Agent and TeamViewerVersion "15.2", the cached zip is
                // C:\Agent\EmbeddedServices\TeamViewerQuickSupport\15.2\ plus its fixed file name,
                // and install.zip lands in that same folder.
                t_DownloadSubPath = string.Format("{0}\\{1}\\{2}\\{3}", "EmbeddedServices", t_EmbeddedServicesInformation.Name, t_EmbeddedServicesInformation.EmbeddedServiceVersion, "FenbeRexTVQS.zip");
                t_UnZipFileName = string.Format("{0}\\{1}\\{2}\\{3}", "EmbeddedServices", t_EmbeddedServicesInformation.Name, t_EmbeddedServicesInformation.EmbeddedServiceVersion, "install.zip");
                // The output path is assigned before any file I/O, so the caller receives it even
                // when the method later fails.
                a_TeamViewerQSZipPath = Path.Combine(t_InstallationPath, t_DownloadSubPath);
                t_UnZipFileName = Path.Combine(t_InstallationPath, t_UnZipFileName);


                // On a cache hit t_Error stays successful, so the finally block still prunes the
                // other version folders.
                if (File.Exists(a_TeamViewerQSZipPath))
                {
                    Log4cplus.INFO_LogMessage(string.Format("The file {0} as exists not need to download it", a_TeamViewerQSZipPath));
                }
                else 
                {
                    // CreateDirectory also creates any missing parent folders, such as
                    // EmbeddedServices on the first run.
                    if (!Directory.Exists(Path.GetDirectoryName(a_TeamViewerQSZipPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(a_TeamViewerQSZipPath));
                    }


                    // Retry count, timeout, account and network parameters for the download all
                    // come from the agent's HTTP configuration singleton.
                    t_AgentConfig = CSingleton<AgentConfig>.CreateInstance();
                    
                    t_UploadDownloadInformation.ActionType = TransactionFileCommand.eActionType.eDownloadEmbeddedServices;
                    t_UploadDownloadInformation.DownloadFileRetries = t_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileRetries;
                    t_UploadDownloadInformation.DownloadFileTimeOut = t_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileTimeOut;
                    t_UploadDownloadInformation.FileName = string.Empty;
                    t_UploadDownloadInformation.m_AccountId = t_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                    t_UploadDownloadInformation.m_EmbeddedServiceData = new EmbeddedServiceInformation();
                    t_UploadDownloadInformation.m_EmbeddedServiceData.Name = t_EmbeddedServicesInformation.Name;
                    t_UploadDownloadInformation.m_EmbeddedServiceData.EmbeddedServiceVersion = t_EmbeddedServicesInformation.EmbeddedServiceVersion;
                    t_UploadDownloadInformation.ProgressChangedEvent = null;
                    t_UploadDownloadInformation.FenbeRexRdsNetworkParameters = t_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;
                    t_UploadDownloadInformation.FenbeRexServerNetworkParameters = t_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters;
                    // The transfer writes to install.zip, not to the cached zip path, which only
                    // appears after the extraction below.
                    t_UploadDownloadInformation.TargetPath = t_UnZipFileName;
                    t_UploadDownloadInformation.UploadUrlParameters = null;
                    t_UploadDownloadInformation.UseFlippingMechanism = true;
                    t_UploadDownloadInformation.EmbeddedServicePlatformType = TransactionFileCommand.eEmbeddedServicePlatformType.EMBEDDED_SERVICE_PLATFORM_TYPE_UNKNOWN;

                    // Blocks until the transfer completes or fails and passes the scheduler's stop
                    // event along with the request.
                    t_Error = CSingleton<TransactionFileFactory>.CreateInstance().CreateInstance().TransactionFileManager(a_StopEvent, t_UploadDownloadInformation);

                    if (t_Error.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to downoad {0}", t_EmbeddedServicesInformation.Name));
                    }

                    else 
                    {
                        // Extracts install.zip without a password. UnZipTeamViewerQS later opens
                        // a_TeamViewerQSZipPath, so this extraction must leave that file in the
                        // version folder.
                        t_Error = AgentObjectsManager.FenbeRexHandlers.ZipHelper.UnzipFile(t_UnZipFileName);

                        if (t_Error.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to unzip teamviewer quick support");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            finally
            {
                // Pruning runs only on success, whether from a cache hit or a fresh download.
                // After a failure the existing versions are left in place.
                if (t_Error.Success) 
                {
                    RemoveOldTeamViewerQSVersions(a_Command, a_TeamViewerQSZipPath);
                }

                // The intermediate archive is removed on every path, so only the cached zip stays
                // in the version folder.
                if (File.Exists(t_UnZipFileName)) 
                {
                    File.Delete(t_UnZipFileName);
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return t_Error;
        }

        /// <summary>
        /// The command carries the zip password encrypted. It is decrypted as UTF-8 text and used
        /// to extract the cached zip into its own folder, where the executable must then be found.
        /// The executable's path is returned through a_TeamViewerQSFilePath.
        /// </summary>
        protected Error UnZipTeamViewerQS(TeamViewerStartAttendedSessionDTO a_Command,string a_TeamViewerQSZipPath,ref string a_TeamViewerQSFilePath) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            string t_ZipPassword = null;

            try
            {
                t_Error = new EncryptionUtilities().DecryptString(a_Command.ZipPassword, ref t_ZipPassword, Encoding.UTF8);

                if (t_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to decrypt teamviewer quick support zip password");
                }
                else 
                {
                    t_Error = AgentObjectsManager.FenbeRexHandlers.ZipHelper.UnzipFile(a_TeamViewerQSZipPath, t_ZipPassword);


                    if (t_Error.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to unzip teamviewer quick support");
                    }
                    else 
                    {
                        // The output is assigned before the existence check, so a caller can get a
                        // path together with a failed Error. Callers check File.Exists before
                        // deleting it.
                        a_TeamViewerQSFilePath = Path.Combine(Path.GetDirectoryName(a_TeamViewerQSZipPath), "TeamViewerQS.exe");

                        if (!File.Exists(a_TeamViewerQSFilePath)) 
                        {
                            t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("The teamviewer quick support file was not found after the unzip in the path {0}",a_TeamViewerQSFilePath));
                            Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                        }
                    }

                }


             }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return t_Error;
        }

        /// <summary>
        /// Finds the session id of a_UserName by running the device action with the user and domain
        /// split apart. Only the first returned session is considered, and it must report status
        /// Active ignoring case. On any failure a_SessionID keeps the caller's value and the reason
        /// is in the returned Error.
        /// </summary>
        protected Error GetSessionID(string a_UserName, ref int a_SessionID) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error t_Error = new Error();
            bodyTypeSessionsSession[] t_Sessions = null;
            string t_UserName = null;
            string t_DomainName = null;
            object t_ReportSessionInternal = null;

            try
            {
                SystemTools.SplitUserNameAndDomain(a_UserName, ref t_UserName, ref t_DomainName);

                // The same object travels by ref: it goes in as the user-and-domain query and
                // comes back replaced by the result, so its type is checked before the cast below.
                t_ReportSessionInternal = new DeviceManagerReportSessionInternal() { m_DomainName = t_DomainName, m_UserName = t_UserName };
                
                t_Error = AgentActionsHelper.InvokeActionOnDevice("ReportSessions", eSAHWEventID.SAHW_QUERY_SESSION_ID, ref t_ReportSessionInternal);

                if (t_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get user {0} session id", a_UserName));
                }
                else if (t_ReportSessionInternal == null || !(t_ReportSessionInternal is bodyTypeSessionsSession[]))
                {
                    t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("The User {0} is currently not login on the machine.", a_UserName));
                    Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                }
                else 
                {
                    t_Sessions = (bodyTypeSessionsSession[])t_ReportSessionInternal;

                    // An empty array means the user has no session on the machine, which gets the
                    // same message as a null result.
                    if (t_Sessions.Length == 0)
                    {
                        t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("The User {0} is currently not login on the machine.", a_UserName));
                        Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                    }

                    else if (t_Sessions[0].sessionstatus.ToLower() != "Active".ToLower())
                    {
                        // Reached when the first session's status differs from Active ignoring
                        // case. For example, "active" passes while a reported "Disconnected"
                        // fails, and the actual status goes into the message.
                        t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("The User {0} is login but not available, {1}", a_UserName, t_Sessions[0].sessionstatus));
                        Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                    }

                    else
                    {
                        // A session id that cannot be converted to int throws here and ends up in
                        // the returned Error through the catch block.
                        a_SessionID = Convert.ToInt32(t_Sessions[0].sessionid);
                    }
                }
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return t_Error;
        }

        /// <summary>
        /// Launches the extracted executable in the user session. It first tries to end an earlier
        /// instance, then copies the file under the machine-wide application data folder with a
        /// per-request name. It then sends an attended-session notification that carries the admin
        /// credentials and the copied path. Success means only that SessionsManager accepted the
        /// notification. OnSuccess or OnFailure report the real outcome and delete the copy.
        /// </summary>
        protected Error RunTeamViewerQS(TeamViewerStartAttendedSessionDTO a_Command, string a_TeamViewerQSPath, int a_SessionID) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            string t_Destination = null;
            string t_NewFileName;
            NotificationImp t_NotificationImp = null;

            try
            {
                t_Error = KillPreviousTeamViewerQSProcess(a_Command, a_SessionID);

                if (t_Error.Success == false) 
                {
                    Log4cplus.WARN_LogMessage("Failed to kill previous teamviewer qs process");
                    // A failure to end old processes is downgraded to a warning; Reset clears it
                    // so the launch still proceeds.
                    t_Error.Reset();
                }

                // The name embeds the command's TeamViewerSession value. For example, "123456789"
                // gives TeamViewerQS_en-id123456789.exe.
                t_NewFileName = string.Format("TeamViewerQS_en-id{0}.exe",a_Command.TeamViewerSession);
                t_Destination = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "FenbeRex");

                if (!Directory.Exists(t_Destination)) 
                {
                    Directory.CreateDirectory(t_Destination);
                }
                
                t_Destination = Path.Combine(t_Destination,t_NewFileName);
                // Overwrite is enabled so that a leftover copy with the same name from an earlier
                // request is replaced instead of making Copy throw.
                File.Copy(a_TeamViewerQSPath, t_Destination,true);

                t_NotificationImp = new NotificationImp();
                t_NotificationImp.AttendedSessionData = new TeamViewerAttendedSessionData();
                t_NotificationImp.AttendedSessionData.AdminPassword = a_Command.AdminPassword;
                t_NotificationImp.AttendedSessionData.AdminUserName = a_Command.AdminUserName;
                // This is the copied file, not the extracted one, so the caller's cleanup of the
                // extracted file cannot remove what the user session runs.
                t_NotificationImp.AttendedSessionData.TeamViewerQSPath = t_Destination;
                t_NotificationImp.AttendedSessionData.RequestId = a_Command.RequestId;
                t_NotificationImp.EnableToastNotifications = false;
                t_NotificationImp.NotificationType = eNotificationTypes.eTeamViewerAttendedSession;
                // The handlers are attached to this notification object only, so each launch
                // reports with its own RequestId through AttendedSessionData.
                t_NotificationImp.SuccessCallback += OnSuccess;
                t_NotificationImp.FailureCallBack += OnFailure;

                t_Error = m_SessionsManager.ShowNotification(a_SessionID, t_NotificationImp);

                if (t_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to run team viewer quick support on user session {0}", a_SessionID));
                }

                
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return t_Error;
        }

        /// <summary>
        /// Launch overload used after a confirmed request. If the background download failed, its
        /// stored Error is returned unchanged so the original reason reaches the server. Otherwise
        /// it delegates to the other overload with the stored command and extracted path.
        /// </summary>
        protected Error RunTeamViewerQS(DownloadTeamViewerQSUnsynchronizedInformation a_DownloadTeamViewerQSUnsynchronizedInformation, int a_SessionID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();

            try
            {
                if (!a_DownloadTeamViewerQSUnsynchronizedInformation.DownloadTeamViewerQSUnsynchronizedError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to The Download TeamViewerQS");
                    t_Error = a_DownloadTeamViewerQSUnsynchronizedInformation.DownloadTeamViewerQSUnsynchronizedError;
                }

                else 
                {
                    t_Error = RunTeamViewerQS(a_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerAttendedSessionData, a_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerQSPath, a_SessionID);

                    if (t_Error.Success == false) 
                    {
                        Log4cplus.ERROR_LogMessage("Failed to run team viewerqs");
                    }
                }
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");

            return t_Error;
        }

        /// <summary>
        /// Goes two levels up from the zip (zip, then version folder, then name folder) and
        /// recursively deletes every subfolder whose name differs from the command's version,
        /// ignoring case. Example: with folders 15.1 and 15.2 and version "15.2", only 15.1 is
        /// removed. Nothing is deleted when there is a single subfolder. An exception ends the loop
        /// and is only logged.
        /// </summary>
        protected void RemoveOldTeamViewerQSVersions(TeamViewerStartAttendedSessionDTO a_Command, string a_TeamViewerQSZipPath) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            string[] t_SubFolders = null;

            try
            {
                t_SubFolders = Directory.GetDirectories(Path.GetDirectoryName(Path.GetDirectoryName(a_TeamViewerQSZipPath)));

                if (t_SubFolders.Length > 1) 
                { 
                    foreach (string t_Folder in t_SubFolders)
                    {
                        if (Path.GetFileName(t_Folder).ToLower() != a_Command.TeamViewerVersion.ToLower()) 
                        { 
                            Directory.Delete(t_Folder,true);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Builds the result DTO with the request id, the asset id from the machine-id singleton
        /// and the account. TeamViewerReady mirrors a_Error.Success, and a description is attached
        /// only on failure. The admin-privileges flag is set when the error code is the dedicated
        /// invalid-privileges code, which OnSuccess produces. Exceptions are logged and swallowed,
        /// so callers never see a send failure.
        /// </summary>
        protected void SendTaskResultBackToServer(string a_RequestID,Error a_Error) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            TeamViewerStartAttendedSessionResultDTO t_TeamViewerStartAttendedSessionResult = null;
            AgentConfig t_AgentConfig = null;
            MachineID.IMachineID t_IMachineID = null;
            object t_Data = null;

            try
            {
                t_AgentConfig = CSingleton<AgentConfig>.CreateInstance();
                t_IMachineID = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();

                t_TeamViewerStartAttendedSessionResult = new TeamViewerStartAttendedSessionResultDTO();
                t_TeamViewerStartAttendedSessionResult.RequestId = a_RequestID;
                t_TeamViewerStartAttendedSessionResult.AssetId = t_IMachineID.MachineID;
                t_TeamViewerStartAttendedSessionResult.AccountId = t_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                
                if (a_Error.Success)
                {
                    t_TeamViewerStartAttendedSessionResult.TeamViewerReady = true;
                }
                else 
                {
                    t_TeamViewerStartAttendedSessionResult.TeamViewerReady = false;
                    t_TeamViewerStartAttendedSessionResult.ErrorDescription = a_Error.FenbeRexErrorDescription;
                }

                if (a_Error.FenbeRexError == eSAEnumerationsError.SAHW_ERR_TEAM_VIEWER_ATTENDED_INVALID_ADMIN_PRIVILEGES)
                {
                    t_TeamViewerStartAttendedSessionResult.AdminPrivilegesInvalid = true;
                }

                // Notify takes the payload as a ref object, so the DTO is assigned to an object
                // variable first.
                t_Data = t_TeamViewerStartAttendedSessionResult;

                if (this.m_SendResultCallBack != null)
                {
                    this.m_SendResultCallBack.Notify(eSAHWEventID.SAHW_TEAM_VIEWER_ATTENDED_SESSION_RESULT, ref t_Data);
                }
                

            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            finally 
            {
                // The completion line goes to the persistent log whether or not the result was
                // actually delivered.
                Log4cplus.Persistent_LogMessage(string.Format("Finished to running Team Viewer attended session FenbeRex request id: {0}", a_RequestID));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Shows an accept/deny notification with the command's captions and message in the user
        /// session, and remembers the command under the notification's id. If the notification was
        /// shown, the download and extraction run in this same call while the user decides. The
        /// result is handed over through the shared info object, so this method's Error reflects
        /// only whether the dialog could be shown.
        /// </summary>
        protected Error ShowConfirmationForm(TeamViewerStartAttendedSessionDTO a_Command, int a_SessionID,AutoResetEvent a_StopEvent) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            NotificationImp t_NotificationImp = null;
            AgentConfig t_AgentConfig = null;
            DownloadTeamViewerQSUnsynchronizedInformation t_DownloadTeamViewerQSUnsynchronizedInformation = null;

            try
            {
                t_AgentConfig = CSingleton<AgentConfig>.CreateInstance();
                t_NotificationImp = new NotificationImp();

                t_NotificationImp.RemoteControlNotification = new RemoteControlNotificationData();
                t_NotificationImp.RemoteControlNotification.AcceptString = a_Command.AcceptCaption;
                t_NotificationImp.RemoteControlNotification.DenyString = a_Command.DenyCaption;
                t_NotificationImp.RemoteControlNotification.MessageBody = a_Command.ConfirmationFromMessage;
                t_NotificationImp.RemoteControlNotification.MessageHeader = "Team viewer attended session confirmation";
                t_NotificationImp.RemoteControlNotification.ShowMoreButtonValue = "More";

                t_NotificationImp.NotificationType = eNotificationTypes.eRemoteControlNotification;
                // Whether the dialog also raises a toast follows the agent configuration, unlike
                // the launch notification, which always disables it.
                t_NotificationImp.EnableToastNotifications = ConfigurationHelper.IsEnableActionCenterNotification(t_AgentConfig);
                t_NotificationImp.SuccessCallback += OnWinformSuccess;
                t_NotificationImp.FailureCallBack += OnWinformFailure;

                // The entry is added before ShowNotification so that a callback for this id can
                // already find it. Dictionary.Add throws on a duplicate NotificationID, and that
                // exception becomes this method's error.
                lock (m_TeamViewerAttendedSessionDictionary)
                {
                    t_DownloadTeamViewerQSUnsynchronizedInformation = new DownloadTeamViewerQSUnsynchronizedInformation(a_Command);
                    m_TeamViewerAttendedSessionDictionary.Add(t_NotificationImp.NotificationID, t_DownloadTeamViewerQSUnsynchronizedInformation);
                }

                t_Error = m_SessionsManager.ShowNotification(a_SessionID, t_NotificationImp);

                if (t_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to run team viewer quick support on user session {0}", a_SessionID));
                }
                else 
                {
                    // Does not return an Error. Its outcome is stored in the info object, and its
                    // CompletedEvent is what OnWinformSuccess waits for.
                    DownloadTeamViewerQSUnsynchronized(t_DownloadTeamViewerQSUnsynchronizedInformation, a_StopEvent);
                }

            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            
            Log4cplus.DEBUG_LogMessage("Leave");

            return t_Error;
        }

        /// <summary>
        /// Downloads and extracts exactly as the direct path does, but does not launch. The finally
        /// block always records the extracted path and the Error and sets CompletedEvent, so a
        /// waiting OnWinformSuccess is released even after an exception. TeamViewerQSPath stays
        /// null when the download or decryption failed before a path was produced.
        /// </summary>
        protected void DownloadTeamViewerQSUnsynchronized(DownloadTeamViewerQSUnsynchronizedInformation a_DownloadTeamViewerQSUnsynchronizedInformation, AutoResetEvent a_StopEvent) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            string t_TeamViewerQSZipPath = null;
            string t_TeamViewerQSFilePath = null;

            try
            {
                t_Error = DownloadTeamViewerQS(a_StopEvent, a_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerAttendedSessionData, ref t_TeamViewerQSZipPath);

                if (t_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to download team viewer quick support file");
                }
                else
                {
                    t_Error = UnZipTeamViewerQS(a_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerAttendedSessionData, t_TeamViewerQSZipPath, ref t_TeamViewerQSFilePath);

                    if (t_Error.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to unzip team viewer quick support file");
                    }
                }
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            finally 
            {
                a_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerQSPath = t_TeamViewerQSFilePath;
                a_DownloadTeamViewerQSUnsynchronizedInformation.DownloadTeamViewerQSUnsynchronizedError = t_Error;
                a_DownloadTeamViewerQSUnsynchronizedInformation.CompletedEvent.Set();
                
            }


            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Ends earlier quick support instances in the target session before a new launch.
        /// Processes with the looked-up name in other sessions only have their Process handle
        /// closed, which does not terminate them. In the target session, a process is killed only
        /// if its folder contains both the profiles path joined with the user name and the text
        /// "temp", ignoring case. Any exception ends the loop and is returned.
        /// </summary>
        protected Error KillPreviousTeamViewerQSProcess(TeamViewerStartAttendedSessionDTO a_Command,int a_SessionID) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = null;
            Process[] t_ProcessArray = null; 
            string t_ProfilesDirectory = null;
            string t_UserName = null;
            string t_DomainName = null;
            string t_ProcessPath = null;
            string t_ProcessSessionPath = null;

            try
            {
                t_Error = new Error();
               
                // An empty array means no earlier instance, and the result stays successful.
                t_ProcessArray = Process.GetProcessesByName("TeamViewer");

                if (t_ProcessArray == null || t_ProcessArray.Length == 0)
                {
                    Log4cplus.INFO_LogMessage("No old team viewer process found");
                }
                else 
                {
                    // Fetched once for all processes. On failure it returns an empty string, and
                    // the profile test below then reduces to matching the bare user name.
                    t_ProfilesDirectory = GetProfilesDirectory();
                    Log4cplus.Persistent_LogMessage(string.Format("Found old team viewer process {0}, try to kill them", t_ProcessArray.Length));

                    foreach (Process t_Process in t_ProcessArray)
                    {
                        if (t_Process.SessionId != a_SessionID)
                        {
                            t_Process.Close();
                        }

                        else 
                        {
                            // The domain is dropped, because profile folders are matched by user
                            // name alone.
                            SystemTools.SplitUserNameAndDomain(a_Command.UserName, ref t_UserName, ref t_DomainName);
                            // Reading MainModule can throw, for example when access to the process
                            // is denied. That exception leaves the loop and becomes the returned
                            // error.
                            t_ProcessPath = Path.GetDirectoryName(t_Process.MainModule.FileName);
                            t_ProcessSessionPath = Path.Combine(t_ProfilesDirectory, t_UserName);

                            if (t_ProcessPath.ToLower().IndexOf(t_ProcessSessionPath.ToLower()) == -1)
                            {
                                t_Process.Close();
                            }

                            else if (t_ProcessPath.ToLower().IndexOf("temp") == -1)
                            {
                                t_Process.Close();
                            }

                            else
                            {
                                Log4cplus.INFO_LogMessage(string.Format("Kill prosess {0} PID: {1}", t_Process.MainModule.FileName, t_Process.Id));
                                // Kill is followed by Close, so every Process object obtained from
                                // GetProcessesByName is released on each branch.
                                t_Process.Kill();
                                t_Process.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            

            Log4cplus.DEBUG_LogMessage("Leave");

            return t_Error;
        }

        /// <summary>
        /// Returns the profiles root directory, or an empty string on failure. It uses the two-call
        /// pattern. The first call, with a null buffer, reports the needed length in characters. A
        /// buffer of length plus one UTF-16 characters is then allocated and filled by the second
        /// call. The buffer is always freed in finally.
        /// </summary>
        protected string GetProfilesDirectory()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = null;
            string t_ProfileListPath = string.Empty;
            IntPtr t_ProfileDirectoryPtr = IntPtr.Zero;
            int t_Length = 0;

            try
            {
                t_Error = new Error();
                						
                // The first call is treated as failed only when it returns 0 and also reports a
                // zero length. A 0 return with a non-zero length is the expected answer asking for
                // a buffer.
                if(ExternCalls.GetProfilesDirectory(t_ProfileDirectoryPtr,ref t_Length) == 0 && t_Length == 0)
                {
                    t_Error.SetError(Marshal.GetLastWin32Error(), "Failed to get profiles directory");
                    Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                }

                else 
                {
                    // The extra character leaves room for a terminator that PtrToStringUni needs
                    // to find the end of the string.
                    t_ProfileDirectoryPtr =  Marshal.AllocCoTaskMem((t_Length + 1) * sizeof(char));

                    if (ExternCalls.GetProfilesDirectory(t_ProfileDirectoryPtr, ref t_Length) == 0)
                    {
                        t_Error.SetError(Marshal.GetLastWin32Error(), "Failed to get profiles directory");
                        Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());

                    }

                    else 
                    {
                        // Reads the string up to its terminating null character from the filled
                        // buffer.
                        t_ProfileListPath = Marshal.PtrToStringUni(t_ProfileDirectoryPtr);
                    }

                }

            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            finally 
            {
                if (t_ProfileDirectoryPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(t_ProfileDirectoryPtr);
                    t_ProfileDirectoryPtr = IntPtr.Zero;
                } 
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return t_ProfileListPath;
        }

        /// <summary>
        /// Releases nothing and does not stop the scheduler; callers use Stop for that.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            
            
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Handles completion of the accept/deny notification. The pending entry is taken and
        /// removed under the lock, so either this handler or OnWinformFailure processes it once. An
        /// answer other than the accept caption counts as a rejection. On acceptance it waits for
        /// the background download, then launches. Errors are reported to the server, and the
        /// extracted file is deleted in finally.
        /// </summary>
        protected void OnWinformSuccess(INotification a_INotification) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            NotificationImp t_NotificationImp = null;
            DownloadTeamViewerQSUnsynchronizedInformation t_DownloadTeamViewerQSUnsynchronizedInformation = null;
            int t_SessionId = -1;
            int t_ReturnedValueIndex = 0;

            try
            {
                lock (m_TeamViewerAttendedSessionDictionary) 
                {
                    if (!m_TeamViewerAttendedSessionDictionary.ContainsKey(a_INotification.NotificationID))
                    {
                        t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("Failed to find the matching notificationid  {0} in the  dictionary", a_INotification.NotificationID));
                        Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                        // Unknown id: nothing was taken from the dictionary, so finally finds no
                        // info and neither reports nor deletes anything.
                        return;
                    }

                    t_DownloadTeamViewerQSUnsynchronizedInformation = m_TeamViewerAttendedSessionDictionary[a_INotification.NotificationID];

                    m_TeamViewerAttendedSessionDictionary.Remove(a_INotification.NotificationID);
                }


                t_NotificationImp = (NotificationImp)a_INotification;

                if (t_NotificationImp.RemoteControlNotification == null)
                {
                    t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("Failed to show remote control confirmation window"));
                    Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                }

                else if (t_NotificationImp.RemoteControlNotification.AcceptString.ToLower() != t_NotificationImp.RemoteControlNotification.UserResponded.ToLower())
                {
                    t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("The User {0} has reject the remote control request", t_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerAttendedSessionData.UserName));
                    Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                }
                else 
                {
                    // The session is looked up again instead of reusing the id from
                    // InvokAttendedSession, so the launch targets the user's current active
                    // session.
                    t_Error = GetSessionID(t_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerAttendedSessionData.UserName, ref t_SessionId);

                    if (t_Error.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to get user session id");
                    }
                    else 
                    {
                        // Blocks this callback with no timeout until the scheduler stops (index 0)
                        // or the download completes (index 1). If both are signalled, WaitAny
                        // returns the lowest index, so a stop takes precedence over the launch.
                        t_ReturnedValueIndex = WaitHandle.WaitAny(new WaitHandle[2] { this.m_SchedulerTasks.StopEvent, t_DownloadTeamViewerQSUnsynchronizedInformation.CompletedEvent });

                        switch (t_ReturnedValueIndex)
                        {
                            case 0:
                                Log4cplus.INFO_LogMessage("stop event occurred");
                                // Returning here leaves t_Error successful, so finally sends no
                                // result, though it still removes an extracted file if one exists.
                                return;
                            case 1:
                                break;
                            default:
                                return;
                        }
                        t_Error = RunTeamViewerQS(t_DownloadTeamViewerQSUnsynchronizedInformation,t_SessionId);
                    }
                }
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            finally 
            {
                // Null when the id was not in the dictionary, in which case there is no request id
                // to report and no file to remove.
                if (t_DownloadTeamViewerQSUnsynchronizedInformation != null)
                {
                    if (t_Error.Success == false)
                    {
                        SendTaskResultBackToServer(t_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerAttendedSessionData.RequestId, t_Error);
                    }

                    // The extracted file next to the cached zip is no longer needed, because
                    // RunTeamViewerQS launched a copy of it.
                    if (!String.IsNullOrEmpty(t_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerQSPath) && File.Exists(t_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerQSPath))
                    {
                        File.Delete(t_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerQSPath);
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
        
        /// <summary>
        /// Handles failure of the accept/deny notification. It removes the pending entry and always
        /// reports an internal error naming the user to the server. The finally block has its own
        /// try, so an exception during reporting or file cleanup is logged instead of escaping to
        /// the notifier.
        /// </summary>
        protected void OnWinformFailure(INotification a_INotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            NotificationImp t_NotificationImp = null;
            DownloadTeamViewerQSUnsynchronizedInformation t_DownloadTeamViewerQSUnsynchronizedInformation = null;

            try
            {

                lock (m_TeamViewerAttendedSessionDictionary)
                {
                    if (!m_TeamViewerAttendedSessionDictionary.ContainsKey(a_INotification.NotificationID))
                    {
                        t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("Failed to find the matching notificationid  {0} in the  dictionary", a_INotification.NotificationID));
                        Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                        return;
                    }

                    t_DownloadTeamViewerQSUnsynchronizedInformation = m_TeamViewerAttendedSessionDictionary[a_INotification.NotificationID];

                    m_TeamViewerAttendedSessionDictionary.Remove(a_INotification.NotificationID);
                }

                t_NotificationImp = (NotificationImp)a_INotification;
                t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("Unexpected error occurred when trying to show remote control confirmation window  to user {0}",t_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerAttendedSessionData.UserName));
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());

            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            finally 
            {
                try
                {
                    if (t_Error.Success == false)
                    {
                        this.SendTaskResultBackToServer(t_DownloadTeamViewerQSUnsynchronizedInformation.TeamViewerAttendedSessionData.RequestId, t_Error);
                    }

                    if (File.Exists(t_NotificationImp.AttendedSessionData.TeamViewerQSPath))
                    {
                        File.Delete(t_NotificationImp.AttendedSessionData.TeamViewerQSPath);
                    }

                    
                }
                catch (Exception e)
                {
                    t_Error.SetError(e);
                    Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                }

            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Handles completion of the launch notification and always reports, including success.
        /// When TeamViewerQSSucceeded is false, AdminPrivilegesInvalid selects the dedicated error
        /// code, which makes SendTaskResultBackToServer set the invalid-privileges flag. Otherwise
        /// an internal error with the description from the session is sent. The copied executable
        /// is deleted afterwards.
        /// </summary>
        protected void OnSuccess(INotification a_INotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            NotificationImp t_NotificationImp = null;

            try
            {
                t_NotificationImp = (NotificationImp)a_INotification;

                if (t_NotificationImp.AttendedSessionData.TeamViewerQSSucceeded == false)
                {
                    if (t_NotificationImp.AttendedSessionData.AdminPrivilegesInvalid)
                    {
                        t_Error.SetError(eSAEnumerationsError.SAHW_ERR_TEAM_VIEWER_ATTENDED_INVALID_ADMIN_PRIVILEGES, t_NotificationImp.AttendedSessionData.ErrorDescription);
                    }
                    else 
                    {
                        t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, t_NotificationImp.AttendedSessionData.ErrorDescription);
                    }
                }

                this.SendTaskResultBackToServer(t_NotificationImp.AttendedSessionData.RequestId, t_Error);
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            finally 
            {
                try
                {
                    // Deletes the per-request copy made by RunTeamViewerQS. Its own try block
                    // keeps a cleanup exception from escaping to the notifier.
                    if(File.Exists(t_NotificationImp.AttendedSessionData.TeamViewerQSPath))
                    {
                        File.Delete(t_NotificationImp.AttendedSessionData.TeamViewerQSPath);
                    }
                }
                catch (Exception e)
                {
                    t_Error.SetError(e);
                    Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                }

            }
            
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Handles failure of the launch notification. An error is sent only when
        /// AttendedSessionData reports that the launch did not succeed; if it reports success, a
        /// ready result is sent. Either way the copied executable is deleted afterwards.
        /// </summary>
        protected void OnFailure(INotification a_INotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error t_Error = new Error();
            NotificationImp t_NotificationImp = null;

            try
            {
                t_NotificationImp = (NotificationImp)a_INotification;

                if (t_NotificationImp.AttendedSessionData.TeamViewerQSSucceeded == false)
                {
                    t_Error.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("The Agent failed to start team viewer attended session"));
                }

                this.SendTaskResultBackToServer(t_NotificationImp.AttendedSessionData.RequestId, t_Error);
            }
            catch (Exception e)
            {
                t_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
            }
            finally 
            {
                try
                {
                    if (File.Exists(t_NotificationImp.AttendedSessionData.TeamViewerQSPath))
                    {
                        File.Delete(t_NotificationImp.AttendedSessionData.TeamViewerQSPath);
                    }
                }
                catch (Exception e)
                {
                    t_Error.SetError(e);
                    Log4cplus.ERROR_LogMessage(t_Error.BuildErrorReport());
                }

            }
            Log4cplus.DEBUG_LogMessage("Leave");

        }



    }
}
