/*
 * Writes the received agent data, logged as the target agent version, to the persistent log, then
 * hands the element to a visitor. A failed or throwing visit is logged and returns false; entry
 * and exit are logged outside the try, so both appear on every path.
 */
using System;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Runtime.InteropServices;

namespace FenbeRex.AgentWorker.Visitors
{
    public class UpgradeRequestVisitor : AgentElementFunctinality, FenbeRex.AgentWorker.Visitors.AgentElement
    {
        public UpgradeRequestVisitor()
        {
            DeviceName = "AgentUpgrade";
        }

        public Boolean accept(AgentVisitor visitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Boolean stRes = true;
            try
            {
                // Logged before the visit, so the target version is recorded even if the visit
                // fails.
                Log4cplus.Persistent_LogMessage(String.Format("Recieved target Fenberex Agent Version:{0}", m_pAgentData));
                stRes = visitor.Visit(this);
                if (!stRes)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed in Upgrade visitor"));
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                stRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return stRes;
        }
    }
}
