using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The registry values part of the inventory: its control-character cleaner.
    /// </summary>
    class RegistryValuesInverntory
    {
        /// <summary>The string fields of each registry value.</summary>
        public Error CleanControlCharsFromData(ref registryType[] a_pInventoryRegistry)
        {
            return XmlHelper.FixInventorySectionWithArraysStrings<registryType>(a_pInventoryRegistry);
        }
    }
}
