using System;
using System.Globalization;
using System.Management;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// Builds the machine part of the inventory: the machine name and time zone, and from WMI
    /// the system manufacturer and model (Win32_ComputerSystem) and the BIOS (Win32_BIOS).
    /// </summary>
    class MachineInventory
    {
        /// <summary>
        /// a_oMachineType always comes back with machineSMBIOS set. When WMI fails the Error is
        /// set and the fields read before the failure are kept.
        /// </summary>
        public Error BuildMachineInventory(ref machineType a_oMachineType)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            try
            {
                oError = new Error();
                a_oMachineType = new machineType();
                a_oMachineType.machineSMBIOS = new smBiosType();
                a_oMachineType.machineName = Environment.MachineName;
                a_oMachineType.machineTimeZone = TimeZoneInfo.Local.StandardName;

                using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementBaseObject oSystem in oSearcher.Get())
                    {
                        a_oMachineType.machineSMBIOS.smbiosSystemManufacturer = Convert.ToString(oSystem["Manufacturer"]).Trim();
                        a_oMachineType.machineSMBIOS.smbiosSystemModel = Convert.ToString(oSystem["Model"]).Trim();
                        break;
                    }
                }
                using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Manufacturer, Name, SerialNumber, SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS"))
                {
                    foreach (ManagementBaseObject oBios in oSearcher.Get())
                    {
                        a_oMachineType.machineSMBIOS.smbiosSystemSerial = Convert.ToString(oBios["SerialNumber"]).Trim();
                        a_oMachineType.machineSMBIOS.smbiosBIOSVendor = Convert.ToString(oBios["Manufacturer"]).Trim();
                        a_oMachineType.machineSMBIOS.smbiosBIOSVersion = Convert.ToString(oBios["SMBIOSBIOSVersion"]).Trim();
                        a_oMachineType.machineBIOSName = Convert.ToString(oBios["Name"]).Trim();
                        if (oBios["ReleaseDate"] != null)
                        {
                            // SMBIOS keeps the BIOS date as mm/dd/yyyy.
                            a_oMachineType.machineSMBIOS.smbiosBIOSDate = ManagementDateTimeConverter.ToDateTime(Convert.ToString(oBios["ReleaseDate"])).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                            a_oMachineType.machineBIOSDate = a_oMachineType.machineSMBIOS.smbiosBIOSDate;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>The string fields of the machine object itself.</summary>
        public Error CleanControlCharsFromMachineTypeData(machineType a_oMachineType)
        {
            return XmlHelper.FixInventorySectionStrings<machineType>(a_oMachineType);
        }

        /// <summary>The string fields of the machine's SMBIOS object.</summary>
        public Error CleanControlCharsFromMachineBiosTypeData(machineType a_oMachineType)
        {
            return XmlHelper.FixInventorySectionStrings<smBiosType>(a_oMachineType == null ? null : a_oMachineType.machineSMBIOS);
        }
    }
}
