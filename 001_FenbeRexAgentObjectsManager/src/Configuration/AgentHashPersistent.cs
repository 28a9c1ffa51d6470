/*
 * Keeps five hash strings in memory and stores them as XML in a file next to the executing
 * assembly. Init must run first. It creates the lock object that LoadHash and FlushHash lock on,
 * then calls LoadHash to fill the fields from the file if the file exists. FlushHash writes the
 * current fields back and replaces the file. GetHashFromObject serializes any object to XML and
 * returns its SHA-1 digest as text, without touching instance state. Failures inside the methods'
 * try blocks are logged and reported as false or an empty string.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Configuration
{
    /// <summary>
    /// The root name and the XmlElement names below are the names stored in the file. If one is
    /// renamed, existing files no longer fill that field on load.
    /// </summary>
    [XmlRoot("AgentHashPersistent")]
    public class AgentHashPersistent
    {
        #region Private Members
        /// <summary>
        /// Set only after a successful LoadHash. While it is false, each Init call creates a new
        /// lock object and loads again.
        /// </summary>
        private bool m_bnitialized;
        /// <summary>
        /// Created by Init. Until then it is null, so the lock statements in LoadHash and FlushHash
        /// throw, and their catch blocks turn that into a false result.
        /// </summary>
        protected object m_pSynchronizationObject;
        #endregion Private Members

        #region Public Members
        /// <summary>
        /// XmlSerializer writes and reads only these public fields here. The two non-public members
        /// above are never stored.
        /// </summary>
        [XmlElement("InventoryHash")]
        public string m_szInventoryHash;
        [XmlElement("SoftWareHash")]
        public string m_szSoftWareHash;
        [XmlElement("DeviceManagerHash")]
        public string m_szDeviceManagerHash;
        [XmlElement("StorageHash")]
        public string m_szStorageHash;
        /// <summary>
        /// The element name differs from the field name, so files hold this value under
        /// ReporSessionHash.
        /// </summary>
        [XmlElement("ReporSessionHash")]
        public string m_szReportSessionsHash;
        #endregion Public Members

        #region C'Tor
        /// <summary>
        /// All five hashes start as null and stay null when there is no file to load.
        /// </summary>
        public AgentHashPersistent()
        {
            m_szInventoryHash = null;
            m_szSoftWareHash = null;
            m_szDeviceManagerHash = null;
            m_szStorageHash = null;
            m_szReportSessionsHash = null;
        }
        #endregion // C'Tor

        #region Public Methods
        /// <summary>
        /// Returns true at once once initialized. A failed load leaves m_bnitialized false, so a
        /// later call tries again with a fresh lock object.
        /// </summary>
        public bool Init()
        {
            bool bRetStatus = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                if (m_bnitialized)
                {
                    return bRetStatus;
                }
                // Create a new synchronization object
                m_pSynchronizationObject = new object();

                bRetStatus = LoadHash();
                if (bRetStatus == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed in LoadHash"));
                }
                else
                {
                    m_bnitialized = true;
                } 
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), e.Message));
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// LoadHash this function reads the saved data and update the members values ...
        /// </summary>
        /// <returns>status</returns>
        protected bool LoadHash()
        {
            AgentHashPersistent objAgentHashPersistent = null;
            // GetFilePath is called before the try block, so an exception from it reaches the
            // caller; Init's own catch handles it.
            string szFilePath = GetFilePath();
            XmlSerializer xs = null;
            FileStream fs = null;
            // Load status
            bool bRetStatus = true;

            try
            {
                // Check if file exists
                if (File.Exists(szFilePath) == false)
                {
                    // A missing file is not an error. The fields keep their current values and the
                    // result is true.
                    return bRetStatus;
                }
                // The serializer builds a separate instance through the parameterless constructor
                // and sets only the elements present in the file; absent elements stay null in
                // that copy.
                xs = new XmlSerializer(typeof(AgentHashPersistent));
                // Lock access
                lock (m_pSynchronizationObject)
                {
                    // Read the data
                    using (fs = new FileStream(szFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        // FileShare.None makes any other open of this file fail until the stream
                        // closes. The lock only orders callers that share this instance's lock
                        // object.
                        objAgentHashPersistent = (AgentHashPersistent)xs.Deserialize(fs);
                    }
                }
                // Update members ...
                m_szInventoryHash = objAgentHashPersistent.m_szInventoryHash;
                // All five fields are copied from the loaded copy, so a value absent from the file
                // replaces the in-memory value with null.
                m_szDeviceManagerHash = objAgentHashPersistent.m_szDeviceManagerHash;
                m_szSoftWareHash = objAgentHashPersistent.m_szSoftWareHash;
                m_szStorageHash = objAgentHashPersistent.m_szStorageHash;
                m_szReportSessionsHash = objAgentHashPersistent.m_szReportSessionsHash;
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error Can not Load File {0}, Error Code {1}, System Description {2}", szFilePath, Marshal.GetLastWin32Error(), e.Message));
                bRetStatus = false;
            }
            return bRetStatus;
        }
        #endregion // Protected Methods

        #region Public Methods
        /// <summary>
        /// FlushHash this function flush the object info to the configured file
        /// </summary>
        /// <returns>status</returns>
        public bool FlushHash()
        {
            bool bRetStatus = true;
            string szFilePath = GetFilePath();
            XmlSerializer xs = null;
            FileStream fs = null;
            // Save as a reference to the current instance
            AgentHashPersistent objAgentHashPersistent = this;

            try
            {
                // FileMode.Create truncates an existing file or creates a new one, so the file
                // then holds exactly the current five fields. If the Configuration directory is
                // missing, the open throws and the result is false.
                xs = new XmlSerializer(typeof(AgentHashPersistent));
                // Lock access
                lock (m_pSynchronizationObject)
                {
                    // Save the data
                    using (fs = new FileStream(szFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        xs.Serialize(fs, objAgentHashPersistent);
                    }
                }
            }
            catch (Exception e)
            {
                // Log the error
                Log4cplus.ERROR_LogMessage(String.Format("Error Can not Save File {0}, Error Code {1}, System Description {2}", szFilePath, Marshal.GetLastWin32Error(), e.Message));
                bRetStatus = false;
            }
            return bRetStatus;
        }


        /// <summary>
        /// Serializes a_obj with an XmlSerializer for its runtime type into a memory stream, hashes
        /// the stream's bytes with SHA-1, and formats the 20-byte digest with BitConverter. The
        /// result is uppercase hex pairs joined by dashes, 59 characters long, such as 0A-1B-…. A
        /// null a_obj fails at GetType and, like any other failure, gives an empty string.
        /// </summary>
        public string GetHashFromObject(object a_obj)
        {
            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");

            MemoryStream stream = null;
            XmlWriterSettings settings = null;
            string hash = String.Empty;

            try
            {
                stream = new MemoryStream();
                settings = new XmlWriterSettings();
                // UTF-16 encoding, entitized newlines and indentation all shape the bytes being
                // hashed, so changing any of them changes every hash produced for the same object.
                settings.Encoding = Encoding.Unicode;
                settings.NewLineHandling = NewLineHandling.Entitize;
                settings.Indent = true;
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(a_obj.GetType());
                serializer.Serialize(XmlWriter.Create(stream, settings), a_obj);

                hash = System.BitConverter.ToString(SHA1.Create().ComputeHash(stream.ToArray()));
            }
            catch (Exception ex)
            {
                hash = string.Empty;
                FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Error happened  in calculation hash, System Description {0}", ex.Message));
            }

            FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return hash;
        } 


        #endregion // Public Methods

        #region Protected Methods
        protected static string GetFilePath()
        {
            // An assembly at C:\Agent\Agent.dll gives
            // C:\Agent\Configuration\AgentHashPersistent.xml.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Configuration\\" + "AgentHashPersistent.xml");
        }
        #endregion // Protected Methods
    }
}
