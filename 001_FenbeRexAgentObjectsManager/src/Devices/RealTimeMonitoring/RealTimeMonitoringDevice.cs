/*
 * Routes real-time-monitoring inventory-change events to the handler stored under
 * "RTMonitoringHandler". Init finishes the base setup and subscribes this device to the single
 * event ID SAHW_RT_MONITORING_CHANGED_REQ_INVENTORY. StatusChanged accepts only that opcode, makes
 * sure the handler is installed, and passes the payload to its InvokeAction. Failures in Init come
 * back as error codes; StatusChanged returns nothing, so its problems show only in the log.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.SAEmbeddedServicesInstallationUtility;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Devices.RealTimeMonitoring
{
    class RealTimeMonitoringDevice : DeviceBase, IObserver
    {
        #region Overrides
        /// <summary>
        /// 
        /// Init Real Time Monitoring
        /// 
        /// Will register for RealTimeMonitoring resource
        /// </summary>
        /// <param name="a_DeviceConfig"></param>
        /// <returns></returns>
        public override eSAEnumerationsError Init(FenbeRex.ZendaNex.AgentConfiguration.DeviceConfig a_DeviceConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError l_RetVal = eSAEnumerationsError.SAHW_ERR_INTERNAL;

            // Any error from the base setup is returned as is, before the handler is looked up or
            // registered.
            l_RetVal = base.Init(a_DeviceConfig);
            if (l_RetVal != eSAEnumerationsError.SAHW_NO_ERR)
            {
                return l_RetVal;
            }

            if (false == m_HandlerListInstalled.ContainsKey("RTMonitoringHandler"))
            {
                Log4cplus.ERROR_LogMessage(String.Format("Failed to find handler: {0}", "RTMonitoringHandler"));
                // Without this handler the device has nothing to forward to, so Init fails with
                // the real-time-monitoring error code.
                l_RetVal = eSAEnumerationsError.SAHW_ERR_INIT_REAL_TIME_MONITORING_HANDLER;
                return l_RetVal;
            }

            // Only one event ID is subscribed, and StatusChanged below matches this by rejecting
            // every other opcode.
            m_HandlerListInstalled["RTMonitoringHandler"].Register(this, eSAHWEventID.SAHW_RT_MONITORING_CHANGED_REQ_INVENTORY);
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_RetVal;
        }

        /// <summary>
        /// Handle state changes that RealTimeMonitoringDevice listens to
        /// </summary>
        /// <param name="iStatus"></param>
        /// <param name="iOpcode"></param>
        /// <param name="pData"></param>
        public override void StatusChanged(AgentDeviceDefinitions iStatus, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            IHandler l_Handler = null;
            eSAEnumerationsError l_RetVal = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            object l_RetData = null;
            // Rejects opcodes other than the one subscribed in Init; such calls are logged as
            // errors and ignored.
            if (iOpcode != eSAHWEventID.SAHW_RT_MONITORING_CHANGED_REQ_INVENTORY)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Unsupported iOpcode for this device: {0}", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                return;
            }
            if (false == m_HandlerListInstalled.ContainsKey("RTMonitoringHandler"))
            {
                Log4cplus.DEBUG_LogMessage(String.Format("Handler {0} Not Found", "RTMonitoringHandler"));
                return;
            }
            l_Handler = m_HandlerListInstalled["RTMonitoringHandler"];
            // If the handler is not installed, it is initialised here on first use; a failing Init
            // ends the call without invoking the action.
            l_RetVal = l_Handler.IsInstalled();
            if (l_RetVal != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.DEBUG_LogMessage(String.Format("{0} Is Not Installed", "RTMonitoringHandler"));
                l_RetVal = l_Handler.Init();
                if (l_RetVal != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error In Init {0} Error: {1}", "RTMonitoringHandler", Enum.GetName(typeof(eSAEnumerationsError), l_RetVal)));
                    return;
                }
            }

            // l_RetData receives the handler's output but is discarded, and a failing result is
            // only logged.
            l_RetVal = l_Handler.InvokeAction(iOpcode, pData, ref l_RetData);
            if (l_RetVal != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error In InvokeAction of  {0} Error: {1}", "RTMonitoringHandler", Enum.GetName(typeof(eSAEnumerationsError), l_RetVal)));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #region IObserver Implementation


        /// <summary>
        /// implements IObserver
        /// currently not implemented
        /// </summary>
        public void Notify(long DeviceId, eSAHWEventID iOpcode, object pData)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
        #endregion



    }
}
