/*
 * Holds one three-state install flag behind a private lock, so threads that share an instance read
 * and write it one at a time. The flag starts as unknown, the zero value.
 */
namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices
{
    public class SharedMemoryForEmbeddedServices
    {
        public enum eInstalledbyFenbeRex
        {
            unknown = 0,
            installed = 1,
            uninstalled = 2
        }

        #region Private members

        private eInstalledbyFenbeRex m_IsInstalled;
        /// <summary>
        /// Each get or set takes the lock separately, so reading the flag and then writing it in
        /// two calls is not one atomic step.
        /// </summary>
        private object m_Sync = new object();

        #endregion

        #region Public Members

        public eInstalledbyFenbeRex IsInstalled
        {
            get
            {
                lock (m_Sync)
                {
                    return m_IsInstalled;
                }
            }
            set
            {
                lock (m_Sync)
                {
                    m_IsInstalled = value;
                }
            }
        }

        #endregion
    }
}
