using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Serialization;

using Microsoft.Win32;
using Newtonsoft.Json;

using FenbeRex.BelveRex;
using FenbeRex.BelveRex.UnmanagedInterface;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Communication;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines;
using FenbeRex.ZendaNex.Error;

namespace UnInstallAgentUtilities
{
     public class UninstallAgentEngine:IDisposable
    {
          public delegate bool ReportStatus(string a_szNewStatus);
         public event ReportStatus OnNewStatus;

         protected const int DELETE_AGENT_FOLDER_SLEEP_BEFORE_DELETE_AGENT_FOLDER = 1 * 1000; // Wait 1 second to process finish (agent files are being released) before deleting agent folder
         protected const int DELETE_AGENT_FOLDER_SLEEP_AFTER_FIRST_DELETE_RETRY = 2 * 1000; // Wait 2 second before delete
         /// <summary>
         /// Number of attempts added after the fixed first and second ones, so DeleteAgentFolder
         /// runs 2 + this value deletes in total.
         /// </summary>
         protected const int DELETE_AGENT_FOLDER_MAX_RETRYS = 1; // Number of extra delete retries
         protected const int DELETE_AGENT_FOLDER_FAILURE_INTERVAL = 3 * 1000; // Wait 3 second before trying again
         /// <summary>
         /// Shown instead of the shorter progress text only when the config names a patch
         /// management folder that exists on disk.
         /// </summary>
         protected const string REMOVEE_PATCH_MANAGEMENT_UI_MESSAGE = "Removing Patch Management" +
                                          "\r\n This remove operation it can take up to 3 minutes";
         /// <summary>
         /// Set by the post callback after a successful reply and never cleared, so it keeps the
         /// last server reply across engines and calls.
         /// </summary>
         public FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO.EmbeddedServicesReturnRegistration m_EmbeddedServicesReturnRegistration = null;
         /// <summary>
         /// Opened under HKEY_LOCAL_MACHINE. DeleteMsiRegistryKeys removes this key with every
         /// subkey beneath it.
         /// </summary>
         protected const string AGENT_SETTING_REGISTRY_PATH = @"SOFTWARE\FenbeRex\";

        protected FenbeRex.BelveRex.DeleteRegistryUtilities m_pDeleteRegistryUtilities;
         protected FenbeRex.ZendaNex.AgentConfiguration.AgentConfig m_pAgentConfig;
         protected FenbeRex.ZendaNex.AgentConfiguration.FeatureDevicePackManagerEngine m_pPackDeviceManagementEngine;
              // Agent Parameters
         protected AgentUpdateParameters m_pAgentUpdateParameters;
         protected string m_szAgentInstallPath;
         protected int m_iProcessID;
         protected ServiceController m_pAgentServiceController;
         protected bool m_bIsInitialized;
         protected string[] m_pAgentSubProcesses;

         /// <summary>
         /// Constructor
         /// </summary>
         public UninstallAgentEngine()
         {
              m_pDeleteRegistryUtilities = new DeleteRegistryUtilities();

              // The processes to kill are named after the enum members, so renaming or adding a
              // member of eAgentSubProcesses changes which processes KillAgentProcesses ends.
              m_pAgentSubProcesses = Enum.GetNames(typeof (eAgentSubProcesses));
         }

         /// <summary>
         /// Destructor
         /// </summary>
         ~UninstallAgentEngine()
         {
              // Dispose has an empty body, so finalization does no cleanup work.
              Dispose();
         }

         #region Engine interface

