/*
 * Holds outcome flags and an error text that are serialized as the nested ResultData element of
 * PatchManagementNamePipeDataObject, each field under its own XML element. The flags default to
 * false and the description to null, so a flag never set reads the same as false on the other side
 * of the pipe.
 */
using System.Xml.Serialization;

using Log4cplus = FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus;

namespace FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject
{ 
    public class PatchManagementNamePipeResultData
    {
        // Indicate if update definitions is already succeeded
        protected bool m_bIsPatchManagementUpdateDefinitionsSucceeded;

        //  The scan response result 
        protected bool m_bIsPatchManagementScanMissingPatchesSucceeded;

        //  Indicate if LANDETRO agent is set to proxy configuration
        protected bool m_IsLandetroAgentSetToProxy;

        // If error occurred
        protected string m_szErrorDescription;

        /// <summary>
        /// Public parameterless constructor, which XmlSerializer needs to create the object while
        /// reading; it only logs.
        /// </summary>
        public PatchManagementNamePipeResultData()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        ~PatchManagementNamePipeResultData()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        [XmlElement("IsPatchManagementUpdateDefinitionsSucceeded")]
        public bool IsPatchManagementUpdateDefinitionsSucceeded
        {
            get { return m_bIsPatchManagementUpdateDefinitionsSucceeded; }
            set { m_bIsPatchManagementUpdateDefinitionsSucceeded = value; }
        }

        [XmlElement("IsPatchManagementScanMissingPatchesSucceeded")]
        public bool IsPatchManagementScanMissingPatchesSucceeded
        {
            get { return m_bIsPatchManagementScanMissingPatchesSucceeded; }
            set { m_bIsPatchManagementScanMissingPatchesSucceeded = value; }
        }

        [XmlElement("IsLandetroAgentSetToProxy")]
        public bool IsLandetroAgentSetToProxy
        {
            get { return m_IsLandetroAgentSetToProxy; }
            set { m_IsLandetroAgentSetToProxy = value; }
        }

        /// <summary>
        /// Null is left out of the XML, so it comes back as null after deserializing.
        /// </summary>
        [XmlElement("ErrorDescription")]
        public string ErrorDescription
        {
            get { return m_szErrorDescription; }
            set { m_szErrorDescription = value; }
        }
    }
}
