using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Win32;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex.AgentConfiguration
{
    using Error = FenbeRex.ZendaNex.Error.Error;
    using eBuildDevicesListOptions = ConfigurationHelper.eBuildDevicesListOptions;

    /// <summary>
    /// Feature packs are groups of devices in the agent configuration (the classic agent and the
    /// patch management relay). This engine reports whether a pack is in use, turns packs on or
    /// off as asked by an agent update module parameters file, and removes the agent's uninstall
    /// records and start menu shortcut.
    /// </summary>
    public class FeatureDevicePackManagerEngine
    {
        /// <summary>
        /// What the agent must do after a feature pack change.
        /// </summary>
        public enum RequiredAgentActionAfterFeatureChange
        {
            eNone,
            eRegeneratePackState,
            eRestartService,
            eUnsintallService,
            eUnsintallServiceAndAgent,
        }

        protected AgentConfig m_pAgentConfig;

        /// <summary>
        /// Requested pack states (pack name -> 1 or 0) waiting for ApplyDeviceInConfig.
        /// </summary>
        protected Dictionary<string, int> m_PendingPackStates = new Dictionary<string, int>();

        public Error Init(AgentConfig a_pAgentConfig, string a_szAgentInstallPath = null)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // A null configuration is accepted (the uninstaller works without one); only the pack
            // queries need it.
            m_pAgentConfig = a_pAgentConfig;

            Log4cplus.DEBUG_LogMessage("Leave");
            return new Error();
        }

        /// <summary>
        /// Sets a_bIsEnabled when at least one device of the selected pack is enabled.
        /// </summary>
        public Error CheckIfAtLeastOneEnabledDeviceInFeaturePack(eBuildDevicesListOptions a_eOptions, ref bool a_bIsEnabled)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = new Error();
            Dictionary<string, DeviceConfig> oDevices = null;

            if (!ConfigurationHelper.GetDevicesConfig(a_eOptions, m_pAgentConfig, out oDevices))
            {
                oError.SetError(0, "Failed to list the devices of the feature pack");
                Log4cplus.ERROR_LogMessage(oError.FenbeRexErrorDescription);
            }
            else
            {
                a_bIsEnabled = false;
                foreach (DeviceConfig oDevice in oDevices.Values)
                {
                    if (oDevice.Enable == 1)
                    {
                        a_bIsEnabled = true;
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// Reads an agent update module parameters file, keeps the requested pack states for
        /// ApplyDeviceInConfig and tells what the agent must do: uninstall when asked to or when
        /// no pack would be left, restart when a pack changes, nothing otherwise.
        /// </summary>
        public bool AnalysisAgentUpdateModuleParamSchema(string a_szSchemaFilePath,
            out RequiredAgentActionAfterFeatureChange a_eRequiredAction,
            ref ReportProgressParameters a_pReportProgressParameters)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bResult = true;
            a_eRequiredAction = RequiredAgentActionAfterFeatureChange.eNone;

            try
            {
                AgentUpdateParameters oParameters = null;
                bool bForceUninstall = false;

                using (FileStream oStream = File.OpenRead(a_szSchemaFilePath))
                {
                    oParameters = (AgentUpdateParameters)new XmlSerializer(typeof(AgentUpdateParameters)).Deserialize(oStream);
                }

                if (oParameters.ReportProgressParameters != null)
                {
                    a_pReportProgressParameters = oParameters.ReportProgressParameters;
                }

                // Uninstall = 1 turns a request for a pack into its removal.
                int iAddState = (oParameters.Uninstall == 1) ? 0 : 1;

                m_PendingPackStates.Clear();
                foreach (AgentTypes oOperation in oParameters.RequiredAgentOperation ?? new AgentTypes[0])
                {
                    switch (oOperation.SelectFeatureOperation)
                    {
                        case AgentTypesSelectFeatureOperation.AddClassic:
                            m_PendingPackStates[ConfigurationHelper.FEATURE_PACK_CLASSIC_AGENT] = iAddState;
                            break;
                        case AgentTypesSelectFeatureOperation.RemoveClassic:
                            m_PendingPackStates[ConfigurationHelper.FEATURE_PACK_CLASSIC_AGENT] = 0;
                            break;
                        case AgentTypesSelectFeatureOperation.AddPGFI:
                            m_PendingPackStates[ConfigurationHelper.FEATURE_PACK_PATCH_MANAGEMENT_RELAY] = iAddState;
                            break;
                        case AgentTypesSelectFeatureOperation.RemovePGFI:
                            m_PendingPackStates[ConfigurationHelper.FEATURE_PACK_PATCH_MANAGEMENT_RELAY] = 0;
                            break;
                        case AgentTypesSelectFeatureOperation.ForceUninstall:
                            bForceUninstall = true;
                            break;
                        default:
                            // Any other operation asked together with Uninstall = 1 removes the agent.
                            bForceUninstall |= (oParameters.Uninstall == 1);
                            break;
                    }
                }

                bool bClassicNow = IsPackEnabled(eBuildDevicesListOptions.ClassicAgent);
                bool bRelayNow = IsPackEnabled(eBuildDevicesListOptions.PatchManagementRelay);
                bool bClassicAfter = GetPendingState(ConfigurationHelper.FEATURE_PACK_CLASSIC_AGENT, bClassicNow);
                bool bRelayAfter = GetPendingState(ConfigurationHelper.FEATURE_PACK_PATCH_MANAGEMENT_RELAY, bRelayNow);

                if (bForceUninstall)
                {
                    a_eRequiredAction = RequiredAgentActionAfterFeatureChange.eUnsintallServiceAndAgent;
                }
                else if (!bClassicAfter && !bRelayAfter)
                {
                    a_eRequiredAction = RequiredAgentActionAfterFeatureChange.eUnsintallService;
                }
                else if (bClassicAfter != bClassicNow || bRelayAfter != bRelayNow)
                {
                    a_eRequiredAction = RequiredAgentActionAfterFeatureChange.eRestartService;
                }

                Log4cplus.INFO_LogMessage(string.Format("Feature Pack, Info: classic {0} -> {1}, relay {2} -> {3}, required action {4}",
                    bClassicNow, bClassicAfter, bRelayNow, bRelayAfter, a_eRequiredAction));
            }
            catch (Exception oEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Feature Pack, Exception: failed to analyse {0}: {1}", a_szSchemaFilePath, oEx.Message));
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Writes the pack states kept by the last analysis into the devices (and their handlers)
        /// of the configuration and saves the configuration file.
        /// </summary>
        public bool ApplyDeviceInConfig(RequiredAgentActionAfterFeatureChange a_eRequiredAction,
            ReportProgressParameters a_pReportProgressParameters)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bResult = true;

            try
            {
                if (m_PendingPackStates.Count > 0)
                {
                    foreach (DeviceConfig oDevice in m_pAgentConfig.Devices)
                    {
                        int iState;
                        if (m_PendingPackStates.TryGetValue(oDevice.FeaturePack, out iState))
                        {
                            ConfigurationHelper.SetEnabledStatusOnDevice(m_pAgentConfig, oDevice, iState);
                        }
                    }

                    bResult = m_pAgentConfig.FlushConfig().Success;
                    if (bResult)
                    {
                        m_PendingPackStates.Clear();
                    }
                }
            }
            catch (Exception oEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Feature Pack, Exception: failed to apply the devices in config: {0}", oEx.Message));
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        /// <summary>
        /// Removes the classic agent entry from the Add/Remove programs list.
        /// </summary>
        public bool DeleteClassicAgentFromUnInstallRegistry()
        {
            return DeleteUninstallKey(ApplicationDefinitions.REGISTRY_MSI_UNINSTALL_PATH_1);
        }

        public bool RemoveAgentClassicModeRecord()
        {
            return DeleteUninstallKey(ApplicationDefinitions.REGISTRY_MSI_UNINSTALL_PATH_1);
        }

        public bool RemoveAgentProxyPatchManagementRecord()
        {
            return DeleteUninstallKey(ApplicationDefinitions.REGISTRY_PROXY_PATCH_MANAGEMENT_UNINSTALL_PATH);
        }

        /// <summary>
        /// Deletes "&lt;name&gt;.lnk" from the start menu programs folder; a missing file is fine.
        /// </summary>
        public bool DeleteStartMenuShortcut(string a_szShortcutName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bResult = true;

            try
            {
                string szPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs");
                szPath = Path.Combine(szPath, a_szShortcutName + ".lnk");
                if (File.Exists(szPath))
                {
                    File.Delete(szPath);
                }
            }
            catch (Exception oEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: failed to delete the start menu shortcut {0}: {1}", a_szShortcutName, oEx.Message));
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

        protected bool IsPackEnabled(eBuildDevicesListOptions a_ePack)
        {
            bool bEnabled = false;
            CheckIfAtLeastOneEnabledDeviceInFeaturePack(a_ePack, ref bEnabled);
            return bEnabled;
        }

        protected bool GetPendingState(string a_szPack, bool a_bCurrent)
        {
            int iState;
            return m_PendingPackStates.TryGetValue(a_szPack, out iState) ? iState == 1 : a_bCurrent;
        }

        protected static bool DeleteUninstallKey(string a_szRegistryPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bResult = true;

            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(a_szRegistryPath, false);
            }
            catch (Exception oEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: failed to delete registry key {0}: {1}", a_szRegistryPath, oEx.Message));
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }
    }
}
