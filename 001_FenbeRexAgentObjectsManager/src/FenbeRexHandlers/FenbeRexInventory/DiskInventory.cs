using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The disk drives part of the inventory: its control-character cleaner.
    /// </summary>
    class DiskInventory
    {
        /// <summary>The string fields of each disk drive.</summary>
        public Error CleanControlCharsFromData(diskDriveType[] a_pDisks)
        {
            return XmlHelper.FixInventorySectionWithArraysStrings<diskDriveType>(a_pDisks);
        }
    }
}
