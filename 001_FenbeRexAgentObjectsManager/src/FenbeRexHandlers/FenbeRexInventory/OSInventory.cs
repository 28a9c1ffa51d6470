using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The operating system part of the inventory: its control-character cleaners.
    /// </summary>
    class OSInventory
    {
        /// <summary>The string fields of the operating system object itself.</summary>
        public Error CleanControlCharsFromData(operatingSystemType a_pInventoryOperatingSystem)
        {
            return XmlHelper.FixInventorySectionStrings<operatingSystemType>(a_pInventoryOperatingSystem);
        }

        /// <summary>The string fields of its internet settings.</summary>
        public Error CleanControlCharsOperatingSystemInternet(operatingSystemType a_pInventoryOperatingSystem)
        {
            return XmlHelper.FixInventorySectionStrings<osInternetType>(a_pInventoryOperatingSystem == null ? null : a_pInventoryOperatingSystem.osInternet);
        }

        /// <summary>The string fields of its NT specific settings.</summary>
        public Error CleanControlCharsOperatingSystemNTSpecific(operatingSystemType a_pInventoryOperatingSystem)
        {
            return XmlHelper.FixInventorySectionStrings<osNTSpecificType>(a_pInventoryOperatingSystem == null ? null : a_pInventoryOperatingSystem.osNTSpecific);
        }
    }
}
