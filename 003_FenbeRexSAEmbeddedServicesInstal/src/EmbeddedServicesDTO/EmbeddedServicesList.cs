/*
 * Groups an array of service requests under one integer log id, both exposed as plain get/set
 * pairs with no validation.
 */
namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO
{
    public class EmbeddedServicesList
    {
        #region Private members

        private int m_LogId;
        /// <summary>
        /// Null until assigned; LogId starts at zero.
        /// </summary>
        private EmbeddedServiceData[] m_EmbeddedServices;

        #endregion

        #region Public Members

        public int LogId
        {
            get { return m_LogId; }
            set { m_LogId = value; }
        }

        public EmbeddedServiceData[] EmbeddedServices
        {
            get { return m_EmbeddedServices; }
            set { m_EmbeddedServices = value; }
        }

        #endregion
    }
}
