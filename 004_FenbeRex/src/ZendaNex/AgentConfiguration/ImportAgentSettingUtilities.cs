using System;

using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex.AgentConfiguration
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// Reads the agent settings an installer or upgrade carries over (the same values the old
    /// registry-based agent kept) out of an agent configuration.
    /// </summary>
    public static class ImportAgentSettingUtilities
    {
        public static Error ImportAgentSetting(AgentConfig a_pAgentConfig,
                                               ref string a_szAccount,
                                               ref string a_szSerial,
                                               ref string a_szServerURL,
                                               ref string a_szProxyServer,
                                               ref int a_iProxyPort,
                                               ref int a_iHotKey,
                                               ref int a_iInterval,
                                               ref int a_iLogLevel,
                                               ref string a_szSubmitSRShortcut,
                                               ref bool a_bAllowRemoteControl,
                                               ref bool a_bAllowSubmitSR,
                                               ref bool a_bConfirmRC,
                                               ref bool a_bEnableFenbeRexPS,
                                               ref bool a_bFirstTime,
                                               ref bool a_bRandomMachineID,
                                               ref string a_szIconFileName,
                                               ref string a_szRelayCacheFolder)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = new Error();

            try
            {
                AgentHttpConfig oHttpConfig = a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig;
                AgentSettingsConfig oSettingsConfig = a_pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig;
                DeviceConfig oDevice = null;
                string szValue = null;

                a_szAccount = oHttpConfig.Account;
                a_szSerial = oHttpConfig.Serial;
                a_szServerURL = oHttpConfig.FenbeRexServerNetworkParameters.URL;
                a_szProxyServer = oHttpConfig.FenbeRexServerNetworkParameters.ProxyAddress;
                a_iProxyPort = oHttpConfig.FenbeRexServerNetworkParameters.ProxyPort;
                a_iInterval = oHttpConfig.PollingTime;
                a_iLogLevel = oSettingsConfig.LogLevel;
                a_bFirstTime = string.Equals(oSettingsConfig.FirstTime, "Y", StringComparison.OrdinalIgnoreCase);
                a_bRandomMachineID = string.Equals(oSettingsConfig.m_oMachineIdConfig.type, "random", StringComparison.OrdinalIgnoreCase);

                a_iHotKey = ConfigurationHelper.GetPropertiesValueAsNumber(a_pAgentConfig, "ShortcutHandler", "ShortcutKeyValue", 0);
                ConfigurationHelper.GetPropertiesValue(a_pAgentConfig, "ShortcutHandler", "SubmitSRShortcut", ref a_szSubmitSRShortcut);
                ConfigurationHelper.GetPropertiesValue(a_pAgentConfig, "ShortcutHandler", "IconFileName", ref a_szIconFileName);
                ConfigurationHelper.GetPropertiesValue(a_pAgentConfig, "ProxyPatchManagementHandler", "RelayCacheFolder", ref a_szRelayCacheFolder);
                a_bConfirmRC = ConfigurationHelper.GetPropertiesValueAsNumber(a_pAgentConfig, "RcLauncherHandler", "ConfirmRc", 0) == 1;

                szValue = null;
                ConfigurationHelper.GetPropertiesValue(a_pAgentConfig, "CredentialProviderHandler", "InstalledState", ref szValue);
                a_bEnableFenbeRexPS = string.Equals(szValue, "install", StringComparison.OrdinalIgnoreCase);

                a_bAllowRemoteControl = ConfigurationHelper.GetDevicConfig(a_pAgentConfig, "RcLauncher", out oDevice).Success && oDevice.Enable == 1;
                a_bAllowSubmitSR = ConfigurationHelper.GetDevicConfig(a_pAgentConfig, "HotKey", out oDevice).Success && oDevice.Enable == 1;
            }
            catch (Exception oEx)
            {
                oError.SetError(oEx);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }
    }
}
