using System;
using System.Linq;
using System.IO;
using System.Diagnostics; 

namespace FenbeRex.BelveRex
{
    /// <summary>
    /// This class is a global definitions .
    /// Here you will find global definitions such as file names folder names.
    /// registry keys.
    /// and other constant values that require common acceptace. 
    /// he main goal is to keep all this global parameters in one place .so if something will need to change 
    /// we could change them hear for the entire solution.
    /// 
    /// In General this class is useful for mak static definition that must be changed. and it is accessible from
    /// everywhere in the code.
    /// 
    /// Attention - only constants (static final definitions) are keep here .
    /// </summary>
    public static class ApplicationDefinitions
    {
        #region TimeOutValues

        /// <summary>
        /// Milliseconds, like the other timeouts in this region unless a name says seconds; 5 *
        /// 1000 is 5000 ms.
        /// </summary>
        public const int MAIN_APP_THREAD_TIMEOUT = 5 * 1000 ; // 5 seconds wait for thread timeout

        /// <summary>
        /// 3 * 1000 is 3000 ms for the service stop wait.
        /// </summary>
        public const int MAIN_STOP_SERVICE_TIMEOUT = 3 * 1000;

        public const int MAX_CONNECTIVITY_TIMEOUT_FAILURE = 1500;

		public const int TIME_OUT_FREE_IO_RESOURCES = 500 ;

		public const int TIME_OUT_STOP_THREAD = 1000 ;

		/// <summary>
		/// A bare millisecond count with no unit in the name, so 300 here is 0.3 seconds.
		/// </summary>
		public const int DISABLE_AGENT_TIMEOUT = 300 ;

		public const int AGENT_CONFIG_FILE_MUTEX_WAIT_TIME_OUT = 10000; // 10 seconds wait for mutex timeout . 

        public const int GET_SERVER_LOG_ID_RESPONSE_TIME_OUT = 30000; //30 seconds wait for get id request respond

        public const int PROCESS_WAIT_FOR_EXIT_TIME_OUT = 5000; // 5 seconds wait for process to exit before forcing termination

        public const int FEATURE_PACK_MANAGER_MAX_WAIT_SYSTEM_FREE_IO_RESOURCES = 2000; // 2 seconds wait for all AgentConfigFile resource before FenbeRexUpdate.exe exit 

        public const int FEATURE_PACK_MANAGER_THREAD_TIME_OUT = 2000; // 2 seconds wait for all AgentConfigFile resource before FenbeRexUpdate.exe exit 
      
        public const int NAME_PIPE_EXIT_EVENT_MAX_TIME_OUT = 120000; // 120 seconds is time interval for FenberexWorker to wait before cleaing exit event. At this time its expcted that the scan is already completed.

        public const int NAME_PIPE_EXIT_REFRESH_TIME_OUT = 10000; // 10 seconds refresh rate to check the exit event

        public const int REGEDIT_TIME_OUT = 2000;

        /// <summary>
        /// Counted in seconds, not milliseconds like its neighbours, so it must not be passed
        /// straight to a millisecond wait.
        /// </summary>
        public const int STOP_SYSAIDWORKER_INTERVAL_IN_SECONDS = 15;

        /// <summary>
        /// 3 * 60 * 1000 + 30 * 1000 = 180000 + 30000 = 210000 ms, which is 3.5 minutes.
        /// </summary>
        public const int STOP_SYSAIDWORKER_TIME_OUT_WITH_PATCH_MANAGEMENT_INSTALL = 3 * 60 * 1000 + 30 * 1000;// 3:30 minutes wait for Exit event (identical to OTAUpgradeManagerExamineTimeout).

        /// <summary>
        /// 2 * 60 * 1000 = 120000 ms.
        /// </summary>
        public const int STOP_SYSAIDWORKER_TIME_OUT_WITHOUT_PATCH_MANAGEMENT_INSTALL = 2 * 60 * 1000; // 2 minute wait for Exit event.

        public const int USER_LOGIN_INTERVAL = 30000;


        #endregion Time Out Values

        #region ApplicationsNames 

        public const string SESSION_UTILITIES_APPLICATIONS_NAME = "FenbeRexSessionUtilities.exe";

        public const string DESKTOP_IMAGE_CAPTURE_APPLICATIONS_NAME = "FenbeRexDesktopImageCaptureUtility.exe";

        public const string FENBEREX_RCC_BINARY_NAME = "FenberexRcc.exe";

		#endregion Application Names

		#region UtilitiesApplicationNames
		public const string UNINSTALL_UTILITIES_APPLICATIONS_NAME = "UnInstallAgentUtilities.exe";
		#endregion UtilitiesApplicationNames

		#region UtilitiesLibrariesNames
		public const string UNMANGED_UTILITIES_LIBRARY = "FenbeRexUnmangedUtilities.dll";
		#endregion UtilitiesLibrarieNames

		#region LogFilesNames

        public const string STATUS_LOG_FILE_NAME = "SendStatus.xml";

        public const string REPORT_SESSIONS_LOG_FILE_NAME = "ReportSessions.xml";

        public const string INVENTORY_LOG_FILE_NAME = "Inventory.xml";
		#endregion

