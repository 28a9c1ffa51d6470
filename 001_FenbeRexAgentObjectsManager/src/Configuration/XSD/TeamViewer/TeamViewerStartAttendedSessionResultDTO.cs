/*
 * Adds one flag, AdminPrivilegesInvalid, to the start-session result. It defaults to false and
 * changes only when a caller sets it; every other result field comes from the base class.
 */
namespace FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer
{
    public class TeamViewerStartAttendedSessionResultDTO : TeamViewerStartSessionResultDTO
    {
        #region Members
        protected bool m_AdminPrivilegesInvalid;
        #endregion

        #region Public Properties
        public bool AdminPrivilegesInvalid
        {
            get { return m_AdminPrivilegesInvalid; }
            set { m_AdminPrivilegesInvalid = value; }
        }
        #endregion
    }
}
