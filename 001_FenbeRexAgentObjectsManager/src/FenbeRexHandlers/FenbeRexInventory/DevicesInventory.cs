using System;
using System.Collections.Generic;
using System.Management;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The device manager part of the inventory: the devices and their drivers from WMI
    /// (Win32_PnPSignedDriver); and its control-character cleaner. The network part takes its adapter
    /// names from the devices of class "Net".
    /// </summary>
    class DevicesInventory
    {
        /// <summary>
        /// When WMI fails the Error is set and a_MachineDeviceInformation is null.
        /// </summary>
        public Error BuildDevicesInventory(machineType a_oMachine, ref deviceType[] a_MachineDeviceInformation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            List<deviceType> oDevices = new List<deviceType>();
            try
            {
                oError = new Error();
                // One device per signed-driver row; property names must match the SELECT list.
                using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT DeviceClass, ClassGuid, FriendlyName, Description, Manufacturer, Location, HardWareID, DeviceID, InfName, DriverDate, DriverVersion, DriverProviderName FROM Win32_PnPSignedDriver"))
                {
                    foreach (ManagementBaseObject oDriver in oSearcher.Get())
                    {
                        deviceType oDevice = new deviceType();
                        // Convert.ToString turns a missing (null) property into an empty string,
                        // so fields are never null. DriverDate stays in WMI's datetime text form.
                        oDevice.deviceClassName = Convert.ToString(oDriver["DeviceClass"]);
                        oDevice.deviceGUID = Convert.ToString(oDriver["ClassGuid"]);
                        oDevice.deviceFriendlyName = Convert.ToString(oDriver["FriendlyName"]);
                        oDevice.deviceDescription = Convert.ToString(oDriver["Description"]);
                        oDevice.deviceManufacturer = Convert.ToString(oDriver["Manufacturer"]);
                        oDevice.deviceLocation = Convert.ToString(oDriver["Location"]);
                        oDevice.deviceHardwareID = Convert.ToString(oDriver["HardWareID"]);
                        oDevice.deviceDeviceParam = Convert.ToString(oDriver["DeviceID"]);
                        oDevice.deviceDriver = Convert.ToString(oDriver["InfName"]);
                        oDevice.deviceDriverDate = Convert.ToString(oDriver["DriverDate"]);
                        oDevice.deviceDriverVersion = Convert.ToString(oDriver["DriverVersion"]);
                        oDevice.deviceDriverProvider = Convert.ToString(oDriver["DriverProviderName"]);
                        oDevices.Add(oDevice);
                    }
                }
                // Assigned only after the whole enumeration. An exception midway drops the rows
                // read so far and sets null.
                a_MachineDeviceInformation = oDevices.ToArray();
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_MachineDeviceInformation = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            // A non-null Error comes back on success too; callers read its state rather than test
            // for null.
            return oError;
        }

        /// <summary>The string fields of each device.</summary>
        public Error CleanControlCharsFromData(deviceType[] a_MachineDeviceInformation)
        {
            return XmlHelper.FixInventorySectionWithArraysStrings<deviceType>(a_MachineDeviceInformation);
        }
    }
}
