using System;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    /// <summary>
    /// Texts and layout of the patch management restart prompt shown in the user's session.
    /// </summary>
    [Serializable]
    public class RebootFormLayout
    {
        public enum RebootLayout
        {
            /// <summary>
            /// The user decides: restart now, remind me later, restart at.
            /// </summary>
            RemindMeLater = 0,

            /// <summary>
            /// Notice that the machine restarts in a given number of minutes.
            /// </summary>
            BroadCastMessage = 1,

            /// <summary>
            /// The reboot setting handler asks for the layouts under these names.
            /// </summary>
            USERDECIDE = RemindMeLater,
            NOTIFICATION = BroadCastMessage,
        }

        /// <summary>
        /// The user's choice; the session returns it by name ("REMIND_ME_LT;30").
        /// </summary>
        public enum eEndUserSelection
        {
            NO_VALUE,
            RESTART_NOW,
            REMIND_ME_LT,
            REMIND_ME_BY_AGENT,
            USER_CLOSE_NOTIFICATION,
        }

        /// <summary>
        /// Index of each text in the server's notificationRebootMessages array. The number of
        /// members is the minimum length of that array.
        /// </summary>
        public enum eNotificationRebootMessagesIndex
        {
            REBOOTNOW_STRING_IDX,
            REMINDIN_STRING_IDX,
            REMIND_ME_MINUTES_STRING_IDX,
            RESTARTAT_STRING_IDX,
            DONTBOTHER_STRING_IDX,
            REMIND_ME_HOUR_STRING_IDX,
            REMIND_ME_HOURS_STRING_IDX,
            REMIND_ME_MESSAGE_STRING_IDX,
        }

        public bool RTL;
        public RebootLayout RebootLayoutType;
        public string MessageHeaderStr;
        public string MessageString;
        public string CloseString;
        public string RebootNowString;
        public string RemindInString;
        public string RemindeMinutesString;
        public string RemindeHourString;
        public string RemindeHoursString;
        public string RestartAtString;
        public string DontBotherString;
    }
}
