namespace FenbeRex.BelveRex
{
    /// <summary>
    /// this enum holds the occurance time per day in case wem hit this time stamp then patch definitions
    /// mechanizm scan for patches
    /// </summary>
    public enum ePAtchMgmtTimeResolution
    {
        PM_NO_OCCURANCE, // no time definition for patch definitions mechanizm
        PM_DAILY_TIMERS , // each day of the week at starting time
        PM_WEEKLY_TIMERS , // each day of the week 
        PM_MONTHLY_TIMERS_BY_DAY_TIME , // each day of the month in 
        PM_MONTHLY_TIMERS_BY_DAY_NAME = 3 , // each day name of the month an example: second sunday of octobar
    }

    /// <summary>
    /// holds the days of the week
    /// </summary>
    public enum WeekDayds
    {
        /// <summary>
        /// Sunday is 1, so Saturday is 7; this numbering differs from System.DayOfWeek, where
        /// Sunday is 0, so convert between the two explicitly rather than casting.
        /// </summary>
        Sunday = 1 ,
        Monday ,
        Tuesday ,
        Wednesday ,
        Thursday,
        Friday, 
        Suturday, 
    }

    /// <summary>
    /// this holds an enum for holding the configuration that is send to all agents based on
    /// its enviornment settings
    /// </summary>
    public enum PatchPattern
    {
        /// <summary>
        /// Values run from eNone = 0 to eNewAssetOneScan = 6 in declaration order, so inserting a
        /// member renumbers every later pattern.
        /// </summary>
        eNone, eDaily, eWeekly, eMonthly, eManual, eNewAssetFirstScan, eNewAssetOneScan

    }

    /// <summary>
    /// holds an enum for reboot configurations
    /// </summary>
    public enum PatchManagementRebootCommands
    {
	    /// <summary>
	    /// eNone is 0 and eDontReboot is 4; each value follows from its position, so keep the order
	    /// when adding options.
	    /// </summary>
	    eNone ,
	    eRebootImmediatelyAfterPatch ,
	    eBetweenHours ,
	    eLetUserDecide ,
	    eDontReboot ,
    }

    /// <summary>
    /// server patch management operation types
    /// </summary>
    public enum ePAtchMgmtServerOperationDefinitions
    {
        /// <summary>
        /// PATCH_MGMT_SCAN is 0, PATCH_MGMT_REMEDIATE is 1 and PATCH_MGMT_RESTART is pinned to 3,
        /// so no member of this enum has the value 2.
        /// </summary>
        PATCH_MGMT_SCAN, // server command for define scan for patches by patch management mechanizim
        PATCH_MGMT_REMEDIATE, // server command for define remediate patches by patch management mechanizim
        PATCH_MGMT_RESTART = 3 , // server command for restart patches by patch management mechanizim
    }

    /// <summary>
    /// patch management operation types
    /// </summary>
    public enum ePatchMgmtOperationType
    {
        /// <summary>
        /// Numbering starts at 1, giving scan = 1, remediate = 2, reboot = 3 and reboot
        /// notification = 4.
        /// </summary>
        PATCH_MGMT_SCAN_OPERATION = 1,
        PATCH_MGMT_REMEDIATE_OPERATION,
        PATCH_MGMT_REBOOT_OPERATION,
        PATCH_MGMT_REBOOT_NOTIFICATION,

        /// <summary>
        /// -999 lies outside the 1..4 range of real operations, so it can mark an operation that
        /// has not been set yet.
        /// </summary>
        PATCH_MGMT_NOT_INITIALIZED_OPERATION = -999 ,

        ePatchMgmtOperationType_DeploySummery = 5,
    }

    /// <summary>
    /// This interface holds an interface for a common call back function are called upon case
    /// the operation that was executed is finished
    /// </summary>
    public enum ePatchMgmtCallBackEnum
    {
        /// <summary>
        /// This enum starts at 0, so its members are numerically one lower than the same-named
        /// members of ePatchMgmtOperationType; map them by name, never by casting the integer.
        /// </summary>
        PATCH_MGMT_SCAN_OPERATION,
        PATCH_MGMT_REMEDIATE_OPERATION,
        PATCH_MGMT_REBOOT_OPERATION,
    }

    /// <summary>
    /// holds patch management definitions
    /// </summary>
    public static class PatchManagementDefinitions
    {
        // holds the file name of the patch management LANDETRO executable file name
        public const string PATCH_MANAGEMENT_LANDETRO_EXECUTABLE_FILE_NAME = "lnssatt.exe";

        // holds the patch management install id
        public const string PATCH_MANAGEMENT_INSTALL_ID = "FenbeRex";

        // holds the default maximum intermediate time wait for installation process of patch management
        public const int PATCH_MANAGEMENT_INSTALL_TIME_OUT = 600 * 1000;

        // holds the fenberex child directory name for location of the inn saller
        public const string PATCH_MANAGEMENT_MSI_SUB_FOLDER_NAME = "PatchManagementUtility\\FenbeRexPmComponent_12_10.msi";

