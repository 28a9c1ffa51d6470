/*
 * Declares the contract for an engine that manages embedded services, each described by an
 * EmbeddedServiceData. Checks return bool, the version query returns a string, and actions that
 * change the machine (install, uninstall, upgrade, adding extra data) return an Error.
 * Implementations must be disposable.
 */
using System;
using FenbeRex.ZendaNex.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.Error;
using System.Security.Permissions;
using FenbeRex.ZendaNex.Common;
using System.ServiceProcess;
using FenbeRex.ZendaNex.UnmanagedInterface;


namespace FenbeRex.ZendaNex.EmbeddedServices.EmbeddedServiceEngines
{
    public interface IEmbeddedServicesEngine:IDisposable
    {
        bool IsEmbeddedServiceInstalled(EmbeddedServiceData a_EmbeddedServiceData);
        /// <summary>
        /// Unlike IsEmbeddedServiceInstalled, this check takes the installer into account as well
        /// as whether the service is present.
        /// </summary>
        bool IsEmbeddedServiceInstalledByFenbeRex(EmbeddedServiceData a_EmbeddedServiceData);
        /// <summary>
        /// The second parameter names the folder holding the setup files for the install; Upgrade
        /// takes the same kind of folder.
        /// </summary>
        Error.Error InstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath);
        Error.Error UnInstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData);
        bool IsNeedtoUpgrade(EmbeddedServiceData a_EmbeddedServiceData);
        Error.Error Upgrade(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath);
        /// <summary>
        /// Writes additional details about the service into the supplied result object and reports
        /// the outcome as an Error.
        /// </summary>
        Error.Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData,EmbeddedServicesResult  a_EmbeddedServicesResult);
        string GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData);
    }
    
    
   
}
