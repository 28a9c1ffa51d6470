/*
 * Installs, removes, upgrades and configures agents that live as folders under a root folder read
 * from the agent configuration. Install copies a staged setup folder into <root>\Agents\<Name>,
 * uninstall deletes that folder, and upgrade chains the two while saving and putting back one
 * *.kstr transfer file from the binaries subfolder. Install and uninstall first parse the
 * service's extra data into m_ExtraData. GenerateConfigurationFile and the property helpers read
 * that dictionary and write its values into the agent's INI file, so the parse must run before
 * them. Failures come back as Error objects; exceptions are caught, logged and folded into the
 * returned Error.
 */
#region Using Directives

using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.SystemCallFactory;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using System.Collections.Generic;
using System.IO;

#endregion

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents
{
    /// <summary>
    /// Abstract atomic agent class
    /// </summary>
    public abstract class AbstractAtomicAgent : FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines.AbstractServiceEngines
    {
        #region Data Member

        /// <summary>
        /// The logical name
        /// </summary>
        protected String m_LogicalName;

        /// <summary>
        /// The working folder
        /// </summary>
        protected String m_WorkingFolder;

        /// <summary>
        /// The executable command
        /// </summary>
        protected String m_ExecutableCommand;

        /// <summary>
        /// The extra data
        /// </summary>
        protected Dictionary<String, String> m_ExtraData;

        #endregion

        #region Helper Methods

        /// <summary>
        /// Determines whether the embedded service is installed or not
        /// </summary>
        ///
        /// <param name="a_EmbeddedServiceData">The embedded service data</param>
        ///
        /// <returns>
        /// True if the embedded service is installed, otherwise False
        /// </returns>
        ///
        /// <seealso cref="AbstractServiceEngines"/>
        public override bool IsEmbeddedServiceInstalled(EmbeddedServiceData a_EmbeddedServiceData)
        {
            // Installation is decided only by whether the agent folder exists. Its contents are
            // not inspected, so an empty <root>\Agents\<Name> folder counts as installed.
            Log4cplus.DEBUG_LogMessage("Enter" );
            Boolean isInstalled = false;
            String atomicAgentPath = null;
            Error error = new Error();

            try
            {
                // For example, with root "C:\A" and name "Agent1" the folder checked is
                // "C:\A\Agents\Agent1".
                atomicAgentPath = BuildAtomicAgentPath(a_EmbeddedServiceData.Name);

                ISystemCall systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                if (systemCall.DirectoryExists(atomicAgentPath))
                {
                    isInstalled = true;
                }
                else
                {
                    isInstalled = false;
                }
            }
            catch (Exception crashDump)
            {
                // Any exception is logged and reported as not installed instead of being
                // propagated. This includes a missing root setting that makes Path.Combine throw
                // inside BuildAtomicAgentPath.
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
                isInstalled = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave" );

            return isInstalled;
        }

        /// <summary>
        /// Determine whether the embedded service is installed by FenbeRex
        /// </summary>
        ///
        /// <param name="a_EmbeddedServiceData">The embedded service data</param>
        ///
        /// <returns>
        /// True if the embedded service is installed by FenbeRex, otherwise False
        /// </returns>
        ///
        /// <seealso cref="AbstractServiceEngines"/>
        public override bool IsEmbeddedServiceInstalledByFenbeRex(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter" );
            Log4cplus.DEBUG_LogMessage("Leave" );
            // Every atomic agent is reported as installed by FenbeRex without any check.
            return true;
        }

        /// <summary>
        /// Installs the embedded service
        /// </summary>
        ///
        /// <param name="a_EmbeddedServiceData">The embedded service data</param>
        /// <param name="a_SeupFolderPath">The embedded services setup temp folder path</param>
        ///
        /// <returns>
        /// The installation error
        /// </returns>
        ///
        /// <seealso cref="AbstractServiceEngines"/>

        public override Error InstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData, String a_SeupFolderPath)
        {
            // The staged files sit in <a_SeupFolderPath>\<Name> and are copied into the agent
            // folder. The staged folder is removed afterwards whatever the outcome.
            Log4cplus.DEBUG_LogMessage("Enter" );
            string atomicAgentPath = null;
            String serviceEngineSetupFolder = null;
            Error error = new Error();
            try
            {
                // do/while(false) runs the body exactly once and gives break a way to skip the
                // remaining steps at the first failure. The same pattern is used throughout the
                // class.
                do
                {
                    // The extra data must be parsed first because it replaces m_ExtraData, which
                    // the property getters and configuration writers read later. If the parse
                    // fails, nothing is copied.
                    error = ConvertExtraDataToDictionary(a_EmbeddedServiceData.ExtData, out m_ExtraData );
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary object");
                        break;
                    }

                    atomicAgentPath = BuildAtomicAgentPath(a_EmbeddedServiceData.Name);

                    // For example, setup path "C:\Temp\Setup" and name "Agent1" give the source
                    // "C:\Temp\Setup\Agent1". That folder is copied to "<root>\Agents\Agent1".
                    serviceEngineSetupFolder = Path.Combine(a_SeupFolderPath, a_EmbeddedServiceData.Name);

                    CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().CopyDirectory(serviceEngineSetupFolder, atomicAgentPath, true );
                } while (false);
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            finally
            {
                // The staged folder is deleted whether the copy succeeded, failed or threw.
                // m_WorkingFolder changes only on success, so after a failure it keeps its
                // previous value.
                CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().DirectoryDelete(serviceEngineSetupFolder, true );
                if (error.Success)
                {
                    m_WorkingFolder = atomicAgentPath;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return error;
        }

        /// <summary>
        /// Determines whether the installed embedded service need to be upgrade or not
        /// </summary>
        ///
        /// <param name="a_EmbeddedServiceData">The embedded service data</param>
        ///
        /// <returns>
        /// True if the embedded service need to be upgrade, otherwise False
        /// </returns>
        ///
        /// <seealso cref="AbstractServiceEngines"/>

        public override Boolean IsNeedtoUpgrade(EmbeddedServiceData a_EmbeddedServiceData)
        {
            // Compares the packaged version with the installed one, dot-separated component by
            // component as integers. The first differing component decides the result.
            Log4cplus.DEBUG_LogMessage("Enter" );
            Boolean needToUpgrade = false;
            Error error = new Error();
            String currentServiceVersion = null;
            String[] fileNewVersion;
            String[] fileCurrentVersion;

            try
            {
                // The installed version string comes from the inherited GetCurrrentVersion. If it
                // is null, Split throws, and the catch below reports no upgrade.
                currentServiceVersion = GetCurrrentVersion(a_EmbeddedServiceData);

                fileNewVersion = a_EmbeddedServiceData.EmbeddedServiceVersion.Split('.' );
                fileCurrentVersion = currentServiceVersion.Split('.' );
                // Example: new "1.2.10" against installed "1.2.9" has equal first and second parts
                // and then 10 > 9, so an upgrade is needed. A plain string comparison would have
                // ranked "10" below "9".
                for (int index = 0; index < fileNewVersion.Length; index++)
                {
                    if (index >= fileCurrentVersion.Length)
                    {
                        break;
                    }

                    // A component that is not an integer throws here and ends in the catch with
                    // false. Examples are "1.2a", or an empty part from "1..2".
                    int editedFileVersion = int.Parse(fileNewVersion[index]);
                    int installedFileVersion = int.Parse(fileCurrentVersion[index]);
                    if (editedFileVersion > installedFileVersion )
                    {
                        needToUpgrade = true;
                        break;
                    }
                    else if (editedFileVersion < installedFileVersion )
                    {
                        // An older packaged component stops the comparison with false, so
                        // downgrades are never requested.
                        break;
                    }
                }
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
                needToUpgrade = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return needToUpgrade;
        }

        /// <summary>
        /// Uninstalls the embedded service
        /// </summary>
        ///
        /// <param name="a_EmbeddedServiceData">The embedded service data</param>
        ///
        /// <returns>
        /// The un installation error
        /// </returns>
        ///
        /// <seealso cref="AbstractServiceEngines"/>

        public override Error UnInstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData)
        {
            // Parses the extra data and then deletes the whole agent folder. A parse failure
            // leaves the folder untouched.
            Log4cplus.DEBUG_LogMessage("Enter" );
            String atomicAgentPath = null;
            Error error = new Error();

            try
            {
                do
                {
                    // m_ExtraData is refreshed here as well, so later configuration calls see this
                    // service's settings.
                    error = ConvertExtraDataToDictionary(a_EmbeddedServiceData.ExtData, out m_ExtraData );
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary object");
                        break;
                    }

                    atomicAgentPath = BuildAtomicAgentPath(a_EmbeddedServiceData.Name);

                    // This removes the binaries subfolder and any transfer file in it. Upgrade
                    // therefore backs that file up before calling this method.
                    CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().DirectoryDelete(atomicAgentPath, true );
                } while (false);
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return error;
        }

        /// <summary>
        /// Upgrades an embedded service
        /// </summary>
        ///
        /// <param name="a_EmbeddedServiceData">The embedded service data</param>
        /// <param name="a_SeupFolderPath">The embedded services setup temp folder path</param>
        ///
        /// <returns>
        /// Error upgarding embedded srvice
        /// </returns>
        ///
        /// <seealso cref="AbstractServiceEngines"/>

        public override Error Upgrade(EmbeddedServiceData a_EmbeddedServiceData, String a_SeupFolderPath)
        {
            // Upgrade steps run in this order: back up the transfer file, uninstall, install,
            // restore. The first failing step's Error is returned at once, and later steps do not
            // run.
            Log4cplus.DEBUG_LogMessage("Enter" );
            Error error = new Error();
            String atomicAgentTransferBackupFile = null;

            try
            {
                // The backup must come before uninstall, which deletes the folder holding the
                // *.kstr file. If no such file exists, the backup path stays null.
                error = BackupAtomicTransferFile(a_EmbeddedServiceData, ref atomicAgentTransferBackupFile );
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to Backup Atomic Transfer File for agent {0}", a_EmbeddedServiceData.Name ) );
                    return error;
                }

                error = UnInstallEmbeddedService(a_EmbeddedServiceData);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to uninstall embedded service");
                    return error;
                }

                // The fresh files are copied into the same agent path that uninstall just emptied.
                error = InstallEmbeddedService(a_EmbeddedServiceData, a_SeupFolderPath);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to install embedded service");
                    return error;
                }

                // Restore runs after install so the saved file lands in the newly copied folder. A
                // null backup path makes restore a successful no-op.
                error = RestoreAtomicTransferFile(a_EmbeddedServiceData, atomicAgentTransferBackupFile );
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to Restore Atomic Transfer File for agent  {0}", a_EmbeddedServiceData.Name ) );
                    return error;
                }
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return error;
        }

        /// <summary>
        /// Gets the agentBinaries Relative Path
        /// </summary>
        ///
        /// <returns>
        /// The agentBinaries Relative Path
        /// </returns>
        ///
        public virtual String GetAgentBinariesSubPath()
        {
            // This is the default binaries subfolder under the agent folder. An override changes
            // where BackupAtomicTransferFile looks for *.kstr files.
            return "bin";
        }

        #endregion

        #region SA Auomatic Helper Methods

        /// <summary>
        /// Builds the atomic agent path
        /// </summary>
        ///
        /// <param name="a_AtomicAgentName">The atomic agent name</param>
        ///
        /// <returns>
        /// The atomic agent path
        /// </returns>

        protected String BuildAtomicAgentPath(String a_AtomicAgentName)
        {
            // The root is read from the "EmbeddedServicesHandler" section, key
            // "AutomicRootFolder", of the singleton agent configuration on every call. Changes to
            // the setting are therefore seen by the next call.
            String automicRootFolder = null;
            String atomicAgentPath = null;

            ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "EmbeddedServicesHandler", "AutomicRootFolder", ref automicRootFolder );
            // Example: root "C:\A" and name "Agent1" give "C:\A\Agents\Agent1". If the lookup
            // leaves the root null, Path.Combine throws ArgumentNullException.
            atomicAgentPath = Path.Combine(automicRootFolder, Path.Combine("Agents", a_AtomicAgentName));
            return atomicAgentPath;
        }

        /// <summary>
        /// Gets the log root path
        /// </summary>
        ///
        /// <returns>
        /// The atomic agent log root path
        /// </returns>

        public static String GetLogRootPath()
        {
            // Reads the same root setting as BuildAtomicAgentPath. It is static, so it can be
            // called without an agent instance.
            String automicRootFolder = null;
            String atomicLogPath = null;

            ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "EmbeddedServicesHandler", "AutomicRootFolder", ref automicRootFolder );
            // Example: root "C:\A" gives "C:\A\AutomicLogs". ConfigLogsFile adds the agent name
            // below this.
            atomicLogPath = Path.Combine(automicRootFolder, "AutomicLogs");
            return atomicLogPath;
        }

        /// <summary>
        /// Generates the configuration file
        /// </summary>
        ///
        /// <param name="a_EmbeddedServiceData">The embedded service data</param>
        /// <param name="a_AgentIniFilePath">Agent ini file path</param>
        ///
        /// <returns>
        /// The generation configuration file error
        /// </returns>

        protected Error GenerateConfigurationFile(EmbeddedServiceData a_EmbeddedServiceData, String a_AgentIniFilePath)
        {
            // Fills the agent INI file from m_ExtraData, which an earlier install or uninstall
            // call must have populated. The order is: GLOBAL name, GLOBAL system, communication
            // settings, then the log path. The first failure stops the sequence.
            Log4cplus.DEBUG_LogMessage("Enter" );
            Error error = new Error();
            try
            {
                do
                {
                    // The GLOBAL name entry takes the value of the automicLogicName extra-data
                    // key.
                    error = SetPropertyValueInConfigurationFile(a_AgentIniFilePath, "GLOBAL", "name", eAtomicAgentSettingsKeys.automicLogicName);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set property value in configuration file" );
                        break;
                    }

                    // The write above succeeded, so the key exists with a non-empty value and this
                    // lookup cannot fail. Its ignored return is safe to drop only for that reason.
                    // It stores the logical name for the LogicalName property.
                    GetPropertyValue(eAtomicAgentSettingsKeys.automicLogicName, ref m_LogicalName );
                    // The GLOBAL system entry takes the value of the automicServerName extra-data
                    // key.
                    error = SetPropertyValueInConfigurationFile(a_AgentIniFilePath, "GLOBAL", "system", eAtomicAgentSettingsKeys.automicServerName);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set property value in configuration file" );
                        break;
                    }

                    // This writes either the proxy endpoint or the server endpoint, never both.
                    error = SetCommunicationValueInConfigurationFile(a_AgentIniFilePath);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set communication value in configuration file" );
                        break;
                    }

                    // ConfigLogsFile returns nothing, so the Error returned here reflects only the
                    // three earlier steps. Subclasses may override it.
                    ConfigLogsFile(a_AgentIniFilePath, a_EmbeddedServiceData);
                } while (false);
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return error;
        }

        /// <summary>
        /// Gets the property value
        /// </summary>
        ///
        /// <param name="a_PropertyType">Atomic agent property type</param>
        /// <param name="a_PropertyValue">The property value</param>
        ///
        /// <returns>
        /// The property value error
        /// </returns>

        protected Error GetPropertyValue(eAtomicAgentSettingsKeys a_PropertyType, ref String a_PropertyValue)
        {
            // Looks up a setting in m_ExtraData. It reports two distinguishable warnings, one for
            // a missing key and one for an empty value, which callers can treat as optional rather
            // than fatal.
            Log4cplus.DEBUG_LogMessage("Enter" );
            Error error = new Error();
            String key = null;

            try
            {
                do
                {
                    // The lookup key is the enum member name, so the extra data must use exactly
                    // those names, for example "automicServerAddress".
                    key = Enum.GetName(typeof(eAtomicAgentSettingsKeys), a_PropertyType );
                    // A missing key yields SAHW_WARNING_AUTOMIC_PROPERTY_NOT_FOUND.
                    // SetProxyCommunicationValueInConfigurationFile checks for this code to treat
                    // proxy settings as absent.
                    if (!m_ExtraData.ContainsKey(key))
                    {
                        error.SetError(eSAEnumerationsError.SAHW_WARNING_AUTOMIC_PROPERTY_NOT_FOUND, string.Format("The atomic propert {0} has not provided", key ) );
                        Log4cplus.WARN_LogMessage(error.BuildErrorReport() );
                        break;
                    }

                    // The value is assigned before the emptiness check. The caller's variable
                    // therefore receives the empty or null value together with the NOT_HAVE_VALUE
                    // warning.
                    a_PropertyValue = m_ExtraData[key];
                    if (String.IsNullOrEmpty(a_PropertyValue))
                    {
                        error.SetError(eSAEnumerationsError.SAHW_WARNING_AUTOMIC_PROPERTY_NOT_HAVE_VALUE, string.Format("The atomic propert {0} has not have value", key ) );
                        Log4cplus.WARN_LogMessage(error.BuildErrorReport() );
                        break;
                    }
                } while (false);
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return error;
        }

        /// <summary>
        /// Gets the property value
        /// </summary>
        ///
        /// <param name="a_PropertyType">Atomic agent property type</param>
        /// <param name="a_PropertyValue">The property value</param>
        ///
        /// <returns>
        /// The property value Error
        /// </returns>

        protected Error GetPropertyValue(eAtomicAgentSettingsKeys a_PropertyType, ref Int32 a_PropertyValue)
        {
            // Uses the string overload and parses only on success, so the warning codes pass
            // through unchanged.
            Log4cplus.DEBUG_LogMessage("Enter" );
            Error error = new Error();
            String atomicSettingValue = null;

            try
            {
                error = GetPropertyValue(a_PropertyType, ref atomicSettingValue );
                if (error.Success)
                {
                    // Example: "2217" gives 2217. A non-numeric value such as "abc" throws
                    // FormatException, and one that is too large such as "99999999999" throws
                    // OverflowException. Both are caught below, and a_PropertyValue keeps its
                    // previous value.
                    a_PropertyValue = int.Parse(atomicSettingValue );
                }
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return error;
        }

        /// <summary>
        /// Sets the property value in configuration file
        /// </summary>
        ///
        /// <param name="a_ConfigurationFilePath">The configuration file path</param>
        /// <param name="a_Section">Configuration file section</param>
        /// <param name="a_PropertyKey">The property key</param>
        /// <param name="a_PropertyType">Type of the property</param>
        ///
        /// <returns>
        /// The configuration seting error
        /// </returns>

        protected Error SetPropertyValueInConfigurationFile(String a_ConfigurationFilePath, String a_Section, String a_PropertyKey, eAtomicAgentSettingsKeys a_PropertyType)
        {
            // Copies one extra-data value into a section and key of the INI file. The lookup error
            // is passed on unchanged when the value is missing or empty.
            Log4cplus.DEBUG_LogMessage("Enter" );
            Error error = new Error();
            String atomicSettingValue = null;

            try
            {
                do
                {
                    error = GetPropertyValue(a_PropertyType, ref atomicSettingValue );
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to get value of the property {0}", a_PropertyType.ToString() ) );
                        break;
                    }

                    // A zero return means the write failed. The error code is then taken from the
                    // last OS error and the method stops.
                    if (CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().WritePrivateProfileString(a_Section, a_PropertyKey, atomicSettingValue, a_ConfigurationFilePath) == 0)
                    {
                        error.SetError(((Int32)ExternCalls.GetLastError()), string.Format("Failed to set the property {0} into the configuration file {1}", string.Format("{0}\\{1}", a_Section, a_PropertyKey ), a_ConfigurationFilePath ) );
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
                        break;
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Successfully set the property {0} into the configuration file {1}", string.Format("{0}\\{1}", a_Section, a_PropertyKey ), a_ConfigurationFilePath ) );
                    }
                } while (false);
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return error;
        }

        /// <summary>
        /// Sets the property value in configuration file as integer
        /// </summary>
        ///
        /// <param name="a_ConfigurationFilePath">The configuration file path</param>
        /// <param name="a_Section">Configuration file section</param>
        /// <param name="a_PropertyKey">The property key</param>
        /// <param name="a_PropertyType">Type of the property</param>
        ///
        /// <returns>
        /// The configuration seting error
        /// </returns>

        protected Error SetPropertyValueInConfigurationFileAsInteger(String a_ConfigurationFilePath, String a_Section, String a_PropertyKey, eAtomicAgentSettingsKeys a_PropertyType)
        {
            // Same as SetPropertyValueInConfigurationFile, except the value goes through int.Parse
            // first. This rejects non-numeric text and normalises the number, for example " 0080"
            // is written as "80".
            Log4cplus.DEBUG_LogMessage("Enter" );
            Error error = new Error();
            Int32 atomicSettingValue = 0;

            try
            {
                do
                {
                    error = GetPropertyValue(a_PropertyType, ref atomicSettingValue );
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to get value of the property {0}", a_PropertyType.ToString() ) );
                        break;
                    }

                    // The parsed integer is written back as its plain decimal text.
                    if (CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().WritePrivateProfileString(a_Section, a_PropertyKey, atomicSettingValue.ToString(), a_ConfigurationFilePath) == 0)
                    {
                        error.SetError(((Int32)ExternCalls.GetLastError()), string.Format("Failed to set the property {0} into the configuration file {1}", string.Format("{0}\\{1}", a_Section, a_PropertyKey ), a_ConfigurationFilePath ) );
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
                        break;
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Successfully set the property {0} into the configuration file {1}", string.Format("{0}\\{1}", a_Section, a_PropertyKey ), a_ConfigurationFilePath ) );
                    }
                } while (false);
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return error;
        }

        /// <summary>
        /// Sets the communication value in configuration file
        /// </summary>
        ///
        /// <param name="a_ConfigurationFilePath">The configuration file path</param>
        ///
        /// <returns>
        /// The configuration seting error
        /// </returns>

        protected Error SetCommunicationValueInConfigurationFile(String a_ConfigurationFilePath)
        {
            // The proxy is tried first. Only when no proxy is configured is the server endpoint
            // written, so a configured proxy fully replaces the server settings.
            Log4cplus.DEBUG_LogMessage("Enter" );
            Error error = new Error();
            string atomicIp = null;
            Int32 atomicPort = 0;
            Boolean IsProxyProvided = false;
            ISystemCall systemCall = null;

            try
            {
                do
                {
                    systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                    // On return IsProxyProvided is true only if the proxy endpoint was actually
                    // written to the file.
                    error = SetProxyCommunicationValueInConfigurationFile(a_ConfigurationFilePath, ref IsProxyProvided );
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set proxy communication value in configuration file" );
                        break;
                    }
                    else if (IsProxyProvided)
                    {
                        // The method leaves with a successful Error here, so neither the server
                        // address nor CP_LIST is written when a proxy is used.
                        Log4cplus.INFO_LogMessage("The Proxy setting was provided not neeed to setup the server settings" );
                        break;
                    }

                    // Without a proxy, automicServerAddress and automicServerPort are both
                    // required, and a missing or empty one fails the call.
                    error = GetPropertyValue(eAtomicAgentSettingsKeys.automicServerAddress, ref atomicIp );
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to get value of the property {0}", eAtomicAgentSettingsKeys.automicServerAddress.ToString() ) );
                        break;
                    }

                    error = GetPropertyValue(eAtomicAgentSettingsKeys.automicServerPort, ref atomicPort );
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to get value of the property {0}", eAtomicAgentSettingsKeys.automicServerPort.ToString() ) );
                        break;
                    }

                    if (systemCall.WritePrivateProfileString("TCP/IP", "cp", string.Format("{0}:{1}", atomicIp, atomicPort), a_ConfigurationFilePath) == 0)
                    {
                        error.SetError(((Int32)ExternCalls.GetLastError()), string.Format("Failed to set the property {0} into the configuration file {1}", string.Format("{0}\\{1}", "TCP/IP", "cp" ), a_ConfigurationFilePath ) );
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
                        break;
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Successfully set the property {0} into the configuration file {1}", string.Format("{0}\\{1}", "TCP/IP", "cp" ), a_ConfigurationFilePath ) );
                    }

                    // The same endpoint is also listed under CP_LIST with the port as key and the
                    // address as value, for example 2217=10.0.0.5. This is the last step, so a
                    // failure needs no break: the Error is set and returned.
                    if (systemCall.WritePrivateProfileString("CP_LIST", Convert.ToString(atomicPort), atomicIp, a_ConfigurationFilePath) == 0)
                    {
                        error.SetError(((Int32)ExternCalls.GetLastError()), string.Format("Failed to set the property {0} into the configuration file {1}", "CP_LIST", a_ConfigurationFilePath ) );
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Successfully set the property {0} into the configuration file {1}", "CP_LIST", a_ConfigurationFilePath ) );
                    }
                } while (false);
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return error;
        }

        /// <summary>
        /// Sets the proxy communication value in configuration file
        /// </summary>
        ///
        /// <param name="a_ConfigurationFilePath">The configuration file path</param>
        /// <param name="a_ProxyProvided">a value indicates whether the proxy was provided or not</param>
        ///
        /// <returns>
        /// The configuration seting error
        /// </returns>

        protected Error SetProxyCommunicationValueInConfigurationFile(String a_ConfigurationFilePath, ref Boolean a_ProxyProvided)
        {
            // Writes the proxy endpoint into TCP/IP cp only when both a non-empty address and a
            // positive port are given. Missing or empty proxy keys count as "no proxy" rather than
            // errors.
            Log4cplus.DEBUG_LogMessage("Enter" );
            Error error = new Error();
            string proxyIp = null;
            Int32 proxyPort = 0;

            try
            {
                do
                {
                    // The flag is cleared first so that every early exit reports no proxy.
                    a_ProxyProvided = false;
                    error = GetPropertyValue(eAtomicAgentSettingsKeys.automicProxyAddress, ref proxyIp );
                    if (!error.Success)
                    {
                        // Only the two lookup warnings are treated as "not provided". The error is
                        // cleared and the method goes on to the port. Any other lookup error stops
                        // with that error.
                        if (error.FenbeRexError == eSAEnumerationsError.SAHW_WARNING_AUTOMIC_PROPERTY_NOT_FOUND || error.FenbeRexError == eSAEnumerationsError.SAHW_WARNING_AUTOMIC_PROPERTY_NOT_HAVE_VALUE)
                        {
                            Log4cplus.INFO_LogMessage(string.Format("The Proxy setting {0} was not provided", eAtomicAgentSettingsKeys.automicProxyAddress.ToString() ) );
                            error.Reset();
                        }
                        else
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to get value of the property {0}", eAtomicAgentSettingsKeys.automicProxyAddress.ToString() ) );
                            break;
                        }
                    }

                    error = GetPropertyValue(eAtomicAgentSettingsKeys.automicProxyPort, ref proxyPort );
                    if (!error.Success)
                    {
                        // The port follows the same rule as the address: an absent or empty key is
                        // cleared, and other errors are returned.
                        if (error.FenbeRexError == eSAEnumerationsError.SAHW_WARNING_AUTOMIC_PROPERTY_NOT_FOUND || error.FenbeRexError == eSAEnumerationsError.SAHW_WARNING_AUTOMIC_PROPERTY_NOT_HAVE_VALUE)
                        {
                            Log4cplus.INFO_LogMessage(string.Format("The Proxy setting {0} was not provided", eAtomicAgentSettingsKeys.automicProxyPort.ToString() ) );
                            error.Reset();
                        }
                        else
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to get value of the property {0}", eAtomicAgentSettingsKeys.automicProxyPort.ToString() ) );
                            break;
                        }
                    }

                    if (String.IsNullOrEmpty(proxyIp) || proxyPort <= 0)
                    {
                        Log4cplus.INFO_LogMessage("The Proxy setting was not provided" );
                    }
                    else
                    {
                        if (CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().WritePrivateProfileString("TCP/IP", "cp", string.Format("{0}:{1}", proxyIp, proxyPort), a_ConfigurationFilePath) == 0)
                        {
                            error.SetError(((Int32)ExternCalls.GetLastError()), string.Format("Failed to set the proxt property {0} into the configuration file {1}", string.Format("{0}\\{1}", "TCP/IP", "cp" ), a_ConfigurationFilePath ) );
                            Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
                            break;
                        }
                        else
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Successfully set the property {0} into the configuration file {1}", string.Format("{0}\\{1}", "TCP/IP", "cp" ), a_ConfigurationFilePath ) );
                        }

                        // The flag is set only after a successful write, so a failed write returns
                        // an error with the flag still false.
                        a_ProxyProvided = true;
                    }
                } while (false);
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
            return error;
        }

        /// <summary>
        /// Configs the agent log's file and folder path
        /// </summary>
        ///
        /// <param name="a_ConfigurationFilePath">The configuration file path</param>
        /// <param name="a_EmbeddedServiceData">The embedded service data</param>

        protected virtual void ConfigLogsFile(String a_ConfigurationFilePath, EmbeddedServiceData a_EmbeddedServiceData)
        {
            // Points the agent's GLOBAL LOGGING entry at a per-agent file under the log root and
            // creates its folder when needed. Failures are only logged, never returned.
            Log4cplus.DEBUG_LogMessage("Enter" );
            Error error = new Error();
            String logFolderPath = null;
            String logFileName = null;
            ISystemCall systemCall = null;

            try
            {
                systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                // Example: root "C:\A" and name "Agent1" give folder "C:\A\AutomicLogs\Agent1" and
                // file "Agent1__##.txt".
                logFolderPath = Path.Combine(GetLogRootPath(), a_EmbeddedServiceData.Name);
                logFileName = string.Format("{0}__##.txt", a_EmbeddedServiceData.Name );
                // The folder is created only when missing, so repeated configuration reuses an
                // existing log folder.
                if (!systemCall.DirectoryExists(logFolderPath))
                {
                    systemCall.CreateDirectory(logFolderPath );
                }

                if (systemCall.WritePrivateProfileString("GLOBAL", "LOGGING", Path.Combine(logFolderPath, logFileName), a_ConfigurationFilePath) == 0)
                {
                    error.SetError(((Int32)ExternCalls.GetLastError()), string.Format("Failed to set the property {0} into the configuration file {1}", string.Format("{0}\\{1}", "GLOBAL", "LOGGING" ), a_ConfigurationFilePath ) );
                    Log4cplus.WARN_LogMessage(error.BuildErrorReport() );
                    // A failed write is logged as a warning and cleared, because the method has no
                    // way to report it.
                    error.Reset();
                }
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
        }

        /// <summary>
        /// Sets the error message in the embedded services result object
        /// </summary>
        ///
        /// <param name="a_EmbeddedServiceData">The embedded service data object</param>
        /// <param name="a_EmbeddedServicesResult">The embedded services result object</param>
        /// <param name="a_Error">The error that was occurred</param>

        protected void SetErrorInEmbeddedServicesResult(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult, Error a_Error)
        {
            // Records a failure on the result object. The state depends on the requested action,
            // and the error description is copied in every case.
            Log4cplus.DEBUG_LogMessage("Enter" );
            try
            {
                // Deploy maps to InstalledFailed and Undeploy to UninstallFailed. Any other action
                // leaves State as it was, but ErrorDescription is still overwritten.
                if (a_EmbeddedServiceData.Action == eEmbeddedServiceAction.Deploy)
                {
                    a_EmbeddedServicesResult.State = EmbeddedServicesState.InstalledFailed;
                }
                else if (a_EmbeddedServiceData.Action == eEmbeddedServiceAction.Undeploy)
                {
                    a_EmbeddedServicesResult.State = EmbeddedServicesState.UninstallFailed;
                }

                a_EmbeddedServicesResult.ErrorDescription = a_Error.FenbeRexErrorDescription;
            }
            catch (Exception crashDump)
            {
                Error error = new Error();

                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            Log4cplus.DEBUG_LogMessage("Leave" );
        }

        #endregion; SA Auomatic Helper Methods

        #region New Helper Methods

        /// <summary>
        /// Searches only the top level of &lt;agent folder&gt;\&lt;GetAgentBinariesSubPath()&gt;
        /// for *.kstr files. When none are found it returns success without touching the ref
        /// argument, which then stays null.
        /// </summary>
        private Error BackupAtomicTransferFile(EmbeddedServiceData a_EmbeddedServiceData, ref String a_AtomicBackupTransferFilePath)
        {
            Error error = new Error();
            ISystemCall systemCall = null;
            String atomicTransferFilePath = null;
            String[] atomicTransferFiles = null;

            try
            {
                systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                atomicTransferFilePath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), GetAgentBinariesSubPath());
                atomicTransferFiles = systemCall.FindFilesInFolder(atomicTransferFilePath, "*.kstr", SearchOption.TopDirectoryOnly );
                if (atomicTransferFiles == null || atomicTransferFiles.Length == 0)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Can't find any atomic transfer file in {0}", atomicTransferFilePath ) );
                    return error;
                }

                // Only the first file in the returned list is saved, into the temp folder under
                // its own name. Example: "...\Agents\Agent1\bin\x.kstr" becomes "<temp>\x.kstr".
                a_AtomicBackupTransferFilePath = Path.Combine(systemCall.GetTempFolder(), Path.GetFileName(atomicTransferFiles[0] ) );
                systemCall.CopyFile(atomicTransferFiles[0], a_AtomicBackupTransferFilePath, true );
                Log4cplus.INFO_LogMessage(string.Format("Backup atomic transfer file form {0} to {1}", atomicTransferFiles[0], a_AtomicBackupTransferFilePath ) );
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            return error;
        }

        /// <summary>
        /// Copies the saved transfer file back into the reinstalled agent and removes the temporary
        /// copy.
        /// </summary>
        private Error RestoreAtomicTransferFile(EmbeddedServiceData a_EmbeddedServiceData, String a_AtomicBackupTransferFilePath)
        {
            Error error = new Error();
            String atomicTransferFilePath = null;

            try
            {
                // A null or empty path means nothing was backed up, and that counts as success.
                if (String.IsNullOrEmpty(a_AtomicBackupTransferFilePath))
                {
                    return error;
                }

                ISystemCall systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                // The target is the literal "bin" subfolder with the backup's file name, for
                // example "<root>\Agents\Agent1\bin\x.kstr". An override of
                // GetAgentBinariesSubPath changes only where the backup is taken from.
                atomicTransferFilePath = Path.Combine(Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), "bin"), Path.GetFileName(a_AtomicBackupTransferFilePath ) );

                systemCall.CopyFile(a_AtomicBackupTransferFilePath, atomicTransferFilePath, true );
                // The temporary copy is deleted only after the copy back succeeds. If the copy
                // throws, the file stays in the temp folder.
                systemCall.FileDelete(a_AtomicBackupTransferFilePath);
                Log4cplus.INFO_LogMessage(string.Format("Restore atomic transfer file form {0} to {1}", a_AtomicBackupTransferFilePath, atomicTransferFilePath ) );
            }
            catch (Exception crashDump)
            {
                error.SetError(crashDump);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport() );
            }
            return error;
        }

        #endregion; New Helper Methods

        #region Properties

        /// <summary>
        /// Gets or sets the logical name
        /// </summary>

        public String LogicalName
        {
            // Filled by GenerateConfigurationFile from the automicLogicName setting.
            get { return m_LogicalName; }
            set { m_LogicalName = value; }
        }

        /// <summary>
        /// Gets or sets the working folder
        /// </summary>

        public String WorkingFolder
        {
            // Set to the agent folder after a successful install. It can also be assigned
            // directly.
            get { return m_WorkingFolder; }
            set { m_WorkingFolder = value; }
        }

        /// <summary>
        /// Gets or sets the executable command
        /// </summary>

        public String ExecutableCommand
        {
            // Nothing in this class writes this value except the property setter.
            get { return m_ExecutableCommand; }
            set { m_ExecutableCommand = value; }
        }

        #endregion; Properties
    }
}
