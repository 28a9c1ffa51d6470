/*
 * Holds the outcome of starting a TeamViewer session: a readiness flag, an error description,
 * asset and account IDs, and the request ID. Each is a plain property over a protected field.
 */
namespace FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer
{
    public class TeamViewerStartSessionResultDTO
    {
        #region Members
        protected bool m_IsTeamViewerReady;
        protected string m_ErrorDescription;
        protected string m_SenderID;
        protected string m_Account;

        protected string m_RequestId;
        #endregion
        #region Public Properties

        public bool TeamViewerReady
        {
            get { return m_IsTeamViewerReady; }
            set { m_IsTeamViewerReady = value; }
        }

        public string ErrorDescription
        {
            get { return m_ErrorDescription; }
            set { m_ErrorDescription = value; }
        }

        /// <summary>
        /// AssetId is the public name for m_SenderID, so code using the field and code using the
        /// property see the same value.
        /// </summary>
        public string AssetId
        {
            get { return m_SenderID; }
            set { m_SenderID = value; }
        }

        public string AccountId { get { return m_Account; } set { m_Account = value; } }


        public string RequestId
        {
            get { return m_RequestId; }
            set { m_RequestId = value; }
        }
        #endregion
    }
}
