using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using FenbeRex;

using Microsoft.Win32;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.TelnoNex
{
    /// <summary>
    /// Upgrade engine for an older agent whose settings are kept as registry values rather than in
    /// an XML file. Its public methods override BaseUpgradeEngine steps. The protected helpers read
    /// single values from the open agent key and copy them into devices, handlers and settings of
    /// the new configuration held in m_pNewAgentConfig.
    /// </summary>
    class DelphiUpgradeEngine:BaseUpgradeEngine
    {

        #region members

        /// <summary>
        /// Service values that RedirectServicePath saves before overwriting them and that
        /// RestoreServicePath writes back. They live only in this instance, so both calls must use
        /// the same engine object. The description stays null until RedirectServicePath reads it.
        /// </summary>
        protected String m_szCurrentAgentDescription;
        /// <summary>
        /// Saved Type of the agent service. RedirectServicePath reads it without a default, so a
        /// missing Type value throws there before this field changes.
        /// </summary>
        protected Int32 m_iCurrentAgentServiceType;
        /// <summary>
        /// Saved WOW64 value of the service, 0 when absent. Zero also means there is nothing to
        /// restore: RestoreServicePath writes WOW64 back only when this is nonzero.
        /// </summary>
        protected Int32 m_iCurrentAgentServiceWow64Flage;

        /// <summary>
        /// Registry path, relative to HKEY_LOCAL_MACHINE, that holds the old agent settings.
        /// OpenRegistryKey opens it read-only, BackupCustomIcon opens or creates it through
        /// CreateSubKey, and CleanUpUpgrade deletes it with all its subkeys, so cleanup has to come
        /// after every step that reads it.
        /// </summary>
        protected String DELPHI_REGISTRY_PATH = "SOFTWARE\\Telvero\\Agent";

        #endregion

        #region public methods

        #region ReadCommunicationValues
        /// <summary>
        /// Fills the server and RDS network parameters and the polling interval from the old agent
        /// key. The server URL is required. The RDS part is optional, and when it is incomplete it
        /// is cleared as a whole while the method still returns true.
        /// </summary>
        public override Boolean ReadCommunicationValues()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            RegistryKey pAgentRegistry = null;
            Int32 lastSlashIndex = 0;

            try
            {
                // Set before anything can fail, so the timeout holds even when the method later
                // returns false.
                m_iDownloadFileTimeOut = 300000;

                // New objects on each call, so nothing from an earlier read survives. On a failure
                // they stay partly filled with whatever was read before it.
                m_pFenbeRexServerNetworkParameters = new NetworkParameters();
                m_pFenbeRexRdsNetworkParameters = new NetworkParameters();

                // The Boolean result is not used here; the null check below is what tells whether
                // the key opened.
                OpenRegistryKey(DELPHI_REGISTRY_PATH, ref pAgentRegistry );

                if (pAgentRegistry == null)
                {
                    String.Format("Error: Failed to open registry Key {0}", DELPHI_REGISTRY_PATH);
                    bRc = false;
                    goto Exit;
                }

             
                // The cast throws InvalidCastException when ServerURL is stored as a non-string
                // type, and the catch turns that into false. A missing or empty value also gives
                // false.
                m_pFenbeRexServerNetworkParameters.URL = (String)pAgentRegistry.GetValue("ServerURL");
                if (m_pFenbeRexServerNetworkParameters.URL == null || m_pFenbeRexServerNetworkParameters.URL.Length == 0)
                {
                    Log4cplus.ERROR_LogMessage("Error can not read server URL");
                    bRc = false;
                    goto Exit;
                }

                // The URL is cut just after its last slash and keeps the slash, so
                // "srv/app/Agent.asp" becomes "srv/app/". With no slash at all, LastIndexOf gives
                // -1 and Substring(0, 0) leaves an empty string.
                lastSlashIndex = m_pFenbeRexServerNetworkParameters.URL.LastIndexOf('/');
                m_pFenbeRexServerNetworkParameters.URL = m_pFenbeRexServerNetworkParameters.URL.Substring(0,lastSlashIndex+1);

                m_pFenbeRexServerNetworkParameters.ProxyAddress = (String)pAgentRegistry.GetValue("ProxyServer");
                // Only "None" in any casing is replaced by an empty string. A missing ProxyServer
                // value stays null, because String.Equals with null is false.
                if (String.Equals(m_pFenbeRexServerNetworkParameters.ProxyAddress, "None", StringComparison.OrdinalIgnoreCase))
                {
                    Log4cplus.WARN_LogMessage(String.Format("Warning: The proxy server url has invalid value, Set to empty value"));
                    m_pFenbeRexServerNetworkParameters.ProxyAddress = String.Empty;
                }

                // No default is given here. A missing ProxyPort unboxes null and throws, and a
                // port stored as a string fails the cast; both end in the catch with false.
                m_pFenbeRexServerNetworkParameters.ProxyPort = (Int32)pAgentRegistry.GetValue("ProxyPort");

                // Interval is taken as seconds and scaled by 1000, so 60 becomes 60000. A missing
                // value or 0 gives 30 seconds, which is also scaled to 30000.
                m_iPollingTime = (Int32)pAgentRegistry.GetValue("Interval", 0);

                if (m_iPollingTime == 0)
                {
                    m_iPollingTime = 30 * 1000;
                }
                else
                {
                    m_iPollingTime = m_iPollingTime * 1000;
                }

             

                // RdsURL and RdsName are read as a pair. If either is missing or empty, both are
                // reset to empty, the RDS proxy address and port to empty and 0, and the method
                // returns true.
                m_pFenbeRexRdsNetworkParameters.URL = (String)pAgentRegistry.GetValue("RdsURL");
                m_szRDSName = (String)pAgentRegistry.GetValue("RdsName");

                if (String.IsNullOrEmpty(m_pFenbeRexRdsNetworkParameters.URL) || String.IsNullOrEmpty(m_szRDSName))
                {
                    m_pFenbeRexRdsNetworkParameters.URL = String.Empty;
                    m_szRDSName = String.Empty;

                    m_pFenbeRexRdsNetworkParameters.ProxyAddress = String.Empty;
                    m_pFenbeRexRdsNetworkParameters.ProxyPort =0;

                    goto Exit;

                }

                // The RDS proxy uses its own value names with defaults. Unlike the server proxy
                // port, a missing RsdProxyPort gives 0 instead of an exception.
                m_pFenbeRexRdsNetworkParameters.ProxyAddress = (String)pAgentRegistry.GetValue("RsdProxyServer", String.Empty);
                m_pFenbeRexRdsNetworkParameters.ProxyPort = (Int32)pAgentRegistry.GetValue("RsdProxyPort", 0);

            }
            catch (Exception ex)
            {
                // Any exception in the reads, including bad casts and unboxing of missing values,
                // makes the method return false.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRc = false;
                goto Exit;
            }

            // The key is closed here once all reads have succeeded.
            if (pAgentRegistry != null)
            {
                pAgentRegistry.Close();
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;

        }
        #endregion

        #region BackupCustomerScripts
        /// <summary>
        /// Copies the files directly inside the current agent's Scripts folder into a Scripts
        /// folder under the upgrade package folder. Directory.GetFiles is not recursive, so
        /// subfolders are not copied. A missing source folder is not an error and returns true.
        /// </summary>
        public override Boolean BackupCustomerScripts()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            String szScriptPath = null;
            String szBackupPath = null;
            
            try 
            {
                // m_szCurrentAgentPath and m_szUpgradePackageFolderPath must be set before this
                // runs; both folders are built by appending "Scripts" to them.
                szScriptPath = Path.Combine(m_szCurrentAgentPath, "Scripts");

                if (Directory.Exists(szScriptPath) == false)
                {
                    Log4cplus.INFO_LogMessage("No scripts found in the Current Agent folder");
                    goto Exit;
                }

                szBackupPath = Path.Combine(m_szUpgradePackageFolderPath, "Scripts");

                if (Directory.Exists(szBackupPath) == false)
                {
                    // CreateDirectory also creates any missing parent folders of the package path.
                    Directory.CreateDirectory(szBackupPath);
                }
                String[] fileList = Directory.GetFiles(szScriptPath);

                foreach (String szFilePath in fileList)
                {
                    String szBackupFilePath = Path.Combine(szBackupPath, Path.GetFileName(szFilePath));

                    // Overwrite is on, so a repeated run replaces copies left by an earlier one
                    // instead of failing.
                    File.Copy(szFilePath, szBackupFilePath, true);
 
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop. Files copied before it stay in the backup folder,
                // and the method returns false.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRc = false;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region BackupCustomIcon
        /// <summary>
        /// Backs up the old agent's custom icon, named by the IconFileName registry value, into the
        /// root of the upgrade package folder under its own file name. For example,
        /// "C:\Icons\corp.ico" is copied to "&lt;package folder&gt;\corp.ico". ApplyShortcutValue
        /// later writes that same bare file name into the new configuration. When there is no icon
        /// value, there is nothing to do and the result is true.
        /// </summary>
        public override Boolean BackupCustomIcon()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            RegistryKey pAgentRegistry = null;
            String szCustomIconPath = null;
            String szCustomIconFileName = null;
            String szBackupIconPath = null;

            try
            {
                // CreateSubKey opens the key for writing and creates it if absent, so this needs
                // write access to HKEY_LOCAL_MACHINE. It reads through the registry view of the
                // running process rather than through OpenRegistryKey. The using block disposes
                // the key on every way out.
                using (pAgentRegistry = Registry.LocalMachine.CreateSubKey(DELPHI_REGISTRY_PATH))
                {
                    if (pAgentRegistry == null)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to open registry key {0}", DELPHI_REGISTRY_PATH));
                        bRc = false;
                        goto Exit;
                    }

                    szCustomIconPath =(String)pAgentRegistry.GetValue("IconFileName", String.Empty);
                    
                    // bRc briefly holds "the value is empty" and is set back to true on both paths
                    // before the copy.
                    bRc = String.IsNullOrEmpty(szCustomIconPath);

                    if (bRc == true)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: No Custom Icon value found, Continues the Upgrading"));
                        bRc = true;
                        goto Exit;
                    }

                    bRc = true;

                    Log4cplus.INFO_LogMessage(String.Format("Info: Custom Icon value {0}",szCustomIconPath));
                    szCustomIconFileName = Path.GetFileName(szCustomIconPath);

                    Log4cplus.INFO_LogMessage(String.Format("Info: Custom Icon file name  {0}", szCustomIconFileName));
                    szBackupIconPath = Path.Combine(m_szUpgradePackageFolderPath, szCustomIconFileName);

                    // A missing source file or an unwritable target throws, and the catch makes
                    // the method return false.
                    File.Copy(szCustomIconPath, szBackupIconPath, true);



                }
                // The label sits inside the try and after the using block, so jumping to it still
                // disposes the key.
                Exit:
                ;
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));

                bRc = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;

        }
        #endregion

        #region SetNewAgentInstallPath
        /// <summary>
        /// Keeps the current install folder unless this is a 64-bit OS and the old agent sits under
        /// the x86 Program Files folder. In that case the new agent goes to the native Program
        /// Files folder. For example, "C:\Program Files (x86)\X" becomes "C:\Program
        /// Files\FenbeRex".
        /// </summary>
        public override Boolean SetNewAgentInstallPath()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;
            
            if (m_bIs64os == false)      
            {
                m_szNewAgentPath = m_szCurrentAgentPath;
                goto Exit;
            }

            // IndexOf with a string argument is a culture-sensitive, case-sensitive search. The
            // old path must contain the x86 Program Files folder with the same casing as the
            // environment variable for the move to happen.
            String szEnvVariable = Environment.GetEnvironmentVariable("ProgramFiles(x86)");

            if (m_szCurrentAgentPath.IndexOf(szEnvVariable) == -1)
            {
                m_szNewAgentPath = m_szCurrentAgentPath;
                goto Exit;
            }

            szEnvVariable = Environment.GetEnvironmentVariable("ProgramW6432");
            // The new folder name is fixed whatever the old folder was called. The method returns
            // true on every path.
            m_szNewAgentPath = Path.Combine(szEnvVariable, "FenbeRex");

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region BuildConfigurationFile
        /// <summary>
        /// Rewrites the new agent's XML configuration from the old agent's registry values. It
        /// loads the file, indexes its devices and handlers, marks the configuration as first run,
        /// applies each group of old values in a fixed order, and saves to the same path it loaded
        /// from. The first step that returns false ends the method before the save, so the file on
        /// disk changes only when every step succeeds.
        /// </summary>
        public override Boolean BuildConfigurationFile(String a_szNewXmlConfigurationFilePath, String a_valueOfFieldAgentStartupProperty)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error pErr = new Error();

            Boolean bRc = true;

            RegistryKey pAgentRegistry = null;
            String szXmlConfigFilePath = null;
            

            try
            {
               bRc = OpenRegistryKey(DELPHI_REGISTRY_PATH, ref pAgentRegistry);

               if (bRc == false)
               {
                   Log4cplus.ERROR_LogMessage(String.Format("Error can not open agent registry values"));
                   bRc = false;
                   goto Exit;
               }


               if (String.IsNullOrEmpty(a_szNewXmlConfigurationFilePath) == true)
               {
                   // With no path passed in, the file is expected in the upgrade package folder
                   // under the name AgentConfigurationFile.xml. The save at the end writes to
                   // whichever path is chosen here.
                   szXmlConfigFilePath = String.Format("{0}\\{1}", m_szUpgradePackageFolderPath, "AgentConfigurationFile.xml");
               }
               else
               {
                   szXmlConfigFilePath = a_szNewXmlConfigurationFilePath;
               }
                // A new AgentConfig replaces any earlier one in the shared field, and every Apply
                // helper below edits this object.
                m_pNewAgentConfig = new AgentConfig();
                pErr = m_pNewAgentConfig.LoadConf(szXmlConfigFilePath);

                if (pErr.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not Load Agent Config file : {0}", szXmlConfigFilePath));
                    bRc = false;
                    goto Exit;
                }

                
                // Must run after LoadConf and before the Apply helpers. Those helpers look devices
                // and handlers up in m_DevicesDictionary and m_HandlerDictionary and return false
                // when an entry is missing.
                BuildConfigDictionary();
                
                // FirstTime is forced to "Y" whatever the old agent's FirstTime value was.
                m_pNewAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.FirstTime = "Y";


                bRc = ApplyCommunicationValues();

                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Can not apply communication values"));
                    bRc = false;
                    goto Exit;
                }
                
                // Every Apply step reads from the same open agent key and edits m_pNewAgentConfig
                // in memory; nothing reaches disk until FlushConfig.
                bRc = ApplyLicenseValues(pAgentRegistry);

                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not apply license values"));
                    bRc = false;
                    goto Exit;
                }

                bRc = ApplyRemoteControlValues(pAgentRegistry);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error can not apply remote control values"));
                    bRc = false;
                    goto Exit;
                }

                bRc = ApplyShortcutValue(pAgentRegistry);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not apply shortcut values"));
                    bRc = false;
                    goto Exit;
                }

                bRc = ApplyCredentialProviderValue(pAgentRegistry);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not apply credential provider values"));
                    bRc = false;
                    goto Exit;
                }

                bRc = ApplyPopUpLauncherValue(pAgentRegistry);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not apply popup launcher values"));
                    bRc = false;
                    goto Exit;
                }

                bRc = ApplyChatLauncherValue(pAgentRegistry);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not apply chat launcher values"));
                    bRc = false;
                    goto Exit;
                }

                bRc = ApplyMachineID(pAgentRegistry);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not apply machine id values"));
                    bRc = false;
                    goto Exit;
                }

                bRc = ApplyDisableAssetValue(pAgentRegistry);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not apply disable asset values"));
                    bRc = false;
                    goto Exit;
                }

                bRc = ApplyRegistryKeysValue(pAgentRegistry);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not apply inventory registry keys"));
                    bRc = false;
                    goto Exit;
                }

                bRc = ApplyLogLevelValue(pAgentRegistry);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not apply log level"));
                    bRc = false;
                    goto Exit;
                }

                bRc = ApplySubmitURLValue(pAgentRegistry);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not apply submit url value"));
                    bRc = false;
                    goto Exit;
                }

                // Saves over the file that was loaded, not to a separate output path.
                pErr = m_pNewAgentConfig.FlushConfig(szXmlConfigFilePath);

                if (pErr.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: can not save the new config file in path {0}", szXmlConfigFilePath));
                    bRc = false;
                    goto Exit;
                }
 
 
            }
            catch (Exception ex)
            {
                // Exceptions from any step land here and give false without saving. An example is
                // a registry value of an unexpected type in an Apply helper's cast.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRc = false;
                goto Exit;
            }

            if (pAgentRegistry != null)
            {
                pAgentRegistry.Close();
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region RedirectServicePath
        /// <summary>
        /// Points the FenbeRexAgent service at the new service manager, and the optional remote
        /// service at the new RCC executable. The old WOW64, Type and Description are saved first
        /// so RestoreServicePath can undo the change.
        /// </summary>
        public override Boolean RedirectServicePath()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            String szNewServicePath = null;
            String szServiceDescriptionBuffer = null;
            RegistryKey pServiceRegistry = null;
            String szWorkerExePath = null;

            try
            {
                szNewServicePath = Path.Combine(m_szNewAgentPath, "FenbeRexSM.exe");
                // The executable path is wrapped in quotes so that a folder with spaces, such as
                // one under Program Files, still forms a single ImagePath.
                szNewServicePath = String.Format("\"{0}\"", szNewServicePath);

                szWorkerExePath = Path.Combine(m_szNewAgentPath, "FenbeRexWorker.exe");

                // Opened writable. A missing service key ends the method with false before
                // anything is changed.
                using (pServiceRegistry = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\FenbeRexAgent", true))
                {
                    if (pServiceRegistry == null)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error Can not open registry path {0}", "SYSTEM\\CurrentControlSet\\services\\FenbeRexAgent"));
                        bRc = false;
                        goto Exit;
                    }

                    // ImagePath is written before the old values are read. An exception in a later
                    // step leaves the new ImagePath in place and the saved fields only partly set.
                    pServiceRegistry.SetValue("ImagePath", szNewServicePath);

                    m_iCurrentAgentServiceWow64Flage = (Int32)pServiceRegistry.GetValue("WOW64", 0);

                    // WOW64 is written as 0 only when it was nonzero; a missing value reads as 0
                    // and stays absent.
                    if (m_iCurrentAgentServiceWow64Flage != 0)
                    {
                        pServiceRegistry.SetValue("WOW64", 0);
                    }

                    // The old Type is read with no default, so a missing value throws into the
                    // catch. The new Type is always the fixed value 16.
                    m_iCurrentAgentServiceType = (Int32)pServiceRegistry.GetValue("Type");
                    pServiceRegistry.SetValue("Type", 16);

                    m_szCurrentAgentDescription = (String)pServiceRegistry.GetValue("Description");
       
                    // The worker executable must already be in the new agent folder, since
                    // GetVersionInfo throws FileNotFoundException otherwise. The new files must
                    // therefore be in place before this runs. The description becomes a fixed
                    // prefix followed by the worker's file version string.
                    FileVersionInfo pWorkerVersion = FileVersionInfo.GetVersionInfo(szWorkerExePath);

                    szServiceDescriptionBuffer = String.Format("FenbeRex Agent version {0}", pWorkerVersion.FileVersion);

                    pServiceRegistry.SetValue("Description", szServiceDescriptionBuffer);


                }

                // The remote service is optional, and when its key is missing the method still
                // returns true. Its ImagePath gets the quoted RCC path of the new folder plus a
                // "-service" argument.
                szNewServicePath = Path.Combine(m_szNewAgentPath, "FenbeRexRCC.exe");
                szNewServicePath = String.Format("\"{0}\" -service", szNewServicePath);

                using (pServiceRegistry = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\FenbeRexRCC Remote", true))
                {
                    if (pServiceRegistry == null)
                    {
                        goto Exit;
                    }

                    pServiceRegistry.SetValue("ImagePath", szNewServicePath);
                }



            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRc = false;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region RestoreBackupFiles
        /// <summary>
        /// Copies every file directly inside the backup folder back into the current agent folder,
        /// overwriting what is there. Only a failure to list the backup folder, such as a missing
        /// folder, gives false. A file that fails to copy is logged, the loop goes on with the next
        /// file, and the result stays true.
        /// </summary>
        public override Boolean RestoreBackupFiles()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            String szBackupFileName = null;
            String szRestoreFilePath = null;

            try
            {
                String [] filsBuffer = Directory.GetFiles(m_szCurrentAgentBackUpPath);
 
                foreach(String szFilePath in filsBuffer)
                {
                    szBackupFileName = Path.GetFileName(szFilePath);
                    szRestoreFilePath = Path.Combine(m_szCurrentAgentPath, szBackupFileName);

                    try
                    {
                        File.Copy(szFilePath, szRestoreFilePath, true);
                    }
                    catch (Exception ex)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to Restore Backup File {0}, System Error Code {1} ,System  Description {2} ", szFilePath, Marshal.GetLastWin32Error(), ex.Message));
                        bRc = true;
                    }

                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRc = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;

        }
        #endregion

        #region RestoreServicePath

        /// <summary>
        /// Undoes RedirectServicePath with the values it saved in this instance. ImagePath goes
        /// back to the quoted IliAS.exe in the current agent folder, and WOW64, Type and
        /// Description are restored. If RedirectServicePath never ran on this object, Type is
        /// written as 0 and WOW64 and Description are left as they are. A missing agent service key
        /// gives false; a missing remote service key does not.
        /// </summary>
        public override Boolean RestoreServicePath()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            String szServicePath = null;
            RegistryKey pServiceRegistry = null;
            try
            {
                szServicePath = Path.Combine(m_szCurrentAgentPath, "IliAS.exe");
                szServicePath = String.Format("\"{0}\"", szServicePath);

                using (pServiceRegistry = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\FenbeRexAgent", true))
                {
                    if (pServiceRegistry == null)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error Can not open registry path {0}", "SYSTEM\\CurrentControlSet\\services\\FenbeRexAgent"));
                        bRc = false;
                        goto Exit;
                    }

                    pServiceRegistry.SetValue("ImagePath", szServicePath);

                    // RedirectServicePath only changes WOW64 when it was nonzero, so a zero saved
                    // value means there is nothing to put back.
                    if (m_iCurrentAgentServiceWow64Flage != 0)
                    {
                        pServiceRegistry.SetValue("WOW64", m_iCurrentAgentServiceWow64Flage);
                    }

                    pServiceRegistry.SetValue("Type",m_iCurrentAgentServiceType );

                    // An empty or missing saved description leaves in place the description
                    // written during the redirect.
                    if (String.IsNullOrEmpty(m_szCurrentAgentDescription) == false)
                    {
                        pServiceRegistry.SetValue("Description", m_szCurrentAgentDescription);
                    }

                }

                // The remote service goes back to the RCC executable in the current agent folder,
                // with the same "-service" argument used for the new one.
                szServicePath = Path.Combine(m_szCurrentAgentPath, "FenbeRexRCC.exe");
                szServicePath = String.Format("\"{0}\" -service", szServicePath);

                using (pServiceRegistry = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\FenbeRexRCC Remote", true))
                {
                    if (pServiceRegistry == null)
                    {
                        goto Exit;
                    }

                    pServiceRegistry.SetValue("ImagePath", szServicePath);
                }



            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRc = false;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }

        #endregion


        #region CleanUpUpgrade
        /// <summary>
        /// Removes what the upgrade leaves behind: the old agent registry key with all its subkeys,
        /// the upgrade package folder with its contents, and the package file in m_szLocalPath. All
        /// three steps share one try block, so an exception in one skips the ones after it. For
        /// example, a missing registry key makes DeleteSubKeyTree throw and leaves the folder and
        /// the file in place. Errors are only logged, and the caller gets no result.
        /// </summary>
        public override void CleanUpUpgrade()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {

                Registry.LocalMachine.DeleteSubKeyTree(DELPHI_REGISTRY_PATH);

                Directory.Delete(m_szUpgradePackageFolderPath,true);

                File.Delete(Path.Combine(m_szLocalPath, m_szUpgradePackageFileName));
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");

        }
        #endregion

        #region CleanAddRemoveProgramsFromRegistry
        /// <summary>
        /// Deletes three installer registration keys through DeleteRegistryUsingUtilities, each
        /// attempt independent of the others. A failed deletion is logged and makes the result
        /// false, but the remaining deletions still run.
        /// </summary>
        public override Boolean CleanAddRemoveProgramsFromRegistry()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            if (DeleteRegistryUsingUtilities("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\FenbeRex_is1", true) == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to delete registry path  {0} in 32 registry path", "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\FenbeRex_is1"));
                bRc = false;
            }

            if (DeleteRegistryUsingUtilities("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{FC5E1D1D-6D3F-4844-A937-567D589F655E}", true) == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to delete registry path  {0} in 32 registry path", "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{FC5E1D1D-6D3F-4844-A937-567D589F655E}"));
                bRc = false;
            }
            if (DeleteRegistryUsingUtilities("SOFTWARE\\Classes\\Installer\\Products\\D1D1E5CFF3D644849A7365D785F956E5", false) == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to delete registry path  {0} in 64 registry path", "SOFTWARE\\Classes\\Installer\\Products\\D1D1E5CFF3D644849A7365D785F956E5"));
                bRc = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #endregion

        #region private methods

        #region DeleteRegistryKey
        /// <summary>
        /// Deletes a key tree under HKEY_LOCAL_MACHINE if it exists. The key is first opened
        /// read-only just to test that it is there, and it is disposed before the delete. A missing
        /// key is logged as information and returns true. An exception from the open or the delete
        /// returns false. It goes through Registry.LocalMachine in the view of the running process,
        /// not through OpenRegistryKey.
        /// </summary>
        protected Boolean DeleteRegistryKey(String a_szRegsitryPathToDelete)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            RegistryKey pKey = null;
            Boolean bRc = true;
            
            try
            {
                using (pKey = Registry.LocalMachine.OpenSubKey(a_szRegsitryPathToDelete))
                {
                    if (pKey == null)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: Can not find Uninsall key {0}", a_szRegsitryPathToDelete));
                        goto Exit;
                    }
                }

                Registry.LocalMachine.DeleteSubKeyTree(a_szRegsitryPathToDelete);
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRc = false;

            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region ImportAgentSetting
        /// <summary>
        /// Reads the old agent's settings into the caller's ref arguments, one value at a time and
        /// in this fixed order. When a step fails or throws, the method returns false, and the ref
        /// arguments not yet reached keep the values the caller passed in. Absent String values
        /// come back as null, absent Int32 values as 0 and absent Boolean values as false, except
        /// where noted below.
        /// </summary>
        public override Boolean ImportAgentSetting(ref String a_ConfigAcount,
                                 ref String a_ConfigSerial,
                                 ref String a_ConfigServerURL,
                                 ref String a_ConfigProxyServer,
                                 ref Int32 a_iProxyPort,
                                 ref Int32 a_ConfigHotKey,
                                 ref Int32 a_ConfigInterval,
                                 ref Int32 a_ConfigLogLevel,
                                 ref String a_ConfigSubmitSrshortcut,
                                 ref Boolean a_ConfigAllowRemoteControl,
                                 ref Boolean a_ConfigAllowSubmitSR,
                                 ref Boolean a_ConfigConfirmRC,
                                 ref Boolean a_ConfigEnableFenbeRexPS,
                                 ref Boolean a_ConfigFirstTime,
                                 ref Boolean a_ConfigRandomMachineID,
                                 ref String a_RelayCacheFolder,
                                 ref String a_szCustomIconePath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            RegistryKey pAgentRegistry = null;
            // This one buffer is reused for every read. ReadRegistryValue assigns it on every
            // read, so an absent value never yields what the previous read left.
            Object RegistryValueBuffer = null;
            Int32 lastSlashIndex = 0;
            String szRegistryPath = null;

            try
            {

                // OpenRegistryKey returns true on every path, so the null check below, not this
                // Boolean, tells whether the key opened.
                bRc = OpenRegistryKey(DELPHI_REGISTRY_PATH, ref pAgentRegistry);

                if (pAgentRegistry == null)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to open registry path {0}", szRegistryPath));
                    bRc = false;
                    goto Exit;
                }

                if (ReadRegistryValue(pAgentRegistry, "Account", typeof(String), ref RegistryValueBuffer ) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "Account");
                    bRc = false;
                    goto Exit;
                }
                a_ConfigAcount = (String)RegistryValueBuffer;

                if (ReadRegistryValue(pAgentRegistry, "Serial", typeof(String), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "Serial");
                    bRc = false;
                    goto Exit;
                }
                a_ConfigSerial = (String)RegistryValueBuffer;

                if (ReadRegistryValue(pAgentRegistry, "SubmitURL", typeof(String), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "SubmitURL");
                    bRc = false;
                    goto Exit;
                }

                // SubmitURL is required: with no value the buffer is null and LastIndexOf throws,
                // which the catch turns into false. The server URL is the text before the last
                // slash, without the slash, unlike ReadCommunicationValues, which keeps it. For
                // example, "srv/app/Submit.asp" gives "srv/app".
                lastSlashIndex = ((String)RegistryValueBuffer).LastIndexOf('/');

                if (lastSlashIndex != -1)
                {
                    a_ConfigServerURL = ((String)RegistryValueBuffer).Substring(0, lastSlashIndex);
                }
                else
                {
                    a_ConfigServerURL = (String)RegistryValueBuffer;
                }

                if (ReadRegistryValue(pAgentRegistry, "ProxyServer", typeof(String), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "ProxyServer");
                    bRc = false;
                    goto Exit;
                }


                a_ConfigProxyServer = (String)RegistryValueBuffer;
                // ProxyServer is required in the same way, since ToLower on a null value throws.
                // "None" in any casing becomes an empty string.
                if (a_ConfigProxyServer.ToLower() == "None".ToLower())
                {
                    Log4cplus.WARN_LogMessage(String.Format("Warning: The proxy server url has invalid value, Set to empty value"));
                    a_ConfigProxyServer = String.Empty;
                }


                if (ReadRegistryValue(pAgentRegistry, "ProxyPort", typeof(Int32), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "ProxyPort");
                    bRc = false;
                    goto Exit;
                }

                // Int32 reads pass the stored object through. A DWORD gives its number and a
                // missing value gives 0, while a value stored as a string fails this cast and ends
                // in the catch.
                a_iProxyPort = (Int32)RegistryValueBuffer;


                if (ReadRegistryValue(pAgentRegistry, "HotKey", typeof(Int32), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "HotKey");
                    bRc = false;
                    goto Exit;
                }

                a_ConfigHotKey = (Int32)RegistryValueBuffer;

                if (ReadRegistryValue(pAgentRegistry, "Interval", typeof(Int32), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "Interval");
                    bRc = false;
                    goto Exit;
                }

                // The interval is passed on as stored, in the old agent's units. It does not get
                // the multiplication by 1000 that ReadCommunicationValues applies to the polling
                // time.
                a_ConfigInterval = (Int32)RegistryValueBuffer;

                if (ReadRegistryValue(pAgentRegistry, "LogLevel", typeof(Int32), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "LogLevel");
                    bRc = false;
                    goto Exit;
                }

                // An absent log level reads as 0.
                if (RegistryValueBuffer != null)
                {
                    a_ConfigLogLevel = (Int32)RegistryValueBuffer;
                }
                else
                {
                    a_ConfigLogLevel = 0;
                }

                if (ReadRegistryValue(pAgentRegistry, "SubmitSRShortcut", typeof(String), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "SubmitSRShortcut");
                    bRc = false;
                    goto Exit;
                }

                // An absent shortcut value gives null, which is passed to the caller as it is.
                a_ConfigSubmitSrshortcut = (String)RegistryValueBuffer;


                if (ReadRegistryValue(pAgentRegistry, "AllowRemoteControl", typeof(Boolean), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "AllowRemoteControl");
                    bRc = false;
                    goto Exit;
                }

                // A missing AllowRemoteControl gives false here, while ApplyRemoteControlValues
                // treats a missing value as enabled.
                a_ConfigAllowRemoteControl = (Boolean)RegistryValueBuffer;

                if (ReadRegistryValue(pAgentRegistry, "AllowSubmitSR", typeof(Boolean), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "AllowSubmitSR");
                    bRc = false;
                    goto Exit;
                }

                a_ConfigAllowSubmitSR = (Boolean)RegistryValueBuffer;

                if (ReadRegistryValue(pAgentRegistry, "ConfirmRc", typeof(Boolean), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "ConfirmRc");
                    bRc = false;
                    goto Exit;
                }

                a_ConfigConfirmRC = (Boolean)RegistryValueBuffer;

                if (ReadRegistryValue(pAgentRegistry, "enableFenberexPS", typeof(Boolean), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "enableFenberexPS");
                    bRc = false;
                    goto Exit;
                }

                a_ConfigEnableFenbeRexPS = (Boolean)RegistryValueBuffer;

                if (ReadRegistryValue(pAgentRegistry, "FirstTime", typeof(Boolean), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "FirstTime");
                    bRc = false;
                    goto Exit;
                }

                a_ConfigFirstTime = (Boolean)RegistryValueBuffer;

                if (ReadRegistryValue(pAgentRegistry, "RandomMachineID", typeof(Boolean), ref RegistryValueBuffer) == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "RandomMachineID");
                    bRc = false;
                    goto Exit;
                }

                a_ConfigRandomMachineID = (Boolean)RegistryValueBuffer;

                //Setting empty value , This values not stored in the old agent config ,But exists in new agent.
                a_RelayCacheFolder = String.Empty;

                // The icon path is returned in full, unlike the bare file name that
                // ApplyShortcutValue writes into the configuration.
                bRc = GetCustomIconPath(pAgentRegistry, ref a_szCustomIconePath);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to get custom icon path"));
                    bRc = false;
                    goto Exit;
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception occurred,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRc = false;
                goto Exit;
            }

            if (pAgentRegistry != null)
            {
                pAgentRegistry.Close();
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;

        }
        #endregion

        #region ReadRegistryValue
        /// <summary>
        /// Reads one value and converts it by the requested type. A String request gives
        /// ToString(). A Boolean request gives true only for "y" in any casing, so "n", "1" or
        /// "true" all give false. An Int32 request passes the stored object through for the caller
        /// to cast. An absent value gives null, or 0 and false for Int32 and Boolean.
        /// </summary>
        protected  Boolean ReadRegistryValue(RegistryKey a_pAgentRegistryKey, 
                                           String a_szValueName, 
                                           System.Type ValueType,
                                           ref object a_pValueBuffer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // The result is true on every path. An exception from GetValue propagates to the
            // caller instead of becoming false.
            Boolean bRc = true;
            object pValueBuffer = null;

            // When the value is absent, the ref argument gets the empty value of its type, and
            // the method still returns true.
            a_pValueBuffer = ValueType.IsValueType ? Activator.CreateInstance(ValueType) : null;
            pValueBuffer = a_pAgentRegistryKey.GetValue(a_szValueName);

            //We don't want to break the agent if the value is invalid...
            if (pValueBuffer != null)
            {
                // String requests use ToString, so a DWORD comes back as its decimal text; 30
                // becomes "30".
                if (ValueType == typeof(String))
                {
                    a_pValueBuffer = pValueBuffer.ToString();
                }
                else if (ValueType == typeof(Boolean))
                {
                    // ToUpper uses the current culture before the comparison with "Y".
                    if (pValueBuffer.ToString().ToUpper() == "Y")
                    {
                        a_pValueBuffer = true;
                    }
                    else
                    {
                        a_pValueBuffer = false;
                    }
                }
                else if (ValueType == typeof(Int32))
                {
                    // A requested type other than String, Boolean or Int32 keeps the default set
                    // at the top, so a present value of such a type is not returned.
                    a_pValueBuffer = pValueBuffer;

                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion
        #region OpenRegistryKey
        /// <summary>
        /// Opens a key under HKEY_LOCAL_MACHINE for reading and hands it back through the ref
        /// argument. On a 32-bit OS, and in a 32-bit process on a 64-bit OS, it uses the managed
        /// API, which in the second case reads the 32-bit registry view under WOW64 redirection.
        /// Only a 64-bit process on a 64-bit OS calls RegOpenKeyEx with the 64-bit access flag. The
        /// result is true on every path, so callers pass null and test the key afterwards.
        /// </summary>
        protected Boolean OpenRegistryKey(String a_szRegKey,ref RegistryKey a_pManagedKey)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            // The unchecked cast lets this constant, which is above Int32.MaxValue, wrap to a
            // negative Int32 so it fits the IntPtr constructor.
            IntPtr HKLM_64 = new IntPtr(unchecked((Int32)0x80000002));

            IntPtr hCurrentAgentRegistry = IntPtr.Zero;
            Int32 iOpenKeyRc = 0;

            if (Wow64Utilities.IsRuningIn64OS() == false)
            {
                a_pManagedKey = Registry.LocalMachine.OpenSubKey(a_szRegKey);
                goto Exit;
            }

            // IntPtr.Size is 8 only in a 64-bit process.
            if (IntPtr.Size == 8)
            {
                iOpenKeyRc = ExternalCallRegistry.RegOpenKeyEx(HKLM_64,
                                         a_szRegKey,
                                         0,
                                         ExternalCallRegistry.RegSAM.ReadFrom64bitsRegistry,
                                         out hCurrentAgentRegistry);

                // A nonzero return code is logged, the ref argument is left as it was, and the
                // method still returns true.
                if (iOpenKeyRc != 0)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to open registry path  {0},stsyem Error {1}", a_szRegKey,iOpenKeyRc));
                    goto Exit;
                }

                ExternalCallRegistry.PointerToRegistryKey(hCurrentAgentRegistry,false,true, ref a_pManagedKey);

            }
            else
            {
                a_pManagedKey = Registry.LocalMachine.OpenSubKey(a_szRegKey);
            }

        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }

        #endregion

        #region GetCustomIconPath
        /// <summary>
        /// Returns the IconFileName value through the ref argument, or an empty string when the
        /// value is absent or empty. Both cases return true. Only an exception gives false, and it
        /// leaves the ref argument unchanged.
        /// </summary>
        protected Boolean GetCustomIconPath(RegistryKey a_pAgentRegistryKey, ref String a_szCustomIconePath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;
            Object RegistryValueBuffer = null;

            try
            {
                bRc = ReadRegistryValue(a_pAgentRegistryKey, "IconFileName", typeof(System.String), ref RegistryValueBuffer);
                if (bRc == false)
                {
                    String.Format("Error: Failed to read registry value:  {0}", "IconFileName");
                    bRc = false;
                    goto Exit;
                }

                // bRc briefly holds "no icon" and is set back to true on both branches.
                bRc = String.IsNullOrEmpty((String)RegistryValueBuffer);
                if (bRc == true)
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: The agent not have custom icon value"));

                    a_szCustomIconePath = String.Empty;

                    bRc = true;
                    goto Exit;
                }


                bRc = true;
                Log4cplus.INFO_LogMessage(String.Format("Info: The agent custom icon value {0}", (String)RegistryValueBuffer));

                a_szCustomIconePath = (String)RegistryValueBuffer;

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));

                bRc = false;
            }


        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;

        }
        #endregion

        #region ApplyPropertyValue
        /// <summary>
        /// Copies one value from the old agent key into a named property of a handler's property
        /// dictionary, turned into text with ToString, so a DWORD 1 becomes "1". The registry name
        /// and the property name may differ, as in "HotKey" to "ShortcutKeyValue". A missing
        /// registry value or a missing property gives false and changes nothing.
        /// </summary>
        protected Boolean ApplyPropertyValue(RegistryKey a_pAgentRegistry,
                                             String a_szRegistryKeyName,
                                             Dictionary<String, HandlerProperty> a_pHandlerPropertys,
                                             String a_szPropertyName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;
            Object pRegistryValueBuffer = null;

            pRegistryValueBuffer = a_pAgentRegistry.GetValue(a_szRegistryKeyName);

            if (pRegistryValueBuffer == null)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not read registry value: {0}", a_szRegistryKeyName));
                bRc = false;
                goto Exit;
            }

            if (a_pHandlerPropertys.ContainsKey(a_szPropertyName) == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find  Property: {0}", a_szPropertyName));
                bRc = false;
                goto Exit;
            }

            a_pHandlerPropertys[a_szPropertyName].value = pRegistryValueBuffer.ToString();

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region ApplyLicenseValues
        /// <summary>
        /// Copies Account and Serial unchanged into the HTTP part of the new configuration. An
        /// absent value is written as null, and a value stored as a non-string throws to the
        /// caller. Otherwise the result is always true.
        /// </summary>
        protected Boolean ApplyLicenseValues(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;
            String szRegistryValue = null;

            szRegistryValue = (String)a_pAgentRegistry.GetValue("Account");
            m_pNewAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account = szRegistryValue;

            szRegistryValue = (String)a_pAgentRegistry.GetValue("Serial");
            m_pNewAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Serial = szRegistryValue;

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region ApplyRemoteControlValues
        /// <summary>
        /// Turns the RcLauncher device and RcLauncherHandler on or off from AllowRemoteControl,
        /// then copies the remote control prompt values into the handler's properties. Both entries
        /// must exist in the dictionaries, or the method returns false.
        /// </summary>
        protected Boolean ApplyRemoteControlValues(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            DeviceConfig pRcLauncherDevice = null;
            HandlerConfig pRcLauncherHandler = null;
            Dictionary<String, HandlerProperty> pRcLauncherHandlerPropertys = null;

            if (m_DevicesDictionary.ContainsKey("RcLauncher") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find Device: {0}", "RcLauncher"));
                bRc = false;
                goto Exit;
            }

            if (m_HandlerDictionary.ContainsKey("RcLauncherHandler") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find handler: {0}", "RcLauncherHandler"));
                bRc = false;
                goto Exit;
            }

            pRcLauncherDevice = m_DevicesDictionary["RcLauncher"];
            pRcLauncherHandler = m_HandlerDictionary["RcLauncherHandler"];

            BuildPropertyDictionary(pRcLauncherHandler, ref pRcLauncherHandlerPropertys);

            // AllowRemoteControl defaults to "y", so a missing value enables remote control. Any
            // text other than "y" in any casing disables both the device and the handler. A value
            // stored as a non-string makes the cast throw to the caller.
            if (((String)a_pAgentRegistry.GetValue("AllowRemoteControl", "y")).ToLower() != "y")
            {
                pRcLauncherDevice.Enable = 0;
                pRcLauncherHandler.Enable = 0;
            }
            else
            {
                pRcLauncherDevice.Enable = 1;
                pRcLauncherHandler.Enable = 1;
            }

            // ConfirmRc is the only property here whose failure ends the method with false. The
            // header, accept, deny and RTL values are logged when missing and then skipped.
            if (ApplyPropertyValue(a_pAgentRegistry, "ConfirmRc", pRcLauncherHandlerPropertys, "ConfirmRc") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not apply property  value: {0}", "ConfirmRc"));
                bRc = false;
                goto Exit;
            }

            if (ApplyPropertyValue(a_pAgentRegistry, "RemoteControlHeader", pRcLauncherHandlerPropertys, "RemoteControlHeader") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not apply property  value: {0}", "RemoteControlHeader"));
            }

            if (ApplyPropertyValue(a_pAgentRegistry, "RemoteControlAccept", pRcLauncherHandlerPropertys, "RemoteControlAccept") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not apply property  value: {0}", "RemoteControlAccept"));
            }

            if (ApplyPropertyValue(a_pAgentRegistry, "RemoteControlDeny", pRcLauncherHandlerPropertys, "RemoteControlDeny") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not apply property  value: {0}", "RemoteControlDeny"));
            }

            if (ApplyPropertyValue(a_pAgentRegistry, "RTL", pRcLauncherHandlerPropertys, "RTL") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not apply property  value: {0}", "RTL"));
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region ApplyShortcutValue
        /// <summary>
        /// Sets up the request shortcut from the old agent. It enables or disables the HotKey
        /// device, ShortcutHandler and HotKeyHandler together from AllowSubmitSR, then copies the
        /// hot key, the shortcut text and the icon name into ShortcutHandler's properties. All
        /// three entries must exist or the method returns false; missing property values are only
        /// logged.
        /// </summary>
        protected Boolean ApplyShortcutValue(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            DeviceConfig pHotKeyDevice = null;
            HandlerConfig pShortcutHandler = null;
            HandlerConfig pHotKeyHandler = null;
            Dictionary<String, HandlerProperty> pShortcutHandlerPropertys = null;
            String szRegistryValue = null;
            String szIconFileName = null;

            if (m_DevicesDictionary.ContainsKey("HotKey") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find Device: {0}", "HotKey"));
                bRc = false;
                goto Exit;
            }

            if (m_HandlerDictionary.ContainsKey("ShortcutHandler") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find handler: {0}", "ShortcutHandler"));
                bRc = false;
                goto Exit;
            }

            if (m_HandlerDictionary.ContainsKey("HotKeyHandler") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find handler: {0}", "HotKeyHandler"));
                bRc = false;
                goto Exit;
            }

            pHotKeyDevice = m_DevicesDictionary["HotKey"];
            pShortcutHandler = m_HandlerDictionary["ShortcutHandler"];
            pHotKeyHandler = m_HandlerDictionary["HotKeyHandler"];

            BuildPropertyDictionary(pShortcutHandler, ref pShortcutHandlerPropertys);

            // A missing AllowSubmitSR defaults to "y", so the shortcut stays enabled; any other
            // text turns all three off.
            szRegistryValue = (String)a_pAgentRegistry.GetValue("AllowSubmitSR", "y");
            if (szRegistryValue.ToLower() != "y")
            {
                pHotKeyDevice.Enable = 0;
                pShortcutHandler.Enable = 0;
                pHotKeyHandler.Enable = 0;
            }
            else
            {
                pHotKeyDevice.Enable = 1;
                pShortcutHandler.Enable = 1;
                pHotKeyHandler.Enable = 1;
            }

            // The old HotKey value goes into the property named ShortcutKeyValue.
            if (ApplyPropertyValue(a_pAgentRegistry, "HotKey", pShortcutHandlerPropertys, "ShortcutKeyValue") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not apply property  value: {0}", "ShortcutKeyValue"));
            }

            if (ApplyPropertyValue(a_pAgentRegistry, "SubmitSRShortcut", pShortcutHandlerPropertys, "SubmitSRShortcut") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not apply property  value: {0}", "SubmitSRShortcut"));
            }

            szRegistryValue = (String)a_pAgentRegistry.GetValue("IconFileName", String.Empty);

            // Only the file name is kept, so "C:\Icons\corp.ico" becomes "corp.ico". This matches
            // the copy that BackupCustomIcon placed in the upgrade package folder.
            if (String.IsNullOrEmpty(szRegistryValue) == false)
            {
                szIconFileName = Path.GetFileName(szRegistryValue);

                if (pShortcutHandlerPropertys.ContainsKey("IconFileName") == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error can not find property: {0}", "IconFileName"));
                }
                else
                {
                    pShortcutHandlerPropertys["IconFileName"].value = szIconFileName;
                    Log4cplus.INFO_LogMessage(String.Format("Info: {0} value {1}", "ShortcutKeyValue", szIconFileName));
                }
            }

            bRc = true;
            // RefreshIcons is set to "0" whenever the method gets this far. The indexer throws
            // KeyNotFoundException if the property is absent, and BuildConfigurationFile's catch
            // turns that into false.
            pShortcutHandlerPropertys["RefreshIcons"].value = "0";

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region ApplyCredentialProviderValue
        /// <summary>
        /// Always enables the credential provider device and handler. InstalledState becomes
        /// "Install" only when enableFenberexPS is "y" in any casing; a missing value means
        /// "UnInstall".
        /// </summary>
        protected Boolean ApplyCredentialProviderValue(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            HandlerConfig pCredentialProviderHandler = null;
            Dictionary<String, HandlerProperty> pCredentialProviderHandlerPropertys = null;

            if (m_DevicesDictionary.ContainsKey("CredentialProviders") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find Device: {0}", "CredentialProviders"));
                bRc = false;
                goto Exit;
            }

            
            if (m_HandlerDictionary.ContainsKey("CredentialProviderHandler") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find handler: {0}", "CredentialProviderHandler"));
                bRc = false;
                goto Exit;
            }

            DeviceConfig pCredentialProviderDevice = m_DevicesDictionary["CredentialProviders"];
            pCredentialProviderHandler = m_HandlerDictionary["CredentialProviderHandler"];

            // Both are enabled before the property check, so a false result still leaves them
            // enabled in memory. BuildConfigurationFile then skips the save.
            pCredentialProviderDevice.Enable = 1;
            pCredentialProviderHandler.Enable = 1;

            BuildPropertyDictionary(pCredentialProviderHandler, ref pCredentialProviderHandlerPropertys);

            if (pCredentialProviderHandlerPropertys.ContainsKey("InstalledState") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find  property : {0}", "InstalledState" ));
                bRc = false;
                goto Exit;
            }

            if (((String)a_pAgentRegistry.GetValue("enableFenberexPS", "n")).ToLower() == "y")
            {
                pCredentialProviderHandlerPropertys["InstalledState"].value = "Install";
            }
            else
            {
                pCredentialProviderHandlerPropertys["InstalledState"].value = "UnInstall";

            }
 
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRc;
        }
        #endregion

        #region ApplyPopUpLauncherValue
        /// <summary>
        /// Always enables the BroadCastLauncher device and PopUpLauncherHandler, then sets
        /// PopUpLauncherControlRTL from the RTL value. "y" in any casing gives "1", and anything
        /// else or a missing value gives "0". A missing device, handler or property gives false.
        /// </summary>
        protected Boolean ApplyPopUpLauncherValue(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            HandlerConfig pPopUpLauncherHandler = null;
            Dictionary<String, HandlerProperty> pPopUpLauncherHandlerPropertys = null;

            if (m_DevicesDictionary.ContainsKey("BroadCastLauncher") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find Device: {0}", "BroadCastLauncher"));
                bRc = false;
                goto Exit;
            }

            if (m_HandlerDictionary.ContainsKey("PopUpLauncherHandler") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find handler: {0}", "PopUpLauncherHandler"));
                bRc = false;
                goto Exit;
            }

            DeviceConfig pBroadCastLauncherDevice = m_DevicesDictionary["BroadCastLauncher"];
            pPopUpLauncherHandler = m_HandlerDictionary["PopUpLauncherHandler"];

            pBroadCastLauncherDevice.Enable = 1;
            pPopUpLauncherHandler.Enable = 1;

            BuildPropertyDictionary(pPopUpLauncherHandler, ref pPopUpLauncherHandlerPropertys);

            if (pPopUpLauncherHandlerPropertys.ContainsKey("PopUpLauncherControlRTL") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find  property : {0}", "PopUpLauncherControlRTL"));
                bRc = false;
                goto Exit;
            }

            if (((String)a_pAgentRegistry.GetValue("RTL", "N")).ToLower() == "y")
            {
                pPopUpLauncherHandlerPropertys["PopUpLauncherControlRTL"].value = "1";
            }
            else
            {
                pPopUpLauncherHandlerPropertys["PopUpLauncherControlRTL"].value = "0";
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region ApplyChatLauncherValue
        /// <summary>
        /// Follows the same pattern as ApplyPopUpLauncherValue for the chat launcher. It reads the
        /// same RTL value, so both launchers get the same text direction. The handler is looked up
        /// under the key "ChatlauncherHandler".
        /// </summary>
        protected Boolean ApplyChatLauncherValue(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            HandlerConfig pChatLauncherHandler = null;
            Dictionary<String, HandlerProperty> pChatLauncherHandlerPropertys = null;

            if (m_DevicesDictionary.ContainsKey("ChatLauncher") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find Device: {0}", "ChatLauncher"));
                bRc = false;
                goto Exit;
            }

            if (m_HandlerDictionary.ContainsKey("ChatlauncherHandler") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find handler: {0}", "ChatlauncherHandler"));
                bRc = false;
                goto Exit;
            }

            DeviceConfig pChatLauncherDevice = m_DevicesDictionary["ChatLauncher"];
            pChatLauncherHandler = m_HandlerDictionary["ChatlauncherHandler"];

            pChatLauncherDevice.Enable = 1;
            pChatLauncherHandler.Enable = 1;

            BuildPropertyDictionary(pChatLauncherHandler, ref pChatLauncherHandlerPropertys);

            if (pChatLauncherHandlerPropertys.ContainsKey("ChatControlRTL") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find  property : {0}", "ChatControlRTL"));
                bRc = false;
                goto Exit;
            }

            if (((String)a_pAgentRegistry.GetValue("RTL", "N")).ToLower() == "y")
            {
                pChatLauncherHandlerPropertys["ChatControlRTL"].value = "1";
            }
            else
            {
                pChatLauncherHandlerPropertys["ChatControlRTL"].value = "0";
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region ApplyMachineID
        /// <summary>
        /// Chooses how the new agent identifies the machine and stores the old MachineID string
        /// with that method. RandomMachineID "y" picks Random. Otherwise, a MachineID that the
        /// verifier accepts as a MAC address with "-" separators picks MACAddress, and anything
        /// else picks BiosManufacturer. The result is always true.
        /// </summary>
        protected Boolean ApplyMachineID(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            String szMachineID = null;
            Boolean bIsRandom = false;
            Boolean bIsMacAddress = false;
            Boolean bIsBiosManufacturer = false;
            Boolean bValidMacAddress = false;

            // An absent MachineID is read as an empty string, and that empty string is what the
            // chosen method later receives.
            szMachineID = (String)a_pAgentRegistry.GetValue("MachineID", String.Empty);

            if (((String)a_pAgentRegistry.GetValue("RandomMachineID", "n")).ToLower() == "y")
            {
                m_pNewAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig.type = "Random";
                bIsRandom = true;
            }
            else
            {
                // A failed verification is treated like an invalid MAC address, so the method
                // falls back to BiosManufacturer and still returns true.
                bRc = new ManagedToolLib().VerifyStringAsMacAddress(szMachineID, "-", ref bValidMacAddress);
                if (bRc == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Warning: Failed to verify string as mac address {0}, Set value as {1}", szMachineID, "BiosManufacturer"));
                    bRc = true;
                    bValidMacAddress = false;
                }

                if (bValidMacAddress == true)
                {
                    m_pNewAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig.type = "MACAddress";
                    bIsMacAddress = true;
                }
                else
                {
                    m_pNewAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig.type = "BiosManufacturer";
                    bIsBiosManufacturer = true;
                }
            }

            // Only the method entry whose name matches the chosen type, compared without case,
            // receives the MachineID string. Other entries keep their values from the loaded file.
            foreach (MachineIdMethod pMachineIdMethod in m_pNewAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig.m_oHandlerPropertyList)
            {
                if (pMachineIdMethod.name.ToLower() == "BiosManufacturer".ToLower() && bIsBiosManufacturer == true)
                {
                    pMachineIdMethod.value = szMachineID;
                }
                else if (pMachineIdMethod.name.ToLower() == "MACAddress".ToLower() && bIsMacAddress == true)
                {
                    pMachineIdMethod.value = szMachineID;
                }
                else if (pMachineIdMethod.name.ToLower() == "Random".ToLower() && bIsRandom == true)
                {
                    pMachineIdMethod.value = szMachineID;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion
 
        #region ApplyDisableAssetValue
        /// <summary>
        /// DisableAgent becomes "Y" only for a stored DWORD 1; 0, any other number or a missing
        /// value gives "N". A value stored as a string fails the Int32 cast and throws to the
        /// caller.
        /// </summary>
        protected Boolean ApplyDisableAssetValue(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            if ((Int32)a_pAgentRegistry.GetValue("DisableAsset", 0) == 1)
            {
                m_pNewAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent = "Y";
            }
            else
            {
                m_pNewAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent = "N";
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion
        #region ApplyRegistryKeysValue
        /// <summary>
        /// Always enables RegistryKeysHandler, then adds one property named "KeyName" for each
        /// value in the CustomKeyes subkey of the old agent key, holding that value's data. The
        /// value names themselves are not kept, so two values give two new KeyName properties.
        /// Properties are appended to whatever the handler already lists.
        /// </summary>
        protected Boolean ApplyRegistryKeysValue(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            HandlerConfig pRegistryKeysHandler = null;
            RegistryKey pRegistryKeysRegistry = null;

            if (m_HandlerDictionary.ContainsKey("RegistryKeysHandler") == false)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find handler: {0}", "RegistryKeysHandler"));
                bRc = false;
                goto Exit;
            }

            pRegistryKeysHandler = m_HandlerDictionary["RegistryKeysHandler"];

            pRegistryKeysHandler.Enable = 1;

            // With no subkeys, CustomKeyes cannot exist, so the method returns true at once.
            if (a_pAgentRegistry.SubKeyCount == 0)
            {
                goto Exit;
            }

            try
            {
                using (pRegistryKeysRegistry = a_pAgentRegistry.OpenSubKey("CustomKeyes"))
                {
                    if (pRegistryKeysRegistry == null)
                    {
                        goto Exit;
                    }


                    foreach (String valueName in pRegistryKeysRegistry.GetValueNames())
                    {
                        String szValue = (String)pRegistryKeysRegistry.GetValue(valueName);

                        HandlerProperty pHandlerProperty = new HandlerProperty();

                        pHandlerProperty.Name = "KeyName";
                        pHandlerProperty.value = (String)szValue;
                        pRegistryKeysHandler.HandlerPropertyList.Add(pHandlerProperty);

                    }


                }
            }
            catch (Exception)
            {
                // An exception, such as a non-string value failing the cast, stops the loop
                // without logging. Properties added before it stay, and the result stays true.
                ;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region ApplyLogLevelValue

        /// <summary>
        /// A nonzero old log level replaces the one in the loaded configuration, while 0 or a
        /// missing value keeps the file's level. A level stored as a string fails the cast and
        /// throws to the caller.
        /// </summary>
        protected Boolean ApplyLogLevelValue(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            Int32 logLevel = 0;

            logLevel = (Int32)a_pAgentRegistry.GetValue("LogLevel", 0); 
            if (logLevel != 0)
            {
                m_pNewAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.LogLevel = logLevel;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region ApplySubmitURLValue
        /// <summary>
        /// Writes the full old SubmitURL, not cut at its last slash, into the SubmitURL property of
        /// HotKeyHandler. An empty or missing value changes nothing and returns true.
        /// </summary>
        protected Boolean ApplySubmitURLValue(RegistryKey a_pAgentRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            String szCustomSubmitSR = null;

            HandlerConfig pHotKeyHandler = null;
            HandlerProperty pHotKeyHandlerProperty = null;

            try
            {
                szCustomSubmitSR = (String)a_pAgentRegistry.GetValue("SubmitURL",String.Empty);

                bRc = String.IsNullOrEmpty(szCustomSubmitSR);
                if (bRc == true)
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: No need to Set value into the config file"));

                    bRc = true;
                    goto Exit;

                }

                bRc = true;

                // The handler is found through ConfigurationHelper.FindHandler on the loaded
                // configuration, so this step does not rely on m_HandlerDictionary.
                pHotKeyHandler = ConfigurationHelper.FindHandler("HotKeyHandler", m_pNewAgentConfig);
                if (pHotKeyHandler == null)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to get Handler {0}","HotKeyHandler"));
                    bRc = false;
                    goto Exit;
                }

                // The first property named SubmitURL in any casing is updated. When none exists a
                // new one is appended, so the value ends up present either way.
                for (Int32 i = 0; i < pHotKeyHandler.HandlerPropertyList.Count; i++)
                {
                    if (pHotKeyHandler.HandlerPropertyList[i].Name.ToLower() == "SubmitURL".ToLower())
                    {
                        pHotKeyHandlerProperty = pHotKeyHandler.HandlerPropertyList[i];
                        break;
                    }
                }

                if (pHotKeyHandlerProperty != null)
                {
                    pHotKeyHandlerProperty.value = szCustomSubmitSR;
                }
                else
                {
                    pHotKeyHandlerProperty = new HandlerProperty();

                    pHotKeyHandlerProperty.Name = "SubmitURL";
                    pHotKeyHandlerProperty.value = szCustomSubmitSR;

                    pHotKeyHandler.HandlerPropertyList.Add(pHotKeyHandlerProperty);
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));

                bRc = false;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;
        }
        #endregion

        #region CopyNewAgentFiles
        /// <summary>
        /// Runs the base copy, then records the current agent folder and this process's id in
        /// Configuration\OldAgentPath.txt under the new agent folder. For example, it writes
        /// "C:\Program Files (x86)\Agent" and "4312" on two lines separated by CR LF. The file is
        /// written as UTF-16 with a byte order mark and replaces any earlier one. m_szNewAgentPath
        /// must already be set and the Configuration folder must exist, or WriteAllText throws to
        /// the caller.
        /// </summary>
        public override Boolean CopyNewAgentFiles()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRc = true;

            String szFilePath = null;

            // A failed base copy returns false before the path file is written.
            bRc = base.CopyNewAgentFiles();
            if (bRc == false)
            {
                String.Format("Error: Failed to copy New Agent Files");
                bRc = false;
                goto Exit;
            }

            szFilePath = Path.Combine(m_szNewAgentPath, "Configuration\\OldAgentPath.txt");

            Log4cplus.ERROR_LogMessage(String.Format("Info: File Path = {0}", szFilePath));

            String szBuffer = String.Format(String.Format("{0}\r\n{1}", m_szCurrentAgentPath, System.Diagnostics.Process.GetCurrentProcess().Id));

            Log4cplus.ERROR_LogMessage(String.Format("Info: File Buffer  = {0}", szBuffer));

            File.WriteAllText(szFilePath, szBuffer, Encoding.Unicode);

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRc;

        }
        #endregion
        #endregion

    }
}
