/*
 * Generic XML helpers built on XmlSerializer for any type T. ConvertSchemaToXmlString writes an
 * object as indented UTF-16 XML with no declaration, and ConvertStringToObjectSchema parses a
 * string back into T. ValidateXmlOnSchema parses agent data and re-serializes it only to log the
 * result, and DuplicateObjectUsingSerialize chains both converters to copy an object through its
 * XML form. Failures come back as an Error or as false, not as exceptions.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers
{

    public class SchemaHelper
    {

        /// <summary>
        /// Serializes into a memory stream with UTF-16 encoding and then decodes the bytes with the
        /// same encoding. If anything fails, pXmlString keeps the value the caller passed.
        /// </summary>
        public static Error ConvertSchemaToXmlString<T>(T pSchemaObj, ref string pXmlString)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            byte[] array = null;

            try
            {
                XmlSerializer sre = new XmlSerializer(typeof(T));
                MemoryStream streamProfiles = null;

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.Unicode; // or other encoding
                // Entitize writes carriage returns, and line breaks inside attributes, as
                // character references, so a later parse keeps them.
                settings.NewLineHandling = NewLineHandling.Entitize;
                settings.Indent = true;
                settings.NewLineOnAttributes = true;
                // Without a declaration the text carries no encoding attribute, so when
                // ConvertStringToObjectSchema re-encodes it as UTF-8, the parser sees no declared
                // UTF-16 encoding.
                settings.OmitXmlDeclaration = true;
                XmlWriter XmlWrt = null;

                using (streamProfiles = new MemoryStream())
                {
                    using (XmlWrt = XmlWriter.Create(streamProfiles, settings))
                    {
                        sre.Serialize(XmlWrt, pSchemaObj);
                        streamProfiles.Position = 0;

                        // ToArray copies the whole stream whatever its Position is.
                        array = streamProfiles.ToArray();
                    }
                }

                pXmlString = Encoding.Unicode.GetString(array);

            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Parses by encoding the string as UTF-8 bytes and reading them with comments and
        /// whitespace-only nodes skipped. pRetObj is assigned only when deserialization succeeds;
        /// otherwise it keeps the caller's value and the Error carries the exception.
        /// </summary>
        public static Error ConvertStringToObjectSchema<T>(string poSchemaObj, ref T pRetObj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            string strXml = null;
            XmlReader reader = null;
            XmlReaderSettings settings = null;
            MemoryStream oXMLStream = null;

            try
            {
                strXml = poSchemaObj;
                Byte[] inputBytes = Encoding.UTF8.GetBytes(strXml);

                settings = new XmlReaderSettings();

                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;

                XmlSerializer deserializer = new XmlSerializer(typeof(T));
                using (oXMLStream = new MemoryStream(inputBytes))
                {
                    using (reader = XmlReader.Create(oXMLStream, settings))
                    {
                        pRetObj = (T)deserializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return err;
        }

        /// <summary>
        /// Returns true when the agent data parses into T; the parsed object is left in the ref
        /// argument, and its re-serialized form is logged at info level. Failing to parse or to
        /// re-serialize gives false.
        /// </summary>
        public static bool ValidateXmlOnSchema<T>(ref T pPatchManagementXmlOperation, string pAgentData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = new Error();
            bool retVal = true;
            string strSchemaXmlToPrint = string.Empty;

            try
            {
                if (false==ConvertStringToObjectSchema<T>(pAgentData, ref pPatchManagementXmlOperation).Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in ConvertStringToObjectSchema"));
                    retVal = false;
                }
                //Print
                else if (false == ConvertSchemaToXmlString<T>(pPatchManagementXmlOperation, ref strSchemaXmlToPrint).Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in ConvertSchemaToXmlString"));
                    retVal = false;
                }
                else
                {
                    //Print the schema
                    Log4cplus.INFO_LogMessage(string.Format("Info: Schema Type: {0}  Schema Buffer: \r\n{1}", pPatchManagementXmlOperation.GetType(), strSchemaXmlToPrint));
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message));
                retVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return retVal;
        }

        /// <summary>
        /// Round-trips the source through XML to build a separate object in pObjectTarget. Only
        /// what XmlSerializer writes is carried over, so members it skips come back as T's
        /// constructor leaves them.
        /// </summary>
        public static Error DuplicateObjectUsingSerialize<T>(T pObjectSource, ref T pObjectTarget)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            string strXml = String.Empty;

            try
            {
                err = ConvertSchemaToXmlString<T>(pObjectSource, ref strXml);
                if (!err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to convert schema to xml string");
                }
                else
                {
                    err = ConvertStringToObjectSchema<T>(strXml, ref pObjectTarget);
                    if (!err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert string to object schema");
                    }
                }

            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

       
    }
}