		#region FenbeRexConfigurationFilesNames

        /// <summary>
        /// Relative sub path under the agent folder; the backslash makes it a Windows path, so it
        /// must be joined to a base folder before use.
        /// </summary>
        public const string AGENT_HASH_PERSISTENT_SUB_PATH = @"Configuration\AgentHashPersistent.xml" ;

        public const string OLD_AGENT_PATH = @"Configuration\OldAgentPath.txt";
       
		/// <summary>
		/// Relative to the agent folder; the file is shared between processes under the named mutex
		/// given by GLOBAL_MUTEX_NAME.
		/// </summary>
		public const string FENBEREX_CONFIGURATION_FILE_PATH = @"Configuration\AgentConfigurationFile.xml"; 

		public const string AGENT_UPDATE_FILE_NAME = "FenbeRexAgentUpdate.exe" ; // agent update file name .

		public const string UPGRADE_FILE_NAME = "Update.zip";

        public const string FEATURE_PACK_STATE_FILE_NAME = @"Configuration\FeaturePackState.xml";

		public const string INFRASTRUCTURE_DLL_FILE_NAME = "SAInfrastructure.dll"; // used in the feauture pack installment .

        public const string LOG_DLL_FILE_NAME = "SALog4cplus.dll" ; // used in the feauture pack installment .

        public const string LOG_PROPERTIES_FILE_NAME = "log4cplus.properties"; // used in the feauture pack installment .

        public const string FENBEREX_WORKER_EXE_FILE_NAME = "FenbeRexWorker.exe" ; // used in the feauture pack installment .

        public const string ULTRAVNC_CONFIG_FILE_NAME = "ultravnc.ini"; // used to configure ultravnc.

        public const string FEATURE_PACK_MANAGER_NPUT_FILE_NAME = "AgentUpdateModuleParam.xml";

        /// <summary>
        /// Holds no extension; the ".txt" form is the default name that follows.
        /// </summary>
        public const string PROXY_AVAILABILITY_TEMP_NAME_FILE_PATH =  "index";

        public const string PROXY_AVAILABILITY_DEFAULT_NAME_FILE_PATH =  "index.txt"; // This will be the local path, but will be download as index.html
		#endregion

		#region FenbeRexThirdPartyLibrariesNames

		public const string JSON_UTILITIES_LIBRARY = "Newtonsoft.Json.dll";
		public const string AGENT_CONFIG_FILE_CONVETOR_LIBRARY = "AgentConfigFileConvetor.dll";

		#endregion ThirdPartyLibrariesNames

		#region BinariesNames

		public const string EMBEDDED_SERVICES_INSTALLATION_UTILITY = "SAEmbeddedServicesInstallationUtility.dll";

        #endregion BinariesNames

        #region Remote Control
        /// <summary>
        /// Carries the same value as FENBEREX_RCC_REMOTE_SERVICE_NAME, so both must change together
        /// or lookups by one name will miss the other.
        /// </summary>
        public const string FENBEREX_RCC_SERVICE_NAME = "FenbeRexRCC Remote";

        /// <summary>
        /// A negative sentinel, so any real parsed message value has to be zero or above to be told
        /// apart from it.
        /// </summary>
        public const int REMOTE_CONTROL_MESSAGE_FAILED_TO_PARSE = -1;
        public const string FENBEREX_RCC_REMOTE_SERVICE_NAME = "FenbeRexRCC Remote";

        public const String REMOTE_CONTROL_CONFIRM_VALUE = "ConfirmRc";
        public const String REMOTE_CONTROL_HEADER_VALUE = "RemoteControlHeader";
        public const String REMOTE_CONTROL_MESSAGE_VALUE = "RCmessage";
        public const String REMOTE_CONTROL_ACCEPT_VALUE = "RemoteControlAccept";
        public const String REMOTE_CONTROL_DENY_VALUE = "RemoteControlDeny";
        public const String Remote_Control_RTL_VALUE = "RTL";
        public const String REMOTE_CONTROL_SERVICE_DESCRIPTION = "RemoteControlServiceDescription";

        public const String ENABLED_REMOTE_CONTROL_PROPERTY_NAME = "EnabledRemoteControl";

        /// <summary>
        /// Declared as double, the type System.Timers.Timer takes for its Interval; 10 * 1000 is
        /// 10000 ms.
        /// </summary>
        public const double REMOTE_CONTROL_DOWNLOAD_FIRST_TIME_INTERVAL = 10 * 1000;
        public const double REMOTE_CONTROL_DOWNLOAD_INTERVAL = 10 * 1000;
        
        public const String REMOTE_CONTROL_SUB_FOLDER_PATH = @"ModularComponents\RemoteControl";

        public const String REMOTE_CONTROL_INTERFACE_LIBRARY_NAME = "RemoteControlInterface.dll";

        public const String REMOTE_CONTROL_COMPONENT_NAME = "RemoteControl";

        public const String REMOTE_CONTROL_SERVICE_PARAMS = "-service";

        public const String REMOTE_CONTROL_REG_KEY_DESCRIPTION = "Description";

