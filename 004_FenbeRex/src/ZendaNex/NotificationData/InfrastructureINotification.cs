/*
 * Defines the notification contract: an ID, a type, a toast flag, and success and failure
 * callbacks that XmlIgnore keeps out of XML serialization.
 */
using System.Xml.Serialization;
using FenbeRex.BelveRex;

namespace FenbeRex.ZendaNex.NotificationData
{
    public delegate void OnFinish(INotification a_INotification);

    public enum eHotKeyAction
    {
        eSubmitImage,
        eSubmitVideo,
        eCancel
    }

    public interface INotification
    {
        [XmlIgnore]
        OnFinish SuccessCallback { get; set; }
        [XmlIgnore]
        OnFinish FailureCallBack { get; set; }
        int NotificationID { get; set; }
        eNotificationTypes NotificationType { get; set; }
        bool EnableToastNotifications { get; set; }
    }
}
