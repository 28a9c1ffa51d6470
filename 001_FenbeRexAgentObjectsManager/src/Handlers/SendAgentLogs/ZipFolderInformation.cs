/*
 * Data holder for a base root path, a path relative to that root and an array of filter strings,
 * each a get/set property over a protected field that subclasses can use directly.
 */
namespace FenbeRex.AgentObjectsManager.Handlers.SendAgentLogs
{
    public class ZipFolderInformation
    {
        protected string[] m_filtersArr;
        protected string m_szBaseRootPath;
        protected string m_szAdditionalRelativeFromRootPath;

        public const string HEALTHCHECK_EXE_NAME = "Healthcheck.exe";

        #region Properties
        public string[] FiltersArr
        {
            get { return m_filtersArr; }
            // Keeps the caller's array reference, so later edits to that array show through here.
            set { m_filtersArr = value; }
        }

        public string BaseRootPath
        {
            get { return m_szBaseRootPath; }
            set { m_szBaseRootPath = value; }
        }

        public string AdditionalRelativeFromRootPath
        {
            get { return m_szAdditionalRelativeFromRootPath; }
            set { m_szAdditionalRelativeFromRootPath = value; }
        }
        #endregion Properties
    }
}
