using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The device manager part of the inventory: its control-character cleaner.
    /// </summary>
    class DevicesInventory
    {
        /// <summary>The string fields of each device.</summary>
        public Error CleanControlCharsFromData(deviceType[] a_MachineDeviceInformation)
        {
            return XmlHelper.FixInventorySectionWithArraysStrings<deviceType>(a_MachineDeviceInformation);
        }
    }
}
