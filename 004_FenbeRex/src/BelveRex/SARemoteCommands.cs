namespace FenbeRex.BelveRex
{
    /// <summary>
    /// Holds static object that holds an 
    /// </summary>
    public static class PinvokeDefinition
    {
 
        /// <summary>
        /// 258 (0x102) is the Win32 WAIT_TIMEOUT return value of the wait functions.
        /// </summary>
        public const int NET_WAIT_TIMEOUT = 258 ;
    }

    /// <summary>
    /// holds the agent aknockledgment messages sent to server 
    /// </summary>
    public static class RemoteControlAcknoledgeMsg
    {
        /// <summary>
        /// These strings are sent to the server as reply tokens, so their exact lowercase spelling
        /// is part of the exchange with the server.
        /// </summary>
        public const string REMOTE_CONTROL_MSG_CONFIRMED = "confirm";
        public const string REMOTE_CONTROL_MSG_NOT_CONFIRMED = "noconfirm";
        public const string REMOTE_CONTROL_AUTOMATIC_LAUNCH = "auto";
        public const string REMOTE_CONTROL_MSG_DENY = "deny";
        public const string REMOTE_CONTROL_FAILED = "failed";
        /// <summary>
        /// The reply when a remote-control request repeats one that is already being handled.
        /// </summary>
        public const string REMOTE_CONTROL_DUPLICATE_MESSAGE = "duplicate";
        public const string REMOTE_CONTROL_RC_DISABLED = "disable";
        public const string REMOTE_CONTROL_NOT_READY = "notready";
        public const string REMOTE_CONTROL_INVALID_USERNAME = "invalidusername";
    }

    /// <summary>
    /// Task description strings; the values are literal text that must match exactly wherever they
    /// are compared.
    /// </summary>
    public static class ServerTaskDecription
    {
        public const string TASK_DEC_SET_NONE = "Set None";
        public const string TASK_DEC_STATUS = "Status";

        /// <summary>
        /// Unlike its neighbours, this value starts with a dash and reads as a command-line
        /// parameter name.
        /// </summary>
        public const string TASK_DEC_SESSIONS = "-TaskParamInt";
    }

    /// <summary>
    /// Command names passed to the session utility; the exact case of each string matters wherever
    /// it is compared to a received command.
    /// </summary>
    public static class SessionCommans
    {
        public const string HotKeyEventCommand = "hotkeyevent";
        public const string DisplayInformationCommand = "displayinformation";
        public const string RunProcessInCurrentSessionCommand = "runprocess";

        public const string LOCK_WORK_STATION = "lockworkstation";

        public const string SHORTCUT_COMMAND = "shortcut";

        public const string ENCRYPTION_COMMAND = "Encrypt";

        public const string PATCH_MANAGEMENT_OPERATION = "PatchManagementOperation";

        public const string PASSWORD_SERVICES_WIZARD = "PasswordServicesWizard";

        public const string OPEN_NOTIFICATIONS_CHANNEL = "OpenNotificationsChannel";

        public const string SHORTCUT_IN_START_MENU = "ShortcutInStartMenu";

        public const string GET_AZURE_USER_INFO = "GetAzureUserInfo";
    }

    /// <summary>
    /// this enumeration hold types of notifications that are transmitted and received between
    /// tray icon process and service
    /// </summary>
    public enum eNotificationTypes
    {
        /// <summary>
        /// Numbering starts at 1, so eTeamViewerAttendedSession is 8; both the tray process and the
        /// service must use the same numbering.
        /// </summary>
        eBroadcastNotification = 1 ,
        eChatNotification,
        eRemoteControlNotification,
        eRebootSettingsNotification,
        eCloseNotification,
        eHotKeyNotification ,
        eShowLoadingNotification,

        eTeamViewerAttendedSession
    }

    /// <summary>
    /// holds the command associated with the remote commands to be sent from the executable from the service to the service application
    /// </summary>
    public enum eRemoteControlStatus
    {
        /// <summary>
        /// eNotFound is 0, eReady is pinned to 2 and eWindowsServiceNotFound follows as 3; no
        /// member has the value 1.
        /// </summary>
        eNotFound   ,
        eReady = 2  ,
        eWindowsServiceNotFound,
    }

    // holds the enumerated types in order to determine key names and namings
    public enum eCallBack
    {
        /// <summary>
        /// ACTIVITY_LOG_ENTRY is 0 and CALLBACK is 1.
        /// </summary>
        ACTIVITY_LOG_ENTRY ,
        CALLBACK ,
    }

    /// <summary>
    /// Keys start at 1, so DomainName is 1 and ShowMoreButtonTxt is 12; inserting a key shifts
    /// every later value.
    /// </summary>
    public enum eChatServerKeys
    {
        DomainName = 1 ,
        Parameter1 ,
        Date       ,
        GMT ,
        ChatURL    ,
        Parameter2 ,
        Parameter3 ,
        Parameter4 ,
        Parameter5 ,
        Parameter6 ,
        Date1 ,
        ShowMoreButtonTxt,
    }

    /// <summary>
    /// Keys start at 1, so DomainName is 1 and ShowMoreButtonTxt is 10.
    /// </summary>
    public enum eBroadCastServerKeys
    {
        DomainName = 1 ,
        Parameter1 ,
        Parameter2 ,
        MsgText    ,
        TextDirection  ,
        LeftButtonTxt  ,
        RightButtonTxt ,
        Info,
        Date,
        ShowMoreButtonTxt,        
    }

    /// <summary>
    /// Unlike the chat and broadcast keys, these start at 0, so ClientName is 0 and SowMore is 16.
    /// </summary>
    public enum eRemoteControlKeys
    {
        ClientName ,
        DomainName ,
        CompUserName ,
        SessionID ,
        ComputerIPName ,
        Port ,
        AdministratorName ,
        CompUserNameAgain ,
        Encoding ,
        GUID ,
        Message ,
        RTL ,
        Confirmation ,
        Refuse ,
        Info,
        Date,
        SowMore
    }


    /// <summary>
    /// The uninstall mode and type switches are compared as literal strings, so their spelling and
    /// case must stay fixed.
    /// </summary>
    public static class UnInstallDefines
    {
        // Holds the command line argument for copying command itself to somewhere else
        public const string UNINSTALL_COPY_YOURSELF_COMMAND = "/c" ;

        /// <summary>
        /// Runs the uninstall without showing a user interface.
        /// </summary>
        public const string UNINSTALL_QUIET_COMMAND = "QuietMode" ;

        public const string UNINSTALL_WITH_USER_INTERFACE_COMMAND = "UserInterfaceMode" ;

        public const string UNINSTALL_CLASSIC_COMMAND = "ClassicUninstall" ;

        public const string UNINSTALL_PROXY_PATCH_MANAGEMENT_COMMAND = "ProxyPatchManagementUninstall" ;

        /// <summary>
        /// Names the forced uninstall mode.
        /// </summary>
        public const string UNINSTALL_FORCE_COMMAND = "ForceUninstall" ;

        public const string UNINSTALL_CLEAN_MSI = "CleanMSI" ;
      
        // Holds the command line parameter that signefies the uninstall types
        public const string DELPHI_AGENT_SETTING_REG_PATH = "SOFTWARE\\Telvero\\Agent" ;

        /// <summary>
        /// 30 * 1000 ms = 30 s to wait for the service to stop.
        /// </summary>
        public const int UNINSTALL_STOP_SERVICE_TIME_OUT = 30 * 1000 ;

        /// <summary>
        /// 10 * 1000 ms = 10 s to wait for the service deletion.
        /// </summary>
        public const int UNINSTALL_DELETE_SERVICE_TIME_OUT = 10 * 1000 ;
    }

    /// <summary>
    /// Argument positions for the copy stage, 0 to 3: copy command, uninstall type, uninstall mode,
    /// then the progress URL.
    /// </summary>
    public enum UnUnInstallAgentCopyMode
    {
        eCopyCommand ,
        eUninstallType ,
        eUninstallMode,
        eServerReportProgressURL ,
    }

    /// <summary>
    /// Argument positions for the running stage, 0 to 4: the parent process id is at index 3 and
    /// the progress URL is at index 4.
    /// </summary>
    public enum UnUnInstallAgentRunningMode
    {

        eUninstallType      ,
        eUninstallMode      ,
        eUninstallTargetPath ,
        eParentProcessId    ,
        eServerReportProgressURL       ,
    }

    public enum eSAEnumerationsError
    {
        /// <summary>
        /// Codes are positional from 0, and later doc comments quote these values
        /// (SAHW_ERR_INIT_PATCH_MANAGEMENT_INTERFACE = 64); inserting or removing any member above
        /// the warnings shifts every later code.
        /// </summary>
        SAHW_NO_ERR = 0,

        SAHW_ERR_INTERNAL,
#region Agent Memory handling errors

        SAHW_ERR_OUT_OF_MEMORY,
        
#endregion

#region Common initializing errors

        SAHW_ERR_BAD_PARAMS,
        SAHW_ERR_MISSING_SETTINGS,
        SAHW_ERR_UNKNOWN_HW_TYPE,
        SAHW_ERR_CANT_OPEN_KEY,
        SAHW_ERR_CANT_READ_KEY,

        SAHW_ERR_CANT_FIND_DEVICE,
        SAHW_ERR_CANT_FIND_HANDLER,
        SAHW_ERR_CANT_CREATE_DEVICE,
        SAHW_ERR_CANT_CREATE_HANDLER,
        SAHW_ERR_CANT_DESTROY_DEVICE,
        SAHW_ERR_CANT_DESTROY_HANDLER,
        SAHW_ERR_CANT_INIT_HW,
        SAHW_ERR_ALREADY_INITIALIZED,
        SAHW_ERR_INIT_HOT_KEY_PIPE,
        SAHW_ERR_INIT_HOT_KEY_THRED,

        SAHW_ERR_HOT_KEY_CAN_NOT_READ_SUBMIT_URL,
#endregion

#region Session Utility errors

        SAHW_ERR_INIT_CREATE_PROCESS_AS_USER_LIBRARY,
        SAHW_ERR_CREATE_CREATE_PROCESS_AS_USER_FAILED,
        SAHW_ERR_PROCESS_AS_USER_EXIT_WITH_ERROR,
        SAHW_ERR_NO_MACH_CONNECT_SESSION_TO_USER,

        SAHW_ERR_IN_INIT_MESSAGE_PIPE_UTILITY,
        SAHW_ERR_IN_SEND_MESSAGE_THROUGH_PIPE,
        SAHW_ERR_IN_READ_MESSAGE_THROUGH_PIPE,
        SAHW_ERR_REPORT_SESSION_FAILED ,
        SAHW_ERR_QUERY_SESSION_ID,
        SAHW_ERR_USER_NAME,
        SAHW_ERR_UNABLETO_PARSE_SESSION_ID,
#endregion

#region Shortcut Utility errors
        SAHW_ERR_INIT_SHORTCUT_UTILITY,

        SAHW_ERR_COMMON_DESKTOP_VALUE_NOT_FOUND_IN_REGISTRY,

        SAHW_ERR_CAN_NOT_CREATE_COMMON_DESKTOP_FOLDER,

        SAHW_ERR_IN_CREATE_SHORTCUT,
#endregion

#region Server Redirecting Errors
        /// <summary>
        /// Given even if the exception was not caught immediately
        /// </summary>
        SAHW_ERR_SERVER_REDIRECTING_EXCEPTION,

        /// <summary>
        /// Target server which we are trying to connect is off-line
        /// </summary>
        SAHW_ERR_REDIRECTING_TARGET_SERVER_OFF_LINE,

        /// <summary>
        /// This Error is given in case the redirecting update was parsed as invalid
        /// </summary>
        SAHW_ERR_REDIRECTING_SCHEMA_NOT_VALID,

        /// <summary>
        /// Redirecting utility cannot set the new configuration file 
        /// </summary>
        SAHW_ERR_REDIRECTING_CAN_SET_CONFIG_FILE,

        /// <summary>
        /// This error is given in case the new configuration cannot be promoted by restarting
        /// FenbeRex worker utilitity
        /// </summary>
        SAHW_ERR_REDIRECTING_RESRT_FENBEREX_WORKER,

#endregion

#region Application Credential Provider
        // given in case the mscorense dll is not found in the required path.
        // in this case no action of installation is done on the dll
        SAHW_ERR_CREDENTIAL_PROVIDER_DLL_NOT_FOUND,
        /// <summary>
        /// Equals 40 by position, directly after SAHW_ERR_CREDENTIAL_PROVIDER_DLL_NOT_FOUND at 39.
        /// </summary>
        SAHW_ERR_IN_INIT_CREDENTIAL_PROVIDER_UTILITY,


        /// <summary>
        /// this error indicates that the windows operating system is not from the right type. 
        /// </summary>
        SAHW_ERR_OS_NOT_SUPPORTED,

        /// <summary>
        /// This error refers to a trial to install the credential provider framework
        /// </summary>
        SAHW_ERR_IN_INSTALL_CREDENTIAL_PROVIDER,

        /// <summary>
        /// this error refers to a trial to unisntall the credential provider framework
        /// </summary>
        SAHW_ERR_IN_UNINSTALL_CREDENTIAL_PROVIDER,
#endregion Application Credential Provider
#region Lan agent configuration file related errors
        SAHW_ERR_REGISTRATION_CONFIG_FILE_CHANGE_EVENT,
#endregion

#region Init Communication configuration errors
        /// <summary>
        /// This error refers to a case there the HTTP input is initializing the port value
        /// from the configuration , but the configuration file is corrupted and there
        /// is no alternative
        /// </summary>
        SAHW_UPD_PORT_VALUE_NOT_EXISTS,
        /// <summary>
        /// Equals 46, directly after SAHW_UPD_PORT_VALUE_NOT_EXISTS at 45.
        /// </summary>
        SAHW_UPD_PORT_VALUE_NOT_NUMBER,
#endregion

#region Remote control initializing errors
        /// <summary>
        /// The nine remote-control parameter errors take the values 47 through 55.
        /// </summary>
        SAHW_ERR_REMOTE_CONTROL_GENERAL_PARAMETERS,
        SAHW_ERR_REMOTE_CONTROL_DUPLICATE_PARAMETERS ,
        SAHW_ERR_REMOTE_CONTROL_PORT_PARAMETER,
        SAHW_ERR_REMOTE_CONTROL_IP_PARAMETER ,
        SAHW_ERR_REMOTE_CONTROL_SSL_PARAMETER,
        SAHW_ERR_REMOTE_CONTROL_CLIENT_NAME_PARAMETER ,
        SAHW_ERR_REMOTE_CONTROL_DOMAIN_PARAMETER ,
        SAHW_ERR_REMOTE_CONTROL_COMPUTER_USER_NAME_PARAMETER,
        SAHW_ERR_REMOTE_CONTROL_ADMINISTRATOR_USER_NAME_PARAMETER,
#endregion    

#region Handling update error messages

        /// <summary>
        /// Error is given in case the update plugin fails to create directories for the system 
        /// in the %Temp%\FenbeRexSaTempFolder\SAUpdate%Time_Stamp% path
        /// </summary>
        SAHW_ERR_CREATE_UPDATE_FOLDER ,

        /// <summary>
        /// This error is given in case the upgrade utility fails to download from the
        /// system FenbeRex.Net all files for the system
        /// </summary>
        SAHW_ERR_DOWNLOAD_UPADTE_ZIP_FILE ,

        /// <summary>
        /// This error is given in case the upgrade utility failed to extract the Zip file resource
        /// that was downloaded from the internet                       
        /// </summary>
        SAHW_ERR_UNZIP_UPADTE_ZIP_FILE,

        /// <summary>
        /// This error is given in case the update plugin failed to activate the SecondCopy as an inner process
        /// </summary>
        SAHW_ERR_CREATE_UPADTE_PROCESS,
#endregion

#region Monitoring related errors
        /// <summary>
        /// The two monitoring errors are 60 and 61.
        /// </summary>
        SAHW_ERR_INIT_REAL_TIME_MONITORING_HANDLER,
        SAHW_ERR_INIT_PERFORMANCE_MONITORING_HANDLER,
#endregion

#region Communication OverLoading cases

        /// <summary>
        /// This error is given in case a file related to a specific request exists in the listening path of
        /// fenberex worker
        /// </summary>
        SAHW_ERR_SESSION_OVERLOADING_COMMANDS,
#endregion

#region Target agent erros in case of rollouts
        /// <summary>
        /// This error is given in case we are trying to insert data that is incompatible with the format of
        /// agent version 
        /// </summary>
        SAHW_ERR_WRONG_AGENT_VERSION_FORMAT ,
#endregion

#region Patch Management Plugin Errors
        /// <summary>
        /// this error holds a failure of initialization of the specific plugin for patch management
        /// Error 64
        /// </summary>
        SAHW_ERR_INIT_PATCH_MANAGEMENT_INTERFACE ,

        /// <summary>
        /// This eror holds a response to the failure of initializatio of scheduling of the patch management scan
        /// operation on this client or this server 
        /// Error 65
        /// </summary>
        SAHW_ERR_INIT_SCHEDULING ,

        /// <summary>
        /// holds an error for failure on any scan operation that was requested
        /// Error 66
        /// </summary>
        SAHW_ERR_PATCH_MANAGEMENT_SCAN_INIT ,

        /// <summary>
        /// holds a failure for a scan operation for initializing the relay server for patch management server
        /// Error 67
        /// </summary>
        SAHW_ERR_PATCH_MANAGEMENT_INIT_RELAY_SERVER,

        /// <summary>
        ///  holds a failure on initializing the reboot for a specific plug in at this computer
        ///  Error 68
        /// </summary>
        SAHW_ERR_PATCH_MANAGEMENT_INIT_REBOOT,

        /// <summary>
        /// holds a failure in initialization of the remediate operation
        /// Error 69
        /// </summary>
        SAHW_ERR_PATCH_MANAGEMENT_REMEDIATE_INIT,

        /// <summary>
        /// this state holds a response to initialization of stop of relay server
        /// Error 70
        /// </summary>
        SAHW_ERR_PATCH_MANAGEMENT_STOP_RELAY_SERVER,

        /// <summary>
        /// this error holds a response to initializing a scan operation for updating the parent relay server
        /// this operation si innitializing of a scan operation
        /// in order to reset the target local relay server to another patch server
        /// Error 71
        /// </summary>
        SAHW_ERR_PATCH_MANAGEMENT_RELAY_UPDATE_SETTING_SERVER ,

#endregion

#region Warnings
        /// <summary>
        /// Equals 72, directly after SAHW_ERR_PATCH_MANAGEMENT_RELAY_UPDATE_SETTING_SERVER at 71.
        /// </summary>
        SAHW_WARNING_NO_WARNING,
        
        /// <summary>
        /// Pinned to 74, which leaves 73 unused and anchors every following member, so a member
        /// added above this point does not move the warnings.
        /// </summary>
        SAHW_WARNING_HANDLER_START = 74,

        /// <summary>
        /// Continues from 74, so this is 75 and SAHW_WARNING_HANDLER_NOT_INSTALL is 76.
        /// </summary>
        SAHW_WARNING_DEVICE_NOT_INSTALL,
        SAHW_WARNING_HANDLER_NOT_INSTALL,

        /// <summary>
        /// When this warning appears it mean that no SAHW event generated for actions,
        /// since this type of handler is disabled 
        /// </summary>
        SAHW_WARNING_HANDLER_NOT_ENABLED,

        SAHW_WARNING_COMMON_DESKTOP_FOLDER_NOT_EXISTS,

        /// <summary>
        /// clean listening folder on start up may be failed for several reasons
        /// since is not an impartent as initialization failure ,
        /// we would like to notify this warning 
        /// </summary>
        SAHW_WARNING_ERROR_IN_CLEAN_LISTENING_FOLDER_ON_START_UP,
#endregion

        /// <summary>
        /// Follows the warnings as 80; SAHW_ERR_PATCH_MGMT_REMEDIATE_TIMER_FAILED is 81.
        /// </summary>
        SAHW_ERR_PATCH_MGMT_SCAN_TIMER_FAILED,

        SAHW_ERR_PATCH_MGMT_REMEDIATE_TIMER_FAILED,
#region Dynamic configuration related errors

        /// <summary>
        /// The dynamic configuration errors run from 82 to 103 in the order listed.
        /// </summary>
        SAHW_ERR_DYMANIC_CONFIGURATION_CHANGE_LOG_LEVE_INIT,
        SAHW_ERR_DYMANIC_CONFIGURATION_CHANGE_LOG_LEVE_VERIFY,
        SAHW_ERR_DYMANIC_CONFIGURATION_CHANGE_LOG_LEVE_APPLY,
        SAHW_ERR_DYMANIC_CONFIGURATION_SHORTCUT_INIT,
        SAHW_ERR_DYMANIC_CONFIGURATION_SHORTCUT_VERIFY,
        SAHW_ERR_DYMANIC_CONFIGURATION_SHORTCUT_APPLY,
        SAHW_ERR_DYMANIC_CONFIGURATION_COMMUNICATION_INIT,
        SAHW_ERR_DYMANIC_CONFIGURATION_COMMUNICATION_VERIFY,
        SAHW_ERR_DYMANIC_CONFIGURATION_COMMUNICATION_APPLY,
        SAHW_ERR_DYMANIC_CONFIGURATION_CREDENTIAL_PROVIDER_INIT,
        SAHW_ERR_DYMANIC_CONFIGURATION_CREDENTIAL_PROVIDER_VERIFY,
        SAHW_ERR_DYMANIC_CONFIGURATION_CREDENTIAL_PROVIDER_APPLY,
        SAHW_ERR_DYMANIC_CONFIGURATION_REMOTE_CONTROL_INIT,
        SAHW_ERR_DYMANIC_CONFIGURATION_REMOTE_CONTROL_VERIFY,
        SAHW_ERR_DYMANIC_CONFIGURATION_REMOTE_CONTROL_APPLY,
        SAHW_ERR_DYMANIC_CONFIGURATION_ANALYSIS_COMMAND,
        SAHW_ERR_DYMANIC_CONFIGURATION_PROTOCOLID_UNSUPPORTED,
        SAHW_ERR_DYMANIC_CONFIGURATION_FAILED_LOAD_AGENT_CONFIG,
        SAHW_ERR_DYMANIC_CONFIGURATION_FAILED_SET_SETTING_ID_IN_CONFIG,
        SAHW_ERR_DYMANIC_CONFIGURATION_FAILED_FLASH_AGENT_CONFIG,
        SAHW_ERR_DYMANIC_CONFIGURATION_FAILED_APPLY_NEW_SETTINGS,
        SAHW_ERR_DYMANIC_CONFIGURATION_COMMUNICATION_ADDRESSES_IDENTICAL,
#endregion Dynamic configuration related errors

#region Team Viewer related errors
        /// <summary>
        /// The TeamViewer errors are 104 to 106.
        /// </summary>
        SAHW_ERR_TEAM_VIEWER_ATTENDED_INVALID_ADMIN_PRIVILEGES,
        SAHW_ERR_TEAM_VIEWER_ROLLOUT_FILE_NOT_EXIST,
        SAHW_ERR_TEAM_VIEWER_SETTING_PASSWORD_FAILED,
#endregion Team Viewer related errors

        /// <summary>
        /// Equals 107.
        /// </summary>
        SAHW_ERR_SHA256 ,


#region Automic Related Errors
        /// <summary>
        /// These are 108 and 109; despite the WARNING prefix, they sit after the warning block.
        /// </summary>
        SAHW_WARNING_AUTOMIC_PROPERTY_NOT_FOUND ,
        SAHW_WARNING_AUTOMIC_PROPERTY_NOT_HAVE_VALUE ,

#endregion End

        SAHW_ERR_REMOTE_CONTROL_NOT_ENABLED,

#region Dynamic Configuration Errors
        SAHW_ERR_DYMANIC_CONFIGURATION_CHANGE_ENABLE_ACTION_CENTER_NOTIFICATION ,
#endregion End


        /// <summary>
        /// The last four codes run from 112 (SAHW_ERR_CONVERT) to 115 (SAHW_ERR_FILE_NOT_FOUND).
        /// </summary>
        SAHW_ERR_CONVERT ,
        SAHW_ERR_CONTAINS ,

        SAHW_ERR_FAILED_READ_FILE ,
        SAHW_ERR_FILE_NOT_FOUND ,
        AGENT_CRITICAL_ERROR_01524 = 116,
        STOP_EVENT_OCCURRED = 117,
    }

    /// <summary>
    /// This enum is referring to a list of external commands being sent to FenbeRex
    /// Worker Service
    /// </summary>
    public enum eSAHWEventID
    {
        /// <summary>
        /// Event ids are positional from 0, so a member inserted anywhere but the end renumbers
        /// every later event.
        /// </summary>
        SAHW_HW_CHANGE = 0,

        SAHW_INVENTORY_GENERATION,

        // This event is used in case there is a need to change the behavior of RT monitoring

        SAHW_RT_MONITORING_CHANGED_REQ_INVENTORY,

        SAHW_MONITORING_PERFORMANCE,

        SAHW_STOP_SEND_STATUS_CODE ,

        SAHW_ENABLE_STATUS_CODE ,

        SAHW_REMOTE_CONTROL ,

        SAHW_HOT_KEY_EVENT ,

        SAHW_BUILD_HOT_KEY_SHORTCUT ,

        SAHW_DELETE_HOT_KEY_SHORTCUT ,

        SAHW_GENERATE_SHORTCUT_IN_START_MENU ,

        SAHW_RC_START ,

        SAHW_RC_STOP ,

        SAHW_REPORT_SESSIONS ,

        SAHW_SESSION_CHANGE_CHECK ,

        SAHW_QUERY_SESSION_ID ,

        SAHW_QUERY_USER_NAME_BY_SESSION_ID ,

        SAHW_CHAT,

        SAHW_BROADCAT,

        SAWH_SERVER_REDIRECTING,

        SAWH_RDS_REDIRECTING ,

        SAWH_CREDENTIAL_PROVIDERS,

        SAWH_FORCE_APPLY_CREDENTIAL_PROVIDERS,

        SAHW_DISABLE_AGENT,

        SAHW_REQUEST_HOTKEY_SESSION_ID,

        SAHW_AGENT_UPGRADE,

        SAHW_UDP_ACCELERATOR,

        SAHW_POP_UP_EXIT_EVENT,

        SAHW_POLICY_SETTINGS_COMMAND,

        SAHW_PATCH_MANAGEMENT_REDIRECT_COMMAND,

        SAHW_PATCH_MANAGEMENT_RELAY_UPDATE_SETTING_COMMAND,

        SAHW_PATCH_MANAGEMENT_UPGRADE,
	
        SAHW_PATCH_MANAGEMENT_UPGRADE_LANDETRO_LICENSE,

        SAHW_GET_SERVER_LOG_ID ,

        SAHW_PATCH_MANAGEMENT_SEND_STATUS_REMEDIATE_REFRESH_LIST ,

        SAHW_PATCH_MANAGEMENT_RECEIVE_REMEDIATE_LIST ,

        SAHW_PATCH_MANAGEMENT_REPORT ,
	
        SAHW_PATCH_MANAGEMENT_SCAN_REPORT,

        SAHW_PATCH_MANAGEMENT_REMOVE_POLICY_SETTINGS,

        /// <summary>
        /// SAHW_RESET_AGENT_WORKER_EVENT and SAHW_UNINSTALL_AGENT_EVENT are adjacent, so their
        /// values differ by exactly 1.
        /// </summary>
        SAHW_RESET_AGENT_WORKER_EVENT ,
        SAHW_UNINSTALL_AGENT_EVENT,
        
        SAHW_PROXY_PATCH_MANAGEMENT_STOP,

        SAHW_PROXY_PATCH_MANAGEMENT_START,

        SAHW_SET_MESSAGES_BLOCKING_EXECUTE_FLAG_STATE ,

        SAHW_DYNAMIC_CONFIGURATION_MSG_ACCEPTED ,

        SAHW_DYNAMIC_CONFIGURATION_REPORT_ERROR ,

        SAHW_SEND_AGENT_LOG_FILES ,

        SAHW_NO_COMMUNICATION_HANDLING ,

        SAHW_RUN_EXECUTABLE_COMMAND ,

        SAHW_SEND_TO_ACTIVITY_LOG ,

        SAHW_SEND_TO_AI ,

        SAHW_SEND_VIDEO_RECORDING_ENABLED,

        SAHW_SEND_VIDEO_RECORDING_TRANSLATIONS,

        SAHW_EMBEDDED_SERVICES_STATUS_CODE,

        SAHW_APPLY_EMBEDDED_SERVICES,

        SAHW_EMBEDDED_SERVICES_TASK_RESULT,

        SAHW_TEAM_VIEWER_START_SESSION,

        SAHW_TEAM_VIEWER_START_SESSION_RESULT,

        /// <summary>
        /// The startup event that eAgentStartupProperty qualifies.
        /// </summary>
        SAHW_AGENT_STARTUP ,

        SAHW_TEAM_VIEWER_START_ATTENDED_SESSION,
        SAHW_TEAM_VIEWER_ATTENDED_SESSION_RESULT,

        SAHW_GET_REMOTE_CONTROL_VERSION ,

        /// <summary>
        /// Last of the original members (62); later events are appended below it with explicit values
        /// so existing ids stay stable.
        /// </summary>
        SAHW_UPDATE_ACCOUNT_ID ,

        // Observer registrations, requests and 008 callback cases that have no original member.
        SAHW_QUERY_SESSION = 63,
        SAHW_SHORTCUT_START = 64,
        SAHW_NEW_REMOTE_CONTROL_SERVER = 65,
        SAHW_SHOW_FIRST_TIME_INFO = 66,
        SAHW_SHORTCUT_AGENT_STARTED = 67,
        SAHW_SHORTCUT_AGENT_LOGGED_OUT = 68,
        SAHW_SEND_INFO_ABOUT_REDIRECTION = 69,
        SA_INITIALIZED = 70,
        SA_AGENT_INFRASTRUCTURE_RELOAD_HANDLERS = 71,
        SA_AGENT_UPGRADE_MSI_STATUS_REQUEST = 72,
        AI_MACHINE_ID_REASSIGNED = 73,
        eHwRemoteControlGet = 74,
        eHWRestoreAgentCommParam = 75,
        eHWResendAgentCommParam = 76,
    }

    /// <summary>
    /// This enumeration is used in order to be able to understand what
    /// is special about the given agent SAHW_AGENT_STARTUP notification
    /// </summary>
    public enum eAgentStartupProperty
    {
        /// <summary>
        /// NONE = 0 is the default value of an unset field of this type.
        /// </summary>
        NONE=0,
        INSTALL_FROM_MSI,
        INSTALL_FROM_NETWORK_DISCOVERY ,
        UPDATE_FROM_MSI ,
        UPDATE_FROM_NETWORK_DISCOVERY ,

        UPDATE_AGENT_REGULAR ,

        /// <summary>
        /// Follows UPDATE_AGENT_REGULAR as 6; the partial-success state is 7.
        /// </summary>
        UPDATE_FAILURE ,

        UPDATE_AGENT_SUCCESS_BUT_SOMETHING_WENT_EORNG ,
        TextWithMessage = 8,
        TestOk = 9,
        RunUpgradeAtStartup = 10,
        IS_AGENT_UPDATE_SUCCEEDED = UPDATE_FAILURE,
    } 

    /// <summary>
    /// holds the names of the agent sub processes
    /// </summary>
    public enum eAgentSubProcesses
    {
        /// <summary>
        /// ToString() returns these member names verbatim, including their lowercase spelling.
        /// </summary>
        sysaidsessionutilities ,
        sysaidsm ,
        sysaidworker ,
        sysaiddesktopimagecaptureutility ,
        ilias ,
        ilitask ,
        iliusr ,
        ilimess ,
        FenbeRexRCC ,
    }


    /// <summary>
    /// This enumeration indicates the values of sessutil execution results
    /// </summary>
    public enum eScanResult
    {
        // scan operation has been completed successfully
        eScanCompletedSuccessfully      = 0 ,

        // scan operation has failed
        eScanFailed                     = 1 ,

        // scan operation needs to be retried
        eScanNeedRetry                  = 2 ,

    }

    public enum eFileDigestState
    {
        /// <summary>
        /// eFileDigestNotFound is 0 and is therefore the default value.
        /// </summary>
        eFileDigestNotFound,
        eFileDigestFoundInInstalledList,
        eFileDigestFoundInMissingList 
    }

    /// <summary>
    /// This enumeration refers to the log levels as defined in the MSDN page
    /// 
    /// Description of the different similar values
    /// @see http://msdn.microsoft.com/en-us/library/system.diagnostics.eventlogentrytype.aspx
    /// </summary>
    public enum eLogLevel
    {
        /// <summary>
        /// These values do not match System.Diagnostics.EventLogEntryType (Error = 1, Warning = 2,
        /// Information = 4), so map between the two by name instead of casting; no member has the
        /// value 1.
        /// </summary>
        eErrorLevel=0,			// Agent Error Event
        eInfoLevel=2,			// Agent Info Event
        eInfoLevelEx=3,			// Agent Info Event
        eDebug=4,        		// Agent Debug Event
    }



    /// <summary>
    /// holds the static defintions for the patch management
    /// patch management mechanizm defines unique IDs for each request
    /// each request is called as a community operation
    /// the scope of each community operation is the same for each computer
    /// </summary>
    public enum ePeriodicSendStatusNames
    {
        /// <summary>
        /// Positional from 0, from SEND_STATUS_REQUEST_REPORT_SESSIONS = 0 to
        /// SEND_STATUS_REPORT_SETTINGS_ID = 5.
        /// </summary>
        SEND_STATUS_REQUEST_REPORT_SESSIONS,
        SEND_STATUS_REQUEST_MONITORING,
        SEND_STATUS_REQUEST_INVENTORY,
        SEND_STATUS_REQUEST_PATCH_MANAGEMENT_SCHEDULING ,
        SEND_STATUS_QUERY_PATCH_MANAGEMENT_RELAY_SETTING,
        SEND_STATUS_REPORT_SETTINGS_ID, 
        PERIODIC_SOCKET_REQUEST_LOOP = 6,
    }

    /// <summary>
    /// this enum is responsible to list all types of agent settings formats that server generate
    /// in order to be capable to feed all agent settings types well
    /// </summary>
    public enum eAgentSettingsProtocolID
    {
        /// <summary>
        /// -1 lies below every real protocol id, so it can signal an unknown settings format.
        /// </summary>
        eUnsupportedAgentSettings = -1 ,

        /// <summary>
        /// eAgentSettingsV0 is 0 and eAgentSettingsV2 is 1; the suffix is not the numeric value.
        /// </summary>
        eAgentSettingsV0 ,
        eAgentSettingsV2 ,
    }

    /// <summary>
    /// this enum refers to all enumeration types that may exists while loading a settings
    /// automic entity 
    /// </summary>
    public enum eAtomicAgentSettingsKeys
    {
        /// <summary>
        /// Member names are in camelCase and come back from ToString() exactly as written.
        /// </summary>
        automicServerAddress ,
        automicServerPort ,
        automicLogicName ,
        automicServerName ,
        automicProxyAddress ,
        automicProxyPort ,
        automicAgentToAgentPort ,
        automicJdkVersion ,
        automicJavaCommandArguments ,
        automicMsSQLUseWindowsAuthentication ,
        automicUseOraClient ,
        automicOracleEnableOutput ,
        automicOracleVsessionMachine ,
        AgentDebuggingFlags = 13,
    }

    public enum FenbeRexSecurityProtocolType
    {
        /// <summary>
        /// These values equal the System.Net.SecurityProtocolType flags (Ssl3 48, Tls 192, Tls11
        /// 768, Tls12 3072), so they can be cast and OR-combined, e.g. Tls11 | Tls12 = 3840.
        /// </summary>
        Ssl3 = 48,
        Tls = 192,
        Tls11 = 768,
        Tls12 = 3072
    }

    /// <summary>
    /// A static class of int constants rather than an enum, so any int is accepted where these are
    /// used.
    /// </summary>
    public static class eCreateProcessMethod
    {
        /// <summary>
        /// 0 takes the process identity from winlogon, 1 from the logged-on user's credentials and
        /// 2 from the current process.
        /// </summary>
        public const int INHERIT_FROM_WINLOGON = 0;
        public const int INHERIT_FROM_LOGIN_USER_CREDENTIAL = 1;
        public const int INHERIT_FROM_CURRENT_PROCESS_CREDENTIAL = 2;
    }
}
