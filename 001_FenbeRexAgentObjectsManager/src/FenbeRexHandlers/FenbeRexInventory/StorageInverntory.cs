using System;
using System.Collections.Generic;
using System.Management;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The storage devices part of the inventory: the physical disks from WMI (Win32_DiskDrive);
    /// and its control-character cleaner.
    /// </summary>
    class StorageInverntory
    {
        /// <summary>
        /// When WMI fails the Error is set and a_pInventoryStorage is null.
        /// </summary>
        public Error BuildStorageDeviceInventory(UnmanagedInventoryUtilityWrapper a_oInventoryUtilityWrapper, ref storageDeviceType[] a_pInventoryStorage)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            List<storageDeviceType> oStorageDevices = new List<storageDeviceType>();
            try
            {
                oError = new Error();
                using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT DeviceID, Model, SerialNumber, FirmwareRevision, TotalCylinders, TotalHeads, SectorsPerTrack, Size FROM Win32_DiskDrive"))
                {
                    foreach (ManagementBaseObject oDrive in oSearcher.Get())
                    {
                        storageDeviceType oStorageDevice = new storageDeviceType();
                        oStorageDevice.storageLogicalName = Convert.ToString(oDrive["DeviceID"]);
                        oStorageDevice.storageModelNumber = Convert.ToString(oDrive["Model"]).Trim();
                        oStorageDevice.storageSerialNumber = Convert.ToString(oDrive["SerialNumber"]).Trim();
                        oStorageDevice.storageRevisionNumber = Convert.ToString(oDrive["FirmwareRevision"]).Trim();
                        oStorageDevice.storageCylinders = Convert.ToInt32(oDrive["TotalCylinders"]);
                        oStorageDevice.storageHeads = Convert.ToInt32(oDrive["TotalHeads"]);
                        oStorageDevice.storageSectorsPerTrack = Convert.ToInt32(oDrive["SectorsPerTrack"]);
                        oStorageDevice.storageCapacity = Convert.ToInt64(oDrive["Size"]);
                        oStorageDevices.Add(oStorageDevice);
                    }
                }
                a_pInventoryStorage = oStorageDevices.ToArray();
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pInventoryStorage = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>The string fields of each storage device.</summary>
        public Error CleanControlCharsFromData(storageDeviceType[] a_pInventoryStorage)
        {
            return XmlHelper.FixInventorySectionWithArraysStrings<storageDeviceType>(a_pInventoryStorage);
        }
    }
}
