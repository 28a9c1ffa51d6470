/*
 * Asks the agent to reset its worker by notifying the given handler with
 * SAHW_RESET_AGENT_WORKER_EVENT, returning true unless Notify throws. Any exception is logged and
 * turns the result into false.
 */
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using System.Runtime.InteropServices;

namespace FenbeRex.AgentObjectsManager.Helpers
{
    internal class ShoutDownWorkerHelper
    {
        #region Public Methods

        public bool ShutdownWorker(Handler a_pHandler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            object pResultData = null;
            bool bRetVal = true;

            try
            {
                /* notify agaoint start to shut down */
                Log4cplus.INFO_LogMessage(string.Format("Info: Agent need to reset itself"));

                a_pHandler.Notify(eSAHWEventID.SAHW_RESET_AGENT_WORKER_EVENT, ref pResultData);
            }
            catch (Exception e)
            {
                // Marshal.GetLastWin32Error reports the last error set by a platform call with
                // SetLastError, so the logged code need not relate to this exception.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), e.Message));

                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        #endregion
    }
}
