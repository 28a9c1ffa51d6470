using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Xml;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
using System.Security.Cryptography;
using System.Drawing;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.TelnoNex
{
    /// <summary>
    /// Holds no instance fields, only the name and XPath constants below, so every call works
    /// solely on the documents, nodes and paths passed to it.
    /// </summary>
    class MergeAgentConfigEngine
    {
        /// <summary>
        /// Attribute and element names looked up in both documents. Lookups through
        /// XmlAttributeCollection by name and the == comparisons are case-sensitive, so "name"
        /// would not match "Name"; only the few ToLower comparisons below ignore case.
        /// </summary>
        protected const string TYPE_VALUE = "type";
        protected const string MAX_RETRY_VALUE = "MaxRetry";
        protected const string RETRY_SPAN_TIME_VALUE = "RetrySpanTime";
        protected const string NAME_VALUE = "Name";
        protected const string ENABLE_VALUE = "Enable";
        protected const string VALUE_STRING = "value";
        protected const string OVERRIDE_STRING = "override";
        protected const string HANDLER_REFERENCE_VALUE = "HandlerReference";
        /// <summary>
        /// Child elements with this name, and with DOWNLOAD_FILE_TIMEOUT, are left as the new file
        /// ships them, so the new version number and timeout survive the merge.
        /// </summary>
        protected const string AGENT_VERSION_VALUE = "AgentVersion";
        /// <summary>
        /// The child element with this name is forced to "Y" in the new file whatever the old file
        /// held.
        /// </summary>
        protected const string FIRST_TIME_VALUE = "FirstTime";
        /// <summary>
        /// The child element with this name is not copied as text; its attributes and Name/value
        /// children are merged by MergeMachineID.
        /// </summary>
        protected const string MACHINE_ID_VALUE = "MachineID";

        //need to override the proxy server, download file timeout valeu in new version config file
        protected const string SERVER_PROXY_URL = "FenbeRexServerProxyURL";

        /// <summary>
        /// Child elements with this name keep the new file's value; MergeAgentCommunicationConfig
        /// has an empty branch for it.
        /// </summary>
        protected const string DOWNLOAD_FILE_TIMEOUT = "DownloadFileTimeOut";
        /// <summary>
        /// Absolute paths from the AgentConfig root. SelectSingleNode gives null when a section is
        /// missing, and a null node makes the merge methods throw inside their try, so the upgrade
        /// then returns false without saving.
        /// </summary>
        protected const string COMMUNCATION_XPTH = "/AgentConfig/AgentCommunicationConfig/HttpCommuncation";
        protected const string AGENT_SETTINGS_XPATH  = "/AgentConfig/AgentCommunicationConfig/AgentSettings";
        protected const string DEVICES_XPATH = "/AgentConfig/Devices";
        protected const string HANDLERS_XPATH = "/AgentConfig/Handlers";
        /// <summary>
        /// These select every Device and every top-level Handler element, for the F11 rename and
        /// the remote-control steps.
        /// </summary>
        protected const string DEVICES_LIST_XPATH = "/AgentConfig/Devices/Device";
        protected const string HANDLERS_LIST_XPATH = "/AgentConfig/Handlers/Handler";

        /// <summary>
        /// Merges the old file into the new one in a fixed order and returns true only when all
        /// five merge steps succeed. a_szNewXmlFile is both read and overwritten; a_szOldXmlFile is
        /// only read. Any failing step jumps past Save, so the new file on disk stays as shipped. A
        /// missing or malformed file makes Load throw, which is caught and yields false.
        /// </summary>
        public bool UpgradingAgentConfig(string a_szNewXmlFile,string a_szOldXmlFile)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bMethodSuccessConclusion = true;
            XmlDocument pNewXmlDocument = null;
            XmlDocument pOldXmlDocument = null;
            XmlNode pNewConfigNode = null;
            XmlNode pOldConfigNode = null;

            try
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: Merge agent config file, Source file {0} ,Target file {1}", a_szOldXmlFile, a_szNewXmlFile));

                pNewXmlDocument = new XmlDocument();
                pOldXmlDocument = new XmlDocument();
                // Both documents are loaded before any merge, so a load failure in either leaves
                // the new file unchanged.
                pNewXmlDocument.Load(a_szNewXmlFile);    
                pOldXmlDocument.Load(a_szOldXmlFile);

                //AgentUpgradeEngine does not convert F11Handler into HotKeyHandler
                ConvertF11ToHotKey(pOldXmlDocument);

                //Merge communcation element
                pNewConfigNode = pNewXmlDocument.SelectSingleNode(COMMUNCATION_XPTH);
                // The F11 rename above ran first, so every later lookup in the old document
                // already sees HotKey and HotKeyHandler names. Its return value is ignored, so a
                // document with no F11 entries still goes on to merge.
                pOldConfigNode = pOldXmlDocument.SelectSingleNode(COMMUNCATION_XPTH);
                // Communication settings are matched by child element name, not by a Name
                // attribute.
                bMethodSuccessConclusion = MergeAgentCommunicationConfig(pNewConfigNode, pOldConfigNode);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to Merge communication values"));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                //Merge agent setting element
                pNewConfigNode = pNewXmlDocument.SelectSingleNode(AGENT_SETTINGS_XPATH);
                pOldConfigNode = pOldXmlDocument.SelectSingleNode(AGENT_SETTINGS_XPATH);
                // The AgentSettings section has the same one-element-per-setting layout, so the
                // same element-name merge is reused for it.
                bMethodSuccessConclusion = MergeAgentCommunicationConfig(pNewConfigNode, pOldConfigNode);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to Merge setting  values"));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                //Merge devices element
                pNewConfigNode = pNewXmlDocument.SelectSingleNode(DEVICES_XPATH);
                pOldConfigNode = pOldXmlDocument.SelectSingleNode(DEVICES_XPATH);
                // Devices and handlers are matched by their Name attribute, and each matched entry
                // also has its nested properties merged.
                bMethodSuccessConclusion = MergeConfigDevicesOrHandlers(pNewConfigNode, pOldConfigNode);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to Merge device  values"));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                //Merge handlers element
                pNewConfigNode = pNewXmlDocument.SelectSingleNode(HANDLERS_XPATH);
                pOldConfigNode = pOldXmlDocument.SelectSingleNode(HANDLERS_XPATH);
                bMethodSuccessConclusion = MergeConfigDevicesOrHandlers(pNewConfigNode, pOldConfigNode);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to Merge handlers  values"));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                // Runs last because it reads the old RcLauncher device state and then overwrites
                // the Enable values that the device and handler merges just copied into the new
                // document.
                bMethodSuccessConclusion = UpgradeRemoteControlEnableFlag(pOldXmlDocument, pNewXmlDocument);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.ERROR_LogMessage("Failed to upgrade remote control enable flag");
                    goto FUNCTION_EXIT;
                }

                Log4cplus.INFO_LogMessage(string.Format("Info: Finish to merge the agent config file successfully, Source file {0} ,Target file {1}", a_szOldXmlFile, a_szNewXmlFile));
                // The only write in the method. The old file is never saved, so the F11 renames
                // exist only in memory.
                pNewXmlDocument.Save(a_szNewXmlFile);
            }
            catch (Exception ex)
            {

                // Marshal.GetLastWin32Error reports the error code left by the last platform call
                // made with SetLastError, which need not relate to the managed exception being
                // logged.
                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred  System Error code  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }
            // Reached by every failure jump and by normal completion; only the normal path passes
            // through Save above.
            FUNCTION_EXIT:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Walks the children of the new section and, for each, looks up the old child with the
        /// same element name. MachineID is merged attribute by attribute, AgentVersion and
        /// DownloadFileTimeOut keep the new text, FirstTime becomes "Y", a proxy URL of "none"
        /// becomes empty, and any other element takes the old InnerText. Elements only in the old
        /// section are dropped. A MachineID failure does not stop the loop, but the false it sets
        /// is not reassigned by other branches, so it becomes the return value.
        /// </summary>
        protected bool MergeAgentCommunicationConfig(XmlNode a_NewConfigNode,XmlNode a_OldConfigNode)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bMethodSuccessConclusion = true;
            string szPropertyName = null;
            XmlNode pOldCommuncationTag = null;

            try
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: Start to merge {0} values",a_NewConfigNode.Name));
                foreach (XmlNode pNewCommuncationTag in a_NewConfigNode.ChildNodes)
                {
                     // For a comment node this is "#comment"; the XmlNode indexer below only finds
                     // elements, so such a node is logged as new and left as is.
                     szPropertyName = pNewCommuncationTag.Name;
                     // The indexer returns the first child element with that name, so if the old
                     // section repeats an element, only its first copy is used.
                     pOldCommuncationTag = a_OldConfigNode[szPropertyName];

                     // A setting that exists only in the new file keeps its shipped default.
                     if (pOldCommuncationTag == null)
                     {
                         Log4cplus.INFO_LogMessage(string.Format("Info: Found new value in communication element that was not exists in the old  Configuration file, Element Name {0},  Element value {1}:", szPropertyName, pNewCommuncationTag.InnerText));
                     }
                     else if (szPropertyName == MACHINE_ID_VALUE)
                     {
                         // MergeMachineID gets both MachineID elements because its values live in
                         // attributes and Name/value children, which a plain InnerText copy would
                         // replace.
                         bMethodSuccessConclusion = MergeMachineID(pNewCommuncationTag, pOldCommuncationTag);
                         if (!bMethodSuccessConclusion)
                         {
                             Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to agent merge machine id values"));
                         }
                     }
                     else if (szPropertyName == AGENT_VERSION_VALUE)
                     {
                     }
                     else if (szPropertyName == FIRST_TIME_VALUE)
                     {
                         pNewCommuncationTag.InnerText = "Y";
                     }
                     else if (szPropertyName == DOWNLOAD_FILE_TIMEOUT)
                     {
                     }
                     else if (szPropertyName == SERVER_PROXY_URL)
                     {
                         //Need to override the server proxy valid value in the new agent config file 
                         //           when the customer setup the agent using server without http
                         if (pOldCommuncationTag.InnerText.ToLower() == "None".ToLower())
                         {
                             Log4cplus.WARN_LogMessage(string.Format("Warning: The proxy server url has invalid value, Set to empty value"));
                             pNewCommuncationTag.InnerText = string.Empty;
                         }
                         else
                         {
                             pNewCommuncationTag.InnerText = pOldCommuncationTag.InnerText;
                         }
                     }
                     else
                     {
                         // Setting InnerText on an element replaces all of its children with one
                         // text node, so any nested structure the new element had is replaced by
                         // the old text.
                         pNewCommuncationTag.InnerText = pOldCommuncationTag.InnerText;
                     }
                 }

                 Log4cplus.INFO_LogMessage(string.Format("Info: Finish to merge {0} values successfully",a_NewConfigNode.Name));
             }
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred  System Error code  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Copies the type, MaxRetry and RetrySpanTime attributes from old to new, then, for each
        /// new child, looks up its Name in a dictionary built from the old children and copies the
        /// old value into the new "value" attribute. It finishes with the BiosManufacturer/MAC
        /// address correction, whose failure only logs a warning. The three MergeAttribute results
        /// are not checked.
        /// </summary>
        protected bool MergeMachineID(XmlNode a_NewMachineIDNode, XmlNode a_OldMachineIDNode)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bMethodSuccessConclusion = true;
            XmlAttribute pOldAttribute = null;
            Dictionary<string, NodeValue> pOldMachineIdDictionary = null;
            string szNewAttributeName = null;

            try
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: start to merge machine id values"));

                //Merge machine id attributes
                MergeAttribute(a_NewMachineIDNode, a_OldMachineIDNode, TYPE_VALUE);
                MergeAttribute(a_NewMachineIDNode, a_OldMachineIDNode, MAX_RETRY_VALUE);
                MergeAttribute(a_NewMachineIDNode, a_OldMachineIDNode, RETRY_SPAN_TIME_VALUE);

                //Merge machine id values
                bMethodSuccessConclusion = BuildConfDictionary(a_OldMachineIDNode, ref pOldMachineIdDictionary);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to build dictionary of the xml node from  the old agent config file. {0}", a_NewMachineIDNode.Name));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }
 
                foreach (XmlNode pNewXmlNode in a_NewMachineIDNode.ChildNodes)
                {
                    // Despite its name, pOldAttribute here holds the new child's Name attribute.
                    // Every child must carry a Name attribute; one without it throws, the
                    // exception is caught below and the method returns false.
                    pOldAttribute = pNewXmlNode.Attributes[NAME_VALUE];

                    // A MachineID entry present only in the new file keeps its default value.
                    if (!pOldMachineIdDictionary.ContainsKey(pOldAttribute.Value))
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: Found new value in machine id element that was not exists in the old  configuration file, Element Name {0},  Element value {1}:", pOldAttribute, pOldAttribute.InnerText));
                        continue;
                    }
                    szNewAttributeName = pOldAttribute.Value;
                    pOldAttribute = pNewXmlNode.Attributes[VALUE_STRING];
                    // Example: an old child with Name="BiosManufacturer" value="X" gives the new
                    // child with the same Name value="X". The new child needs a "value" attribute
                    // for this assignment.
                    pOldAttribute.Value = pOldMachineIdDictionary[szNewAttributeName].l_szStringValue;
                }

                //bug on agent upgrade - customer with network adapter and incorrect bios manufacturer
                bMethodSuccessConclusion = FixNetWorkAdapterMachineID(a_NewMachineIDNode);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to fix network adapter values as  machine id(bug 14592)"));
                    // The correction is optional, so its failure is turned back into success and
                    // does not stop the upgrade.
                    bMethodSuccessConclusion = true; ;
                }
            }
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred  System Error code  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }

            FUNCTION_EXIT:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Only acts when the MachineID type attribute is BiosManufacturer, compared without case.
        /// It then finds the children named BiosManufacturer and MACAddress, and if the shared
        /// helper reports that the BiosManufacturer value is a MAC address with "-" separators, it
        /// moves that value into the MACAddress child and sets the type to MACAddress. Example:
        /// type="BiosManufacturer" with BiosManufacturer value "00-11-22-33-44-55" ends as
        /// type="MACAddress", BiosManufacturer value "" and MACAddress value "00-11-22-33-44-55". A
        /// missing type attribute throws and gives false.
        /// </summary>
        protected bool FixNetWorkAdapterMachineID(XmlNode a_NewMachineIDNode)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bMethodSuccessConclusion = true;
            XmlAttribute pTypeAttribute = null;
            XmlNode pBiosManufacturer = null;
            XmlNode pMACAddress = null;
            XmlAttribute pNameValueAttribute = null;
            string szBiosManufacturerValue;
            bool bIsMacAddress = false;

            try
            {
                pTypeAttribute = a_NewMachineIDNode.Attributes[TYPE_VALUE];
                if (pTypeAttribute.Value.ToLower() != "BiosManufacturer".ToLower())
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The machine id type is {0} no need to fix type of the machine id", pTypeAttribute.Value));
                    // Any other type means nothing to correct, and the method returns true.
                    goto FUNCTION_EXIT;
                }

                //Go over the machine id children to found the bios manufacturer and MacAddress nodes
                foreach (XmlNode pNewXmlNode in a_NewMachineIDNode.ChildNodes)
                {
                    // If several children carry the same name, the last one found is used, because
                    // the loop keeps overwriting its pick.
                    pNameValueAttribute = pNewXmlNode.Attributes[NAME_VALUE];
                    if (pNameValueAttribute != null)
                    {
                        if (pNameValueAttribute.Value.ToLower() == "BiosManufacturer".ToLower())
                        {
                            pBiosManufacturer = pNewXmlNode;
                        }
                        if (pNameValueAttribute.Value.ToLower() == "MACAddress".ToLower())
                        {
                            pMACAddress = pNewXmlNode;
                        }
                    }
                }

                // Both children must exist, since the value is moved from one to the other; if
                // either is missing, nothing is changed and false is returned.
                if ((null == pBiosManufacturer) || (null == pMACAddress))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Corrupted XML file , Can not find machine id XML elements"));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                pNameValueAttribute = pBiosManufacturer.Attributes[VALUE_STRING];
                if (pNameValueAttribute == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Corrupted XML file , Can not find machine id value attribute"));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                szBiosManufacturerValue = pNameValueAttribute.Value;
                // The return value only says whether the check ran; the MAC address verdict comes
                // back through bIsMacAddress.
                bMethodSuccessConclusion = new ManagedToolLib().VerifyStringAsMacAddress(szBiosManufacturerValue, "-", ref bIsMacAddress);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to verify string as mac address {0}", szBiosManufacturerValue));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                // A value that is not a MAC address is left where it is, and the method reports
                // success.
                if (!bIsMacAddress)
                {
                    Log4cplus.INFO_LogMessage(string.Format("The Value of the Bios Manufacturer is not mac address: {0}", szBiosManufacturerValue));
                    bMethodSuccessConclusion = true;
                    goto FUNCTION_EXIT;
                }

                Log4cplus.WARN_LogMessage(string.Format("Warning: The Value of the Bios Manufacturer is mac address, redefine the type of the machine id into mac address {0}", szBiosManufacturerValue));


                //Update the type of the machine id
                pTypeAttribute.Value = "MACAddress";
                //Set the value of the bios manufacturer to empty string 
                pNameValueAttribute = pBiosManufacturer.Attributes[VALUE_STRING];
                pNameValueAttribute.Value = string.Empty;
                //Set the value of the mac address to be the original value of the bios manufacturer 
                pNameValueAttribute = pMACAddress.Attributes[VALUE_STRING];
                // The MACAddress child needs a "value" attribute; without one this assignment
                // throws after the type and BiosManufacturer value were already changed in memory.
                pNameValueAttribute.Value = szBiosManufacturerValue;
            }
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred  System Error code  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }
            FUNCTION_EXIT:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Merges one Devices or Handlers section. It builds a dictionary from the old children
        /// keyed by Name, then, for each new child whose Name is in it and which has an Enable
        /// attribute, copies the recorded old value into Enable and merges the child's nested
        /// properties against the old child. New-only entries keep their defaults and old-only
        /// entries are dropped. The first failing nested merge stops the loop and the result is
        /// false.
        /// </summary>
        protected bool MergeConfigDevicesOrHandlers(XmlNode a_NewMachineIDNode,XmlNode a_OldMachineIDNode)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bMethodSuccessConclusion = true;
            Dictionary<string, NodeValue> pOldXmlDevicesOrHandlersDictionary = null;
            string szNewPropertyName = null;
            XmlAttribute pNameValueAttribute = null;
            string szNodeName = string.Empty;
            XmlAttribute pOldAttribute = null;

            try
            {
                // The old section's Name attribute, or else the new section's element name, is
                // used only in log messages.
                pOldAttribute = a_OldMachineIDNode.Attributes[NAME_VALUE];
                if(pOldAttribute != null)
                {
                    szNodeName = pOldAttribute.Value;
                }
                else
                {
                    szNodeName = a_NewMachineIDNode.Name;
                }

                Log4cplus.INFO_LogMessage(string.Format("Info: Start to merge config element: \"{0}\"", szNodeName));

                bMethodSuccessConclusion = BuildConfDictionary(a_OldMachineIDNode, ref pOldXmlDevicesOrHandlersDictionary);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to build dictionary of the xml node from  the old agent config file. {0}", a_NewMachineIDNode.Name));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                foreach (XmlNode pNewXmlNode in a_NewMachineIDNode.ChildNodes)
                {
                    // Comment and text nodes have no attribute collection and are skipped.
                    if(pNewXmlNode.Attributes == null)
                    {
                        continue;
                    }

                    pNameValueAttribute = pNewXmlNode.Attributes[NAME_VALUE];
                    if (pNameValueAttribute == null)
                    {
                        continue;;
                    }

                   szNewPropertyName = pNameValueAttribute.Value;

                   // Entries added in the new version are left with their shipped defaults.
                   if (!pOldXmlDevicesOrHandlersDictionary.ContainsKey(szNewPropertyName))
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: Found new value in property in element: {0} that was not exists in the old  configuration file, Property name {1}", szNodeName, szNewPropertyName));
                        continue;
                    }

                    pNameValueAttribute = pNewXmlNode.Attributes[ENABLE_VALUE];
                   
                    if (pNameValueAttribute == null)
                    {
                        // An entry without an Enable attribute is skipped entirely, so its nested
                        // properties are not merged either.
                        continue;
                    }

                    // The recorded value is the old child's "value" attribute when it has one and
                    // Enable otherwise; for the Device and Handler elements matched here, that is
                    // normally their Enable.
                    pNameValueAttribute.Value = pOldXmlDevicesOrHandlersDictionary[szNewPropertyName].l_szStringValue;

                    //Handle device or handler subnodes
                    bMethodSuccessConclusion = MergeSubDevicesOrHandlersNodes(pNewXmlNode, pOldXmlDevicesOrHandlersDictionary[szNewPropertyName].l_pDataNode);
                    if (!bMethodSuccessConclusion)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to merge sub devices or handlers nodes"));
                        bMethodSuccessConclusion = false;
                        // Entries already merged stay changed in memory, but the false result
                        // makes the caller skip saving.
                        break;
                    }
                }

                Log4cplus.INFO_LogMessage(string.Format("Info: finish to merge config element: \"{0}\" successfully", szNodeName));
            }
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred  System Error code  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }
            FUNCTION_EXIT:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Merges the properties nested under one device or handler. Children marked override="0"
        /// keep their new values. A child named HandlerReference is keyed by its "value" (the
        /// referenced handler's name) and gets the old Enable; any other child is keyed by Name and
        /// gets the old "value", or Enable when it has no "value". Example: a new child
        /// Name="HandlerReference" value="HotKeyHandler" Enable="0" whose old counterpart has
        /// Enable="1" ends with Enable="1".
        /// </summary>
        protected bool MergeSubDevicesOrHandlersNodes(XmlNode a_NewMachineIDNode, XmlNode a_OldMachineIDNode)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bMethodSuccessConclusion = true;
            XmlAttribute pNameValueAttribute = null;
            string szPropertyName = null;
            string szNodeName = null;
            XmlAttribute pOldAttribute = null;
            bool bOverrideValue = false;
            Dictionary<string, NodeValue> pOldHandlersDictionary = null;

            try
            {
                // The old node's Name, when present, is used only for logging and otherwise stays
                // null.
                pOldAttribute = a_OldMachineIDNode.Attributes[NAME_VALUE];
                if (pOldAttribute != null)
                {
                    szNodeName = pOldAttribute.Value;
                }

                Log4cplus.INFO_LogMessage(string.Format("Info: Start to merge  sub config element: \"{0}\"", szNodeName));
                bMethodSuccessConclusion = BuildConfDictionary(a_OldMachineIDNode, ref pOldHandlersDictionary);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to build dictionary of the xml node from  the old agent config file. {0}", a_NewMachineIDNode.Name));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                foreach (XmlNode pNewXmlNode in a_NewMachineIDNode.ChildNodes)
                {
                    // Reset on every pass so a HandlerReference flag does not carry over to the
                    // next child.
                    bOverrideValue = false;
                    if(pNewXmlNode.Attributes == null)
                    {
                        continue;
                    }
                    pNameValueAttribute = pNewXmlNode.Attributes[NAME_VALUE];
                    if (pNameValueAttribute == null)
                    {
                        continue;
                    }
                    szPropertyName = pNameValueAttribute.Value;
                    // Only the exact string "0" blocks the copy; any other value, or no override
                    // attribute, lets the old value through. The check runs before the
                    // HandlerReference key swap, so it applies to both kinds of child.
                    if ((pNewXmlNode.Attributes[OVERRIDE_STRING] != null) && (pNewXmlNode.Attributes[OVERRIDE_STRING].Value == "0"))
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: The property {0} value can not be overwrite", szPropertyName));
                        continue;
                    }

                    //If the property is handler reference we need to take the value from  the value attribute
                    if (szPropertyName == HANDLER_REFERENCE_VALUE)
                    {
                        pNameValueAttribute = pNewXmlNode.Attributes[VALUE_STRING];
                        // BuildConfDictionary keys HandlerReference entries the same way, so the
                        // lookup below matches handler names on both sides.
                        szPropertyName = pNameValueAttribute.Value;
                        bOverrideValue = true;
                    }

                    // A property or handler reference that the old entry lacked keeps its shipped
                    // value.
                    if (!pOldHandlersDictionary.ContainsKey(szPropertyName))
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: New Xml Tag Found: {0}", szPropertyName));
                        continue;
                    }
                    if (bOverrideValue)
                    {
                        pNameValueAttribute = pNewXmlNode.Attributes[ENABLE_VALUE];
                    }
                    else
                    {
                        pNameValueAttribute = pNewXmlNode.Attributes[VALUE_STRING];
                    }

                    // Falls back to Enable for plain properties that carry no "value"; if neither
                    // attribute exists, the assignment below throws and the method returns false.
                    if (pNameValueAttribute == null)
                    {
                        pNameValueAttribute = pNewXmlNode.Attributes[ENABLE_VALUE];
                    }

                    pNameValueAttribute.Value = pOldHandlersDictionary[szPropertyName].l_szStringValue;
                }
                Log4cplus.INFO_LogMessage(string.Format("Info: Finish to merge sub config element: \"{0}\" successfully", szNodeName));
            }
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred  System Error code  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }

            FUNCTION_EXIT:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Maps each child's Name to a NodeValue holding one attribute string and the child node
        /// itself. A HandlerReference child is keyed by its "value" and stores its Enable; any
        /// other child stores "value", or Enable when "value" is missing. Examples: Name="X"
        /// value="5" gives "X" → "5"; Name="HandlerReference" value="HotKeyHandler" Enable="1"
        /// gives "HotKeyHandler" → "1". The output dictionary is replaced before the try, so on an
        /// exception the caller holds a partly filled one together with a false result.
        /// </summary>
        protected bool BuildConfDictionary(XmlNode a_XmlNode, ref Dictionary<string, NodeValue> a_OutPutDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bMethodSuccessConclusion = true;
            XmlAttribute pNameValueAttribute = null;
            a_OutPutDictionary = new Dictionary<string, NodeValue>();
            string sPropertyName = null;
            NodeValue pNodeValue = null;

            try
            {
                foreach (XmlNode pXMlNode in a_XmlNode.ChildNodes)
                {
                    // Comment and text children have no attribute collection and contribute no
                    // entry.
                    if(pXMlNode.Attributes == null)
                    {
                        continue;
                    }

                    pNameValueAttribute = pXMlNode.Attributes[NAME_VALUE];
                    if (pNameValueAttribute == null)
                    {
                        continue;
                    }
                    //If the property is handler reference we need to take the value from  the value attribute
                    if (pNameValueAttribute.Value == HANDLER_REFERENCE_VALUE)
                    {
                        pNameValueAttribute = pXMlNode.Attributes[VALUE_STRING];
                        sPropertyName = pNameValueAttribute.Value;
                        pNameValueAttribute = pXMlNode.Attributes[ENABLE_VALUE];
                        pNodeValue = new NodeValue();
                        pNodeValue.l_szStringValue = pNameValueAttribute.Value;
                        pNodeValue.l_pDataNode = pXMlNode;
                    }
                    else
                    {
                        sPropertyName = pNameValueAttribute.Value;
                        pNameValueAttribute = pXMlNode.Attributes[VALUE_STRING];
                        pNodeValue = new NodeValue();
                        pNodeValue.l_pDataNode = pXMlNode;
                        if (pNameValueAttribute == null)
                        {
                            pNameValueAttribute = pXMlNode.Attributes[ENABLE_VALUE];
                            // When a child has neither "value" nor Enable, this throws and the
                            // whole build returns false.
                            pNodeValue.l_szStringValue = pNameValueAttribute.Value;
                        }
                        else
                        {
                            pNodeValue.l_szStringValue = pNameValueAttribute.Value;
                        }
                    }

                    // With duplicate keys, the first child wins and later ones are ignored, so
                    // lookups always see the earliest occurrence.
                    if(!a_OutPutDictionary.ContainsKey(sPropertyName))
                    {
                        a_OutPutDictionary.Add(sPropertyName, pNodeValue);
                    }
                }
            }
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred  System Error code  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }
        
        /// <summary>
        /// Renames F11 entries to their HotKey names in the old document, so they match the names
        /// used by the new file during the merge. It covers top-level Device elements, Handler
        /// elements nested in devices, and top-level Handler elements. The SetAttributeValue
        /// results are ignored, and the method always returns true.
        /// </summary>
        protected bool ConvertF11ToHotKey(XmlDocument l_pOldXmlDocument)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bMethodSuccessConclusion = true;

            //AgentUpgrade doesn’t convert F11 to HotKey
            SetAttributeValue(l_pOldXmlDocument, DEVICES_LIST_XPATH, "F11", "HotKey");
            // Nested Handler elements under devices hold handler references, so they are renamed
            // too or they would keep pointing at the old handler name.
            SetAttributeValue(l_pOldXmlDocument, "/AgentConfig/Devices/Device/Handler", "F11Handler", "HotKeyHandler");
            SetAttributeValue(l_pOldXmlDocument, HANDLERS_LIST_XPATH, "F11Handler", "HotKeyHandler");

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }


        /// <summary>
        /// Selects the nodes at the XPath, finds the first whose Name matches the target without
        /// regard to case, and sets its Name, and its HandlerReference attribute if present, to the
        /// new name. Example: Name="f11handler" matches "F11Handler" and becomes "HotKeyHandler".
        /// An XPath that selects nothing returns false and changes nothing.
        /// </summary>
        protected bool SetAttributeValue(XmlDocument l_pOldXmlDocument, string a_szNodeXpath, string a_szTargetName, string a_szNewName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bMethodSuccessConclusion = true;
            XmlNodeList pOldXmlNodeList = null;
            XmlAttribute pCurrentAttribute = null;

            try
            {
                pOldXmlNodeList = l_pOldXmlDocument.SelectNodes(a_szNodeXpath);
                if (pOldXmlNodeList == null || pOldXmlNodeList.Count == 0)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Can not find Match Xml Node To the Xpath {0}", a_szNodeXpath));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                foreach (XmlNode pXMlNode in pOldXmlNodeList)
                {
                    pCurrentAttribute = pXMlNode.Attributes[NAME_VALUE];
                    if (pCurrentAttribute == null || pCurrentAttribute.Value.ToLower() != a_szTargetName.ToLower())
                    {
                        continue;
                    }
                    // Only the first matching node is renamed: both paths below end the loop with
                    // break.
                    pCurrentAttribute.Value = a_szNewName;
                    pCurrentAttribute = pXMlNode.Attributes[HANDLER_REFERENCE_VALUE];
                    if(pCurrentAttribute == null)
                    {
                        break;
                    }
                    pCurrentAttribute.Value = a_szNewName;
                    break;
                }

            }
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred  System Error code  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }

            FUNCTION_EXIT:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Loads the new configuration, then compares the icon hashes of
        /// FenbeRexSessionUtilities.exe in the old and new agent folders, and writes
        /// ShortcutHandler/RefreshIcons as "1" when they differ and "0" otherwise. If either file
        /// is missing, "0" is written and the method can still succeed. A hash failure is only
        /// logged: the flag stays false, "0" is written, and the return value then reflects that
        /// write.
        /// </summary>
        public bool SetIconRefreshValue(string a_szOldAgentPath, string a_szNewAgentPath, string a_szNewAgentConfigPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            bool bMethodSuccessConclusion = true;
            string szPath = string.Empty;
            string szOldHash = string.Empty;
            string szNewHash = string.Empty;
            bool bIconRefreshRequired = false;
            AgentConfig pAgentConfig = null;
            string szOldFilePath = string.Empty;
            string szNewFilePath = string.Empty;
            string szOldRescourceHash = null;
            string szNewRescourceHash = null;

            try
            {
                // The configuration is loaded first; if it fails to load, the method returns false
                // without touching the file.
                pAgentConfig = new AgentConfig();
                l_Error = pAgentConfig.LoadConf(a_szNewAgentConfigPath);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to load agent config file: {0}", a_szNewAgentConfigPath));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                //Get Current and New SAfunctions hash resource
                szOldFilePath = Path.Combine(a_szOldAgentPath, "FenbeRexSessionUtilities.exe");
                szNewFilePath = Path.Combine(a_szNewAgentPath, "FenbeRexSessionUtilities.exe");
                // bMethodSuccessConclusion doubles as the file-exists flag here and is reset to
                // true in both missing-file branches.
                bMethodSuccessConclusion = File.Exists(szOldFilePath);
                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Can not find the  session utilities file: {0}, Set refresh value to 0", szOldFilePath));
                    bMethodSuccessConclusion = true;
                    bIconRefreshRequired = false;
                }
                else
                {
                    bMethodSuccessConclusion = File.Exists(szNewFilePath);
                    if (!bMethodSuccessConclusion)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Warning: Can not find the  session utilities file: {0}, Set refresh value to 0", szNewFilePath));
                        bMethodSuccessConclusion = true;
                        bIconRefreshRequired = false;
                    }
                    else
                    {
                        bMethodSuccessConclusion = GetResourceHash(szOldFilePath, ref szOldRescourceHash);
                        if (!bMethodSuccessConclusion)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to icon resource buffer from {0}", szOldFilePath));
                            bMethodSuccessConclusion = false;
                        }
                        else
                        {
                            bMethodSuccessConclusion = GetResourceHash(szNewFilePath, ref szNewRescourceHash);
                            if (!bMethodSuccessConclusion)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to icon resource buffer from {0}", szNewFilePath));
                                bMethodSuccessConclusion = false;
                            }
                            else if (szOldRescourceHash != szNewRescourceHash)
                            {
                                Log4cplus.INFO_LogMessage(string.Format("Info: Icon refresh required"));
                                bIconRefreshRequired = true;
                            }
                            else
                            {
                                Log4cplus.INFO_LogMessage(string.Format("Info: Icon refresh not required"));
                                bIconRefreshRequired = false;
                            }
                        }
                    }
                }



                if (bIconRefreshRequired)
                {
                    // ConfigurationHelper gets both the loaded configuration object and its path;
                    // the result of this write becomes the method's result.
                    if (ConfigurationHelper.SetPropertiesValues(pAgentConfig, a_szNewAgentConfigPath, "ShortcutHandler", "RefreshIcons", "1").Success)
                    {
                        bMethodSuccessConclusion = true;
                    }
                    else
                    {
                        bMethodSuccessConclusion = false;
                    }
                }
                else
                {
                    if (ConfigurationHelper.SetPropertiesValues(pAgentConfig, a_szNewAgentConfigPath, "ShortcutHandler", "RefreshIcons", "0").Success)
                    {
                        bMethodSuccessConclusion = true;
                    }
                    else
                    {
                        bMethodSuccessConclusion = false;
                    }
                }

                if (!bMethodSuccessConclusion)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to set the refresh icons value: {0}", bIconRefreshRequired));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }
            }
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, Patch Management, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }

            FUNCTION_EXIT:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Loads the new configuration and the old one (a_szOldAgentPath is passed to LoadConf, so
        /// it names a configuration file), reads the old AgentVersion, and writes three
        /// AgentStartupHandler properties into the new configuration: OldAgentVersion,
        /// AgentStartupProperty, and UpdateMessageToServerSuccessfullySent="false". The first
        /// failing load or write stops the rest, and earlier writes are not undone. The returned
        /// Error carries that failure or a caught exception.
        /// </summary>
        public Error SetAgentStartupProperty(string a_szNewAgentConfigPath,
                                                 string a_szOldAgentPath,
                                                 string a_valueOfFieldAgentStartupProperty)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            bool bMethodSuccessConclusion = true;
            string szPath = string.Empty;
            string szPreviousVersionDisplayName = string.Empty;
            AgentConfig pAgentNewConfig = null;
            AgentConfig pAgentOldConfig = null;
            string szFieldOldAgentVersion = "OldAgentVersion";
            string szRemediationHandlerAgentStartupHandler = "AgentStartupHandler";

            try
            {
                pAgentNewConfig = new AgentConfig();
                l_Error = pAgentNewConfig.LoadConf(a_szNewAgentConfigPath);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to load agent config file: {0}", a_szNewAgentConfigPath));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                pAgentOldConfig = new AgentConfig();
                l_Error = pAgentOldConfig.LoadConf(a_szOldAgentPath);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to load agent config file: {0}", a_szOldAgentPath));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                // The old version string is taken from the parsed settings, not from raw XML, so
                // it reflects whatever AgentConfig read from the old file.
                szPreviousVersionDisplayName = pAgentOldConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;
                l_Error = ConfigurationHelper.SetPropertiesValues(pAgentNewConfig,
                                                                                     a_szNewAgentConfigPath,
                                                                                     szRemediationHandlerAgentStartupHandler,
                                                                                     szFieldOldAgentVersion,
                                                                                     szPreviousVersionDisplayName);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to change property value field name {0} to {1}", szFieldOldAgentVersion, a_szNewAgentConfigPath));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                l_Error = ConfigurationHelper.SetPropertiesValues(pAgentNewConfig,
                                                                                     a_szNewAgentConfigPath,
                                                                                     szRemediationHandlerAgentStartupHandler,
                                                                                     "AgentStartupProperty",
                                                                                     a_valueOfFieldAgentStartupProperty);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to change property value field name {0} to {1}", "AgentStartupProperty", a_szNewAgentConfigPath));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                l_Error = ConfigurationHelper.SetPropertiesValues(pAgentNewConfig,
                                                                                     a_szNewAgentConfigPath,
                                                                                     szRemediationHandlerAgentStartupHandler,
                                                                                     "UpdateMessageToServerSuccessfullySent",
                                                                                     false.ToString().ToLower());
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to change property value field name {0} to {1}", "AgentStartupProperty", a_szNewAgentConfigPath));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }
            }
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, Patch Management, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                // The exception is recorded in the returned Error, so the caller sees the failure
                // through Success.
                l_Error.SetError(ex);
            }

            FUNCTION_EXIT:

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }


        /// <summary>
        /// Static counterpart used for a rollback configuration: it writes only
        /// AgentStartupProperty and UpdateMessageToServerSuccessfullySent="false" into the file at
        /// a_szRollbackAgentPath and returns a bool. Writes stop at the first failure, and an
        /// earlier write stays in place.
        /// </summary>
        public static bool SetAgentStartupPropertyFailure(
                                            string a_szRollbackAgentPath,
                                            string a_valueOfFieldAgentStartupProperty)                                                                                              
                                            
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            bool bMethodSuccessConclusion = true;
            string szPath = string.Empty;
            string szPreviousVersionDisplayName = string.Empty;
            AgentConfig pAgentNewConfig = null;
            string szAgentStartupProperty = "AgentStartupProperty";
            string szRemediationHandlerAgentStartupHandler = "AgentStartupHandler";

            try
            {
                pAgentNewConfig = new AgentConfig();
                l_Error = pAgentNewConfig.LoadConf(a_szRollbackAgentPath);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to load agent config file: {0}", a_szRollbackAgentPath));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                l_Error = ConfigurationHelper.SetPropertiesValues(pAgentNewConfig,
                                                                                    a_szRollbackAgentPath,
                                                                                    szRemediationHandlerAgentStartupHandler,
                                                                                    szAgentStartupProperty,
                                                                                   a_valueOfFieldAgentStartupProperty);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to change property value field name {0} to {1}", szAgentStartupProperty, a_szRollbackAgentPath));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }

                l_Error = ConfigurationHelper.SetPropertiesValues(pAgentNewConfig,
                                                                                 a_szRollbackAgentPath,
                                                                                 szRemediationHandlerAgentStartupHandler,
                                                                                 "UpdateMessageToServerSuccessfullySent",
                                                                                 false.ToString().ToLower());
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to change property value field name {0} to {1}", szAgentStartupProperty, a_szRollbackAgentPath));
                    bMethodSuccessConclusion = false;
                    goto FUNCTION_EXIT;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, Patch Management, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }

            FUNCTION_EXIT:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Extracts the icon associated with the executable, saves it to a memory stream, and
        /// returns the SHA-1 of those bytes as BitConverter text. A 20-byte hash becomes 59
        /// characters, such as "AB-01-…", two hex digits per byte joined by 19 dashes. On failure
        /// the ref argument keeps its previous value and false is returned. The hash is only
        /// compared for equality with another one.
        /// </summary>
        protected bool GetResourceHash(string a_szBinaryPath, ref string a_pResourceHashString)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bMethodSuccessConclusion = true;
            string szIconsOriginalDimentions = string.Empty;
            Icon pIcon = null;
            MemoryStream pIconStream = null;
            byte[] pIconData = null;
            byte[] pHash = null;
            SHA1 pSha1 = null;

            try
            {
                // The using blocks dispose the icon and the stream once the bytes are copied into
                // pIconData.
                using (pIcon = Icon.ExtractAssociatedIcon(a_szBinaryPath))
                {
                    using (pIconStream = new MemoryStream())
                    {
                        pIcon.Save(pIconStream);
                        pIconData = pIconStream.ToArray();
                    }
                }
                using (pSha1 = SHA1.Create())
                {
                    pHash = pSha1.ComputeHash(pIconData);
                    a_pResourceHashString = BitConverter.ToString(pHash);
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, Patch Management, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Copies one attribute's value from old to new only when both nodes carry it; an attribute
        /// only in the new node keeps its default, and one only in the old node is not added. A
        /// null node makes this throw and return false.
        /// </summary>
        protected bool MergeAttribute(XmlNode a_NewMachineIDNode, XmlNode a_OldMachineIDNode, string a_AttributeName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bMethodSuccessConclusion = true;
            XmlAttribute pNewAttribute = null;
            XmlAttribute pOldAttribute = null;

            try
            {
                pOldAttribute = a_OldMachineIDNode.Attributes[a_AttributeName];
                if (pOldAttribute != null)
                {
                    pNewAttribute = a_NewMachineIDNode.Attributes[a_AttributeName];
                    if (pNewAttribute != null)
                    {
                        pNewAttribute.Value = pOldAttribute.Value;
                    }
                }
            }
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred  System Error code  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bMethodSuccessConclusion = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bMethodSuccessConclusion;
        }

        /// <summary>
        /// Decides whether the old file already had the newer EnabledRemoteControl property under
        /// RcLauncherHandler; if so, the handler merge has already carried it and nothing more is
        /// done. Otherwise it reads the old RcLauncher device Enable and rewrites the new document
        /// so the device and handler are both enabled and the on/off state sits in
        /// EnabledRemoteControl. Example: an old RcLauncher with Enable="0" and no property gives
        /// RcLauncher Enable="1", RcLauncherHandler Enable="1" and EnabledRemoteControl value="0".
        /// Returns the Success of the last Error.
        /// </summary>
        protected bool UpgradeRemoteControlEnableFlag(XmlDocument a_pOldXmlDocument, XmlDocument a_NewXmlDocument)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = null;
            bool bPropertyExists = false;

            try
            {
                l_Error = new Error();

                // An old file with no Handler elements counts as a failure here, which makes the
                // whole upgrade fail.
                l_Error = IsEnabledRemoteControlPropertyExists(a_pOldXmlDocument, ref bPropertyExists);
                if(!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to identify is the enabled remote control property exists");
                    goto FUNCTION_EXIT;
                }

                // The early exit leaves l_Error from the check, which succeeded, so the method
                // returns true.
                if(bPropertyExists)
                {
                    Log4cplus.INFO_LogMessage("The enabled remote control property exists and it already merged");
                    goto FUNCTION_EXIT;
                }

                bool bIsRemoteControlEnabled = false;
                // The old on/off state is read only after the property is known to be missing,
                // because files that have the property are already merged.
                l_Error = DetectIsRemoteControlEnabledInOldStyle(a_pOldXmlDocument, ref bIsRemoteControlEnabled);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to detect is remote control enabled old agent config file");
                    goto FUNCTION_EXIT;
                }

                l_Error = ApplyEnabledRemoteControlProperty(a_NewXmlDocument, bIsRemoteControlEnabled);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to apply enabled remote control property");
                    goto FUNCTION_EXIT;
                }
            }
            catch (Exception ex)
            {
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

FUNCTION_EXIT:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error.Success;
        }

        /// <summary>
        /// Reports through the ref argument whether the old document's RcLauncherHandler has a
        /// child named EnabledRemoteControl. An empty handler list is returned as an error rather
        /// than as false.
        /// </summary>
        protected Error IsEnabledRemoteControlPropertyExists(XmlDocument l_XmlDocument, ref bool a_IsRemoteControlPropertyExists)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = null;
            XmlNodeList pXmlHandlersNodes = null;
            XmlNode pXmlRemoteControlHandlerNode = null;

            try
            {
                l_Error = new Error();

                pXmlHandlersNodes = l_XmlDocument.SelectNodes(HANDLERS_LIST_XPATH);
                if(pXmlHandlersNodes == null || pXmlHandlersNodes.Count == 0)
                {
                    l_Error.SetError(0, "Failed to found handlers list in the old agent config file");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    goto FUNCTION_EXIT;
                }


                // SingleOrDefault gives null when no handler is named RcLauncherHandler, which is
                // treated as the property being absent; it throws when more than one handler has
                // that name. A Handler with no Name attribute also throws here.
                pXmlRemoteControlHandlerNode = (new List<XmlNode>(pXmlHandlersNodes.Cast<XmlNode>())).SingleOrDefault((XmlNode l_CurrentNode) =>
                                                                                                             {
                                                                                                                 return l_CurrentNode.Attributes[NAME_VALUE].InnerText == "RcLauncherHandler";
                                                                                                             });
                if (pXmlRemoteControlHandlerNode == null)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Handler {0} not found in old agent config file", "RcLauncherHandler"));
                    // With no RcLauncherHandler at all, the property is reported absent, so the
                    // caller goes on to the device-based detection.
                    a_IsRemoteControlPropertyExists = false;
                    goto FUNCTION_EXIT;
                }

                // SingleOrDefault gives null when the property is absent, but it throws if two
                // children carry that name. Children without a Name attribute, for example a
                // comment node whose Attributes is null, are skipped.
                if((new List<XmlNode>(pXmlRemoteControlHandlerNode.ChildNodes.Cast<XmlNode>())).SingleOrDefault((XmlNode l_CurrentProperty) =>
                                                                                                                {
                                                                                                                    return l_CurrentProperty.Attributes != null && l_CurrentProperty.Attributes[NAME_VALUE] != null && l_CurrentProperty.Attributes[NAME_VALUE].InnerText == "EnabledRemoteControl";
                                                                                                                }) != null)
                {
                    a_IsRemoteControlPropertyExists = true;    
                }
                else
                {
                    a_IsRemoteControlPropertyExists = false;
                }
            }
            catch (Exception ex)
            {
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

FUNCTION_EXIT:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Reads the on/off state from the Enable attribute of the single Device named RcLauncher.
        /// Single throws when there is no such device or more than one, and so does a Device
        /// without a Name attribute; the exception is caught and returned in the Error.
        /// </summary>
        protected Error DetectIsRemoteControlEnabledInOldStyle(XmlDocument l_XmlDocument, ref bool a_IsRemoteControlEnabled)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = null;
            XmlNodeList pXmlDeviccesNodes = null;
            XmlNode pRcLauncher = null;
            string szEnableValue = string.Empty;

            try
            {
                l_Error = new Error();

                pXmlDeviccesNodes = l_XmlDocument.SelectNodes(DEVICES_LIST_XPATH);
                if(pXmlDeviccesNodes == null || pXmlDeviccesNodes.Count == 0)
                {
                    l_Error.SetError(0, "Failed to found devices list in the agent config file");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    goto FUNCTION_EXIT;
                }


                pRcLauncher = (new List<XmlNode>(pXmlDeviccesNodes.Cast<XmlNode>())).Single((XmlNode l_CurrentNode) =>
                                                                                                             {
                                                                                                                 return l_CurrentNode.Attributes[NAME_VALUE].InnerText == "RcLauncher";
                                                                                                             });
                if (pRcLauncher == null)
                {
                    l_Error.SetError(0, string.Format("Failed to found device %s old agent config file", "RcLauncher"));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    goto FUNCTION_EXIT;
                }

                szEnableValue = pRcLauncher.Attributes[ENABLE_VALUE].InnerText;
                // Only the exact string "1" means enabled; any other value, such as "true" or "0",
                // gives false. A missing Enable attribute throws.
                if (szEnableValue == "1")
                {
                    a_IsRemoteControlEnabled = true;
                }
                else
                {
                    a_IsRemoteControlEnabled = false;
                }

                Log4cplus.INFO_LogMessage(string.Format("The current status of the remote control is {0}", a_IsRemoteControlEnabled));
            }
            catch (Exception ex)
            {
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

FUNCTION_EXIT:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Writes the remote-control state into the new document: RcLauncher device Enable="1",
        /// RcLauncherHandler Enable="1", and EnabledRemoteControl value "1" or "0" from
        /// a_IsRemoteControlEnabled. If a later lookup fails, the earlier Enable changes stay in
        /// memory, but the failed Error makes UpgradingAgentConfig skip saving.
        /// </summary>
        protected Error ApplyEnabledRemoteControlProperty(XmlDocument l_XmlDocument, bool a_IsRemoteControlEnabled)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = null;
            XmlNodeList pXmlDevicesNodes = null;
            XmlNode pRcLauncher = null;
            XmlNode pXmlRemoteControlHandlerNode = null;
            XmlNode pXmlEnableRemoteControlNode = null;
            string szEnableValue = string.Empty;

            try
            {
                l_Error = new Error();

                pXmlDevicesNodes = l_XmlDocument.SelectNodes(DEVICES_LIST_XPATH);
                if (pXmlDevicesNodes == null || pXmlDevicesNodes.Count == 0)
                {
                    l_Error.SetError(0, "Failed to found devices list in the agent config file");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    goto FUNCTION_EXIT;
                }


                pRcLauncher = (new List<XmlNode>(pXmlDevicesNodes.Cast<XmlNode>())).Single((XmlNode l_CurrentNode) =>
                {
                    return l_CurrentNode.Attributes[NAME_VALUE].InnerText == "RcLauncher";
                });
                if (pRcLauncher == null)
                {
                    l_Error.SetError(0, string.Format("Failed to found device %s old agent config file", "RcLauncher"));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    goto FUNCTION_EXIT;
                }

                // The chained assignment sets the attribute to "1" and then stores that same "1"
                // in szEnableValue.
                szEnableValue = pRcLauncher.Attributes[ENABLE_VALUE].InnerText = "1";

                // The node list variable is reused for the handler list, so the device list is no
                // longer available after this point.
                pXmlDevicesNodes = l_XmlDocument.SelectNodes(HANDLERS_LIST_XPATH);
                if (pXmlDevicesNodes == null || pXmlDevicesNodes.Count == 0)
                {
                    l_Error.SetError(0, "Failed to found handlers list in the config file");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    goto FUNCTION_EXIT;
                }

                pXmlRemoteControlHandlerNode = (new List<XmlNode>(pXmlDevicesNodes.Cast<XmlNode>())).Single((XmlNode l_CurrentNode) =>
                {
                    return l_CurrentNode.Attributes[NAME_VALUE].InnerText == "RcLauncherHandler";
                });
                if (pXmlRemoteControlHandlerNode == null)
                {
                    l_Error.SetError(0, string.Format("Failed to found handler %s old agent config file", "RcLauncherHandler"));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    goto FUNCTION_EXIT;
                }

                // The handler is enabled regardless of the old state; whether remote control is on
                // is carried only by the EnabledRemoteControl value set below.
                pXmlRemoteControlHandlerNode.Attributes[ENABLE_VALUE].InnerText = "1";

                // Unlike the check in IsEnabledRemoteControlPropertyExists, this predicate expects
                // every child to have a Name attribute; a comment or unnamed child throws, and the
                // method returns a failed Error.
                pXmlEnableRemoteControlNode = (new List<XmlNode>(pXmlRemoteControlHandlerNode.ChildNodes.Cast<XmlNode>())).SingleOrDefault((XmlNode l_CurrentProperty) =>
                {
                    return l_CurrentProperty.Attributes[NAME_VALUE].InnerText == "EnabledRemoteControl";
                });

                if(pXmlEnableRemoteControlNode == null)
                {
                    l_Error.SetError(0, string.Format("Failed to find property %s", "EnabledRemoteControl"));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    goto FUNCTION_EXIT;
                }

                // The new file's EnabledRemoteControl element needs a "value" attribute, which
                // receives "1" or "0" according to the old device's Enable.
                if (a_IsRemoteControlEnabled)
                {
                    pXmlEnableRemoteControlNode.Attributes[VALUE_STRING].InnerText = "1";
                }
                else
                {
                    pXmlEnableRemoteControlNode.Attributes[VALUE_STRING].InnerText = "0";
                }

                
            }
            catch (Exception ex)
            {
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

FUNCTION_EXIT:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

    }
}
