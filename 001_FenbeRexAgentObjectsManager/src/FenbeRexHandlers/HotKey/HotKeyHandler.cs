/*
 * Listens for hot key events that reach the service from user sessions over an unmanaged named
 * pipe, and turns each event into a screenshot ticket or a video recording ticket for the server.
 * Init reads the handler configuration and builds its parts in a fixed order: the
 * process-in-session utility, the pipe utility, the wait events and worker thread, the pipe
 * server, the capture folder, and the submit and video settings. Start then launches the worker
 * thread and the pipe server. The worker thread drains the pipe server's queue, reads a four-byte
 * session ID from each pipe and registers a task per session in m_HotKeyEventManager. Screenshots
 * are submitted at once, while video runs through a chain of server callbacks that falls back to a
 * screenshot when the enabled check, the translation request or the launch fails. Stop clears the
 * online flag, signals the stop event and shuts down the pipe server and the encoder download.
 */
namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.HotKey
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Xml;
    using System.Xml.Serialization;
    using FenbeRex.BelveRex;
    using FenbeRex.ZendaNex;
    using FenbeRex.ZendaNex.AgentConfiguration;
    using Error = FenbeRex.ZendaNex.Error;
    using FenbeRex.ZendaNex.NotificationData;
    using FenbeRex.AgentObjectsManager.UserInterfaceManager;
    using FenbeRex.ZendaNex.UnmanagedInterface;
    using AgentObjectsManager.Handlers.F11;
    using AgentObjectsManager.Handlers.F11.VideoRecording;
    /// <summary>
    /// F11 Ticket implementation, Work with unmanaged Name Pipe that is Reacting to WIN32 Keyboard hot key event
    /// </summary>
    internal class HotKeyHandler : Handler, IDisposable
    {
        protected const int MAX_MAPPING_SESSIONS = 100;
        protected const string PROPERTY_SESSION_OVERLOADING_INTERVAL_VALUE_IN_SECONDS = "sessionoverloadingintervalvalueinseconds";
        /// <summary>
        /// Default for m_iSessionOverloadingIntervalValueInSeconds, in seconds. It is applied when
        /// the property is missing, empty or not a number.
        /// </summary>
        protected const int DEFAULT_HOT_KEY_CLICK_TIMEOUT = 3;
        /// <summary>
        /// Set to true only after Init completes without error, and cleared by Stop. Init refuses
        /// to run while it is true, and InvokeAction reports the handler as not installed while it
        /// is false.
        /// </summary>
        protected bool m_bIsInstall = false;

        /// <summary>
	    /// Unmanaged HotKey Named Pipe in the service
	    /// </summary>
        protected IntPtr m_hPipeLibrary = IntPtr.Zero;

        /// <summary>
        /// Indicates if the hot key Named Pipe thread is set OnLine
        /// </summary>
        protected bool m_bIsHotKeyThreadOnLine = false;

        /// <summary>
        /// Work thread instance
        /// </summary>
        protected Thread m_oWorkingThread = null;

        /// <summary>
        /// Stop event for hot key name pipe threads
        /// </summary>
        protected AutoResetEvent m_StopEvent = null;

        /// <summary>
        /// New hot key name pipe connection established event
        /// </summary>
        protected AutoResetEvent m_NewPipeConnectEvent = null;

        /// <summary>
        /// The val is keeping the that validate what session that the F11 handler is Enable to work on.
        /// </summary>
        protected Dictionary<uint, DateTime> m_oSessionLastAccessTime = null;

        /// <summary>
        /// Time in seconds that is start counting when the first triger of hot key arrived,
        /// this value declare he session overloading timeout
        /// </summary>
        protected int m_iSessionOverloadingIntervalValueInSeconds;
        
        /// <summary>
        /// Initalize Error
        /// </summary>
        protected eSAEnumerationsError m_eInitLastError = eSAEnumerationsError.SAHW_NO_ERR;

        /// <summary>
        /// CreatePorcessAsUser interface, required to lunach bmp image processing.
        /// </summary>
        protected CreateProcessInSessionUtility m_oCreateProcessInSessionInterface = null;

        /// <summary>
        /// Manages the hot key events per session
        /// </summary>
        protected HotKeyEventManager m_HotKeyEventManager = null;

        /// <summary>
        /// Name pipe utility
        /// </summary>
        UnmanagedNamePipeUtility m_oUnmangedNamePipeUtility = null;

        /// <summary>
        /// Molder to store screenshot form user desktop
        /// </summary>
        protected string m_szCaptureDesktopFolderPath = null;


        #region Submit Screenshot parameters and propertys
        /// <summary>
        /// Submitur URL for the Sumit Screenshot.
        /// </summary>
        protected string m_szSubmitURL = null;

        /// <summary>
        /// Created in InitInternalHandler and handed the pipe utility and both wait events. Run
        /// takes pipe handles from its queue, and Start and Stop drive its lifetime.
        /// </summary>
        protected HotKeyNamePipeServer m_pHotKeyNamePipeServer = null;

        /// <summary>
        /// Captures and submits desktop screenshots. It also requests the server session ID for
        /// video tickets and is the fallback path whenever a video step fails.
        /// </summary>
        protected SubmitScreenshotManager m_SubmitScreenshotManager = null;

        #endregion Submit Screenshot parameters and propertys

        #region Video Recording

        /// <summary>
        /// Filled from the handler's config entry in InitVideoRecording. EnabledVideoTicket gates
        /// both encoder setup and IsVideoRecordingLocallyEnabled.
        /// </summary>
        protected VideoRecordingSettings m_VideoRecordingSettings = null;

        /// <summary>
        /// Encoder download manager instance
        /// </summary>
        protected VideoRecordingDownloadManager m_VideoRecordingDownloadManager = null;

        /// <summary>
        /// Initialised only when the video ticket is enabled. It builds the translation request and
        /// launches recording into a user session.
        /// </summary>
        protected VideoRecordingManager m_VideoRecordingManager = null;

        #endregion Video Recording

        #region Handler Interface and Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public HotKeyHandler()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_bIsInstall = false;
            m_oWorkingThread = null;
            m_StopEvent = null;
            m_NewPipeConnectEvent = null;
            m_eInitLastError = eSAEnumerationsError.SAHW_NO_ERR;
            m_oCreateProcessInSessionInterface = null;
            m_hPipeLibrary = System.IntPtr.Zero;
            m_bIsHotKeyThreadOnLine = false;
            // The constructor allocates only managed objects. Unmanaged utilities, events, the
            // thread and the pipe server are created later by Init through InitInternalHandler.
            m_oSessionLastAccessTime = new Dictionary<uint, DateTime>();
            m_HotKeyEventManager = new HotKeyEventManager();

            m_VideoRecordingSettings = new VideoRecordingSettings();
            // The download manager receives this handler as its owner. Its VideoEncoderReadyToUse
            // flag is read later for each hot key event.
            m_VideoRecordingDownloadManager = new VideoRecordingDownloadManager(this);
            m_SubmitScreenshotManager = new SubmitScreenshotManager();
            m_VideoRecordingManager = new VideoRecordingManager();
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Installaton method for Video Ticket Success the class and load all collections
        /// </summary>
        /// <returns></returns>
        protected eSAEnumerationsError InitInternalHandler(HandlerConfig a_oConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
            this.m_eInitLastError = eError;
            // The default is set before any step runs, so the interval stays at 3 seconds even if
            // a later step fails or throws before the property is read.
            this.m_iSessionOverloadingIntervalValueInSeconds = DEFAULT_HOT_KEY_CLICK_TIMEOUT;
            try
            {
                // Each step below runs only if the one before it succeeded, and the first failure
                // decides the returned code. The create-process interface comes first because the
                // submit screenshot manager is initialised with it further down.
                if (false == InitCreateProcessAsUserInterface())
                {
                    eError = eSAEnumerationsError.SAHW_ERR_INIT_CREATE_PROCESS_AS_USER_LIBRARY;
                    Log4cplus.ERROR_LogMessage("Error: Failed to init create process as user interface");
                }
                else
                {
                    if (false == InitUnmangedNamePipeUtility())
                    {
                        eError = eSAEnumerationsError.SAHW_ERR_INIT_HOT_KEY_PIPE;
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to init pipe library"));
                    }
                    else
                    {
                        // InitThreads must run before the pipe server's Init. That call receives
                        // m_StopEvent and m_NewPipeConnectEvent, and both are still null until
                        // InitThreads creates them.
                        if (false == InitThreads())
                        {
                            eError = eSAEnumerationsError.SAHW_ERR_INIT_HOT_KEY_THRED;
                            Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to init threads"));
                        }
                        else
                        {
                            m_pHotKeyNamePipeServer = new HotKeyNamePipeServer();
                            if (false == m_pHotKeyNamePipeServer.Init(m_oUnmangedNamePipeUtility, m_StopEvent, m_NewPipeConnectEvent))
                            {
                                eError = eSAEnumerationsError.SAHW_ERR_INIT_HOT_KEY_PIPE;
                                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to init hot key name pipe server"));
                            }
                            else
                            {

                                if (false == CreateCaptureDesktopImageFolder())
                                {
                                    eError = eSAEnumerationsError.SAHW_ERR_INIT_HOT_KEY_THRED;
                                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to capture capture desktop image folder"));
                                }
                                else
                                {

                                    // A failed interval read only logs a warning. The interval
                                    // then keeps its default and initialisation continues with no
                                    // error.
                                    if (false == ReadSessionOverloadingProperty(a_oConfig))
                                    {
                                        Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to read session overloading properties"));
                                        eError = eSAEnumerationsError.SAHW_NO_ERR;
                                    }

                                    // The submit URL is required. When it cannot be read, the
                                    // screenshot manager and video recording are never initialised
                                    // and Init reports SAHW_ERR_HOT_KEY_CAN_NOT_READ_SUBMIT_URL.
                                    if (false == ReadSubmitURLProperty(a_oConfig))
                                    {
                                        eError = eSAEnumerationsError.SAHW_ERR_HOT_KEY_CAN_NOT_READ_SUBMIT_URL;
                                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to read submit url properties"));
                                    }
                                    else
                                    {
                                        m_SubmitScreenshotManager.Init(m_HotKeyEventManager, m_oCreateProcessInSessionInterface, m_szSubmitURL, m_szCaptureDesktopFolderPath,this);
                                         

                                        // A video setup failure is reported as SAHW_ERR_INTERNAL.
                                        // Init then leaves m_bIsInstall false even though the
                                        // screenshot manager is already initialised.
                                        l_oError = InitVideoRecording(a_oConfig);
                                        if (false == l_oError.Success)
                                        {
                                            Log4cplus.ERROR_LogMessage("Failed to init video recording");
                                            eError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any exception from the chain becomes SAHW_ERR_INTERNAL. The last Win32 error is
                // logged next to the message because several steps wrap unmanaged calls.
                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message));
                eError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eError;
        }

        /// <summary>
        /// Reads the video settings for this handler. When the video ticket is enabled, it
        /// initialises the recording manager and either confirms the encoder is present or starts
        /// an asynchronous download. It returns success when the ticket is disabled, and returns
        /// the failing step's error otherwise.
        /// </summary>
        protected Error.Error InitVideoRecording(HandlerConfig a_oConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            try
            {
                // The settings are looked up by the handler's configured name, the same name the
                // other property reads use.
                l_oError = m_VideoRecordingSettings.ReadVideoRecordingSettingsFromConfigFile(a_oConfig.Name);
                if (false == l_oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to read video recording settings from config file");
                }
                else
                {
                    // Check if the video ticket is enabled
                    if (true == m_VideoRecordingSettings.EnabledVideoTicket)
                    {
                        m_VideoRecordingManager.Init(m_HotKeyEventManager,m_SubmitScreenshotManager);

                        if(m_VideoRecordingDownloadManager.IsNeedToDownloadVideoEncoder() == false)
                        {
                            Log4cplus.INFO_LogMessage("The video encoder is ready to use");
                        }
                        else
                        {
                            // The download runs in the background, so this returns once the
                            // download has started. Until it finishes, VideoEncoderReadyToUse
                            // stays false and hot keys fall back to screenshots.
                            l_oError = m_VideoRecordingDownloadManager.AsynchronousDownloadVideoEncoder(m_VideoRecordingSettings.VideoEncoderDownloadInterval);
                            if (false == l_oError.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to start to download video encoder file");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                l_oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_oError;
        }
        /// <summary>
        /// /// Create init CreateProcessAsUser Unmanaged interface
        /// </summary>
        /// <returns></returns>
        protected bool InitCreateProcessAsUserInterface()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            bool bRet = true;
            // The utility comes from the CSingleton factory. If its Init fails, the field is reset
            // to null so Dispose skips it and the caller reports
            // SAHW_ERR_INIT_CREATE_PROCESS_AS_USER_LIBRARY.
            m_oCreateProcessInSessionInterface = CSingleton<CreateProcessInSessionUtility>.CreateInstance();
            if (false == m_oCreateProcessInSessionInterface.Init().Success)
            {
                Log4cplus.ERROR_LogMessage("Error: Failed to init create process in session interface");
                bRet = false;
                m_oCreateProcessInSessionInterface = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }
        /// <summary>
        /// Init Pipe Library and create Named Pipe to communicate with user sessions.
        /// </summary>
        /// <returns></returns>
        protected bool InitUnmangedNamePipeUtility()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            bool bRet = true;
            // On failure the field is set to null. Start checks this field and refuses to go
            // online while it is null.
            m_oUnmangedNamePipeUtility = CSingleton<UnmanagedNamePipeUtility>.CreateInstance();
            if (false == m_oUnmangedNamePipeUtility.Init().Success)
            {
                bRet = false;
                Log4cplus.ERROR_LogMessage("Error: Failed to init unmanaged pipe utility");
                m_oUnmangedNamePipeUtility = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;

        }

        /// <summary>
        /// Init stop event and the work thread
        /// </summary>
        /// <returns></returns>
        protected bool InitThreads()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRet = true;

            // create the two main event stop and new hot key connection
            m_StopEvent = new AutoResetEvent(false);
            m_NewPipeConnectEvent = new AutoResetEvent(false);
            // Create the working thread
            m_oWorkingThread = new Thread(Run);
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;

        }


        /// <summary>
        /// Create a temp folder where the hootkey is keeping the image of the user desktop
        /// before he is sending it to the server.
        /// </summary>
        /// <returns></returns>
        protected bool CreateCaptureDesktopImageFolder()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRet = true;
            try
            {
                // The folder sits next to the executing assembly. An exception here, for example
                // from a path that cannot be created, makes InitInternalHandler fail with
                // SAHW_ERR_INIT_HOT_KEY_THRED.
                m_szCaptureDesktopFolderPath = Path.Combine(Path.GetDirectoryName (Assembly.GetExecutingAssembly().Location), "CaptureDesktopImage");
                if (false == Directory.Exists(m_szCaptureDesktopFolderPath))
                {
                    Directory.CreateDirectory(m_szCaptureDesktopFolderPath);
                }
            }catch (Exception Ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message));
                bRet = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;

        }

        /// <summary>
        /// Read the session overloading interval from the handler properties,
        /// falls back to the default value when missing or invalid.
        /// </summary>
        /// <param name="a_oConfig">Handler configuration</param>
        /// <returns>True if the property holds a valid number</returns>
        protected bool ReadSessionOverloadingProperty(HandlerConfig a_oConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRet = true;
            string szValue = null;
            try
            {
                // When the property lookup fails, the text "3" is substituted, so a missing
                // property still parses and the method returns true.
                if (false == ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), a_oConfig.Name, PROPERTY_SESSION_OVERLOADING_INTERVAL_VALUE_IN_SECONDS, ref szValue).Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to get property value {0}", PROPERTY_SESSION_OVERLOADING_INTERVAL_VALUE_IN_SECONDS));
                    szValue = DEFAULT_HOT_KEY_CLICK_TIMEOUT.ToString();
                }

                // An empty or null value is also replaced by the default text before parsing.
                if (true == string.IsNullOrEmpty(szValue))
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: There is values in the property {0}", PROPERTY_SESSION_OVERLOADING_INTERVAL_VALUE_IN_SECONDS));
                    szValue = DEFAULT_HOT_KEY_CLICK_TIMEOUT.ToString();
                }

                // TryParse writes straight into the field. For example, "5" gives 5 seconds and
                // true. "abc" makes TryParse fail, the field is reset to 3 below, and the method
                // returns false.
                bRet = int.TryParse(szValue, out m_iSessionOverloadingIntervalValueInSeconds);
                if (false == bRet)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: The value of the property {0} is not a number {1}", PROPERTY_SESSION_OVERLOADING_INTERVAL_VALUE_IN_SECONDS, szValue));
                    m_iSessionOverloadingIntervalValueInSeconds = DEFAULT_HOT_KEY_CLICK_TIMEOUT;
                }
            }
            catch (Exception Ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message));
                bRet = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }

        /// <summary>
        /// Read the submit URL from the handler properties,
        /// when it is empty the server URL is used.
        /// </summary>
        /// <param name="a_oConfig">Handler configuration</param>
        /// <returns>True if the submit URL was set</returns>
        protected bool ReadSubmitURLProperty(HandlerConfig a_oConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRet = true;
            string szValue = null;
            AgentConfig l_oAgentConfig = null;
            // The URL is cleared first, so a failed read leaves it empty rather than holding a
            // stale value.
            m_szSubmitURL = string.Empty;
            try
            {
                l_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                if (false == ConfigurationHelper.GetPropertiesValue(l_oAgentConfig, a_oConfig.Name, "SubmitURL", ref szValue).Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to get properties value {0}", "SubmitURL"));
                    bRet = false;
                }
                else if (true == string.IsNullOrEmpty(szValue))
                {
                    // An empty SubmitURL property falls back to the agent's server URL followed by
                    // a slash and Login.jsp, and the method still returns true.
                    m_szSubmitURL = string.Format("{0}/{1}", l_oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.URL, "Login.jsp");
                    Log4cplus.WARN_LogMessage(string.Format("Warning: The properties {0} not have value, setting submit url value as the same as fenberex server {1}", "SubmitURL", m_szSubmitURL));
                }
                else
                {
                    m_szSubmitURL = szValue;
                    Log4cplus.INFO_LogMessage(string.Format("Info: Submit URL value: {0}", m_szSubmitURL));
                }
            }
            catch (Exception Ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message));
                bRet = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }

        /// <summary>
        /// Release the unmanaged pipe library if it was loaded
        /// </summary>
        protected void FreeLibraryResources()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // The handle is reset to zero after freeing. Stop and Dispose can then both call this
            // method without freeing the same handle twice.
            if (m_hPipeLibrary != System.IntPtr.Zero)
            {
                ExternCalls.FreeLibrary(m_hPipeLibrary);
                m_hPipeLibrary = System.IntPtr.Zero;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Loop on the pipe communaction and reading the session id ID as DWORD
        /// and send it to create process with appropriate session ID
        /// Loop untill recive stop event
        /// </summary>
        protected void Run()
        {
            // Worker thread body started by Start. It processes every queued pipe handle without
            // blocking, and waits on the two events only when the queue is empty.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            // WaitAny reports the lowest signalled index, so a new connection wins over stop when
            // both are set. Only the event that satisfied the wait is reset, so the stop event
            // stays signalled for the next wait.
            WaitHandle[] lstWaitHandle = { m_NewPipeConnectEvent, m_StopEvent };
            IntPtr l_PipeObject = System.IntPtr.Zero;
            do
            {
                if (m_pHotKeyNamePipeServer.QueueCount == 0)
                {
                    switch (WaitHandle.WaitAny(lstWaitHandle))
                    {
                        // In a do-while loop, continue jumps to the while condition. After a
                        // wake-up the loop re-checks m_bIsHotKeyThreadOnLine and then the queue
                        // count.
                        case 0://  "New Connection Established

                            Log4cplus.INFO_LogMessage("New pipe communication Established");
                            continue;
                        // Stop clears m_bIsHotKeyThreadOnLine before it sets this event, so the
                        // condition check that follows ends the loop.
                        case 1://  "Stop"
                            Log4cplus.INFO_LogMessage("Pipe stop event communication accepted");
                            continue;
                        default:
                            continue;
                    }
                }


                // The handle is passed by reference. ProcessingHotKeyEvent releases it and sets it
                // back to zero whether processing succeeds or not.
                l_PipeObject = m_pHotKeyNamePipeServer.Dequeue;

                l_oError = ProcessingHotKeyEvent(ref l_PipeObject);
                if(l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to process image capture event");
                }
                // ---- Loop on hot pipe events
            } while (m_bIsHotKeyThreadOnLine == true);
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Process the event that is recived from the handler pipe.
        /// </summary>
        /// <param name="a_PipeObject">Handler to the opend pipe</param>
        /// <returns>Error object indecating of the error occured</returns>
        protected Error.Error ProcessingHotKeyEvent(ref IntPtr a_PipeObject)
        {
            // Handles one pipe connection: it reads the session ID, registers a task for that
            // session, optionally captures the desktop, and then submits a screenshot or starts
            // the video callback chain. The pipe handle is released in the finally block on every
            // path.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            uint l_dwSessionId = 0;
            try
            {

                l_oError = ReadSessionIDFromPipe(a_PipeObject, ref l_dwSessionId);
                if(false == l_oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to read session id from pipe");
                }
                else
                {

                    // The task must be registered before any capture or submit step, because later
                    // steps and callbacks look up the session's entry in m_HotKeyEventManager by
                    // its session ID.
                    l_oError = m_HotKeyEventManager.RegistrationNewTask(l_dwSessionId, m_VideoRecordingSettings);
                    if(false == l_oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to registration new hotkey task");
                    }
                    else
                    {
                        // When the agent is disabled, the capture is skipped and l_oError still
                        // holds the registration's success. IsVideoRecordingLocallyEnabled also
                        // returns false in that state, so the screenshot submit is invoked without
                        // a new capture.
                        if (false == ManagedToolLib.IsAgentDisabled())
                        {
                            l_oError = m_SubmitScreenshotManager.CreateProcessToCaptureUserDesktop(l_dwSessionId);
                            if (false == l_oError.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed capture user desktop into image");
                            }
                        }

                        if (true == l_oError.Success)
                        {
                            Log4cplus.Persistent_LogMessage(string.Format("Start processing new hotkey for request: session ID {0}", l_dwSessionId));

                            // The screenshot path ends here. The video path continues
                            // asynchronously in ServerSessionIDCallback, which receives the
                            // server's reply.
                            if(IsVideoRecordingLocallyEnabled(l_dwSessionId) == false)
                            {
                                Log4cplus.INFO_LogMessage("The video recording is not enabled the agent will use screenshot method");
                                m_SubmitScreenshotManager.InvokeSubmitScreenshot(l_dwSessionId);
                            }
                            else
                            {
                                // A failure to show the loading notification is only logged, and
                                // the server session request is still sent.
                                l_oError = LaunchLoadingNotification(l_dwSessionId);
                                if (false == l_oError.Success)
                                {
                                    Log4cplus.ERROR_LogMessage("Failed to show loading notification");
                                }
                                // Request the server session ID before starting the video recording
                                m_SubmitScreenshotManager.GetServerSessionID(l_dwSessionId, new PostFinalizeOperationDelegate(ServerSessionIDCallback));
                            }
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                l_oError.SetError(Ex);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }
            finally
            {
                try
                {
                    // Release the opend pipe if it was opend
                    if (a_PipeObject != System.IntPtr.Zero)
                    {
                        // The pipe handle is released even when reading, registering or capturing
                        // failed or threw. Clearing the reference then tells Run that the handle
                        // is gone.
                        m_oUnmangedNamePipeUtility.ReleaseResources(a_PipeObject);
                        a_PipeObject = IntPtr.Zero;
                    }
                }
                catch(Exception Ex)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred when try to build proccesses inverntory, System error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message));
                }

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_oError;
        }

        /// <summary>
        /// Recived the data from the request command must containe XML string with encorce sessionID
        /// </summary>
        /// <param name="ReturnedRefData"></param>
        /// <param name="a_bWasPostSuccess"></param>
        /// <returns></returns>
        protected bool ServerSessionIDCallback(object ReturnedRefData, bool a_bWasPostSuccess, object a_Sender)
        {
            // First link of the video chain, called with the server's reply to the session ID
            // request. On success it stores the server session ID in the session's task entry and
            // asks whether video is enabled on the server. On any failure the session's task is
            // unregistered and false is returned.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            ImplPostStructureEx l_ImplPostStructureEx = null;
            string szResponseData = null;
            StringReader l_StringReader = null;
            try
            {
                szResponseData = (string)ReturnedRefData;
                l_ImplPostStructureEx = (ImplPostStructureEx)a_Sender;
                // parse the XML data /
                if (a_bWasPostSuccess == false)
                {
                    l_oError.SetError(eSAEnumerationsError.SAHW_ERR_INTERNAL, "Failed to get token hot-key value from FenbeRex server");
                    Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
                    
                   
                }
                else
                {
                    l_StringReader = new StringReader(szResponseData);
                    XmlSerializer l_XmlSerializer = new XmlSerializer(typeof(messageType));
                    // DTD processing is prohibited and no resolver is set, so the server's reply
                    // is parsed without loading a DTD or any external resource.
                    XmlReaderSettings l_XmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    // The reply must deserialize to messageType, and its body item must be a
                    // statusType. Any other shape throws an exception, which is caught below and
                    // unregisters the task.
                    statusType l_messageType = (statusType)((messageType)l_XmlSerializer.Deserialize(XmlReader.Create(l_StringReader, l_XmlReaderSettings))).body.Item;

                    // The indexer returns the entry registered in ProcessingHotKeyEvent. Its
                    // statusMessage becomes the server session ID for the later video steps.
                    m_HotKeyEventManager[l_ImplPostStructureEx.SessionID].ServerSessionID = l_messageType.statusMessage;

                    // Send request to check if the video rcording is enabled int he master servir
                    Log4cplus.INFO_LogMessage("The video recording is local enabled need to send confirmation from the server that is been enable");
                    SendRequestIsVideoRecordingEnabledInServerSide(l_ImplPostStructureEx.SessionID);
                }
            }
            catch(Exception Ex)
            {
                l_oError.SetError(Ex);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
                if(szResponseData != null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Server response: {0}", szResponseData));
                }
            }
            finally
            {
                if (l_oError.Success == false)
                {
                    // This is the only cleanup on the failure paths of this callback. No
                    // screenshot fallback is invoked here.
                    m_HotKeyEventManager.UnRegistrationTask(l_ImplPostStructureEx.SessionID);
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_oError.Success;
        }

        /// <summary>
        /// Will read the session ID form the pipe
        /// requed to send the name pile handler that connect to the agent side.
        /// </summary>
        /// <param name="a_PipeObject"></param>
        /// <returns></returns>
        protected Error.Error ReadSessionIDFromPipe(IntPtr a_PipeObject, ref uint a_dwSessionID)
        {
            // Reads exactly sizeof(uint), which is four bytes, from the pipe into unmanaged memory
            // and converts them to a session ID. For example, on a little-endian machine the bytes
            // 02 00 00 00 give session 2.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            IntPtr l_ReceivedData = System.IntPtr.Zero;
            byte[] l_Data = null;
            try
            {
                // The buffer is allocated unmanaged because ReadFromPipe fills a raw pointer. The
                // finally block frees it on every path, including a failed read.
                l_ReceivedData = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(uint));
                l_Data = new byte[sizeof(uint)];
                l_oError = m_oUnmangedNamePipeUtility.ReadFromPipe(a_PipeObject, l_ReceivedData, sizeof(uint));
                if (false == l_oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Error in read session id from pipe");
                }
                else
                {
                    System.Runtime.InteropServices.Marshal.Copy(l_ReceivedData, l_Data, 0, l_Data.Length);
                    // BitConverter uses the machine's byte order, so the sender has to write the
                    // DWORD in the same order.
                    a_dwSessionID = System.BitConverter.ToUInt32(l_Data, 0);
                }
            }
            catch (System.Exception Ex)
            {
                l_oError.SetError(Ex);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());

            }
            finally
            {
                if (System.IntPtr.Zero != l_ReceivedData)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(l_ReceivedData);
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_oError;
        }

        /// <summary>
        /// Chack loca if the vidoe recorsing is enabled 
        /// </summary>
        /// <param name="a_SessionID">sessID</param>
        /// <returns>Retrun if the loca video ricording is enabled</returns>
        protected bool IsVideoRecordingLocallyEnabled(uint a_SessionID)
        {
            // Video is chosen only if all four checks pass: the video ticket is enabled in the
            // config, the OS version check succeeds, the agent is not disabled, and the encoder is
            // ready. The first check that fails sets the result to false.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = false;
            HotKeyEventNotificationData l_HotKeyEventNotificationData = m_HotKeyEventManager[a_SessionID];


            // Check if the configration file video ticket model eneallebd

            if (false == m_VideoRecordingSettings.EnabledVideoTicket)
            {
                bResult = false;
            }
            else if (false == FenbeRex.ZendaNex.SystemTools.IsWindowsVersionOrGreater(6, 0, 2))
            {
                //The current operating system does not support video encoding.
                Log4cplus.INFO_LogMessage("The Current operating system does not support video recording");
                bResult = false;
            }
            else if(true == ManagedToolLib.IsAgentDisabled())
            {
                bResult = false;
            }
            else if(false == m_VideoRecordingDownloadManager.VideoEncoderReadyToUse)
            {
                bResult = false;
            }
            else
            {
                bResult = true;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }


        /// <summary>
        /// Send Request for the server to check if the video recording enable on the server side as part of the configuraiton miserly.
        ///  
        /// </summary>
        /// <param name="a_SeesionID"></param>
        protected void SendRequestIsVideoRecordingEnabledInServerSide(uint a_SeesionID)
        {
            // Second link of the video chain. It wraps the session ID in a request and sets
            // IsVideoRecordingInServerSideEnableCallback as its response callback before handing
            // it to Notify with the SAHW_SEND_VIDEO_RECORDING_ENABLED event.
            Log4cplus.DEBUG_LogMessage("Enter");
            object o = null;
            o = new RequestIsVideoTicketEnabled()
            {
                SeesionID = a_SeesionID,
                ResponseCallback = IsVideoRecordingInServerSideEnableCallback
            };
            Notify(eSAHWEventID.SAHW_SEND_VIDEO_RECORDING_ENABLED, ref o);
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected bool IsVideoRecordingInServerSideEnableCallback(object a_obj, bool a_bWasPostSuccess, object a_Sender)
        {
            // Handles the server's answer to the video-enabled request. Only a successful post
            // whose body equals "true" in any letter case continues to the translation request. A
            // failed post or any other body falls back to a screenshot submit for the session.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            ImplPostStructureEx l_ImplPostStructureEx = null;
            string szResponse = null;
            try
            {
                szResponse = (string)a_obj;
                l_ImplPostStructureEx = (ImplPostStructureEx)a_Sender;
                // Both sides are upper-cased, so "true", "True" and "TRUE" all match. A body with
                // extra whitespace, or any other text, does not match.
                if ((true == a_bWasPostSuccess) && (szResponse.ToUpper() == bool.TrueString.ToUpper()))
                {
                    // Need to send request to get the translation strings
                    SendRequestForTranslationStrings(l_ImplPostStructureEx.SessionID);
                }
                else
                {
                    // The video recording is missing in the server let do it as plane screenshot
                    m_SubmitScreenshotManager.InvokeSubmitScreenshot(l_ImplPostStructureEx.SessionID);
                }
            }
            catch (System.Exception Ex)
            {
                l_oError.SetError(Ex);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_oError.Success;
        }

        protected void SendRequestForTranslationStrings(uint a_SeesionID)
        {
            // Third link of the video chain. It builds the translation request bytes and sends
            // them through Notify with TranslationStringsCallback as the response callback. If the
            // request cannot be built, it submits a screenshot instead.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            byte[] l_abtTranslationRequtest = null;
            Object o = null;
            l_oError = m_VideoRecordingManager.BuildTranslationRequest(ref l_abtTranslationRequtest);
            if (false == l_oError.Success)
            {
                Log4cplus.ERROR_LogMessage("Failed to build translation string request");
                m_SubmitScreenshotManager.InvokeSubmitScreenshot(a_SeesionID);
            }
            else
            {
                // The same request type as the enabled check is reused here, this time with
                // RequestData carrying the serialized translation request.
                o = new RequestIsVideoTicketEnabled()
                {
                    SeesionID = a_SeesionID,
                    RequestData = l_abtTranslationRequtest,
                    ResponseCallback = TranslationStringsCallback
                };
                Notify(eSAHWEventID.SAHW_SEND_VIDEO_RECORDING_TRANSLATIONS, ref o);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected bool TranslationStringsCallback(object a_obj, bool a_bWasPostSuccess, object a_Sender)
        {
            // Last link of the video chain. A successful reply, passed as a string, is handed to
            // the video recording manager to launch recording in the user session. A failed post
            // or a failed launch falls back to a screenshot submit.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            ImplPostStructureEx l_ImplPostStructureEx = null;
            string szResponse = null;
            try
            {

                szResponse = (string)a_obj;
                l_ImplPostStructureEx = (ImplPostStructureEx)a_Sender;
                if (a_bWasPostSuccess == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed receive translation strings from the server");
                    m_SubmitScreenshotManager.InvokeSubmitScreenshot(l_ImplPostStructureEx.SessionID);
                }
                else
                {
                    l_oError = m_VideoRecordingManager.LaunchVideoRecordingToUserSession(l_ImplPostStructureEx.SessionID, szResponse);
                    if(false == l_oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to launch video recording to user session");
                        m_SubmitScreenshotManager.InvokeSubmitScreenshot(l_ImplPostStructureEx.SessionID);
                    }
                    else
                    {
                        // here we are disable the notification icon 
                        // becuse if it apear the video recording on master screen will look as somthing is not right.
                        // so will disabe it for now.
                        CSingleton<SessionsManager>.CreateInstance().CloseNotificationByType(eNotificationTypes.eShowLoadingNotification);
                    }
                }
            }
            catch (System.Exception Ex)
            {
                l_oError.SetError(Ex);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_oError.Success;
        }

        protected Error.Error LaunchLoadingNotification(uint a_SeesionID)
        {
            // Shows the loading notification in the user's session while the video chain runs. The
            // success callback only logs, and the failure callback unregisters the session's task.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            NotificationImp l_oNotification = null;
            ShowLoadingNotificationData l_oLoadingData = null;
            try
            {
                l_oLoadingData = new ShowLoadingNotificationData();
                l_oLoadingData.SessionID = a_SeesionID;

                l_oNotification = new NotificationImp();
                l_oNotification.NotificationType = eNotificationTypes.eShowLoadingNotification;


                l_oNotification.SuccessCallback += LaunchLoadingSuccessCallBack;

                l_oNotification.FailureCallBack += LaunchLoadingFailureCallBack;

              
                // Toast notifications are turned off, so only the loading notification data is
                // sent to the session.
                l_oNotification.EnableToastNotifications = false;
                l_oNotification.ShowLoadingNotificationData = l_oLoadingData;
                // Convert.ToInt32 throws OverflowException for session IDs above int.MaxValue. The
                // catch turns that into the returned error instead of showing the notification.
                l_oError = CSingleton<SessionsManager>.CreateInstance().ShowNotification(Convert.ToInt32(a_SeesionID), l_oNotification);
                if (false == l_oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to show Loading notification");
                }
            }
            catch (Exception Ex)
            {
                l_oError.SetError(Ex);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_oError;
        }

        protected void LaunchLoadingSuccessCallBack(INotification a_INotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected void LaunchLoadingFailureCallBack(INotification a_INotification)
        {
            // Called when the loading notification fails. It logs an error and then unregisters
            // the session's task, taking the session ID from the notification's HotKeyEventData.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_oError = new Error.Error();
            HotKeyEventNotificationData l_oHotKeyNotifiationData = null;
            try
            {
                l_oHotKeyNotifiationData = ((NotificationImp)a_INotification).HotKeyEventData;
                l_oError.SetError(0, "The loading event ended unexpectedly");
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }
            catch (Exception Ex)
            {
                l_oError.SetError(Ex);

                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }finally
            {
                m_HotKeyEventManager.UnRegistrationTask(l_oHotKeyNotifiationData.SessionID);
            }
            
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion

        #region Handler functions override

        /// <summary>
        /// Init Function
        /// </summary>
        /// <returns></returns>
        public override FenbeRex.BelveRex.eSAEnumerationsError Init()
        {
            // Runs the whole setup once. A second call while installed returns
            // SAHW_ERR_ALREADY_INITIALIZED. Because Stop clears m_bIsInstall, Init can run again
            // after Stop and rebuild the events, the thread and the pipe server.
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig l_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig l_oHandlerConfig = null;

            if (m_bIsInstall == true)
            {
                eError = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
            }
            else
            {
                // The handler's configuration is found by the fixed name "HotKeyHandler". The
                // property reads, video settings and Start all use this same entry.
                l_oHandlerConfig = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.FindHandler("HotKeyHandler", l_oAgentConfig);
                if (null == l_oHandlerConfig)
                {
                    FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Error: missing handler from config file :{0}", "HotKeyHandler"));
                    eError = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                }
                else
                {
                    eError = InitInternalHandler(l_oHandlerConfig);
                    if (eError != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: init internal handler failed: {0}", Enum.GetName(typeof(eSAEnumerationsError), eError)));
                    }
                    else
                    {
                        m_bIsInstall = true;
                    }
                }
            }

            // The final code is stored in m_eInitLastError on every path, including the
            // already-initialised case.
            m_eInitLastError = eError;
            return eError;
        }

        /// <summary>
        /// Enable implement from IHANDLER
        /// </summary>
        /// <param name="_Enable"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override bool Enable(bool _Enable, long ID)
        {
            // Every call throws, so callers must not use Enable to toggle this handler.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// isInstall implement from IHANDLER
        /// </summary>
        /// <returns></returns>
        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
            // Reports SAHW_WARNING_HANDLER_NOT_INSTALL until Init has succeeded, and again after
            // Stop.
            if (m_bIsInstall == false)
            {
                eError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eError;
        }

        /// <summary>
        /// Start implement from IHANDLER
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            // Goes online only if the pipe utility was created, the handler is in the config and
            // its Enable value is non-zero. It returns the resulting online flag, and a call while
            // already online just returns true.
            Log4cplus.DEBUG_LogMessage("Enter");
            AgentConfig l_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig l_oHandlerConfig = null;

            if (null == m_oUnmangedNamePipeUtility)
            {
                m_bIsHotKeyThreadOnLine = false;
                Log4cplus.ERROR_LogMessage("Error: Failed to LoadAgentConfig Pipe Library");
            }
            else
            {
                l_oHandlerConfig = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.FindHandler("HotKeyHandler", l_oAgentConfig);
                if (null == l_oHandlerConfig)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Can not find handler in config file {0}", "HotKeyHandler"));
                    m_bIsHotKeyThreadOnLine = false;
                }
                else if (l_oHandlerConfig.Enable == 0)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: The handler in not  enable {0}", "HotKeyHandler"));
                    m_bIsHotKeyThreadOnLine = false;
                }
                else
                {
                    // The flag is set before the thread starts, because Run's do-while checks it
                    // after each pass. The worker thread starts before the pipe server, so it is
                    // already waiting when the server signals a new connection.
                    if (m_bIsHotKeyThreadOnLine == false)
                    {
                        m_bIsHotKeyThreadOnLine = true;
                        m_oWorkingThread.Start();
                        m_pHotKeyNamePipeServer.Start();
                    }
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bIsHotKeyThreadOnLine;
        }

        /// <summary>
        /// Stop All Threads and release library implement form IHANDLER
        /// </summary>
        public override void Stop()
        {
            // Shuts down in a fixed order. First it clears both flags and signals the stop event
            // so Run exits, frees the pipe library, and joins or aborts the worker thread. Then it
            // stops the pipe server in its own try block, and finally stops the encoder download.
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                m_bIsInstall = false;
                m_bIsHotKeyThreadOnLine = false;
                // Close thr thread
                m_StopEvent.Set();
                // Release the Unmanaged library
                FreeLibraryResources();

                // The join runs only when the thread state is exactly Running. A thread blocked in
                // WaitAny reports WaitSleepJoin and is left to end on the stop event.
                if ((null != m_oWorkingThread) && (m_oWorkingThread.ThreadState == ThreadState.Running))
                {
                    // The thread gets one second to finish its current handle before it is
                    // aborted.
                    if (false == m_oWorkingThread.Join(1000))
                    {
                        m_oWorkingThread.Abort();
                        Log4cplus.INFO_LogMessage(string.Format("Error: Working thread was abort"));
                    }
                }
            }
            catch (Exception Ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message));
            }

            try
            {
                // The pipe server is stopped in a separate try block, so an exception while
                // stopping the thread does not skip it.
                if (false == m_pHotKeyNamePipeServer.Stop())
                {
                    Log4cplus.INFO_LogMessage(string.Format("Error: Failed to stop hot key name pipe server"));
                }
            }
            catch (Exception Ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message));
            }

            m_VideoRecordingDownloadManager.Stop();


            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// InvokeAction implement form IHANDLER
        /// </summary>
        /// <param name="iOpcode"></param>
        /// <param name="pData"></param>
        /// <param name="pResultData"></param>
        /// <returns></returns>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
            // No opcode is handled. Once installed, every opcode is logged and answered with
            // SAHW_ERR_UNKNOWN_HW_TYPE.
            if (false == m_bIsInstall)
            {
                eError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(string.Format("Error: The handler {0} not install", "HotKeyHandler"));
            }
            else
            {
                Log4cplus.ERROR_LogMessage(string.Format("ERROR: Unknown type of  iopcode: {0} in  HotKey handler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                eError = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eError;
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// IDisposable
        /// </summary>
        public void Dispose()
        {
            // Disposes the process-in-session utility if Init created it, and frees the pipe
            // library handle. FreeLibraryResources zeroes the handle, so running it after Stop
            // does nothing more.
            Log4cplus.DEBUG_LogMessage("Enter");
            if (m_oCreateProcessInSessionInterface != null)
            {
                m_oCreateProcessInSessionInterface.Dispose();
            }
            FreeLibraryResources();
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion
    }
}
