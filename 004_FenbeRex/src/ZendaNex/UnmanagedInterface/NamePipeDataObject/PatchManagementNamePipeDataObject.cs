/*
 * Holds the patch-management flags, a scan result path and relay server address and port that
 * travel over the named pipe, plus a nested result object. Each field is a read-write property
 * under its own XML element, so the serializer can rebuild the object on the other side of the
 * pipe. Init sets every field except the result object in one call. The constructor and finalizer
 * only log.
 */
using System.Xml.Serialization;
 
using Log4cplus = FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus;
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject
{
    public class PatchManagementNamePipeDataObject : BaseNamePipeDataObject
    {
        protected bool m_bRunPatchManagementUpdateDefinitions;

        protected bool m_bRunPatchManagementScanMissingPatches;

        protected string m_szTargetScanResultPath;

        protected string m_szPatchManagementRelayServerAddress;

        protected int m_iPatchManagementRelayServerPort;

        /// <summary>
        /// Defaults to true, so an object read from XML without this element, or never passed
        /// through Init, keeps true while the other flags default to false.
        /// </summary>
        protected bool m_bDownloadPatchesFromInternet = true;

        /// <summary>
        /// Null until set; XmlSerializer leaves the ResultData element out while it is null.
        /// </summary>
        protected PatchManagementNamePipeResultData m_pResultData;

        public PatchManagementNamePipeDataObject()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        ~PatchManagementNamePipeDataObject()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Plain field assignments with no checks, so a null path or address or a negative port is
        /// kept as given, and the returned Error stays the default one.
        /// </summary>
        public Error.Error Init(bool a_bRunPatchManagementUpdateDefinitions, bool a_bRunPatchManagementScanMissingPatches,
                                string a_TargetScanResultPath, string a_szPatchManagementRelayServerAddress,
                                int a_iPatchManagementRelayServerPort, bool a_bDownloadPatchesFromInternet)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error Err = new Error.Error();

            try
            {
                m_bRunPatchManagementUpdateDefinitions = a_bRunPatchManagementUpdateDefinitions;
                m_bRunPatchManagementScanMissingPatches = a_bRunPatchManagementScanMissingPatches;
                m_szTargetScanResultPath = a_TargetScanResultPath;
                m_szPatchManagementRelayServerAddress = a_szPatchManagementRelayServerAddress;
                m_iPatchManagementRelayServerPort = a_iPatchManagementRelayServerPort;
                m_bDownloadPatchesFromInternet = a_bDownloadPatchesFromInternet;
            }
            catch (System.Exception err)
            {
                Err.SetError(err);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return Err;
        }

        [XmlElement("RunPatchManagementUpdateDefinitions")]
        public bool RunPatchManagementUpdateDefinitions
        {
            get { return m_bRunPatchManagementUpdateDefinitions; }
            set { m_bRunPatchManagementUpdateDefinitions = value; }
        }

        [XmlElement("RunPatchManagementScanMissingPatches")]
        public bool RunPatchManagementScanMissingPatches
        {
            get { return m_bRunPatchManagementScanMissingPatches; }
            set { m_bRunPatchManagementScanMissingPatches = value; }
        }

        [XmlElement("TargetScanResultPath")]
        public string TargetScanResultPath
        {
            get { return m_szTargetScanResultPath; }
            set { m_szTargetScanResultPath = value; }
        }

        [XmlElement("PatchManagementRelayServerAddress")]
        public string PatchManagementRelayServerAddress
        {
            get { return m_szPatchManagementRelayServerAddress; }
            set { m_szPatchManagementRelayServerAddress = value; }
        }

        /// <summary>
        /// No range check; 0 when never set or when the element is missing from the XML.
        /// </summary>
        [XmlElement("PatchManagementRelayServerPort")]
        public int PatchManagementRelayServerPort
        {
            get { return m_iPatchManagementRelayServerPort; }
            set { m_iPatchManagementRelayServerPort = value; }
        }

        [XmlElement("DownloadPatchesFromInternet")]
        public bool DownloadPatchesFromInternet
        {
            get { return m_bDownloadPatchesFromInternet; }
            set { m_bDownloadPatchesFromInternet = value; }
        }

        /// <summary>
        /// Serialized as a nested element holding the result object's own fields.
        /// </summary>
        [XmlElement("ResultData")]
        public PatchManagementNamePipeResultData ResultData
        {
            get { return m_pResultData; }
            set { m_pResultData = value; }
        }
    }
}
