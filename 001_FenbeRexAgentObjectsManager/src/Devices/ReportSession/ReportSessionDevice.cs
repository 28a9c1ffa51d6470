/*
 * Answers session queries through "ReportSessionsHandler", taken from the inherited
 * m_HandlerListInstalled table. Init runs the base setup, fails with SAHW_ERR_CANT_FIND_HANDLER
 * when that handler is absent, and registers the device for SAHW_REPORT_SESSIONS only.
 * StatusChanged maps each supported opcode onto a call to InvokeReportSessions. That method
 * initialises the handler on demand and lets it write its result into the caller's pData. Only the
 * SAHW_REPORT_SESSIONS case then passes the event on through Notify, and StatusChanged logs
 * handler failures instead of returning them.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Devices.ReportSession
{
    internal class ReportSessionDevice : DeviceBase, IObserver
    {
        #region IDevice Members

        public override eSAEnumerationsError Init(DeviceConfig a_DeviceConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError retRes = eSAEnumerationsError.SAHW_NO_ERR;

            retRes = base.Init(a_DeviceConfig);

            if (retRes != eSAEnumerationsError.SAHW_NO_ERR)
            {
                return retRes;
            }

            if (!m_HandlerListInstalled.ContainsKey("ReportSessionsHandler"))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to find handler: {0}",
                                                            "ReportSessionsHandler"));
                retRes = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                return retRes;
            }

            m_HandlerListInstalled["ReportSessionsHandler"].Register(this,
                                                                     eSAHWEventID.SAHW_REPORT_SESSIONS);

            Log4cplus.DEBUG_LogMessage("Leave");
            return retRes;
        }

        /// <summary>
        /// Besides the registered SAHW_REPORT_SESSIONS, this also serves SAHW_QUERY_SESSION,
        /// SAHW_QUERY_SESSION_ID and SAHW_QUERY_USER_NAME_BY_SESSION_ID. Their answers come back to
        /// the caller through the ref pData rather than through Notify.
        /// </summary>
        public override void StatusChanged(AgentDeviceDefinitions iStatus, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                switch (iOpcode)
                {
                    case eSAHWEventID.SAHW_REPORT_SESSIONS:
                        if (
                            InvokeReportSessions(iStatus, iOpcode, ref pData)
                            !=
                            eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.WARN_LogMessage(
                                string.Format(
                                    @"Error: InvokeReportSessions failed request= SAHW_REPORT_SESSIONS:{0} ",
                                    (int)eSAHWEventID.SAHW_REPORT_SESSIONS));
                        }

                        // The event is passed up to the listener after the handler call, even
                        // when that call failed, so pData then holds whatever the handler wrote
                        // into it.
                        Notify(0, iOpcode, ref pData);
                        break;

                    // A session query is served with the SAHW_REPORT_SESSIONS action, so the
                    // handler fills pData with the same data as a report. No Notify follows, so
                    // the result reaches only this caller.
                    case eSAHWEventID.SAHW_QUERY_SESSION:
                        if (
                            InvokeReportSessions(iStatus, eSAHWEventID.SAHW_REPORT_SESSIONS, ref pData)
                            !=
                            eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.WARN_LogMessage(
                                string.Format(
                                    @"Error: InvokeReportSessions failed request= SAHW_REPORT_SESSIONS:{0} ",
                                    (int)eSAHWEventID.SAHW_REPORT_SESSIONS));
                        }

                        break;

                    case eSAHWEventID.SAHW_QUERY_SESSION_ID:
                        if (InvokeReportSessions(iStatus, iOpcode, ref pData) !=
                            eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.WARN_LogMessage(
                                string.Format(
                                    @"Error: InvokeReportSessions failed request= SAHW_QUERY_SESSION_ID:{0} ",
                                    (int)eSAHWEventID.SAHW_QUERY_SESSION_ID));
                        }

                        break;

                    case eSAHWEventID.SAHW_QUERY_USER_NAME_BY_SESSION_ID:
                        if (InvokeReportSessions(iStatus, iOpcode, ref pData) !=
                            eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.ERROR_LogMessage(
                                string.Format(
                                    @"Error: InvokeReportSessions failed request= SAHW_QUERY_USER_NAME_BY_SESSION_ID:{0} ",
                                    (int)eSAHWEventID.SAHW_QUERY_SESSION_ID));
                        }

                        break;

                    default:
                        // Unsupported opcodes clear the caller's pData and produce no log entry.
                        pData = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the handler or from Notify is logged and swallowed, leaving
                // pData in whatever state it had reached. The logged code is the last Win32 error
                // recorded on this thread.
                Log4cplus.ERROR_LogMessage(
                    string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                  Marshal.GetLastWin32Error(), ex.Message));
                
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion
        #region Protected Interface

        /// <summary>
        /// Returns SAHW_ERR_CANT_FIND_HANDLER for a missing handler, the Init code when a
        /// not-installed handler fails to initialise, and otherwise the result of InvokeAction. The
        /// handler gets a null input and the caller's pData as its ref output. Any input it needs
        /// must therefore already be in pData, and its answer replaces pData for StatusChanged and,
        /// through that ref, for the outer caller.
        /// </summary>
        protected eSAEnumerationsError InvokeReportSessions(AgentDeviceDefinitions iStatus,
                                                            eSAHWEventID iOpcode,
                                                            ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError retRes = eSAEnumerationsError.SAHW_NO_ERR;
            IHandler handler = null;

            // A missing handler returns here without a log entry; StatusChanged logs the failed
            // result for the opcodes that check it.
            if (!m_HandlerListInstalled.ContainsKey("ReportSessionsHandler"))
            {
                retRes = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
            }
            else
            {
                handler = m_HandlerListInstalled["ReportSessionsHandler"];
                retRes = handler.IsInstalled();

                if (retRes != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    retRes = handler.Init();
                }

                if (retRes == eSAEnumerationsError.SAHW_NO_ERR)
                {
                    object retData = null;
                    retRes = handler.InvokeAction(iOpcode, retData, ref pData);
                }
            }

			Log4cplus.DEBUG_LogMessage("Leave");

            return retRes;
        }

        #endregion
    }
}
