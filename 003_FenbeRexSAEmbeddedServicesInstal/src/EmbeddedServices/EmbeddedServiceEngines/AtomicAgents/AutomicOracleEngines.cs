/*
 * Prepares the Oracle flavour of the Java-based atomic agent. For a Deploy action, it loads the
 * extra data, builds a java.exe command line for the agent jar in the agent's bin folder and fills
 * the agent's ini file. GenerateConfigurationFile writes the general values, then three
 * Oracle-specific settings in a fixed order. It stops at the first hard failure but treats the
 * machine-name setting as optional. The version comes from the agent jar; post-registration
 * handling returns false and Dispose only logs.
 */
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.SystemCallFactory;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using System.IO;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents
{
    class AutomicOracleEngines : AbstractJavaBasedAtomicAgent
    {
        #region public override IEmbeddedServicesEngine Members

        public override Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            String JavacmdLineArugments = null;

            try
            {
                error = new Error();
                do
                {
                    // Non-Deploy actions skip everything and return success, leaving
                    // m_WorkingFolder and m_ExecutableCommand as they were.
                    if (a_EmbeddedServiceData.Action != eEmbeddedServiceAction.Deploy)
                    {
                        break;
                    }
                    // m_ExtraData is replaced on every Deploy call, so settings from an earlier
                    // service do not carry over into the lookups and ini writes that follow.
                    error = ConvertExtraDataToDictionary(a_EmbeddedServiceData.ExtData, out m_ExtraData);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary object");
                        break;
                    }

                    error = GetPropertyValue(eAtomicAgentSettingsKeys.automicJavaCommandArguments, ref JavacmdLineArugments);
                    // Missing or empty arguments fall back to an empty string and the error is
                    // cleared. The JVM then runs with its defaults instead of the deploy failing.
                    if (!error.Success || String.IsNullOrEmpty(JavacmdLineArugments))
                    {
                        Log4cplus.WARN_LogMessage("The Java commands arguments not provide, using jdk default");
                        JavacmdLineArugments = string.Empty;
                        error.Reset();
                    }
                    m_WorkingFolder = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), @"bin");
                    m_ExecutableCommand = String.Format("\"{0}\" {1} -jar \"{2}\"", Path.Combine(GetAtomicJdkPath(), @"bin\java.exe"), JavacmdLineArugments, Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), @"bin\ucxjsqlx.jar"));
                    // The command fields are already set at this point, so an ini failure leaves
                    // them assigned while still returning the error.
                    error = GenerateConfigurationFile(a_EmbeddedServiceData);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to generate configuration file");
                        break;
                    }
                } while (false);

            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }


        protected Error GenerateConfigurationFile(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            String AtomicAgetConfigurationFilePath = null;
            try
            {
                error = new Error();
                do
                {
                    // The ini must already exist under the agent's bin folder. When it is absent,
                    // the method fails with code 0 and the path in the message, and nothing is
                    // written.
                    AtomicAgetConfigurationFilePath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), @"bin\ucxjsqlx.ini");
                    if (!CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().FileExists(AtomicAgetConfigurationFilePath))
                    {
                        error.SetError(0, String.Format("The atomic agent ini file not found {0}", AtomicAgetConfigurationFilePath));
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        break;

                    }
                    // General values go first; a failure here stops the Oracle-specific writes.
                    error = GenerateConfigurationFile(a_EmbeddedServiceData, AtomicAgetConfigurationFilePath);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set general values in configuration file");
                        break;
                    }
                    // useOraClient goes to the SQL section, and the next two keys go to the ORACLE
                    // section. A failure of either of the first two is returned as is and skips
                    // the rest.
                    error = SetPropertyValueInConfigurationFile(AtomicAgetConfigurationFilePath, "SQL", "useOraClient", eAtomicAgentSettingsKeys.automicUseOraClient);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to set {0} value in configuration file", "useOraClient"));
                        break;
                    }
                    error = SetPropertyValueInConfigurationFile(AtomicAgetConfigurationFilePath, "ORACLE", "enable_Output", eAtomicAgentSettingsKeys.automicOracleEnableOutput);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to set {0} value in configuration file", "enable_Output"));
                        break;
                    }
                    error = SetPropertyValueInConfigurationFile(AtomicAgetConfigurationFilePath, "ORACLE", "vsession_Machine", eAtomicAgentSettingsKeys.automicOracleVsessionMachine);
                    // Only this step accepts the warnings for a missing or empty setting. For
                    // example, if the machine-name setting is absent, the not-found warning is
                    // reset and the method succeeds. Any other failure is logged and returned.
                    if (!error.Success && (eSAEnumerationsError)error.FenbeRexError != eSAEnumerationsError.SAHW_WARNING_AUTOMIC_PROPERTY_NOT_HAVE_VALUE && (eSAEnumerationsError)error.FenbeRexError != eSAEnumerationsError.SAHW_WARNING_AUTOMIC_PROPERTY_NOT_FOUND)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to set {0} value in configuration file", "vsession_Machine"));
                        break;
                    }
                    else
                    {
                        // Runs after a successful write as well as after either of the two
                        // accepted warnings.
                        error.Reset();
                    }
                } while (false);

            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }


        /// <summary>
        /// The Error is not passed out, so callers see only the string. On a failed jar read, the
        /// failure is logged and the current value of version is returned. An exception forces
        /// null.
        /// </summary>
        public override String GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            String pathToJarFile = null;
            String version = null;
            try
            {
                pathToJarFile = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), @"bin\ucxjsqlx.jar");
                error = GetVersionFromJar(pathToJarFile, ref version);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to get version of a jar {0}", pathToJarFile));
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                version = null;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return version;
        }


        #endregion

        #region IDisposable Members

        /// <summary>
        /// Owns nothing to release; it only logs.
        /// </summary>
        public override void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion

        /// <summary>
        /// Always returns false without touching the result.
        /// </summary>
        public override bool PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            return false;
        }
    }
}
