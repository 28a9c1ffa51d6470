/*
 * Parses a patch management version XML string into a PatchManagementVersion object by reading the
 * text of the Version and Build elements under the PatchManagementVersion root. The steps run in
 * sequence behind the bCtunue flag, so each later read happens only if the earlier ones succeeded.
 * Failures come back in an Error object rather than as exceptions. Any exception, including
 * malformed XML from LoadXml, is caught and recorded in the same Error.
 */
using System;
using System.Xml;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;

namespace FenbeRex.ZendaNex.Configuration.PatchManagementVersionSchema
{
    public class ReadPatchManagementVersionToObject
    {

        public static Error.Error ReadPatchManagementVersion(string PatchManagementVersionXml, ref PatchManagementVersion a_PatchManagementVersion)
        {
            Error.Error retError = new Error.Error();
            XmlDocument xmlDoc = null;
            XmlNode xmlNode = null;

            bool bCtunue = true;

            try
            {
                xmlDoc = new XmlDocument();
                // Setting XmlResolver to null stops the document from fetching external entities
                // or DTDs while it loads.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(PatchManagementVersionXml);
                if (xmlDoc.DocumentElement == null)
                {
                    // These failures are recorded with SAHW_NO_ERR, so FenbeRexError reports
                    // SAHW_ERR_INTERNAL through the getter's fallback.
                    retError.SetError(eSAEnumerationsError.SAHW_NO_ERR, String.Format("failed to load Patch Management Version Xml string {0}", PatchManagementVersionXml));
                    Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());
                    bCtunue = false;
                }

                if (bCtunue)
                {
                    // The caller's object is replaced here, before either element is read, so a
                    // missing Version or Build still leaves the caller holding a new, partly
                    // filled object.
                    a_PatchManagementVersion = new PatchManagementVersion();

                    xmlNode = xmlDoc.SelectSingleNode("PatchManagementVersion/Version");
                    if (xmlNode == null || xmlNode.FirstChild == null)
                    {
                        retError.SetError(eSAEnumerationsError.SAHW_NO_ERR, String.Format("failed to read the version value from {0}", PatchManagementVersionXml));
                        Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());
                        bCtunue = false;
                    }
                }
                if (bCtunue)
                {
                    // FirstChild.InnerText takes the text of the first child node, so
                    // <Version>1.2</Version> yields "1.2".
                    a_PatchManagementVersion.Version = xmlNode.FirstChild.InnerText;
                    xmlNode = xmlDoc.SelectSingleNode("PatchManagementVersion/Build");
                }

                if (bCtunue)
                {
                    if (xmlNode == null || xmlNode.FirstChild == null)
                    {
                        retError.SetError(eSAEnumerationsError.SAHW_NO_ERR, String.Format("failed to read the version Build from {0}", PatchManagementVersionXml));
                        Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());
                        bCtunue = false;
                    }
                }

                if (bCtunue)
                {
                    a_PatchManagementVersion.Build = xmlNode.FirstChild.InnerText;
                }
                
            }
            catch (Exception unhandledExp)
            {
                // Error keeps only its first SetError call, so the exception is recorded only if
                // no failure was set earlier.
                retError.SetError(unhandledExp);
                Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());
            }

            return retError;
        }
    }
}
