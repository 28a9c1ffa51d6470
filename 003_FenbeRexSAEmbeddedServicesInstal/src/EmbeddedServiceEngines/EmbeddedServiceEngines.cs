/*
 * Defines the contract each embedded-service engine implements, plus the callback types it relies
 * on. Init gives an engine an unzip callback, a stop event and a sender ID. The other members
 * check, install, upgrade, uninstall and describe one service from its EmbeddedServiceData,
 * reporting through Error or bool results.
 */
using System;
using FenbeRex.ZendaNex.Error;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines
{
    /// <summary>
    /// Extends IDisposable, so whoever creates an engine owns it and should dispose it.
    /// </summary>
    public interface IEmbeddedServicesEngine : IDisposable
    {
        void Init(UnZipDlegate a_UnZipDlegate, System.Threading.AutoResetEvent a_StopEvent, string a_SenderID);
        bool IsEmbeddedServiceInstalled(EmbeddedServiceData a_EmbeddedServiceData);
        bool IsEmbeddedServiceInstalledByFenbeRex(EmbeddedServiceData a_EmbeddedServiceData);
        Error InstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath);
        Error UnInstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData);
        bool IsNeedtoUpgrade(EmbeddedServiceData a_EmbeddedServiceData);
        Error Upgrade(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath);
        Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult);
        string GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData);
        /// <summary>
        /// Takes the result by ref, so the implementation can change or replace the caller's result
        /// object.
        /// </summary>
        bool PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration , EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult);
        event IsEmbeddedServicesRegsterDelegate OnEmbeddedServicesRegster;
        int GetNumberOfPostToServer();
    }
    /// <summary>
    /// Handlers return the registration through the ref parameter, and PostActionAfterRegistration
    /// accepts that same type.
    /// </summary>
    public delegate Error IsEmbeddedServicesRegsterDelegate(EmbeddedServicesResult a_EmbeddedServicesResult,ref EmbeddedServicesReturnRegistration a_embeddedServicesReturnRegistration);
    
    public delegate Error UnZipDlegate(string a_FilePath);
}
