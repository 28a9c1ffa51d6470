using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The printers part of the inventory: its control-character cleaners.
    /// </summary>
    class PrintersInventory
    {
        /// <summary>The string fields of the printers object itself (the default printer).</summary>
        public Error CleanControlCharsFromData(printersType a_pInventoryPrinters)
        {
            return XmlHelper.FixInventorySectionStrings<printersType>(a_pInventoryPrinters);
        }

        /// <summary>The string fields of each printer.</summary>
        public Error CleanControlCharsFromPrintersData(printersType a_pInventoryPrinters)
        {
            return XmlHelper.FixInventorySectionWithArraysStrings<printerType>(a_pInventoryPrinters == null ? null : a_pInventoryPrinters.printer);
        }
    }
}
