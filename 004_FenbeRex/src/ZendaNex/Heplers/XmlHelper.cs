using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;

namespace FenbeRex.ZendaNex.Heplers
{
    public class XmlHelper
    {

        /// <summary>
        /// Iterative check for control chars according to string value of string fields in array built by inventory section
        /// </summary>
        /// <typeparam name="T">The Inventory section to check</typeparam>
        /// <param name="a_oInventorySectionArr">String fields in array built by inventory section to check control chars</param>
        /// <returns>Error object, its Success is false if an error occurred</returns>
        public static Error.Error FixInventorySectionWithArraysStrings<T>(T[] a_oInventorySectionArr)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // retError is created inside the try, so the catch relies on that first line having
            // run.
            Error.Error retError = null;

            /// <summary>
            /// Validate input
            /// </summary>
            try
            {
                retError = new Error.Error();

                // A null or empty array returns success without inspecting anything.
                if (a_oInventorySectionArr == null || a_oInventorySectionArr.Length == 0)
                {
                    /// <summary>
                    /// Empty array is valid input
                    /// </summary>
                    Log4cplus.DEBUG_LogMessage(string.Format("The  object is empty, no control chars to clean"));
                }
                else
                {
                    /// <summary>
                    /// Iterative check inside array
                    /// </summary>
                    foreach (T item in a_oInventorySectionArr)
                    {
                        // Per-item failures are logged and reset, so one bad item never stops the
                        // loop and the final result reflects only the last item.
                        retError = XmlHelper.FixInventorySectionStrings<T>(item);

                        if (!retError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed in Iterative Check For Control Characters in {0}", item.GetType().ToString()));
                            retError.Reset();
                        }
                    }
                }
            }
            catch (Exception unhandledExp)
            {
                retError.SetError(unhandledExp);
                Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return retError;
        }

        /// <summary>
        /// Search in the rbc inventory section object string fields that might include control characters and clear them.
        /// </summary>
        /// <typeparam name="T">The Inventory section to check</typeparam>
        /// <param name="a_oInventorySection">The Inventory section to check</param>
        /// <returns>Error object, its Success is false if an error occurred</returns>        
        public static Error.Error FixInventorySectionStrings<T>(T a_oInventorySection)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error retError = null;
            
            /// <summary>
            /// Validate input
            /// </summary>
            try
            {
                // A null section is logged as a warning and still returns success.
                retError = new Error.Error();
                if (null == a_oInventorySection)
                {
                    Log4cplus.WARN_LogMessage("Fix inventory section strings has accepted a an empty array of type");
                }
                else
                {
                    // Only fields declared as string or string[] are checked, public and private
                    // alike; properties and nested objects are skipped.
                    FieldInfo[] fields = a_oInventorySection.GetType().GetFields(
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    int checkedFields = 0;

                    foreach (FieldInfo field in fields)
                    {
                        if (field.FieldType == typeof(string))
                        {
                            // checkedFields counts the fields visited, not the fields that held
                            // control characters.
                            checkedFields++;

                            retError = StringManipulation.CheckForStringControlCharacters(field, a_oInventorySection);
                            if (!retError.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to verify string if include control chars");
                                // Failures are reset so the loop continues and the method still
                                // returns success for that field.
                                retError.Reset();
                            }
                        }
                        else if (field.FieldType == typeof(string[]))
                        {
                            checkedFields++;

                            retError = StringManipulation.CheckForStringControlCharactersUsingStringArray((string[])field.GetValue(a_oInventorySection), a_oInventorySection.GetType().ToString(), field.Name);
                            if (!retError.Success)
                            {
                                Log4cplus.WARN_LogMessage(
                                    string.Format("Warning: Failed to Check For String Control Characters in string array, Inventory section {0}, fieldName {1}",
                                        a_oInventorySection.GetType().ToString(), field.Name));
                                retError.Reset();
                            }
                        }                   
                    }
                    Log4cplus.INFO_LogMessage(string.Format("Total examined string fields searching for control characters in {0} is: {1}",
                        a_oInventorySection.GetType(), checkedFields));
                }
            }
            catch (Exception unhandledExp)
            {
                retError.SetError(unhandledExp);
                Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return retError;
        }

        /// <summary>
        /// Remove all the control wide char from xml response this chars caused creation of invalid xml. (Use by GetConfFile)
        /// </summary>
        /// <param name="a_XmlOutputBuffer">In/Out The raw xml buffer, replaced by the clean xml or null on failure</param>
        /// <returns>Error object, its Success is false if an error occurred</returns>
        public static Error.Error CleanXmlFromControlChars(ref byte[] a_XmlOutputBuffer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error retError = null;
            XmlDocument inventoryXmlDocument = null;
            MemoryStream memStream = null;
            XmlTextReader textReader = null;

            try
            {
                retError = new Error.Error();
                /// <summary>
                /// Validate input
                /// </summary>
                if (a_XmlOutputBuffer == null || a_XmlOutputBuffer.Length == 0)
                {
                    // A null or empty buffer is a failure, and the buffer is set to null so the
                    // caller cannot reuse the input.
                    retError.SetError(0, "The input buffer To clean is null or empty");
                    Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());
                    
                    a_XmlOutputBuffer = null;
                }
                else
                {
                    using (memStream = new MemoryStream(a_XmlOutputBuffer))
                    {
                        using (textReader = new XmlTextReader(memStream))
                        {
                            // A null resolver stops the reader from fetching external DTDs or
                            // entities while loading.
                            textReader.XmlResolver = null;
                            inventoryXmlDocument = new XmlDocument();
                            inventoryXmlDocument.Load(textReader);

                            /// <summary>
                            /// Clean Control Chars From Xml Document
                            /// </summary>
                            retError = CleanControlCharsFromXmlDocument(inventoryXmlDocument);
                            if (!retError.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to clean control chars from xml document");

                                a_XmlOutputBuffer = null;
                            }
                            else
                            {
                                /// <summary>
                                /// Get clean copy to the input buffer
                                /// </summary>
                                a_XmlOutputBuffer = UnicodeEncoding.Unicode.GetBytes(inventoryXmlDocument.OuterXml);
                            }
                        }
                    }
                }
            }
            catch (XmlException xmlExc)
            {
                retError.SetError(xmlExc);
                Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());

                // On any failure the buffer is nulled, so a non-null buffer after the call always
                // means cleaned output.
                a_XmlOutputBuffer = null;
            }
            catch (Exception unhandledExp)
            {
                retError.SetError(unhandledExp);
                Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());

