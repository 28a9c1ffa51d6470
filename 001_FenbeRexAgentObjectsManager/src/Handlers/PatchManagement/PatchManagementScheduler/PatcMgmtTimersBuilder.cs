/*
 * Schedules patch-management operations (scan, remediate, reboot, reboot notification) on
 * System.Threading.Timer objects and keeps the recurring ones firing on a daily, weekly or monthly
 * plan. InstallTimer builds a timer whose callback is SetEventPmTimer and whose state is the
 * PatcMgmtTimerSpecificInfo that also stores the timer, then registers it with the matching pack
 * of the PatchMgmtTimerManger singleton. Each callback compares the info's CurrentDateAsDueDate
 * with the clock and either re-arms the timer for one more bounded hop or, once close enough,
 * saves the start time and enqueues the info to the manager's PatchManagementTimerThread. For
 * types other than reboot and reboot notification it then calls RescheduleTimerAfterEventFire,
 * whose Relaunch methods move CurrentDateAsDueDate to the next occurrence, clear the missed-cycle
 * flags and re-arm the same timer through TimerChangeSetting. Several failure paths dispose the
 * timer, which ends that chain.
 */
using System;
using System.Linq;
using System.Threading;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler
{
    /// <summary>
    /// MaxTimerCapacityFenbeRexDefine, DisablePeriodic and DueDateEpsilonErr are inherited members
    /// used as the per-hop cap, the period for every re-arm and the firing tolerance. The builder
    /// keeps no per-timer state; everything about a schedule lives in the PatcMgmtTimerSpecificInfo
    /// passed along.
    /// </summary>
    public class PatcMgmtTimersBuilder : PatchMgmtConstatnts
    {
        #region Members
        /// <summary>
        /// Taken only by InstallTimer. The timer callbacks and Relaunch methods run without it.
        /// </summary>
        private object m_SyncronizeOperation = new object();
        /// <summary>
        /// Minimum lead time, in whole seconds, that each Relaunch method requires between now and
        /// the newly computed due date before it will re-arm the timer.
        /// </summary>
        int  ERROR_THREASHOLD_FOR_TIMER_CALCUALATION_DRIFT = 1;  //1 seconds
        #endregion
        #region Constructors
        
        /// <summary>
        /// A new instance gets its own lock object, so InstallTimer calls on different instances
        /// are not serialized with one another.
        /// </summary>
        public PatcMgmtTimersBuilder()
        {
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// oTsDueDate and oTsPeriod go straight to the Timer constructor. A negative value other
        /// than -1 ms, or one above 4294967294 ms, makes it throw ArgumentOutOfRangeException. The
        /// catch below turns that into the returned Error. pTimerSpecificInfo must be a
        /// PatcMgmtTimerSpecificInfo, since every case casts it and writes its PatchMgmtTimer.
        /// </summary>
        public Error InstallTimer( ePatchMgmtOperationType ePackTimerPackType, DateTime DtCurrTime, TimeSpan oTsDueDate, TimeSpan oTsPeriod, object pTimerSpecificInfo )
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error oError = new Error();
            Timer myTimer = null;
            try
            {
                // The whole build-and-register sequence runs under the lock, so concurrent
                // installs through one builder cannot interleave their pack insertions.
                lock ( m_SyncronizeOperation )
                {
                    // All four operation types share one manager instance and differ only in which
                    // pack receives the timer.
                    PatchMgmtTimerManger oTimerManger = CSingleton<PatchMgmtTimerManger>.CreateInstance();
                    switch ( ePackTimerPackType )
                    {
                        case ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION:
                        {

                            Log4cplus.INFO_LogMessage( "Generate scan Timer" );
                            // Need to build a timer with appropriate Due-date
                            ((PatcMgmtTimerSpecificInfo)pTimerSpecificInfo).PatchMgmtTimer =
                                        new Timer( new TimerCallback( this.SetEventPmTimer ),
                                                     pTimerSpecificInfo, oTsDueDate, oTsPeriod );
                            // myTimer keeps a local handle so the shared failure block after the
                            // switch can dispose whichever timer this case built.
                            myTimer = ((PatcMgmtTimerSpecificInfo)pTimerSpecificInfo).PatchMgmtTimer;
                            // The pack's AddTimer result becomes the method's result. A failure
                            // here leads to the timer being disposed after the switch.
                            oError = oTimerManger.PM_ScanPack.AddTimer( myTimer );
                            if ( oError.Success==false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to add scan timer" );
                            }

                            break;
                        }
                        // Same steps as the scan case. Only the log text and the target pack
                        // differ.
                        case ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION:
                        {
                            Log4cplus.INFO_LogMessage( "Generate remediate Timer" );
                            ((PatcMgmtTimerSpecificInfo)pTimerSpecificInfo).PatchMgmtTimer =
                                        new Timer( new TimerCallback( this.SetEventPmTimer ),
                                                     pTimerSpecificInfo, oTsDueDate, oTsPeriod );
                            myTimer = ((PatcMgmtTimerSpecificInfo)pTimerSpecificInfo).PatchMgmtTimer;
                            oError = oTimerManger.PM_RemediatePack.AddTimer( myTimer );
                            if ( oError.Success == false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to add remediate timer" );
                            }

                            break;
                        }
                        // Reboot timers go to PM_RebootPackPack. After one of these fires,
                        // SetEventPmTimer skips rescheduling for this type and for notifications.
                        case ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION:
                        {
                            Log4cplus.INFO_LogMessage( "Generate reboot Timer" );
                            ((PatcMgmtTimerSpecificInfo)pTimerSpecificInfo).PatchMgmtTimer =
                                        new Timer( new TimerCallback( this.SetEventPmTimer ),
                                                     pTimerSpecificInfo, oTsDueDate, oTsPeriod );
                            myTimer = ((PatcMgmtTimerSpecificInfo)pTimerSpecificInfo).PatchMgmtTimer;
                            oError = oTimerManger.PM_RebootPackPack.AddTimer( myTimer );
                            if ( oError.Success == false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to add reboot timer" );
                            }

                            break;
                        }
                        case ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION:
                        {
                            Log4cplus.INFO_LogMessage( "Generate notification Timer" );
                            ((PatcMgmtTimerSpecificInfo)pTimerSpecificInfo).PatchMgmtTimer =
                                        new Timer( new TimerCallback( this.SetEventPmTimer ),
                                                     pTimerSpecificInfo, oTsDueDate, oTsPeriod );
                            myTimer = ((PatcMgmtTimerSpecificInfo)pTimerSpecificInfo).PatchMgmtTimer;
                            oError = oTimerManger.PM_RebootNotificationPack.AddTimer( myTimer );
                            if ( oError.Success == false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to add notification timer" );
                            }

                            break;
                        }
                        // No timer is built here, so myTimer stays null and the cleanup below does
                        // nothing. pTimerSpecificInfo is left untouched.
                        default:
                        {
                            oError.SetError( 0, "Accept wrong timer command" );
                            Log4cplus.INFO_LogMessage( oError.BuildErrorReport() );
                            break;
                        }
                    }
                    // This cleanup runs only when a timer was created and its registration failed.
                    // A timer that is not stored in a pack would otherwise keep firing. The
                    // reference in pTimerSpecificInfo.PatchMgmtTimer is not cleared; only the
                    // local one is.
                    if ( oError.Success == false  && myTimer!=null)
                    {
                        myTimer.Dispose();
                        myTimer = null;
                    }
                }
            }
            catch ( Exception a_eErr )
            {
                // Also catches an InvalidCastException when the state object is of another type. A
                // null state gives a NullReferenceException when PatchMgmtTimer is assigned.
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage( "Leave" );
            return oError;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Re-arms an existing timer and reports failure through Error instead of throwing. Either
        /// a false return from Timer.Change or an exception, such as an out-of-range TimeSpan,
        /// becomes an error. Every re-arm in this class goes through here with DisablePeriodic as
        /// the period.
        /// </summary>
        protected Error TimerChangeSetting( Timer TimerObj, TimeSpan tsDueTime, TimeSpan tsPeriod)
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error oError = new Error();
            try
            {
                // Timer.Change reports through its bool result whether the new due time and period
                // were applied.
                if ( TimerObj.Change( tsDueTime, tsPeriod ) == false )
                {
                    oError.SetError( 0, "Failed to changing Timer object" );
                    Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
                }
            }
            catch ( Exception a_eErr )
            {
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }

            Log4cplus.DEBUG_LogMessage( "Leave" );

            return oError;
        }
        /// <summary>
        /// Timer callback on a thread-pool thread, with the info object as state. Each call starts
        /// from the stored absolute target, CurrentDateAsDueDate, and never from elapsed hop
        /// lengths, so drift across several hops does not pile up. If the target is near, it fires.
        /// If it is farther away, it re-arms for one more hop.
        /// </summary>
        protected void SetEventPmTimer( object obj )
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error oError = new Error();
            // The clock is read once so that the remaining time, the logged target and the hop
            // length all agree within this call.
            DateTime dtCurrTime = System.DateTime.Now;
            try
            {
                // Overwritten on every path below before it is read.
                TimeSpan MaxPosibleTimeSpan = new TimeSpan( 0, 0, 0, 0 );
                PatcMgmtTimerSpecificInfo pTimerContainigInformation = ( PatcMgmtTimerSpecificInfo )obj;

                // This local copy is what gets saved as the operation's start time if the event
                // fires in this call. The branches below decide whether it moves to the current
                // due date.
                DateTime PreviousPolicyTime = pTimerContainigInformation.PreviousPolicyTime;

                // Remaining time is derived from the absolute due date. For example, a due date of
                // 02:00:00 and a callback at 01:00:00 give one hour.
                pTimerContainigInformation.TotalDueDate = pTimerContainigInformation.CurrentDateAsDueDate - dtCurrTime;
                // For a first missed cycle the due date is ignored and the remaining time forced
                // to zero, so the event fires at once. The old PreviousPolicyTime is kept unless
                // the cycle must also advance.
                if ( pTimerContainigInformation.FirstTimeMissedCycle == true )
                {
                    pTimerContainigInformation.TotalDueDate = TimeSpan.FromSeconds( 0 );
                    // When the missed cycle also needs to advance, the due date that was missed
                    // becomes the recorded policy time, as it does in the normal path.
                    if ( pTimerContainigInformation.MissedCycleNeedToAdvanceCycle == true )
                    {
                        pTimerContainigInformation.PreviousPolicyTime = pTimerContainigInformation.CurrentDateAsDueDate;
                        PreviousPolicyTime = pTimerContainigInformation.CurrentDateAsDueDate;
                    }
                }
                else
                {
                    // Normal path: the recorded policy time follows the due date. During
                    // intermediate hops the due date does not change, so repeated writes store the
                    // same value.
                    pTimerContainigInformation.PreviousPolicyTime = pTimerContainigInformation.CurrentDateAsDueDate;
                    PreviousPolicyTime = pTimerContainigInformation.CurrentDateAsDueDate;
                }

                // A due date already in the past is treated as "fire now" and not as an error.
                // After this clamp TotalDueDate is never negative.
                if ( pTimerContainigInformation.TotalDueDate <= TimeSpan.FromSeconds( 0 ) )
                {
                    Log4cplus.INFO_LogMessage( string.Format( "Timer {0} has Accepted negative DueDate {1}, CurrentDateAsDueDate {2} (Can be caused from from:, 1. on first run and when timers activated immediately 2. Very small time drifting)",
                        pTimerContainigInformation.PackTimerPackType,
                        pTimerContainigInformation.TotalDueDate,
                        pTimerContainigInformation.CurrentDateAsDueDate ) );
                    pTimerContainigInformation.TotalDueDate = TimeSpan.FromSeconds( 0 );
                }

                // A single timer wait cannot exceed MaxTimerCapacityFenbeRexDefine, so long delays
                // are split into hops. Each hop re-enters this callback and recomputes the
                // remaining time from CurrentDateAsDueDate. For example, with a cap C and 2.5C
                // remaining, the timer waits C, then C, then 0.5C, and only then raises the event.
                if ( pTimerContainigInformation.TotalDueDate > MaxTimerCapacityFenbeRexDefine )
                {
                    MaxPosibleTimeSpan = MaxTimerCapacityFenbeRexDefine;
                }
                else
                {
                    MaxPosibleTimeSpan = pTimerContainigInformation.TotalDueDate;
                }

                // Used only for the log line below. It is the absolute moment the remaining time
                // points at.
                DateTime TargetTimWeNeedToRaiseEvent = dtCurrTime;
                TargetTimWeNeedToRaiseEvent += pTimerContainigInformation.TotalDueDate;

                Log4cplus.INFO_LogMessage( string.Format( "Internal event has been raised for {0} and scheduled for more {1}, target time {2}, accummulated time left {3}", 
                    pTimerContainigInformation.PackTimerPackType, MaxPosibleTimeSpan,
                    TargetTimWeNeedToRaiseEvent, pTimerContainigInformation.TotalDueDate ) );


                // Fires when the remaining time is within the inherited tolerance. For instance,
                // if DueDateEpsilonErr were 2 s, a remaining 1.5 s fires now, while 30 s leads to
                // one more 30 s hop through the last branch.
                if ( this.DueDateEpsilonErr >= pTimerContainigInformation.TotalDueDate )
                {
                    Log4cplus.INFO_LogMessage( string.Format( "Event has been raised {0}, for {1} ",DateTime.Now.ToString(), pTimerContainigInformation.PackTimerPackType) );


                    // The start time saved is PreviousPolicyTime as settled above, not the actual
                    // firing moment. A failed save is only logged as a warning, and the event is
                    // still queued.
                    if (false == (ConfigurationHelper.SaveStartDateTimeOfCurrentOperation(pTimerContainigInformation.PackTimerPackType, PreviousPolicyTime).Success) )
                    {
                        Log4cplus.WARN_LogMessage
                            (
                                string.Format
                                    ("Failed in Save Start DateTime Of Current Operation timer of {0}, continue working...",
                                     pTimerContainigInformation.PackTimerPackType)
                            );
                        oError.Reset();
                    }


                    // Handing the info to the listener thread is the firing itself. This callback
                    // does not run the operation.
                    oError = InsertEventRequestToListeneningThd( pTimerContainigInformation );

                    if ( oError.Success == false )
                    {
                        Log4cplus.ERROR_LogMessage( "Failed to Insert Event Request To listener thread" );
                        // If queuing fails the timer is disposed, so this schedule stops.
                        // Rescheduling is not attempted.
                        pTimerContainigInformation.PatchMgmtTimer.Dispose();
                    }
                    else
                    {
                        // Reboot and reboot-notification timers are one-off. After a successful
                        // enqueue they are left as they are, with no re-arm here.
                        if ( ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION == pTimerContainigInformation.PackTimerPackType ||
                             ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION == pTimerContainigInformation.PackTimerPackType )
                        {
                            Log4cplus.INFO_LogMessage( string.Format( "No need for rescheduling command type {0}", pTimerContainigInformation.PackTimerPackType ) );
                        }
                        else
                        {
                            // Moves CurrentDateAsDueDate to the next occurrence and re-arms the
                            // timer. The log on success shows the TotalDueDate computed before
                            // rescheduling next to the new due date.
                            oError = RescheduleTimerAfterEventFire( pTimerContainigInformation );
                            if ( oError.Success == false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to reschedule timer after event fire" );
                            }
                            else
                            {
                                Log4cplus.INFO_LogMessage( string.Format( "Internal rescheduling for {0} add more {1}, scheduled date is {2}", pTimerContainigInformation.PackTimerPackType, pTimerContainigInformation.TotalDueDate, pTimerContainigInformation.CurrentDateAsDueDate ) );
                            }
                        }
                    }

                }
                else if ( MaxPosibleTimeSpan.TotalMilliseconds < 0 )
                {
                    // A negative hop length cannot be passed to Timer.Change as a wait, so this is
                    // logged as an error and the timer disposed. After the clamp above, only the
                    // inherited cap could make the hop negative.
                    oError.SetError( 0, string.Format( "Illegal DueDate in timer, {0} seconds ", MaxPosibleTimeSpan.TotalSeconds ) );
                    Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
                    pTimerContainigInformation.PatchMgmtTimer.Dispose();
                }
                // Check timer initiated, else close timer
                else if ( ( oError = this.TimerChangeSetting( pTimerContainigInformation.PatchMgmtTimer, MaxPosibleTimeSpan, DisablePeriodic ) ).Success == false )
                {
                    // Reached when TimerChangeSetting could not re-arm the timer for the next hop
                    // of at most MaxTimerCapacityFenbeRexDefine. The timer is disposed, so no
                    // further callback will occur for this schedule.
                    Log4cplus.ERROR_LogMessage( "Failed to change timer setting, event will not be start" );
                    pTimerContainigInformation.PatchMgmtTimer.Dispose();
                }
            }
            catch ( Exception a_eErr )
            {
                // Exceptions from the callback end here and go only to the log, because a timer
                // callback has no caller to return an Error to.
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }

            Log4cplus.DEBUG_LogMessage( "Leave" );
        }
        /// <summary>
        /// Chooses the Relaunch method from the schedule's recurrencePattern, but only when
        /// ReccuranceCalculation is set. A pattern that is not monthly, weekly or daily leaves the
        /// timer without any re-arm from here, and the Error is returned as constructed.
        /// </summary>
        protected Error RescheduleTimerAfterEventFire( PatcMgmtTimerSpecificInfo pTimerContainigInformation )
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error                       oError                  = new Error();


            try
            {
                // Check this is periodic and we have reccurance calculation
                if ( pTimerContainigInformation.ReccuranceCalculation == true )
                {
                    // Our time limit we have to manualy recalculate
                    //What is recurrance type
                    patchCommandSchedule        PatchCommandScheduleObj = pTimerContainigInformation.PatchCommandScheduleObj;
                    if ( pTimerContainigInformation.ReccuranceCalculation == true )
                    {
                        PatchMgmtTimerManger        oTimerManger            = CSingleton<PatchMgmtTimerManger>.CreateInstance();
                        // Both monthly pattern values go through the same test. Which sub-schedule
                        // object is present decides between by-day-number and by-day-name.
                        if ( PatchCommandScheduleObj.recurrencePattern == (int)ePAtchMgmtTimeResolution.PM_MONTHLY_TIMERS_BY_DAY_TIME ||
                             PatchCommandScheduleObj.recurrencePattern == (int)ePAtchMgmtTimeResolution.PM_MONTHLY_TIMERS_BY_DAY_NAME )
                        {
                            patchCommandScheduleMonthlySchedule monthlySchedule = pTimerContainigInformation.PatchCommandScheduleObj.monthlySchedule;
                            // byDayNumber is checked first, so when both sub-objects are set the
                            // day-name settings are ignored.
                            if ( monthlySchedule.byDayNumber != null )
                            {
                                oError = this.RelaunchMothByDayNumberTimerUsingDueDate( pTimerContainigInformation );
                                if ( oError.Success == false )
                                {
                                    Log4cplus.ERROR_LogMessage( "Failed to relaunch moth by day number timer using duedate" );
                                }
                            }
                            else if ( monthlySchedule.byDayName != null )
                            {
                                oError = this.RelaunchMothByDayNameTimerUsingDueDate( pTimerContainigInformation );
                                if ( oError.Success == false )
                                {
                                    Log4cplus.ERROR_LogMessage( "Failed to relaunch moth by day name timer using duedate" );
                                }
                            }
                            else
                            {
                                // A monthly pattern with neither sub-schedule is an error, and the
                                // timer is not re-armed.
                                oError.SetError( 0, string.Format( "Illegal option was received for {0}", ePAtchMgmtTimeResolution.PM_MONTHLY_TIMERS_BY_DAY_TIME.ToString() ) );
                                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
                            }
                        }
                        else if ( PatchCommandScheduleObj.recurrencePattern == (int)ePAtchMgmtTimeResolution.PM_WEEKLY_TIMERS )
                        {
                            // Weekly recurrence adds weeklyFrequency × 7 days to the due date.
                            oError = this.RelaunchWeeklyTimerUsingDueDate( pTimerContainigInformation );
                            if ( oError.Success == false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to relaunch weekly timer using duedate" );
                            }
                        }
                        else if ( PatchCommandScheduleObj.recurrencePattern == (int)ePAtchMgmtTimeResolution.PM_DAILY_TIMERS )
                        {
                            // Daily recurrence adds dailyFrequency days to the due date.
                            oError = this.RelaunchDailyTimerUsingDueDate( pTimerContainigInformation );
                            if ( oError.Success == false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to relaunch daily timer using duedate" );
                            }
                        }

                    }
                }

            }
            catch ( Exception a_eErr )
            {
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }

            Log4cplus.DEBUG_LogMessage( "Leave" );
            return oError;
        }
        /// <summary>
        /// Advances the due date by one weekly step and re-arms the timer for the first hop toward
        /// it. Only a single step is taken, so a date that is still less than a second ahead after
        /// that step gives an error and the timer is not re-armed.
        /// </summary>
        protected Error RelaunchWeeklyTimerUsingDueDate( PatcMgmtTimerSpecificInfo pTimerSpecificInfo )
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error oError = new Error();


            TimeSpan AdvanceCycleByTimer;
            // All remaining-time values in this method are measured from this single clock read.
            DateTime CurrentTime = System.DateTime.Now;

            TimeSpan NextTimerdueDate = TimeSpan.FromSeconds(0);
            try
            {
                // Fire law of miss cycle
                patchCommandScheduleWeeklySchedule weeklySchedule = pTimerSpecificInfo.PatchCommandScheduleObj.weeklySchedule;
                // The due date advances unless this is a first missed cycle that does not need
                // advancing; in that case the existing date is kept. Example: a due date of Monday
                // 02:00 with weeklyFrequency 2 becomes Monday 02:00 fourteen days later.
                if ( pTimerSpecificInfo.FirstTimeMissedCycle == false || ( pTimerSpecificInfo.FirstTimeMissedCycle == true && pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle == true ) )
                {
                    NextTimerdueDate = TimeSpan.FromDays( weeklySchedule.weeklyFrequency * 7 );
                    Log4cplus.INFO_LogMessage( string.Format( "Target date operation for {0} is {1} and rescheduled to be {2}", pTimerSpecificInfo.PackTimerPackType, pTimerSpecificInfo.CurrentDateAsDueDate, pTimerSpecificInfo.CurrentDateAsDueDate + NextTimerdueDate ) );
                    pTimerSpecificInfo.CurrentDateAsDueDate += NextTimerdueDate;
                }
                if ( pTimerSpecificInfo.FirstTimeMissedCycle == true )
                {
                    Log4cplus.INFO_LogMessage( string.Format( "First time missed cycle for timer type {0} forced to launch, future time is {1}",
                        pTimerSpecificInfo.PackTimerPackType, pTimerSpecificInfo.CurrentDateAsDueDate ) );
                }
                // Both flags are cleared before the lead-time check, so later firings take the
                // normal path even if this relaunch fails.
                pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle = false;
                pTimerSpecificInfo.FirstTimeMissedCycle = false;

                Log4cplus.INFO_LogMessage( string.Format( "Next exact time is planned to be {0}", pTimerSpecificInfo.CurrentDateAsDueDate ) );
                // The new due date must be at least ERROR_THREASHOLD_FOR_TIMER_CALCUALATION_DRIFT
                // seconds ahead. Otherwise the method returns an error without touching the timer.
                if ( ( pTimerSpecificInfo.CurrentDateAsDueDate - CurrentTime ) < TimeSpan.FromSeconds( ERROR_THREASHOLD_FOR_TIMER_CALCUALATION_DRIFT ) )
                {
                    oError.SetError( 0, string.Format( "Illegal time of {0} has been accepted aborting \"RelaunchWeeklyTimerUsingDueDate\" week target day {1}, Current time = {2}",
                        pTimerSpecificInfo.PackTimerPackType, pTimerSpecificInfo.CurrentDateAsDueDate.ToString(), CurrentTime.ToString() ) );
                    Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
                }
                else
                {
                    // Remaining time from now to the new due date. This is what Init receives, and
                    // its capped value is the first hop.
                    AdvanceCycleByTimer = pTimerSpecificInfo.CurrentDateAsDueDate - CurrentTime;
                    bool bHadTimeProblem = false;
            
                    // The flag set by validation is not read on this path. Only its Error result
                    // decides whether to go on.
                    if ( ( oError = this.ValidateReschedAuthentication( pTimerSpecificInfo, AdvanceCycleByTimer, ref bHadTimeProblem ) ).Success == false )
                    {
                        Log4cplus.ERROR_LogMessage( "Failed to validate resched authentication" );
                    }
                    else
                    {
                        // The operation type passed to Init is taken from the schedule's
                        // patchCommand through a cast to ePatchMgmtOperationType.
                        ePatchMgmtOperationType     TimerOperationType = (ePatchMgmtOperationType)pTimerSpecificInfo.PatchCommandScheduleObj.patchCommand;
                        // Init receives the uncapped remaining time. The cap below applies only to
                        // the wait passed to Timer.Change.
                        if ( ( oError = pTimerSpecificInfo.Init( TimerOperationType, pTimerSpecificInfo.PatchCommandScheduleObj, AdvanceCycleByTimer, this.DisablePeriodic ) ).Success == false )
                        {
                            Log4cplus.ERROR_LogMessage( "Failed to init timer" );
                        }
                        else
                        {
                            // A remaining time above the cap is split. The timer waits the cap,
                            // and SetEventPmTimer keeps hopping until it reaches
                            // CurrentDateAsDueDate.
                            if ( this.MaxTimerCapacityFenbeRexDefine < AdvanceCycleByTimer )
                            {
                                AdvanceCycleByTimer = MaxTimerCapacityFenbeRexDefine;
                            }
                            // Re-arms the existing timer stored on the info. No new Timer is
                            // created when rescheduling.
                            if ( ( oError = this.TimerChangeSetting( pTimerSpecificInfo.PatchMgmtTimer, AdvanceCycleByTimer, this.DisablePeriodic ) ).Success == false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to change timer setting" );
                            }
                        }
                    }
                }
            }
            catch ( Exception a_eErr )
            {
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage( "Leave" );

            return oError;
        
        }
        /// <summary>
        /// Daily counterpart of the weekly relaunch. It moves the due date by dailyFrequency days,
        /// re-initializes the info and re-arms the existing timer with the remaining time.
        /// </summary>
        protected Error RelaunchDailyTimerUsingDueDate( PatcMgmtTimerSpecificInfo pTimerSpecificInfo )
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error oError = new Error();

            TimeSpan tsAccumulatedDueDate;

            DateTime CurrentTime = System.DateTime.Now;

            TimeSpan NextTimerdueDate = TimeSpan.FromSeconds(0);
            try
            {
                // Fire law of miss cycle
                int DailyFrequencyInDays = pTimerSpecificInfo.PatchCommandScheduleObj.dailyFrequency;
                // Same advance rule as weekly. With dailyFrequency 1, a due date of 03:30 today
                // becomes 03:30 tomorrow. For a first missed cycle without advance,
                // NextTimerdueDate stays zero.
                if ( pTimerSpecificInfo.FirstTimeMissedCycle == false ||
                   ( pTimerSpecificInfo.FirstTimeMissedCycle == true && pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle == true ) )
                {
                    NextTimerdueDate = TimeSpan.FromDays( DailyFrequencyInDays );
                    Log4cplus.DEBUG_LogMessage( string.Format( "Add daily frequency in days {0}", NextTimerdueDate ) );
                    Log4cplus.INFO_LogMessage( string.Format( "Target date operation for {0} is {1} and rescheduled to be {2}", pTimerSpecificInfo.PackTimerPackType, pTimerSpecificInfo.CurrentDateAsDueDate, pTimerSpecificInfo.CurrentDateAsDueDate + NextTimerdueDate ) );
                    pTimerSpecificInfo.CurrentDateAsDueDate += NextTimerdueDate;
                }
                if ( pTimerSpecificInfo.FirstTimeMissedCycle == true )
                {
                    Log4cplus.INFO_LogMessage( string.Format( "First time missed cycle for timer type {0} forced to launch, future time is {1}",
                        pTimerSpecificInfo.PackTimerPackType, pTimerSpecificInfo.CurrentDateAsDueDate ) );
                }
                pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle = false;
                pTimerSpecificInfo.FirstTimeMissedCycle = false;
                //Minus our position time on the timer line
                tsAccumulatedDueDate = pTimerSpecificInfo.CurrentDateAsDueDate - CurrentTime;
                Log4cplus.INFO_LogMessage( string.Format( "Operation type {0} has updated DueDate {1} ",
                    pTimerSpecificInfo.PackTimerPackType, tsAccumulatedDueDate ) );
                // Same one-second minimum lead time as the other relaunch methods. A due date that
                // is too close aborts without re-arming.
                if ( ( pTimerSpecificInfo.CurrentDateAsDueDate - CurrentTime ) < TimeSpan.FromSeconds( ERROR_THREASHOLD_FOR_TIMER_CALCUALATION_DRIFT ) )
                {
                    oError.SetError( 0, string.Format( "Illegal time of {0} has been accepted aborting \"RelaunchDailyTimerUsingDueDate\" day target day {1}, Current time = {2}",
                        pTimerSpecificInfo.PackTimerPackType, pTimerSpecificInfo.CurrentDateAsDueDate.ToString(), CurrentTime.ToString() ));
                    Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
                }
                else
                {
                    bool bHadTimeProblem = false;
                    if ( ( oError = this.ValidateReschedAuthentication( pTimerSpecificInfo, tsAccumulatedDueDate, ref bHadTimeProblem ) ).Success == false )
                    {
                        Log4cplus.ERROR_LogMessage( "Failed to Validate Resched Authentication" );
                    }
                    else
                    {
                        ePatchMgmtOperationType TimerOperationType = (ePatchMgmtOperationType)pTimerSpecificInfo.PatchCommandScheduleObj.patchCommand;
                        // As in the weekly path, Init gets the full remaining time before any
                        // capping.
                        if ( ( oError = pTimerSpecificInfo.Init( TimerOperationType, pTimerSpecificInfo.PatchCommandScheduleObj, tsAccumulatedDueDate, this.DisablePeriodic ) ).Success == false )
                        {
                            Log4cplus.ERROR_LogMessage( "Failed to init timer" );
                        }
                        else
                        {
                            // Here the cap test compares the frequency step NextTimerdueDate, not
                            // the remaining time. tsAccumulatedDueDate is replaced by the cap only
                            // when that step exceeds it.
                            if ( this.MaxTimerCapacityFenbeRexDefine < NextTimerdueDate )
                            {
                                tsAccumulatedDueDate = MaxTimerCapacityFenbeRexDefine;
                            }
                            if ( ( oError = this.TimerChangeSetting( pTimerSpecificInfo.PatchMgmtTimer, tsAccumulatedDueDate, this.DisablePeriodic ) ).Success == false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to change timer setting" );
                            }
                        }
                    }
                }
            }
            catch ( Exception a_eErr )
            {
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }

            Log4cplus.DEBUG_LogMessage( "Leave" );

            return oError;
        
        }
        /// <summary>
        /// Monthly "nth weekday" rescheduling. It advances the due date by monthlyFrequency months,
        /// asks the manager for the matching weekday occurrence, then re-initializes and re-arms
        /// the timer like the other relaunch methods.
        /// </summary>
        protected Error RelaunchMothByDayNameTimerUsingDueDate( PatcMgmtTimerSpecificInfo pTimerSpecificInfo )
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error   oError = new Error();
            TimeSpan tsAccumulatedDueDate;

            DateTime CurrentTime = System.DateTime.Now;
            TimeSpan NextTimerdueDate = TimeSpan.FromMinutes(0);
            try
            {
               
                // Fire law of miss cycle
                DateTime NextScheduleTimeOnCity = pTimerSpecificInfo.CurrentDateAsDueDate;

                // NextScheduleTimeOnCity starts as the current due date. When no advance is due
                // below, that date is used as is for the lead-time check and the re-arm.
                PatchMgmtTimerManger      oTimerManger = FenbeRex.BelveRex.CSingleton<PatchMgmtTimerManger>.CreateInstance();

                patchCommandScheduleMonthlyScheduleByDayName byDayName = pTimerSpecificInfo.PatchCommandScheduleObj.monthlySchedule.byDayName;
                int monthlyFrequency = byDayName.monthlyFrequency;
                int dayOfWeekASWeek = byDayName.weekDayIndex - 1;  //Need this because week begins at 0 and our option start from 1.
                int weekDayOccurance = byDayName.weekDayOccurance;

                // CalculateFenbeRexTime has to succeed with the half-hour granularity constants
                // before any rescheduling happens. In this method only its success is used to
                // decide whether to continue.
                if ( ( oError = FenbeRex.BelveRex.CSingleton<PatchMgmtTimerManger>.CreateInstance().CalculateFenbeRexTime( pTimerSpecificInfo.PatchCommandScheduleObj, ref NextTimerdueDate, PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY ) ).Success == true )
                {
                    // Same advance rule as the daily and weekly paths: skipped only for a first
                    // missed cycle that does not need advancing.
                    if ( pTimerSpecificInfo.FirstTimeMissedCycle == false ||
                       ( pTimerSpecificInfo.FirstTimeMissedCycle == true && pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle == true ) )
                    {
                        // The due date is moved with AddMonths before the manager call, and it
                        // stays moved even if that call fails. AddMonths clamps to month length,
                        // so 31 January plus one month gives 28 or 29 February.
                        Log4cplus.INFO_LogMessage( string.Format( "Timer type {0} FirstTimeMissedCycle = {1}, MissedCycleNeedToAdvanceCycle = {2}",
                            pTimerSpecificInfo.PackTimerPackType,
                            pTimerSpecificInfo.FirstTimeMissedCycle, pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle ) );
                        // If this is not case the time stmap is already legit
                        pTimerSpecificInfo.CurrentDateAsDueDate = pTimerSpecificInfo.CurrentDateAsDueDate.AddMonths( monthlyFrequency );
                        // Dont touch @CurrentTime do not raise timer to far into the future
                  
                        if ( ( oError = oTimerManger.CalculateNextMonthByDayName( CurrentTime, pTimerSpecificInfo.CurrentDateAsDueDate,
                                                                                    monthlyFrequency, weekDayOccurance,
                                                                                    dayOfWeekASWeek, ref NextScheduleTimeOnCity ) ).Success == false )
                        {
                            Log4cplus.ERROR_LogMessage( "failed to calculate next month by day name" );
                        }
                    }
                    // Reached with a failed Error only when CalculateNextMonthByDayName failed. In
                    // that case the flags stay set and the timer is not re-armed.
                    if ( oError.Success == true )
                    {
                        if ( pTimerSpecificInfo.FirstTimeMissedCycle == true )
                        {
                            Log4cplus.INFO_LogMessage( string.Format( "First time missed cycle for timer type {0} forced to launch, future time is {1}",
                                pTimerSpecificInfo.PackTimerPackType, NextScheduleTimeOnCity ) );
                        }
                        pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle = false;
                        pTimerSpecificInfo.FirstTimeMissedCycle = false;

                        // The computed occurrence must be at least the threshold ahead of now.
                        // Otherwise the method returns an error without re-arming.
                        if ( ( NextScheduleTimeOnCity - CurrentTime ) < TimeSpan.FromSeconds( ERROR_THREASHOLD_FOR_TIMER_CALCUALATION_DRIFT ) )
                        {
                            oError.SetError( 0, string.Format( "Illegal time of {0} has been accepted aborting \"RelaunchMothByDayNameTimerUsingDueDate\" Month target day {1}, Current time = {2}",
                                pTimerSpecificInfo.PackTimerPackType, NextScheduleTimeOnCity.ToString(), CurrentTime.ToString() ) );
                            Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
                        }
                        else
                        {
                            // The due date is replaced with the weekday occurrence computed by the
                            // manager, not the plain AddMonths result.
                            pTimerSpecificInfo.CurrentDateAsDueDate = NextScheduleTimeOnCity;

                            tsAccumulatedDueDate = pTimerSpecificInfo.CurrentDateAsDueDate - CurrentTime;
                            bool bHadTimeProblem = false;
                            if ( ( oError = this.ValidateReschedAuthentication( pTimerSpecificInfo, tsAccumulatedDueDate, ref bHadTimeProblem ) ).Success == false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to validate resched authentication" );
                            }
                            else
                            {
                                ePatchMgmtOperationType TimerOperationType = (ePatchMgmtOperationType)pTimerSpecificInfo.PatchCommandScheduleObj.patchCommand;

                                // Init gets the full remaining time, and the cap below limits only
                                // the first hop.
                                if ( ( oError = pTimerSpecificInfo.Init( TimerOperationType, pTimerSpecificInfo.PatchCommandScheduleObj, tsAccumulatedDueDate, this.DisablePeriodic ) ).Success == false )
                                {
                                    Log4cplus.ERROR_LogMessage( "Failed to init timer" );
                                }
                                else
                                {
                                    // In this method the cap test uses the remaining time itself,
                                    // so the first hop is never longer than
                                    // MaxTimerCapacityFenbeRexDefine.
                                    if ( this.MaxTimerCapacityFenbeRexDefine < tsAccumulatedDueDate )
                                    {
                                        tsAccumulatedDueDate = this.MaxTimerCapacityFenbeRexDefine;
                                    }
                                    if (( oError = this.TimerChangeSetting( pTimerSpecificInfo.PatchMgmtTimer, tsAccumulatedDueDate, this.DisablePeriodic )).Success == false )
                                    {
                                        Log4cplus.ERROR_LogMessage( "Failed to change timer setting" );
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // If the schedule conversion fails, nothing on the info or the timer is
                    // changed.
                    Log4cplus.ERROR_LogMessage( "Failed to calculate fenberex time" );
                }
            }
            catch ( Exception a_eErr )
            {
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }

            Log4cplus.DEBUG_LogMessage( "Leave" );
            return oError;
        }
        /// <summary>
        /// Monthly "day N of the month" rescheduling. It computes the next matching date into a
        /// local value, commits it to the due date only after it passes the lead-time check and
        /// validation, then re-initializes and re-arms the timer.
        /// </summary>
        protected Error RelaunchMothByDayNumberTimerUsingDueDate( PatcMgmtTimerSpecificInfo pTimerSpecificInfo )
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error oError = new Error();
            TimeSpan tsAccumulatedDueDate;

            DateTime CurrentTime = System.DateTime.Now;
            try
            {
                PatchMgmtTimerManger oTimerManger = FenbeRex.BelveRex.CSingleton<PatchMgmtTimerManger>.CreateInstance();
                // RescheduleTimerAfterEventFire reaches here only when byDayNumber is not null.
                int montlyFrequency = pTimerSpecificInfo.PatchCommandScheduleObj.monthlySchedule.byDayNumber.monthlyFrequency;
                int exactDayNumber = pTimerSpecificInfo.PatchCommandScheduleObj.monthlySchedule.byDayNumber.dayNumber;
                // Fire law of miss cycle

                DateTime NextScheduleTimeOnCity = pTimerSpecificInfo.CurrentDateAsDueDate;
                // Unlike the day-name path, the candidate date is kept in locals, so
                // CurrentDateAsDueDate stays unchanged if the manager call fails.
                if ( pTimerSpecificInfo.FirstTimeMissedCycle == false ||
                   ( pTimerSpecificInfo.FirstTimeMissedCycle == true && pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle == true ) )
                {
                    // Despite its name, this is a DateTime: the old due date moved by
                    // montlyFrequency months with AddMonths.
                    DateTime NextTimerdueDate = pTimerSpecificInfo.CurrentDateAsDueDate;
                    // If this is not case the time stmap is already legit
                    NextTimerdueDate = pTimerSpecificInfo.CurrentDateAsDueDate.AddMonths( montlyFrequency );
                    // The manager receives the month-shifted date, the frequency, the current time
                    // and the wanted day number, and returns the chosen date through
                    // NextScheduleTimeOnCity.
                    if ( ( oError = oTimerManger.CalculateNextMonthByExactDay( NextTimerdueDate, montlyFrequency,
                                                                                     CurrentTime, exactDayNumber, ref NextScheduleTimeOnCity ) ).Success == false )
                    {
                        Log4cplus.ERROR_LogMessage( "Failed to calculat enext month by exact day" );
                    }
                }
                if ( oError.Success == true )
                {
                    if ( pTimerSpecificInfo.FirstTimeMissedCycle == true )
                    {
                        Log4cplus.INFO_LogMessage( string.Format( "First time missed cycle for timer type {0} forced to launch, future time is {1}",
                            pTimerSpecificInfo.PackTimerPackType, NextScheduleTimeOnCity ) );
                    }
                    pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle = false;
                    pTimerSpecificInfo.FirstTimeMissedCycle = false;

                    // Same one-second minimum lead time as the other relaunch methods.
                    if ( NextScheduleTimeOnCity - CurrentTime < TimeSpan.FromSeconds( ERROR_THREASHOLD_FOR_TIMER_CALCUALATION_DRIFT ) )
                    {
                        oError.SetError( 0, string.Format( "Illegal time of {0} has been accepted aborting \"RelaunchMothByDayNumberTimerUsingDueDate\" Month target day {1}, Current time = {2}",
                            pTimerSpecificInfo.PackTimerPackType, NextScheduleTimeOnCity.ToString(), CurrentTime.ToString() ) );
                        Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
                    }
                    else
                    {
                        // Minus our position time on the timer line
                        TimeSpan tsAdvanceCycle = NextScheduleTimeOnCity - pTimerSpecificInfo.CurrentDateAsDueDate;

                        // save new timer scheduled date
                        pTimerSpecificInfo.CurrentDateAsDueDate += tsAdvanceCycle;
                        // CurrentDateAsDueDate now equals NextScheduleTimeOnCity. tsAdvanceCycle
                        // keeps the distance from the old due date and is used in the cap test
                        // further down.
                        Log4cplus.INFO_LogMessage( string.Format( "Next exact time is planned to be {0}", pTimerSpecificInfo.CurrentDateAsDueDate ) );
                        tsAccumulatedDueDate = pTimerSpecificInfo.CurrentDateAsDueDate - CurrentTime;
                        bool bHadTimeProblem = false;
                        // Unlike the other relaunch methods, this one also stops when validation
                        // reports a time problem through bHadTimeProblem.
                        if ( ( oError = this.ValidateReschedAuthentication( pTimerSpecificInfo, tsAccumulatedDueDate, ref bHadTimeProblem ) ).Success == false )
                        {
                            Log4cplus.ERROR_LogMessage( "Failed to validate reached authentication" );
                        }
                        else if ( bHadTimeProblem == true )
                        {
                            // Validation has already disposed the timer in this case, so only a
                            // log entry is written here.
                            Log4cplus.ERROR_LogMessage( string.Format( "Error: Patch Management, Had problem aborting timer !!!!" ) );
                        }
                        else
                        {
                            ePatchMgmtOperationType TimerOperationType = (ePatchMgmtOperationType)pTimerSpecificInfo.PatchCommandScheduleObj.patchCommand;

                            if ( ( oError = pTimerSpecificInfo.Init( TimerOperationType, pTimerSpecificInfo.PatchCommandScheduleObj, tsAccumulatedDueDate, this.DisablePeriodic ) ).Success == false )
                            {
                                Log4cplus.ERROR_LogMessage( "Failed to init timer" );
                            }
                            else
                            {
                                // The cap test compares the step from the old due date, not the
                                // remaining time. For example, a two-month step above the cap sets
                                // the first hop to the cap even if less time remains from now.
                                if ( this.MaxTimerCapacityFenbeRexDefine < tsAdvanceCycle )
                                {
                                    tsAccumulatedDueDate = this.MaxTimerCapacityFenbeRexDefine;
                                }
                                if ( ( oError = this.TimerChangeSetting( pTimerSpecificInfo.PatchMgmtTimer, tsAccumulatedDueDate, this.DisablePeriodic )).Success == false )
                                {
                                    Log4cplus.ERROR_LogMessage( "Failed to change timer setting" );
                                }
                            }
                        }
                    }
                }

            }
            catch ( Exception a_eErr )
            {
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage( "Leave" );

            return oError;
        }
        /// <summary>
        /// Checks a rescheduled remaining time against the inherited tolerance. A large negative
        /// drift disposes the info's timer, records an error and sets a_bHadTimeProblem. A small
        /// negative drift is only logged. a_bHadTimeProblem is reset to false at the start, so
        /// callers get a fresh value each time.
        /// </summary>
        protected Error ValidateReschedAuthentication( PatcMgmtTimerSpecificInfo a_PatcMgmtTimerSpecificInfo, TimeSpan tsDueDate, ref bool a_bHadTimeProblem )
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error oError = new Error();
            a_bHadTimeProblem = false;
            try
            {
                // Seconds is only the seconds component of a TimeSpan, ranging from -59 to 59, and
                // the tolerance is read the same way. A drift of -90 s therefore compares as -30,
                // and -60 s as 0.
                if ( tsDueDate.Seconds < -DueDateEpsilonErr.Seconds )
                {
                    a_PatcMgmtTimerSpecificInfo.PatchMgmtTimer.Dispose();
                    oError.SetError( 0, string.Format( "A big time drift for {0} has occurred of size {1}, aborting timer", a_PatcMgmtTimerSpecificInfo.PackTimerPackType, tsDueDate ) );
                    Log4cplus.INFO_LogMessage( oError.BuildErrorReport() );
                    a_bHadTimeProblem = true;
                }
                else if ( tsDueDate < TimeSpan.FromSeconds( 0 ) )
                {
                    Log4cplus.WARN_LogMessage( string.Format( "A negative time drift for timer {0} has occurred, size of: {1}, applying timer now", a_PatcMgmtTimerSpecificInfo.PackTimerPackType, tsDueDate ) );
                    // tsDueDate is passed by value, so setting it to zero affects only this
                    // method's copy. Callers keep using their own value.
                    tsDueDate = TimeSpan.FromSeconds( 0 );
                }

            }
            catch ( Exception a_eErr )
            {
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }

            Log4cplus.DEBUG_LogMessage( "Leave" );
            return oError;
        }
        /// <summary>
        /// Hands the fired timer's info to the manager's PatchManagementTimerThread queue,
        /// returning the Enqueue result, or an error if an exception is thrown.
        /// </summary>
        protected Error InsertEventRequestToListeneningThd( PatcMgmtTimerSpecificInfo pTimerContainigInformation )
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error oError = new Error();
            try
            {
                PatchMgmtTimerManger oTimerManger = FenbeRex.BelveRex.CSingleton<PatchMgmtTimerManger>.CreateInstance();
                // The queued item is the same info instance that the callback goes on to change
                // while rescheduling.
                oError = oTimerManger.PatchManagementTimerThread.Enqueue( pTimerContainigInformation );
                if ( oError.Success == false )
                {
                    Log4cplus.ERROR_LogMessage( "Failed to enqueue patch management timer thread" );
                }

            }
            catch ( Exception a_eErr )
            {
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage( "Leave" );
            return oError;
        }
        /// <summary>
        /// Only logs entry and exit, then returns a newly constructed Error. Timers registered in
        /// the manager's packs are neither changed nor disposed here.
        /// </summary>
        public Error Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = new Error();
            try
            {
            }
            catch ( Exception a_eErr )
            {
                oError.SetError( a_eErr );
                Log4cplus.ERROR_LogMessage( oError.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }



        #endregion
    }
}
