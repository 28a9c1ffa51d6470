/*
 * Carries three strings for a TeamViewer session: a token, a password and a request ID. Each is
 * held in a protected field behind a plain get/set property with no checks, so null and empty
 * values pass through unchanged.
 */
namespace FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer
{
    public class TeamViewerSessionDTO
    {
        #region Members
        protected string m_TeamViewerToken;
        protected string m_Password;
        protected string m_RequestId;
        #endregion // Members

        #region Public Properties
        public string TeamViewerToken 
        {
            get { return m_TeamViewerToken; }
            set { this.m_TeamViewerToken = value; }
        }

        public string Password
        {
            get { return m_Password; }
            set { this.m_Password = value; }
        }

        public string RequestId
        {
            get { return m_RequestId; }
            set { m_RequestId = value; }
        }
        #endregion
    }
}
