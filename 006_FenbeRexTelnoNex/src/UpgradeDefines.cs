/*
 * Holds compile-time constants for an agent upgrade: service and executable names, package and
 * folder names, configuration keys, registry paths and a few numbers. They are grouped in one
 * internal class so code in the same assembly refers to them by name.
 */
namespace FenbeRex.TelnoNex
{
    internal class UpgradeDefines
    {
        public const string AGENT_SERVICE_NAME = "FenbeRexAgent";
        public const string RCC_SERVICE_NAME = "FenbeRexRCC Remote";
        /// <summary>
        /// Unlike the two service names above, these two values are executable file names that end
        /// in .exe.
        /// </summary>
        public const string DELPHI_SERVICE_NAME = "IliAS.exe";
        public const string NET_SERVICE_NAME = "FenbeRexSM.exe";
        public const string RCC_FILE_NAME = "FenbeRexRCC.exe";
        /// <summary>
        /// The two upgrade package names differ only in their architecture suffix.
        /// </summary>
        public const string X86_UPGRAD_PACKAGE_NAME = "upd_x86.zip";
        public const string X64_UPGRAD_PACKAGE_NAME = "upd_x64.zip";
        public const string BACKUP_FOLDER_NAME = "Backup";
        public const string NEW_AGENT_PACKAGE_FOLDER_NAME = "upd";
        public const string SCRIPTS_FOLDER_NAME = "Scripts";
        public const string CONFIGURATION_SUB_FOLDER_NAME = "Configuration";
        public const string PATCH_MANAGEMENT_SUB_FOLDER_NAME = "PatchManagement";
        public const string CONFIGURATION_FILE_NAME = "AgentConfigurationFile.xml";
        /// <summary>
        /// The strings from here to InstalledState are key or setting names, not display text.
        /// </summary>
        public const string REMOTE_CONTROL_ALLOW_REMOTE_CONTROL = "AllowRemoteControl";
        public const string REMOTE_CONTROL_MESSAGE = "RCmessage";
        public const string REMOTE_CONTROL_HEADER = "RemoteControlHeader";
        public const string REMOTE_CONTROL_ACCEPT = "RemoteControlAccept";
        public const string REMOTE_CONTROL_DENY = "RemoteControlDeny";
        public const string REMOTE_CONTROL_CONFIRM = "ConfirmRc";
        public const string REMOTE_CONTROL_RTL = "RTL";
        public const string ALLOW_SUBMIT_SR = "AllowSubmitSR";
        public const string CREDENTIAL_PROVIDER_ENABLE_FENBEREX_PS = "enableFenberexPS";
        public const string SHORTCUT_HOT_KEY = "ShortcutKeyValue";
        public const string SHORTCUT_ICON_FILE_NAME = "IconFileName";
        public const string REFRESH_ICONS_NAME = "RefreshIcons";
        public const string SHORTCUT_FILE_NAME = "SubmitSRShortcut";
        public const string CREDENTIAL_PROVIDER_INSTALL_STATE = "InstalledState";
        public const int DEFAULT_POLLING_TIME = 30;
        public const string MACHINE_ID_BIOS_MANUFACTURER = "BiosManufacturer";
        public const string MACHINE_ID_MAC_ADDRESS = "MACAddress";
        public const string MACHINE_ID_RANDOM = "Random";
        public const string POPUP_LAUNCHER_RTL = "PopUpLauncherControlRTL";
        public const string CHAT_CONTROL_RTL = "ChatControlRTL";
        public const string REGISTRY_KEY_NAME = "KeyName";
        public const int SYSTEM_RESOURCES_TIME_OUT = 5000;
        /// <summary>
        /// This is the registry location where Windows keeps a service's settings. Its last segment
        /// equals AGENT_SERVICE_NAME, and the next path ends with RCC_SERVICE_NAME, so each path
        /// should be changed together with its name.
        /// </summary>
        public const string AGENT_SERVICE_REGISTRY_PATH = @"SYSTEM\CurrentControlSet\services\FenbeRexAgent";
        public const string RCC_SERVICE_REGISTRY_PATH = @"SYSTEM\CurrentControlSet\services\FenbeRexRCC Remote";
        /// <summary>
        /// ImagePath is the standard service value that holds the service executable's path and
        /// command line.
        /// </summary>
        public const string REGISTRY_BIN_PATH_KEY_NAME = "ImagePath";
        public const string REGISTRY_LOG_LEVEL = "LogLevel";
        public const string AGENT_GUID = "{FC5E1D1D-6D3F-4844-A937-567D589F655E}";
        /// <summary>
        /// This is the standard registry location for entries that appear in the list of installed
        /// programs.
        /// </summary>
        public const string UNINSTALL_REG_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string OLD_UNINSTALL_KEY_NAME = "FenbeRex_is1";
        public const string DELPHI_AGENT_SETTING_REG_PATH = @"SOFTWARE\Telvero\Agent";
        /// <summary>
        /// Windows Vista reports major version 6.
        /// </summary>
        public const int WINDOWS_VISTA_OS_MAJOR_VERSION = 6;
    }
}
