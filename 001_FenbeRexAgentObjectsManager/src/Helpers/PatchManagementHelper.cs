/*
 * Prepares, removes and drives an external patch management component through a
 * PatchManagementInterface and the shared agent configuration. PreparePatchManagementEnvironment
 * works out paths beside the executing assembly. It downloads and unzips a package only when the
 * expected .msi file is missing, then runs Init, CreatePatchManagementInstance and two config
 * writes, stopping at the first failed step. UnInitializePatchManagement refuses to uninstall
 * while a feature pack device is enabled, unless told to ignore that state; after a successful
 * uninstall it clears the last scan time and deletes the last scan result file.
 * RunPatchManagementOperationsInProcess hands update and scan requests to a named pipe thread and
 * can wait for its result. Each method returns an Error object and catches exceptions into it, so
 * callers must check Success rather than rely on exceptions.
 */
using FenbeRex.AgentObjectsManager.NamePipeCommunication;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.BelveRex;
using FenbeRex.BelveRex.UnmanagedInterface;
using FenbeRex.SAEmbeddedServicesInstallationUtility;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.TransactionFileHelper;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace FenbeRex.AgentObjectsManager.Helpers
{
    /// <summary>
    /// Holds no fields; its methods share state only through the CSingleton&lt;AgentConfig&gt;
    /// instance and the files under the PatchManagementUtility folder next to the executing
    /// assembly.
    /// </summary>
    public class PatchManagementHelper
    {
        #region Public Methods

        /// <summary>
        /// Each step runs only if the previous one succeeded, so the returned Error is the result
        /// of the first failing step, or of the last step when all succeed. If the caller passes
        /// null for the ref interface, the singleton instance is created and handed back through
        /// that same ref parameter.
        /// </summary>
        public Error PreparePatchManagementEnvironment(AutoResetEvent a_StopEvent, bool a_bEnableLandetroLog, ref PatchManagementInterface a_pPatchManagementInterface, Handler a_Handler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            Error oError = new Error();
            string szPatchManagementMSIPath = null;
            string szPatchManagementUnInstallMSIPath = null;
            string szPatchManagementDeploymentDataPath = null;
            string szTargetPath = null;
            // Always passed as true to CreatePatchManagementInstance; nothing in this method
            // changes it.
            bool m_bUpgradeFlag = true;

            try
            {
                //check input parameters
                if (a_pPatchManagementInterface == null)
                {
                    // Because the parameter is ref, the caller's variable now holds the singleton,
                    // and later calls can reuse it.
                    a_pPatchManagementInterface = CSingleton<PatchManagementInterface>.CreateInstance();
                }

                //Get source patch management uninstall msi file name, the file will be downloaded from the server
                string szPatchManagementInstallationFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // With the assembly in folder X, the msi path is
                // X\PatchManagementUtility\FenbeRexPmComponent_12_10.msi, and the deployment data
                // path is X's parent folder plus PatchManagementInstallation\Agent.
                szPatchManagementMSIPath = Path.Combine(
                    szPatchManagementInstallationFolderPath,
                    "PatchManagementUtility\\" + "FenbeRexPmComponent_12_10" + ".msi");
                // szTargetPath is the PatchManagementUtility folder.
                // DownloadPatchManagementAgentMsiFile writes its zip into this same folder, so the
                // folder is created before the download runs.
                szTargetPath = Path.GetDirectoryName(szPatchManagementMSIPath);

                //check if the directory already exist
                if (!Directory.Exists(szTargetPath))
                {
                    Directory.CreateDirectory(szTargetPath);
                }

                //get landetro installation path
                szPatchManagementDeploymentDataPath = Path.Combine(Directory.GetParent(szPatchManagementInstallationFolderPath).FullName, "PatchManagementInstallation\\Agent");
             
                /* call download file */
                oError = DownloadLANDETROPatchManagementInstallationFile(szPatchManagementMSIPath, a_StopEvent, a_Handler);

                // On a download failure the method stops here and returns that error; Init is
                // never attempted.
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to download LANDETRO patch management installation file");
                }
                else
                {
                    //init patch management
                    oError = a_pPatchManagementInterface.Init(szPatchManagementMSIPath, szPatchManagementDeploymentDataPath, a_bEnableLandetroLog, a_StopEvent, ref szPatchManagementUnInstallMSIPath);

                    // Init fills szPatchManagementUnInstallMSIPath through its ref argument, and
                    // the next step depends on that value, so the two calls must stay in this
                    // order.
                    if (!oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to init patch management interface");
                    }
                    else
                    {
                        // Receives the uninstall msi path produced by Init, together with the
                        // upgrade flag, which is always true.
                        oError = a_pPatchManagementInterface.CreatePatchManagementInstance(szPatchManagementUnInstallMSIPath, m_bUpgradeFlag);

                        if (!oError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to create patch management instance"));
                        }
                        else
                        {
                            // The agent version is written first. The path write that follows
                            // flushes the configuration itself, so both changes reach disk only if
                            // the second step succeeds.
                            oError = a_pPatchManagementInterface.SetLANDETROAgentVersionInConfig();
                            if (!oError.Success)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to set landetro agent version in config file"));
                            }
                            else
                            {
                                oError = SetLANDETROInstallationPathInConfigFile(a_pPatchManagementInterface);

                                if (!oError.Success)
                                {
                                    Log4cplus.ERROR_LogMessage("Failed to set landetro installation path in config file");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in the chain becomes the returned Error, so this method does not
                // throw to its caller for failures inside the try block.
                oError.SetError(e);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return oError;
        }

        /// <summary>
        /// Downloads only when the target msi file is absent. When the file exists, the freshly
        /// created Error is returned unchanged and no download happens.
        /// </summary>
        protected Error DownloadLANDETROPatchManagementInstallationFile(
            string a_szTargetPatchManagementInstallationPath,
            AutoResetEvent a_StopEvent,
            Handler a_Handler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            Error oError = new Error();


            try
            {
                // The existence of the file is the only test; its content or version is not
                // checked, so an existing file is always reused.
                if (!File.Exists(a_szTargetPatchManagementInstallationPath))
                {
                    Log4cplus.INFO_LogMessage("LANDETRO patch management installation file not exists need to download it");

                    /* call download */
                    oError = DownloadPatchManagementAgentMsiFile(a_StopEvent, a_Handler);

                    // The download helper also sends an activity log to the handler on failure, so
                    // this branch only logs locally.
                    if (!oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to download patch management agent msi file");
                    }
                    else
                    {
                        // A persistent log entry records the path that was checked.
                        Log4cplus.Persistent_LogMessage(string.Format
                            (
                                "The LANDETRO patch management installation file download successfully: {0}",
                                a_szTargetPatchManagementInstallationPath)
                            );
                    }
                }
                else
                {
                    Log4cplus.INFO_LogMessage(
                        string.Format("LANDETRO Patch Management Installation File was exists no need to download the file {0}",
                        a_szTargetPatchManagementInstallationPath)
                        );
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

        /// <summary>
        /// Order: check the feature pack device state, then uninstall by product GUID, then clear
        /// LastPatchScanTime, then delete the last scan result file. Each step runs only after the
        /// previous one succeeds. When a device is enabled and the ignore flag is false, the method
        /// returns the successful check result without uninstalling anything.
        /// </summary>
        public Error UnInitializePatchManagement(PatchManagementInterface a_pPatchManagementInterface, string a_PatchManagementProductGuid, bool a_bIgnoreRelayServerPatchManagementEnableState)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            Error oError = new Error();
            bool bIsProxyPatchManagementEnable = false;

            try
            {
                /* Check if proxy enable exit and not ignore this mechanism */
                oError = ProxyPatchManagementEnable(ref bIsProxyPatchManagementEnable);

                // If the device check itself fails, nothing is uninstalled and the check's error
                // is returned.
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to check if fenberex product installed");
                }
                else if (bIsProxyPatchManagementEnable && (!a_bIgnoreRelayServerPatchManagementEnableState)) 
                {
                    // The check succeeded, so oError still reports success even though the
                    // uninstall is skipped.
                    Log4cplus.INFO_LogMessage("Proxy patch management enable can not uninstall patch management agent");
                }
                else
                {

                    // Reached when no device is enabled, or when one is enabled and the ignore
                    // flag is true; only the second case is logged here.
                    if (bIsProxyPatchManagementEnable)
                    {
                        if (a_bIgnoreRelayServerPatchManagementEnableState)
                        {
                            bIsProxyPatchManagementEnable = false;
                            Log4cplus.INFO_LogMessage(string.Format("Info : proxy patch management enable but since ignore proxy patch management enable state flag was send the patch management agent uninstall operation continue"));
                        }
                    }


                    // The configuration and file cleanups below run only if this uninstall
                    // succeeds, so a failed uninstall leaves the last scan state in place.
                    oError = a_pPatchManagementInterface.UnInstallPatchManagement(a_PatchManagementProductGuid);

                    if (!oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to uninstall patch management");
                    }
                    else
                    {
                        // The scan time is cleared before the result file is deleted. A failure
                        // here leaves the result file in place.
                        oError = CleanLastScanValueFromConfigFile();

                        if (!oError.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed clean last scan value from config file");
                        }
                        else
                        {
                            // A missing result file counts as success in this helper, so only real
                            // delete errors fail the uninstall.
                            oError = DeleteLastFenbeRexScanSchemaResultFile();

                            if (!oError.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to delete last scan result file");
                            }
                        }
                    }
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


        /// <summary>
        /// Creates a new FeatureDevicePackManagerEngine on each call, initialises it with the
        /// AgentConfig singleton and a null second argument, and asks whether at least one device
        /// in the feature pack is enabled. The answer comes back through the ref flag. If Init
        /// fails, the flag keeps the value the caller passed in.
        /// </summary>
        protected Error ProxyPatchManagementEnable(ref bool a_bIsProxyPatchManagementEnable)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            Error oError = new Error();
            FeatureDevicePackManagerEngine pFeatureDevicePackManagerEngine = null;
            AgentConfig pAgentConfig = null;

            try
            {
                /* Get agent config instance*/
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

                pFeatureDevicePackManagerEngine = new FeatureDevicePackManagerEngine();

                /* init FeatureDevicePackManagerEngine*/
                oError = pFeatureDevicePackManagerEngine.Init(pAgentConfig, null);

                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init pack device management engine");
                }
                else
                {
                    /* check if feature pack ex device enable*/
                    oError = pFeatureDevicePackManagerEngine.CheckIfAtLeastOneEnabledDeviceInFeaturePack(ConfigurationHelper.eBuildDevicesListOptions.BUILD_DEVICE_LIST_OPTIONS_NOT_USE_DEVICE_REPEATABILITY, ref a_bIsProxyPatchManagementEnable);

                    // The flag is written only by the successful device check. On failure the
                    // caller must rely on the returned Error, not on the flag.
                    if (!oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to check if proxy patch management device enable");
                    }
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
        
        /// <summary>
        /// Sets PatchManagementHandler/LastPatchScanTime to an empty string, then flushes the
        /// configuration. FlushConfig is called only when the set succeeded.
        /// </summary>
        public Error CleanLastScanValueFromConfigFile()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            Error oError = new Error();
            AgentConfig pAgentConfig = null;

            try
            {
                /* Get agent config instance*/
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                
                /* Reset last patch scan date */
                oError = ConfigurationHelper.SetPropertiesValues(pAgentConfig,
                            "PatchManagementHandler",
                                "LastPatchScanTime",
                                    string.Empty);

                // The flush is skipped on this path.
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed reset last scan date value  in config file");
                }
                else
                {
                    /* flush config file*/
                    oError = pAgentConfig.FlushConfig();

                    if (!oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed flush config file");
                    }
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

        /// <summary>
        /// One GetAgentInstallationPath call returns two paths. The first goes to the
        /// PatchManagementAgentInstallPath key and the second, the signatures database path, goes
        /// to the LandetroInstallationPath key. A single flush runs after both sets, so if either
        /// set fails, nothing is flushed by this method.
        /// </summary>
        protected Error SetLANDETROInstallationPathInConfigFile(PatchManagementInterface a_pPatchManagementInterface)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            Error oError = new Error();
            AgentConfig pAgentConfig = null;
            string szLandetroInstallationPath = null;
            string szLandetroSignaturesDatabaseInstallationPath = null;

            try
            {
                /* Get agent config instance*/
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                
                /* Get landetro installation path */
                oError = a_pPatchManagementInterface.GetAgentInstallationPath(ref szLandetroInstallationPath, ref szLandetroSignaturesDatabaseInstallationPath);
                
                // Neither config key is written when the paths cannot be read.
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to get agent installation path");
                }
                else
                {
                    /* set landetro installation path */
                    oError = ConfigurationHelper.SetPropertiesValues(pAgentConfig,
                            "PatchManagementHandler",
                                "PatchManagementAgentInstallPath",
                                    szLandetroInstallationPath);

                    // The signatures path key is not written when the first key fails.
                    if (!oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set the landetro agent installation path in config file");
                    }
                    else
                    {
                        /* set landetro Signatures database installation path */
                        oError = ConfigurationHelper.SetPropertiesValues(pAgentConfig,
                            "PatchManagementHandler",
                                "LandetroInstallationPath",
                                    szLandetroSignaturesDatabaseInstallationPath);

                        // Reached after the first key was set in memory; failing here skips the
                        // flush.
                        if (!oError.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to set the landetro signatures path path in config file");
                        }
                        else
                        {
                            /* flush config file*/
                            oError = pAgentConfig.FlushConfig();

                            // The flush runs last so both keys are persisted together.
                            if (!oError.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to flush config file");
                            }
                        }
                    }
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

        /// <summary>
        /// Requests FenbeRexPmComponent_12_10.zip from the server but saves it locally as
        /// PatchManagementUtility\FenbeRexPmComponent.zip beside the assembly, then unzips it in
        /// place. The zip is deleted after both download success and failure. An activity log text
        /// is built only on a download failure or an exception, and the finally block sends it when
        /// a handler is supplied.
        /// </summary>
        public Error DownloadPatchManagementAgentMsiFile(AutoResetEvent a_StopEvent, Handler a_Handler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            Error oError = new Error();
            string szTargetPath = null;
            string szBuildPackageName = null;
            AgentConfig pAgentConfig = null;
            TransactionFileCommand oTransactionFileCommand;
            // Always true; it is copied into the transaction command.
            bool bUseFlippingMechanism = true;
            // Stays null after a successful download, even if the unzip fails, so those cases send
            // no activity log.
            string szActitvityLog = null;

            try
            {
                /* Get Agent config Instance*/
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

                /* Get source patch management msi file name, the file will be downloaded from the server */
                szTargetPath = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "PatchManagementUtility\\" + "FenbeRexPmComponent" + ".zip");

                /* get file name , will use windows msi file name, because patch management msi file will download from server with java version */
                szBuildPackageName = "FenbeRexPmComponent_12_10" + ".zip";

                /* Get Transaction file helper instance */
                ITransactionFileInterface pITransactionFileInterface = CSingleton<TransactionFileFactory>.CreateInstance().CreateInstance();

                /*fill request details */
                oTransactionFileCommand = new TransactionFileCommand();
                // Server and RDS network parameters, retries and timeout are all taken from the
                // agent HTTP configuration in the AgentConfig singleton.
                oTransactionFileCommand.FenbeRexServerNetworkParameters = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters;
                oTransactionFileCommand.FenbeRexRdsNetworkParameters = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;
                // FileName is the versioned name requested from the server, while TargetPath is
                // the unversioned local zip path.
                oTransactionFileCommand.FileName = szBuildPackageName;
                oTransactionFileCommand.DownloadFileRetries = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileRetries;
                oTransactionFileCommand.DownloadFileTimeOut = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileTimeOut;
                oTransactionFileCommand.UseFlippingMechanism = bUseFlippingMechanism;
                oTransactionFileCommand.TargetPath = szTargetPath;
                oTransactionFileCommand.ActionType = TransactionFileCommand.eActionType.DownloadFile;

                /* call the transaction file manager to download the need file */
                oError = pITransactionFileInterface.TransactionFileManager(a_StopEvent, oTransactionFileCommand);

                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to download patch management upgrade package {0}", szBuildPackageName));
                    // A SHA256 failure gets its own message, which names the file and states that
                    // it was deleted; other errors use the error's description.
                    if (oError.FenbeRexError == eSAEnumerationsError.SAHW_ERR_SHA256)
                    {
                        szActitvityLog = 
                            string.Format
                            (
                                "{0} failed - {1} failed SHA256 checksum test - file deleted.",
                                "Enable Patch Management",
                                oTransactionFileCommand.FileName
                            );
                    }
                    else
                    {
                        // Example text: "Enable Patch Management failed - <description>", where
                        // the description comes from the returned Error.
                        szActitvityLog =
                            string.Format("{0} failed - {1}",
                                "Enable Patch Management",
                                oError.FenbeRexErrorDescription
                            );
                    }
                }
                else
                {
                    /* call unzip file*/
                    oError = ZipHelper.UnzipFile(szTargetPath);

                    // An unzip failure is only logged locally; it is returned to the caller but
                    // not sent as an activity log.
                    if (!oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to unzip patch management upgrade package {0}", szTargetPath));
                    }
                }

                /* call delete zip file*/
                if (File.Exists(szTargetPath))
                {
                    // Runs after both branches, so the zip is not kept after a normal return. An
                    // exception thrown earlier skips this delete.
                    File.Delete(szTargetPath);
                }
            }
            catch (Exception e)
            {
                oError.SetError(e);
                // The exception report doubles as the activity log text, so exceptions are also
                // sent to the handler.
                szActitvityLog = oError.BuildErrorReport();
                Log4cplus.ERROR_LogMessage(szActitvityLog);
            }
            finally
            {
                /* check if the handler exists and if we have something to log */
                if (a_Handler != null && !string.IsNullOrEmpty(szActitvityLog))
                {
                    // Sent under the "Deployment" category. A failed send is only logged and does
                    // not change the returned Error.
                    bool bRetVal = AgentActionsHelper.SendActivityLog(a_Handler, "Deployment", szActitvityLog, null);

                    if (bRetVal)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("The Activity Log was sent, the message is: {0}", szActitvityLog));
                    }
                    else
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to send Activity Log to the server the message is: {0}", szActitvityLog));
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }
        
        /// <summary>
        /// Accepts iGivenFenbeRexHour from 0 to iMaxFenbeRexNumberPerDay inclusive and multiplies
        /// it by GranularityTime to get minutes. For example, 3 with a granularity of 30 gives 90
        /// minutes, which is a TimeSpan of 1:30. When the value is out of range, tsTotalMinutes is
        /// left as the caller passed it.
        /// </summary>
        public Error CalculateFenbeRexInDayTime(int iGivenFenbeRexHour, ref TimeSpan tsTotalMinutes, int GranularityTime, int iMaxFenbeRexNumberPerDay)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            Error oError = new Error();

            int iTotalMinutes = 0;

            try
            {
                /* check if the hour given is bigger then max FenbeRex number per day*/
                if((iGivenFenbeRexHour < 0) || (iGivenFenbeRexHour > iMaxFenbeRexNumberPerDay))
                {
                    // With a maximum of 48, the value 49 or -1 reaches this branch, while 48
                    // itself is accepted.
                    oError.SetError(eSAEnumerationsError.SAHW_ERR_BAD_PARAMS,
                        string.Format("Impossible number of time recived from the server: {0}", iGivenFenbeRexHour));
                    Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                }
                else
                {
                    /* calculate total number of minutes */
                    iTotalMinutes = iGivenFenbeRexHour * GranularityTime;
                    // The TimeSpan is built from whole minutes, so the result is always a whole
                    // number of minutes.
                    tsTotalMinutes = TimeSpan.FromMinutes((double)(iTotalMinutes));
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
        /// <summary>
        /// Deletes PatchManagementUtility\LastFenbeRexSchemaScanResult.xml beside the assembly. A
        /// missing file is not an error, so the method can be called repeatedly.
        /// </summary>
        public Error DeleteLastFenbeRexScanSchemaResultFile()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            Error oError = new Error();
            string szFenbeRexSchemaResultScan = null;
            string szPatchManagementInstallationFolderPath = null;

            try
            {
                // The path is rebuilt from the assembly location on each call, the same folder the
                // other methods use.
                szPatchManagementInstallationFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                szFenbeRexSchemaResultScan = Path.Combine(
                                            szPatchManagementInstallationFolderPath,
                                            "PatchManagementUtility\\" + "LastFenbeRexSchemaScanResult.xml");

                /* check if file exists */
                if (!File.Exists(szFenbeRexSchemaResultScan))
                {
                    Log4cplus.INFO_LogMessage("No old scan result file found");
                }
                else
                {
                    // Delete errors, such as a locked file, are caught below and returned as the
                    // Error.
                    File.Delete(szFenbeRexSchemaResultScan);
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
        /// <summary>
        /// Reads LANDETROVerboseLogRegistry from the section named by a_szHandlerName. Only the
        /// exact string "1" enables the log; "true", " 1" or "01" all leave it disabled. The flag
        /// is set to false before the read, so every path except the "1" case ends with false.
        /// </summary>
        public Error IsNeedEnableLandetroLog(string a_szHandlerName, ref bool a_bEnableLandetroLog)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            
            //result variable
            Error oError = new Error();
            string szLandetroLog = null;

            try
            {
                //by default not enable landetro log
                a_bEnableLandetroLog = false;

                // The section name comes from the caller, so each handler can have its own setting
                // under this key.
                oError = ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(),
                                                                a_szHandlerName,
                                                                "LANDETROVerboseLogRegistry",
                                                                ref szLandetroLog);

                // A failed read still yields false, but the read's error is returned, so callers
                // can tell a failure from a plain "disabled".
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get properties value {0}, Set to Default, Not enable landetro log", "LANDETROVerboseLogRegistry"));
                    a_bEnableLandetroLog = false;
                }
                else if (string.IsNullOrEmpty(szLandetroLog))
                {
                    // An empty or missing value returns success with the flag false.
                    Log4cplus.WARN_LogMessage(string.Format("The PropertiesValue Is Empty {0}, Set to Default, Not enable landetro log", "LANDETROVerboseLogRegistry"));
                    a_bEnableLandetroLog = false;
                }
                else if (szLandetroLog != "1")
                {
                    // Any non-empty value other than "1" disables the log and returns success.
                    Log4cplus.DEBUG_LogMessage("Disable LANDETRO log");
                    a_bEnableLandetroLog = false;
                    
                }
                else
                {
                    Log4cplus.DEBUG_LogMessage("Enable LANDETRO log");
                    a_bEnableLandetroLog = true;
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

        /// <summary>
        /// Builds a unique pipe name and packs the request into a data object. It starts a
        /// communication thread for that pipe and registers it in the shared thread list. If
        /// a_bSynchronizationForCompletion is true, it waits for the thread and turns the returned
        /// result data into the Error. a_bIsLandetroAgentSetToProxy is written only when the method
        /// waits and result data exists; otherwise it keeps the caller's value.
        /// </summary>
        public virtual Error RunPatchManagementOperationsInProcess(
                bool a_bRunPatchManagementUpdateDefinitions, 
                bool a_bRunPatchManagementScanMissingPatches, 
                string a_TargetScanResultPath, 
                string a_szPatchManagementRelayServerAddress, 
                int a_iPatchManagementRelayServerPort, 
                bool a_bDownloadPatchesFromInternet, 
                bool a_bSynchronizationForCompletion,
                AutoResetEvent a_pStopEvent,
                NamePipeCommunicationThreadList a_pNamePipeCommunicationThreadList,
                ref bool a_bIsLandetroAgentSetToProxy)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            //result variable
            Error oError = new Error();
            PatchManagementNamePipeDataObject pPatchManagementNamePipeDataObject = null;
            PatchManagementNamePipeCommunicationThread pPatchManagementNamePipeCommunicationThread = null;
            PatchManagementNamePipeResultData pPatchManagementNamePipeResultData = null;

            int iRandomValue = 0;
            // The current process session id goes into both the pipe name and the thread's Init.
            uint dwSessionId = 0;
            // Example: session 1 and random value 12345 give
            // \\.\pipe\PatchManagementOperation_1_12345.
            string szNamePipeName = null;

            try
            {
                /* log parameters for debug */ 
                Log4cplus.INFO_LogMessage(string.Format(
                    "Scan command parameters:\n" +
                    "Run patch management update definitions: {0}\n" +
                    "Run patch management scan missing patches: {1}\n" + 
                    "Target scan result path: {2}\n" +
                    "Patch management relay server address: {3}\n" +
                    "Patch management relay server port: {4}\n" +
                    "Download patches from internet: {5}\n" +
                    "Synchronization for completion: {6}",
                    a_bRunPatchManagementUpdateDefinitions,
                    a_bRunPatchManagementScanMissingPatches,
                    a_TargetScanResultPath,
                    a_szPatchManagementRelayServerAddress,
                    a_iPatchManagementRelayServerPort,
                    a_bDownloadPatchesFromInternet,
                    a_bSynchronizationForCompletion));

                /* get current session id */
                dwSessionId = (uint)Process.GetCurrentProcess().SessionId;

                /* get random value */
                Random random = new Random();
                // Random.Next returns a non-negative int, so the name never contains a minus sign.
                // A new Random instance is created on each call.
                iRandomValue = random.Next();

                /* build name pipe communication */
                szNamePipeName = string.Format("\\\\.\\pipe\\{0}_{1}_{2}", "PatchManagementOperation", dwSessionId, iRandomValue);

                /* init name pipe data object*/
                pPatchManagementNamePipeDataObject = new PatchManagementNamePipeDataObject();
                // Only six request fields travel in the data object; the synchronization flag and
                // stop event stay in this method.
                oError = pPatchManagementNamePipeDataObject.Init(
                                                        a_bRunPatchManagementUpdateDefinitions, 
                                                        a_bRunPatchManagementScanMissingPatches, 
                                                        a_TargetScanResultPath, 
                                                        a_szPatchManagementRelayServerAddress, 
                                                        a_iPatchManagementRelayServerPort,
                                                        a_bDownloadPatchesFromInternet);

                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init patch management name pipe data object");
                }
                else
                {
                    /* init name pipe communication*/
                    pPatchManagementNamePipeCommunicationThread = new PatchManagementNamePipeCommunicationThread();
                    // The thread is initialised before the list is cleaned and before it starts,
                    // so a failed Init never reaches the list.
                    oError = pPatchManagementNamePipeCommunicationThread.Init(dwSessionId, pPatchManagementNamePipeDataObject, szNamePipeName);

                    if ((!oError.Success))
                    {
                        Log4cplus.ERROR_LogMessage("Failed to init patch management name pipe communication thread");
                    }
                    else
                    {
                        // Completed threads are removed from the list before the new thread is
                        // added.
                        oError = a_pNamePipeCommunicationThreadList.CleanCompletedProcess();

                        if (!oError.Success)
                        {
                            Log4cplus.WARN_LogMessage("Failed to clean complete process");
                            // A cleanup failure is downgraded to a warning and reset, so it does
                            // not stop the new operation from starting.
                            oError.Reset();
                        }

                        /* start thrwad */
                        oError = pPatchManagementNamePipeCommunicationThread.Start();

                        // If Start fails, the thread is not added to the list.
                        if (!oError.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to start patch management name pipe communication thread");
                        }
                        else
                        {
                            /* Add the pipe into the thread list */
                            oError = a_pNamePipeCommunicationThreadList.Add(pPatchManagementNamePipeCommunicationThread);
                            
                            if (!oError.Success)
                            {
                                // The thread is already running at this point, so a failed add
                                // only means the list does not track it; the error is reset and
                                // the method continues.
                                Log4cplus.WARN_LogMessage("Failed to add patch management name pipe communication thread into the list");
                                oError.Reset();
                            }

                            /* check if need synchronization for completion*/
                            if (!a_bSynchronizationForCompletion)
                            {
                                // Returns at once with the current success Error. No result data
                                // is read, so the proxy flag keeps the caller's value.
                                Log4cplus.INFO_LogMessage("The Task started, not need to wait for completion of the operation");
                            }
                            else
                            {
                                Log4cplus.INFO_LogMessage("The Task started, Need to wait for completion of the operation");
                                // The stop event is passed through, so the wait depends on that
                                // event as well as on the thread finishing.
                                oError = pPatchManagementNamePipeCommunicationThread.SynchronizeCompletion(a_pStopEvent);

                                if (!oError.Success)
                                {
                                    Log4cplus.ERROR_LogMessage("Failed to synchronize completion for the patch management name pipe communication thread");
                                }
                                else
                                {
                                    /* get the updated pipe data object*/
                                    pPatchManagementNamePipeDataObject = (PatchManagementNamePipeDataObject)pPatchManagementNamePipeCommunicationThread.NamePipeDataObject;

                                    /* check if the name pipewas finish and the result details exist*/
                                    if (pPatchManagementNamePipeDataObject.ResultData == null)
                                    {
                                        // Completion without result data is reported with the scan
                                        // init error code, even though the wait itself succeeded.
                                        oError.SetError(eSAEnumerationsError.SAHW_ERR_PATCH_MANAGEMENT_SCAN_INIT, "The name pipe communication did not return result data");
                                        Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                                    }
                                    else
                                    {
                                        pPatchManagementNamePipeResultData = pPatchManagementNamePipeDataObject.ResultData;

                                        Log4cplus.DEBUG_LogMessage("The update and the scan operation completed");

                                        // The proxy flag is copied before the scan outcome is
                                        // checked, so it is set even when the scan failed.
                                        a_bIsLandetroAgentSetToProxy = pPatchManagementNamePipeResultData.IsLandetroAgentSetToProxy;

                                        /* check if the scan was succeeded */
                                        if (!pPatchManagementNamePipeResultData.IsPatchManagementScanMissingPatchesSucceeded)
                                        {
                                            // The remote error description is included when
                                            // present; otherwise a generic message is used. Both
                                            // cases use the same error code.
                                            if (!string.IsNullOrEmpty(pPatchManagementNamePipeResultData.ErrorDescription))
                                            {
                                                oError.SetError(eSAEnumerationsError.SAHW_ERR_PATCH_MANAGEMENT_SCAN_INIT, string.Format("The scan pach has been completed with error {0}", pPatchManagementNamePipeResultData.ErrorDescription));
                                            }
                                            else
                                            {
                                                oError.SetError(eSAEnumerationsError.SAHW_ERR_PATCH_MANAGEMENT_SCAN_INIT, "The scan pach has been completed with error");
                                            }

                                            Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                oError.SetError(e);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            finally
            {
                //clean completed process
                if(a_pNamePipeCommunicationThreadList != null)
                {
                    // Runs on every exit, including after exceptions, to drop threads that have
                    // finished. Its returned Error is ignored, so it cannot change the method's
                    // result.
                    a_pNamePipeCommunicationThreadList.CleanCompletedProcess();
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        #endregion
    }
}
