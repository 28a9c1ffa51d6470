using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject;
using FenbeRex.ZendaNex.UnmanagedInterface.ToastNotificationsEngineUtilities;

namespace FenbeRex.SessionUtilities
{
    /// <summary>
    /// The "notification" verb: serves the pipe the agent's SessionsManager connects to, receives
    /// one notification, shows it to the user (as a toast when EnableToastNotifications is set,
    /// otherwise in NotificationForm) and sends the answered notification back when the agent asks
    /// for the status. A ProcessExit from the agent closes the notification unanswered.
    /// </summary>
    class NotificationEngine : INamePipeCommunicationControlInterface
    {
        /// <summary>
        /// Passed with every toast as its application id.
        /// </summary>
        protected const string TOAST_APP_ID = "com.fenberex.agent";

        /// <summary>
        /// Set and cleared only under m_pSynchronizationObject, since StopCommandReceived reads it
        /// from the pipe thread while the window runs on this one.
        /// </summary>
        protected NotificationForm m_pNotificationForm;
        /// <summary>
        /// Set by the toast's answer or by the agent's stop and never reset, so a stop that arrives
        /// before the wait makes the wait return at once.
        /// </summary>
        protected ManualResetEvent m_pToastAnswerEvent = new ManualResetEvent(false);
        /// <summary>
        /// Kept in a field because ToastCallback gets only the id and the reply text and must write
        /// the answer into this data.
        /// </summary>
        protected BaseNotificationData m_pToastNotificationData;
        /// <summary>
        /// Set once from the pipe thread and never cleared; when set, a closed window or toast does
        /// not count as answered.
        /// </summary>
        protected bool m_bStopCommandReceived;
        /// <summary>
        /// Guards the flag and the form together, so a stop cannot fall between the flag check and
        /// the form's creation.
        /// </summary>
        protected object m_pSynchronizationObject = new object();