        /// <summary>
        /// A full type name for a reflection lookup, so it has to match the namespace and class of
        /// the loaded library exactly, case included.
        /// </summary>
        public const String REMOTE_CONTROL_INTERFACE_NAME_SPACE = "Fenberex.ModularComponents.RemoteControlInterface.LaunchRemoteControl";

        /// <summary>
        /// Method names are matched as strings, so renaming the method in the library breaks the
        /// lookup without any compile error.
        /// </summary>
        public const String REMOTE_CONTROL_INTERFACE_PROTOCOL_METHOD_NAME = "GetProtocolVersion";

        public const String REMOTE_CONTROL_INTERFACE_START_VNC_SESSION_METHOD_NAME = "StartVncSession";

        /// <summary>
        /// Compared with the value GetProtocolVersion returns; a library that reports any other
        /// version counts as unsupported.
        /// </summary>
        public const int REMOTE_CONTROL_SUPPORTERED_PROTOCOL_VERSION = 1;

        public const String REMOTE_CONTROL_DEFAULT_SHOW_MORE_BUTTON_TXT = "More";

        /// <summary>
        /// A negative number so that it can never collide with a real Windows session id, which is
        /// zero or above.
        /// </summary>
        public const int FENBEREX_REMOTE_ACCESS_SESSION_ID = -999; // When user save credentials on login windows, he get fenberex session of "-999"


        #endregion

        #region FenbeRex RDS functionality
        public const int POST_TOSERVER_MAX_ALLOWED_NUMBER_OF_ELEMENTS = 100;
        public const string DEFAULT_FENBEREX_SERVER_RDS_NAME = "FenbeRex Server";
        public const string DEFAULT_RDS_NAME_PARAMETER = "RdsName";
        /// <summary>
        /// Starts with '&amp;', so it can only be appended after a query string that already has at
        /// least one parameter.
        /// </summary>
        public const string GET_MESG_RDS_FORCE_REGISTER = "&forceRegisterRds=true";
	    #endregion // FenbeRex RDS functionality
        #region Download Utility
        /// <summary>
        /// A random sleep up to this bound spreads out downloads from many agents; the unit depends
        /// on the caller.
        /// </summary>
        public const int DOWNLOAD_FILE_MAX_RANDOM_SLEEP_TIME = 60;
        public const int INVALID_PORT_VALUE = -1;

		/// <summary>
		/// Zero falls back to the default port 80 rather than counting as a real port.
		/// </summary>
		public const int INVALID_PORT_NUMBER = 0;// 0 - invalid number (it will use the default port - 80) 
        /// <summary>
        /// 65535 is the largest TCP port; values above it fall back to the default port 80.
        /// </summary>
        public const int INVALID_MAX_PORT_NUMBER = 65535;    // max port number is - 65535 (if bigger then default port (80) must be used)     
        public const int DEFAULT_SEND_STATUS_TIME_INTERVAL = 30000;
        public const int RESUME_GET_MSG_AFTER_SEND_STATUS_REQ_TIMEOUT = 3000; //the period of time for SwitchToGetMsServerThread thread to wait after SendStatus(software inv) ends.
        /// <summary>
        /// 3600000 ms is one hour.
        /// </summary>
        public const int DEFAULT_MINIMAL_SEND_STATUS_TIME_INTERVAL = 3600000;
        public const int DEFAULT_MONITORING_SEND_STATUS_TIME_INTERVAL = 300000; // 5 Min
        public const int DEFAULT_INVENTORY_SEND_STATUS_TIME_INTERVAL = 3600000; // Hour
        public const int DEFAULT_PATCH_MANAGEMENT_SEND_STATUS_TIME_INTERVAL = 3600000; // Hour        
        public const int DEFAULT_RELAY_PATCHMANAGEMENT_DELAY_TIME = 120000; // 2 Min        
        public const int DEFAULT_REPORT_SETTINGS_ID_DELAY_TIME = 120000; // 2 Min
        /// <summary>
        /// Upper bound of a random delay, so agents do not all probe the proxy at the same moment.
        /// </summary>
        public const int PROXY_AVAILABILITY_MAX_RANDOM_VALUE = 5000;// 5 Seconds
        public const int DOWNLOAD_FILE_DEFAULT_RETRIES = 1;
        // this is the default time that WinInetHTTPClient will wait until response will come , as defined in microsoft documentation.
        // if this value is too short the client will not get the desired file . e.g. Remote Control upgrade. when Aleady we downloaded over 40MB and this limitation didn't allow to finish the dowload,
        public const int DOWNLOAD_FILE_DEFAULT_TIME_OUT = 300000; 
        /// <summary>
        /// Zero means block forever, so it can never serve as a real timeout and must be caught
        /// before it reaches the HTTP client.
        /// </summary>
        public const int DOWNLOAD_FILE_INVALID_TIME_OUT_VALUE = 0; //0 specifies no time-out, and causes a function to block indefinitely. while waiting for the requested resource.
        #endregion
        #region Packet Format & header
        //===== BEGIN: Packet Format & header values =====//
        // All packages returned from server are in xml format.
        public const string PROTOCOL_ID_XML_ELEMENT_NAME = "agen:protocolId";
        #endregion

