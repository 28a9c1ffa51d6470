/*
 * Declares the engine operations (install, uninstall, upgrade, version query, installed checks,
 * extra data, dispose) as abstract members that each concrete engine must supply. It also gives
 * every engine a shared helper that turns the key/value array carried by EmbeddedServiceData into
 * a dictionary. The helper reports failure through the Error it returns rather than by throwing.
 */
using System;
using System.Collections.Generic;
using FenbeRex.ZendaNex.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex.EmbeddedServices.EmbeddedServiceEngines
{
    /// <summary>
    /// Every IEmbeddedServicesEngine member is left abstract here, so a subclass must implement all
    /// of them before it can be created.
    /// </summary>
    public abstract class AbstractServiceEngines : IEmbeddedServicesEngine
    {
        #region Public Methods

		public abstract bool IsEmbeddedServiceInstalled(EmbeddedServiceData a_EmbeddedServiceData);
		public abstract bool IsEmbeddedServiceInstalledByFenbeRex(EmbeddedServiceData a_EmbeddedServiceData);
        /// <summary>
        /// a_SeupFolderPath is passed only to the install and upgrade operations; the other
        /// operations receive just the service data.
        /// </summary>
        public abstract Error.Error InstallEmbeddedService(EmbeddedServiceData  a_EmbeddedServiceData, string a_SeupFolderPath);
        public abstract Error.Error UnInstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData);
        public abstract bool IsNeedtoUpgrade(EmbeddedServiceData a_EmbeddedServiceData);
        public abstract Error.Error Upgrade(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath);
        /// <summary>
        /// Takes both the requested service data and the result object, so an engine can attach
        /// output to the result it returns.
        /// </summary>
        public abstract Error.Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult);
		public abstract string GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData);
        public abstract void Dispose();
	
        #endregion

        #region Protected Methods

        /// <summary>
        /// this method convert the extra data to a dictionary
        /// </summary>
        protected Error.Error ConvertExtraDataToDictionary(KeyValuePair<string, string>[] a_Data, ref Dictionary<string, string> a_ExtraDataDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error err = new Error.Error();
            try
            {
                // A new dictionary is always assigned, so any dictionary the caller passed in by
                // ref is replaced, not extended.
                a_ExtraDataDictionary = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> data in a_Data)
                {
                    // On a duplicate key the first value wins, so [("a","1"),("a","2")] yields
                    // {a:"1"}; a null key makes ContainsKey throw, which lands in the catch below.
                    if (!a_ExtraDataDictionary.ContainsKey(data.Key))//enable only unique key
                    {
                        a_ExtraDataDictionary.Add(data.Key, data.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                // A null a_Data array also ends up here, because the foreach throws; the caller
                // then gets null and must check the returned Error before using the dictionary.
                a_ExtraDataDictionary = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }
        #endregion

    }
}
