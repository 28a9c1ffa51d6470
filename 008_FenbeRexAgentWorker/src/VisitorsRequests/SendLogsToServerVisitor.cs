/*
 * Hands the log-sending element to the visitor without reading the payload. It returns the
 * visitor's result, or false after logging an exception.
 */
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;

namespace FenbeRex.AgentWorker.VisitorsRequests
{
    public class SendLogsToServerVisitor : Visitors.AgentElementFunctinality, Visitors.AgentElement
    {
        public SendLogsToServerVisitor()
        {
            DeviceName = "SendAgentLogFiles";
        }

        public bool accept(Visitors.AgentVisitor visitor)
        {
            bool bRes = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                // The visitor chooses this overload from this class's type.
                bRes = visitor.Visit(this);
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to activate Visit");
                }
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}",
                    System.Runtime.InteropServices.Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }

            return bRes;
        }
    }
}
