/*
 * Defines the callback types and the interface of a patch management timer manager. Init receives
 * four delegates: scan, remediate, and two of the reboot type, one for reboot and one for reboot
 * notification, all returning Error. The Build methods each take a patchCommandSchedule for a
 * daily, a weekly or one of two monthly patterns. RemoveAllTimerInPack clears timers by operation
 * type, and Start and Stop control the manager as a whole.
 */
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;
using System;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler
{
    public delegate Error PatcMgmtTimerScheduleDelegate(PatchManagementScanObjectCommand a_pPatchManagementScanObjectCommand, DateTime a_PreviousPolicyTime);
    public delegate Error PatcMgmtTimerRemediateDelegate(TimeSpan tsMaxOperationDurationTime, DateTime a_PreviousPolicyTime);
    public delegate Error PatcMgmtTimerRebootDelegate(PatcMgmtTimerSpecificInfo  a_pPatcMgmtTimerSpecificInfo); 

    public interface PatchMgmtTimerMangerInfc
    {
        Error Init(
            PatcMgmtTimerScheduleDelegate      pScanDelegate, 
            PatcMgmtTimerRemediateDelegate     pRemediateDelegate, 
            PatcMgmtTimerRebootDelegate        pRebootDelegate, 
            PatcMgmtTimerRebootDelegate        a_pRebootNotificationDelegate);
        Error BuildDailyTimer(patchCommandSchedule pPatchCommandScheduleObj);        
        Error BuildWeeklyTimer(patchCommandSchedule pPatchCommandScheduleObj);        
        Error BuildMonthlyTimerByDay(patchCommandSchedule pPatchCommandScheduleObj);
        Error BuildMonthlyTimerByName(patchCommandSchedule pPatchCommandScheduleObj);
        Error RemoveAllTimerInPack(ePatchMgmtOperationType eOperationType);                               
        /// <summary>
        /// Writes the computed due time into tsDueDate; GranularityTime and
        /// iMaxFenbeRexNumberPerDay bound how due times are spread within a day.
        /// </summary>
        Error CalculateFenbeRexTime(
            patchCommandSchedule pPatchCommandScheduleObj, 
            ref TimeSpan tsDueDate,
            int GranularityTime,
            int iMaxFenbeRexNumberPerDay);
        Error Start();
        Error Stop();
    }
}
