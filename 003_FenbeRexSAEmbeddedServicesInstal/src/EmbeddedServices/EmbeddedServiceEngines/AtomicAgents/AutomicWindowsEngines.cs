/*
 * Prepares the native Windows atomic agent, which runs as an executable rather than through Java.
 * On a Deploy action, AddExtraData loads the extra data and points the command at the agent
 * executable chosen for the OS bitness. It uses that executable's folder as the working folder and
 * fills the matching ini file. Any failure is also recorded in the caller's result object. The
 * version is the executable's file version, and GetAutomicExecutableFilePath and
 * GetAutomicIniFilePath make the same bitness check, so the executable and ini belong to the same
 * build.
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
    class AutomicWindowsEngines : AbstractAtomicAgent
    {
        #region public override IEmbeddedServicesEngine Members

        public override Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            try
            {
                do
                {
                    // Non-Deploy actions return the initial Error, so the finally block records
                    // nothing.
                    if (a_EmbeddedServiceData.Action != eEmbeddedServiceAction.Deploy)
                    {
                        break;
                    }
                    error = ConvertExtraDataToDictionary(a_EmbeddedServiceData.ExtData, out m_ExtraData);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert extra data to dictionary object");
                        break;
                    }


                    m_ExecutableCommand = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), GetAutomicExecutableFilePath());
                    m_WorkingFolder = Path.GetDirectoryName(m_ExecutableCommand);
                    // The command and working folder are set before the ini is generated, so they
                    // remain assigned if that step fails.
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
            finally
            {
                // Runs both for a failed step and for a caught exception, so the failure is
                // written to a_EmbeddedServicesResult as well as returned. A successful or
                // non-Deploy call leaves the result untouched.
                if (!error.Success)
                {
                    SetErrorInEmbeddedServicesResult(a_EmbeddedServiceData, a_EmbeddedServicesResult, error);
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }


        /// <summary>
        /// The Error here is never returned; callers see only the string. It is null whenever
        /// reading the file version throws, including when no version object comes back.
        /// </summary>
        public override String GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            String version = null;
            String pathToExecutableFile = null;
            FileVersion fileInfo = null;

            try
            {
                pathToExecutableFile = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), GetAutomicExecutableFilePath());
                fileInfo = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().GetVersionInfo(pathToExecutableFile);
                version = null;
                version = String.Format(@"{0}.{1}.{2}.{3}", fileInfo.FileMajorPart, fileInfo.FileMinorPart, fileInfo.FileBuildPart, fileInfo.FilePrivatePart);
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

        /// <summary>
        /// Always returns false and leaves the result unchanged.
        /// </summary>
        public override bool PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// A failure writing general values is logged and returned; the port step is then skipped.
        /// </summary>
        protected Error GenerateConfigurationFile(EmbeddedServiceData a_EmbeddedServiceData)
        {
            // Picks the ini for the current OS bitness. If that file is missing, it fails with
            // code 0 and the path before any write.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            String AtomicAgetConfigurationFilePath = null;

            try
            {
                do
                {
                    AtomicAgetConfigurationFilePath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), GetAutomicIniFilePath());
                    if (!CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().FileExists(AtomicAgetConfigurationFilePath))
                    {
                        error.SetError(0, String.Format("The windows atomic agent ini file not found {0}", AtomicAgetConfigurationFilePath));
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        break;
                    }
                    error = GenerateConfigurationFile(a_EmbeddedServiceData, AtomicAgetConfigurationFilePath);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to set general values in configuration file");
                        break;
                    }
                    // Writes the agent-to-agent port as an integer under the TCP/IP section. This
                    // is the last step, so no break is needed after it.
                    error = SetPropertyValueInConfigurationFileAsInteger(AtomicAgetConfigurationFilePath, "TCP/IP", "port", eAtomicAgentSettingsKeys.automicAgentToAgentPort);
                    if (!error.Success)
                    {
                        // A port setting that is absent or empty is optional: the warning is reset
                        // and the method succeeds. Any other failure is logged and returned.
                        if ((eSAEnumerationsError)error.FenbeRexError == eSAEnumerationsError.SAHW_WARNING_AUTOMIC_PROPERTY_NOT_FOUND ||
                            (eSAEnumerationsError)error.FenbeRexError == eSAEnumerationsError.SAHW_WARNING_AUTOMIC_PROPERTY_NOT_HAVE_VALUE)
                        {
                            error.Reset();
                        }
                        else
                        {
                            Log4cplus.ERROR_LogMessage("Failed to set agent to agent port value in configuration file");
                        }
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

        protected String GetAutomicExecutableFilePath()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            String filePath = null;
            if (Wow64Utilities.IsRuningIn64OS())
            {
                filePath = @"bin\ucxjwx6.exe";
            }
            else
            {
                filePath = @"bin\ucxjwi3.exe";
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return filePath;
        }

        /// <summary>
        /// Mirrors the executable choice: bin\UCXJWX6.ini on a 64-bit OS, otherwise
        /// bin\UCXJWI3.ini, so each executable is paired with its own ini.
        /// </summary>
        protected String GetAutomicIniFilePath()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            String filePath = null;
            if (Wow64Utilities.IsRuningIn64OS())
            {
                filePath = @"bin\UCXJWX6.ini";
            }
            else
            {
                filePath = @"bin\UCXJWI3.ini";
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return filePath;
            }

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
    }
}