         /// <summary>
         /// Init the engine 
         /// </summary>
         public bool Init( string a_szAgentInstallPath,
              int a_iProcessID, 
              ref string a_szErrorMsg )
         {
              // Sets the install path, parent process ID, service controller, agent config and
              // pack engine. A second call after a successful one returns true and keeps the first
              // path and process ID, so a later call passing 0 or -1 does not replace them.
              Log4cplus.DEBUG_LogMessage( "Enter" );

              Error l_pError = new Error();
              bool l_bResult = true;
              try
              {
                   if ( m_bIsInitialized == true )
                   {
                        Log4cplus.WARN_LogMessage( string.Format( "Warning: The object already initialized" ) );
                        goto label_return;
                   }

                   m_szAgentInstallPath = a_szAgentInstallPath;
                   m_iProcessID = a_iProcessID;

                   Log4cplus.INFO_LogMessage(string.Format( "Info: Init the uninstall agent engine with the parameters:\r\n Agent Install Path {0}\r\nParent ununstall process ID: {1}", m_szAgentInstallPath, m_iProcessID ));

                   // Get agent service controller object ref
                   Log4cplus.INFO_LogMessage( string.Format( "Info: Getting the agent  windows service controller handler object" ) );

                   l_bResult = GetAgentServiceController( ref a_szErrorMsg );
                   if ( l_bResult == false )
                   {
                        Log4cplus.ERROR_LogMessage( string.Format ( "Error: Failed to get agent service controller" ) );
                        l_bResult = false;
                        goto label_return; 
                   }

                   Log4cplus.INFO_LogMessage( string.Format( "Info: Loading the agent config file from {0}", m_szAgentInstallPath ) );
                   // A missing config file is not a failure. The load returns true and leaves
                   // m_pAgentConfig null, and the pack engine is then initialised with that null
                   // config.
                   l_bResult = LoadAgentConfigFile( m_szAgentInstallPath, ref a_szErrorMsg );
                   if ( l_bResult == false )
                   {
                        Log4cplus.ERROR_LogMessage( string.Format( "Error: Failed to load agent config file" ) );

                        l_bResult = false;
                        goto label_return; 
                   }

                   Log4cplus.INFO_LogMessage(string.Format( "Info: Init the feature device pack manager engine object" ) );
                   m_pPackDeviceManagementEngine = new FeatureDevicePackManagerEngine();
                   if ( m_pPackDeviceManagementEngine.Init(m_pAgentConfig, m_szAgentInstallPath).Success == false  )
                   {
                        a_szErrorMsg = string.Format( "Error: Failed to init pack device management engine" );
                        Log4cplus.ERROR_LogMessage( a_szErrorMsg );

                        l_bResult = false;
                        goto label_return; 
                   }

                    // Set only after all three steps succeed, so a failed Init can be called again
                    // and will retry every step.
                    m_bIsInitialized = true;
               }
               catch (Exception l_pException)
               {
                    a_szErrorMsg =  string.Format( "Exception occurred ,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_pException.Message);
                    Log4cplus.ERROR_LogMessage( a_szErrorMsg );
                    l_bResult = false;
               }

               label_return:
               Log4cplus.DEBUG_LogMessage( "Leave" );
               return l_bResult;
         }


         /// <summary>
         /// Uninstall the agent and remove its components
         /// </summary>
         public bool ForceUninstallAgent( ref string a_szErrorMsg )
         {
              // Only a failed wait for the parent process, or an exception, stops this sequence.
              // Every later step runs even when an earlier one fails, and its failure is logged.
              // Patch management, embedded service and log backup failures are only warnings. Init
              // must have run first, because the pack engine it builds is used at the end.
              Log4cplus.DEBUG_LogMessage( "Enter" );

              bool l_bResult = true;
              try
              {
                   Error l_pError = new Error();

                   ReportProgress("Preparing environment");
                   Log4cplus.INFO_LogMessage( string.Format( "Info: Wait for parent uninstall process to exit before start to uninstall the agent" ) );
                   // If the parent is still alive after 5 seconds, nothing is removed and false is
                   // returned.
                   l_bResult = WaitForStopProcess(ref a_szErrorMsg);
                   if ( l_bResult == false )
                   {
                        Log4cplus.ERROR_LogMessage( string.Format( "Error: Failed to wait for stop process, Description: {0}", a_szErrorMsg ) );
                        l_bResult = false;
                        goto label_return; 
                   }

                   // Uninstall LANDETRO patch Management Agent
                   ReportProgress("Removing Patch Management");
                   Log4cplus.INFO_LogMessage( string.Format( "Info: Uninstall the LANDETRO patch Management agent" ) );
                   
                   l_pError = UninstallPatchManagementAgent( m_szAgentInstallPath, ref a_szErrorMsg );
                   if ( l_pError.Success == false )
                   {
                        Log4cplus.WARN_LogMessage( string.Format( "Warning: Failed to uninstall patch management agent" ) );
                        l_bResult = true;
                   }

                   // The embedded service removal reads the asset ID and server settings from
                   // m_pAgentConfig, so the config must still be loaded when this runs.
                   l_pError = UnInstallEmbeddedService();
                   if (l_pError.Success == false)
                   {
                       Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to uninstall Embedded Services"));
                       l_bResult = true;
                   }
                   // Remove Registry keys
                   ReportProgress("Removing Registry keys");
                   Log4cplus.INFO_LogMessage( string.Format( "Info: Delete Delphi agent registry keys" ) );

                   l_bResult = m_pDeleteRegistryUtilities.DeleteRegKey(@"SOFTWARE\Telvero\Agent", true);
                     if ( l_bResult == false )
                     {
                          Log4cplus.ERROR_LogMessage( string.Format( "Error: Failed to delete registry path  {0}", @"SOFTWARE\Telvero\Agent" ) );
                          l_bResult = false;
                     }

                   l_pError = DeleteMsiRegistryKeys();
                   if (l_pError.Success == false )
                   {
                        Log4cplus.ERROR_LogMessage( string.Format( "Error: Failed to delete Agent settings registry" ) );
                        l_bResult = false;
                   }

                   // Delete  agent windows service
                   ReportProgress("Removing Agent Windows services");
                   Log4cplus.INFO_LogMessage( string.Format( "Info: Delete agent windows servers" ) );
                   // Services are removed and agent processes killed before the folder delete, so
                   // that their files are released.
                   l_pError = DeleteAgentServices();
                   if ( l_pError.Success == false )
                   {
                        Log4cplus.ERROR_LogMessage( string.Format( "Failed to delete Servers" ) );
                        l_bResult = false;
                   }

                   // Must run before DeleteAgentFolder, because the logs are copied from the
                   // install folder's logs subfolder.
                   ReportProgress("Backup agent logs files");
                   Log4cplus.INFO_LogMessage(string.Format("Info: Backup agent logs files before delete the agent files"));
                   if (BackupAgentLogsFiles() == false)
                   {
                       Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to backup agent logs files"));
                   }
                   
                   // Remove Agent files 
                   ReportProgress("Removing Agent files");
                   Log4cplus.INFO_LogMessage( string.Format( "Info: Delete agent folder {0}", m_szAgentInstallPath ) );
                   if ( DeleteAgentFolder( m_szAgentInstallPath ) == false )
                   {
                        a_szErrorMsg = string.Format( "Error: Failed to delete agent folder" );
                        Log4cplus.ERROR_LogMessage( a_szErrorMsg );
                        l_bResult = false;
                   }

                   ReportProgress("Removing Agent Products registration");
                   // Delete the registy for uninstall
                   Log4cplus.INFO_LogMessage( string.Format( "Info: Delete agent values from Add/Remove programs" ) );
                   // The Add/Remove records are still attempted after a failed folder delete.
                   if ( m_pPackDeviceManagementEngine.RemoveAgentClassicModeRecord() == false )
                   {
                        a_szErrorMsg = string.Format( "Error Failed to delete agent from uninstall registry" );
                        Log4cplus.ERROR_LogMessage( a_szErrorMsg );
                        l_bResult = false;
                   }

                   if ( m_pPackDeviceManagementEngine.RemoveAgentProxyPatchManagementRecord() == false )
                   {
                        a_szErrorMsg = string.Format( "Error Failed to delete agent from uninstall registry" );
                        Log4cplus.ERROR_LogMessage( a_szErrorMsg );
                        l_bResult = false;
                   }

                   Log4cplus.INFO_LogMessage( string.Format( "Info: Finishes to uninstall the agent" ) );
               }
               catch (Exception l_pException)
               {
                   a_szErrorMsg = string.Format("Exception occurred ,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_pException.Message);
                   Log4cplus.ERROR_LogMessage( a_szErrorMsg );
                   l_bResult = false;
               }

               label_return:
               Log4cplus.DEBUG_LogMessage( "Leave" );
               return l_bResult;
         }
         /// <summary>
         /// Init the engine and uninstall the agent
         /// </summary>
         public bool UninstallFromMsi(string a_szAgentInstallPath, ref string a_szErrorMsg)
         {
             // Passes -1 as the process ID, so WaitForStopProcess returns at once and the wait
             // step is skipped.
             Log4cplus.DEBUG_LogMessage("Enter");
             bool l_bResult = true;
             
             try
             {
                 // init the uninstall engine
                 l_bResult = Init(a_szAgentInstallPath, -1, ref a_szErrorMsg);
                 if (l_bResult == false)
                 {
                     Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to init uninstall engine"));
                     l_bResult = false;
                     goto label_return;
                 }


                 // Uninstall the agent
                 l_bResult = ForceUninstallAgent(ref a_szErrorMsg);
                 if (l_bResult == false)
                 {
                     Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to uninstall the agent"));
                     l_bResult = false;
                     goto label_return;
                 }
             }
             catch (Exception l_pException)
             {
                 a_szErrorMsg = string.Format("Exception occurred ,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_pException.Message);
                 Log4cplus.ERROR_LogMessage(a_szErrorMsg);
                 l_bResult = false;
             }

             label_return:
             Log4cplus.DEBUG_LogMessage("Leave");
             return l_bResult;
         }

        
		 public Error CleanUpForNewMSI()
         {
             // A lighter cleanup than ForceUninstallAgent. It removes patch management, the
             // embedded services and the remote service, kills agent processes and removes the
             // classic Add/Remove record. The main agent service, the registry keys and the
             // install folder are left in place. An error is returned only when Init fails or an
             // exception escapes, because every step's failure is logged and cleared.
             Log4cplus.DEBUG_LogMessage("Enter");
             Error l_pError = null;
             string l_szErrorMsg = null;
             string l_szAgentInstallPath = null;
             
             try
             {
                 l_pError = new Error();

                 // Get Agent Path From the service bin path
                 l_pError = ExternalCallServiceControlInterface.GetServiceBinPath("FenbeRexAgent", ref l_szAgentInstallPath);
                 if (l_pError.Success == false)
                 {
                     Log4cplus.ERROR_LogMessage(string.Format("Failed to get service bin path {0}", "FenbeRexAgent"));
                     l_pError.Reset();

                     l_szAgentInstallPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                 }
                 else
                 {
                     // The bin path may be quoted, so quotes and surrounding spaces are stripped
                     // before taking the directory. For example, "C:\Agent\svc.exe" becomes
                     // C:\Agent.
                     l_szAgentInstallPath = l_szAgentInstallPath.Replace("\"", "");
                     l_szAgentInstallPath = l_szAgentInstallPath.Trim();
                     l_szAgentInstallPath = Path.GetDirectoryName(l_szAgentInstallPath);
                 }
                 Log4cplus.Persistent_LogMessage(string.Format("Runing Folder: {0}", l_szAgentInstallPath));
                 
                 // Process ID 0 is stored but not used on this path, which never calls
                 // WaitForStopProcess. If the engine was already initialised, the earlier install
                 // path is kept and the one computed above is ignored.
                 if (Init(l_szAgentInstallPath, 0, ref l_szErrorMsg) == false)
                 {
                     l_pError.SetError(0, string.Format("Failed to init the uninstall engine"));
                     Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                     goto label_return;
                 }

                l_pError = UninstallPatchManagementAgent(l_szAgentInstallPath, ref l_szErrorMsg);
                if (l_pError.Success == false)
                {
                    Log4cplus.WARN_LogMessage("Failed to Uninstall patch management agent");                         
                }
                      
                l_pError = UnInstallEmbeddedService();
                if (l_pError.Success == false)
                {
                    Log4cplus.WARN_LogMessage("Failed to uninstall embedded service");
                }

                // Only the remote service is uninstalled here, and the main agent service stays
                // registered.
                l_pError = ExternalCallServiceControlInterface.Uninstall("FenbeRexRCC Remote");
                if (l_pError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to delete {0} servers", "FenbeRexRCC Remote"));
                    l_pError.Reset();
                }

                l_pError = KillAgentProcesses();
                if (l_pError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to kill agent processes");
                    l_pError.Reset();
                }


               // Delete the registy for uninstall
               Log4cplus.INFO_LogMessage("Info: Delete agent values from Add/Remove programs");
               if (m_pPackDeviceManagementEngine.RemoveAgentClassicModeRecord() == false)
               {
                   l_pError.SetError(0, "Failed to delete agent icons");
                   Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                   l_pError.Reset();
               }

             }
             catch (Exception e)
             {
                 l_pError.SetError(e);
                 Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
             }

             label_return:
             Log4cplus.DEBUG_LogMessage("Leave");
             return l_pError;
         }

         #endregion

         #region Protected Functions

         /// <summary>
         /// Report status 
         /// </summary>
         protected bool ReportProgress(string a_szNewStats)
         {
              Log4cplus.DEBUG_LogMessage( "Enter" );

              bool l_bResult = true;
              try
              {
                   // A subscriber's return value is ignored and its exceptions are caught here, so
                   // a failing progress handler never interrupts an uninstall step.
                   if (OnNewStatus != null)
                   {
                        OnNewStatus(a_szNewStats);
                   }
              }
              catch (Exception l_pException)
              {
                   Log4cplus.ERROR_LogMessage( string.Format( "Exception occurred ,System Error {0}, System Description {1}", Marshal.GetLastWin32Error() , l_pException.Message ) );
                   l_bResult = false;
              }

              Log4cplus.DEBUG_LogMessage( "Leave" );

              return l_bResult;
         }

         /// <summary>
         /// Gets agent service controller object
         /// </summary>
         protected bool GetAgentServiceController(
              ref string a_szErrorMsg )
         {
              Log4cplus.DEBUG_LogMessage( "Enter" );

              bool l_bResult = true;
              try
              {
                   m_pAgentServiceController = new ServiceController( "FenbeRexAgent" );
                   if ( m_pAgentServiceController == null )
                   {
                        a_szErrorMsg = string.Format( "Error: Failed to find service controller:  {0}", "FenbeRexAgent" );
                        Log4cplus.ERROR_LogMessage( a_szErrorMsg );
                   }
              }
              catch (Exception l_pException)
              {
                   a_szErrorMsg =  string.Format( "Exception occurred ,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_pException.Message);
                   Log4cplus.ERROR_LogMessage( a_szErrorMsg );
                   l_bResult = false;
              }

              Log4cplus.DEBUG_LogMessage( "Leave" );

              return l_bResult;
         }

         /// <summary>
         /// Load the agent config file
         /// </summary>
         protected bool LoadAgentConfigFile(
              string a_szAgentInstallPath,
              ref string a_szErrorMsg )
         {
              // Returns true without loading when a config is already held. Returns true with
              // m_pAgentConfig null when the file is absent. Only a read failure or an exception
              // returns false, and both leave m_pAgentConfig null.
              Log4cplus.DEBUG_LogMessage( "Enter" );

              Error l_pError = new Error();
              bool l_bResult = true;
              string l_szAgentConfigFile = null;

              try
              {
                  // If it's allready loaded
                   if ( m_pAgentConfig != null )
                   {
                        goto label_return;
                   }

                   // The path is relative to the install path, so C:\Agent gives
                   // C:\Agent\Configuration\AgentConfigurationFile.xml.
                   l_szAgentConfigFile = Path.Combine( a_szAgentInstallPath, "Configuration\\AgentConfigurationFile.xml" );

                   // Check if file exists
                   l_bResult = File.Exists( l_szAgentConfigFile );
                   if ( l_bResult == false )
                   {
                        m_pAgentConfig = null;
                        l_bResult = true;
                        goto label_return;
                   }

                    // SendServiceUninstalledMessageXmlFormat reads the account from
                    // CSingleton<AgentConfig>.CreateInstance() again, not from this field.
                    m_pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                   if ( m_pAgentConfig.LoadConf(l_szAgentConfigFile).Success == false )
                   {
                        a_szErrorMsg = string.Format( "Error: Failed to read config file: {0}", l_szAgentConfigFile );
                        Log4cplus.ERROR_LogMessage( a_szErrorMsg );
                        l_bResult = false;

                        // Release the config on faillure
                        m_pAgentConfig = null;
                   }

              }
              catch (Exception l_pException)
              {
                   Log4cplus.ERROR_LogMessage( string.Format( "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_pException.Message ) );
                   l_bResult = false;
                   // release object on faillure
                   m_pAgentConfig = null;
              }

              label_return:
              Log4cplus.DEBUG_LogMessage( "Leave" );

              return l_bResult;
         }

         /// <summary>
         /// Wait for parent process to end
         /// </summary>
         /// <param name="a_szErrorMsg"></param>
         /// <returns></returns>
         protected bool WaitForStopProcess(
              ref string a_szErrorMsg )
         {
              Log4cplus.DEBUG_LogMessage( "Enter" );

              bool l_bResult = true;
              Process l_pProcess = null;

              try
              {
                   // -1 means there is no parent process to wait for.
                   if ( m_iProcessID == -1 )
                   {
                        goto label_return;
                   }

                   // Fetch the parent process object reffrence
                   Process[] l_ProcessArray = Process.GetProcesses();
                   foreach( Process l_pCurrInProcess in l_ProcessArray )
                   {
                        if ( l_pCurrInProcess.Id != m_iProcessID )
                        {
                             continue;
                        }

                        l_pProcess = l_pCurrInProcess;
                        break;
                   }


                   if ( l_pProcess == null )
                   {
                        Log4cplus.INFO_LogMessage( string.Format( "Info: The process {0}, PID: {1}, Probably has allready gone down", "UnInstallAgentUtilities.exe", m_iProcessID ) );
                        goto label_return;
                   }

                   if ( l_pProcess.HasExited == true )
                   {
                        Log4cplus.INFO_LogMessage( string.Format( "Info: The process {0}, PID: {1}, has allready exited gracefully", "UnInstallAgentUtilities.exe", m_iProcessID ) );
                        goto label_return;
                   }

                   // Waits at most 5 seconds. On timeout, false is returned and
                   // ForceUninstallAgent stops before removing anything.
                   bool l_bResult4WaitForExit = l_pProcess.WaitForExit( 5 * 1000 );
                   if ( l_bResult4WaitForExit == false )
                   {
                        a_szErrorMsg = string.Format( "Warning: The process {0}, hasn't stopped", "UnInstallAgentUtilities.exe" );
                        Log4cplus.ERROR_LogMessage( a_szErrorMsg );

                        l_bResult = false;
                   }

              }
              catch (Exception l_pException)
              {
                   Log4cplus.ERROR_LogMessage( string.Format( "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_pException.Message ) );
                   l_bResult = false;
              }

              label_return:
              Log4cplus.DEBUG_LogMessage( "Leave" );

              return l_bResult;
         }

         /// <summary>
         /// Delete agent
         /// </summary>
         protected Error DeleteAgentServices()
         {
              // If the main agent service cannot be uninstalled, the remote service and the
              // process kill are skipped and that error is returned. Failures in the later two
              // steps are logged and cleared.
              Log4cplus.DEBUG_LogMessage( "Enter" );

              Error l_pError = null;
             
              try
              {
                   l_pError = new Error();

                   l_pError = ExternalCallServiceControlInterface.Uninstall("FenbeRexAgent");
                   if ( l_pError.Success == false)
                   {
                        Log4cplus.ERROR_LogMessage( string.Format( "Failed to delete agent servers control {0}", "FenbeRexAgent" ) );
                        goto label_return;
                   }

                   l_pError = ExternalCallServiceControlInterface.Uninstall("FenbeRexRCC Remote");
                   if ( l_pError.Success == false)
                   {
                        Log4cplus.WARN_LogMessage( string.Format( "Failed to delete agent servers control {0}", "FenbeRexRCC Remote" ) );
                        l_pError.Reset();
                   }

                   Process[] l_pProcesses = Process.GetProcesses();
                   
                   l_pError = KillAgentProcesses();
                   if ( l_pError.Success == false)
                   {
                        Log4cplus.WARN_LogMessage( string.Format( "Failed to kill agent processes" ) );
                        l_pError.Reset();
                   }
              }
              catch (Exception l_pException)
              {
                   l_pError.SetError(l_pException);
                   Log4cplus.ERROR_LogMessage( l_pError.BuildErrorReport() );
              }

              label_return:
              Log4cplus.DEBUG_LogMessage( "Leave" );

              return l_pError;
         }

         /// <summary>
         /// Kill the agent processes
         /// </summary>
         protected Error KillAgentProcesses()
         {
              Log4cplus.DEBUG_LogMessage( "Enter" );

              Error l_pError = null;

              try
              {
                   l_pError = new Error();

                   l_pError = ServiceControlNetInterface.KillProcessList( m_pAgentSubProcesses );
                   if ( l_pError.Success == false)
                   {
                        Log4cplus.ERROR_LogMessage( string.Format( "Failed to kill agent process" ) );
                   }
              }
              catch (Exception l_pException)
              {
                   l_pError.SetError(l_pException);
                   Log4cplus.ERROR_LogMessage( l_pError.BuildErrorReport() );
              }

              
              Log4cplus.DEBUG_LogMessage( "Leave" );

              return l_pError;
         }

         /// <summary>
         /// Copy the agent logs files into the backup folder
         /// </summary>
         /// <returns></returns>
         protected bool BackupAgentLogsFiles()
         {
              // Copies only the top-level files from the logs folder under the install path into
              // AgentBackupLogs beside the running executable. The copy outlives DeleteAgentFolder
              // only when the executable is outside the install folder.
              Log4cplus.DEBUG_LogMessage("Enter");

               bool l_bResult = true;
               
               string l_szSourceLogsFilesPath = null;
               string l_szDestBackupPath = null;
               string[] l_pLogsFiles = null;
               string l_szDestFileName = null;
               string l_szFileName = null;

               try
               {
                    
                   l_szSourceLogsFilesPath = Path.Combine(m_szAgentInstallPath, "logs");

                   l_szDestBackupPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AgentBackupLogs");
                     
                   l_bResult = Directory.Exists(l_szDestBackupPath);
                   if (l_bResult == false)
                   {
                       Directory.CreateDirectory(l_szDestBackupPath);
                       l_bResult = true;
                   }

                   // Can raise exception
                   l_pLogsFiles = Directory.GetFiles(l_szSourceLogsFilesPath, "*.*", SearchOption.TopDirectoryOnly);
                   
                   Log4cplus.INFO_LogMessage(string.Format("Info: backup Agent Logs files from {0} into {1}, Total files that need to be backup {2} ",
                                            l_szSourceLogsFilesPath, 
                                            l_szDestBackupPath, 
                                            l_pLogsFiles.Length));
                   
                   foreach (String l_szLogFile in l_pLogsFiles)
                   {
                       l_szFileName = Path.GetFileName(l_szLogFile);
                       l_szDestFileName = Path.Combine(l_szDestBackupPath, l_szFileName);

                       // A file that fails to copy is logged and skipped without failing the
                       // backup. A later run overwrites earlier backups that have the same file
                       // name.
                       try
                       {
                           // override existing file
                           File.Copy(l_szLogFile, l_szDestFileName, true);
                            
                           Log4cplus.INFO_LogMessage(string.Format("Info: Copy file {0} to {1}", l_szLogFile, l_szDestFileName));
                       }
                       catch (Exception e)
                       {
                           Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to copy file {0} into {1}, Sytem Error code {2}, System Description {3}",
                                                       l_szLogFile, 
                                                       l_szDestFileName,
                                                       Marshal.GetLastWin32Error(), 
                                                       e.Message));
                       }
                   }

               }
              catch (Exception l_pException)
              {
                   Log4cplus.ERROR_LogMessage(string.Format("Exception occurred ,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_pException.Message));
                   l_bResult = false;
              }

              Log4cplus.DEBUG_LogMessage("Leave");

              return l_bResult;
         }

          /// <summary>
          /// Delete agent files
          /// </summary>
         public bool DeleteAgentFolder( string a_szAgentInstallPath )
         {
              // Tries up to 2 + DELETE_AGENT_FOLDER_MAX_RETRYS deletes, waiting longer each time.
              // With the retry count at 1, attempt 1 runs after 1 s, attempt 2 after 2 s and
              // attempt 3 after 3 s, which is up to 6 s of sleeping. Returns true only once the
              // folder no longer exists.
              Log4cplus.DEBUG_LogMessage( "Enter" );

              bool l_bResult = true;
              bool l_bIsFolderDeleted = false;
              int l_iCurrentRetryNumber = 1;
              try
              {
                l_bResult = DeleteFolder(a_szAgentInstallPath,DELETE_AGENT_FOLDER_SLEEP_BEFORE_DELETE_AGENT_FOLDER,
                    l_iCurrentRetryNumber, ref l_bIsFolderDeleted);
                if (l_bResult == true && (l_bIsFolderDeleted != false))
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The Folder {0} was delete after {1} retry", a_szAgentInstallPath, l_iCurrentRetryNumber));
                    l_bResult = true;
                    goto label_return;
                }

                l_iCurrentRetryNumber++;
                l_bResult = DeleteFolder(a_szAgentInstallPath,DELETE_AGENT_FOLDER_SLEEP_AFTER_FIRST_DELETE_RETRY,
                    l_iCurrentRetryNumber, ref l_bIsFolderDeleted);
                if (l_bResult == true && (l_bIsFolderDeleted != false))
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The Folder {0} was delete after {1} retry", a_szAgentInstallPath, l_iCurrentRetryNumber));
                    l_bResult = true;
                    goto label_return;
                }
                
                l_iCurrentRetryNumber++;
                for (int iLoop = 0; iLoop < DELETE_AGENT_FOLDER_MAX_RETRYS; iLoop++)
                {
                    l_bResult = DeleteFolder(a_szAgentInstallPath,DELETE_AGENT_FOLDER_FAILURE_INTERVAL,
                    l_iCurrentRetryNumber, ref l_bIsFolderDeleted);
                    if((l_bResult == true) && (l_bIsFolderDeleted == true))
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: The Folder {0} was delete after {1} retry", 
                                              a_szAgentInstallPath, l_iCurrentRetryNumber));
                        l_bResult = true;
                        break;
                    }

                    l_iCurrentRetryNumber++;
                }
                     
                if ((l_bResult == false) || (l_bIsFolderDeleted == false))
                {
                    // The counter is one past the last attempt here, hence the minus one. With one
                    // extra retry it reads 4 and the log reports 3.
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to delete agent folder {0} after {1} retry", a_szAgentInstallPath, (l_iCurrentRetryNumber-1)));
                    l_bResult = false;
                }
              }
              catch (Exception l_pException)
              {
                   Log4cplus.ERROR_LogMessage( string.Format( "Error: Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_pException.Message ) );
                   l_bResult = false;
              }

              label_return:
              Log4cplus.DEBUG_LogMessage( "Leave" );

              return l_bResult;
         }

         /// <summary>
         /// Sleep and then try to delete the folder
         /// </summary>
         /// <returns></returns>
         protected bool DeleteFolder(string a_szFolderPath, 
                                        int a_iSleepTimeBeforeDelete,
                                        int a_iRetyTime,
                                        ref bool a_IsFolderDeleted)
         {
             Log4cplus.DEBUG_LogMessage("Enter");

             // Returns false only when an exception escapes the sleep or the existence check. A
             // folder that survives the delete still returns true, with a_IsFolderDeleted set to
             // false, so callers must check both values.
             bool l_bResult = true;
             try
             {
                 Log4cplus.INFO_LogMessage(string.Format("Info: Sleep for {0} milliseconds before Retry {1} to delete agent folder {2}", a_iSleepTimeBeforeDelete, a_iRetyTime, a_szFolderPath));

                 // The sleep comes before the delete so that processes stopped just before have
                 // time to release the agent files.
                 Thread.Sleep(a_iSleepTimeBeforeDelete);
                 try
                 {
                     // Delete errors are swallowed here. The outcome is judged only by
                     // Directory.Exists below, so a folder that was never there counts as deleted.
                     Directory.Delete(a_szFolderPath, true);
                 }
                 catch (Exception e)
                 {
                     Log4cplus.ERROR_LogMessage(string.Format("Failed to delete folder {0} Sysytem Error {1}, System Description {2}",
                                                a_szFolderPath, Marshal.GetLastWin32Error(), e.Message));
                 }

                 l_bResult = Directory.Exists(a_szFolderPath);
                 if (l_bResult == true)
                 {
                     Log4cplus.ERROR_LogMessage(string.Format("Error: The Folder {0} was not delete", a_szFolderPath));
                     l_bResult = true;
                     a_IsFolderDeleted = false;
                     goto label_return;
                 }
                 Log4cplus.INFO_LogMessage(string.Format("Info: The Folder {0} was  delete", a_szFolderPath));
                 l_bResult = true;
                 a_IsFolderDeleted = true;
             }
             catch (Exception l_pException)
             {
                 Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_pException.Message));
                 a_IsFolderDeleted = false;
                 l_bResult = false;
             }

             label_return:
             Log4cplus.DEBUG_LogMessage("Leave");
             return l_bResult;
         }

         /// <summary>
         /// Uninstall the patch management agent
         /// </summary>
         /// <param name="a_szAgentInstallPath"></param>
         /// <param name="a_szErrorMsg"></param>
         /// <returns></returns>
         protected Error UninstallPatchManagementAgent(string a_szAgentInstallPath,ref string a_szErrorMsg)
         {
             // The uninstall always runs, whether or not the agent is detected; detection only
             // chooses the longer progress message. When the config names a path, it is checked
             // afterwards, and a folder still on disk is only a warning that returns success.
             Log4cplus.DEBUG_LogMessage("Enter");

              Error l_pError = new Error();
              PatchManagementInterface l_pPatchManagementInterface = null;
              string l_szPatchManagementAgentInstallPath = null;
              bool l_bPatchManagementAgentInstalled = false;

              try
              {
                   // The goto statements below leave the using block, which still disposes the
                   // interface.
                   using ( l_pPatchManagementInterface = new PatchManagementInterface() )
                   {
                    l_pError = DetectIfPatchManagementAgentInstalled(ref l_bPatchManagementAgentInstalled);
                    if (l_pError.Success == false)
                    {
                        Log4cplus.WARN_LogMessage("Failed to detect if patch management agent installed");
                        l_bPatchManagementAgentInstalled = false;
                        l_pError.Reset();
                    }

                    if (l_bPatchManagementAgentInstalled == true)
                    {
                        ReportProgress(REMOVEE_PATCH_MANAGEMENT_UI_MESSAGE);
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage("The Patch Management is not Installed but the uninstall is trying to verified it by running the LANDETRO uninstall in any case");
                    }


                   // get patch management agent install path from config file
                        l_pError = ConfigurationHelper.GetPropertiesValue(	m_pAgentConfig, 
                                                                                      "PatchManagementHandler",
                                                                                      "PatchManagementAgentInstallPath",
                                                                                      ref l_szPatchManagementAgentInstallPath);
                        // A missing or empty path is not an error. It only turns off the folder
                        // check after the uninstall.
                        if ( l_pError.Success == false ||
                             String.IsNullOrEmpty( l_szPatchManagementAgentInstallPath ) )
                        {
                             a_szErrorMsg = string.Format( "Can not found patch management agent install path in config file" );
                             Log4cplus.WARN_LogMessage( "Can not found patch management agent install path in config file" );

                             // If no value found then assign an empty value
                             l_szPatchManagementAgentInstallPath = string.Empty;
                             l_pError.Reset();
                        }
                        else
                        {
                             Log4cplus.INFO_LogMessage( string.Format( "Patch Management Agent Install Path: {0}", l_szPatchManagementAgentInstallPath ) );
                        }

                   l_pError = l_pPatchManagementInterface.UnInstallPatchManagement("{160301DE-306A-4ADE-8A47-BC5790AF0486}");
                   if ( l_pError.Success == false )
                   {
                        a_szErrorMsg = string.Format( "Error: Failed to remove patch management" );
                        Log4cplus.ERROR_LogMessage( a_szErrorMsg );
                        goto label_return;
                   }

                   // Check if install path was found before
                   if ( string.IsNullOrEmpty(l_szPatchManagementAgentInstallPath) == true )
                   {
                        a_szErrorMsg = string.Format( "Warning: no value for the patch management agent install path skip the check" );
                       Log4cplus.WARN_LogMessage( a_szErrorMsg );
                       goto label_return;
                   }

                   // Check if folder not found
                   if ( Directory.Exists( l_szPatchManagementAgentInstallPath ) == false )
                   {
                        // a_szErrorMsg is set even on this success path. ForceUninstallAgent
                        // passes its own message buffer, so this text can reach its caller.
                        a_szErrorMsg = string.Format( "Info: Patch Management Agent Install Path deleted" );
                       Log4cplus.INFO_LogMessage( a_szErrorMsg );
                       goto label_return;
                   }

                   a_szErrorMsg = string.Format( "Warning: The patch management component was not remove properly" );
                   Log4cplus.WARN_LogMessage( a_szErrorMsg );
                   }
              }
              catch (Exception l_pException)
              {
                   l_pError.SetError(l_pException);
                   a_szErrorMsg = l_pError.BuildErrorReport();
                   Log4cplus.ERROR_LogMessage( a_szErrorMsg );
              }

              label_return:
              Log4cplus.DEBUG_LogMessage("Leave");

              return l_pError;
         }

         /// <summary>
         /// Detect if Patch Management Agent Installed
         /// </summary>
         /// <param name="a_bPatchManagementAgentInstalled"></param>
         /// <returns></returns>
         protected Error DetectIfPatchManagementAgentInstalled(ref bool a_bPatchManagementAgentInstalled)
         {
             // Reports the agent as installed only when the config names a non-empty path that
             // exists on disk. A config read failure returns that error with the flag false.
             Log4cplus.DEBUG_LogMessage("Enter");

             Error l_pError = new Error();
             string l_szPatchManagementInstallFolder = null;

             try
             {
                 l_pError = ConfigurationHelper.GetPropertiesValue(m_pAgentConfig,
                                                                             "PatchManagementHandler",
                                                                             "PatchManagementAgentInstallPath",
                                                                             ref l_szPatchManagementInstallFolder);
                 if (l_pError.Success == false)
                 {
                     Log4cplus.ERROR_LogMessage(string.Format("Failed to Get Properties Value : Handler name: {0}, Propertyname: {1}", "PatchManagementHandler",
                        "PatchManagementAgentInstallPath"));

                     a_bPatchManagementAgentInstalled = false;
                     goto label_return;
                 }

                 if (String.IsNullOrEmpty(l_szPatchManagementInstallFolder) == true)
                 {
                     Log4cplus.INFO_LogMessage("The Patch Management Agent is not installed on the machine");
                     a_bPatchManagementAgentInstalled = false;
                     goto label_return;
                 }

                 if (Directory.Exists(l_szPatchManagementInstallFolder) == false)
                 {
                     Log4cplus.INFO_LogMessage(string.Format("The Patch Management Agent foldre not exists {0}," +
                              "The Patch Management Agent is not installed on the machine",
                              l_szPatchManagementInstallFolder));
                     a_bPatchManagementAgentInstalled = false;
                     goto label_return;
                 }

                 Log4cplus.INFO_LogMessage(string.Format("The Patch Management Agent foldre  {0}," +
                              "The Patch Management Agent installed on the machine",
                              l_szPatchManagementInstallFolder));
                 a_bPatchManagementAgentInstalled = true;

             }
             catch (Exception l_pException)
             {
                 l_pError.SetError(l_pException);
                 Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                 a_bPatchManagementAgentInstalled = false;
             }

             label_return:
             Log4cplus.DEBUG_LogMessage("Leave");

             return l_pError;
         }
         public Error UnInstallEmbeddedService()
         {
             // Asks each engine from the factory to uninstall, and posts results that are not
             // complete to the server. The try block wraps the whole loop, so an exception for one
             // engine, including a null result from the task, ends processing of every engine
             // after it. The returned Error belongs to the last engine processed, because it is
             // reset at the start of each pass.
             Log4cplus.DEBUG_LogMessage("Enter");

             Error l_pError = new Error();
             ProcessEmbeddedServicesManager l_pProcessEmbeddedServicesManager = null;
             string l_szAssetID = string.Empty;
             EmbeddedServicesReturnRegistration l_pEmbeddedServicesReturnRegistration = null;

             try
             {
                 // Read once for all engines. With no config loaded, GetAssetID throws and no
                 // engine is processed.
                 l_szAssetID = GetAssetID();
                 string[] l_EmbeddedServiceEnginesList = EmbeddedServicesFactory.GetEmbeddedServiceEnginesList();
                 l_pProcessEmbeddedServicesManager = new ProcessEmbeddedServicesManager();
                 l_pProcessEmbeddedServicesManager.Init(null, new AutoResetEvent(false));
                 foreach (string l_EmbeddedServiceEngine in l_EmbeddedServiceEnginesList)
                 {
                     l_pError.Reset();
                     ReportProgress(string.Format("Remove embedded service {0}", l_EmbeddedServiceEngine));
                     IEmbeddedServicesEngine l_pEmbeddedServicesEngine = EmbeddedServicesFactory.GenerateEmbeddedServiceEngine(l_EmbeddedServiceEngine);
                     // Names for which the factory returns no engine are skipped without a log
                     // entry.
                     if (l_pEmbeddedServicesEngine != null)
                     {
                         l_pEmbeddedServicesEngine.OnEmbeddedServicesRegster += new IsEmbeddedServicesRegsterDelegate(SendEmbeddedServiceUnInstalledMessageJsonFormat);
                         EmbeddedServiceData l_EmbeddedServiceData = new EmbeddedServiceData();
                         l_EmbeddedServiceData.Action = eEmbeddedServiceAction.Undeploy;
                         l_EmbeddedServiceData.Name = l_EmbeddedServiceEngine;
                         EmbeddedServicesResult l_EmbeddedServicesResult = null;
                         l_pError = l_pProcessEmbeddedServicesManager.ProcessEmbeddedServicesTask(l_pEmbeddedServicesEngine, l_EmbeddedServiceData, 
                                                                        0, l_szAssetID, ref l_EmbeddedServicesResult);
                         Log4cplus.INFO_LogMessage(string.Format("l_EmbeddedServicesResult.State = {0}", l_EmbeddedServicesResult.State));
                         // Besides the event subscription above, the result is posted directly
                         // when the task ends in any state other than COMPLETE. A failed post is
                         // logged and cleared.
                         if (l_EmbeddedServicesResult.State != EmbeddedServicesState.UninstallSuccess )
                         {                                                
                             l_pError = SendEmbeddedServiceUnInstalledMessageJsonFormat(l_EmbeddedServicesResult, ref l_pEmbeddedServicesReturnRegistration);
                             if (l_pError.Success == false)
                             {
                                 Log4cplus.ERROR_LogMessage(string.Format("Failed to send the embeddedservice {0} uninstall message back to fenberex server", l_EmbeddedServiceEngine));
                                 l_pError.Reset();
                             }
                         }

                     }
                 }
             }
             catch (Exception l_pException)
             {
                 l_pError.SetError(l_pException);
                 Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
             }

             Log4cplus.DEBUG_LogMessage("Leave");

             return l_pError;
         }
         /// <summary>
         /// Returns the value of the machine-ID method whose name equals the configured type, or an
         /// empty string when none matches. Dereferences m_pAgentConfig, so it needs a loaded
         /// config.
         /// </summary>
         protected string GetAssetID()
         {
             string l_szAssetID = string.Empty;
             string l_szMachineIdType = null;

             Log4cplus.DEBUG_LogMessage("Enter");

             // Agent exists so read the Asset ID from the config file

             List<MachineIdMethod> l_pMachineIdMethodList = m_pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig.m_oHandlerPropertyList;
             l_szMachineIdType = m_pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig.type;
             foreach (MachineIdMethod l_szMachineIdMethod in l_pMachineIdMethodList)
             {
                 if (l_szMachineIdMethod.name == l_szMachineIdType)
                 {
                     l_szAssetID = l_szMachineIdMethod.value;
                     break;
                 }
             }
             Log4cplus.DEBUG_LogMessage("Leave");
             return l_szAssetID;
         }
         /// <summary>
         /// Posts the result as UTF-8 JSON to a URL tail built from the result name. For example,
         /// Name "Svc" gives /Svc/installEmbeddedServicesResult.
         /// </summary>
         protected Error SendEmbeddedServiceUnInstalledMessageJsonFormat(EmbeddedServicesResult a_EmbeddedServicesResult,
             ref EmbeddedServicesReturnRegistration l_EmbeddedServicesReturnRegistration)
         {
             Log4cplus.DEBUG_LogMessage("Enter");
             Error l_pError = new Error();
             string l_szJsonFormat = null;
             byte[] l_szMessageForServer = null;
             ImplPostStructureEx l_pImplPostStructureEx = null;
   
             try
             {
                 l_szJsonFormat = JsonConvert.SerializeObject(a_EmbeddedServicesResult);
                 l_szMessageForServer = Encoding.UTF8.GetBytes(l_szJsonFormat);
                 l_pImplPostStructureEx = new ImplPostStructureEx();

                 l_pImplPostStructureEx.m_ActionDescription = "addonsConsume";
                 l_pImplPostStructureEx.m_AddRdsNameToUrlTail = true;
                 l_pImplPostStructureEx.m_bForceSendRequestInDisableAgentState = false;
                 l_pImplPostStructureEx.m_bPost = true;
                 l_pImplPostStructureEx.m_bUseRds = true;
                 l_pImplPostStructureEx.m_ContentType = "application/json";
                 l_pImplPostStructureEx.m_HandlerData = l_szMessageForServer;
                 l_pImplPostStructureEx.m_ServletName = "addonsConsume";
                 l_pImplPostStructureEx.m_UrlTail = string.Format("/{0}/installEmbeddedServicesResult", a_EmbeddedServicesResult.Name);
                 l_pImplPostStructureEx.PostFinalizeOperationDelegate = new PostFinalizeOperationDelegate(SendEmbeddedServiceUnInstalledMessageJsonFormatCallback);
                 l_pImplPostStructureEx.SessionID = 0;

                 // The callback stores the server reply in m_EmbeddedServicesReturnRegistration.
                 // Whatever that field holds after the post, possibly a reply for an earlier
                 // engine, is copied to the ref parameter.
                 l_pError = SendEmbeddedServiceTaskResult(l_pImplPostStructureEx);
                 if (l_pError.Success == false)
                 {
                     Log4cplus.ERROR_LogMessage("Failed to send embedded service task result");
                 }

                 // Set the EmbeddedServicesReturnRegistration structure
                 if (m_EmbeddedServicesReturnRegistration != null)
                 {
                     l_EmbeddedServicesReturnRegistration = new EmbeddedServicesReturnRegistration();
                     l_EmbeddedServicesReturnRegistration = m_EmbeddedServicesReturnRegistration;
                 }
             }
             catch (Exception e)
             {
                 l_pError.SetError(e);
                 Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
             }

             Log4cplus.DEBUG_LogMessage("Leave");

             return l_pError;
         }
         /// <summary>
         /// Returns false only when a successful post yields a reply that deserializes to null.
         /// Failed posts and exceptions are logged and still return true. The server data is read
         /// as JSON text through ToString().
         /// </summary>
         bool SendEmbeddedServiceUnInstalledMessageJsonFormatCallback(object a_DataFromServer, bool a_Result, object a_DataFromAgent)
         {
             EmbeddedServicesReturnRegistration l_EmbeddedServicesReturnRegistration = null;
             Error l_pError = new Error();
             try
             {
                 if (a_Result == false)
                 {
                     Log4cplus.ERROR_LogMessage("The Post failed");
                 }
                 else
                 {
                     Log4cplus.INFO_LogMessage("The Post is sucesses");

                     ImplPostStructureEx l_pImplPostStructureEx = (ImplPostStructureEx)a_DataFromAgent;

                     l_EmbeddedServicesReturnRegistration = JsonConvert.DeserializeObject<EmbeddedServicesReturnRegistration>(a_DataFromServer.ToString());
                     if (l_EmbeddedServicesReturnRegistration == null)
                     {
                         Log4cplus.ERROR_LogMessage("Failed deserialize object from server");
                         return false;
                     }
                     m_EmbeddedServicesReturnRegistration = new EmbeddedServicesReturnRegistration();
                     m_EmbeddedServicesReturnRegistration = l_EmbeddedServicesReturnRegistration;                    
                 }
             }
             catch (Exception l_pException)
             {
                 l_pError.SetError(l_pException);
                 Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
             }

             return true;
         }

         /// <summary>
         /// Posts an activity log entry of type Deployment that carries a_Message, serialized as
         /// XML with XmlSerializer. The install folder is found the same way as in
         /// CleanUpForNewMSI. Init must succeed, because the asset ID and the account are read
         /// afterwards.
         /// </summary>
         public Error SendServiceUninstalledMessageXmlFormat(String a_Message)
         {
             Log4cplus.DEBUG_LogMessage("Enter");
            

             Error l_pError = new Error();
             
             byte[] l_szMessageForServer = null;
             ImplPostStructureEx l_pImplPostStructureEx = null;
             XmlSerializer l_pXmlSerializer = null;
             MemoryStream l_pMemoryStream = null;
             EmbeddedServicesResult l_EmbeddedServicesResult = null;
             activityLogEntry l_activityLog = null;
             AgentConfig l_pAgentConfig = null;
             string l_szAssetID = string.Empty;
             string l_szAgentInstallPath = string.Empty;
             string l_szInit = string.Empty;
             
             try
             {
                // Get Agent Path From the service bin path
                 l_pError = ExternalCallServiceControlInterface.GetServiceBinPath("FenbeRexAgent", ref l_szAgentInstallPath);
                 if (l_pError.Success == false)
                 {
                     Log4cplus.ERROR_LogMessage(string.Format("Failed to get service bin path {0}", "FenbeRexAgent"));
                     l_pError.Reset();

                     l_szAgentInstallPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                 }
                 else
                 {
                     l_szAgentInstallPath = l_szAgentInstallPath.Replace("\"", "");
                     l_szAgentInstallPath = l_szAgentInstallPath.Trim();
                     l_szAgentInstallPath = Path.GetDirectoryName(l_szAgentInstallPath);
                 }
                 Log4cplus.Persistent_LogMessage(string.Format("Runing Folder: {0}", l_szAgentInstallPath));
                 
                 // The message from Init is discarded, and only a generic failure is returned.
                 if (Init(l_szAgentInstallPath, 0, ref l_szInit) == false)
                 {
                     l_pError.SetError(0, string.Format("Failed to init the uninstall engine"));
                     Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                     goto label_return;
                 }


                 // Building the message
                 l_EmbeddedServicesResult = new EmbeddedServicesResult();
                 l_pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                 

                 // Create the activtyLog Slover File 
                 l_activityLog = new activityLogEntry();
                 l_activityLog.AssetId = GetAssetID();
                 // The account comes from the CSingleton instance, while the asset ID comes from
                 // the m_pAgentConfig that Init loaded.
                 l_activityLog.AccountId = l_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                 l_activityLog.Description = a_Message;
                 l_activityLog.ProtocolVersion = 1;
                 l_activityLog.Type = "Deployment";

                 // Serialize the xml
                 l_pXmlSerializer = new XmlSerializer(typeof(activityLogEntry));
                 using (l_pMemoryStream = new MemoryStream())
                 {
                     l_pXmlSerializer.Serialize(l_pMemoryStream, l_activityLog);
                     l_szMessageForServer = l_pMemoryStream.ToArray();
                 }

                 l_pImplPostStructureEx = new ImplPostStructureEx();

                 l_pImplPostStructureEx.m_ActionDescription = "activityLogEntry";
                 l_pImplPostStructureEx.m_AddRdsNameToUrlTail = true;
                 l_pImplPostStructureEx.m_bForceSendRequestInDisableAgentState = false;
                 l_pImplPostStructureEx.m_bPost = true;
                 l_pImplPostStructureEx.m_bUseRds = true;
                 l_pImplPostStructureEx.m_ContentType = "application/xml";
                 l_pImplPostStructureEx.m_HandlerData = l_szMessageForServer;
                 l_pImplPostStructureEx.m_ServletName = "activityLogEntry";
                 // There is no URL tail and no completion callback, so the reply to this post is
                 // not read.
                 l_pImplPostStructureEx.m_UrlTail = null;
                 l_pImplPostStructureEx.PostFinalizeOperationDelegate = null;
                 l_pImplPostStructureEx.SessionID = 0;

                 l_pError = SendEmbeddedServiceTaskResult(l_pImplPostStructureEx);
                 if (l_pError.Success == false)
                 {
                     Log4cplus.ERROR_LogMessage("Failed to send embedded service task result");
                 }
             }
             catch (Exception e)
             {
                 l_pError.SetError(e);
                 Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
             }

             label_return:
             Log4cplus.DEBUG_LogMessage("Leave");

             return l_pError;
         }
         /// <summary>
         /// RDS is chosen whenever its URL is non-empty. Otherwise the direct server parameters are
         /// used.
         /// </summary>
         bool useRDS()
         {
             return !string.IsNullOrEmpty(m_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters.URL);
         }
         void SetupNetworkParameters(CurrentServerRDSConf a_CurrentServerRDSConf)
         {
             if (useRDS() == true)
             {
                 a_CurrentServerRDSConf.SetNetworkParameters(m_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters);
                 a_CurrentServerRDSConf.m_UseRds = true;
                 a_CurrentServerRDSConf.m_RdsConfigured = true;
                 a_CurrentServerRDSConf.m_CurrentRdsName = m_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName;
             }
             else
             {

                 a_CurrentServerRDSConf.SetNetworkParameters(m_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters);
                 a_CurrentServerRDSConf.m_UseRds = false;
                 a_CurrentServerRDSConf.m_RdsConfigured = false;
                 a_CurrentServerRDSConf.m_CurrentRdsName = "FenbeRex Server";
             }
             
         }
         protected Error SendEmbeddedServiceTaskResult(ImplPostStructureEx a_ImplPostStructureEx)
         {
             Log4cplus.DEBUG_LogMessage("Enter");

             Error l_pError = new Error();
             PostToServerMsgQ l_pPostToServerMsgQ = null;
             CurrentServerRDSConf l_pCurrentServerRDSConf = null;

             try
             {
                 l_pPostToServerMsgQ = new PostToServerMsgQ();
                 if (l_pPostToServerMsgQ.Init() == false)
                 {
                     Log4cplus.ERROR_LogMessage("Failed to init Post To Server MsgQ");
                     goto label_return;
                 }

                 l_pCurrentServerRDSConf = new CurrentServerRDSConf();
                 SetupNetworkParameters(l_pCurrentServerRDSConf);

                 // The network parameters are filled in first, then applied to the queue, and only
                 // then is the message posted.
                 l_pPostToServerMsgQ.FlipServerCommunicationSettings( ref l_pCurrentServerRDSConf );
                 l_pPostToServerMsgQ.CheckAndCopyNewHttpServerUrl();
                
                 // post the message
                 if (l_pPostToServerMsgQ.PostToServer(a_ImplPostStructureEx) == false )
                 {
                     l_pError.SetError(0, "Failed to post Json result to the fenberex server");
                 }
             }
             catch (Exception e)
             {
                 l_pError.SetError(e);
                 Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
             }


             label_return:
             Log4cplus.DEBUG_LogMessage("Leave");

             return l_pError;
         }

         protected Error DeleteMsiRegistryKeys()
         {
             // A missing key counts as success. The key is opened only to test that it exists, and
             // it is closed before DeleteSubKeyTree so no handle is held on the tree being
             // deleted. Needs write access to HKEY_LOCAL_MACHINE. In a 32-bit process on 64-bit
             // Windows, this path is subject to registry redirection.
             Log4cplus.DEBUG_LogMessage("Enter");

             Error l_pError = new Error();
             RegistryKey regkey = null;

             try
             {
                 regkey = Registry.LocalMachine.OpenSubKey(AGENT_SETTING_REGISTRY_PATH, true);
                 if (regkey == null)
                 {
                     Log4cplus.INFO_LogMessage(String.Format("The agent setting regsitry is not found {0}", AGENT_SETTING_REGISTRY_PATH));
                     goto label_return;
                 }
                 regkey.Close();
                 regkey = null;

                 Registry.LocalMachine.DeleteSubKeyTree(AGENT_SETTING_REGISTRY_PATH);

             }
             catch (Exception e)
             {
                 l_pError.SetError(e);
                 Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
             }

             // regkey is non-null here only if an exception came before the close above.
             if (regkey != null)
             {
                 regkey.Close();
                 regkey = null;
             }
             
             label_return:
             
             Log4cplus.DEBUG_LogMessage("Leave");

             return l_pError;
         }
         #endregion

         /// <summary>
         /// Build the agent update parameters for the feature device pack type
         /// </summary>
         protected bool BuildAgentUpdateParameters( 
              string a_szFeatureDevicePackType,
              ref string a_szErrorMsg )
         {
              // Builds an uninstall request with a single operation. The type string is matched
              // case-insensitively against ClassicUninstall and ProxyPatchManagementUninstall. Any
              // other value returns false, and a null value throws and is caught as false.
              Log4cplus.DEBUG_LogMessage( "Enter" );

              bool l_bResult = true;

              try
              {
                   m_pAgentUpdateParameters = new AgentUpdateParameters();

                   m_pAgentUpdateParameters.RequiredAgentOperation = new AgentTypes[ 1 ];
                   m_pAgentUpdateParameters.RequiredAgentOperation[0] = new AgentTypes();

                   m_pAgentUpdateParameters.Uninstall = 1;

                   if ( a_szFeatureDevicePackType.ToLower() == "ClassicUninstall".ToLower() )
                   {
                        m_pAgentUpdateParameters.RequiredAgentOperation[0].SelectFeatureOperation = AgentTypesSelectFeatureOperation.RemoveClassic;
                   }
                   else if ( a_szFeatureDevicePackType.ToLower() == "ProxyPatchManagementUninstall".ToLower() )
                   {
                        m_pAgentUpdateParameters.RequiredAgentOperation[0].SelectFeatureOperation = AgentTypesSelectFeatureOperation.RemovePGFI;
                   }
                   else
                   {
                        a_szErrorMsg = string.Format( "Error: Unsupported  feature device pack type: {0}", a_szFeatureDevicePackType );
                        Log4cplus.ERROR_LogMessage( a_szErrorMsg );

                        l_bResult = false;
                        goto label_return;
                   }
              }
              catch (Exception l_pException)
              {
                   a_szErrorMsg = string.Format( "Exception occurred ,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_pException.Message);
                   Log4cplus.ERROR_LogMessage( a_szErrorMsg );
                   l_bResult = false;
              }

              label_return:

              Log4cplus.DEBUG_LogMessage( "Leave" );

              return l_bResult;
         }

         #region IDisposable Members

         public void Dispose()
         {
         }

         #endregion
    }
}
