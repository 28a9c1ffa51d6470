/*
 * Upgrades an installed agent in place: the new install path is the current one, and this engine
 * fills in the steps of BaseUpgradeEngine around the base copy and delete logic. It reads
 * communication settings from the old agent's AgentConfigurationFile.xml, backs up the agent
 * files, that XML and the patch management installer, merges the old configuration into the new
 * package's XML, and updates the FenbeRexAgent service's registry entry. State passes between
 * steps through inherited fields. ReadCommunicationValues fills the network fields that
 * CopyNewAgentFiles uses, SetNewAgentInstallPath sets m_szNewAgentPath for later steps, and
 * BackupPatchManagement records the path that RestoreBackupFiles reads when rolling back. Every
 * method funnels its exits through an End label so each "Enter" trace is paired with "Leave".
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;


using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.TelnoNex
{
    class NetUpgradeEngine : BaseUpgradeEngine
    {
        /// <summary>
        /// Set by BackupPatchManagement to the installer's location under the backup folder and
        /// read by RestoreBackupFiles. If BackupPatchManagement never ran, the field is null,
        /// File.Exists returns false for it, and the restore of the installer is skipped.
        /// </summary>
        protected string m_szBackupPatchManagementInstallationPath;

        //#region  support http

        public override bool ReadCommunicationValues()
        {
            // Loads the configuration still in place in the current agent folder and copies its
            // HTTP section's server and RDS network parameters and download timeout into inherited
            // fields. CopyNewAgentFiles later passes these to the patch management upgrade, so
            // this has to run before that call.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = new Error();
            bool l_bRetVal = true;
            string l_szAgentConfigFilePath = null;
            AgentConfig l_pAgentConfig = null;
            

            // GetOldAgentXmlFilePath only combines strings, so it returns false only when building
            // the path throws, for example when the current agent path is null.
            l_bRetVal = GetOldAgentXmlFilePath(ref l_szAgentConfigFilePath);
            if (!l_bRetVal)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to get old agent xml file path"));
                l_bRetVal = false;
                goto End;
            }

            l_pAgentConfig = new AgentConfig();
            // LoadConf reports failure through an Error object rather than an exception. When
            // Success is false the method returns false and the three network fields keep their
            // earlier values.
            l_pError = l_pAgentConfig.LoadConf(l_szAgentConfigFilePath);
            if (!l_pError.Success)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: can not read old agent config :{0}", l_szAgentConfigFilePath));
                l_bRetVal = false;
                goto End;
            }

            m_pFenbeRexServerNetworkParameters = l_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters;
            m_pFenbeRexRdsNetworkParameters = l_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;
            m_iDownloadFileTimeOut = l_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileTimeOut;

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }
        //#endregion

        //#region fully impelement


        //#region backup API
        public override bool BackupAgentFiles()
        {
            // Backs up in three stages. The base class copies the agent files, the agent XML
            // configuration is written into a Configuration subfolder of the backup, and the patch
            // management installer is saved. The first failing stage stops the later ones.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            string l_szBackUpConfigurationFilePath = null;
            string l_szSourceConfigurationFilePath = null;
            
            try
            {
                //backup current agent
                l_bRetVal = base.BackupAgentFiles();
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to backup old agent files"));
                    l_bRetVal = false;
                    goto End;
                }

                //backup configuration folder
                l_szBackUpConfigurationFilePath = Path.Combine(m_szCurrentAgentBackUpPath, "Configuration");
                // The Configuration folder is created here because XmlDocument.Save throws when
                // the target directory does not exist.
                if (!Directory.Exists(l_szBackUpConfigurationFilePath))
                {
                    Directory.CreateDirectory(l_szBackUpConfigurationFilePath);
                }

                
                //backup agent config
                l_szBackUpConfigurationFilePath = Path.Combine(l_szBackUpConfigurationFilePath, "AgentConfigurationFile.xml");
                // This is the same path GetOldAgentXmlFilePath builds. RestoreBackupFiles reads
                // the backup from the same Configuration\AgentConfigurationFile.xml name under the
                // backup folder, so these names must stay in step.
                l_szSourceConfigurationFilePath = Path.Combine(m_szCurrentAgentPath, String.Format(@"{0}\{1}", "Configuration", "AgentConfigurationFile.xml"));

                // Going through XmlDocument means the source must parse as XML. A malformed file
                // throws here, the catch runs, and the backup returns false.
                XmlDocument l_xmlDocSourceAgentConfigFile = new XmlDocument();
                l_xmlDocSourceAgentConfigFile.Load(l_szSourceConfigurationFilePath);
                l_xmlDocSourceAgentConfigFile.Save(l_szBackUpConfigurationFilePath);

                // Also records the installer's backup location in
                // m_szBackupPatchManagementInstallationPath, which RestoreBackupFiles needs during
                // rollback.
                l_bRetVal = BackupPatchManagement();
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to backup patch management"));
                    l_bRetVal = false;
                    goto End;
                }
            }
            catch (Exception l_ex)
            {
                // The logged code is whatever Marshal.GetLastWin32Error last recorded. The
                // exception message carries the failure that actually ended this step.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
                l_bRetVal = false;
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;

        }

        /// <summary>
        /// Copies nothing and returns true, so the upgrade continues past this step.
        /// </summary>
        public override bool BackupCustomerScripts()
        {
            Log4cplus.INFO_LogMessage("Info: No need to back customer scripts");
            return true;
        }

        public override bool BackupCustomIcon()
        {
            // Copies the custom shortcut icon named by the old config's
            // ShortcutHandler/IconFileName property from the current agent folder into the
            // unpacked upgrade package, so the new install carries the same icon. An empty or
            // missing value is not an error.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = new Error();
            bool l_bRetVal = true;
            string l_szAgentConfigFilePath = null;
            AgentConfig l_pAgentConfig = null;
            string l_szSourceCustomIconFilePath = null;
            string l_szNewCustomIconFilePath = null;
            string l_szCustomIconValue = null;

            try
            {

                l_bRetVal = GetOldAgentXmlFilePath(ref l_szAgentConfigFilePath);
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to get old agent xml file path"));
                    l_bRetVal = false;
                    goto End;
                }

                l_pAgentConfig = new AgentConfig();
                l_pError = l_pAgentConfig.LoadConf(l_szAgentConfigFilePath);
                if (!l_pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: can not read old agent config :{0}", l_szAgentConfigFilePath));
                    l_bRetVal = false;
                    goto End;
                }


                // A failure to read the property fails the whole step. This differs from an empty
                // value, which is handled just below.
                l_pError = ConfigurationHelper.GetPropertiesValue(l_pAgentConfig, "ShortcutHandler", "IconFileName", ref l_szCustomIconValue);
                if (!l_pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to Get Properties Value {0}", "IconFileName"));
                    l_bRetVal = false;
                    goto End;
                }

                // The IsNullOrEmpty result is held in l_bRetVal only to choose the branch, and
                // both branches set it back to true. For example, IconFileName "" logs the info
                // line and returns true without copying.
                l_bRetVal = string.IsNullOrEmpty(l_szCustomIconValue);
                if (l_bRetVal)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: No Custom Icon value found, Continues the Upgrading"));
                    l_bRetVal = true;
                    goto End;
                }
                else
                {
                    l_bRetVal = true;
                }

                // The value is used as a path relative to the agent folder. For example,
                // IconFileName "Icons\app.ico" is read from <current agent path>\Icons\app.ico and
                // written to <package folder>\Icons\app.ico.
                l_szSourceCustomIconFilePath = Path.Combine(m_szCurrentAgentPath, l_szCustomIconValue);
                Log4cplus.INFO_LogMessage(string.Format("Info: Custom Icon value {0}", l_szSourceCustomIconFilePath));

                l_szNewCustomIconFilePath = Path.Combine(m_szUpgradePackageFolderPath, l_szCustomIconValue);

                // Overwrite is true, so an icon already in the package is replaced. If the
                // relative path names a subfolder the package lacks, File.Copy throws and the
                // method returns false.
                File.Copy(l_szSourceCustomIconFilePath, l_szNewCustomIconFilePath, true);

            }
            catch (Exception l_ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
                l_bRetVal = false;
                goto End;
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        //#endregion

        //#region set path API
        public override bool SetNewAgentInstallPath()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // The new path equals the current path. RedirectServicePath, CopyNewAgentFiles,
            // DeleteAgentFiles through the base class, and
            // SetPatchManagementUpdateErrorInStartupHendler all work from m_szNewAgentPath.
            m_szNewAgentPath = m_szCurrentAgentPath;
            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }
        //#endregion

        //#region configuration file API
        public override bool BuildConfigurationFile(string a_szNewXmlConfigurationFilePath, string a_valueOfFieldAgentStartupProperty)
        {
            // Merges the old agent's configuration into the new agent's XML, then sets the icon
            // refresh value and the AgentStartupProperty in that file. The call fails only when
            // the old path cannot be built, the merge fails, or an exception is thrown; the two
            // later adjustments only log warnings.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            Error l_pError = new Error();
            string l_szOldXmlConfigurationFilePath = null;
            MergeAgentConfigEngine l_pMergeAgentConfigEngine = null;
            string l_szNewAgentXmlConfigurationFilePath = null;

            try
            {
                l_bRetVal = GetOldAgentXmlFilePath(ref l_szOldXmlConfigurationFilePath);
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get old agent xml file path"));
                    l_bRetVal = false;
                    goto End;
                }

                //User can override new agent config file and call the function again.
                if (string.IsNullOrEmpty(a_szNewXmlConfigurationFilePath))
                {
                    // A null or empty argument falls back to AgentConfigurationFile.xml at the
                    // root of the unpacked package, not under a Configuration subfolder. A caller
                    // can pass another path to run the merge against a different file.
                    l_szNewAgentXmlConfigurationFilePath = Path.Combine(m_szUpgradePackageFolderPath, "AgentConfigurationFile.xml");
                }
                else
                {
                    l_szNewAgentXmlConfigurationFilePath = a_szNewXmlConfigurationFilePath;
                }

                l_pMergeAgentConfigEngine = new MergeAgentConfigEngine();

                // The new file path comes first and the old one second. The icon refresh and
                // startup property calls below work on the same new file, so they run only after
                // the merge has succeeded.
                l_bRetVal = l_pMergeAgentConfigEngine.UpgradingAgentConfig(l_szNewAgentXmlConfigurationFilePath, l_szOldXmlConfigurationFilePath);              
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to merge the agent config file"));
                    l_bRetVal = false;
                    goto End;
                }

                // Sets the IconRefresh value in the new configuration xml.
                l_bRetVal = l_pMergeAgentConfigEngine.SetIconRefreshValue(m_szCurrentAgentPath, m_szUpgradePackageFolderPath, l_szNewAgentXmlConfigurationFilePath);
                if (!l_bRetVal)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to set  icon refresh value"));
                    // A failed icon refresh is downgraded to a warning and the result is forced
                    // back to true, so the upgrade proceeds.
                    l_bRetVal = true;
                }

                //SAAS-10129  overwrite agent startup property
                l_pError = l_pMergeAgentConfigEngine.SetAgentStartupProperty(l_szNewAgentXmlConfigurationFilePath, l_szOldXmlConfigurationFilePath, a_valueOfFieldAgentStartupProperty);
                if (!l_pError.Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Failed to set AgentStartupProperty value"));
                    l_bRetVal = true;
                    // The failure is logged, the Error is cleared, and the method result stays
                    // true.
                    l_pError.Reset();
                }
            }
            catch (Exception l_ex)
            {
                // The exception is stored in the Error object so BuildErrorReport can format it
                // for the log.
                l_pError.SetError(l_ex);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                l_bRetVal = false;
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        //#endregion

        //#region service path API
        public override bool RedirectServicePath()
        {
            // Updates the FenbeRexAgent service key under HKEY_LOCAL_MACHINE. It writes a
            // Description carrying the new worker executable's file version and wraps ImagePath in
            // double quotes unless it already starts with one. A missing key returns false without
            // changes.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            string l_szImagePath = null;
            string l_szDescription = null;
            RegistryKey l_key = null;
            string l_szNewAgentWorkerPath = null;

            try
            {
                // Built from m_szNewAgentPath, so SetNewAgentInstallPath must have run first.
                l_szNewAgentWorkerPath = Path.Combine(m_szNewAgentPath, "FenbeRexWorker.exe");
                // Opened writable. The using block disposes the key on every exit, including the
                // goto that jumps out of it.
                using (l_key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\FenbeRexAgent", true))
                {
                    if (l_key == null)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error Can not open registry path {0}", @"SYSTEM\CurrentControlSet\services\FenbeRexAgent"));
                        l_bRetVal = false;
                        goto End;
                    }

                    // If the worker executable is absent this throws before any registry value is
                    // written, and the catch returns false.
                    FileVersionInfo l_fileVersion = FileVersionInfo.GetVersionInfo(l_szNewAgentWorkerPath);
                    l_szDescription = String.Format("FenbeRex Agent version {0}", l_fileVersion.FileVersion);
                    l_key.SetValue("Description", l_szDescription);

                    l_szImagePath = (string)l_key.GetValue("ImagePath");
                    //Service path must has "" in pre and post path
                    if (l_szImagePath[0] != '\"')
                    {
                        // Only the first character is checked. An unquoted
                        // C:\Agent\FenbeRexWorker.exe becomes "C:\Agent\FenbeRexWorker.exe", and
                        // an already quoted value is left untouched. The quotes keep Windows from
                        // splitting a path that contains spaces.
                        l_szImagePath = string.Format("\"{0}\"", l_szImagePath);
                        l_key.SetValue("ImagePath", l_szImagePath);
                    }
                }
            }
            catch (Exception l_ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
                l_bRetVal = false;
                goto End;
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal; 
        }
        //#endregion


        //#region restore API
        public override bool RestoreBackupFiles()
        {
            // Rolls back in three steps. It copies the top-level backup files over the current
            // agent folder, copies the backed-up configuration XML back into place, and restores
            // the patch management installer when a backup of it exists.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            string l_szSourceFilePath = null;
            string l_szTargetFilePath = null;
            string l_szSourceXmlConfigurationFilePath = null;
            string l_szPatchInstallationPkgPath = null;

            try
            {
                //restore agent backup files 
                foreach (string l_szFilePath in Directory.GetFiles(m_szCurrentAgentBackUpPath))
                {
                    // Directory.GetFiles lists only the top level of the backup folder. The
                    // Configuration and PatchManagementUtility subfolders are therefore left out
                    // of this loop and handled by their own steps below.
                    l_szSourceFilePath = Path.GetFileName(l_szFilePath);
                    l_szTargetFilePath = Path.Combine(m_szCurrentAgentPath, l_szSourceFilePath);
                    try
                    {
                        // Overwrite is true, so files written by the upgrade are replaced by their
                        // backed-up copies.
                        File.Copy(l_szFilePath, l_szTargetFilePath, true);
                    }
                    catch (Exception l_ex)
                    {
                        Log4cplus.ERROR_LogMessage(
                            string.Format("Error: Failed to Restore Backup File {0}, System Error Code {1} ,System  Description {2} ",
                            l_szFilePath, Marshal.GetLastWin32Error(), l_ex.Message));
                        // A file that fails to copy is logged and skipped. The loop moves on and
                        // the result stays true, so a partial file restore still reports success.
                        l_bRetVal = true;
                        continue;
                    }
                }


                //restore old agent configration file 
                l_bRetVal = GetOldAgentXmlFilePath(ref l_szSourceXmlConfigurationFilePath);
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to get old agent xml file path"));
                    l_bRetVal = false;
                    goto End;
                }

                try
                {
                    l_szTargetFilePath = Path.Combine(m_szCurrentAgentBackUpPath, String.Format(@"{0}\{1}", "Configuration", "AgentConfigurationFile.xml"));
                    // The source is the copy BackupAgentFiles saved under the backup's
                    // Configuration folder. Unlike the file loop above, a failure here ends the
                    // restore with false.
                    File.Copy(l_szTargetFilePath, l_szSourceXmlConfigurationFilePath, true);
                }
                catch (Exception l_ex)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Exception occured  when try to  restor agent  config file, Sysem error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), l_ex.Message));
                    l_bRetVal = false;
                    goto End;
                }

                try
                {
                    //Restore rollback with original patch management installation.
                    if (File.Exists(m_szBackupPatchManagementInstallationPath))
                    {
                        l_szPatchInstallationPkgPath = Path.Combine(m_szCurrentAgentPath, @"PatchManagementUtility\FenbeRexPmComponent_12_10.msi");
                        // The copy does not overwrite. If the installer already exists at the
                        // destination, File.Copy throws, and the handler below logs it.
                        File.Copy(m_szBackupPatchManagementInstallationPath, l_szPatchInstallationPkgPath);
                    }
                }
                catch (Exception l_ex)
                {
                    // Logged only; the result from the earlier steps is left unchanged.
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Exception occured  when try to  restor patch management installation file, Sysem error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), l_ex.Message));
                }
            }
            catch (Exception l_ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
                l_bRetVal = false;
                goto End;
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }


        public override bool RestoreServicePath()
        {
            // Touches no registry value. The description and quoting written by
            // RedirectServicePath stay in place.
            Log4cplus.INFO_LogMessage("Info: no need to restore service path");
            return true;
        }
        //#endregion

        //#region Cleanup API
        public override void CleanUpUpgrade()
        {
            // Deletes the extracted package folder with all its contents, then the downloaded
            // package file m_szLocalPath\m_szUpgradePackageFileName. Each deletion is skipped when
            // any of its path parts is null or empty, and errors are only logged because the
            // method returns nothing.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;

            try
            {
            	//On failure should remove the temp installation folder and the installation packages.
                l_pError = new Error();
                if (!String.IsNullOrEmpty(m_szUpgradePackageFolderPath))
                {
                    // Both deletions share one try, so if this one throws, the package file below
                    // is not deleted.
                    Directory.Delete(m_szUpgradePackageFolderPath, true);
                }

                if (!String.IsNullOrEmpty(m_szLocalPath) && !String.IsNullOrEmpty(m_szUpgradePackageFileName))
                {
                    File.Delete(Path.Combine(m_szLocalPath, m_szUpgradePackageFileName));
                }
            }
            catch (Exception l_ex)
            {
                // l_pError is created as the first statement of the try, before any delete runs.
                l_pError.SetError(l_ex);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
            }
            
            Log4cplus.DEBUG_LogMessage("Leave");
            return;
        }

        public override bool CleanAddRemoveProgramsFromRegistry()
        {
            // Leaves the registry untouched and reports success so the flow continues.
            Log4cplus.INFO_LogMessage("Info: no need to clean add remove programs from registry");

            return true;
        }
        //#endregion
        //#region inner function
        protected bool GetOldAgentXmlFilePath(ref string a_szOldAagentXmlFilePath)
        {
            // Builds <current agent path>\Configuration\AgentConfigurationFile.xml without
            // checking that it exists; callers find out when they load or copy it. It returns
            // false only if building the path throws, and then the ref argument keeps its previous
            // value.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;

            try
            {
                // The backslash in the format string fixes a Windows-style separator between the
                // folder and file names.
                a_szOldAagentXmlFilePath = Path.Combine(m_szCurrentAgentPath, String.Format(@"{0}\{1}", "Configuration", "AgentConfigurationFile.xml"));

            }
            catch (Exception l_ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception occurred,System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
                l_bRetVal = false;
                goto End;
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }


            #region support import agent setting
        public override bool ImportAgentSetting(ref string a_ConfigAcount,
            ref string a_ConfigSerial,
            ref string a_ConfigServerURL,
            ref string a_ConfigProxyServer,
            ref Int32 a_iProxyPort,
            ref Int32 a_ConfigHotKey,
            ref Int32 a_ConfigInterval,
            ref Int32 a_ConfigLogLevel,
            ref string a_ConfigSubmitSrshortcut,
            ref bool a_ConfigAllowRemoteControl,
            ref bool a_ConfigAllowSubmitSR,
            ref bool a_ConfigConfirmRC,
            ref bool a_ConfigEnableFenbeRexPS,
            ref bool a_ConfigFirstTime,
            ref bool a_ConfigRandomMachineID,
            ref string a_RelayCacheFolder,
            ref string a_szCustomIconePath)
        {
            // Loads the current agent config and hands it to ImportAgentSettingUtilities to fill
            // the ref outputs. It then resolves the custom icon's full path and deletes
            // AgentHashPersistent.xml. Each step stops the chain on failure, so the outputs may be
            // partly filled when false is returned.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            string l_szAgentConfigFilePath = null;
            AgentConfig l_pAgentConfig = null;
            string a_szCustomIconValue = null;

            try
            {
                Error l_pError = new Error();

                l_bRetVal = GetOldAgentXmlFilePath(ref l_szAgentConfigFilePath);
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to get old agent xml file path"));
                    l_bRetVal = false;
                    goto End;
                }

                l_pAgentConfig = new AgentConfig();
                l_pError = l_pAgentConfig.LoadConf(l_szAgentConfigFilePath);
                if (!l_pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to load agent config file"));
                    l_bRetVal = false;
                    goto End;
                }

            // The utility returns an Error, and .Success turns it into the boolean result.
            l_bRetVal = ImportAgentSettingUtilities.ImportAgentSetting(l_pAgentConfig, ref a_ConfigAcount,
            ref a_ConfigSerial,
            ref a_ConfigServerURL,
            ref a_ConfigProxyServer,
            ref a_iProxyPort,
            ref a_ConfigHotKey,
            ref a_ConfigInterval,
            ref a_ConfigLogLevel,
            ref a_ConfigSubmitSrshortcut,
            ref a_ConfigAllowRemoteControl,
            ref a_ConfigAllowSubmitSR,
            ref a_ConfigConfirmRC,
            ref a_ConfigEnableFenbeRexPS,
            ref a_ConfigFirstTime,
            ref a_ConfigRandomMachineID,
            ref a_szCustomIconValue,
            ref a_RelayCacheFolder).Success;
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to import agent setting"));
                    l_bRetVal = false;
                    goto End;
                }

                // a_szCustomIconePath receives the full path that GetCustomIconPath builds from
                // the same loaded config.
                l_bRetVal = GetCustomIconPath(l_pAgentConfig, ref a_szCustomIconePath);
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to get custom icon path"));
                    l_bRetVal = false;
                    goto End;
                }

                // Runs only after the settings and icon path were read successfully, so a failed
                // import leaves the hash file in place.
                l_bRetVal = DeleteAgentHashPersistentFile();
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to delete agent hash persistent file"));
                    l_bRetVal = false;
                    goto End;
                }



            }
            catch (Exception l_ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception occurred,System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
                l_bRetVal = false;
                goto End;
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        protected bool DeleteAgentHashPersistentFile()
        {
            // Deletes Configuration\AgentHashPersistent.xml from the current agent folder. A
            // missing file counts as success, so repeating the call still returns true.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            string l_szAgentHashPersistentPath = null;

            try
            {
                l_szAgentHashPersistentPath = Path.Combine(m_szCurrentAgentPath, @"Configuration\AgentHashPersistent.xml");

                if (!File.Exists(l_szAgentHashPersistentPath))
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The agent hash persistent file not found."));
                    goto End;
                }

                // An exception from the delete lands in the catch and makes the method return
                // false.
                File.Delete(l_szAgentHashPersistentPath);
            }
            catch (Exception l_ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception occurred,System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
                l_bRetVal = false;
                goto End;
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        protected bool BackupPatchManagement()
        {
            // Copies PatchManagementUtility\FenbeRexPmComponent_12_10.msi from the current agent
            // folder to the same relative location under the backup folder. It returns true in
            // every case: a missing source skips the copy, and an exception is only logged.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            string l_szSourcePatchInstallationPkgPath = null;
            string l_szTargetPatchParentFolderPath = null;

            try
            {
                l_szSourcePatchInstallationPkgPath = Path.Combine(m_szCurrentAgentPath, @"PatchManagementUtility\FenbeRexPmComponent_12_10.msi");
                // Assigned before the existence check, so the field points at the backup location
                // even when there is nothing to copy. RestoreBackupFiles then depends on its own
                // File.Exists check.
                m_szBackupPatchManagementInstallationPath = Path.Combine(m_szCurrentAgentBackUpPath, @"PatchManagementUtility\FenbeRexPmComponent_12_10.msi");

                if (!File.Exists(l_szSourcePatchInstallationPkgPath))
                {
                    goto End;
                }

                //set backup path
                m_szBackupPatchManagementInstallationPath = Path.Combine(m_szCurrentAgentBackUpPath, @"PatchManagementUtility\FenbeRexPmComponent_12_10.msi");

                //create dir
                l_szTargetPatchParentFolderPath = Path.GetDirectoryName(m_szBackupPatchManagementInstallationPath);
                // Creates the PatchManagementUtility subfolder under the backup, because File.Copy
                // does not create missing directories.
                if (!Directory.Exists(l_szTargetPatchParentFolderPath))
                {
                    Directory.CreateDirectory(l_szTargetPatchParentFolderPath);
                }

                //copy file
                File.Copy(l_szSourcePatchInstallationPkgPath, m_szBackupPatchManagementInstallationPath);
            }
            catch(Exception l_ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }
        #endregion

        //delete agent files before restart agent (redirect while upgrading)
        public override bool DeleteAgentFiles(bool a_bUseNewPath)
        {
            // Passes a_bUseNewPath straight to the base implementation. A false result or an
            // exception is logged and returned as false.
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;

            try
            {
                l_bRetVal = base.DeleteAgentFiles(a_bUseNewPath);
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to delete agent files"));
                    l_bRetVal = false;
                }
               
            }
            catch (Exception l_ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
                l_bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        protected bool GetCustomIconPath(AgentConfig a_pAgentConfig, ref string a_szCustomIconePath)
        {
            // Reads ShortcutHandler/IconFileName from the given config and, when set, combines it
            // with the current agent path. An empty value yields string.Empty and true, so callers
            // can tell "no icon" apart from a read failure, which returns false.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = new Error();
            bool l_bRetVal = true;
            string a_szCustomIconValue = null;

            try
            {
                l_pError = ConfigurationHelper.GetPropertiesValue(a_pAgentConfig, "ShortcutHandler", "IconFileName", ref a_szCustomIconValue);
                if (!l_pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to get properties value {0}", "IconFileName"));
                    l_bRetVal = false;
                    goto End;
                }

                // The IsNullOrEmpty result only selects the branch; both branches leave l_bRetVal
                // true.
                l_bRetVal = string.IsNullOrEmpty(a_szCustomIconValue);
                if (l_bRetVal)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The agent not have custom icon value"));
                    a_szCustomIconePath = string.Empty;
                    l_bRetVal = true;
                    goto End;
                }
                else
                {
                    l_bRetVal = true;
                }

                Log4cplus.INFO_LogMessage(string.Format("Info: The agent custom icon value {0}", a_szCustomIconValue));
                // For example, IconFileName "app.ico" gives <current agent path>\app.ico. No check
                // is made that the file exists.
                a_szCustomIconePath = Path.Combine(m_szCurrentAgentPath, a_szCustomIconValue);

                Log4cplus.INFO_LogMessage(string.Format("Info: The agent  full custom icon path  {0}", a_szCustomIconePath));

            }
            catch (Exception l_ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
                l_bRetVal = false;
                goto End;
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        //#endregion

        //#region  changes in copy function 

        //#region change in CopyNewAgentFiles function 
        public override bool CopyNewAgentFiles()
        {
            // Runs the base copy first and, only if it succeeds, upgrades patch management in the
            // new agent folder. A patch management failure writes a message into the new config's
            // startup property and makes the method return false.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = new Error();
            bool l_bRetVal = true;
            UpgradePatchManagement l_pUpgradePatchManagement = null;

            try
            {
                l_bRetVal = base.CopyNewAgentFiles();
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to copy new agents files");
                    l_bRetVal = false;
                    goto End;
                }

                //upgrade patch management
                l_pUpgradePatchManagement = new UpgradePatchManagement();
                // Uses the network parameters and timeout that ReadCommunicationValues loaded,
                // plus the inherited m_pZipMethod.
                l_pError = l_pUpgradePatchManagement.InvokeUpgradePatchManagement(m_szNewAgentPath,
                    m_pFenbeRexServerNetworkParameters, m_pFenbeRexRdsNetworkParameters, m_iDownloadFileTimeOut, m_pZipMethod);
                if (!l_pError.Success)
                {
                    Log4cplus.WARN_LogMessage("Failed to upgrade patch management");
                    // Called before returning so the failure reason is stored in the new agent's
                    // configuration file.
                    SetPatchManagementUpdateErrorInStartupHendler(l_pError, l_pUpgradePatchManagement);
                    l_bRetVal = false;
                }
            }
            catch (Exception l_ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), l_ex.Message));
                l_bRetVal = false;
                goto End;
            }

            End:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Sets the patch manager upgrade error MSG in AgentStartupProperty.
        /// </summary>
        /// <param name="a_Error">The error.</param>
        /// <param name="a_UpgradePatchManagement">The upgrade patch management.</param>
        protected void SetPatchManagementUpdateErrorInStartupHendler(Error a_Error, UpgradePatchManagement a_UpgradePatchManagement)
        {
            // Builds an error message from a_Error and writes it into the new agent's
            // configuration, with RunUpgradeAtStartup set to "false". Nothing is returned; both a
            // failed write and an exception are only logged.
            String l_szMessageBook = null;
            String l_szMessageBookTile = null;
            AgentConfig l_pAgentConfig = null;
            String l_szNewAgentConfigFilePath = null;

            try
            {
                // Reads the configuration under the new agent path, which for this engine is the
                // same folder as the current agent.
                l_szNewAgentConfigFilePath = Path.Combine(m_szNewAgentPath, @"Configuration\AgentConfigurationFile.xml");
                Log4cplus.INFO_LogMessage(string.Format("The agent config path for SetAgentStartupProperty {0}", l_szNewAgentConfigFilePath));

                l_pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                l_pAgentConfig.LoadConf(l_szNewAgentConfigFilePath);

                l_szMessageBookTile = "Upgrade Agent";

                // A SHA256 checksum error gets a two-line message that names the component and the
                // current and server versions. Every other error uses its own description alone.
                if (a_Error.FenbeRexError == eSAEnumerationsError.SAHW_ERR_SHA256)
                {
                    l_szMessageBook = String.Format("{0} failed - {1} failed SHA256 checksum test - file deleted.", l_szMessageBookTile, "FenbeRexPmComponent.ver");
                    // Placeholder {3} is the newline and comes first, so the second line reads
                    // "Failed to upgrade patch management from <current> to <server> -
                    // <description>".
                    l_szMessageBook += String.Format("{3}Failed to upgrade patch management from {0} to {1} - {2}", a_UpgradePatchManagement.CurrentVersion,
                        a_UpgradePatchManagement.ServerVersion, a_Error.FenbeRexErrorDescription, Environment.NewLine);
                }
                else
                {
                    l_szMessageBook = a_Error.FenbeRexErrorDescription;
                }

                // Assigning to a_Error replaces only the local parameter. The Error object the
                // caller passed in is not changed by this assignment.
                a_Error = ConfigurationHelper.SetAgentStartupProperty(l_pAgentConfig, l_szNewAgentConfigFilePath,
                    eAgentStartupProperty.RunUpgradeAtStartup.ToString(), Boolean.FalseString.ToLower(), l_szMessageBook);
                if (a_Error.Success)
                {
                    Log4cplus.INFO_LogMessage(String.Format("Successfully set agent startup property, the message is: {0}", l_szMessageBook));
                }
                else
                {
                    Log4cplus.ERROR_LogMessage(String.Format("failure to set agent startup property, the message is: {0}", l_szMessageBook));
                }
            }
            catch (Exception l_ex)
            {
                a_Error.SetError(l_ex);
                Log4cplus.ERROR_LogMessage(a_Error.BuildErrorReport());
            }
        }
        //#endregion

        //#endregion

    }
}
