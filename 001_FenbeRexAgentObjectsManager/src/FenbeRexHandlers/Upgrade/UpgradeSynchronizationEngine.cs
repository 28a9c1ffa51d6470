/*
 * Runs agent self-upgrades on one background thread. Callers queue upgrade tasks. The thread takes
 * one task, downloads Update.zip into an Update folder beside the running assembly, unpacks it and
 * starts the executable found there. A shared lock object guards the task queue and an
 * upgrade-blocking flag: while the flag is raised, new tasks are refused, and once raised it is
 * lowered only when handling fails or the started process exits. Three auto-reset events wake the
 * thread (stop, new task and update-process exit), the last one set from the process's Exited
 * callback. Init must run before Start, and Stop signals the thread, then waits briefly before
 * aborting it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.TransactionFileHelper;






namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.Upgrade
{
    /// <summary>
    /// Owns the engine thread, its wake events, the task queue and the started update process.
    /// Dispose releases only the Process object.
    /// </summary>
    class UpgradeSynchronizationEngine : IDisposable
    {
        protected const int                  DISABLE_DUE_TIME_TIMER           = -1                  ;
        protected const int                  DISABLE_PERIODIC_TIMER           = -1                  ;
        protected const bool                 UPGRADE_BLOCKING_ACTIVE_STATE    = true                ;
        protected const bool                 UPGRADE_BLOCKING_INACTIVE_STATE  = false               ;
        /// <summary>
        /// Three minutes in seconds: 60 * 3 = 180.
        /// </summary>
        public    const int                  REMOVE_UPGRADE_BLOCKING_INTERVAL_DEFAULT_VALUE_SEC             = 60*3;

        /// <summary>
        /// Set only by a successful Init. A second Init sees it and returns true without rebuilding
        /// the events, queue or thread.
        /// </summary>
        protected bool                          m_IsInitialized                     = false         ;

        // Thread Stuff

        protected Handler                        m_pUpgradeHandler                   = null          ;
        /// <summary>
        /// Created in Init and started in Start. A Thread object can be started only once, so
        /// calling Start after Stop on the same instance throws inside Start, which then returns
        /// false.
        /// </summary>
        protected Thread                         m_pUpgradeSynchronizationThread     = null          ;
        /// <summary>
        /// After Init, every read or write of m_pUpgradeTaskQueue and m_bUpgradeBlockingState takes
        /// this lock, whether it runs on a caller's thread or on the engine thread.
        /// </summary>
        protected object                         m_pSynchronizationObject            = null          ;
        /// <summary>
        /// Index 0 of the wait array in Run. Stop sets it, and it is also handed to the download
        /// call in HandleUpgradeTaskProcess.
        /// </summary>
        protected AutoResetEvent                 m_pStopEvent                        = null          ;
        /// <summary>
        /// Index 2 of the wait array. It is set from the Process Exited callback, which does not
        /// run on the engine thread.
        /// </summary>
        protected AutoResetEvent                 m_pUpgradeProcessExitEvent          = null          ;
        /// <summary>
        /// Index 1 of the wait array. Because it is auto-reset, several Sets before the thread
        /// wakes collapse into a single wake.
        /// </summary>
        protected AutoResetEvent                 m_pNewUpgradeTaskEvent              = null          ;  
        protected AutoResetEvent                 m_pUpgradeBlockingTimerEvent        = null          ;                       
        /// <summary>
        /// Stop clears this flag before setting the stop event. Both the loop condition in Run and
        /// the post-download check in HandleUpgradeTaskProcess read it.
        /// </summary>
        protected bool                           m_IsThreadOnLine                    = false         ;      
        /// <summary>
        /// The started update process. It is kept so its Exited event stays wired and so Dispose
        /// can close it.
        /// </summary>
        protected Process                        m_pUpdateProcess                    = null          ;
        /// <summary>
        /// Held in milliseconds. EnableRemoveUpgradeBlockingTimer converts it to seconds for its
        /// log line.
        /// </summary>
        protected int                            m_iUpgradeBlockingInterval          = 0             ;
        /// <summary>
        /// Raised when a task is taken for execution. While it is raised, EnqueueNewUpgradeTask
        /// drops new tasks. Run lowers it after a failed attempt or after the update process exits.
        /// </summary>
        protected bool                           m_bUpgradeBlockingState             = false         ;
        protected Queue<UpgradeTaskInformation>  m_pUpgradeTaskQueue                 = null          ;
        protected AgentConfig                    m_pAgentConfig                  = null              ;
        /// <summary>
        /// Holds the reason for the engine thread's most recent wake, cast from the WaitAny index
        /// in Run.
        /// </summary>
        protected eUpgradeSynchronizationEngine  m_eUpgradeSynchronizationEngine     = new eUpgradeSynchronizationEngine()            ;




        //
        // Constructors & Destructor
        //

        public UpgradeSynchronizationEngine()
        {
            Log4cplus.DEBUG_LogMessage("Enter");


            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Finalizer. It runs Dispose on the finalizer thread and logs any exception rather than
        /// letting it escape.
        /// </summary>
        ~UpgradeSynchronizationEngine()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            string szMethodName = String.Empty;

            try
            {
                Dispose();
            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), exception.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #region Public Interface

        /// <summary>
        /// Builds the events, the lock, the queue and the not-yet-started thread, then empties any
        /// leftover Update folder. It must precede Start. It returns false only if an exception was
        /// thrown.
        /// </summary>
        public bool Init(Handler a_pUpgradeHandler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;
            string szUpgradesDownloadPath = null; 

            string szDownloadsFolder = String.Empty;


            try
            {
                
                if (m_IsInitialized == true)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Warning: The object already initialized"));
                    bResult = true;
                }
                else
                {
                    // Stored for every later notification and activity log. It is not checked for
                    // null here, so a null handler surfaces only when an upgrade runs.
                    m_pUpgradeHandler = a_pUpgradeHandler;
                    m_bUpgradeBlockingState = UPGRADE_BLOCKING_INACTIVE_STATE;
                    // All three events start non-signalled, so Run blocks until Stop, a new task
                    // or a process exit sets one of them.
                    m_pNewUpgradeTaskEvent = new AutoResetEvent(false);
                    m_pUpgradeProcessExitEvent = new AutoResetEvent(false);
                    m_pStopEvent = new AutoResetEvent(false);
                    m_pSynchronizationObject = new Object();
                    // The thread is only created here, not started. Start launches Run on it.
                    m_pUpgradeSynchronizationThread = new Thread(Run);
                    // This is the same AgentConfig singleton that HandleUpgradeTaskProcess fetches
                    // and reloads from disk, and it is later passed to the startup-property and
                    // reinitialize helpers.
                    m_pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

                 

                    m_pUpgradeTaskQueue = new Queue<UpgradeTaskInformation>();

                    // Resolves the Update folder next to the executing assembly; an assembly at
                    // D:\Agent\Agent.dll gives D:\Agent\Update. PrepareDownloadFolder builds the
                    // same path.
                    szUpgradesDownloadPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Update");


                    if (Directory.Exists(szUpgradesDownloadPath))
                    {
                        // A cleaning failure here only warns. bResult is reset to true, so a
                        // leftover file that cannot be deleted does not fail Init.
                        bResult = CleanUpdateFolder(szUpgradesDownloadPath);
                        if (bResult == false)
                        {
                            Log4cplus.WARN_LogMessage(String.Format("Warning: Failed to clean the update folder {0}", szUpgradesDownloadPath));
                            bResult = true ;  
                        }

                    }

                    
                    // Set last, so an exception anywhere above leaves the object uninitialized and
                    // a later Init call builds everything again.
                    m_IsInitialized = true;
                    Log4cplus.INFO_LogMessage(String.Format("Info: The object {0} been Initialized successfully", GetType().Name));
                }
            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), exception.Message));

                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Guarded by m_IsThreadOnLine rather than by the thread's own state. The flag is set
        /// before Thread.Start, so a second call finds it true and returns at once.
        /// </summary>
        public bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;


            try
            {

                if (m_IsThreadOnLine == true)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Warning: The thread already running"));
                    bResult = true;
                }
                else
                {
                    m_IsThreadOnLine = true;
                    m_pUpgradeSynchronizationThread.Start();


                    Log4cplus.INFO_LogMessage(String.Format("Info: The {0} thread started ", GetType().Name));
                }
            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception Occurred, System Error {0}, System Description {1}",
                                                           Marshal.GetLastWin32Error(), exception.Message));

                bResult = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Clears the running flag, sets the stop event, gives Run up to 1000 ms to return and
        /// otherwise aborts the thread. It reports true whether the thread joined or was aborted.
        /// </summary>
        public bool Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;



            try
            {
                if (m_IsThreadOnLine == false)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Warning: The thread already stooped"));
                    bResult = true;
                }
                else
                {
                    m_IsThreadOnLine = false;
                    // The order matters: the flag is cleared first, so when Run wakes on this
                    // event its loop condition, or the check after a download in progress, already
                    // sees the stop.
                    m_pStopEvent.Set();

                    bResult = m_pUpgradeSynchronizationThread.Join(1000);
                    if (bResult == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: The Thread {0} as not responds to stop event after timeout: {1}, trying to abort by force ",
                                                                 GetType().Name, 1000));
                        // Reached only after the 1000 ms join timed out. bResult is then set back
                        // to true, so the caller cannot tell a forced stop from a clean one by the
                        // result.
                        m_pUpgradeSynchronizationThread.Abort();

                        bResult = true;
                    }
                
                    Log4cplus.INFO_LogMessage(String.Format("Info: The {0} thread stopped ", GetType().Name));
                }
            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), exception.Message));

                bResult = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Queues the task under the lock unless an upgrade is under way. A refused task still
        /// returns true, so the result tells apart only exceptions, not refusals.
        /// </summary>
        public bool EnqueueNewUpgradeTask(UpgradeTaskInformation a_pUpgradeTaskInformation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;
            bool bTaskEnqueued = false;

         
            try
            {
                lock(m_pSynchronizationObject)
                {
                    if (m_bUpgradeBlockingState == UPGRADE_BLOCKING_ACTIVE_STATE)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Warning: The Agent is currently in upgrade operation, can't not receive any more upgrade commands"));
                        bResult = true;
                    }
                    else
                    {
                        // Null is accepted here. On dequeue a null task looks like an empty queue
                        // and is skipped.
                        m_pUpgradeTaskQueue.Enqueue(a_pUpgradeTaskInformation);
                        bTaskEnqueued = true;
                    }
                }

                // The event is set outside the lock. The engine thread then wakes, takes the lock
                // in DequeueUpgradeTask and reads the queue. If tasks A and B are queued before it
                // wakes, it runs A, and HandleNewUpgradeTaskEvent clears B.
                if (bTaskEnqueued == true)
                {
                    m_pNewUpgradeTaskEvent.Set();
                }
            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), exception.Message));

                bResult = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Takes the oldest task under the lock. On an empty queue the ref argument is left exactly
        /// as passed and the result is still true, so callers pass null in and test for null
        /// afterwards.
        /// </summary>
        public bool DequeueUpgradeTask(ref UpgradeTaskInformation a_pUpgradeTaskInformation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;


            try
            {
                lock (m_pSynchronizationObject)
                {
                    if (m_pUpgradeTaskQueue.Count > 0)
                    {
                        a_pUpgradeTaskInformation = m_pUpgradeTaskQueue.Dequeue();

                    }
                }

            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), exception.Message));

                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        #endregion

        #region Thread

        //
        // Protected Methods
        //

        protected void Run()
        {
            // Engine thread body. Each pass blocks on the three events, handles the one that
            // fired, and repeats until the stop case clears m_IsThreadOnLine or an exception ends
            // the loop.
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = new Error();

            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;

            // The array order fixes WaitAny's return values: 0 stop, 1 new task, 2 process exit.
            // When several handles are signalled, WaitAny returns the lowest index, so a pending
            // stop is served before a queued task.
            WaitHandle[] waitHandles = new WaitHandle[]{m_pStopEvent, m_pNewUpgradeTaskEvent, m_pUpgradeProcessExitEvent};

            var                                 iEventResult            = 0              ;
            object                              hwResult                = null      ;

            
            try
            {
                do
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: Start To wait for upgrade task"));
                    
                    iEventResult = WaitHandle.WaitAny(waitHandles);

                    // The cast maps the WaitAny index onto the enum members named in the switch.
                    // It depends on those members' numeric values following the array order above.
                    m_eUpgradeSynchronizationEngine = (eUpgradeSynchronizationEngine)iEventResult;

                    switch (m_eUpgradeSynchronizationEngine)
                    {
                        case eUpgradeSynchronizationEngine.STOP_EVENT:
                        {
                            Log4cplus.INFO_LogMessage(String.Format("Info: Stop event accepted"));
                            // Ends the loop after this pass. Tasks still in the queue stay there
                            // unhandled.
                            m_IsThreadOnLine = false;

                        }
                        break;

                        case eUpgradeSynchronizationEngine.NEW_UPGREDE_TASK:
                        {
                            Log4cplus.INFO_LogMessage(String.Format("Info: New task event accepted"));

                            // False means an exception, or a failed folder preparation, download,
                            // unpack or launch. The handler was already told to block and the flag
                            // was raised inside the call, so both are reversed here: first the
                            // handler notification with false, then the flag under the lock.
                            if (HandleNewUpgradeTaskEvent() == false)
                            {
                                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to handle new upgrade task event"));

                                hwResult = false;
                                m_pUpgradeHandler.Notify(eSAHWEventID.SAHW_SET_MESSAGES_BLOCKING_EXECUTE_FLAG_STATE, ref hwResult);

                                
                                lock (m_pSynchronizationObject)
                                {
                                    Log4cplus.INFO_LogMessage(String.Format("Info: Upgrade Failed, Releases upgrade blocking flag"));
                                    m_bUpgradeBlockingState = UPGRADE_BLOCKING_INACTIVE_STATE;
                                }
                            }

                        }
                        break;

                        case eUpgradeSynchronizationEngine.UPGRADE_PROCESS_EXIT_EVENT_OCCURRED:
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Error: The upgrade process has existed that it failed, otherwise agent cannot fetch that information"));

                            // Every exit of the update process arrives here whatever its exit
                            // code. The failure is written to the startup configuration before the
                            // blocking flag is lowered, and the flag is lowered even if that write
                            // fails.
                            oError = SendUpdateFailureToConfigFileAndReInitializeDevice();
                            if (oError.Success == false)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to send update failure to configuration file and reinitialize device");
                            }

                            lock (m_pSynchronizationObject)
                            {
                                Log4cplus.INFO_LogMessage(String.Format("Info: Upgrade Failed, Releases upgrade blocking flag"));
                                m_bUpgradeBlockingState = UPGRADE_BLOCKING_INACTIVE_STATE;
                            }

                            // This call also notifies the handler with false, which on this path
                            // is the only place the handler hears that blocking has ended.
                            if (EnableRemoveUpgradeBlockingTimer() == false)
                            {
                                Log4cplus.WARN_LogMessage(String.Format("Warning: Failed to enable remove upgrade blocking timer"));
                            }
                            

                        }
                        break;

                        default:
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Error: timeout event occurred"));
                        }
                        break;
                    }

                } while (m_IsThreadOnLine == true);

            }
            catch (Exception exception)
            {
                // An exception escaping the switch ends both the loop and the thread. Events set
                // afterwards are never consumed.
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), exception.Message));

            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected bool HandleNewUpgradeTaskEvent()
        {

            // Takes one task and, when there is one, raises blocking, empties the queue and runs
            // the download-and-launch sequence. It returns true for an empty queue or a successful
            // launch, and false on failure, in which case Run lowers the blocking.
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bResult = true;
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;

            Object hwResult = null;
            Error oError = new Error();


            UpgradeTaskInformation pUpgradeTaskInformation = null;



            try
            {
       
                // A dequeue failure is only logged. The null check below decides what happens
                // next.
                bResult = DequeueUpgradeTask(ref pUpgradeTaskInformation);
                if (bResult == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to dequeue upgrade task"));
                }

                // Null means the queue was empty, for example because an earlier pass cleared it.
                // This counts as success, and no blocking is raised.
                if (pUpgradeTaskInformation == null)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Warning: The Upgrade Task Information is null"));
                    bResult = true;
                }
                else
                {
                    hwResult = true;
                    // The handler is told to block before the flag is raised. If
                    // HandleUpgradeTaskProcess fails, Run undoes both in the same order.
                    m_pUpgradeHandler.Notify(eSAHWEventID.SAHW_SET_MESSAGES_BLOCKING_EXECUTE_FLAG_STATE, ref hwResult);
                    
                    lock (m_pSynchronizationObject)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: Start to Upgrade agent, Raise Upgrade Blocking flag"));
                        m_bUpgradeBlockingState = UPGRADE_BLOCKING_ACTIVE_STATE;
                        // Clearing here drops any tasks queued alongside this one, so only the
                        // first dequeued task is run.
                        m_pUpgradeTaskQueue.Clear();
                    }
   
                    Log4cplus.INFO_LogMessage(String.Format("Info: New upgrade task: Target upgrade version: {0}", pUpgradeTaskInformation.TargetUpgradeVersion));


                    
                    // A successful Error here means the updater was started or a stop cut the work
                    // short after the download. Either way the blocking flag stays raised until
                    // the update process exits.
                    oError = HandleUpgradeTaskProcess();
                    if (oError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to manage upgrade task process"));
                        // Disable the upgrade blocking in caller function
                        bResult = false;
                    }
                }
            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), exception.Message));

                bResult = false;
            }



            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }


        protected Error HandleUpgradeTaskProcess()
        {
            // Runs the upgrade steps in order: prepare the folder, reload the configuration,
            // download Update.zip, and, if the thread is still online, unzip and start the
            // updater. The finally block sends an activity log only when text was composed, which
            // happens on a download failure or an exception.
            Log4cplus.DEBUG_LogMessage("Enter");


            Error oError = new Error();

            string szErrorDescription = string.Empty, szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;

            string szActivityLog = null, szdownloadUpdateZipFilePath = null, szAgentConfiguraionFilePath = null;
            AgentConfig oAgentConfig = null;
            TransactionFileCommand oTransactionFile = new TransactionFileCommand();
            bool UseFlippingMechanism = true;

            string szDownloadFolderPath = null, szActivityLogName = null;
            

            try
            {
               
                // If preparation fails, SAHW_ERR_CREATE_UPDATE_FOLDER is returned and nothing is
                // downloaded. No activity log is sent on this path.
                if (PrepareDownloadFolder(ref szDownloadFolderPath) == false)
                {
                    
                    szErrorDescription = string.Format("Error: Failed to prepare download folder {0}", szDownloadFolderPath);
                    Log4cplus.ERROR_LogMessage(szErrorDescription);
                    oError.SetError(eSAEnumerationsError.SAHW_ERR_CREATE_UPDATE_FOLDER, szErrorDescription);
                    
                }
                else
                {
                   
                    szdownloadUpdateZipFilePath = Path.Combine(szDownloadFolderPath, "Update.zip");
                    // The configuration file is read from a Configuration subfolder beside the
                    // executing assembly, the same base directory as the Update folder.
                    szAgentConfiguraionFilePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Configuration\\AgentConfigurationFile.xml");
                    Log4cplus.INFO_LogMessage(String.Format("The agent config path for SetAgentStartupProperty {0}", szAgentConfiguraionFilePath));
                    
                    oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                    
                    // Reloads the shared AgentConfig singleton from that file, so the network
                    // parameters, retry count and timeout below reflect what the file holds now.
                    oAgentConfig.LoadConf(szAgentConfiguraionFilePath);
                    
                    ITransactionFileInterface pTransactionFileInterface = CSingleton<TransactionFileFactory>.CreateInstance().CreateInstance();

                   
                    // Both network parameter sets, the retries and the timeout come from the HTTP
                    // section of the configuration. The file name is fixed to Update.zip and the
                    // target is that name inside the prepared folder.
                    oTransactionFile.FenbeRexServerNetworkParameters = oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters;
                    oTransactionFile.FenbeRexRdsNetworkParameters = oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;
                    oTransactionFile.FileName = "Update.zip";
                    oTransactionFile.TargetPath = szdownloadUpdateZipFilePath;
                    oTransactionFile.UseFlippingMechanism = UseFlippingMechanism;
                    
                    oTransactionFile.DownloadFileRetries = oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileRetries;
                    oTransactionFile.DownloadFileTimeOut = oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileTimeOut;
                    oTransactionFile.ActionType = TransactionFileCommand.eActionType.DownloadFile;

                    // The stop event is passed along with the download command. The returned Error
                    // decides every later step and is the method's result unless a later step
                    // replaces it.
                    oError = pTransactionFileInterface.TransactionFileManager(m_pStopEvent, oTransactionFile);
                    if (oError.Success == false)
                    {
                 
                        szErrorDescription = string.Format("Error: Failed to download file {0}\\{1}", szdownloadUpdateZipFilePath, "Update.zip");

                        Log4cplus.ERROR_LogMessage(szErrorDescription);

                        // AgentVersion is read from the configuration that was just reloaded, so
                        // the activity line names the version found in that file.
                        szActivityLogName = "Upgrade Agent to " + oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;

                      
                        // A SHA256 failure gets its own text saying the file was deleted. Any
                        // other download failure appends the error's own description.
                        if (oError.FenbeRexError == eSAEnumerationsError.SAHW_ERR_SHA256)
                        {
                            szActivityLog = string.Format("{0} failed - {1} failed SHA256 checksum test - file deleted.",
                                szActivityLogName, "Update.zip");
                        }
                        else
                        {
                            szActivityLog = string.Format("{0} failed - {1}", szActivityLogName,oError.FenbeRexErrorDescription);
                        }
                    }

                    else
                    {
                        // Reached only after a successful download. If Stop ran during the
                        // download, the cleared flag is seen here and the download's success
                        // result is returned without unpacking or starting anything.
                        if (m_IsThreadOnLine == false)
                        {
                            Log4cplus.WARN_LogMessage(String.Format("Warning: Stop event occurred"));

                        }

                        else
                        {

                            // If unzipping fails, its Error is returned as is. No activity log is
                            // composed for unzip or launch failures.
                            oError = ZipHelper.UnzipFile(szdownloadUpdateZipFilePath);
                            if (oError.Success == false)
                            {
                                szErrorDescription = string.Format("Error: Failed to open extract file zip file {0}", szdownloadUpdateZipFilePath);
                                Log4cplus.ERROR_LogMessage(szErrorDescription);
                            }
                            else
                            {
                                if (RunUpdateProcess(szDownloadFolderPath) == false)
                                {
                                    szErrorDescription = string.Format("Error: Failed to execute process {0}", szDownloadFolderPath);
                                    Log4cplus.ERROR_LogMessage(szErrorDescription);

                                    // A launch failure replaces the unzip result with
                                    // SAHW_ERR_CREATE_UPADTE_PROCESS, so the caller receives a
                                    // failing Error.
                                    oError.SetError(eSAEnumerationsError.SAHW_ERR_CREATE_UPADTE_PROCESS, szErrorDescription);
                                }

                            }
                        }
                    }
                    
                }
            }
            catch (Exception exception)
            {
                // An exception becomes both the returned Error and the activity log text, through
                // BuildErrorReport.
                oError.SetError(exception);
                szActivityLog =  oError.BuildErrorReport();
                Log4cplus.ERROR_LogMessage(szActivityLog);
            }

            finally
            {
                // Runs on every path, including after an exception. Null or empty text means there
                // is nothing to report. A failed send is only logged and does not change oError.
                if (string.IsNullOrEmpty(szActivityLog) == false)
                {
                    
                    if (AgentActionsHelper.SendActivityLog(m_pUpgradeHandler, "Deployment", szActivityLog, null))
                    {
                        Log4cplus.INFO_LogMessage(String.Format("The Activity Log was sent, the message is: {0}", szActivityLog));
                    }
                    else
                    {
               
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to send Activity Log to the server the message is: {0}", szActivityLog));
                    }
                }
            }



            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        protected bool PrepareDownloadFolder(ref string a_szDownloadFolder)
        {
            // Resolves the Update folder beside the assembly, creating it if missing and emptying
            // it otherwise. Unlike Init, a failure to empty it returns false here, which stops the
            // upgrade.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;
            

            try
            {
                // Assigned first, so the caller's error message can name the path even if a later
                // step throws.
                a_szDownloadFolder = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Update");
                bResult = Directory.Exists(a_szDownloadFolder);
                if (bResult == false)
                {
                    // A freshly created folder is empty, so it is not cleaned.
                    Directory.CreateDirectory(a_szDownloadFolder);
                    Log4cplus.INFO_LogMessage(String.Format("Info: Create Directory {0} successfully", a_szDownloadFolder));

                    bResult = true;
                }
                else if (CleanUpdateFolder(a_szDownloadFolder) == false)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Error: Failed to clean the update folder {0}", a_szDownloadFolder));
                    bResult = false;
                }
            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                         Marshal.GetLastWin32Error(), exception.Message));

                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        protected bool CleanUpdateFolder(string a_szUpdateFolderPath)
        {
            // Deletes the folder's top-level files, then its subfolders recursively, keeping the
            // folder itself. The first failure stops its pass and returns false. An empty folder
            // returns true, and a missing one throws inside GetFiles, which is caught and also
            // returns false.
            bool bResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;




            String[] aszFiles = null;
            String[] aszDirectoris = null;

            try
            {
                aszFiles = Directory.GetFiles(a_szUpdateFolderPath);
                if (aszFiles != null)
                {
                    
                    foreach (string szFile in aszFiles)
                    {
                        try
                        {
                            File.Delete(szFile);
                        }
                        catch (Exception exception)
                        {
                            Log4cplus.ERROR_LogMessage(
                                String.Format("Error: Failed to delete file {0}, System Error {1}, System Description {2}",
                                szFile, Marshal.GetLastWin32Error(), exception.Message));

                            // The break skips the remaining files, and the false result skips the
                            // directory pass below.
                            bResult = false;
                            break;
                        }
           
                    }
                }


                // Directories are removed only after every file was deleted.
                if (bResult == true)
                {
                    aszDirectoris = Directory.GetDirectories(a_szUpdateFolderPath);
                    if (aszDirectoris != null)
                    {
                   
                        foreach (string szDirectory in aszDirectoris)
                        {
                            try
                            {
                                // The recursive flag removes nested contents too. One file inside
                                // that cannot be deleted throws and ends the directory pass.
                                Directory.Delete(szDirectory, true);
                            }

                            catch (Exception exception)
                            {

                                Log4cplus.ERROR_LogMessage(
                                    String.Format("Error: Failed to delete Directory  {0}, System Error {1}, System Description {2}",
                                    szDirectory, Marshal.GetLastWin32Error(), exception.Message));

                                bResult = false;
                                break;
                            }
                        }
                    }
                }

            }

            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                         Marshal.GetLastWin32Error(), exception.Message));

                bResult = false;
            }

            

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }


        /// <summary>
        /// Launches FenbeRexAgentUpdate.exe from the unpacked folder, hidden and without the shell.
        /// The Process object is kept so that its exit can be observed.
        /// </summary>
        protected bool RunUpdateProcess(string a_szDownloadPath)
        {
            // The executable path is formed from the folder that HandleUpgradeTaskProcess just
            // unzipped into. A missing file makes Process.Start throw, which returns false here.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;


            string szProcessPath = String.Empty;
            ProcessStartInfo oProcessStartInfo = null;
      


            try
            {
                
                szProcessPath = Path.Combine(a_szDownloadPath,@"FenbeRexAgentUpdate.exe");

                oProcessStartInfo = new ProcessStartInfo(szProcessPath);
                oProcessStartInfo.CreateNoWindow = true;
                // CreateNoWindow has effect only when UseShellExecute is false, which also starts
                // the executable directly rather than through the shell.
                oProcessStartInfo.UseShellExecute = false;

                m_pUpdateProcess = Process.Start(oProcessStartInfo);
                // Exited is raised only when EnableRaisingEvents is true. Without it, Run would
                // never learn that the updater ended.
                m_pUpdateProcess.EnableRaisingEvents = true;

                // The handler reads neither sender nor exit code. Every exit is treated the same
                // way.
                m_pUpdateProcess.Exited += new EventHandler(UpdateProcessExitedEvent);

                Log4cplus.INFO_LogMessage(String.Format("Info: The Process {0} was executed successfully PID {1}",
                                                         szProcessPath, m_pUpdateProcess.Id));
            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                         Marshal.GetLastWin32Error(), exception.Message));

                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        protected void UpdateProcessExitedEvent(object sender, EventArgs e)
        {

            // Raised by Process outside the engine thread. It only sets
            // m_pUpgradeProcessExitEvent, so the configuration write and the blocking release
            // happen on the engine thread in Run.
            Log4cplus.DEBUG_LogMessage("Enter");
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;



            try
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: The update process as unexpectedly exited, for more information look at the update process log" ));
                m_pUpgradeProcessExitEvent.Set();

            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), exception.Message));

            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected bool EnableRemoveUpgradeBlockingTimer()
        {
            // Notifies the handler with false, then reads m_iUpgradeBlockingInterval under the
            // lock only to log it in seconds. Its result is false only if an exception was thrown.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            String szMethodName = String.Empty, szFunctionName = String.Empty;

            object hwResult = null;
            double dbEnableRemoveUpgradeBlockingInSeconds = 0;


            try
            {
                hwResult = false;
                m_pUpgradeHandler.Notify(eSAHWEventID.SAHW_SET_MESSAGES_BLOCKING_EXECUTE_FLAG_STATE, ref hwResult);

                lock(m_pSynchronizationObject)
                {
             
                    // Converts milliseconds to seconds. For example, 180000 ms gives 180, which
                    // equals REMOVE_UPGRADE_BLOCKING_INTERVAL_DEFAULT_VALUE_SEC.
                    dbEnableRemoveUpgradeBlockingInSeconds = TimeSpan.FromMilliseconds(m_iUpgradeBlockingInterval).TotalSeconds;
                    Log4cplus.INFO_LogMessage(String.Format("Raise timer that turn off the upgrade blocking state in {0} seconds", dbEnableRemoveUpgradeBlockingInSeconds));
                }

            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                         Marshal.GetLastWin32Error(), exception.Message));

                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }


        private Error SendUpdateFailureToConfigFileAndReInitializeDevice()
        {
            // Writes IS_AGENT_UPDATE_SUCCEEDED as "false" (bool.FalseString lowered) into the
            // agent startup properties. Only if that succeeds does it reinitialize device
            // "AgentStartup". It returns the Error of the last step attempted.
            Error oError = new Error();

            oError = ConfigurationHelper.SetAgentStartupProperty(m_pAgentConfig, eAgentStartupProperty.IS_AGENT_UPDATE_SUCCEEDED.ToString(), bool.FalseString.ToLower());

            // On a failed write, the reinitialize step is skipped and the write's Error is
            // returned. Run logs it and still lowers the blocking flag.
            if (oError.Success)
            {
                Log4cplus.Persistent_LogMessage(string.Format("Success to set update failure"));
                oError = AgentActionsHelper.ReInitializeDevice(m_pAgentConfig, "AgentStartup");
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to reinitialize device {0} in agent config file\n{1}", "AgentStartup", oError.BuildErrorReport()));
                }
                else
                {
                    Log4cplus.Persistent_LogMessage(String.Format("The Device {0} as reinitialize", "AgentStartup"));
                }
            }

            return oError;
        }
        #endregion


        public void Dispose()
        {
            // Closes the Process object, which releases its resources without ending the update
            // process. The field is then nulled, so a repeat call, such as from the finalizer,
            // finds nothing to close.
            Log4cplus.DEBUG_LogMessage("Enter");
            String szMethodName = String.Empty, szFunctionName = String.Empty, szDeviceID = String.Empty;


            try
            {
                
                if (m_pUpdateProcess != null)
                {
                    m_pUpdateProcess.Close();
                    
                    m_pUpdateProcess = null;
                }
            }
            catch (Exception exception)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                         Marshal.GetLastWin32Error(), exception.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
