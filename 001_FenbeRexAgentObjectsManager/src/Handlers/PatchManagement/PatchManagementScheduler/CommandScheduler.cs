/*
 * Keeps per-timer scheduling state for patch management operations and groups System.Threading
 * timers so they can be torn down together. PatcMgmtTimerSpecificInfo.Init reads a schedule object
 * whose type depends on the operation type and records the due time and operation type that
 * callers later read through its properties. PatcMgmtTimerPacks holds a list of timers guarded by
 * one lock object. AddTimer appends timers up to a configured bound, and RemoveAllTimer disables
 * every timer, disposes it with a wait handle and waits up to 500 ms for pending callbacks before
 * emptying the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;


using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler
{
	/// <summary>
	/// Holds the state for one scheduled patch timer; Init fills the schedule object, recurrence
	/// flag, operation type and due time, and the remaining fields are set and read only through
	/// the properties.
	/// </summary>
	public class PatcMgmtTimerSpecificInfo
	{
		/// <summary>
		/// This public field is also exposed through ReccuranceCalculation, so writes through
		/// either one change the same value.
		/// </summary>
		public bool m_ReoccurPattern = false;
		private patchCommandSchedule m_pPatchCommandScheduleObj = null;
		private setPatchRebootSetting m_pSetPatchRebootSetting = null;
		private Timer m_PatchMgmtTimer = null;
		/// <summary>
		/// Timeout.Infinite is -1, so this is a -1 ms span, which Timer.Change treats as "never
		/// fire" until a real due time is assigned.
		/// </summary>
		private TimeSpan m_TotalDueDate = new TimeSpan(0, 0, 0, 0, Timeout.Infinite);
		private bool m_bFirstTimeMissedCycle = false;
		private bool m_MissedCyclebNeedToAdvanceCycle = false;
		private ePatchMgmtOperationType m_ePackTimerPackType;

		private DateTime m_dtCurrentDateAsDueDate;
		private DateTime m_dtPreviousPolicyTime;


		public PatcMgmtTimerSpecificInfo()
		{

		}

        /// <summary>
        /// Casts the schema object according to the operation type; if the object is of the wrong
        /// class, the cast throws, the exception is recorded in the returned Error, and
        /// TotalDueDate keeps its previous value.
        /// </summary>
        public Error Init(ePatchMgmtOperationType a_eOperationType, object a_pScheduledSchemaObj, TimeSpan tsDueDate, TimeSpan tsPeriodic)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
			try
			{
				// Cleared first so that reboot and unknown types always end up non-recurring, even
				// when the instance is initialized again.
				m_ReoccurPattern = false;
				switch (a_eOperationType)
				{
				case ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION:
				case ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION:
					m_pPatchCommandScheduleObj = (patchCommandSchedule)a_pScheduledSchemaObj;
					// A recurrence pattern counts as repeating from the daily value upward (daily,
					// weekly, monthly). This depends on the PatchPattern values being ordered.
					m_ReoccurPattern = (m_pPatchCommandScheduleObj.recurrencePattern >= (int)PatchPattern.eDaily);
					// For scan and remediate, the stored type comes from the schedule's
					// patchCommand value, not from a_eOperationType, so the two can differ.
					m_ePackTimerPackType = (ePatchMgmtOperationType)m_pPatchCommandScheduleObj.patchCommand;
					break;

				case ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION:
					m_pSetPatchRebootSetting = (setPatchRebootSetting)a_pScheduledSchemaObj;
					m_ePackTimerPackType = ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION;
					break;

				case ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION:
					m_pSetPatchRebootSetting = (setPatchRebootSetting)a_pScheduledSchemaObj;
					m_ePackTimerPackType = ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION;
					break;

				// An unknown type is reported with error code 0 but does not stop Init; the pack
				// type falls back to the deploy summary value and the due time is still stored.
				default:
					l_Error.SetError(0, String.Format("Failed Error having type {0} ",a_eOperationType.ToString()));
					Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
					m_ePackTimerPackType = ePatchMgmtOperationType.ePatchMgmtOperationType_DeploySummery;
					break;
				}

				// Reached only if no cast threw, so a failed Init leaves the due time unchanged.
				TotalDueDate = tsDueDate;
			}
			catch (Exception ex)
			{
				l_Error.SetError(ex);
				Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return l_Error;
		}



		/* Patch management
		 * Description: Internal properties
		 */
        #region properties

        public Timer PatchMgmtTimer
        {
            get
            {
                return (m_PatchMgmtTimer);
            }

            set
            {
                m_PatchMgmtTimer = value;
            }

        }

		public bool ReccuranceCalculation
		{
			get
			{
				return (m_ReoccurPattern);
			}

			set
			{
				m_ReoccurPattern = value;
			}

		}

		public patchCommandSchedule PatchCommandScheduleObj
		{
			get
			{
				return (m_pPatchCommandScheduleObj);
			}

			set
			{
				m_pPatchCommandScheduleObj = value;
			}

		}

		public TimeSpan TotalDueDate
		{
			get
			{
				return (m_TotalDueDate);
			}

			set
			{
				m_TotalDueDate = value;
			}

		}

		public ePatchMgmtOperationType PackTimerPackType
		{
			get
			{
				return (m_ePackTimerPackType);
			}
			set
			{
				m_ePackTimerPackType = value;
			}
		}

		public DateTime CurrentDateAsDueDate
		{
			get
			{
				return (m_dtCurrentDateAsDueDate);
			}

			set
			{
				m_dtCurrentDateAsDueDate = value;
			}

		}


		public setPatchRebootSetting SetPatchRebootSetting
		{
			get
			{
				return (m_pSetPatchRebootSetting);
			}

			set
			{
				m_pSetPatchRebootSetting = value;
			}


		}

		public bool FirstTimeMissedCycle
		{
			get
			{
				return (m_bFirstTimeMissedCycle);
			}

			set
			{
				m_bFirstTimeMissedCycle = value;
			}
		}


		public bool MissedCycleNeedToAdvanceCycle
		{
			get
			{
				return (m_MissedCyclebNeedToAdvanceCycle);
			}

			set
			{
				m_MissedCyclebNeedToAdvanceCycle = value;
			}
		}

		public DateTime PreviousPolicyTime
		{
			get
			{
				return (m_dtPreviousPolicyTime);
			}

			set
			{
				m_dtPreviousPolicyTime = value;
			}
		}

        #endregion //properties





    } //PatcMgmtTimerSpecificInfo { 

    #region PatcMgmtTimerPacks class 

    /// <summary>
    /// Owns a list of timers for one container type; all list access goes through m_LocPack, so
    /// AddTimer and RemoveAllTimer can run from different threads.
    /// </summary>
    public class PatcMgmtTimerPacks
    {
        List<Timer> m_Pm_TimerList;

        int m_MaxTimerAvailable;
        ePatchMgmtOperationType m_ContainerType;
        bool m_isInitialized;
        /// <summary>
        /// The lock object shared by AddTimer and RemoveAllTimer; any new code that touches
        /// m_Pm_TimerList should take this lock too.
        /// </summary>
        object m_LocPack;

        public PatcMgmtTimerPacks()
        {
            m_LocPack = new object();
            m_Pm_TimerList = new List<Timer>();
        }

        /// <summary>
        /// Stores the capacity bound and the container type; the type is used only in log text and
        /// the bound is checked by AddTimer.
        /// </summary>
        public Error Init(ePatchMgmtOperationType a_ContainerType, int a_MaxTimerAvailable)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            try
            {
                if (m_isInitialized == true)
                {
                    Log4cplus.DEBUG_LogMessage("The patch management timer packs is already initialized");
                    return (l_Error);
                }

                m_MaxTimerAvailable = a_MaxTimerAvailable;
                m_ContainerType = a_ContainerType;
            }
            catch (Exception ex)
            {
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return (l_Error);
        }





        /// <summary>
        /// All three spans are -1 ms; passing them to Timer.Change stops the timer from firing
        /// again.
        /// </summary>
        TimeSpan m_DisablePeriodic = new TimeSpan(0, 0, 0, 0, Timeout.Infinite);
        TimeSpan m_DisableDueDate = new TimeSpan(0, 0, 0, 0, Timeout.Infinite);
        TimeSpan m_MaxOperationDuration = new TimeSpan(0, 0, 0, 0, Timeout.Infinite);

        public Error RemoveAllTimer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();


            int ilNumTimer = m_Pm_TimerList.Count;

            try
            {

                System.Collections.Generic.List<System.Threading.WaitHandle> p2 = new List<WaitHandle>();
                Log4cplus.INFO_LogMessage(String.Format("Container type {0}, is about to be canceled", m_ContainerType.ToString()));

                lock (m_LocPack)
                {
                    foreach (Timer p in m_Pm_TimerList)
                    {
                        try
                        {

                            // The timer is disabled before it is disposed so that no new callback
                            // is scheduled between this step and disposal.
                            l_Error = TimerChangeSetting(p, m_DisableDueDate, m_DisablePeriodic);//-1 to disable infinite
                            // If disabling fails (including a null entry, which makes Change throw
                            // inside TimerChangeSetting), the timer is disposed without a handle,
                            // so the wait below does not cover it.
                            if (!l_Error.Success)
                            {
                                Log4cplus.ERROR_LogMessage(String.Format("Failed to finding timer day {0}, timer is not removed", p));
                                if (p != null)
                                {
                                    p.Dispose();
                                }
                                else
                                {
                                    Log4cplus.ERROR_LogMessage("Accepted time is NULL cannot change it");
                                }
                                continue;
                            }

                            // Timer.Dispose(WaitHandle) signals this event once callbacks already
                            // queued have finished, so collecting the events lets one wait cover
                            // every timer.
                            System.Threading.WaitHandle l_WaitHandle = new System.Threading.AutoResetEvent(false);
                            // This is borrow from http://msdn.microsoft.com/en-us/library/b97tkt95.aspx#AllHandles
                            //with th intention to not collid with any thing in case of other System.Threading.Timer class wrapper usage
                            p.Dispose(l_WaitHandle);
                            p2.Add(l_WaitHandle); // we cannot delete it immediately because we are waiting
                            //For all timers to removed in a single call - To ensure that the timer remove operation is completed 
                            //  before we are reaching the wait on event
                        }
                        catch (Exception ex)
                        {
                            l_Error.SetError(ex);
                            Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                        }
                    }

                    // WaitHandle.WaitAll rejects an empty array, so the case where no handle was
                    // collected returns here after clearing the list.
                    if (p2.Count == 0)
                    {
                        if (m_Pm_TimerList != null) m_Pm_TimerList.Clear();
                        if (p2 != null) p2.Clear();
                        Log4cplus.DEBUG_LogMessage("Leave");
                        return (l_Error);
                    }

                    // Waits at most 500 ms for all callbacks; on timeout the error is recorded,
                    // but the list is still cleared, so timers whose callbacks are still running
                    // are dropped from the pack.
                    bool bRes = WaitHandle.WaitAll(p2.ToArray(), 500);
                    if (!bRes)
                    {
                        l_Error.SetError(0, String.Format("Unable to remove timer from pack on time {0}", 500));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }

                    if (m_Pm_TimerList != null) m_Pm_TimerList.Clear();
                    if (p2 != null) p2.Clear();
                } // lock(m_LocPack)
            }
            catch (Exception ex)
            {
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return (l_Error);
        }


        /// <summary>
        /// The size check uses a strict greater-than, so with m_MaxTimerAvailable = 3 a fourth
        /// timer is still accepted when the list holds 3, and the fifth is refused. The capacity
        /// check runs before the null check.
        /// </summary>
        public Error AddTimer(Timer a_Timer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            try
            {
                lock (m_LocPack)
                {
                    // Before Init runs, the bound is 0, so exactly one timer can be added.
                    if (m_Pm_TimerList.Count > m_MaxTimerAvailable)
                    {
                        l_Error.SetError(0, String.Format("Cannot insert additional timer, max timer available is {0}", m_MaxTimerAvailable));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                        return (l_Error);
                    }
                    if (a_Timer == null)
                    {
                        l_Error.SetError(0, "Cannot insert null timer to timer list");
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                        return (l_Error);
                    }

                    m_Pm_TimerList.Add(a_Timer);
                } // lock(m_LocPack)
            }
            catch (Exception ex)
            {
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return (l_Error);
        }



        /// <summary>
        /// Returns an Error instead of throwing. A false result from Change and any exception, such
        /// as a disposed or null timer, are both logged and reported through the returned object.
        /// </summary>
        protected Error TimerChangeSetting(Timer TimerObj, TimeSpan tsDueTime, TimeSpan tsPeriod)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            try
            {
                bool res = TimerObj.Change(tsDueTime, tsPeriod);
                if (!res)
                {
                    l_Error.SetError(0, "Failed to changing Timer object");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
            }
            catch (Exception ex)
            {
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return (l_Error);
        }

    }; // PatcMgmtTimerPacks
    #endregion //PatcMgmtTimerPacks class 
}
