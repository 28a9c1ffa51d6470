/*
 * Serves as the shared base state for the request elements: a device name, the raw payload string,
 * an operation string and a flag recording whether messages came over SSL. Subclasses read the
 * payload through m_pAgentData when they accept a visitor.
 */
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;

namespace FenbeRex.AgentWorker.Visitors
{
    public abstract class AgentElementFunctinality
    {
        protected string m_DeviceName;
        protected string m_pAgentData = String.Empty;
        protected string m_pREquiredOperation = String.Empty;
        /// <summary>
        /// This is the only field without a setter method; it changes only through
        /// CommandLineOperation.
        /// </summary>
        private string m_CommandLineOperation;
        protected bool m_bMessagesReachedFromSSL;

        public AgentElementFunctinality()
        {
            // This overrides the String.Empty initializer, so the payload is null until
            // SetCommandLineString or the AgentData setter assigns it.
            m_pAgentData = null;
        }

        /// <summary>
        /// Writes the same field as the AgentData setter and returns true unconditionally.
        /// </summary>
        public bool SetCommandLineString(String pString)
        {
            m_pAgentData = pString;
            return true;
        }

        public bool SetOperationTypeString(String pString)
        {
            m_pREquiredOperation = pString;
            return true;
        }

        public string DeviceName
        {
            get { return m_DeviceName; }
            set { m_DeviceName = value; }
        }


        public string AgentData
        {
            get { return m_pAgentData; }
            set { m_pAgentData = value; }
        }

        public string CommandLineOperation
        {
            get { return m_CommandLineOperation; }
            set { m_CommandLineOperation = value; }
        }

        public bool MessagesReachedFromSSL
        {
            get { return m_bMessagesReachedFromSSL; }
            set { m_bMessagesReachedFromSSL = value; }
        }
    }
}
