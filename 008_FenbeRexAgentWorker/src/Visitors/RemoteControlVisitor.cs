/*
 * Builds an XML configuration document from the element's agent data, then hands the element to a
 * visitor. The configuration object is created in the constructor and exposed through a property
 * whose setter can replace it.
 */
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentWorker.Visitors
{
    public class RemoteControlVisitor : AgentElementFunctinality, FenbeRex.AgentWorker.Visitors.AgentElement
    {
        #region Members
        private XmlConfRemoteControl m_XmlConfRemoteControl;
        public XmlConfRemoteControl XmlConfRemoteControl
        {
            get
            {
                return m_XmlConfRemoteControl;
            }
            set
            {
                m_XmlConfRemoteControl = value;
            }
        }
        #endregion


        public RemoteControlVisitor()
        {
            m_XmlConfRemoteControl = new XmlConfRemoteControl();
            m_DeviceName = "RcLauncher";
        }


        public bool accept(AgentVisitor visitor)
        {
            bool bRet = true;

            // A false result here returns at once, so the visitor runs only after the document was
            // built.
            bRet = m_XmlConfRemoteControl.CreateXMLDoc(this.m_pAgentData);
            if (bRet != true)
            {
                return bRet;
            }

            bRet = visitor.Visit(this);
            return bRet;
        }
    }
}
