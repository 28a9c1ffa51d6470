using System;
using System.Threading;
using System.Xml.Serialization;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex.NotificationData
{
    /// <summary>
    /// One notification shown in a user's session: its type, the payload of that type, and the
    /// callbacks run when the session reports the outcome. Each instance gets its own
    /// NotificationID when it is created, so callers can key on it before showing it.
    /// </summary>
    [XmlRoot("NotificationImp")]
    public class NotificationImp : INotification
    {
        private static int s_iLastNotificationID;

        public NotificationImp()
        {
            NotificationID = Interlocked.Increment(ref s_iLastNotificationID);
        }

        [XmlIgnore]
        public OnFinish SuccessCallback { get; set; }

        [XmlIgnore]
        public OnFinish FailureCallBack { get; set; }

        public int NotificationID { get; set; }

        public eNotificationTypes NotificationType { get; set; }

        public bool EnableToastNotifications { get; set; }

        public BroadcastNotificationData BroadcastNotification { get; set; }

        public ChatNotificationData ChatNotification { get; set; }

        public HotKeyEventNotificationData HotKeyEventData { get; set; }

        public RemoteControlNotificationData RemoteControlNotification { get; set; }

        public RebootSettingNotificationData RebootSettingNotification { get; set; }

        public ShowLoadingNotificationData ShowLoadingNotificationData { get; set; }

        public TeamViewerAttendedSessionData AttendedSessionData { get; set; }
    }

    /// <summary>
    /// Remote control confirmation: an accept/deny prompt like the chat one (same toast, same
    /// UserResponded answer) plus the details of the requested VNC session.
    /// </summary>
    [XmlRoot("RemoteControlNotificationData")]
    public class RemoteControlNotificationData : ChatNotificationData
    {
        public string DomainName { get; set; }

        public string ClientName { get; set; }

        public int SessionID { get; set; }

        public string VncServerAddress { get; set; }

        public short VncServerPort { get; set; }

        public string VncRepeaterSessionGuid { get; set; }

        public bool EnableSSL { get; set; }
    }

    /// <summary>
    /// Patch management restart prompt; ClientResponse is the user's answer as
    /// "&lt;eEndUserSelection name&gt;;&lt;number&gt;".
    /// </summary>
    [XmlRoot("RebootSettingNotificationData")]
    public class RebootSettingNotificationData
    {
        public RebootFormLayout RebootFormVaues { get; set; }

        public string ClientResponse { get; set; }
    }

    /// <summary>
    /// TeamViewer QuickSupport run in the user's session; the session fills the result fields.
    /// </summary>
    [XmlRoot("TeamViewerAttendedSessionData")]
    public class TeamViewerAttendedSessionData
    {
        public string TeamViewerQSPath { get; set; }

        public string RequestId { get; set; }

        public string AdminUserName { get; set; }

        public string AdminPassword { get; set; }

        public bool TeamViewerQSSucceeded { get; set; }

        public bool AdminPrivilegesInvalid { get; set; }

        public string ErrorDescription { get; set; }
    }

    [XmlRoot("ShowLoadingNotificationData")]
    public class ShowLoadingNotificationData
    {
        public uint SessionID { get; set; }
    }
}
