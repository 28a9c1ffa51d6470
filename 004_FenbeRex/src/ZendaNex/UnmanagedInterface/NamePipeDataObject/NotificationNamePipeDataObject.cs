using System.Xml.Serialization;

using Log4cplus = FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus;
using FenbeRex.ZendaNex.NotificationData;

namespace FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject
{
    /// <summary>
    /// Pipe message between the agent's SessionsManager and the session utilities' notification
    /// verb: the agent sends the notification to show, and the session utilities send the same
    /// notification back, with the user's answer filled in, when it exits.
    /// </summary>
    public class NotificationNamePipeDataObject : BaseNamePipeDataObject
    {
        protected NotificationImp m_pNotification;

        public NotificationNamePipeDataObject()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        [XmlElement("Notification")]
        public NotificationImp Notification
        {
            get { return m_pNotification; }
            set { m_pNotification = value; }
        }
    }
}