		#region Resource Locker Values

		public const string LOCK_VALUE = "Lock";
		public const string UNLOCL_VALUE = "UnLock";
		#endregion Resource Locker

		#region

		public const string UDP_VERSION_MESSAGE = "version";
		public const string UDP_WAKEUP_MESSAGE = "wakeupflag";
		#endregion

        #region Global Parameters
        public const string SESSION_ID_KEY_NAME = "SESSION_ID";
        #endregion 

		#region Process Communication
		public const string PROCESS_ON_LINE_STATUS = "ProcessOnLine";
		public const string PROCESS_EXIT_STATUS = "ProcessExit";
		public const string REQUEST_STATUS = "RequestStatus";
        /// <summary>
        /// The "Global\" prefix puts the event in the machine-wide namespace, so a service and
        /// processes in user sessions can all open it.
        /// </summary>
        public const string GLOBAL_EVENT_FOR_SESSION_UTILITIES_CLOSE = @"Global\EventForSessionUtilitiesClose";

		public const string SESSION_ACTIVE_VALUE = "Active";
		#endregion Process Communication

		#region Registry Constants

		public const string AGENT_SERVICE_NAME = "FenbeRexAgent";

		public const string REGISTRY_PROXY_PATCH_MANAGEMENT_UNINSTALL_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{7F31DE85-62C5-4ACF-BA7C-E497827A4AB5}";

        /// <summary>
        /// The GUID's packed form in REGISTRY_MSI_GUILD is what appears in
        /// REGISTRY_MSI_UNINSTALL_PATH_2, so these two entries must change together.
        /// </summary>
        public const string REGISTRY_MSI_UNINSTALL_PATH_1 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{FC5E1D1D-6D3F-4844-A937-567D589F655E}";

        public const string REGISTRY_MSI_UNINSTALL_PATH_2 = @"SOFTWARE\Classes\Installer\Products\D1D1E5CFF3D644849A7365D785F956E5";

		public const string REGISTRY_MSI_UNINSTALL_USER_DATA = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData";

		/// <summary>
		/// Must match the last segment of REGISTRY_MSI_UNINSTALL_PATH_2.
		/// </summary>
		public const string REGISTRY_MSI_GUILD = "D1D1E5CFF3D644849A7365D785F956E5";

        public const string INSTALL_AGENT_UNINSTALL_REG_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\FenbeRex_is1";

        public const string REGISTRY_WIX_MSI_UNINSTALL_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\A94431B6F65B9194FB8DB4F5B48664B8";
		public const string AGENT_DISPLAY_NAME = "FenbeRex Agent";

		public const string AGENT_PUBLISHER = "FenbeRex Ltd";

        public const String DEVICE_PACKET_MANAGEMENT_LISTENING_FOLDER_NAME = "PackManagerUpdater";

        public const String CREDENTIAL_PROVIDERS_INSTALL_MODE = "install";

        public const String CREDENTIAL_PROVIDERS_UNINSTALL_MODE = "uninstall";

        /// <summary>
        /// Machine-wide named event through the "Global\" prefix, so any session can signal the
        /// agent to close.
        /// </summary>
        public const String FENBEREX_CLOSE_AGENT_EVENT_NAME = @"Global\FenbeRexCloseAgentEvent";
        #endregion Registry Constants

		#region Shortcut

		public const string DEFAULT_SHORTCUT_FILE_NAME = "FenbeRex";
        
        #endregion

		#region

        /// <summary>
        /// The MAC address delimiter char.
        /// </summary>
        public const String MAC_ADDRESS_DELIMITER_CHAR = "-";

        /// <summary>
        /// The MAC address delimiter char.
        /// </summary>
        public const String OLD_MAC_ADDRESS_DELIMITER_CHAR = @":";

        /// <summary>
        ///  The min number of seperates to have a valid mac. 
        /// </summary>
        public const int MIN_SEPARATES_FOR_MAC_ADDRESS = 4;

		#endregion
        #region Upgrade Parameters

        public const string AGENT_UPGRADE_INVALID_PROXY_SERVER_VALUE = "None";

        public const string AGENT_BACKUP_LOGS_FOLDER_NAME = "AgentBackupLogs";
        
        #endregion  Upgrade Parameters

        #region Inter Process Communication (IPC) - Name Pipe Constrants
        /// <summary>
        /// How much times try to connect to a pipe.
        /// Usually used only by the clients, but before a server wants to connect to a pipe it needs
        /// to wait its turn to have a chance to recieve a client connection.
        /// </summary>
        public const int MAX_PIPE_CONNECT_ATTEMPT = 20;
		#endregion IPC Constants 

		#region SAInfrastructre

		/// <summary>
		/// A machine-wide mutex that every process has to take before touching the configuration
		/// file; renaming it on one side alone lets two writers in at the same time.
		/// </summary>
		public const string GLOBAL_MUTEX_NAME = @"Global\FenbeRexAgentConfigurationFileMutex" ;
		#endregion SAInfrastructre

