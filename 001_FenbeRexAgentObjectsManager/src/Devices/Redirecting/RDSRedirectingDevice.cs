/*
 * Holds two devices that pass redirection requests to a named handler from the inherited
 * m_HandlerListInstalled table: RDSRedirectingDevice uses "RDSRedirectingHandler" and
 * ServerRedirectingDevice uses "ServerRedirectingHandler". In each, Init runs the base setup,
 * fails with SAHW_ERR_CANT_FIND_HANDLER when the handler is absent, and registers the device for
 * its event ids. StatusChanged accepts only some of those ids. It initialises the handler on
 * demand when IsInstalled reports anything other than SAHW_NO_ERR, then invokes the action with
 * the incoming payload. The two classes share this flow and differ only in handler name and
 * accepted opcodes.
 */
using System;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Devices.Redirecting
{
    internal class RDSRedirectingDevice : DeviceBase, IObserver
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

            if (!m_HandlerListInstalled.ContainsKey("RDSRedirectingHandler"))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to find handler: {0}", "RDSRedirectingHandler"));
                eSAErrorEnum = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                return eSAErrorEnum;
            }

            // Registers for two ids, but StatusChanged accepts only SAWH_RDS_REDIRECTING. A
            // SAHW_SEND_INFO_ABOUT_REDIRECTION event arriving here is logged as unsupported.
            m_HandlerListInstalled["RDSRedirectingHandler"].Register(this,
                                                                     eSAHWEventID.SAWH_RDS_REDIRECTING);
            m_HandlerListInstalled["RDSRedirectingHandler"].Register(this,
                                                                     eSAHWEventID.SAHW_SEND_INFO_ABOUT_REDIRECTION);

            Log4cplus.DEBUG_LogMessage("Leave");
            return eSAErrorEnum;
        }

        public override void StatusChanged(AgentDeviceDefinitions iStatus, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            IHandler handler = null;
            eSAEnumerationsError err = eSAEnumerationsError.SAHW_NO_ERR;
            object retData = null;

            if (iOpcode == eSAHWEventID.SAWH_RDS_REDIRECTING)
            {
                // The handler is looked up again rather than relying on Init. When it is absent,
                // the message is logged only at debug level, nothing is invoked and no error is
                // logged.
                if (!m_HandlerListInstalled.ContainsKey("RDSRedirectingHandler"))
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("Handler {0} Not Found", "RDSRedirectingHandler"));
                }
                else
                {
                    handler = m_HandlerListInstalled["RDSRedirectingHandler"];

                    // Lazy initialisation: Init runs only when IsInstalled returns a code other
                    // than SAHW_NO_ERR, and its result replaces err.
                    err = handler.IsInstalled();

                    if (err != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.DEBUG_LogMessage(string.Format("{0} Is Not Installed", "RDSRedirectingHandler"));
                        err = handler.Init();
                        {
                            if (err != eSAEnumerationsError.SAHW_NO_ERR)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error In Init {0} Error: {1}",
                                                                            "RDSRedirectingHandler",
                                                                            System.Enum.GetName(typeof (eSAEnumerationsError),
                                                                                                 err)));
                            }
                        }
                    }

                    // err is SAHW_NO_ERR here either because the handler was already installed or
                    // because Init succeeded. A failed Init skips the action, so no action runs on
                    // a handler that could not be initialised.
                    if (err == eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        // pData goes in by value, so the caller's payload reference is not
                        // replaced. retData receives the handler's output and is then dropped,
                        // since StatusChanged returns nothing.
                        err = handler.InvokeAction(iOpcode, pData, ref retData);
                        {
                            if (err != eSAEnumerationsError.SAHW_NO_ERR)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error In InvokeAction of  {0} Error: {1}",
                                                                            "RDSRedirectingHandler",
                                                                            System.Enum.GetName(typeof (eSAEnumerationsError),
                                                                                                 err)));
                            }
                        }
                    }
                }
            }
            else
            {
                // Every other opcode produces only an error log, and pData is left as it was.
                Log4cplus.ERROR_LogMessage(string.Format("Unsupported iOpcode for this device: {0}",
                                                            System.Enum.GetName(typeof (eSAHWEventID), iOpcode)));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion
    }


    /// <summary>
    /// Same flow as RDSRedirectingDevice but uses "ServerRedirectingHandler", and it also forwards
    /// account-id updates to that handler.
    /// </summary>
    internal class ServerRedirectingDevice : DeviceBase, IObserver
    {
        #region implement IDevice

        public override eSAEnumerationsError Init(DeviceConfig a_DeviceConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eSAErrorEnum = eSAEnumerationsError.SAHW_NO_ERR;

            eSAErrorEnum = base.Init(a_DeviceConfig);
            if (eSAErrorEnum != eSAEnumerationsError.SAHW_NO_ERR)
            {
                return eSAErrorEnum;
            }

            if (!m_HandlerListInstalled.ContainsKey("ServerRedirectingHandler"))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to find handler: {0}", "ServerRedirectingHandler"));
                eSAErrorEnum = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                return eSAErrorEnum;
            }

            // Registers three ids. StatusChanged handles SAWH_SERVER_REDIRECTING and
            // SAHW_UPDATE_ACCOUNT_ID and logs SAHW_SEND_INFO_ABOUT_REDIRECTION as unsupported.
            m_HandlerListInstalled["ServerRedirectingHandler"].Register(this,
                                                                     eSAHWEventID.SAWH_SERVER_REDIRECTING);
            m_HandlerListInstalled["ServerRedirectingHandler"].Register(this,
                                                                     eSAHWEventID.SAHW_SEND_INFO_ABOUT_REDIRECTION);
            m_HandlerListInstalled["ServerRedirectingHandler"].Register(this,
																	eSAHWEventID.SAHW_UPDATE_ACCOUNT_ID);

            Log4cplus.DEBUG_LogMessage("Leave");
            return eSAErrorEnum;
        }

        public override void StatusChanged(AgentDeviceDefinitions iStatus, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            IHandler handler = null;
            eSAEnumerationsError err = eSAEnumerationsError.SAHW_NO_ERR;
            object retData = null;

            // Both accepted opcodes take the same path; only the handler tells them apart, and it
            // receives iOpcode unchanged.
            if (iOpcode == eSAHWEventID.SAWH_SERVER_REDIRECTING || iOpcode == eSAHWEventID.SAHW_UPDATE_ACCOUNT_ID)
            {
                if (!m_HandlerListInstalled.ContainsKey("ServerRedirectingHandler"))
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("Handler {0} Not Found", "ServerRedirectingHandler"));
                }
                else
                {
                    handler = m_HandlerListInstalled["ServerRedirectingHandler"];

                    // A handler that reports not installed gets one Init attempt per event. If
                    // that Init fails, it is tried again on the next event.
                    err = handler.IsInstalled();

                    if (err != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.DEBUG_LogMessage(string.Format("{0} Is Not Installed", "ServerRedirectingHandler"));
                        err = handler.Init();
                        {
                            if (err != eSAEnumerationsError.SAHW_NO_ERR)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error In Init {0} Error: {1}",
                                                                            "ServerRedirectingHandler",
                                                                            System.Enum.GetName(typeof (eSAEnumerationsError),
                                                                                                 err)));
                            }
                        }
                    }

                    if (err == eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        // Reached only once the handler was installed or Init succeeded. The
                        // output in retData is discarded, and failures are logged but not
                        // returned.
                        err = handler.InvokeAction(iOpcode, pData, ref retData);
                        {
                            if (err != eSAEnumerationsError.SAHW_NO_ERR)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error In InvokeAction of  {0} Error: {1}",
                                                                            "ServerRedirectingHandler",
                                                                            System.Enum.GetName(typeof (eSAEnumerationsError),
                                                                                                 err)));
                            }
                        }
                    }
                }
            }
            else
            {
                Log4cplus.ERROR_LogMessage(string.Format("Unsupported iOpcode for this device: {0}",
                                                            System.Enum.GetName(typeof (eSAHWEventID), iOpcode)));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion
    }
}
