using System;
using System.Diagnostics;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Handlers.RunExecutableCommand
{
    /// <summary>
    /// Runs the executable of a runCommand request with its parameters and reports, through the
    /// activity log, that it failed to start or the exit code it ended with.
    /// </summary>
    class RunExecutableCommandHandler : Handler
    {
        protected const string ACTIVITY_LOG_TYPE = "Run Command";

        protected bool m_bIsInstall;

        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError iRes = eSAEnumerationsError.SAHW_NO_ERR;

            HandlerConfig oHandlerConfig = ConfigurationHelper.FindHandler(AgentHandlerName.SA_RUN_EXECUTABLE_COMMAND_HANDLER, CSingleton<AgentConfig>.CreateInstance());
            if (m_bIsInstall)
            {
                iRes = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
            }
            else if (oHandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Missing Handler from config file :{0}", AgentHandlerName.SA_RUN_EXECUTABLE_COMMAND_HANDLER));
                iRes = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
            }
            else if (oHandlerConfig.Enable == 0)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Handler is not enable :{0}", AgentHandlerName.SA_RUN_EXECUTABLE_COMMAND_HANDLER));
                iRes = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_ENABLED;
            }
            else
            {
                m_bIsInstall = true;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return iRes;
        }

        public override eSAEnumerationsError IsInstalled()
        {
            return m_bIsInstall ? eSAEnumerationsError.SAHW_NO_ERR : eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
        }

        public override bool Start()
        {
            return true;
        }

        public override void Stop()
        {
        }

        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError oRes = eSAEnumerationsError.SAHW_NO_ERR;

            if (!m_bIsInstall)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error The handler {0} not install", AgentHandlerName.SA_RUN_EXECUTABLE_COMMAND_HANDLER));
                oRes = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            else if (iOpcode != eSAHWEventID.SAHW_RUN_EXECUTABLE_COMMAND)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Unknown Type of iOpcode: {0} in run executable command", iOpcode));
                oRes = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
            }
            else if (!RunCommand(((RunExecutableCommandInformation)pData).CommandData))
            {
                oRes = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return oRes;
        }

        /// <summary>
        /// Starts the executable; its exit is reported when it comes. A start that fails is
        /// reported at once and gives false.
        /// </summary>
        protected bool RunCommand(runExecutableCommand a_Command)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            string szCommand = String.Format("{0} {1}", a_Command.executable, a_Command.parameters).Trim();

            try
            {
                Process oProcess = new Process();
                oProcess.StartInfo = new ProcessStartInfo(a_Command.executable, a_Command.parameters ?? String.Empty);
                oProcess.StartInfo.UseShellExecute = false;
                oProcess.EnableRaisingEvents = true;
                oProcess.Exited += (sender, e) =>
                {
                    string szMessage = String.Format("The command {0} ran, exit code {1}", szCommand, oProcess.ExitCode);
                    Log4cplus.INFO_LogMessage(szMessage);
                    AgentActionsHelper.SendActivityLog(this, ACTIVITY_LOG_TYPE, szMessage, null);
                };
                oProcess.Start();
                Log4cplus.INFO_LogMessage(String.Format("Info: Started the command {0}, process id {1}", szCommand, oProcess.Id));
            }
            catch (Exception ex)
            {
                string szMessage = String.Format("Failed to run the command {0}, Description: {1}", szCommand, ex.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
                AgentActionsHelper.SendActivityLog(this, ACTIVITY_LOG_TYPE, szMessage, null);
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }
    }
}
