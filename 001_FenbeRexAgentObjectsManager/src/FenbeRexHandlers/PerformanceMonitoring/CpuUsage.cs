using System;
using System.Diagnostics;

using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.PerformanceMonitoring
{
    /// <summary>
    /// The processor load between two samples, from the processor time of all the processes: the
    /// time they used since the last sample over the time that passed on all the processors. The
    /// performance monitoring uses it where the "Processor" performance counter is missing.
    /// </summary>
    public class CpuUsage
    {
        protected TimeSpan m_tsLastProcessorTime;
        protected DateTime m_dtLastSample;

        /// <summary>
        /// Takes the first sample, which the next SampleCpuAPI measures from.
        /// </summary>
        public bool Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            try
            {
                m_dtLastSample = DateTime.UtcNow;
                m_tsLastProcessorTime = GetTotalProcessorTime();
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Failed to sample the processor time, System Description {0}", ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// a_dCpuUsage is the load in percent (0 to 100) since the last sample; this sample is the
        /// start of the next one.
        /// </summary>
        public bool SampleCpuAPI(ref double a_dCpuUsage)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            try
            {
                DateTime dtSample = DateTime.UtcNow;
                TimeSpan tsProcessorTime = GetTotalProcessorTime();
                double dElapsed = (dtSample - m_dtLastSample).TotalMilliseconds * Environment.ProcessorCount;
                // Processes that ended since the last sample take their time with them, so the
                // difference can fall below 0.
                a_dCpuUsage = dElapsed <= 0 ? 0 : Math.Max(0, Math.Min(100, 100 * (tsProcessorTime - m_tsLastProcessorTime).TotalMilliseconds / dElapsed));
                m_dtLastSample = dtSample;
                m_tsLastProcessorTime = tsProcessorTime;
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Failed to sample the processor time, System Description {0}", ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// The processes this account may not read are left out.
        /// </summary>
        protected TimeSpan GetTotalProcessorTime()
        {
            TimeSpan tsTotal = TimeSpan.Zero;
            foreach (Process oProcess in Process.GetProcesses())
            {
                using (oProcess)
                {
                    try
                    {
                        tsTotal += oProcess.TotalProcessorTime;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return tsTotal;
        }
    }
}