                a_XmlOutputBuffer = null;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return retError;
        }

        /// <summary>
        /// Remove all the control wide char from xml response this chars caused creation of invalid xml. (Use by GetConfFile)
        /// </summary>
        /// <param name="a_pInventoryXmlDocument">Xml document In/Out The document to clean from control chars</param>
        /// <returns>Error object, its Success is false if an error occurred</returns>
        protected static Error.Error CleanControlCharsFromXmlDocument(XmlDocument a_pInventoryXmlDocument)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error retError = null;
            Queue<XmlNode> nodes = null;
            XmlNode currNode = null;
            string szCleanString = string.Empty;
            bool bControlCharFound = false;            

            try
            {
                retError = new Error.Error();

                nodes = new Queue<XmlNode>();
                // This is a breadth-first walk from the root element. A document with no root
                // makes Dequeue return null, and the catch then reports the error.
                nodes.Enqueue(a_pInventoryXmlDocument.DocumentElement);

                do
                {
                    currNode = nodes.Dequeue();

                    /// <summary>
                    /// Push node child node queue for future check.
                    /// </summary>
                    if (currNode.ChildNodes != null && currNode.ChildNodes.Count > 0)
                    {
                        for (int i = 0; i < currNode.ChildNodes.Count; i++)
                        {
                            // Children are queued before the node is handled, so each node is
                            // visited once even though its own text is rewritten.
                            nodes.Enqueue(currNode.ChildNodes[i]);
                        }
                    }

                    /// <summary>
                    /// If the node is a text element check the its value else check all its children       
                    /// </summary>
                    if (currNode.NodeType == XmlNodeType.Text)
                    {
                        szCleanString = currNode.InnerText;                         

                        retError = StringManipulation.VerifyStringNotIncludeControlChars(ref szCleanString, ref bControlCharFound);
                        if (!retError.Success)
                        {
                            Log4cplus.WARN_LogMessage(string.Format("Failed to verify string not include control chars: {0}", szCleanString));
                            retError.Reset();

                            // On failure the text is cleared, but the assignment below then
                            // overwrites it with whatever szCleanString holds.
                            currNode.InnerText = String.Empty;                            
                        }

                        if (bControlCharFound)
                        {
                            // This log runs after the cleaned string is computed but before it is
                            // assigned, so it shows the original value.
                            Log4cplus.WARN_LogMessage(string.Format("The Element {0} have control chars value {1}", currNode.Name, currNode.InnerText));
                        }

                        currNode.InnerText = szCleanString;
                    }

                    /// <summary>
                    /// check Element attributes
                    /// </summary>
                    if (currNode.Attributes != null && currNode.Attributes.Count != 0)
                    {
                        foreach (XmlAttribute attribute in currNode.Attributes)
                        {
                            // Attribute values get the same treatment as text nodes.
                            // bControlCharFound is reused between calls, so it depends on the
                            // callee resetting it.
                            szCleanString = attribute.Value;

                            retError = StringManipulation.VerifyStringNotIncludeControlChars(ref szCleanString, ref bControlCharFound);
                            if (!retError.Success)
                            {
                                Log4cplus.WARN_LogMessage(string.Format("Failed to verify string not include control chars: {0}", szCleanString));
                                retError.Reset();

                                attribute.Value = string.Empty;
                            }

                            if (bControlCharFound)
                            {
                                Log4cplus.WARN_LogMessage(string.Format("Warning: The Element attribute {0} have control chars value {1}", attribute.Name, attribute.Value));
                            }

                            attribute.Value = szCleanString;
                        }
                    }
                } while (nodes.Count > 0);
            }
            catch (Exception unhandledExp)
            {
                retError.SetError(unhandledExp);
                Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return retError;
        }
 
    }
}
