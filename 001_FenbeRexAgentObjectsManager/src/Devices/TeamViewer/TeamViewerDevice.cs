/*
 * Connects a TeamViewer device to the installed handler named "TeamViewerHandler", which is looked
 * up in the shared m_HandlerListInstalled dictionary. Init runs the base setup, then subscribes
 * this device to that handler's start-session and attended-session result events. StatusChanged
 * takes incoming requests and acts on only two opcodes: it initializes the handler if it reports
 * not installed, then passes the payload to InvokeAction. Any other opcode is logged and its
 * payload is cleared.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using AgentDeviceDefinitions = FenbeRex.BelveRex.AgentDeviceDefinitions;

namespace FenbeRex.AgentObjectsManager.
    Devices.TeamViewer
{
    /// <summary>
    /// Acts as an observer so the handler it registers with in Init can report session results back
    /// to it.
    /// </summary>
    class TeamViewerDevice : DeviceBase,
                             IObserver
    {
        #region Public Methods

        public
            override
                eSAEnumerationsError
            Init(
                DeviceConfig
                    a_DeviceConfig
            )
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            var lError = default(eSAEnumerationsError);


            // Base setup runs first, and any error it reports is returned unchanged, so no handler
            // registration happens.
            lError = base.Init(a_DeviceConfig);
            if (lError != eSAEnumerationsError.SAHW_NO_ERR)
            {
                return lError;
            }

            // When the handler is absent, Init fails with SAHW_ERR_CANT_FIND_HANDLER and registers
            // for neither event.
            if (!m_HandlerListInstalled.ContainsKey("TeamViewerHandler"))
            {
                Log4cplus.ERROR_LogMessage(string.Format(format: "Failed to find handler: {0}",
                                                         arg0: "TeamViewerHandler"
                                                        ));
                lError = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                return lError;
            }
            // Registers this device for both result events, one per Register call, on the same
            // handler instance.
            m_HandlerListInstalled["TeamViewerHandler"]
               .Register(this,
                         eSAHWEventID.SAHW_TEAM_VIEWER_START_SESSION_RESULT
                        );

            m_HandlerListInstalled[
                        "TeamViewerHandler"
                    ]
               .Register(this,
                         eSAHWEventID.SAHW_TEAM_VIEWER_ATTENDED_SESSION_RESULT
                        );

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Returns void, so handler lookup, init and invoke failures are only logged and never
        /// reach the caller.
        /// </summary>
        public
            override
                void
            StatusChanged(
                AgentDeviceDefinitions iStatus,
                eSAHWEventID           iOpcode,
                ref object             pData
            )
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            var e = new Error();
            var lHandler = default(IHandler);
            var lError = default(eSAEnumerationsError);
            object
                lErrObj = null;

            if ((iOpcode == eSAHWEventID.SAHW_TEAM_VIEWER_START_SESSION) ||
                (iOpcode == eSAHWEventID.SAHW_TEAM_VIEWER_START_ATTENDED_SESSION))
            {
                if (!m_HandlerListInstalled.ContainsKey("TeamViewerHandler"))
                {
                    e.SetError(eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER,
                               string.Format("Can not find handler {0}",
                                             "TeamViewerHandler"
                                            )
                              );
                    Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
                }
                else
                {
                    lHandler = m_HandlerListInstalled["TeamViewerHandler"];
                    // The handler is initialized only when IsInstalled returns something other
                    // than SAHW_NO_ERR. Otherwise lError keeps its default value from its
                    // declaration.
                    if (lHandler.IsInstalled() != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        lError = lHandler.Init();
                        if (lError != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            e.SetError(lError,
                                       string.Format("Failed to init Handler {0}",
                                                     "TeamViewerHandler"
                                                    )
                                      );
                            Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
                        }
                    }

                    // The action runs only if lError equals SAHW_NO_ERR, whether that value came
                    // from the handler's Init or from the declaration.
                    if (lError == eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        // pData is passed without ref here, so the handler cannot replace the
                        // caller's reference through this call.
                        lError = lHandler.InvokeAction(iOpcode,
                                                       pData,
                                                       ref lErrObj
                                                      );
                        if (lError != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            e.SetError(lError,
                                       string.Format("Failed to Invoke Action {0}",
                                                     iOpcode
                                                    )
                                      );
                            Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
                        }
                    }
                }
            }
            else
            {
                // Unknown opcodes are recorded with code SAHW_NO_ERR but logged at error level.
                // GetEnumName returns null for a value outside the enum, which string.Format
                // prints as an empty name.
                e.SetError(eSAEnumerationsError.SAHW_NO_ERR,
                           string.Format("Unknown opcode for this device {0}",
                                         typeof(eSAHWEventID).GetEnumName(iOpcode)
                                        )
                          );
                Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
                // Clearing the ref argument means the caller sees no payload for an opcode this
                // device does not handle.
                pData = null;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion
    }
}
