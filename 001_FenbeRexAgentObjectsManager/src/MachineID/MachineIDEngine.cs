/*
 * Works out a machine identifier for the agent and keeps it in the shared AgentConfig singleton,
 * where each MachineIdMethod entry holds one candidate value. Init fills every empty entry it
 * recognises: a vendor prefix plus the BIOS serial, the first usable Ethernet MAC address, or a
 * random GUID. If the BIOS value cannot be used, the configured type falls back to macaddress, and
 * if the MAC value cannot be used either, it falls back to random. When Init filled anything, it
 * flushes the config. MachineID and IsMachineIDBaseonMacAddress later read the value back from the
 * entry whose name matches the configured type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Management;


using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using UnmanagedInterface = FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory;
using FenbeRex.AgentObjectsManager.Helpers;
using System.Windows.Forms;

namespace FenbeRex.AgentObjectsManager.MachineID
{
    public class MachineIDEngine : IMachineID
    {
        /// <summary>
        /// Lower-case method names, compared against lower-cased config names in the switch and the
        /// type checks.
        /// </summary>
        protected const string BIOS_MANUFACTURER = "biosmanufacturer";
        protected const string MAC_ADDRESS = "macaddress";
        /// <summary>
        /// Maps an upper-cased SMBIOS manufacturer string to the prefix placed in front of the
        /// serial. A manufacturer string that is not a key makes the BIOS method give an empty id.
        /// </summary>
        protected Dictionary<string, string> m_VendorsDictionary = null;
        /// <summary>
        /// Set at the start of the first Init, before any work is done. A later call therefore does
        /// nothing, even if the first one threw partway through.
        /// </summary>
        protected bool m_bIsBeenInit = false;
        public MachineIDEngine()
        {

            UnmanagedInterface.Log4cplus.DEBUG_LogMessage(string.Format("Enter"));
            m_VendorsDictionary = new Dictionary<string, string>();


            // Keys must be upper case and unique. Lookups upper-case the whole manufacturer string
            // and need an exact match, and Dictionary.Add throws on a duplicate key, which would
            // make construction fail.
            m_VendorsDictionary.Add("DELL COMPUTER CORPORATION", "DELL");
            m_VendorsDictionary.Add("DELL INC.", "DELL");
            m_VendorsDictionary.Add("HEWLETT-PACKARD", "HP");
            m_VendorsDictionary.Add("IBM", "IBM");
            m_VendorsDictionary.Add("LENOVO", "LENOVO");
            m_VendorsDictionary.Add("TOSHIBA", "TOSHIBA");
            m_VendorsDictionary.Add("VMWARE, INC.", "VMware");
            m_VendorsDictionary.Add("HP", "HP");
            m_VendorsDictionary.Add("XEN", "XEN");
            m_VendorsDictionary.Add("FUJITSU", "FUJITSU");
            m_VendorsDictionary.Add("FUJITSU SIEMENS", "FUJITSU SIEMENS");
            m_VendorsDictionary.Add("CISCO SYSTEMS INC", "CISCO");

            UnmanagedInterface.Log4cplus.DEBUG_LogMessage(string.Format("Leave"));


        }
        #region IMachineID Members
        /// <summary>The local id needs no server, so the queue is not used.</summary>
        public eSAEnumerationsError Init(FenbeRex.ZendaNex.IPostToServerMsgQ a_PostToServerMsgQ) { return Init(); }

        /// <summary>
        /// Runs once per instance. Entries that already hold a value are left alone, so an id
        /// stored in the config survives restarts. Failures are logged and turned into fallbacks of
        /// the configured type rather than returned.
        /// </summary>
        public eSAEnumerationsError Init()
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");

            bool bContinue = true;
            eSAEnumerationsError eResult = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig oAgentConfig = null;
            MachineIdConfig oMachineIdConfig = null;
            bool bUpdateConfigNeeded = false;
            bool bResetToMacAddress = false;
            bool bResetToRandom = false;
            string szDebugPrint = string.Empty;
            string szErrorPrint = string.Empty;
            string szWarnPrint = string.Empty;

            try
            {
                if (m_bIsBeenInit == true)
                {
                    UnmanagedInterface.Log4cplus.DEBUG_LogMessage(string.Format("MachineIDEngine all ready been init"));
                }
                else
                {
                    m_bIsBeenInit = true;
                    UnmanagedInterface.Log4cplus.DEBUG_LogMessage(string.Format("Start The init"));
                    oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                    oMachineIdConfig = oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig;
                    // Each empty entry is filled on its own pass. A `continue` inside the switch
                    // moves on to the next entry in this loop.
                    foreach (MachineIdMethod oMachineIdMethod in oMachineIdConfig.m_oHandlerPropertyList)
                    {
                        if (oMachineIdMethod.value == null ||
                            oMachineIdMethod.value == string.Empty)
                        {
                            // Any empty entry triggers a flush at the end, even if no value could
                            // be produced for it.
                            bUpdateConfigNeeded = true;
                            switch (oMachineIdMethod.name.ToLower())
                            {
                                case BIOS_MANUFACTURER:
                                    {
                                        // Failure and an empty result are both handled the same
                                        // way: the entry is cleared and the type is later moved
                                        // from the BIOS method to macaddress.
                                        bContinue = GetManufacturerMachineId(ref oMachineIdMethod.value);
                                        if (bContinue == false)
                                        {
                                            szDebugPrint = string.Format("Error: Failed to get manufacturer machine id");
                                            UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                                            oMachineIdMethod.value = string.Empty;
                                            bResetToMacAddress = true;
                                            continue;
                                        }
                                        // The result is inverted here: true means the manufacturer
                                        // id came back empty, which happens for an unknown vendor
                                        // or a rejected serial.
                                        bContinue = string.IsNullOrEmpty(oMachineIdMethod.value);
                                        if (bContinue == true)
                                        {
                                            szWarnPrint = string.Format("Warning: The System not include any manufacturer machine id");
                                            UnmanagedInterface.Log4cplus.WARN_LogMessage(szWarnPrint);
                                            oMachineIdMethod.value = string.Empty;
                                            bResetToMacAddress = true;
                                            continue;
                                        }
                                        bContinue = true;


                                        break;
                                    }
                                case MAC_ADDRESS:
                                    {
                                        // A call that fails, or one that succeeds with no
                                        // qualifying adapter, leaves the entry empty and marks the
                                        // random fallback.
                                        bContinue = GetMacAddressMachineId(ref oMachineIdMethod.value);
                                        if (bContinue == false)
                                        {
                                            szDebugPrint = string.Format("Error: Failed to get mac address machine id");
                                            UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                                            oMachineIdMethod.value = string.Empty;
                                            bResetToRandom = true;
                                            continue;
                                        }
                                        bContinue = string.IsNullOrEmpty(oMachineIdMethod.value);
                                        if (bContinue == false)
                                        {
                                            continue;
                                        }
                                        szWarnPrint = string.Format("Warning: The System not include compatible mac address");
                                        UnmanagedInterface.Log4cplus.WARN_LogMessage(szWarnPrint);
                                        oMachineIdMethod.value = string.Empty;
                                        bResetToRandom = true;
                                        break;
                                    }
                                // This literal is also the type name written by the MAC fallback
                                // below, so the two must stay equal.
                                case "random":
                                    {
                                        bContinue = GetRandomMachineId(ref oMachineIdMethod.value);
                                        if (bContinue == false)
                                        {
                                            szErrorPrint = string.Format("Error: Failed to generate random machine id");
                                            UnmanagedInterface.Log4cplus.ERROR_LogMessage(szErrorPrint);
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }
                        }
                    }
                    // Applied before the MAC check so that the two fallbacks can chain. For
                    // example, type "biosmanufacturer" with an unusable serial becomes
                    // "macaddress", and then becomes "random" if no MAC address was found.
                    if (bResetToMacAddress == true)
                    {
                        szWarnPrint = string.Format("Warning: The Bios Manufacture serial number not valid replace Machine id to mac address");
                        UnmanagedInterface.Log4cplus.WARN_LogMessage(szWarnPrint);
                        oMachineIdConfig.type = MAC_ADDRESS;
                    }
                    // The random fallback applies only while the type is macaddress. A config
                    // whose type is the BIOS method keeps that type if its own value was fine,
                    // even when the MAC entry failed.
                    if (string.Equals(oMachineIdConfig.type, MAC_ADDRESS, StringComparison.OrdinalIgnoreCase))
                    {
                        if (bResetToRandom == true)
                        {
                            szWarnPrint = string.Format("Warning: The mac address serial number not valid replace Machine id to randrom");
                            UnmanagedInterface.Log4cplus.WARN_LogMessage(szWarnPrint);
                            oMachineIdConfig.type = "random";
                        }
                    }
                    // Writes the filled values and any changed type back, so the next start finds
                    // non-empty entries and does not generate them again.
                    if (bUpdateConfigNeeded == true)
                    {
                        oAgentConfig.FlushConfig();
                    }
                }
            }
            catch (Exception oExecption)
            {
                // GetLastWin32Error is logged with the message but may not relate to the
                // exception.
                szErrorPrint = string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(),
                                                                                                                         oExecption.Message);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(szErrorPrint);
                bContinue = false;
            }


            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return eResult;
        }
        /// <summary>
        /// Returns true with a value such as "DELL-7XK9Q2" when the serial is usable. It returns
        /// true with an empty (or unchanged) output when the serial is missing, the vendor is
        /// unknown or the serial is rejected. It returns false only when building the inventory
        /// fails, when verification fails, or when an exception is thrown.
        /// </summary>
        protected bool GetManufacturerMachineId(ref string a_szManufacturerMachineId)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");

            bool bContinue = true;
            string szDebugPrint = string.Empty;
            string szManufacturerSerialNumber = null;
            int nSubStringIndex = 0;
            bool bIsSerialOk = false;
            machineType oMachineInventoryObject = null;
            MachineInventory oMachineInventory = null;

            try
            {
                oMachineInventory = new MachineInventory();
                bContinue = oMachineInventory.BuildMachineInventory(ref oMachineInventoryObject).Success;
                if (bContinue == false)
                {
                    szDebugPrint = string.Format("Error: Failed to build machine inventory");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                    bContinue = false;
                    goto Exit;
                }
                ControlCharacterDetectAndFix oControlCharacterDetectAndFix = new ControlCharacterDetectAndFix();
                // A failed clean-up of control characters is only logged. The possibly uncleaned
                // inventory is still used.
                bContinue = oControlCharacterDetectAndFix.ValidateAndFixMachineInventoryData(ref oMachineInventoryObject, ref oMachineInventory).Success;
                if (bContinue == false)
                {
                    szDebugPrint = string.Format("Error: Failed to run ValidateAndFixMachineInventoryData function");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                    bContinue = true;
                }
                // The serial comes from the SMBIOS system serial field of the inventory.
                szManufacturerSerialNumber = oMachineInventoryObject.machineSMBIOS.smbiosSystemSerial;
                bContinue = string.IsNullOrEmpty(szManufacturerSerialNumber);
                if (bContinue == true)
                {
                    szDebugPrint = string.Format("Warning: manufacturer bios serial not have value");
                    UnmanagedInterface.Log4cplus.WARN_LogMessage(szDebugPrint);
                    szManufacturerSerialNumber = null;
                    bContinue = true;
                    // Leaves the caller's string untouched and returns true. Init calls this only
                    // for an empty entry, so the result still reads as empty there.
                    goto Exit;
                }
                bContinue = true;
                // Check that the serial number is known brand computer
                bContinue = m_VendorsDictionary.ContainsKey(oMachineInventoryObject.machineSMBIOS.smbiosSystemManufacturer.ToUpper());
                if (bContinue == false)
                {
                    szDebugPrint = string.Format("Warning: The Manufacturer: {0}  unknown use macaddress  as machine id", oMachineInventoryObject.machineSMBIOS.smbiosSystemManufacturer);
                    UnmanagedInterface.Log4cplus.WARN_LogMessage(szDebugPrint);
                    bContinue = true;
                    a_szManufacturerMachineId = string.Empty;
                    goto Exit;
                }

                bContinue = this.VerifySerial(szManufacturerSerialNumber, ref bIsSerialOk);
                if (bContinue == false)
                {
                    szDebugPrint = string.Format("Error: Failed to verify serial: {0}", szManufacturerSerialNumber);
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                    bContinue = false;
                    a_szManufacturerMachineId = string.Empty;
                    goto Exit;
                }
                // A rejected serial is not an error. The method returns true with an empty id so
                // that Init switches to the MAC fallback.
                if (bIsSerialOk == false)
                {
                    szDebugPrint = string.Format("Warning: The Serial number is not Invalid");
                    UnmanagedInterface.Log4cplus.WARN_LogMessage(szDebugPrint);
                    bContinue = true;
                    a_szManufacturerMachineId = string.Empty;
                    goto Exit;
                }
                //Remove the string VMware- from Virtal machine serial number
                nSubStringIndex = szManufacturerSerialNumber.IndexOf("VMware-", 0, StringComparison.OrdinalIgnoreCase);
                // IndexOf returns the position of the first match, and everything up to the end of
                // "VMware-" is dropped. For example, "VMware-56 4d 1a" becomes "56 4d 1a".
                if (nSubStringIndex != -1)
                {
                    //Skip the Index of search string VMware-
                    szManufacturerSerialNumber = szManufacturerSerialNumber.Substring(nSubStringIndex + "VMware-".Length);
                }
                // Joins the short vendor name and the serial with a dash. For example,
                // manufacturer "VMware, Inc." and the stripped serial above give "VMware-56 4d
                // 1a".
                a_szManufacturerMachineId = string.Format("{0}-{1}", m_VendorsDictionary[oMachineInventoryObject.machineSMBIOS.smbiosSystemManufacturer.ToUpper()], szManufacturerSerialNumber);
            }

            catch (Exception oExecption)
            {
                szDebugPrint = string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(),
                                                                                                                          oExecption.Message);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                bContinue = false;
                a_szManufacturerMachineId = string.Empty;
            }

        // Both the early exits and the normal path log here and return bContinue.
        Exit:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return bContinue;
        }
        /// <summary>
        /// Sets a_bIsSerialValid to true first and clears it for any rejected serial. The return
        /// value reports only whether the check itself ran, and it is false only after an
        /// exception.
        /// </summary>
        protected bool VerifySerial(string a_szbiosSerial, ref bool a_bIsSerialValid)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            bool bContinue = true;
            // Matched as substrings without regard to case, so any serial containing "dell" or
            // "1234" is rejected, for example "ABC1234X".
            string[] arrIlegalSerial = { "DELL", "1234" };
            Dictionary<char, char> dicUniqeCharacter = null;
            int nSubStringIndex = 0;
            string szDebugPrint = null;
            a_bIsSerialValid = true;
            // A null serial throws inside this block and ends up as invalid with a false return.
            try
            {
                //If lenth Of serial is not long enouph
                if (a_szbiosSerial.Length < 5)
                {
                    // A serial shorter than 5 characters is rejected at once. For example, "A1B2"
                    // has length 4.
                    szDebugPrint = string.Format("Warning: The Serial: {0}  is to short", a_szbiosSerial);
                    UnmanagedInterface.Log4cplus.WARN_LogMessage(szDebugPrint);
                    a_bIsSerialValid = false;
                    goto Exit;
                }
                //Check is serial is on the array of ilegial serial numbers
                foreach (string szIlegalSerial in arrIlegalSerial)
                {
                    // A match only marks the serial invalid and leaves the loop. The
                    // distinct-character check still runs afterwards, and it can only mark the
                    // serial invalid again.
                    nSubStringIndex = a_szbiosSerial.ToLower().IndexOf(szIlegalSerial.ToLower());
                    if (nSubStringIndex != -1)
                    {
                        szDebugPrint = string.Format("Warning: The serial values {0} , is nvalid", a_szbiosSerial);
                        UnmanagedInterface.Log4cplus.WARN_LogMessage(szDebugPrint);
                        a_bIsSerialValid = false;
                        break;
                    }
                }

                // The dictionary is used as a set of the characters seen.
                dicUniqeCharacter = new Dictionary<char, char>();
                // Check if all characters in serial are the same
                foreach (char chNumber in a_szbiosSerial)
                {
                    bContinue = dicUniqeCharacter.ContainsKey(chNumber);
                    if (bContinue == false)
                    {
                        dicUniqeCharacter.Add(chNumber, chNumber);
                        bContinue = true;
                    }
                }
                // Fewer than 2 distinct characters means every character is the same. For example,
                // "000000" gives a count of 1 and is rejected, while "7XK9Q2" gives 6 and passes.
                if (dicUniqeCharacter.Count < 2)
                {
                    szDebugPrint = string.Format("Warning: The serial values {0} , is not unique", a_szbiosSerial);
                    UnmanagedInterface.Log4cplus.WARN_LogMessage(szDebugPrint);
                    a_bIsSerialValid = false;
                    goto Exit;
                }
            }
            catch (Exception oExecption)
            {
                szDebugPrint = string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(),
                                                                                                                          oExecption.Message);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                a_bIsSerialValid = false;
                bContinue = false;
            }
        Exit:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return bContinue;
        }
        /// <summary>
        /// The output is cleared first, so a success with no qualifying adapter returns true with
        /// an empty string. Init treats that as the trigger for the random fallback.
        /// </summary>
        protected bool GetMacAddressMachineId(ref string a_szMacAddress)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            bool bContinue = true;
            networkType oNetworkInventoryData = null;
            a_szMacAddress = string.Empty;
            int nSubStringIndex = 0;
            string szDebugPrint = null;

            NetworkInventory oNetworkInventory = null;


            UnmanagedInventoryUtilityWrapper oUnmanagedInventoryUtilityWrapper = null;

            try
            {
                oNetworkInventory = new NetworkInventory();

                oUnmanagedInventoryUtilityWrapper = CSingleton<UnmanagedInventoryUtilityWrapper>.CreateInstance();
                // A failed build, or missing network data, TCP/IP data or adapter list, all count
                // as failure and return false.
                bContinue = oNetworkInventory.BuildNetworkInventory(oUnmanagedInventoryUtilityWrapper, null, ref oNetworkInventoryData).Success;
                if (bContinue == false ||
                    oNetworkInventoryData == null ||
                    oNetworkInventoryData.tcpip == null ||
                    oNetworkInventoryData.tcpip.tcpipAdapter == null)
                {
                    szDebugPrint = string.Format("Error: Failed to get network inventory");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                    bContinue = false;
                    goto Exit;
                }
                // Takes the first adapter in list order that is Ethernet, whose name does not
                // contain "vmware" in any case, and that has an address. Later adapters are not
                // looked at.
                foreach (networkAdapterType oNetworkAdapter in oNetworkInventoryData.tcpip.tcpipAdapter)
                {

                    if (oNetworkAdapter.netAdapterType == networkAdapterTypeNetAdapterType.Ethernet)
                    {
                        nSubStringIndex = oNetworkAdapter.netAdapterName.ToLower().IndexOf("VMware".ToLower());
                        if (nSubStringIndex == -1)
                        {
                            bContinue = string.IsNullOrEmpty(oNetworkAdapter.netAdapterAddress);
                            if (bContinue == false)
                            {
                                bContinue = true;
                                a_szMacAddress = oNetworkAdapter.netAdapterAddress;
                                // Colons become dashes, for example "00:1A:2B:3C:4D:5E" becomes
                                // "00-1A-2B-3C-4D-5E". This matches the "-" separator used in
                                // IsMachineIDBaseonMacAddress.
                                a_szMacAddress = a_szMacAddress.Replace(":", "-");

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception oExecption)
            {
                szDebugPrint = string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(),
                                                                                                                          oExecption.Message);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                bContinue = false;
            }
        Exit:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return bContinue;
        }
        protected bool GetRandomMachineId(ref string a_szGuidString)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            bool bContinue = true;
            try
            {
                // Generating a random machine ID
                Guid oMachineId = Guid.NewGuid();
                // Removing the dashes from the default GUID format and upper-casing it gives 32
                // upper-case hexadecimal characters.
                string szGuidString = oMachineId.ToString().Replace("-", null).ToUpper();
                a_szGuidString = szGuidString;
            }
            catch (Exception oExecption)
            {
                string szDebugPrint = string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(),
                                                                                                                          oExecption.Message);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                bContinue = false;
            }

            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            return bContinue;

        }
        /// <summary>
        /// Reads the config each time it is called. It returns the value of the first entry whose
        /// name equals the configured type, ignoring case, or an empty string if no entry matches.
        /// </summary>
        public string MachineID
        {
            get
            {
                AgentConfig oAgentConfig = null;
                MachineIdConfig oMachineIdConfig = null;
                string szMachineId = string.Empty;

                UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
                oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                oMachineIdConfig = oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig;
                foreach (MachineIdMethod oMachineIdMethod in oMachineIdConfig.m_oHandlerPropertyList)
                {
                    if (oMachineIdMethod.name.ToLower() == oMachineIdConfig.type.ToLower())
                    {
                        // The value may be empty or null if Init has not filled this entry.
                        szMachineId = oMachineIdMethod.value;
                        break;
                    }
                }

                UnmanagedInterface.Log4cplus.DEBUG_LogMessage(string.Format("MachineID {0}", szMachineId));

                UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

                return szMachineId;
            }

        }
        /// <summary>
        /// The out flag is true only when the configured type is macaddress and the stored id
        /// passes the MAC address format check with "-" as separator. The return value is false
        /// only when that check fails to run or an exception is thrown.
        /// </summary>
        public bool IsMachineIDBaseonMacAddress(ref bool a_bMachineIDIsMacAddress)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");

            bool bContinue = true;
            string szDebugPrint = null;
            string szInfoPrint = null;
            AgentConfig oAgentConfig = null;
            MachineIdConfig oMachineIdConfig = null;
            string szMachineId = null;
            ManagedToolLib oManagedToolLib = null;

            try
            {
                a_bMachineIDIsMacAddress = false;
                oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                oMachineIdConfig = oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig;
                // Any other type, including random after a fallback, reports false without looking
                // at the stored value.
                if (oMachineIdConfig.type.ToLower() != MAC_ADDRESS)
                {
                    a_bMachineIDIsMacAddress = false;
                    goto Exit;
                }
                oManagedToolLib = new ManagedToolLib();
                szMachineId = MachineID;
                // Reads the id through the MachineID property, so it uses the same type-to-entry
                // lookup.
                bContinue = oManagedToolLib.VerifyStringAsMacAddress(szMachineId, "-", ref a_bMachineIDIsMacAddress);
                if (bContinue == false)
                {
                    szDebugPrint = string.Format("Error: Failed to verify string as mac address {0}, set that the machine id is not type", szMachineId);
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szDebugPrint);
                    a_bMachineIDIsMacAddress = false;
                    goto Exit;
                }
                // Logged whenever the check ran, whether or not the id matched the format.
                szInfoPrint = string.Format("Info: The machine id is base on mac address type with {0} separates", "-");
                UnmanagedInterface.Log4cplus.INFO_LogMessage(szInfoPrint);
            }
            catch (Exception oExecption)
            {
                string szErrorPrint = string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(),
                                                                                                                          oExecption.Message);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(szErrorPrint);
                bContinue = false;
            }
        Exit:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            return bContinue;
        }

        #endregion
    }

}
