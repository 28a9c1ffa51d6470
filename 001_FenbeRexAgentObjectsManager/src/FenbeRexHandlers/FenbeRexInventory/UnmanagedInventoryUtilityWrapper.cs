using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The inventory utility: builds one inventory part and hands it back as the XML
    /// serialization of its schema type (networkType, displayType, cpuType), which the
    /// builders deserialize. One instance is shared through CSingleton; it keeps no state.
    /// </summary>
    class UnmanagedInventoryUtilityWrapper
    {
        protected const string CPU_REGISTRY = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        protected const string VIDEO_DEVICE_MAP_REGISTRY = @"HARDWARE\DEVICEMAP\VIDEO";
        protected const string VIDEO_DEVICE_VALUE = @"\Device\Video0";
        protected const string REGISTRY_MACHINE_PREFIX = @"\Registry\Machine\";

        public enum InventoryUtilityID
        {
            eNetWorkEnumeration,
            eDisplayEnumeration,
            eProcessorInformation
        }

        /// <summary>
        /// a_OutputBuffer is null unless the part was built, and then the Error is set.
        /// a_InputBuffer is not used by these parts.
        /// </summary>
        public Error InvokInventoryUtility(InventoryUtilityID a_eUtilityID, byte[] a_InputBuffer, out byte[] a_OutputBuffer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            object oInventoryPart = null;
            a_OutputBuffer = null;
            try
            {
                oError = new Error();
                switch (a_eUtilityID)
                {
                    case InventoryUtilityID.eNetWorkEnumeration:
                        oInventoryPart = BuildNetworkInformation();
                        break;
                    case InventoryUtilityID.eDisplayEnumeration:
                        oInventoryPart = BuildDisplayInformation();
                        break;
                    case InventoryUtilityID.eProcessorInformation:
                        oInventoryPart = BuildProcessorInformation();
                        break;
                }
                if (oInventoryPart == null)
                {
                    oError.SetError(0, string.Format("Error: Failed to build the inventory part {0}", a_eUtilityID));
                    Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                }
                else
                {
                    using (MemoryStream oStream = new MemoryStream())
                    {
                        new XmlSerializer(oInventoryPart.GetType()).Serialize(oStream, oInventoryPart);
                        a_OutputBuffer = oStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_OutputBuffer = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// The TCP/IP part: host, domain, node type and one adapter per interface other than
        /// loopback, with its MAC address as "00:1A:2B:3C:4D:5E" and its IPv4 addresses.
        /// </summary>
        protected networkType BuildNetworkInformation()
        {
            IPGlobalProperties oGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            networkType oNetwork = new networkType();
            List<networkAdapterType> oAdapters = new List<networkAdapterType>();
            List<string> oDnsServers = new List<string>();
            List<string> oDnsSuffixes = new List<string>();

            oNetwork.tcpip = new networkTCPIPType();
            oNetwork.tcpip.tcpipHostName = oGlobalProperties.HostName;
            oNetwork.tcpip.tcpipDomainName = oGlobalProperties.DomainName;
            oNetwork.tcpip.tcpipPrimaryDNSSuffix = oGlobalProperties.DomainName;
            oNetwork.tcpip.tcpipNodeType = ConvertNodeType(oGlobalProperties.NodeType);
            oNetwork.tcpip.tcpipEnableRouting = oGlobalProperties.GetIPv4GlobalStatistics().ForwardingEnabled;

            foreach (NetworkInterface oInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (oInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                IPInterfaceProperties oProperties = oInterface.GetIPProperties();
                IPv4InterfaceProperties oIPv4Properties = oProperties.GetIPv4Properties();
                networkAdapterType oAdapter = new networkAdapterType();
                List<string> oAddresses = new List<string>();

                oAdapter.netAdapterName = oInterface.Description;
                oAdapter.netAdapterAddress = BitConverter.ToString(oInterface.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':');
                oAdapter.netAdapterType = ConvertAdapterType(oInterface.NetworkInterfaceType);
                if (oIPv4Properties != null)
                {
                    oAdapter.netAdapterEnableDHCP = oIPv4Properties.IsDhcpEnabled;
                    oAdapter.netAdapterHaveWINS = oIPv4Properties.UsesWins;
                }
                foreach (UnicastIPAddressInformation oAddress in oProperties.UnicastAddresses)
                {
                    if (oAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        oAddresses.Add(oAddress.Address.ToString());
                    }
                }
                oAdapter.netAdapterIPAddress = oAddresses.ToArray();
                foreach (System.Net.IPAddress oDnsAddress in oProperties.DnsAddresses)
                {
                    if (!oDnsServers.Contains(oDnsAddress.ToString()))
                    {
                        oDnsServers.Add(oDnsAddress.ToString());
                    }
                }
                if (!string.IsNullOrEmpty(oProperties.DnsSuffix) && !oDnsSuffixes.Contains(oProperties.DnsSuffix))
                {
                    oDnsSuffixes.Add(oProperties.DnsSuffix);
                }
                oAdapters.Add(oAdapter);
            }
            oNetwork.tcpip.tcpipAdapter = oAdapters.ToArray();
            oNetwork.tcpip.tcpipDNSServer = oDnsServers.ToArray();
            oNetwork.tcpip.tcpipDNSSuffixes = oDnsSuffixes.ToArray();
            oNetwork.tcpip.tcpipEnableDNS = oDnsServers.Count > 0;
            return oNetwork;
        }

        protected networkAdapterTypeNetAdapterType ConvertAdapterType(NetworkInterfaceType a_eInterfaceType)
        {
            switch (a_eInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Ethernet3Megabit:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.GigabitEthernet:
                    return networkAdapterTypeNetAdapterType.Ethernet;
                case NetworkInterfaceType.TokenRing:
                    return networkAdapterTypeNetAdapterType.TokenRing;
                case NetworkInterfaceType.Fddi:
                    return networkAdapterTypeNetAdapterType.FDDI;
                case NetworkInterfaceType.Ppp:
                    return networkAdapterTypeNetAdapterType.PPP;
                case NetworkInterfaceType.Slip:
                    return networkAdapterTypeNetAdapterType.Slip;
                case NetworkInterfaceType.Atm:
                    return networkAdapterTypeNetAdapterType.ATM;
                case NetworkInterfaceType.HighPerformanceSerialBus:
                    return networkAdapterTypeNetAdapterType.IEEE1394;
                default:
                    return networkAdapterTypeNetAdapterType.Other;
            }
        }

        protected networkTCPIPTypeTcpipNodeType ConvertNodeType(NetBiosNodeType a_eNodeType)
        {
            switch (a_eNodeType)
            {
                case NetBiosNodeType.Broadcast:
                    return networkTCPIPTypeTcpipNodeType.Broadcast;
                case NetBiosNodeType.Peer2Peer:
                    return networkTCPIPTypeTcpipNodeType.PeerToPeer;
                case NetBiosNodeType.Mixed:
                    return networkTCPIPTypeTcpipNodeType.Mixed;
                case NetBiosNodeType.Hybrid:
                    return networkTCPIPTypeTcpipNodeType.Hybrid;
                default:
                    return networkTCPIPTypeTcpipNodeType.Unknown;
            }
        }

        /// <summary>
        /// The display part: the adapter strings of the first video device from the registry,
        /// and the resolution and colour depth of the primary screen.
        /// </summary>
        protected displayType BuildDisplayInformation()
        {
            displayType oDisplay = new displayType();
            string szAdapterKeyPath = null;

            using (RegistryKey oDeviceMapKey = Registry.LocalMachine.OpenSubKey(VIDEO_DEVICE_MAP_REGISTRY))
            {
                if (oDeviceMapKey != null)
                {
                    szAdapterKeyPath = oDeviceMapKey.GetValue(VIDEO_DEVICE_VALUE) as string;
                }
            }
            if (!string.IsNullOrEmpty(szAdapterKeyPath) && szAdapterKeyPath.StartsWith(REGISTRY_MACHINE_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                using (RegistryKey oAdapterKey = Registry.LocalMachine.OpenSubKey(szAdapterKeyPath.Substring(REGISTRY_MACHINE_PREFIX.Length)))
                {
                    if (oAdapterKey != null)
                    {
                        oDisplay.displayAdapter = ReadRegistryText(oAdapterKey, "HardwareInformation.AdapterString");
                        oDisplay.displayChipset = ReadRegistryText(oAdapterKey, "HardwareInformation.ChipType");
                        oDisplay.displayDAC = ReadRegistryText(oAdapterKey, "HardwareInformation.DacType");
                        oDisplay.displayBIOSVersion = ReadRegistryText(oAdapterKey, "HardwareInformation.BiosString");
                        object oMemorySize = oAdapterKey.GetValue("HardwareInformation.MemorySize");
                        if (oMemorySize is int)
                        {
                            oDisplay.displayMemory = (int)oMemorySize;
                        }
                        else if (oMemorySize is byte[] && ((byte[])oMemorySize).Length >= 4)
                        {
                            oDisplay.displayMemory = BitConverter.ToInt32((byte[])oMemorySize, 0);
                        }
                    }
                }
            }
            Screen oPrimaryScreen = Screen.PrimaryScreen;
            oDisplay.displayHorzRes = oPrimaryScreen.Bounds.Width;
            oDisplay.displayVertRes = oPrimaryScreen.Bounds.Height;
            oDisplay.displayColorDepth = oPrimaryScreen.BitsPerPixel;
            oDisplay.displayTechnology = "Raster Display";
            return oDisplay;
        }

        /// <summary>
        /// Video values are REG_SZ or REG_BINARY holding UTF-16 text that ends with a zero.
        /// </summary>
        protected string ReadRegistryText(RegistryKey a_oKey, string a_szValueName)
        {
            object oValue = a_oKey.GetValue(a_szValueName);
            if (oValue is byte[])
            {
                return Encoding.Unicode.GetString((byte[])oValue).TrimEnd('\0');
            }
            return oValue == null ? string.Empty : oValue.ToString().TrimEnd('\0');
        }

        /// <summary>
        /// The processor part from the first processor's registry description, or null when it
        /// cannot be opened. cpuCount is left 0: the builder then counts the physical processors
        /// itself.
        /// </summary>
        protected cpuType BuildProcessorInformation()
        {
            cpuType oCpu = null;
            using (RegistryKey oCpuKey = Registry.LocalMachine.OpenSubKey(CPU_REGISTRY))
            {
                if (oCpuKey != null)
                {
                    oCpu = new cpuType();
                    string szVendor = Convert.ToString(oCpuKey.GetValue("VendorIdentifier"));
                    if (szVendor == "GenuineIntel")
                    {
                        szVendor = "Intel Corporation";
                    }
                    else if (szVendor == "AuthenticAMD")
                    {
                        szVendor = "AMD";
                    }
                    oCpu.cpuVendor = szVendor;
                    oCpu.cpuFriendlyName = Convert.ToString(oCpuKey.GetValue("ProcessorNameString")).Trim();
                    oCpu.cpuFrequency = Convert.ToInt32(oCpuKey.GetValue("~MHz", 0));
                    // For example "Intel64 Family 6 Model 60 Stepping 3".
                    Match oIdentifier = Regex.Match(Convert.ToString(oCpuKey.GetValue("Identifier")), @"Family (\d+) Model (\d+) Stepping (\d+)");
                    if (oIdentifier.Success)
                    {
                        oCpu.cpuFamily = int.Parse(oIdentifier.Groups[1].Value);
                        oCpu.cpuModel = int.Parse(oIdentifier.Groups[2].Value);
                        oCpu.cpuStepping = int.Parse(oIdentifier.Groups[3].Value);
                    }
                }
            }
            return oCpu;
        }
    }
}
