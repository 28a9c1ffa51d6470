/*
 * Plain data holders for a remote-control query about a component's version. A request names an
 * account, an agent version and a component, and a response carries a success flag, the version
 * string and an error text. A command pairs one request with a callback. No type checks or fills
 * its fields, so each value stays null or false until a caller sets it.
 */
using System;

using FenbeRex.ZendaNex;

namespace FenbeRex.AgentObjectsManager.Handlers.RemoteControl
{
    public class ComponentlVersionRequest
    {
        private System.String m_Account;
        public System.String accountId
        {
            get { return m_Account; }
            set { m_Account = value; }
        }

        private System.String m_AgentVersion;
        public System.String agentVersion
        {
            get { return m_AgentVersion; }
            set { m_AgentVersion = value; }
        }

        private System.String m_ComponentName;
        public System.String componentName
        {
            get { return m_ComponentName; }
            set { m_ComponentName = value; }
        }
    }

    public class ComponentlVersionResponse
    {
        private System.Boolean m_Requeststatus;
        /// <summary>
        /// Defaults to false, so a response whose status was never set reads as a failed request.
        /// </summary>
        public System.Boolean requestStatus
        {
            get { return m_Requeststatus; }
            set { m_Requeststatus = value; }
        }

        private System.String m_ComponentVersion;
        public System.String componentVersion
        {
            get { return m_ComponentVersion; }
            set { m_ComponentVersion = value; }
        }

        private System.String m_ErrorDescription;
        public System.String errorDescription
        {
            get { return m_ErrorDescription; }
            set { m_ErrorDescription = value; }
        }

    }

    /// <summary>
    /// Neither property is checked for null when it is set or read here.
    /// </summary>
    public class ComponentlVersionCommand
    {
        private ComponentlVersionRequest m_ComponentlVersionRequest;
        public ComponentlVersionRequest ComponentlVersionRequest
        {
            get { return m_ComponentlVersionRequest; }
            set { m_ComponentlVersionRequest = value; }
        }

        /// <summary>
        /// Only stored here; this class never invokes the callback itself.
        /// </summary>
        private PostFinalizeOperationDelegate m_Callback;
        public PostFinalizeOperationDelegate Callback
        {
            get { return m_Callback; }
            set { m_Callback = value; }
        }

    }
}
