using System;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.RebootHandling
{
	/// <summary>
	/// Contract for forcing a reboot after patches. It extends IDisposable, so callers should
	/// dispose an instance once done with it, in addition to calling Stop.
	/// </summary>
	public interface PatchMgmtRebootSettingInfc : IDisposable
	{
		// Used to activate a "force reboot" policy after installing patches.
        FenbeRex.ZendaNex.Error.Error ActivateRebootPolicy(setPatchRebootSetting pSetPatchRebootSetting);
		// Used to reboot the system, when a Timer has activated the reboot procedure.
		FenbeRex.ZendaNex.Error.Error RebootProcedureCameFromTimer(PatchManagementScheduler.PatcMgmtTimerSpecificInfo pPatcMgmtTimerSpecificInfo);
		// Used to cancel the current reboot setting.
        FenbeRex.ZendaNex.Error.Error CancelCurrentRebootSetting();
		// Perform cleanup.
        FenbeRex.ZendaNex.Error.Error Stop();
        // Init method to supply necessary variables for execution
        FenbeRex.ZendaNex.Error.Error Init(ref object a_oRemediateSyncOperationsObject);
        /// <summary>
        /// True while a reboot timer is pending, so callers can check it before activating or
        /// cancelling a reboot policy.
        /// </summary>
        bool IsRebootTimerActive { get; }
	}
}
