/*
 * Runs agent upgrades by forwarding SAHW_AGENT_UPGRADE events to the handler stored under
 * "AgentUpgradeHandler" in the inherited m_HandlerListInstalled dictionary. Init must succeed
 * first. After DeviceBase.Init, it requires that handler and registers this device with it for
 * four event IDs, including SAHW_AGENT_UPGRADE and the MSI status request. StatusChanged re-checks
 * the handler on each upgrade event and initialises it if IsInstalled fails. It logs each failure
 * step at INFO or ERROR level. The explicit IObserver.Notify wraps a call to the class's Notify
 * with Enter and Leave logs.
 */
using System;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Devices.Upgrade
{
    internal class UpgradeDevice : DeviceBase, IObserver
    {
        //
        // IDevice implementation :
        //
        #region -=IDevice implementation methods=-
        public override eSAEnumerationsError Init(DeviceConfig a_DeviceConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError e_Err = eSAEnumerationsError.SAHW_NO_ERR;

            // Any base failure is returned before the handler lookup, leaving no registrations in
            // place.
            e_Err = base.Init(a_DeviceConfig);
            if (e_Err != eSAEnumerationsError.SAHW_NO_ERR)
            {
                return e_Err;
            }

            if (!m_HandlerListInstalled.ContainsKey("AgentUpgradeHandler") )
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to find handler: {0}", "AgentUpgradeHandler"));
                e_Err = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                return e_Err;
            }
            // Of the four registered events, only SAHW_AGENT_UPGRADE is acted on by StatusChanged;
            // the other three are logged as unsupported if they reach that method.
            m_HandlerListInstalled["AgentUpgradeHandler"].Register (this, eSAHWEventID.SA_INITIALIZED);
            m_HandlerListInstalled["AgentUpgradeHandler"].Register (this, eSAHWEventID.SAHW_AGENT_UPGRADE);
            m_HandlerListInstalled["AgentUpgradeHandler"].Register(this, eSAHWEventID.SA_AGENT_UPGRADE_MSI_STATUS_REQUEST);
            m_HandlerListInstalled["AgentUpgradeHandler"].Register(this, eSAHWEventID.SA_AGENT_INFRASTRUCTURE_RELOAD_HANDLERS);

            Log4cplus.DEBUG_LogMessage("Leave");
            return e_Err;
        }

        public override void StatusChanged(AgentDeviceDefinitions iStatus, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            IHandler                i_AssignedHandler;
            object                  i_pResultObject         = null;
            eSAEnumerationsError    i_Error;
            bool                    b_HandlerReady          = true;

            if (iOpcode == eSAHWEventID.SAHW_AGENT_UPGRADE)
            {
                Log4cplus.DEBUG_LogMessage("Get agent upgrade event");
                if ( !m_HandlerListInstalled.ContainsKey("AgentUpgradeHandler") )
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: can not find handler {0}", "AgentUpgradeHandler"));
                    i_Error = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                }
                else
                {
                    i_AssignedHandler = m_HandlerListInstalled["AgentUpgradeHandler"];
                    i_Error = i_AssignedHandler.IsInstalled();
                    // A failed IsInstalled gets one Init attempt. If that also fails, the failure
                    // is logged at INFO level and the upgrade event is dropped without invoking
                    // the handler.
                    if (i_Error != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: The handler {0} is not init", "AgentUpgradeHandler"));
                        i_Error = i_AssignedHandler.Init();
                        if (i_Error != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Error: Failed to init handler {0} ,Error: {1}", "AgentUpgradeHandler", Enum.GetName(typeof(eSAEnumerationsError), i_Error)));
                            b_HandlerReady = false;
                        }
                    }

                    if (b_HandlerReady)
                    {
                        // pData goes by value, so the handler cannot replace the caller's ref
                        // object; a failed invoke is logged, and nothing is returned because the
                        // method is void.
                        i_Error = i_AssignedHandler.InvokeAction(iOpcode, pData, ref i_pResultObject);
                        if (i_Error != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error In InvokeAction of  {0} Error: {1}", "AgentUpgradeHandler", Enum.GetName(typeof(eSAEnumerationsError),i_Error) ));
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
        #endregion    

        /// <summary>
        /// This explicit interface implementation runs only when called through an IObserver
        /// reference, and it passes pData on by ref, so the callee may replace the caller's object.
        /// </summary>
        void IObserver.Notify(long DeviceId, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            this.Notify(DeviceId, iOpcode, ref pData);
            Log4cplus.DEBUG_LogMessage("Leave");
        }

    }
}
