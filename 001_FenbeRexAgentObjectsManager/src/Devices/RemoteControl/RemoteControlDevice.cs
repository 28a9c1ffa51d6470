/*
 * Passes remote-control requests to "RcLauncherHandler", taken from the inherited
 * m_HandlerListInstalled table. Init runs the base setup, fails with SAHW_ERR_CANT_FIND_HANDLER
 * when that handler is absent, and registers the device for three event ids on it. StatusChanged
 * accepts only SAHW_REMOTE_CONTROL and delegates it to InvokeRemoteControl. That method
 * initialises the handler on demand, runs its action and returns an error code, which
 * StatusChanged only logs.
 */
using System;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Devices.RemoteControl
{
    internal class RemoteControlDevice : DeviceBase, IObserver
    {
        #region IDevice Members

        public override eSAEnumerationsError Init(DeviceConfig a_DeviceConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eSAErrorEnum = eSAEnumerationsError.SAHW_NO_ERR;

            eSAErrorEnum = base.Init(a_DeviceConfig);
            if (eSAErrorEnum != eSAEnumerationsError.SAHW_NO_ERR)
            {
                return eSAErrorEnum;
            }

            if (!m_HandlerListInstalled.ContainsKey("RcLauncherHandler"))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to find handler: {0}", "RcLauncherHandler"));
                eSAErrorEnum = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                return eSAErrorEnum;
            }

            // Of the three registered ids, only SAHW_REMOTE_CONTROL is handled in StatusChanged.
            // SAHW_SHORTCUT_START and SAHW_NEW_REMOTE_CONTROL_SERVER reach its unknown-opcode
            // branch.
            m_HandlerListInstalled["RcLauncherHandler"].Register(this, eSAHWEventID.SAHW_REMOTE_CONTROL);
            m_HandlerListInstalled["RcLauncherHandler"].Register(this, eSAHWEventID.SAHW_SHORTCUT_START);
            m_HandlerListInstalled["RcLauncherHandler"].Register(this, eSAHWEventID.SAHW_NEW_REMOTE_CONTROL_SERVER);

            Log4cplus.DEBUG_LogMessage("Leave");
            return eSAErrorEnum;
        }

        public override void StatusChanged(AgentDeviceDefinitions iStatus, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eSAErrorEnum = eSAEnumerationsError.SAHW_NO_ERR;

            if (iOpcode == eSAHWEventID.SAHW_REMOTE_CONTROL)
            {
                // The ref pData is passed through, so InvokeRemoteControl works with the caller's
                // reference. A failure is only logged and never reported to the caller.
                eSAErrorEnum = InvokeRemoteControl(iStatus, iOpcode, ref pData);

                if (eSAErrorEnum != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to invoke remote control,Error {0}",
                                                                System.Enum.GetName(typeof (eSAEnumerationsError),
                                                                                     eSAErrorEnum)));
                }
            }
            else
            {
                // The caller's pData is cleared through the ref parameter, so the caller gets no
                // payload back. The status code set here stays local to this method.
                Log4cplus.ERROR_LogMessage(string.Format("Error: Unknown opcode for this device {0}",
                                                            System.Enum.GetName(typeof (eSAHWEventID), iOpcode)));
                eSAErrorEnum = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                pData = null;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion

        #region Protected Interface

        protected bool IsFenbeRexRccInstalles()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }


        /// <summary>
        /// Returns SAHW_ERR_CANT_FIND_HANDLER when the handler is missing, the Init error when
        /// installation fails, and otherwise the result of InvokeAction. Example: IsInstalled
        /// returns a failure code and Init returns SAHW_NO_ERR, so eSAErrorEnum becomes SAHW_NO_ERR
        /// and the action runs. Had Init failed, its code would be returned without invoking the
        /// action.
        /// </summary>
        protected eSAEnumerationsError InvokeRemoteControl(AgentDeviceDefinitions iStatus,
                                                           eSAHWEventID iOpcode,
                                                           ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eSAErrorEnum = eSAEnumerationsError.SAHW_NO_ERR;
            IHandler handler = null;
            object retData = null;
            if (!m_HandlerListInstalled.ContainsKey("RcLauncherHandler"))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: can not find handler {0}", "RcLauncherHandler"));
                eSAErrorEnum = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
            }
            else
            {
                handler = m_HandlerListInstalled["RcLauncherHandler"];
                eSAErrorEnum = handler.IsInstalled();

                if (eSAErrorEnum != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The handler {0} is not Install try to install it",
                                                               "RcLauncherHandler"));
                    eSAErrorEnum = handler.Init();

                    if (eSAErrorEnum != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.ERROR_LogMessage(
                            string.Format("Error: Failed to Install the handler {0},Error: {1}", "RcLauncherHandler",
                                          System.Enum.GetName(typeof (eSAEnumerationsError), eSAErrorEnum)));
                    }
                }

                if (eSAErrorEnum == eSAEnumerationsError.SAHW_NO_ERR)
                {
                    // pData is passed by value and retData is local, so the handler's output is
                    // discarded and this call does not replace the caller's pData.
                    eSAErrorEnum = handler.InvokeAction(iOpcode, pData, ref retData);

                    if (eSAErrorEnum != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to invoke action {0},Error: {1}",
                                                                    "RcLauncherHandler",
                                                                    System.Enum.GetName(typeof (eSAEnumerationsError), eSAErrorEnum)));
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return eSAErrorEnum;
        }

        #endregion
    }
}
