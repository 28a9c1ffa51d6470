using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The disk drives part of the inventory: one entry per ready drive, and its control-character
    /// cleaner. The performance monitoring reads the same list for its disk usage.
    /// </summary>
    class DiskInventory
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        protected static extern bool GetDiskFreeSpace(string lpRootPathName, out uint lpSectorsPerCluster, out uint lpBytesPerSector, out uint lpNumberOfFreeClusters, out uint lpTotalNumberOfClusters);

        /// <summary>
        /// Name, type ("Fixed", "Removable", "CDRom", "Network" ...), label, file system, capacity
        /// and free space of each ready drive, and its cluster layout from the system. When the
        /// cluster layout cannot be read those fields stay 0 and the drive is still listed.
        /// </summary>
        public Error GetDiskInventory(UnmanagedInventoryUtilityWrapper a_oInventoryUtilityWrapper, ref diskDriveType[] a_pDisks)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            List<diskDriveType> oDisks = new List<diskDriveType>();
            try
            {
                oError = new Error();
                foreach (DriveInfo oDrive in DriveInfo.GetDrives())
                {
                    if (!oDrive.IsReady)
                    {
                        continue;
                    }
                    diskDriveType oDisk = new diskDriveType();
                    oDisk.diskName = oDrive.Name;
                    oDisk.diskType = oDrive.DriveType.ToString();
                    oDisk.diskVolumeLabel = oDrive.VolumeLabel;
                    oDisk.diskSystem = oDrive.DriveFormat;
                    oDisk.diskCapacity = oDrive.TotalSize;
                    oDisk.diskFreeSpace = oDrive.TotalFreeSpace;
                    try
                    {
                        uint uSectorsPerCluster, uBytesPerSector, uFreeClusters, uTotalClusters;
                        if (GetDiskFreeSpace(oDrive.RootDirectory.FullName, out uSectorsPerCluster, out uBytesPerSector, out uFreeClusters, out uTotalClusters))
                        {
                            oDisk.diskSectorsPerCluster = (int)uSectorsPerCluster;
                            oDisk.diskBytesPerSector = (int)uBytesPerSector;
                            oDisk.diskFreeClusters = (int)uFreeClusters;
                            oDisk.diskTotalClusters = (int)uTotalClusters;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Warning: The cluster layout of {0} is not available: {1}", oDrive.Name, ex.Message));
                    }
                    oDisks.Add(oDisk);
                }
                a_pDisks = oDisks.ToArray();
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pDisks = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>The string fields of each disk drive.</summary>
        public Error CleanControlCharsFromData(diskDriveType[] a_pDisks)
        {
            return XmlHelper.FixInventorySectionWithArraysStrings<diskDriveType>(a_pDisks);
        }
    }
}
