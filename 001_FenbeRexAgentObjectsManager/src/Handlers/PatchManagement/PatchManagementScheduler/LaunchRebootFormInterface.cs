/*
 * Shows a reboot prompt to a user in another session and collects that user's answer. First a
 * RebootFormLayout of strings is built from the server's patch reboot settings, with title headers
 * read from the agent configuration and hard-coded English text as a fallback. Then a helper
 * executable is started in the target session with a randomly named pipe on its command line, and
 * the layout is sent to it through LaunchRebootPopupUtility. A loop waits on a stop event and a
 * query event until the popup ends or a stop is requested, and the reply is then parsed into a
 * selection and a number. The expected order is Init, InitRebootStringsFromServer,
 * InvokeRebootForm, HandleCommunication, ParserClientResponse and Dispose. Notify runs alongside
 * that order and wakes the loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;

using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler
{
    /// <summary>
    /// Acts as an observer so that outside events can wake the communication loop, and owns the
    /// popup utility that Dispose releases.
    /// </summary>
    public class LaunchRebootFormInterface : IObserver, IDisposable
    {
        /// <summary>
        /// Holds the user's choice as parsed by ParserClientResponse. It starts as
        /// desicion_Canceled and goes back to that value on every parse failure.
        /// </summary>
        public RebootFormLayout.eEndUserSelection EndUserSelection
        {
            get
            {
                return this.m_eEndUserSelection;
            }
            set
            {
                this.m_eEndUserSelection = value;
            }
        }
        /// <summary>
        /// Holds the second field of the user's reply, parsed as a float. It is -1 before any reply
        /// and whenever the reply is missing or invalid.
        /// </summary>
        public float RebootSubValue
        {
            get
            {
                return this.m_iRebootSubValue;
            }
            set
            {
                this.m_iRebootSubValue = value;
            }
        }
        /// <summary>
        /// Holds the handle at index 0 of HandleCommunication's wait array. That array is built
        /// when the method starts, so replacing this event during a wait leaves the loop waiting on
        /// the old one.
        /// </summary>
        public AutoResetEvent StopEvent
        {
            get
            {
                return this.m_pStopEvent;
            }
            set
            {
                this.m_pStopEvent = value;
            }
        }
        /// <summary>
        /// Set by InvokeRebootForm from the process ID returned for the helper executable that it
        /// launched.
        /// </summary>
        public Process SessionProcess
        {
            get
            {
                return this.m_oSessionProcess;
            }
            set
            {
                this.m_oSessionProcess = value;
            }
        }
        #region Fields

        /// <summary>
        /// The first and third constants are property keys read from the "PatchManagementHandler"
        /// section. The other two are the titles used when those keys are empty.
        /// </summary>
        private const string REBOOT_SETTING_MESSAGE_HEADER = "RebootSettingMessageHeader";
        private const string DEFAULT_REBOOT_SETTINGT_HEADER_IN_TITLE_TEXT = "Reboot Settings";
        private const string REBOOT_NOTIFICATION_MESSAGE_HEADER = "RebootNotificationMessageHeader";
        private const string DEFAULT_REBOOT_NOTIFICATION_HEADER_IN_TITLE_TEXT = "Reboot Notification";

        /// <summary>
        /// Created by Init and set by Notify. It is index 1 in the wait array, so a signal leads to
        /// a status query to the helper.
        /// </summary>
        protected AutoResetEvent m_oQueryRebootFormEvent;
        /// <summary>
        /// Written by the loop on each wake-up and also by Notify. The second switch in
        /// HandleCommunication acts on this value.
        /// </summary>
        protected eSessionManagementCommands m_eSessionManagementCommands;
        /// <summary>
        /// Makes a second call to Init a logged no-op that returns true.
        /// </summary>
        protected bool m_bIsInitialized;

        protected AutoResetEvent m_pStopEvent;
        protected AutoResetEvent m_Current;

        /// <summary>
        /// A new instance is made on each InvokeRebootForm call. Every pipe exchange and the parse
        /// of the user's reply go through it.
        /// </summary>
        protected LaunchRebootPopupUtility m_oLaunchRebootPopupUtility;
        protected CreateProcessInSessionUtility m_oCreateProcessInSessionUtility;

        protected Process m_oSessionProcess;

        /// <summary>
        /// A copy of the client response, taken when the helper reports "ProcessExit".
        /// </summary>
        protected string m_ClientReplay;
        protected object m_pSynchronizationObject;

        /// <summary>
        /// Built by InitRebootStringsFromServer and handed to the popup utility as a reference, so
        /// it must be complete before InvokeRebootForm runs.
        /// </summary>
        protected RebootFormLayout m_pRebootFormLayout;

        /// <summary>
        /// These defaults mean "cancelled, no value" until a valid reply is parsed.
        /// </summary>
        protected RebootFormLayout.eEndUserSelection m_eEndUserSelection = RebootFormLayout.eEndUserSelection.desicion_Canceled;
        protected float m_iRebootSubValue = -1;
        #endregion

        /// <summary>
        /// Returns true on success or on a repeated call. It returns false if the session-process
        /// utility fails to initialise or an exception occurs, and in both cases the wait events
        /// are left unset.
        /// </summary>
        public bool Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool m_bRetValue = true;
            try
            {
                if (this.m_bIsInitialized)
                {
                    string szMsg = string.Format("Warning: the object already initialized");
                    Log4cplus.WARN_LogMessage(szMsg);
                    goto Exit;
                }

                // The synchronisation object is created once here and only on the first successful
                // path.
                this.m_pSynchronizationObject = new object();

                // The utility is a shared singleton, so any other users of CSingleton see the same
                // instance.
                this.m_oCreateProcessInSessionUtility = CSingleton<CreateProcessInSessionUtility>.CreateInstance();
                m_bRetValue = this.m_oCreateProcessInSessionUtility.Init();
                if (!m_bRetValue)
                {
                    m_bRetValue = false;
                    Log4cplus.ERROR_LogMessage("Error: Failed to init create process in session utility");
                    // Clearing the field keeps a failed utility from being used, and control jumps
                    // past the event creation.
                    this.m_oCreateProcessInSessionUtility = null;
                    goto Exit;
                }
                // Both events are auto-reset, so each Set wakes a single WaitAny and then clears
                // itself.
                this.m_pStopEvent = new AutoResetEvent(false);
                this.m_oQueryRebootFormEvent = new AutoResetEvent(false);
                this.m_bIsInitialized = true;
            }
            catch(Exception Ex)
            {
                string szMsg = string.Format("Exception Occurred System Error {0}, System Description {1})", Marshal.GetLastWin32Error(), Ex.Message);
                Log4cplus.ERROR_LogMessage(szMsg);
                m_bRetValue = false;
            }

        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bRetValue;
        }

        /// <summary>
        /// Replaces the current layout with a new one filled for the requested layout type. Missing
        /// header configuration is only a warning, while an unknown layout or a failed message
        /// build returns false.
        /// </summary>
        public bool InitRebootStringsFromServer(RebootFormLayout.RebootLayout a_eRebootLayout, setPatchRebootSetting a_pPatchRebootSetting)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool m_bRetValue = true;
            // Nulling the field first means an exception later in the method leaves either null or
            // a partly filled layout.
            this.m_pRebootFormLayout = null;
            int iArrayLeangth = 0;
            string szMsg = string.Empty;
            string szTempString= string.Empty;
            string m_szAdministratorMsg = string.Empty;
		    string szLocalTextMessage = string.Empty;
          
            try
            {
                this.m_pRebootFormLayout = new RebootFormLayout();
                this.m_pRebootFormLayout.RTL = a_pPatchRebootSetting.notificationRebootRightToLeft; 
                this.m_pRebootFormLayout.RebootLayoutType = a_eRebootLayout;
                switch(a_eRebootLayout)
                {
                // The command layout takes its button and label strings from the server, or from
                // the built-in defaults when the server array is too short.
                case RebootFormLayout.RebootLayout.RebootCommendLayout:
                    {
                        this.m_pRebootFormLayout.CloseString = a_pPatchRebootSetting.notificationRebootOk;
                        m_bRetValue = ReadRebootSettingConfigurationValues();
		                if (!m_bRetValue)
		                {
			                szTempString = string.Format("Warning:Patch Management, Failed to in ReadRebootSettingConfigurationValues");
			                Log4cplus.ERROR_LogMessage(szTempString);
			                // Failing to read the header is logged and then ignored, so the form
			                // still opens with whatever header was set.
			                m_bRetValue = true;
		                }
                        
                        // The array must hold at least one entry per enum name, because each label
                        // is read by enum value. For example, with eight names a seven-entry array
                        // falls back to the defaults, and extra entries are ignored.
                        iArrayLeangth = Enum.GetNames(typeof(RebootFormLayout.eNotificationRebootMessagesIndex)).Length;
                        if (a_pPatchRebootSetting.notificationRebootMessages != null && a_pPatchRebootSetting.notificationRebootMessages.Length >= iArrayLeangth)
                        {
                            this.m_pRebootFormLayout.RebootNowString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.RebootNow];
                            this.m_pRebootFormLayout.RemindInString =a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.RemindInTitle];
                            this.m_pRebootFormLayout.RemindeMinutesString =a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.RemindeMinutes];
                            this.m_pRebootFormLayout.RestartAtString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.RestartAt];
                            this.m_pRebootFormLayout.DontBotherString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.DonotBotherMe];
                            this.m_pRebootFormLayout.RemindeHourString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.RemindeHour];
                            this.m_pRebootFormLayout.RemindeHoursString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.RemindeHours];
                            this.m_pRebootFormLayout.MessageString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.RebootMessage];
                        }
                        else
                        {
                            szMsg = string.Format("Error: Notification reboot messages array is not valid using default values");
                            Log4cplus.ERROR_LogMessage(szMsg);
                            // The default builder allocates a brand-new layout. RTL becomes false,
                            // CloseString becomes "Ok", and the header read above, which lived on
                            // the old object, is no longer on the layout.
                            m_bRetValue = BuildRebootFormDefaultValues(ref this.m_pRebootFormLayout);
                            if (!m_bRetValue)
                            {
                                szMsg = string.Format("Error: Failed to build reboot strings from default values");
                                Log4cplus.ERROR_LogMessage(szMsg);
                                m_bRetValue = false;
                            }
                        }
                        break;
                    }
                // The notification layout uses the server's pre-reboot template, filled in with
                // the number of minutes before reboot.
                case RebootFormLayout.RebootLayout.RebootNotificationLayout:
                    {
                        this.m_pRebootFormLayout.CloseString = a_pPatchRebootSetting.notificationRebootOk;
                        this.m_pRebootFormLayout.MessageString = a_pPatchRebootSetting.notificationBeforeRebootMessage;
                        // The template is read from MessageString, which was just set on the line
                        // above, and the result is written into szLocalTextMessage.
                        m_bRetValue =  ReadAdministratorMessage(a_pPatchRebootSetting.notificationBeforeRebootMinutes, this.m_pRebootFormLayout.MessageString, ref szLocalTextMessage);
                        if (!m_bRetValue)
                        {
                            // Only this failure aborts the notification layout. A missing header
                            // is tolerated in the branch below.
                            szTempString = string.Format("Error:Patch Management, Failed to in ReadAdministratorMessage, message notification will not launch");
                            Log4cplus.ERROR_LogMessage(szTempString);
                            m_bRetValue = false;
                        }
                        else
                        {
                            m_bRetValue = ReadRebootNotificationConfigurationValues();
		                    if (!m_bRetValue)
		                    {
			                    szTempString = string.Format("Warning:Patch Management, Failed to in ReadRebootNotificationConfigurationValues");
			                    Log4cplus.ERROR_LogMessage(szTempString);
			                    m_bRetValue = true;
		                    }
                            // The displayed message becomes the built text rather than the raw
                            // server template.
                            this.m_pRebootFormLayout.MessageString = szLocalTextMessage;
                        }
                        break;
                    }
                // Any other layout value returns false, leaving a fresh layout with only RTL and
                // the layout type set.
                default:
                    {
                        string m_szMsg = string.Format("Error: Unknown RebootLayout value {0}", a_eRebootLayout);
                        Log4cplus.ERROR_LogMessage(m_szMsg);
                        m_bRetValue = false;
                        break;
                    }
                }
            }
            catch(Exception Ex)
            {
                szMsg = string.Format("Exception Occurred System Error {0}, System Description {1})", Marshal.GetLastWin32Error(), Ex.Message);
                Log4cplus.ERROR_LogMessage(szMsg);
                m_bRetValue = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bRetValue;
        }

        /// <summary>
        /// Fills the layout with the hard-coded default strings. It returns false only if an
        /// exception is thrown.
        /// </summary>
        protected bool InitRebootFromStringFromConfigFile()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool m_bRetValue = true;          
            try
            {
                BuildRebootFormDefaultValues(ref this.m_pRebootFormLayout);
            }
            catch (Exception ex)
            {
                string szErrorMessage = string.Format("Exception: Occurred Error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szErrorMessage);
                m_bRetValue = false;
                goto Exit;
            }

        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bRetValue;
        }

        /// <summary>
        /// Sets the layout's header from the notification header property. It tolerates a failed
        /// lookup and uses the default title when the value is null or empty. It needs the layout
        /// to exist, because a null layout throws, is caught, and returns false.
        /// </summary>
        protected bool ReadRebootNotificationConfigurationValues()
        {
            bool m_bRetValue = true;

            string szMsg = string.Empty;
            string szWarningMessage = string.Empty;

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                AgentConfig agentConfig = CSingleton<AgentConfig>.CreateInstance();
                ConfigurationHelper confighelper = new ConfigurationHelper();
                string szStringMessageHeader = string.Empty;
                // Only Success is kept from the lookup result. The header string is filled through
                // the ref argument.
                m_bRetValue = ConfigurationHelper.GetPropertiesValue(agentConfig, "PatchManagementHandler", REBOOT_NOTIFICATION_MESSAGE_HEADER, ref szStringMessageHeader).Success;

                if (!m_bRetValue)
                {
                    szMsg = string.Format("Error: Patch management, Failed to get last scan date in config file");
                    Log4cplus.ERROR_LogMessage(szMsg);
                    // A failed lookup is downgraded so that the default-title fallback below still
                    // runs.
                    m_bRetValue = true;
                }

                this.m_pRebootFormLayout.MessageHeaderStr = szStringMessageHeader ;
                // For example, a missing key leaves the string empty, so the title becomes "Reboot
                // Notification".
                if (this.m_pRebootFormLayout.MessageHeaderStr == null || this.m_pRebootFormLayout.MessageHeaderStr.Length == 0)
                {
                    szWarningMessage = string.Format("Error: No value for broadcast message");
                    Log4cplus.WARN_LogMessage(szWarningMessage);
                    this.m_pRebootFormLayout.MessageHeaderStr = DEFAULT_REBOOT_NOTIFICATION_HEADER_IN_TITLE_TEXT;
                }
            }
            catch (Exception ex)
            {
                string szErrorMessage = string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szErrorMessage);
                m_bRetValue = false;
                goto Exit;
            }
        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bRetValue;
        }
        
        /// <summary>
        /// Works like ReadRebootNotificationConfigurationValues, but uses the reboot-setting key
        /// and the "Reboot Settings" default title for the command layout.
        /// </summary>
        protected bool ReadRebootSettingConfigurationValues()
        {
            bool m_bRetValue = true;

            string szMsg = string.Empty;
            string szWarningMessage = string.Empty;

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                AgentConfig agentConfig = CSingleton<AgentConfig>.CreateInstance();
                ConfigurationHelper confighelper = new ConfigurationHelper();
		        string szStringMessageHeader = string.Empty;
                m_bRetValue = ConfigurationHelper.GetPropertiesValue(agentConfig, "PatchManagementHandler", REBOOT_SETTING_MESSAGE_HEADER, ref szStringMessageHeader).Success;
                if (!m_bRetValue)
                {
                    szMsg = string.Format("Error: Patch management, Failed to get last scan date in config file");
                    Log4cplus.ERROR_LogMessage(szMsg);
                    // A failed lookup still returns true. Only an exception, such as a null
                    // layout, returns false.
                    m_bRetValue = true;
                }

                this.m_pRebootFormLayout.MessageHeaderStr = szStringMessageHeader;
                if (this.m_pRebootFormLayout.MessageHeaderStr == null || this.m_pRebootFormLayout.MessageHeaderStr.Length == 0)
                {
                    szWarningMessage = string.Format("Error: No value for broadcast message");
                    Log4cplus.WARN_LogMessage(szWarningMessage);
                    this.m_pRebootFormLayout.MessageHeaderStr = DEFAULT_REBOOT_SETTINGT_HEADER_IN_TITLE_TEXT;
                }
            }
            catch (Exception ex)
            {
                string szErrorMessage = string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szErrorMessage);
                m_bRetValue = false;
                goto Exit;
            }
            Exit:
                Log4cplus.DEBUG_LogMessage("Leave");
                return m_bRetValue;
        }

        /// <summary>
        /// Starts the reboot popup in the given session and sends it the prepared layout. Each
        /// failed step logs, jumps to Exit and returns false, and the objects created up to that
        /// point stay in their fields.
        /// </summary>
        public bool InvokeRebootForm(uint a_iSessionID , int a_iRebootFromTimeFrame)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool m_bRetValue = true;
            string szErrorMessage = null;
            string szPipeName = null;
            Random oRandom = null;
            string szProcessNameCommandLine = null;
            string szSessionUtilities = null;
            uint ulSessionUtilitySessionID = 0;
            string szInfoMessage = string.Empty;
            string szKillMessage = string.Empty;

            try
            {
                szInfoMessage=string.Format("Info: PatchManagement,==========> Invoking reboot UI  <==========");
                Log4cplus.INFO_LogMessage(szInfoMessage);

                // The pipe name joins the session ID with a random number so that repeated prompts
                // do not collide. For example, session 2 with Next() = 12345 gives
                // \\.\pipe\Reboot_2_12345.
                oRandom = new Random();

                //Create Named Pipe
                szPipeName = string.Format("\\\\.\\pipe\\Reboot_{0}_{1}", a_iSessionID, oRandom.Next());
                szErrorMessage = string.Format("Info: Patch Management, Creating NamePipe = {0}", szPipeName);
               
                Log4cplus.INFO_LogMessage(szErrorMessage);

                // Each call replaces the utility field, so the later handlers and Dispose work on
                // the newest popup.
                this.m_oLaunchRebootPopupUtility = new LaunchRebootPopupUtility();

                // The utility is bound to the pipe name before the helper process is started with
                // that same name.
                m_bRetValue = this.m_oLaunchRebootPopupUtility.Init(szPipeName);
                if (!m_bRetValue)
                {
                    szErrorMessage = string.Format("Error: Patch Management, Failed to init popup utility");
                    Log4cplus.ERROR_LogMessage(szErrorMessage);
                    m_bRetValue = false;
                    goto Exit;
                }

                //buildLayoutStructure
                this.m_oLaunchRebootPopupUtility.RebootFormVaues = this.m_pRebootFormLayout;

                // The helper executable is expected next to this assembly. The command line quotes
                // all three parts, for example "<dir>\FenbeRexSessionUtilities.exe" "reboot"
                // "\\.\pipe\Reboot_2_12345".
                szSessionUtilities = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                szSessionUtilities = Path.Combine(szSessionUtilities, "FenbeRexSessionUtilities.exe");
                szProcessNameCommandLine = string.Format("\"{0}\" \"{1}\" \"{2}\"", szSessionUtilities, "reboot", szPipeName);

                // The return value is uint.MaxValue on failure. Any other value is used below as
                // the process ID of the launched helper.
                ulSessionUtilitySessionID = this.m_oCreateProcessInSessionUtility.CreateProcessInSession(a_iSessionID, szProcessNameCommandLine, 1);
                if (ulSessionUtilitySessionID == uint.MaxValue)
                {
                    szErrorMessage = string.Format("Error: Failed to crate process in session  {0}, command line: {1}", a_iSessionID, szProcessNameCommandLine);
                    Log4cplus.ERROR_LogMessage(szErrorMessage);
                    m_bRetValue = false;
                    goto Exit;
                }

                // GetProcessById throws if that process has already exited. The catch then turns
                // this into a false result.
                this.m_oSessionProcess = Process.GetProcessById((int)ulSessionUtilitySessionID);

                // The connection is made only after the helper has been started with the pipe name
                // on its command line.
                m_bRetValue = this.m_oLaunchRebootPopupUtility.ConnectToPipeServer();
                if (!m_bRetValue)
                {
                    szErrorMessage = string.Format("Error: Failed to connect to pipe Server {0},System Error {1}", szPipeName, Marshal.GetLastWin32Error());
                    Log4cplus.ERROR_LogMessage(szErrorMessage);
                    goto Exit;
                }

                // This first broadcast sends the layout that was assigned to RebootFormVaues.
                m_bRetValue = this.m_oLaunchRebootPopupUtility.BroadcastMessage();
                if (!m_bRetValue)
                {
                    szErrorMessage = string.Format("Error: Failed to send  message through pipe {0},System Error {1}", szPipeName, Marshal.GetLastWin32Error());
                    Log4cplus.ERROR_LogMessage(szErrorMessage);
                    m_bRetValue = false;
                    goto Exit;
                }
            }
            catch (Exception ex)
            {
                szErrorMessage = string.Format("Exception: Occurred Error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szErrorMessage);
                m_bRetValue = false;
                goto Exit;
            }

        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bRetValue;
        }

        /// <summary>
        /// Blocks the calling thread until the exchange with the helper ends. It returns the result
        /// of the last handler that ran, so an earlier failed status query can be hidden by a later
        /// success.
        /// </summary>
        public bool HandleCommunication()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool m_bRetValue = true;
            bool m_bKillRebootFormPopup = false;
            string szErrorMessage = string.Empty;
            string szInfoMessage = string.Empty;
            // The indices here match the cases of the first switch: 0 is stop and 1 is query.
            WaitHandle[] events = new WaitHandle[2];
            events[0] = this.m_pStopEvent;
            events[1] = this.m_oQueryRebootFormEvent;
            WaitHandle[] waiters = events;
            int nWaitResult = 0;

            do
            {
                // The timeout of -1 means wait forever. The default case is therefore reached only
                // on an unexpected index, and it is handled like a stop.
                nWaitResult = WaitHandle.WaitAny(waiters, -1);
                switch (nWaitResult)
                {
                    case 0:
                        {
                            this.m_eSessionManagementCommands = eSessionManagementCommands.eSendExitCommmandToSessionUtilities;
                            szInfoMessage = string.Format("Info: Stop event occurred");
                            Log4cplus.INFO_LogMessage(szInfoMessage);
                            break;
                        }
                    case 1:
                        {
                            this.m_eSessionManagementCommands = eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities;
                            szInfoMessage = string.Format("Info: The Session utilities process need to be exit");
                            Log4cplus.INFO_LogMessage(szInfoMessage);
                            break;
                        }
                    default:
                        {
                            szInfoMessage = string.Format("Info: The reboot from need to be close not reply end user");
                            Log4cplus.INFO_LogMessage(szInfoMessage);
                            this.m_eSessionManagementCommands = eSessionManagementCommands.eSendExitCommmandToSessionUtilities;
                            break;
                        }
                }
                // For example, Notify leads to a query and a "ProcessOnLine" reply, so the loop
                // waits again. A later "ProcessExit" reply ends the loop.
                switch (this.m_eSessionManagementCommands)
                {
                    case eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities:
                        {
                            // The flag becomes true only when the helper reports "ProcessExit". A
                            // failed exchange or any other status keeps the loop waiting.
                            m_bRetValue = HandleSessionUtilitiesExit(ref m_bKillRebootFormPopup);
                            if (!m_bRetValue)
                            {
                                szErrorMessage = string.Format("Error: Failed to handle session utilities exit");
                                Log4cplus.ERROR_LogMessage(szErrorMessage);
                                m_bRetValue = false;
                            }
                            break;
                        }
                    case eSessionManagementCommands.eSendExitCommmandToSessionUtilities:
                        {
                            m_bRetValue = HandleStopEvent(ref m_bKillRebootFormPopup);
                            if (!m_bRetValue)
                            {
                                szErrorMessage = string.Format("Error: Failed to handle stop event");
                                Log4cplus.ERROR_LogMessage(szErrorMessage);
                                m_bRetValue = false;
                            }
                            // A stop always ends the loop, even if the exit message could not be
                            // sent.
                            m_bKillRebootFormPopup = true;
                            break;
                        }
                }
            }
            while (!m_bKillRebootFormPopup);
            Log4cplus.DEBUG_LogMessage("Leave");            
            return m_bRetValue;
        }

        /// <summary>
        /// Asks the helper for its status over the pipe. It broadcasts "RequestStatus", reads the
        /// reply, and decides from the updated CurrentStatus whether the helper has finished. The
        /// comparison ignores case, and any status other than the two known ones leaves the flag
        /// unchanged.
        /// </summary>
        protected bool HandleSessionUtilitiesExit(ref bool a_SessionUtilitiesAsExit)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool m_bRetValue = true;
            // The status field doubles as the outgoing message, so it must be set before
            // BroadcastMessage.
            this.m_oLaunchRebootPopupUtility.CurrentStatus = "RequestStatus";
            m_bRetValue = this.m_oLaunchRebootPopupUtility.BroadcastMessage();
            if (!m_bRetValue)
            {
                string szErrorMessage = string.Format("Error: Failed to broadcast message");
                Log4cplus.ERROR_LogMessage(szErrorMessage);
                m_bRetValue = false;
                a_SessionUtilitiesAsExit = false;
            }
            else
            {
                m_bRetValue = this.m_oLaunchRebootPopupUtility.ReceiveMessage();
                if (!m_bRetValue)
                {
                    string szErrorMessage = string.Format("Error: Failed to receive message");
                    Log4cplus.ERROR_LogMessage(szErrorMessage);
                    m_bRetValue = false;
                    a_SessionUtilitiesAsExit = false;
                }
                else if (this.m_oLaunchRebootPopupUtility.CurrentStatus.ToLower() == "ProcessOnLine".ToLower())
                {
                    a_SessionUtilitiesAsExit = false;
                }
                else if (this.m_oLaunchRebootPopupUtility.CurrentStatus.ToLower() == "ProcessExit".ToLower())
                {
                    Log4cplus.INFO_LogMessage("Info: The session utilities need to be Exit");
                    // The user's answer is copied only at this point, when the helper says it is
                    // exiting.
                    this.m_ClientReplay = this.m_oLaunchRebootPopupUtility.ClientResponse;
                    a_SessionUtilitiesAsExit = true;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bRetValue;
        }

        /// <summary>
        /// Tells the helper to exit by broadcasting "ProcessExit". It neither reads a reply nor
        /// changes the flag, and the caller ends the loop itself.
        /// </summary>
        protected bool HandleStopEvent(ref bool a_SessionUtilitiesAsExit)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool m_bRetValue = true;
            this.m_oLaunchRebootPopupUtility.CurrentStatus = "ProcessExit";
            m_bRetValue = this.m_oLaunchRebootPopupUtility.BroadcastMessage();
            if (!m_bRetValue)
            {
                string szErrorMessage = string.Format("Error: Failed to  broadcast message");
                Log4cplus.ERROR_LogMessage(szErrorMessage);
                m_bRetValue = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bRetValue;
        }

        /// <summary>
        /// Parses the reply as "Selection;Value", for example "&lt;member name&gt;;15", which gives
        /// that enum member and 15. An empty reply returns true with the cancel defaults, while any
        /// malformed part returns false with the same defaults.
        /// </summary>
        public bool ParserClientResponse()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool m_bRetValue = true;
            string szSplitterChar = ";";
            string szMsg = null;
            string[] szEndUserResponse = null;
            try
            {
                string szResponseFromEnduser = this.m_oLaunchRebootPopupUtility.ClientResponse;

                // A null or empty reply counts as a cancel and is not an error, so the result is
                // true.
                m_bRetValue = string.IsNullOrEmpty(szResponseFromEnduser);
                if (m_bRetValue)
                {
                    szMsg = string.Format("Warning: There is no response form the end user, cancel reboot");
                    Log4cplus.WARN_LogMessage(szMsg);
                    m_bRetValue = true;
                    this.m_eEndUserSelection = RebootFormLayout.eEndUserSelection.desicion_Canceled;
                    this.m_iRebootSubValue = -1;
                    goto Exit;
                }
                m_bRetValue = true;
                // Split never returns null. A reply without ';', such as "abc", gives one element
                // and fails, and fields after the second are ignored.
                szEndUserResponse = szResponseFromEnduser.Split(szSplitterChar.ToCharArray());
                if(szEndUserResponse == null || szEndUserResponse.Length <= 1)
                {
                    szMsg = string.Format("Error: There is no response form the end user, cancel reboot");
                    Log4cplus.ERROR_LogMessage(szMsg);
                    m_bRetValue = false;
                    this.m_eEndUserSelection = RebootFormLayout.eEndUserSelection.desicion_Canceled;
                    this.m_iRebootSubValue = -1;
                    goto Exit;
                }
                // Enum.IsDefined with a string matches exact, case-sensitive member names only. A
                // numeric text such as "2" is therefore rejected.
                m_bRetValue = Enum.IsDefined(typeof(RebootFormLayout.eEndUserSelection), szEndUserResponse[0]);
                if (!m_bRetValue)
                {
                    szMsg = string.Format("Error: Unknown value for the Enum {0}", szEndUserResponse[0]);
                    Log4cplus.ERROR_LogMessage(szMsg);
                    m_bRetValue = false;
                    this.m_eEndUserSelection = RebootFormLayout.eEndUserSelection.desicion_Canceled;
                    this.m_iRebootSubValue = -1;
                    goto Exit;
                }
                // The selection is stored before the value is checked. If the value then fails,
                // both are reset to the cancel defaults.
                this.m_eEndUserSelection = (RebootFormLayout.eEndUserSelection)Enum.Parse(typeof(RebootFormLayout.eEndUserSelection), szEndUserResponse[0]);

                // TryParse uses the current culture, so whether "1.5" or "1,5" parses depends on
                // the machine's settings.
                m_bRetValue = float.TryParse(szEndUserResponse[1], out this.m_iRebootSubValue);
                if (!m_bRetValue)
                {
                    szMsg = string.Format("Error: The duration value is not number {0}", szEndUserResponse[1]);
                    Log4cplus.ERROR_LogMessage(szMsg);
                    m_bRetValue = false;
                    this.m_eEndUserSelection = RebootFormLayout.eEndUserSelection.desicion_Canceled;
                    this.m_iRebootSubValue = -1;
                    goto Exit;
                }
            }
            catch (Exception ex)
            {
                string szErrorMessage = string.Format("Exception Occurred System Error {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szErrorMessage);
                m_bRetValue = false;
                goto Exit;
            }
        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bRetValue;
        }

        /// <summary>
        /// Allocates a new layout for the caller's reference and fills it with the built-in
        /// English, left-to-right command-layout strings. MessageHeaderStr is not set, and the
        /// method always returns true.
        /// </summary>
        protected bool BuildRebootFormDefaultValues(ref RebootFormLayout a_pRebootFromLayout)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool m_bRetValue = true;
            string szTempString = string.Empty;
            string szLocalTextMessage = string.Empty;
            string szTextMessage = string.Empty;
            a_pRebootFromLayout = new RebootFormLayout();
            a_pRebootFromLayout.RTL = false;
            a_pRebootFromLayout.RebootLayoutType = RebootFormLayout.RebootLayout.RebootCommendLayout;
            a_pRebootFromLayout.MessageString = "New software updates were automatically installed on your computer by your IT team.\r\nYour computer needs to be restarted to complete the operation";

            a_pRebootFromLayout.RebootNowString= "Restart now";
            a_pRebootFromLayout.RemindeMinutesString = "Minutes";
            a_pRebootFromLayout.RemindeHourString ="Hour";
            a_pRebootFromLayout.RemindeHoursString = "Hours";
            a_pRebootFromLayout.RemindInString="Remind me in";
            a_pRebootFromLayout.RestartAtString = "Restart at";
            a_pRebootFromLayout.DontBotherString = "Don't bother me again";
            a_pRebootFromLayout.CloseString = "Ok";

            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bRetValue;
        }

        /// <summary>
        /// Turns the administrator template into the final notification text. The "%X"/"%x" markers
        /// are handed to ConverMsgAnsiToNetStrings, which returns a composite format string and an
        /// argument count.
        /// </summary>
        private bool ReadAdministratorMessage(int iNotificationIntervalTime, string a_szMessageString, ref string a_szBuiltMsg)
        {
            bool m_bRetValue = true;
            try
            {
		        string szErrorMessage = string.Empty;
                Log4cplus.DEBUG_LogMessage("Enter");
		        string szMessageString = string.Empty;
                a_szBuiltMsg = string.Empty;
                HandlerHelper oHandlerHelper = new HandlerHelper();
                int iArgumentsAmount = 0;
                // Both cases of the marker are passed, so "%X" and "%x" are handled alike.
                string[] siSGLetters = new string[2] { "%X", "%x" };
                string szStringMessage = a_szMessageString;

                m_bRetValue = oHandlerHelper.ConverMsgAnsiToNetStrings(ref szStringMessage, ref szMessageString, siSGLetters, ref iArgumentsAmount);
                // A failed conversion is logged, but it does not make the method return false.
                // Only an exception does that.
                if (!m_bRetValue)
                {
                    szErrorMessage = string.Format("Error: ConverMsgAnsiToNetStrings - Reboot Message failed");
                    Log4cplus.ERROR_LogMessage(szErrorMessage);

                    szMessageString = string.Format("Your computer will reboot in {0} minutes.Please save your work and close any open files and applications.", iNotificationIntervalTime);
                }
                else
                {
                    //Var1 --> iNotificationIntervalTime  
                    string[] szTempArgWithNewVals = new string[iArgumentsAmount];
                    // Every argument gets the same minutes value. For example, two markers and 10
                    // minutes give the string "10" in both places.
                    for (int i = 0; i < iArgumentsAmount; ++i)
                    {
                        szTempArgWithNewVals[i] = iNotificationIntervalTime.ToString();
                    }
                    // The string array is passed as the params object array. A format item whose
                    // index is too high throws FormatException, which is caught and returns false.
                    a_szBuiltMsg = string.Format(szMessageString, szTempArgWithNewVals);
                }
            }
            catch (Exception ex)
            {
		        string szErrorMessage = string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szErrorMessage);
                m_bRetValue = false;
                goto Exit;
            }

        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bRetValue;
        }

        #region IDisposable Members
        /// <summary>
        /// Releases only the popup utility. If InvokeRebootForm never ran, the field is null, and
        /// the resulting exception is caught and logged.
        /// </summary>
        public void Dispose()
        {
            string szErrorMessage = string.Empty;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                this.m_oLaunchRebootPopupUtility.Dispose();
            }
            catch (Exception ex)
            {
                szErrorMessage = string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szErrorMessage);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion

        #region IObserver Members
        /// <summary>
        /// The observer callback ignores its arguments and always triggers a status query to the
        /// helper. Because the event is auto-reset, several calls before the loop wakes lead to a
        /// single query, and Init must already have created the event.
        /// </summary>
        public void Notify(long DeviceId, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            this.m_eSessionManagementCommands = eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities;
            this.m_oQueryRebootFormEvent.Set();
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion
    }
}