		#region Session Utilities Params Constants
		/// <summary>
		/// Fixed argument positions: 0 is the command type, 1 is the pipe name, and 2 is the first
		/// index for missing-scan commands.
		/// </summary>
		public const int SESSION_UTILITIES_COMMAND_TYPE_INDEX = 0;
		public const int SESSION_UTILITIES_MIN_MISSING_SCAN_COMMAND_INDEX = 2;
		public const int SESSION_UTILITIES_PIPE_NAME_COMMAND_INDEX = 1;
		#endregion Session Utilities Params Constants

        #region Uninstall Agent Utilities
        public const int UNINSTALL_AGENT_UTILITIES_MAX_START_RETRYS = 4; 
        #endregion Uninstall Agent

        #region Folder Names
        /// <summary>
        /// used for the logs folder.
        /// path will be the main installation folder option, i.e, "C:\Program Files (x86)\Fenberex"
        /// </summary>
        public const string AGENT_LOG_FOLDER_NAME = "logs";
        public const string AGENT_CONFIGURATION_FOLDER_NAME = "Configuration";
        public const string AGENT_PATCH_MANAGEMENT_UTILITY_FOLDER_NAME = "PatchManagementUtility";
        #endregion Folder Names

        #region Name Pipe Values
        public const string NAME_PIPE_WRITE_ACTION = "Write";

        public const string NAME_PIPE_READ_ACTION = "Read";
        #endregion Name Pipe values

        #region Patch Management Landetro
        /// <summary>
        /// used for the patchManagement debug logs path.
        /// path will be the main installation folder with the "logs\PatchManagementUtility\DebugLogs" option, i.e, "C:\Program Files (x86)\Fenberex\logs\PatchManagementUtility\DebugLogs"
        /// </summary>
        public const string PATCH_MANAGEMENT_LANDETRO_DEBUG_LOGS_PATH = "DebugLogs";
        
        /// <summary>
        /// used for the patchManagement operation logs path.
        /// path will be the main installation folder with the "logs\PatchManagementUtility\OperationalLogs" option, i.e, "C:\Program Files (x86)\Fenberex\logs\PatchManagementUtility\OperationalLogs"
        /// </summary>
        public const string PATCH_MANAGEMENT_LANDETRO_OPERATIONAL_LOGS_PATH = "OperationalLogs";
        #endregion Patch Management Landetro

        #region Shortcut COnstatnts
         /// <summary>
         /// The shortcut key value property name in the config file - 'XML'.
         /// </summary>
         public const string SHORTCUT_KEY_VALUE_PROPERTY_NAME = "ShortcutKeyValue";

         /// <summary>
         /// The shortcut ICON file property name in the config file - 'XML'.
         /// </summary>
         public const string SHORTCUT_ICON_FILE_NAME="IconFileName";

         /// <summary>
         /// The checked value of the property 'SubmitSRShortcut' for desktop  shortcut.
         /// </summary>
         public const string SHORTCUT_SUBMIT_SR_SHORTCUT_PROPERTY_NAME = "SubmitSRShortcut";
        #endregion 

        #region Credential Providers
         /// <summary>
         /// The credential providers installed state property name in the config file - 'XML'.
         /// </summary>
         public const string CREDENTIAL_PROVIDER_INSTALLED_STATE_PROPERTY_NAME = "InstalledState";
        
        /// <summary>
        /// The AgentSetting Id property name in the AgentConfiguration.xml used for the dynamic Config file upload - 'XML'.
        /// </summary>
        public const string DYNAMIC_CONFIGURATION_AGENT_SETTINGS_ID_PROPERTY_NAME = "AgentSettingsID";

        #endregion

        #region Patch Management Properties
		public const string SUPPORT_LOG_PREFIX = "Support_PatchManagement";

		/// <summary>
		/// Asset ids longer than 64 characters exceed this limit.
		/// </summary>
		public const int MAX_ASSET_ID_LENGTH = 64;
        #endregion 

        #region Registration shortcut 
        public const int REGISTRATION_SHORTCUT_SLEEP_INTERVAL = 5000;//A 5 wait interval after XmlConfigFileChangedCapsule
        #endregion Registration shortcut 

        #region FenbeRexWorkerConstants
        public const string POWERSHELL_REGISTRY_PATH = @"SOFTWARE\Microsoft\PowerShell";
        public const string POWERSHELL_REGISTRY_INSTALL_KEY_NAME = "Install";
        public const string POWERSHELL_REGISTRY_POWERSHELLENGINE_KEY_NAME = "PowerShellEngine";
        public const string POWERSHELL_REGISTRY_VERSION_KEY_NAME = "PowerShellVersion";
        #endregion


        /// <summary>
        /// Format string where {0} is the operation and {1} is the file; string.Format throws if
        /// fewer than two arguments are given.
        /// </summary>
        public const string FAILED_SHA256_CHECKSUM = "{0} failed - {1} failed SHA256 checksum test - file deleted.";
        public const string ENABLE_PATCH_MANAGEMENT = @"Enable Patch Management";
        public const string ENABLE_VIDEO_TICKET = @"Enable Video Ticket";
        public const string TOAST_NOTIFICATION_LIBRARY_NAME = @"FenbeRexToastNotificationsEngineUtilities.dll";

