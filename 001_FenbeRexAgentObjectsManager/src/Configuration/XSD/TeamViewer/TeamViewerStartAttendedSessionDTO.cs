/*
 * Holds the request data for starting an attended TeamViewer session: identity values, admin
 * credentials, a zip password, a version string and the text for an optional confirmation form.
 * Every property only reads or writes its protected field, with no validation. Strings default to
 * null and DisplayConfirmationFrom defaults to false.
 */
namespace FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer
{
    public class TeamViewerStartAttendedSessionDTO
    {
        #region Members
        protected string m_RequestId;
        protected string m_UserName;
        protected string m_TeamViewerSession;
        protected string m_AdminUserName;
        protected string m_AdminPassword;
        protected string m_ZipPassword;
        protected string m_TeamViewerVersion;
        protected bool   m_DisplayConfirmationFrom;
        protected string m_ConfirmationFromMessage;
        protected string m_AcceptCaption;
        protected string m_DenyCaption;
        /// <summary>
        /// RTL is kept as a string, not a bool, so whatever text the sender supplies is stored as
        /// it is.
        /// </summary>
        protected string m_RTL;
        
        #endregion

        #region Public Properties
        public string RequestId
        {
            get { return m_RequestId; }
            set { m_RequestId = value; }
        }

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        public string TeamViewerSession
        {
            get { return m_TeamViewerSession; }
            set { m_TeamViewerSession = value; }
        }

        public string AdminPassword
        {
            get { return m_AdminPassword; }
            set { m_AdminPassword = value; }
        }

        public string AdminUserName
        {
            get { return m_AdminUserName; }
            set { m_AdminUserName = value; }
        }

        public string ZipPassword
        {
            get { return m_ZipPassword; }
            set { m_ZipPassword = value; }
        }

        public string TeamViewerVersion
        {
            get { return m_TeamViewerVersion; }
            set { m_TeamViewerVersion = value; }
        }

        public bool DisplayConfirmationFrom
        {
            get { return this.m_DisplayConfirmationFrom; }
            set { this.m_DisplayConfirmationFrom = value; }
        }

        /// <summary>
        /// ConfirmationFromMessage, AcceptCaption and DenyCaption are stored whether
        /// DisplayConfirmationFrom is true or false; nothing in this class links them.
        /// </summary>
        public string ConfirmationFromMessage
        {
            get { return this.m_ConfirmationFromMessage; }
            set { this.m_ConfirmationFromMessage = value; }
        }

        public string AcceptCaption
        {
            get { return this.m_AcceptCaption; }
            set { m_AcceptCaption = value; }
        }

        public string DenyCaption
        {
            get { return this.m_DenyCaption; }
            set { m_DenyCaption = value; }
        }

        public string RTL
        {
            get { return m_RTL; }
            set { m_RTL = value; }
        }

        #endregion
    }
}