        /// <summary>
        /// Returns an eExitCodes value as int: eNamePipeNotSupplied for a null or empty pipe name,
        /// eErrorInShowNotification when nothing was received or nothing was answered.
        /// </summary>
        public int Run(string a_szPipeName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eExitCodes l_eRetCode = eExitCodes.eNoError;
            Error l_oError = new Error();
            NamePipeCommunicationWrapper l_pNamePipeCommunicationWrapper = null;
            HandleNamePipeCommunicationThread<NotificationNamePipeDataObject> l_pCommunicationThread = null;
            BaseNamePipeDataObject l_pMessage = null;
            NotificationNamePipeDataObject l_pNotificationMessage = null;
            bool l_bAnswered = false;

            try
            {
                if (string.IsNullOrEmpty(a_szPipeName))
                {
                    Log4cplus.ERROR_LogMessage("Error: The name pipe was not supplied");
                    l_eRetCode = eExitCodes.eNamePipeNotSupplied;
                    goto Label_LeaveRun;
                }

                l_pNamePipeCommunicationWrapper = new NamePipeCommunicationWrapper();
                // Each pipe step runs only if the one before succeeded; l_oError keeps the first
                // failure.
                l_oError = l_pNamePipeCommunicationWrapper.Init(a_szPipeName, typeof(NotificationNamePipeDataObject));
                if (l_oError.Success)
                {
                    l_oError = l_pNamePipeCommunicationWrapper.CreatePipeServer();
                }
                if (l_oError.Success)
                {
                    l_oError = l_pNamePipeCommunicationWrapper.ReceiveMessage(ref l_pMessage);
                }
                // The cast gives null for any other message type, so one check covers a failed
                // receive, a wrong type and a message without a notification.
                l_pNotificationMessage = l_pMessage as NotificationNamePipeDataObject;
                if (!l_oError.Success || l_pNotificationMessage == null || l_pNotificationMessage.Notification == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to receive the notification from pipe {0}", a_szPipeName));
                    l_eRetCode = eExitCodes.eErrorInShowNotification;
                    goto Label_LeaveRun;
                }

                Log4cplus.INFO_LogMessage(string.Format("Info: Received notification {0} of type {1}",
                    l_pNotificationMessage.Notification.NotificationID, l_pNotificationMessage.Notification.NotificationType));

                // From here the agent's status requests are answered while the notification is open.
                l_pCommunicationThread = new HandleNamePipeCommunicationThread<NotificationNamePipeDataObject>();
                l_oError = l_pCommunicationThread.Init(l_pNamePipeCommunicationWrapper, this);
                // A failed Init only logs; the thread is still started.
                if (!l_oError.Success)
                {
                    Log4cplus.WARN_LogMessage("Warning: The exit event of the session utilities is not available, the agent's status requests still end the exchange");
                }
                // Started before the notification is shown, so a ProcessExit can close it while it
                // is open.
                l_oError = l_pCommunicationThread.Start();

                if (l_pNotificationMessage.Notification.EnableToastNotifications)
                {
                    l_bAnswered = ShowToastNotification(l_pNotificationMessage.Notification);
                }
                else
                {
                    l_bAnswered = ShowNotificationWindow(l_pNotificationMessage.Notification);
                }

                if (l_bAnswered)
                {
                    // The received message is handed back as the response to the agent's next
                    // status request.
                    l_pCommunicationThread.ClientResponse = l_pNotificationMessage;
                }
                else
                {
                    // No answer to give: closing the pipe ends the agent's exchange without one.
                    l_eRetCode = eExitCodes.eErrorInShowNotification;
                    l_pNamePipeCommunicationWrapper.Dispose();
                    // Nulled so the cleanup below does not dispose it a second time.
                    l_pNamePipeCommunicationWrapper = null;
                }
            }
            catch (Exception l_oException)
            {
                // Any exception counts as a failed show; the cleanup below still runs.
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
                l_eRetCode = eExitCodes.eErrorInShowNotification;
            }

            // Also reached by the early gotos, with the thread still null, so only the wrapper is
            // disposed then.
            Label_LeaveRun:
            try
            {
                // The thread goes first because it uses the wrapper, which is disposed after it.
                if (l_pCommunicationThread != null)
                {
                    // Waits until the agent has taken the answer.
                    l_pCommunicationThread.Dispose();
                }
                if (l_pNamePipeCommunicationWrapper != null)
                {
                    l_pNamePipeCommunicationWrapper.Dispose();
                }
            }
            catch (Exception l_oException)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), l_oException.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return (int)l_eRetCode;
        }