        /// <summary>
        /// Major version 10, minor version 0.
        /// </summary>
        public const uint WINDOWS_10_MAJOR_VERSION = 0x0A;
        public const uint WINDOWS_10_MINOR_VERSION = 0;
        public const ushort WINDOWS_10_SERVICE_PACK_MAJOR = 0;

        public const uint WINDOWS_8_MAJOR_VERSION = 0x06;
        /// <summary>
        /// Version 6.3 is Windows 8.1, not 8.0 (6.2), so a check against this value excludes plain
        /// Windows 8.
        /// </summary>
        public const uint WINDOWS_8_MINOR_VERSION = 3;
        public const ushort WINDOWS_8_SERVICE_PACK_MAJOR = 0;

        /// <summary>
        /// Version 6.0 with service pack 2.
        /// </summary>
        public const uint WINDOWS_VISTA_MAJOR_VERSION = 0x06;
        public const uint WINDOWS_VISTA_MINOR_VERSION = 0;
        public const ushort WINDOWS_VISTA_SERVICE_PACK_MAJOR = 2;

        public const String APP_ID = @"com.fenberex.agent";

        public const int STOP_PROCESS_TIME_OUT = 10000;//enough time for test/video ticket to finish
        public const int PIPE_MAX_BUFFER_SIZE = 2048;

        #region Video Ticket constant
        public const String SYSTEM_REJECTED = @"SystemRejected";
        public const String ENCODED_DEFAULT_NAME = @"libx264";
        public const String DEFAULT_BITRATE = @"512k";
        public const int DEFAULT_MAX_LENGTH = 60;

        /// <summary>
        /// Property names are matched as written, so the spelling here must match the configuration
        /// file exactly.
        /// </summary>
        public const String ENABLED_VIDEO_TICKET_PROPERTY_NAME = "EnabledVideoTickete";
        public const String ENCODED_PROPERTY_NAME = "Encoded";
        public const String BITRATE_PROPERTY_NAME = "Bitrate";
        public const String MAX_LENGTH_PROPERTY_NAME = "MaxLength";

        public const String VIDEO_ENCODER_FILE_NAME = "VideoEncoder.exe";
        public const String VIDEO_ENCODER_ZIP_FILE_NAME = "VideoEncoder.zip";

        public const String VIDEO_ENCODER_DOWNLOAD_INTERVAL = @"VideoEncoderDownloadInterval";
        /// <summary>
        /// Counted in hours, unlike the millisecond intervals elsewhere.
        /// </summary>
        public const int VIDEO_ENCODER_DOWNLOAD_INTERVAL_DEFAULT_VALUE = 6; // Default interval constant is 6 hours

        /// <summary>
        /// Counted in seconds.
        /// </summary>
        public const int HOT_KEY_WINFROM_TIMEOUT = 30; // In 30 seconds the client did not pressed the key the user rejected the video ticket session. 

        /// <summary>
        /// Format placeholders: {0} is the codec (such as ENCODED_DEFAULT_NAME), {1} is the bitrate
        /// (such as DEFAULT_BITRATE), and {2} is the output file. "scale=1280:-2" keeps the aspect
        /// ratio and makes the height an even number, which yuv420p needs.
        /// </summary>
        public const String FFMPGE_COMMAND_LINE = "-f gdigrab -framerate 15 -i desktop -profile:v baseline -level 3.0 -vcodec:v {0} -preset slow -an -b:v {1}  -vf fps=15 -an  -pix_fmt yuv420p -vf scale=1280:-2 {2}";

        /// <summary>
        /// 512 * 1024 = 524288 bytes.
        /// </summary>
        public const long UPLOAD_BUFFER_SIZE = 512 * 1024; //512 KB
        #endregion

        #region Embedded Services constants

        //====Registry===
        public const string AGENT_EMBEDDED_SERVICES_REGISTRY_PATH = @"SOFTWARE\FenbeRex\SAEmbeddedServices\TeamViewer\";


        //====TeamViewer=====

        public const String TEAM_VIEWER_SERVICE_NAME = @"TeamViewer";
        public const String FENBEREX_DESCRIPTION_SUFFIX = "Provided by FenbeRex";
        public const String TEAM_VIEWER_OEM_ID=@"OemID";

        //===Install--uninstall===
        public const String EMBEDDED_SERVICES_FOLDER_NANE = @"EmbeddedServices";
        public const String EMBEDDED_SERVICES_ZIP_FILE_NAME = @"install.zip";
        public const String EMBEDDED_SERVICES_OEM_GUI_KEY = @"OEM_ID";
        public const String EMBEDDED_SERVICES_TOKEN_ID = "Token";

        public const String TEAM_VIEWER_SETUP_FILE_NAME = @"TeamViewer_Host_Setup.exe";
        public const String TEAM_VIEWER_UNINSTALL_FILE_NAME = @"uninstall.exe";
        public const String TEAM_VIEWER_CLIENTID_KEY_NAME = @"TeamViewerClientID";

        
        public const String TEAM_VIEWER_PROCESS_NAME = @"TeamViewer";
        public const String TEAM_VIEWER_TEMPORARY_FOLDER_NAME = @"temp";

