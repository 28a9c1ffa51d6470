/*
 * Passes the run-executable element to the visitor with its payload untouched. The visitor's
 * result is returned, and exceptions are logged and reported as false.
 */
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;

namespace FenbeRex.AgentWorker.VisitorsRequests
{
    public class RunExecutableCommandVisitor : Visitors.AgentElementFunctinality, Visitors.AgentElement
    {
        public RunExecutableCommandVisitor()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            DeviceName = "RunExecutableCommand";
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public bool accept(Visitors.AgentVisitor visitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                bRes = visitor.Visit(this);
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to activate Visit");
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}",
                    System.Runtime.InteropServices.Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            // This log sits outside the try block, so it appears on both success and failure.
            Log4cplus.DEBUG_LogMessage("Leave");
            return (bRes);
        }

    }
}