        /// <summary>
        /// The data of the notification types this verb shows; the others have their own verbs.
        /// </summary>
        protected static BaseNotificationData GetNotificationData(NotificationImp a_pNotification)
        {
            // Null for any other type; both callers log that and report the notification as not
            // answered.
            switch (a_pNotification.NotificationType)
            {
                case eNotificationTypes.eBroadcastNotification:
                    return a_pNotification.BroadcastNotification;
                case eNotificationTypes.eChatNotification:
                    return a_pNotification.ChatNotification;
                case eNotificationTypes.eRemoteControlNotification:
                    return a_pNotification.RemoteControlNotification;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Shows the window until the user closes it, answers it, or the agent closes it. Returns
        /// true when the notification is to be sent back as answered.
        /// </summary>
        protected bool ShowNotificationWindow(NotificationImp a_pNotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = false;
            // Called before the try; Run has already checked that the notification is not null.
            BaseNotificationData l_pData = GetNotificationData(a_pNotification);

            try
            {
                if (l_pData == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: No window for notification type {0}", a_pNotification.NotificationType));
                    goto Label_LeaveShowNotificationWindow;
                }

                // A stop received before this point returns without showing anything; one received
                // after the form exists reaches it through CloseFromAgent, which also covers a
                // form without a handle yet.
                lock (m_pSynchronizationObject)
                {
                    if (m_bStopCommandReceived)
                    {
                        Log4cplus.INFO_LogMessage("Info: The agent closed the notification before it was shown");
                        goto Label_LeaveShowNotificationWindow;
                    }
                    m_pNotificationForm = new NotificationForm(l_pData);
                }

                Application.EnableVisualStyles();
                // Blocks this thread in the form's message loop until the form closes.
                Application.Run(m_pNotificationForm);

                lock (m_pSynchronizationObject)
                {
                    // The agent sets the flag before it closes the form, so an unset flag means
                    // the user closed it, by a button or by the close box; with the close box the
                    // data goes back without an answer set.
                    l_bRetVal = !m_bStopCommandReceived;
                    // Cleared under the lock so a later stop does not call into the closed form.
                    m_pNotificationForm = null;
                }
                Log4cplus.INFO_LogMessage(string.Format("Info: The notification window closed, {0}", l_bRetVal ? "by the user" : "by the agent"));
            }
            catch (Exception l_oException)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), l_oException.Message));
                l_bRetVal = false;
            }

            Label_LeaveShowNotificationWindow:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Shows the toast and waits for the button the user pressed (the toast's argument is
        /// "&lt;id&gt;_&lt;button text&gt;") or for the agent's close.
        /// </summary>
        protected bool ShowToastNotification(NotificationImp a_pNotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = false;
            ToastNotificationsEngineUtilities l_pToast = new ToastNotificationsEngineUtilities();
            // Held in a local so GC.KeepAlive below can keep it reachable while the engine may
            // still call it.
            ToastNotificationsEngineUtilities.NotificationCallback l_pCallback = new ToastNotificationsEngineUtilities.NotificationCallback(ToastCallback);

            try
            {
                // An unknown type, a failed Init and a failed show all skip the wait and return
                // false.
                m_pToastNotificationData = GetNotificationData(a_pNotification);
                if (m_pToastNotificationData == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: No toast for notification type {0}", a_pNotification.NotificationType));
                }
                else if (!l_pToast.Init())
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to init the toast notifications engine");
                }
                else if (!l_pToast.ShowInteractiveToastNotification(TOAST_APP_ID, a_pNotification.NotificationID.ToString(), m_pToastNotificationData, l_pCallback))
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to show the toast notification");
                }
                else
                {
                    // No timeout: returns only on the toast's answer or the agent's stop.
                    m_pToastAnswerEvent.WaitOne();
                    // A stop wins over an answer that came in with it.
                    l_bRetVal = !m_bStopCommandReceived;
                }
                // Keeps the delegate from being collected before the wait ends, while the engine
                // holds only a pointer to it.
                GC.KeepAlive(l_pCallback);
            }
            catch (Exception l_oException)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), l_oException.Message));
                l_bRetVal = false;
            }
            finally
            {
                // Disposed on every path, also after a failed Init.
                l_pToast.Dispose();
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Runs on the engine's thread. A reply "5_OK" gives the button "OK"; without an underscore
        /// IndexOf gives -1, so the whole reply is used.
        /// </summary>
        protected void ToastCallback(Int32 a_NotificationID, IntPtr a_NotificationReply)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                // A null pointer gives a null reply and so a null button, which still marks a
                // broadcast as responded.
                string l_szReply = Marshal.PtrToStringUni(a_NotificationReply);
                string l_szButton = (l_szReply == null) ? null : l_szReply.Substring(l_szReply.IndexOf('_') + 1);
                Log4cplus.INFO_LogMessage(string.Format("Info: Toast {0} answered: {1}", a_NotificationID, l_szReply));
                NotificationForm.SetAnswer(m_pToastNotificationData, l_szButton);
            }
            catch (Exception l_oException)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), l_oException.Message));
            }
            // Outside the try, so the waiting thread is released even when reading the reply or
            // SetAnswer throws.
            m_pToastAnswerEvent.Set();
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #region INamePipeCommunicationControlInterface Members

        /// <summary>
        /// Called from the pipe thread when the agent sends ProcessExit: closes what is shown.
        /// </summary>
        public Error StopCommandReceived()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_oError = new Error();
            try
            {
                lock (m_pSynchronizationObject)
                {
                    // Set before the form is closed, so ShowNotificationWindow sees it when
                    // Application.Run returns.
                    m_bStopCommandReceived = true;
                    if (m_pNotificationForm != null)
                    {
                        m_pNotificationForm.CloseFromAgent();
                    }
                }
                // Outside the lock; releases a toast that is waiting.
                m_pToastAnswerEvent.Set();
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_oError;
        }

        #endregion INamePipeCommunicationControlInterface Members
    }
}
