/*
 * Connects a device to the handler installed as AiHandler. Init runs the base device setup,
 * requires that handler to be present, and registers this object for two event IDs. StatusChanged
 * later checks that the handler still exists and is installed, then passes SAHW_SEND_TO_AI data to
 * the handler's InvokeAction. Any other opcode is logged and clears the caller's data.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Devices.AI
{
    internal class AiDevice : DeviceBase, IObserver
    {
        #region Public Methods
        /// <summary>
        /// Init the device and register it on the AI handler events
        /// </summary>
        /// <returns>Status</returns>
        public override eSAEnumerationsError Init(FenbeRex.ZendaNex.AgentConfiguration.DeviceConfig a_DeviceConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // Default return value
            eSAEnumerationsError eRetStatus = eSAEnumerationsError.SAHW_NO_ERR;
            // Base setup runs first. If it returns an error, that code is returned and nothing is
            // registered.
            eRetStatus = base.Init(a_DeviceConfig);
            if (eRetStatus != eSAEnumerationsError.SAHW_NO_ERR)
            {
                return eRetStatus;
            }
            // A missing handler is reported as SAHW_ERR_CANT_FIND_HANDLER, and the Leave log entry
            // is skipped.
            if (m_HandlerListInstalled.ContainsKey("AiHandler") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Failed to find handler: {0}", "AiHandler"));
                eRetStatus = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                return eRetStatus;
            }
            // Both events are registered, but StatusChanged acts only on SAHW_SEND_TO_AI; a
            // reassigned event reaches the unknown-opcode branch.
            m_HandlerListInstalled["AiHandler"].Register(this, FenbeRex.BelveRex.eSAHWEventID.SAHW_SEND_TO_AI);
            m_HandlerListInstalled["AiHandler"].Register(this, FenbeRex.BelveRex.eSAHWEventID.AI_MACHINE_ID_REASSIGNED);

            Log4cplus.DEBUG_LogMessage("Leave");

            return eRetStatus;
        }

        public override void StatusChanged(AgentDeviceDefinitions iStatus, FenbeRex.BelveRex.eSAHWEventID iOpcode, ref object pData)
        {
            object pResultData = null;

            // Each guard returns without touching pData, so the caller's data is kept when the
            // handler is missing or not installed.
            if (this.m_HandlerListInstalled == null)
            {
                Log4cplus.ERROR_LogMessage("The handler is null");
                return;
            }

            if (this.m_HandlerListInstalled.ContainsKey("AiHandler") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Failed to find handler: {0}", "AiHandler"));
                return;
            }

            if (this.m_HandlerListInstalled["AiHandler"].IsInstalled() != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.ERROR_LogMessage("The handler is not initialized");
                return;
            }

            if (iOpcode == eSAHWEventID.SAHW_SEND_TO_AI)
            {
                // the result data and the return value are not used
                m_HandlerListInstalled["AiHandler"].InvokeAction(iOpcode, pData, ref pResultData);
                return;
            }

            // Enum.GetName gives null for a value outside eSAHWEventID, which formats as an empty
            // name. pData is then set to null through the ref parameter, so the caller sees null.
            Log4cplus.ERROR_LogMessage(String.Format("Error: Unknown opcode for this device {0}", Enum.GetName(typeof(eSAHWEventID), (eSAHWEventID)iOpcode)));
            pData = null;
        }

        #endregion
    }
}
