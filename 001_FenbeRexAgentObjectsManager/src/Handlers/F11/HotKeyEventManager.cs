/*
 * Keeps at most one pending hot-key video task per session ID, storing the logged-in user name and
 * the recording settings as notification data. RegistrationNewTask adds a task, UnRegistrationTask
 * removes it and closes hot-key notifications, and the indexer reads a task back. Every access
 * locks the dictionary itself, and the two registration methods report problems through the
 * returned Error instead of throwing.
 */
using System;
using System.Collections.Generic;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.AgentObjectsManager.UserInterfaceManager;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.FenbeRexHandler;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.AgentObjectsManager.Handlers.F11.VideoRecording;



namespace FenbeRex.AgentObjectsManager.Handlers.F11
{
    class HotKeyEventManager
    {
        /// <summary>
        /// Keyed by session ID and also used as the lock object for every read and write.
        /// </summary>
        protected Dictionary<UInt32, HotKeyEventNotificationData> m_HotKeyTaskList;
        public HotKeyEventManager()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_HotKeyTaskList = new Dictionary<UInt32, HotKeyEventNotificationData>();
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public Error RegistrationNewTask(UInt32 a_SessionID, VideoRecordingSettings a_VideoRecordingSettings)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            HotKeyEventNotificationData l_HotKeyEventNotificationData = null;
            String l_LogInUserName = null;
            try
            {
                lock (m_HotKeyTaskList)
                {
                    // A duplicate session ID is rejected, and the existing entry is left
                    // untouched.
                    if (m_HotKeyTaskList.ContainsKey(a_SessionID))
                    {
                        l_Error.SetError(0, String.Format("The SessionID {0} already have hot key task in process", a_SessionID));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }
                    else if (!ReportSessionHelper.GetLogInUserNameBySessionID(a_SessionID, ref l_LogInUserName))
                    {
                        l_Error.SetError(0, String.Format("Failed to get login user name by session id"));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }
                    else
                    {
                        // The settings are copied field by field at registration. A null
                        // a_VideoRecordingSettings throws here and is reported by the catch below.
                        l_HotKeyEventNotificationData = new HotKeyEventNotificationData();
                        l_HotKeyEventNotificationData.UserName = l_LogInUserName;
                        l_HotKeyEventNotificationData.SessionID = a_SessionID;
                        l_HotKeyEventNotificationData.EncodedName = a_VideoRecordingSettings.EncodedName;
                        l_HotKeyEventNotificationData.Bitrate = a_VideoRecordingSettings.BitRate;
                        l_HotKeyEventNotificationData.MaxLength = a_VideoRecordingSettings.MaxLength;

                        m_HotKeyTaskList.Add(a_SessionID, l_HotKeyEventNotificationData);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions become the returned Error, so callers must check its result instead
                // of catching.
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
        public Error UnRegistrationTask(UInt32 a_SessionID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            try
            {
                lock (m_HotKeyTaskList)
                {
                    // An unknown session ID is reported through the returned Error, and nothing is
                    // closed.
                    if (!m_HotKeyTaskList.ContainsKey(a_SessionID))
                    {
                        l_Error.SetError(0, String.Format("The SessionID {0} not found in the task list", a_SessionID));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }
                    else
                    {
                        m_HotKeyTaskList.Remove(a_SessionID);

                        // The close goes by notification type only; no session ID is passed to
                        // SessionsManager.
                        CSingleton<SessionsManager>.CreateInstance().CloseNotificationByType(eNotificationTypes.eHotKeyNotification); 
                    }
                }
            }

            catch (Exception ex)
            {
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
        /// <summary>
        /// Unlike the registration methods, this indexer throws rather than returning an Error, so
        /// callers need a registered session.
        /// </summary>
        public HotKeyEventNotificationData this[UInt32 a_SessionID]
        {
            get
            {
                lock (m_HotKeyTaskList)
                {
                    // An unknown session ID throws KeyNotFoundException. The value returned is
                    // the one read while the lock is held.
                    HotKeyEventNotificationData l_HotKeyEventNotificationData = m_HotKeyTaskList[a_SessionID];
                    return l_HotKeyEventNotificationData;
                }
            }
        }
    }
}
