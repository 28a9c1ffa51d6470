using System;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler
{
    /// <summary>
    /// Default limits and special values for timer scheduling, each settable per instance.
    /// </summary>
    public class PatchMgmtConstatnts
    {

        TimeSpan m_MaxTimerCapacityFenbeRexDefine = new TimeSpan(0, 1, 0, 0, 0);                //TimeSpan: th. 0 day, 1 hour, 0 minute, 0 second and 0 milliseconds, 
        /// <summary>
        /// Largest timer interval the OS accepts in milliseconds, Int32.MaxValue, about 24.8 days;
        /// the extra .5 does not change it.
        /// </summary>
        TimeSpan m_MaxTimerCapacityOSDefine = TimeSpan.FromMilliseconds(2147483647.5);        // 24.8 Days (OS Definition). 
        /// <summary>
        /// Minus one millisecond is the System.Threading.Timer value for "never fire", here used to
        /// switch periodic firing off.
        /// </summary>
        TimeSpan m_DisablePeriodic = new TimeSpan(0, 0, 0, 0, -1);                            // Disable the timer.
        TimeSpan m_DueDateNow = new TimeSpan(0, 0, 0, 0, 0);                                  // Fire the callback immediately
        /// <summary>
        /// Allowed slack when comparing computed due times, to absorb rounding.
        /// </summary>
        TimeSpan m_DueDateEpsilonErr = new TimeSpan(0, 0, 0, 5, 0);                           // 5 seconds

        /// <summary>
        /// 365000 days, about 1000 years, used as an end date meaning no end.
        /// </summary>
        int m_UnlimitedDays = 365000; // 365000 Days Used for setting end date unlimited.
        int m_Max_Month_Skipping_Retries = 8;     // This is a counter for jumping the expired months ans starting 24 hours cycle from now.


        public TimeSpan DisablePeriodic       // Disable the timer
        {
            get { return m_DisablePeriodic; }
            set { m_DisablePeriodic = value; }
        }

        public TimeSpan DueDateNow            // Fire the callback immediately.
        {
            get { return m_DueDateNow; }
            set { m_DueDateNow = value; }
        }


        public TimeSpan MaxTimerCapacityFenbeRexDefine          //  Maximal Time Span that is allowed to define by service.  (E.g. TaskScheduler Constraints )
        {
            get { return m_MaxTimerCapacityFenbeRexDefine; }
            set { m_MaxTimerCapacityFenbeRexDefine = value; }
        }

        public TimeSpan MaxTimerCapacityOSDefine              //  Maximal Time Span that is allowed to define by OS, which is time - further there is infinite period
        {
            get { return m_MaxTimerCapacityOSDefine; }
            set { m_MaxTimerCapacityOSDefine = value; }
        }

        public TimeSpan DueDateEpsilonErr                // Time epsilon for float operation errors 5 seconds. 
        {
            get { return m_DueDateEpsilonErr; }
            set { m_DueDateEpsilonErr = value; }
        }

        public Int32 UnlimitedDays                     // Days to set a time duration unlimited. = 365000
        {
            get { return m_UnlimitedDays; }
            set { m_UnlimitedDays = value; }
        }
        
        public Int32 Max_Month_Skipping_Retries                     // Counter for skipping expired months. = 8
        {
            get { return m_Max_Month_Skipping_Retries; }
            set { m_Max_Month_Skipping_Retries = value; }
        }
    }
}
