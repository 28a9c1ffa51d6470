/*
 * Dispatches the patch-management element to the visitor as is, so any payload stays raw in
 * AgentData. It returns the visitor's result, or false when the visit throws.
 */
using FenbeRex.AgentWorker.Network;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;

namespace FenbeRex.AgentWorker.VisitorsRequests
{
    public class PatchManagementVisitor : Visitors.AgentElementFunctinality, Visitors.AgentElement
    {
        public PatchManagementVisitor()
        {
            DeviceName = "PatchManagement";
        }

        public bool accept(Visitors.AgentVisitor visitor)
        {
            bool bRes = true;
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
