using System;
using System.Collections.Generic;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex.AgentConfiguration
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// Reads and changes handler properties and device states of an AgentConfig. Names of
    /// handlers, properties and devices are matched without regard to case. The methods change
    /// the object in memory; only the overloads that take a file path, SetAgentStartupProperty
    /// and SaveStartDateTimeOfCurrentOperation also write the file.
    /// </summary>
    public class ConfigurationHelper
    {
        /// <summary>
        /// Which devices GetDevicesConfig returns. A device belongs to the feature pack named in
        /// its FeaturePack attribute; a device without one is a core device.
        /// </summary>
        public enum eBuildDevicesListOptions
        {
            /// <summary>Every device.</summary>
            BUILD_DEVICES_LIST_OPTION_INIT,
            /// <summary>Only the core devices, which belong to no feature pack.</summary>
            INCLUDE_ONLY_CORE_DEVICES,
            /// <summary>Only the devices of the classic agent pack.</summary>
            ClassicAgent,
            /// <summary>Only the devices of the patch management relay pack.</summary>
            PatchManagementRelay,
            eClassicOnly = ClassicAgent,
            eIncludeNoneClassicOnly = PatchManagementRelay,
            BUILD_DEVICE_LIST_OPTIONS_NOT_USE_DEVICE_REPEATABILITY = PatchManagementRelay,
        }

        /// <summary>
        /// Feature pack state written to the pack state file; the same 1/0 as a device Enable.
        /// </summary>
        public enum EFeaturePackEnableState
        {
            eDisable = 0,
            eEnable = 1,
        }

        public const string FEATURE_PACK_CLASSIC_AGENT = "ClassicAgent";

        public const string FEATURE_PACK_PATCH_MANAGEMENT_RELAY = "PatchManagementRelay";

        private const string AGENT_STARTUP_HANDLER = "AgentStartupHandler";

        private const string PATCH_MANAGEMENT_HANDLER = "PatchManagementHandler";

        /// <summary>
        /// Returns the handler section with that name, or null when there is none.
        /// </summary>
        public static HandlerConfig FindHandler(string a_szHandlerName, AgentConfig a_pAgentConfig)
        {
            if (a_pAgentConfig == null || a_pAgentConfig.Handlers == null)
            {
                return null;
            }

            foreach (HandlerConfig oHandler in a_pAgentConfig.Handlers)
            {
                if (string.Equals(oHandler.Name, a_szHandlerName, StringComparison.OrdinalIgnoreCase))
                {
                    return oHandler;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads a property value. Fails when the handler or the property is missing.
        /// </summary>
        public static Error GetPropertiesValue(AgentConfig a_pAgentConfig, string a_szHandlerName, string a_szPropertyName, ref string a_szValue)
        {
            Error oError = new Error();

            HandlerProperty oProperty = FindProperty(FindHandler(a_szHandlerName, a_pAgentConfig), a_szPropertyName);
            if (oProperty == null)
            {
                oError.SetError(0, string.Format("Property {0} of handler {1} not found in the configuration", a_szPropertyName, a_szHandlerName));
                Log4cplus.WARN_LogMessage(oError.FenbeRexErrorDescription);
            }
            else
            {
                a_szValue = oProperty.value;
            }

            return oError;
        }

        /// <summary>
        /// Reads a property as a number; a missing or non-numeric value gives a_iDefault.
        /// </summary>
        public static int GetPropertiesValueAsNumber(AgentConfig a_pAgentConfig, string a_szHandlerName, string a_szPropertyName, int a_iDefault = 0)
        {
            string szValue = null;
            int iValue = 0;

            if (GetPropertiesValue(a_pAgentConfig, a_szHandlerName, a_szPropertyName, ref szValue).Success &&
                int.TryParse(szValue, out iValue))
            {
                return iValue;
            }

            return a_iDefault;
        }

        /// <summary>
        /// Sets a property value in memory, adding the property when the handler lacks it. Fails
        /// when the handler is missing.
        /// </summary>
        public static Error SetPropertiesValues(AgentConfig a_pAgentConfig, string a_szHandlerName, string a_szPropertyName, string a_szValue)
        {
            Error oError = new Error();

            HandlerConfig oHandler = FindHandler(a_szHandlerName, a_pAgentConfig);
            if (oHandler == null)
            {
                oError.SetError(0, string.Format("Handler {0} not found in the configuration", a_szHandlerName));
                Log4cplus.ERROR_LogMessage(oError.FenbeRexErrorDescription);
                return oError;
            }

            HandlerProperty oProperty = FindProperty(oHandler, a_szPropertyName);
            if (oProperty == null)
            {
                oProperty = new HandlerProperty();
                oProperty.Name = a_szPropertyName;
                oHandler.HandlerPropertyList.Add(oProperty);
            }

            oProperty.value = a_szValue;

            return oError;
        }

        /// <summary>
        /// Sets a property value and writes the configuration to a_szConfigFilePath.
        /// </summary>
        public static Error SetPropertiesValues(AgentConfig a_pAgentConfig, string a_szConfigFilePath, string a_szHandlerName, string a_szPropertyName, string a_szValue)
        {
            Error oError = SetPropertiesValues(a_pAgentConfig, a_szHandlerName, a_szPropertyName, a_szValue);
            if (oError.Success)
            {
                oError = a_pAgentConfig.FlushConfig(a_szConfigFilePath);
            }

            return oError;
        }

        /// <summary>
        /// Builds a new dictionary of the handler's properties keyed by lower-cased name; for a
        /// repeated name the first property is kept.
        /// </summary>
        public static Error ReadHandlerProperties(ref HandlerConfig a_pHandlerConfig, ref Dictionary<string, HandlerProperty> a_pHandlerProperties)
        {
            Error oError = new Error();

            if (a_pHandlerConfig == null)
            {
                oError.SetError(0, "No handler configuration to read properties from");
                Log4cplus.ERROR_LogMessage(oError.FenbeRexErrorDescription);
                return oError;
            }

            a_pHandlerProperties = new Dictionary<string, HandlerProperty>();
            foreach (HandlerProperty oProperty in a_pHandlerConfig.HandlerPropertyList)
            {
                string szKey = oProperty.Name.ToLower();
                if (!a_pHandlerProperties.ContainsKey(szKey))
                {
                    a_pHandlerProperties.Add(szKey, oProperty);
                }
            }

            return oError;
        }

        public static Error GetDevicConfig(AgentConfig a_pAgentConfig, string a_szDeviceName, out DeviceConfig a_pDeviceConfig)
        {
            Error oError = new Error();

            a_pDeviceConfig = null;
            if (a_pAgentConfig != null && a_pAgentConfig.Devices != null)
            {
                a_pDeviceConfig = a_pAgentConfig.Devices.Find(
                    oDevice => string.Equals(oDevice.Name, a_szDeviceName, StringComparison.OrdinalIgnoreCase));
            }

            if (a_pDeviceConfig == null)
            {
                oError.SetError(0, string.Format("Device {0} not found in the configuration", a_szDeviceName));
                Log4cplus.ERROR_LogMessage(oError.FenbeRexErrorDescription);
            }

            return oError;
        }

        /// <summary>
        /// Returns the devices selected by a_eOptions, keyed by device name.
        /// </summary>
        public static bool GetDevicesConfig(eBuildDevicesListOptions a_eOptions, AgentConfig a_pAgentConfig, out Dictionary<string, DeviceConfig> a_pDevices)
        {
            a_pDevices = new Dictionary<string, DeviceConfig>(StringComparer.OrdinalIgnoreCase);

            if (a_pAgentConfig == null || a_pAgentConfig.Devices == null)
            {
                Log4cplus.ERROR_LogMessage("Error: No agent configuration to list devices from");
                return false;
            }

            foreach (DeviceConfig oDevice in a_pAgentConfig.Devices)
            {
                if (IsDeviceSelected(a_eOptions, oDevice) && !a_pDevices.ContainsKey(oDevice.Name))
                {
                    a_pDevices.Add(oDevice.Name, oDevice);
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the Enable value of the device and of every handler it drives.
        /// </summary>
        public static Error SetEnabledStatusOnDevice(AgentConfig a_pAgentConfig, DeviceConfig a_pDeviceConfig, int a_iEnableStatus)
        {
            Error oError = new Error();

            a_pDeviceConfig.Enable = a_iEnableStatus;
            foreach (string szHandlerName in a_pDeviceConfig.HandlerNames)
            {
                HandlerConfig oHandler = FindHandler(szHandlerName, a_pAgentConfig);
                if (oHandler != null)
                {
                    oHandler.Enable = a_iEnableStatus;
                }
            }

            return oError;
        }

        /// <summary>
        /// Reports whether any handler of the device has an Enable value other than a_iEnableStatus.
        /// </summary>
        public static Error GetHandlersEnableStatus(AgentConfig a_pAgentConfig, DeviceConfig a_pDeviceConfig, int a_iEnableStatus, out bool a_bNeedApplySettings)
        {
            Error oError = new Error();

            a_bNeedApplySettings = false;
            foreach (string szHandlerName in a_pDeviceConfig.HandlerNames)
            {
                HandlerConfig oHandler = FindHandler(szHandlerName, a_pAgentConfig);
                if (oHandler != null && oHandler.Enable != a_iEnableStatus)
                {
                    a_bNeedApplySettings = true;
                }
            }

            return oError;
        }

        public static string GetRdsName(AgentConfig a_pAgentConfig)
        {
            return a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName;
        }

        public static bool IsEnableActionCenterNotification(AgentConfig a_pAgentConfig)
        {
            return a_pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.EnableActionCenterNotification == "1";
        }

        /// <summary>
        /// Reads a date/time property of PatchManagementHandler. a_bIsExists is true only when a
        /// non-empty value was found and parsed. A missing or empty value succeeds with it false;
        /// a value that does not parse fails and sets a_dtTime to DateTime.MinValue.
        /// </summary>
        public static Error ReadTimeFormatFromConfiguration(ref bool a_bIsExists, string a_szPropertyName, ref DateTime a_dtTime)
        {
            Error oError = new Error();
            string szValue = null;
            DateTime dtValue;

            a_bIsExists = false;
            GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), PATCH_MANAGEMENT_HANDLER, a_szPropertyName, ref szValue);
            if (string.IsNullOrEmpty(szValue))
            {
                return oError;
            }

            if (DateTime.TryParse(szValue, out dtValue))
            {
                a_dtTime = dtValue;
                a_bIsExists = true;
            }
            else
            {
                a_dtTime = DateTime.MinValue;
                oError.SetError(0, string.Format("The value {0} of {1} is not a date", szValue, a_szPropertyName));
                Log4cplus.ERROR_LogMessage(oError.FenbeRexErrorDescription);
            }

            return oError;
        }

        /// <summary>
        /// Stores the start time of a scheduled scan (LastScheduleScanTime) or remediation
        /// (LastScheduleRemediateTime) as the short date plus the long time of the current
        /// culture, and writes the configuration file.
        /// </summary>
        public static Error SaveStartDateTimeOfCurrentOperation(ePatchMgmtOperationType a_eOperationType, DateTime a_dtStartTime)
        {
            Error oError = new Error();
            string szPropertyName = null;
            AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();

            if (a_eOperationType == ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION)
            {
                szPropertyName = "LastScheduleScanTime";
            }
            else if (a_eOperationType == ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION)
            {
                szPropertyName = "LastScheduleRemediateTime";
            }
            else
            {
                oError.SetError(0, string.Format("No start time is kept for operation {0}", a_eOperationType));
                Log4cplus.ERROR_LogMessage(oError.FenbeRexErrorDescription);
                return oError;
            }

            oError = SetPropertiesValues(oAgentConfig, PATCH_MANAGEMENT_HANDLER, szPropertyName,
                string.Format("{0} {1}", a_dtStartTime.ToShortDateString(), a_dtStartTime.ToLongTimeString()));
            if (oError.Success)
            {
                oError = oAgentConfig.FlushConfig();
            }

            return oError;
        }

        /// <summary>
        /// Records a startup status for AgentStartupHandler to report: AgentStartupProperty gets
        /// the status, UpdateMessageToServerSuccessfullySent gets a_szMessageSent, and the
        /// configuration file is written.
        /// </summary>
        public static Error SetAgentStartupProperty(AgentConfig a_pAgentConfig, string a_szStartupProperty, string a_szMessageSent)
        {
            Error oError = SetStartupValues(a_pAgentConfig, a_szStartupProperty, a_szMessageSent, null);
            if (oError.Success)
            {
                oError = a_pAgentConfig.FlushConfig();
            }

            return oError;
        }

        /// <summary>
        /// As above, also storing a_szDescription as AgentStartupPropertyDescription, and writing
        /// the configuration to a_szConfigFilePath.
        /// </summary>
        public static Error SetAgentStartupProperty(AgentConfig a_pAgentConfig, string a_szConfigFilePath, string a_szStartupProperty, string a_szMessageSent, string a_szDescription)
        {
            Error oError = SetStartupValues(a_pAgentConfig, a_szStartupProperty, a_szMessageSent, a_szDescription);
            if (oError.Success)
            {
                oError = a_pAgentConfig.FlushConfig(a_szConfigFilePath);
            }

            return oError;
        }

        private static Error SetStartupValues(AgentConfig a_pAgentConfig, string a_szStartupProperty, string a_szMessageSent, string a_szDescription)
        {
            Error oError = SetPropertiesValues(a_pAgentConfig, AGENT_STARTUP_HANDLER, "AgentStartupProperty", a_szStartupProperty);
            if (oError.Success)
            {
                oError = SetPropertiesValues(a_pAgentConfig, AGENT_STARTUP_HANDLER, "UpdateMessageToServerSuccessfullySent", a_szMessageSent);
            }

            if (oError.Success && a_szDescription != null)
            {
                oError = SetPropertiesValues(a_pAgentConfig, AGENT_STARTUP_HANDLER, "AgentStartupPropertyDescription", a_szDescription);
            }

            return oError;
        }

        private static HandlerProperty FindProperty(HandlerConfig a_pHandler, string a_szPropertyName)
        {
            if (a_pHandler == null || a_pHandler.HandlerPropertyList == null)
            {
                return null;
            }

            return a_pHandler.HandlerPropertyList.Find(
                oProperty => string.Equals(oProperty.Name, a_szPropertyName, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsDeviceSelected(eBuildDevicesListOptions a_eOptions, DeviceConfig a_pDevice)
        {
            switch (a_eOptions)
            {
                case eBuildDevicesListOptions.INCLUDE_ONLY_CORE_DEVICES:
                    return string.IsNullOrEmpty(a_pDevice.FeaturePack);
                case eBuildDevicesListOptions.ClassicAgent:
                    return a_pDevice.FeaturePack == FEATURE_PACK_CLASSIC_AGENT;
                case eBuildDevicesListOptions.PatchManagementRelay:
                    return a_pDevice.FeaturePack == FEATURE_PACK_PATCH_MANAGEMENT_RELAY;
                default:
                    return true;
            }
        }
    }
}
