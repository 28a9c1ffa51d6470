/*
 * Holds the outcome reported for one embedded service: its name, state, version, extra key/value
 * data, error text, sender, account, server log id and agent version. Every property is a direct
 * get/set over a protected field, so nothing is checked or copied and a reader sees exactly what
 * the last writer stored.
 */
using System.Collections.Generic;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO
{
    public class EmbeddedServicesResult
    {
        #region Protected members

        protected string m_Name = null;
        /// <summary>
        /// Holds default(EmbeddedServicesState) until State is set, so an untouched result reports
        /// that default rather than a real outcome.
        /// </summary>
        protected EmbeddedServicesState m_State;
        /// <summary>
        /// Same key/value pair shape as EmbeddedServiceData.ExtData, and null until assigned.
        /// </summary>
        protected KeyValuePair<string, string>[] m_ExtaData = null;
        protected string m_Version = null;
        /// <summary>
        /// Null unless a caller records an error; a null value here does not by itself show that
        /// the operation ran.
        /// </summary>
        protected string m_ErrorDescription = null;
        protected string m_SenderID = null;
        protected string m_Account = null;
        /// <summary>
        /// Zero until ServerLogID is assigned.
        /// </summary>
        protected int m_ServerLogID;
        protected string m_FenbeRexAgentVersion = null;

        #endregion

        #region Public Members

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public EmbeddedServicesState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        public KeyValuePair<string, string>[] ExtData
        {
            get { return m_ExtaData; }
            set { m_ExtaData = value; }
        }

        public string EmbeddedServiceVersion
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        public string ErrorDescription
        {
            get { return m_ErrorDescription; }
            set { m_ErrorDescription = value; }
        }

        public string SenderID
        {
            get { return m_SenderID; }
            set { m_SenderID = value; }
        }

        public string Account
        {
            set { m_Account = value; }
            get { return m_Account; }
        }

        public int ServerLogID
        {
            set { m_ServerLogID = value; }
            get { return m_ServerLogID; }
        }

        public string FenbeRexAgentVersion
        {
            get { return m_FenbeRexAgentVersion; }
            set { m_FenbeRexAgentVersion = value; }
        }

        #endregion

    }
}
