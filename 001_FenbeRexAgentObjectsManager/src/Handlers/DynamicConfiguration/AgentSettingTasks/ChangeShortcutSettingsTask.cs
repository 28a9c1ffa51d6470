using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration.AgentSettingTasks
{
    /// <summary>
    /// Setting task for the submit-SR shortcut. Args holds five values in the order of the *_INDEX
    /// constants: hot key (key code text), shortcut name, enable video recording, submit-SR
    /// shortcut allowed, icon (base64). ApplySettings writes them where their readers look: the
    /// ShortcutHandler properties (ShortcutKeyValue, SubmitSRShortcut, IconFileName, RefreshIcons),
    /// HotKeyHandler's EnabledVideoTickete and the Enable of the HotKey device (AllowSubmitSR).
    /// The handlers read them when the worker restarts after the settings are applied.
    /// </summary>
    internal class ChangeShortcutSettingsTask : BaseSettingTask
    {
        public const int SHORTCUT_SETTINGS_VALUE_COUNT = 5;
        public const int HOT_KEY_VALUE_INDEX = 0;
        public const int SHORTCUT_NAME_VALUE_INDEX = 1;
        public const int ENABLE_VIDEO_RECORDING_VALUE_INDEX = 2;
        public const int SUBMIT_SR_SHORTCUT_VALUE_INDEX = 3;
        public const int HOT_KEY_ICON_BUFFER_VALUE_INDEX = 4;

        protected string m_szHotKey;
        protected string m_szShortcutName;
        protected bool m_bEnableVideoRecording;
        protected bool m_bSubmitSrShortcut;
        protected string m_szHotkeyIconBuffer;
        protected byte[] m_aIcon;

        public override bool InitSettings(object[] Args)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetValue = true;
            string szMessage = string.Empty;

            try
            {
                if (Args == null)
                {
                    szMessage = "The Settings data has not been provided";
                    bRetValue = false;
                }
                else if (Args.Length < SHORTCUT_SETTINGS_VALUE_COUNT)
                {
                    szMessage = "The settings data is corrupt";
                    bRetValue = false;
                }
                else if (!ReadValueFromInputArg<string>(Args, HOT_KEY_VALUE_INDEX, ref m_szHotKey) ||
                         !ReadValueFromInputArg<string>(Args, SHORTCUT_NAME_VALUE_INDEX, ref m_szShortcutName) ||
                         !ReadValueFromInputArg<bool>(Args, ENABLE_VIDEO_RECORDING_VALUE_INDEX, ref m_bEnableVideoRecording) ||
                         !ReadValueFromInputArg<bool>(Args, SUBMIT_SR_SHORTCUT_VALUE_INDEX, ref m_bSubmitSrShortcut) ||
                         !ReadValueFromInputArg<string>(Args, HOT_KEY_ICON_BUFFER_VALUE_INDEX, ref m_szHotkeyIconBuffer))
                {
                    szMessage = "Error: Failed to read the shortcut settings values";
                    bRetValue = false;
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Shortcut settings: hot key {0}, name {1}, video recording {2}, submit SR shortcut {3}",
                                                            m_szHotKey, m_szShortcutName, m_bEnableVideoRecording, m_bSubmitSrShortcut));
                }
            }
            catch (Exception exp)
            {
                szMessage = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exp.Message);
                bRetValue = false;
            }

            if (!bRetValue)
            {
                Log4cplus.ERROR_LogMessage(szMessage);
                m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_SHORTCUT_INIT;
                m_szErrorDescription = szMessage;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetValue;
        }

        /// <summary>
        /// The hot key must be a key code (the shortcut handler reads ShortcutKeyValue as a number)
        /// and the icon must be base64. Empty values pass: they leave the stored ones.
        /// </summary>
        public override bool VerifySettings()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetValue = true;
            string szMessage = string.Empty;
            int iHotKey = 0;

            try
            {
                m_aIcon = null;
                if (!string.IsNullOrEmpty(m_szHotKey) && !int.TryParse(m_szHotKey, out iHotKey))
                {
                    szMessage = string.Format("The hot key value {0} is not a key code", m_szHotKey);
                    bRetValue = false;
                }
                else if (!string.IsNullOrEmpty(m_szHotkeyIconBuffer))
                {
                    m_aIcon = Convert.FromBase64String(m_szHotkeyIconBuffer);
                }
            }
            catch (Exception exp)
            {
                szMessage = string.Format("The hot key icon is not valid: {0}", exp.Message);
                bRetValue = false;
            }

            if (!bRetValue)
            {
                Log4cplus.ERROR_LogMessage(szMessage);
                m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_SHORTCUT_VERIFY;
                m_szErrorDescription = szMessage;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetValue;
        }

        public override bool ApplySettings(AgentConfig a_pAgentConfig, IHandler a_pCallingHandler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = new Error();
            DeviceConfig oHotKeyDevice = null;
            string szShortcutName = null;
            string szIconFileName = null;

            try
            {
                if (!string.IsNullOrEmpty(m_szHotKey))
                {
                    oError = ConfigurationHelper.SetPropertiesValues(a_pAgentConfig, AgentHandlerName.SA_SHORTCUT_HANDLER, ApplicationDefinitions.SHORTCUT_KEY_VALUE_PROPERTY_NAME, m_szHotKey);
                }
                if (oError.Success && !string.IsNullOrEmpty(m_szShortcutName))
                {
                    oError = ConfigurationHelper.SetPropertiesValues(a_pAgentConfig, AgentHandlerName.SA_SHORTCUT_HANDLER, ApplicationDefinitions.SHORTCUT_SUBMIT_SR_SHORTCUT_PROPERTY_NAME, m_szShortcutName);
                }
                if (oError.Success && m_aIcon != null)
                {
                    // The icon is kept beside the agent, where the shortcut handler resolves
                    // IconFileName, and the shortcuts refresh their icons once.
                    ConfigurationHelper.GetPropertiesValue(a_pAgentConfig, AgentHandlerName.SA_SHORTCUT_HANDLER, ApplicationDefinitions.SHORTCUT_SUBMIT_SR_SHORTCUT_PROPERTY_NAME, ref szShortcutName);
                    szIconFileName = string.Format("{0}.ico", string.IsNullOrEmpty(szShortcutName) ? "FenbeRex" : szShortcutName);
                    File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), szIconFileName), m_aIcon);
                    oError = ConfigurationHelper.SetPropertiesValues(a_pAgentConfig, AgentHandlerName.SA_SHORTCUT_HANDLER, ApplicationDefinitions.SHORTCUT_ICON_FILE_NAME, szIconFileName);
                    if (oError.Success)
                    {
                        oError = ConfigurationHelper.SetPropertiesValues(a_pAgentConfig, AgentHandlerName.SA_SHORTCUT_HANDLER, "RefreshIcons", "1");
                    }
                }
                if (oError.Success)
                {
                    oError = ConfigurationHelper.SetPropertiesValues(a_pAgentConfig, AgentHandlerName.SA_HOT_KEY_HANDLER, "EnabledVideoTickete", m_bEnableVideoRecording ? "1" : "0");
                }
                if (oError.Success)
                {
                    oError = ConfigurationHelper.GetDevicConfig(a_pAgentConfig, "HotKey", out oHotKeyDevice);
                }
                if (oError.Success)
                {
                    oError = ConfigurationHelper.SetEnabledStatusOnDevice(a_pAgentConfig, oHotKeyDevice, m_bSubmitSrShortcut ? 1 : 0);
                }
                if (oError.Success)
                {
                    Log4cplus.INFO_LogMessage("Info: The new shortcut settings have been applied");
                }
            }
            catch (Exception exp)
            {
                oError.SetError(exp);
            }

            if (!oError.Success)
            {
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_SHORTCUT_APPLY;
                m_szErrorDescription = oError.FenbeRexErrorDescription;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return oError.Success;
        }
    }
}