        // holds the upgrade package sub folder at the 
        public const string PATCH_MANAGEMENT_UPGRADE_PACKAGE = "PatchManagementUtility\\FenbeRexPmComponent.zip";

        // holds the extracted file resource of the agent folder in the patch management installation folder
        public const string PATCH_MANAGEMENT_AGENT_TARGET_FOLDER_NAME = "PatchManagementInstallation\\Agent";

        // holds the default name of the patch managemetn cache folder
        public const string PATCH_MANAGEMENT_DEFAULT_CACHE_FOLDER = "PatchManagementUtility\\Repository";

        // holds the name of the patch management last schema file name
        public const string PATCH_MANAGEMENT_LAST_FENBEREX_SCHEMA_RESULT_FILE_NAME = @"PatchManagementUtility\LastFenbeRexSchemaScanResult.xml";

        // holds the name of the patch management scan result path
        public const string PATCH_MANAGEMENT_TEMP_SCAN_RESULT_FILE_NAME = @"PatchManagementUtility\ScanResult.xml";

        // holds the name of the LANDETRO of agent generated category file
        public const string PATCH_MANAGEMENT_LANDETRO_AGENT_INFORMATION_FILE_PATH = @"PatchManagementUtility\AgentLicenseInformation.xml";

        // holds the patch management scan result file path
        public const string PATCH_MANAGEMENT_SCAN_RESULTS_FILE_NAME = @"PatchScanResults.xml";

        // holds the maximum size for LANDETRO version CAB files
        public const int PATCH_MANAGEMENT_MAX_LANDETRO_VERSION_SIZE = 2;

        // holds the LANDETRO version format
        public const string PATCH_MANAGEMENT_LANDETRO_BUILD_FORMAT = "yyyyMMdd";

        // holds the relative path to the patch management installation log file
        public const string PATCH_MANAGEMENT_INSTALLATION_LOG_FILE = @"logs\PatchManagementInstallationLog.txt" ;

        // holds the patch management upgrade log file
        public const string PATCH_MANAGEMENT_UPGRADE_LOG_FILE = @"logs\PatchManagementUpgradeLog.txt" ;


        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes, i.e. 5 MiB, as a long.
        /// </summary>
        public const long PATCH_MANAGEMENT_MAX_INSTALLATION_LOG_FILE_SIZE = 5 * 1024 * 1024 ;

        // holds the format of hour format for next occurance date
        public const string PATCH_MANAGEMENT_SERVER_NEXT_OCCURANCE_DATE_FORMAT = "dd:MM:yyyy:HH:mm:ss" ;

        // holds the hour format 
        public const string PATCH_MANAGEMENT_HOUR_FORMAT = "HH:mm:ss" ;  

        // holds the minimal default roll back time period in Minutes
        public const int PATCH_MANAGEMENT_MINIMAL_REBOOT_NOTIFICATIONTIME_MIN = 1 ;  

        // holds the default roll back time period in Minutes
        public const int PATCH_MANAGEMENT_DEFAULT_REBOOT_NOTIFICATIONTIME_MIN = 5 ;  

        // holds an declration of scan infinit wait time periods
        public const int PATCH_MANAGEMENT_SCAN_THREAD_INFINITY_WAIT = 0x7fffffff ;

        // holds an remediate thread main wait time for closing all operation that are related
        // its value is in milliseconds
        // its value is 30 sec
        public const int PATCH_MANAGEMENT_REMEDIATE_MAIN_THREAD_TIME_OUT = 30 * 1000 ; 

        // holds the default port number for patch management remediate operation for
        // invoking loca relay server is start to work
        public const int PATCH_MANAGEMENT_DEFAULT_RELAY_PORT_VALUE = 1070 ;

 
        // holds the constant that define the NOT in policy for id definitions of settings in policy
        public const int PATCH_MANAGEMENT_NOT_IN_POLICY_ID = 0 ;

        /// <summary>
        /// holds the time out for test the relay server to work
        /// </summary>
        public const int PATCH_MANAGEMENT_TIME_OUT_FOR_RELAY_LAUNCH = 3000 ; // 3 sec = 3000 mSec

        /// <summary>
        /// holds the minimal time out for test the relay server to work
        /// </summary>
        public const int PATCH_MANAGEMENT_MINIMAL_TIME_OUT_FOR_RELAY_LAUNCH = 500 ;

        // holds the operation id for start for the first scan for the patch management
        public const string PATCH_MANAGEMENT_PERFORM_FIRST_SCAN = "PerformFirstPatchesScan" ;

        // holds an string for exectue only one patch scan for newly created asssets
        public const string PATCH_MANAGEMENT_PERFORM_ONCE_PATCHES_SCAN = "PerformOncePatchesScan";

        // holds an run execution pattern for manual execution of scan for patch management
        public const string PATCH_MANAGEMENT_PERFORM_MANUAL_PATCHES_SCAN = "PerformManualPatchesScan" ;

        /// <summary>
        /// User-facing text for a remediate request that arrives with no prior scan.
        /// </summary>
        public const string PATCH_MANAGEMENT_ERROR_MESSAGE_INSTALL_FAILED_WITHOUT_SCAN_ERROR_MESSAGE = "Can not perform remediate patch without scan";

