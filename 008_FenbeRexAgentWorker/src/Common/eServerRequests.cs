/*
 * Lists the request kinds the server can send to the agent, each pinned to an explicit integer
 * from 0 to 24. Because every value is written out, reordering members keeps their numbers.
 * Changing a value changes which member an existing integer maps to, and inserting a member needs
 * a value not already taken.
 */
namespace FenbeRex.AgentWorker.Common
{
    public enum eServerRequests
    {
        RemoteAccess					= 0,
        Inventory						= 1,
        reportSessions					= 2,
        Chat							= 3,
        broadcast						= 4,
        popup							= 5,
        monitoring						= 6,
        Upgrade							= 7,
        getRedirect						= 8,
        PatchPolicySettings				= 9,
        removePolicySettings			= 10,
        ScheduledRefreshPatchesList		= 11,
        relayPatchManagementSettings	= 12,
        rdsRedirect						= 13,
        DisableAsset					= 14,
        EnableAsset						= 15,
        forceFlip                       = 16,
        changeAgentSettings             = 17,
        getAgentLogs                    = 18,
        runCommand                      = 19,
        EmbeddedServiceStatus           = 20,
        StartTeamViewerEmbeddedService  = 21,
        startAttendedTeamViewerSession  = 22,
        getAgentWindowsLogs             = 23,
		updateAccountId                 = 24,
    }
}
