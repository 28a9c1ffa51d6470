using System;

namespace FenbeRex.BelveRex
{
    /// <summary>
    /// Names of the request objects, one per request type. The values are matched as exact text and
    /// are case sensitive.
    /// </summary>
    public static class AgentCompilerObjNames
    {
        #region Members
        /// <summary>
        /// inventory request xml object name
        /// </summary>
        public const String SA_INVENTORY_COMPILER = "InventoryReq";
        /// <summary>
        /// devices scheduling request xml object name
        /// </summary>
        public const String SA_DEVICES_CHEDULING_COMPILER = "SchedulingReq";
        /// <summary>
        /// rt monitoring request xml object name
        /// </summary>
        public const String SA_RTMONITORING_COMPILER = "RTMonitoringReq";
        /// <summary>
        /// performance monitoring request xml object name
        /// </summary>
        public const String SA_PERFORMANCE_MONITORING_COMPILER = "PerformanceMonitoringReq";
        /// <summary>
        /// agent upgrade request xml object name
        /// </summary>
        public const String SA_AGENT_UPGRADE_COMPILER = "AgentUpgradeReq";
        /// <summary>
        /// software request xml object name
        /// </summary>
        public const String SA_SOFTWARE_COMPILER = "SoftwareReq";
        /// <summary>
        /// hardware request xml object name
        /// </summary>
        public const String SA_HARDWARE_COMPILER = "HardwareReq";
        /// <summary>
        /// report session request xml object name
        /// </summary>
        public const String SA_REPORT_SESSION_COMPILER = "ReportSessionReq";
        /// <summary>
        /// storage request xml object name
        /// </summary>
        public const String SA_STORAGE_COMPILER = "StorageReq";
        /// <summary>
        /// rc launcher request xml object name
        /// </summary>
        public const String SA_RC_LAUNCHER_COMPILER = "RcLauncherReq";
        /// <summary>
        /// pop up launcher request xml object name
        /// </summary>
        public const String SA_POPUP_LAUNCHER_COMPILER = "PopUpLauncherReq";
        /// <summary>
        /// chat launcher request xml object name
        /// </summary>
        public const String SA_CHAT_LAUNCHER_COMPILER = "ChatLauncherReq";
        /// <summary>
        /// broadcast launcher request xml object name
        /// </summary>
        public const String SA_BROADCAST_LAUNCHER_COMPILER = "BroadcastReq";
        /// <summary>
        /// hot key request xml object name
        /// </summary>
        public const String SA_HOT_KEY_COMPILER = "HotKeyReq";
        /// <summary>
        /// Agent configuration request xml object name
        /// </summary>
        public const String SA_AGENT_CONFIGURATION_COMPILER = "AgentConfigurationReq";
        /// <summary>
        /// Uninstall agent request xml object name
        /// </summary>
        public const String SA_UNINSTALL_AGENT_COMPILER = "UninstallAgentReq";
        #endregion
    }//AgentCompilerObjNames
}
