/*
 * Receives agent-upgrade requests and queues them for a synchronization engine, after preparing
 * the agent's install state on first use. Init must run first and must succeed completely: it
 * cleans an older agent folder recorded in a marker file, registers the agent's uninstall entry,
 * and creates the UpgradeSynchronizationEngine. Start and Stop drive that engine. InvokeAction
 * accepts only the upgrade opcode. That path strips a version prefix and compares the result with
 * the configured current version. When an upgrade is needed, it enqueues an UpgradeTaskInformation
 * for the engine. The m_bIsInstall flag and the engine instance are the state that Init, Start,
 * Stop, InvokeAction and Dispose share.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Text;

using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.Upgrade
{
    /// <summary>
    /// The Upgrade Handler 
    /// </summary>
    internal class UpgradeHandler : Handler, IDisposable
    {
        #region Consts...

        /// <summary>
        /// The maximum string size of Upgrade Version from the Service
        /// </summary>
        public const int UPGRADED_MAX_VERSION_SIZE = 3;
        /// <summary>
        /// The name of zip directory that hold the service update
        /// </summary>
        public const string UPDATE_FOLDER_NAME = @"update";
        #endregion //Consts...

        #region Class veriables...

        /// <summary>
        /// Object indicating if the object as been interiated
        /// </summary>
        protected bool m_bIsInstall;

        /// <summary>
        /// The Stop Event
        /// </summary>
        protected AutoResetEvent m_pStopEvent;
        /// <summary>
        /// Stop Event flag 
        /// </summary>
        protected bool m_bStopEventOccurred;

        /// <summary>
        /// Upgrade Synchronizatio Engine
        /// </summary>
        protected UpgradeSynchronizationEngine m_pUpgradeSynchronizationEngine;
        #endregion //Class veriables...

        #region Class Helper Method ...

        /// <summary>
        /// Invoke Upgrade Handling
        /// </summary>
        /// <param name="a_szNewAgentVersion">New Agent Vesion</param>
        /// <returns>On Success eSAEnumerationsError.SAHW_NO_ERR else the error that occurred</returns>
        protected eSAEnumerationsError InvokeUpgradeHandling(string a_szNewAgentVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error pError = new Error();
            eSAEnumerationsError eResult = eSAEnumerationsError.SAHW_NO_ERR;

            string szcorrectNewAgentVersion = null;
            bool bIfNeedToUpgrade = false;
            string szCurrent_AgentVersion = string.Empty;
            string szUpgrade_Version = string.Empty;
            string szCurrent_AgentRevision = string.Empty;
            AgentConfig pAgentConfig = null;
            UpgradeTaskInformation pUpgradeTaskInformation = null;

            // The prefix is stripped first because the version comparison below uses the corrected
            // string. For example, "aa.5.2.1" becomes "5.2.1". A null or failing input returns
            // SAHW_ERR_WRONG_AGENT_VERSION_FORMAT, and nothing is queued.
            if (!CorrectPrefixAgentVersion(a_szNewAgentVersion, ref szcorrectNewAgentVersion))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to correct prefix agent version: {0}", a_szNewAgentVersion));
                eResult = eSAEnumerationsError.SAHW_ERR_WRONG_AGENT_VERSION_FORMAT;
                goto Leave;
            }

            // The current version comes from the shared AgentConfig singleton.
            // UPGRADED_MAX_VERSION_SIZE (3) is passed to the helper together with both versions.
            // The helper reports the decision through bIfNeedToUpgrade, and its return value
            // reports whether the check itself succeeded.
            pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            if (!VersionsHelper.IfNeedToUpgrade(pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion, szcorrectNewAgentVersion, UPGRADED_MAX_VERSION_SIZE, ref bIfNeedToUpgrade).Success)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to check if need to Upgrade agent"));
                eResult = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                goto Leave;
            }
            // When no upgrade is needed, the result is not an error. eResult stays SAHW_NO_ERR and
            // no task is created.
            if (false == bIfNeedToUpgrade)
            {
                Log4cplus.INFO_LogMessage(string.Format("The Current agent version {0} no need to Upgrade",
                    pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion));
                goto Leave;
            }

            Log4cplus.INFO_LogMessage(string.Format("The Current agent version {0} New Agent version {1} ",
                    pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion,a_szNewAgentVersion.ToLower()));

            // The queued task takes a_szNewAgentVersion as received. The prefix-stripped form is
            // used only for the comparison above.
            pUpgradeTaskInformation = new UpgradeTaskInformation();
            pUpgradeTaskInformation.TargetUpgradeVersion = a_szNewAgentVersion;

            // This method does not run the upgrade itself. It returns as soon as the task is
            // handed to the engine created in Init.
            if (!m_pUpgradeSynchronizationEngine.EnqueueNewUpgradeTask(pUpgradeTaskInformation))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to enqueue upgrade task"));
                eResult = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                goto Leave;
            }

            // Every path exits through this label, so the Enter and Leave log lines always pair
            // up.
            Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return eResult;
        }

        /// <summary>
        /// Correct Prefix Agent Version
        /// </summary>
        /// <param name="a_szNewAgentVersion">New Agent Version</param>
        /// <param name="a_szCorrectNewAgentVersion">Correct New Agent Version</param>
        /// <returns>On Success true else false</returns>
        protected bool CorrectPrefixAgentVersion(string a_szNewAgentVersion, ref string a_szCorrectNewAgentVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bResult = true;
            int iNearAgentConstractIndex = 0;

            try
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: New agent version for correct {0} Fixing bug: {1}", a_szNewAgentVersion, "13761"));
                // IndexOf finds the first occurrence of the marker. A null input throws here and
                // lands in the catch, which returns false.
                iNearAgentConstractIndex = a_szNewAgentVersion.IndexOf("aa.");
                // Without the marker, the version is passed through unchanged and the call
                // succeeds.
                if (iNearAgentConstractIndex == -1)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The New agent version is not need to be correct"));
                    a_szCorrectNewAgentVersion = a_szNewAgentVersion;
                    bResult = true;
                    goto Leave;
                }

                // Everything after the first marker is kept. For example, in "x.aa.5.2" the marker
                // sits at index 2, 2 + 3 = 5, and the result is "5.2".
                a_szCorrectNewAgentVersion = a_szNewAgentVersion.Substring(iNearAgentConstractIndex + ("aa.").Length);
                Log4cplus.INFO_LogMessage(string.Format("Info: New correct agent version {0}",a_szCorrectNewAgentVersion));
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), err.Message));
                bResult = false;
            }
        Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Register the agent in uninstall control.
        /// </summary>
        /// <returns>On success true otherwise false</returns>
        protected bool RegisterTheAgentInUninstallList()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            string szCurrent_AgentVersion = pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;
            
            try
            {
                Log4cplus.INFO_LogMessage("Info: Register The Agent In  uninstall");

                // An exception thrown while touching the registry is caught below and becomes
                // false. Either kind of failure makes Init stop with SAHW_ERR_INTERNAL.
                bResult = RegisterUninstallAgent();
                if (!bResult)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to register the agent in  uninstall"));
                    bResult = false;
                }
            } catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), err.Message));
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Register Uninstall Agent
        /// here we register the agent for the old products not for the new msi
        /// </summary>
        /// <returns>On success true else fales</returns>
        protected bool RegisterUninstallAgent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error pError = new Error();
            bool bResult = true;
            StringBuilder szUninstallString = null;
            string szArgument = null;
            //The new intaller upgrade code decleared in WIX 
            const string NEW_WIX_MSI_UPGRADE_CODE_REGISTRY_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\A94431B6F65B9194FB8DB4F5B48664B8";

            // The existence of this upgrade-code key is taken to mean that a Windows Installer
            // package installed the agent. In that case the installer owns the uninstall entry,
            // and the classic entry is removed instead of written.
            if (RegisterAgentInUninstallRegistryHelper.IsWixMisExistsInRegistry(NEW_WIX_MSI_UPGRADE_CODE_REGISTRY_KEY))
            {
                Log4cplus.INFO_LogMessage("The agent have been installed by the new wix msi therefore it will not register it self");

                // here we clean this service from the unistall list
                FeatureDevicePackManagerEngine pFeatureDevicePackManagerEngine = new FeatureDevicePackManagerEngine();
                // A failed removal is only logged as a warning, and bResult stays true, so Init
                // continues.
                if (!pFeatureDevicePackManagerEngine.DeleteClassicAgentFromUnInstallRegistry())
                {
                    Log4cplus.WARN_LogMessage("Failed to delete agent from uninstall registry");
                }
            }
            else
            {
                // Each token is quoted and followed by a space, giving "/c" "ClassicUninstall"
                // "UserInterfaceMode" with a trailing space. This string is stored as the
                // arguments of the uninstall entry.
                szUninstallString = new StringBuilder();

                szArgument = string.Format("\"{0}\" ", "/c");
                szUninstallString.Append(szArgument);

                szArgument = string.Format("\"{0}\" ", "ClassicUninstall");
                szUninstallString.Append(szArgument);

                szArgument = string.Format("\"{0}\" ", "UserInterfaceMode");
                szUninstallString.Append(szArgument);

                // The helper receives the display name, the uninstall subkey and the argument
                // string. If it fails, the method returns false, which aborts Init.
                if (!RegisterAgentInUninstallRegistryHelper.RegisterUninstallAgent("FenbeRex Agent", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{FC5E1D1D-6D3F-4844-A937-567D589F655E}", szUninstallString.ToString()).Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to register uninstall agent"));
                    bResult = false;
                    goto Leave;
                }
            }

            Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Cleans the Delphi agent folder after scheduling configured service
        /// </summary>
        /// <remarks>
        /// In the new version the agent folder has been changed
        /// The agent version should detect the fact that it is located in the original agent folder
        /// and it should follow the task of cleaning it
        /// </remarks>
        /// <returns>On success true else false</returns>
        protected bool CleanDelphiAgentFolder()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bResult = true;
            string szAgentDirPathTxt = null;
            string szServiceCurrentDirectory = null;
            string szNewAgentPath = null;
            bool bDeleteConfFile = false;
            Process pAgentUpdateProcess = null;
            int iAgentProcessID = 0;
            string szServicePath = null;
            try
            {
                // This relative path is resolved later against the old agent folder, not the
                // current one.
                szServicePath = Path.Combine(UPDATE_FOLDER_NAME, "FenbeRexAgentUpdate.exe");
                // The running assembly's directory serves both to find the marker file and to
                // check whether the agent still runs from the recorded folder.
                szServiceCurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // If the marker file is absent, there is nothing to clean. The method returns
                // true, and neither the folder nor the file is touched.
                szAgentDirPathTxt = Path.Combine(szServiceCurrentDirectory, @"Configuration\OldAgentPath.txt");
                if(false == File.Exists(szAgentDirPathTxt))
                {
                    goto Leave;
                }

               // The file is read as UTF-16. Line one must hold the old folder path and line two a
               // process ID. A file with fewer than two lines throws on the index, reaches the
               // outer catch, returns false and keeps the marker.
               string[] szPathList = File.ReadAllLines(szAgentDirPathTxt, Encoding.Unicode);
               szNewAgentPath = szPathList[0];

               // A process ID that is not numeric becomes 0, which skips the wait below.
               if (!int.TryParse(szPathList[1], out iAgentProcessID))
               {
                   iAgentProcessID = 0;
               }
               else
               {
                   Log4cplus.INFO_LogMessage(string.Format("Info: Process Id {0}", iAgentProcessID));
               }

               // Paths are compared case-insensitively after trimming. If they match, the agent is
               // running from the recorded folder, so nothing is deleted, but the marker is
               // dropped so the check does not repeat.
               if (szServiceCurrentDirectory.ToLower().Trim() == szNewAgentPath.ToLower().Trim())
               {
                   Log4cplus.INFO_LogMessage(string.Format("Info: The Agent was not replaced folder"));
                   bDeleteConfFile = true;
                   goto Leave;
               }

               // The folder is already gone, so only the marker needs removing.
               if (!Directory.Exists(szNewAgentPath))
               {
                   Log4cplus.INFO_LogMessage(string.Format("Info: Can not Found Folder  {0}", szNewAgentPath));
                   bDeleteConfFile = true;
                   goto Leave;
               }

               // The folder is deleted only when its last path segment is "fenberex"
               // (case-insensitive). Any other recorded path is refused, and its marker file is
               // dropped.
               if (new DirectoryInfo(szNewAgentPath).Name.ToLower() != "fenberex" )
               {
                   Log4cplus.INFO_LogMessage(string.Format("Info: The target Path is Invalid path {0}", szNewAgentPath));
                   bDeleteConfFile = true;
                   goto Leave;
               }

               // This joins the old folder with update\FenbeRexAgentUpdate.exe. That exe must
               // exist inside the old folder before the folder is deleted.
               szServicePath = Path.Combine(szNewAgentPath, szServicePath);
               if (!File.Exists(szServicePath))
               {
                   Log4cplus.INFO_LogMessage(string.Format("Info: Can not file {0}", szServicePath));
                   bDeleteConfFile = true;
                   goto Leave;
               }

                try
                {
                    // An ID of 0 means no process is looked up, and the deletion goes ahead
                    // without waiting.
                    if(iAgentProcessID != 0)
                    {
                         // GetProcessById throws when no process has that ID. The inner catch logs
                         // this, and the deletion still proceeds.
                         pAgentUpdateProcess = Process.GetProcessById(iAgentProcessID);
                    }

                    if (pAgentUpdateProcess != null && !pAgentUpdateProcess.HasExited)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: Update Processes Still Working Wait for exit"));
                        // The wait lasts at most 5000 ms. On timeout the failure is only logged,
                        // and the folder deletion is still attempted.
                        if (!pAgentUpdateProcess.WaitForExit(5000))
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The Processes {0} not exit ", pAgentUpdateProcess.ProcessName));
                        }
                    }
                }
                catch (Exception ex)
                {                    
                    Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred,When try to wait for Process. System Error: {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), ex.Message));
                }           


               // The delete is recursive. If it fails, for example on a file still in use, control
               // goes to the outer catch: the result is false and the marker is kept, so the next
               // Init tries again.
               Directory.Delete(szNewAgentPath, true);
               bDeleteConfFile = true;
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), err.Message));
                bResult = false;
            }
    // The marker is removed only on the paths that set bDeleteConfFile. These are the resolved
    // cases, never the early exit for a missing file or an exception.
    Leave:

            try
            {
                if (bDeleteConfFile)
                {
                    // If removing the marker fails, the method returns false even when the folder
                    // itself was deleted.
                    File.Delete(szAgentDirPathTxt);
                }
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), err.Message));
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }
        #endregion //Class Helper Method ...

        #region Class Inteface Method ...

        /// <summary>
        /// Init Handler
        /// </summary>
        /// <returns>On Success eSAEnumerationsError.SAHW_NO_ERR else the error that occurred</returns>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eHandlerError = eSAEnumerationsError.SAHW_NO_ERR;
            string szData = string.Empty;
            string szTmpData = string.Empty;
            string szCurrent_AgentVersion = string.Empty;
            string szUpgrade_Version = string.Empty;
            string szCurrent_AgentRevision = string.Empty;
            AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

            // A second Init after success returns SAHW_ERR_ALREADY_INITIALIZED and changes
            // nothing.
            if (m_bIsInstall)
            {
                eHandlerError = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                Log4cplus.WARN_LogMessage(string.Format("Warning: Upgrade Handler all ready initialized"));
                goto Leave;
            }

            // The event is created before the checks below, so a retry after a failed Init
            // replaces it with a new one.
            m_pStopEvent = new AutoResetEvent(false);
            // The configuration must declare the handler under this name, or Init stops with
            // SAHW_ERR_MISSING_SETTINGS.
            if (ConfigurationHelper.FindHandler("AgentUpgradeHandler", pAgentConfig) == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Missing Handler from config file :{0}", "AgentUpgradeHandler"));
                eHandlerError = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
                goto Leave;
            }
            // A cleanup failure is only a warning, so Init carries on to registration.
            if (!CleanDelphiAgentFolder())
            {
                Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to Delete Old Agent Folder"));
            }

            // Unlike the cleanup, a registration failure aborts Init before the engine is created.
            if (!RegisterTheAgentInUninstallList())
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed register the agent in uninstall"));
                eHandlerError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                goto Leave;
            }

            // The engine receives this handler in its Init call.
            m_pUpgradeSynchronizationEngine = new UpgradeSynchronizationEngine();
            if (!m_pUpgradeSynchronizationEngine.Init(this))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to init upgrade synchronization engine"));
                eHandlerError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                goto Leave;
            }
            // The handler counts as installed only once every step has succeeded, so a failed
            // Init leaves IsInstalled and InvokeAction rejecting requests, and the next request
            // runs Init again.
            m_bIsInstall = true;

            Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return eHandlerError;
        }

        /// <summary>
        /// Enable/Disable The Handler
        /// </summary>
        /// <param name="_Enable">Enable/Disable </param>
        /// <param name="ID">The Handler ID</param>
        /// <returns></returns>
        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Check if Handler Is Installd 
        /// </summary>
        /// <returns>On Success true else false</returns>
        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eHandlerError = eSAEnumerationsError.SAHW_NO_ERR;
            // Installation is judged only by the flag that Init sets at its end.
            if (!m_bIsInstall)
            {
                eHandlerError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eHandlerError;
        }

        /// <summary>
        /// Start Handler
        /// </summary>
        /// <returns>On success true else false</returns>
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRes = true;
            string szData = string.Empty;
            string szTmpData = string.Empty;
            string szCurrent_AgentVersion = string.Empty;
            string szUpgrade_Version = string.Empty;
            string szCurrent_AgentRevision = string.Empty;

            try
            {
                // The engine exists only if Init got that far. Otherwise the call throws, and the
                // catch turns the exception into false.
                bRes = m_pUpgradeSynchronizationEngine.Start();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to start upgrade synchronization engine"));
                    bRes = false;
                }
                Log4cplus.INFO_LogMessage(string.Format("Info: The upgrade synchronization engine started"));
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), err.Message));
                bRes = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }

        /// <summary>
        /// Stop Handler
        /// </summary>
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            string szData = string.Empty;
            string szTmpData = string.Empty;
            string szCurrent_AgentVersion = string.Empty;
            string szUpgrade_Version = string.Empty;
            string szCurrent_AgentRevision = string.Empty;
            try
            {
                m_bStopEventOccurred = false;
                // Because this is an AutoResetEvent, Set releases a single waiting thread and then
                // resets.
                m_pStopEvent.Set();
                // An engine stop failure is only logged. Stop returns nothing, so callers cannot
                // see it.
                if (!m_pUpgradeSynchronizationEngine.Stop())
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to stop upgrade synchronization engine"));
                }

                Log4cplus.INFO_LogMessage(string.Format("Info: The upgrade synchronization engine stopped"));
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), err.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Process Object From Server
        /// </summary>
        /// <param name="iOpcode">The Operation Code</param>
        /// <param name="pData">The Data</param>
        /// <param name="pResultData">Result Data</param>
        /// <returns>On success true else false</returns>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eResult = eSAEnumerationsError.SAHW_NO_ERR;
            // Every opcode is rejected until Init has completed successfully.
            if (!m_bIsInstall)
            {
                eResult = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(string.Format("Error The handler {0} not install", "BroadcastHandler"));
                goto Leave;
            }
            
            switch (iOpcode)
            {
                case eSAHWEventID.SAHW_AGENT_UPGRADE:
                    // A null payload casts to null and comes back as
                    // SAHW_ERR_WRONG_AGENT_VERSION_FORMAT. A payload of another type makes the
                    // cast throw, and nothing in this method catches that.
                    eResult = InvokeUpgradeHandling((string)pData);
                    // A request that needs no upgrade still counts as success here.
                    if (eResult != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error when try to Upgrade the agent to new version,Error :{0}", Enum.GetName(typeof(eSAEnumerationsError), eResult)));
                        goto Leave; 
                    }

                    break;
                default:
                    // Any opcode other than SAHW_AGENT_UPGRADE gets SAHW_ERR_UNKNOWN_HW_TYPE.
                    Log4cplus.ERROR_LogMessage(string.Format("Unknown Type of  iOpcode: {0} in  ChatHandler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                    eResult = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                    break;
            }



        Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return eResult;
        }

        /// <summary>
        /// Dispose Of Object
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szData = string.Empty;
            try
            {
                // Stop runs before the engine is disposed, so the engine is halted first. Any
                // exception that Stop throws is caught inside Stop.
                Stop();
                if (m_pUpgradeSynchronizationEngine != null)
                {
                    m_pUpgradeSynchronizationEngine.Dispose();
                    // Clearing the reference means a second Dispose skips disposing the engine
                    // again.
                    m_pUpgradeSynchronizationEngine = null;
                }
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), err.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion //Class Inteface Method ...
    }
}
