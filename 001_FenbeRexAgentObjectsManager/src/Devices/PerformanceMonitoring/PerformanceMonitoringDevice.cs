/*
 * Connects performance-monitoring events to the handler stored under the key
 * "PerformanceMonitoringHandler". Init finishes the base setup and then subscribes this device to
 * two event IDs on that handler. StatusChanged later passes each event it receives to the same
 * handler's InvokeAction. Both methods look the handler up in the inherited m_HandlerListInstalled
 * map, and errors are reported through return codes and log lines rather than exceptions.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.SAEmbeddedServicesInstallationUtility;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Devices.PerformanceMonitoring
{
    public class PerformanceMonitoringDevice : DeviceBase, IObserver
    {
        #region Overrides
        /// <summary>
        /// 
        /// Init Performance Monitoring
        /// 
        /// Will register for PerformanceMonitoring resource
        /// </summary>
        /// <param name="a_DeviceConfig"></param>
        /// <returns></returns>
        public override eSAEnumerationsError Init(FenbeRex.ZendaNex.AgentConfiguration.DeviceConfig a_DeviceConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError l_RetVal = eSAEnumerationsError.SAHW_ERR_INTERNAL;

            // The base setup runs first; any error it returns is passed back unchanged, and no
            // subscription is made.
            l_RetVal = base.Init(a_DeviceConfig);
            if (l_RetVal != eSAEnumerationsError.SAHW_NO_ERR)
            {
                return l_RetVal;
            }

            // A missing handler is a hard failure here with its own error code, whereas
            // StatusChanged only writes a debug line for the same case and returns.
            if (false == m_HandlerListInstalled.ContainsKey("PerformanceMonitoringHandler"))
            {
                Log4cplus.ERROR_LogMessage(String.Format("Failed to find handler: {0}", "PerformanceMonitoringHandler"));
                l_RetVal = eSAEnumerationsError.SAHW_ERR_INIT_PERFORMANCE_MONITORING_HANDLER;
                return l_RetVal;
            }

            // Subscribes to both the enable-status-code and performance-monitoring events.
            // StatusChanged does not filter by opcode, so both reach InvokeAction.
            m_HandlerListInstalled["PerformanceMonitoringHandler"].Register(this, eSAHWEventID.SAHW_ENABLE_STATUS_CODE);
            m_HandlerListInstalled["PerformanceMonitoringHandler"].Register(this, eSAHWEventID.SAHW_MONITORING_PERFORMANCE);
            Log4cplus.DEBUG_LogMessage("Leave");
            // This is reached only when base.Init returned SAHW_NO_ERR, so that is the value
            // returned.
            return l_RetVal;
        }

        /// <summary>
        /// Handle state changes that PerformanceMonitoringDevice listens to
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

            if (false == m_HandlerListInstalled.ContainsKey("PerformanceMonitoringHandler"))
            {
                Log4cplus.DEBUG_LogMessage(String.Format("Handler {0} Not Found", "PerformanceMonitoringHandler"));
                return;
            }
            l_Handler = m_HandlerListInstalled["PerformanceMonitoringHandler"];
            // If the handler reports it is not installed, it is initialised here on demand; if
            // that Init fails, the event is dropped after logging.
            l_RetVal = l_Handler.IsInstalled();
            if (l_RetVal != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.DEBUG_LogMessage(String.Format("{0} Is Not Installed", "PerformanceMonitoringHandler"));
                l_RetVal = l_Handler.Init();
                if (l_RetVal != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error In Init {0} Error: {1}", "PerformanceMonitoringHandler", Enum.GetName(typeof(eSAEnumerationsError), l_RetVal)));
                    return;
                }
            }

            // The opcode and payload are passed through unchanged. l_RetData is filled by the
            // handler but not used afterwards, and a failure is only logged, never reported to the
            // caller.
            l_RetVal = l_Handler.InvokeAction(iOpcode, pData, ref l_RetData);

            if (l_RetVal != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error In InvokeAction of  {0} Error: {1}", "PerformanceMonitoringHandler", Enum.GetName(typeof(eSAEnumerationsError), l_RetVal)));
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
