using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Cryptography;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.AgentConfiguration;

using FenbeRex.BelveRex;

using FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.CredentialProviders
{
    class CredentialProvidersHandler : Handler, IDisposable
    {
        #region CONSTS

        protected const string CREDENTIAL_PROVIDERS_GUID = "guid";
        protected const string CREDENTIAL_PROVIDERS_DLL_FILE_NAME = "credentialproviderlibraryfilename";
        protected const string CREDENTIAL_PROVIDERS_INI_FILE_NAME = "FenbeRexUnlckRstPasswd.ini";

        #endregion

        #region MEMBERS

        protected bool m_bIsInstall;
        protected string m_CredentialProvidersGuid;
        protected string m_szCredentialProvidersLibraryFileName;
        protected string m_szCurrentInstallMode;

        protected Process m_oLogonUIProcess;
        protected FileSystemWatcher m_oFileSystemWatcher;

        protected Thread m_oLogonUIWatcheDog;
        protected bool m_bThreadOnLine;

        protected AutoResetEvent m_StopEvent;
        protected AutoResetEvent m_LogonUIStoppedEvent;
        protected AutoResetEvent m_UninstallCPEvent;
        protected AutoResetEvent m_InstallCPEvent;


        #endregion

        #region Construction

        public CredentialProvidersHandler()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //init handle for wait for event
            m_StopEvent = new AutoResetEvent(false);
            //init handle for notification from watchdog thread
            m_LogonUIStoppedEvent = new AutoResetEvent(false);
            //init handle for install event from parent configuration file
            m_InstallCPEvent = new AutoResetEvent(false);
            //init handle for uninstall event from parent configuration file
            m_UninstallCPEvent = new AutoResetEvent(false);

            Log4cplus.DEBUG_LogMessage("Leave");

        }

        #endregion

        #region Private Helper

        /// <summary>
        /// This helper will read data from cred provider handler configuration and save it
        /// </summary>
        /// <param name="a_oAgentConfig"></param>
        /// <returns></returns>
        protected eSAEnumerationsError ReadCredentialProvidersConfigData(HandlerConfig a_oAgentConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //error enumeration
            eSAEnumerationsError iError = eSAEnumerationsError.SAHW_NO_ERR;
            //string to hold key name
            string szKey = null;

            foreach (HandlerProperty oHandlerProperty in a_oAgentConfig.HandlerPropertyList)
            {
                //get the key name
                szKey = oHandlerProperty.Name.ToLower();

                //switch it
                switch (szKey)
                {
                    case CREDENTIAL_PROVIDERS_GUID:
                        {
                            m_CredentialProvidersGuid = oHandlerProperty.value.ToUpper();
                            break;
                        }

                    case CREDENTIAL_PROVIDERS_DLL_FILE_NAME:
                        {
                            //the absolute path is build with application folder
                            m_szCredentialProvidersLibraryFileName = oHandlerProperty.value;
                            break;
                        }
                        //if install
                    case "installedstate":
                        {
                            m_szCurrentInstallMode = oHandlerProperty.value.ToLower();
                            break;
                        }
                    default:
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error: Unknown property key in credential providers handler :{0}", szKey));
                            break;
                        }
                }
            }
            
            Log4cplus.DEBUG_LogMessage("Leave");
            return iError;
        }

        /// <summary>
        /// this helper will check all the configuration values exist and correct
        /// </summary>
        /// <returns></returns>
        protected eSAEnumerationsError VerifiedCredentialProvidersValues()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError iError = eSAEnumerationsError.SAHW_NO_ERR;
            //hold the file path
            string szFilePath = null;

            //verify we that install mode has legal value
            if (m_szCurrentInstallMode != "install" && m_szCurrentInstallMode != "uninstall")
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error Missing Property {0}", "installedstate"));
                iError = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                goto Exit;
            }

            //verify we have guid name
            if (m_CredentialProvidersGuid == null || m_CredentialProvidersGuid.Length == 0)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error Missing Property {0}", CREDENTIAL_PROVIDERS_GUID));
                iError = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                goto Exit;
            }

            //verify we have DLL name
            if (m_szCredentialProvidersLibraryFileName == null || m_szCredentialProvidersLibraryFileName.Length == 0)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error Missing Property {0}", CREDENTIAL_PROVIDERS_DLL_FILE_NAME));
                iError = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                goto Exit;
            }

            //verify that we have credential providers file in the folder
            szFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), m_szCredentialProvidersLibraryFileName);
            if (!File.Exists(szFilePath))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error The  credential providers DLL not found in agent install Folder: {0}", szFilePath));
                iError = eSAEnumerationsError.SAHW_ERR_CREDENTIAL_PROVIDER_DLL_NOT_FOUND;
                goto Exit;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return iError;

        }
        /// <summary>
        /// This helper will register the source file change in order to capture install/uninstall event
        /// </summary>
        /// <returns></returns>
        protected eSAEnumerationsError RegistrationConfigFileChangeEvent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //return error
            eSAEnumerationsError iError = eSAEnumerationsError.SAHW_NO_ERR;
            //string hold the file path location
            string szFilePathParentDir = null;
            string szFilePathFileName = null;


            // The watcher covers only the agent configuration file itself, in its own folder, and
            // only for last-write changes.
            szFilePathParentDir = AgentConfig.GetFilePath();
            szFilePathFileName = Path.GetFileName(szFilePathParentDir);
            szFilePathParentDir = Path.GetDirectoryName(szFilePathParentDir);

            try
            {
                //init file system watcher
                m_oFileSystemWatcher = new FileSystemWatcher(szFilePathParentDir, szFilePathFileName);
                //set flag to raise notification in case of change
                m_oFileSystemWatcher.EnableRaisingEvents = true;
                //register to last write flag
                m_oFileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
                //register change event
                m_oFileSystemWatcher.Changed += new FileSystemEventHandler(FileSystemWatcherChangedCallBack);
                
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception happened in registration config file change event,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                iError = eSAEnumerationsError.SAHW_ERR_REGISTRATION_CONFIG_FILE_CHANGE_EVENT;
                goto Exit;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return iError;

        }

        /// <summary>
        /// The callback will be called every time a file change will happen in the source file containing the configuration parameters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FileSystemWatcherChangedCallBack(object sender, FileSystemEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = new Error();
            AgentConfig oConfiguration = null;
            //hold the return value
            eSAEnumerationsError iError = eSAEnumerationsError.SAHW_NO_ERR;

            //hold the install/uninstall value from status
            string szCurrentInstallMode = null;
            //hold an indication of load process was success
            bool bLoadSuccess = false;



            try
            {

                //stop the watcher in order to avod loops due to chnages in the file inorder to avoid loops
                m_oFileSystemWatcher.EnableRaisingEvents = false;
                Log4cplus.INFO_LogMessage(String.Format("Set the File System Watcher Enable Raising Events to {0}", m_oFileSystemWatcher.EnableRaisingEvents.ToString()));

                oConfiguration = new AgentConfig();
                //hold the thread a bit, in case the configuration file isn't fully written
                do
                {
                    //sleep half second  
                    System.Threading.Thread.Sleep(500);
                    //reload the configuration file
                    oError = oConfiguration.LoadConf();
                    //verify we succeeded
                    if (!oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to read The configuration file");
                        //set the flag bload in order to repeat the cycele
                        bLoadSuccess = false;
                    }
                    else
                    {
                        //everything ok set the flag to zero and exit 
                        bLoadSuccess = true;
                    }
                } while (!bLoadSuccess);
                
                //read the value of install mode from the configuration file
                oError = ConfigurationHelper.GetPropertiesValue(oConfiguration, "CredentialProviderHandler", "installedstate", ref szCurrentInstallMode);
                //verify that we succeeded
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to read properties value\nHandler name: {0}\nProperties name {1}", "CredentialProviderHandler", "installedstate"));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(String.Format("Read properties value\nHandler name: {0}\nProperties name {1}\nValue: {2}", "CredentialProviderHandler", "installedstate", szCurrentInstallMode));
                    //wait for the thread to be initialized
                    bool bThreadReady = false;
                    // Guards against a change that arrives before Run has signalled it is ready.
                    // Without this check, the install or uninstall event could be set before
                    // anything waits on it, or before the first-time apply.
                    oError = WaitForCPWatchdogThreadToBeReady(ref bThreadReady);

                    if (!oError.Success || bThreadReady == false)
                    {
                        Log4cplus.ERROR_LogMessage("The waiting for the Login ui watch dog thread has been failed");
                    }
                    else
                    {
                        //perform install or uninstall action by evaluating values in configuration file/status
                        bool bForceApply = false;
                        iError = ApplyCredentialProviders(szCurrentInstallMode, oConfiguration, bForceApply);
                        if (iError != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error in apply credential providers in system,Error {0}", Enum.GetName(typeof(eSAEnumerationsError), iError)));
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                oError.SetError(exc);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            finally
            {
                //return start the watcher in order to avod loops due to changes in the file inorder to avoid loops
                m_oFileSystemWatcher.EnableRaisingEvents = true;
                Log4cplus.INFO_LogMessage(String.Format("Set the File System Watcher Enable Raising Events to {0}", m_oFileSystemWatcher.EnableRaisingEvents.ToString()));
            }


            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// This helper will verify if operating system is supported
        /// </summary>
        /// <returns></returns>
        protected eSAEnumerationsError OperatingsystemSupportVerify()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            //return enumeration
            eSAEnumerationsError pEnumeration = eSAEnumerationsError.SAHW_NO_ERR;
            //for collecting os inventory
            UnmanagedInventoryUtilityWrapper oUnmanagedInventoryUtility = null;
            //holding defintion of operatingSystemType
            operatingSystemType osVersion = null;

            Error oError = new Error();

            //read the os version
            oUnmanagedInventoryUtility = CSingleton<UnmanagedInventoryUtilityWrapper>.CreateInstance();
            OSInventory inventory = new OSInventory();

            if (!inventory.BuildOSInventory(oUnmanagedInventoryUtility, ref osVersion).Success)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to build os inventory"));
                pEnumeration = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                goto Exit;
            }

            //verify that we are not running xp or lower
            if (osVersion.osMajorVersion <= 5)
            {
                Log4cplus.ERROR_LogMessage(string.Format("The OS {0} not Support in credential providers", osVersion.osVersionEx));
                pEnumeration = eSAEnumerationsError.SAHW_ERR_OS_NOT_SUPPORTED;
                goto Exit;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return pEnumeration;
        }

        /// <summary>
        /// The credential provider apply helper, this helper will be called from two diffrent places, every time there is a change in the status xml file of
        /// credential provider, and every time when there is a update to server detail ( from agent cfg ini file) in this case we need to update the ini file. 
        /// </summary>
        /// <param name="a_szCurrentInstallMode"></param>
        /// <param name="a_oAgentConfig"></param>
        /// <param name="bFirstRun"></param>
        /// <returns></returns>
        protected eSAEnumerationsError ApplyCredentialProviders(string a_szCurrentInstallMode, AgentConfig a_oAgentConfig,bool bFirstRun)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
           
            //return enumeration
            eSAEnumerationsError pEnumeration = eSAEnumerationsError.SAHW_NO_ERR;

            //if there is disable in agent cfg file in agent disable set it to uninstall mode
            if (a_oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent.ToLower() == "Y".ToLower())
            {
                Log4cplus.WARN_LogMessage("The agent is disable set credential providers to uninstall mode");
                // The stored mode is not changed in this branch. The uninstall branch below stores
                // it, so the LogonUI exit callback then treats the state as uninstall.
                a_szCurrentInstallMode = "uninstall".ToLower();
            }
            else
            {
                //if nothing change in install mode and this is not the first time there is no need to perform any action
                if (((a_szCurrentInstallMode.ToLower() == m_szCurrentInstallMode.ToLower())) && bFirstRun == false)
                {
                    Log4cplus.INFO_LogMessage(String.Format("There is no difference between new XMl Installation mode to running installation mode, current state is {0}", m_szCurrentInstallMode.ToString()));
                    goto Exit;
                }
                //there is differents save the new configuration
                m_szCurrentInstallMode = a_szCurrentInstallMode.ToLower();
            }


            //if required: to install the credential provider
            if (a_szCurrentInstallMode.ToLower() == "install".ToLower())
            {
                //save the new installation mode
                m_szCurrentInstallMode = a_szCurrentInstallMode.ToLower();
                Log4cplus.INFO_LogMessage("Install credential providers");
                //init install event
                m_InstallCPEvent.Set();

            }// if required: to uninstall the credential provider
            else if (a_szCurrentInstallMode.ToLower() == "uninstall".ToLower())
            {
                //save the new installation mode
                m_szCurrentInstallMode = a_szCurrentInstallMode.ToLower();
                //uninstall event
                Log4cplus.INFO_LogMessage("Uninstall credential providers");
                m_UninstallCPEvent.Set();
            }
            //legal installation mode is not supported
            else
            {
                pEnumeration = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                Log4cplus.ERROR_LogMessage(String.Format("Unknown value for the install mode in the configuration file: {0}",a_szCurrentInstallMode));
            }


        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return pEnumeration;
        }

        /// <summary>
        /// Installation function for credential provider
        /// </summary>
        /// <returns></returns>
        protected eSAEnumerationsError InstallCredentialProviders()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError iError = eSAEnumerationsError.SAHW_NO_ERR;

            string szSourePath = null;
            string szTargetPath = null;

            szSourePath = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), m_szCredentialProvidersLibraryFileName);
            // The same file name is used in the agent folder as the source and in the system
            // folder as the target.
            szTargetPath = System.IO.Path.Combine(System.Environment.SystemDirectory, m_szCredentialProvidersLibraryFileName);

            //write credential providers to registry in order to register it
            iError = ApplyCredentialProvidersInRegistry(true);

            if (iError != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error failed to put the credential providers values in the registry, Error: {0}",Enum.GetName(typeof(eSAEnumerationsError),iError)));
            }
            else
            {            
                //write the ini file credential provider needed in order to connect itself to server
                if (!CreateCredentialProvidersINIFile())
                {
                    Log4cplus.ERROR_LogMessage("Error: failed to create ini file in system 32 folder");
                    iError = eSAEnumerationsError.SAHW_ERR_IN_INSTALL_CREDENTIAL_PROVIDER;
                    goto Exit;
                }

                //copy the credential provider library to system32 for releasing files lock
                if (!CopyCredentialProvidersLibrary(szSourePath, szTargetPath))
                {
                    Log4cplus.ERROR_LogMessage("Error: failed to copy credential providers to system 32 path");
                    iError = eSAEnumerationsError.SAHW_ERR_IN_INSTALL_CREDENTIAL_PROVIDER;
                    goto Exit;
                }
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return iError;
        }

        /// <summary>
        /// This function will uninstall the credential providers
        /// </summary>
        protected eSAEnumerationsError UnInstallCredentialProviders()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //return error code
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;


            //uninstall the credential providers
            eError = ApplyCredentialProvidersInRegistry(false);
            if (eError != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error:  Failed to remove the credential providers values from the registry, Error: {0}",Enum.GetName(typeof(eSAEnumerationsError),eError)));
            }
            else
            {
                //try to see if user logon function(LogonUI.exe) is active if it is active we need to wait for logon page to be closed before deleting
                //the occupied files (loaded DLL will be released when client will finish)
                //if it not active we should delete the files and not waint for user
                // see if we can find LogonUI.exe in order to see if we wait for it to end or continue deleting credential provider occupied files
                m_oLogonUIProcess = FindLogonUIProcess();
                if (m_oLogonUIProcess != null)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info, Credential Provider, LogonUi.exe has been found, cannot delete files, waiting to console login for releasing resources"));
                    //register for exit and wait to files be released by OS by user logout/shutdown
                    m_oLogonUIProcess.EnableRaisingEvents = true;
                    m_oLogonUIProcess.Exited += new EventHandler(LogonUiProcessExitedCallback);
                }
                else
                {
                    //delete files in case there is no logonUI process is active
                    //delete ini file
                    if (!DeleteCredentialProvidersFile(CREDENTIAL_PROVIDERS_INI_FILE_NAME))
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to delete credential providers ini file  from system32");
                        eError = eSAEnumerationsError.SAHW_ERR_IN_UNINSTALL_CREDENTIAL_PROVIDER;
                    }
                    //delete library file
                    if (!DeleteCredentialProvidersFile(m_szCredentialProvidersLibraryFileName))
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to delete credential providers library from system32");
                        eError = eSAEnumerationsError.SAHW_ERR_IN_UNINSTALL_CREDENTIAL_PROVIDER;
                    }
                }

            }


            Log4cplus.DEBUG_LogMessage("Leave");

            return eError;

        }

        /// <summary>
        /// This help will delete the credential providers file from system32 path
        /// </summary>
        /// <param name="a_szTargetFileName"></param>
        /// <returns></returns>
        protected bool DeleteCredentialProvidersFile(string a_szTargetFileName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //return value
            bool pbSuccess = true;

            //hold the absolute file file path
            string szSourePathFilePath = string.Empty;
            //holds the absolute target file path
            string szTargetPath = string.Empty;

            //get the system32 folder for the credential providers
            string szSourceFilePath = null;
            szSourceFilePath = System.IO.Path.Combine(System.Environment.SystemDirectory, a_szTargetFileName);

            //first verify that the source file exists
            if (!File.Exists(szSourceFilePath))
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: The credential providers file not found system folder : {0}", a_szTargetFileName));
                goto Exit;
            }


            //if we are here than in such case we want to remove the library from system32 path
            //delete it from file        
            try
            {
                File.Delete(szSourceFilePath);
                Log4cplus.INFO_LogMessage(string.Format("Info: The file {0} has been deleted", szSourceFilePath));
            }
            catch (Exception exc)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
                pbSuccess = false;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");

            return pbSuccess;
        }

        /// <summary>
        /// This function will install/uninstall the credential provider in the system.
        /// </summary>
        /// <param name="a_bInstallCredentialProviders">flag if to install or uninstall</param>
        protected eSAEnumerationsError ApplyCredentialProvidersInRegistry(bool a_bInstallCredentialProviders)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //return error code
            eSAEnumerationsError iReturnValue = eSAEnumerationsError.SAHW_NO_ERR;

            //saving pointer of the unmanaged utility instance
            CredentialProvidersInstallUtility pUnmanagedCredUtility = null;

            //string holding the dll path
            string szCredentialProvidersDLLFileFullPath = null;

            //string holding the guid string
            string szCredentialProvidersGuid = null;

            //instance is already created in manager and hold his pointer
            pUnmanagedCredUtility = CSingleton<CredentialProvidersInstallUtility>.CreateInstance();

            //init the thread data that we need
            if (!pUnmanagedCredUtility.Init())
            {
                iReturnValue = eSAEnumerationsError.SAHW_ERR_IN_INIT_CREDENTIAL_PROVIDER_UTILITY;
                Log4cplus.ERROR_LogMessage("Error in Init Create credential providers Utilities object");
                goto Exit;
            }

            //set guid
            szCredentialProvidersGuid = m_CredentialProvidersGuid;
            //set the DLL path
            szCredentialProvidersDLLFileFullPath = m_szCredentialProvidersLibraryFileName;

            //invoke installation process
            if (!pUnmanagedCredUtility.InvokeInstallCredentialProviders(szCredentialProvidersDLLFileFullPath, szCredentialProvidersGuid, a_bInstallCredentialProviders))
            {
                iReturnValue = eSAEnumerationsError.SAHW_ERR_IN_INSTALL_CREDENTIAL_PROVIDER;
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to install credential provider"));
                goto Exit;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");

            return iReturnValue;
        }


        /// <summary>
        /// This helper function will copy the Credential provider .dll file from agent installation location to system32
        /// the issue here is that the LogonUI process will keep an access to the file after a client has login after and we
        /// want to keep the credential providers updated
        /// </summary>
        /// <returns></returns>
        protected bool CopyCredentialProvidersLibrary(string a_szSouresPath, string a_szTargetPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //for holding the last error
            string szError = string.Empty;
            //return value
            bool pbSuccess = true;
            //byte array for holding the file data
            byte[] aFileBuffer = null;

            //string use to hold the sha calculation
            string filesSHACalc = null;

            try
            {
                //first check that the file is existing in sys32 path
                if (File.Exists(a_szTargetPath))
                {
                    //create sha class
                    SHA1 sha = SHA1.Create();
                    //read all the binery file data from the target(sys32) path
                    aFileBuffer = File.ReadAllBytes(a_szTargetPath);
                    //calculate the target file sha
                    filesSHACalc = Convert.ToBase64String(sha.TransformFinalBlock(aFileBuffer, 0, aFileBuffer.Length));

                    //read all the binery file data from the Source (agent installation path) path
                    aFileBuffer = File.ReadAllBytes(a_szSouresPath);

                    //calc hash from source file
                    string filesSHAFromSource = Convert.ToBase64String(SHA1.Create().TransformFinalBlock(aFileBuffer, 0, aFileBuffer.Length));
                    
                    //compare entries
                    if (filesSHACalc == filesSHAFromSource)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: No need to override the credential provider, since it already exists, {0}", a_szTargetPath));
                        pbSuccess = true;
                        goto Exit;
                    }
                    else
                    {
                        Log4cplus.Persistent_LogMessage(string.Format("Info: The credential provider, been upgraded , {0}", a_szTargetPath));
                    }
                }

                //check if ther is LogonUI.exe process existing, if this is the case we need to wait for it to be closed in order to make the upgrade for the DLL
                m_oLogonUIProcess = FindLogonUIProcess();
                if (m_oLogonUIProcess != null)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info, Credential Provider, LogonUi.exe has been found, cannot delete files, waiting to console login for releasing resources"));
                    //register for exit and wait to files be released by OS by user logout/shutdown
                    m_oLogonUIProcess.EnableRaisingEvents = true;
                    m_oLogonUIProcess.Exited += new EventHandler(LogonUiProcessExitedCallback);
                    goto Exit;                    
                }

                //copy the file from SourcePath to the TargetPath
                File.Copy(a_szSouresPath, a_szTargetPath, true);
                

            }
            catch (Exception exc)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
                pbSuccess = false;
                goto Exit;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");

            return pbSuccess;

        }

        /// <summary>
        /// return the logon UI process handler
        /// </summary>
        /// <returns></returns>
        protected Process FindLogonUIProcess()
        {
            //holder for return value
            Process pProcess = null;
            
            Log4cplus.DEBUG_LogMessage("Enter");

            // get list of all processes
            Process[] oProcessList = System.Diagnostics.Process.GetProcesses();
            foreach (Process process in oProcessList)
            {
                // looking for LogonUI process
                if (process.ProcessName.IndexOf("LogonUI") != -1)
                {
                    pProcess = process;
                    break;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pProcess;
        }

        /// <summary>
        /// This function will create the ini file , the file format will hold the server url(the agent cfg url setting). The file will be written in system32.
        /// In order to make the credential providers process be able to communicate with the agent service. The format will hold unicode strings
        /// </summary>
        /// <returns></returns>
        protected bool CreateCredentialProvidersINIFile()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            //return value
            bool b = true;
            //holder for formating the ini
            StringBuilder oIniFileStringBuilder = null;
            //server url
            string szServerUrl;
            //binary data for ini file
            byte[] aINIFileBuffer = null;
            //the file path
            string szCredentialProvidersIniAbsolutePath = null;

            //read the server url
            szServerUrl = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.URL;
            //init the string
            oIniFileStringBuilder = new StringBuilder();

            //build the string for the ini file
            oIniFileStringBuilder.AppendLine(@"[CredentialProviders]");
            oIniFileStringBuilder.AppendLine(string.Format("ServerURL={0}", szServerUrl));

            // The ini content is UTF-16, as the credential provider reads it.
            aINIFileBuffer = Encoding.Unicode.GetBytes(oIniFileStringBuilder.ToString());

            //build the ini file location in system32 folder
            szCredentialProvidersIniAbsolutePath = System.IO.Path.Combine(System.Environment.SystemDirectory, CREDENTIAL_PROVIDERS_INI_FILE_NAME);

            try
            {
                //write the ini file
                File.WriteAllBytes(szCredentialProvidersIniAbsolutePath, aINIFileBuffer);
            }
            catch (Exception exc)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
                b = false;
                goto Exit;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");

            return b;

        }


        /// <summary>
        /// Body of the watchdog thread started by Start. It owns every install, uninstall and
        /// delete step, so the watcher callback, InvokeAction and the LogonUI exit callback only
        /// signal events to it and never touch files or the registry themselves.
        /// </summary>
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //handle array
            WaitHandle[] events = new WaitHandle[4];
            // The array position is the value WaitAny returns, and the switch below depends on it:
            // 0 is LogonUI exited, 1 is install, 2 is uninstall, 3 is stop. When several events
            // are set at once, WaitAny returns the lowest index, so a pending LogonUI exit is
            // handled before an install, and stop is handled last.
            events[0] = m_LogonUIStoppedEvent;
            events[1] = m_InstallCPEvent;
            events[2] = m_UninstallCPEvent;
            events[3] = m_StopEvent;

            //holds return wait value of thread
            int iWaitReturnValue = 0;

            //we want to apply the status of credential provider right away
            ApplyCredentialProvidersForTheFirstTime();

            do
            {
                //init thread ready flag
                m_bThreadOnLine = true;
                //wait for event
                iWaitReturnValue = WaitHandle.WaitAny(events, int.MaxValue);

                switch (iWaitReturnValue)
                {
                    //LogonUI has been stopped
                    case 0:
                        {
                            try
                            {
                                Log4cplus.INFO_LogMessage(string.Format("The LogonUI process has been exit. Try to delete the credential providers resources"));

                                //if we have a process destroy the callback to avoid hangs
                                if (m_oLogonUIProcess != null)
                                {
                                    Log4cplus.INFO_LogMessage(string.Format("Removing callback from LogonUi.exe"));
                                    m_oLogonUIProcess.Exited -= new EventHandler(LogonUiProcessExitedCallback);
                                    m_oLogonUIProcess = null;
                                }

                                //delete ini file
                                if (!DeleteCredentialProvidersFile(CREDENTIAL_PROVIDERS_INI_FILE_NAME))
                                {
                                    Log4cplus.ERROR_LogMessage("Failed to delete credential providers ini file  from system32");
                                }

                                //delete library file
                                if (!DeleteCredentialProvidersFile(m_szCredentialProvidersLibraryFileName))
                                {
                                    Log4cplus.ERROR_LogMessage(string.Format("Failed to delete credential providers library from system32"));
                                }

                                //set again the system process to none
                                m_oLogonUIProcess = null;
                            }
                            catch (Exception exc)
                            {
                                Error e = new Error();
                                e.SetError(exc);
                                Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
                            }
                            break;
                        }
                    //install credential provider
                    case 1:
                        {
                            try
                            {
                                Log4cplus.INFO_LogMessage(string.Format("Install command has been accepted, installing Credential Provider"));
                                //perform the installation
                                if (InstallCredentialProviders() != eSAEnumerationsError.SAHW_NO_ERR)
                                {
                                    Log4cplus.ERROR_LogMessage(string.Format("Failed to Install Credential Providers"));
                                }
                            }
                            catch (Exception exc)
                            {
                                Error e = new Error();
                                e.SetError(exc);
                                Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
                            }
                            break;
                        }
                    //remove credential provider
                    case 2:
                        {
                            try
                            {
                                Log4cplus.INFO_LogMessage(string.Format("UnInstall command has been accepted, Removing Credential Provider"));
                                //perform the un-installation
                                if (UnInstallCredentialProviders() != eSAEnumerationsError.SAHW_NO_ERR)
                                {
                                    Log4cplus.ERROR_LogMessage(string.Format("UnInstall command accepted, Credential Provider failed"));
                                }
                            }
                            catch (Exception exc)
                            {
                                Error e = new Error();
                                e.SetError(exc);
                                Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
                            }
                            break;
                        }
                    // stop command has been accepted  so go out
                    case 3:
                        {
                            // Stop runs the full uninstall without waiting. If LogonUI is still
                            // running, UnInstallCredentialProviders only attaches the exit
                            // callback and leaves the files in place.
                            try
                            {
                                Log4cplus.INFO_LogMessage(string.Format("The service get stop command has been received, watchdog thread will go out and try to release Credential provider resources"));
                                //perform the un-installation and don't wait for LogonUI to stop
                                if (UnInstallCredentialProviders() != eSAEnumerationsError.SAHW_NO_ERR)
                                {
                                    Log4cplus.ERROR_LogMessage("UnInstall command failed");
                                }
                                //after delete perform this assignment to terminate thread
                                break;
                            }
                            catch (Exception exc)
                            {
                                Error e = new Error();
                                e.SetError(exc);
                                Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
                                break;
                            }
                            finally
                            {
                                m_bThreadOnLine = false;
                            }
                        }
                    //timeout
                    case WaitHandle.WaitTimeout:
                        {
                            Log4cplus.INFO_LogMessage("Wait for delete credential provider occupied file has elapsed, continue waiting to stop it");
                            break;
                        }
                    default:
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Unexpected problem has occurred, continue listening to logonui.exe to be stopped System Error: {0},", Marshal.GetLastWin32Error()));
                            break;
                        }
                }
            } while (m_bThreadOnLine);

            Log4cplus.INFO_LogMessage("The thread finish to work");
            m_oLogonUIProcess = null;
            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// This helper will perform the apply of the credential providers first time, since we apply them if we detect change
        /// in XML file at apply of first time you want to do it as well this helper will do it
        /// </summary>
        protected void ApplyCredentialProvidersForTheFirstTime()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            //return error
            eSAEnumerationsError iError = eSAEnumerationsError.SAHW_NO_ERR;
            //error object
            Error oError = new Error();
            //configuration object
            AgentConfig oConfiguration = null;

            Log4cplus.INFO_LogMessage(string.Format("Start to apply credential providers for the first time with value: {0}", m_szCurrentInstallMode));

            oConfiguration = CSingleton<AgentConfig>.CreateInstance();

            iError = ApplyCredentialProviders(m_szCurrentInstallMode, oConfiguration, true);

            if (iError != eSAEnumerationsError.SAHW_NO_ERR)
            {
                oError.SetError(iError, "Failed to apply credential providers status");
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }

            Log4cplus.INFO_LogMessage("The credential providers applied");

            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// The callback callling by when LogonUI.exe exiting, in this callback we will delete the credential provider from system
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void LogonUiProcessExitedCallback(object sender, EventArgs e)
        {
            //return value
            string szDLLName = string.Empty;
            //the slash character
            string szpSlash = string.Empty;
            //the hole dll path
            string szDLLFullPath = string.Empty;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                Log4cplus.INFO_LogMessage(string.Format("Info: Credential Provider, LogonUi.exe process callback has been has been received, process has exited"));
                //if install mode is uninstall notify thread to delete DLL
                if (m_szCurrentInstallMode.ToLower() == "uninstall")
                {
                    //notify thread to stop callback has been received
                    m_LogonUIStoppedEvent.Set();
                }//if install mode is insall notify thread to reinstall
                else if (m_szCurrentInstallMode.ToLower() == "install")
                {
                    //notify thread to reinstall
                    m_InstallCPEvent.Set();
                }
            }
            catch (Exception exc)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");

        }

        #endregion

        #region Override Function

        /// <summary>
        /// This function read the configuration of the HANDLER and init the Handler
        /// </summary>
        /// <returns></returns>
        public override eSAEnumerationsError Init()
        {

            Log4cplus.DEBUG_LogMessage("Enter");

            //return enumeration
            eSAEnumerationsError iError = eSAEnumerationsError.SAHW_NO_ERR;
            //agent configuration
            AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            //the wanted handler
            HandlerConfig oHandler = null;

            //verify that we are not already install this handler
            if (m_bIsInstall == true)
            {
                iError = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                goto Exit;
            }

            oHandler = ConfigurationHelper.FindHandler("CredentialProviderHandler", oAgentConfig);

            //veriy that we have true pointer
            if (oHandler == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to find Handler {0} in the agent configuration file", "CredentialProviderHandler"));
                iError = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                goto Exit;
            }

            //verify that the handler is enable
            if (oHandler.Enable == 0)
            {
                Log4cplus.WARN_LogMessage(string.Format("The Handler {0} is not  enable", "CredentialProviderHandler"));
                iError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_ENABLED;
                goto Exit;
            }

            //after we know that handler is enable , we check if the operating system is supported
            iError = OperatingsystemSupportVerify();
            //if not so return
            if (iError != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.WARN_LogMessage(string.Format("The operating system not supported"));
                goto Exit;
            }


            //init the handler configuration values
            iError = ReadCredentialProvidersConfigData(oHandler);

            // A read error does not stop Init. The verify step that follows decides whether the
            // values are usable.
            if (iError != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to read credential providers configuration handler try to verified if same data missing"));
            }

            //verified that we have all values
            iError = VerifiedCredentialProvidersValues();
            //if we had values missing we want to exit 
            if (iError != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Credential providers configuration handler missing same property"));
                goto Exit;
            }

            //at this point we know we have all the data we want to start monitoring the configuration file


            Log4cplus.INFO_LogMessage(string.Format("Everything all right no missing data"));
            //registration for config file change
            iError = RegistrationConfigFileChangeEvent();

            if (iError != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.ERROR_LogMessage("Failed to registration callback on configuration file change");
                goto Exit;
            }

            //set install flag to true
            m_bIsInstall = true;

        Exit:
            return iError;
        }


        /// <summary>
        /// not impletemt in this handler
        /// </summary>
        /// <param name="_Enable"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// This handler check if the handler is install in the system
        /// </summary>
        /// <returns></returns>
        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //return enumeration
            eSAEnumerationsError iError = eSAEnumerationsError.SAHW_NO_ERR;

            //return if we need to install 
            if (!m_bIsInstall)
            {
                //if not installed return handler not installed correctly
                iError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                goto Exit;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");

            return iError;
        }

        /// <summary>
        /// This function will start the handler
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //run the thread function
            m_oLogonUIWatcheDog = new Thread(new ThreadStart(Run));
            m_oLogonUIWatcheDog.Start();

            Log4cplus.INFO_LogMessage("The watchdog thread on logonUI process started");
            Log4cplus.DEBUG_LogMessage("Leave");

            return true;
        }

        /// <summary>
        /// This function will stop the handler
        /// </summary>
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.INFO_LogMessage(String.Format("Credential Provider, A stop event has been received, Signaling Stop event for removing credential provider resources"));
            //signigng the stop event so thread will stop to wait for LogonUI.exe process and notify to delete credential provider resources from system
            m_StopEvent.Set();

            //wait for handler to end
            m_oLogonUIWatcheDog.Join();
            m_oLogonUIWatcheDog = null;
            //set the logon to null
            m_oLogonUIProcess = null;

            Log4cplus.INFO_LogMessage("Watchdog thread on logonUI process been stopped");
            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// Invoke the handler in order to pass it event command
        /// </summary>
        /// <param name="iOpcode"></param>
        /// <param name="pData"></param>
        /// <param name="pResultData"></param>
        /// <returns></returns>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError iError = eSAEnumerationsError.SAHW_NO_ERR;

            //verify that we are install
            if (!m_bIsInstall)
            {
                iError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(String.Format("The handler {0} not install", "CredentialProviderHandler"));
                goto Exit;
            }

            switch (iOpcode)
            {
                // Forces a new apply of the current mode even when it has not changed. It is
                // skipped if the watchdog is not ready within about 2000 ms.
                case eSAHWEventID.SAWH_FORCE_APPLY_CREDENTIAL_PROVIDERS:
                    {
                        //read configuration
                        AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                        //verify that thread is ok 
                        bool IsReady = false;
                        WaitForCPWatchdogThreadToBeReady(ref IsReady);
                        //is watch dog is not responding no need to deal with credential provider 
                        if (IsReady == false)
                        {

                            //credential provider thread is not ready
                            break;
                        }
                        //force the apply even if the install mode did not change
                        bool IsFirstRun = true;

                        ApplyCredentialProviders(m_szCurrentInstallMode, oAgentConfig, IsFirstRun);
                        break;
                    }
                case eSAHWEventID.SAWH_CREDENTIAL_PROVIDERS:
                    {
                        Log4cplus.INFO_LogMessage("The credential providers thread to rebuild the credential providers ini file with the new server parameters");
                        // Setting the install event reruns the whole install. The ini is rewritten
                        // with the current server URL, and the registry and library steps are
                        // repeated; the library copy is skipped if its hash is unchanged.
                        m_InstallCPEvent.Set();
                        break;

                    }
                default:
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Unknown Type of  iOpcode: {0} in  Credential Providers", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                        iError = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                        break;
                    }
            }

        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return iError;
        }

        /// <summary>
        /// This helper function will wait to the watch dog thread to init them self
        /// </summary>
        /// <param name="a_IsListeningThreadReady"></param>
        /// <returns></returns>
        protected Error WaitForCPWatchdogThreadToBeReady(ref bool a_IsListeningThreadReady)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = null;
            //maximum wait timeout in etch sleep
            int iMaxWaitTimeout = 200;
            //number of tries
            int iNumberOfTries = 10;

            try
            {
                oError = new Error();

                //init the vairable
                a_IsListeningThreadReady = false;

                int i = 0;
                for (; i < iNumberOfTries; i++)
                {
                    //verify that we are got ready signal
                    if (m_bThreadOnLine)
                    {
                        //save status into parameter and break
                        a_IsListeningThreadReady = true;
                        Log4cplus.INFO_LogMessage(string.Format("Watchdog thread is ready and listening to commands"));
                        break;
                    }

                    Log4cplus.WARN_LogMessage(string.Format("Watchdog thread is still not initialized waiting {0} ms and try again", iMaxWaitTimeout));
                    System.Threading.Thread.Sleep(iMaxWaitTimeout);
                }

                // The loop only reaches i == iNumberOfTries when it never hit the break, so this
                // branch means the thread was not ready.
                if (i >= iNumberOfTries)
                {
                    //save status into parameter and break
                    a_IsListeningThreadReady = false;
                    //set error
                    oError.SetError(0, string.Format("Watchdog thread has failed to be intialized after {0} ms , credential provider will not be intalled ", iNumberOfTries * iMaxWaitTimeout));
                    Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                }

            }
            catch (Exception e)
            {
                oError.SetError(e);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return oError;
        }


        #endregion

        #region IDispose

        //
        ///<summary>
        ///Method Dispose - the destructor
        ///</summary>
        //
        ///<returns></returns>
        public void Dispose()
        {

            Log4cplus.DEBUG_LogMessage("Enter");


            // Dispose only stops the watchdog thread. The events and the file system watcher are
            // not disposed here.
            Stop();

            Log4cplus.DEBUG_LogMessage("Leave");

        }
        #endregion
    }
}
