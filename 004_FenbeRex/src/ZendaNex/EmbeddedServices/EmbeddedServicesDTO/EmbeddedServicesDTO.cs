/*
 * Enumerations for the action requested on an embedded service and the state it ends up in.
 */
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.ZendaNex.EmbeddedServices.EmbeddedServicesDTO
{
    public enum eEmbeddedServiceAction
    {
        Undeploy = 0,
        /// <summary>
        /// Deploy takes the implicit value 1, directly after Undeploy = 0.
        /// </summary>
        Deploy
    }

    public enum EmbeddedServicesState
    {
        Installed = 0,
        InstalledFailed,
        NotExists,
        UpgradeFailed,
        UninstallFailed
    }

}
