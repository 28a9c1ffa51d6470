/*
 * Passes this element to the visitor and returns false if the visit fails. There is no try/catch,
 * so exceptions from Visit reach the caller.
 */
using FenbeRex.AgentWorker.Common;
using FenbeRex.AgentWorker.Network;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentWorker.VisitorsRequests
{
    public class UpdateAccountIdVisitor : Visitors.AgentElementFunctinality, Visitors.AgentElement
    {
        private string ServerRedirectDelimiter = $",{eServerRequests.updateAccountId}";

        public UpdateAccountIdVisitor()
        {
            // This uses the same device name as ForceFlipToFenbeRexServer.
            DeviceName = "ServerRedirecting";
        }


        public bool accept(Visitors.AgentVisitor visitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            var bRes = true;
            if (!visitor.Visit(this))
            {
                Log4cplus.ERROR_LogMessage("Error: Failed to activate visit UpdateAccountIdVisitor");
                bRes = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }
    }
}
