/*
 * Builds an XML document from an in-memory object tree: a root holding one nested record of string
 * settings, each field mapped by serialization attributes to an XML attribute or element. ToXml
 * serializes the current instance with XmlSerializer into a memory stream, rewinds the stream and
 * parses it back into an XmlDocument. The XML names come from the attributes, not the field names,
 * so ServerUrl is written as ComputerIPName, Company as CompUserNameAgain and info as Info. Fields
 * start as empty strings and are written as empty elements, while a field set to null is written
 * as an element marked nil because of IsNullable.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace FenbeRex.BelveRex
{
    /// <summary>
    ///  visitors devices schema
    /// </summary>
    [XmlRoot("VisitorsDevicesSchema")]
    public class VisitorsDevicesSchema
    {
        /// <summary>
        /// object remote control schema
        /// </summary>
        [XmlElement("RemoteControlSchema")]
        public RemoteControlSchema m_RemoteControlSchema = new RemoteControlSchema();

        /// <summary>
        /// remote control schema
        /// </summary>
        [XmlRoot("RemoteControlSchema")]
        public class RemoteControlSchema
        {
            /// <summary>
            /// remote control
            /// </summary>
            [XmlAttribute("RemoteControl")]
            public string RemoteControl = String.Empty;

            /// <summary>
            /// client name
            /// </summary>
            [XmlElement("ClientName", IsNullable = true)]
            public string ClientName = String.Empty;

            /// <summary>
            /// domain name
            /// </summary>
            [XmlElement("DomainName", IsNullable = true)]
            public string DomainName = String.Empty;

            /// <summary>
            /// comp user name
            /// </summary>
            [XmlElement("CompUserName", IsNullable = true)]
            public string CompUserName = String.Empty;

            /// <summary>
            /// session ID
            /// </summary>
            [XmlElement("SessionID", IsNullable = true)]
            public string SessionID = String.Empty;

            /// <summary>
            /// computer IP name
            /// </summary>
            [XmlElement("ComputerIPName", IsNullable = true)]
            public string ServerUrl = String.Empty;

            /// <summary>
            /// port
            /// </summary>
            [XmlElement("Port", IsNullable = true)]
            public string Port = String.Empty;

            /// <summary>
            /// comp user name
            /// </summary>
            [XmlElement("CompUserNameAgain", IsNullable = true)]
            public string Company = String.Empty;

            /// <summary>
            /// administrator name
            /// </summary>
            [XmlElement("AdministratorName", IsNullable = true)]
            public string AdministratorName = String.Empty;

            /// <summary>
            /// encoding
            /// </summary>
            [XmlElement("Encoding", IsNullable = true)]
            public string Encoding = String.Empty;

            /// <summary>
            /// GUID
            /// </summary>
            [XmlElement("GUID", IsNullable = true)]
            public string GUID = String.Empty;

            /// <summary>
            /// message
            /// </summary>
            [XmlElement("Message", IsNullable = true)]
            public string Message = String.Empty;

            /// <summary>
            /// RTL
            /// </summary>
            [XmlElement("RTL", IsNullable = true)]
            public string RTL = String.Empty;

            /// <summary>
            /// confirmation
            /// </summary>
            [XmlElement("Confirmation", IsNullable = true)]
            public string Confirmation = String.Empty;

            /// <summary>
            /// refuse
            /// </summary>
            [XmlElement("Refuse", IsNullable = true)]
            public string Refuse = String.Empty;

            /// <summary>
            /// info
            /// </summary>
            [XmlElement("Info", IsNullable = true)]
            public string info = String.Empty;

            /// <summary>
            /// date
            /// </summary>
            [XmlElement("Date", IsNullable = true)]
            public string Date = String.Empty;

            /// <summary>
            /// show more
            /// </summary>
            [XmlElement("SowMore", IsNullable = true)]
            public string SowMore = String.Empty;
        }

        /// <summary>
        /// to XML
        /// </summary>
        /// <returns>XMl document</returns>
        public XmlDocument ToXml()
        {
            MemoryStream mem = null;
            // The whole current instance is serialized, including the nested record held in
            // m_RemoteControlSchema.
            VisitorsDevicesSchema inst = this;
            // Stays null unless the code reaches the creation of the XmlDocument, so null tells
            // the caller that serialization failed.
            XmlDocument doc = null;

            try
            {
                // The stream is disposed on leaving the block, but by then Load has read all of
                // its content into the document, so the returned document does not depend on it.
                using (mem = new MemoryStream())
                {
                    XmlSerializer xmls = new XmlSerializer(typeof(VisitorsDevicesSchema));
                    // Default settings are used, so the output has an XML declaration and no
                    // indentation.
                    XmlWriterSettings settings = new XmlWriterSettings();

                    XmlWriter xmlw = XmlWriter.Create(mem, settings);
                    xmls.Serialize(xmlw, inst);

                    // Serializing leaves the position at the end of the written data, so without
                    // this rewind Load would start at the end and find nothing to read.
                    mem.Position = 0;

                    // The document is assigned before Load runs, so if parsing throws, the method
                    // returns this empty document instead of null.
                    doc = new XmlDocument();
                    doc.Load(mem);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, with the last Win32 error code and the exception
                // message, and are not rethrown.
                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }
            // After a failure this is either null or an empty document, so callers need to check
            // for both.
            return doc;
        }
    }
}
