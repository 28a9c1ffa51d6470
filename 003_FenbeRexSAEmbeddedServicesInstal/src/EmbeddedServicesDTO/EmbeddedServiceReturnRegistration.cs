/*
 * Two plain string and flag holders: one pairs a registration flag with an error text, the other
 * carries account, agent version and asset identifiers.
 */
namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO
{
    public class EmbeddedServicesReturnRegistration
    {
        public bool isRegisteredByFenberex { get; set; }
        public string errorDescription { get; set; }

    }

    public class EmbeddedServiceStatus
    {
        public string accountId { get; set; }
        public string agentVersion { get; set; }
        public string assetId { get; set; }
    }
}
