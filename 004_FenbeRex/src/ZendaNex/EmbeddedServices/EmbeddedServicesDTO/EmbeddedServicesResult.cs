/*
 * Records the outcome for one embedded service: its name, state, version, extra key/value output,
 * an error text, and the sender, account and server log id it belongs to. The object is passed to
 * an engine's AddExtraData together with the matching EmbeddedServiceData, so extra output can be
 * written into ExtData. Every property is a plain get/set with no validation, so unset strings and
 * arrays stay null and ServerLogID stays 0.
 */
using System.Collections.Generic;



namespace FenbeRex.ZendaNex.EmbeddedServices.EmbeddedServicesDTO
{
    public class EmbeddedServicesResult
    {
        #region Private Fields
        protected string m_Name;
        protected EmbeddedServicesState m_State;
        protected KeyValuePair<string, string>[] m_ExtaData;
        protected string m_Version;
        protected string m_ErrorDescription;
        protected string m_SenderID;
        protected string m_Account;
        protected int m_ServerLogID;

        #endregion
        #region Public Properties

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

        /// <summary>
        /// Uses the same key/value array shape as EmbeddedServiceData.ExtData, so duplicate keys
        /// are possible here as well.
        /// </summary>
        public KeyValuePair<string, string>[] ExtData
        {
            get { return m_ExtaData; }
            set { m_ExtaData = value; }
        }

        public string EmbeddedServiceVersion
        {
            get
            {
                return m_Version;
            }
            set
            {
                m_Version = value;
            }
        }

        /// <summary>
        /// Holds text only; nothing in this class links it to State, so callers set the two
        /// separately.
        /// </summary>
        public string ErrorDescription
        {
            get
            {
                return m_ErrorDescription;
            }
            set
            {
                m_ErrorDescription = value;
            }
        }

        public string SenderID
        {
            get
            {
                return m_SenderID;
            }
            set
            {
                m_SenderID = value;
            }
        }


        public string Account
        {
            get
            {
                return m_Account;
            }
            set
            {
                m_Account = value;
            }
        }


        public int ServerLogID
        {
            get
            {
                return m_ServerLogID;
            }
            set
            {
                m_ServerLogID = value;
            }
        }
        #endregion

    }
}
