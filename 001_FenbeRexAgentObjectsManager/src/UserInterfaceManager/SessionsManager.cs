using System;
using System.Threading;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.NamePipeCommunication;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;

namespace FenbeRex.AgentObjectsManager.UserInterfaceManager
{
    /// <summary>
    /// Shows notifications in the users' sessions. Each notification gets its own session
    /// utilities process ("notification" verb) and pipe; the answer comes back through the
    /// notification's SuccessCallback, or FailureCallBack when none comes back. The session
    /// utilities signal their exit through PopUpManager's machine-wide event.
    /// </summary>
    public class SessionsManager
    {
        protected NamePipeCommunicationThreadList m_oNotificationThreads = new NamePipeCommunicationThreadList();
        protected object m_pSynchronizationObject = new object();
        protected bool m_bIsExitSignalStarted;
        protected Random m_oRandom = new Random();

        public Error ShowNotification(int a_iSessionID, NotificationImp a_pNotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            NotificationNamePipeCommunicationThread pThread = null;
            string szPipeName = null;
            try
            {
                StartExitSignal();
                m_oNotificationThreads.CleanCompletedProcess();

                lock (m_pSynchronizationObject)
                {
                    szPipeName = string.Format(@"\\.\pipe\Notification_{0}_{1}_{2}", a_iSessionID, a_pNotification.NotificationID, m_oRandom.Next());
                }

                pThread = new NotificationNamePipeCommunicationThread();
                pError = pThread.Init((uint)a_iSessionID, a_pNotification, szPipeName);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to init the notification thread for session {0}", a_iSessionID));
                }
                else
                {
                    m_oNotificationThreads.Add(pThread);
                    pError = pThread.Start();
                    Log4cplus.INFO_LogMessage(string.Format("Info: Notification {0} of type {1} sent to session {2} through pipe {3}",
                        a_pNotification.NotificationID, a_pNotification.NotificationType, a_iSessionID, szPipeName));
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

        /// <summary>
        /// Tells every open notification of the type to close; their FailureCallBack runs, since
        /// they end without an answer.
        /// </summary>
        public Error CloseNotificationByType(eNotificationTypes a_eNotificationType)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                foreach (BaseNamePipeCommunicationThread pThread in m_oNotificationThreads.ToArray())
                {
                    NotificationNamePipeCommunicationThread pNotificationThread = pThread as NotificationNamePipeCommunicationThread;
                    if (pNotificationThread != null && pNotificationThread.IsLive
                        && pNotificationThread.Notification.NotificationType == a_eNotificationType)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: Closing notification {0} of type {1} in session {2}",
                            pNotificationThread.Notification.NotificationID, a_eNotificationType, pNotificationThread.SessionID));
                        pNotificationThread.Stop();
                    }
                }
                m_oNotificationThreads.CleanCompletedProcess();
            }
            catch (Exception ex)
            {
                pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Starts PopUpManager, whose event the session utilities set when they exit, once.
        /// </summary>
        protected void StartExitSignal()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            PopUpManager pPopUpManager = null;
            lock (m_pSynchronizationObject)
            {
                if (!m_bIsExitSignalStarted)
                {
                    m_bIsExitSignalStarted = true;
                    pPopUpManager = CSingleton<PopUpManager>.CreateInstance();
                    if (pPopUpManager.Init() == eSAEnumerationsError.SAHW_NO_ERR && pPopUpManager.Start())
                    {
                        Log4cplus.INFO_LogMessage("Info: The session utilities exit event is watched");
                    }
                    else
                    {
                        Log4cplus.ERROR_LogMessage("Error: The session utilities exit event is not available");
                    }
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
