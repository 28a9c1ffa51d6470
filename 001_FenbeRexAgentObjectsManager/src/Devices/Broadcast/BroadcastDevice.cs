/*
 * Receives broadcast events through StatusChanged and passes them to the handler stored under
 * "PopUpLauncherHandler" in the m_HandlerListInstalled dictionary inherited from DeviceBase.
 * StatusChanged first checks IsInstalled before invoking that handler. If the check fails it calls
 * the handler's Init, and it skips the invoke when Init also fails. Init runs only the base
 * initialisation and registers nothing with the handler. GetHandlerObject applies the same
 * lookup-and-init check to any handler name and reports the outcome as a bool.
 */
using System;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Devices.Broadcast
{
	//
	// BroadcastDevice
	// This device is used to receive broadcast launching commands.
	//
	internal class BroadcastDevice : DeviceBase, IObserver
	{
		public override eSAEnumerationsError Init(DeviceConfig a_DeviceConfig)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

            // The base result is returned unchanged, so any failure code from DeviceBase.Init
            // reaches the caller as is.
            eSAEnumerationsError e_Err = base.Init(a_DeviceConfig);

			Log4cplus.DEBUG_LogMessage("Leave");
			return e_Err;
		}

		public override void StatusChanged(AgentDeviceDefinitions iStatus, eSAHWEventID iOpcode, ref object pData)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

            IHandler i_AssignedHandler = null;
            object i_pResultObject = null;
            eSAEnumerationsError i_Error;
            bool b_HandlerReady = true;

            // Only the SAHW_BROADCAT opcode is handled; every other opcode is logged as
            // unsupported and dropped.
            if (iOpcode == eSAHWEventID.SAHW_BROADCAT)
            {
                Log4cplus.DEBUG_LogMessage("Get pop up launcher event");
                // A missing handler sets i_Error only locally and ends the call without invoking
                // anything; since the method returns void, that code does not reach the caller.
                if (!m_HandlerListInstalled.ContainsKey("PopUpLauncherHandler"))
                {
                    i_Error = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                }
                else
                {
                    i_AssignedHandler = m_HandlerListInstalled["PopUpLauncherHandler"];

                    // Any result other than SAHW_NO_ERR from IsInstalled counts as not installed
                    // and triggers one Init attempt; b_HandlerReady stays true when either call
                    // succeeds.
                    i_Error = i_AssignedHandler.IsInstalled();
                    if (i_Error != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        i_Error = i_AssignedHandler.Init();
                        if (i_Error != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            //no further action.
                            b_HandlerReady = false;
                        }
                    }

                    if (b_HandlerReady)
                    {
                        // pData is forwarded by value, so the handler cannot reassign the caller's
                        // ref argument; a failed invoke is only logged.
                        i_Error = i_AssignedHandler.InvokeAction(iOpcode, pData, ref i_pResultObject);
                        if (i_Error != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error In InvokeAction of  {0} Error: {1}", "PopUpLauncherHandler", Enum.GetName(typeof(eSAEnumerationsError), i_Error)));
                        }
                    }
                }
            }
            else
            {
                //unknown operation - handling
                Log4cplus.ERROR_LogMessage(string.Format("Unsupported iOpcode for this device: {0}", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return;
		}
		
		public void Notify(long DeviceId, eSAHWEventID iOpcode, object pData)
		{
			throw new Exception("The method or operation is not implemented.");
		}

        /// <summary>
        /// Returns true when a_szHandlerName is in m_HandlerListInstalled and the handler is
        /// installed or its Init succeeds. A missing name gives false with a_pHandler null. A
        /// failed Init gives false but leaves the found handler in a_pHandler, so callers must test
        /// the bool, not null.
        /// </summary>
        protected bool GetHandlerObject(string a_szHandlerName, out IHandler a_pHandler)
        {
            bool b_RetVal = true;
            a_pHandler = null;

            eSAEnumerationsError e_Err = eSAEnumerationsError.SAHW_NO_ERR;
            Log4cplus.DEBUG_LogMessage("Enter");

            if (!m_HandlerListInstalled.ContainsKey(a_szHandlerName))
            {
                Log4cplus.DEBUG_LogMessage(string.Format("Handler {0} Not Found", a_szHandlerName));
                b_RetVal = false;
            }
            else
            {
                a_pHandler = m_HandlerListInstalled[a_szHandlerName];
                e_Err = a_pHandler.IsInstalled();
                if (e_Err != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    //try to check if we can init handler
                    Log4cplus.DEBUG_LogMessage(string.Format("{0} Is Not Installed", a_szHandlerName));

                    e_Err = a_pHandler.Init();
                    if (e_Err != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error In Init {0} Error: {1}", a_szHandlerName, Enum.GetName(typeof(eSAEnumerationsError), e_Err)));
                        b_RetVal = false;
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return b_RetVal;
        }
	}
}
