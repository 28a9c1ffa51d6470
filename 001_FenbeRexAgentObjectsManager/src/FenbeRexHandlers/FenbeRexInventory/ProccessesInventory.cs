using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The processes and services parts of the inventory: their control-character cleaners.
    /// </summary>
    class ProccessesInventory
    {
        /// <summary>The service names and display names.</summary>
        public Error CleanControlCharsFromServicesInventoryData(servicesType a_pInventoryServices)
        {
            return XmlHelper.FixInventorySectionStrings<servicesType>(a_pInventoryServices);
        }

        /// <summary>Each process name, cleaned in place.</summary>
        public Error CleanControlCharsFromProcessesInventoryData(ref string[] a_pInventoryProcesses)
        {
            return StringManipulation.CheckForStringControlCharactersUsingStringArray(a_pInventoryProcesses, typeof(string[]).ToString(), "processes");
        }
    }
}
