/*
 * Carries one embedded service request: its name, version, the action to perform, optional
 * key/value extra data and whether an x64 installation exists. Each property reads and writes its
 * protected field directly with no checks, so null or empty values pass through unchanged.
 */
using System;
using System.Collections.Generic;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO
{
    public class EmbeddedServiceData
    {
        #region Protected members

        protected string m_Name = null;
        protected string m_Version = null;
        /// <summary>
        /// A new instance asks for Deploy until a caller assigns another action.
        /// </summary>
        protected eEmbeddedServiceAction m_Action = eEmbeddedServiceAction.Deploy;
        /// <summary>
        /// Stays null until ExtData is assigned, so readers must check for null before iterating
        /// the pairs.
        /// </summary>
        protected KeyValuePair<string, string>[] m_ExtaData = null;
        protected bool m_HasX64Installation = false;

        #endregion

        #region Public Members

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
            get { return m_Action; }
            set { m_Action = value; }
        }

        public KeyValuePair<string, string>[] ExtData
        {
            get { return m_ExtaData; }
            set { m_ExtaData = value; }
        }

        public bool HasX64Installation
        {
            get { return m_HasX64Installation; }
            set { m_HasX64Installation = value; }
        }

        #endregion
    }
}
