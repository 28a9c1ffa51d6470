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
    class AutomicGenericDataBaseEngines : AbstractJavaBasedAtomicAgent
    {
        #region Public Methods

        /// <summary>
        /// Returns null when the version cannot be read, because currentVersion starts as null and
        /// GetVersionFromJar leaves it unchanged when the process fails to start.
        /// </summary>
        public override string GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            string automicAgentPath = null;
            string currentVersion = null;

            try
            {
                // The Error is created as the first step inside the try, so the catch block always
                // has an object to fill.
                error = new Error();
                automicAgentPath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), "bin\\ucxjsqlx.jar");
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

        public override Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            string val = null;
            String automicAgentPath;
            try
            {
                error = new Error();
                // Only Deploy does any work. Every other action returns success and leaves
                // m_ExtraData and the command fields as they were.
                if (a_EmbeddedServiceData.Action == eEmbeddedServiceAction.Deploy)
                {
                    error = ConvertExtraDataToDictionary(a_EmbeddedServiceData.ExtData, out m_ExtraData);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary object");
                    }
                    else
                    {
                        // Missing or empty debugging flags are not a failure. The error is reset
                        // and the flags become empty, which leaves two spaces between java.exe and
                        // "-jar".
                        error = GetPropertyValue(eAtomicAgentSettingsKeys.AgentDebuggingFlags, ref val);
                        if (!error.Success || string.IsNullOrEmpty(val))
                        {
                            Log4cplus.WARN_LogMessage("The Java commands arguments not provide, using jdk default");
                            val = string.Empty;
                            error.Reset();
                        }
                        m_WorkingFolder = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), "bin");
                        automicAgentPath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), "bin\\ucxjsqlx.jar");
                        // The flags sit before "-jar", so the JVM takes them as options. Both paths
                        // are quoted, so a path with spaces stays whole.
                        m_ExecutableCommand = string.Format("\"{0}\" {1} -jar \"{2}\"", Path.Combine(GetAtomicJdkPath(), "bin\\java.exe"), val, automicAgentPath);

                        // This is reached only after the command fields are set. A failure here
                        // does not clear those fields.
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
                // Every failure, including a caught exception, is copied into the result object
                // for this service. A successful run leaves the result untouched.
                if (!error.Success)
                {
                    SetErrorInEmbeddedServicesResult(a_EmbeddedServiceData, a_EmbeddedServicesResult, error);
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }


        protected Error GenerateConfigurationFile(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            string automicAgentSettingsPath = null;
            try
            {
                automicAgentSettingsPath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), "bin\\ucxjsqlx.ini");

                ISystemCall systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                if (!systemCall.FileExists(automicAgentSettingsPath))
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

        public override void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Returns false, the same as the web-service engine, unlike the runner engine, which
        /// returns true.
        /// </summary>
        public override Boolean PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            return false;
        }
        #endregion Public Methods
    }
}