        public const String TEAM_VIEWER_ENABLE_TEAM_VIEWER_PROPERTY = "EnableTeamViewer";
        /// <summary>
        /// DEFAULT_NUMBER_OF_SEND at -1 sits outside the range 0 to this maximum, which marks a
        /// count that has not been set.
        /// </summary>
        public const int MAXIMUM_NUMBER_OF_SEND = 2;
        public const int DEFAULT_NUMBER_OF_SEND = -1;
        //----TV services regisrty key
        public const String AGENT_SERVICES_REGISTRY_INSTALLED_BY_FENBEREX = "Installed_By_FenbeRex";

        //==Stop process services
        public const String TEAM_VIEWER_STOP_TEAM_VIEWER_INTERVAL_PROPERTY_NAME = "StopTeamViewerInterval";
        /// <summary>
        /// 300000 ms is 5 minutes.
        /// </summary>
        public const int TEAM_VIEWER_STOP_TEAM_VIEWER_INTERVAL_DEFAULT_VALUE = 300000;

        public const String SESSION_CONNECTED_CHECKER_INTERVAL_PROPERTY_NAME = "SessionConnectedcheckerInterval";
        /// <summary>
        /// 30000 ms is 30 seconds.
        /// </summary>
        public const int SESSION_CONNECTED_CHECKER_INTERVAL_DEFAULT_VALUE = 30000;        

        #endregion

        #region TeamViewer Constants

        public const String TEAMVIEWER_REGISTRY_PATH = @"SOFTWARE\TeamViewer";

        public const String TEAMVIEWER_OEM_ID_REGISTRY_KEY = "OEMID";

        public const String TEAMVIEWER_PROCESS_NAME = @"TeamViewer_Desktop";

        //Update check interval
        public const String TEAMVIEWER_DISABLE_UPDATE_REG_KEY = @"UpdateCheckInterval";

        //Auto update mode
        public const String TEAMVIEWER_DISABLE_AUTO_UPDATE_MODE_REG_KEY = @"AutoUpdateMode";

        public const String TEAMVIEWER_OPTIONS_PASSWORD_AES = @"OptionsPasswordAES";

        public const int TEAMVIEWER_DISABLE_UPDATE_REG_VALUE = 2;

        public const String TEAMVIEWER_DISABLE_UNATTENDED_ACCESS_WIZARD_SHOWN_KEY = @"UnattendedAccessWizardShown";

        public const int TEAMVIEWER_DISABLE_UNATTENDED_ACCESS_WIZARD_REG_VALUE = 1;

        //TV attended
        public const String TEAMVIEWER_ATTENDED_EMBEDDED_NAME = @"TeamViewerQuickSupport";

        public const String TEAMVIEWER_ATTENDED_FILE_NAME = "TeamViewerQS.exe";
        public const String TEAMVIEWER_ATTENDED_QUICK_SUPPORT_ZIP_FILE_NAME = "FenbeRexTVQS.zip";

        /// <summary>
        /// Equals Windows error 1326 (ERROR_LOGON_FAILURE), a bad user name or password.
        /// </summary>
        public const int TEAMVIEWER_ATTENDED_BAD_USER_NAME_OR_PASSWORD = 1326;

        public const String TEAMVIEWER_SETTINGS_PASSWORD = "SettingsPassword";

        public const String TEAM_VIEWER_ROLLOUT_FILE = "rolloutfile.tv13";

        public const String TEAM_VIEWER_PROTOCOL_VERSION = "protocolVersion";

        public const String TEAM_VIEWER_ACTION_TYPE = "actionType";

        public const String TEAM_VIEWER_SHORTCUT_LINK = "TeamViewer 13 Host.lnk";

        #endregion

        #region Deployment

        public const string MSI_UNINSTALL_GUID_PROPERTY = "MsiUninstallGUID";

        public const string MSI_UPGRADE_FOLDER = "msiupgrade";

        /// <summary>
        /// A relative path with a backslash that sits under MSI_UPGRADE_FOLDER; the two must stay
        /// in step.
        /// </summary>
        public const string MSI_UPGRADE_LOG_FOLDER = "msiupgrade\\logs";

        public const string AGENT_UPGRADE_ENGINE_ASSEMBLY_NAME = "TelnoNex.dll";

        public const string AGENT_OBJECTS_MANAGER_FILE_NAME    = "AgentObjectsManager.dll";

        /// <summary>
        /// Carries the same value as AGENT_STARTUP_PRORERTY_DEFAULT_VALUE.
        /// </summary>
        public const string START_AGENT_PROPERTY_CONFIRM_VALUE = "AgentStartupProperty";

        public const string AGENT_STARTUP_PRORERTY_DEFAULT_VALUE = "AgentStartupProperty";
        
        public const string UPDATE_MESSAGE_TO_SERVER_SUCCESSFULLY_SENT = "UpdateMessageToServerSuccessfullySent";

        public const string LOG_TYPE_DEPLOYMENT = "Deployment";

        public const string SLEEP_BETWEEN_SENDING = "SleepBetweenSending";

        public const string OLD_AGENT_VERSION = "OldAgentVersion";

