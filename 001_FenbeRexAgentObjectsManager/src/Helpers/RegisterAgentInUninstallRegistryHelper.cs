/*
 * Registers the agent as an uninstallable product by writing Add/Remove Programs style values
 * under a given HKEY_LOCAL_MACHINE path, and checks whether such a key exists. The version and
 * product ID come from the AgentConfig singleton, and the install location is the folder of the
 * executing assembly. GetDisplayIconValue picks the display icon from the ShortcutHandler
 * settings. Failures are logged and returned as an Error or a false result rather than thrown.
 */
using System;
using System.Collections.Generic;
using FenbeRex.ZendaNex.UnmanagedInterface;
using Microsoft.Win32;
using FenbeRex.BelveRex;



namespace FenbeRex.AgentObjectsManager.Helpers
{
    public class RegisterAgentInUninstallRegistryHelper
    {
        /// <summary>
        /// Returns an empty Error on success. Any exception from reading the configuration or
        /// writing the registry is caught, logged and returned, and values after the failing one
        /// are not written.
        /// </summary>
        public static FenbeRex.ZendaNex.Error.Error RegisterUninstallAgent(string a_szDisplayName, string a_szRegistryPath, string a_szUninstallCommand)
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();
            Microsoft.Win32.RegistryKey oFenbeRexRegistryKey = null;
            //temp varibale
            string szAgentVersion = null;
            string szInstallLocation = null;
            string szDisplayIcon = null;
            string szUninstallString = null;
            FenbeRex.ZendaNex.AgentConfiguration.AgentConfig oAgentConfig = null;


            try
            {
                oAgentConfig = CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();
                szInstallLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                szAgentVersion = oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;
                szUninstallString = System.IO.Path.Combine(szInstallLocation,"UnInstallAgentUtilities.exe");
                // Example: installed in C:\Agent with command /remove, the string becomes
                // "C:\Agent\UnInstallAgentUtilities.exe" /remove. The quotes keep a path with
                // spaces intact.
                szUninstallString = String.Format("\"{0}\" {1}", szUninstallString, a_szUninstallCommand);
                // The bool result is always true, so only the ref value matters here.
                GetDisplayIconValue(ref szDisplayIcon);

                // CreateSubKey opens the key if it already exists, so registering again overwrites
                // the same values. The using block closes the key.
                using (oFenbeRexRegistryKey = Registry.LocalMachine.CreateSubKey(a_szRegistryPath))
                {
                    oFenbeRexRegistryKey.SetValue("DisplayName", a_szDisplayName);
                    oFenbeRexRegistryKey.SetValue("DisplayVersion", szAgentVersion);
                    oFenbeRexRegistryKey.SetValue("Publisher", "FenbeRex Ltd");
                    oFenbeRexRegistryKey.SetValue("InstallLocation", szInstallLocation);
                    oFenbeRexRegistryKey.SetValue("DisplayIcon", szDisplayIcon);
                    oFenbeRexRegistryKey.SetValue("UninstallString", szUninstallString);
                    // An int argument is stored as a DWORD value.
                    oFenbeRexRegistryKey.SetValue("WindowsInstaller", 0);
                    oFenbeRexRegistryKey.SetValue("ProductId", oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Serial);
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return error;
        }

        /// <summary>
        /// Prefers the icon file named by the ShortcutHandler's iconfilename property and falls
        /// back to FenbeRexSessionUtilities.exe; it always returns true.
        /// </summary>
        protected static bool GetDisplayIconValue(ref string a_szDisplayIcon)
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            bool bRetCode = true;
            FenbeRex.ZendaNex.AgentConfiguration.AgentConfig oAgentConfig = null;
            FenbeRex.ZendaNex.AgentConfiguration.HandlerConfig oHandlerConfig = null;
            Dictionary<string, FenbeRex.ZendaNex.AgentConfiguration.HandlerProperty> oHandlerProperties = null;
            string szInstallLocation = null;

            szInstallLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            oAgentConfig = CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();
            oHandlerConfig = FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.FindHandler("ShortcutHandler", oAgentConfig);

            if (oHandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: can not found  handler {0}", "ShortcutHandler"));
                a_szDisplayIcon = System.IO.Path.Combine(szInstallLocation, "FenbeRexSessionUtilities.exe");
            }
            else
            {
                // ReadHandlerProperties fills oHandlerProperties through its ref parameter.
                FenbeRex.ZendaNex.AgentConfiguration.ConfigurationHelper.ReadHandlerProperties(ref oHandlerConfig, ref oHandlerProperties);

                // The property must both exist and be non-empty. An empty value falls back the
                // same way as a missing one.
                if (oHandlerProperties.ContainsKey("iconfilename") && !String.IsNullOrEmpty(oHandlerProperties["iconfilename"].value))
                {
                    // The name is combined with the install folder. If the property holds an
                    // absolute path, Path.Combine returns that path unchanged.
                    a_szDisplayIcon = System.IO.Path.Combine(szInstallLocation, oHandlerProperties["iconfilename"].value);
                }
                else
                {
                    a_szDisplayIcon = System.IO.Path.Combine(szInstallLocation, "FenbeRexSessionUtilities.exe");
                }
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return bRetCode;
        }

        /// <summary>
        /// Opens the key read-only and returns true only when it exists. A missing key gives false,
        /// and an exception such as denied access is logged and also gives false.
        /// </summary>
        public static bool IsWixMisExistsInRegistry(string a_szRegistryPath)
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();
            bool bRetCode = false;
            Microsoft.Win32.RegistryKey pRegistry = null;
            try
            {
                // A using block on a null key is allowed, and the null check inside decides the
                // result.
                using (pRegistry = Registry.LocalMachine.OpenSubKey(a_szRegistryPath, false))
                {
                    if (pRegistry != null)
                    {
                        Log4cplus.INFO_LogMessage("The wix msi exists");
                        bRetCode = true;
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage("The wix msi not exists");
                        bRetCode = false;
                    }
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                bRetCode = false;
            }
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return bRetCode;
        }
    }
}
