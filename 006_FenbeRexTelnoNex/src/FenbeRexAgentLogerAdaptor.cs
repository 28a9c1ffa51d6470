/*
 * Upgrades an installed agent service in place and can roll the upgrade back. MainUpgradeEngine
 * reads the service's ImagePath to choose a BaseUpgradeEngine subclass. It then hands that engine
 * its own folder, the caller's zip method and the agent folder. UpgradeAgent drives the engine
 * through a fixed chain of download, extract, backup, stop, replace, redirect and restart steps;
 * once the service has been stopped, a failing step triggers RollBackAgent, which restores backups
 * and the service path. The remaining public methods reuse the detected engine for settings
 * import, config merging and post-MSI work, so DetectAgentType or UpgradeAgent must have run
 * first.
 */
using System;
using System.Linq;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using Error = FenbeRex.ZendaNex.Error;
using AgentConfiguration = FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.TelnoNex
{
    public class MainUpgradeEngine
    {
        /// <summary>
        /// Zip routine from the caller of UpgradeAgent. DetectAgentType copies it into the new
        /// engine, which is why UpgradeAgent stores it before detecting.
        /// </summary>
        protected MethodInfo m_ZipMethod = null;
        /// <summary>
        /// Set by DetectAgentType to a DelphiUpgradeEngine or NetUpgradeEngine and left null when
        /// the executable name is not recognised. Every method except the constructor and
        /// DetectAgentType dereferences it.
        /// </summary>
        private BaseUpgradeEngine m_oBaseUpgradeEngine = null;
        protected string m_szLocalPath;
        public MainUpgradeEngine()
        {
            Log4cplus.InitLogger();
            // The folder of the running assembly, handed to the engine as its LocalPath.
            m_szLocalPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

   
        protected bool UpgradeFromDelphiAgent()
        {
            bool bRetVal = false;

            return bRetVal;
        }

        /// <summary>
        /// Picks the upgrade engine from the executable name in the FenbeRexAgent service's
        /// ImagePath. Returns false when the path is missing, has no file name or names an unknown
        /// executable.
        /// </summary>
        public bool DetectAgentType()
        {
            Log4cplus.DEBUG_LogMessage("Enter");          
           bool bRetVal = true;
            string strBinPath = null;
            string strExeName = null;
            try
            {
                string strService = "ImagePath";
                // Reads the ImagePath value of the service. If that fails, strBinPath stays null
                // and detection ends with false and no engine.
                if (!ServiceControlNetInterface.GetServiceBinPath("FenbeRexAgent", strService, ref strBinPath))
                {
                    //fall back if we didn't get the path to

                    Log4cplus.ERROR_LogMessage(String.Format("Error can not found the bin path to {0}", "FenbeRexAgent"));
                    bRetVal = false;
                    goto EXIT_LBL;
                }
                //remove quotes
                strBinPath = strBinPath.Replace('"', ' ');
                // Quotes become spaces, so trimming strips them from both ends. For example, a
                // quoted "C:\Agent\FenbeRexSM.exe" becomes C:\Agent\FenbeRexSM.exe, which gives
                // the file name FenbeRexSM.exe and later the agent folder C:\Agent.
                strBinPath = strBinPath.Trim();
                strExeName = Path.GetFileName(strBinPath);
                if (String.IsNullOrEmpty(strExeName))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error Defective  agent service missing execution file name in binpath: {0}", strBinPath));
                    bRetVal = false;
                    goto EXIT_LBL;
                }
             
                // Both sides are lower-cased before comparing, so ILIAS.EXE and ilias.exe both
                // select the Delphi engine.
                if (strExeName.ToLower() == "IliAS.exe".ToLower())
                {
                    Log4cplus.INFO_LogMessage("Upgrade Delphi Agent!");
                    m_oBaseUpgradeEngine = new DelphiUpgradeEngine();       
                    goto EXIT_LBL;
                }

                if (strExeName.ToLower() == "FenbeRexSM.exe".ToLower())
                {
                    Log4cplus.INFO_LogMessage("Upgrade .Net Agent!");
                    m_oBaseUpgradeEngine = new NetUpgradeEngine();
                    goto EXIT_LBL;
                }
             
                //unknown agent type
                Log4cplus.ERROR_LogMessage(String.Format("Error unknown agent type: {0}", strBinPath));
                bRetVal = false;
            }
            catch (Exception ex)
            {
                // Logs the last Win32 error code next to the exception message, then falls through
                // to the label with whatever engine was already assigned.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }
            
            // Reached on every path. Whenever an engine exists, it receives the tool folder, the
            // zip method and the directory of the service executable, which later steps use as the
            // current agent folder.
            EXIT_LBL:
            if (m_oBaseUpgradeEngine != null)
            {
                m_oBaseUpgradeEngine.LocalPath = m_szLocalPath;
                m_oBaseUpgradeEngine.ZipMethod = m_ZipMethod;
                m_oBaseUpgradeEngine.CurrentAgentPath = Path.GetDirectoryName(strBinPath);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Undoes an upgrade: stops the service, deletes the installed files, restores backups and
        /// the service path, writes UPDATE_FAILURE into the configuration, resets the last patch
        /// scan, then starts the service. Only a failure to stop, to restore the service path or to
        /// start ends it early with false; the other steps just log.
        /// </summary>
        public bool RollBackAgent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            bool bIsNetAgent = false;

            // An exact type check, so the start call at the end is told whether the detected agent
            // is the .NET one.
            if (m_oBaseUpgradeEngine.GetType() == typeof(NetUpgradeEngine))
            {
                bIsNetAgent = true;
            }

            // If the service cannot be stopped, no files or settings are touched and false is
            // returned.
            if (! m_oBaseUpgradeEngine.StopCurrentAgentService() )
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to stop Agent service"));
                bRetVal = false;
                goto EXIT_LBL;
               
            }
            
            // The flag is true here, while UpgradeAgent passes false when removing the old files.
            if (!m_oBaseUpgradeEngine.DeleteAgentFiles(true))
            {
                Log4cplus.WARN_LogMessage(String.Format("Warning: Failed to delete of the agent files"));
                bRetVal = true;
            }

            if (!m_oBaseUpgradeEngine.RestoreBackupFiles())
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to restore of the backup files"));
                bRetVal = true;
            }
            
            if (!m_oBaseUpgradeEngine.RestoreServicePath())
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to restore service bin path"));
                bRetVal = false;
                goto EXIT_LBL;
            }

            // The configuration lives at Configuration\AgentConfigurationFile.xml under the agent
            // folder; the UPDATE_FAILURE startup property is written into that file.
            string szConfFilePath = Path.Combine(m_oBaseUpgradeEngine.CurrentAgentPath, "Configuration\\AgentConfigurationFile.xml");
            MergeAgentConfigEngine.SetAgentStartupPropertyFailure(szConfFilePath, eAgentStartupProperty.UPDATE_FAILURE.ToString());
            
            //must reset last scan time in order to restart patch scan
            bRetVal = m_oBaseUpgradeEngine.ResetPatchManagementLastScan();
            if (!bRetVal)
            {
                Log4cplus.WARN_LogMessage(String.Format("Warning: Failed to reset patch management last scan value"));
                bRetVal = true;
            }

            // Starts the service with the detected agent type, whereas UpgradeAgent always passes
            // true.
            if (! m_oBaseUpgradeEngine.StartAgentService(bIsNetAgent))
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to start of the Agent service"));
                bRetVal = false;
                goto EXIT_LBL;
            }
         
            EXIT_LBL:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Runs the whole upgrade, passing a_ValueOfFieldAgentStartupProperty into the new
        /// configuration. Each step returns a bool, and the first failure jumps to ErrorLabel.
        /// Rollback happens only if the service was already stopped, and cleanup of the temporary
        /// upgrade files happens only after full success.
        /// </summary>
        public void UpgradeAgent(MethodInfo a_ZipMethod, string a_ValueOfFieldAgentStartupProperty)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bShouleDoRollback  = false;
            bool bRetVal            = true;

            Error.Error oError = null;
            try
            {
                // Fixes the thread culture to en-US, so culture-dependent formatting and parsing
                // in the later steps behave the same on every machine.
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");

                oError = new Error.Error();

                // Must be set before DetectAgentType, which copies it into the newly created
                // engine.
                m_ZipMethod = a_ZipMethod;
                                            
                if (!DetectAgentType())
                {
                    Log4cplus.ERROR_LogMessage("Error can not detect agent type");
                    bRetVal = false;   
                    goto ErrorLabel;
                }

                Log4cplus.INFO_LogMessage("UpgradeAgent: Success to detect agent type");
                // On an old OS this call stops the service briefly and restarts it in its own
                // finally block, so the jump below needs no rollback.
                oError = IsOperatingSystemMeetMinimumRequirements();

                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("The Operating System not meet the new FenbeRex agent's version minimum requirements"));
                    goto ErrorLabel;
                }

                // Loads the current agent's communication settings into the engine;
                // BuildConfigurationFile relies on them later.
                if (!m_oBaseUpgradeEngine.ReadCommunicationValues())
                {
                    Log4cplus.ERROR_LogMessage("Error can read communication values");
                    bRetVal = false;
                    goto ErrorLabel;
                }
                Log4cplus.INFO_LogMessage("UpgradeAgent: Success to read communication values");

                // Download, extraction, script backup and config building all happen before the
                // service is stopped, so a failure in any of them leaves the running agent
                // untouched and skips rollback.
                if (!m_oBaseUpgradeEngine.DownloadUpgradePackage())
                {
                    Log4cplus.ERROR_LogMessage("Error can not download Upgrade package file");                    
                    bRetVal = false;
                    goto ErrorLabel;
                }
                Log4cplus.INFO_LogMessage("UpgradeAgent: Success to download upgrade package");

                if ( !m_oBaseUpgradeEngine.ExtractUpgradePackage())
                {
                    Log4cplus.ERROR_LogMessage("Error can not extract upgrade package file");
                    bRetVal = false;
                    goto ErrorLabel;
                }
                Log4cplus.INFO_LogMessage("UpgradeAgent: Success to extract upgrade package");

                if (!m_oBaseUpgradeEngine.BackupCustomerScripts())
                {
                    Log4cplus.ERROR_LogMessage("Error can not backup the customer scripts");
                    bRetVal = false;
                    goto ErrorLabel;
                }
                Log4cplus.INFO_LogMessage("UpgradeAgent: Success to backup customer scripts");

                // This step returns nothing, so it has no failure branch.
                m_oBaseUpgradeEngine.SetNewAgentInstallPath();
                Log4cplus.INFO_LogMessage("UpgradeAgent: Success to set new agent install path");

                if (!m_oBaseUpgradeEngine.BuildConfigurationFile(null, a_ValueOfFieldAgentStartupProperty))
                {
                    Log4cplus.ERROR_LogMessage("Error can not build config file");
                    bRetVal = false;
                    goto ErrorLabel;
                }
                Log4cplus.INFO_LogMessage("UpgradeAgent: Success to build configuration file");


                // Stopping the service is the turning point: from here on, any failing step makes
                // ErrorLabel call RollBackAgent.
                if (!m_oBaseUpgradeEngine.StopCurrentAgentService())
                {
                    Log4cplus.ERROR_LogMessage("Error can not stop agent service");
                    bRetVal = false;
                    goto ErrorLabel;
                }

                //we don't want to start rollback if we already not stop services
                bShouleDoRollback = true;

                if (!m_oBaseUpgradeEngine.BackupAgentFiles())
                {
                    Log4cplus.ERROR_LogMessage("Error can not backup Current Agent Files");
                    bRetVal = false;
                    goto ErrorLabel;
                }

                // A failed icon backup is only logged, and the upgrade continues with bRetVal
                // forced back to true.
                bRetVal = m_oBaseUpgradeEngine.BackupCustomIcon();
                if (!bRetVal)
                {                
                    Log4cplus.ERROR_LogMessage(String.Format("Warning can not backup the customer scripts"));
                    bRetVal = true;
                }

                // Passes false, compared with true in RollBackAgent.
                if (!m_oBaseUpgradeEngine.DeleteAgentFiles(false))
                {
                    Log4cplus.ERROR_LogMessage("Error can not delete current  agent files");
                    bRetVal = false;
                    goto ErrorLabel;
                }

                if (!m_oBaseUpgradeEngine.CopyNewAgentFiles())
                {                      
                    Log4cplus.ERROR_LogMessage("Error can copy the new agent files");
                    bRetVal = false;
                    goto ErrorLabel;
                }

                // Points the service at the new install location; RollBackAgent reverses this with
                // RestoreServicePath.
                if (!m_oBaseUpgradeEngine.RedirectServicePath())
                {
                    Log4cplus.ERROR_LogMessage("Error can not redirect service path");
                    bRetVal = false;
                    goto ErrorLabel;
                }

                if (!m_oBaseUpgradeEngine.CleanAddRemoveProgramsFromRegistry())
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to delete agent recode from add remove programs"));
                    bRetVal = false;
                    goto ErrorLabel;
                }
                               
                bRetVal = m_oBaseUpgradeEngine.ResetPatchManagementLastScan();
                if (!bRetVal)
                {
                    Log4cplus.WARN_LogMessage(String.Format("Warning: Failed reset patch management last scan value"));
                    bRetVal = true;
                }

                // Always passes true as the agent-type flag, whichever engine was detected.
                if (!m_oBaseUpgradeEngine.StartAgentService(true))
                {
                    Log4cplus.ERROR_LogMessage("Error can not start service");
                    bRetVal = false;
                    goto ErrorLabel;
                }

            // Reached on success and on failure alike, and bRetVal picks the branch. For example,
            // if CopyNewAgentFiles fails, bRetVal is false and bShouleDoRollback is true, so
            // RollBackAgent runs and CleanUpUpgrade does not.
            ErrorLabel: //we use goto the avoid 5 ugly '{' '}' nesting wrapped previous statement
                if (!bRetVal && bShouleDoRollback != false)
                {
                    Log4cplus.INFO_LogMessage("RollBack need to be done");
                    if (!RollBackAgent())
                    {
                        Log4cplus.ERROR_LogMessage("Error The RollBack failed");                    
                    }
                }

                //if it's success upgrade -- delete folder contain temp agent
                if (bRetVal)
                {
                    m_oBaseUpgradeEngine.CleanUpUpgrade();
                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                bRetVal = false;
            }
            finally
            {
                //be sure we save last upgrade file log
                Log4cplus.Persistent_LogMessage("Info: The Upgrade have been Completed");
                // Runs whatever happened above. It closes the logger before copying the log file
                // into the agent folder.
                CopyUpgradedLogToAgentLog();                
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }






        /// <summary>
        /// Hands every ref parameter to the detected engine, which fills them with the current
        /// agent's settings. The engine takes a_ConfigRandomMachineID before the relay cache folder
        /// and icon path, unlike this method's own order. Returns the engine's result and logs when
        /// it is false.
        /// </summary>
        public bool ImportAgentSetting(ref string a_ConfigAcount, ref string a_ConfigSerial, 
          ref string a_ConfigServerURL, ref string a_ConfigProxyServer,
          ref int a_iProxyPort, ref int a_ConfigHotKey, ref int a_ConfigInterval,
          ref int a_ConfigLogLevel, ref string a_ConfigSubmitSrshortcut,
          ref bool a_ConfigAllowRemoteControl, ref bool a_ConfigAllowSubmitSR,
          ref bool a_ConfigConfirmRC, ref bool a_ConfigEnableFenbeRexPS, ref bool a_ConfigFirstTime,
          ref string a_RelayCacheFolder, ref string a_szCustomIconePath, ref bool a_ConfigRandomMachineID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetVal = true;   

            bRetVal = m_oBaseUpgradeEngine.ImportAgentSetting (ref a_ConfigAcount, ref a_ConfigSerial,
                                        ref a_ConfigServerURL, ref a_ConfigProxyServer, ref a_iProxyPort,
                                        ref a_ConfigHotKey, ref a_ConfigInterval, ref a_ConfigLogLevel,
                                        ref a_ConfigSubmitSrshortcut, ref a_ConfigAllowRemoteControl, ref a_ConfigAllowSubmitSR,
                                        ref a_ConfigConfirmRC, ref a_ConfigEnableFenbeRexPS, ref a_ConfigFirstTime,
                                        ref a_ConfigRandomMachineID,
                                        ref a_RelayCacheFolder, ref a_szCustomIconePath);

            if (!bRetVal)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to import agent setting"));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Writes the current agent's settings into the configuration at a_szNewConfigFilePath,
        /// with the startup property set to "debug". ErrorMsg is written only on failure and
        /// otherwise keeps the caller's value. Only exceptions are logged here; the two step
        /// failures just return false with the message.
        /// </summary>
        public bool MergeConfigFile(string a_szNewConfigFilePath, ref string ErrorMsg)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;

            try
            {
               
                //first must read old config value set in members (old: m_oLocalConfigurationManager .. memberindex) of m_oBaseUpgradeEngine
                if (!m_oBaseUpgradeEngine.ReadCommunicationValues())
                {

                    ErrorMsg = String.Format("Error: Failed to read communication values");
                    bRetVal = false;
                    goto EXIT_LABEL;
                }

                //now build new config file
                if (!m_oBaseUpgradeEngine.BuildConfigurationFile(a_szNewConfigFilePath,
                    "debug"))
                {
                    ErrorMsg = String.Format("Error: Failed to merge old agent setting into new config file");
                    bRetVal = false;
                    goto EXIT_LABEL;
                }

                EXIT_LABEL:
                ;

            }
            catch (System.Exception ex)
            {
                ErrorMsg = String.Format("Exception occurred System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(ErrorMsg);
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Forwards to the engine, so it throws when detection has not produced one.
        /// </summary>
        public string CurrentAgentPath
        {
            get { return m_oBaseUpgradeEngine.CurrentAgentPath; }
        }

        /// <summary>
        /// After an MSI upgrade, merges the newly installed configuration into the current one and
        /// resets the startup property to NONE. It then reloads the file and upgrades patch
        /// management with the server and RDS network settings and the download timeout it holds.
        /// Returns the Error of the last step that ran; a failed merge is logged, but later steps
        /// overwrite RetVal.
        /// </summary>
        public FenbeRex.ZendaNex.Error.Error PostMisUpgrade(string a_CurrentPath, string a_MsiUpgradePath, MethodInfo a_ZipMethod)
        {
            Log4cplus.DEBUG_LogMessage("Enter");


            Error.Error RetVal = new Error.Error();
            string config_file = null;
            string currentconfigfilepath = null;

            AgentConfiguration.AgentConfig m_oAgentConfiguration = null;
            try
            {

                // Path.GetFileName drops the folder part, so the new file comes straight from the
                // MSI folder, e.g. D:\Msi\AgentConfigurationFile.xml. The current file is
                // C:\Agent\Configuration\AgentConfigurationFile.xml.
                config_file = Path.Combine(a_MsiUpgradePath, Path.GetFileName("Configuration\\AgentConfigurationFile.xml"));
                currentconfigfilepath = Path.Combine(a_CurrentPath, "Configuration\\AgentConfigurationFile.xml");

                //merge-in new agent files into the current configuration file
                MergeAgentConfigEngine oMergeAgentConfigEngine = new MergeAgentConfigEngine();
                if (!oMergeAgentConfigEngine.UpgradingAgentConfig(currentconfigfilepath, config_file))
                {
                    RetVal.SetError(0, String.Format("Failed to merge agent config from {0} to {1}", config_file, currentconfigfilepath));
                    Log4cplus.ERROR_LogMessage(RetVal.BuildErrorReport());
                }

                //wwindows 7 x64 agent cannot be upgraded
                //we marked msi upgrade with 'DEBUG_MODE' in order to now the agent was upgraded from msi
                //therefore we need to restore it in order to allow upgrade... upgreade expact to
                //found NORMLE settings the old config_file suppoose to be the new config file downloaded
                //by msi (with debug settings ) we use it also for the current config
                //fix issue with upgraded from newer version to older one
                oMergeAgentConfigEngine.SetAgentStartupProperty(currentconfigfilepath, config_file,
                    eAgentStartupProperty.NONE.ToString());

                m_oAgentConfiguration = new AgentConfiguration.AgentConfig();
                // Loads the merged file after SetAgentStartupProperty has written NONE into it.
                RetVal = m_oAgentConfiguration.LoadConf(currentconfigfilepath);
                if (!RetVal.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to load agent config file from {0}", currentconfigfilepath));
                    Log4cplus.ERROR_LogMessage(RetVal.BuildErrorReport());
                    goto EXIT_LBL;
                }

                UpgradePatchManagement oPatchManagement = new UpgradePatchManagement();
                // Uses the network parameters and download timeout just loaded, together with the
                // caller's zip method.
                RetVal = oPatchManagement.InvokeUpgradePatchManagement(a_CurrentPath, m_oAgentConfiguration.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters,
                    m_oAgentConfiguration.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters, m_oAgentConfiguration.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileTimeOut, a_ZipMethod);
                if (!RetVal.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to upgrade patch management"));
                    goto EXIT_LBL;
                }


            }
            catch (System.Exception ex)
            {
                RetVal.SetError(ex);
                Log4cplus.ERROR_LogMessage(RetVal.BuildErrorReport());
                goto EXIT_LBL;
            }

            EXIT_LBL:
            ;
            Log4cplus.DEBUG_LogMessage("Leave");
            return RetVal;
        }


        /// <summary>
        /// Returns an Error whose Success is false when the OS major version is below 6; for
        /// example, 5.1 fails and 6.1 passes. On failure it stops the agent service and waits five
        /// seconds. Its finally block restarts the service only if that stop succeeded.
        /// </summary>
        protected Error.Error IsOperatingSystemMeetMinimumRequirements()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error oError = null;
            bool bIsNetAgent = false;
            bool bStarService = false;
            try
            {
                oError = new Error.Error();
                //check OS
                if (System.Environment.OSVersion.Version.Major < 6)
                {
                    // operating system does not meet minimum requirements.
                    // before stopping the agent display error to user
                    // set meaningful error to codes in order that the calling application can handle it as it wish
                    oError.SetError(0, String.Format("Agent cannot be upgraded on {0} - Check Network Discovery > Downloads for more information", new Microsoft.VisualBasic.Devices.ComputerInfo().OSFullName));
                    Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    //we have to stop agent service because we don't have access to upper loging, therefor we couldn't
                    //define to the server that we could'nt uprage because 64 bit minimum OS requiremnt not meet 
                    if (!m_oBaseUpgradeEngine.StopCurrentAgentService())
                    {
                        Log4cplus.ERROR_LogMessage("Failed to stop fenberex agent service");
                    }
                    else
                    {
                        bStarService = true;
                        //gives the agent time to send the message to the server before it is closed
                        System.Threading.Thread.Sleep(5000);
                    }


                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            finally
            {
                //fix for - UsageStatistics showed wrong info
                if (m_oBaseUpgradeEngine is NetUpgradeEngine)
                {
                    bIsNetAgent = true;
                }
                else
                {
                    bIsNetAgent = false;
                }               
                // bStarService is true only after a successful stop, so a service that was never
                // stopped is not started.
                if (bStarService && !m_oBaseUpgradeEngine.StartAgentService(bIsNetAgent))
                {
                    Log4cplus.ERROR_LogMessage("Failed to start fenberex agent service");
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// Copies this tool's log into the agent's Logs folder as FenbeRexAgentUpgraded.txt,
        /// overwriting an older copy.
        /// </summary>
        protected void CopyUpgradedLogToAgentLog()
        {

            string szSource = null, szDst = null;
            try
            {
                //must close log4cpp first in order to release the log file
                Log4cplus.Close();
                // If detection produced no engine, this access throws, and the catch below ends
                // the method without copying.
                if (String.IsNullOrEmpty(m_oBaseUpgradeEngine.CurrentAgentPath))
                {
                    return;
                }


                // The source is this tool's own Logs\FenbeRexAgentLog.txt next to its assembly.
                szSource = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Logs\\FenbeRexAgentLog.txt");
                szDst = Path.Combine(
                     m_oBaseUpgradeEngine.CurrentAgentPath, @"Logs\FenbeRexAgentUpgraded.txt");

                // Nothing is copied when the agent has no Logs folder or the tool has no log; the
                // folder is not created.
                if (!Directory.Exists(Path.GetDirectoryName(szDst)))
                {
                    return;
                }

                if (!File.Exists(szSource))
                {
                    return;
                }

                File.Copy(szSource, szDst, true);
            }
            catch (Exception)
            {
                //don't log before closing log...
                return;
            }
        }
    }

    /// <summary>
    /// Pairs a string with an XmlNode; both fields are public and start out null.
    /// </summary>
    internal class NodeValue
    {
        public string l_szStringValue;
        public System.Xml.XmlNode l_pDataNode;

        public NodeValue()
        {
        }
    }
}
