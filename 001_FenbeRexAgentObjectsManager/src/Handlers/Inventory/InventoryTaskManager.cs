/*
 * Collects a machine inventory, decides by hash whether it has changed since the last accepted
 * post, and posts it through the handler. EnqueueTask queues dictionaries of registry key names to
 * the scheduler created in Init, whose callback RunInventoryTask takes the same dictionary type
 * together with a stop event. Each run goes through BuildInventoryData, where RunInventoryProcess
 * fills an inventoryType from the custom registry section and then the ordered builder list, and
 * IsInventoryChange hashes a normalized copy. SendInventoryToServer then waits a random time and
 * posts the message. The new SHA-1 string waits in m_HashDictionary under a random session id, and
 * HandleServerRsponseCallBack writes it to the persisted hash only when the post succeeds, so
 * after a failed post the next run still sees a change. Init must run before Start and
 * EnqueueTask, and both the sending path and the callback lock m_HashDictionary before touching
 * it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using FenbeRex;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using Error = FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Xml;
using System.Text;
using System.IO.Compression;
using System.Security.Cryptography;
namespace FenbeRex.AgentObjectsManager.Handlers.Inventory
{
    /// <summary>
    /// One instance holds the scheduler, the ordered section builders and the pending-hash map, and
    /// it serves every queued request and every post callback that follows from it. The builders
    /// keep their per-run data in locals and in the inventoryType they are given, never in fields.
    /// </summary>
    class InventoryTaskManager
    {
        //------------------------- Constants ----------------------//
        protected   const   string  REGISTRY_KEYS_XPATH = "/InventoryInput/RegistryElement/RegistryKeyName";
        /// <summary>
        /// These two names and the confirmation string below are not read anywhere in this class.
        /// </summary>
        protected   const   string  HANDLER_PROPERTY_NAME = "KeyName";
        protected   const   string  INVENTORY_CONFIRMATION_STRING  = "scheduled inventory message for processing";
        /// <summary>
        /// The XPaths point into the full message document (message, body, inventory), not into the
        /// bare inventory XML that is hashed. They are only usable after BuildInventoryData has
        /// added the envelope, which is why only RunInventoryBackgroundCompatibility reads them.
        /// </summary>
        protected   const   string  CPU_XPATH = "/message/body/inventory/cpu";
        /// <summary>
        /// This is the name of an element added empty under CPU_XPATH when it is missing. The two
        /// pairs below work the same way for machine and operatingSystem.
        /// </summary>
        protected   const   string  CPU_CODE_NAME = "cpuCodeName";
        protected   const   string  MACHINE_XPATH = "/message/body/inventory/machine";
        protected   const   string  MACHINE_BIOS_EXTENDED_INFO = "machineBIOSExtendedInfo";
        protected   const   string  OPERATING_SYSTEM_XPATH = "/message/body/inventory/operatingSystem";
        protected   const   string  OS_CSD = "osCSD";
        //------------------------- Types --------------------------//
        protected   SchedulerTasks<Dictionary<int, string>> m_SchedulerTasks;
        /// <summary>
        /// This is the target of the inventory post (SAHW_INVENTORY_GENERATION) and of the
        /// status-code enable notice, and it is handed to the activity-log helper. Only Init sets
        /// it, so Init must run before anything posts.
        /// </summary>
        protected   Handler     m_Handler;
        /// <summary>
        /// RunInventoryProcess runs the section builders in insertion order. Each matches
        /// BuildIventoryDataDelegate and writes one field of the shared inventoryType.
        /// </summary>
        List<BuildIventoryDataDelegate>    m_BuildIventoryFunctionsList;
        /// <summary>
        /// Maps the random SessionID of each post still in flight to the SHA-1 string of the
        /// inventory it carries. SendInventoryToServer adds entries and HandleServerRsponseCallBack
        /// removes them, and both lock this dictionary object first.
        /// </summary>
        protected   Dictionary<UInt32, string> m_HashDictionary;
        //------------------------ Functions -----------------------//
        public InventoryTaskManager()
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Starts empty. An entry exists only between a post being handed to the handler and
            // its completion callback.
            m_HashDictionary = new Dictionary<uint, string>();
            //
            m_BuildIventoryFunctionsList = new List<BuildIventoryDataDelegate>();
            //
            m_BuildIventoryFunctionsList.Add(BuildCpuInventory);
            m_BuildIventoryFunctionsList.Add(BuildDisplayInventorey);
            m_BuildIventoryFunctionsList.Add(BuildSoftwareInventory);
            m_BuildIventoryFunctionsList.Add(BuildDiskInventory);
            m_BuildIventoryFunctionsList.Add(BuildOSInventory);
            m_BuildIventoryFunctionsList.Add(BuildPrintersInventory);
            m_BuildIventoryFunctionsList.Add(BuildStorageInventory);
            // Must stay ahead of BuildDevicesInventory, which reads the machine section this
            // builder stores.
            m_BuildIventoryFunctionsList.Add(BuildMachineInventory);
            m_BuildIventoryFunctionsList.Add(BuildMemoryInventory);
            m_BuildIventoryFunctionsList.Add(BuildPowerManagementInventory);
            m_BuildIventoryFunctionsList.Add(BuildRdsInventory);
            m_BuildIventoryFunctionsList.Add(BuildAgentSettingInventory);
            m_BuildIventoryFunctionsList.Add(BuildProcessesInventory);
            m_BuildIventoryFunctionsList.Add(BuildServicesInventory);
            // Must stay after BuildMachineInventory and before BuildNetworkInventory, which reads
            // the devices array stored here.
            m_BuildIventoryFunctionsList.Add(BuildDevicesInventory);
            m_BuildIventoryFunctionsList.Add(BuildNetworkInventory);
            // As the last builder, this entry is followed by the final IsOnLine check in
            // RunInventoryProcess.
            m_BuildIventoryFunctionsList.Add(BuildAgentVersionInventory);
            //
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        //------------------------------------------------------------------------------------------//
        //
        public FenbeRex.ZendaNex.Error.Error Init(Handler a_Handler)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Stores the handler and creates the scheduler with RunInventoryTask as its callback.
            // Start and EnqueueTask both use m_SchedulerTasks, so they depend on this having run
            // first. It returns a new Error that is successful unless an exception was thrown.
            Error.Error lError = null;
            //
            try
            {
                lError = new Error.Error();
                //
                m_Handler = a_Handler;
                // A scheduler is created on every call, so calling Init again replaces the old
                // scheduler reference without stopping it here.
                m_SchedulerTasks = new SchedulerTasks<Dictionary<int, string>>();
                // The callback's two parameters are what RunInventoryTask uses. The dictionary
                // drives the custom registry section, and the stop event cuts short the random
                // wait before posting.
                m_SchedulerTasks.Init(this.RunInventoryTask);
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        //
        public void Start()
        {
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            //
            if (m_SchedulerTasks != null)
            {
                // When Init has not created the scheduler, this is skipped, so calling Start first
                // is a silent no-op rather than an exception.
                m_SchedulerTasks.Start();
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        //------------------------------------------------------------------------------------------//
        //
        public FenbeRex.ZendaNex.Error.Error Stop()
        {
            // Returns the scheduler's own Stop result when a scheduler exists, or a fresh
            // successful Error when Init never ran. A failed stop is logged here and still handed
            // back to the caller.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error lError = null;
            //
            try
            {
                lError = new Error.Error();
                if( m_SchedulerTasks != null )
                {
                    // Replaces the placeholder Error, so the caller sees the scheduler's real stop
                    // status.
                    lError = m_SchedulerTasks.Stop();
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to stop Inventory Task");
                    }
                }
               
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        //
        public void EnqueueTask(Dictionary<int, string> a_RegistryKeys)
        {  
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // The caller gets no result from this method. Any failure, such as the
            // NullReferenceException thrown when Init has not yet created m_SchedulerTasks, shows
            // up only in the log.
            Error.Error lError = new Error.Error();
            //
            try
            {
                // Each queued dictionary later arrives as a_RegistryKeys in RunInventoryTask and
                // ends up in BuildInventoryRegistry.
                m_SchedulerTasks.Enqueue(a_RegistryKeys);
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        //------------------------------------------------------------------------------------------//
        //
        protected FenbeRex.ZendaNex.Error.Error RunInventoryTask(Dictionary<int, string> a_RegistryKeys, AutoResetEvent a_StopEvent)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Runs one full cycle: build and hash the inventory, then post it if it changed. A
            // null document together with a successful Error means the hash matched and nothing is
            // sent. The stop event is only waited on inside SendInventoryToServer, while
            // RunInventoryProcess checks m_SchedulerTasks.IsOnLine between builders.
            Error.Error             lError = null;
            XmlDocument             lInventoryDocument =null;
            string                  lHashValue = String.Empty;
            //
            try
            {
                lError = new Error.Error();
                // The document and hash come back through ref parameters, so both start as null
                // and empty here and keep those values on any path that does not set them.
                lError = BuildInventoryData(a_RegistryKeys, ref lInventoryDocument, ref lHashValue);
                if(lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build inventory data");
                }
                else
                {
                    // BuildInventoryData leaves the document null when the inventory is unchanged,
                    // so this check tells "nothing to send" apart from a real failure.
                    if(lInventoryDocument != null)
                    {
                        // The new hash is passed along rather than persisted now. It is saved only
                        // after the server accepts the post, so a failed send leaves the old hash
                        // and the next run sends again.
                        lError = SendInventoryToServer(a_StopEvent, lInventoryDocument, lHashValue);
                        if(lError.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to send inventory to server");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        //
        protected FenbeRex.ZendaNex.Error.Error BuildInventoryData(Dictionary<int, string> a_RegistryKeys, ref XmlDocument a_InventoryDocument, ref string a_NewHashValue)
        {
            // Produces the message document to post and the hash to persist. It collects the
            // inventory and compares its hash with the persisted one. Only on a change does it
            // wrap the inventory in a messageType with login information, serialize it, parse it
            // into an XmlDocument and add the compatibility tags. a_InventoryDocument is null
            // after a build failure, a serialization failure, an exception, or an unchanged
            // inventory.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error                         lError = new Error.Error();
            MemoryStream                        lMemoryStream = null;
            string lszXmlUTF16 = null;
            inventoryType lInventory = null;
            Boolean lbIsInventoryChange = false;

            //
            try
            {
                //
                lError = RunInventoryProcess(a_RegistryKeys, ref lInventory);
                // A failed build can only come from the stop check or an exception, because
                // RunInventoryProcess resets every per-section failure. A partly stopped inventory
                // is therefore never hashed or sent.
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build Inventory"));
                    a_InventoryDocument = null;
                }
                else
                {
                    // The hash is taken from the bare inventoryType, before the message envelope
                    // and login information are added. Those parts, and the tags added later,
                    // never affect change detection.
                    lError = IsInventoryChange(lInventory, ref lbIsInventoryChange, ref a_NewHashValue);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to check if inventory has been change"));
                        // On a hash failure no document is built. a_InventoryDocument keeps its
                        // incoming value, which RunInventoryTask passes as null, and the failed
                        // Error makes the caller skip sending.
                        lInventory = null;
                    }
                    else if (lbIsInventoryChange == false)
                    {
                        a_InventoryDocument = null;
                        // This path returns success with a null document, which is the normal "up
                        // to date" result.
                        Log4cplus.Persistent_LogMessage(String.Format("The Inventory has not changed since the last time, not need to send it to the server"));
                    }
                    else
                    {
                        // The inventory becomes the body item of a messageType. This adds the
                        // message and body levels that CPU_XPATH and the other XPaths expect.
                        messageType lData = new messageType();
                        lData.body = new bodyType();
                        lData.body.Item = lInventory;
                        // Login information is built fresh on each run and lies outside the hashed
                        // part, so a change in it alone never triggers a send.
                        lData.loginInformation = FenbeRex.AgentObjectsManager.Configuration.GenerateLoginInformation.BuildLoginInformation();
                        // Serialization yields a string, which C# holds as UTF-16. That is why the
                        // next step encodes it with Encoding.Unicode.
                        lError = SchemaHelper.ConvertSchemaToXmlString<messageType>(lData, ref lszXmlUTF16);
                        if (lError.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Failed to convert inventory object ito XML buffer"));
                            a_InventoryDocument = null;
                        }
                        else
                        {
                            // The string is turned back into bytes with the same Unicode encoding
                            // and loaded from a stream. Flush has no effect on a MemoryStream, and
                            // Position = 0 makes Load start at the first byte.
                            using (lMemoryStream = new MemoryStream(Encoding.Unicode.GetBytes(lszXmlUTF16)))
                            {
                                lMemoryStream.Flush();
                                lMemoryStream.Position = 0;
                                a_InventoryDocument = new XmlDocument();
                                a_InventoryDocument.Load(lMemoryStream);
                            }
                            // Runs only once the document exists, and after hashing. Its problems
                            // are warnings only and never change lError, so the send goes ahead
                            // even if a tag could not be added.
                            RunInventoryBackgroundCompatibility(a_InventoryDocument);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                a_InventoryDocument = null;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        //
        protected  int   GetRandomSleepTime()
        {
            // Random.Next(1, 60) excludes its upper bound, so the delay is a whole number of
            // seconds from 1 to 59 and is never zero.
            Log4cplus.DEBUG_LogMessage("Enter");
            System.Random lRandom = new Random();
            Log4cplus.DEBUG_LogMessage("Leave");
            return lRandom.Next( 1, 60);
        }
        //------------------------------------------------------------------------------------------//
        //
        protected FenbeRex.ZendaNex.Error.Error IsInventoryChange(inventoryType a_oInventoryInformation, ref Boolean a_IsInventoryChange, ref string a_NewHashValue)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Hashes a normalized XML copy of the inventory with SHA-1 and compares it with the
            // hash persisted after the last successful post. On a change, a_NewHashValue holds the
            // new hash; on no change it is cleared to empty. First-time mode (FirstTime equal to
            // "Y") forces a send whatever the comparison says. An exception reports no change and
            // an empty hash.
            Error.Error     lError = null;
            Byte[] lInventoryInformationByteArray = null;
            Byte[] lHashByteArray = null;
            string lszHandlerXmlBuffer = null;
            FenbeRex.ZendaNex.AgentConfiguration.AgentConfig lAgentConfiguration = null;
            //
            try
            {
                lError = new Error.Error();
                // The hashed text comes from PrepareInventoryForHash, which zeros or removes
                // fields that vary from run to run. Only the remaining data decides whether a send
                // happens.
                lError = PrepareInventoryForHash(a_oInventoryInformation,ref lszHandlerXmlBuffer);
                if(lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to prepare inventory for hash calculation"));
                    // If preparation fails, the result is reported as unchanged and a_NewHashValue
                    // is not touched. lError still carries the failure, which BuildInventoryData
                    // checks before it looks at the flag.
                    a_IsInventoryChange = false;
                }
                else
                {
                    // The persisted hash and the agent configuration are process-wide singletons.
                    // HandleServerRsponseCallBack and
                    // SetFirstTimeFlagAndSendConfirmationToAssetActivityLog update the same
                    // instances that are read here.
                    AgentHashPersistent lHashPersistent = CSingleton<AgentHashPersistent>.CreateInstance();
                    lAgentConfiguration = FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();
                    SHA1 lSHA1Provider = SHA1.Create();
                    // The normalized XML string is hashed as its UTF-16 bytes. The hash therefore
                    // depends on the exact text, including whitespace and element order.
                    lInventoryInformationByteArray = Encoding.Unicode.GetBytes(lszHandlerXmlBuffer);
                    lHashByteArray = lSHA1Provider.ComputeHash(lInventoryInformationByteArray);
                    // BitConverter.ToString gives uppercase hex pairs joined by hyphens, so a
                    // 20-byte SHA-1 becomes a 59-character string such as "3F-A0-…". The persisted
                    // value is written from this same string by the callback, so the comparison
                    // uses one format on both sides.
                    a_NewHashValue = BitConverter.ToString(lHashByteArray);
                    // A plain string comparison is used. Any difference counts as a change,
                    // including a null or empty persisted value.
                    if (lHashPersistent.m_szInventoryHash != a_NewHashValue )   
                    {
                        a_IsInventoryChange = true;
                        Log4cplus.INFO_LogMessage(String.Format("The inventory hash value has been changed, The agent will send the inventory buffer to the FenbeRex server"));
                    }
                    else
                    {
                        a_IsInventoryChange = false;
                        // Cleared so that no hash is carried forward when nothing changed.
                        a_NewHashValue = String.Empty;
                        Log4cplus.INFO_LogMessage(String.Format("The inventory hash value has been not changed, The agent will not send the inventory buffer to the FenbeRex server"));
                    }

                    // The agent must send the inventory buffer incase its the first time
                    if( lAgentConfiguration.m_AgentCommunication.m_oAgentSettingsConfig.FirstTime == "Y" )  
                    {
                        // This override runs after the comparison, so in first-time mode the send
                        // is forced even when the hash matched. FirstTime is switched to "N" only
                        // after a successful post, in
                        // SetFirstTimeFlagAndSendConfirmationToAssetActivityLog.
                        a_IsInventoryChange = true;
                        Log4cplus.INFO_LogMessage(String.Format("The agent is in first time mode, the agent ignore the hash check and send the inventory buffer to the FenbeRex server"));
                    }
                }
                
            }
            catch(Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                // Both outputs are reset on an exception. The failed lError then stops
                // BuildInventoryData before it reads them.
                a_IsInventoryChange = false;
                a_NewHashValue = String.Empty;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        //
        protected  void RunInventoryBackgroundCompatibility(XmlDocument a_InventoryDocument)
        {
            // Adds three empty elements to the finished message if they are absent: cpuCodeName
            // under cpu, machineBIOSExtendedInfo under machine, and osCSD under operatingSystem.
            // Each step stands alone: a failure is logged as a warning and reset, so the next step
            // still runs. The document is changed in place and nothing is returned.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error lError = new Error.Error();
            //
            try
            {
                // A missing cpu section, for example when BuildCpuInventory stored null, makes
                // this step fail with only a warning.
                lError = FixInventoryBackgroundCompatibility(a_InventoryDocument, CPU_XPATH, CPU_CODE_NAME);
                if(lError.Success == false)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Can not add empty  xml tag  {0} to the Inventory", CPU_CODE_NAME));
                    // Reset clears the failure so the next call's result is judged on its own.
                    lError.Reset();
                }
                // When BuildMachineInventory stored null, the machine path is absent and only this
                // step is skipped.
                lError = FixInventoryBackgroundCompatibility(a_InventoryDocument, MACHINE_XPATH, MACHINE_BIOS_EXTENDED_INFO);
                if(lError.Success == false)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Can not add empty  xml tag  {0} to the Inventory", MACHINE_BIOS_EXTENDED_INFO));
                    lError.Reset();
                }
                // The operatingSystem path is absent when BuildOSInventory stored null, which
                // again produces only a warning.
                lError = FixInventoryBackgroundCompatibility(a_InventoryDocument, OPERATING_SYSTEM_XPATH, OS_CSD);
                if(lError.Success == false)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Can not add empty xml tag  {0} to the Inventory", OS_CSD));
                    lError.Reset();
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                a_InventoryDocument = null;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        //------------------------------------------------------------------------------------------//
        //
        protected  Error.Error FixInventoryBackgroundCompatibility(XmlDocument a_InventoryXml, string a_szXpathToFix, string a_szNewNodeToAdd)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Appends an empty child named a_szNewNodeToAdd to the first node matching
            // a_szXpathToFix, unless such a child already exists. A missing target node gives a
            // failed Error with code 0 and leaves the document unchanged.
            Error.Error lError = null;
            XmlNode     lXmlNode = null;
            XmlNode     lNewXmlElement = null;
            //
            try
            {
                lError = new Error.Error();
                //
                lXmlNode = a_InventoryXml.SelectSingleNode(a_szXpathToFix);
                // SelectSingleNode returns null when the XPath matches nothing, which happens when
                // the section was never stored in the inventory.
                if(lXmlNode == null)
                {
                    lError.SetError(0, String.Format("Can not find the Xpath {0} , in the Inventory xml", a_szXpathToFix));
                    Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                }
                else
                {
                    // The XmlNode string indexer returns the first child element with that name.
                    // An existing element is left as it is, content included, so calling this
                    // twice adds the tag only once.
                    if (lXmlNode[a_szNewNodeToAdd] == null)
                    {
                        // The element is created by the document that owns lXmlNode. AppendChild
                        // needs this, because a node from another document cannot be appended.
                        lNewXmlElement = a_InventoryXml.CreateElement(a_szNewNodeToAdd);
                        lXmlNode.AppendChild(lNewXmlElement);
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        //
        protected FenbeRex.ZendaNex.Error.Error PrepareInventoryForHash(inventoryType a_oSourceInventory, ref string a_InventoryForHash)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Serializes the inventory, loads it as XML, and neutralizes fields whose values
            // change between runs, so the hash depends only on the rest. Set to "0" are: disk free
            // space and free clusters for each disk drive; page file, physical and virtual free
            // memory; memory load; last boot; and display memory. The processes and services
            // sections are removed. The result is the OuterXml string; when conversion fails,
            // a_InventoryForHash stays null.
            Error.Error                 lError = null;
            MemoryStream                lMemoryStream = null;
            string                      lszHandlerXmlBuffer = null;
            XmlDocument                 lTempXmlDocument = null;
            XmlNode                     lXMLElement = null;
            XmlNode                     lProccessesInventoryNode = null;
            XmlNode                     lServicesInventoryNode = null;
            XmlNode                     lDisplayInventoryNode = null;

            
            //
            try 
	        {
                lError = new Error.Error();
                // Cleared first so that a failed conversion leaves null. IsInventoryChange never
                // hashes that null, because it checks lError first.
                a_InventoryForHash = null; 
                // The bare inventoryType is serialized here, so the XPaths below start at
                // /inventory rather than /message/body.
                lError = SchemaHelper.ConvertSchemaToXmlString<inventoryType>(a_oSourceInventory, ref lszHandlerXmlBuffer);
                if(lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to convert inventory object into xml string format"));
                }
                else
                {
                    // The string is parsed through the same UTF-16 byte round trip that
                    // BuildInventoryData uses for the message document.
                    using (lMemoryStream = new MemoryStream(Encoding.Unicode.GetBytes(lszHandlerXmlBuffer)))
                    {
                        lMemoryStream.Flush();
                        lMemoryStream.Position = 0;
                        lTempXmlDocument = new XmlDocument();
                        lTempXmlDocument.Load(lMemoryStream);
                    }

                    // Example: two runs that differ only in diskFreeSpace, say 1200 and 900, both
                    // read "0" here and hash the same, so no send is triggered. Only elements that
                    // already exist are overwritten; none are created.
                    XmlNodeList diskNodeList = lTempXmlDocument.SelectNodes("/inventory/disk/diskDrive");
                    foreach (XmlNode disk in diskNodeList)
                    {
                        if (disk["diskFreeSpace"] != null)
                        {
                            disk["diskFreeSpace"].InnerText = "0";
                        }
                        if (disk["diskFreeClusters"] != null)
                        {
                            disk["diskFreeClusters"].InnerText = "0";
                        }
                    }

                    // Only the four memory fields named below are zeroed. Any other memory values
                    // still take part in the hash.
                    lXMLElement = lTempXmlDocument.SelectSingleNode("/inventory/memory");
                    if (lXMLElement != null)
                    {
                        if (lXMLElement["memoryPageFileFree"] != null)
                        {
                            lXMLElement["memoryPageFileFree"].InnerText = "0";
                        }
                        if (lXMLElement["memoryPhysicalFree"] != null)
                        {
                            lXMLElement["memoryPhysicalFree"].InnerText = "0";
                        }
                        if (lXMLElement["memoryVirtualFree"] != null)
                        {
                            lXMLElement["memoryVirtualFree"].InnerText = "0";
                        }
                        if (lXMLElement["memoryLoad"] != null)
                        {
                            lXMLElement["memoryLoad"].InnerText = "0";
                        }
                    }

                    // Zeroed like the other values above, so a change in this field alone leaves
                    // the hash unchanged.
                    lXMLElement = lTempXmlDocument.SelectSingleNode("/inventory/machine/machineLastBoot");
                    if (lXMLElement != null)
                    {
                        lXMLElement.InnerText = "0";
                    }

                    //Remove Processes Inventory 
                    lProccessesInventoryNode = lTempXmlDocument.SelectSingleNode("/inventory/proccesses");
                    // RemoveAll clears the node's children and attributes, then the node is
                    // detached from its parent. The process list never reaches the hash, though it
                    // is still sent in the message.
                    if (lProccessesInventoryNode != null)
                    {
                        lProccessesInventoryNode.RemoveAll();
                        lProccessesInventoryNode.ParentNode.RemoveChild(lProccessesInventoryNode);
                    }

                    //Remove Services Inventory 
                    lServicesInventoryNode = lTempXmlDocument.SelectSingleNode("/inventory/services");
                    // Same removal for the services section: it is sent but never hashed.
                    if (lServicesInventoryNode != null)
                    {
                        lServicesInventoryNode.RemoveAll();
                        lServicesInventoryNode.ParentNode.RemoveChild(lServicesInventoryNode);
                    }

                    //Reset Display memory
                    lDisplayInventoryNode = lTempXmlDocument.SelectSingleNode("/inventory/display/displayMemory");
                    // Only displayMemory is reset. Other display fields still count toward the
                    // hash.
                    if (lDisplayInventoryNode != null)
                    {
                        lDisplayInventoryNode.InnerText = "0";
                    }

                    // Only this string is hashed. lTempXmlDocument is a separate copy, so the
                    // inventoryType and the message that is sent keep the real values.
                    a_InventoryForHash = lTempXmlDocument.OuterXml;
                }
	        }
	        catch(Exception ex)
	        {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
	        }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        //
        protected FenbeRex.ZendaNex.Error.Error RunInventoryProcess(Dictionary<int, string> a_RegistryKeys, ref inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Fills a new inventoryType. The custom registry section from a_RegistryKeys comes
            // first, then each builder in list order. A builder's failure is logged and reset so
            // the rest still run, and that builder decides what its own section holds. When the
            // scheduler is no longer online after a builder, the loop stops with a failed Error.
            Error.Error                         lError = null;
            UnmanagedInventoryUtilityWrapper    lUnmanagedInventoryUtilityWrapper = null;
            //
            try
            {
                lError = new Error.Error();
                AgentConfig                     lAgentConfiguration = FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();
                // The unmanaged wrapper is a process-wide singleton handed to every builder. The
                // machine, memory, power management, RDS, agent setting, processes, services,
                // devices and agent version builders do not pass it on to their collectors.
                lUnmanagedInventoryUtilityWrapper= FenbeRex.BelveRex.CSingleton<UnmanagedInventoryUtilityWrapper>.CreateInstance();
                // A fresh inventoryType is created on each run, so no section carries over from an
                // earlier run. It is handed back through the ref parameter even when the run later
                // fails.
                a_Inventory = new inventoryType();
                //
                lError  = BuildInventoryRegistry(a_RegistryKeys, lUnmanagedInventoryUtilityWrapper, a_Inventory);
                if(lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build inventory custom registry keys");
                    // Resetting lets the builder loop start with a successful Error even when
                    // registry collection failed.
                    lError.Reset();
                }
                // Loop all the build inventory
                foreach(BuildIventoryDataDelegate question in m_BuildIventoryFunctionsList)
                {
                    // Each builder writes its own section into a_Inventory and returns an Error.
                    // Later builders can read sections written by earlier ones.
                    lError = question(lUnmanagedInventoryUtilityWrapper, a_Inventory);
                    if(lError.Success == false)
                    {
                        // question.Method.Name logs the builder's method name, for example
                        // BuildDiskInventory, so a failing section can be traced.
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to build inventory data {0}",question.Method.Name));
                        lError.Reset();
                    }

                    // This runs after every builder, the last included. Stopping part way leaves
                    // later sections null and returns a failure, so BuildInventoryData neither
                    // hashes nor sends the partial inventory.
                    if (m_SchedulerTasks.IsOnLine == false)
                    {
                        lError.SetError(0, "Stop event Occurred");
                        Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                        break;
                    }

                }

                // lError is successful here unless the stop check fired, because every builder
                // failure was reset inside the loop.
                if (lError.Success == true)
                {
                    // Example: cpu and machine are present and the SMBIOS data lists processors,
                    // the first at 2400. cpu.cpuFrequency becomes 2400, replacing the value the
                    // CPU builder collected. A zero frequency, an empty processor array or any
                    // missing section leaves cpuFrequency as collected. This runs before hashing,
                    // so the overridden value is the one hashed.
                    if (a_Inventory.cpu != null &&
                            a_Inventory.machine != null &&
                            a_Inventory.machine.machineSMBIOS != null && 
                            a_Inventory.machine.machineSMBIOS.smbiosProcessor != null && 
                            a_Inventory.machine.machineSMBIOS.smbiosProcessor.Length > 0 && 
                            a_Inventory.machine.machineSMBIOS.smbiosProcessor[0].smbiosProcessorFrequency > 0)
                    {
                        a_Inventory.cpu.cpuFrequency = a_Inventory.machine.machineSMBIOS.smbiosProcessor[0].smbiosProcessorFrequency;
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        //
        protected FenbeRex.ZendaNex.Error.Error SendInventoryToServer(System.Threading.AutoResetEvent a_StopEvent, XmlDocument a_InventoryDocument, string a_HashString)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Hands the inventory to the handler after a random wait; the post completes later
            // through HandleServerRsponseCallBack. A stop during the wait returns the wait's
            // failure, and nothing is posted or stored. A successful result only means Notify was
            // called; whether the server accepted the data is known only in the callback.
            Error.Error lError = null;
            HandlerPostInformationData lHandlerPostData = null;
            UInt32 lszDictonaryKey = 0;
            //
            try
            {
               
                // The stop event given by the scheduler is waited on here, so a stop request can
                // interrupt the delay without waiting the full time.
                lError = WaiteRandomTimeBeforeSendingInventory(a_StopEvent);
                if (lError.Success == true)
                {
                    //
                    Random lRandPosting = new Random();
                    // Next(0, Int32.MaxValue) gives a value from 0 to 2147483646, which is never
                    // negative, so the cast to UInt32 keeps it unchanged. This key becomes the
                    // post's SessionID and links the callback back to this hash.
                    lszDictonaryKey = (UInt32) lRandPosting.Next(0, Int32.MaxValue);
                    lock(m_HashDictionary)
                    {
                        // Dictionary.Add throws ArgumentException when the same key is already
                        // pending. The catch below turns that into a failed Error, and the
                        // inventory is not posted on this run.
                        m_HashDictionary.Add(lszDictonaryKey, a_HashString);
                    }
                    // A new Error replaces the wait's result, so the returned status covers only
                    // the posting steps that follow.
                    lError = new Error.Error();
                    lHandlerPostData = new HandlerPostInformationData();
                    lHandlerPostData.ActionDescription = "InventoryHandler";
                    // The callback is registered per post. It receives the post outcome and a
                    // sender whose SessionID it uses to find the hash stored above.
                    lHandlerPostData.PostFinalizeOperationDelegate = HandleServerRsponseCallBack;
                    // The body is the full message document, envelope and compatibility tags
                    // included, serialized with OuterXml and encoded as UTF-8 bytes.
                    lHandlerPostData.HandlerData = Encoding.UTF8.GetBytes(a_InventoryDocument.OuterXml);
                    lHandlerPostData.ForceSendRequestInDisableAgentState = false;
                    // The callback reads the hash back by the SessionID on its sender argument,
                    // which has to equal lszDictonaryKey for the lookup to succeed.
                    lHandlerPostData.SessionID = lszDictonaryKey;
                    Object lPostData = lHandlerPostData;
                    // The post data is boxed into an object because Notify takes its payload by
                    // ref as object.
                    m_Handler.Notify(eSAHWEventID.SAHW_INVENTORY_GENERATION, ref lPostData);
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error WaiteRandomTimeBeforeSendingInventory(System.Threading.AutoResetEvent a_StopEvent)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Waits GetRandomSleepTime() seconds on a_StopEvent. WaitOne returns true when the
            // event is signalled before the timeout; that case is reported as an error so the
            // caller skips posting. A timeout, where WaitOne returns false, is the normal path and
            // leaves lError successful. Example: a 37-second draw with no stop signal returns
            // after 37 seconds with success.
            Error.Error lError = null;
            int lSleepTime = 0;
            TimeSpan lSleepTimeSpan = TimeSpan.MinValue;
            //
            try
            {
                lError = new Error.Error();
                //
                lSleepTime = GetRandomSleepTime();
                Log4cplus.INFO_LogMessage(String.Format("The Agent will Wait for {0} Seconds before sending the inventory to the FenbeRex server", lSleepTime));
                // The random value counts whole seconds, so the longest wait is 59 seconds.
                lSleepTimeSpan = TimeSpan.FromSeconds(lSleepTime);
                // An AutoResetEvent resets itself when WaitOne is released by the signal, so a
                // stop signal is consumed by this wait.
                if (a_StopEvent.WaitOne(lSleepTimeSpan) == true)
                {
                    lError.SetError(0, "Stop event occurred");
                    Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                }
             
            }
            catch(Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());

            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected Boolean HandleServerRsponseCallBack(object a_obj, bool a_bWasPostSuccess, object a_Sender)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Post-completion callback registered in SendInventoryToServer. It takes the pending
            // hash for the sender's SessionID out of m_HashDictionary. On a successful post it
            // persists that hash and ends first-time mode; otherwise it logs the failure and keeps
            // the old persisted hash. Returns true only when the hash was found and the post
            // succeeded; a failed flush of the hash file is only a warning.
            Error.Error                     lError = null;
            AgentHashPersistent             lHashPersistent = null;
            ImplPostStructureEx             lPostSender;
            string                          lszHash = null;
            //
            try
            {
                lError = new Error.Error();
                lHashPersistent = CSingleton<AgentHashPersistent>.CreateInstance();
                // The sender must be an ImplPostStructureEx. Any other type makes the cast throw,
                // and the catch then returns false without touching the dictionary.
                lPostSender = (ImplPostStructureEx)a_Sender;
                // The lock is held through the lookup and the whole success path, including
                // persisting the hash and the first-time handling.
                lock (m_HashDictionary)
                {
                    // The entry is removed even when a_bWasPostSuccess is false, so each SessionID
                    // is used up by one callback. A second callback for the same id finds no key
                    // and returns false.
                    lError = GetNewHashFromDictionary(lPostSender.SessionID, ref lszHash);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to get the hash");
                    }
                    else if (a_bWasPostSuccess)
                    {
                        // This is the only place the persisted hash changes. IsInventoryChange
                        // compares against this value on the next run.
                        lHashPersistent.m_szInventoryHash = lszHash;
                        // If the flush fails, the new hash is already set on the singleton but may
                        // not be written to the file. The callback still counts as successful
                        // after the reset below.
                        if (lHashPersistent.FlushHash() == false)
                        {
                            lError.SetError(0, "Failed to flush agent hash persistent file");
                            Log4cplus.WARN_LogMessage(lError.BuildErrorReport());
                            lError.Reset();
                        }
                        // Called only after a successful post, once the hash is set. It acts only
                        // while first-time mode is on.
                        SetFirstTimeFlagAndSendConfirmationToAssetActivityLog();
                        Log4cplus.Persistent_LogMessage(String.Format("The Inventory has been sent successfully to the server"));
                    }
                    else
                    {
                        // The old persisted hash is kept, so the next run sees a difference and
                        // posts again.
                        lError.SetError(0, "Unable to send inventory buffer to the server");
                        Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                    }
                }
            }
            catch(Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            // The handler receives a bool, not the Error object; the details appear only in the
            // log.
            return lError.Success;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error GetNewHashFromDictionary(UInt32 a_RandomKey, ref string a_NewHash)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Removes and returns the hash stored under a_RandomKey. It takes no lock itself;
            // HandleServerRsponseCallBack calls it while holding the lock on m_HashDictionary. A
            // missing key gives a failed Error with code 0 and leaves a_NewHash unchanged.
            Error.Error lError = new Error.Error();
            //
            if (m_HashDictionary.ContainsKey(a_RandomKey) == false)
            {
                lError.SetError(0, String.Format("Failed to find the random key {0} for saveing the iventory hash", a_RandomKey));
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }
            else
            {
                // Reading and removing happen together, so one key yields its hash only once.
                a_NewHash = m_HashDictionary[a_RandomKey];
                m_HashDictionary.Remove(a_RandomKey);
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;

        }

            //------------------------------------------------------------------------------------------//

        protected void SetFirstTimeFlagAndSendConfirmationToAssetActivityLog()
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Ends first-time mode after the first successful post. When FirstTime is "Y", it
            // writes an activity-log entry, sets FirstTime to "N", flushes the configuration, then
            // notifies the handler with SAHW_ENABLE_STATUS_CODE and SEND_STATUS_REQUEST_INVENTORY.
            // For any other FirstTime value it does nothing. Errors are only logged and never
            // reach the callback's result.
            Error.Error lError = new Error.Error();
            AgentConfig lAgentConfiguration = null;
            //
            try
            {
                lAgentConfiguration = FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();
                // The comparison is exact and case-sensitive, so only the string "Y" counts as
                // first-time mode.
                if (lAgentConfiguration.m_AgentCommunication.m_oAgentSettingsConfig.FirstTime == "Y")
                {
                    AgentActionsHelper.SendActivityLog(m_Handler, "Inventory", "Inventory was sent to the server", null);
                    Log4cplus.INFO_LogMessage(String.Format("Set the first time value to N"));
                    // Once "N" is flushed, IsInventoryChange no longer forces a send, and later
                    // posts depend on the hash alone.
                    lAgentConfiguration.m_AgentCommunication.m_oAgentSettingsConfig.FirstTime = "N";
                    lAgentConfiguration.FlushConfig();
                    // The enum value is boxed into an object because Notify takes its payload by
                    // ref as object.
                    Object lSendPeriodicStatusName = FenbeRex.BelveRex.ePeriodicSendStatusNames.SEND_STATUS_REQUEST_INVENTORY;
                    m_Handler.Notify(FenbeRex.BelveRex.eSAHWEventID.SAHW_ENABLE_STATUS_CODE, ref lSendPeriodicStatusName);
                }
            }catch(Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildCpuInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Builders share one pattern. A collector fills a local through a ref parameter,
            // ControlCharacterDetectAndFix checks it and may replace it, and the finally block
            // always stores the local in the inventory field. A validation failure or an exception
            // sets the local to null; after a collection failure the local keeps whatever the
            // collector left there. Here the result goes to a_Inventory.cpu, whose cpuFrequency
            // RunInventoryProcess may later replace with the SMBIOS value.
            Error.Error     lError = null;
            CpuInventory    lCpuInventory = null;
            cpuType lCupInformation = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lCpuInventory = new CpuInventory();
                // The ref parameter starts as null, so a collector that fails before assigning it
                // leaves the section null.
                lError = lCpuInventory.BuildCpuInventory(a_oUnmanagedInventoryUtilityWrapper, ref lCupInformation);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build cup inventory");
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    // Both arguments are passed by ref, so the validator can replace the data and
                    // the collector object alike.
                    lError = lCtrlDetect.ValidateAndFixCpuInventoryData(ref lCupInformation, ref lCpuInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format( "Failed to Verify Inventory Serialize {0}"  ,typeof(cpuType)));
                        lCupInformation = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("Info: The inventory type {0} is serializable", typeof(cpuType)) );
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lCupInformation = null;
            }
            finally
            {
                // The finally block runs even after an exception, so the field is always
                // overwritten with this run's local, null included.
                a_Inventory.cpu = lCupInformation;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildDisplayInventorey(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern as BuildCpuInventory, storing into a_Inventory.display.
            // PrepareInventoryForHash zeros displayMemory in the hash copy, so a change to that
            // value alone does not trigger a send.
            Error.Error                 lError = null;
            displayType           lDisplayInformation = null;
            DisplayInventorey           lDisplayInventorey = null;
            //
            try
            {
                lError = new Error.Error();
                lDisplayInventorey = new DisplayInventorey();
                lError = lDisplayInventorey.BuildDisplayInventory(a_oUnmanagedInventoryUtilityWrapper, ref lDisplayInformation);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build display inventory");
                }
                else
                {
                    //
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixDisplayInventoryData(ref lDisplayInformation, ref lDisplayInventorey);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to verify Inventory Serialize {0}", typeof(displayType)));
                        lDisplayInformation = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(displayType)));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lDisplayInformation = null;
            }
            finally
            {
                // Stored even when collection failed, holding whatever the collector returned
                // through the ref parameter.
                a_Inventory.display = lDisplayInformation;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildSoftwareInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern, storing into a_Inventory.software. The collector takes the wrapper, a
            // true flag and the ref result. A passed validation is logged at INFO level, unlike
            // the DEBUG level most builders use.
            Error.Error                 lError = null;
            softwareType              lSoftwareInformation = null;
            SoftwareInventory           lmSoftwareInventory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lmSoftwareInventory = new SoftwareInventory();
                lError = lmSoftwareInventory.InvokeSoftwareInventory(a_oUnmanagedInventoryUtilityWrapper, true, ref lSoftwareInformation);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to invoke software inventory"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixSoftwareInventoryData(ref lSoftwareInformation, ref lmSoftwareInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to verify Inventory Serialize {0}", typeof(softwareType)));
                        lSoftwareInformation = null;
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: The inventory type {0} is serializable", typeof(softwareType)));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lSoftwareInformation = null;
            }
            finally
            {
                // A null software section still serializes; it is simply absent from both the
                // hashed copy and the sent message.
                a_Inventory.software = lSoftwareInformation;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildDiskInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern, storing an array of diskDriveType into a_Inventory.disk. The
            // free-space and free-cluster values collected here are sent unchanged but zeroed in
            // the hash copy, so only the other disk fields decide whether the inventory changed.
            Error.Error                     lError = null;
            diskDriveType[]          lDiskDriveArray = null;
            DiskInventory                   lDiskInventory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lDiskInventory = new DiskInventory();
                lError = lDiskInventory.GetDiskInventory(a_oUnmanagedInventoryUtilityWrapper, ref lDiskDriveArray);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to get disk inventory"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixDiskInventoryData(ref lDiskDriveArray, ref lDiskInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to Verify Inventory Serialize {0}", typeof(diskDriveType[])));
                        lDiskDriveArray = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(diskDriveType[])));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lDiskDriveArray = null;
            }
            finally
            {
                a_Inventory.disk = lDiskDriveArray;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildOSInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern, storing into a_Inventory.operatingSystem. If the serialized
            // operatingSystem element has no osCSD child, RunInventoryBackgroundCompatibility
            // later adds an empty one to the sent message.
            Error.Error                         lError = null;
            operatingSystemType               lOperatingSystemInfo = null;
            OSInventory                         lOSInventory = null;
            //
            try
            {

                lError = new Error.Error();
                lOSInventory = new OSInventory();
                lError = lOSInventory.BuildOSInventory(a_oUnmanagedInventoryUtilityWrapper, ref lOperatingSystemInfo);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build os inventory"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixOperatingSystemInventoryData(ref lOperatingSystemInfo, ref lOSInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to Verify Inventory Serialize {0}", typeof(operatingSystemType)));
                        lOperatingSystemInfo = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(operatingSystemType)) );
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lOperatingSystemInfo = null;
            }
            finally
            {
                a_Inventory.operatingSystem = lOperatingSystemInfo;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildPrintersInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern, storing into a_Inventory.printers. The collector uses only the
            // wrapper, so this builder reads no section written by the others.
            Error.Error                     lError = null;
            printersType                 lPrintersInfo = null;
            PrintersInventory               lPrintersInventory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lPrintersInventory = new PrintersInventory();
                lError = lPrintersInventory.BuildPrintersInventory(a_oUnmanagedInventoryUtilityWrapper, ref lPrintersInfo);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build printers inventory"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixPrintersInventoryData(ref lPrintersInfo, ref lPrintersInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to Verify Inventory Serialize {0}", typeof(printersType)));
                        lPrintersInfo = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(printersType)));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lPrintersInfo = null;
            }
            finally
            {
                a_Inventory.printers = lPrintersInfo;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildStorageInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern, storing an array of storageDeviceType into a_Inventory.storageDevices
            // through BuildStorageDeviceInventory. A passed validation is logged at INFO level.
            Error.Error                     lError = null;
            storageDeviceType[]          lInventoryTypeStorageDevice = null;
            StorageInverntory               lStorageInverntory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lStorageInverntory = new StorageInverntory();
                lError = lStorageInverntory.BuildStorageDeviceInventory(a_oUnmanagedInventoryUtilityWrapper, ref lInventoryTypeStorageDevice);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build storage device inventory"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixStorageInventoryData(ref lInventoryTypeStorageDevice, ref lStorageInverntory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to Verify Inventory Serialize {0}", typeof(storageDeviceType[])));
                        lInventoryTypeStorageDevice = null;
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(String.Format("The inventory type {0} is serializable", typeof(storageDeviceType[])));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lInventoryTypeStorageDevice = null;
            }
            finally
            {
                a_Inventory.storageDevices = lInventoryTypeStorageDevice;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildMachineInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Unlike the shared pattern, a collection failure is reset and validation still runs
            // on whatever the collector produced, and a validation failure is reset too instead of
            // nulling the data. a_Inventory.machine therefore receives that result in both cases,
            // and this builder returns a failed Error only after an exception.
            // BuildDevicesInventory and the CPU frequency override read this section.
            Error.Error                     lError = null;
            machineType                  lMachineInese = null;
            MachineInventory                lMachineIventory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lMachineIventory = new MachineInventory();
                // This collector takes no wrapper and only the ref result.
                lError = lMachineIventory.BuildMachineInventory(ref lMachineInese);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build machine inventory"));
                    lError.Reset();
                }
                ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                // Runs even when the collector failed and lMachineInese may still be null, so the
                // validator sees whatever state the collector left.
                lError = lCtrlDetect.ValidateAndFixMachineInventoryData(ref lMachineInese, ref lMachineIventory);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to run ValidateAndFixMachineInventoryData function"));
                    lError.Reset();
                }
                // Logged whatever the validation outcome was, since both failure paths above were
                // reset.
                Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(machineType)));
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lMachineInese = null;
            }
            finally
            {
                // This is the section that BuildDevicesInventory reads as a_Inventory.machine
                // later in the same run.
                a_Inventory.machine = lMachineInese;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildMemoryInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern, storing into a_Inventory.memory. Validation uses
            // XmlCorrectnessDumpToFileIncaseFail<memoryType>, a generic serializability check that
            // receives the object by value rather than by ref, so it cannot replace it; a failure
            // nulls the section. PrepareInventoryForHash zeros the free-memory and load fields in
            // the hash copy.
            Error.Error                 lError = null;
            memoryType                lMemoryInfo = null;
            //
            try
            {
                //
                lError = new Error.Error();
                MemoryInventory lMemoryInventory = new MemoryInventory();
                lError = lMemoryInventory.BuildMemoryInventory(ref lMemoryInfo);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build memory inventory"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    // Unlike the type-specific ValidateAndFix calls, this generic check has no
                    // collector argument and can only pass or fail.
                    lError = lCtrlDetect.XmlCorrectnessDumpToFileIncaseFail<memoryType>(lMemoryInfo);
                    if (lError.Success == true)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("The inventory type {0} is serializable", typeof(memoryType)));
                    }
                    else
                    {
                        lMemoryInfo = null;
                        Log4cplus.ERROR_LogMessage(String.Format("The inventory type {0} is not serializable", typeof(memoryType)));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lMemoryInfo = null;
            }
            finally
            {
                a_Inventory.memory = lMemoryInfo;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildPowerManagementInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same as BuildMemoryInventory, storing into a_Inventory.powerManagement and checking
            // it with XmlCorrectnessDumpToFileIncaseFail<powerManagementType>. A failed check
            // nulls the section.
            Error.Error                         lError = null;
            powerManagementType       lPowerManagementInfo = null;
            //
            try
            {
                //
                lError = new Error.Error();
                PowerManagementInventory        lMemoryInventory = new PowerManagementInventory();
                lError = lMemoryInventory.BuildPowerManagementInventory(ref lPowerManagementInfo);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build power management inventory"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.XmlCorrectnessDumpToFileIncaseFail<powerManagementType>(lPowerManagementInfo);
                    if (lError.Success == true)
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(powerManagementType)));
                    }
                    else
                    {
                        lPowerManagementInfo = null;
                        Log4cplus.ERROR_LogMessage(String.Format("The inventory type {0} is not serializable", typeof(powerManagementType)));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lPowerManagementInfo = null;
            }
            finally
            {
                a_Inventory.powerManagement = lPowerManagementInfo;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildRdsInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern, storing into a_Inventory.rdsInformation. The collector runs through
            // InvokeRdsInventory and takes no wrapper.
            Error.Error                         lError = null;
            inventoryTypeRdsInformation rdsInformation = null;
            RdsInventory                        lRdsInventory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lRdsInventory = new RdsInventory();
                lError = lRdsInventory.InvokeRdsInventory(ref rdsInformation);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to invoke rds inventory"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixRdsInventoryData(ref rdsInformation, ref lRdsInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to Verify Inventory Serialize {0}", typeof(inventoryTypeRdsInformation)));
                        rdsInformation = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(inventoryTypeRdsInformation)) );
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                rdsInformation = null;
            }
            finally
            {
                a_Inventory.rdsInformation = rdsInformation;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildAgentSettingInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern, storing into a_Inventory.ilientRegistryKeys, except that a collection
            // failure also nulls the array, so the field is null whenever this builder fails.
            // These entries come from BuildAgentSetting and are kept apart from the queued custom
            // keys that BuildInventoryRegistry writes to registryValue.
            Error.Error                     lError = null;
            registryType[]               lRegistryArray = null;
            AgentSettingInventory           lAgentSettingInventory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lAgentSettingInventory = new AgentSettingInventory();
                lError = lAgentSettingInventory.BuildAgentSetting(ref lRegistryArray);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to import agent setting into the inventory"));
                    // Here the collector's partial output is discarded, unlike the builders that
                    // keep it.
                    lRegistryArray = null;
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixAgentSettingInventoryData(ref lRegistryArray, ref lAgentSettingInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to Verify Inventory Serialize {0}", typeof(registryType[])));
                        lRegistryArray = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(registryType[])));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lRegistryArray = null;
            }
            finally
            {
                a_Inventory.ilientRegistryKeys = lRegistryArray;
            }
 
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildProcessesInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern, storing a plain string array into a_Inventory.proccesses. The section
            // is sent, but PrepareInventoryForHash removes it from the hash copy, so changes in
            // the process list alone never cause a send.
            Error.Error                     lError = null;
            System.String[]                 lProcessesInformation = null;
            ProccessesInventory             lProccessesInventory = null;
            //
            try
            {

                //
                lError = new Error.Error();
                lProccessesInventory = new ProccessesInventory();
                lError = lProccessesInventory.BuildProcessesInventory(ref lProcessesInformation);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build processes inventory"));
                }
                else
                {
                    // Logged before validation, so it reports only that collection succeeded.
                    Log4cplus.INFO_LogMessage(String.Format("The agent generate processes list for the inventory successfully"));
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixProcessesInventoryData(ref lProcessesInformation, ref lProccessesInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to Verify Inventory Serialize Processes"));
                        lProcessesInformation = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("Info: The inventory type {0} is serializable", "Processes") );
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lProcessesInformation = null;
            }
            finally
            {
                a_Inventory.proccesses = lProcessesInformation;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildServicesInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Same pattern, storing into a_Inventory.services. The collector is a
            // ProccessesInventory instance, the same class BuildProcessesInventory uses, called
            // through its BuildServicesInventory. Like processes, this section is sent but removed
            // before hashing.
            Error.Error                     lError = null;
            servicesType              lInventoryTypeServices = null;
            ProccessesInventory             lServicesInventory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lServicesInventory = new ProccessesInventory();
                lError = lServicesInventory.BuildServicesInventory(ref lInventoryTypeServices);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build services inventory"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixServicesInventoryData(ref lInventoryTypeServices, ref lServicesInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to Verify Inventory Serialize {0}", typeof(servicesType)));
                        lInventoryTypeServices = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(servicesType)));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lInventoryTypeServices = null;
            }
            finally
            {
                a_Inventory.services = lInventoryTypeServices;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;

        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildDevicesInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Reads a_Inventory.machine, so it has to run after BuildMachineInventory in the
            // builder list. If that section is null, the collector receives null. Both a
            // collection failure and a validation failure null the array, so a_Inventory.devices
            // is null whenever this builder fails.
            Error.Error                     lError = null;
            deviceType[]                 lDeviceInformation = null;
            DevicesInventory                lDevicesInventory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lDevicesInventory = new DevicesInventory();
                // Only the machine section is passed, not the wrapper.
                lError = lDevicesInventory.BuildDevicesInventory(a_Inventory.machine, ref lDeviceInformation);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build Devices Information for the inventory"));
                    lDeviceInformation = null;
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixDevicesInventoryData(ref lDeviceInformation, ref lDevicesInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to verify inventory serialize {0}", typeof(deviceType[])));
                        lDeviceInformation = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(deviceType[])));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lDeviceInformation = null;
            }
            finally
            {
                // BuildNetworkInventory reads this array next, so a null here reaches the network
                // collector as null.
                a_Inventory.devices = lDeviceInformation;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildNetworkInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // Reads a_Inventory.devices, so it has to run after BuildDevicesInventory; when that
            // section is null, the collector receives null. Apart from that it follows the same
            // pattern, storing into a_Inventory.network.
            Error.Error                         lError = null;
            networkType               lNetworkInfo = null;
            NetworkInventory                    lNetworkInventory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lNetworkInventory = new NetworkInventory();
                // This is the only builder in the list that passes both the wrapper and another
                // section to its collector.
                lError = lNetworkInventory.BuildNetworkInventory(a_oUnmanagedInventoryUtilityWrapper, a_Inventory.devices, ref lNetworkInfo);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build network inventory"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixNetworkInventoryData(ref lNetworkInfo, ref lNetworkInventory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to Verify Inventory Serialize {0}", typeof(networkType)));
                        lNetworkInfo = null;
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(String.Format("The inventory type {0} is serializable", typeof(networkType)));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lNetworkInfo = null;
            }
            finally
            {
                a_Inventory.network = lNetworkInfo;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
        
        protected FenbeRex.ZendaNex.Error.Error BuildAgentVersionInventory(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // There is no validation step. The version string from the collector goes straight
            // into a_Inventory.agentVersion, and after a collection failure the field holds
            // whatever the ref parameter contains.
            Error.Error                 lError = null;
            string                      lAgentVersion = null;
            //
            try
            {
                //
                lError = new Error.Error();
                AgentVersionInventory       lAgentVersionInventory = new AgentVersionInventory();
                lError = lAgentVersionInventory.BuildAgentVersionInventory(ref lAgentVersion);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build agent version inventory"));
                }
                else
                {
                    // The version is logged at INFO level on every run that collects it.
                    Log4cplus.INFO_LogMessage(String.Format("The agent version that in the inventory: {0}", lAgentVersion));
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lAgentVersion = null;
            }
            finally
            {
                a_Inventory.agentVersion = lAgentVersion;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//

        protected FenbeRex.ZendaNex.Error.Error BuildInventoryRegistry(Dictionary<int, string> a_RegistryList, UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory)
        {
            //
            Log4cplus.DEBUG_LogMessage("Enter");
            // RunInventoryProcess calls this directly, before the builder list, because the
            // BuildIventoryDataDelegate signature has no place for the queued a_RegistryList. It
            // collects the requested registry values into a_Inventory.registryValue using the
            // usual check-or-null pattern. Its failures are reset by the caller, so a bad registry
            // list never stops the other sections.
            Error.Error                     lError = null;
            registryType[]               lRegistryArray = null;
            RegistryValuesInverntory        lRegistryInverntory = null;
            //
            try
            {
                //
                lError = new Error.Error();
                lRegistryInverntory = new RegistryValuesInverntory();
                // The queued dictionary is handed straight to the collector, which decides how its
                // int keys and string values are used.
                lError = lRegistryInverntory.BuildInventoryRegistry(a_oUnmanagedInventoryUtilityWrapper, a_RegistryList, ref lRegistryArray);
                if (lError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build inventory registry"));
                }
                else
                {
                    ControlCharacterDetectAndFix lCtrlDetect = new ControlCharacterDetectAndFix();
                    lError = lCtrlDetect.ValidateAndFixRegistryInventoryData(ref lRegistryArray, ref lRegistryInverntory);
                    if (lError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to Verify Inventory Serialize {0}", typeof(registryType[])));
                        lRegistryArray = null;
                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("The inventory type {0} is serializable", typeof(registryType[])));
                    }
                }
            }
            catch (Exception ex)
            {
                lError.SetError(ex);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                lRegistryArray = null;
            }
            finally
            {
                // registryValue is set before any builder in the list runs, so every builder can
                // see it, though none of them reads it.
                a_Inventory.registryValue = lRegistryArray;
            }
            //
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        //------------------------------------------------------------------------------------------//
  

        //
        protected delegate FenbeRex.ZendaNex.Error.Error BuildIventoryDataDelegate(UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper, inventoryType a_Inventory);
  
    };
}
