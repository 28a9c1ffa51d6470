/*
 * Applies a reboot policy received from the server after patching: no reboot, an immediate reboot
 * that may be preceded by a notification, a reboot inside an hour window driven by the shared
 * PatchMgmtTimerManger singleton, or a dialog that lets the user decide. Init must succeed once
 * before ActivateRebootPolicy, because it builds the reboot utilities and the popup launcher and
 * stores the caller's shared lock object. Scheduled timers call back into
 * RebootProcedureCameFromTimer, which either shows the notification or reboots, depending on the
 * timer's pack type. Two flags carry state between calls: OweReboot, written under the caller's
 * shared lock, and IsRebootTimerActive, guarded by this class's own lock. The public operations
 * report failure through a returned Error and a log entry rather than by throwing.
 */
using System;
using System.Runtime.InteropServices;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.NotificationData;

using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.RebootHandling
{
	internal class PatchMgmtRebootSettingImp : PatchMgmtRebootSettingInfc , IDisposable
	{
		// Members
		protected          PatchMgmtTimerManger       m_pPatchMgmtTimerMangerInfc;
		protected          bool                       m_bIsThreadRunning;
		/// <summary>
		/// Performs the actual machine reboot; created in Init and disposed in Dispose.
		/// </summary>
		protected          RebootWindowsUtilities     m_pRebootWindowsUtilities;
		/// <summary>
		/// True from a successful timer build in ScheduleRebootTimeBetweenHours until both timer
		/// packs are cleared in CancelCurrentRebootSetting; guarded by m_pSyncOperationsObject.
		/// </summary>
		protected          bool                       m_bIsRebootTimerActive;
		/// <summary>
		/// Lock owned by this instance that guards only m_bIsRebootTimerActive.
		/// </summary>
		protected          object                     m_pSyncOperationsObject;
		/// <summary>
		/// Lock supplied by the caller in Init, so that other operations can share it; every write
		/// to OweReboot in this class happens inside it.
		/// </summary>
		private            object                     m_oRemediateSyncOperationsObject;
		/// <summary>
		/// Backing field of OweReboot: set after a reboot is issued or scheduled, and cleared at
		/// the start of every new policy.
		/// </summary>
		protected          bool                       m_bOweReboot;
		protected          FenbeRex.AgentObjectsManager.Helpers.MinTimeIntervalBetweenOperations  m_pMinTimeIntervalBetweenOperations;
		protected const    int MIN_TIME_BETWEEN_TWO_REBOOT_CALLS  = 3;
		/// <summary>
		/// Set only when Init completes all steps; later Init calls then return success without
		/// rebuilding anything.
		/// </summary>
		protected          bool                       m_IsInstalled;
		protected          LaunchRebootSetting        m_LaunchRebootSetting;


		// Construction
		public PatchMgmtRebootSettingImp() 
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			
			try
			{
				// The timer manager is shared, so this instance works with the same timers that
				// the scheduler uses.
				m_pPatchMgmtTimerMangerInfc = FenbeRex.BelveRex.CSingleton<PatchMgmtTimerManger>.CreateInstance() ;
				
				m_pMinTimeIntervalBetweenOperations = new
					FenbeRex.AgentObjectsManager.Helpers.MinTimeIntervalBetweenOperations(MIN_TIME_BETWEEN_TWO_REBOOT_CALLS);

				m_pSyncOperationsObject = new object();
			}
			catch(Exception pException)
			{
				// Construction failures are only logged, so a member built after the failing step
				// stays null and later calls that use it land in their catch blocks.
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})" , Marshal.GetLastWin32Error() , pException.Message));
			}
			
			Log4cplus.DEBUG_LogMessage("Leave");
		}


		/// <summary>
		/// Both helper inits must succeed before m_IsInstalled is set, so a failure at either step
		/// leaves the flag false and the next call retries from the start. The shared lock is
		/// stored before LaunchRebootSetting.Init, so it is already set even when that step fails.
		/// </summary>
		public Error Init(ref object a_oRemediateSyncOperationsObject)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();

			try
			{
				if ( m_IsInstalled )  // Init once after software restart
				{
					Log4cplus.DEBUG_LogMessage(string.Format("Init has been already installed, ignoring init request"));
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}

				m_pRebootWindowsUtilities = new RebootWindowsUtilities();
				
				pError = m_pRebootWindowsUtilities.Init();

				
				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage(string.Format("Failed to init reboot windows utilities"));
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}


				m_oRemediateSyncOperationsObject = a_oRemediateSyncOperationsObject;

				m_LaunchRebootSetting = new LaunchRebootSetting();

				pError = m_LaunchRebootSetting.Init();

				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage(string.Format("Failed to init launch reboot setting utilities"));
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}

				m_IsInstalled = true;   // After software restart
			}
			catch( Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
				// Leaving the flag false makes the next Init redo every step.
				m_IsInstalled = false;  // force Init again when activate
			}


			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}


		// Implementations
		public Error ActivateRebootPolicy(setPatchRebootSetting a_SetPatchRebootSetting)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();

			PatchManagementRebootCommands eRebootMethod = PatchManagementRebootCommands.eDontReboot;

			try
			{
				if ( a_SetPatchRebootSetting == null )
				{
					pError.SetError(0 , "No reboot setting received from fenberex server, Abort machine reboot");
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}


				eRebootMethod = (PatchManagementRebootCommands)a_SetPatchRebootSetting.rebootMethod;

				lock( m_oRemediateSyncOperationsObject )
				{
					// Any earlier reboot obligation is dropped before the new policy is applied,
					// so each policy starts with OweReboot false and sets it again only if it
					// issues or schedules a reboot.
					OweReboot = false; // Don't decline multiple operation, but clear what was already done
				}


				switch( eRebootMethod )
				{
					case PatchManagementRebootCommands.eDontReboot:
					{
						Log4cplus.Persistent_LogMessage(string.Format("Don't Reboot command was accepted"));

						lock( m_oRemediateSyncOperationsObject )
						{
							OweReboot = false; // Don't decline multiple operation, but clear what was already done
						}

						break;
					}

					case PatchManagementRebootCommands.eRebootImmediatelyAfterPatch:
					{
						pError = RebootImmediatelyAfterPatch(a_SetPatchRebootSetting);

						if ( !pError.Success )
						{
							Log4cplus.ERROR_LogMessage("Failed to reboot immediately after patch");
						}
					
						break;
					}

					case PatchManagementRebootCommands.eBetweenHours:
					{
						pError = ScheduleRebootTimeBetweenHours(a_SetPatchRebootSetting);

						if ( !pError.Success )
						{
							Log4cplus.ERROR_LogMessage("Failed to invoke schedule reboot time between hours");
						}
					
						break;
					}

					case PatchManagementRebootCommands.eLetUserDecide:
					{
						pError = RebootLetUserDecide(a_SetPatchRebootSetting);

						if ( !pError.Success )
						{
							Log4cplus.ERROR_LogMessage(" ailed to invoke reboot let user decide");
						}
					
						break;
					}

					// An unrecognized method is logged, but pError keeps the success state it was
					// created with.
					default:
					{
						Log4cplus.ERROR_LogMessage("Unknown command was accepted");
						break;
					}

				}

				
			}
			catch( Exception pException )
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;

		}


		/// <summary>
		/// With notificationBeforeReboot set, the reboot is not issued here; the notification path
		/// takes over. Without it, the machine reboots at once, and OweReboot is set only when
		/// RebootMachine reports success.
		/// </summary>
		protected Error RebootImmediatelyAfterPatch(setPatchRebootSetting a_SetPatchRebootSetting)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();

			if( a_SetPatchRebootSetting.notificationBeforeReboot )
			{
				pError = ChooseMessageTypeBeforeReboot(a_SetPatchRebootSetting);
				
				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage("Failed to launch notification before reboot");
				}
			}
			else
			{
				pError = m_pRebootWindowsUtilities.RebootMachine();

				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage("Approve reboot Delegate function failed");
				}
				else
				{
					lock( m_oRemediateSyncOperationsObject )
					{
						OweReboot = true;	// Decline multiple operations, until we reboot
					}
				}


			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}


		/// <summary>
		/// Clears OweReboot first so that nothing is owed until the user chooses, then shows the
		/// dialog through ChooseMessageTypeBeforeReboot. That method picks the USERDECIDE layout
		/// for this method.
		/// </summary>
		protected Error RebootLetUserDecide(setPatchRebootSetting pSetPatchRebootSetting)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();

			lock( m_oRemediateSyncOperationsObject )
			{
				OweReboot = false; // Don't decline multiple operation, but clear what was already done for the user to decide
			}

			Log4cplus.Persistent_LogMessage(string.Format("Launch Invoke Reboot Setting PopUp"));
			
			pError = ChooseMessageTypeBeforeReboot(pSetPatchRebootSetting);
				
			if ( !pError.Success )
			{
				Log4cplus.ERROR_LogMessage("Failed to Reboot Setting PopUp");
			}


			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Cancels every pending reboot and notification timer and stops the popup launcher.
		/// OweReboot is left unchanged.
		/// </summary>
		public Error Stop()
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();

			try
			{
				pError = CancelCurrentRebootSetting();

				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage("Failed to cancel current reboot setting");
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}

			}
			catch(Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}
	
		/// <summary>
		/// Hands the whole setting to the timer manager, which builds the window timers. Both flags
		/// are set only after the build succeeds; on failure neither flag changes.
		/// </summary>
		protected Error ScheduleRebootTimeBetweenHours(setPatchRebootSetting pSetPatchRebootSetting)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();
			
			try
			{
				CSingleton<PatchMgmtTimerManger>.CreateInstance();
				
				pError = m_pPatchMgmtTimerMangerInfc.BuildRebootSettingTimer(pSetPatchRebootSetting);

				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage("Failed to build reboot setting timer");
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}

				lock( m_pSyncOperationsObject)
				{
					m_bIsRebootTimerActive = true;
				}

				lock( m_oRemediateSyncOperationsObject)
				{
					OweReboot = true;	// Decline multiple operations, until we reboot
				}
			}
			catch(Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}



		/// <summary>
		/// Removes reboot operation timers first, then notification timers. If either removal fails
		/// the method returns early, so IsRebootTimerActive stays true and the launcher is not
		/// stopped. If Init has not run, m_LaunchRebootSetting is null and the call ends in the
		/// catch block.
		/// </summary>
		public Error CancelCurrentRebootSetting()
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();

			try
			{
				ePatchMgmtOperationType ePackTimerPackType = ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION;

				pError = m_pPatchMgmtTimerMangerInfc.RemoveAllTimerInPack(ePackTimerPackType);
		
				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage(string.Format("Failed to Remove All Timer, reboot"));
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}
						
				ePackTimerPackType =  ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION;
				pError = m_pPatchMgmtTimerMangerInfc.RemoveAllTimerInPack(ePackTimerPackType);
		
				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage(string.Format("Failed to Remove All Timer, notification"));
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}


				lock( m_pSyncOperationsObject )
				{
					m_bIsRebootTimerActive = false;
				}


				m_LaunchRebootSetting.Stop();

			}
			catch(Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}


		/// <summary>
		/// Callback for a fired timer, dispatched on its pack type. A notification timer shows the
		/// popup only when notificationBeforeReboot is true and notificationBeforeRebootMinutes is
		/// above zero; for example, 0 minutes skips the popup and returns success. A reboot
		/// operation timer reboots at once. OweReboot is not touched here.
		/// </summary>
		public Error RebootProcedureCameFromTimer(PatcMgmtTimerSpecificInfo pPatcMgmtTimerSpecificInfo)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();

			try
			{
				// Without the stored setting neither branch can decide what to show, so the call
				// fails with code 0.
				if ( pPatcMgmtTimerSpecificInfo.SetPatchRebootSetting == null )
				{
					pError.SetError(0 , "The parameter last patch reboot setting is null");
					Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}

				if ( ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION == pPatcMgmtTimerSpecificInfo.PackTimerPackType && pPatcMgmtTimerSpecificInfo.SetPatchRebootSetting.notificationBeforeReboot && pPatcMgmtTimerSpecificInfo.SetPatchRebootSetting.notificationBeforeRebootMinutes > 0)
				{
					Log4cplus.INFO_LogMessage(string.Format("Patch Management, Launch notification before reboot"));
					
					pError = ChooseMessageTypeBeforeReboot(pPatcMgmtTimerSpecificInfo.SetPatchRebootSetting);
					
					if ( !pError.Success )
					{
						Log4cplus.ERROR_LogMessage("Failed to launch notification before reboot");
						Log4cplus.DEBUG_LogMessage("Leave");
						return pError;
					}
				}

			
				// This check is independent of the notification branch, but a timer has a single
				// pack type, so at most one branch runs.
				if ( ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION == pPatcMgmtTimerSpecificInfo.PackTimerPackType)
				{
					Log4cplus.Persistent_LogMessage("Machine will reboot immediately!");
					
					pError = m_pRebootWindowsUtilities.RebootMachine();

					if ( !pError.Success )
					{
						Log4cplus.ERROR_LogMessage("Failed to reboot machine");
					}
				}
			}
			catch(Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}
		
		/// <summary>
		/// Finds the active user session. If there is none, a restart policy reboots at once and
		/// other policies end without a popup. Otherwise it shows the reboot UI in that session. A
		/// failed session lookup returns that error without any reboot.
		/// </summary>
		protected Error ChooseMessageTypeBeforeReboot(setPatchRebootSetting a_pSetPatchRebootSetting)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();
			int nActiveSessionID = 0;

			DateTime dtNotificationBeforeReboot; 
			TimeSpan TimeLaunchPopupDuration;  // current-time - start-time difference
			double dTimeLauchPopupBeforeReboot = 0;

			try
			{
				pError = FenbeRexHandler.ReportSessionHelper.GetActiveSessionID(ref nActiveSessionID);

				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage("Failed to get active session id");
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}

				// A session id of -1 means no one is logged on. No popup is shown; a restart
				// policy reboots the machine right away, other policies return with no reboot.
				if ( -1 == nActiveSessionID )
				{
					Log4cplus.Persistent_LogMessage(string.Format("Info: No Active session found in the machine , windows will reboot in {0} minutes" , dTimeLauchPopupBeforeReboot));
					if ( (int)PatchManagementRebootCommands.eRebootImmediatelyAfterPatch == a_pSetPatchRebootSetting.rebootMethod )
					{
						pError = m_pRebootWindowsUtilities.RebootMachine();

						if ( !pError.Success )
						{
							Log4cplus.ERROR_LogMessage("Failed to reboot machine");
						}
						else
						{
							lock( m_oRemediateSyncOperationsObject )
							{
								OweReboot = true;	// Decline multiple operations, until we reboot
							}
						}
					}
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}


				dtNotificationBeforeReboot = DateTime.Now;

				// The session id is known not to be -1 here, so the cast to uint keeps its value.
				pError = LaunchRebootUI(a_pSetPatchRebootSetting , (uint)nActiveSessionID);

				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage(string.Format("Failed to invoke notification from in to session id {0}" , nActiveSessionID));
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}

				TimeLaunchPopupDuration = (DateTime.Now - dtNotificationBeforeReboot);

				
				if (TimeLaunchPopupDuration.TotalMinutes >=  dTimeLauchPopupBeforeReboot)
				{
					dTimeLauchPopupBeforeReboot = 0;
				}
				else
				{
					dTimeLauchPopupBeforeReboot = dTimeLauchPopupBeforeReboot - TimeLaunchPopupDuration.TotalMinutes;
				}

			}
			catch( Exception pException )
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;

		}
		
		/// <summary>
		/// Picks the dialog layout. Let-user-decide wins even when notificationBeforeReboot is also
		/// set. For other methods, the notification layout also starts the launcher's reboot
		/// countdown, using notificationBeforeRebootMinutes, before the popup opens.
		/// </summary>
		protected Error LaunchRebootUI(setPatchRebootSetting a_pSetPatchRebootSetting, uint a_uActiveSessionID)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();

			RebootFormLayout.RebootLayout eInitLayout = RebootFormLayout.RebootLayout.USERDECIDE;
			RebootFormLayout pRebootFormLayout = null;

			bool                bRebootTimer = false;

			try
			{
				// Launch notification
				if ( (int)PatchManagementRebootCommands.eLetUserDecide == a_pSetPatchRebootSetting.rebootMethod )
				{
					Log4cplus.INFO_LogMessage(string.Format("Reboot method, Let user decide dialog box was choose"));
					eInitLayout = RebootFormLayout.RebootLayout.USERDECIDE;
				}
				else if (a_pSetPatchRebootSetting.notificationBeforeReboot)
				{
					eInitLayout = RebootFormLayout.RebootLayout.NOTIFICATION;
					Log4cplus.INFO_LogMessage(string.Format("Notification dialog box is about to be launched with {0} minutes" ,  a_pSetPatchRebootSetting.notificationBeforeRebootMinutes));
					
					bRebootTimer = true;
				}
				else
				{
					// Reached when the method is not let-user-decide and no notification is
					// requested, for example an immediate reboot with notificationBeforeReboot
					// false. No popup is shown in that case.
					pError.SetError(0 , string.Format("Error: Unexpected popup launch has been received: RebootMethod {0}, and notificationBeforeReboot ={1}" , a_pSetPatchRebootSetting.rebootMethod , a_pSetPatchRebootSetting.notificationBeforeReboot));
					Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}


				// Fills pRebootFormLayout with the server-provided strings for the chosen layout;
				// it must be filled before the popup can be launched.
				pError = m_LaunchRebootSetting.InitRebootStringsFromServer( eInitLayout , a_pSetPatchRebootSetting , ref pRebootFormLayout);
				
				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage(string.Format("Failed to init reboot from string from server"));
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}

				if (bRebootTimer)
				{
					// The countdown starts before the launch, so if the launch then fails, the
					// countdown is still running.
					m_LaunchRebootSetting.StartRebootTimer(a_pSetPatchRebootSetting.notificationBeforeRebootMinutes);
				}

				pError = m_LaunchRebootSetting.LaunchNotification((int)a_uActiveSessionID , pRebootFormLayout);
				
				
				if ( !pError.Success )
				{
					Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to launch notification"));
					Log4cplus.DEBUG_LogMessage("Leave");
					return pError;
				}


			}
			catch(Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}
		

		// Properties
		public bool IsRebootTimerActive
		{
			// Read under m_pSyncOperationsObject, the same lock used by the methods that set and
			// clear the flag.
			get
			{
				bool bValue = false;

				lock( m_pSyncOperationsObject )
				{
					bValue = m_bIsRebootTimerActive;
				}

				return bValue;
			}
		}
		
		/// <summary>
		/// The accessors take no lock; in this class every assignment is made inside the shared
		/// lock from Init.
		/// </summary>
		public bool OweReboot
		{
			get
			{
				return m_bOweReboot;
			}
			set
			{
				m_bOweReboot = value;
			}
		}
		
		/// <summary>
		/// Replacing this object changes which lock later OweReboot writes use.
		/// </summary>
		public object RemediateSyncOperationsObject
		{
			get
			{  
				return m_oRemediateSyncOperationsObject;
			}
			set
			{
				m_oRemediateSyncOperationsObject = value;
			}
		}

		/// <summary>
		/// Releases only the reboot utilities. Timers in the shared timer manager are left in
		/// place, so Stop is the call that cancels them.
		/// </summary>
		public void Dispose()
		{
			if ( m_pRebootWindowsUtilities != null )
			{
				m_pRebootWindowsUtilities.Dispose();
			}
		}


	}

}
