using System;

namespace FenbeRex.BelveRex
{
    /// <summary>
    /// Handler names used as lookup keys. Several values differ from their constant names. For
    /// example, the broadcast handler maps to "PopUpLauncherHandler" and the network usage handler
    /// to "NetworkUsage".
    /// </summary>
    public static class AgentHandlerName
    {
        #region Members
        /// <summary>
        /// inventory handler name
        /// </summary>
        public const String SA_INVENTORY_HANDLER = "InventoryHandler";
        /// <summary>
        /// agent upgrade handler name
        /// </summary>
        public const String SA_AGENT_UPGRADE_HANDLER = "AgentUpgradeHandler";
        /// <summary>
        /// credential provider handler name
        /// </summary>
        public const String SA_CREDENTIALPROVIDER_HANDLER = "CredentialProviderHandler";
        /// <summary>
        /// rt monitoring handler name
        /// </summary>
        public const String SA_RT_MONITORING_HANDLER = "RTMonitoringHandler";
        /// <summary>
        /// performance monitoring handler name
        /// </summary>
        public const String SA_PERFORMANCE_MONITORING_HANDLER = "PerformanceMonitoringHandler";
        /// <summary>
        /// software handler name
        /// </summary>
        public const String SA_SOFTWARE_HANDLER = "SoftwareHandler";
        /// <summary>
        /// hardware handler name
        /// </summary>
        public const String SA_HARDWARE_HANDLER = "HardwareHandler";
        /// <summary>
        /// storage handler name
        /// </summary>
        public const String SA_STORAGE_HANDLER = "StorageHandler";
        /// <summary>
        /// rc launcher handler name
        /// </summary>
        public const String SA_REMOTE_CONTROL_HANDLER = "RcLauncherHandler";
        /// <summary>
        /// UDP Acceleration handler name
        /// </summary>
        public const String SA_UDP_ACCELERATION_HANDLER = "UDPAccelerationHandler";
        /// <summary>
        /// report session handler name
        /// </summary>
        public const String SA_REPORT_SESSIONS_HANDLER = "ReportSessionsHandler";
        /// <summary>
        /// broadcast launcher handler name
        /// </summary>
        public const String SA_BROADCAST_LAUNCHER_HANDLER = "PopUpLauncherHandler";
        /// <summary>
        /// chat launcher handler name
        /// </summary>
        public const String SA_CHAT_LAUNCHER_HANDLER = "ChatlauncherHandler";
        /// <summary>
        /// hot key handler name
        /// </summary>
        public const String SA_HOT_KEY_HANDLER = "HotKeyHandler";
        /// <summary>
        /// pipe server handler name
        /// </summary>
        public const String SA_PIPE_SERVER_HANDLER = "PipeServerHandler";
        /// <summary>
        /// open web browser handler name
        /// </summary>
        public const String SA_OPEN_WEB_BROWSER_HANDLER = "OpenWebBrowserHandler";
        /// <summary>
        /// process list monitoring handler name
        /// </summary>
        public const String SA_PROCESS_LIST_HANDLER = "ProcessListHandler";
        /// <summary>
        /// CPU monitoring handler name
        /// </summary>
        public const String SA_CPU_HANDLER = "CPUMonitoringHandler";
        /// <summary>
        /// network use monitoring handler name
        /// </summary>
        public const String SA_NETWORK_USAGE_HANDLER = "NetworkUsage";
        /// <summary>
        /// memory monitoring handler name
        /// </summary>
        public const String SA_FREE_MEMORY_HANDLER = "FreeMemoryHandler";
        /// <summary>
        /// memory percentage use handler name
        /// </summary>
        public const String SA_MEMORY_RATIO_HANDLER = "MemoryRatioHandler";
        /// <summary>
        /// hard disk use after check handler name
        /// </summary>
        public const String SA_HD_USE_DISK_SPACE_HANDLER = "HDUseDiskSpaceHandler";
        /// <summary>
        /// startup monitoring handler name
        /// </summary>
        public const String SA_STARTUP_SERVICES_HANDLER = "StartUpServicesHandler";
        /// <summary>
        /// check running process handler name
        /// </summary>
        public const String SA_PROCESS_MONITOR_HANDLER = "ProcessMonitorHandler";
        /// <summary>
        /// scripts handler name
        /// </summary>
        public const String SA_SCRIPTS_HANDLER = "ScriptsHandler";
        /// <summary>
        /// registry keys handler name
        /// </summary>
        public const String SA_REGISTRY_KEYS_HANDLER = "RegistryKeysHandler";
        /// <summary>
        /// server redirection handler name
        /// </summary>
        public const String SA_SERVER_REDIRECTING_HANDLER = "ServerRedirectingHandler";
        /// <summary>
        /// rds redirection handler name
        /// </summary>
        public const String SA_RDS_REDIRECTING_HANDLER = "RDSRedirectingHandler";
        /// <summary>
        /// shortcut handler name
        /// </summary>
        public const String SA_SHORTCUT_HANDLER = "ShortcutHandler";
        /// <summary>
        /// disable agent handler name
        /// </summary>
        public const String SA_DISABLE_AGENT_HANDLER = "DisableAgentHandler";
        /// <summary>
        /// patch management handler name
        /// </summary>
        public const String SA_PATCH_MANAGEMENT_HANDLER = "PatchManagementHandler";
        /// <summary>
        /// Feature pack manager handler name
        /// </summary>
        public const String SA_FEATURE_PACK_MANAGER_HANDLER = "FeaturePackManagerHandler";


        /// <summary>
        /// patch management proxy handler name
        /// </summary>
        public const String SA_PROXY_PATCH_MANAGEMENT_HANDLER = "ProxyPatchManagementHandler";
        
        /// <summary>
        /// dynamic configuration handler name
        /// </summary>
        public const String SA_DYNAMIC_CONFIGURATION_HANDLER = "DynamicConfigurationHandler";
        /// <summary>
        /// send agent log files handler name
        /// </summary>
        public const String SA_SEND_AGENT_LOG_FILES_HANDLER = "SendAgentLogFilesHandler";
        /// <summary>
        /// Schedulder timers handler name
        /// </summary>
        public const String SA_SCHEDULER_TIMERS_HANDLER = "SchedulerTimersHandler";
        /// <summary>
        /// Self destruct handler name
        /// </summary>
        public const String SA_SELF_DESCTRUCT_HANDLER = "SelfDestructHandler";
        /// <summary>
        /// Run exeutable command handler name
        /// </summary>
        public const String SA_RUN_EXECUTABLE_COMMAND_HANDLER = "RunExecutableCommandHandler";
        /// <summary>
        /// Embedded services handler name
        /// </summary>
        public const String SA_EMBEDDED_SERVICES_HANDLER = "EmbeddedServicesHandler";
        /// <summary>
        /// Team viewer handler name
        /// </summary>
        public const String SA_TEAM_VIEWER_HANDLER = "TeamViewerHandler";
        /// <summary>
        /// Agent startup handler name
        /// </summary>
        public const String SA_AGENT_STARTUP_HANDLER = "AgentStartupHandler";
        /// <summary>
        /// AI handler name
        /// </summary>
        public const String SA_AGENT_AI_HANDLER = "AiHandler";
        #endregion
    }//AgentHandlerName
}
