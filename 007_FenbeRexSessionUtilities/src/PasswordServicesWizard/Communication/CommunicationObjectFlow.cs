/*
 * Stores the state of one password-service exchange: a JSON object, an item type, whether the user
 * is valid, the last error and whether the password was reset. Each value is a read-write property
 * over a protected field, with no checks, so callers may set them in any order.
 */
using FenbeRex.ZendaNex.PasswordServicesWizard.Communication;

namespace FenbeRex.SessionUtilities.PasswordServicesWizard.Communication
{
    public class CommunicationObjectFlow
    {
        /// <summary>
        /// Subclasses can reach these protected fields directly, bypassing the properties, and both
        /// paths share the same storage.
        /// </summary>
        protected PasswordServiceMainJsonObject m_pPasswordServiceMainJsonObject;
        protected ePasswordServiceItemType m_ePasswordServiceItemType;
        protected bool m_bIsUserValid;
        
        public PasswordServiceMainJsonObject PasswordServiceJsonObject
        {
            get { return m_pPasswordServiceMainJsonObject; }
            set { m_pPasswordServiceMainJsonObject = value; }
        }

        public ePasswordServiceItemType PasswordServiceItemType
        {
            get { return m_ePasswordServiceItemType; }
            set { m_ePasswordServiceItemType = value; }
        }

        public bool IsUserValid
        {
            get { return m_bIsUserValid; }
            set { m_bIsUserValid = value; }
        }

        protected ErrorObject m_LastError;

        /// <summary>
        /// Assigning a new error replaces the previous one, so only the most recent is kept.
        /// </summary>
        public ErrorObject LastError
        {
            get { return m_LastError; }
            set { m_LastError = value; }
        }
        protected bool m_IsPasswordWasReset;

        public bool IsPasswordWasReset
        {
            get { return m_IsPasswordWasReset; }
            set { m_IsPasswordWasReset = value; }
        }

        /// <summary>
        /// Does no initialisation, so every field keeps its language default until it is set.
        /// </summary>
        public CommunicationObjectFlow()
        {
        }
    }
}
