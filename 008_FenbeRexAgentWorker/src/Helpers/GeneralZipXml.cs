/*
 * Helpers that turn a messageType object into UTF-8, indented XML bytes, zlib-compress a byte
 * array, and save a buffer under a logs folder next to the executing assembly. Each method catches
 * its own exceptions and logs them instead of rethrowing; the first two report success as a bool
 * and deliver their result through a ref array. ZipBuffer can take a byte array like the one
 * SerializeXmlToByteArray produces. Files are saved only when the configured log level is at least
 * debug.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.BelveRex;
using FenbeRex.AgentWorker.Network;
using System.Reflection;

namespace FenbeRex.AgentWorker.Helpers
{
    /// <summary>
    /// 
    /// </summary>
    class GeneralZipXml
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralZipXml"/> class.
        /// </summary>
        public GeneralZipXml()
        {

        }

        /// <summary>
        /// Serializes the XML to byte array.
        /// </summary>
        /// <param name="msgType">Type of the MSG.</param>
        /// <param name="SerializedBuffer">The serialized buffer.</param>
        /// <returns></returns>
        public bool SerializeXmlToByteArray(ref messageType msgType, ref byte[] SerializedBuffer)
        {
            bool l_bRes = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
               
                // A new XmlSerializer is built for messageType on every call.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(messageType));
                using (MemoryStream memoryStream = new MemoryStream())
                {
			// Writer settings: UTF-8 output, indented elements, and newline characters in text
			// written as character entities so they keep their exact form when read back.
			XmlWriterSettings uTF8Format = new XmlWriterSettings();
			uTF8Format.Encoding = Encoding.UTF8;
			 uTF8Format.NewLineHandling = NewLineHandling.Entitize;
			uTF8Format.Indent = true;
                    xmlSerializer.Serialize(XmlWriter.Create(memoryStream,uTF8Format), msgType);
                    // ToArray copies whatever the memory stream holds at this point into a new
                    // array, which replaces the caller's buffer.
                    SerializedBuffer = memoryStream.ToArray();
		    string strr = Encoding.UTF8.GetString(SerializedBuffer);
                    
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRes;

        }

        /// <summary>
        /// Zips the buffer.
        /// </summary>
        /// <param name="a_SourceBufer">The source bufer.</param>
        /// <param name="a_pResultBuffer">The result buffer.</param>
        /// <returns></returns>
        public bool ZipBuffer(Byte[] a_SourceBufer, ref byte[] a_pResultBuffer)
        {
            bool l_bRes = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            Byte[] l_bZliBuffer = null;
            // A null input, or one shorter than three bytes, makes the byte check below throw; the
            // catch then returns false.
            try
            {

                //temporary fix garbage that occure on some machines

                if (a_SourceBufer[0] == 239 && a_SourceBufer[1] == 187 &&  a_SourceBufer[2] == 191)
                {

                    // When the buffer starts with those three bytes, they are dropped by copying
                    // the rest from offset 3; for example, a 100-byte input becomes 97 bytes. Only
                    // the local reference is replaced, so the caller's array is unchanged.
                    Byte[] a_tmp = a_SourceBufer;
                    a_SourceBufer = new byte[a_tmp.Length - 3];
                    Array.Copy(a_tmp, 3, a_SourceBufer, 0, a_SourceBufer.Length);


                }

                ZlibCompression l_zZlibCompress = new ZlibCompression();
                
                // The whole (possibly shortened) buffer is compressed in one call; if it fails,
                // the method returns false and the result is not assigned.
                if (!l_zZlibCompress.Compress(ref a_SourceBufer, ref l_bZliBuffer))
                {
                    Log4cplus.ERROR_LogMessage("Error in Compression buffer");
                    l_bRes = false;
                    goto L0;
                }

                // The caller's result buffer is assigned only on success; on any failure it keeps
                // its previous value.
                a_pResultBuffer = l_bZliBuffer;
                
                
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_bRes = false;
            }
        L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRes;
        }

        /// <summary>
        /// Saves the buffer to logs folder.
        /// </summary>
        /// <param name="a_szFileName">Name of the a_sz file.</param>
        /// <param name="a_pBuffer">The a_p buffer.</param>
        public void SaveBufferToLogsFolder(String a_szFileName, Byte[] a_pBuffer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            String l_szPath = null;
            String l_szFileName = null;
            // The configuration is read outside the try block, so an exception here is not caught
            // by this method.
            AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            DateTime now = DateTime.Now;
            try
            {
                // Log levels numerically below eDebug skip the write entirely.
                if (pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.LogLevel < (uint)eLogLevel.eDebug)
                {
                    goto  L0; 
                }
                    

                // The logs folder sits beside the executing assembly and is created on first use.
                l_szPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");

                if(!Directory.Exists(l_szPath))
                {
                    Directory.CreateDirectory(l_szPath);
                }

                // The name becomes the original base name plus _day_month_year_hour_minute_second,
                // without zero padding, followed by the original extension; WriteAllBytes replaces
                // any existing file, so two saves of the same name within one second keep only the
                // later one.
                l_szFileName = Path.GetFileNameWithoutExtension(a_szFileName);
                l_szFileName += string.Format("_{0}_{1}_{2}_{3}_{4}_{5}{6}", now.Day, now.Month, now.Year, now.Hour, now.Minute, now.Second, Path.GetExtension(a_szFileName));
                l_szPath = Path.Combine(l_szPath, l_szFileName);
                System.IO.File.WriteAllBytes(l_szPath, a_pBuffer);

            }
            catch (Exception ex)
            {
                
                // Failures are only logged; the method returns nothing, so the caller cannot tell
                // whether the file was written.
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred System Error{0}, System Description {1}",Marshal.GetLastWin32Error(), ex.Message));
            }
        L0:
            Log4cplus.DEBUG_LogMessage("Leave");
        }


    }
}
