using System;
using System.IO;
using System.Reflection;
using FenbeRex.AgentObjectsManager.UserInterfaceManager;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.RemoteControl
{
    /// <summary>
    /// One remote control request after the handler has read and validated it: asks the user in
    /// the target session to accept (RemoteControlNotificationData through SessionsManager) when
    /// the settings say so, then starts the RC component (ModularComponents\RemoteControl\
    /// FenberexRcc.exe) in that session, connecting out to the VNC viewer or repeater the server
    /// named. Failures go to the server as the "failed" status through OnNotifed, and to the
    /// activity log through OnSendActivityLog.
    /// </summary>
    internal class LaunchRemoteControlConfirmation
    {
        protected const string REMOTE_CONTROL_FOLDER = "ModularComponents\\RemoteControl";
        protected const string REMOTE_CONTROL_COMPONENT_FILE = "FenberexRcc.exe";
        protected const string REMOTE_CONTROL_STATUS_FAILED = "failed";

        protected string m_RemoteControServiceDesc;
        protected string m_AdministratorMsg;
        protected string m_RemoteControlHeader;
        protected bool m_ConfirmRc;
        protected string m_CommandLine;
        protected CreateProcessInSessionUtility m_CreateProcessInSessionUtility;

        /// <summary>
        /// Status strings for the server (SAHW_REMOTE_CONTROL).
        /// </summary>
        public event RcNotificationDelegate OnNotifed;

        /// <summary>
        /// Lines for the activity log.
        /// </summary>
        public event SendActivityLogDelegate OnSendActivityLog;

        public Error Init(string a_RemoteControServiceDesc, string a_AdministratorMsg, string a_RemoteControlHeader, bool a_ConfirmRc)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_RemoteControServiceDesc = a_RemoteControServiceDesc;
            m_AdministratorMsg = a_AdministratorMsg;
            m_RemoteControlHeader = a_RemoteControlHeader;
            m_ConfirmRc = a_ConfirmRc;
            m_CreateProcessInSessionUtility = new CreateProcessInSessionUtility();
            Error l_Error = m_CreateProcessInSessionUtility.Init();
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Fills the texts the server left empty from the settings and builds the component's
        /// command line; fails when the component is not on this machine.
        /// </summary>
        public Error PreparationForStartRemoteControl(RemoteControlNotificationData a_RemoteControlNotificationData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            try
            {
                if (string.IsNullOrEmpty(a_RemoteControlNotificationData.MessageBody))
                {
                    a_RemoteControlNotificationData.MessageBody = m_AdministratorMsg;
                }
                if (string.IsNullOrEmpty(a_RemoteControlNotificationData.MessageHeader))
                {
                    a_RemoteControlNotificationData.MessageHeader = m_RemoteControlHeader;
                }

                string l_ComponentPath = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), REMOTE_CONTROL_FOLDER),
                                                      REMOTE_CONTROL_COMPONENT_FILE);
                if (!File.Exists(l_ComponentPath))
                {
                    l_Error.SetError(eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("The remote control component {0} ({1}) was not found", l_ComponentPath, m_RemoteControServiceDesc));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    ReportFailure("The remote control component is not installed");
                }
                else
                {
                    // Repeater sessions carry their id; the viewer or repeater is host::port.
                    m_CommandLine = string.Format("\"{0}\"{1} -connect {2}::{3}", l_ComponentPath,
                                                  string.IsNullOrEmpty(a_RemoteControlNotificationData.VncRepeaterSessionGuid) ? string.Empty : " -id:" + a_RemoteControlNotificationData.VncRepeaterSessionGuid,
                                                  a_RemoteControlNotificationData.VncServerAddress, a_RemoteControlNotificationData.VncServerPort);
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                ReportFailure("Encountered an unexpected error");
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Starts the component at once, or after the user in the request's session accepts.
        /// </summary>
        public Error LaunchRemoteControl(RemoteControlNotificationData a_RemoteControlNotificationData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            try
            {
                if (!m_ConfirmRc)
                {
                    l_Error = StartRemoteControl(a_RemoteControlNotificationData);
                }
                else
                {
                    NotificationImp l_Notification = new NotificationImp();
                    l_Notification.NotificationType = eNotificationTypes.eRemoteControlNotification;
                    l_Notification.RemoteControlNotification = a_RemoteControlNotificationData;
                    l_Notification.EnableToastNotifications = ConfigurationHelper.IsEnableActionCenterNotification(CSingleton<AgentConfig>.CreateInstance());
                    l_Notification.SuccessCallback = new OnFinish(OnUserResponded);
                    l_Notification.FailureCallBack = new OnFinish(OnNotificationFailed);

                    l_Error = CSingleton<SessionsManager>.CreateInstance().ShowNotification(a_RemoteControlNotificationData.SessionID, l_Notification);
                    if (!l_Error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to show the remote control confirmation in session {0}", a_RemoteControlNotificationData.SessionID));
                        ReportFailure("Encountered an unexpected error");
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                ReportFailure("Encountered an unexpected error");
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        protected void OnUserResponded(INotification a_INotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                RemoteControlNotificationData l_Data = ((NotificationImp)a_INotification).RemoteControlNotification;
                if (string.Equals(l_Data.UserResponded, l_Data.AcceptString, StringComparison.OrdinalIgnoreCase))
                {
                    Log4cplus.Persistent_LogMessage(string.Format("Info: The user {0} has accepted the remote control request", l_Data.UserName));
                    StartRemoteControl(l_Data);
                }
                else
                {
                    ReportFailure(string.Format("The user {0} has refused the remote control request", l_Data.UserName));
                }
            }
            catch (Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: System Description {0}", l_Exception.Message));
                ReportFailure("Encountered an unexpected error");
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected void OnNotificationFailed(INotification a_INotification)
        {
            ReportFailure("Encountered an unexpected error");
        }

        protected Error StartRemoteControl(RemoteControlNotificationData a_RemoteControlNotificationData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            uint l_ProcessID = m_CreateProcessInSessionUtility.CreateProcessInSession((uint)a_RemoteControlNotificationData.SessionID, m_CommandLine, 1);
            if (l_ProcessID == UInt32.MaxValue)
            {
                l_Error.SetError(eSAEnumerationsError.SAHW_ERR_CREATE_CREATE_PROCESS_AS_USER_FAILED, string.Format("Failed to start the remote control component: {0}", m_CommandLine));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                ReportFailure("Failed to start the remote control component");
            }
            else
            {
                Log4cplus.Persistent_LogMessage(string.Format("Info: The remote control component started in session {0}, process id {1}", a_RemoteControlNotificationData.SessionID, l_ProcessID));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// The "failed" status to the server and the reason to the activity log.
        /// </summary>
        protected void ReportFailure(string a_Message)
        {
            Log4cplus.ERROR_LogMessage(a_Message);
            if (OnSendActivityLog != null)
            {
                OnSendActivityLog(a_Message);
            }
            if (OnNotifed != null)
            {
                object l_Status = REMOTE_CONTROL_STATUS_FAILED;
                OnNotifed(eSAHWEventID.SAHW_REMOTE_CONTROL, ref l_Status);
            }
        }
    }
}
