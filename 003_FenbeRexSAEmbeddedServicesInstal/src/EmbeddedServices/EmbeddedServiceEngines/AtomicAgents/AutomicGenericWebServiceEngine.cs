using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.SystemCallFactory;
using System;
using System.IO;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents
{
    class AutomicGenericWebServiceEngine : AbstractJavaBasedAtomicAgent
    {
        #region Public Methods
        /// <summary>
        /// Any failure along the deploy path, whether a parse error, a missing ini file or an
        /// exception, ends with the error being copied into a_EmbeddedServicesResult in the finally
        /// block. Actions other than Deploy return a successful Error and change nothing.
        /// </summary>
        public override Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            String val = null;
            String automicAgentPath;
            try
            {
                if (a_EmbeddedServiceData.Action == eEmbeddedServiceAction.Deploy)
                {
                    error = ConvertExtraDataToDictionary(a_EmbeddedServiceData.ExtData, out m_ExtraData);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary object");
                    }
                    else
                    {
                        // When the flags are absent or empty, the error is reset to success and
                        // the command is built with no JVM options.
                        error = GetPropertyValue(eAtomicAgentSettingsKeys.AgentDebuggingFlags, ref val);
                        if (!error.Success || string.IsNullOrEmpty(val))
                        {
                            Log4cplus.WARN_LogMessage("The Java commands arguments not provide, using jdk default");
                            val = string.Empty;
                            error.Reset();
                        }

                        m_WorkingFolder = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), "bin");
                        automicAgentPath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), "bin\\ucxjcitx.jar");
                        // The command takes the form "<jdk>\bin\java.exe" <flags> -jar "<jar>", and
                        // both paths are quoted.
                        m_ExecutableCommand = string.Format("\"{0}\" {1} -jar \"{2}\"", Path.Combine(GetAtomicJdkPath(), "bin\\java.exe"), val, automicAgentPath);

                        // Runs only after the command fields are set, so a missing ini file still
                        // leaves them filled in while the method returns failure.
                        error = GenerateConfigurationFile(a_EmbeddedServiceData);
                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to generate configuration file");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                // The result object is changed only when the final error is a failure.
                if (!error.Success)
                {
                    SetErrorInEmbeddedServicesResult(a_EmbeddedServiceData, a_EmbeddedServicesResult, error);
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return error;
        }

        /// <summary>
        /// GetVersionFromJar strips "ucxjcitx version" and "+build" from the jar's output. When the
        /// jar cannot be started, or an exception is caught, the method returns null.
        /// </summary>
        public override string GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            string automicAgentPath = null;
            string currentVersion = null;
            try
            {
                automicAgentPath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), "bin\\ucxjcitx.jar");
                error = GetVersionFromJar(automicAgentPath, ref currentVersion);
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get version of a jar {0}", automicAgentPath));
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                currentVersion = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return currentVersion;
        }

        /// <summary>
        /// Returns false, as the database engine does.
        /// </summary>
        public override Boolean PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            return false;
        }
        #endregion Public Methods

        #region Protected Methods
        protected Error GenerateConfigurationFile(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            string automicAgentSettingsPath = null;
            try
            {
                automicAgentSettingsPath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), "bin\\ucxjcitx.ini");

                if (!CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().FileExists(automicAgentSettingsPath))
                {
                    error.SetError(eSAEnumerationsError.SAHW_ERR_FILE_NOT_FOUND, string.Format("The atomic agent ini file not found {0}", automicAgentSettingsPath));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                }
                else
                {
                    error = GenerateConfigurationFile(a_EmbeddedServiceData, automicAgentSettingsPath);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set general values in configuration file");
                    }
                }
            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }
        #endregion Protected Methods

        /// <summary>
        /// Only logs entry and exit, because this engine holds nothing to release.
        /// </summary>
        public override void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
