/*
 * Runs the agent's patch management relay as a handler. Init finds the handler's configuration and
 * reads the relay port and cache folder, falling back to defaults. It then creates and initializes
 * a PatchManagementProxyServerThread, registers an uninstall entry and marks the handler
 * installed. Start and Stop drive that thread's lifetime, while InvokeAction refuses all commands
 * until Init has succeeded and then routes settings updates and relay start/stop requests to it.
 * Server settings reach the thread only as serialized copies or freshly built objects placed on
 * its queue through Enqueue, and m_FirstUpdateTime makes the first update after Init or a relay
 * start push a status notification at once.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml.Schema;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;


namespace FenbeRex.AgentObjectsManager.Handlers.ProxyPatchManagement
{
    /// <summary>
    /// Implements both Handler and IDisposable; m_bIsInstall is the gate that Init, IsInstalled and
    /// InvokeAction check, and Dispose resets it.
    /// </summary>
    internal class ProxyPatchManagementHandler : Handler, IDisposable
    {
        #region Mebers

        /// <summary>
        /// Set only after InternalInitHandler succeeds inside Init and cleared by Dispose; while
        /// false, InvokeAction rejects every opcode with SAHW_WARNING_HANDLER_NOT_INSTALL.
        /// </summary>
        protected bool m_bIsInstall;
        /// <summary>
        /// Created in InternalInitHandler and used by Start, Stop, Dispose and every queued
        /// settings change; it stays null if initialization fails before reaching that step.
        /// </summary>
        protected PatchManagementProxyServerThread m_pPatchManagementProxyServerThread;
        /// <summary>
        /// Starts true and is set back to true by StartPatchManagementRelayServerEngine, which also
        /// resets the thread's own FirstUpdateTime at the same moment.
        /// </summary>
        bool m_FirstUpdateTime = true;
        /// <summary>
        /// Last settings object received with the update command; it is kept as a reference, while
        /// the thread only ever receives copies of it.
        /// </summary>
        private pmRelaySettings m_pPmRelaySettings;
        #endregion


        #region Methods

        /// <summary>
        /// The steps run in a fixed order, each needing the one before: read properties into a
        /// dictionary, take the port and cache folder from it, initialize the proxy thread with
        /// them, then write the uninstall entry. The first step that fails returns its Error at
        /// once and skips the rest. An exception is also turned into an Error, so the caller only
        /// has to check Success.
        /// </summary>
        protected Error InternalInitHandler( HandlerConfig a_pHandlerConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error result = new Error();
            Dictionary<string, HandlerProperty> pHandlerPropertiesList = null;
            int iRelayPort = 0;
            string szRelayCacheFolder = null;

            try
            {
                // Reads  all handler properties
                result = ConfigurationHelper.ReadHandlerProperties(ref a_pHandlerConfig, ref pHandlerPropertiesList);
                if (result.Success != true)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to read handler properties: {0}", a_pHandlerConfig.Name));
                    return result;
                }
                
                result = ReadRelayPortValue(pHandlerPropertiesList, ref iRelayPort);
                if (result.Success != true)
                {
                    Log4cplus.ERROR_LogMessage("Failed to read relay port value");
                    return result;
                }

                result = ReadRelayCacheFolder(pHandlerPropertiesList, ref szRelayCacheFolder);
                if (result.Success != true)
                {
                    Log4cplus.ERROR_LogMessage("Failed to read relay cache folder");
                    return result;
                }

                // Init patch management agent proxy server
                m_pPatchManagementProxyServerThread = new PatchManagementProxyServerThread();
                // The field was assigned just above, before this Init is checked, so after a
                // failed Init it still refers to the created thread and Start's null check will
                // not catch it.
                result = m_pPatchManagementProxyServerThread.Init(szRelayCacheFolder , iRelayPort);
                if (result.Success != true)
                {
                    Log4cplus.ERROR_LogMessage("Failed to int patch management proxy server thread");
                    return result;
                }

                // Registers  agent uninstall section in Windows registry.
                result = RegisterUninstallAgent();
                // Reached only after the thread's Init succeeded, so a failed thread setup never
                // writes the uninstall entry.
                if (result.Success != true)
                {
                    Log4cplus.ERROR_LogMessage("Failed to register uninstall agent");
                    return result;
                }

            }
            catch (Exception exc)
            {
                result.SetError(exc);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }

            return result;
        }

        /// <summary>
        /// Resolves the port with fallbacks rather than failing: a missing key, an empty value or a
        /// non-integer value all give PATCH_MANAGEMENT_DEFAULT_RELAY_PORT_VALUE plus a warning. For
        /// example "8080" yields 8080, while "80a" yields the default. Any string that int.TryParse
        /// accepts, negatives included, is kept as parsed, with no range check here. The returned
        /// Error reports only exceptions.
        /// </summary>
        protected Error ReadRelayPortValue(Dictionary<string /* szHanlerPropetyName */, HandlerProperty> a_pHandlerPropertiesList ,   ref  int a_iRelayPort)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error result = new Error();

            try
            {  
                //  Read - Relay Port

                if (!a_pHandlerPropertiesList.ContainsKey("RelayPort".ToLower()))
                {
                    Log4cplus.WARN_LogMessage(string.Format("No value for relay port use default value: {0}", PatchManagementDefinitions.PATCH_MANAGEMENT_DEFAULT_RELAY_PORT_VALUE));
                    a_iRelayPort = PatchManagementDefinitions.PATCH_MANAGEMENT_DEFAULT_RELAY_PORT_VALUE;
                }
                else
                {
                    // Keys are looked up by their lowercased name, so a match needs the property
                    // dictionary to hold lowercase keys.
                    if (string.IsNullOrEmpty(a_pHandlerPropertiesList["RelayPort".ToLower()].value))
                    {
                        Log4cplus.WARN_LogMessage(string.Format("No value for relay port use default value: {0}", PatchManagementDefinitions.PATCH_MANAGEMENT_DEFAULT_RELAY_PORT_VALUE));
                        a_iRelayPort = PatchManagementDefinitions.PATCH_MANAGEMENT_DEFAULT_RELAY_PORT_VALUE;
                    }
                    else if (!int.TryParse(a_pHandlerPropertiesList["RelayPort".ToLower()].value, out a_iRelayPort))
                    {
                        // The failed TryParse has already written 0 into a_iRelayPort; the default
                        // assigned next replaces it.
                        Log4cplus.WARN_LogMessage(string.Format("Warning: Proxy Patch Management, The relay port value is not number use default value: {0}" , 
                            a_pHandlerPropertiesList["RelayPort".ToLower()].value));
                        a_iRelayPort = PatchManagementDefinitions.PATCH_MANAGEMENT_DEFAULT_RELAY_PORT_VALUE;
                    }
                }

            }
            catch (Exception exc)
            {
                result.SetError(exc);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return result;
        }

        /// <summary>
        /// Uses the same fallback scheme as ReadRelayPortValue. A missing or empty RelayCacheFolder
        /// property gives a PatchManagementUtility\Repository folder beside the executing assembly.
        /// Any other value is passed on unchanged, with no check that the folder exists.
        /// </summary>
        protected Error ReadRelayCacheFolder(Dictionary<string /* szHanlerPropetyName */, HandlerProperty> a_pHandlerPropertiesList, ref  string a_szRelayCacheFolder)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error result = new Error();
            string szRelayCacheFolderDefault = null;
            string szCurrentExecutablePath = null;

            try
            {
                // Computed before the lookup because two branches need the default; for example,
                // an assembly in C:\Agent gives C:\Agent\PatchManagementUtility\Repository.
                szCurrentExecutablePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                szRelayCacheFolderDefault = Path.Combine(szCurrentExecutablePath, "PatchManagementUtility\\Repository");

                //  Read - Relay cache folder

                if (!a_pHandlerPropertiesList.ContainsKey("RelayCacheFolder".ToLower()))
                {
                    Log4cplus.WARN_LogMessage(string.Format("No value for relay cache folder use default value: {0}", szRelayCacheFolderDefault));
                    a_szRelayCacheFolder = szRelayCacheFolderDefault;
                }
                else
                {
                    if (string.IsNullOrEmpty(a_pHandlerPropertiesList["RelayCacheFolder".ToLower()].value))
                    {
                        Log4cplus.WARN_LogMessage(string.Format("No value for relay cache folder use default value: {0}", szRelayCacheFolderDefault));
                        a_szRelayCacheFolder = szRelayCacheFolderDefault;
                    }
                    else
                    {
                        a_szRelayCacheFolder = a_pHandlerPropertiesList["RelayCacheFolder".ToLower()].value;
                    }    
                }


            }
            catch (Exception exc)
            {
                result.SetError(exc);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return result;
        }

        /// <summary>
        /// Builds the uninstall arguments as three quoted tokens, each followed by a space, giving
        /// "/c" "ProxyPatchManagementUninstall" "UserInterfaceMode" with a trailing space. It
        /// passes them, with the product name and the Uninstall registry key path, to
        /// RegisterAgentInUninstallRegistryHelper, and logs and returns that helper's Error on
        /// failure.
        /// </summary>
        protected Error RegisterUninstallAgent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error result = new Error();
            StringBuilder szUninstallData = null;
            string szTemp = null;

            try
            {
                szUninstallData = new StringBuilder();
                szTemp = string.Format("\"{0}\" ", "/c");
                szUninstallData.Append(szTemp);

                szTemp = string.Format("\"{0}\" ", "ProxyPatchManagementUninstall");
                szUninstallData.Append(szTemp);

                szTemp = string.Format("\"{0}\" ", "UserInterfaceMode");
                szUninstallData.Append(szTemp);

                result = RegisterAgentInUninstallRegistryHelper.RegisterUninstallAgent(
                    "FenbeRex Patch Management",   // ProductName
                    "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{7F31DE85-62C5-4ACF-BA7C-E497827A4AB5}",    // RegistryKeyName
                    szUninstallData.ToString());    //Arguments to uninstall file

                if (result.Success != true)
                {
                    Log4cplus.ERROR_LogMessage("Failed to register uninstall agent");
                }
               
            }
            catch (Exception exc)
            {
                result.SetError(exc);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return result;
        }

        /// <summary>
        /// Halts the relay's update work without stopping the thread. After backing up
        /// m_pPmRelaySettings by serialization, it queues a fresh settings object with pmEnabled
        /// false and both start time and frequency at int.MaxValue. If the backup fails, nothing is
        /// queued. Nothing here restores the earlier settings; the thread gets new ones only from a
        /// later update command.
        /// </summary>
        protected Error StopPatchManagementRelayServerEngine()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error result = new Error();
            
            pmRelaySettings pPmRelaySettingOrigin = null;
            pmRelaySettings pPmRelaySettingDuplicateObject = null;

            try
            {

                // Backup origin object
                result = SchemaHelper.DuplicateObjectUsingSerialize<pmRelaySettings>(m_pPmRelaySettings, ref pPmRelaySettingOrigin);
                if (result.Success != true)
                {
                    Log4cplus.ERROR_LogMessage("Failed received reboot setting");
                    return result;
                }

                // Stop updates for packages
                pPmRelaySettingDuplicateObject = new pmRelaySettings();
                // Because this is a new object rather than a modified copy, every other field
                // keeps its constructor default and m_pPmRelaySettings is left as it was.
                pPmRelaySettingDuplicateObject.pmEnabled = false;
                pPmRelaySettingDuplicateObject.pmRelayDefaultStartTime = int.MaxValue;
                pPmRelaySettingDuplicateObject.pmRelayFrequency = Int32.MaxValue;

                // Insert new Relay Update setting to queue
                result = InserNewRelayUpdateSetting(pPmRelaySettingDuplicateObject);
                if (result.Success != true)
                {
                    Log4cplus.ERROR_LogMessage("Failed to insert new relay update setting");
                    return result;
                }

                Log4cplus.INFO_LogMessage("Successfully stop patch management relay server engine");

            }
            catch (Exception exc)
            {
                result.SetError(exc);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return result;
        }

        /// <summary>
        /// Does not touch the thread's queue. It resets the first-update flags on both the handler
        /// and the thread, then raises SAHW_ENABLE_STATUS_CODE with the relay-setting status query
        /// so that a status report is requested. The next settings update command will therefore
        /// send its own immediate notification again.
        /// </summary>
        protected Error StartPatchManagementRelayServerEngine()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            
            Error result = new Error();
            ePeriodicSendStatusNames eDataType = ePeriodicSendStatusNames.SEND_STATUS_QUERY_PATCH_MANAGEMENT_RELAY_SETTING;
            object pObjectStatsDataToSend = null;

            try
            {
                m_FirstUpdateTime = true;
                m_pPatchManagementProxyServerThread.FirstUpdateTime = true;

                // Notify takes its payload by ref as object, so the enum value is boxed into a
                // local first.
                pObjectStatsDataToSend = eDataType;
                Notify(eSAHWEventID.SAHW_ENABLE_STATUS_CODE, ref pObjectStatsDataToSend);

                Log4cplus.INFO_LogMessage("Successfully restarting patch management relay send status");
            }
            catch (Exception exc)
            {
                result.SetError(exc);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return result;
        }

        /// <summary>
        /// Thin wrapper over the thread's Enqueue. Callers pass an object they built or copied, so
        /// the queued entry is separate from m_pPmRelaySettings. Enqueue failures are logged and
        /// returned, and exceptions become an Error.
        /// </summary>
        protected Error InserNewRelayUpdateSetting(pmRelaySettings pPmRelaySettings)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error result = new Error();

            try
            {
                //Updtea pmRelaySettings.pmRelayFrequency
                result = m_pPatchManagementProxyServerThread.Enqueue(ref pPmRelaySettings);
                if (result.Success != true)
                {
                    Log4cplus.ERROR_LogMessage("Failed to update new setting came from server");
                }
            }
            catch (Exception excpt)
            {
                result.SetError(excpt);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return result;
        }
        #endregion


        #region Methods - Public

        #region Public - Methods - Handler interface

        /// <summary>
        /// A second call after success returns SAHW_ERR_ALREADY_INITIALIZED and does nothing more.
        /// m_bIsInstall is set only when InternalInitHandler succeeds, so a failed Init can be
        /// called again, creating a new thread object. A missing ProxyPatchManagementHandler
        /// section gives SAHW_ERR_MISSING_SETTINGS, and any other init failure gives
        /// SAHW_ERR_PATCH_MANAGEMENT_INIT_RELAY_SERVER.
        /// </summary>
        public override eSAEnumerationsError Init()
        {


            Log4cplus.DEBUG_LogMessage("Enter");

            Error result = new Error();
            eSAEnumerationsError handlerError = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig pCurrentAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig pCurrentHandlerConfig = null;


            if (m_bIsInstall == true)
            {
                Log4cplus.DEBUG_LogMessage("Handler already initialized");
                handlerError = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
            }
            else
            {

                
                pCurrentHandlerConfig = ConfigurationHelper.FindHandler("ProxyPatchManagementHandler", pCurrentAgentConfig);
                if (pCurrentHandlerConfig == null)
                {
                    result.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("Missing handler from config file :{0}", "ProxyPatchManagementHandler"));
                    Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
                    handlerError = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
                }
                else
                {
               
                    // Read all handler configurations.
                    result = InternalInitHandler(pCurrentHandlerConfig);
                    if (result.Success != true)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to read handler properties");
                        handlerError = eSAEnumerationsError.SAHW_ERR_PATCH_MANAGEMENT_INIT_RELAY_SERVER;
                    }
                    else
                    {
                        m_bIsInstall = true;
                    }
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return handlerError;
        }

        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns a warning code, not an error, when Init has not succeeded, and SAHW_NO_ERR
        /// otherwise.
        /// </summary>
        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eHandlerError = eSAEnumerationsError.SAHW_NO_ERR;
            
            // Check if handler is install
            if (m_bIsInstall != true)
            {
                eHandlerError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return eHandlerError;
        }
        
        /// <summary>
        /// Turns the thread's Error into a bool: false when Init never created a thread, or when
        /// the thread's Start fails or throws.
        /// </summary>
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error result = new Error();

            try
            {
                if (m_pPatchManagementProxyServerThread == null)
                {
                    result.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, "proxy server thread  was not initialized");
                    Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
                    return result.Success;
                }

                result = m_pPatchManagementProxyServerThread.Start();
            }
            catch (Exception exc)
            {
                result.SetError(exc);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return result.Success;
        }

        /// <summary>
        /// Stops and then disposes the thread but leaves both the field and m_bIsInstall unchanged;
        /// exceptions are only logged.
        /// </summary>
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error result = new Error();

            try
            {
                if (m_pPatchManagementProxyServerThread != null)
                {
                    result = m_pPatchManagementProxyServerThread.Stop();
                    m_pPatchManagementProxyServerThread.Dispose();
                }
            }
            catch (Exception exc)
            {
                result.SetError(exc);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Dispatches opcodes only after a successful Init and otherwise returns
        /// SAHW_WARNING_HANDLER_NOT_INSTALL. A settings update is stored, copied and queued. Start
        /// and stop commands map their failures to the relay-specific error codes, and an unknown
        /// opcode gives SAHW_ERR_UNKNOWN_HW_TYPE. When an exception occurs, it is logged and the
        /// code set so far is returned.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error result = new Error();
            eSAEnumerationsError eHandlerError = eSAEnumerationsError.SAHW_NO_ERR;
            DateTime dtBeforeTime = DateTime.Now;
            pmRelaySettings pPmRelaySettingsCopy = null;
            string szLogMesageTemp = string.Empty;

            try
            {
                // Check if handler is install
                if (m_bIsInstall != true)
                {
                    eHandlerError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                    result.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("The handler {0} not install", "ProxyPatchManagementHandler"));
                    Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
                    return eHandlerError;
                }

                // Parses commands
                switch (iOpcode)
                {
                    case eSAHWEventID.SAHW_PATCH_MANAGEMENT_RELAY_UPDATE_SETTING_COMMAND:
                        // pData is cast to pmRelaySettings here, and this reference is what
                        // StopPatchManagementRelayServerEngine later backs up.
                        m_pPmRelaySettings = (pmRelaySettings)pData;
                        pPmRelaySettingsCopy = null;
                        
                        // Creates a snapshot copy of relay settings object
                        result = SchemaHelper.DuplicateObjectUsingSerialize<pmRelaySettings>(m_pPmRelaySettings, ref pPmRelaySettingsCopy);
                        // The copy made here is what gets queued, so changes made later through
                        // the caller's pData reference do not reach the queued object.
                        if (result.Success != true)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to duplicate object using serialize");
                            eHandlerError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                            return eHandlerError;
                        }

                        // Set Relay Update settings
                        result = InserNewRelayUpdateSetting(pPmRelaySettingsCopy);
                        if (result.Success != true)
                        {
                            Log4cplus.WARN_LogMessage("Failed to update patch management relay server");
                            eHandlerError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                            return eHandlerError;
                        }
                        
                        // Runs only on the first settings update after init or re-enable, and
                        // then clears m_FirstUpdateTime.
                        if (m_FirstUpdateTime == true)
                        {
                            // Sends immediately to server last update on Relay status
                            object pObjectStatsDataToSend = ePeriodicSendStatusNames.SEND_STATUS_QUERY_PATCH_MANAGEMENT_RELAY_SETTING;
                            // Notify needs its payload as a ref object, hence the boxed local
                            // declared just above.
                            Notify(eSAHWEventID.SAHW_ENABLE_STATUS_CODE, ref pObjectStatsDataToSend);
                            m_FirstUpdateTime = false;
                        }
                        
                        break;
                    // Only resets flags and requests status; no settings are queued by this
                    // command.
                    case eSAHWEventID.SAHW_PROXY_PATCH_MANAGEMENT_START:

                        result = StartPatchManagementRelayServerEngine();
                        if (result.Success != true)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to start patch management relay server");
                            eHandlerError = eSAEnumerationsError.SAHW_ERR_PATCH_MANAGEMENT_INIT_RELAY_SERVER;
                        }

                        break;
                    // Queues a disabled setting; the proxy thread itself keeps running.
                    case eSAHWEventID.SAHW_PROXY_PATCH_MANAGEMENT_STOP:

                        result = StopPatchManagementRelayServerEngine();
                        if (result.Success != true)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to stop patch management relay server");
                            eHandlerError = eSAEnumerationsError.SAHW_ERR_PATCH_MANAGEMENT_STOP_RELAY_SERVER;
                        }

                        break;

                    // Enum.GetName returns null for a value outside eSAHWEventID, which leaves the
                    // opcode name blank in the log text.
                    default:
                        result.SetError((int)eSAEnumerationsError.SAHW_ERR_INTERNAL, string.Format("Unknown type of  iopcode: {0} in  proxy patch management  handler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                        Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
                        eHandlerError = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                        break;

                }
            }
            catch (Exception exc)
            {
                result.SetError(exc);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            return eHandlerError;
        }
        #endregion


        #region Public - Methods - IDispose interface

        /// <summary>
        /// Calls Stop to stop and dispose the thread, then clears m_bIsInstall so IsInstalled and
        /// InvokeAction treat the handler as not installed.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
				Stop();
                
				m_bIsInstall = false;
                
                //Dispose resources for m_pPatchManagementProxyServerThread
                if (m_pPatchManagementProxyServerThread != null)
                {
                    m_pPatchManagementProxyServerThread.Dispose();
                }

            }
            catch (Exception exc)
            {
                // GetLastWin32Error adds the last Win32 error code to the log next to the
                // exception message; that code need not come from the exception.
                string szLogMesage = string.Format("Exception Occurred, Proxy Patch Management, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message);
                Log4cplus.ERROR_LogMessage(szLogMesage);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion
        
        #endregion

        #region Methods - Private

        /// <summary>
        /// Maps the EnableUpdatePatchManagementAgent property to a bool: only the integer 1 enables
        /// it, while 0, 2 or -1 disable it. A missing, empty or non-numeric value also disables it
        /// and logs a warning. The return value is true on every path except an exception, so it
        /// reports whether reading worked, not the setting itself. bResult is reused as a scratch
        /// flag for each check along the way.
        /// </summary>
        protected bool ReadEnableUpdatePatchManagementAgent(Dictionary<string /* szHanlerPropetyName */, HandlerProperty> a_pHandlerPropertiesList, ref bool a_IsUpdatePatchManagementAgentEnable)
        {
            bool bResult = true;
            Log4cplus.DEBUG_LogMessage("Enter");

            int iEnable = 0;
            string szErrorMessage = null;
            string szInfoMessage = null;

            try
            {
                bResult = a_pHandlerPropertiesList.ContainsKey("EnableUpdatePatchManagementAgent".ToLower());
                if (bResult != true)
                {
                    szInfoMessage = string.Format("Warning: Proxy Patch Management, No value for enable update patch management agent use default: disable");
                    Log4cplus.WARN_LogMessage(szInfoMessage);
                    a_IsUpdatePatchManagementAgentEnable = false;
                    bResult = true;
                }
                else
                {
                    // Here bResult is true when the value is empty, so the empty branch leaves it
                    // true as its success result.
                    bResult = string.IsNullOrEmpty(a_pHandlerPropertiesList["EnableUpdatePatchManagementAgent".ToLower()].value);
                    if (bResult == true)
                    {
                        szInfoMessage = string.Format("Warning: Proxy Patch Management, No value for enable update patch management agent use default: disable");
                        Log4cplus.WARN_LogMessage(szInfoMessage);
                        a_IsUpdatePatchManagementAgentEnable = false;
                    }
                    else
                    {

                        bResult = int.TryParse(a_pHandlerPropertiesList["EnableUpdatePatchManagementAgent".ToLower()].value, out iEnable);
                        if (bResult != true)
                        {
                            szInfoMessage = string.Format("Warning: Proxy Patch Management, The enable update patch management value is not number use default: disable");
                            Log4cplus.WARN_LogMessage(szInfoMessage);
                            a_IsUpdatePatchManagementAgentEnable = false;
                            bResult = true;
                        }
                        else
                        {
                            if (iEnable == 1)
                            {
                                szInfoMessage = string.Format("Info: Proxy Patch Management, The update patch management is enable");
                                Log4cplus.WARN_LogMessage(szInfoMessage);
                                a_IsUpdatePatchManagementAgentEnable = true;
                                bResult = true;
                            }
                            else
                            {
                                szInfoMessage = string.Format("Info: Proxy Patch Management, The update patch management is disable");
                                Log4cplus.WARN_LogMessage(szInfoMessage);
                                a_IsUpdatePatchManagementAgentEnable = false;
                                bResult = true;
                            }                            
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                szErrorMessage = string.Format("Exception Occurred, Proxy Patch Management, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message);
                Log4cplus.ERROR_LogMessage(szErrorMessage);
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }
        #endregion
    }
}
