using System;
using System.Runtime.InteropServices;
using System.Security;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler;
using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementInstallation;
using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.RebootHandling;
using FenbeRex.AgentObjectsManager.Helpers;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement
{
    class PatchManagementHandler : Handler, IDisposable
    {
        #region Data Members
        /// <summary>
        /// where to disable periodicaly if no addition parameter were provided
        /// </summary>
        protected TimeSpan m_DisablePeriodic = new TimeSpan(0, 0, 0, 0, -1);
        protected object m_LockRemediateDuration = new object();

        
        protected Int32 m_iPolicyID = -1;
        protected bool m_bIsInstall;
        protected bool m_PatchManagementDisable = true;

        protected PatchManagementRemediateEngine m_pPatchManagementRemediateEngine = null;
        protected PatchManagementInstallationEngine m_pPatchManagementInstallationEngine = null;
        protected PatchScanEngine m_pPatchScanEngine = null;
        protected UpgradePatchManagementAgentEngine m_pUpgradePatchManagementAgentEngine = null;
        protected setPatchRebootSetting m_pPatchRebootSetting = null;
        protected PatchMgmtTimerMangerInfc m_pPatchMgmtTimerMangerInfc = null;
        protected PatchMgmtRebootSettingInfc m_pPatchMgmtRebootSettingInfc = null;
        protected TimeSpan m_tsMaxRemediateDurationTime;
        protected DateTime m_dtPreviousPolicyTime;
        protected string m_szPolicyUserName;
        ///  Synchronized access to functionality of patch management
        /// handler disable patch management, upgrade patch management agent, 
        protected object m_pInitPatchManagementInterfaceSynchronization;
        protected bool m_bBlockIncommingCommandsWhilePmUpgrade;   
        #endregion

        #region C'Tor and D'Tor
        public PatchManagementHandler()
        {
            /// synchronization 
            m_pInitPatchManagementInterfaceSynchronization = new Object();
            // Until a remediate timer fires, the stored duration is the "no limit" value.
            m_tsMaxRemediateDurationTime = m_DisablePeriodic;
            // The installation engine is a shared singleton created in the constructor. Init
            // relies on it existing before anything else is set up.
            m_pPatchManagementInstallationEngine = CSingleton<PatchManagementInstallationEngine>.CreateInstance();
        }
        #endregion

        #region Methods - Protected
        
        #region Init Methods
        /// <summary>
        /// Reason 
        /// 1. The patch management scan/remediate schedule command
        /// 2. The patch management partial scan command
        /// need to be stopped during LANDETRO agent upgrade.
        /// 
        /// Method effects
        /// In some cases the agent Asserted because :
        /// 1. Parse configuration ( threading issue )
        /// 2. Patch management on uninstalling the agent has been blocked, causing lock during the application termination
        /// 
        /// Solution:
        /// As described above block all commands related to patch management, if we are during upgrade phase 
        /// Why only patch management commands,
        /// Issue with other command has not been found or proved to have potential thread critical issue so far.
        /// 
        ///  Warn:
        ///  Blocking the commands from Patch Management Event registry need to be unblocked before phase of 
        ///  uninstalling agent, otherwise the command Patch remediate with password will be failed.
        ///  Disabling the functionalities of patch management must be sent before phase of uninstalling agent 
        ///  from the machine because of parsing configuration, the disable command must be sent as very first one
        ///  so on receiving the flag that upgrade is in progress, it could be blocked
        /// </summary>
        /// <param name="a_bBlockIncommingCommandsWhilePmUpgrade">The flat a switch between : 
        /// Upgrade phase (true) and Normal phase (false). </param>
        /// <returns>Success index</returns>
        public Error SetPatchManagementCommandsBlockingFlagState(bool a_bBlockIncommingCommandsWhilePmUpgrade)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                // Both states are logged at error level so the transition appears in logs that
                // filter out info messages.
                if (a_bBlockIncommingCommandsWhilePmUpgrade)
                {
                    Log4cplus.ERROR_LogMessage("Set the patch management upgrade in progress value to active");
                }
                else
                {
                    Log4cplus.ERROR_LogMessage("Set the patch management upgrade in progress value to inactive");
                }
                // The flag is written under the same lock that InvokeAction reads it under, so a
                // command that is already past the check finishes, and every later one is
                // rejected.
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    m_bBlockIncommingCommandsWhilePmUpgrade = a_bBlockIncommingCommandsWhilePmUpgrade;
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        protected Error InitScheduling(PatcMgmtTimerScheduleDelegate pScanDelegate,
            PatcMgmtTimerRemediateDelegate pRemediateDelegate,
            PatcMgmtTimerRebootDelegate pRebootDelegate,
            PatcMgmtTimerRebootDelegate a_pRebootNotificationDelegate)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                m_pPatchMgmtTimerMangerInfc = CSingleton<PatchMgmtTimerManger>.CreateInstance();
                pError = m_pPatchMgmtTimerMangerInfc.Init(pScanDelegate, pRemediateDelegate, pRebootDelegate,a_pRebootNotificationDelegate);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to  init Patc hManagement  timers");
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        protected Error InitRebootInterface(ref object a_oRemediateSyncOperationsObject)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                m_pPatchMgmtRebootSettingInfc = CSingleton<PatchMgmtRebootSettingImp>.CreateInstance();
                pError = m_pPatchMgmtRebootSettingInfc.Init( ref a_oRemediateSyncOperationsObject); 
                 if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init reboot interface");
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        #endregion

        #region Policy Comands

        /// <summary>
        /// The procedure will receive policy settings information
        /// Torm policy setting : [[Disable patch management] ---> 
        ///     TRUE -> resert all vaues in the agent configuration, and disable agent
        ///     FALSE -> continue to analyze
        /// 
        /// [Initialized summary]
        /// Reset agent working schedule timer
        /// Reset Uninstall timer
        /// [Event list]
        /// First time scan Scan command : [PerformFirstPatchesScan], [PerformOncePatchesScan]
        ///             [PerformManualPatchesScan] commands will be process as follow :
        ///             1. Scan the default scan task
        ///             2. After finish the operation, execute high priority installation list
        ///                (physical installation)
        /// Scan command schedule pattern : Patch command scan execute processing, build
        /// recurrence pattern by 
        /// Remediate install patch command :[PerformOncePatchesInstall]
        ///             process as follow :
        ///             1. Execute high priority installation list
        ///                (physical installation)
        /// Uninstall/Reboot command        :[PerformGracefullAgentUninstall]
        ///             process as follow:
        ///             1. Analyze setting schedule and build reboot set of commands
        /// </summary>
        /// <param name="a_pData"></param>
        /// <returns></returns>
        protected Error ReceivePolicySettings(object a_pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            patchManagementPolicySettings pPolicySettings = null;
            Boolean a_IsManualRemediatePreventRebootPolicy = false;
            Boolean a_IsReadRebootSettingAfterMachineGetUpTime = false;
            Boolean a_IsLandetroAgentInstallFilesRemoved = false;

            try
            {
                if (a_pData == null)
                {
                    Log4cplus.WARN_LogMessage("No policy settings received");
                    goto Exit_Lbl;
                }
                if (!(a_pData is patchManagementPolicySettings))
                {
                    pError.SetError(0,
                        String.Format("Unknow type of data {0}", a_pData.GetType().ToString()));
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                    goto Exit_Lbl;
                }
                pPolicySettings = (patchManagementPolicySettings)a_pData;
                // The hardware-collect event is raised for every valid policy before it is
                // examined, including policies that only disable patching.
                object eStatus = ePeriodicSendStatusNames.SEND_STATUS_REQUEST_PATCH_MANAGEMENT_SCHEDULING;
                Notify(eSAHWEventID.SAHW_ENABLE_STATUS_CODE, ref eStatus);
                // stop all trasactions 
                if (pPolicySettings.disablePatchManagement)/// note if sets only disable all other commands are ignored
                {
                    // The two locals passed here are still false at this point, so a disable that
                    // comes through a policy neither waits for the uninstall to finish nor ignores
                    // the proxy enable state.
                    pError = ReceiveDisablePatchManagement(a_IsLandetroAgentInstallFilesRemoved, a_IsReadRebootSettingAfterMachineGetUpTime);

                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to disable patch management");
                    }
                    goto Exit_Lbl; // for stop any further processing
                }
                /// set relay communication information

                pError = m_pPatchManagementInstallationEngine.SetRelaySetting(
                    pPolicySettings.pLandetroUrl, pPolicySettings.pLandetroPort, pPolicySettings.downloadPatchesFromInternet);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to set relay setting");
                }
                // Old timers are removed before the new schedules below are built. If the order
                // were reversed, the cleanup would delete the timers that this same policy had
                // just created.
                pError = ConsiderDisableSchedulingPreviousDefinedSchedule(pPolicySettings);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to disable scheduling");
                    goto Exit_Lbl;
                }

                // reset the synchronization object so ne command could acceptable working
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    if (m_PatchManagementDisable)
                    {
                        Log4cplus.Persistent_LogMessage("Enabled Patch Management");
                    }
                    m_PatchManagementDisable = false;
                }
                // A first-time or once-only scan command ends the policy here. Manual remediate,
                // schedules and reboot settings in the same payload are not applied.
                if (!String.IsNullOrEmpty(pPolicySettings.firstTimeScanCommand))
                {
                    Log4cplus.INFO_LogMessage("Received single scan  command");
                    pError = ReceiveSingleScanOperation(pPolicySettings.firstTimeScanCommand, pPolicySettings.policyManualEventId);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to analyze scan scheduling command");
                    }
                    goto Exit_Lbl;
                }
                // When the manual remediate list is processed, it sets the flag that later stops
                // the reboot policy from raising a second reboot prompt. The flag is only raised
                // when the list has at least one entry.
                if (pPolicySettings.manualRemediate != null)
                {
                    Log4cplus.INFO_LogMessage("Received manual remediate command");
                    pError = ReceiveManualRemediateOperation(pPolicySettings.manualRemediate,
                        pPolicySettings.policyManualEventId,
                        ref a_IsManualRemediatePreventRebootPolicy);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to analyze scan remediat command");
                        goto Exit_Lbl;
                    }
                }

                if (pPolicySettings.scanCommandSchedule != null)
                {
                    Log4cplus.Persistent_LogMessage("Received scan scheduling command");
                    // The policy id and user name are stored before scheduling because timer
                    // callbacks and scan messages later read them from the fields, not from the
                    // schedule object.
                    pError = ReadPolicyIdAndUserName(pPolicySettings.scanCommandSchedule);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to read policy id and user name");
                        goto Exit_Lbl;
                    }
                    // A manual scan pattern triggers a one-off scan and ends the policy. Any patch
                    // schedule or reboot setting in the same payload is skipped.
                    if (pPolicySettings.scanCommandSchedule.recurrencePattern == 4)/// manual scanning
                    {
                        Log4cplus.INFO_LogMessage("Received manual patches scan command");
                        pError = ReceiveSingleScanOperation("PerformManualPatchesScan", pPolicySettings.policyManualEventId);
                        if (!pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to perform manual patches scan");
                        }
                        goto Exit_Lbl;
                    }
                    pError = ReceiveScheduleInformation(pPolicySettings.scanCommandSchedule);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to analyze scan scheduling command");
                        goto Exit_Lbl;
                    }
                }
                // The patch schedule overwrites the policy id and user name read from the scan
                // schedule. After this point, later scans and remediations carry the patch
                // schedule's values.
                if (pPolicySettings.patchCommandSchedule != null)
                {
                    Log4cplus.INFO_LogMessage("Received patch scheduling command");
                    pError = ReadPolicyIdAndUserName(pPolicySettings.patchCommandSchedule);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to read policy id and user name in patch schedule");
                        goto Exit_Lbl;
                    }

                    // A manual remediate pattern installs the listed patches and ends the policy.
                    // Any reboot setting in the same payload is not applied.
                    if (pPolicySettings.patchCommandSchedule.recurrencePattern == 4)/// manual remediate patches
                    {
                        Log4cplus.INFO_LogMessage("Received manual remediate command");
                        pError = ReceiveManualRemediateOperation(
                            pPolicySettings.patchCommandSchedule.manualPatchesList,
                            pPolicySettings.policyManualEventId,
                            ref a_IsManualRemediatePreventRebootPolicy);
                        if (!pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to install  manual remediate patches");
                        }
                        goto Exit_Lbl;
                    }

                    pError = ReceiveScheduleInformation(pPolicySettings.patchCommandSchedule);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to analyze patch scheduling command");
                        goto Exit_Lbl;
                    }
                }
                // Reboot settings are applied last, so they see whether a manual remediation in
                // this same policy has already asked to suppress the reboot policy.
                if (pPolicySettings.setPatchRebootSetting != null)
                {
                    Log4cplus.Persistent_LogMessage("Received reboot setting command");
                    pError = ReceiveRebootSetting(pPolicySettings.setPatchRebootSetting, a_IsManualRemediatePreventRebootPolicy);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to analyze reboot setting command");
                        goto Exit_Lbl;
                    }
                }
            }

            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        // Every early exit lands here. The returned error is that of the last step that ran, so a
        // failure in relay settings or in a single scan is still reported.
        Exit_Lbl:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// This method will perform following operation must be invoked with synchronization object of RemediateEngine
        /// Check if new policy id are different from the old one :
        /// YES : Cancel all tasks that are scheduled to perform and set the 
        /// new policy id to config file.
        /// NO : DO nothing
        /// </summary>
        /// <param name="a_patchCommandSchedule">The new policy id returned from the ITC</param>
        /// <returns>Success index</returns>
        protected Error SavePoicyIdToCopnfigFileIfSchedule(patchCommandSchedule a_patchCommandSchedule)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            string szPolicyId = String.Empty;
            string szTemp = String.Empty;
            int iFileId = 0;
            int iPolicyId = 0;
            bool bUpdateProperties = true;
            string szFileName = String.Empty;

            try
            {
                AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                /// Get the data 
                iPolicyId = a_patchCommandSchedule.policyId;
                pError = ConfigurationHelper.GetPropertiesValue(pAgentConfig, "PatchManagementHandler", "ScheduledPolicyId", ref szPolicyId);
                if (!pError.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Failed to read properties value {0}", "ScheduledPolicyId"));
                    szPolicyId = String.Empty;
                    bUpdateProperties = true;
                    // A missing or unreadable stored id is not an error. The error is reset and
                    // the new id is written.
                    pError.Reset();
                }
                else if (String.IsNullOrEmpty(szPolicyId))
                {
                    Log4cplus.INFO_LogMessage(String.Format("Scheduled policy id in agent configuration was empty, should update to new value"));
                    bUpdateProperties = true;
                }
                else if (!Int32.TryParse(szPolicyId, out iFileId))
                {
                    Log4cplus.INFO_LogMessage(String.Format("The element \"ScheduledPolicyId\", value is not a number {0}", szPolicyId));
                    bUpdateProperties = true;
                }
                else if ((iFileId == iPolicyId) && (iFileId != 0))
                {
                    Log4cplus.INFO_LogMessage(String.Format(
                        "The same policy Id has been accepted \"ScheduledPolicyId\" = {0}, No need to update to agent configuration file",
                        iPolicyId));
                    bUpdateProperties = false;
                }
                // bUpdateProperties starts as true, so every branch except an equal, non-zero id
                // leads to a rewrite. A rewrite also resets LastScheduleScanTime and
                // LastScheduleRemediateTime.
                if (!bUpdateProperties)
                {
                    Log4cplus.INFO_LogMessage(String.Format(
                        "New Policy Id has been accepted \"ScheduledPolicyId\", Id {0}, old Policy id {1}, No need to update to agent configuration file",
                        iPolicyId, szPolicyId));
                    goto EXIT_Lbl;
                }
                Log4cplus.INFO_LogMessage(String.Format(
                    "INew Policy Id has been accepted \"ScheduledPolicyId\", Id {0}, old Policy id {1}, Rest schedule policy time (For Remediate, Scan) agent configuration file",
                    iPolicyId, szPolicyId));
                pError = SetPolicyIDInAgentConfigFile(a_patchCommandSchedule.policyId);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to set policy id in agent config file {0}", a_patchCommandSchedule.policyId));
                    goto EXIT_Lbl;
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        EXIT_Lbl:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// Customer failed sceanrio
        /// patch management policy settigns distributed minimum 2 times as following :
        /// 1. First time
        ///         firstTimeScanCommand =  [PerformFirstPatchesScan]
        ///         recurrancePattern = X [Not 4]
        /// 2. Second time ( in the same agent )
        ///         firstTimeScanCommand = [PerformOncePatchesScan]
        ///         recurrancePattern = X [Not 4]
        /// Reason for failure :
        /// When agent receive the policy on a second time even the command is
        /// different it's schedules generate the same process path for the 
        /// schedule deletion.
        /// As result patch management scheduling remove the new scheduled command that created in the
        /// last stage of patch management handler.
        /// Therefore the previous schedules are cleaned only when the policy carries
        /// a scan schedule and a patch schedule that are both not manual, and no single scan command.
        /// </summary>
        /// <param name="a_pPolicySettings"></param>
        /// <returns></returns>
        protected Error ConsiderDisableSchedulingPreviousDefinedSchedule(patchManagementPolicySettings a_pPolicySettings)
        {
            // The default is false, so cleanup happens only when the rule below positively allows
            // it.
            Boolean bCleanAllPreviousPolicySetting = false;

            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {

                // When any of the three recognised single-scan commands is present, earlier
                // schedules are kept. This is why a second policy that carries only a one-off scan
                // does not remove the timers a previous policy created. An unrecognised command
                // does not take this exit and falls through to the schedule checks.
                if (!String.IsNullOrEmpty(a_pPolicySettings.firstTimeScanCommand))
                {
                    String szFirstTimeScanCommand = a_pPolicySettings.firstTimeScanCommand;
                    Boolean bIsPerformFirstPatchesScan = String.Equals(szFirstTimeScanCommand, "PerformFirstPatchesScan");
                    Boolean bIsPerformOncePatchesScan = String.Equals(szFirstTimeScanCommand, "PerformOncePatchesScan");
                    Boolean bIsPerformManualPatchesScan = String.Equals(szFirstTimeScanCommand, "PerformManualPatchesScan");
                    /// dont disable only for those operations
                    if ((bIsPerformFirstPatchesScan == true) || (bIsPerformOncePatchesScan == true) ||
                        (bIsPerformManualPatchesScan == true))
                    {
                        Log4cplus.WARN_LogMessage(String.Format(
                            "Warning: Uunrecognized command accepted, szFirstTimeScanCommand = {0}", szFirstTimeScanCommand));
                        goto ExitLbl;
                    }   
                }
                // Previous timers and reboot settings are cleared only when the policy carries
                // both a patch schedule and a scan schedule, and neither of them is manual
                // (pattern 4). A policy with only one of the two schedules, or with a manual one,
                // keeps what was scheduled before.
                if ((a_pPolicySettings.patchCommandSchedule == null) ||
                    (a_pPolicySettings.patchCommandSchedule.recurrencePattern == 4))
                {
                    bCleanAllPreviousPolicySetting = false;
                }
                else if ((a_pPolicySettings.scanCommandSchedule == null) ||
                    (a_pPolicySettings.scanCommandSchedule.recurrencePattern == 4))
                {
                    bCleanAllPreviousPolicySetting = false;
                }
                else
                {
                    bCleanAllPreviousPolicySetting = true;
                }
                if (!bCleanAllPreviousPolicySetting)
                {
                    Log4cplus.WARN_LogMessage("No need to disable time scan manual");
                    goto ExitLbl; /// only manual scenario - do not disable object
                }
                pError = CleanAllPreviousPolicySetting();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to clean all previous timers");
                }

            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        ExitLbl:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// Read policy id and user name
        /// </summary>
        /// <param name="a_opatchCommandSchedule"></param>
        /// <returns></returns>
        protected Error ReadPolicyIdAndUserName(patchCommandSchedule a_opatchCommandSchedule)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                // The policy id is overwritten before the user name is checked, so both always
                // come from the same schedule.
                m_iPolicyID = a_opatchCommandSchedule.policyId;
                if (String.IsNullOrEmpty(a_opatchCommandSchedule.userName))
                {
                    Log4cplus.WARN_LogMessage("No User name for the policy");
                    // An empty user name is stored when the policy has no user, and later commands
                    // carry it as empty.
                    m_szPolicyUserName = String.Empty; /// empty for local system
                }
                else
                {
                    m_szPolicyUserName = a_opatchCommandSchedule.userName;
                    Log4cplus.INFO_LogMessage(String.Format("The policy user name \"{0}\"", m_szPolicyUserName));
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// Patch management with the new policy Id has gotten, need to remove all 
        /// the previous scheduled commands.
        ///  This command will disable the following task 
        ///  1. Reboot command
        ///  2. All scheduled commands that were provided previously
        /// </summary>
        /// <returns></returns>
        protected Error CleanAllPreviousPolicySetting()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                /// delete last policy
                pError = m_pPatchMgmtRebootSettingInfc.CancelCurrentRebootSetting();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Cancel current reboot setting failed");
                    goto Exit_Lbl;
                }
                Log4cplus.Persistent_LogMessage("All reboot setting have been removed");
                m_pPatchMgmtTimerMangerInfc = CSingleton<PatchMgmtTimerManger>.CreateInstance();

                pError = m_pPatchMgmtTimerMangerInfc.RemoveAllTimerInPack(ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to remove all scan timer"));
                    goto Exit_Lbl;
                }
                Log4cplus.Persistent_LogMessage("All scan setting have been removed");
                pError = m_pPatchMgmtTimerMangerInfc.RemoveAllTimerInPack(ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to remove all remediate timer");
                    goto Exit_Lbl;
                }
                Log4cplus.Persistent_LogMessage("All remediate setting have been removed");
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }

        Exit_Lbl:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// Patch management handler will receive scheduling information about scan or remediate
        /// patches operation
        /// The following information will be provided inside of scheduling object
        /// [patchCommand] - Remediate, Scan, Uninstall, Reboot
        /// [recureencPattern] - The recurnace information scheduling
        /// If the recurrence pattern is manual nothing is scheduled,
        /// otherwise the patch command scheduler is activated.
        /// </summary>
        /// <param name="a_pData">Scheduling object</param>
        /// <returns></returns>
        protected Error ReceiveScheduleInformation(object a_pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            patchCommandSchedule pSchedulingCommand = null;
            try
            {
                /// light weight objects should be constructed once
                /// Note the objects should not have constructor that requires intensive work
                /// to be performed
                /// Config
                AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                ConfigurationHelper pXmlHelper = new ConfigurationHelper();

                // handler to scanning operation
                if (a_pData == null)
                {
                    pError.SetError(0, "Schedule Information  is null object");
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                    goto ExitProc;
                }
                if (!(a_pData is patchCommandSchedule))
                {
                    pError.SetError(
                        0,
                        String.Format("Schedule Information unknow type {0}", a_pData.GetType().ToString()));
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                    goto ExitProc;
                }
                pSchedulingCommand = (patchCommandSchedule)a_pData;
                PatchManagementScanObjectCommand pPatchManagementScanObjectCommand = new PatchManagementScanObjectCommand();
                int iCommand = pSchedulingCommand.patchCommand;
                int iRecurrencePattern = pSchedulingCommand.recurrencePattern;
                // A manual pattern returns success without scheduling anything.
                if (pSchedulingCommand.recurrencePattern == 4)
                {
                    Log4cplus.INFO_LogMessage("No need to activate scheduled patch command  this is manual command");
                    goto ExitProc;
                }

                pError = ActivatePatchCommandScheduler(pSchedulingCommand);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to Activate Scheduler");
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        ExitProc:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Perform single scan operation on the agent
        /// 1. First time scan
        /// 2. Manual scan
        /// </summary>
        /// <param name="szFirstTimeScanCommand"></param>
        /// <param name="a_iPolicyManualEventId"></param>
        /// <returns></returns>
        protected Error ReceiveSingleScanOperation(String szFirstTimeScanCommand, int a_iPolicyManualEventId)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            PatchManagementScanObjectCommand pPatchManagementScanObjectCommand = null;
            try
            {
                AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                ConfigurationHelper pXmlHelper = new ConfigurationHelper();
                pPatchManagementScanObjectCommand = new PatchManagementScanObjectCommand();
                String szUserName = String.Empty;
                Boolean bIsPerformFirstPatchesScan = String.Equals(szFirstTimeScanCommand, "PerformFirstPatchesScan");
                Boolean bIsPerformOncePatchesScan = String.Equals(szFirstTimeScanCommand, "PerformOncePatchesScan");
                Boolean bIsPerformManualPatchesScan = String.Equals(szFirstTimeScanCommand, "PerformManualPatchesScan");

                // Only these three exact, case-sensitive command strings are accepted. Anything
                // else returns an error without queuing a scan.
                if ((bIsPerformFirstPatchesScan == false) && (bIsPerformOncePatchesScan == false) &&
                    (bIsPerformManualPatchesScan == false))
                {
                    pError.SetError(0,
                        String.Format("Illegal command has been recieved szFirstTimeScanCommand = {0}", szFirstTimeScanCommand));
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                    goto ExitProc;
                }
                // Only the once-only scan marks patch management as uninitialized.
                pPatchManagementScanObjectCommand.UnInitializedPatchManagement = bIsPerformOncePatchesScan;
                pPatchManagementScanObjectCommand.tsScanDuration = m_DisablePeriodic;
                // The first scan is a full scan with policy id -1 and a fixed user name. Once-only
                // and manual scans use the stored policy id and user name, so they are only
                // meaningful after a schedule has set them.
                if (bIsPerformFirstPatchesScan == true)
                {
                    pPatchManagementScanObjectCommand.UserName = "FenbeRex Server"; /// must be like that otherwise the fenberex status will be empty!!, 
                    pPatchManagementScanObjectCommand.PolicyId = -1;
                    pPatchManagementScanObjectCommand.FullScan = true;
                }
                else
                {
                    pPatchManagementScanObjectCommand.UserName = m_szPolicyUserName;
                    pPatchManagementScanObjectCommand.PolicyId = m_iPolicyID;
                    pPatchManagementScanObjectCommand.FullScan = false;
                }
                // Each single scan starts with six retries, and it has no duration limit because
                // m_DisablePeriodic is -1 ms.
                pPatchManagementScanObjectCommand.RetryLeftCount = 6;
                pPatchManagementScanObjectCommand.PolicyManualEventId = a_iPolicyManualEventId;
                pPatchManagementScanObjectCommand.StartScheduleDateTime = String.Empty;
                Log4cplus.INFO_LogMessage(String.Format("Policy manual event id {0}", pPatchManagementScanObjectCommand.PolicyManualEventId));
                pError = m_pPatchScanEngine.InsertQNewScanMessage(pPatchManagementScanObjectCommand);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to start new scan");
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        ExitProc:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// Will receive list to remediate 
        /// Before any other operation , the disabling of reboot operation
        /// must take place stop the timer 
        /// </summary>
        /// <param name="a_pManualPatchesList"></param>
        /// <param name="a_iPolicyManualEventId"></param>
        /// <param name="a_IsManualRemediatePreventRebootPolicy"></param>
        /// <returns></returns>
        protected Error ReceiveManualRemediateOperation(manualPatchesList[] a_pManualPatchesList, Int32 a_iPolicyManualEventId,ref Boolean a_IsManualRemediatePreventRebootPolicy)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                Log4cplus.INFO_LogMessage(String.Format("Policy manual event id {0}", a_iPolicyManualEventId));
                // The suppress-reboot flag is only ever raised here, never cleared, so one
                // non-empty manual list suppresses the reboot policy for the rest of this policy's
                // processing.
                if ((null != a_pManualPatchesList) && (a_pManualPatchesList.Length > 0))
                {
                    a_IsManualRemediatePreventRebootPolicy = true;
                    Log4cplus.INFO_LogMessage("The agent received manual remediate task, set flag to prevent activate reboot policy that may cause 2 reboot popups");
                }
                pError = ReceiveHighPriorityRemediateTaskList(a_pManualPatchesList, a_iPolicyManualEventId);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to run high priority remediate task");
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        protected Error ReceiveRebootSetting(object a_pData, Boolean a_IsManualRemediateOperation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                m_pPatchRebootSetting = (setPatchRebootSetting)a_pData;
                // A failure to check whether a reboot is owed is reset, so the reboot setting is
                // still applied.
                pError = m_pPatchManagementRemediateEngine.CheckRebootOwe();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to Check if need to reboot");
                    pError.Reset(); /// no need to fail the policy activation
                }
                pError = m_pPatchManagementRemediateEngine.ReceivedRebootSetting(m_pPatchRebootSetting,a_IsManualRemediateOperation);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to receive reboot setting");
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        #endregion

        #region Scanning/Remediate
        /// <summary>
        /// Procedure will send patch management scan request
        /// with the current policy id and user name
        /// </summary>
        /// <param name="a_pPatchManagementScanObjectCommand"></param>
        /// <param name="a_PreviousPolicyTime"></param>
        /// <returns></returns>
        protected Error PerformPatchesScan(PatchManagementScanObjectCommand a_pPatchManagementScanObjectCommand, DateTime a_PreviousPolicyTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                // Timer scans always carry the current policy id and user name, and manual event
                // id 0, whatever the command already held.
                a_pPatchManagementScanObjectCommand.PolicyId = m_iPolicyID;
                a_pPatchManagementScanObjectCommand.UserName = m_szPolicyUserName;
                // The date format is day:month:year:hour:minute. For example, 1 February 2024 at
                // 09:30 becomes "01:02:2024:09:30".
                a_pPatchManagementScanObjectCommand.StartScheduleDateTime = String.Format("{0:00}:{1:00}:{2:0000}:{3:00}:{4:00}",
                    a_PreviousPolicyTime.Day, a_PreviousPolicyTime.Month, a_PreviousPolicyTime.Year,
                    a_PreviousPolicyTime.Hour, a_PreviousPolicyTime.Minute);
                Log4cplus.INFO_LogMessage(String.Format("Previous Policy Time {0}", a_pPatchManagementScanObjectCommand.StartScheduleDateTime));
                a_pPatchManagementScanObjectCommand.PolicyManualEventId = 0;
                pError = m_pPatchScanEngine.InsertQNewScanMessage(a_pPatchManagementScanObjectCommand);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to start new scan");
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        ///This operation stores the remediate duration and the previous policy time,
        ///and notifies the worker to request the list of patches to remediate.
        ///Note:
        ///This operation will be called with timer througt the patch management timer manager object
        ///The operation is skipped while a reboot is owed
        /// </summary>
        /// <param name="tsMaxOperationDurationTime"></param>
        /// <param name="a_PreviousPolicyTime"></param>
        /// <returns></returns>
        protected Error SendRequestForRemediatePatches(TimeSpan tsMaxOperationDurationTime, DateTime a_PreviousPolicyTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            object objPersistentPatchesList = null;
            string szDomainName = null;
            string szUserName = null;
            try
            {
                // The duration and policy time are stored under their own lock because
                // ReceiveRemediatePatchesList reads them later on another call, once the worker
                // answers with the patch list.
                lock (m_LockRemediateDuration)
                {
                    m_tsMaxRemediateDurationTime = tsMaxOperationDurationTime;
                    m_dtPreviousPolicyTime = a_PreviousPolicyTime;
                }
                // While a reboot is owed, no refresh request is sent. The duration and time above
                // have already been stored, and the next reply will use them.
                lock (m_pPatchManagementRemediateEngine.RemediateSyncOperationsObject)
                {
                    PatchMgmtRebootSettingImp pPatchMgmtRebootSettingImp = CSingleton<PatchMgmtRebootSettingImp>.CreateInstance();
                    if (pPatchMgmtRebootSettingImp.OweReboot)
                    {
                        Log4cplus.WARN_LogMessage("Remediate scheduling has been skipped due to OweReboot = true");
                        goto ExitLbl;
                    }
                }
                szDomainName = System.Environment.UserDomainName;
                szUserName = System.Environment.UserName;
                // ForceSendRequestInDisableAgentState is false, so the request is not forced out
                // while the agent is in a disabled state. The login name is the agent process's
                // own domain and user, not the policy user.
                objPersistentPatchesList = new HandlerPostInformationData()
                {
                    GetServerResp = false,
                    ActionDescription = "PatchManagementHandler",
                    HandlerData = null,
                    PostFinalizeOperationDelegate = null,
                    LogInUserName = String.Format("{0}\\{1}", szDomainName, szUserName),
                    ForceSendRequestInDisableAgentState = false
                };
                Log4cplus.Persistent_LogMessage("Notifying worker to for refresh remediate timer");
                Notify(eSAHWEventID.SAHW_PATCH_MANAGEMENT_SEND_STATUS_REMEDIATE_REFRESH_LIST, ref objPersistentPatchesList);
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        ExitLbl:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// Reboot system if is set
        /// </summary>
        /// <param name="pPatcMgmtTimerSpecificInfo"></param>
        /// <returns></returns>
        protected Error HandleRebootOnTimerEvent(PatcMgmtTimerSpecificInfo pPatcMgmtTimerSpecificInfo)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                // The reboot timer runs under the remediate lock, so a reboot cannot overlap the
                // cancellation or remediation steps that take the same lock.
                lock (m_pPatchManagementRemediateEngine.RemediateSyncOperationsObject)
                {
                    pError = m_pPatchMgmtRebootSettingInfc.RebootProcedureCameFromTimer(pPatcMgmtTimerSpecificInfo);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed in approve reboot procedure");
                    }
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        protected Error ReceiveRemediatePatchesList(object a_pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            RemediateTaskInformation[] RemediateTaskInformationList = null;
            scheduledRefreshPatchesList pScheduledRefreshPatchesList = null;
            TimeSpan tsMaxOperationDurationTime = TimeSpan.FromMinutes(0);
            DateTime datsPreviousPolicyTime = DateTime.MinValue;
            String szPreviousPolicyTime = null;
            Boolean bCouldNotSendInstallPatchInformationToCloudService = false;

            try
            {
                if (a_pData == null)
                {
                    pError.SetError(0, "Remediate patches list is not Initialized");
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                    goto ExitProc;
                }
                // Both values are copied under the lock so that a timer firing in between cannot
                // pair a new duration with an old policy time.
                lock (m_LockRemediateDuration)
                {
                    /// enter critical section
                    tsMaxOperationDurationTime = m_tsMaxRemediateDurationTime;
                    datsPreviousPolicyTime = m_dtPreviousPolicyTime;
                }
                // The policy time is formatted day first. For example, 5 March 2024 at 14:07
                // becomes "05:03:2024:14:07".
                szPreviousPolicyTime = String.Format("{0:00}:{1:00}:{2:0000}:{3:00}:{4:00}", datsPreviousPolicyTime.Day, datsPreviousPolicyTime.Month,
                    datsPreviousPolicyTime.Year, datsPreviousPolicyTime.Hour, datsPreviousPolicyTime.Minute);
                Log4cplus.INFO_LogMessage(String.Format("Previous Policy Time {0}\nAnalysis Start to remediate patches", szPreviousPolicyTime));
                // The owed-reboot check and the cancellation of pending reboot settings happen
                // under the remediate lock, so a reboot timer cannot fire between the two.
                lock (m_pPatchManagementRemediateEngine.RemediateSyncOperationsObject)
                {
                    PatchMgmtRebootSettingImp pPatchMgmtRebootSettingImp = CSingleton<PatchMgmtRebootSettingImp>.CreateInstance();
                    if (pPatchMgmtRebootSettingImp.OweReboot)
                    {
                        Log4cplus.Persistent_LogMessage("Preventing from applying new patch, since we machine is on reboot time preparation");
                        goto ExitProc;
                    }
                    // Pending reboot settings are cancelled before new patches are applied, so a
                    // reboot cannot start in the middle of the installation.
                    pError = m_pPatchMgmtRebootSettingInfc.CancelCurrentRebootSetting();
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Cancel current reboot setting failed");
                        goto ExitProc;
                    }
                }
                if (a_pData is scheduledRefreshPatchesList)
                {
                    pScheduledRefreshPatchesList = (scheduledRefreshPatchesList)a_pData;
                }
                else if (a_pData is manualPatchesList[])
                {
                    manualPatchesList[] pManualPatchesList = (manualPatchesList[])a_pData;

                }
                else
                {
                    pError.SetError(0, String.Format("Unknow  type of remediate tasks {0}", a_pData.GetType().ToString()));
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                    goto ExitProc;
                }
                Log4cplus.INFO_LogMessage(String.Format("Accepted object type {0}", a_pData.GetType().ToString()));
                if ((null != pScheduledRefreshPatchesList.installPatchesList) && (pScheduledRefreshPatchesList.installPatchesList.Length > 0))
                {
                    pError = ConvertRemediateTaskInformation(pScheduledRefreshPatchesList.installPatchesList, szPreviousPolicyTime, ref RemediateTaskInformationList);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert remediate task information");
                        goto ExitProc;
                    }
                }
                else
                {
                    // An empty scheduled list still reports a dummy install to the server, so the
                    // scheduled run is recorded even when there is nothing to install.
                    Log4cplus.INFO_LogMessage(String.Format(
                         "Info: The Scheduling Remediate not have any patches to install sending dummy patch install messages"));
                    pError = m_pPatchManagementRemediateEngine.SendDummyInstallPatchToFenberexServer(this, szPreviousPolicyTime,
                        m_iPolicyID, m_szPolicyUserName, ref bCouldNotSendInstallPatchInformationToCloudService);
                    if (pError.Success)
                    {
                        if (bCouldNotSendInstallPatchInformationToCloudService)
                        {
                            goto ExitProc;
                        }
                    }
                    Log4cplus.ERROR_LogMessage("Failed to send dummy install patch info to fenberex server");
                    goto ExitProc;
                }
                pError = ConvertRemediateTaskInformation(pScheduledRefreshPatchesList.installPatchesList, szPreviousPolicyTime, ref RemediateTaskInformationList);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build remediate task information");
                    goto ExitProc;
                }
                // The count logged here is the number of tasks built from the scheduled install
                // list.
                Log4cplus.INFO_LogMessage(String.Format("Received {0} remediate tasks to install on  machine, by scheduling", RemediateTaskInformationList.Length));
                AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                ConfigurationHelper pXmlHelper = new ConfigurationHelper();
                // The schedule's user name is set on the engine before applying, so installed
                // patches are attributed to the policy user.
                m_pPatchManagementRemediateEngine.ScheduleUserName = m_szPolicyUserName;
                // The first argument false marks this as a scheduled run. The duration limit comes
                // from the timer that requested the list.
                pError = m_pPatchManagementRemediateEngine.ApplyRemediatePatches(false, this, "PatchManagementHandler",
                    RemediateTaskInformationList, tsMaxOperationDurationTime);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(" Failed to apply remediate patches");
                    goto ExitProc;
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        ExitProc:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        #endregion
        
        #region Disabling scanning/Remediation
        /// <summary>
        /// Patch management disable is an operation that maintain the following steps :
        /// 1. Stop all schedule operations
        /// 2. Remove policy setting from config file, uninstall time stamp of patch management
        /// 3. Do not close the application continue to recieve commands
        /// The command will have a option to wait until uninstall unknow version is completed
        /// For instance if command should fail there is a need to wait until system uninstall
        /// the agent.
        /// a_bWaitUntilUninstallLandetroAgentCompleted - This flag exists to get ability in work 
        /// flow to know to wait until old unknow version of landetro agent has been upgraded
        /// 1. Sequence of operation
        /// when        : DisablePatchManagement command is being performed from the CSA schedule interface, we need to
        ///             : to /// block the CSA schedule interface shuffle resources, therefor we must wait until once the operation is being /// performed we shall continue from that place so the status of disable and installation success 
        ///             : event be seen in the CSA schedule control of landetro agentPerform Remote Control
        /// here       : Patch management command flow
        /// when        : From the command flow PerformRemoteControl with password, uninstall the old version of the landetro agent
        /// Flag value : TURE -> wait for infinite time, disable landetro agent patch management stuff
        /// Flag value : FALSE -> do not wait indefinently for the the operations to be success and continue execution of 
        /// the remote command flow
        /// NOTE - this is a very important issue that result can either too many messages in CSA scheduler interface
        /// or only one
        /// 2. Proxy polocy synchronization    
        /// when installing the machine with the new agent, the software patch management must knows about
        /// patch management policy has been set if so it must keep the patch management in disable mode
        /// even if the deactivation policy has been accepted
        /// In all other cases the default patch
        /// management enable policy shuold be set as enable (this done by initialization, m_PatchManagementDisable(true))
        /// In general who will be capable to handle the policy of disable/enable the patch management policy
        /// is the upgrade handler, that should detects the if the policy of patch mangement is disabled
        /// and collect last record of that policy
        /// Now due to the resons above, the disable patch management pocicy need parameter to determe it's behaver
        /// </summary>
        /// <param name="a_bWaitUntilUninstallLandetroAgentCompleted">Wait for a command in terms of uninstalling an 
        /// agent with and option with password inside perform remote control </param>
        /// <param name="a_bIgnoreProxyPatchManagementEnableState">Ignore the palicy of enabled/disabled patch management
        /// settings only executed from a upgrade agent</param>
        /// <returns>Success index</returns>
        public Error ReceiveDisablePatchManagement(Boolean a_bWaitUntilUninstallLandetroAgentCompleted, Boolean a_bIgnoreProxyPatchManagementEnableState)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                Log4cplus.Persistent_LogMessage("Disable Patch Management");
                // A failure to remove the policy state is only a warning. The uninstall is still
                // queued, so disabling always proceeds.
                pError = ReceiveRemovePatchManagement();
                if (!pError.Success)
                {
                    Log4cplus.WARN_LogMessage("Failed to Remove patch management policy setting");
                    pError.Reset();
                }

                // The uninstall is queued under the interface lock, so it cannot interleave with
                // the checks in InvokeAction or with an upgrade being queued.
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    /// Unstall only if patch mamagement polict has been disabled
                    pError = m_pPatchManagementInstallationEngine.EnqueueCommand(PatchManagementInstallationInfo.eCommandType.eUnInstallPatchManagement,
                        a_bWaitUntilUninstallLandetroAgentCompleted,
                        a_bIgnoreProxyPatchManagementEnableState);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to uninstall patch management unsynchronized");
                    }
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            finally
            {
                /// in any case patch management must be unitialized
                m_PatchManagementDisable = true;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        protected Error ReceiveRemovePatchManagement()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                // The policy id is reset to 0 before timers are cleared and the config file is
                // written. Scans or remediations built after this point carry id 0 and an empty
                // user name.
                m_iPolicyID = 0;
                m_szPolicyUserName = String.Empty;
                pError = CleanAllPreviousPolicySetting();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to clean all previous policy setting");
                    // If cleanup fails, the config file keeps the old id and the scan and
                    // remediate queues stay enabled.
                    goto Exit_Lbl;
                }
                pError = SetPolicyIDInAgentConfigFile(m_iPolicyID);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to resert the policy id in the config file {0}", m_iPolicyID));
                    goto Exit_Lbl;
                }
                //// Deactivate processes if are running
                //// discard all future call back polocies sent to the handler
                pError = m_pPatchScanEngine.DisableScan();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to disable scan");
                }
                pError = m_pPatchManagementRemediateEngine.DisableHighPriorityRemediateQueue();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to disable high priority remediate queue");
                }
                pError = m_pPatchManagementRemediateEngine.DisableScheduleRemediateQueue();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to disable scheduler emediate queue");
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        Exit_Lbl:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        #endregion

        #region Utils
        protected Error ConvertRemediateTaskInformation(
            scheduledRefreshPatchesListInstallPatchesList[] a_pScheduledRefreshPatchesList,
            String a_szStartScheduleDateTime,
            ref RemediateTaskInformation[] a_pRemediateTaskInformation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                // The output array has the same length as the input list. A null list throws, and
                // the exception is returned as the error.
                a_pRemediateTaskInformation = new RemediateTaskInformation[a_pScheduledRefreshPatchesList.Length];
                for (int i = 0; i < a_pRemediateTaskInformation.Length; i++)
                {
                    a_pRemediateTaskInformation[i] = new RemediateTaskInformation();
                    a_pRemediateTaskInformation[i].FileDigest = a_pScheduledRefreshPatchesList[i].fileDigest;
                    a_pRemediateTaskInformation[i].FileDigestTitle = a_pScheduledRefreshPatchesList[i].patchTitle;
                    a_pRemediateTaskInformation[i].PatchId = a_pScheduledRefreshPatchesList[i].patchId;
                    a_pRemediateTaskInformation[i].PatchName = a_pScheduledRefreshPatchesList[i].patchName;
                    // Every scheduled task gets the same schedule time string, and its manual
                    // command id is fixed to -1.
                    a_pRemediateTaskInformation[i].StartScheduleDateTime = a_szStartScheduleDateTime;
                    a_pRemediateTaskInformation[i].PolicyManualEventId = 0; /// NA for scheduled operations [30.7.2008]
                    a_pRemediateTaskInformation[i].UserName = m_szPolicyUserName;
                    a_pRemediateTaskInformation[i].PolicyId = m_iPolicyID;
                    a_pRemediateTaskInformation[i].ManualCommandId = -1;
                }
                Log4cplus.INFO_LogMessage(String.Format("Total patches to install: {0}", a_pRemediateTaskInformation.Length));
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        protected Error ConvertRemediateTaskInformation(
            manualPatchesList[] a_pManualPatchesList,
            Int32 a_iPolicyManualEventId,
            ref RemediateTaskInformation[] a_pRemediateTaskInformation)
        {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                a_pRemediateTaskInformation = new RemediateTaskInformation[a_pManualPatchesList.Length];
                for (int i = 0; i < a_pRemediateTaskInformation.Length; i++)
                {
                    a_pRemediateTaskInformation[i] = new RemediateTaskInformation();
                    a_pRemediateTaskInformation[i].FileDigest = a_pManualPatchesList[i].fileDigest;
                    a_pRemediateTaskInformation[i].FileDigestTitle = a_pManualPatchesList[i].patchTitle;
                    a_pRemediateTaskInformation[i].PatchId = a_pManualPatchesList[i].patchId;
                    a_pRemediateTaskInformation[i].PatchName = a_pManualPatchesList[i].patchName;
                    a_pRemediateTaskInformation[i].PolicyManualEventId = a_iPolicyManualEventId;
                    a_pRemediateTaskInformation[i].StartScheduleDateTime = String.Empty; /// NA for manual operations
                    // A patch with its own user name keeps it. Otherwise the current policy user
                    // name is used, which is empty when the policy had no user.
                    if (String.IsNullOrEmpty(a_pManualPatchesList[i].userName))
                    {
                        a_pRemediateTaskInformation[i].UserName = m_szPolicyUserName;
                    }
                    else
                    {
                        a_pRemediateTaskInformation[i].UserName = a_pManualPatchesList[i].userName;
                    }

                    a_pRemediateTaskInformation[i].PolicyId = m_iPolicyID;
                    a_pRemediateTaskInformation[i].TimeExecMethod = RemediateTaskInformation.eExecMethod.eManual;
                    a_pRemediateTaskInformation[i].ManualCommandId = a_pManualPatchesList[i].manualCommandId;
                }
                Log4cplus.INFO_LogMessage(String.Format("Total patches to install: {0}", a_pRemediateTaskInformation.Length));
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        protected Error ReceiveHighPriorityRemediateTaskList(manualPatchesList[] a_pManualPatchesList, int a_iPolicyManualEventId)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            // m_DisablePeriodic is -1 ms, so manual installations get no duration limit.
            TimeSpan tsMaxOperationDurationTime = m_DisablePeriodic;
            RemediateTaskInformation[] RemediateTaskInformationList = null;
            try
            {
                
                // An empty or null list returns success without cancelling reboot settings.
                if ((null == a_pManualPatchesList) || (a_pManualPatchesList.Length <= 0))
                {
                    Log4cplus.DEBUG_LogMessage("No patches was send to install");
                    goto ExitProc;
                }
                // Reboot settings are cancelled under the remediate lock before the manual patches
                // are applied.
                lock (m_pPatchManagementRemediateEngine.RemediateSyncOperationsObject)
                {
                    PatchMgmtRebootSettingImp pPatchMgmtRebootSettingImp = CSingleton<PatchMgmtRebootSettingImp>.CreateInstance();
                    Log4cplus.INFO_LogMessage("Accepted manual patch request, disabling reboot settings for that purpose");
                    pError = m_pPatchMgmtRebootSettingInfc.CancelCurrentRebootSetting();
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Cancel current reboot setting failed");
                        goto ExitProc;
                    }

                }
                // This overload is picked because the list is manualPatchesList[], so each task
                // carries the manual event id and manual command id instead of a schedule time.
                pError = ConvertRemediateTaskInformation(a_pManualPatchesList, a_iPolicyManualEventId, ref RemediateTaskInformationList);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build remediate task information");
                    goto ExitProc;
                }
                /// apply remediate task immidiately must be invoked not synchronized, cross can occur
                /// The object will wait for the sycnhronized context to be finished
                pError = m_pPatchManagementRemediateEngine.ApplyRemediatePatches(true, /// Connect with worker class
                    this, "PatchManagementHandler", RemediateTaskInformationList, tsMaxOperationDurationTime);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to apply remediate patches");
                    goto ExitProc;
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        ExitProc:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// In order to upgrade the patch management agent:
        /// 1. do not process any commands up until patch management agent has being upgraded
        /// 2. return negative value to telegent with reason of failure in upgrade 
        /// </summary>
        /// <param name="a_pData"></param>
        /// <returns></returns>
        protected Error ReceivePatchManagementUpgrade(object a_pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                /// go synchronize with remediate engine, if remediate engine in execution 
                //// state
                Log4cplus.Persistent_LogMessage("Start to Upgrade LANDETRO Agent");
                // The upgrade is refused while remediate tasks are running. The check holds the
                // remediate lock only for the test, so the remediation state can change before the
                // upgrade is queued.
                lock (m_pPatchManagementRemediateEngine.RemediateSyncOperationsObject)
                {
                    if (m_pPatchManagementRemediateEngine.IsRemediateTasksInProcessing)
                    {
                        pError.SetError(0,
                            "The system is in middle of remediate operation, can not upgrade the agent");
                        Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                        goto Exit_Lbl;
                    }
                }
                /// Block writing till function is over
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    pError = m_pUpgradePatchManagementAgentEngine.EnqueueUpgradePatchManagementAgent();
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to upgrade patch management agent");
                    }
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        Exit_Lbl:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        protected Error ActivatePatchCommandScheduler(patchCommandSchedule a_pPatchCommandSchedule)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                // Patterns 0, 5 and 6 are rejected before anything is persisted or removed, so a
                // rejected schedule leaves the current timers and the stored policy id untouched.
                // Pattern 4 (manual) never reaches this method, because both callers branch on it
                // first.
                if ((a_pPatchCommandSchedule.recurrencePattern == 5) || (a_pPatchCommandSchedule.recurrencePattern == 6) || (a_pPatchCommandSchedule.recurrencePattern == 0))

                {
                    pError.SetError(0, String.Format("Non acceptable recurrence pattern accepted {0}", a_pPatchCommandSchedule.recurrencePattern));
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                    goto ExitProc;
                }
                // A failure here is only logged and then reset. Losing the stored policy id must
                // not stop the new timers from being built.
                pError = SavePoicyIdToCopnfigFileIfSchedule(a_pPatchCommandSchedule);
                if (!pError.Success)
                {
                    Log4cplus.WARN_LogMessage("Save policy id to config file if schedule failed");
                    pError.Reset();
                }
                if (!a_pPatchCommandSchedule.commandScheduleEnabled)
                {
                    Log4cplus.INFO_LogMessage(String.Format("A request to delete timer was accepted value = {0}", a_pPatchCommandSchedule.recurrencePattern));
                    goto ExitProc;
                }

                CSingleton<PatchMgmtTimerManger>.CreateInstance();
                ePatchMgmtOperationType eOperation = ePatchMgmtOperationType.PATCH_MGMT_NOT_INITIALIZED_OPERATION;
                // The wire value of patchCommand is cast straight to ePatchMgmtOperationType, so
                // the sender's numbering must match this enum. Any value other than scan or
                // remediate leaves eOperation uninitialized and ends the method.
                switch ((ePatchMgmtOperationType)a_pPatchCommandSchedule.patchCommand)
                {
                    case ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION: eOperation = ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION; break;
                    case ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION: eOperation = ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION; break;
                    default: pError.SetError(0, String.Format("Schedule operation not found {0} ", a_pPatchCommandSchedule.patchCommand));
                        Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                        break;
                }
                if ((!pError.Success) || (eOperation == ePatchMgmtOperationType.PATCH_MGMT_NOT_INITIALIZED_OPERATION))
                {
                    goto ExitProc;
                }
                //// Remove all the timer of that operation
                pError = m_pPatchMgmtTimerMangerInfc.RemoveAllTimerInPack(eOperation);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to Remove All Timer");
                    goto ExitProc;
                }
                // Only one timer kind is built, in this order of precedence: daily if
                // dailyFrequency is above zero, then weekly, then monthly. For example, a schedule
                // with dailyFrequency 2 and a weeklySchedule gets only the daily timer. If none of
                // the three is present, the method falls through to the error below.
                if (a_pPatchCommandSchedule.dailyFrequency > 0)
                {
                    pError = m_pPatchMgmtTimerMangerInfc.BuildDailyTimer(a_pPatchCommandSchedule);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to Build Daily Timer");
                        goto ExitProc;
                    }
                    goto ExitProc;
                }
                if (a_pPatchCommandSchedule.weeklySchedule != null)
                {
                    pError = m_pPatchMgmtTimerMangerInfc.BuildWeeklyTimer(a_pPatchCommandSchedule);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to Build Weekly Timer");
                        goto ExitProc;
                    }
                    goto ExitProc;
                }
                if (a_pPatchCommandSchedule.monthlySchedule != null)
                {
                    pError = HandleMonthlyScheduling(a_pPatchCommandSchedule);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to handle monthly scheduling");
                    }
                    goto ExitProc;
                }
                pError.SetError(0, "Invalid scheduling command were accepted");
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        ExitProc:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        protected Error HandleMonthlyScheduling(patchCommandSchedule a_pPatchCommandSchedule)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                // By-day and by-name monthly timers are independent. When both byDayNumber and
                // byDayName are present, both are built. A failure building the by-day timer ends
                // the method before the by-name timer is built.
                if (a_pPatchCommandSchedule.monthlySchedule.byDayNumber == null)
                {
                    goto NextModule;
                }
                pError = m_pPatchMgmtTimerMangerInfc.BuildMonthlyTimerByDay(a_pPatchCommandSchedule);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build monthly timer by day");
                    goto ExitProc;
                }
            NextModule:
                if (a_pPatchCommandSchedule.monthlySchedule.byDayName != null)
                {
                    pError = m_pPatchMgmtTimerMangerInfc.BuildMonthlyTimerByName(a_pPatchCommandSchedule);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to build monthly timer by name");
                        goto ExitProc;
                    }
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        ExitProc:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// The device is uses more than specified space on the demand
        /// the file could reach size of 400 MB due to high volume of patches need
        /// to be installed on the machines/ the initial operation
        /// Since the patches are being installed a long with time the file grow, in order to prevent
        /// from this we need to clean the file on the agent.
        /// Operation
        /// read config file
        /// <ElementName Name ="CleanLastFenbeRexScanSchema" Value="0"/>
        /// if the "CleanLastFenbeRexScanSchema" == 1
        ///    delete the last scan schema result file
        /// </summary>
        /// <returns></returns>
        protected Error HandleCleanLastFenbeRexScanSchemaFile()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            string szCleanLastScanSchemaFile = null;
            try
            {
                pError = ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "PatchManagementHandler", "CleanLastFenbeRexScanSchema", ref szCleanLastScanSchemaFile);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to get properties value {0}", "CleanLastFenbeRexScanSchema"));
                    goto ExitProc;
                }
                if (String.IsNullOrEmpty(szCleanLastScanSchemaFile))
                {
                    Log4cplus.INFO_LogMessage(String.Format("No value for {0} delete the clean last scans schema file", "CleanLastFenbeRexScanSchema"));
                    goto ExitProc;
                }
                // Only the exact value "1" deletes the file. An empty, missing or any other value
                // keeps it.
                if (szCleanLastScanSchemaFile != "1")
                {
                    Log4cplus.INFO_LogMessage(String.Format("Not need to clean last scan schema file"));
                    goto ExitProc;
                }
                //// delete file
                PatchManagementHelper pPatchManagementHelper = new PatchManagementHelper();
                pError = pPatchManagementHelper.DeleteLastFenbeRexScanSchemaResultFile();
                if (!pError.Success)
                {
                    // A failed delete is reset, so it never fails Init.
                    Log4cplus.WARN_LogMessage("Failed to delete last fenberex schema scan result file");
                    /// do not handle this
                    pError.Reset();
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
        ExitProc:
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// This function will set provided id in the agent 
        /// config file
        /// </summary>
        /// <param name="a_iPolicyID"></param>
        /// <returns></returns>
        protected Error SetPolicyIDInAgentConfigFile(int a_iPolicyID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            string a_szLastScheduledTimeObject = String.Empty;
            try
            {
                AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                pError = ConfigurationHelper.SetPropertiesValues(pAgentConfig, "PatchManagementHandler", "ScheduledPolicyId", a_iPolicyID.ToString());
                if (!pError.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Set properties values failed for {0}", "ScheduledPolicyId"));
                    pError.Reset();
                }
                // Both last-schedule times are written as an empty string whenever the policy id
                // is set. Each write failure is reset, so this method only fails on an exception.
                // The last write saves all three to the configuration file.
                pError = ConfigurationHelper.SetPropertiesValues(pAgentConfig, "PatchManagementHandler", "LastScheduleScanTime", a_szLastScheduledTimeObject);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Set Properties values failed for {0}", "LastScheduleScanTime"));
                    pError.Reset();
                }
                pError = ConfigurationHelper.SetPropertiesValues(pAgentConfig, AgentConfig.GetFilePath(), "PatchManagementHandler", "LastScheduleRemediateTime", a_szLastScheduledTimeObject);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Set properties values failed for {0}", "LastScheduleRemediateTime"));
                    pError.Reset();
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        #endregion
        #endregion

        #region Methods - Public
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            if (m_bIsInstall)
            {
                /// the handler is already installed, do not install!
                eError = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                goto ExitProc;
            }
            // init patch management install engine, installer.
            // need to init first also because the init routine requires the max operation
            // duration to run, meaning patches and other patches operations.
            m_pPatchManagementInstallationEngine.Init(this);
            /// confirm module is enabled
            if (ConfigurationHelper.FindHandler("PatchManagementHandler", pAgentConfig) == null)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Missing handler from config file :{0}", "PatchManagementHandler"));
                eError = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
                goto ExitProc;
            }
            /// Timers spessific 
            PatcMgmtTimerScheduleDelegate pScanDelegate = new PatcMgmtTimerScheduleDelegate(this.PerformPatchesScan);
            PatcMgmtTimerRemediateDelegate pRemediateDelegate = new PatcMgmtTimerRemediateDelegate(this.SendRequestForRemediatePatches);
            PatcMgmtTimerRebootDelegate pRebootDelegate = new PatcMgmtTimerRebootDelegate(this.HandleRebootOnTimerEvent);
            PatcMgmtTimerRebootDelegate pRebootNotificationDelegate = new PatcMgmtTimerRebootDelegate(this.HandleRebootOnTimerEvent);
            pError = InitScheduling(pScanDelegate, pRemediateDelegate, pRebootDelegate, pRebootNotificationDelegate);
            if (!pError.Success)
            {
                eError = eSAEnumerationsError.SAHW_ERR_INIT_SCHEDULING;
                Log4cplus.ERROR_LogMessage("Failed to init scheduling");
                goto ExitProc;
            }

            //init scanning module, interface retreiver
            m_pPatchScanEngine = new PatchScanEngine();
            pError = m_pPatchScanEngine.Init(m_pPatchManagementInstallationEngine,
                this, "PatchManagementHandler");
            if (!pError.Success)
            {
                // A scan engine failure leaves m_bIsInstall false and Init reports the failure.
                eError = eSAEnumerationsError.SAHW_ERR_PATCH_MANAGEMENT_SCAN_INIT;
                Log4cplus.ERROR_LogMessage("Failed to init patch scan engine");
                goto ExitProc;
            }
            /// init remediation module
            m_pPatchManagementRemediateEngine = new PatchManagementRemediateEngine();
            // The callback is attached before Init, so the engine can request a remediate refresh
            // as soon as it is initialized.
            m_pPatchManagementRemediateEngine.OnRefreshRemediateTasksCallBack +=
                new PatchManagementRemediateEngine.RefreshRemediateTasksDelegate(this.SendRequestForRemediatePatches);
            pError = m_pPatchManagementRemediateEngine.Init(m_pPatchManagementInstallationEngine, m_pPatchScanEngine);
            if (!pError.Success)
            {
                eError = eSAEnumerationsError.SAHW_ERR_PATCH_MANAGEMENT_REMEDIATE_INIT;
                Log4cplus.ERROR_LogMessage("Failed to init remediate engine");
                goto ExitProc;
            }
            /// Init upgrade componet
            m_pUpgradePatchManagementAgentEngine = new UpgradePatchManagementAgentEngine(this);
            pError = m_pUpgradePatchManagementAgentEngine.Init(this, pAgentConfig, m_pPatchManagementInstallationEngine);
            if (!pError.Success)
            {
                eError = eSAEnumerationsError.SAHW_ERR_INIT_PATCH_MANAGEMENT_INTERFACE;
                Log4cplus.ERROR_LogMessage("Failed to init upgrade patch management agent engine");
                goto ExitProc;
            }
            /// init reboot object
            Object pobj = m_pPatchManagementRemediateEngine.RemediateSyncOperationsObject;
            pError = InitRebootInterface(ref pobj);
            if (!pError.Success)
            {
                eError = eSAEnumerationsError.SAHW_ERR_PATCH_MANAGEMENT_INIT_REBOOT;
                Log4cplus.ERROR_LogMessage(" Failed to init reboot interface");
                goto ExitProc;
            }
            ///  clean scan schema diff file
            pError = HandleCleanLastFenbeRexScanSchemaFile();
            if (!pError.Success)
            {
                Log4cplus.WARN_LogMessage("Failed to handle clean last scan schema file");
                pError.Reset();
            }
            // The handler is marked installed only after every required step has succeeded, so a
            // second Init is refused with SA_E_ALREADYINSTALLED.
            m_bIsInstall = true;
        ExitProc:
            Log4cplus.DEBUG_LogMessage("Leave");
            return eError;
        }

        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;

            if (!m_bIsInstall)
            {
                eError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eError;
        }

        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                // Each engine start failure is logged and reset so that the remaining engines
                // still start. Start then reports success unless an exception is thrown.
                pError = m_pPatchManagementRemediateEngine.Start();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to start remediate engine");
                    pError.Reset();/// no need to return error to the server, only register error in the agent log
                }
                pError = m_pPatchScanEngine.Start();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to start scan engine");
                    pError.Reset(); /// no need to return error to the server, only register error in the agent log
                }
                pError = m_pPatchMgmtTimerMangerInfc.Start();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to start timers engine");
                    pError.Reset();/// no need to return error to the server, only register error in the agent log
                }
                // The upgrade engine's start result is not checked.
                m_pUpgradePatchManagementAgentEngine.Start();
                pError = m_pPatchManagementInstallationEngine.Start();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to start install engine");
                    pError.Reset(); /// no need to return error to the server, only register error in the agent log
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError.Success;
        }

        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                // Every engine is stopped even if an earlier one fails, and Stop reports nothing
                // to its caller.
                pError = m_pPatchManagementRemediateEngine.Stop();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to stop patch management remediate engine");
                }
                pError = m_pPatchScanEngine.Stop();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to stop patch scan engine");
                }
                pError = m_pPatchMgmtTimerMangerInfc.Stop();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to stop Patch Management Timer Manager interface");
                }
                pError = m_pPatchMgmtRebootSettingInfc.Stop();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to stop Patch Management Timer Manager interface");
                }
                pError = m_pUpgradePatchManagementAgentEngine.Stop();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to stop upgrade patch management agent engine");
                }
                pError = m_pPatchManagementInstallationEngine.Stop();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to stop patch management installation engine");
                }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
            Error pError = new Error();
            try
            {
                // Commands are refused until Init has completed all its steps, because
                // m_bIsInstall is only set at the end of Init.
                if (!m_bIsInstall)
                {
                    eError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                    Log4cplus.ERROR_LogMessage(String.Format("Error: The handler {0} not install", "PerformanceMonitoringHandler"));
                    goto Exit_Lbl;
                }
                /// Synchronize the operations
                lock (m_pInitPatchManagementInterfaceSynchronization)
                {
                    /// ATTENTION
                    /// Although new event has arrived to the handler patch management, 
                    /// Patch management disable policy has been setted to disable
                    /// need to reject all commands that are not neccessary for enabling or 
                    /// upgrading
                    if ((iOpcode != eSAHWEventID.SAHW_PATCH_MANAGEMENT_UPGRADE) &&                     /// skip request to upgrade patch management
                        (iOpcode != eSAHWEventID.SAHW_POLICY_SETTINGS_COMMAND) &&            /// Skip policy settings request
                        (m_PatchManagementDisable))                                     /// the patch management could be disabled
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Received a command = {0}, while patch management functionality is disabled ", iOpcode.ToString()));
                        // A rejected command returns SA_RT_OK, so the caller cannot tell a blocked
                        // command from one that succeeded.
                        goto Exit_Lbl;
                    }
                    /// block the command till upgrade over
                    if (m_bBlockIncommingCommandsWhilePmUpgrade)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format(
                           "Received a command = {0}, while the patch management component is in ugrade progress, Therefore can not perform command",
                            iOpcode.ToString()));
                        goto Exit_Lbl;
                    }
                }
                switch (iOpcode)
                {
                    case eSAHWEventID.SAHW_POLICY_SETTINGS_COMMAND:
                        pError = ReceivePolicySettings(pData);
                        break;
                    case eSAHWEventID.SAHW_PATCH_MANAGEMENT_RECEIVE_REMEDIATE_LIST:
                        pError = ReceiveRemediatePatchesList(pData);
                        break;
                    case eSAHWEventID.SAHW_PATCH_MANAGEMENT_UPGRADE:
                        pError = ReceivePatchManagementUpgrade(pData);
                        break;
                    case eSAHWEventID.SAHW_PATCH_MANAGEMENT_REMOVE_POLICY_SETTINGS:
                        // Unlike the disable that arrives in a policy, this opcode clears timers
                        // and queues but does not queue the agent uninstall or set the disabled
                        // flag.
                        pError = ReceiveRemovePatchManagement();
                        break;
                    default:
                        pError.SetError(0,
                            String.Format("Unknown type of  iopcode: {0} in  patch Management handler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                        Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                        // Only an unknown opcode changes the return code. A handler that fails
                        // with a known opcode is logged but still returns SA_RT_OK.
                        eError = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                        break;
                }
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to Invoke Action {0}", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                }
            Exit_Lbl: { }
            }
            catch (Exception ex)
            {
               pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                eError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return eError;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                // Only the installation engine and the reboot component are disposed here. An
                // exception is logged together with the last Win32 error code.
                if (m_pPatchManagementInstallationEngine != null)
                {
                    m_pPatchManagementInstallationEngine.Dispose();
                }
                if (m_pPatchMgmtRebootSettingInfc != null)
                {
                    m_pPatchMgmtRebootSettingInfc.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion
    }
}
