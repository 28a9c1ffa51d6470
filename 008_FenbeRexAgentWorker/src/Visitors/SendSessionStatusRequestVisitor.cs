/*
 * Hands the element to a visitor and turns a failed or throwing visit into a logged false result.
 * Init separately stores a timer passed in by the caller in a private field.
 */
using System;
using FenbeRex.AgentWorker.Network;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Runtime.InteropServices;
using System.Threading;

namespace FenbeRex.AgentWorker.Visitors
{
    public class SendSessionStatusRequestVisitor : AgentElementFunctinality, FenbeRex.AgentWorker.Visitors.AgentElement
    {
        #region Memebers
        /// <summary>
        /// Static and public, so one flag, starting true, is shared across all instances.
        /// </summary>
        public static Boolean m_bFirstRunSessionData = true;
        /// <summary>
        /// Holds only the reference given to Init; it stays null until Init is called.
        /// </summary>
        private Timer m_ReportSessionTimer;
        #endregion
        public SendSessionStatusRequestVisitor()
        {
            // Same device name as ReportSessionRequestVisitor, "ReportSessions".
            DeviceName = "ReportSessions";
        }

        public Boolean accept(AgentVisitor visitor)
        {
            Boolean bRes = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                bRes = visitor.Visit(this);
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to activate Visit");
                }
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                bRes = false;
            }

            return bRes;
        }


        public Boolean Init(Timer ReportSessionTimer)
        {
            Boolean bRes = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                m_ReportSessionTimer = ReportSessionTimer;
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), e.Message));
                bRes = false;
            }

            // Logged after the try, so it appears even when the store threw, unlike accept, where
            // an exception skips the Leave line.
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }
    }
}
