/*
 * Launches chat by forwarding SAHW_CHAT events to the handler stored under "ChatlauncherHandler"
 * in the inherited m_HandlerListInstalled dictionary. Init must run first. After DeviceBase.Init
 * succeeds, it looks up that handler and registers this device with it for SA_INITIALIZED and
 * SA_AGENT_INFRASTRUCTURE_RELOAD_HANDLERS. StatusChanged re-checks the handler on every event,
 * calls its Init when IsInstalled reports anything but SAHW_NO_ERR, and invokes it only if the
 * handler is ready. GetHandlerObject applies the same check to any handler name and returns a
 * bool.
 */
using System;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Devices.Chat
{
    internal class ChatDevice : DeviceBase, IObserver
    {
        //
        // IDevice implementation :
        //
        #region -=IDevice implementation methods=-
        public override FenbeRex.BelveRex.eSAEnumerationsError Init(DeviceConfig a_DeviceConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError i_Error = eSAEnumerationsError.SAHW_NO_ERR;

            // A base failure returns at once, so no handler lookup or registration happens when
            // the base setup failed.
            i_Error = base.Init(a_DeviceConfig);
            if (i_Error != eSAEnumerationsError.SAHW_NO_ERR)
            {
                return i_Error;
            }

            // Without the handler, Init logs and fails with SAHW_ERR_CANT_FIND_HANDLER, and no
            // registrations are made.
            if (!m_HandlerListInstalled.ContainsKey("ChatlauncherHandler") )
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to find handler: {0}", "ChatlauncherHandler"));
                i_Error = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                return i_Error;
            }
            // Subscribes this device to the handler's initialisation and reload events; SAHW_CHAT
            // itself is not registered here, although it is the only opcode StatusChanged acts on.
            m_HandlerListInstalled["ChatlauncherHandler"].Register (this, eSAHWEventID.SA_INITIALIZED);
            m_HandlerListInstalled["ChatlauncherHandler"].Register (this, eSAHWEventID.SA_AGENT_INFRASTRUCTURE_RELOAD_HANDLERS);            

            Log4cplus.DEBUG_LogMessage("Leave");

            // Reaching here means i_Error still holds SAHW_NO_ERR from the base call.
            return i_Error;
        }

        public override void StatusChanged(AgentDeviceDefinitions iStatus, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            IHandler    i_AssignedHandler   = null;
            object      i_pResultObject     = null;
            eSAEnumerationsError i_Error ;
            bool        b_HandlerReady      = true;

            // Every other opcode, including SA_INITIALIZED and
            // SA_AGENT_INFRASTRUCTURE_RELOAD_HANDLERS if they arrive here, is logged as
            // unsupported.
            if (iOpcode == eSAHWEventID.SAHW_CHAT)
            {
                Log4cplus.DEBUG_LogMessage("Get chat launcher event");
                if (!m_HandlerListInstalled.ContainsKey("ChatlauncherHandler") )
                {
                    i_Error = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                }
                else
                {
                    i_AssignedHandler = m_HandlerListInstalled["ChatlauncherHandler"];
            
                    // The handler is checked on every event, so an uninstalled handler gets one
                    // Init attempt per event; if Init fails, the event is dropped without an error
                    // log.
                    i_Error = i_AssignedHandler.IsInstalled();
                    if (i_Error!= eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        i_Error = i_AssignedHandler.Init();
                        if (i_Error!= eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            //no further action.
                            b_HandlerReady = false;
                        }
                    }

                    if (b_HandlerReady)
                    {
                        // pData is forwarded by value, so a handler cannot replace the caller's
                        // ref argument; a failed invoke is only logged.
                        i_Error = i_AssignedHandler.InvokeAction( iOpcode, pData, ref i_pResultObject);
                        if (i_Error != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error In InvokeAction of  {0} Error: {1}", "ChatlauncherHandler", Enum.GetName(typeof(eSAEnumerationsError),i_Error) ));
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
        /// Returns true when the named handler exists and is either installed or initialised by
        /// this call. It returns false for a missing name, leaving a_pHandler null. It also returns
        /// false for a failed Init, but a_pHandler is still set, so test the return value rather
        /// than the out argument.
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
                    if (e_Err!= eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error In Init {0} Error: {1}", a_szHandlerName, Enum.GetName(typeof(eSAEnumerationsError),e_Err) ));
                        b_RetVal = false;
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return b_RetVal;
        }

        public void Notify(long DeviceId, eSAHWEventID iOpcode, object pData)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
