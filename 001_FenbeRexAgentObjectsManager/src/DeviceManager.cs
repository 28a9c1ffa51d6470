using System;
using System.Collections.Generic;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager
{
    /// <summary>
    /// Creates the devices that the agent configuration enables and finds them by name.
    /// </summary>
    public class DeviceManager
    {
        /// <summary>
        /// Device name -> device class. The other device names get GenericDevice.
        /// </summary>
        protected static readonly Dictionary<string, string> s_DeviceClasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "BroadCastLauncher", "FenbeRex.AgentObjectsManager.Devices.Broadcast.BroadcastDevice" },
            { "ChatLauncher", "FenbeRex.AgentObjectsManager.Devices.Chat.ChatDevice" },
            { "RcLauncher", "FenbeRex.AgentObjectsManager.Devices.RemoteControl.RemoteControlDevice" },
            { "ReportSessions", "FenbeRex.AgentObjectsManager.Devices.ReportSession.ReportSessionDevice" },
            { "AgentUpgrade", "FenbeRex.AgentObjectsManager.Devices.Upgrade.UpgradeDevice" },
            { "HotKey", "FenbeRex.AgentObjectsManager.Devices.HotKey.HotKeyDevice" },
            { "RTMonitoring", "FenbeRex.AgentObjectsManager.Devices.RealTimeMonitoring.RealTimeMonitoringDevice" },
            { "PerformanceMonitoring", "FenbeRex.AgentObjectsManager.Devices.PerformanceMonitoring.PerformanceMonitoringDevice" },
            { "RDSRedirecting", "FenbeRex.AgentObjectsManager.Devices.Redirecting.RDSRedirectingDevice" },
            { "ServerRedirecting", "FenbeRex.AgentObjectsManager.Devices.Redirecting.ServerRedirectingDevice" },
            { "AI", "FenbeRex.AgentObjectsManager.Devices.AI.AiDevice" },
            { "TeamViewer", "FenbeRex.AgentObjectsManager.Devices.TeamViewer.TeamViewerDevice" },
        };

        protected const string GENERIC_DEVICE_CLASS = "FenbeRex.AgentObjectsManager.Devices.GenericDevice";

        /// <summary>
        /// Device name -> its handler names, where they are not the single "&lt;device name&gt;Handler".
        /// </summary>
        protected static readonly Dictionary<string, string[]> s_DeviceHandlers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "BroadCastLauncher", new string[] { AgentHandlerName.SA_BROADCAST_LAUNCHER_HANDLER } },
            { "ChatLauncher", new string[] { AgentHandlerName.SA_CHAT_LAUNCHER_HANDLER } },
            { "RcLauncher", new string[] { AgentHandlerName.SA_REMOTE_CONTROL_HANDLER, AgentHandlerName.SA_UDP_ACCELERATION_HANDLER } },
            { "HotKey", new string[] { AgentHandlerName.SA_HOT_KEY_HANDLER, AgentHandlerName.SA_SHORTCUT_HANDLER } },
            { "CredentialProviders", new string[] { AgentHandlerName.SA_CREDENTIALPROVIDER_HANDLER } },
            { "AI", new string[] { AgentHandlerName.SA_AGENT_AI_HANDLER } },
        };

        /// <summary>
        /// Handler name -> handler class.
        /// </summary>
        protected static readonly Dictionary<string, string> s_HandlerClasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { AgentHandlerName.SA_BROADCAST_LAUNCHER_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.Broadcast.BroadcastHandler" },
            { AgentHandlerName.SA_CHAT_LAUNCHER_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.Chat.ChatHandler" },
            { AgentHandlerName.SA_REMOTE_CONTROL_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.RemoteControl.RemoteControlHandler" },
            { AgentHandlerName.SA_UDP_ACCELERATION_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.RemoteControlAcceleration.UDPAccelerationHandler" },
            { AgentHandlerName.SA_REPORT_SESSIONS_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.ReportSessionsHandler" },
            { AgentHandlerName.SA_AGENT_UPGRADE_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.Upgrade.UpgradeHandler" },
            { AgentHandlerName.SA_HOT_KEY_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.HotKey.HotKeyHandler" },
            { AgentHandlerName.SA_SHORTCUT_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.ShortcutHandler.CreateShortcutHandler" },
            { AgentHandlerName.SA_RT_MONITORING_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.RealTimeMonitoring.RealTimeMonitoringHandler" },
            { AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.PerformanceMonitoring.PerformanceMonitoringHandler" },
            { AgentHandlerName.SA_RDS_REDIRECTING_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.Redirecting.RDSRedirectingHandler" },
            { AgentHandlerName.SA_SERVER_REDIRECTING_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.Redirecting.ServerRedirectingHandler" },
            { AgentHandlerName.SA_CREDENTIALPROVIDER_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.CredentialProviders.CredentialProvidersHandler" },
            { AgentHandlerName.SA_DISABLE_AGENT_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.DisableAgent.DisableAgentHandler" },
            { AgentHandlerName.SA_INVENTORY_HANDLER, "FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory.InventoryHandler" },
            { AgentHandlerName.SA_AGENT_AI_HANDLER, "FenbeRex.AgentObjectsManager.Handlers.AI.AiHandler" },
            { AgentHandlerName.SA_TEAM_VIEWER_HANDLER, "FenbeRex.AgentObjectsManager.Handlers.TeamViewer.TeamViewerHandler" },
            { AgentHandlerName.SA_PATCH_MANAGEMENT_HANDLER, "FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementHandler" },
            { AgentHandlerName.SA_PROXY_PATCH_MANAGEMENT_HANDLER, "FenbeRex.AgentObjectsManager.Handlers.ProxyPatchManagement.ProxyPatchManagementHandler" },
            { AgentHandlerName.SA_DYNAMIC_CONFIGURATION_HANDLER, "FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration.DymanicConfigurationHandler" },
            { AgentHandlerName.SA_SEND_AGENT_LOG_FILES_HANDLER, "FenbeRex.AgentObjectsManager.Handlers.SendAgentLogs.SendAgentLogFilesHandler" },
            { AgentHandlerName.SA_EMBEDDED_SERVICES_HANDLER, "FenbeRex.AgentObjectsManager.Handlers.EmbeddedServices.EmbeddedServicesHandler" },
            { AgentHandlerName.SA_AGENT_STARTUP_HANDLER, "FenbeRex.AgentObjectsManager.Handlers.AgentStartup.AgentStartupHandler" },
            { AgentHandlerName.SA_FEATURE_PACK_MANAGER_HANDLER, "FenbeRex.AgentObjectsManager.Handlers.PackManagement.FeaturePackManagerHandler" },
            { AgentHandlerName.SA_SELF_DESCTRUCT_HANDLER, "FenbeRex.AgentObjectsManager.Handlers.SelfDestruct.SelfDestructHandler" },
        };

        protected Dictionary<string, DeviceInfoClass> m_DeviceNamesMap = new Dictionary<string, DeviceInfoClass>(StringComparer.OrdinalIgnoreCase);
        protected readonly object m_Guard = new object();

        protected DeviceManager()
        {
        }

        /// <summary>
        /// The devices by name (any case, as ConfigurationHelper matches them).
        /// </summary>
        public Dictionary<string, DeviceInfoClass> DeviceNamesMap
        {
            get { return m_DeviceNamesMap; }
        }

        public static string[] GetHandlerNames(string a_szDeviceName)
        {
            string[] szHandlerNames;
            if (!s_DeviceHandlers.TryGetValue(a_szDeviceName, out szHandlerNames))
            {
                szHandlerNames = new string[] { a_szDeviceName + "Handler" };
            }
            return szHandlerNames;
        }

        /// <summary>
        /// A new handler of the class the name maps to; null when there is none.
        /// </summary>
        public static IHandler CreateHandler(string a_szHandlerName)
        {
            string szClass;
            Type oType = null;
            if (s_HandlerClasses.TryGetValue(a_szHandlerName, out szClass))
            {
                oType = typeof(DeviceManager).Assembly.GetType(szClass);
            }
            if (oType == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("No handler class for handler {0}", a_szHandlerName));
                return null;
            }
            return (IHandler)Activator.CreateInstance(oType, true);
        }

        /// <summary>
        /// Drops the devices of an earlier run; the configuration must be loaded.
        /// </summary>
        public bool Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;

            try
            {
                Dispose();
                if (CSingleton<AgentConfig>.CreateInstance().Devices == null)
                {
                    Log4cplus.ERROR_LogMessage("The agent config holds no devices");
                    bRetVal = false;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: System Description {0}", ex.Message));
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Creates every device the configuration enables. A device that fails is logged and left
        /// out; false only when the configuration cannot be read.
        /// </summary>
        public bool GenerateObjects()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;

            try
            {
                foreach (DeviceConfig pDeviceConfig in CSingleton<AgentConfig>.CreateInstance().Devices)
                {
                    int iWasCreated = 0;
                    if (pDeviceConfig.Enable == 0)
                    {
                        Log4cplus.DEBUG_LogMessage(string.Format("Device {0} is disabled", pDeviceConfig.Name));
                    }
                    else if (!CreateDevice(pDeviceConfig, out iWasCreated))
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Device {0} was not created", pDeviceConfig.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: System Description {0}", ex.Message));
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Creates the device, inits it, registers the global listener with it, starts it and adds
        /// it to the table. a_iWasCreated is 1 when a device was added, 0 when the name was already
        /// there or creating failed.
        /// </summary>
        public bool CreateDevice(DeviceConfig a_DeviceConfig, out int a_iWasCreated)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            a_iWasCreated = 0;
            bool bRetVal = false;

            try
            {
                lock (m_Guard)
                {
                    if (m_DeviceNamesMap.ContainsKey(a_DeviceConfig.Name))
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Device {0} already exists", a_DeviceConfig.Name));
                        return true;
                    }
                }

                string szClass;
                if (!s_DeviceClasses.TryGetValue(a_DeviceConfig.Name, out szClass))
                {
                    szClass = GENERIC_DEVICE_CLASS;
                }

                Type oType = typeof(DeviceManager).Assembly.GetType(szClass);
                if (oType == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("No device class {0} for device {1}", szClass, a_DeviceConfig.Name));
                    return false;
                }

                DeviceBase pDevice = (DeviceBase)Activator.CreateInstance(oType, true);
                eSAEnumerationsError eErr = pDevice.Init(a_DeviceConfig);
                if (eErr != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to init device {0}: {1}", a_DeviceConfig.Name, eErr));
                    return false;
                }

                pDevice.RegisterDeviceListener(CSingleton<GlobalListener>.CreateInstance());
                if (!pDevice.Start())
                {
                    Log4cplus.WARN_LogMessage(string.Format("Device {0} started with errors", a_DeviceConfig.Name));
                }

                lock (m_Guard)
                {
                    m_DeviceNamesMap[a_DeviceConfig.Name] = new DeviceInfoClass() { m_pDevice = pDevice, m_sClass = szClass };
                }
                a_iWasCreated = 1;
                bRetVal = true;
                Log4cplus.INFO_LogMessage(string.Format("Device {0} created as {1}", a_DeviceConfig.Name, szClass));
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: device {0}, System Description {1}", a_DeviceConfig.Name, ex.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// The device of that name; SAHW_ERR_CANT_FIND_DEVICE and null when there is none.
        /// </summary>
        public eSAEnumerationsError FindDeviceInfo(string a_szDeviceName, out DeviceInfoClass a_DeviceInfo)
        {
            lock (m_Guard)
            {
                if (a_szDeviceName != null && m_DeviceNamesMap.TryGetValue(a_szDeviceName, out a_DeviceInfo))
                {
                    return eSAEnumerationsError.SAHW_NO_ERR;
                }
            }
            a_DeviceInfo = null;
            return eSAEnumerationsError.SAHW_ERR_CANT_FIND_DEVICE;
        }

        /// <summary>
        /// Stops every device and empties the table; calling it again does nothing.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            List<DeviceInfoClass> oDevices;

            lock (m_Guard)
            {
                oDevices = new List<DeviceInfoClass>(m_DeviceNamesMap.Values);
                m_DeviceNamesMap.Clear();
            }

            foreach (DeviceInfoClass pDeviceInfo in oDevices)
            {
                try
                {
                    pDeviceInfo.m_pDevice.UnRegisterDeviceListener(CSingleton<GlobalListener>.CreateInstance());
                    pDeviceInfo.m_pDevice.Stop();
                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception: stop of device {0}, System Description {1}", pDeviceInfo.m_sClass, ex.Message));
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
