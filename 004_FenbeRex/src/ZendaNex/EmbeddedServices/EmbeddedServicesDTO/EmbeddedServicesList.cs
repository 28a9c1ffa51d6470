/*
 * Groups the service requests to process with an integer log id; both properties are plain get/set
 * with no checks, so either may be unset.
 */
namespace FenbeRex.ZendaNex.EmbeddedServices.EmbeddedServicesDTO
{
    public class EmbeddedServicesList
    {
        #region Private Fields
        
        private int m_LogId;
        private EmbeddedServiceData[] m_EmbeddedServices;

        #endregion

        #region Public Properties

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