        public const string UNINSTALL_AGENT_FROM_MSI = "UninstallAgentFromMsi";

        public const string UNINSTALLED_AGENT_FROM_MSI = "UninstalledAgentFromMsi";

        public const string AGENT_STARTUP_PROPERTY_DESCRIPTION = "AgentStartupPropertyDescription";
        
        #endregion

        #region Automic

        public const string AUTOMIC_PROPERTY_ROOT_FOLDER = @"AutomicRootFolder";
        //This should not be set to a folder other than the default, but it was in the original PS script, and it will make life much easier :)
        // The root of the system folder's drive; the separator keeps GetPathRoot defined where the host has no system folder.
        public static string AUTOMIC_DEFAULT_ROOT_FOLDER = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar), "Automic");
        public const String AUTOMIC_LOGS_FOLDER_NAME = @"AutomicLogs";

        public const String AUTOMIC_SERVICE_NAME = @"UC4.ServiceManager";

        public const string AUTOMIC_SERVICE_MANAGER_FOLDER_NAME = "ServiceManager";

        public const string AUTOMIC_AGERNTS_ROOT_FOLDER = @"Agents";
     
        public const string AUTOMIC_SERVICE_MANAGER_INI_FILE = @"bin\ucybsmgr.ini";

        /// <summary>
        /// The 32-bit and 64-bit file sets differ, so the caller has to pick the pair that matches
        /// the machine's bitness.
        /// </summary>
        public const string AUTOMIC_WINDOWS_AGENT_INI_FILE_WIN32 = @"bin\UCXJWI3.ini";

        public const string AUTOMIC_WINDOWS_AGENT_INI_FILE_WiN64 = @"bin\UCXJWX6.ini";

        public const string AUTOMIC_WINDOWS_EXECUTABLE_FILE_PATH_WIN32 = @"bin\ucxjwi3.exe";

        public const string AUTOMIC_WINDOWS_EXECUTABLE_FILE_PATH_WIN64 = @"bin\ucxjwx6.exe";

        public const string AUTOMIC_SERVICE_MANAGER_EXECUTABLE_FILE_PATH =@"bin\UCYBSMgr.exe";

        public const string AUTOMIC_UC4_SMC_FILE_NAME = @"uc4.smc";

        public const string AUTOMIC_UC4_SMD_FILE_NAME=@"UC4.smd";

        public const string AUTOMIC_GLOBAL_INI_SECTION = @"GLOBAL";

        public const string AUTOMIC_COMMUNICATION_INI_SECTION = @"TCP/IP";

        public const string AUTOMIC_SQL_INI_SECTION = "SQL";

        public const string AUTOMIC_ORACLE_INI_SECTION = "ORACLE";

        public const string AUTOMIC_CP_LIST_INI_SECTION = @"CP_LIST";

        public const string AUTOMIC_AGENT_LOGICAL_NAME_INI_KEY = "name"; 

        public const string AUTOMIC_SYSTEM_LOGICAL_NAME_INI_KEY = "system";

        public const string AUTOMIC_SERVER_ADDRESS_INI_KEY = "cp";
        
        public const string AUTOMIC_LOG_FILE_INI_KEY = "LOGGING";

        public const string AUTOMIC_AGENT_TO_AGENT_INI_KEY = @"port";

        public const string AUTOMIC_SERVICE_MANAGER_CREATE_COMMAND_LINE = @"-install";

        public const string AUTOMIC_SERVICE_MANAGER_STOP_AND_REMOVE_COMMAND_LINE = @"-remove";

        public const string AUTOMIC_JDK_FOLDER_NAME = @"JDK";

        public const string AUTOMIC_REST_AGENT_JAR_FILE_PATH = @"bin\ucxjcitx.jar";

        public const string AUTOMIC_REST_AGENT_INI_FILE = @"bin\ucxjcitx.ini";

        public const string JDK_JAVA_EXECUTABLE_FILE_PATH = @"bin\java.exe";

        public const string AUTOMIC_DB_AGENT_JAR_FILE_PATH = @"bin\ucxjsqlx.jar";

        public const string AUTOMIC_DB_AGENT_INI_FILE = @"bin\ucxjsqlx.ini";

        public const string AUTOMIC_DB_USE_WINDOWS_AUTHENTICATION_INI_KEY = "WindowsAuthentication";
        public const string AUTOMIC_DB_USE_ORA_CLIENT_INI_KEY = "useOraClient";
        public const string AUTOMIC_DB_ORACLE_ENABLE_OUTPUTT_INI_KEY = "enable_Output";
        public const string AUTOMIC_DB_ORACLE_VSESSION_MACHINE_INI_KEY = "vsession_Machine";
        public const string AUTOMIC_DB_TYPE_INI_KEY = "type";

        public const string AUTOMIC_JAVA_VERSION = "java version";
        #endregion Automic

        #region ABot
        public const string AUTOMIC_ABOT_VERSION_FILE_NAME = @"lib\ABotRunnerVersion.json";
        public const string AUTOMIC_ABOT_DEFAULT_VERSION_VALUE = "1.0.0.0";
        #endregion
    }
}
