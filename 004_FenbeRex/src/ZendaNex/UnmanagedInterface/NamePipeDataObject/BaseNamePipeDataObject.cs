/*
 * Abstract base for the XML-serialized messages exchanged over the named pipe; it carries only a
 * status string, and its constructor and finalizer do nothing but log.
 */
using System.Xml.Serialization;
using Log4cplus = FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus;

namespace FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject
{
    public abstract class BaseNamePipeDataObject
    {
        protected string m_CurrentStatus;

        public BaseNamePipeDataObject()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        ~BaseNamePipeDataObject()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Serialized under the CurrentStatus element; any string, including null, is stored
        /// without checks.
        /// </summary>
        [XmlElement("CurrentStatus")]
        public string CurrentStatus
        {
            get { return m_CurrentStatus; }
            set { m_CurrentStatus = value; }
        }
    }
}
