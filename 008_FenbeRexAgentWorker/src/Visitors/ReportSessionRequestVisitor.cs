/*
 * Hands the element to a visitor without preparing any data of its own, logging entry, exit and a
 * failed visit. An exception from the visit is logged and turned into a false result, and the exit
 * line is then not written.
 */
using System;
using FenbeRex.AgentWorker.Network;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Runtime.InteropServices;

namespace FenbeRex.AgentWorker.Visitors
{
    public class ReportSessionRequestVisitor : AgentElementFunctinality, FenbeRex.AgentWorker.Visitors.AgentElement
    {
        #region Memebers
        /// <summary>
        /// Static and public, so one flag is shared by all instances and by other code; it starts
        /// true.
        /// </summary>
        public static Boolean m_bFirstRunSessionDelivered = true;
        #endregion
        public ReportSessionRequestVisitor()
        {
            DeviceName = "ReportSessions";
        }

        public Boolean accept(AgentVisitor visitor)
        {

            Boolean stRes = true;
            try
            {

                Log4cplus.DEBUG_LogMessage("Enter");
                //Send Report session
                stRes = visitor.Visit(this);
                if (!stRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to activate Visit");
                }
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                stRes = false;
            }
            return stRes;
        }
    }
}
