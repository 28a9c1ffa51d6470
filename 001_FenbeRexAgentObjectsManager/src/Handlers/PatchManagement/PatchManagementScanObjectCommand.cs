/*
 * Holds the inputs and outcome of one patch-management scan request as settable properties over
 * protected fields, so subclasses can reach the state directly. Nothing here runs a scan or
 * changes values by itself; callers fill in and read the fields.
 */
using System;
using System.Threading;
using FenbeRex.ZendaNex.Error;
using Newtonsoft.Json.Linq;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement
{
    public class PatchManagementScanObjectCommand
    {
        protected bool m_bUnInitializedPatchManagement;
        /// <summary>
        /// Null until a caller assigns one; this class never creates, waits on or signals the
        /// event.
        /// </summary>
        protected AutoResetEvent m_CustomCompletedWaitEvent;
        protected Error m_CustomScanResult;
        protected TimeSpan m_tsScanDuration;
        /// <summary>
        /// PolicyId reads -1 until something sets it, which keeps an unset id distinct from 0.
        /// </summary>
        protected int m_iPolicyId = -1;
        protected string m_szUserName;
        /// <summary>
        /// Only stored here; nothing in this class counts it down.
        /// </summary>
        protected int m_iRetryLeftCount;
        /// <summary>
        /// Starts at DateTime.MinValue, so StartScanOperation gives that value until a start time
        /// is assigned.
        /// </summary>
        protected DateTime m_dtStartScanOperation = DateTime.MinValue;
        protected string m_szStartScheduleDateTime;
        protected int m_iPolicyManualEventId;
        protected bool m_bFullScan;

        public PatchManagementScanObjectCommand()
        {
            m_bUnInitializedPatchManagement = false;
        }

        public bool UnInitializedPatchManagement
        {
            get { return m_bUnInitializedPatchManagement; }
            set { m_bUnInitializedPatchManagement = value; }
        }

        public AutoResetEvent CustomCompletedWaitEvent
        {
            get { return m_CustomCompletedWaitEvent; }
            set { m_CustomCompletedWaitEvent = value; }
        }

        public Error CustomScanResult
        {
            get
            {
                // With no result set, each read builds a fresh Error that is not stored, so
                // changes made to the returned object are lost. Setting null brings back this
                // behaviour.
                if (m_CustomScanResult == null)
                    return new Error();

                return m_CustomScanResult;
            }

            set { m_CustomScanResult = value; }
        }

        public TimeSpan tsScanDuration
        {
            get { return m_tsScanDuration; }
            set { m_tsScanDuration = value; }
        }

        public int PolicyId
        {
            get { return m_iPolicyId; }
            set { m_iPolicyId = value; }
        }

        public string UserName
        {
            get { return m_szUserName; }
            set { m_szUserName = value; }
        }

        public int RetryLeftCount
        {
            get { return m_iRetryLeftCount; }
            set { m_iRetryLeftCount = value; }
        }

        public DateTime StartScanOperation
        {
            get { return m_dtStartScanOperation; }
            set { m_dtStartScanOperation = value; }
        }

        public string StartScheduleDateTime
        {
            get { return m_szStartScheduleDateTime; }
            set { m_szStartScheduleDateTime = value; }
        }

        public int PolicyManualEventId
        {
            get { return m_iPolicyManualEventId; }
            set { m_iPolicyManualEventId = value; }
        }

        public bool FullScan
        {
            get { return m_bFullScan; }
            set { m_bFullScan = value; }
        }
    }
}
