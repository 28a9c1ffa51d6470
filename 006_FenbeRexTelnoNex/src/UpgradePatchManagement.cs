/*
 * Upgrades an already installed patch management component to the version published on the server.
 * InvokeUpgradePatchManagement drives the whole path. It stores the network settings, download
 * timeout, new-agent folder and extractor method in fields that the download helpers read later,
 * then loads the new agent's configuration and checks that the component is installed. Next it
 * compares the locally reported version with the one in a version file downloaded from the server,
 * and only when the server copy is newer does it download and extract the package and run msiexec
 * on it. Afterwards a fresh interface instance re-reads the installed version, which must equal
 * the server's version and build, before a fixed product code is uninstalled. Steps report through
 * an Error object, and a failed step ends the run, except the final uninstall whose failure is
 * only logged.
 */
using FenbeRex.BelveRex;
using FenbeRex.BelveRex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Configuration.PatchManagementVersionSchema;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.TransactionFileHelper;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace FenbeRex.TelnoNex
{
    class UpgradePatchManagement
    {
        /// <summary>
        /// Name of the version file requested from the server; its name without extension also
        /// prefixes the local temporary copy.
        /// </summary>
        public const String FENBEREX_PM_COMPONEN_VERSION = "FenbeRexPmComponent.ver";
        /// <summary>
        /// Both stay empty until ExamineIfNeedToUpgradePatchManagement runs; the current version is
        /// stored before the server is asked, so CurrentVersion can be filled while ServerVersion
        /// stays empty if the server request fails.
        /// </summary>
        protected String m_CurrentVersion = String.Empty;
        protected String m_ServerVersion = String.Empty;

        public String CurrentVersion
        {
            get
            {
                return m_CurrentVersion;
            }
        }
        public String ServerVersion
        {
            get
            {
                return m_ServerVersion;
            }
        }

        /// <summary>
        /// The next five fields are set on each InvokeUpgradePatchManagement call and read by
        /// DownloadPatchManagementComponent and DownloadAndInstallNewPatchManagement, so those
        /// helpers depend on that call having run first.
        /// </summary>
        protected NetworkParameters m_pFenbeRexServerNetworkParameters;
        protected NetworkParameters m_pFenbeRexRdsNetworkParameters;
        protected int m_iDownloadFileTimeOut;
        protected String m_szNewAgentPath;
        /// <summary>
        /// Invoked with a null target and the arguments (archive path, destination folder), and its
        /// result is cast to bool, so it must be a static method returning a bool.
        /// </summary>
        protected MethodInfo m_pZipMethod;

        public UpgradePatchManagement()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// The finalizer only writes trace messages; nothing is released here.
        /// </summary>
        ~UpgradePatchManagement()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Returns a successful Error both when the component is absent or already current, in
        /// which case nothing is changed, and when the upgrade completes; exceptions are caught and
        /// turned into the returned Error.
        /// </summary>
        public Error InvokeUpgradePatchManagement(String a_szNewAgentPath, NetworkParameters a_pFenbeRexServerNetworkParameters,
                NetworkParameters a_pFenbeRexRdsNetworkParameters, int a_iDownloadFileTimeOut, MethodInfo a_pZipMethod)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pOutError = new Error();
            bool bPatchManagementInstalled = false;
            PatchManagementVersion pPatchManagementServerVersion = null;
            bool bIsPatchManagementNeedUpgrade = false;

            String szNewAgentConfigurationFile = null;

            try
            {
                // These must be assigned before any helper below runs, since the download methods
                // read them from the fields rather than from parameters.
                m_pFenbeRexServerNetworkParameters = a_pFenbeRexServerNetworkParameters;
                m_pFenbeRexRdsNetworkParameters = a_pFenbeRexRdsNetworkParameters;
                m_iDownloadFileTimeOut = a_iDownloadFileTimeOut;
                m_szNewAgentPath = a_szNewAgentPath;
                m_pZipMethod = a_pZipMethod;

                // Example: for a new agent folder C:\NewAgent the configuration is read from
                // C:\NewAgent\Configuration\AgentConfigurationFile.xml.
                szNewAgentConfigurationFile = Path.Combine(a_szNewAgentPath, "Configuration\\AgentConfigurationFile.xml");

                // load configuration from new agent
                pOutError = CSingleton<AgentConfig>.CreateInstance().LoadConf(szNewAgentConfigurationFile);
                if (!pOutError.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to Load configuration file from path {0}", szNewAgentConfigurationFile));
                    return pOutError;
                }

                // validate if patch management installed
                using (PatchManagementInterface pPatchManagementInterface = new PatchManagementInterface())
                {
                    // Installation is checked against the folder of the running assembly, not the
                    // new agent folder.
                    pOutError = pPatchManagementInterface.ValidatePatchManagementInstallation(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ref bPatchManagementInstalled);
                    if (!pOutError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to validate if patch management installed");
                        return pOutError;
                    }
                    if (!bPatchManagementInstalled)
                    {
                        Log4cplus.Persistent_LogMessage("The patch management is not installed on the machine");
                        // Not installed is not an error: pOutError still holds the successful
                        // result from the validation call.
                        return pOutError;
                    }

                    // Besides deciding the upgrade, this fills the CurrentVersion and
                    // ServerVersion properties and the server version object used again below.
                    pOutError = ExamineIfNeedToUpgradePatchManagement(pPatchManagementInterface, a_szNewAgentPath, ref pPatchManagementServerVersion, ref bIsPatchManagementNeedUpgrade);
                    if (!pOutError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to examine if need to upgrade patch management");
                        return pOutError;
                    }
                    if (!bIsPatchManagementNeedUpgrade)
                    {
                        Log4cplus.Persistent_LogMessage("The patch management is not need to upgrade");
                        return pOutError;
                    }

                    // Only reached when the server version is newer.
                    pOutError = DownloadAndInstallNewPatchManagement(pPatchManagementInterface);
                    if (!pOutError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to download and install new patch management");
                        return pOutError;
                    }
                }
                // A second interface instance is created after the installer has run, so the
                // checks below read the state left by msiexec rather than anything held by the
                // first instance.
                using (PatchManagementInterface pPatchManagementInterface = new PatchManagementInterface())
                {
                    pOutError = ValidatePatchManagementUpgrade(pPatchManagementInterface, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), pPatchManagementServerVersion);
                    if (!pOutError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to validate patch management upgrade");
                        return pOutError;
                    }

                    // A failed uninstall is downgraded to a warning and the error is reset, so the
                    // upgrade is still reported as successful.
                    pOutError = pPatchManagementInterface.UnInstallPatchManagement("{A0707C59-4B32-48B8-94ED-73BB68E1C569}");
                    if (!pOutError.Success)
                    {
                        Log4cplus.WARN_LogMessage("Failed to uninstall the old version of LANDETRO");
                        pOutError.Reset();
                    }
                    Log4cplus.Persistent_LogMessage(String.Format("Patch management upgrade to version: {0}-{1}", pPatchManagementServerVersion.Version, pPatchManagementServerVersion.Build));
                }
            }
            catch (Exception pException)
            {
                pOutError.SetError(pException);
                Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pOutError;
        }

        /// <summary>
        /// Order matters: the local version is read first, then the server file, and only then are
        /// they compared; a failure in the first two steps returns at once with a_IsNeedUpgrade
        /// left as the caller passed it.
        /// </summary>
        private Error ExamineIfNeedToUpgradePatchManagement(PatchManagementInterface a_pPatchManagementInterface, String a_szNewAgentPath, ref PatchManagementVersion a_ServerVersion, ref bool a_IsNeedUpgrade)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pOutError = new Error();
            PatchManagementVersion pClientVersion = null;

            pOutError = GetPatchManagementLocalVersion(a_szNewAgentPath, a_pPatchManagementInterface, ref pClientVersion);
            if (!pOutError.Success)
            {
                Log4cplus.ERROR_LogMessage("Failed to get patch management version from local machine");
                return pOutError;
            }

            // pClientVersion is non-null here because GetPatchManagementLocalVersion only reports
            // success after creating it.
            m_CurrentVersion = pClientVersion.Version;

            pOutError = GetPatchManagementVersionFromFenbeRexServer(ref a_ServerVersion);
            if (!pOutError.Success)
            {
                Log4cplus.ERROR_LogMessage("Failed to get patch management version from fenberex server");
                return pOutError;
            }

            m_ServerVersion = a_ServerVersion.Version;

            pOutError = IsPatchManagementNeedToUpgrade(a_ServerVersion, pClientVersion, ref a_IsNeedUpgrade);
            if (!pOutError.Success)
            {
                Log4cplus.ERROR_LogMessage("Failed to detect is patch management need to upgrade");
                return pOutError;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pOutError;
        }

        /// <summary>
        /// Downloads and extracts the package, renames the extracted MSI to the package name
        /// recorded in the registry, works out the install folder, then runs msiexec; the first
        /// failing step ends the method.
        /// </summary>
        private Error DownloadAndInstallNewPatchManagement(PatchManagementInterface a_pPatchManagementInterface)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pOutError = new Error();
            String szPatchManagementComponentPath = null;
            String szAgentInstallationPath = null;
            String szCdbName = null;

            // So we do need to upgrade.
            pOutError = DownloadPatchManagementComponent();
            if (!pOutError.Success)
            {
                Log4cplus.ERROR_LogMessage("Failed to download patch management component");
                return pOutError;
            }

            // get the msi original name
            szPatchManagementComponentPath = Path.Combine(m_szNewAgentPath, "PatchManagementUtility\\FenbeRexPmComponent_12_10.msi");
            // On success the ref path is replaced by the renamed location, which is what
            // RunPatchManagementUpgrade receives.
            pOutError = RenameMsiInstallNameFromRegistry(ref szPatchManagementComponentPath);
            if (!pOutError.Success)
            {
                Log4cplus.ERROR_LogMessage("Failed to get original msi file name");
                return pOutError;
            }

            // upgrade patch management
            pOutError = a_pPatchManagementInterface.GetAgentInstallationPath(ref szAgentInstallationPath, ref szCdbName);
            if (!pOutError.Success)
            {
                Log4cplus.ERROR_LogMessage("Failed to get installation path");
                return pOutError;
            }

            // cut the last two folders out
            szAgentInstallationPath = Directory.GetParent(Directory.GetParent(szAgentInstallationPath).FullName).FullName;

            pOutError = RunPatchManagementUpgrade(szPatchManagementComponentPath, szAgentInstallationPath);
            if (!pOutError.Success)
            {
                Log4cplus.ERROR_LogMessage("Failed to upgrade patch management");
                return pOutError;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pOutError;
        }

        /// <summary>
        /// Called with the running assembly's folder as a_szNewAgentPath; confirms that the
        /// installed version and build now match a_ServerVersion exactly.
        /// </summary>
        private Error ValidatePatchManagementUpgrade(PatchManagementInterface a_pPatchManagementInterface, String a_szNewAgentPath, PatchManagementVersion a_ServerVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pOutError = new Error();
            // If the component reports not installed, the method returns the successful Error
            // unchanged and skips the version comparison.
            bool bPatchManagementInstalled = true;
            PatchManagementVersion pCurrentClientVersion = null;

            // validate if patch management installed
            pOutError = a_pPatchManagementInterface.ValidatePatchManagementInstallation(a_szNewAgentPath, ref bPatchManagementInstalled);
            if (!pOutError.Success)
            {
                Log4cplus.ERROR_LogMessage("Failed to validate if  patch management installed");
                return pOutError;
            }
            if (!bPatchManagementInstalled)
            {
                Log4cplus.Persistent_LogMessage("The patch management is not installed on the machine");
                return pOutError;
            }
            pOutError = GetPatchManagementLocalVersion(a_szNewAgentPath, a_pPatchManagementInterface, ref pCurrentClientVersion);
            if (!pOutError.Success)
            {
                Log4cplus.ERROR_LogMessage("Failed to get patch management version from local machine");
                return pOutError;
            }

            // Plain string comparison of both fields, untrimmed and case-sensitive, so "1.2" and
            // "1.2.0" count as different here even though CompareVersions treats them as equal.
            if (pCurrentClientVersion.Version != a_ServerVersion.Version || pCurrentClientVersion.Build != a_ServerVersion.Build)
            {
                pOutError.SetError(0,
                    String.Format("Failed to upgrade patch management the new version is not the same as the server version\r\nCurrent version {0}-{1}, != Server version {2}-{3}",
                    pCurrentClientVersion.Version, pCurrentClientVersion.Build,
                    a_ServerVersion.Version, a_ServerVersion.Build));

                Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
                return pOutError;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pOutError;
        }

        /// <summary>
        /// Downloads the server's version file to a uniquely named temporary file next to the
        /// assembly, parses it into a_PatchManagementVersion, and deletes the temporary file in
        /// every outcome.
        /// </summary>
        protected Error GetPatchManagementVersionFromFenbeRexServer(ref PatchManagementVersion a_PatchManagementVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pOutError = new Error();
            AutoResetEvent pDownloadFileCallBackEvent = null;
            TransactionFileCommand InputTFCommand;
            String szPatchManagementVersionFileTempPath = null;
            String szPatchManagementVersionTempFileName = null;
            Random pRandom = null;

            try
            {
                pRandom = new Random();

                // Example: with pRandom.Next() returning 12345 the file is
                // FenbeRexPmComponent_12345.xml; the random suffix makes a clash with a leftover
                // file from an earlier run unlikely.
                szPatchManagementVersionTempFileName = String.Format("{0}_{1}.xml",
                    Path.GetFileNameWithoutExtension(FENBEREX_PM_COMPONEN_VERSION), pRandom.Next().ToString());
                szPatchManagementVersionFileTempPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), szPatchManagementVersionTempFileName);
                var pTransactionFileManeger = CSingleton<TransactionFileFactory>.CreateInstance().CreateInstance();
                pDownloadFileCallBackEvent = new AutoResetEvent(false);
                InputTFCommand = new TransactionFileCommand();
                InputTFCommand.FenbeRexServerNetworkParameters = m_pFenbeRexServerNetworkParameters;
                InputTFCommand.FenbeRexRdsNetworkParameters = m_pFenbeRexRdsNetworkParameters;
                // Download settings mirror those in DownloadPatchManagementComponent: flipping
                // enabled, up to 5 retries, and the caller-supplied timeout.
                InputTFCommand.UseFlippingMechanism = true;
                InputTFCommand.DownloadFileTimeOut = m_iDownloadFileTimeOut;
                InputTFCommand.DownloadFileRetries = 5;
                InputTFCommand.ActionType = TransactionFileCommand.eActionType.DownloadFile;
                InputTFCommand.FileName = FENBEREX_PM_COMPONEN_VERSION;
                InputTFCommand.TargetPath = szPatchManagementVersionFileTempPath;
                // The event is handed to the manager; this method does not wait on it itself.
                pOutError = pTransactionFileManeger.TransactionFileManager(pDownloadFileCallBackEvent, InputTFCommand);
                if (!pOutError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to download patch management version file from fenberex");
                }
                else if (!File.Exists(szPatchManagementVersionFileTempPath))
                {
                    pOutError.SetError(0, "Failed to download patch management version file from fenberex");
                    Log4cplus.ERROR_LogMessage("Failed to download patch management version file from fenberex");
                }
                else
                {
                    // The whole file is read as text and deserialized; a_PatchManagementVersion is
                    // only usable when this reports success.
                    pOutError = ReadPatchManagementVersionToObject.ReadPatchManagementVersion(File.ReadAllText(szPatchManagementVersionFileTempPath), ref a_PatchManagementVersion);
                    if (!pOutError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to deserialize patch management version");
                    }
                    else
                    {
                        Log4cplus.Persistent_LogMessage(String.Format("Info: The server patch management version: {0}, build: {1}", a_PatchManagementVersion.Version, a_PatchManagementVersion.Build));
                    }
                }
            }
            catch (Exception pException)
            {
                pOutError.SetError(pException);
                Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
            }
            finally
            {
                // Runs on success and failure alike so temporary version files do not pile up
                // beside the assembly.
                if (!String.IsNullOrEmpty(szPatchManagementVersionFileTempPath))
                {
                    if (File.Exists(szPatchManagementVersionFileTempPath))
                    {
                        File.Delete(szPatchManagementVersionFileTempPath);
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pOutError;

        }

        /// <summary>
        /// Fills a new PatchManagementVersion from the version and build strings reported by the
        /// interface; on failure the ref argument is left as it was, which is null for both
        /// callers.
        /// </summary>
        protected Error GetPatchManagementLocalVersion(String a_szNewAgentPath, PatchManagementInterface a_pPatchManagementInterface, ref PatchManagementVersion a_PatchManagementVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pOutError = new Error();
            String szVersion = null;
            String szBuild = null;

            try
            {
                // get the installed patch management version and build
                pOutError = a_pPatchManagementInterface.GetPatchManagementVersionAndBuild(
                    ref szVersion, ref szBuild);
                if (!pOutError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to get the patch management version and build");
                    return pOutError;
                }
                a_PatchManagementVersion = new PatchManagementVersion();
                a_PatchManagementVersion.Version = szVersion;
                a_PatchManagementVersion.Build = szBuild;
            }
            catch (Exception pException)
            {
                pOutError.SetError(pException);
                Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pOutError;
        }

        /// <summary>
        /// Decides whether the server copy is newer: first by dotted version number, then, for
        /// equal versions, by the Build strings read as yyyyMMdd dates. Any parse failure is
        /// caught, reported as an error, and leaves a_IsNeedUpgrade false.
        /// </summary>
        protected Error IsPatchManagementNeedToUpgrade(PatchManagementVersion a_PatchManagementServerVersion, PatchManagementVersion a_PatchManagementCurentVersion, ref bool a_IsNeedUpgrade)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pOutError = new Error();
            String szServerVersion = null;
            String szCurntVersion = null;
            DateTime patchServerVersioningTime = DateTime.MinValue;
            String dateFormatString = "yyyyMMdd";
            int nVersionCompare = -1;

            try
            {
                a_IsNeedUpgrade = false;
                // Version is trimmed before logging and comparing, so surrounding whitespace does
                // not matter; Build is not trimmed, so whitespace there makes ParseExact throw.
                Log4cplus.Persistent_LogMessage(String.Format("Patch Management Server Version: {0}", a_PatchManagementServerVersion.Version.Trim()));
                Log4cplus.Persistent_LogMessage(String.Format("Patch Management Current Version: {0}", a_PatchManagementCurentVersion.Version.Trim()));

                // in case server version is lower then client version, do not upgrade version
                szServerVersion = a_PatchManagementServerVersion.Version.Trim();
                szCurntVersion = a_PatchManagementCurentVersion.Version.Trim();
                nVersionCompare = CompareVersions(szServerVersion, szCurntVersion);
                // Example: server "12.9" against local "12.10" gives -1 because parts are compared
                // as integers (9 < 10), so no downgrade is done.
                if (nVersionCompare == -1)
                {
                    a_IsNeedUpgrade = false;
                }
                // We need upgrade
                else if (nVersionCompare == 1)
                {
                    a_IsNeedUpgrade = true;
                }
                else
                {
                    // same version, compare build dates
                    patchServerVersioningTime = DateTime.ParseExact(a_PatchManagementServerVersion.Build, dateFormatString, null);
                    if (DateTime.ParseExact(a_PatchManagementCurentVersion.Build, dateFormatString, null) >= patchServerVersioningTime)
                    {
                        a_IsNeedUpgrade = false;
                    }
                    else
                    {
                        a_IsNeedUpgrade = true;
                    }
                }
            }
            catch (Exception pException)
            {
                pOutError.SetError(pException);
                Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
                a_IsNeedUpgrade = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return pOutError;
        }

        /// <summary>
        /// Returns -1, 0 or 1 comparing version1 with version2 part by part; a missing trailing
        /// part counts as 0, so "1.2" equals "1.2.0". A part that is not an integer, including an
        /// empty string, makes int.Parse throw, which the callers catch.
        /// </summary>
        protected int CompareVersions(string version1, string version2)
        {
            // Split the version numbers by the dot character
            string[] version1Parts = version1.Split('.');
            string[] version2Parts = version2.Split('.');

            // Iterate through each part of the version number, starting from the most significant part
            for (int i = 0; i < Math.Max(version1Parts.Length, version2Parts.Length); i++)
            {
                // Example: "2.5" against "2.5.1": at i = 2 part1 defaults to 0 and part2 is 1, so
                // the result is -1.
                int part1 = (i < version1Parts.Length) ? int.Parse(version1Parts[i]) : 0;
                int part2 = (i < version2Parts.Length) ? int.Parse(version2Parts[i]) : 0;

                // Compare the individual parts of the version numbers
                if (part1 < part2)
                {
                    return -1; // version1 is less than version2
                }
                else if (part1 > part2)
                {
                    return 1; // version1 is greater than version2
                }
            }

            return 0; // version1 and version2 are equal
        }

        /// <summary>
        /// Clears earlier files, downloads the package archive into the new agent's
        /// PatchManagementUtility folder, extracts it there with m_pZipMethod, and deletes the
        /// archive afterwards whether or not extraction worked.
        /// </summary>
        protected Error DownloadPatchManagementComponent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pOutError = new Error();
            AutoResetEvent pDownloadFileCallBackEvent = null;
            TransactionFileCommand InputTFCommand;
            String szPatchManagementComponentTempPath = null;
            object[] rParam = null;

            try
            {
                // The MSI is removed first so that after extraction its presence can only come
                // from the new archive.
                szPatchManagementComponentTempPath = Path.Combine(m_szNewAgentPath, "PatchManagementUtility\\FenbeRexPmComponent_12_10.msi");
                if (File.Exists(szPatchManagementComponentTempPath))
                {
                    File.Delete(szPatchManagementComponentTempPath);
                }

                szPatchManagementComponentTempPath = Path.Combine(m_szNewAgentPath, "PatchManagementUtility\\FenbeRexPmComponent.zip");
                // Make sure the target path is empty
                if (File.Exists(szPatchManagementComponentTempPath))
                {
                    File.Delete(szPatchManagementComponentTempPath);
                }
                // The download target sits in this folder, so the folder is created if the new
                // agent tree lacks it.
                if (!Directory.Exists(Path.GetDirectoryName(szPatchManagementComponentTempPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(szPatchManagementComponentTempPath));
                }

                var pTransactionFileManeger = CSingleton<TransactionFileFactory>.CreateInstance().CreateInstance();
                pDownloadFileCallBackEvent = new AutoResetEvent(false);
                InputTFCommand = new TransactionFileCommand();
                InputTFCommand.FenbeRexServerNetworkParameters = m_pFenbeRexServerNetworkParameters;
                InputTFCommand.FenbeRexRdsNetworkParameters = m_pFenbeRexRdsNetworkParameters;
                InputTFCommand.UseFlippingMechanism = true;
                InputTFCommand.DownloadFileTimeOut = m_iDownloadFileTimeOut;
                InputTFCommand.DownloadFileRetries = 5;
                InputTFCommand.ActionType = TransactionFileCommand.eActionType.DownloadFile;
                // The server-side file name differs from the local target name
                // FenbeRexPmComponent.zip; only the local name is used afterwards.
                InputTFCommand.FileName = "FenbeRexPmComponent_12_10.zip";
                InputTFCommand.TargetPath = szPatchManagementComponentTempPath;
                pOutError = pTransactionFileManeger.TransactionFileManager(pDownloadFileCallBackEvent, InputTFCommand);
                if (!pOutError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to download patch management version file from fenberex");
                }
                else if (!File.Exists(szPatchManagementComponentTempPath))
                {
                    pOutError.SetError(0, "Failed to download patch management upgrade package file from fenberex");
                    Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
                }
                else
                {
                    // The archive's own folder is the destination, so extracted files land where
                    // DownloadAndInstallNewPatchManagement looks for the MSI.
                    rParam = new object[2];
                    rParam[0] = szPatchManagementComponentTempPath;
                    rParam[1] = Path.GetDirectoryName(szPatchManagementComponentTempPath);

                    // The return value is cast to bool; a null or non-bool return throws and is
                    // reported by the catch below.
                    if (!(bool)m_pZipMethod.Invoke(null, rParam))
                    {
                        pOutError.SetError(0, String.Format("can not extract upgrade package file {0}", szPatchManagementComponentTempPath));
                        Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
                    }
                }
            }
            catch (Exception pException)
            {
                pOutError.SetError(pException);
                Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
            }
            finally
            {
                // Deletes only the archive; extracted files stay for the install step. Also runs
                // when the download failed, removing any partial file.
                if (!String.IsNullOrEmpty(szPatchManagementComponentTempPath))
                {
                    if (File.Exists(szPatchManagementComponentTempPath))
                    {
                        File.Delete(szPatchManagementComponentTempPath);
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pOutError;
        }

        /// <summary>
        /// Renames the extracted MSI to the PackageName value held under the installer's SourceList
        /// registry key for one product, and hands back the new path through the ref parameter.
        /// </summary>
        private Error RenameMsiInstallNameFromRegistry(ref String a_PatchManagementComponentPath)
        {
            Error pOutError = new Error();
            Microsoft.Win32.RegistryKey pRegistryKey = null;
            String szMsiFileName = null;
            String szRenamedPath = null;

            try
            {
                pRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\Installer\\Products\\ED103061A603EDA4A874CB7509FA4068\\SourceList");
                if (pRegistryKey == null)
                {
                    // The key is missing or unreadable; the error code is the last Win32 error at
                    // this point.
                    pOutError.SetError((int)ExternCalls.GetLastError(), String.Format("failed to read the LANDETRO install reg path {0}", "SOFTWARE\\Classes\\Installer\\Products\\ED103061A603EDA4A874CB7509FA4068\\SourceList"));
                    Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
                    return pOutError;
                }

                szMsiFileName = (String)pRegistryKey.GetValue("PackageName");
                if (String.IsNullOrEmpty(szMsiFileName))
                {
                    pOutError.SetError((int)ExternCalls.GetLastError(), String.Format("failed to read the LANDETRO file name {0}\\PackageName", "SOFTWARE\\Classes\\Installer\\Products\\ED103061A603EDA4A874CB7509FA4068\\SourceList"));
                    Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
                    return pOutError;
                }

                Log4cplus.INFO_LogMessage(String.Format("The registry MSi file Name: {0}", szMsiFileName));
                szRenamedPath = Path.GetDirectoryName(a_PatchManagementComponentPath);
                szRenamedPath = Path.Combine(szRenamedPath, szMsiFileName);
                Log4cplus.INFO_LogMessage(String.Format("rename file from {0} to {1}", a_PatchManagementComponentPath, szRenamedPath));
                // The same name ignoring case means nothing to move, and the path is returned
                // unchanged.
                if (String.Equals(szRenamedPath, a_PatchManagementComponentPath, StringComparison.OrdinalIgnoreCase))
                {
                    return pOutError;
                }
                // Any file already holding the target name is deleted first because File.Move
                // fails when the destination exists.
                if (File.Exists(szRenamedPath))
                {
                    File.Delete(szRenamedPath);
                }
                File.Move(a_PatchManagementComponentPath, szRenamedPath);
                if (File.Exists(a_PatchManagementComponentPath))
                {
                    File.Delete(a_PatchManagementComponentPath);
                }

                // Updated only after the move has succeeded; on an exception the caller keeps the
                // original path.
                a_PatchManagementComponentPath = szRenamedPath;
            }
            catch (Exception pException)
            {
                pOutError.SetError(pException);
                Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
                return pOutError;
            }
            finally
            {
                // Closed on every path, including the early returns above.
                if (pRegistryKey != null)
                {
                    pRegistryKey.Close();
                }
            }
            return pOutError;
        }

        /// <summary>
        /// Runs msiexec on the MSI and blocks until it exits; success here means only that the
        /// process started and ended, as its exit code is not read, and the version check in
        /// ValidatePatchManagementUpgrade is what confirms the result.
        /// </summary>
        private Error RunPatchManagementUpgrade(String a_PatchManagementComponentPath, String a_AgentInstallationPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pOutError = new Error();
            System.Diagnostics.Process process = null;
            System.Diagnostics.ProcessStartInfo processStartInfo = null;
            String szFullCommand = null;
            String szInstallationLogsFilePath = null;

            try
            {
                // A log path problem is not fatal: the error is cleared and msiexec runs without a
                // log file.
                pOutError = BuildUpgradeLogsFilePath(ref szInstallationLogsFilePath);
                if (!pOutError.Success)
                {
                    pOutError.Reset();
                    Log4cplus.WARN_LogMessage(String.Format("Warning: Failed to build upgrade logs file path"));
                    szInstallationLogsFilePath = null;
                }

                // Standard msiexec options: /i installs or maintains the package, /qn hides all
                // UI, and REINSTALL=ALL with REINSTALLMODE vomus reinstalls every feature,
                // recaching the package and rewriting missing or older files, machine and user
                // registry data and shortcuts. Example: for C:\Agent\pkg.msi the command begins
                // /i"C:\Agent\pkg.msi" /qn.
                szFullCommand = String.Format(@"/i""{0}"" /qn REINSTALL=ALL REINSTALLMODE=Vomus LANDETRO_INSTALLDIR=""{1}"" GFIINSTALLID=""{2}""", a_PatchManagementComponentPath, a_AgentInstallationPath, "FenbeRex");
                if (!String.IsNullOrEmpty(szInstallationLogsFilePath))
                {
                    // /L*v asks for a verbose log with all message types in the given file.
                    szFullCommand += String.Format(@" /L*v ""{0}""", szInstallationLogsFilePath);
                }
                Log4cplus.INFO_LogMessage(String.Format("Info: Start to install patch management msi file {0} {1}\nTarget Installion Path {2}", a_PatchManagementComponentPath, szFullCommand, a_AgentInstallationPath));

                processStartInfo = new System.Diagnostics.ProcessStartInfo("msiexec.exe");
                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = true;
                processStartInfo.Arguments = szFullCommand;
                using (process = new System.Diagnostics.Process())
                {
                    process.StartInfo = processStartInfo;
                    process.EnableRaisingEvents = true;
                    if (!process.Start())
                    {
                        pOutError.SetError(Marshal.GetLastWin32Error(), String.Format("Failed to create process:  {0} {1}", processStartInfo.FileName, processStartInfo.Arguments));
                        Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
                    }
                    else
                    {
                        // There is no timeout; the call returns only when msiexec exits.
                        process.WaitForExit();
                        Log4cplus.Persistent_LogMessage("Finish to Upgrade patch management");
                    }
                }
            }
            catch (Exception pException)
            {
                pOutError.SetError(pException);
                Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pOutError;
        }

        /// <summary>
        /// Builds the path of an upgrade log in a logs folder one level above the assembly's folder
        /// and deletes an existing file of 5 MiB or more; a failed delete is reported as an error,
        /// which RunPatchManagementUpgrade turns into running without a log.
        /// </summary>
        private Error BuildUpgradeLogsFilePath(ref String a_szInstallationLogsFilePath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pOutError = new Error();
            String pDirectoryName = null;
            FileInfo pFileInfo = null;

            try
            {
                pDirectoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The ..\ segment stays in the string and is resolved by Windows when the file is
                // opened, so for an assembly in C:\Agent\bin the log is
                // C:\Agent\logs\PatchManagementUpgradeLog.txt.
                pDirectoryName = Path.Combine(pDirectoryName, "..\\");
                a_szInstallationLogsFilePath = Path.Combine(pDirectoryName, "logs\\PatchManagementUpgradeLog.txt");

                if (!File.Exists(a_szInstallationLogsFilePath))
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: Patch Management installation log file not exists"));
                }
                else
                {
                    pFileInfo = new FileInfo(a_szInstallationLogsFilePath);
                    // The threshold is 5 * 1024 * 1024 = 5,242,880 bytes; a file of exactly that
                    // size is deleted.
                    if (pFileInfo.Length < (5 * 1024 * 1024))
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: Patch Management installation file size  {0} , no need to delete it", pFileInfo.Length));
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: Patch Management installation file size is to big {0} , need to delete it", pFileInfo.Length));
                        try
                        {
                            File.Delete(a_szInstallationLogsFilePath);
                        }
                        catch (Exception pInnerException)
                        {
                            // The path is still returned in the ref argument, but the error makes
                            // the caller discard it.
                            pOutError.SetError(Marshal.GetLastWin32Error(), String.Format("Failed to delete file {0}", a_szInstallationLogsFilePath), pInnerException);
                            Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
                        }
                    }
                }
            }
            catch (Exception pException)
            {
                pOutError.SetError(pException);
                Log4cplus.ERROR_LogMessage(pOutError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pOutError;
        }
    }
}
