/*
 * Exposes the AI work queue through the handler interface. Init creates an AiManager bound to this
 * handler, InvokeAction accepts SAHW_SEND_TO_AI requests and enqueues their AiDto on that manager,
 * and Start and Stop pass straight through to it. m_bIsInstall is the shared gate, set once by
 * Init, and InvokeAction and IsInstalled report SAHW_WARNING_HANDLER_NOT_INSTALL until it is set.
 * Init must run before Start, Stop or InvokeAction, because m_AiManager is created only there.
 */
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.AgentObjectsManager.Handlers.AI
{
    class AiHandler : Handler
    {
        /// <summary>
        /// Set to true by the first Init that gets past the check and never cleared in this class.
        /// It gates InvokeAction and IsInstalled.
        /// </summary>
        bool m_bIsInstall;
        protected AiManager m_AiManager;

        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError errCode = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                // A second Init returns SAHW_ERR_ALREADY_INITIALIZED and keeps the existing
                // AiManager instead of replacing it.
                if (m_bIsInstall == true)
                {
                    errCode = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                    Log4cplus.WARN_LogMessage(string.Format("The Handler {0} is already_initialized", "AgentStartupHandler"));
                    goto Cleaup;
                }

                Log4cplus.Persistent_LogMessage(string.Format("Start to init {0}", "AgentStartupHandler"));

                m_bIsInstall = true;
                m_AiManager = new AiManager(this);
            }
            catch (System.Exception exp)
            {
                // Logs the last Win32 error next to the exception message, and maps any exception
                // to SAHW_ERR_INTERNAL.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                                                             exp.Message));
                errCode = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }

        Cleaup:

            return errCode;
        }

        /// <summary>
        /// Only SAHW_SEND_TO_AI is handled, and pData must be an AiDto. Any other type throws
        /// InvalidCastException, which the catch turns into the returned error.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Error = new Error();
            // This instance is replaced by the cast below, which refers to the caller's object
            // rather than copying it.
            AiDto aiDto = new AiDto();

            try
            {
                if (m_bIsInstall == false)
                {
                    Error.SetError(eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL, string.Format(@"The handler {0} not install", "AiHandler"));
                    Log4cplus.ERROR_LogMessage(Error.BuildErrorReport());
                    return Error.FenbeRexError;
                }

                switch (iOpcode)
                {
                    case eSAHWEventID.SAHW_SEND_TO_AI:
                        {
                            aiDto = (AiDto)pData;
                            m_AiManager.EnqueueTask(aiDto);
                        }
                        break;
                    // Any other opcode records SAHW_ERR_BAD_PARAMS in Error, and that becomes the
                    // return value.
                    default:
                        {
                            Error.SetError(eSAEnumerationsError.SAHW_ERR_BAD_PARAMS, string.Format("Unknown Type of  iOpcode: {0} in  Credential Providers", System.Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                            Log4cplus.ERROR_LogMessage(Error.BuildErrorReport());
                        }
                        break;
                }
            }
            catch (System.Exception exp)
            {
                Error.SetError(exp);
                Log4cplus.ERROR_LogMessage(Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Error.FenbeRexError;
        }
        public override eSAEnumerationsError IsInstalled()
        {
            if (m_bIsInstall == false)
                return eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;

            return eSAEnumerationsError.SAHW_NO_ERR;
        }

        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // m_AiManager is null until Init has run, so calling Start earlier throws here. The
            // method returns true whatever the manager does.
            m_AiManager.Start();

            Log4cplus.DEBUG_LogMessage("Leave");

            return true;
        }

        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_AiManager.Stop();

            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
