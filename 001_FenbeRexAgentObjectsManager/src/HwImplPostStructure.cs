/*
 * Holds the settings for one request to a server: an action description, a URL tail, a byte
 * payload, a servlet name, several flags, and an optional finalize delegate that is reached only
 * through the property below. All other fields are public, so callers fill them in directly after
 * construction.
 */
using FenbeRex.BelveRex;

namespace FenbeRex.AgentObjectsManager
{
    public class HwImplPostStructure
    {
        public string m_ActionDescription = string.Empty;
        public string m_UrlTail = string.Empty;
        public byte[] m_HandlerData = null;
        public string m_ServletName = string.Empty;
        public bool m_bPost = true;
        public bool m_bUseRds;
        public bool m_AddRdsNameToUrlTail;
        public bool m_bForceSendRequestInDisableAgentState = false;
        protected PostFinalizeOperationDelegate m_PostFinalizeOperationDelegate = null;

        /// <summary>
        /// Resets only some fields, to the same values their initializers already give. The servlet
        /// name, m_bPost (true) and the two Rds flags keep their initializer values.
        /// </summary>
        public HwImplPostStructure()
        {
            m_ActionDescription = string.Empty;
            m_UrlTail = string.Empty;
            m_HandlerData = null;
            m_PostFinalizeOperationDelegate = null;
            m_bForceSendRequestInDisableAgentState = false;
        }
        public PostFinalizeOperationDelegate PostFinalizeOperationDelegate
        {
            get { return m_PostFinalizeOperationDelegate; }
            set { m_PostFinalizeOperationDelegate = value; }
        }
    }
}
