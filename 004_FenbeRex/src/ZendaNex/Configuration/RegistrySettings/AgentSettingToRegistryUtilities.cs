using System;
using System.Reflection;
using System.IO;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Configuration;

namespace FenbeRex.ZendaNex.Configuration.RegistrySettings
{
    public class AgentSettingToRegistryUtilities
    {
        /// <summary>
        /// Copy configuration settings from registry to SAT configuration XML file.  
        /// </summary>
        /// <returns>
        /// The function returns an Error object. If no error exists, its Success is true.
        /// </returns>
        public static Error.Error RegistryToAgentConfigFile()
        {
            Error.Error retError = new Error.Error();
            string agentConfigFilePath = null;
            SettingsToRegistryWrapper settingsToRegistryWrapper = null;

            try
            {
                /// <summary>
                /// Configuration file must be in the same folder as the executable file.                
                /// </summary>
                agentConfigFilePath = Path.Combine(
                    System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Configuration\\AgentConfigurationFile.xml");

                // The using block disposes the wrapper on every path; the explicit Dispose on
                // success runs a second time, so Dispose must tolerate repeated calls.
                using (settingsToRegistryWrapper = new SettingsToRegistryWrapper())
                {
                    /// <summary>
                    /// init registry agent settings to the registry, if value does not exist
                    /// </summary>
                    retError = settingsToRegistryWrapper.Init();
                    if (!retError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to init registry wrapper");
                    }
                    else
                    {
                        retError = settingsToRegistryWrapper.RegistryToAgentConfigFile(agentConfigFilePath);
                        if (!retError.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to set agent setting from registry to agent config file");
                        }
                        else
                        {
                            settingsToRegistryWrapper.Dispose();
                        }
                    }
                }
            }
            catch (Exception unhandledExp)
            {
                retError.SetError(unhandledExp);
                Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());
            }

            return retError;
        }


        /// <summary>
        /// Write settings to registry from agent config file
        /// </summary>
        /// <param name="a_AgentConfigFilePath">
        /// Mandatory: the path for the agent configuration file.
        /// </param>
        /// <returns>
        /// Error object, its Success is false if an error occurred
        /// </returns>
        public static Error.Error AgentConfigFileToRegistry(string a_AgentConfigFilePath)
        {
            Error.Error retError = new Error.Error();
            SettingsToRegistryWrapper settingsToRegistryWrapper = null;

            try
            {
                using (settingsToRegistryWrapper = new SettingsToRegistryWrapper())
                {
                    /// <summary>
                    /// init registry agent settings to the registry, if value does not exist
                    /// </summary>
                    retError = settingsToRegistryWrapper.Init();
                    if (!retError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to init registry wrapper");
                    }
                    else
                    {
                        // The path is passed through unchecked, so the wrapper's own error
                        // reporting applies to a null or missing file.
                        retError = settingsToRegistryWrapper.AgentSettingFronConfigToRegistry(a_AgentConfigFilePath);
                        if (!retError.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to set agent config file setting to registry");
                        }
                        else
                        {
                            settingsToRegistryWrapper.Dispose();
                        }
                    }
                }                
            }
            catch (Exception unhandledExp)
            {
                retError.SetError(unhandledExp);
                Log4cplus.ERROR_LogMessage(retError.BuildErrorReport());
            }

            return retError;
        }
    }
}