        // holds an error to typical proxy settings
        public const string PATCH_MANAGEMENT_ERROR_MESSAGE_FAILED_TO_SET_POXEY_VALUES = "The agent failed to define proxy patch management setting";

        // holds the user name that is used for the redirection for parent proxy in order to
        // perform patch management scanning 
        public const string PATCH_MANAGEMENT_PROXY_USER_NAME = "FenbeRex";
        // holds an clear text password for parent proxy in order to perform scanning 
        public const string PATCH_MANAGEMENT_PROXY_PASSWORD = "<proxy-password>";
        // this url address holds 
        public const string PATCH_MANAGEMENT_TEST_PROXY_URL = "http://software.landetro.com/lnsupdate/index.txt";

        /// <summary>
        /// A manual scan gets 6 attempts and a scheduled scan gets 1.
        /// </summary>
        public const int PATCH_MANAGEMENT_SCAN_RETRY_FOR_MANUAL_SCAN = 6;
        public const int PATCH_MANAGEMENT_SCAN_RETRY_FOR_SCHEDULED_SCAN = 1;
        /// <summary>
        /// The random delay before a retry is drawn from the range of 5 to 15 minutes.
        /// </summary>
        public const int PATCH_MANAGEMENT_SCAN_RETRY_MINIMUM_RANDOM_TIME_IN_MINUTES = 5;
        public const int PATCH_MANAGEMENT_SCAN_RETRY_MAXIMUM_RANDOM_TIME_IN_MINUTES = 15;

        /// <summary>
        /// A patch id that marks a placeholder entry rather than a real patch.
        /// </summary>
        public const string PATCH_MANAGEMENT_DUMMY_PATCH_ID = "DUMMY_PATCH";

        // supported LANDETRO version
        public const string PATCH_MANAGEMENT_LANDETRO_PRODUCT_GUID_11_4 = "{A0707C59-4B32-48B8-94ED-73BB68E1C569}";
        /// <summary>
        /// The product code of the 12.4 build; the two aliases below choose which GUID counts as
        /// previous and which counts as latest.
        /// </summary>
        public const string PATCH_MANAGEMENT_LANDETRO_PRODUCT_GUID_12_4 = "{160301DE-306A-4ADE-8A47-BC5790AF0486}";

        /// <summary>
        /// Both aliases are const, so a change here takes effect only in assemblies rebuilt against
        /// this file.
        /// </summary>
        public const string PATCH_MANAGEMENT_LANDETRO_PRODUCT_PREVIOUS_GUID = PATCH_MANAGEMENT_LANDETRO_PRODUCT_GUID_11_4 ;
        public const string PATCH_MANAGEMENT_LANDETRO_LATEST_PRODUCT_GUID = PATCH_MANAGEMENT_LANDETRO_PRODUCT_GUID_12_4 ;
	
        /// <summary>
        /// A registry subkey path with no hive prefix; the caller chooses the hive.
        /// </summary>
        public const string LANDETRO_LOG_SETTING_REG_PATH = @"SOFTWARE\LANDETRO\LNSS12\Config" ;

        // holds the patch management unistall definitions
        public const string PATCH_MANAGEMENT_DISPLAY_NAME = "FenbeRex Patch Management" ;

        // holds the minimum task time for remediate operation without the
        // asynchronous callback function of the end of operation
        public const int PATCH_MANAGEMENT_REMEDIATE_OPERATION_MINIMUM_TASK_TIME = 0 ;

        // holds the timers that are maximum supported on windows in order to 
        // maximize number of tasks to support
        public const int PATCH_MANAGEMENT_MAX_SUPPORTED_CONCURENT_TIMERS = 15 ;

        /// <summary>
        /// The half-hour slot length, in minutes.
        /// </summary>
        public const int PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME = 30 ;
        /// <summary>
        /// 1440 / 30 - 1 = 47, one less than the 48 half-hour slots in a day, which matches the
        /// highest zero-based slot index.
        /// </summary>
        public const int PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY = 1440 / 30 - 1 ;

        /// <summary>
        /// The quarter-hour slot length, in minutes.
        /// </summary>
        public const int PATCH_MANAGEMENT_GRANULARITY_QAURTER_HOUR_TIME = 15;
        /// <summary>
        /// 1440 / 15 - 1 = 95, one less than the 96 quarter-hour slots in a day.
        /// </summary>
        public const int PATCH_MANAGEMENT_QUARTER_NUMBER_OF_TIMES_PER_DAY = 1440 / 15 - 1;

        // this parameter is the name of the file that is downloaded as a package for update function
        public const string PATCH_MANAGEMENT_DOWNLOAD_FILE_NAME = "FenbeRexPmComponent_12_10.zip";

        // At client registry path this points to the msi download page
        public const string PATCH_MANAGEMENT_MSI_FILE_NAME_REG_PATH = "SOFTWARE\\Classes\\Installer\\Products\\ED103061A603EDA4A874CB7509FA4068\\SourceList";
    }
}
