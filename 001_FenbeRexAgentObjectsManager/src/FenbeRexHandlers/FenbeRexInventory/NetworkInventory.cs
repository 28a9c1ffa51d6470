/*
 * Collects the network section of an inventory. It first asks an unmanaged inventory utility for
 * serialized XML and deserializes it into a networkType. It then fills that object from the live
 * machine: MAC and IP lists from the active interfaces, adapter names merged from device manager
 * records and the NetworkCards registry key, and protocol, service and client lists from the
 * registry class tree. The three registry lists come from a chain of helpers: BuildNetworkProtocol
 * walks Control\Class, ReadSubKeyClass keeps keys whose Class value matches a group and lists the
 * matching Control\Network subkeys, and ExtractedNetWorkValue reads each subkey's Description.
 * Most failures are logged and reported through Error objects rather than thrown. The public
 * CleanControlChars methods take an already built networkType and pass it, or its tcpip, winsock
 * or tcpip adapter parts, to XmlHelper.FixInventorySectionStrings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    class NetworkInventory
    {
        /// <summary>
        /// Class holds one subkey per device setup class, each with a "Class" value; Network holds
        /// the same subkey names with the installed components beneath them; NetworkCards holds one
        /// subkey per adapter with a "Description" value.
        /// </summary>
        protected const string CLASS_PATH_REGISTRY = @"SYSTEM\CurrentControlSet\Control\Class";
        protected const string NETWORK_CLASS_REGISTRY = @"SYSTEM\CurrentControlSet\Control\Network";
        protected const string NETWORK_CARDS_REGISTRY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkCards";
        /// <summary>
        /// These are compared, case-insensitively, against the "Class" value of each subkey under
        /// CLASS_PATH_REGISTRY to choose which components go into each list.
        /// </summary>
        protected const string PROTOCOL_CLASS = "NetTrans";
        protected const string NETWORK_SERVICE_CLASS = "NetService";
        protected const string NETWORK_CLIENT_CLASS = "NetClient";

        /// <summary>
        /// Fills a_pInventoryNetwork in a fixed order: deserialize the utility output, overwrite
        /// the IP and MAC lists, then attach the adapter, protocol, service and client arrays. Only
        /// a failed utility call makes a_pInventoryNetwork null; after that, each later step logs
        /// its own failure and the build goes on. lError is reassigned by every step, so the
        /// returned value is the result of the client list step (or of an exception), not of the
        /// earlier ones.
        /// </summary>
        public Error BuildNetworkInventory(UnmanagedInventoryUtilityWrapper a_oInventoryUtilityWrapper, deviceType[] a_DeviceManagerObjects, ref networkType a_pInventoryNetwork)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = null;

            XmlSerializer lxmlSerializer = new XmlSerializer(typeof(networkType));
            byte[] lSerializedDataBytesarray = null;
            MemoryStream lReadXmlStream = null;

            string[] lnetworkProtocolArray = null;
            string[] lnetworkServiceArray = null;
            string[] lnetworkClientArray = null;
            string[] lnetworkAdapterArray = null;

            try
            {
                //Get Serialized data from RsmInventoryUtility
                lError = a_oInventoryUtilityWrapper.InvokInventoryUtility(UnmanagedInventoryUtilityWrapper.InventoryUtilityID.eNetWorkEnumeration, null, out lSerializedDataBytesarray);
                // On failure the output is set to null so that callers and the Clean methods see
                // no network data at all instead of a partly built object.
                if (!lError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get network inventory information"));
                    a_pInventoryNetwork = null;
                }
                else
                {
                    //===================================
                    //Deserialize Data from Inventory utility
                    lReadXmlStream = new MemoryStream(lSerializedDataBytesarray);
                    // The networkType built here is the base object; the steps below replace its
                    // adapter, protocol, service, client, IP and MAC fields and leave the rest
                    // from the utility's XML as is.
                    a_pInventoryNetwork = (networkType)lxmlSerializer.Deserialize(lReadXmlStream);
                    // Runs before the other steps and does not return an Error, so an exception
                    // thrown here goes straight to the catch below and skips all remaining
                    // sections.
                    GetInfoAboutNetworkAdapters(a_pInventoryNetwork);
                    //==========================================================
                    //Get additional network interface information. Network adapter description from inventory utility is not equal the device name in device manager
                    lError = GetNetWorkInterfacesNames(ref lnetworkAdapterArray, a_DeviceManagerObjects);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to get network interfaces names"));
                        // A failed lookup discards any names gathered so far, so networkAdapter is
                        // set to null rather than to a partial list.
                        lnetworkAdapterArray = null;
                    }
                    //====================================================================
                    //build protocol list
                    lError = BuildNetworkProtocol(PROTOCOL_CLASS, ref lnetworkProtocolArray);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to build network protocol list"));
                    }
                    //====================================================================
                    //build service list
                    lError = BuildNetworkProtocol(NETWORK_SERVICE_CLASS, ref lnetworkServiceArray);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to build network service list"));
                    }
                    //====================================================================
                    //build client list
                    lError = BuildNetworkProtocol(NETWORK_CLIENT_CLASS, ref lnetworkClientArray);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to build network client list"));
                    }
                    //====================================================================
                    //Combine all sections
                    a_pInventoryNetwork.networkAdapter = lnetworkAdapterArray;
                    a_pInventoryNetwork.networkProtocol = lnetworkProtocolArray;
                    a_pInventoryNetwork.networkService = lnetworkServiceArray;
                    a_pInventoryNetwork.networkClient = lnetworkClientArray;
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return lError;
        }

        /// <summary>
        /// Builds flat lists of MAC and IP addresses from the interfaces that are up and are
        /// Ethernet or Wi-Fi, and stores them on a_pNetworkType, replacing earlier values. The two
        /// lists are not paired: one MAC may add several IP entries, so index n in one list need
        /// not match index n in the other.
        /// </summary>
        protected void GetInfoAboutNetworkAdapters(networkType a_pNetworkType)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            NetworkInterface[] lAllNetworkInterfacesArray = NetworkInterface.GetAllNetworkInterfaces();
            List<string> lMacAddressList = new List<string>();
            List<string> lIPAddressesList = new List<string>();
            string lMacAddress = null;

            foreach (NetworkInterface lNetworkInterface in lAllNetworkInterfacesArray)
            {
                // Interfaces that are down, and tunnels, loopback and other types, add neither a
                // MAC nor an IP address.
                if (lNetworkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    if (lNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                        lNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        if (lNetworkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            // PhysicalAddress.ToString gives upper-case hex digits with no
                            // separators, for example "001A2B3C4D5E".
                            lMacAddress = lNetworkInterface.GetPhysicalAddress().ToString();
                            FixMacAddress(ref lMacAddress);
                            lMacAddressList.Add(lMacAddress);

                            //for each NetworkInterface, get all the IP Addresses
                            foreach (UnicastIPAddressInformation ip in lNetworkInterface.GetIPProperties().UnicastAddresses)
                            {
                                lIPAddressesList.Add(ip.Address.ToString());
                            }
                        }
                    }
                }
            }
            a_pNetworkType.networkIPAddress = lIPAddressesList.ToArray();
            a_pNetworkType.networkMACAddress = lMacAddressList.ToArray();

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Inserts a colon after every two characters of a_szMacAddress, changing it in place
        /// through the ref parameter. An empty string stays empty because the loop never runs.
        /// </summary>
        protected void FixMacAddress(ref string a_szMacAddress)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            int lnOriginalStringLength = a_szMacAddress.Length;
            int lnTotalCouples = lnOriginalStringLength / 2;

            // Each inserted colon makes the string one longer, so the index moves by three per
            // pass. For "001A2B3C4D5E" (12 chars) colons go in at 2, 5, 8, 11 and 14, giving
            // "00:1A:2B:3C:4D:5E"; at i = 17 the length is 17 and the loop stops.
            for (int i = 2; i < a_szMacAddress.Length; i++, i += 2)
            {
                a_szMacAddress = a_szMacAddress.Insert(i, ":");
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Merges adapter names from device manager records with the Description values under
        /// NetworkCards, dropping duplicates, and writes the result to a_InterfacesNames. If the
        /// device manager step fails or the NetworkCards key cannot be opened, a_InterfacesNames is
        /// never assigned and keeps the caller's value.
        /// </summary>
        protected Error GetNetWorkInterfacesNames(ref string[] a_InterfacesNames, deviceType[] a_DeviceManagerObjects)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = null;
            RegistryKey lCurrentKey = null;
            string[] lSubKeyNameArray = null;
            Dictionary<string, string> lTempInterfacesNamesList = new Dictionary<string, string>();
            string lHardwareDescription = null;

            try
            {
                lError = new Error();

                //retrieve network interfaces names from device manager
                lError = GetNetWorkInterfacesNamesFromDeviceManager(lTempInterfacesNamesList, a_DeviceManagerObjects);
                //failure in retrieving names from device manager
                if (!lError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to import network  interfaces names from device manager"));
                }
                else
                {
                    //Get all item in registry for adapters
                    using (lCurrentKey = Registry.LocalMachine.OpenSubKey(NETWORK_CARDS_REGISTRY))
                    {
                        if (lCurrentKey == null)
                        {
                            lError.SetError(Marshal.GetLastWin32Error(), string.Format("Failed to open registry path {0}", NETWORK_CARDS_REGISTRY));
                            Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                        }
                        else
                        {
                            //get all keys
                            lSubKeyNameArray = lCurrentKey.GetSubKeyNames();
                        }
                    }
                    // Null here means the NetworkCards key could not be opened; lError already
                    // holds that failure and the output is left unassigned.
                    if (lSubKeyNameArray != null)
                    {
                        foreach (string lSubKeyName in lSubKeyNameArray)
                        {
                            string lSubKeyFullPath = string.Format("{0}\\{1}", NETWORK_CARDS_REGISTRY, lSubKeyName);
                            using (lCurrentKey = Registry.LocalMachine.OpenSubKey(lSubKeyFullPath))
                            {
                                if (lCurrentKey == null)
                                {
                                    // An adapter subkey that cannot be opened records an error on
                                    // the shared result but does not stop the scan of the other
                                    // adapters.
                                    lError.SetError(Marshal.GetLastWin32Error(), string.Format("Failed to open registry path {0}", lSubKeyFullPath));
                                    Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                                    continue;
                                }
                                //get adapter description
                                lHardwareDescription = (string)lCurrentKey.GetValue("Description", string.Empty);
                                // The dictionary is used as a set of names with the default
                                // case-sensitive comparer, so names that differ only in letter
                                // case both stay.
                                if ((string.IsNullOrEmpty(lHardwareDescription) == false) && (lTempInterfacesNamesList.ContainsKey(lHardwareDescription) == false))
                                {
                                    lTempInterfacesNamesList.Add(lHardwareDescription, lHardwareDescription);
                                }
                            }
                        }
                        //Copy into new array
                        a_InterfacesNames = new string[lTempInterfacesNamesList.Values.Count];
                        lTempInterfacesNamesList.Values.CopyTo(a_InterfacesNames, 0);
                    }
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Adds to a_pTempInterfacesNamesList the friendly name of each device manager record whose
        /// class is "net" and that has a non-empty location and friendly name. A null record array
        /// adds nothing and still returns a new, successful-state Error.
        /// </summary>
        protected Error GetNetWorkInterfacesNamesFromDeviceManager(Dictionary<string, string> a_pTempInterfacesNamesList, deviceType[] a_DeviceManagerObjects)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = null;

            try
            {
                lError = new Error();

                //extract interfaces names form device manager
                if (a_DeviceManagerObjects != null)
                {
                    foreach (deviceType lDeviceManagerObject in a_DeviceManagerObjects)
                    {
                        //class is 'net' >> this is a network interface
                        if (String.IsNullOrEmpty(lDeviceManagerObject.deviceClassName) == false &&
                            lDeviceManagerObject.deviceClassName.ToLower() == "net" &&
                            String.IsNullOrEmpty(lDeviceManagerObject.deviceLocation) == false &&
                            string.IsNullOrEmpty(lDeviceManagerObject.deviceFriendlyName) == false &&
                            a_pTempInterfacesNamesList.ContainsKey(lDeviceManagerObject.deviceFriendlyName) == false)
                        {
                            a_pTempInterfacesNamesList.Add(lDeviceManagerObject.deviceFriendlyName, lDeviceManagerObject.deviceFriendlyName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return lError;
        }


        /// <summary>
        /// Collects the Description values of every installed network component whose setup class
        /// matches a_szClassGroup. a_pnetworkProtocolArray is assigned on every path, even after an
        /// exception, so it is empty or partial rather than null.
        /// </summary>
        protected Error BuildNetworkProtocol(string a_szClassGroup, ref string[] a_pnetworkProtocolArray)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = null;
            List<string> lNetworkProtocolList = new List<string>();
            RegistryKey lCurrentKey = null;
            string[] lNetworkClassNamesArray = null;

            try
            {
                lError = new Error();

                //Get registry key
                using (lCurrentKey = Registry.LocalMachine.OpenSubKey(CLASS_PATH_REGISTRY))
                {
                    if (lCurrentKey == null)
                    {
                        //Failed to open registry key
                        lError.SetError(Marshal.GetLastWin32Error(), string.Format("can not open registry key {0}", CLASS_PATH_REGISTRY));
                        Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                    }
                    else
                    {
                        //get all protocols items from registry
                        foreach (string lSubClassKeyName in lCurrentKey.GetSubKeyNames())
                        {
                            // The reset is needed because ReadSubKeyClass leaves the array
                            // untouched for a class that does not match; without it the previous
                            // class's names would be read again and added twice.
                            lNetworkClassNamesArray = null;
                            // lError is overwritten on each pass, so the returned Error reflects
                            // the last class examined, not any failure earlier in the loop.
                            lError = ReadSubKeyClass(lCurrentKey, lSubClassKeyName, a_szClassGroup, ref lNetworkClassNamesArray);
                            if (!lError.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Can not Get Network sub class list");
                                continue;
                            }
                            if (lNetworkClassNamesArray != null)
                            {
                                lError = ExtractedNetWorkValue(lNetworkProtocolList, lSubClassKeyName, lNetworkClassNamesArray);
                                if (!lError.Success)
                                {
                                    Log4cplus.ERROR_LogMessage("Can not Get Network protocol value");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }

            // Done after the try/catch so that whatever was gathered before an exception is still
            // returned.
            a_pnetworkProtocolArray = lNetworkProtocolList.ToArray();
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }
        /// <summary>
        /// Decides whether one subkey of Control\Class belongs to a_szClassGroup and, if so,
        /// returns the names of the subkeys under the same name in Control\Network. For a
        /// non-matching class it returns a fresh Error and leaves a_pNetworkClassNames unchanged.
        /// </summary>
        protected Error ReadSubKeyClass(RegistryKey a_pClassRoot, string a_pSubClassKeyName, string a_szClassGroup, ref string[] a_pNetworkClassNames)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = null;
            RegistryKey lCurrentKey = null;
            RegistryKey lServiceClassKey = null;
            string lClassType = string.Empty;
            string lxRegistryClassPath = null;
            bool lbIsClassGroup = false;

            lError = new Error();

            using (lCurrentKey = a_pClassRoot.OpenSubKey(a_pSubClassKeyName))
            {
                if (lCurrentKey == null)
                {
                    lError.SetError(Marshal.GetLastWin32Error(), string.Format("Can not open registry key {0}\\{1}", CLASS_PATH_REGISTRY, a_pSubClassKeyName));
                    Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                }
                else
                {
                    //Filter class
                    lClassType = (string)lCurrentKey.GetValue("Class");

                    // ToLower on both sides makes the match case-insensitive, so "nettrans"
                    // matches NetTrans.
                    lbIsClassGroup = !string.IsNullOrEmpty(lClassType) && lClassType.ToLower() == a_szClassGroup.ToLower();
                }
            }

            // The second lookup runs after the Class key has been disposed, because it only needs
            // the subkey name, not the open key.
            if (lbIsClassGroup)
            {
                lxRegistryClassPath = string.Format("{0}\\{1}", NETWORK_CLASS_REGISTRY, a_pSubClassKeyName);
                using (lServiceClassKey = Registry.LocalMachine.OpenSubKey(lxRegistryClassPath))
                {
                    if (lServiceClassKey == null)
                    {
                        lError.SetError(Marshal.GetLastWin32Error(), string.Format("Can not open registry key {0}\\{1}", CLASS_PATH_REGISTRY, a_pSubClassKeyName));
                        Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                    }
                    else
                    {
                        a_pNetworkClassNames = lServiceClassKey.GetSubKeyNames();
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// For each component name, opens Control\Network\a_pSubClassKeyName\name and adds its
        /// Description to a_NetworkProtocolList. Keys that cannot be opened and empty or missing
        /// descriptions are skipped, and no duplicate check is made across calls.
        /// </summary>
        protected Error ExtractedNetWorkValue(List<string> a_NetworkProtocolList, string a_pSubClassKeyName, string[] a_pNetworkClassNames)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = null;
            RegistryKey lCurrentKey = null;
            string lxRegistryClassPath = null;
            string lcurrProtocolName = null;

            lError = new Error();
            foreach (string lClassName in a_pNetworkClassNames)
            {
                lxRegistryClassPath = string.Format("{0}\\{1}\\{2}", NETWORK_CLASS_REGISTRY, a_pSubClassKeyName, lClassName);
                using (lCurrentKey = Registry.LocalMachine.OpenSubKey(lxRegistryClassPath))
                {
                    if (lCurrentKey == null)
                    {
                        // The error is recorded on the returned Error but the remaining components
                        // are still read.
                        lError.SetError(Marshal.GetLastWin32Error(), string.Format("Can not open registry key {0}", lxRegistryClassPath));
                        Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
                        continue;
                    }

                    //get service description
                    lcurrProtocolName = (string)lCurrentKey.GetValue("Description");
                    if (string.IsNullOrEmpty(lcurrProtocolName))
                    {
                        continue;
                    }
                    a_NetworkProtocolList.Add(lcurrProtocolName);
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return lError;
        }

        /// <summary>
        /// Passes the whole networkType to XmlHelper.FixInventorySectionStrings. A null object is
        /// only logged at info level and gives a fresh Error.
        /// </summary>
        public Error CleanControlCharsFromData(networkType a_pInventoryNetwork)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = null;

            try
            {
                lError = new Error();
                if (a_pInventoryNetwork == null)
                {
                    Log4cplus.INFO_LogMessage(string.Format("The network object is empty, no control chars to clean"));
                }
                else
                {
                    lError = XmlHelper.FixInventorySectionStrings<networkType>(a_pInventoryNetwork);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed in Iterative Check For Control Characters in {0}", a_pInventoryNetwork.GetType().ToString()));
                        // The failure is logged and then reset, so a failed check inside the
                        // helper does not show up in the returned Error; only an exception caught
                        // below does.
                        lError.Reset();
                    }
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");

            return lError;
        }

        /// <summary>
        /// Like CleanControlCharsFromData but works only on the tcpip part; a null object or null
        /// tcpip is logged at info level and skipped.
        /// </summary>
        public Error CleanControlCharsFromNetworkTcpipData(networkType a_pInventoryNetwork)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = null;

            try
            {
                lError = new Error();
                if ((a_pInventoryNetwork == null) || (a_pInventoryNetwork.tcpip == null))
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The network object is empty, no control chars to clean"));
                }
                else
                {
                    lError = XmlHelper.FixInventorySectionStrings<networkTCPIPType>(a_pInventoryNetwork.tcpip);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed in Iterative Check For Control Characters in {0}", a_pInventoryNetwork.tcpip.GetType().ToString()));
                        lError.Reset();
                    }
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");

            return lError;
        }

        /// <summary>
        /// Same pattern for the winsock part; a null object or null winsock is logged at info level
        /// and skipped.
        /// </summary>
        public Error CleanControlCharsFromNetworkWinsockData(networkType a_pInventoryNetwork)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = null;

            try
            {
                lError = new Error();
                if ((a_pInventoryNetwork == null) || (a_pInventoryNetwork.winsock == null))
                {
                    Log4cplus.INFO_LogMessage(string.Format("The network winsock object is empty, no control chars to clean"));
                }
                else
                {
                    lError = XmlHelper.FixInventorySectionStrings<winsockType>(a_pInventoryNetwork.winsock);
                    if (!lError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed in Iterative Check For Control Characters in {0}", a_pInventoryNetwork.winsock.GetType().ToString()));
                        lError.Reset();
                    }
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");

            return lError;
        }
        /// <summary>
        /// Runs the helper on each tcpip adapter in turn; a null object, null tcpip, or null or
        /// empty adapter array is logged and skipped.
        /// </summary>
        public Error CleanControlCharsFromNetworTcpipAdapterData(networkType a_pInventoryNetwork)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error lError = null;

            try
            {
                lError = new Error();
                if ((a_pInventoryNetwork == null) || (a_pInventoryNetwork.tcpip == null) || (a_pInventoryNetwork.tcpip.tcpipAdapter == null) || (a_pInventoryNetwork.tcpip.tcpipAdapter.Length == 0))
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The network winsock object is empty, no control chars to clean"));
                }
                else
                {
                    foreach (networkAdapterType lTcpipAdapter in a_pInventoryNetwork.tcpip.tcpipAdapter)
                    {
                        // Each adapter is handled on its own: a failure is logged and reset so the
                        // loop goes on with the next adapter, and an exception ends the loop
                        // through the catch below.
                        lError = XmlHelper.FixInventorySectionStrings<networkAdapterType>(lTcpipAdapter);
                        if (!lError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed in Iterative Check For Control Characters in {0}", lTcpipAdapter.GetType().ToString()));
                            lError.Reset();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lError.SetError(e);
                Log4cplus.ERROR_LogMessage(lError.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");

            return lError;
        }
    }
}
