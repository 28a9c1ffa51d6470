/*
 * Collects one round of agent monitoring readings and turns them into comma-separated report
 * lines. Callers fill an instance through the write-only setters and the Add methods, each of
 * which also marks the instance as holding data. BuildServerReportsMonitoring then emits one line
 * per reading in a fixed group order and stamps each line with the local time and UTC offset from
 * TimeZoneProperty. BuildReportsMonitoringBuffer joins those lines with CRLF. The object only
 * accumulates: nothing in the class clears a list, unsets a value or resets the data flag, so
 * readings added to a reused instance are reported again alongside the new ones.
 */
using System;
using System.Collections.Generic;
using System.Text;

using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.PerformanceMonitoring
{
    /// <summary>
    /// One key/value reading inside a multi-entry group such as disks, services, processes, network
    /// interfaces or scripts; both strings are inserted into the report line as they stand.
    /// </summary>
    public class SubMonitoringValues
    {
        public string m_szKeyName;
        public string m_szValue;
    }

    public class PrefomanceMonitoringResultSchema
    {
        /// <summary>
        /// Report line tags: the first field of every line is PERFORMANCE_COMMAND,
        /// SERVICES_COMMAND, PROCESSES_COMMAND, NETWORK_ACTIVITY_COMMAND or SCRIPT_COMMAND, and the
        /// second is either one of the fixed sub-tags here or the key name of a list entry.
        /// </summary>
        public const string PERFORMANCE_COMMAND = "performance";
        public const string MEMORY_USAGE_COMMAND = "memUsage";
        public const string MEMORY_RATIO_COMMAND = "memRatio";
        public const string CPU_USAGE_COMMAND = "cpuUsage";
        public const string SERVICES_COMMAND = "services";
        public const string AUTO_START_SERVICES_COMMAND = "AutoStart";
        public const string PROCESSES_COMMAND = "processes";
        public const string SCRIPT_COMMAND = "customized";
        public const string HD_USAGE_COMMAND = "hdUsage";
        public const string NETWORK_ACTIVITY_COMMAND = "network_activity";

        /// <summary>
        /// Scalar readings stay null until their setter runs, and BuildServerReportsMonitoring
        /// writes a line for one only when it is non-null, so an unset reading is left out rather
        /// than sent as zero.
        /// </summary>
        protected Nullable<float> m_iCpuUse;
        protected Nullable<float> m_iFreeMemory;
        protected Nullable<int> m_iMemoryRatio;
        protected List<SubMonitoringValues> m_NetworkUsage;
        protected List<SubMonitoringValues> m_HDUseDiskSpace;
        protected List<SubMonitoringValues> m_StartUpServices;
        protected List<SubMonitoringValues> m_ReportedServices;
        protected List<SubMonitoringValues> m_ProcessMonitor;
        protected List<SubMonitoringValues> m_Scripts;
        /// <summary>
        /// Only matters when m_StartUpServices is empty: if true, an explicit marker line with flag
        /// 1 is written instead of nothing.
        /// </summary>
        protected bool m_IsStartUpServicesActivated;
        /// <summary>
        /// Set to true by every setter and Add method; nothing in this class sets it back to false.
        /// </summary>
        protected bool m_IsDataAvailable;

        /// <summary>
        /// All six lists are created here so that the Add methods and the Count checks in
        /// BuildServerReportsMonitoring never meet a null list.
        /// </summary>
        public PrefomanceMonitoringResultSchema()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_NetworkUsage = new List<SubMonitoringValues>();
            m_HDUseDiskSpace = new List<SubMonitoringValues>();
            m_StartUpServices = new List<SubMonitoringValues>();
            m_ReportedServices = new List<SubMonitoringValues>();
            m_ProcessMonitor = new List<SubMonitoringValues>();
            m_Scripts = new List<SubMonitoringValues>();

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Write-only; the value is truncated to an int when the report is built, so 37.9 is sent
        /// as 37.
        /// </summary>
        public float CpuUse
        {
            set
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                m_iCpuUse = value;
                m_IsDataAvailable = true;
                Log4cplus.DEBUG_LogMessage("Leave");
            }
        }

        /// <summary>
        /// Write-only; reported in the memUsage line and truncated to an int in the same way as
        /// CpuUse.
        /// </summary>
        public float FreeMemory
        {
            set
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                m_iFreeMemory = value;
                m_IsDataAvailable = true;
                Log4cplus.DEBUG_LogMessage("Leave");
            }
        }

        /// <summary>
        /// Write-only; reported in the memRatio line.
        /// </summary>
        public int MemoryRatio
        {
            set
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                m_iMemoryRatio = value;
                m_IsDataAvailable = true;
                Log4cplus.DEBUG_LogMessage("Leave");
            }
        }

        /// <summary>
        /// Each call appends a new entry, so a repeated key name produces a repeated line rather
        /// than replacing the earlier one; the same holds for the other Add methods.
        /// </summary>
        public void AddNetworkUsage(string a_KeyName, string a_value)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            SubMonitoringValues ohSubMonitoringValues = new SubMonitoringValues();
            ohSubMonitoringValues.m_szKeyName = a_KeyName;
            ohSubMonitoringValues.m_szValue = a_value;

            m_NetworkUsage.Add(ohSubMonitoringValues);
            m_IsDataAvailable = true;

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public void AddHDUseDiskSpace(string a_KeyName, string a_value)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            SubMonitoringValues ohSubMonitoringValues = new SubMonitoringValues();
            ohSubMonitoringValues.m_szKeyName = a_KeyName;
            ohSubMonitoringValues.m_szValue = a_value;

            m_HDUseDiskSpace.Add(ohSubMonitoringValues);
            m_IsDataAvailable = true;

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public void AddStartUpServices(string a_KeyName, string a_value)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            SubMonitoringValues ohSubMonitoringValues = new SubMonitoringValues();
            ohSubMonitoringValues.m_szKeyName = a_KeyName;
            ohSubMonitoringValues.m_szValue = a_value;

            m_StartUpServices.Add(ohSubMonitoringValues);
            m_IsDataAvailable = true;

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public void AddReportedServices(string a_KeyName, string a_value)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            SubMonitoringValues ohSubMonitoringValues = new SubMonitoringValues();
            ohSubMonitoringValues.m_szKeyName = a_KeyName;
            ohSubMonitoringValues.m_szValue = a_value;

            m_ReportedServices.Add(ohSubMonitoringValues);
            m_IsDataAvailable = true;

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public void AddProcessMonitor(string a_KeyName, string a_value)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            SubMonitoringValues ohSubMonitoringValues = new SubMonitoringValues();
            ohSubMonitoringValues.m_szKeyName = a_KeyName;
            ohSubMonitoringValues.m_szValue = a_value;

            m_ProcessMonitor.Add(ohSubMonitoringValues);
            m_IsDataAvailable = true;

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Drops everything up to and including the first "cust_" in the key, wherever it occurs,
        /// so "cust_diskcheck" becomes "diskcheck" and "x_cust_y" becomes "y"; a key without it is
        /// kept whole. a_KeyName must not be null, because IndexOf is called on it directly.
        /// </summary>
        public void AddScripts(string a_KeyName, string a_value)
        {
            SubMonitoringValues ohSubMonitoringValues = new SubMonitoringValues();

            string szKeyName = "cust_";
            int index = a_KeyName.IndexOf(szKeyName);
            if (index != -1)
            {
                index += szKeyName.Length;
                a_KeyName = a_KeyName.Substring(index);
            }

            ohSubMonitoringValues.m_szKeyName = a_KeyName;
            ohSubMonitoringValues.m_szValue = a_value;

            m_Scripts.Add(ohSubMonitoringValues);
            m_IsDataAvailable = true;
        }

        /// <summary>
        /// Lets callers skip building a report when no reading has been recorded.
        /// </summary>
        public bool IsDataAvailable
        {
            get
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                Log4cplus.DEBUG_LogMessage("Leave");
                return m_IsDataAvailable;
            }

            set
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                m_IsDataAvailable = true;
                Log4cplus.DEBUG_LogMessage("Leave");
            }
        }

        /// <summary>
        /// Write-only switch, read by BuildServerReportsMonitoring only when the start-up service
        /// list is empty.
        /// </summary>
        public bool StartUpServicesActivated
        {
            set
            {
                m_IsStartUpServicesActivated = value;
            }
        }

        /// <summary>
        /// Every line has the form tag,subtag-or-key,timestamp,value. Groups are written in a fixed
        /// order: CPU, free memory, memory ratio, disks, start-up services, reported services,
        /// processes, network, scripts; within a list group, entries keep their insertion order. An
        /// instance with nothing set returns an empty array.
        /// </summary>
        public string[] BuildServerReportsMonitoring()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            List<string> lsBuf = new List<string>();

            // The explicit cast from the nullable float relies on this null check; the cast
            // truncates toward zero.
            if (m_iCpuUse != null)
            {
                string szBuf = string.Format(
                        "{0},{1},{2},{3}",
                        PERFORMANCE_COMMAND,
                        CPU_USAGE_COMMAND,
                        TimeZoneProperty,
                        (int)m_iCpuUse);

                lsBuf.Add(szBuf);
            }

            if (m_iFreeMemory != null)
            {
                string szBuf = string.Format(
                        "{0},{1},{2},{3}",
                        PERFORMANCE_COMMAND,
                        MEMORY_USAGE_COMMAND,
                        TimeZoneProperty,
                        (int)m_iFreeMemory);

                lsBuf.Add(szBuf);
            }

            if (m_iMemoryRatio != null)
            {
                string szBuf = string.Format(
                        "{0},{1},{2},{3}",
                        PERFORMANCE_COMMAND,
                        MEMORY_RATIO_COMMAND,
                        TimeZoneProperty,
                        (int)m_iMemoryRatio);

                lsBuf.Add(szBuf);
            }

            // Disk entries share the performance tag, with the entry key taking the sub-tag slot.
            if (m_HDUseDiskSpace.Count > 0)
            {
                foreach (SubMonitoringValues ohSubMonitoringValues in m_HDUseDiskSpace)
                {
                    string szBuf = string.Format(
                            "{0},{1},{2},{3}",
                            PERFORMANCE_COMMAND,
                            ohSubMonitoringValues.m_szKeyName,
                            TimeZoneProperty,
                            ohSubMonitoringValues.m_szValue);

                    lsBuf.Add(szBuf);
                }
            }

            // All start-up services are folded into a single line with a 0 flag, e.g. entries
            // (svcA, Running) and (svcB, Stopped) give "services,AutoStart,<timestamp>,0,svcA -
            // Running;svcB - Stopped;" with a trailing semicolon; the else branch writes flag 1
            // and no list.
            if (m_StartUpServices.Count > 0)
            {
                StringBuilder sbServices = new StringBuilder();

                foreach (SubMonitoringValues ohSubMonitoringValues in m_StartUpServices)
                {
                    sbServices.Append(string.Format("{0} - {1};", ohSubMonitoringValues.m_szKeyName, ohSubMonitoringValues.m_szValue));
                }

                string szBuf = string.Format(
                            "{0},{1},{2},0,{3}",
                            SERVICES_COMMAND,
                            AUTO_START_SERVICES_COMMAND,
                            TimeZoneProperty,
                            sbServices.ToString());

                lsBuf.Add(szBuf);
            }
            else if (m_IsStartUpServicesActivated)
            {
                // send this marker because there is no StartUp Services Reported
                string szBuf = string.Format(
                                "{0},{1},{2},1",
                                SERVICES_COMMAND,
                                AUTO_START_SERVICES_COMMAND,
                                TimeZoneProperty);
                lsBuf.Add(szBuf);
            }

            // Unlike start-up services, each reported service gets its own line.
            if (m_ReportedServices.Count > 0)
            {
                foreach (SubMonitoringValues ohSubMonitoringValues in m_ReportedServices)
                {
                    string szBuf = string.Format(
                            "{0},{1},{2},{3}",
                            SERVICES_COMMAND,
                            ohSubMonitoringValues.m_szKeyName,
                            TimeZoneProperty,
                            ohSubMonitoringValues.m_szValue);

                    lsBuf.Add(szBuf);
                }
            }

            if (m_ProcessMonitor.Count > 0)
            {
                foreach (SubMonitoringValues ohSubMonitoringValues in m_ProcessMonitor)
                {
                    string szBuf = string.Format(
                            "{0},{1},{2},{3}",
                            PROCESSES_COMMAND,
                            ohSubMonitoringValues.m_szKeyName,
                            TimeZoneProperty,
                            ohSubMonitoringValues.m_szValue);

                    lsBuf.Add(szBuf);
                }
            }

            if (m_NetworkUsage.Count > 0)
            {
                foreach (SubMonitoringValues ohSubMonitoringValues in m_NetworkUsage)
                {
                    string szBuf = string.Format(
                            "{0},{1},{2},{3}",
                            NETWORK_ACTIVITY_COMMAND,
                            ohSubMonitoringValues.m_szKeyName,
                            TimeZoneProperty,
                            ohSubMonitoringValues.m_szValue);

                    lsBuf.Add(szBuf);
                }
            }

            // Script keys arrive here already stripped of their "cust_" prefix by AddScripts.
            if (m_Scripts.Count > 0)
            {
                foreach (SubMonitoringValues ohSubMonitoringValues in m_Scripts)
                {
                    string szBuf = string.Format(
                            "{0},{1},{2},{3}",
                            SCRIPT_COMMAND,
                            ohSubMonitoringValues.m_szKeyName,
                            TimeZoneProperty,
                            ohSubMonitoringValues.m_szValue);

                    lsBuf.Add(szBuf);
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lsBuf.ToArray();
        }

        /// <summary>
        /// Calls BuildServerReportsMonitoring and joins its lines with CRLF between them and none
        /// after the last, so lines a, b, c give "a\r\nb\r\nc" and an empty result gives an empty
        /// string.
        /// </summary>
        public string BuildReportsMonitoringBuffer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            String[] szReportsMonitoring = null;
            StringBuilder sbServices = null;
            sbServices = new StringBuilder();
            szReportsMonitoring = BuildServerReportsMonitoring();

            for (int i = 0; i < szReportsMonitoring.Length; ++i)
            {
                string szBuf = szReportsMonitoring[i];
                sbServices.Append(szBuf);
                if ((i + 1) < szReportsMonitoring.Length)
                {
                    sbServices.Append("\r\n");
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return sbServices.ToString();
        }

        // time zone
        protected string TimeZoneProperty
        {
            get
            {
                // Computed anew on every read, so lines built in one call can carry different
                // seconds if the clock ticks between them. The result is local time as
                // day-month-year hour:minute:second followed by the UTC offset.
                DateTime DateTimeProperty = DateTime.Now;

                // The offset is taken for the current instant, so it reflects whatever daylight
                // saving is in effect now.
                TimeSpan currentTimeSpan = TimeZone.CurrentTimeZone.GetUtcOffset(DateTimeProperty);

                string szBuf = null;
                if (currentTimeSpan.Hours >= 0)
                {
                    // The plus sign is added by hand for non-negative offsets, so +5:30 gives
                    // "+0530" and zero gives "+0000"; the 00 format only pads, so the year is
                    // printed in full.
                    szBuf = string.Format("{0:00}-{1:00}-{2:00} {3:00}:{4:00}:{5:00} +{6:00}{7:00}",
                        DateTimeProperty.Day,
                        DateTimeProperty.Month,
                        DateTimeProperty.Year,
                        DateTimeProperty.Hour,
                        DateTimeProperty.Minute,
                        DateTimeProperty.Second,
                        currentTimeSpan.Hours,
                        currentTimeSpan.Minutes);
                }
                else
                {
                    // For negative offsets the minus sign comes from Hours itself, and Minutes is
                    // negative too, so Math.Abs stops a second minus: -3:30 gives Hours -3 and
                    // Minutes -30, written "-0330".
                    szBuf = string.Format("{0:00}-{1:00}-{2:00} {3:00}:{4:00}:{5:00} {6:00}{7:00}",
                        DateTimeProperty.Day,
                        DateTimeProperty.Month,
                        DateTimeProperty.Year,
                        DateTimeProperty.Hour,
                        DateTimeProperty.Minute,
                        DateTimeProperty.Second,
                        currentTimeSpan.Hours,
                        Math.Abs(currentTimeSpan.Minutes));
                }
                return szBuf;
            }
        }


    }
}
