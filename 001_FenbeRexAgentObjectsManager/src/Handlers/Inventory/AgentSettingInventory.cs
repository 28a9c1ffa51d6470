/*
 * Collects the agent's configuration into a flat list of registry-style name/value pairs, and can
 * strip control characters from such a list. BuildAgentSetting gets most values from
 * ImportAgentSettingUtilities.ImportAgentSetting. It then adds RDS, timeout and remote-control
 * popup values read from the AgentConfig singleton, the executing assembly's folder and the
 * machine ID. Each value goes through AddValueIntoDictionary, which prefixes the name with
 * REGISTRY_HEADER_VALUE and turns the value into a string, and the resulting dictionary is copied
 * into the caller's registryType array. CleanControlCharsFromData is a separate pass over whatever
 * array the caller hands it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;

using FenbeRex.BelveRex;

using FenbeRex.AgentObjectsManager.MachineID;

namespace FenbeRex.AgentObjectsManager.Handlers.Inventory
{
    public class AgentSettingInventory
    {

        /// <summary>
        /// Prefix joined by a backslash to every setting name in AddValueIntoDictionary, so every
        /// regName this class emits starts with this path.
        /// </summary>
        protected const string REGISTRY_HEADER_VALUE = "FENBEREX_HKEY_LOCAL_MACHINE\\Software\\Telvero\\Agent";

        /// <summary>
        /// Fills a_pAgentSettingObject with one registryType per distinct setting name and returns
        /// the import Error. The array is only replaced when the import succeeds; otherwise the
        /// caller's reference is left as it was. Exceptions are caught, recorded on the returned
        /// Error and logged rather than thrown.
        /// </summary>
        public Error BuildAgentSetting(ref registryType[] a_pAgentSettingObject)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oLastError                                          = null;
            Dictionary<String, String> pAgentSettingDictionary  = null;
            AgentConfig pAgentConfig                             = null;

            String szAccount                                        = null;
            String szSerial                                         = null;
            String szServerURL                                      = null;
            String szProxyServer                                    = null;
            int nProxyPort                                          = 0;
            int nInterval                                           = 0;
            int nHotKey                                             = 0;
            int nLogLevel                                           = 0;
            String szSubmitSRShortcut                               = null;
            bool bAllowRemoteControl                                = false;
            bool bAllowSubmitSR                                     = false;
            bool bConfirmRC                                         = false;
            bool bEnableFenberexPS                                    = false;
            bool bFirstTime                                         = false;
            bool bRandomMachineID                                   = false;
            String szRdsURL                                         = null;
            String szRdsName                                        = null;
            String szRdsProxyURL                                    = null;
            int nRdsProxyPort                                       = 0;
            String szDirectory                                      = null;
            String szIconFilename                                   = null;
            String szRemoteControlHeader                            = null;
            String szRemoteControlMessage                           = null;
            String szRemoteControlAccept                            = null;
            String szRemoteControlDeny                              = null;
            String szMachineID                                      = null;
            String szRTL                                            = null;
            int nHttpTimeOut                                        = 0;
            int nFenberexServerRdsHttpTimeOut                         = 0;
            String szEncryptedPassword                              = null;
            
            try
            {
                oLastError                  = new Error();
                // Shared AgentConfig instance; the import, the direct RDS and timeout reads and
                // the handler property lookup below all read this same object.
                pAgentConfig  = CSingleton<AgentConfig>.CreateInstance();

                // The arguments are positional refs, so their order decides which local receives
                // which imported value; here nHotKey is passed before nInterval.
                oLastError = ImportAgentSettingUtilities.ImportAgentSetting( pAgentConfig,
                                                                             ref szAccount,
                                                                             ref szSerial,
                                                                             ref szServerURL,
                                                                             ref szProxyServer,
                                                                             ref nProxyPort,
                                                                             ref nHotKey,
                                                                             ref nInterval,
                                                                             ref nLogLevel,
                                                                             ref szSubmitSRShortcut,
                                                                             ref bAllowRemoteControl,
                                                                             ref bAllowSubmitSR,
                                                                             ref bConfirmRC,
                                                                             ref bEnableFenberexPS,
                                                                             ref bFirstTime,
                                                                             ref bRandomMachineID,
                                                                             ref szIconFilename,
                                                                             ref szEncryptedPassword );

                // On a failed import nothing is built; the failed Error is returned and the output
                // array is not touched.
                if( !oLastError.Success )
                {
                    Log4cplus.DEBUG_LogMessage( String.Format( "Error: Failed to import Agent Setting values" ) );
                }
                else
                {
                    // Each call below adds one entry keyed by REGISTRY_HEADER_VALUE plus the given
                    // name; a name that is already present is only logged and the first value
                    // stays.
                    pAgentSettingDictionary         = new Dictionary<string, string>();
                    AddValueIntoDictionary("Account", szAccount , pAgentSettingDictionary);
                    AddValueIntoDictionary("Serial",  szSerial , pAgentSettingDictionary);
                    AddValueIntoDictionary("ServerURL",  szServerURL , pAgentSettingDictionary);
                    AddValueIntoDictionary("ProxyServer",  szProxyServer , pAgentSettingDictionary);
                    AddValueIntoDictionary("ProxyPort",  nProxyPort , pAgentSettingDictionary);
                    AddValueIntoDictionary("Interval", nInterval , pAgentSettingDictionary);
                    AddValueIntoDictionary("FirstTime", bFirstTime , pAgentSettingDictionary);
                    AddValueIntoDictionary("SubmitSRShortcut",  szSubmitSRShortcut , pAgentSettingDictionary);
                    AddValueIntoDictionary("AllowRemoteControl",  bAllowRemoteControl , pAgentSettingDictionary);
                    AddValueIntoDictionary("ConfirmRC", bConfirmRC , pAgentSettingDictionary);
                    AddValueIntoDictionary("ConfirmRC", bConfirmRC , pAgentSettingDictionary);
                    AddValueIntoDictionary("AllowSubmitSR", bAllowSubmitSR , pAgentSettingDictionary);
                    AddValueIntoDictionary("RandomMachineID", bRandomMachineID , pAgentSettingDictionary);
                    AddValueIntoDictionary("HotKey", nHotKey , pAgentSettingDictionary);
                    AddValueIntoDictionary("LogLevel", nLogLevel , pAgentSettingDictionary);
                    AddValueIntoDictionary("enableFenberexPS", bEnableFenberexPS , pAgentSettingDictionary);

                    // These RDS network values and the two timeouts further down are read straight
                    // from the HTTP config, not returned by the import.
                    szRdsURL = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters.URL;
                    AddValueIntoDictionary("RdsURL",  szRdsURL , pAgentSettingDictionary);
                    szRdsName = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName;
                    AddValueIntoDictionary("RdsName",  szRdsName , pAgentSettingDictionary);
                    szRdsProxyURL = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters.ProxyAddress;
                    AddValueIntoDictionary("RdsProxyURL",  szRdsProxyURL , pAgentSettingDictionary);
                    nRdsProxyPort = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters.ProxyPort;
                    AddValueIntoDictionary("RdsProxyPort", nRdsProxyPort , pAgentSettingDictionary);
                    // Folder of the executing assembly's file, not the process working directory.
                    szDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    AddValueIntoDictionary("Directory",  szDirectory , pAgentSettingDictionary);
                    AddValueIntoDictionary("IconFilename",  szIconFilename , pAgentSettingDictionary);

                    // Its bool result is ignored. If a popup property is missing, that output and
                    // every later one in the lookup chain keep their null starting values, and
                    // AddValueIntoDictionary stores them as null strings.
                    ReadRemoteControlConfirmPopupValues( pAgentConfig, ref szRemoteControlHeader, ref szRemoteControlMessage, ref szRemoteControlAccept, ref szRemoteControlDeny, ref szRTL);
                    AddValueIntoDictionary("RemoteControlHeader",  szRemoteControlHeader , pAgentSettingDictionary);
                    AddValueIntoDictionary("RemoteControlMessage",  szRemoteControlMessage , pAgentSettingDictionary);
                    AddValueIntoDictionary("RemoteControlAccept",  szRemoteControlAccept , pAgentSettingDictionary);
                    AddValueIntoDictionary("RemoteControlDeny",  szRemoteControlDeny , pAgentSettingDictionary);
                    AddValueIntoDictionary("RTL",  szRTL , pAgentSettingDictionary);

                    // The machine ID is taken from the MachineID property of the
                    // RetrieveAssetIdFromServer singleton.
                    szMachineID = CSingleton<RetrieveAssetIdFromServer>.CreateInstance().MachineID;
                    AddValueIntoDictionary("MachineID",  szMachineID , pAgentSettingDictionary);

                    nHttpTimeOut = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.HttpTimeOut;
                    AddValueIntoDictionary("HttpTimeOut",  nHttpTimeOut , pAgentSettingDictionary);

                    nFenberexServerRdsHttpTimeOut = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenberexServerRdsHttpTimeOut;
                    AddValueIntoDictionary("FenberexServerRdsHttpTimeOut",  nFenberexServerRdsHttpTimeOut , pAgentSettingDictionary);

                    /** Build registryType[] array from Dictionary **/
                    int nIndex = 0;
                    // Sized to the number of distinct keys, so a repeated name leaves no empty
                    // slot; nIndex follows the same key enumeration that fills the array.
                    a_pAgentSettingObject = new registryType[pAgentSettingDictionary.Count];
                    foreach( string key in pAgentSettingDictionary.Keys )
                    {
                        a_pAgentSettingObject[nIndex] = new registryType();
                        a_pAgentSettingObject[nIndex].regName = key;
                        a_pAgentSettingObject[nIndex].regValue = pAgentSettingDictionary[key];
                        nIndex++;
                    }
                }
            }
            catch (Exception e)
            {
                // If the throw comes from inside the copy loop, the caller's array has already
                // been replaced and may still hold null slots.
                oLastError.SetError(e);
                Log4cplus.ERROR_LogMessage( oLastError.BuildErrorReport() );
            }

            
            Log4cplus.DEBUG_LogMessage("Leave");
            return oLastError;
        }

        /// <summary>
        /// Adds KeyName under REGISTRY_HEADER_VALUE with the value rendered as text: strings as
        /// they are, ints via ToString, bools as "Y" or "N", and null or any other type as a null
        /// value. For example ("ProxyPort", 8080) stores "8080" under
        /// "FENBEREX_HKEY_LOCAL_MACHINE\Software\Telvero\Agent\ProxyPort". The result is the
        /// ContainsKey outcome: true means the key already existed and nothing changed, false means
        /// it was added. BuildAgentSetting ignores it.
        /// </summary>
        protected bool AddValueIntoDictionary(String KeyName, Object value, Dictionary<String, String> a_pAgentSettingDictionary)
        {
            bool bRes = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            String szKey = null;
            String szValue = null;

            szKey = String.Format("{0}\\{1}", REGISTRY_HEADER_VALUE, KeyName);
            bRes = a_pAgentSettingDictionary.ContainsKey(szKey);

            if (bRes)
            {
                Log4cplus.WARN_LogMessage(String.Format("Warning: The Key {0} already exists in the dictionary", szKey));
                bRes = true;
            }
            else
            {
                if (value is String) { szValue = (String)value; }
                if (value is int) { szValue = value.ToString(); }
                if (value is bool) { szValue = ((bool)value) ? "Y" : "N"; }
                a_pAgentSettingDictionary.Add(szKey, szValue);
            }
                        

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRes;
        }

        /// <summary>
        /// Reads the remote-control confirmation popup texts from the "RcLauncherHandler" handler's
        /// properties. Each is looked up by its lowercased name in a fixed order: RCmessage,
        /// RemoteControlHeader, RemoteControlAccept, RemoteControlDeny, RTL. The first missing
        /// property logs an error, makes the result false and stops the chain, so earlier outputs
        /// are set and later ones keep the values passed in.
        /// </summary>
        protected bool ReadRemoteControlConfirmPopupValues(AgentConfig a_pAgentConfig, ref string a_szRemoteControlHeader, ref string a_szRemoteControlMessage, ref string a_szRemoteControlAccept, ref string a_szRemoteControlDeny, ref string a_szRtl)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRes = true;

            HandlerConfig pHandlerConfig                = null;
            Dictionary<string,HandlerProperty> pHandlerProps = null;

            String szRCmessagePropty = "RCmessage";
            String szRemoteControlHeaderPropty = "RemoteControlHeader";
            String szRemoteControlAcceptPropty = "RemoteControlAccept";
            String szRemoteControlDenyPropty = "RemoteControlDeny";
            String szRtlPropty = "RTL";


            pHandlerConfig = ConfigurationHelper.FindHandler("RcLauncherHandler", a_pAgentConfig);

            // If the handler's properties cannot be read, all five outputs stay as the caller
            // passed them.
            if (!ConfigurationHelper.ReadHandlerProperties(ref pHandlerConfig, ref pHandlerProps).Success)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read remote control properties"));
                bRes = false;
            }
            else
            {
                if (!pHandlerProps.ContainsKey(szRCmessagePropty.ToLower()))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read property {0}", szRCmessagePropty));
                    bRes = false;
                }
                else
                {
                    // RCmessage is the source of the value BuildAgentSetting stores under the name
                    // RemoteControlMessage.
                    a_szRemoteControlMessage = pHandlerProps[szRCmessagePropty.ToLower()].value;

                    if (!pHandlerProps.ContainsKey(szRemoteControlHeaderPropty.ToLower()))
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read property {0}", szRemoteControlHeaderPropty));
                        bRes = false;
                    }
                    else
                    {
                        a_szRemoteControlHeader = pHandlerProps[szRemoteControlHeaderPropty.ToLower()].value;

                        if (!pHandlerProps.ContainsKey(szRemoteControlAcceptPropty.ToLower()))
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read property {0}", szRemoteControlAcceptPropty));
                            bRes = false;
                        }
                        else
                        {
                            a_szRemoteControlAccept = pHandlerProps[szRemoteControlAcceptPropty.ToLower()].value;

                            if (!pHandlerProps.ContainsKey(szRemoteControlDenyPropty.ToLower()))
                            {
                                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read property {0}", szRemoteControlDenyPropty));
                                bRes = false;
                            }
                            else
                            {
                                a_szRemoteControlDeny = pHandlerProps[szRemoteControlDenyPropty.ToLower()].value;

                                if (!pHandlerProps.ContainsKey(szRtlPropty.ToLower()))
                                {
                                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read property {0}", szRtlPropty));
                                    bRes = false;
                                }
                                else
                                {
                                    a_szRtl = pHandlerProps[szRtlPropty.ToLower()].value;
                                }
                            }
                        }

                    }
                }

            }
            
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRes;

       }

        /// <summary>
        /// This function removes control chars from the agent setting registry values.
        /// </summary>
        /// <param name="a_pAgentSettingObject">Agent setting registry values</param>
        /// <returns>Error Object returned</returns>
        public Error CleanControlCharsFromData(registryType[] a_pAgentSettingObject)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oLastError = null;

            try
            {
                oLastError = new Error();

                // Null or empty input is not an error; a fresh Error is returned after an info
                // log.
                if (a_pAgentSettingObject == null || a_pAgentSettingObject.Length == 0)
                {
                    Log4cplus.INFO_LogMessage(String.Format("The agent setting object is empty, no control chars to clean"));
                }
                else
                {
                    foreach (registryType item in a_pAgentSettingObject)
                    {
                        // Each entry is passed to XmlHelper.FixInventorySectionStrings, and
                        // oLastError is overwritten on every pass, so the returned Error reflects
                        // only the last entry.
                        oLastError = XmlHelper.FixInventorySectionStrings<registryType>(item);

                        if (!oLastError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Failed in Iterative Check For Control Characters in {0}", item.GetType().ToString()));
                            // A failure is only logged and the Error is reset before moving on.
                            // This also decides what is returned when the failing entry is the
                            // last one.
                            oLastError.Reset();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                oLastError.SetError(e);
                Log4cplus.ERROR_LogMessage( oLastError.BuildErrorReport() );
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return oLastError;
        }
    }
}
