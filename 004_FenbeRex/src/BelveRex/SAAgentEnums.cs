/*
 * Defines named integer codes for the agent: self-destruct modes, session commands, server status
 * codes, shortcut kinds, rollout file fields, TeamViewer actions and upgrade synchronization
 * events.
 */
using FenbeRex.ZendaNex.TransactionFileHelper;
using FenbeRex.BelveRex;

namespace FenbeRex.BelveRex
{
    public enum eSelfDestructType
    {
        DoNothing = 0,
        StopService = 1,
        Uninstall = 2
    }

    public enum eSessionManagementCommands
    {
        /// <summary>
        /// The first two members have no explicit value, so they take 0 and 1. RESERVED = 2 and
        /// START_PROCESS = 3 then continue without a gap.
        /// </summary>
        eSendExitCommmandToSessionUtilities,
        eReceivedExitCommmandFromSessionUtilities,
        RESERVED = 2,
        START_PROCESS = 3
    }

    /// <summary>
    /// The codes are grouped by hundreds, so 703 and 704 fall in the 700 group and 803 in the 800
    /// group. Casting an unlisted integer still yields an unnamed value.
    /// </summary>
    public enum eServerStatusCode
    {
        STATUS_REQUEST_INVETORY = 0,
        STATUS_CAPTURE_SESSION_ID = 100,
        STATUS_CODE_REGISTER_ACTION = 300,
        STATUS_CODE_REPORT_SESSIONS = 400,
        STATUS_CODE_MONITORING = 600,
        STATUS_CODE_PATCH_MANAGEMENT_GENERAL = 700,
        STATUS_CODE_PATCH_MANAGEMENT_REFRESH_PATCH_LIST = 703,
        STATUS_CODE_PATCH_MANAGEMENT_PROXY_DETAIL = 704,
        STATUS_CODE_REPORT_SETTINGS_ID = 800,
        STATUS_CODE_REPORT_SETTINGS_ID_ERROR = 803,
        STATUS_CODE_REQUEST_EMBEDDED_SERVICES_LIST = 900
    }

    public enum eShortcutType
    {
        eDesktopShortcut = 0,
        eStartMenuShortcut = 1
    }

    public enum eTeamViewerRolloutFileFields
    {
        TeamViewerClientID = 0,
        guid = 1,
        rolloutKey = 2
    }

    public enum eTeamViewerActionType
    {
        register = 0,
        query = 1,
        Deploy = 2,
        Undeploy = 3
    }

    public enum eUpgradeSynchronizationEngine
    {
        STOP_EVENT = 0,
        NEW_UPGREDE_TASK = 1,
        UPGRADE_PROCESS_EXIT_EVENT_OCCURRED = 2,
        UPGRADE_BLOCKING_TIMER_EVENT = 3
    }
}
