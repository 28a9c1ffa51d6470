/*
 * Describes one embedded service request: its name, version, the action to perform (Deploy unless
 * set otherwise), optional key/value extra data and an x64 flag. Engines receive it and read the
 * extra data through ConvertExtraDataToDictionary.
 */
using System;
using System.Collections.Generic;



namespace FenbeRex.ZendaNex.EmbeddedServices.EmbeddedServicesDTO
{
    public class EmbeddedServiceData
    {
        #region Protected Fields
        protected eEmbeddedServiceAction m_Action = eEmbeddedServiceAction.Deploy;
        protected string m_Name;
        protected string m_Version;
        /// <summary>
        /// May hold repeated keys; when converted to a dictionary only the first value for each key
        /// is kept.
        /// </summary>
        protected KeyValuePair<string, string>[] m_ExtaData;
        /// <summary>
        /// Stays false unless a caller sets it.
        /// </summary>
        protected bool m_HasX64Installation;

        #endregion

        #region Public Properties

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string EmbeddedServiceVersion
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        public eEmbeddedServiceAction Action
        {
            get
            {
                return m_Action;
            }
            set
            {
                m_Action = value;
            }
        }

        public KeyValuePair<string, string>[] ExtData
        {
            get { return m_ExtaData; }
            set { m_ExtaData = value; }
        }

        public bool HasX64Installation
        {
            get
            {
                return m_HasX64Installation;
            }
            set
            {
                m_HasX64Installation = value;
            }
        }
        #endregion
    }
}
