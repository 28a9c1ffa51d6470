using System;
using Microsoft.VisualBasic.Devices;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The memory part of the inventory, also sampled by the performance monitoring for its free
    /// memory and memory ratio: physical and virtual memory, total and free, the load and the page
    /// size, as the framework reports them.
    /// </summary>
    class MemoryInventory
    {
        /// <summary>
        /// memoryLoad is the percentage of physical memory in use.
        /// </summary>
        public Error BuildMemoryInventory(ref memoryType a_pInventoryMemory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            try
            {
                oError = new Error();
                ComputerInfo oComputerInfo = new ComputerInfo();
                memoryType oMemory = new memoryType();
                oMemory.memoryPhysicalTotal = (long)oComputerInfo.TotalPhysicalMemory;
                oMemory.memoryPhysicalFree = (long)oComputerInfo.AvailablePhysicalMemory;
                oMemory.memoryVirtualTotal = (long)oComputerInfo.TotalVirtualMemory;
                oMemory.memoryVirtualFree = (long)oComputerInfo.AvailableVirtualMemory;
                oMemory.memoryPageSize = Environment.SystemPageSize;
                if (oMemory.memoryPhysicalTotal > 0)
                {
                    oMemory.memoryLoad = (int)(100 * (oMemory.memoryPhysicalTotal - oMemory.memoryPhysicalFree) / oMemory.memoryPhysicalTotal);
                }
                a_pInventoryMemory = oMemory;
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pInventoryMemory = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }
    }
}
