using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The processes and services parts of the inventory, and their control-character cleaners.
    /// The performance monitoring reads the same process list for its process checks.
    /// </summary>
    class ProccessesInventory
    {
        /// <summary>
        /// The name of each running process, each name once, sorted.
        /// </summary>
        public Error BuildProcessesInventory(ref string[] a_pInventoryProcesses)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            List<string> oNames = new List<string>();
            try
            {
                oError = new Error();
                foreach (Process oProcess in Process.GetProcesses())
                {
                    using (oProcess)
                    {
                        if (!oNames.Contains(oProcess.ProcessName))
                        {
                            oNames.Add(oProcess.ProcessName);
                        }
                    }
                }
                oNames.Sort(StringComparer.OrdinalIgnoreCase);
                a_pInventoryProcesses = oNames.ToArray();
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pInventoryProcesses = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// The names and display names of the services, from the service control manager. When it
        /// cannot be read the Error is set and a_pInventoryServices is null.
        /// </summary>
        public Error BuildServicesInventory(ref servicesType a_pInventoryServices)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            List<string> oNames = new List<string>();
            List<string> oDisplayNames = new List<string>();
            try
            {
                oError = new Error();
                foreach (ServiceController oService in ServiceController.GetServices())
                {
                    using (oService)
                    {
                        oNames.Add(oService.ServiceName);
                        oDisplayNames.Add(oService.DisplayName);
                    }
                }
                a_pInventoryServices = new servicesType();
                a_pInventoryServices.serviceName = oNames.ToArray();
                a_pInventoryServices.serviceDisplayName = oDisplayNames.ToArray();
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pInventoryServices = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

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
