/*
 * Declares the outcome states an embedded-service operation can report, and the two actions,
 * deploy or undeploy, that can be applied to a service.
 */
namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO
{
    public enum EmbeddedServicesState
    {
        Installed,
        InstalledFailed,
        NotExists,
        UpgradeFailed,
        UninstallFailed,
        UninstallSuccess,
        AlreadyExists,
        UpgradeSuccess
    }
    public enum eEmbeddedServiceAction
    {
        Undeploy,
        Deploy
    }
}
