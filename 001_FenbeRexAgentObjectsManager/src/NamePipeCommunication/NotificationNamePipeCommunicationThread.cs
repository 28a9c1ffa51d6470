using System;
using System.IO;
using System.Reflection;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.AgentObjectsManager.NamePipeCommunication
{
    /// <summary>
    /// Worker that runs the session utilities executable in "notification" mode for one
    /// notification, hands it the notification over the pipe and, when the exchange ends, runs the
    /// notification's SuccessCallback with the answered notification that came back, or its
    /// FailureCallBack when none came back.
    /// </summary>
    internal class NotificationNamePipeCommunicationThread : BaseNamePipeCommunicationThread
    {
        public const string SESSION_UTILITIES_NOTIFICATION_COMMAND = "notification";

        protected NotificationImp m_pNotification;

        public Error Init(uint a_iSessionID, NotificationImp a_pNotification, string a_szPipeName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            NotificationNamePipeDataObject pDataObject = null;
            // Same run mode value as the base default.
            const int iRunAsSystemUser = 2;
            try
            {
                m_pNotification = a_pNotification;
                pDataObject = new NotificationNamePipeDataObject();
                pDataObject.Notification = a_pNotification;

                pError = base.Init(pDataObject, a_szPipeName);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init base name pipe communication thread");
                }
                else
                {
                    // "C:\dir\FenbeRexSessionUtilities.exe" "notification" "\\.\pipe\Notification_1_2_3"
                    pError = SetProcessInitializationValues(string.Format("\"{0}\" \"{1}\" \"{2}\"",
                            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FenbeRexSessionUtilities.exe"),
                            SESSION_UTILITIES_NOTIFICATION_COMMAND,
                            a_szPipeName),
                        a_iSessionID, iRunAsSystemUser);
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        public NotificationImp Notification
        {
            get { return m_pNotification; }
        }

        protected override Error LaunchThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            NotificationNamePipeDataObject pAnswer = null;
            try
            {
                pError = LaunchProcess();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to launch process");
                }
                else
                {
                    pError = HandleCommunication();
                    // The exchange brought an answer only when the session utilities ended it
                    // themselves with ProcessExit; a stop sent from here ends it without one.
                    if (pError.Success
                        && m_eSessionManagementCommands == eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities
                        && "ProcessExit".Equals(m_pNamePipeDataObject.CurrentStatus, StringComparison.OrdinalIgnoreCase))
                    {
                        pAnswer = m_pNamePipeDataObject as NotificationNamePipeDataObject;
                    }
                }

                if (pAnswer != null && pAnswer.Notification != null)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Notification {0} of type {1} answered in session {2}",
                        m_pNotification.NotificationID, m_pNotification.NotificationType, m_iSessionID));
                    if (m_pNotification.SuccessCallback != null)
                    {
                        m_pNotification.SuccessCallback(pAnswer.Notification);
                    }
                }
                else
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Notification {0} of type {1} ended in session {2} without an answer",
                        m_pNotification.NotificationID, m_pNotification.NotificationType, m_iSessionID));
                    if (m_pNotification.FailureCallBack != null)
                    {
                        m_pNotification.FailureCallBack(m_pNotification);
                    }
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
    }
}
