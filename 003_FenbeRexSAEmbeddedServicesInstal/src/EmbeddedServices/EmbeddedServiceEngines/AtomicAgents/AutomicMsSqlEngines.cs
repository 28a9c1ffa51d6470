/*
 * Prepares the MS SQL flavour of the Java-based atomic agent for deployment. It builds the
 * java.exe command line that runs the agent jar from its bin folder and writes settings into the
 * agent's ini file. AddExtraData first loads the service's extra data into m_ExtraData, then
 * resolves the Java arguments and calls GenerateConfigurationFile. That method checks that the ini
 * exists, writes the general values through the base overload, then writes the
 * Windows-authentication flag. The version is read from the same jar, while registration
 * post-processing and disposal do nothing beyond returning false and logging.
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
    class AutomicMsSqlEngines : AbstractJavaBasedAtomicAgent
    {
        #region public override IEmbeddedServicesEngine Members

        public override Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            String JavacmdLineArugments = null;

            try
            {
                do
                {
                    // Only Deploy does any work. Any other action leaves the command and working
                    // folder untouched and returns the fresh Error unchanged.
                    if (a_EmbeddedServiceData.Action != eEmbeddedServiceAction.Deploy)
                    {
                        break;
                    }
                    // Fills m_ExtraData before the settings lookup and the ini writes below run.
                    // It is replaced on each Deploy call.
                    error = ConvertExtraDataToDictionary(a_EmbeddedServiceData.ExtData, out m_ExtraData);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary object");
                        break;
                    }

                    error = GetPropertyValue(eAtomicAgentSettingsKeys.automicJavaCommandArguments, ref JavacmdLineArugments);
                    // A failed lookup and an empty value are handled the same way: the arguments
                    // become empty and the error is reset, so a missing setting does not fail
                    // deployment.
                    if (!error.Success || String.IsNullOrEmpty(JavacmdLineArugments))
                    {
                        Log4cplus.WARN_LogMessage("The Java commands arguments not provide, using jdk default");
                        JavacmdLineArugments = string.Empty;
                        error.Reset();
                    }
                    m_WorkingFolder = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), @"bin");
                    m_ExecutableCommand = String.Format("\"{0}\" {1} -jar \"{2}\"", Path.Combine(GetAtomicJdkPath(), @"bin\java.exe"), JavacmdLineArugments, Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), @"bin\ucxjsqlx.jar"));
                    // The command and working folder are assigned before this call, so they stay
                    // set even when ini generation fails.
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


        /// <summary>
        /// The steps run in order, and the first failure stops the rest via break. A missing ini
        /// file is reported with error code 0 and its path before any write is attempted.
        /// </summary>
        protected Error GenerateConfigurationFile(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            String AtomicAgetConfigurationFilePath = null;
            try
            {
                do
                {
                    AtomicAgetConfigurationFilePath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), @"bin\ucxjsqlx.ini");
                    if (!CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().FileExists(AtomicAgetConfigurationFilePath))
                    {
                        error.SetError(0, String.Format("The atomic agent ini file not found {0}", AtomicAgetConfigurationFilePath));
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        break;
                    }

                    error = GenerateConfigurationFile(a_EmbeddedServiceData, AtomicAgetConfigurationFilePath);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set general values in configuration file");
                        break;
                    }

                    // Writes the WindowsAuthentication key in the SQL section from the matching
                    // setting. Any failure from this write is returned as the method's error.
                    error = SetPropertyValueInConfigurationFile(AtomicAgetConfigurationFilePath, "SQL", "WindowsAuthentication", eAtomicAgentSettingsKeys.automicMsSQLUseWindowsAuthentication);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to set {0} value in configuration file", "WindowsAuthentication"));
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


        /// <summary>
        /// Only the version string leaves this method. When GetVersionFromJar fails, the error is
        /// logged and whatever that call left in version is returned. An exception forces null.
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
        /// Holds no resources of its own; it only logs entry and exit.
        /// </summary>
        public override void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion

        /// <summary>
        /// Returns false and leaves the result untouched.
        /// </summary>
        public override bool PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            return false;
        }

    }
}
