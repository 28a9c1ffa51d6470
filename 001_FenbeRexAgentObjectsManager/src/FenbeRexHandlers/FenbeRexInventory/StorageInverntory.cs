using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The storage devices part of the inventory: its control-character cleaner.
    /// </summary>
    class StorageInverntory
    {
        /// <summary>The string fields of each storage device.</summary>
        public Error CleanControlCharsFromData(storageDeviceType[] a_pInventoryStorage)
        {
            return XmlHelper.FixInventorySectionWithArraysStrings<storageDeviceType>(a_pInventoryStorage);
        }
    }
}
