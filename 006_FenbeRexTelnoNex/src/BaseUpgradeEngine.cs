/*
 * Runs the agent upgrade steps shared by every platform variant, with derived classes supplying
 * the platform-specific steps through the abstract members. The constructor picks the 32- or
 * 64-bit package name from the OS. DownloadUpgradePackage fetches that package into the folder
 * given by LocalPath, and ExtractUpdFile unpacks it into a same-named subfolder through the
 * reflected ZipMethod. BackupAgentFiles, StopCurrentAgentService, DeleteAgentFiles and
 * CopyNewAgentFiles then swap the files, and StartAgentService and ResetPatchManagementLastScan
 * finish the job. The steps talk only through the protected path fields, so LocalPath and
 * ZipMethod must be set first, and extraction must run before copying. m_szNewAgentPath is never
 * assigned in this class, so a derived class must set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Reflection;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.TransactionFileHelper;
using FenbeRex.BelveRex;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace FenbeRex.TelnoNex
{
    /// <summary>
    /// Holds the state shared by the upgrade steps. The public steps return a bool instead of
    /// throwing and log their own failures, so a caller must check each result before going on to
    /// the next step.
    /// </summary>
    abstract class BaseUpgradeEngine
    {
        #region GlobalVariable

        //Networking parameters
        protected NetworkParameters m_pFenbeRexServerNetworkParameters;
        /// <summary>
        /// Relay settings copied into the new configuration by ApplyCommunicationValues, but only
        /// when both the URL and m_szRDSName are non-empty.
        /// </summary>
        protected NetworkParameters m_pFenbeRexRdsNetworkParameters;
        protected string m_szRDSName;
        protected int m_iPollingTime;

        /// <summary>
        /// Passed to the download command; DownloadUpgradePackage raises any value below 300000,
        /// including zero or a negative value, to 300000 before use.
        /// </summary>
        protected int m_iDownloadFileTimeOut;
        protected bool m_bIs64os;
        /// <summary>
        /// Either "upd_x64.zip" or "upd_x86.zip", chosen in the constructor. It is the file
        /// requested from the server, the name saved under m_szLocalPath, and, without its
        /// extension, the name of the extraction folder.
        /// </summary>
        protected string m_szUpgradePackageFileName;
        /// <summary>
        /// Set by ExtractUpdFile to m_szLocalPath joined with the package name without ".zip".
        /// CopyAgentFiles and CopyRemoteControlFiles read from it, so extraction has to run before
        /// copying.
        /// </summary>
        protected string m_szUpgradePackageFolderPath;
        protected string m_szPatchManagementPackageFileName;
        protected string m_szPatchManagementPackageSubFolderPath;
        /// <summary>
        /// Working folder that receives the downloaded package, its extraction folder and the
        /// "Backup" folder. It is set only through the LocalPath property.
        /// </summary>
        protected string m_szLocalPath;
        protected string m_szCurrentAgentPath;
        /// <summary>
        /// Set by BackupAgentFiles to m_szLocalPath joined with "Backup".
        /// </summary>
        protected string m_szCurrentAgentBackUpPath;
        /// <summary>
        /// Destination of the new agent files. It is read by DeleteAgentFiles(true),
        /// CopyAgentFiles, CopyRemoteControlFiles and ResetPatchManagementLastScan, and a derived
        /// class must assign it.
        /// </summary>
        protected string m_szNewAgentPath;
        /// <summary>
        /// Configuration that ApplyCommunicationValues and BuildConfigDictionary work on. Both
        /// dereference it without a null check, so it must be loaded before either is called.
        /// </summary>
        protected AgentConfig m_pNewAgentConfig;
        /// <summary>
        /// Names of the eAgentSubProcesses enum members. They are used as process names when
        /// stopping services and killing leftover processes.
        /// </summary>
        protected string[] m_AgentSubProcessesList;
        protected Dictionary<string, DeviceConfig> m_DevicesDictionary;
        protected Dictionary<string, HandlerConfig> m_HandlerDictionary;
        /// <summary>
        /// Static extraction method invoked with a null target and two string arguments, the zip
        /// path and the destination folder. It must return a bool, because ExtractUpdFile casts the
        /// result.
        /// </summary>
        protected MethodInfo m_pZipMethod;

        /// <summary>
        /// Created in the constructor and used only by DeleteRegistryUsingUtilities.
        /// </summary>
        FenbeRex.BelveRex.DeleteRegistryUtilities m_pDeleteRegistryUtilitiesInstance;
        #endregion

        #region AbstractFunction

        /// <summary>
        /// Platform-specific steps supplied by derived classes. Nothing in this class calls them,
        /// so the caller sequences them together with the public steps below.
        /// </summary>
        public abstract bool ReadCommunicationValues();
        public abstract bool BackupCustomerScripts();
        public abstract bool BackupCustomIcon();
        public abstract bool SetNewAgentInstallPath();
        public abstract bool BuildConfigurationFile(string a_szNewXmlConfigurationFilePath,string a_valueOfFieldAgentStartupProperty);
        public abstract bool RedirectServicePath();
        public abstract bool RestoreBackupFiles();
        public abstract bool RestoreServicePath();
        public abstract bool CleanAddRemoveProgramsFromRegistry();
        public abstract bool ImportAgentSetting(ref string a_ConfigAcount,ref string a_ConfigSerial, ref string a_ConfigServerURL,
                                                ref string a_ConfigProxyServer, ref int a_iProxyPort, ref int a_ConfigHotKey,
                                                ref int a_ConfigInterval, ref int a_ConfigLogLevel, 
                                                ref string a_ConfigSubmitSrshortcut, ref bool a_ConfigAllowRemoteControl,
                                                ref bool a_ConfigAllowSubmitSR,ref bool a_ConfigConfirmRC,
                                                ref bool a_ConfigEnableFenbeRexPS, ref bool a_ConfigFirstTime, 
                                                ref bool a_ConfigRandomMachineID,ref string a_RelayCacheFolder, 
                                                ref string a_szCustomIconePath);
        public abstract void CleanUpUpgrade();
        #endregion

        #region Ctor

        /// <summary>
        /// Sets the OS-dependent package name and the sub-process list, so both are ready before
        /// any step runs. For example, on a 64-bit OS the package is "upd_x64.zip" and it extracts
        /// to the folder "upd_x64".
        /// </summary>
        public BaseUpgradeEngine()
        {
            m_bIs64os = Wow64Utilities.IsRuningIn64OS();

            if (m_bIs64os)
            {
                m_szUpgradePackageFileName = "upd_x64.zip";
            }
            else
            {
                m_szUpgradePackageFileName = "upd_x86.zip";
            }
            
            // Enum member names are used directly as process names, so each member of
            // eAgentSubProcesses has to match a process name exactly as
            // ServiceControlNetInterface.KillProcessList expects it.
            m_AgentSubProcessesList = Enum.GetNames(typeof(eAgentSubProcesses));
            m_pDeleteRegistryUtilitiesInstance = new DeleteRegistryUtilities();
        }

        #endregion

        #region Property

        /// <summary>
        /// Write-only. It must be set before DownloadUpgradePackage, ExtractUpdFile or
        /// BackupAgentFiles, since all three combine paths with it.
        /// </summary>
        public string LocalPath
        {
            set
            {
                m_szLocalPath = value;
            }
        }


        /// <summary>
        /// Write-only. If it is never set, ExtractUpdFile hits a null reference, which its catch
        /// turns into a false result.
        /// </summary>
        public MethodInfo ZipMethod
        {
            set
            {
                m_pZipMethod = value;
            }
        }

        /// <summary>
        /// Folder of the installed agent. It is the source for BackupAgentFiles, the source of the
        /// current configuration in DownloadUpgradePackage, and the target of
        /// DeleteAgentFiles(false).
        /// </summary>
        public string CurrentAgentPath
        {
            get
            {
                return m_szCurrentAgentPath;
            }
            set
            {
                m_szCurrentAgentPath = value;
            }
        }
        #endregion

        #region PreUpgrade
        /// <summary>
        /// Kills every process named in m_AgentSubProcessesList and returns the Error from that
        /// call unchanged, so the caller decides how to treat a failure.
        /// </summary>
        protected Error KillSubProcesses()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = ServiceControlNetInterface.KillProcessList(m_AgentSubProcessesList);

            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// Writes the communication values into the new agent configuration. The relay is carried
        /// over only as a pair: if either the URL or the name is empty, both are cleared to an
        /// empty name and a fresh NetworkParameters, so a half-set relay is never written. The
        /// server parameters and polling time are always copied. It always returns true, and a null
        /// m_pFenbeRexRdsNetworkParameters throws, since nothing here catches it.
        /// </summary>
        protected bool ApplyCommunicationValues()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;

            if (!String.IsNullOrEmpty(m_pFenbeRexRdsNetworkParameters.URL) &&
                !String.IsNullOrEmpty(m_szRDSName))
            {
                m_pNewAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName = m_szRDSName;
                m_pNewAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters = m_pFenbeRexRdsNetworkParameters;
            }
            else
            {

                m_pNewAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName = String.Empty;
                m_pNewAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters = new NetworkParameters();
            }


            m_pNewAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters = m_pFenbeRexServerNetworkParameters;
            m_pNewAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.PollingTime = m_iPollingTime;

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Replaces the caller's dictionary with a new one keyed by each property's Name exactly as
        /// stored, so case matters. Two properties with the same name make Dictionary.Add throw,
        /// and nothing here catches that.
        /// </summary>
        protected void BuildPropertyDictionary(HandlerConfig a_pHandler, ref Dictionary<string, HandlerProperty> a_pHandlerPropertys)
        {

            Log4cplus.DEBUG_LogMessage("Enter");

            a_pHandlerPropertys = new Dictionary<string, HandlerProperty>();
            foreach (HandlerProperty pHandlerProperty in a_pHandler.HandlerPropertyList)
            {
                a_pHandlerPropertys.Add(pHandlerProperty.Name, pHandlerProperty);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// Rebuilds both lookup tables from m_pNewAgentConfig, discarding any earlier contents.
        /// Device or handler names must be unique, because a duplicate makes Add throw out of this
        /// method.
        /// </summary>
        protected void BuildConfigDictionary()
        {

            Log4cplus.DEBUG_LogMessage("Enter");

            m_DevicesDictionary = new Dictionary<string, DeviceConfig>();
            m_HandlerDictionary = new Dictionary<string, HandlerConfig>();
            foreach (DeviceConfig pConfig in m_pNewAgentConfig.Devices)
            {
                m_DevicesDictionary.Add(pConfig.Name, pConfig);
            }

            foreach (HandlerConfig pHanlder in m_pNewAgentConfig.Handlers)
            {
                m_HandlerDictionary.Add(pHanlder.Name, pHanlder);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion
       
        #region DownloadUpgradePackage
        // accept the server certificate only when the platform validation reported no errors;
        // the file checksum is tested later in addition.
        protected bool ValidateRemoteCertificate(object sender, X509Certificate cert,
                                                    X509Chain chain, SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Downloads the package to m_szLocalPath\&lt;package name&gt;. The retry count comes from
        /// the current agent's configuration, and a failed download is recorded in that
        /// configuration as a failed startup test. It returns false on a failed download or an
        /// exception. Failing to write the startup property is only logged and does not change the
        /// result.
        /// </summary>
        public bool DownloadUpgradePackage()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            bool bResult = true;
            TransactionFileCommand pTransactionFileCommand;
            string szLocalFullPath = null;
            AutoResetEvent pAutoEvent = null;
            bool bEnableFlippingMechanism = true;

            string szTestUrl = null;
            string szActionDescription = null;
            string szCurrentAgentConfigurationFileFullPath = null;
            AgentConfig pCurrentAgentConfig = null;

            try
            {
                szLocalFullPath = Path.Combine(m_szLocalPath, m_szUpgradePackageFileName);
                pTransactionFileCommand = new TransactionFileCommand();

                // Both checks end at the same floor, and only the log text differs. For example, 0
                // is reported as invalid and 120000 as too short, and each becomes 300000, while
                // 600000 is kept.
                if (m_iDownloadFileTimeOut <= 0)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Warning: The download file timeout are invalid, Using default value: {0}", 300000));
                    m_iDownloadFileTimeOut = 300000;
                }

                if (m_iDownloadFileTimeOut < 300000)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Warning: The download file timeout are to short , Using default value: {0}", 300000));
                    m_iDownloadFileTimeOut = 300000;
                }

                // validate the server certificate; the file checksum is tested on the agent as well.
                ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateRemoteCertificate); 

                ManagedToolLib.SetSecurityProtocol();

                //Setting local network parameter value
                pTransactionFileCommand.FenbeRexServerNetworkParameters = m_pFenbeRexServerNetworkParameters;
                pTransactionFileCommand.FenbeRexRdsNetworkParameters = m_pFenbeRexRdsNetworkParameters;

                pTransactionFileCommand.FileName = m_szUpgradePackageFileName;
                pTransactionFileCommand.TargetPath = szLocalFullPath;
                pTransactionFileCommand.DownloadFileTimeOut = m_iDownloadFileTimeOut;
                // The flag is always true here, since bEnableFlippingMechanism is never changed in
                // this method.
                pTransactionFileCommand.UseFlippingMechanism = bEnableFlippingMechanism;
                pTransactionFileCommand.ActionType = TransactionFileCommand.eActionType.DownloadFile;

                //get DownloadFileRetries from agent config
                szCurrentAgentConfigurationFileFullPath = Path.Combine(m_szCurrentAgentPath, "Configuration\\AgentConfigurationFile.xml");
                pCurrentAgentConfig = new AgentConfig();
                pError = pCurrentAgentConfig.LoadConf(szCurrentAgentConfigurationFileFullPath);

                // If the current configuration cannot be loaded, the download is tried once, and
                // pCurrentAgentConfig is cleared so the failure branch below will not try to write
                // to that file.
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to load agent config file {0}\n The file {1} will be downloaded once", pError.FenbeRexErrorDescription, szLocalFullPath));
                    pTransactionFileCommand.DownloadFileRetries = 1;
                    pCurrentAgentConfig = null;
                }
                else
                {
                    pTransactionFileCommand.DownloadFileRetries = pCurrentAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileRetries;
                }
              

                // The manager is handed an AutoResetEvent and the command, and its returned Error
                // decides success.
                ITransactionFileInterface pTransactionFileInterface= CSingleton<TransactionFileFactory>.CreateInstance().CreateInstance();
                pAutoEvent = new AutoResetEvent(false);

                pError = pTransactionFileInterface.TransactionFileManager(pAutoEvent, pTransactionFileCommand);

                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to download file {0}", m_szUpgradePackageFileName));
                    bResult = false;

                    szActionDescription = "Upgrade Agent";
                    
                    // A checksum failure gets its own message saying the file was deleted; any
                    // other error carries the interface's own description.
                    if (pError.FenbeRexError == eSAEnumerationsError.SAHW_ERR_SHA256)
                    {
                        szTestUrl = String.Format("{0} failed - {1} failed SHA256 checksum test - file deleted.", szActionDescription, m_szUpgradePackageFileName);
                    }
                    else
                    {
                        szTestUrl = String.Format("{0} failed - {1}", szActionDescription, pError.FenbeRexErrorDescription);
                    }

                    if (pCurrentAgentConfig != null)
                    {
                        // Writes TestOk = "false" together with the message into the current
                        // agent's configuration file.
                        pError = ConfigurationHelper.SetAgentStartupProperty(pCurrentAgentConfig,
                                                                              szCurrentAgentConfigurationFileFullPath,
                                                                              eAgentStartupProperty.TestOk.ToString(),
                                                                              Boolean.FalseString.ToLower(), szTestUrl);
                        if (pError.Success)
                        {
                            Log4cplus.INFO_LogMessage(String.Format("Successfully set agent startup property, the message is: {0}", szTestUrl));
                        }
                        else
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("failure to set agent startup property, the message is: {0}", szTestUrl));
                        }
                    }
                    else
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to load agent config file {0}", pError.FenbeRexErrorDescription));
                    }
                }

            }
            catch (Exception ex)
            {
                // Marshal.GetLastWin32Error may be unrelated to the managed exception; it is
                // logged next to the exception message.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bResult = false;
            }
           
            Log4cplus.DEBUG_LogMessage("Leave");

            return bResult;
        }
        #endregion

        #region ExtractUpgradePackage
        /// <summary>
        /// Wraps ExtractUpdFile, adding a log entry on failure and a catch for anything that
        /// escapes it.
        /// </summary>
        public bool ExtractUpgradePackage()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            
            try
            {
                bResult = ExtractUpdFile();

                if (!bResult)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to Extract upd.zip file"));
                    bResult = false;
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bResult = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        protected bool ExtractUpdFile()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            string szUpdPackageFullPath = null;
           
            try
            {
                szUpdPackageFullPath = Path.Combine(m_szLocalPath, m_szUpgradePackageFileName);
                m_szUpgradePackageFolderPath = Path.Combine(m_szLocalPath, Path.GetFileNameWithoutExtension(m_szUpgradePackageFileName));

                // An existing folder is reset by deleting only its top-level files; its subfolders
                // and their files stay in place. A file that cannot be deleted throws, and the
                // catch below turns that into false.
                if (!Directory.Exists(m_szUpgradePackageFolderPath))
                {
                    Directory.CreateDirectory(m_szUpgradePackageFolderPath);
                }
                else
                {
                    // reset upgrade folder
                    string[] szFilesNameList = Directory.GetFiles(m_szUpgradePackageFolderPath);

                    if (szFilesNameList != null && szFilesNameList.Length > 0)
                    {
                        foreach (string deleteFile in szFilesNameList)
                        {
                            File.Delete(deleteFile);
                        }
                    }
                }

                object[] oParametersList = new object[2];
                oParametersList[0] = szUpdPackageFullPath;
                oParametersList[1] = m_szUpgradePackageFolderPath;
                
                // A null return or a non-bool return makes the cast throw, and that also ends in
                // the catch as false.
                bResult = (bool)m_pZipMethod.Invoke(null, oParametersList);

                if (!bResult)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error can not extract upgrade package file {0}", szUpdPackageFullPath));
                    bResult = false;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        #endregion

        #region BackupAgentFiles

        /// <summary>
        /// Copies only the top-level files of m_szCurrentAgentPath into m_szLocalPath\Backup,
        /// overwriting earlier backups; subfolders are not backed up. A file that fails to copy is
        /// logged and skipped so the rest are still tried, but any such failure makes the result
        /// false.
        /// </summary>
        public virtual bool BackupAgentFiles()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            string destFileName = null;
            bool bGotErrors = false;
            
            try
            {
                m_szCurrentAgentBackUpPath = Path.Combine(m_szLocalPath, "Backup");

                if (!Directory.Exists(m_szCurrentAgentBackUpPath))
                {
                    Log4cplus.INFO_LogMessage(String.Format("Create folder: {0}",m_szCurrentAgentBackUpPath));
                    Directory.CreateDirectory(m_szCurrentAgentBackUpPath);
                }

                // A missing or unreadable agent folder throws here and is caught by the outer
                // handler, which returns false without copying anything.
                string[] szFilesNameList = Directory.GetFiles(m_szCurrentAgentPath);

                foreach (string sourceFileFullName in szFilesNameList)
                {
                    destFileName = Path.Combine(m_szCurrentAgentBackUpPath, Path.GetFileName(sourceFileFullName));
                    
                    try
                    {
                        File.Copy(sourceFileFullName, destFileName, true);
                    }
                    catch (Exception ex)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Exception: occured when try to copy file {0},  System error code {1}, System Description {2}", sourceFileFullName, Marshal.GetLastWin32Error(), ex.Message));
                        bGotErrors = true;
                    }

                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bResult = false;
                bGotErrors = true;
            }

            if (bGotErrors)
            {
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        #endregion

        #region StopCurrentAgentService
        /// <summary>
        /// Stops the agent service and the remote control service, waits, kills leftover
        /// sub-processes, and then uninstalls the remote control service. Failures to stop or
        /// uninstall are logged as warnings and cleared. The returned value therefore reflects only
        /// the kill step, or an exception.
        /// </summary>
        public bool StopCurrentAgentService()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = null;
            string[] remoteControlProccesNames = m_AgentSubProcessesList;
            
            try
            {
                pError = new Error();

                // The sub-process list is passed with each stop request, together with the flag
                // set to true.
                pError = ServiceControlNetInterface.StopService("FenbeRexAgent", true, remoteControlProccesNames);

                if (!pError.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("the service {0} was not stop gracefully.", "FenbeRexAgent"));
                    pError.Reset();
                }

                pError = ServiceControlNetInterface.StopService("FenbeRexRCC Remote", true, remoteControlProccesNames);

                if (!pError.Success)
                {
                    Log4cplus.WARN_LogMessage(String.Format("the service {0} was not stop gracefully.", "FenbeRexRCC Remote"));
                    pError.Reset();
                }

                //wait to let the service to stop clean
                Thread.Sleep(5000);

                // A failed kill skips the uninstall, so the remote control service stays
                // registered, and the method returns false.
                pError = KillSubProcesses();

                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to kill agent processes"));
                }
				else
				{
					pError = ExternalCallServiceControlInterface.Uninstall("FenbeRexRCC Remote");

					if (!pError.Success)
					{
						Log4cplus.WARN_LogMessage(String.Format("the service {0} was not delete", "FenbeRexRCC Remote"));
						pError.Reset();
					}
				}
            }
            catch (Exception ex)
            {

                pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError.Success;
        }
        #endregion

        #region DeleteAgentFiles

        /// <summary>
        /// Clears files from the current agent folder, or from m_szNewAgentPath when a_bUseNewPath
        /// is true. A null or empty path returns true without deleting anything. Only the top-level
        /// files of the agent folder and of its ModularComponents\RemoteControl subfolder are
        /// removed; other subfolders and the folders themselves remain.
        /// </summary>
        public virtual bool DeleteAgentFiles(bool a_bUseNewPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;

            string szFolderPath = null;
            string szAgentPath = null;

            if (!a_bUseNewPath)
            {
                szAgentPath = m_szCurrentAgentPath;
            }
            else
            {
                szAgentPath = m_szNewAgentPath;
            }

            //Skip if empty
            if (String.IsNullOrEmpty(szAgentPath))
            {
                return bResult;
            }

            if (!DeleteFilesInFolder(szAgentPath))
            {
                Log4cplus.ERROR_LogMessage(String.Format("Failed to delete files in folder {0}", szAgentPath));
                bResult = false;
            }

            szFolderPath = Path.Combine(szAgentPath, "ModularComponents\\RemoteControl");

            // The second folder is still tried when the first one failed, and either failure makes
            // the result false.
            if (!DeleteFilesInFolder(szFolderPath))
            {
                Log4cplus.ERROR_LogMessage(String.Format("Failed to delete files in folder {0}", szAgentPath));
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }


        /// <summary>
        /// Deletes every top-level file in a_FolderPath, going on past files that fail. A missing
        /// folder or a folder with no files counts as success. The result is whatever success state
        /// the Error object has after any SetError calls, so one failed file is enough to report
        /// failure. Directory.GetFiles itself is outside the try, so an unreadable folder throws to
        /// the caller.
        /// </summary>
        public virtual bool DeleteFilesInFolder(String a_FolderPath)
        {
            Error pError = new Error();
            String[] fileList = null;

            // Proceed only if the folder exist
            if (!Directory.Exists(a_FolderPath))
            {
                Log4cplus.INFO_LogMessage(String.Format("The Folder {0} not exists", a_FolderPath));
                return pError.Success;
            }

            // Get files in dierctory
            fileList = Directory.GetFiles(a_FolderPath);

            if (fileList == null || fileList.Length == 0)
            {
                Log4cplus.INFO_LogMessage(String.Format("The Folder {0} have no files",a_FolderPath));
                return pError.Success;
            }

            Log4cplus.INFO_LogMessage(String.Format("The Folder {0} have {1} files", a_FolderPath, fileList.Length));

            // Delete all files
            foreach (String file in fileList)
            {
                try
                {
                    File.Delete(file);
                }
                catch (System.Exception ex)
                {
                    pError.SetError(ex);
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                }
            }

            return pError.Success;
        }
        #endregion

        #region CopyNewAgentFiles

        /// <summary>
        /// Wraps CopyAgentFiles, adding a log entry on failure and a catch for anything that
        /// escapes it.
        /// </summary>
        public virtual bool CopyNewAgentFiles()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;

            try
            {
                bResult = CopyAgentFiles();

                if (!bResult)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to copy agent files"));
                    bResult = false;
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bResult = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Builds the new agent folder layout, then copies the extracted package into it. The steps
        /// are: top-level files, then the remote control module, then the scripts if the package
        /// has a Scripts folder. An exception at any step stops all later copies, and the method
        /// returns false. Existing files at the destination are overwritten.
        /// </summary>
        protected bool CopyAgentFiles()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
                        
            Error pError = new Error();
            string szNewAgentConfigurationFolderPath = null;
            string szNewScriptsFolderPath = null;
           
            string szUpgradePathFolderPath = null;
            string szUpgradeScriptsFolderPath = null;

            string szDestFileName = null;

            try
            {
                // Create directory if needed
                if (!Directory.Exists(m_szNewAgentPath))
                {
                    Directory.CreateDirectory(m_szNewAgentPath);
                }

                szNewAgentConfigurationFolderPath = Path.Combine(m_szNewAgentPath,  "Configuration");
                if (!Directory.Exists(szNewAgentConfigurationFolderPath))
                {
                    Directory.CreateDirectory(szNewAgentConfigurationFolderPath);
                }

                szNewScriptsFolderPath = Path.Combine(m_szNewAgentPath,  "Scripts");
                if (!Directory.Exists(szNewScriptsFolderPath))
                {
                    Directory.CreateDirectory(szNewScriptsFolderPath);
                }

                szUpgradePathFolderPath = m_szUpgradePackageFolderPath;
                
                // Copy all upgrade files 
                string[] szFilesNameList = Directory.GetFiles(szUpgradePathFolderPath);

                foreach (string sourceFileFullName in szFilesNameList)
                {
                    szDestFileName = Path.GetFileName(sourceFileFullName);
                    
                    // The configuration file is matched without regard to case and always lands as
                    // Configuration\AgentConfigurationFile.xml. Every other top-level file goes
                    // straight into m_szNewAgentPath.
                    if ( szDestFileName.ToLower() == "AgentConfigurationFile.xml".ToLower() )
                    {
                        szDestFileName = Path.Combine(szNewAgentConfigurationFolderPath, "AgentConfigurationFile.xml");
                    }
                    else
                    {
                        szDestFileName = Path.Combine(m_szNewAgentPath, szDestFileName);
                    }

                    File.Copy(sourceFileFullName, szDestFileName, true);
                }

                //copy remote control module files
                CopyRemoteControlFiles();
                

                szUpgradeScriptsFolderPath = Path.Combine(szUpgradePathFolderPath, "Scripts");

                // A package without Scripts is still a success, and the Scripts folder created
                // above is left empty.
                if ( !Directory.Exists(szUpgradeScriptsFolderPath))
                {
                    return pError.Success;
                }


                // Copy all upgrade scripts files 
                szFilesNameList = Directory.GetFiles(szUpgradeScriptsFolderPath);

                foreach (string sourceFileFullName in szFilesNameList)
                {
                    szDestFileName = Path.GetFileName(sourceFileFullName);
                    szDestFileName = Path.Combine(szNewScriptsFolderPath, szDestFileName);


                    File.Copy(sourceFileFullName, szDestFileName, true);
                }

            }
            catch (Exception ex)
            {
                pError.SetError(ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError.Success;
        }

        /// <summary>
        /// Copies the top-level files of the package's RemoteControl module into the same relative
        /// folder under m_szNewAgentPath, creating the destination if needed. It has no try block,
        /// so any I/O error goes to the caller.
        /// </summary>
        protected void CopyRemoteControlFiles()
        {
            string szNewRemotecontrolModulePath = null;
            string szUpgradeRemotecontrolModulePath = null;

            string szDestFileName = null;

            //copy remote control files
            szNewRemotecontrolModulePath = Path.Combine(m_szNewAgentPath, "ModularComponents\\RemoteControl");
            szUpgradeRemotecontrolModulePath = Path.Combine(m_szUpgradePackageFolderPath, "ModularComponents\\RemoteControl");

            if (!Directory.Exists(szNewRemotecontrolModulePath))
            {
                Directory.CreateDirectory(szNewRemotecontrolModulePath);
            }
            string[] szFilesNameList = Directory.GetFiles(szUpgradeRemotecontrolModulePath);

            foreach (string sourceFileFullName in szFilesNameList)
            {
                szDestFileName = Path.GetFileName(sourceFileFullName);
                szDestFileName = Path.Combine(szNewRemotecontrolModulePath, szDestFileName);


                File.Copy(sourceFileFullName, szDestFileName, true);
            }
        }
        #endregion

        #region StartAgentService

        /// <summary>
        /// Starts the agent service and, after a fixed wait, checks that an agent process is
        /// running. The process is "FenbeRexSM" when a_bStartNetAgent is true and "IliAS"
        /// otherwise. It returns false if the service does not start, if no matching process is
        /// found, or if an exception occurs.
        /// </summary>
        public bool StartAgentService(bool a_bStartNetAgent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            Process pAgentProcess = null;
            string szProcessName = null;
            string szProcessNameWithoutExtension = null;

            try
            {
                //start agent sevice
                if (!ServiceControlNetInterface.StartService("FenbeRexAgent"))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error can not start the Service {0}", "FenbeRexAgent"));
                    bResult = false;
                    goto Leave;
                }

                // The pause gives the service time to launch its process before the process list
                // is read; a process that starts later than this is reported as missing.
                Thread.Sleep(5000);
                //set process name
                if (a_bStartNetAgent)
                {
                    szProcessName = "FenbeRexSM.exe".ToLower();
                }
                else
                {
                    szProcessName = "IliAS.exe".ToLower();
                }

                // Process.ProcessName has no ".exe", so the name is compared without its
                // extension.
                szProcessNameWithoutExtension = Path.GetFileNameWithoutExtension(szProcessName);

                Process[] aProcceseInSystem = Process.GetProcesses();

                foreach (Process process in aProcceseInSystem)
                {
                    // The match is a case-insensitive substring of the process name, so any
                    // process whose name contains "fenberexsm" or "ilias" counts; the last match
                    // wins.
                    if (process.ProcessName.ToLower().IndexOf(szProcessNameWithoutExtension) != -1)
                    {
                        pAgentProcess = process;
                    }
                }

                if (pAgentProcess == null)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error can find the service processes running"));
                    bResult = false;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bResult = false;
            }

            Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }
        #endregion

        #region DeleteRegistryUsingUtilities

        /// <summary>
        /// Deletes one registry key through the utilities instance, with a_is32RegPath passed
        /// through unchanged. It returns false if the instance is missing or if DeleteRegKey
        /// reports failure.
        /// </summary>
        protected bool DeleteRegistryUsingUtilities(String a_szRegPath,bool a_is32RegPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;

            if (m_pDeleteRegistryUtilitiesInstance == null)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Can not found {0} assembly", "UnInstallAgentUtilities.exe"));
                bResult = false;
                goto Leave;
            }

            bResult = m_pDeleteRegistryUtilitiesInstance.DeleteRegKey(a_szRegPath, a_is32RegPath);


            if (!bResult)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to delete registry path {0}", a_szRegPath));
                bResult = false;
            }
        Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }
        #endregion

        #region PostUpgrade

        /// <summary>
        /// Clears LastPatchScanTime on the PatchManagementHandler in the new agent's configuration
        /// and writes the file back. It adds the property if it is absent. The method returns false
        /// if the file cannot be loaded or flushed, or if the handler or its properties cannot be
        /// read.
        /// </summary>
        public bool ResetPatchManagementLastScan()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            bool bResult = true;
            AgentConfig pNewAgentConfig = null;
            string szNewConfigurationFileFullPath = null;
            HandlerConfig pHandler = null;
            Dictionary<string, HandlerProperty> pHandlerProperties = null;
            HandlerProperty pHandlerProperty = null;
            try
            {

                pNewAgentConfig = new AgentConfig();
                szNewConfigurationFileFullPath = Path.Combine(m_szNewAgentPath, "Configuration\\AgentConfigurationFile.xml");

                if (!pNewAgentConfig.LoadConf(szNewConfigurationFileFullPath).Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to load conf file {0}", szNewConfigurationFileFullPath));
                    bResult = false;
                    goto Leave;
                }

                pHandler = ConfigurationHelper.FindHandler("PatchManagementHandler", pNewAgentConfig);

                if (pHandler == null)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to find handler {0}", "PatchManagementHandler"));
                    bResult = false;
                    goto Leave;
                }

                if (!ConfigurationHelper.ReadHandlerProperties(ref pHandler, ref pHandlerProperties).Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read handler properties {0}", "PatchManagementHandler"));
                    bResult = false;
                    goto Leave;
                }

                // The lookup uses the lowercase name, so it depends on ReadHandlerProperties
                // keying its dictionary by lowercase names. A property stored under a different
                // case would not be found here, and a second entry would be added.
                if (pHandlerProperties.ContainsKey("LastPatchScanTime".ToLower()))
                {
                    pHandlerProperty = pHandlerProperties["LastPatchScanTime".ToLower()];
                }
                else
                {
                    pHandlerProperty = new HandlerProperty();
                    pHandlerProperty.Name = "LastPatchScanTime";
                    pHandler.HandlerPropertyList.Add(pHandlerProperty);

                }

                // An empty value is written both for an existing property and for a newly added
                // one, because both paths lead here.
                pHandlerProperty.value = String.Empty;

                if (!pNewAgentConfig.FlushConfig(szNewConfigurationFileFullPath).Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to flush conf file {0}", szNewConfigurationFileFullPath));
                    bResult = false;
                    goto Leave;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bResult = false;
            }
        Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }
        #endregion

        #region Util Function


        /// <summary>
        /// Removes a file, falling back to a delete at reboot when an immediate delete fails.
        /// File.Delete does not throw for a missing file, so a missing file counts as success. On a
        /// failed delete the file is renamed, and the new name is scheduled for removal. The result
        /// is then the result of that scheduling, so a locked file that was renamed and scheduled
        /// returns true.
        /// </summary>
        protected bool DeleteFile(String a_szFileName)
        {

           

            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            string szNewFileName = null;
            try
            {
                // Direct try to delete the file
                try
                {
                    File.Delete(a_szFileName);
                }
                catch (System.Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Exception occurred  when try to delete file {0},System Error {1}, System Description {2}", a_szFileName, Marshal.GetLastWin32Error(), ex.Message));
                    bResult = false;
                }


                // If we got here it mean we are failed to delete the file (file is in use)
                if (bResult == true)
                {
                    goto leave;
                }

                // Rename the file
                szNewFileName = a_szFileName;
                // For example, "C:\Agent\core.dll" becomes "C:\Agent\core.dll_001.tmp". This frees
                // the original name while the renamed file waits for removal.
                szNewFileName += "_001.tmp";

                try
                {
                    // File.Move throws if the destination already exists, for example a ".tmp"
                    // left by an earlier run that has not rebooted yet. The method then returns
                    // false, and the file is left under its original name.
                    File.Move(a_szFileName, szNewFileName);
                }
                catch (System.Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Exception occurred  when try to rename file {0},System Error {1}, System Description {2}", a_szFileName, Marshal.GetLastWin32Error(), ex.Message));
                    bResult = false;
                    goto leave;
                }

                // Mark file for delete
                bResult = ExternCalls.MoveFileEx(szNewFileName, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);

                if (!bResult)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to mark file for deletion {0}", szNewFileName));
                }

                leave:;
               
            }
            catch (System.Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception occurred ,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage(String.Format("Leave"));
            return bResult;
        }
        #endregion
    }
}
