/*
 * Watches a PackManagerUpdater folder beside the running assembly and applies each file dropped
 * there, through FeatureDevicePackManagerEngine, on one background worker thread. Init sets up the
 * engine, tries to write FeaturePackState.xml, creates the folder and a FileSystemWatcher, and
 * queues any files already in the folder; Start then launches the worker and turns on the watcher.
 * The watcher callback and the startup scan push full paths into m_TasksList under
 * m_pSynchronizationObject and signal m_NewTaskEvent. Run wakes, HandelNewFileEvent drains the
 * queue, and each file is waited on until free, analysed by the engine and then deleted. The
 * engine's verdict is held in m_eRequiredAgentActionAfterFeatureChange: an
 * uninstall-service-and-agent verdict is acted on at once, and any other non-eNone verdict is
 * completed after a 2-second quiet period. Stop clears the running flag and signals m_StopEvent so
 * the worker leaves its loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using System.Threading;
using FenbeRex.ZendaNex.Error;
using System.Reflection;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.IO;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.AgentObjectsManager.Helpers;

namespace FenbeRex.AgentObjectsManager.Handlers.PackManagement
{
    class FeaturePackManagerHandler : Handler, IDisposable
    {
        #region Protected Memebers

        /// <summary>
        /// Number of failed exclusive-open attempts WaitForSystemFreeIOResources allows. Each
        /// attempt is preceded by a 2000 ms wait on the stop event, so a file that stays locked is
        /// given up on after about 4 x 2 s = 8 s.
        /// </summary>
        protected const int FEATURE_PACK_MANAGER_MAX_LOOP_FOR_SYSTEM_FREE_IO_RESOURCES = 4;

        /// <summary>
        /// Name written for the first entry (Items[0]) of FeaturePackState.xml, the pack built from
        /// classic devices only.
        /// </summary>
        protected const string FEATURE_PACK_STATE_CLASSIC_NAME = "Classic";

        /// <summary>
        /// Name written for the second entry (Items[1]) of FeaturePackState.xml, the pack built
        /// from non-classic devices.
        /// </summary>
        protected const string FEATURE_PACK_STATE_PROXY_PATCH_MANAGEMENT = "ProxyPatchManagement";

        /// <summary>
        /// Becomes true only at the end of a fully successful Init. IsInstalled and InvokeAction
        /// report not-installed while it is false, and a later Init returns early while it is true.
        /// </summary>
        protected bool m_bIsInstall;

        /// <summary>
        /// Result code of the most recent Init call, including an already-initialized result from a
        /// repeated call.
        /// </summary>
        protected eSAEnumerationsError m_eInitLastError;

        /// <summary>
        /// Full path of the PackManagerUpdater folder next to the executing assembly. Files
        /// appearing here are the work items.
        /// </summary>
        protected String m_szListeningFolderPath;

        /// <summary>
        /// Created in BuildListeningFolderEvent, so it is null until Init reaches that step. It
        /// only raises events after Start sets EnableRaisingEvents, and Run turns it off when the
        /// stop event arrives.
        /// </summary>
        protected FileSystemWatcher m_pFileSystemWatcher;

        /// <summary>
        /// Lock that guards m_TasksList. Watcher callbacks, the startup scan in Init and the
        /// worker's dequeue all take it around their queue access.
        /// </summary>
        protected object m_pSynchronizationObject;

        /// <summary>
        /// Worker running Run. The Thread object is created once, in the constructor, and is
        /// started by Start.
        /// </summary>
        protected Thread m_pWorkingThread;

        /// <summary>
        /// Stop signal, waited on both by Run and by WaitForSystemFreeIOResources. Being
        /// auto-reset, only one of those waits sees each Set, so whichever consumes it must itself
        /// end the loops.
        /// </summary>
        protected AutoResetEvent m_StopEvent;

        /// <summary>
        /// Set after every enqueue. Because it is auto-reset, several enqueues before the worker
        /// wakes collapse into one wake-up, which is why HandelNewFileEvent drains the whole queue
        /// rather than taking one item.
        /// </summary>
        protected AutoResetEvent m_NewTaskEvent;

        /// <summary>
        /// Running flag used as the exit condition of the loops in Run, HandelNewFileEvent and
        /// WaitForSystemFreeIOResources. Start sets it; Stop, Run's stop branch and
        /// WaitForSystemFreeIOResources clear it.
        /// </summary>
        protected bool m_bIsThreadOnLine;

        /// <summary>
        /// FIFO of full file paths waiting to be processed. Its order is the order in which files
        /// were enqueued.
        /// </summary>
        protected Queue<String> m_TasksList;

        /// <summary>
        /// Created and initialised in Init. It analyses each file, reports which devices are
        /// enabled, and applies the device configuration.
        /// </summary>
        protected FeatureDevicePackManagerEngine m_pDeviceFeaturePackManagementEngine;

        /// <summary>
        /// Pending follow-up action. Each analysed file overwrites it through the engine's out
        /// parameter, so only the latest verdict is kept. eNone means nothing is pending. It is
        /// reset to eNone only after the action has been carried out successfully.
        /// </summary>
        protected FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange m_eRequiredAgentActionAfterFeatureChange;

        /// <summary>
        /// Filled by the engine through a ref during analysis. It is later passed to
        /// ApplyDeviceInConfig and used as the payload of the uninstall notification.
        /// </summary>
        protected ReportProgressParameters m_pReportProgressParameters;

        #endregion Protected Memebers

        #region Public Interface

        /// <summary>
        /// Only prepares state: no folder, watcher or engine exists yet and the thread is not
        /// started. Init and Start do that work.
        /// </summary>
        public FeaturePackManagerHandler():base()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_bIsInstall = false;
            m_eInitLastError = eSAEnumerationsError.SAHW_NO_ERR;

            // The folder is resolved relative to the assembly location rather than the working
            // directory. A service's working directory usually differs from its install folder.
            m_szListeningFolderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PackManagerUpdater");



            m_pSynchronizationObject = new object();

            // The thread is created here but started only in Start.
            m_pWorkingThread = new Thread(Run);

            m_StopEvent = new AutoResetEvent(false);

            m_NewTaskEvent = new AutoResetEvent(false);

            m_bIsThreadOnLine = false;

            m_TasksList = new Queue<string>();

            // Starts with nothing pending, so Run's timeout branch does no work until a file has
            // been analysed.
            m_eRequiredAgentActionAfterFeatureChange = FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eNone;
            
            Log4cplus.DEBUG_LogMessage("Leave");
        }        

        /// <summary>
        /// One-time setup. The order matters: the engine must be initialised before the pack state
        /// is built, because BuildPackState queries it. The folder must exist before the
        /// FileSystemWatcher is created, because its constructor throws for a missing directory.
        /// Leftover files are queued last, once the queue and the events are ready. m_bIsInstall is
        /// set only when every step succeeds, and a second call returns
        /// SAHW_ERR_ALREADY_INITIALIZED without redoing the work.
        /// </summary>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_pError = new Error();

            eSAEnumerationsError l_eInitErrCode = eSAEnumerationsError.SAHW_NO_ERR;

            AgentConfig l_pAgentConfigInstance = null;

            bool l_bResult = true;

            string l_szErrorTxt = null;

            try
            {
                // The shared AgentConfig singleton is fetched before the already-initialized check
                // and is handed to the engine's own Init.
                l_pAgentConfigInstance = CSingleton<AgentConfig>.CreateInstance();

                // A repeated call after success skips all the setup and goes straight to recording
                // and returning the error code.
                if (m_bIsInstall)
                {
                    l_eInitErrCode = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                    goto L0;
                }

                // The engine is created anew at this point, so a second Init after an earlier
                // failed call replaces the previous engine instance.
                m_pDeviceFeaturePackManagementEngine = new FeatureDevicePackManagerEngine();

                l_pError = m_pDeviceFeaturePackManagementEngine.Init(l_pAgentConfigInstance);

                if (!l_pError.Success)
                {
                    l_bResult = false;

                    l_szErrorTxt = String.Format("Feature Pack, Error: Failed to init packet management engine");

                    Log4cplus.ERROR_LogMessage(l_szErrorTxt);

                    l_eInitErrCode = eSAEnumerationsError.SAHW_ERR_CANT_INIT_HW;

                    goto L0;

                }

                // Only a warning on failure: l_bResult is reset to true and setup continues. Any
                // existing FeaturePackState.xml is then left as it was.
                l_bResult = BuildPackStateFile();

                if (!l_bResult)
                {
                    l_szErrorTxt = String.Format("Feature Pack, Warning can not build pack state file");

                    Log4cplus.WARN_LogMessage(l_szErrorTxt);

                    l_bResult = true;

                }

                // Must come before BuildListeningFolderEvent, which watches this path.
                l_bResult = BuildListeningFolder();

                if (!l_bResult)
                {
                    l_szErrorTxt = String.Format("Feature Pack, Error: Failed to create folder {0} ",
                        m_szListeningFolderPath);

                    Log4cplus.ERROR_LogMessage(l_szErrorTxt);

                    l_eInitErrCode = eSAEnumerationsError.SAHW_ERR_CANT_INIT_HW;

                    goto L0;
                }

                l_bResult = BuildListeningFolderEvent();

                if (!l_bResult)
                {
                    l_szErrorTxt = String.Format("Feature Pack, Error: Failed create listening event on folder {0}",
                        m_szListeningFolderPath);

                    Log4cplus.ERROR_LogMessage(l_szErrorTxt);

                    l_eInitErrCode = eSAEnumerationsError.SAHW_ERR_CANT_INIT_HW;

                    goto L0;
                }

                // Queues files that were already in the folder before the watcher existed. Such
                // files would otherwise never produce a Created event.
                l_bResult = RestoreConfFilesIfAgentDown();

                if (!l_bResult)
                {
                    l_szErrorTxt = String.Format("Feature Pack, Warning: Can not clean listening folder {0}",
                            m_szListeningFolderPath);

                    Log4cplus.WARN_LogMessage(l_szErrorTxt);

                    // This returns a warning code, yet the early exit skips setting m_bIsInstall.
                    // The handler therefore still reports not-installed afterwards.
                    l_eInitErrCode = eSAEnumerationsError.SAHW_WARNING_ERROR_IN_CLEAN_LISTENING_FOLDER_ON_START_UP;

                    goto L0;

                }

                m_bIsInstall = true;


            }
            catch(Exception _Err)
            {
                // Any exception during setup is reported as SAHW_ERR_CANT_INIT_HW and leaves
                // m_bIsInstall unchanged.
                l_eInitErrCode = eSAEnumerationsError.SAHW_ERR_CANT_INIT_HW;

                l_szErrorTxt = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                        Marshal.GetLastWin32Error(),
                        _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorTxt);

                l_bResult = false;

            }

        // Every exit path of Init, including an exception, records its code in m_eInitLastError
        // before returning it.
        L0:

            m_eInitLastError = l_eInitErrCode;

            return l_eInitErrCode;
        }

        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError l_eReturnCode = eSAEnumerationsError.SAHW_NO_ERR;

            // The result depends only on whether Init completed every step.
            if (!m_bIsInstall)
            {
                l_eReturnCode = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                goto L0;
            }

        L0:

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_eReturnCode;
        }

        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // A second Start is logged as a warning and still returns true. The thread and watcher
            // are left as they are.
            if (m_bIsThreadOnLine)
            {
                string l_szErrorDesc = String.Format("Feature Pack, Warning: Handler is already started");

                Log4cplus.WARN_LogMessage(l_szErrorDesc);

                goto L0;
            }

            // The flag must be true before the thread starts: Run's do-while tests it at the end
            // of each pass, and a false value would end the worker after one pass.
            m_bIsThreadOnLine = true;

            // A new-task signal raised earlier by Init's startup scan stays set until this
            // thread's first WaitAny consumes it, so files queued before Start are processed right
            // away.
            m_pWorkingThread.Start();

            // The watcher is enabled after the worker is running. m_pFileSystemWatcher is null
            // here if Init did not reach BuildListeningFolderEvent.
            m_pFileSystemWatcher.EnableRaisingEvents = true;

        L0:

            Log4cplus.DEBUG_LogMessage("Leave");

            return true;

        }

        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool l_bIsSuccess = true;

            string l_szErrorDesc = null;

            try
            {
                // Clearing the flag first makes the processing loops stop after their current step
                // even if the stop signal is consumed elsewhere.
                m_bIsThreadOnLine = false;

                // Run sees this at index 0 of its WaitAny. During a file wait,
                // WaitForSystemFreeIOResources sees it instead.
                m_StopEvent.Set();

                // Waits at most 1000 ms. A worker still busy with a file or with the engine may
                // exit later; that case is only logged.
                l_bIsSuccess = m_pWorkingThread.Join(1000);

                if(!l_bIsSuccess)
                { 
                    l_szErrorDesc = String.Format("Feature Pack, Error: Failed to stop thread");

                    Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                    goto L0;
                }

            }
            catch(Exception _Err)
            {
                // If Start was never called, Join throws ThreadStateException for the unstarted
                // thread, and this catch logs it.
                l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                       Marshal.GetLastWin32Error(),
                        _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);
            }
        L0:

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// No opcode is handled. Once installed, every call returns SAHW_ERR_UNKNOWN_HW_TYPE.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError l_eReturnCode = eSAEnumerationsError.SAHW_NO_ERR;

            // The not-installed check comes before the opcode switch, so before Init succeeds
            // every call returns SAHW_WARNING_HANDLER_NOT_INSTALL.
            if (!m_bIsInstall)
            {
                l_eReturnCode = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;

                string l_szError = string.Format("Feature Pack, Error: The handler {0} not install",
                    "FeaturePackManagerHandler");

                Log4cplus.ERROR_LogMessage(l_szError);
                goto L0;
            }

            switch ((eSAHWEventID)iOpcode)
            {


                default:
                    {
                        string l_szErrorDesc = String.Format("Feature Pack, Error: Unknown type of  iopcode: {0} in packet management handler",
                        Enum.GetName(typeof(eSAHWEventID), iOpcode));

                        Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                        l_eReturnCode = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                        break;
                    }


            }

        L0:

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_eReturnCode;

        }

        #endregion Public Interface

        #region Proteceted Methods

        protected bool BuildPackStateFile()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_pError = new Error();

            bool l_bResult = true;

            string l_szErrorDesc = null;

            FeaturePackState l_pPackState = null;

            FeaturePackStateFeaturePack l_pPackStateFeaturPack = null;

            string l_szConfigurationString = null;

            string l_szExcutePath = null;

            string l_szDestFileName = null;

            try
            {
                // Built from scratch on every call. The XML file is rewritten as a whole rather
                // than updated.
                l_pPackState = new FeaturePackState();

                //Fill with 2 predefined feature pack device (Classic and ProxyPatchManagement)
                //If any feature added this array will resize
                ///////////////////////////////////////////////////////////////////////////////
                l_pPackState.Items = new FeaturePackStateFeaturePack[2];

                // The classic-only device group becomes the Classic pack. Its enabled state comes
                // from the engine, so the engine must already be initialised.
                l_bResult = BuildPackState(ConfigurationHelper.eBuildDevicesListOptions.eClassicOnly,
                                            FEATURE_PACK_STATE_CLASSIC_NAME, ref l_pPackStateFeaturPack);

                if (!l_bResult)
                {
                    l_szErrorDesc = String.Format("Feature Pack, Error: Failed to Build Pack State {0}",
                        FEATURE_PACK_STATE_CLASSIC_NAME);

                    Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                    l_bResult = false;

                    goto L0;

                }

                // The ref argument receives a new object from BuildPackState. It is cleared before
                // reuse so the second build cannot leave Items[1] pointing at the first pack.
                l_pPackState.Items[0] = l_pPackStateFeaturPack;

                l_pPackStateFeaturPack = null;

                // The non-classic device group becomes the ProxyPatchManagement pack.
                l_bResult = BuildPackState(ConfigurationHelper.eBuildDevicesListOptions.eIncludeNoneClassicOnly,
                   FEATURE_PACK_STATE_PROXY_PATCH_MANAGEMENT, ref l_pPackStateFeaturPack);

                if (!l_bResult)
                {
                    l_szErrorDesc = String.Format("Feature Pack, Error: Failed to Build Pack State {0}",
                        FEATURE_PACK_STATE_PROXY_PATCH_MANAGEMENT);

                    Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                    l_bResult = false;

                    goto L0;

                }

                l_pPackState.Items[1] = l_pPackStateFeaturPack;

                // Both entries are serialised into one XML string before anything is written. A
                // failure in either build therefore leaves the existing file untouched.
                l_pError = SchemaHelper.ConvertSchemaToXmlString<FeaturePackState>(l_pPackState, ref l_szConfigurationString);

                if (!l_pError.Success)
                {
                    l_szErrorDesc = String.Format("Feature Pack, Error: Failed to convert schema to xml string type {0}",
                            typeof(FeaturePackState).ToString());

                    Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                    l_bResult = false;

                    goto L0;
                }

                l_szExcutePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // Output goes to Configuration\FeaturePackState.xml under the assembly folder.
                // That Configuration folder must already exist, otherwise WriteAllText throws and
                // the catch returns false.
                l_szDestFileName = Path.Combine(l_szExcutePath, @"Configuration\FeaturePackState.xml");

                // WriteAllText replaces any previous content of the file.
                File.WriteAllText(l_szDestFileName, l_szConfigurationString);

            }
            catch (Exception _Err)
            {
                l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                       Marshal.GetLastWin32Error(),
                        _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                l_bResult = false;

            }
        L0:

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bResult;

        }

        protected bool BuildPackState(ConfigurationHelper.eBuildDevicesListOptions a_eBuildDevicesListOptions,
            string a_szFeaturePackName, ref FeaturePackStateFeaturePack a_pFeaturePackStateFeaturePack)
        {

            bool l_bResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            bool l_szIsAtLeastOnEnable = false;

            string l_szLogDesc = null;

            try
            {
                // Asks the engine whether any enabled device exists in the group chosen by
                // a_eBuildDevicesListOptions. The answer comes back in the ref bool.
                m_pDeviceFeaturePackManagementEngine.CheckIfAtLeastOneEnabledDeviceInFeaturePack(a_eBuildDevicesListOptions, ref l_szIsAtLeastOnEnable);

                if (!l_bResult)
                {
                    l_szLogDesc = String.Format("Feature Pack, Error: Failed to check if at least one enabled device in feature pack");

                    Log4cplus.ERROR_LogMessage(l_szLogDesc);

                    l_bResult = false;

                    goto L0;
                }

                // The caller's reference is replaced with a new pack entry, not filled in place.
                a_pFeaturePackStateFeaturePack = new FeaturePackStateFeaturePack();

                a_pFeaturePackStateFeaturePack.Name = a_szFeaturePackName;

                // Flags Enable as specified alongside the value set below.
                a_pFeaturePackStateFeaturePack.EnableSpecified = true;

                // Example: if one device in the group is enabled, Enable becomes the int value of
                // eEnable; if none are, it becomes eDisable.
                if (l_szIsAtLeastOnEnable)
                {
                    a_pFeaturePackStateFeaturePack.Enable = (int)ConfigurationHelper.EFeaturePackEnableState.eEnable;
                }
                else
                {
                    a_pFeaturePackStateFeaturePack.Enable = (int)ConfigurationHelper.EFeaturePackEnableState.eDisable;

                }
            }
            catch (Exception _Err)
            {
                l_szLogDesc = String.Format("Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(),
                     _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szLogDesc);

                l_bResult = false;

            }
        L0:

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bResult;

        }

        protected bool BuildListeningFolder()
        {
            bool l_bResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                // An existing folder counts as success, so repeated runs reuse it.
                if (Directory.Exists(m_szListeningFolderPath))
                {
                    goto L0;
                }

                Directory.CreateDirectory(m_szListeningFolderPath);

            }
            catch (Exception _Err)
            {
                string l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(),
                     _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                l_bResult = false;

            }
        L0:

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bResult;
        }

        protected bool BuildListeningFolderEvent()
        {
            bool l_bResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {

                // With default settings the watcher covers only the top level of the folder and
                // every file name. Its constructor needs an existing directory, so
                // BuildListeningFolder must run first.
                m_pFileSystemWatcher = new FileSystemWatcher(m_szListeningFolderPath);

                // Only Created is subscribed, so files that are renamed into the folder or changed
                // in place are not queued.
                m_pFileSystemWatcher.Created += new FileSystemEventHandler(FileSystemWatcherCreated);

            }
            catch (Exception _Err)
            {
                string l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(),
                     _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                l_bResult = false;

            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bResult;

        }

        protected bool RestoreConfFilesIfAgentDown()
        {
            bool l_bResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            string[] l_szFileEntries = null;

            try
            {
                // Only top-level files are listed, matching the watcher's scope.
                l_szFileEntries = Directory.GetFiles(m_szListeningFolderPath, "*.*", SearchOption.TopDirectoryOnly);

                // An empty folder needs no work, and in that case the new-task event is not set.
                if (l_szFileEntries == null || l_szFileEntries.Length == 0 )
                {
                    goto L0;
                }

                // All leftovers are queued under one lock and followed by a single signal. The
                // worker drains them in directory-listing order.
                lock(m_pSynchronizationObject)
                {
                    foreach (string l_szfileName in l_szFileEntries)
                    {
                        m_TasksList.Enqueue(l_szfileName);

                    }
                }
                
                // The signal stays pending until the worker's first wait consumes it.
                m_NewTaskEvent.Set();

            }
            catch (Exception _Err)
            {
                string l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(),
                     _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                l_bResult = false;

            }
        L0:

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bResult;
        }

        /// <summary>
        /// Runs on a watcher callback thread, not on the worker. It therefore only enqueues the
        /// path and signals, and leaves all processing to Run.
        /// </summary>
        private void FileSystemWatcherCreated(object sender, FileSystemEventArgs a_Event)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                lock (m_pSynchronizationObject)
                {

                    // A file can raise Created while its writer still has it open.
                    // WaitForSystemFreeIOResources later waits for the writer to finish.
                    m_TasksList.Enqueue(a_Event.FullPath);

                }

                // Signalled outside the lock so the worker can take the lock right after waking.
                m_NewTaskEvent.Set();


            }
            catch (Exception _Err)
            {
                string l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                        Marshal.GetLastWin32Error(),
                        _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);

            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            
            // WaitAny returns the lowest signalled index, so putting the stop event first means a
            // pending stop wins over pending work.
            WaitHandle[] l_WaitHandles = new WaitHandle[2]       
            {
                m_StopEvent, 
                m_NewTaskEvent              
            };

            int l_iResult = 0;

            l_iResult = -1;

            string l_szErrorText = null;

            bool l_bResult = true;


            do
            {

                try
                {

                    // After 2000 ms with no signal, WaitAny returns WaitHandle.WaitTimeout, which
                    // falls to the default branch below.
                    l_iResult = WaitHandle.WaitAny(l_WaitHandles, 2000);

                    switch (l_iResult)
                    {
                        case 0:
                            {//Stop Event

                                // Ends the do-while once this pass finishes.
                                m_bIsThreadOnLine = false;

                                // Stops further Created callbacks, so no new paths are queued
                                // after the stop.
                                m_pFileSystemWatcher.EnableRaisingEvents = false;

                                break;

                            }
                        case 1:
                            {//New Event
                                l_szErrorText = String.Format("Feature Pack, Info:new agent update module parameters received");

                                Log4cplus.INFO_LogMessage(l_szErrorText);

                                // Drains every queued path, not just one, because many enqueues
                                // may have produced a single wake-up.
                                l_bResult = HandelNewFileEvent();

                                if (!l_bResult)
                                {
                                    l_szErrorText = String.Format("Feature Pack, Error: Failed to handle new file event");

                                    Log4cplus.ERROR_LogMessage(l_szErrorText);
                                }


                                l_szErrorText = String.Format("Feature Pack, Info: Finish to handle new file event Current Status: {0}",
                                    Enum.GetName(typeof(FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange), 
                                    m_eRequiredAgentActionAfterFeatureChange));

                                Log4cplus.INFO_LogMessage(l_szErrorText);

                                break;
                            }
                        default: 
                            {
                                // Reached on timeout, that is, after 2 s without a new-file
                                // signal. Completion is thus deferred until a burst of files has
                                // finished. Example: files arrive at 0 s and 1 s; the verdict is
                                // completed at the first timeout after the last signal.
                                if (m_eRequiredAgentActionAfterFeatureChange != FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eNone)
                                {
                                    l_szErrorText = String.Format("Feature Pack, Info: Start to complete apply schema on config file, Current Status: {0}",
                                   Enum.GetName(typeof(FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange),
                                   m_eRequiredAgentActionAfterFeatureChange));

                                    Log4cplus.INFO_LogMessage(l_szErrorText);

                                    // If this fails, the action is left pending and is attempted
                                    // again on each later timeout.
                                    l_bResult = CompleteApplySchemaOnConfigFile();

                                    if (!l_bResult)
                                    {
                                        l_szErrorText = String.Format("Feature Pack, Error: Failed to complete apply schema on config file");

                                        Log4cplus.ERROR_LogMessage(l_szErrorText);

                                    }
                                }

                                break;
                            }
                    }
                }
                catch (Exception _Err)
                {
                    // Any exception from a pass is logged and the loop carries on, so one bad file
                    // does not stop the worker.
                    l_szErrorText = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                        Marshal.GetLastWin32Error(),
                         _Err.Message);

                    Log4cplus.ERROR_LogMessage(l_szErrorText);

                }

            }
            while (m_bIsThreadOnLine);

            Log4cplus.DEBUG_LogMessage("Leave");

        }

        protected bool HandelNewFileEvent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool l_bResult = true;

            string l_szWaitingFileName = null;

            bool l_bWaitingQueueIsEmpty = false;

            do
            {
                try
                {
                    l_szWaitingFileName = null;

                    // Only the dequeue is locked; the file is processed outside the lock so the
                    // watcher callback is never blocked by slow work.
                    lock (m_pSynchronizationObject)
                    {

                        //Double check if suddenly some one press stop.. 
                        if (m_TasksList.Count > 0)
                        {
                            l_szWaitingFileName = m_TasksList.Dequeue();

                            l_bWaitingQueueIsEmpty = false;
                        }
                    }

                    // A null here means the queue was empty. The flag set below ends the loop at
                    // its condition check.
                    if (l_szWaitingFileName == null)
                    {
                        l_bWaitingQueueIsEmpty = true;

                        // In a do-while, continue jumps to the loop condition, which is now false
                        // because the queue was found empty.
                        continue;
                    }

                    // Passing the field by ref lets the engine replace the progress parameters
                    // that the completion and uninstall steps use later.
                    l_bResult = ApplySchemaOnConfigFile(l_szWaitingFileName, ref m_pReportProgressParameters);

                    if (!l_bResult)
                    {
                        String l_szErrorDesc = String.Format("Feature Pack, Error: Failed to apply schema in config file: {0}",
                        l_szWaitingFileName);

                        Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                        // A failed file is skipped and the next queued file is taken. The method's
                        // final return value reflects only the last file attempted.
                        continue;
                    }

                    // Other verdicts stay pending for Run's timeout branch. This one is acted on
                    // immediately, without the device-apply step.
                    if (m_eRequiredAgentActionAfterFeatureChange == FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eUnsintallServiceAndAgent)
                    {
                        //In case the new schema cause us to uninstall, we dont need to completeApplySchemaOnConfigFile and wait for need
                        //to restart worker (Service), so we invoke the command

                        l_bResult = InvokeRequiredOperation(m_eRequiredAgentActionAfterFeatureChange);

                        if (!l_bResult)
                        {
                            string l_szErrorDesc = String.Format("Feature Pack, Error: Failed invoke required operation {0}",
                            Enum.GetName(typeof(FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange), m_eRequiredAgentActionAfterFeatureChange));

                            Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                            continue;

                        }

                        // Cleared so that Run's timeout branch does not act on the uninstall a
                        // second time.
                        m_eRequiredAgentActionAfterFeatureChange = FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eNone;
                    }
                }
                catch (Exception _Err)
                {
                    string l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                        Marshal.GetLastWin32Error(),
                         _Err.Message);

                    Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                    l_bResult = false;
                }
            } 
            while (m_bIsThreadOnLine && !l_bWaitingQueueIsEmpty);

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bResult;
        }

        protected bool ApplySchemaOnConfigFile(string a_szSchemaFileName,
           ref ReportProgressParameters a_pReportProgressParameters)
        {
            bool l_bResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            bool l_bFileFreeToUse = false;

            try
            {
                // The return value reports only an internal exception; whether the file can be
                // read comes back in l_bFileFreeToUse.
                l_bResult = WaitForSystemFreeIOResources(a_szSchemaFileName, out l_bFileFreeToUse);

                if (!l_bResult)
                {
                    string l_szErrorDesc = String.Format("Feature Pack, Error: Failed to wait for the  system to free io resources");

                    Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                    l_bResult = false;

                    goto L0;
                }

                // A file that stayed locked or was cut short by a stop is skipped with a warning
                // but still returns true. It is then deleted below.
                if (!l_bFileFreeToUse)
                {
                    string l_szErrorDesc = String.Format("Feature Pack, Warning: The file {0} is not ready to Use",
                        a_szSchemaFileName);

                    Log4cplus.WARN_LogMessage(l_szErrorDesc);

                    goto L0;
                }

                // The engine reads the file and overwrites the pending action through the out
                // argument.
                l_bResult = m_pDeviceFeaturePackManagementEngine.
                            AnalysisAgentUpdateModuleParamSchema(a_szSchemaFileName, 
                            out m_eRequiredAgentActionAfterFeatureChange, ref a_pReportProgressParameters);

                if (!l_bResult)
                {
                    string l_szErrorDesc = String.Format("Feature Pack, Error: Failed Apply Schema In Config File");

                    Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                    goto L0;
                }


            }
            catch (Exception _Err)
            {
                string l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(),
                     _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                l_bResult = false;
            }
        // Every path ends here, including the not-ready and exception cases, so each file is tried
        // once and then removed. File.Delete does not throw for a file that is already gone, but
        // it does throw for one still locked, which the catch below logs.
        L0:

            try
            {
                File.Delete(a_szSchemaFileName);
            }
            catch(Exception _Err)
            { 

                string l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(),
                     _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);

            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bResult;
        }

        protected bool WaitForSystemFreeIOResources(string a_szTagetFileName,
            out bool a_bFileFreeToUse)
        {
            bool l_bResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            int l_iCountLoop = 0;

            // Starts as not free, so any early exit leaves the caller with that answer.
            a_bFileFreeToUse = false;

            try
                {

                    do
                    { 
                    // Doubles as the pause before each attempt and as a stop check. Even the first
                    // open happens only after 2 s.
                    l_bResult = m_StopEvent.WaitOne(2000);

                    // This wait consumes the auto-reset stop signal, so Run will not see it. The
                    // running flag is cleared here so that every loop still ends.
                    if (l_bResult)
                    {//Stop is activate get out
                        l_bResult = true;

                        m_bIsThreadOnLine = false;

                        string l_szErrDesc = String.Format("Feature Pack, Info: Stop event occurred");

                        Log4cplus.INFO_LogMessage(l_szErrDesc);

                        a_bFileFreeToUse = false;

                        break;

                    }

                    // Resets the false left by a plain timeout; otherwise a normal wait would be
                    // reported to the caller as a failure.
                    l_bResult = true;

                    try
                    {
                        // An exclusive read open fails while any other handle, such as the
                        // writer's, is still open. Succeeding shows the file has been fully
                        // released.
                        using (FileStream l_pFileInputStream = new FileStream(a_szTagetFileName, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            //File is free, no need to loop
                            a_bFileFreeToUse = true;

                            // Leaving through the using disposes the stream first, so the file is
                            // closed again before the engine opens it.
                            break;
                        }
                    }
                    catch (Exception _Err)
                    {
                        //Cant open the file, for read for exclusive reason, try again
                        a_bFileFreeToUse = false;

                        string l_szErrDesc = String.Format("Feature Pack, Info: The file {0} is not ready for use yet on try {1}, system description {2}",
                            a_szTagetFileName,
                            l_iCountLoop,
                            _Err.Message);

                        Log4cplus.INFO_LogMessage(l_szErrDesc);

                        // Only failed opens are counted.
                        l_iCountLoop++;

             
                    }

                    }
                    while (m_bIsThreadOnLine && (l_iCountLoop < FEATURE_PACK_MANAGER_MAX_LOOP_FOR_SYSTEM_FREE_IO_RESOURCES));

                    // Example: opens fail on tries 0, 1, 2 and 3, the count reaches 4 and the loop
                    // stops. The method still returns true, with the out flag false.
                    if (l_iCountLoop >= FEATURE_PACK_MANAGER_MAX_LOOP_FOR_SYSTEM_FREE_IO_RESOURCES)
                    {
                        a_bFileFreeToUse = false;

                        string l_szErrDesc = String.Format("Feature Pack, Error: Failed to read the file {0}",
                            a_szTagetFileName);

                        Log4cplus.ERROR_LogMessage(l_szErrDesc);

                        goto L0;
                    }

                }
                catch (Exception _Err)
                {
                    string l_szErrDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                        Marshal.GetLastWin32Error(),
                         _Err.Message);

                    Log4cplus.ERROR_LogMessage(l_szErrDesc);

                    a_bFileFreeToUse = false;

                    l_bResult = false;
 
                }

        L0:
         
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bResult;
        }

        protected bool InvokeRequiredOperation(FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange l_eOperationNeeded)
        {
            bool l_bResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            string l_szErrorDesc = null;

            ShoutDownWorkerHelper l_pShoutDownWorkerHelper = null;

            try
            {
                // Values not listed below fall through the switch with l_bResult still true, so
                // they count as success with no action.
                switch (l_eOperationNeeded)
                {
                    case FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eNone:
                        {//Don't need to restart, unstall or invoke any Pack State file (Meaning no need to initialize Platform / Runtime loop)

                            l_szErrorDesc = string.Format("Feature Pack, Info: The agent don't need to do uninstall itself or restart the worker");

                            Log4cplus.INFO_LogMessage(l_szErrorDesc);

                           break;

                        }

                    case FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eRestartService:
                        //Only restart the worker (The service) dont unistall the agent
                        {

                            l_szErrorDesc = string.Format("Feature Pack, Info: The agent need to restart the worker");

                            Log4cplus.INFO_LogMessage(l_szErrorDesc);

                            l_pShoutDownWorkerHelper = new ShoutDownWorkerHelper();

                            // Restarts the service by shutting down the worker through the helper,
                            // which is given this handler.
                            l_bResult = l_pShoutDownWorkerHelper.ShutdownWorker(this);

                            break;
                        }
                    // Both uninstall verdicts take the same path, via the uninstall notification.
                    case FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eUnsintallService:
                    case FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eUnsintallServiceAndAgent:
                        {
                            l_szErrorDesc = string.Format("Feature Pack, Info: The agent need to uninstall it self");

                            Log4cplus.INFO_LogMessage(l_szErrorDesc);

                            l_bResult = CallUnInstallAgentUtilities();

                            break;

                        }
                    case FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eRegeneratePackState:
                        {

                            l_szErrorDesc = string.Format("Feature Pack, Info: Generate Pack State File");

                            Log4cplus.INFO_LogMessage(l_szErrorDesc);

                            // Rewrites FeaturePackState.xml from the engine's current device
                            // states.
                            l_bResult = BuildPackStateFile();
                            break;

                        }

                }

                // Applies to every case. The eNone case always passes here.
                if (!l_bResult)
                {
                    l_szErrorDesc = string.Format("Feature Pack, Error: Failed to invoke REquired operation command: {0}",
                        Enum.GetName(typeof(FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange), l_eOperationNeeded));

                    Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                    l_bResult = false;

                    goto L0;

                }
            }
            catch (Exception _Err)
            {
                l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                        Marshal.GetLastWin32Error(),
                        _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                l_bResult = false;

            }

        L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bResult;
           
        }

        protected bool CompleteApplySchemaOnConfigFile()
        {
            bool l_bResult = true;
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
            
                // First applies the device changes for the pending verdict using the progress
                // parameters from analysis. The follow-up action runs only if this succeeds.
                l_bResult = m_pDeviceFeaturePackManagementEngine.ApplyDeviceInConfig(m_eRequiredAgentActionAfterFeatureChange,
                    m_pReportProgressParameters);

                if (!l_bResult)
                {
                    string l_szErrorDesc = String.Format("Feature Pack, Error: Failed to apply device in config");

                    Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                    goto L0;
                }

                // Restart, uninstall or pack-state regeneration happens only after the
                // configuration has been applied.
                l_bResult = InvokeRequiredOperation(m_eRequiredAgentActionAfterFeatureChange);

                if (!l_bResult)
                {
                    string l_szErrorDesc = String.Format("Feature Pack, Error: Failed to invoke required operation command");

                    Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                    goto L0;
                }

                // Reached only when both steps succeed. On any failure the verdict stays pending
                // and Run retries it on a later timeout.
                m_eRequiredAgentActionAfterFeatureChange = FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eNone;

            }
            catch(Exception _Err)
            {
                string l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                       Marshal.GetLastWin32Error(),
                        _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                l_bResult = false;                 
            }
        L0:

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bResult;
        }

        protected bool CallUnInstallAgentUtilities()
        {

            bool l_bResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            // The progress parameters are passed by ref as an object, so the receiver of the
            // notification may replace the payload.
            object l_pOutputData = m_pReportProgressParameters;

            try
            {
                // Returns true unless Notify throws. Its outcome is not otherwise checked.
                Notify(eSAHWEventID.SAHW_UNINSTALL_AGENT_EVENT, ref l_pOutputData);

            }
            catch(Exception _Err)
            {
                string l_szErrorDesc = String.Format("Feature Pack, Exception: Occurred error Code {0}, System Description {1}",
                        Marshal.GetLastWin32Error(),
                        _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);

                l_bResult = false;

            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bResult;
        }

        #endregion Proteceted Methods

        #region IDisposble interface implementation

        /// <summary>
        /// Only stops the worker through Stop. Any exception is logged here rather than thrown out
        /// of Dispose.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Stop();
            }
            catch (Exception _Err)
            {
                string l_szErrorDesc = String.Format("Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(),
                     _Err.Message);

                Log4cplus.ERROR_LogMessage(l_szErrorDesc);
            }
        }

        #endregion Proteceted Methods


    }
}
