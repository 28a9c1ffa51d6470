/*
 * Defines the shared base for embedded-service engines. Derived classes supply the install,
 * uninstall, upgrade, version and configuration steps, and this class holds the state they share.
 * Init stores the unzip delegate, stop event and sender ID in protected fields that derived
 * engines read. Handlers added through OnEmbeddedServicesRegster go into a protected delegate that
 * derived classes can invoke. ConvertExtraDataToDictionary turns a service's key/value extra data
 * into a dictionary that derived engines look settings up in.
 */
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.Configuration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.SystemCallFactory;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines
{
    public abstract class AbstractServiceEngines : IEmbeddedServicesEngine, IDisposable
    {
        protected UnZipDlegate m_UnZipDlegate = null;
        protected AutoResetEvent m_StopEvent = null;
        protected String m_SenderID = null;

        /// <summary>
        /// Starts at -1, and nothing in this class changes it. GetNumberOfPostToServer returns it
        /// as stored, so callers get -1 unless a derived engine assigns a value.
        /// </summary>
        protected int m_NumberOfPostToServer = -1;
        /// <summary>
        /// The explicit accessors route handlers into the protected field below. A field-like event
        /// could only be raised from this class, but the field lets derived engines invoke the
        /// combined delegate.
        /// </summary>
        public event IsEmbeddedServicesRegsterDelegate OnEmbeddedServicesRegster
        {
            add { m_EmbeddedServicesRegisterCallback += value; }
            remove { m_EmbeddedServicesRegisterCallback -= value; }
        }

        protected IsEmbeddedServicesRegsterDelegate m_EmbeddedServicesRegisterCallback;

        #region IEmbeddedServicesEngine Members


        public abstract bool IsEmbeddedServiceInstalled(EmbeddedServiceData a_EmbeddedServiceData);


        public abstract bool IsEmbeddedServiceInstalledByFenbeRex(EmbeddedServiceData a_EmbeddedServiceData);

        public abstract Error InstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData, String a_SeupFolderPath);


        public abstract Error UnInstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData);


        public abstract bool IsNeedtoUpgrade(EmbeddedServiceData a_EmbeddedServiceData);


        public abstract Error Upgrade(EmbeddedServiceData a_EmbeddedServiceData, String a_SeupFolderPath);


        public abstract Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult);


        public abstract String GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData);


        public abstract bool PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult);


        public abstract void Dispose();

        public int GetNumberOfPostToServer()
        {
            return m_NumberOfPostToServer;
        }

        /// <summary>
        /// Stores the three values without checking them. Null arguments are kept as null, and a
        /// second call overwrites the first.
        /// </summary>
        public void Init(UnZipDlegate a_UnZipDlegate, AutoResetEvent a_StopEvent, String a_SenderID)
        {
            m_StopEvent = a_StopEvent;
            m_UnZipDlegate = a_UnZipDlegate;
            m_SenderID = a_SenderID;
        }

        /// <summary>
        /// Keeps the first value for a repeated key and drops later ones, so
        /// [("a","1"),("a","2"),("b","3")] yields {a:"1", b:"3"}. A null array yields an empty
        /// dictionary and success. A null key makes ContainsKey throw, which lands in the catch:
        /// the error is set and the output is null. Callers must check the returned error before
        /// using the dictionary.
        /// </summary>
        protected Error ConvertExtraDataToDictionary(KeyValuePair<String, String>[] a_Data, out Dictionary<String, String> a_ExtraDataDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            try
            {
                a_ExtraDataDictionary = new Dictionary<String, String>();
                if (a_Data != null)
                {
                    foreach (KeyValuePair<String, String> oItem in a_Data)
                    {
                        if (!a_ExtraDataDictionary.ContainsKey(oItem.Key))
                        {
                            a_ExtraDataDictionary.Add(oItem.Key, oItem.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                a_ExtraDataDictionary = null;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        #endregion
    }
}
