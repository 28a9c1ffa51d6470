using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Linq;
using System.Xml;

namespace FenbeRex.AgentWorker.Visitors
{
    /// <summary>
    /// Base for visitors that build one XML document in memory; derived classes fill it and
    /// ExportXmlToString decides when it is complete.
    /// </summary>
    public abstract class XmlConfBase
    {
        /// <summary>
        /// The document
        /// </summary>
        protected System.Xml.XmlDocument m_XmlDoc;
        /// <summary>
        /// The root
        /// </summary>
        protected System.Xml.XmlElement m_Root;
        /// <summary>
        /// The m_ device name
        /// </summary>
        string m_DeviceName;
        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        protected string DeviceName
        {
            get { return m_DeviceName; }
            set { m_DeviceName = value; }
        }

        /// <summary>
        /// Exports the XML to string.
        /// </summary>
        /// <returns></returns>
        public abstract bool ExportXmlToString();

        /// <summary>
        /// Gets the XML to string.
        /// </summary>
        /// <value>
        /// The XML to string.
        /// </value>
        public string XmlToString
        {
            // Reads the whole document as it stands; before BuildRoot runs this is an empty
            // string.
            get { return m_XmlDoc.OuterXml; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlConfBase"/> class.
        /// </summary>
        public XmlConfBase()
        {
            // Each instance owns exactly one document, so BuildRoot may be called once; a second
            // call would append a second root, which XmlDocument rejects with an exception.
            m_XmlDoc = new System.Xml.XmlDocument();
        }

        /// <summary>
        /// Builds the root.
        /// </summary>
        /// <param name="XMLRootName">Name of the XML root.</param>
        /// <param name="attrbVal">The value of the name attribute.</param>
        /// <param name="XmlBranch">The XML branch.</param>
        /// <returns></returns>
        public bool BuildRoot(string XMLRootName, string attrbVal, ref XmlElement XmlBranch)
        {
            //Create the root element
            m_Root = m_XmlDoc.CreateElement(XMLRootName);
            // The root must be attached before returning it as the branch, so that keys appended
            // to it end up in the document.
            m_XmlDoc.AppendChild(m_Root);

            //Create the name attribute on the root element in the document
            XmlAttribute nameAttrbute = m_XmlDoc.CreateAttribute("name");

            //Set the value of the name attribute
            nameAttrbute.Value = attrbVal;

            //Add the name attribute to the root element in the XML document
            m_Root.Attributes.Append(nameAttrbute);
            // Hands the root back to the caller as the first branch for AppendNewKey.
            XmlBranch = m_Root;
            return true;
        }

        /// <summary>
        /// Appends the new key.
        /// </summary>
        /// <param name="XmlBranch">The XML branch.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="KeyElement">The key element.</param>
        /// <returns></returns>
        public bool AppendNewKey(XmlElement XmlBranch, string keyName, ref XmlElement KeyElement)
        {
            // The element name comes straight from keyName, so it must be a valid XML name or
            // CreateElement throws.
            KeyElement=m_XmlDoc.CreateElement(keyName);
            // Nested keys are built by passing a returned KeyElement back in as the next
            // XmlBranch.
            XmlBranch.AppendChild(KeyElement);

            return true;
        }

        /// <summary>
        /// Adds the atrribute2 element.
        /// </summary>
        /// <param name="KeyElement">The key element.</param>
        /// <param name="attrbName">Name of the attrb.</param>
        /// <param name="attrbValue">The attrb value.</param>
        /// <returns></returns>
        public bool AddAtrribute2Element(XmlElement KeyElement, string attrbName, string attrbValue)
        {
            //Create the name attribute
            XmlAttribute nameAttrbute = m_XmlDoc.CreateAttribute("name");

            // Set the value of the name attribute
            nameAttrbute.Value = attrbName;
            KeyElement.Attributes.Append(nameAttrbute);
            // The value is stored as the element's text; setting InnerText replaces any text or
            // children the element already had.
            KeyElement.InnerText = attrbValue;
            return true;
        }
    }
}
