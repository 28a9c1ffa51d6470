/*
 * Holds the details of one patch remediation task as plain settable properties over protected
 * fields, with a nested enum naming how the task is timed; nothing here validates, links or
 * computes the values.
 */
namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement
{
    /// <summary>
    /// Every property is a direct get/set over its field, so null strings and any integer pass
    /// through unchanged; subclasses can also reach the fields directly, bypassing the properties.
    /// </summary>
    public class RemediateTaskInformation
    {
        protected string m_szUserName;
        protected string m_szPatchId;
        protected string m_szFileDigest;
        protected string m_szFileDigestTitle;
        protected string m_szPatchName;
        /// <summary>
        /// Despite its string-style prefix this field is an int; it starts at -1, whereas the other
        /// int fields start at 0 and TimeExecMethod starts at eNone.
        /// </summary>
        protected int m_szPolicyId = -1;
        /// <summary>
        /// Defaults to eNone because that member has the value 0 and an unset enum field holds 0.
        /// </summary>
        protected eExecMethod m_eTimeExecMethod;
        protected int m_iManualCommandId;
        /// <summary>
        /// Kept as text, so no date parsing or format check happens here.
        /// </summary>
        protected string m_szStartScheduleDateTime;
        protected int m_iPolicyManualEventId;

        public string UserName
        {
            get
            {
                return m_szUserName;
            }
            set
            {
                m_szUserName = value;
            }
        }

        public string PatchId
        {
            get
            {
                return m_szPatchId;
            }
            set
            {
                m_szPatchId = value;
            }
        }

        public string FileDigest
        {
            get
            {
                return m_szFileDigest;
            }
            set
            {
                m_szFileDigest = value;
            }
        }

        public string FileDigestTitle
        {
            get
            {
                return m_szFileDigestTitle;
            }
            set
            {
                m_szFileDigestTitle = value;
            }
        }

        public string PatchName
        {
            get
            {
                return m_szPatchName;
            }
            set
            {
                m_szPatchName = value;
            }
        }

        public int PolicyId
        {
            get
            {
                return m_szPolicyId;
            }
            set
            {
                m_szPolicyId = value;
            }
        }

        public eExecMethod TimeExecMethod
        {
            get
            {
                return m_eTimeExecMethod;
            }
            set
            {
                m_eTimeExecMethod = value;
            }
        }

        public int ManualCommandId
        {
            get
            {
                return m_iManualCommandId;
            }
            set
            {
                m_iManualCommandId = value;
            }
        }

        public string StartScheduleDateTime
        {
            get
            {
                return m_szStartScheduleDateTime;
            }
            set
            {
                m_szStartScheduleDateTime = value;
            }
        }

        public int PolicyManualEventId
        {
            get
            {
                return m_iPolicyManualEventId;
            }
            set
            {
                m_iPolicyManualEventId = value;
            }
        }

        /// <summary>
        /// The explicit numbers fix each member's integer value, so casts between this enum and int
        /// keep their meaning even if members are reordered.
        /// </summary>
        public enum eExecMethod
        {
            eNone = 0,
            eDaily = 1,
            eWeekly = 2,
            eMonthly = 3,
            eManual = 4
        }
    }
}
