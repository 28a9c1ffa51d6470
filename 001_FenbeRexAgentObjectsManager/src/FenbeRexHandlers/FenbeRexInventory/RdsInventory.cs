using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The RDS part of the inventory: its control-character cleaner.
    /// </summary>
    class RdsInventory
    {
        /// <summary>The string fields of the RDS information.</summary>
        public Error CleanControlCharsFromData(inventoryTypeRdsInformation a_pInventoryRds)
        {
            return XmlHelper.FixInventorySectionStrings<inventoryTypeRdsInformation>(a_pInventoryRds);
        }
    }
}
