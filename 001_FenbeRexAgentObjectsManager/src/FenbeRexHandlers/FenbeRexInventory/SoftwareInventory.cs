using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The software part of the inventory: its control-character cleaners.
    /// </summary>
    class SoftwareInventory
    {
        /// <summary>The product names and the other string fields of the software object.</summary>
        public Error CleanControlCharsFromData(softwareType a_pInventorySoftware)
        {
            return XmlHelper.FixInventorySectionStrings<softwareType>(a_pInventorySoftware);
        }

        /// <summary>The string fields of each product detail.</summary>
        public Error CleanControlCharsFromSoftwareProductDetails(softwareType a_pInventorySoftware)
        {
            return XmlHelper.FixInventorySectionWithArraysStrings<softwareProductDetailsType>(a_pInventorySoftware == null ? null : a_pInventorySoftware.softwareProductDetails);
        }
    }
}
