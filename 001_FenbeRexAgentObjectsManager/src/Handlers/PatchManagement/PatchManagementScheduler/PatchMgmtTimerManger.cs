/*
 * Turns patch-management schedules into concrete waits and hands each one to a timer builder. The
 * schedules can be daily, weekly, monthly by day number, monthly by weekday occurrence, or reboot
 * windows. Each Build method parses the next-run text, works out the allowed window length from
 * the start and end hours, and moves the start forward by whole periods until that window has not
 * ended. It zeroes the wait when now lies inside the window and lets a missed-cycle check force an
 * immediate run. ApplyInTimerObject then fills a PatcMgmtTimerSpecificInfo and
 * BuildAndActivateTimers installs it. Init must run first, and the class is reached through
 * CSingleton, whose shared instance several methods call back into.
 */
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using System.Globalization;


namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler
{
    /// <summary>
    /// This class is responsiple to management of the scan ,remdaite ,reboot and reboot notification times and their events.
    /// The users supplies different times in curious format,epoch,dateTime and daily/weekly/monthly by day number or by day names this 
    /// class manages this arrive at the desired time.
    /// Singleton!! Constructor shouldn't happen
    /// This class response to an operation defied in folowing steps:
    /// Init(..)-->Start()-->CreateTimer X(X is the type of construction method that will be used)-->apply on timer object while starting point with staioning the timers--> stop --> start()
    /// </summary>
    public class PatchMgmtTimerManger : PatchMgmtConstatnts, PatchMgmtTimerMangerInfc
    {
        /// <summary>
        /// Timer control Object
        /// </summary>
        private PatcMgmtTimersBuilder m_pPatcMgmtTimersBuilder;

        /// <summary>
        /// One pack per operation kind. Init creates all four. RemoveAllTimerInPack and Stop reach
        /// them only through the public properties at the end of the class, so a pack swapped in
        /// through a setter is the one that gets cleared.
        /// </summary>
        PatcMgmtTimerPacks m_PM_ScanPack;
        PatcMgmtTimerPacks m_PM_RebootPack;
        PatcMgmtTimerPacks m_PM_RemediatePack;
        PatcMgmtTimerPacks m_PM_RebootNotificationPack;
        /// <summary>
        /// Created in Init and given the four caller delegates, which this class uses nowhere else.
        /// Stop checks it for null before stopping it, so Stop before Init does not fail on this
        /// field.
        /// </summary>
        PatchManagementTimerThread m_PatchManagementTimerThread;
        /// <summary>
        /// Set only after every step of Init has succeeded. While it is false, a repeated Init call
        /// builds all packs and the thread again, replacing whatever a failed earlier attempt left
        /// behind.
        /// </summary>
        private bool m_isIntialized = false;

        /// <summary>
        /// Passed to Init of the scan and remediate packs. A weekly schedule installs one timer per
        /// listed day, and the weekday check in BuildWeeklyTimer accepts only day values 1 to 7. A
        /// week without repeated days therefore needs at most this many timers.
        /// </summary>
        int m_MaxScanRemediateTimers = 7;
        /// <summary>
        /// Passed to Init of the reboot and reboot-notification packs. BuildRebootSettingTimer
        /// installs at most one timer of each of those two kinds per call.
        /// </summary>
        int m_MaxRebootTimers = 1;
        /// <summary>
        /// Trace constructor
        /// </summary>
        public PatchMgmtTimerManger()
        {
            // Only traces entry and exit; all setup is done by Init. The methods of this class
            // reach the shared object through CSingleton<PatchMgmtTimerManger>.CreateInstance().
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        ///Initialize data variable to ready for use 
        /// </summary>
        /// <param name="a_pScanDelegate"> Scan event delegate</param>  
        /// <param name="a_pRemediateDelegate"> remediate event delegate</param>  
        /// <param name="a_pRebootDelegate">reboot event delegate</param>     
        /// <param name="a_pRebootNotificationDelegate">reboot notification event delegate</param>     
        /// <returns>
        /// Error
        /// </returns>
        public Error Init(PatcMgmtTimerScheduleDelegate a_pScanDelegate, PatcMgmtTimerRemediateDelegate a_pRemediateDelegate, PatcMgmtTimerRebootDelegate a_pRebootDelegate, PatcMgmtTimerRebootDelegate a_pRebootNotificationDelegate)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();

            try
            {
                // A second call leaves the existing packs, thread and builder in place and returns
                // the Error object created just above, without touching anything.
                if (m_isIntialized)
                {
                    Log4cplus.DEBUG_LogMessage("The Patch Management Timer Manger is already initialized");
                    return error;
                }

                // Packs are built and initialized in a fixed order, and the first failure returns
                // at once. Fields assigned before a failure stay set while the initialized flag
                // stays false, so the next Init call replaces them. Scan and remediate share the
                // larger timer count; reboot and notification get the smaller one.
                m_PM_ScanPack = new PatcMgmtTimerPacks();
                error = m_PM_ScanPack.Init(ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION, m_MaxScanRemediateTimers);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init scan timer pack");
                    return error;
                }

                m_PM_RemediatePack = new PatcMgmtTimerPacks();
                error = m_PM_RemediatePack.Init(ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION, m_MaxScanRemediateTimers);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init remediate timer pack");
                    return error;
                }

                m_PM_RebootPack = new PatcMgmtTimerPacks();
                error = m_PM_RebootPack.Init(ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION, m_MaxRebootTimers);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init reboot timer pack");
                    return error;
                }

                m_PM_RebootNotificationPack = new PatcMgmtTimerPacks();
                error = m_PM_RebootNotificationPack.Init(ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION, m_MaxRebootTimers);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init Reboot notification pack");
                    return error;
                }

                // The timer thread is initialized with the four event delegates exactly as
                // received. A failure here leaves the class uninitialized.
                m_PatchManagementTimerThread = new PatchManagementTimerThread();
               
                error = m_PatchManagementTimerThread.Init(a_pScanDelegate, a_pRemediateDelegate, a_pRebootDelegate, a_pRebootNotificationDelegate);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init patch management timer thread");
                    return error;
                }

                // Every Build method depends on this reference. BuildAndActivateTimers calls
                // InstallTimer on it, and Stop calls its Stop without a null check. Without it
                // those calls throw, and the surrounding catch turns the exception into the
                // returned error.
                m_pPatcMgmtTimersBuilder = CSingleton<PatcMgmtTimersBuilder>.CreateInstance();
                // Reached only when every step above succeeded.
                m_isIntialized = true;

            }
            catch (Exception exception)
            {
                // Exceptions from pack, thread or builder setup become the returned error. The
                // flag stays false, so Init can be called again.
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }


        /// <summary>
        /// Build a daily timer thread for X operation, create pack ,and star due to operation of the scanned policy time
        /// !!all time arrived according to scheduled time and relative to utcDateTime which is server timezone adapted
        /// </summary>
        /// <param name="pPatchCommandScheduleObj">The scheduler operation dispatcher object</param>
        /// <returns>
        /// error contains if occured
        /// </returns>
        public Error BuildDailyTimer(patchCommandSchedule pPatchCommandScheduleObj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            TimeSpan FenbeRexCreationTimeInterval = TimeSpan.FromDays(1);//FenbeRex creation time interval, now is defined as a day, (between 30 - 47 minutes)
            DateTime pPolicyCreationTime = DateTime.Now;
            TimeSpan pTsGapFromLastPolicyPickedUpToCurrTime = TimeSpan.FromDays(0);
            DateTime pLastPolicyPickedUpTime = pPolicyCreationTime;
            TimeSpan TsTimeBetweenCyclicsRequired = TimeSpan.FromDays(UnlimitedDays);
            // Days between runs. It is checked below to be at least one, because the forward loop
            // adds this many days per step and would never move with zero.
            int iNumberOfThisSchedules = pPatchCommandScheduleObj.dailyFrequency;
            int l_iTimesToIterate = 0;
            TimeSpan pTsDueDate = TimeSpan.FromSeconds(0);
            TimeSpan TsTimeUntilTimerWillRun = TimeSpan.FromSeconds(0);
            TimeSpan TsTimeUntilJobWillArrive = TimeSpan.FromSeconds(0);
            TimeSpan TsTimeBetweenDailyIterations = TimeSpan.FromSeconds(0);
            // Overwritten by CalculateFenbeRexTime with the length of the allowed run window. For
            // example, start and end hours that convert to 22:00 and 02:00 give 240 minutes.
            TimeSpan TsScheduleWindowLength = TimeSpan.FromDays(1);


            string szLastScheduleApplyTime = string.Empty;
            bool noNeedToDecreaseDays = false;
            // The command number is cast straight to the operation enum. That value later picks
            // the stored last-run key, the pack and the timer kind.
            ePatchMgmtOperationType eOpertionType = (ePatchMgmtOperationType)pPatchCommandScheduleObj.patchCommand;

            try
            {
                // A frequency of zero or below means no repetition, so nothing is installed and an
                // error is returned.
                if (pPatchCommandScheduleObj.dailyFrequency < 1)
                {
                    error.SetError(0, "Got non periodic timer Quiting install timer");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;
                }

                // The next-run text must match dd:MM:yyyy:HH:mm:ss exactly, parsed with the
                // invariant culture. Any other shape, null included, fails here and no timer is
                // installed.
                if (!DateTime.TryParseExact(pPatchCommandScheduleObj.nextPatchCommandUtcDate, "dd:MM:yyyy:HH:mm:ss",
                              CultureInfo.InvariantCulture,
                              DateTimeStyles.None,
                              out pLastPolicyPickedUpTime))
                {
                    error.SetError(0, string.Format("Failed to parse {0} format", pPatchCommandScheduleObj.nextPatchCommandUtcDate));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;

                }

                Log4cplus.INFO_LogMessage(String.Format("Accepted Policy type timer {0} with initial time: {1}", eOpertionType, pLastPolicyPickedUpTime));

                PatchManagementHelper pPatchManagementHelper = new PatchManagementHelper();

                // Called on the shared instance rather than on this object. The method reads no
                // instance fields, so both give the same window length. A window under five
                // minutes, including equal start and end hours, makes this call fail and nothing
                // is installed.
                error = CSingleton<PatchMgmtTimerManger>.CreateInstance().CalculateFenbeRexTime(pPatchCommandScheduleObj, ref TsScheduleWindowLength, 
                    PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY);//routine times
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(" Failed to calculate fenberex timer");
                    return error;
                }
                
                
                // l_iTimesToIterate stays zero, so the first candidate start is exactly the parsed
                // time, and its window end is that time plus the window length.
                DateTime pFutureCandidateOfStartDate = pLastPolicyPickedUpTime + TimeSpan.FromDays(l_iTimesToIterate);
                /// Iterate time until creating  a target time that is in future!
                DateTime pFutureCandidateOfEndDate = pLastPolicyPickedUpTime + TimeSpan.FromDays(l_iTimesToIterate) + TsScheduleWindowLength;
                // Moves the window forward by whole frequencies until its end is not before now.
                // Example: parsed start 10 days ago at 22:00, frequency 3, window 4 hours, now
                // 09:00. Candidates fall 10, 7, 4 and 1 days back, and the last ended at 02:00
                // today, so the loop stops at 22:00 two days ahead. The start can still lie in the
                // past when now is inside the resulting window.
                while (pFutureCandidateOfEndDate < pPolicyCreationTime)
                {
                    pFutureCandidateOfStartDate += TimeSpan.FromDays(iNumberOfThisSchedules);
                    pFutureCandidateOfEndDate = pFutureCandidateOfEndDate.AddDays(iNumberOfThisSchedules);
                }
                Log4cplus.INFO_LogMessage(String.Format("Candidate future Timer type of {0} iterates \"day frquency\", forward {1} days {2} ", eOpertionType, iNumberOfThisSchedules, pFutureCandidateOfStartDate));



                /// time until timer in a target time to wich the machine politis.
                TimeSpan TsTimeUntilFutureMomentTimeStillToCome = pFutureCandidateOfStartDate - pPolicyCreationTime;

                // The gap from now to the candidate start is negative when the window is already
                // open. CheckCurTimeInsideUserTimeInterval resets it to zero and sets isInInterval
                // when now lies strictly inside the window, so the run starts at once.
                bool isInInterval = false;
                error = CheckCurTimeInsideUserTimeInterval(pPolicyCreationTime, pPatchCommandScheduleObj, pFutureCandidateOfStartDate, ref TsTimeUntilFutureMomentTimeStillToCome, PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY,
                                ref isInInterval);

                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to check current time inside user time interval");
                    return error;
                }

                TimeSpan TsFenbeRexTimeForIdleMachinesCalc = TimeSpan.FromSeconds(0);

                // The period is UnlimitedDays days, so the wrap-around in CalculateDueDate has no
                // effect for a future start; the wait is simply the gap to that start.
                error = CalculateDueDate(TsTimeUntilFutureMomentTimeStillToCome, TsTimeUntilTimerWillRun, TsTimeBetweenCyclicsRequired, ref TsTimeUntilJobWillArrive);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to  calculate due date");
                    return error;
                }

                DateTime DtCurrTime = pPolicyCreationTime + TsTimeUntilJobWillArrive;

                PatcMgmtTimerSpecificInfo pPatcMgmtTimerInfoPack = new PatcMgmtTimerSpecificInfo();
                // The info pack takes the cycle start as its due date. The missed-cycle check
                // below measures the previous cycle backward from this value, so it must be set
                // before that call.
                pPatcMgmtTimerInfoPack.CurrentDateAsDueDate = pFutureCandidateOfStartDate;




                /// Check for idle machine flow
                error = NeedToSkipCycleByDailyTimer(pPolicyCreationTime, eOpertionType, ref TsTimeUntilJobWillArrive, TsFenbeRexTimeForIdleMachinesCalc, pPatcMgmtTimerInfoPack, pPatchCommandScheduleObj, ref noNeedToDecreaseDays);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to check if need to skip cycle by daily timer");
                    return error;
                }
                // When the missed-cycle check finds a skipped run, it has already forced the wait
                // to zero, so the timer installed here fires at once. DisablePeriodic is the
                // period argument in every ApplyInTimerObject call in this class.
                error = ApplyInTimerObject(eOpertionType, pPolicyCreationTime, TsTimeUntilJobWillArrive, DisablePeriodic, pPatchCommandScheduleObj, ref pPatcMgmtTimerInfoPack, PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to apply timer in object");
                    return error;
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        ///Build a weekly timer thread for X operation, create pack ,and star due to operation of the scanned policy time
        ///!!all time arrived according to scheduled time and relative to utcDateTime which is server timezone adapted
        /// </summary>
        /// <param name="pPatchCommandScheduleObj">The scheduler operation dispatcher object</param>
        /// <returns>
        /// error contains if occured
        /// </returns>
        public Error BuildWeeklyTimer(patchCommandSchedule pPatchCommandScheduleObj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            TimeSpan TsScheduleWindowLength = TimeSpan.FromSeconds(0);
            DateTime pPolicyCreationTime = DateTime.Now;
            DateTime pLastPolicyPickedUpTime = System.DateTime.Now;
            // Weeks between cycles. One cycle spans weeklyFrequency * 7 days, and every forward
            // step below adds exactly that.
            int l_iWeeklyFrequency = pPatchCommandScheduleObj.weeklySchedule.weeklyFrequency;
            TimeSpan TsFenbeRexCreationTimeInterval = TimeSpan.FromDays(1);//creation time interval, now is defined as a day, eg) Between 30-47 min it will be FenbeRex routine opertion
            TimeSpan TsTimeUntilTimerWillRun = TimeSpan.FromSeconds(0);
            TimeSpan TsPeriodicTimeBetweenTimers = TimeSpan.FromDays(UnlimitedDays);
            DateTime pTargetDate;
            TimeSpan TsTimeUntilJobWillArrive = TimeSpan.FromSeconds(0);
            int l_iTimesToIterate = 0;
            string szRequiredConfigurationName = string.Empty;
            bool noNeedToDecreaseDays = false;
            bool bHasJustScheduledThisday = true;
            TimeSpan pTsGapFromLastPolicyPickedUpToCurrTime = TimeSpan.FromSeconds(0);

            try
            {
                ePatchMgmtOperationType eOpertionType = (ePatchMgmtOperationType)pPatchCommandScheduleObj.patchCommand;

                // Day values follow the weekday check further down: 1 is Sunday and 7 is Saturday,
                // one above the DayOfWeek numbering.
                int[] l_piBuildTimersInDays = pPatchCommandScheduleObj.weeklySchedule.weeklyDays;
                int l_iNumberOfBuildTimers = l_piBuildTimersInDays.Length;

                // An empty day list or a frequency below one installs nothing and returns an
                // error.
                if (l_iNumberOfBuildTimers == 0)
                {
                    error.SetError(0, "Accepted zero number of timers for week definition");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;
                }

                if (l_iWeeklyFrequency < 1)
                {
                    error.SetError(0, "Got non periodic timer Quiting install timer");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;
                }

                // Sorts the schedule object's own array in place, so the caller also sees the
                // ascending order. After sorting, the first and last entries mark the span of one
                // cycle.
                Array.Sort(l_piBuildTimersInDays);//Smallest to biggest

                if (!DateTime.TryParseExact(pPatchCommandScheduleObj.nextPatchCommandUtcDate, "dd:MM:yyyy:HH:mm:ss",
                      CultureInfo.InvariantCulture,
                      DateTimeStyles.None,
                      out pLastPolicyPickedUpTime))
                {
                    error.SetError(0, string.Format("Failed to parse {0} format", pPatchCommandScheduleObj.nextPatchCommandUtcDate));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;
                }
                Log4cplus.INFO_LogMessage(String.Format("Accepted Policy type timer {0} with initial time: {1}", eOpertionType, pLastPolicyPickedUpTime));

                // The window length found here is also used to judge whether a day's occurrence in
                // the current cycle has already ended.
                error = CSingleton<PatchMgmtTimerManger>.CreateInstance().CalculateFenbeRexTime(pPatchCommandScheduleObj, ref TsScheduleWindowLength, 
                    PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to calculate fenberex time");
                    return error;
                }

                DateTime DtNexttimeOccurance = pLastPolicyPickedUpTime + TimeSpan.FromDays(l_iTimesToIterate); //calculated the dates of the timer to run and wait for event



                //Check if  the calculated date according to the interval is not valid! If so, iterate again! it should be in the future!
                DateTime DtNexttimeOccuranceToCompare = pLastPolicyPickedUpTime + TimeSpan.FromDays(l_iTimesToIterate);
                int firstDayOfTheWeek = l_piBuildTimersInDays[0];
                int LastDayOfTheWeek = l_piBuildTimersInDays[l_iNumberOfBuildTimers - 1];
                // The span in days from the first listed day to the last, for example 4 for days 2
                // and 6.
                int HighestIntervalDifferenceBetweenDays = LastDayOfTheWeek - firstDayOfTheWeek;
                DateTime dPerhapsTargetTime = pLastPolicyPickedUpTime + TimeSpan.FromDays(HighestIntervalDifferenceBetweenDays);


                // End of the last listed day's window in the cycle that begins at the parsed
                // start. The code takes the parsed start to fall on the first listed day, which
                // the weekday check below enforces.
                DateTime pFutureNotPassedOccuranceOfDate = pLastPolicyPickedUpTime + TimeSpan.FromDays(l_iTimesToIterate) + TimeSpan.FromDays(HighestIntervalDifferenceBetweenDays) + TsScheduleWindowLength;//Until end of cycle   
                int iteration = 0;
                // Advances whole cycles until the last window of the cycle has not ended. Example:
                // days 2 and 6, parsed start a Monday at 22:00 three weeks back, frequency 1,
                // window 4 hours. The cycle end is Saturday 02:00, and weeks are added until that
                // end is after now. DtNexttimeOccurance is left on the Monday of the current
                // cycle.
                while (pFutureNotPassedOccuranceOfDate < pPolicyCreationTime)
                {
                    //  Iterate all buildTimers+cyclic times together.
                    DtNexttimeOccurance += TimeSpan.FromDays(l_iWeeklyFrequency * 7);
                    pFutureNotPassedOccuranceOfDate = pFutureNotPassedOccuranceOfDate.AddDays(l_iWeeklyFrequency * 7);
                    iteration++;
                }
                Log4cplus.INFO_LogMessage(String.Format("Candidate future timer type of {0} iterates \"weeks \",Week Frequency {1} iterting weeks {2} Closest star Date {3} ",
                            eOpertionType, l_iWeeklyFrequency, iteration, DtNexttimeOccurance));

                int l_fFirstDayOfTheWeek = l_piBuildTimersInDays[0];

                // Installs one timer per listed day. Each day is offset from the cycle's first day
                // by the difference of the day values and keeps the parsed time of day. For
                // example, day 6 with first day 2 lands four days after the cycle start.
                foreach (int l_iSpecificDayOfWeek in l_piBuildTimersInDays)
                {

                    DateTime l_pDateTimeOfOccurance = DtNexttimeOccurance;
                    int shift = l_iSpecificDayOfWeek - l_fFirstDayOfTheWeek;


                    l_pDateTimeOfOccurance = DtNexttimeOccurance + TimeSpan.FromDays(shift);

                    pTargetDate = new DateTime(l_pDateTimeOfOccurance.Year, l_pDateTimeOfOccurance.Month, l_pDateTimeOfOccurance.Day);

                    int currDayOfTheWeek = (int)pTargetDate.DayOfWeek;
                    // DayOfWeek counts Sunday as 0, so a listed value v must fall on weekday v -
                    // 1. A mismatch means the parsed start was not on the first listed day. The
                    // loop then stops, timers already installed for earlier days in the sorted
                    // list stay, and this error is returned.
                    if (currDayOfTheWeek != l_iSpecificDayOfWeek - 1)
                    {
                        error.SetError(0, string.Format("Calculated day {0} is not matching the day received in Day array {1}", currDayOfTheWeek, l_iSpecificDayOfWeek));
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        break;
                    }


                    pTargetDate = pTargetDate.AddDays(-currDayOfTheWeek);


                    /// time until timer in a target time to wich the machine politis.

                    pTsGapFromLastPolicyPickedUpToCurrTime = l_pDateTimeOfOccurance - pPolicyCreationTime;

                    // The gap from now to this day's occurrence is negative for days of the
                    // current cycle that have already passed. The interval check zeroes it and
                    // sets isInInterval only when now lies strictly inside that day's window.
                    bool isInInterval = false;
                    error = CheckCurTimeInsideUserTimeInterval(pPolicyCreationTime, pPatchCommandScheduleObj, l_pDateTimeOfOccurance, ref pTsGapFromLastPolicyPickedUpToCurrTime, PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY,
                                    ref isInInterval);

                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to check current time inside user time interval");
                        break;
                    }
                    TimeSpan TsFenbeRexTimeForIdleMachinesCalc = TimeSpan.FromSeconds(0);

                    PatcMgmtTimerSpecificInfo pPatcMgmtTimerInfoPack = new PatcMgmtTimerSpecificInfo();
                    // For the missed-cycle check the due date is the cycle's first day. The
                    // previous cycle is therefore measured from the start of the cycle, not from
                    // the day being processed.
                    pPatcMgmtTimerInfoPack.CurrentDateAsDueDate = DtNexttimeOccurance;
                    // bHasJustScheduledThisday starts true, so the missed-cycle check runs for the
                    // first day processed. Once a pack comes back with FirstTimeMissedCycle set,
                    // the flag drops to false and the check is skipped for the remaining days.
                    if (bHasJustScheduledThisday)
                    {
                        error = NeedToSkipCycleTimerByWeekly(pPolicyCreationTime, eOpertionType, ref TsTimeUntilTimerWillRun, TsFenbeRexTimeForIdleMachinesCalc, pPatcMgmtTimerInfoPack, pPatchCommandScheduleObj, isInInterval,
                            ref noNeedToDecreaseDays);
                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("failed to check the  need to skip cycle timer by weekly");
                            break;
                        }
                    }


                    // From here on the pack's due date is this day's own occurrence, and the
                    // window end compared below is measured from it.
                    pPatcMgmtTimerInfoPack.CurrentDateAsDueDate = l_pDateTimeOfOccurance;
                    DateTime scheduledDate = pPatcMgmtTimerInfoPack.CurrentDateAsDueDate + TsScheduleWindowLength;
                    TsTimeUntilJobWillArrive = pTsGapFromLastPolicyPickedUpToCurrTime;

                    // A day whose window has already ended in this cycle moves to the next cycle.
                    // Its old date becomes PreviousPolicyTime, and both the due date and the wait
                    // grow by one cycle. Example: days Monday and Friday, frequency 2, now
                    // Wednesday. Monday is set for the Monday two weeks on, while Friday keeps its
                    // positive gap.
                    if (scheduledDate < pPolicyCreationTime && !isInInterval)
                    {
                        pPatcMgmtTimerInfoPack.PreviousPolicyTime = pPatcMgmtTimerInfoPack.CurrentDateAsDueDate; //to decide when the policy was to the client, and it wasn't
                        pPatcMgmtTimerInfoPack.CurrentDateAsDueDate += TimeSpan.FromDays(l_iWeeklyFrequency * 7);
                        TsTimeUntilJobWillArrive += TimeSpan.FromDays(l_iWeeklyFrequency * 7);
                    }

                    // A day whose window is open has a zero or negative gap. Clamping it to zero
                    // makes that timer fire at once instead of passing a negative wait to the
                    // builder.
                    if (TimeSpan.FromSeconds(0) >= TsTimeUntilJobWillArrive)
                    {
                        TsTimeUntilJobWillArrive = TimeSpan.FromSeconds(0);
                    }

                   
                    // When this pack carries the missed-cycle mark, bHasJustScheduledThisday is
                    // cleared. A pack that carries the mark after that flag was already false has
                    // both of its missed-cycle markers reset.
                    if (pPatcMgmtTimerInfoPack.FirstTimeMissedCycle)
                    {
                        if (bHasJustScheduledThisday == false)
                        {
                            pPatcMgmtTimerInfoPack.FirstTimeMissedCycle = false;
                            pPatcMgmtTimerInfoPack.MissedCycleNeedToAdvanceCycle = false;
                        }
                        bHasJustScheduledThisday = false;
                    }


                    Log4cplus.INFO_LogMessage(String.Format("Timer type of {0} Day Name \"{1}\" defined time {2} until {3}, Next running time {4} ", eOpertionType,
                         pPatcMgmtTimerInfoPack.CurrentDateAsDueDate.DayOfWeek, pPatcMgmtTimerInfoPack.CurrentDateAsDueDate, pPatcMgmtTimerInfoPack.CurrentDateAsDueDate + TsScheduleWindowLength, pPolicyCreationTime + TsTimeUntilJobWillArrive));

                    // A failure stops the loop. Timers already installed for earlier days are
                    // kept, and this error is returned.
                    error = ApplyInTimerObject(eOpertionType, pPolicyCreationTime, TsTimeUntilJobWillArrive, DisablePeriodic, pPatchCommandScheduleObj, ref pPatcMgmtTimerInfoPack, 
                        PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to apply timer in object");
                        break;
                    }
                }


            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        ///Build a weekly timer thread for X operation, create pack ,and star due to operation of the scanned policy time
        ///!!all time arrived according to scheduled time and relative to utcDateTime which is server timezone adapted
        /// </summary>
        /// <param name="pPatchCommandScheduleObj">The scheduler operation dispatcher object</param>
        /// <returns>
        /// error contains if occured
        /// </returns>
        public Error BuildMonthlyTimerByDay(patchCommandSchedule pPatchCommandScheduleObj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            string szRequiredConfigurationName = string.Empty;
            TimeSpan TsFenbeRexCreationTimeInterval = TimeSpan.FromSeconds(0);//creation time interval, now is defined as a day, (Between 30-47 minutes according to user settings) min routine OP
            DateTime pPolicyCreationTime = DateTime.Now;
            DateTime pLastPolicyPickedUpTime = System.DateTime.Now;
            TimeSpan TsTimeBetweenCyclicsRequired = TimeSpan.FromSeconds(0);// this is absolute, we may know better
            TimeSpan TsTimeUntilJobWillArrive = TimeSpan.FromSeconds(0);//Until timer in a target time to wich the machine politis.
                                                                        //If pJobRunTimer=0 it means setPeriodic wait this period of time and then pervious job ended!	
            TimeSpan TsTimeUntilTimerWillRun = TimeSpan.FromSeconds(0);//the time the timer should wait until the machine will run it.
            bool bHasJustScheduledThisday = false;
            // Months between runs and the day of the month to run on; both are checked below
            // before any date arithmetic.
            int iMothlyFrequency = pPatchCommandScheduleObj.monthlySchedule.byDayNumber.monthlyFrequency;
            int DayTimeInMonthIndex = pPatchCommandScheduleObj.monthlySchedule.byDayNumber.dayNumber;

            try
            {

                ePatchMgmtOperationType eOpertionType = (ePatchMgmtOperationType)pPatchCommandScheduleObj.patchCommand;


                if (iMothlyFrequency < 1)
                {
                    error.SetError(0, "Got non periodic timer Quiting install timer");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;
                }
                // Day numbers outside 1 to 31 are refused. A valid day larger than some months,
                // such as 31, is handled by skipping those months in CalculateNextMonthByExactDay.
                if (DayTimeInMonthIndex > 31 || DayTimeInMonthIndex < 1)
                {
                    error.SetError(0, string.Format("Illegal month day was recieved {0}", DayTimeInMonthIndex));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;
                }
                if (!DateTime.TryParseExact(pPatchCommandScheduleObj.nextPatchCommandUtcDate, "dd:MM:yyyy:HH:mm:ss",
                              CultureInfo.InvariantCulture,
                              DateTimeStyles.None,
                              out pLastPolicyPickedUpTime))
                {
                    error.SetError(0, string.Format("Failed to parse {0} format", pPatchCommandScheduleObj.nextPatchCommandUtcDate));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;

                }



                Log4cplus.INFO_LogMessage(String.Format("Accepted Policy type timer {0} with initial time: {1}", eOpertionType, pLastPolicyPickedUpTime));

                PatchManagementHelper pPatchManagementHelper = new PatchManagementHelper();
                
                // Here the window length lands in TsTimeBetweenCyclicsRequired. It is used to
                // shift from the window start to the window end and back.
                error = CSingleton<PatchMgmtTimerManger>.CreateInstance().CalculateFenbeRexTime(pPatchCommandScheduleObj, ref TsTimeBetweenCyclicsRequired, 
                    PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY);//fenbeRex times
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to calculate fenberex time");
                    return error;
                }


                DateTime DtCalculatedFutureOccurance = pLastPolicyPickedUpTime;//in the selected month and date valid!

                // Searching from the window end means a month whose window is still open counts as
                // current. CalculateNextMonthByExactDay moves forward by the frequency until that
                // end is after now.
                DateTime DtNextTimeToOccur = pLastPolicyPickedUpTime + TsTimeBetweenCyclicsRequired;

                error = CalculateNextMonthByExactDay(DtNextTimeToOccur, iMothlyFrequency,
                    pPolicyCreationTime, DayTimeInMonthIndex, ref DtCalculatedFutureOccurance);

                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to calculate next month by exact day");
                    return error;
                }

                // Undoes the shift to get the window start on the chosen day. Example: window 3
                // hours from 01:00, day 15, frequency 1, parsed a month ago on the 15th, now 02:00
                // on the 15th. The search gives 04:00 today, the start is 01:00 today, and the
                // wait is minus one hour until the interval check zeroes it.
                DateTime DtCurrTime = DtCalculatedFutureOccurance - TsTimeBetweenCyclicsRequired;

                TsTimeUntilTimerWillRun = DtCurrTime - pPolicyCreationTime;//relative for statring the timer

                TimeSpan CurrentTime = TimeSpan.FromDays(UnlimitedDays);

                bool isInInterval = false;
                // When now lies strictly inside the window that starts on the chosen day, the wait
                // is reset to zero and isInInterval is set. The window length is recomputed inside
                // from the granularity arguments given here.
                error = CheckCurTimeInsideUserTimeInterval(pPolicyCreationTime, pPatchCommandScheduleObj, DtCalculatedFutureOccurance - TsTimeBetweenCyclicsRequired, ref TsTimeUntilTimerWillRun, 30,
                    47,
                    ref isInInterval);

                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to check current time inside user time interval");
                    return error;
                }


                PatcMgmtTimerSpecificInfo pPatcMgmtTimerInfoPack = new PatcMgmtTimerSpecificInfo();
                // The due date is the window start on the chosen day. The month-day missed-cycle
                // check steps back from it by the frequency to find the previous run.
                pPatcMgmtTimerInfoPack.CurrentDateAsDueDate = DtCurrTime;
                TsTimeUntilJobWillArrive = TsTimeUntilTimerWillRun;

                // Unlike the daily and weekly paths, this one gives the window length to the
                // missed-cycle check, which uses it as the reference time for its backward month
                // search. A missed cycle forces the wait to zero.
                error = NeedToSkipCycleMonthlyTimerByMonthDay(pPolicyCreationTime, eOpertionType, pPatchCommandScheduleObj, ref TsTimeUntilJobWillArrive,TsTimeBetweenCyclicsRequired, pPatcMgmtTimerInfoPack,
                   iMothlyFrequency,  DayTimeInMonthIndex, ref bHasJustScheduledThisday);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("failed to check if need to skip cycle monthly timer by month day");
                    return error;
                }

                error = ApplyInTimerObject(eOpertionType, pPolicyCreationTime, TsTimeUntilJobWillArrive, DisablePeriodic, pPatchCommandScheduleObj, ref pPatcMgmtTimerInfoPack,
                    PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("failed to timer apply in object");
                    return error;
                }


            }
            catch (Exception exception)
            {

                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;


        }

        /// <summary>
        ///Build a monthly timer thread for the X operation, create pack ,and star due to operation of the scanned policy time
        ///!!all time arrived according to scheduled time and relative to utcDateTime which is server timezone adapted
        /// </summary>
        /// <param name="pPatchCommandScheduleObj">The scheduler operation dispatcher object</param>
        /// <returns>
        /// error contains if occured
        /// </returns>
        public Error BuildMonthlyTimerByName(patchCommandSchedule pPatchCommandScheduleObj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            DateTime pPolicyCreationTime = DateTime.Now;
            TimeSpan TsTimeUntilJobWillArrive = TimeSpan.FromSeconds(0);//Until timer in a target time to wich the machine politis.
                                                                        //If pJobRunTimer=0 it means setPeriodic wait this period of time and then pervious job ended!	
            DateTime pLastPolicyPickedUpTime = pPolicyCreationTime;
            TimeSpan TsScheduleWindowLength = TimeSpan.FromSeconds(0);
            string szRequiredConfigurationName = string.Empty;
            DateTime pDateTimeOfOccuranceByMonthlyFrequency;

            bool bHasJustScheduledThisday = false;
            ePatchMgmtOperationType eOpertionType = (ePatchMgmtOperationType)pPatchCommandScheduleObj.patchCommand;
            patchCommandScheduleMonthlyScheduleByDayName l_patchCommandScheduleMonthlyScheduleByDayName = pPatchCommandScheduleObj.monthlySchedule.byDayName;
            // weekDayIndex is shifted down by one to match DayOfWeek, where Sunday is 0, so a
            // value of 2 targets Monday.
            int DayIndexInWeek = l_patchCommandScheduleMonthlyScheduleByDayName.weekDayIndex - 1;
            // Which occurrence of that weekday in the month is wanted, for example 2 for the
            // second Monday.
            int DayIdxInWeekOccurance = l_patchCommandScheduleMonthlyScheduleByDayName.weekDayOccurance;
            int iMothlyFrequency = l_patchCommandScheduleMonthlyScheduleByDayName.monthlyFrequency;
            TimeSpan l_FenbeRexRoutineTimeCycleInterval = new TimeSpan(0);

            try
            {
                if (iMothlyFrequency < 1)
                {
                    error.SetError(0, "Got non periodic timer Quiting install timer");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;
                }
                if (!DateTime.TryParseExact(pPatchCommandScheduleObj.nextPatchCommandUtcDate, "dd:MM:yyyy:HH:mm:ss",
                                 CultureInfo.InvariantCulture,
                                 DateTimeStyles.None,
                                 out pLastPolicyPickedUpTime))
                {
                    error.SetError(0, string.Format("Failed to parse {0} format", pPatchCommandScheduleObj.nextPatchCommandUtcDate));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;

                }
                Log4cplus.INFO_LogMessage(String.Format("Accepted Policy type timer {0} with initial time: {1}", eOpertionType, pLastPolicyPickedUpTime));

                error = CSingleton<PatchMgmtTimerManger>.CreateInstance().CalculateFenbeRexTime(pPatchCommandScheduleObj, ref TsScheduleWindowLength, PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to calculate fenberex time");
                    return error;
                }

                //We know for sure the month and the year of the occurance, now we have to calculate the date and the time where it will start. this is by the TimeSpan

                //Check if  the calculated date according to the interval is not valid! If so, iterate again! it should be in the future!
                DateTime dtpPolicyCreationTimeInFutureTest = pLastPolicyPickedUpTime;
                pDateTimeOfOccuranceByMonthlyFrequency = dtpPolicyCreationTimeInFutureTest;


                // Finds the month reached from the parsed month in steps of the frequency that is
                // not before the current month. It places the wanted weekday occurrence in that
                // month at the parsed time of day.
                error = CalculateNextMonthByDayName(pPolicyCreationTime, dtpPolicyCreationTimeInFutureTest, iMothlyFrequency, DayIdxInWeekOccurance, DayIndexInWeek,
                    ref pDateTimeOfOccuranceByMonthlyFrequency);

                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("failed to find day idx occurance by name and frequency");
                    return error;
                }

                /// While the calculated time is already lower and passed the current time, iterate forward! 
                DateTime iterateFutureTime = pDateTimeOfOccuranceByMonthlyFrequency + TimeSpan.FromSeconds(TsScheduleWindowLength.TotalSeconds);//for starts period
                // While the found occurrence's window has ended, the month moves on by the
                // frequency and the occurrence is recomputed. The date of, for example, the second
                // Monday differs from month to month. Each pass logs the new candidate.
                while (iterateFutureTime < pPolicyCreationTime)//Here for end period jetlag
                {
                    pDateTimeOfOccuranceByMonthlyFrequency = pDateTimeOfOccuranceByMonthlyFrequency.AddMonths(iMothlyFrequency);

                    error = CalculateNextMonthByDayName(pPolicyCreationTime, pDateTimeOfOccuranceByMonthlyFrequency, iMothlyFrequency, DayIdxInWeekOccurance, DayIndexInWeek,
                        ref pDateTimeOfOccuranceByMonthlyFrequency);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to find day index occurance by name and frequency");
                        break;
                    }

                    Log4cplus.INFO_LogMessage(String.Format("Timer type of {0} iterates \"monthly by day name\", forward {1} months {2}", eOpertionType, iMothlyFrequency, pDateTimeOfOccuranceByMonthlyFrequency));
                    iterateFutureTime = iterateFutureTime.AddMonths(iMothlyFrequency);
                }

                /// time until timer in a target time to wich the machine politis.
                PatchManagementHelper pPatchManagementHelper = new PatchManagementHelper();
                TimeSpan TsPeriodicTimeBetweenIterations = TimeSpan.FromSeconds(0);

                // Negative when the occurrence has already started. The interval check below then
                // sets it to zero if now is still inside the window.
                TimeSpan TsTimeUntilTimerWillRun = pDateTimeOfOccuranceByMonthlyFrequency - pPolicyCreationTime;

                TimeSpan CyclicTimeBetweenCalls = TimeSpan.FromDays(UnlimitedDays);

                bool isInInterval = false;
                error = CheckCurTimeInsideUserTimeInterval(pPolicyCreationTime, pPatchCommandScheduleObj, pDateTimeOfOccuranceByMonthlyFrequency, ref TsTimeUntilTimerWillRun, 30,
                    47,
                    ref isInInterval);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to check current time inside user time interval");
                    return error;
                }
                DateTime DtCurrentTime = (pPolicyCreationTime + TsTimeUntilJobWillArrive);


                PatcMgmtTimerSpecificInfo pPatcMgmtTimerInfoPack = new PatcMgmtTimerSpecificInfo();
                // The due date uses the occurrence's calendar day with the parsed start's hour,
                // minute and second, so sub-second parts are dropped.
                pPatcMgmtTimerInfoPack.CurrentDateAsDueDate = new DateTime(pDateTimeOfOccuranceByMonthlyFrequency.Year, pDateTimeOfOccuranceByMonthlyFrequency.Month, pDateTimeOfOccuranceByMonthlyFrequency.Day,
                    pLastPolicyPickedUpTime.TimeOfDay.Hours, pLastPolicyPickedUpTime.TimeOfDay.Minutes, pLastPolicyPickedUpTime.TimeOfDay.Seconds);
                TsTimeUntilJobWillArrive = TsTimeUntilTimerWillRun;

                // The parsed start and the window length are passed on to the by-name missed-cycle
                // step. A missed cycle found there forces the wait to zero before the timer is
                // applied.
                error = NeedToSkipCycleMonthlyTimerByName(pPolicyCreationTime, eOpertionType, pLastPolicyPickedUpTime, ref TsTimeUntilJobWillArrive, TsScheduleWindowLength,
                            pPatcMgmtTimerInfoPack, pPatchCommandScheduleObj, ref bHasJustScheduledThisday);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("failed to timer apply in object");
                    return error;
                }

               error = ApplyInTimerObject(eOpertionType, pPolicyCreationTime, TsTimeUntilJobWillArrive, DisablePeriodic, pPatchCommandScheduleObj, ref pPatcMgmtTimerInfoPack,
                    PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY);

                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("failed to timer apply in object");
                    return error;
                }

            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        ///Build a reboot setting timer thread for the  operation, create pack ,and star due to operation of the scanned policy time
        ///!!all time arrived according to scheduled time and relative to utcDateTime which is server timezone adapted
        /// </summary>
        /// <param name="pSetPatchRebootSetting">The scheduler reboot operation dispatcher object</param>
        /// <returns>
        /// error contains if occured
        /// </returns>
        public Error BuildRebootSettingTimer(setPatchRebootSetting pSetPatchRebootSetting)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            DateTime pPolicyCreationTime = DateTime.Now;
            TimeSpan TsTimeUntilJobWillArrive = TimeSpan.FromSeconds(0);//Until timer in a target time to wich the machine politis.
                                                                        //If pJobRunTimer=0 it means setPeriodic wait this period of time and then previous job ended!
            bool bRebootCanStartImmediatlyObj = false;
            DateTime dLastPolicyPickedUpTimeObj = System.DateTime.Now;
            DateTime pCalculatedStartTimeObj = System.DateTime.Now;
            bool bRequiresNotificationObj = false;
            DateTime pCalculatedNotificationTimeObj = System.DateTime.Now;
            bool bSuccessfulRebootSettingObj = false;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");


                // Fills in the reboot start, the notification time and whether a notification is
                // needed. Either a failed error or a false success flag aborts before any timer is
                // installed.
                error = CalculateTimeRebootTimeInterval(pSetPatchRebootSetting, ref bRebootCanStartImmediatlyObj, ref pCalculatedStartTimeObj,
                    ref bRequiresNotificationObj, ref pCalculatedNotificationTimeObj, ref bSuccessfulRebootSettingObj);
                if (!error.Success || !bSuccessfulRebootSettingObj)
                {
                    Log4cplus.ERROR_LogMessage("Failed to calculate time reboot time interval");
                    return error;
                }

                PatcMgmtTimerSpecificInfo Specificationobject = new PatcMgmtTimerSpecificInfo();
                // The notification pack's due date is the notification time. For a reboot without
                // notification this pack is built but never installed.
                Specificationobject.CurrentDateAsDueDate = pCalculatedNotificationTimeObj;



                // The notification timer is installed only when a lead time was set. Its wait is
                // the notification time minus now. When the reboot can start immediately, the
                // notification time was taken as the current moment inside the calculation, so
                // this wait is close to zero.
                if (bRequiresNotificationObj)
                {
                    ePatchMgmtOperationType eOpertionTypeObj = ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION;

                    TsTimeUntilJobWillArrive = pCalculatedNotificationTimeObj - pPolicyCreationTime;
                    // The reboot setting is passed as the schema object. For both reboot kinds,
                    // BuildAndActivateTimers reads the window hours from the pack's
                    // SetPatchRebootSetting.
                    error = ApplyInTimerObject(eOpertionTypeObj, pPolicyCreationTime, TsTimeUntilJobWillArrive, DisablePeriodic, pSetPatchRebootSetting, 
                        ref Specificationobject, 15, 95);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to apply timer object");
                        return error;
                    }


                }

                // Create and apply and call the event that will create the reboot event!!!!
                PatcMgmtTimerSpecificInfo Specificationobject2 = new PatcMgmtTimerSpecificInfo();

                ePatchMgmtOperationType eOpertionType = ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION;
                // The reboot wait is measured to the start time, which is the notification time
                // plus the lead minutes, or the notification time itself when there is no lead.
                TsTimeUntilJobWillArrive = pCalculatedStartTimeObj - pPolicyCreationTime;

                Specificationobject2.CurrentDateAsDueDate = pCalculatedStartTimeObj;
                error = ApplyInTimerObject(eOpertionType, pPolicyCreationTime, TsTimeUntilJobWillArrive, DisablePeriodic, pSetPatchRebootSetting, 
                    ref Specificationobject2, 15, 95);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to apply timer object");
                    return error;
                }



            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        /// Calculate the starting time point of the reboot and reboot notification
        /// In the current calculation notification time and reboot time maybe the same
        /// </summary>
        /// <param name="pSetPatchRebootSetting">The reboot object dispatched</param>
        /// <param name="bRebootCanStartImediately">Indicates if reboot should start immediatly</param>
        /// <param name="a_dtCalculatedStartTime">Calculated start time of the reboot</param>
        /// <param name="bRequiresNotification">Indicates if reboot requires notification before</param>
        /// <param name="a_dtCalculatedNotificationTime">Calculated start time of the reboot</param>
        /// <returns></returns>
        public Error CalculateTimeRebootTimeInterval(setPatchRebootSetting pSetPatchRebootSetting, ref bool bRebootCanStartImediately, ref DateTime a_dtCalculatedStartTime, ref bool bRequiresNotification,
            ref DateTime a_dtCalculatedNotificationTime, ref bool bSuccessfulRebootSetting)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            bSuccessfulRebootSetting = true;
            DateTime pPolicyCreationTime = DateTime.Now;
            TimeSpan TsStartTimeOfRebootPeriod = TimeSpan.FromDays(1);
            TimeSpan TsEndTimeOfRebootPeriod = TimeSpan.FromDays(1);
            TimeSpan TsTimeIntervalCreeationTime = TimeSpan.FromDays(1);//time interval of minimum time between calls
            TimeSpan TsTimeWaitedUntilAcceptedNotification = TimeSpan.FromDays(0);
            TimeSpan TsTimeUntilJobWillArrive = TimeSpan.FromSeconds(0);//the time in seconds to arive to service
            // Reboot windows shorter than this are refused.
            TimeSpan TsCalculatedTimeRebootMinAllowedDuration = TimeSpan.FromMinutes(5);

            // Assumed true until the lead time turns out to be zero.
            bRequiresNotification = true;

            DateTime dtCurrent = DateTime.Today; //Initiate it
            DateTime dtTimeForAutoReboot = DateTime.Today; //Initiate it TODAY + xx
            DateTime dtCurrTime = dtCurrent - TimeSpan.FromDays(-1);
            bRebootCanStartImediately = false;

            PatchManagementHelper pPatchManagementHelper = null;
            error = new Error();


            try
            {
                pPatchManagementHelper = new PatchManagementHelper();
                // Both reboot hours are converted to offsets within the day. If either conversion
                // fails, the success flag is set false and that error is returned.
                error = pPatchManagementHelper.CalculateFenbeRexInDayTime(pSetPatchRebootSetting.patchRebootStartTime, ref TsStartTimeOfRebootPeriod, 
                    15, 95);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to parse start time {0} format", pSetPatchRebootSetting.patchRebootStartTime));
                    bRebootCanStartImediately = false;
                    bSuccessfulRebootSetting = false;
                    return error;
                }
                error = pPatchManagementHelper.CalculateFenbeRexInDayTime(pSetPatchRebootSetting.patchRebootEndTime, ref TsEndTimeOfRebootPeriod, 
                    15, 95);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to parse end time {0} format", pSetPatchRebootSetting.patchRebootEndTime));
                    bRebootCanStartImediately = false;
                    bSuccessfulRebootSetting = false;
                    return error;
                }

                // The lead time stays zero when notification is off. A negative minute value fails
                // here and aborts the whole calculation.
                error = CalculateTimeIncaseNotificationMsgNeed(pSetPatchRebootSetting, ref TsTimeWaitedUntilAcceptedNotification);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to  calculate time in case notification msg need");
                    bRebootCanStartImediately = false;
                    bSuccessfulRebootSetting = false;
                    return error;
                }
                if (TsTimeWaitedUntilAcceptedNotification.TotalSeconds == 0)
                {
                    bRequiresNotification = false;
                }
                TimeSpan timeToRoundDown = dtCurrTime.TimeOfDay;

                /// According to the defined period , for selected time of the day, if using this algo it means this is the minumum time interval achieving the goal.
                TimeSpan TsCalculatedTimeRebootPeriod = TimeSpan.FromMinutes((TsEndTimeOfRebootPeriod.TotalMinutes - TsStartTimeOfRebootPeriod.TotalMinutes + TsTimeIntervalCreeationTime.TotalMinutes) % (int)TsTimeIntervalCreeationTime.TotalMinutes);

                /// Request for very small time interval
                if (TsCalculatedTimeRebootPeriod < TsCalculatedTimeRebootMinAllowedDuration)
                {
                    // The window length is (end - start + 1440) % 1440 minutes, so a window that
                    // crosses midnight comes out positive. For example, 22:00 to 02:00 gives 240.
                    // Equal hours give 0 and land here.
                    error.SetError(0, string.Format("Failed The duration calculated is too small = {0} minutes", TsCalculatedTimeRebootPeriod.TotalMinutes));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    bSuccessfulRebootSetting = false;
                    return error;

                }

                // Today's window runs from midnight today plus the start offset for one window
                // length, so it may end after midnight.
                DateTime DtStarTimeForRebootPeriodToday = dtTimeForAutoReboot + TsStartTimeOfRebootPeriod;//calculated TODAY!
                DateTime DtCalcEndTimeForRebootPeriodToday = dtTimeForAutoReboot + TsStartTimeOfRebootPeriod + TsCalculatedTimeRebootPeriod; //end time added the min time interval

                // The same window shifted back one day. A window that began yesterday evening and
                // is still open after midnight is found this way.
                DateTime DtTodayMixedTimeYesterdayTimezone = DtStarTimeForRebootPeriodToday + TimeSpan.FromDays(-1);
                DateTime DtEndTimeForRebootPeriodTodayMixedTimeYesterdayTimezone = DtCalcEndTimeForRebootPeriodToday + TimeSpan.FromDays(-1);

                // Starts at once when now is past a window start and that window will still be
                // open after the lead time. Example: window 22:00 to 02:00, lead 30 minutes, now
                // 01:00. Today's window has not begun, but yesterday's began at 22:00 and ends at
                // 02:00, after 01:30. So the notification is now and the reboot is at 01:30.
                bool checkForTimezonBackGound = (DtTodayMixedTimeYesterdayTimezone < pPolicyCreationTime) && (DtEndTimeForRebootPeriodTodayMixedTimeYesterdayTimezone > pPolicyCreationTime + TsTimeWaitedUntilAcceptedNotification);//system timezone background.
                bool checkForTimezoneFront = (DtStarTimeForRebootPeriodToday < pPolicyCreationTime) && (DtCalcEndTimeForRebootPeriodToday > pPolicyCreationTime + TsTimeWaitedUntilAcceptedNotification);
                if (checkForTimezonBackGound || checkForTimezoneFront) //We will add only the time we need jetLag doesn't take part of the time we need to operate
                {
                    if (checkForTimezonBackGound)
                    {
                        DtStarTimeForRebootPeriodToday = DtTodayMixedTimeYesterdayTimezone;
                    }
                    bRebootCanStartImediately = true;
                    a_dtCalculatedNotificationTime = pPolicyCreationTime;
                    a_dtCalculatedStartTime = a_dtCalculatedNotificationTime + TsTimeWaitedUntilAcceptedNotification;
                }

                // Otherwise the calculation waits for the next window start, and CalculateDueDate
                // wraps today's start into the coming day. Example: window from 08:00, now 10:00.
                // The start is 120 minutes back, and (-120 + 1440) % 1440 = 1320 minutes gives
                // 08:00 tomorrow. With now at 03:00 the result is 300 minutes, which is 08:00
                // today.
                if (!bRebootCanStartImediately)
                {
                    TimeSpan CurrentTime = TimeSpan.FromSeconds(0);
                    TimeSpan TsDueDate = TimeSpan.FromMinutes(0);
                    TimeSpan DesiredTime = DtStarTimeForRebootPeriodToday - pPolicyCreationTime;
                    error = CalculateDueDate(DesiredTime, CurrentTime, TsTimeIntervalCreeationTime, ref TsDueDate);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to calculate due date");
                        return error;
                    }

                    a_dtCalculatedNotificationTime = pPolicyCreationTime + TsDueDate;
                    a_dtCalculatedStartTime = a_dtCalculatedNotificationTime + TsTimeWaitedUntilAcceptedNotification;

                }
                // The window end is taken on the notification's calendar day, at the start hour
                // and minute plus the window length.
                DateTime dtCalcEndTimeFor = new DateTime(a_dtCalculatedNotificationTime.Year, a_dtCalculatedNotificationTime.Month, a_dtCalculatedNotificationTime.Day, TsStartTimeOfRebootPeriod.Hours, TsStartTimeOfRebootPeriod.Minutes, 0, 0);
                dtCalcEndTimeFor += TsCalculatedTimeRebootPeriod;
                DateTime dtCalcEndTimeForTimezoneDependent = a_dtCalculatedNotificationTime + TsCalculatedTimeRebootPeriod; //end time added the min time interval TODAY! not yesterday mixed

                // With a notification, the reboot must still fall inside that window. Example: a
                // window 08:00 to 08:20 with a 30 minute lead puts the notification at 08:00 and
                // the reboot at 08:30. That is after 08:20, so the setting is refused.
                if (bRequiresNotification && a_dtCalculatedStartTime > dtCalcEndTimeFor)
                {
                    error.SetError(0, string.Format("Can not built reboot timers at {0},The defined interval is {1} and {2} since, the notification duration {3} that is bigger than reboot time interval {4}"
                        , a_dtCalculatedStartTime, a_dtCalculatedNotificationTime, dtCalcEndTimeFor, TsTimeWaitedUntilAcceptedNotification, TsCalculatedTimeRebootPeriod));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    bSuccessfulRebootSetting = false;
                    return error;
                }
                if (TsTimeWaitedUntilAcceptedNotification.TotalMinutes > 0)
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: Patch Management, Reboot policy has defined to reboot time at {0} and notification date {1} "
                                                                                 , a_dtCalculatedStartTime, a_dtCalculatedNotificationTime));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: Patch Management, Reboot policy has defined to reboot time at {0} without notification"
                                                                                , a_dtCalculatedStartTime));
                }


            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        /// Calculate the reboot notification time date
        /// </summary>
        /// <param name="pSetPatchRebootSetting">Reboot Object Dispatcher</param>
        /// <param name="tsNotificationTime">The time the notification will be up!</param>
        /// <returns></returns>
        protected Error CalculateTimeIncaseNotificationMsgNeed(setPatchRebootSetting pSetPatchRebootSetting, ref TimeSpan tsNotificationTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            TimeSpan TsNotificationTime = TimeSpan.FromSeconds(0);
            try
            {
                // With notification off, the out value is left as the caller set it and the fresh
                // error is returned. The caller starts it at zero, which it reads as no
                // notification.
                if (pSetPatchRebootSetting.notificationBeforeReboot == false)
                {
                    Log4cplus.INFO_LogMessage("No need to launch a notification message");
                    return error;

                }
                // Zero minutes passes this check and yields a zero lead, which the caller also
                // reads as no notification.
                if (pSetPatchRebootSetting.notificationBeforeRebootMinutes < 0)
                {
                    error.SetError(0, String.Format("Illegal time interval was accepted {0}", pSetPatchRebootSetting.notificationBeforeRebootMinutes));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;
                }
                TsNotificationTime += TimeSpan.FromMinutes(pSetPatchRebootSetting.notificationBeforeRebootMinutes);
                tsNotificationTime = TsNotificationTime;
                Log4cplus.INFO_LogMessage(String.Format("Reboot setting, set to {0} min,  ", tsNotificationTime.TotalMinutes));
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        /// Removes all timers in a pack type defined(scan/remediate/reboot)
        /// </summary>
        /// <param name="eOperationType">Is the pack type defiend to be removed</param>
        /// <returns>
        /// Error is packs encoutered remove operation problem
        /// </returns>
        /// 
        public virtual Error RemoveAllTimerInPack(ePatchMgmtOperationType eOperationType)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            try
            {

                // Each kind goes through its public pack property. Before Init those are null, so
                // the call throws and the catch turns that into the returned error. An unknown
                // kind only logs and returns the fresh error.
                switch (eOperationType)
                {
                    case ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION:

                        error = PM_ScanPack.RemoveAllTimer();
                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to remove all scan timers");
                        }
                        break;
                    case ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION:

                        error = PM_RemediatePack.RemoveAllTimer();
                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to remove all remediate timers");
                        }
                        break;
                    case ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION:
                        error = PM_RebootPackPack.RemoveAllTimer();
                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to remove all reboot timers");
                        }
                        break;
                    case ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION:
                        error = PM_RebootNotificationPack.RemoveAllTimer();
                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to remove all notification timers");
                        }
                        break;
                    default:
                        Log4cplus.ERROR_LogMessage(String.Format("No appropriate choice {0}", eOperationType.ToString()));
                        break;
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }


        /// <summary>
        /// Starts the service thread
        /// </summary>
        /// <returns>
        /// The Error  - thread started O.K
        /// </returns>
        public Error Start()
        {
            // Only logs and returns a new Error. Timers are installed by the Build methods, not
            // here.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }
        /// <summary>
        /// Stops the service thread
        /// </summary>
        /// <returns>
        /// The Error  - thread ended gracefull.
        /// </returns>
        public Error Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            try
            {
                // Each step runs even if the one before failed, and failures are only logged. The
                // returned error is the one from the last step, the builder's Stop. Only the scan,
                // remediate and reboot packs are cleared here.
                error = RemoveAllTimerInPack(ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to remove all scan timers");
                }

                error = RemoveAllTimerInPack(ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to remove all remediate timers");
                }

                error = RemoveAllTimerInPack(ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to remove all reboot timers");
                }

                if (m_PatchManagementTimerThread != null)
                {
                    error = m_PatchManagementTimerThread.Stop();
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to stop patch management timer thread");
                    }
                }
                // There is no null check here. Before Init the builder is null, so this call
                // throws and the catch records the exception as the result.
                error = m_pPatcMgmtTimersBuilder.Stop();
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed in stop Timer builder");
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Check if user configuration is in this time point to indiciate that the agent should invoid check if need to skip cycle
        /// </summary>
        /// <param name="pPatchCommandScheduleObj">The dispatcher object</param>
        /// <param name="dtCurrTime">Current time for indication </param>
        /// <param name="GranularityTime">time between opration cycles</param>
        /// <param name="iMaxFenbeRexNumberPerDay">Maximum operation number per day</param>
        /// <param name="tsDesiredTime">The desorired time to start operation</param>
        /// <param name="dtTargetStartTime">The target time for calculation.</param>
        /// <param name="bInsideUserInterval">Indicates if inside an interval of time.</param>
        /// <returns>
        /// The Error 
        /// </returns>
        protected Error CheckCurTimeInsideUserTimeInterval(DateTime dtCurrTime, patchCommandSchedule pPatchCommandScheduleObj, DateTime dtTargetStartTime, ref TimeSpan tsDesiredTime, int GranularityTime, int iMaxFenbeRexNumberPerDay, ref bool bInsideUserInterval)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            TimeSpan TsFenbeRexCreationTimeInterval = TimeSpan.FromSeconds(0);

            try
            {
                // The window length comes from the shared instance's CalculateFenbeRexTime, using
                // the granularity and per-day count given by the caller.
                PatchMgmtTimerManger pPatchMgmtTimerManger = CSingleton<PatchMgmtTimerManger>.CreateInstance();

                bInsideUserInterval = false;

                error = pPatchMgmtTimerManger.CalculateFenbeRexTime(pPatchCommandScheduleObj, ref TsFenbeRexCreationTimeInterval, GranularityTime, iMaxFenbeRexNumberPerDay);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to calculate fenberex time");
                    return error;
                }


                // The test is strict at both ends. Example: window 22:00 to 02:00, target start
                // 22:00 yesterday, now 01:00. That is inside, so the wait becomes zero and the
                // flag is set. At exactly 22:00 or 02:00 the wait is left unchanged.
                if (dtCurrTime > dtTargetStartTime && dtCurrTime < dtTargetStartTime + TsFenbeRexCreationTimeInterval)
                {
                    // Subtracting now from itself yields a zero wait.
                    tsDesiredTime = dtCurrTime - dtCurrTime;
                    bInsideUserInterval = true;

                    Log4cplus.INFO_LogMessage(String.Format("Agent status, Patch Management, immediate operation required"));
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        ///Build the timers proxy started with due time until reaching the event starting the periodic values
        /// until infinity, will stop only at stop operation
        /// </summary>
        /// <param name="eOperationType">Decides which pack should be chosen for contain the new created timer</param>
        /// <param name="DtCurrTime">Indicates present time in configured timezone</param>
        /// <param name="TsDueDate">Indicates the time until the job event will arrive</param>
        /// <param name="TsPeriodic">Indicates the time between the event has risen until the next occurance</param>
        /// <param name="pTimerContainingInformation">Agent general information</param>
        /// <param name="GranularityTime">Routine time in seconds between cycles</param>
        /// <param name="iMaxFenbeRexNumberPerDay">Maximal number of created timers</param>
        /// <returns>
        /// error contains pack if fail on checking corectness of parameteres or the creation time failed
        /// </returns>
        protected Error BuildAndActivateTimers(ePatchMgmtOperationType eOperationType, DateTime DtCurrTime, TimeSpan TsDueDate, TimeSpan TsPeriodic, PatcMgmtTimerSpecificInfo pTimerContainingInformation,
            int GranularityTime, int iMaxFenbeRexNumberPerDay)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            try
            {
                // Only the four pack kinds are accepted. Any other value returns an error before
                // anything is installed.
                if (eOperationType != ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION &&
                    eOperationType != ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION &&
                    eOperationType != ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION &&
                    eOperationType != ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION)

                {
                    error.SetError(0, String.Format("Illegal timer operation was requested", eOperationType.ToString()));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;
                }

                Log4cplus.INFO_LogMessage(String.Format("Required timer operation {0} ", eOperationType.ToString()));

                DateTime pTargetTimeToRun = DtCurrTime + TsDueDate;


                int iStartHour = 0;
                int iEndHour = 0;

                ///TimeSpans of reboot operation!
                if (ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION == eOperationType ||
                    ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION == eOperationType)
                {
                    // Reboot kinds take the window hours from the reboot setting on the info pack,
                    // and all other kinds take them from the schedule object. The pack must
                    // therefore carry the object that matches its kind.
                    iStartHour = pTimerContainingInformation.SetPatchRebootSetting.patchRebootStartTime;
                    iEndHour = pTimerContainingInformation.SetPatchRebootSetting.patchRebootEndTime;
                }

                else/// TimeSpans of scan/remeidate operations!
                {
                    iStartHour = pTimerContainingInformation.PatchCommandScheduleObj.commandStartHour;
                    iEndHour = pTimerContainingInformation.PatchCommandScheduleObj.commandEndHour;
                }




                TimeSpan TsStartTimeSpan = TimeSpan.FromSeconds(0);
                TimeSpan TsEndTimeSpan = TimeSpan.FromSeconds(0);

                PatchManagementHelper pPatchManagementHelper = new PatchManagementHelper();

                // Both hours are converted here, and a conversion failure returns before
                // InstallTimer. The converted offsets appear only in the log lines below. The
                // builder receives the wait and the period instead.
                error = pPatchManagementHelper.CalculateFenbeRexInDayTime(iStartHour, ref TsStartTimeSpan, GranularityTime, iMaxFenbeRexNumberPerDay);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to parse start time {0} format", iStartHour));
                    return error;
                }
                error = pPatchManagementHelper.CalculateFenbeRexInDayTime(iEndHour, ref TsEndTimeSpan, GranularityTime, iMaxFenbeRexNumberPerDay);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to parse end time {0} format", iEndHour));
                    return error;
                }


                // The notification branch only logs the target time, start offset and lead
                // minutes. When the reboot setting has notification off, it writes a debug line
                // instead.
                if (ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION == eOperationType)
                {

                    if (pTimerContainingInformation.SetPatchRebootSetting.notificationBeforeReboot == false)
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("Probably a bug, should shouldn't reach here"));
                    }

                    else/// Need a notification on reboot
                    {
                        TimeSpan TsRebootTimerPeriodic= TimeSpan.FromMinutes(pTimerContainingInformation.SetPatchRebootSetting.notificationBeforeRebootMinutes);

                        TimeSpan pTargetTimeStartPeriodForID = TsStartTimeSpan + TsRebootTimerPeriodic;

                        Log4cplus.INFO_LogMessage(String.Format("Timer of type {0} will be installed with target day time {1}" +
                                                               " set with defined start Hour {2}, Notification duration time {3}"
                                                                    , eOperationType, pTargetTimeToRun, TsStartTimeSpan, TsRebootTimerPeriodic.ToString()));
                    }
                }

                else
                {
                    Log4cplus.INFO_LogMessage(String.Format("Timer of type {0} will be installed with target day time {1}" +
                        " set with Start Hour: {2} End Hour {3} with Period time {4}"
                                                            , eOperationType, pTargetTimeToRun,
                                                            TsStartTimeSpan.ToString(), TsEndTimeSpan.ToString(), TsPeriodic));
                }


                // Keeps the full wait for the log line before the cap below may shorten it.
                TimeSpan TsCouldbeZero = TsDueDate;
                // Timers wait at most MaxTimerCapacityFenbeRexDefine. The full remaining time is
                // still logged, and longer waits rely on the timer builder to span the gap.
                if (MaxTimerCapacityFenbeRexDefine < TsDueDate)
                {
                    TsDueDate = MaxTimerCapacityFenbeRexDefine;
                }

                Log4cplus.INFO_LogMessage(string.Format("Timer of type {0} will run with internal timing of {1} between raising events, Total time left for event {2}", eOperationType, TsDueDate, TsCouldbeZero));


                // The builder receives the current time, the possibly capped wait, the period and
                // the pack. A failure is returned as is.
                error = m_pPatcMgmtTimersBuilder.InstallTimer(eOperationType, DtCurrTime, TsDueDate, TsPeriodic, pTimerContainingInformation);
                if (!error.Success)
                {
                    Log4cplus.INFO_LogMessage("Generate scan Timer");
                    return error;
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        ///Calculate the amount of the fenberex time cycles.
        /// </summary>
        /// <param name="pPatchCommandScheduleObj">The scheduler interface dispatcher</param>
        /// <param name="tsDueDate">Returns the calculated sysbaid cycle interval time </param>
        /// <param name="GranularityTime">fenberex process sampling time in seconds</param>
        /// <param name="iMaxFenbeRexNumberPerDay">Maximual fenberex processes to work per day</param>
        /// <returns>
        /// Error -  Indicates operation failed.
        /// </returns>
        public Error CalculateFenbeRexTime(
                            patchCommandSchedule pPatchCommandScheduleObj,
                            ref TimeSpan tsDueDate,
                            int GranularityTime,
                            int iMaxFenbeRexNumberPerDay)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            TimeSpan TsStartTimeInDay = TimeSpan.FromDays(1);//time interval of start time
            TimeSpan TsEndTimeInDay = TimeSpan.FromDays(1);//time interval of end time
            TimeSpan TsTimeIntervalCreeationTime = TimeSpan.FromDays(1);//time interval of minimum time between calls
            TimeSpan TsCalculatedTimeIntervalMinAllowedDuration = TimeSpan.FromMinutes(5);

            try
            {

                // A null schedule returns an error rather than throwing inside the helper calls.
                if (pPatchCommandScheduleObj == null)
                {
                    error.SetError(0, "Patch command schedule object is null");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return error;
                }


                PatchManagementHelper pPatchManagementHelper = new PatchManagementHelper();
                // The helper turns both hours into offsets from midnight using the given
                // granularity. Either failure is returned with the window length left unchanged.
                error = pPatchManagementHelper.CalculateFenbeRexInDayTime(pPatchCommandScheduleObj.commandStartHour, ref TsStartTimeInDay, GranularityTime, iMaxFenbeRexNumberPerDay);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to parse start time {0} format", pPatchCommandScheduleObj.commandStartHour));
                    return error;
                }
                error = pPatchManagementHelper.CalculateFenbeRexInDayTime(pPatchCommandScheduleObj.commandEndHour, ref TsEndTimeInDay, GranularityTime, iMaxFenbeRexNumberPerDay);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to parse end time {0} format", pPatchCommandScheduleObj.commandEndHour));
                    return error;
                }



                /// According to the defined period , for selected time of the day, if using this algo it means this is the minumum time interval achieving the goal.
                double l_iCalculatedTimeIntervalMinutes = (TsEndTimeInDay.TotalMinutes - TsStartTimeInDay.TotalMinutes + TsTimeIntervalCreeationTime.TotalMinutes) % (int)TsTimeIntervalCreeationTime.TotalMinutes;
                /// Request for very small time interval
                tsDueDate = TimeSpan.FromMinutes(l_iCalculatedTimeIntervalMinutes);
                // The window length is (end - start + 1440) % 1440 minutes, so a window crossing
                // midnight stays positive. For example, 22:00 to 02:00 gives (120 - 1320 + 1440) %
                // 1440 = 240. Equal hours give 0, below the five-minute floor, so an error is set.
                // tsDueDate is assigned before that check, so callers also see the short value.
                if (tsDueDate < TsCalculatedTimeIntervalMinAllowedDuration)
                {
                    error.SetError(0, String.Format("Failed in The duration calculated in too small = {0} minutes", tsDueDate.TotalMinutes));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        ///Calculate the amount until the event will risen by equation 
        ///TimeToRunLogicallyIsSpecified-TimeWeAreNowAvailable+CyclicTime % Cyclic time = time until timer should start
        /// </summary>
        /// <param name="TsDesiredTime">The time the client aged.</param>
        /// <param name="CurrentTime">The time we are now available.</param>
        /// <param name="TsTimeCyclicPeriod">The time we have cycles computation,amount of ticked of time of logical interval of time</param>
        /// <param name="TsDueDate">The time until the target operation is not raised</param>

        /// <returns>
        /// error contains if problem occured
        /// </returns>
        public Error CalculateDueDate(TimeSpan TsDesiredTime, TimeSpan CurrentTime, TimeSpan TsTimeCyclicPeriod, ref TimeSpan TsDueDate)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            try
            {

                // Wraps the desired offset into one period: (desired - current + period) % period
                // minutes. For example, desired -90, current 0 and period 1440 give 1350, the next
                // day. The result stays within one period only while desired - current is at least
                // minus one period, since the C# remainder keeps the dividend's sign. A period
                // under one minute casts to zero, the remainder is NaN, and the exception
                // TimeSpan.FromMinutes throws comes back as an error.
                double l_iCalculatedTimeIntervalMinutes = (TsDesiredTime.TotalMinutes - CurrentTime.TotalMinutes + TsTimeCyclicPeriod.TotalMinutes) % (int)TsTimeCyclicPeriod.TotalMinutes;
                TsDueDate = TimeSpan.FromMinutes(l_iCalculatedTimeIntervalMinutes);

            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }
        /// <summary> 
        /// Apply timer data and builds it time in timer proxy.
        /// </summary>
        /// <param name="eOperationType">Indicates the operation try to preform</param>
        /// <param name="dtCurrTime">Indicates the time of now</param>
        /// <param name="tsDueDate">Indicates the time until requirement should happen</param>
        /// <param name="TsTimeCyclicPeriod">Indicates the resolution between two events to false</param>
        /// <param name="a_pScheduledSchemaObj">Indicates the scheduled object</param>
        /// <param name="pTimerSpecificInfo">Timer specific information</param>
        /// <param name="GranularityTime">Agent performance indication in seconds</param>
        /// <param name="iMaxFenbeRexNumberPerDay">Maximum number of processes to occur.</param>
        /// <returns>
        /// error contains if problem occured
        /// </returns>
        protected Error ApplyInTimerObject(ePatchMgmtOperationType eOperationType, DateTime dtCurrTime, TimeSpan tsDueDate, TimeSpan TsTimeCyclicPeriod, object a_pScheduledSchemaObj, ref PatcMgmtTimerSpecificInfo pTimerSpecificInfo,
             int GranularityTime, int iMaxFenbeRexNumberPerDay)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            try
            {
                // The pack is initialized with the kind, schema object, wait and period. Its pack
                // kind is then set before BuildAndActivateTimers reads the pack. A failed Init
                // returns before anything is installed.
                error = pTimerSpecificInfo.Init(eOperationType, a_pScheduledSchemaObj, tsDueDate, TsTimeCyclicPeriod);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(" Failed to init timer");
                    return error;
                }
                pTimerSpecificInfo.PackTimerPackType = eOperationType;
                error = BuildAndActivateTimers(eOperationType, dtCurrTime, tsDueDate, TsTimeCyclicPeriod, pTimerSpecificInfo, GranularityTime, iMaxFenbeRexNumberPerDay);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build and activate timers");
                    return error;
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        /// Calculate the next time event from now by monthly given exact day (eg 26/10:12:22 this year)
        /// </summary>
        /// <param name="dtNextTimeOccurence">The time event will raised</param>
        /// <param name="iMothlyFrequency">Decides how many monthes iterating forward</param>
        /// <param name="dtCurrTime">The time now</param>
        /// <param name="DayTimeInMonthIndex">Decides the exact day in the month target can be </param>
        /// <param name="dtExpectedMonthDate">out the expected date!</param>
        /// <returns>
        /// error contains if problem occured
        /// </returns>
        public Error CalculateNextMonthByExactDay(DateTime dtNextTimeOccurence, int iMothlyFrequency, DateTime dtCurrTime, int DayTimeInMonthIndex, ref DateTime dtExpectedMonthDate)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            int iMonthIteration = 0;

            try
            {
                dtExpectedMonthDate = dtNextTimeOccurence;
                // Only months already in the future but too short for the day count toward
                // Max_Month_Skipping_Retries. Past months are stepped over without counting, so
                // with a positive frequency the loop leaves that phase once the date passes
                // dtCurrTime.
                while (iMonthIteration < Max_Month_Skipping_Retries)
                {
                    if (dtCurrTime < dtExpectedMonthDate)//Iterate until current time has come
                    {
                        int numberOfDaysInMonthiteration = DateTime.DaysInMonth(dtExpectedMonthDate.Year, dtExpectedMonthDate.Month);
                        // Example: day 31, frequency 1, candidate in a 30-day month. That month is
                        // skipped and counted, and the next 31-day month takes the day. AddMonths
                        // clamps the day to the month length, which does not matter here because
                        // the chosen month is reset to the wanted day. The candidate's hour and
                        // minute are kept and its seconds cleared.
                        if (DayTimeInMonthIndex > numberOfDaysInMonthiteration)//Iterate until the month may hold this date
                        {
                            iMonthIteration++;
                            Log4cplus.INFO_LogMessage(String.Format("Candidate future timer skiping month {0} , user requested day repetition {1}th, doesn't match to this month number of days {2}th", dtExpectedMonthDate.ToString(), DayTimeInMonthIndex, numberOfDaysInMonthiteration));
                            dtExpectedMonthDate = dtExpectedMonthDate.AddMonths(iMothlyFrequency);//Iterate psitivaily forward
                            continue;///Continue until getting approprite month, ExpectedMonthDate is int the future now;
                        }
                        //reset the month to the exect target day eg.
                        dtExpectedMonthDate = new DateTime(dtExpectedMonthDate.Year, dtExpectedMonthDate.Month, DayTimeInMonthIndex, dtExpectedMonthDate.Hour, dtExpectedMonthDate.Minute, 0, 0);
                        break;
                    }

                    Log4cplus.INFO_LogMessage(String.Format("Iterating forward {0} months until getting the right month of target date, current iter time {1} ", iMothlyFrequency, dtExpectedMonthDate.ToString()));
                    dtExpectedMonthDate = dtExpectedMonthDate.AddMonths(iMothlyFrequency); //Iterate psitivaily forward
                }


                // The error is set only when the retry count ran out, which happens only through
                // too-short future months. The date reached so far is still left in the out value.
                if (iMonthIteration >= Max_Month_Skipping_Retries)
                {
                    error.SetError(0, String.Format("Not found amonthe with {0} days, Stop Iterrating after 5 searched", DayTimeInMonthIndex));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Calculate date from a subtracted monthes from now, in order to calculate motnes backward
        /// </summary>
        /// <param name="dtNextTimeOccurence">Indicates the startTime, the logical operation date is business logic</param>
        /// <param name="iMothlyFrequency">Indicates the monthes to go forward or backward!</param>
        /// <param name="dtCurrTime">Time now</param>
        /// <param name="DayTimeInMonthIndex">indicates the day of the month to search</param>
        /// <param name="dtExpectedMonthDate">Returns the expected calculated day</param>
        /// <returns>
        /// error contains if problem occured
        /// </returns>
        public Error CalculateReverseMonthByExactDay(DateTime dtNextTimeOccurence, int iMothlyFrequency, DateTime dtCurrTime, int DayTimeInMonthIndex, ref DateTime dtExpectedMonthDate)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            int iMonthIteration = 0;

            try
            {
                // Uses the same steps as CalculateNextMonthByExactDay with the comparison flipped.
                // Its caller passes a negative frequency and a reference time after the start, so
                // the first pass already lies before the reference. Months too short for the day
                // are then stepped back over. For example, the 31st sought from a 30-day month
                // goes back one more month.
                dtExpectedMonthDate = dtNextTimeOccurence;
                while (iMonthIteration < Max_Month_Skipping_Retries)
                {
                    if (dtCurrTime > dtExpectedMonthDate)//Iterate until current time has come
                    {
                        int numberOfDaysInMonthiteration = DateTime.DaysInMonth(dtExpectedMonthDate.Year, dtExpectedMonthDate.Month);
                        if (DayTimeInMonthIndex > numberOfDaysInMonthiteration)//Iterate until the month may hold this date
                        {
                            iMonthIteration++;
                            Log4cplus.INFO_LogMessage(String.Format("Candidate future timer skiping month {0} , user requested day repetition {1}th, doesn't match to this month number of days {2}th", dtExpectedMonthDate.ToString(), DayTimeInMonthIndex, numberOfDaysInMonthiteration));
                            dtExpectedMonthDate = dtExpectedMonthDate.AddMonths(iMothlyFrequency);//Iterate psitivaily forward
                            continue;///Continue until getting approprite month, ExpectedMonthDate is int the future now;
                        }
                        //reset the month to the exect target day eg.
                        dtExpectedMonthDate = new DateTime(dtExpectedMonthDate.Year, dtExpectedMonthDate.Month, DayTimeInMonthIndex, dtExpectedMonthDate.Hour, dtExpectedMonthDate.Minute, 0, 0);
                        break;
                    }

                    Log4cplus.INFO_LogMessage(String.Format("Iterating forward {0} months until getting the right month of target date, current iter time {1} ", iMothlyFrequency, dtExpectedMonthDate.ToString()));
                    dtExpectedMonthDate = dtExpectedMonthDate.AddMonths(iMothlyFrequency); //Iterate psitivaily forward
                }


                if (iMonthIteration >= Max_Month_Skipping_Retries)
                {
                    error.SetError(0, String.Format("Not found amonthe with {0} days, Stop Iterrating after 5 searched", DayTimeInMonthIndex));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Calculates the next month from now where expected event should occur
        /// </summary>
        /// <param name="dtCurrTime">What is time now!</param>
        /// <param name="dtPolicyStartTime">The start time indication!</param>
        /// <param name="iMonthlyFrequency">Monthly cycles to be performed</param>
        /// <param name="iWeekDayOccurance">Indicate which occurance in the month we should check. For example, all days match the occurance 1  ---> itreate  startDate = startDate.AddMonths(iMonthlyFrequency) until the day is matchigfirst day in month
        ///    //eg.        /// For example, all days match the occurance 2  ---> startDate.AddDays(7) 
        ///    //e.g.       /// For example, all days match the occurance 3  ---> startDate.AddDays(14)</param>
        /// <param name="iDayIndexInWeek">Indicates the day index in week eg. saturday, monday</param>
        /// <param name="dtMonthItr">Out the expected calculated day</param>
        /// <returns>
        /// error contains if problem occured
        /// </returns>
        public Error CalculateNextMonthByDayName(DateTime dtCurrTime, DateTime dtPolicyStartTime, int iMonthlyFrequency, int iWeekDayOccurance, int iDayIndexInWeek, ref DateTime dtMonthItr)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            try
            {
                // Both dates are cut to the first of their month, so only months are compared. The
                // time of day is restored at the end from dtPolicyStartTime.
                DateTime l_iMonthFromToday = new DateTime(dtCurrTime.Year, dtCurrTime.Month, 1);
                DateTime l_iMonthFromStart = new DateTime(dtPolicyStartTime.Year, dtPolicyStartTime.Month, 1);

                dtMonthItr = l_iMonthFromStart;

                // Steps from the start month by the frequency until reaching or passing the
                // current month. BuildMonthlyTimerByName rejects a frequency below one before
                // calling, since a zero step would never advance.
                while (dtMonthItr < l_iMonthFromToday)//Iterate until current time has come
                {
                    Log4cplus.INFO_LogMessage(String.Format("Candidate future timer iterating \"By day name\", forward {0} months until getting the right month of target date, current iter time {1} ",
                        iMonthlyFrequency, dtMonthItr.ToString()));
                    dtMonthItr = dtMonthItr.AddMonths(iMonthlyFrequency);
                }

                Log4cplus.INFO_LogMessage(String.Format("Month that was detected - {0} ", dtMonthItr.ToString()));
                //Calc how many days in this month are shifted exatcly from the beginning of the month til the first day that we need.
                DateTime currMonth = new DateTime(dtMonthItr.Year, dtMonthItr.Month, 1, 0, 0, 0, 0);
                // Counts the days from the 1st to the first wanted weekday, then adds whole weeks
                // for later occurrences. Example: a month starting on Wednesday (3), with Monday
                // (1) wanted for the second time, gives (1 - 3 + 7) % 7 = 5 plus 7 = 12, which is
                // the 13th. AddDays does not stop at month end, so a fifth occurrence the month
                // lacks falls in the next month.
                int DaysShiftTillTargetDay = (iDayIndexInWeek - (int)currMonth.DayOfWeek + 7) % 7;
                DaysShiftTillTargetDay += (iWeekDayOccurance - 1) * 7;
                dtMonthItr = dtMonthItr.AddDays(DaysShiftTillTargetDay);
                // dtMonthItr is midnight on the found day at this point, so this adds back the
                // start time's time of day.
                dtMonthItr = dtMonthItr + dtPolicyStartTime.TimeOfDay;//add the time at the defined day

            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }



            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Picks the stored last-run key for scan and remediate, and reports whether the
        /// missed-cycle check applies, which follows the schedule's applyCommandAfterMachineWakeup
        /// flag. For any other operation kind the key keeps its passed value and bShouldContinue
        /// stays false, so no missed-cycle check runs.
        /// </summary>
        protected Error PrepareSettingAndCheckIfNeedToContinue(ePatchMgmtOperationType eOperationType, ref string l_szRequiredConfigurationName, patchCommandSchedule pPatchCommandScheduleObj
            , ref bool bShouldContinue)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            try
            {
                bShouldContinue = false;
                if (ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION == eOperationType)
                {
                    l_szRequiredConfigurationName = "LastScheduleRemediateTime";
                    if (pPatchCommandScheduleObj.applyCommandAfterMachineWakeup == false)/// true - applyOperationAfterMutedTimePassing
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Timer type of {0} \"Daily timer\", machine is not configured to run scan after wakeup"
                            , eOperationType));
                    }
                    else
                    {
                        bShouldContinue = true;
                        Log4cplus.INFO_LogMessage(String.Format("Timer type of {0} \"Daily timer\", Apply command {0} after machine wake up"
                            , eOperationType));
                    }
                }
                else if (ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION == eOperationType)
                {
                    l_szRequiredConfigurationName = "LastScheduleScanTime";

                    if (pPatchCommandScheduleObj.applyCommandAfterMachineWakeup == false)/// true - applyOperationAfterMutedTimePassing
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Timer type of {0} \"Daily timer\", machine is not configured to run scan after wakeup"
                            , eOperationType));
                    }

                    else
                    {
                        bShouldContinue = true;
                        Log4cplus.INFO_LogMessage(String.Format("Timer type of {0} \"Daily timer\", Apply command {0} after machine wake up"
                            , eOperationType));
                    }
                }

            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }


        /// <summary>
        /// Decides whether a daily run was missed while the machine was off and, if so, makes the
        /// timer fire at once. Errors from the setup and the missed-cycle check are logged and
        /// reset, so only an exception makes this method fail. The missed result goes back to the
        /// builder through bMissedPolicyCycle.
        /// </summary>
        protected Error NeedToSkipCycleByDailyTimer(DateTime dtCurrTime, ePatchMgmtOperationType eOperationType, ref TimeSpan tsDueDate, TimeSpan l_pTsDiffStartEndTimeInterval, PatcMgmtTimerSpecificInfo pTimerSpecificInfo, patchCommandSchedule pPatchCommandScheduleObj,
           ref bool bMissedPolicyCycle)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            string l_szRequiredConfigurationName = string.Empty;
            bool applyOperationAfterMutedTimePassing = false;
            DateTime pCpreviousCycleFromLastOperation = dtCurrTime;


            try
            {
                error = PrepareSettingAndCheckIfNeedToContinue(eOperationType, ref l_szRequiredConfigurationName, pPatchCommandScheduleObj, ref applyOperationAfterMutedTimePassing);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to prepare setting and check if need to continue"));
                    error.Reset();
                }

                if (applyOperationAfterMutedTimePassing == true)
                {
                    error = PolicyCheckIncaseMachineWasOfflineDaily(dtCurrTime, pTimerSpecificInfo, pPatchCommandScheduleObj, l_szRequiredConfigurationName, ref bMissedPolicyCycle, ref pCpreviousCycleFromLastOperation);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to check policy in case machine was offline daily"));
                        error.Reset();
                    }
                    if (bMissedPolicyCycle)
                    {
                        pTimerSpecificInfo.FirstTimeMissedCycle = true;
                        // A wait already at zero or below means now is inside the window, so
                        // MissedCycleNeedToAdvanceCycle is set as well.
                        if (tsDueDate <= TimeSpan.FromSeconds(0))//Waiting for the end of the day.
                        {
                            /// if the daily is executed in the middle first iteration is det to true
                            pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle = true;

                            Log4cplus.INFO_LogMessage(String.Format("Timer type of {0} \"Daily timer\", In between time interval, mark to advance daily when relaunch", eOperationType));
                        }

                        tsDueDate = TimeSpan.FromSeconds(0);
                        pTimerSpecificInfo.PreviousPolicyTime = pCpreviousCycleFromLastOperation;
                        Log4cplus.INFO_LogMessage(String.Format("Calculated Previous cycle date for timer {0}, is {1}", eOperationType,
                            pTimerSpecificInfo.PreviousPolicyTime));
                        
                    }
                }

            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Indicates if the operation should be reduced and take place immediatly
        /// </summary>
        /// <param name="dtCurrTime">Is time now and immediatly</param>
        /// <param name="pTimerSpecificInfo">The specification provokes Agent object</param>
        /// <param name="pPatchCommandSchedule">The schdeuler object reference</param>
        /// <param name="a_szRequiredConfigurationName"> the  configuration to search targer date</param>
        /// <param name="bMissedPolicyCycle">True if we missed a cycle else false</param>
        /// <returns> 
        /// error may be some failure in configuration reading!
        /// </returns>
        protected Error PolicyCheckIncaseMachineWasOfflineDaily(DateTime dtCurrTime, PatcMgmtTimerSpecificInfo pTimerSpecificInfo, patchCommandSchedule pPatchCommandSchedule, string a_szRequiredConfigurationName, ref bool bMissedPolicyCycle, ref DateTime dtPreviousCycleFromLastOperation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            bool l_bIsSuccessful = false;
            DateTime l_pTimeFormat = DateTime.Now;
            TimeSpan TsPeriodicTimeBetweenCycles = TimeSpan.FromSeconds(0);//get the daily interval milliseconds
            bMissedPolicyCycle = false;
            DateTime dtPreviousCycleDate = pTimerSpecificInfo.CurrentDateAsDueDate;

            try
            {


                // A read failure is only a warning and its error is dropped. The read's success
                // flag decides later whether the stored time counts.
                error = ConfigurationHelper.ReadTimeFormatFromConfiguration(ref l_bIsSuccessful, a_szRequiredConfigurationName, ref l_pTimeFormat);
                if (!error.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Failed in ReadTimeFormatFromConfiguration, for operation {0}  ", a_szRequiredConfigurationName));
                    error.Reset();
                }

                //Save new configuration in case of consecutive operation in the middle of policy.

                TsPeriodicTimeBetweenCycles = TimeSpan.FromDays(pPatchCommandSchedule.dailyFrequency);
                // The previous cycle is the due date minus the daily frequency. For example, a due
                // date at 22:00 in two days with frequency 3 gives 22:00 yesterday.
                dtPreviousCycleFromLastOperation = dtPreviousCycleDate - TsPeriodicTimeBetweenCycles;
                // The previous-cycle time is saved under this operation on every call, missed or
                // not. A failed save is only a warning.
                ePatchMgmtOperationType l_eOperationType = (ePatchMgmtOperationType)pPatchCommandSchedule.patchCommand;


                //Save new configuration.
                error = ConfigurationHelper.SaveStartDateTimeOfCurrentOperation(l_eOperationType, dtPreviousCycleFromLastOperation);
                if (!error.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Failed to save start date time of current operation timer of {0}, continue working...", l_eOperationType));
                    error.Reset();
                }

                // A cycle counts as missed when a stored last run exists and is earlier than the
                // previous cycle. In the example above, a last run four days ago counts as missed,
                // but one at 22:30 yesterday does not.
                if (l_bIsSuccessful && l_pTimeFormat < dtPreviousCycleFromLastOperation)
                {
                    bMissedPolicyCycle = true;
                    Log4cplus.INFO_LogMessage(string.Format("A trigger for {0} with field {1}, for off line machine has been detected for immediate operation, previous policy time \"{2}\" comming up policy time \"{3}\""
                                                                               , l_eOperationType.ToString(), a_szRequiredConfigurationName, l_pTimeFormat, pTimerSpecificInfo.CurrentDateAsDueDate));
                }
                else
                {

                    Log4cplus.INFO_LogMessage(string.Format(" No trigger for {0} with field {1}, for off line machine has been detected for immediate operation, previous policy time \"{2}\" comming up policy time \"{3}\""
                                                                               , l_eOperationType.ToString(), a_szRequiredConfigurationName, l_pTimeFormat, pTimerSpecificInfo.CurrentDateAsDueDate));
                }

            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Weekly counterpart of the daily missed-cycle step. Here the inside-window flag from the
        /// interval check, not the sign of the wait, decides whether MissedCycleNeedToAdvanceCycle
        /// is set. Errors from the sub-steps are logged and reset.
        /// </summary>
        protected Error NeedToSkipCycleTimerByWeekly(DateTime dtCurrTime, ePatchMgmtOperationType eOperationType, ref TimeSpan tsDueDate, TimeSpan l_pTsDiffStartEndTimeInterval, PatcMgmtTimerSpecificInfo pTimerSpecificInfo, patchCommandSchedule pPatchCommandScheduleObj,
            bool bInsideUserInterval, ref bool bMissedPolicyCycle)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            string l_szRequiredConfigurationName = string.Empty;
            bool applyOperationAfterMutedTimePassing = false;
            DateTime l_iPreviousCycleFromLastOperation = dtCurrTime;

            try
            {
                error = PrepareSettingAndCheckIfNeedToContinue(eOperationType, ref l_szRequiredConfigurationName, pPatchCommandScheduleObj, ref applyOperationAfterMutedTimePassing);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to prepare setting and check if need to continue");
                    error.Reset();
                }

                if (applyOperationAfterMutedTimePassing == true)
                {
                    error = PolicyCheckIncaseMachineWasOfflineWeekly(dtCurrTime, pTimerSpecificInfo, pPatchCommandScheduleObj, l_szRequiredConfigurationName, ref bMissedPolicyCycle, ref l_iPreviousCycleFromLastOperation);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to check policy in case machine was offline weekly");
                        error.Reset();
                    }
                    if (bMissedPolicyCycle)
                    {
                        pTimerSpecificInfo.FirstTimeMissedCycle = true;
                        if (bInsideUserInterval)//Waiting for the end of the day.
                        {
                            /// if the daily is executed in the middle first iteration is det to true
                            pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle = true;

                            Log4cplus.INFO_LogMessage(String.Format("Timer type of {0} \"Daily timer\", In between time interval, mark to advance daily when relaunch", eOperationType));
                        }
                        tsDueDate = TimeSpan.FromSeconds(0);
                        pTimerSpecificInfo.PreviousPolicyTime = l_iPreviousCycleFromLastOperation;
                        Log4cplus.INFO_LogMessage(String.Format("Calculated Previous cycle date for timer {0}, is {1}", eOperationType,
                            pTimerSpecificInfo.PreviousPolicyTime));
                    }
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Applies the daily test with a period of weeklyFrequency * 7 days, measured back from the
        /// pack's due date, which the weekly builder sets to the cycle's first day. Unlike the
        /// daily check, the previous-cycle time is saved only when the stored time is older than
        /// it.
        /// </summary>
        protected Error PolicyCheckIncaseMachineWasOfflineWeekly(DateTime dtCurrTime, PatcMgmtTimerSpecificInfo pTimerSpecificInfo, patchCommandSchedule pPatchCommandSchedule, string a_szRequiredConfigurationName, ref bool bMissedPolicyCycle, ref DateTime dtPreviousCycleFromLastOperation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            bool l_bIsSuccessful = false;
            DateTime l_pTimeFormat = DateTime.Now;
            TimeSpan TsPeriodicTimeBetweenCycles = TimeSpan.FromSeconds(0);
            bMissedPolicyCycle = false;
            DateTime dtPreviousCycleDate = pTimerSpecificInfo.CurrentDateAsDueDate;


            try
            {

                error = ConfigurationHelper.ReadTimeFormatFromConfiguration(ref l_bIsSuccessful, a_szRequiredConfigurationName, ref l_pTimeFormat);
                if (!error.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Failed to Read Time Format From Configuration, for operation {0}  ", a_szRequiredConfigurationName));
                    error.Reset();
                }

                TsPeriodicTimeBetweenCycles = TimeSpan.FromDays(pPatchCommandSchedule.weeklySchedule.weeklyFrequency * 7);

                dtPreviousCycleFromLastOperation = dtPreviousCycleDate - TsPeriodicTimeBetweenCycles;

                ePatchMgmtOperationType l_eOperationType = (ePatchMgmtOperationType)pPatchCommandSchedule.patchCommand;


                if (l_pTimeFormat < dtPreviousCycleFromLastOperation)//This prevent him creating operation previous...
                {
                    //Save new configuration.
                    error = ConfigurationHelper.SaveStartDateTimeOfCurrentOperation(l_eOperationType, dtPreviousCycleFromLastOperation);
                    if (!error.Success)
                    {
                        Log4cplus.WARN_LogMessage(String.Format("Failed in Save Start DateTime Of Current Operation timer of {0}, continue working...", l_eOperationType));
                        error.Reset();
                    }
                }

                // Example: frequency 2 and a due date on a Monday put the previous cycle on the
                // Monday 14 days earlier. A stored run before that marks a missed cycle.
                if (l_bIsSuccessful && l_pTimeFormat < dtPreviousCycleFromLastOperation)
                {
                    bMissedPolicyCycle = true;
                    Log4cplus.INFO_LogMessage(string.Format("A trigger for {0} with field {1}, for off line machine has been detected for immediate operation, previous policy time \"{2}\" comming up policy time \"{3}\""
                                                                               , l_eOperationType.ToString(), a_szRequiredConfigurationName, l_pTimeFormat, pTimerSpecificInfo.CurrentDateAsDueDate));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("No trigger for {0} with field {1}, for off line machine has been detected for immediate operation, previous policy time \"{2}\" comming up policy time \"{3}\""
                                                                               , l_eOperationType.ToString(), a_szRequiredConfigurationName, l_pTimeFormat, dtPreviousCycleDate));
                }


            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }


        /// <summary>
        /// Month-day counterpart of the missed-cycle step. The window length is passed through to
        /// the backward search, and PreviousPolicyTime is set whenever the check is enabled, missed
        /// or not.
        /// </summary>
        protected Error NeedToSkipCycleMonthlyTimerByMonthDay(DateTime dtCurrTime, ePatchMgmtOperationType eOperationType,  patchCommandSchedule pPatchCommandScheduleObj, ref TimeSpan tsDueDate, TimeSpan l_pTsDiffStartEndTimeInterval, PatcMgmtTimerSpecificInfo pTimerSpecificInfo,
           int iMothlyFrequency, int DayTimeInMonthIndex, ref bool bMissedPolicyCycle)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            string l_szRequiredConfigurationName = string.Empty;
            bool applyOperationAfterMutedTimePassing = false;
            DateTime pCpreviousCycleFromLastOperation = dtCurrTime;


            try
            {
                error = PrepareSettingAndCheckIfNeedToContinue(eOperationType, ref l_szRequiredConfigurationName, pPatchCommandScheduleObj, ref applyOperationAfterMutedTimePassing);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to prepare setting and check if need to continue"));
                    error.Reset();
                }

                if (applyOperationAfterMutedTimePassing == true)
                {
                    error = PolicyCheckIncaseMachineWasOfflineMonthByExactDay(pTimerSpecificInfo, l_pTsDiffStartEndTimeInterval, iMothlyFrequency, DayTimeInMonthIndex, l_szRequiredConfigurationName, ref bMissedPolicyCycle, ref pCpreviousCycleFromLastOperation, pPatchCommandScheduleObj);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to check policy in case machine was offline month by exact day"));
                        error.Reset();
                    }
                    if (bMissedPolicyCycle)
                    {
                        pTimerSpecificInfo.FirstTimeMissedCycle = true;
                        if (tsDueDate <= TimeSpan.FromSeconds(0))//Waiting for the end of the day.
                        {

                            /// if the daily is executed in the middle first iteration is det to true
                            pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle = true;

                            Log4cplus.INFO_LogMessage(String.Format("Timer type of {0} \"Daily timer\", In between time interval, mark to advance daily when relaunch", eOperationType));
                        }

                        tsDueDate = TimeSpan.FromSeconds(0);//Skip the day counting.
                    }

                    pTimerSpecificInfo.PreviousPolicyTime = pCpreviousCycleFromLastOperation;
                    Log4cplus.INFO_LogMessage(String.Format("Calculated Previous cycle date for timer {0}, is {1}", eOperationType,
                                                                                        pTimerSpecificInfo.PreviousPolicyTime));
                }

            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Finds the previous run by going back one frequency from the due date, then further back
        /// past months too short for the day. It saves the date it found and compares it with the
        /// stored last run.
        /// </summary>
        protected Error PolicyCheckIncaseMachineWasOfflineMonthByExactDay(PatcMgmtTimerSpecificInfo pTimerSpecificInfo, TimeSpan l_pTsDiffStartEndTimeInterval, int iMothlyFrequency, int DayTimeInMonthIndex, string a_szRequiredConfigurationName, ref bool bMissedPolicyCycle, ref DateTime dtPreviousCycleFromLastOperation, patchCommandSchedule pPatchCommandSchedule)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            bool l_bIsSuccessful = false;
            DateTime l_pTimeFormat = DateTime.Now;
            TimeSpan TsTimeCyclicPeriod = TimeSpan.FromSeconds(0);
            bMissedPolicyCycle = false;
            DateTime dtPreviousCycleDate = pTimerSpecificInfo.CurrentDateAsDueDate;        



            DateTime pCalculatedPreviousPolicyTime = dtPreviousCycleDate;


            try
            {

                error = ConfigurationHelper.ReadTimeFormatFromConfiguration(ref l_bIsSuccessful, a_szRequiredConfigurationName, ref l_pTimeFormat);
                if (!error.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Failed to read time format from configuration, for operation {0}  ", a_szRequiredConfigurationName));
                    error.Reset();
                }

                // AddMonths clamps the day. For example, the 31st minus one month into a 30-day
                // month gives the 30th, which the reverse search rejects before stepping back
                // again.
                dtPreviousCycleFromLastOperation = dtPreviousCycleDate.AddMonths(-iMothlyFrequency);

                DateTime l_iDtStart = dtPreviousCycleFromLastOperation;
                // Using the window end as the reference time, which is positive whenever the
                // builder got this far, makes the reverse search's before-check pass on its first
                // pass.
                DateTime l_iDtEnd = dtPreviousCycleFromLastOperation + l_pTsDiffStartEndTimeInterval;

                // A failed search returns before anything is saved or compared.
                error = CalculateReverseMonthByExactDay(l_iDtStart, -iMothlyFrequency, l_iDtEnd, DayTimeInMonthIndex, ref pCalculatedPreviousPolicyTime);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to calculate next monthby exact day");
                    return error;
                }
                ePatchMgmtOperationType l_eOperationType = (ePatchMgmtOperationType)pPatchCommandSchedule.patchCommand;
                //Save new configuration.
                error = ConfigurationHelper.SaveStartDateTimeOfCurrentOperation(l_eOperationType, pCalculatedPreviousPolicyTime);
                if (!error.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Failed in Save Start DateTime Of Current Operation timer of {0}, continue working...", l_eOperationType));
                    error.Reset();
                }

                // A cycle counts as missed when a stored last run exists and is earlier than the
                // previous run date found above.
                if (l_bIsSuccessful && pCalculatedPreviousPolicyTime > l_pTimeFormat)
                {
                    bMissedPolicyCycle = true;
                    Log4cplus.INFO_LogMessage(string.Format("A trigger for {0} with field {1}, for off line machine has been detected for immediate operation, previous policy time \"{2}\" comming up policy time \"{3}\""
                                                                              , l_eOperationType.ToString(), a_szRequiredConfigurationName, l_pTimeFormat, pTimerSpecificInfo.CurrentDateAsDueDate));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("No trigger for {0} with field {1}, for off line machine has been detected for immediate operation, previous policy time \"{2}\" comming up policy time \"{3}\""
                                                                              , l_eOperationType.ToString(), a_szRequiredConfigurationName, l_pTimeFormat, pTimerSpecificInfo.CurrentDateAsDueDate));
                }

            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        /// Missed-cycle step for the weekday-occurrence monthly schedule. A wait of zero or below,
        /// meaning the window is already open, also sets MissedCycleNeedToAdvanceCycle. Errors from
        /// the sub-steps are logged and reset.
        /// </summary>
        protected Error NeedToSkipCycleMonthlyTimerByName(DateTime dtCurrTime, ePatchMgmtOperationType eOperationType, DateTime dtPolicyStartTime, ref TimeSpan tsDueDate, TimeSpan l_pTsDiffStartEndTimeInterval, PatcMgmtTimerSpecificInfo pTimerSpecificInfo, patchCommandSchedule pPatchCommandScheduleObj,
             ref bool bMissedPolicyCycle)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            string l_szRequiredConfigurationName = string.Empty;
            bool applyOperationAfterMutedTimePassing = false;
            DateTime l_iPreviousCycleFromLastOperation = dtCurrTime;

            try
            {
                error = PrepareSettingAndCheckIfNeedToContinue(eOperationType, ref l_szRequiredConfigurationName, pPatchCommandScheduleObj, ref applyOperationAfterMutedTimePassing);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to prepare setting and check if need to continue");
                    error.Reset();
                }

                if (applyOperationAfterMutedTimePassing == true)
                {
                    error = PolicyCheckIncaseMachineWasOfflineMonthlyByDayName(dtCurrTime, pTimerSpecificInfo, pPatchCommandScheduleObj, dtPolicyStartTime, l_szRequiredConfigurationName, l_pTsDiffStartEndTimeInterval, ref bMissedPolicyCycle, ref l_iPreviousCycleFromLastOperation);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to check policy in case machine was offline monthly by day name");
                        error.Reset();
                    }

                    if (bMissedPolicyCycle)
                    {
                        pTimerSpecificInfo.FirstTimeMissedCycle = true;
                        if (tsDueDate <= TimeSpan.FromSeconds(0))//If this is FenbeRex in middle of policy!
                        {
                            /// if the daily is executed in the middle first iteration is det to true
                            pTimerSpecificInfo.MissedCycleNeedToAdvanceCycle = true;

                            Log4cplus.INFO_LogMessage(String.Format("Timer type of {0} \"monthly by day name\", In between time interval, mark to advance month when relaunch", eOperationType));
                        }
                        tsDueDate = TimeSpan.FromSeconds(0);
                        pTimerSpecificInfo.PreviousPolicyTime = l_iPreviousCycleFromLastOperation;
                        Log4cplus.INFO_LogMessage(String.Format("Calculated Previous cycle date for timer {0}, is {1}", eOperationType,
                            pTimerSpecificInfo.PreviousPolicyTime));
                    }
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Computes the previous run as the same weekday occurrence one frequency before the due
        /// date's month, then saves it. It marks a missed cycle when the stored last run is earlier
        /// than that date.
        /// </summary>
        protected Error PolicyCheckIncaseMachineWasOfflineMonthlyByDayName(DateTime dtCurrTime, PatcMgmtTimerSpecificInfo pTimerSpecificInfo, patchCommandSchedule pPatchCommandSchedule, DateTime dtPolicyStartTime, string a_szRequiredConfigurationName, TimeSpan l_pTsDiffStartEndTimeInterval, ref bool bMissedPolicyCycle, ref DateTime dtPreviousCycleFromLastOperation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            bool l_bIsSuccessful = false;
            DateTime l_pTimeFormat = DateTime.Now;
            DateTime pPolicyCreationTime = DateTime.Now;
            bMissedPolicyCycle = false;
            DateTime dtPreviousCycleDate = pTimerSpecificInfo.CurrentDateAsDueDate;
            patchCommandScheduleMonthlyScheduleByDayName l_pPatchCommandScheduleMonthlyScheduleByDayName = pPatchCommandSchedule.monthlySchedule.byDayName;
            int iMothlyFrequency = l_pPatchCommandScheduleMonthlyScheduleByDayName.monthlyFrequency;
            // Shifted to DayOfWeek numbering, as in BuildMonthlyTimerByName.
            int DayTimeInMonthIndex = l_pPatchCommandScheduleMonthlyScheduleByDayName.weekDayIndex - 1;
            int DayIdxInWeekOccurance = l_pPatchCommandScheduleMonthlyScheduleByDayName.weekDayOccurance;

            try
            {

                error = ConfigurationHelper.ReadTimeFormatFromConfiguration(ref l_bIsSuccessful, a_szRequiredConfigurationName, ref l_pTimeFormat);
                if (!error.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Failed to read time format from configuration, for operation {0}  ", a_szRequiredConfigurationName));
                    error.Reset();
                }

                // Passing the same value as both the current time and the start makes
                // CalculateNextMonthByDayName skip its month loop. It just places the occurrence
                // in that month at that value's time of day. For example, a due date on the second
                // Monday with frequency 1 gives the second Monday of the month before.
                pPolicyCreationTime = dtPreviousCycleDate.AddMonths(-iMothlyFrequency);
                error = CalculateNextMonthByDayName(pPolicyCreationTime, pPolicyCreationTime, iMothlyFrequency, DayIdxInWeekOccurance, DayTimeInMonthIndex, ref dtPreviousCycleFromLastOperation);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("failed to calculate next month by day name");
                    return error;
                }
                ePatchMgmtOperationType l_eOperationType = (ePatchMgmtOperationType)pPatchCommandSchedule.patchCommand;
                //Save new configuration.
                error = ConfigurationHelper.SaveStartDateTimeOfCurrentOperation(l_eOperationType, dtPreviousCycleFromLastOperation);
                if (!error.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Failed to save start datetime of current operation timer of {0}, continue working...", l_eOperationType));
                    error.Reset();
                }
                DateTime dtPreviousPolicyTime = dtPreviousCycleFromLastOperation;

                // A cycle counts as missed when a stored last run exists and predates that
                // previous run.
                if (l_bIsSuccessful && dtPreviousPolicyTime > l_pTimeFormat)
                {
                    bMissedPolicyCycle = true;
                    Log4cplus.INFO_LogMessage(string.Format("A trigger for {0} with field {1}, for off line machine has been detected for immediate operation, previous policy time \"{2}\" comming up policy time \"{3}\""
                                                                              , l_eOperationType.ToString(), a_szRequiredConfigurationName, l_pTimeFormat, pTimerSpecificInfo.CurrentDateAsDueDate));
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return error;
        }

        /// <summary>
        /// Scanned policy time - PM_ScanPack
        /// </summary>
        public PatcMgmtTimerPacks PM_ScanPack
        {
            // Init assigns the backing field directly, while RemoveAllTimerInPack reads the pack
            // through this property.
            get { return m_PM_ScanPack; }

            set { m_PM_ScanPack = value; }
        }


        /// <summary>
        /// Scanned policy time - PM_RemediatePack
        /// </summary>
        public PatcMgmtTimerPacks PM_RemediatePack
        {
            get { return m_PM_RemediatePack; }

            set { m_PM_RemediatePack = value; }
        }


        /// <summary>
        /// Scanned policy time - PM_Reboot
        /// </summary>
        public PatcMgmtTimerPacks PM_RebootPackPack
        {
            // The reboot pack's property name differs from its field name. RemoveAllTimerInPack
            // uses this property for the reboot kind.
            get { return m_PM_RebootPack; }

            set { m_PM_RebootPack = value; }
        }

        /// <summary>
        /// Scanned policy time - PM_RebootNotificationPack
        /// </summary>
        public PatcMgmtTimerPacks PM_RebootNotificationPack
        {
            get { return m_PM_RebootNotificationPack; }

            set { m_PM_RebootNotificationPack = value; }
        }


        /// <summary>
        /// Patch management thread
        /// </summary>
        public PatchManagementTimerThread PatchManagementTimerThread
        {

            // Replacing the thread through this setter changes which thread Stop stops.
            get { return m_PatchManagementTimerThread; }
            set { m_PatchManagementTimerThread = value; }
        }


    }
}
