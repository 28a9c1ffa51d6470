/*
 * Checks that each part of a machine inventory can be serialized to XML, and strips control
 * characters from any part that cannot. Every ValidateAndFix method follows the same order. First
 * it test-serializes the data with XmlCorrectnessDumpToFileIncaseFail. On failure it runs one or
 * more cleaning calls on the matching inventory handler, then serializes again to confirm the
 * result. If any step fails or throws, the method sets the caller's ref data variable to null, so
 * the caller is left with either data that serialized or nothing. The returned Error holds the
 * result of the last step that ran.
 */
using System;
using System.Linq;

using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory;
using FenbeRex.AgentObjectsManager.Handlers.Inventory;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using IO = System.IO;

namespace FenbeRex.AgentObjectsManager.Helpers
{
    /// <summary>
    /// Holds no fields, so every method works only on its arguments and an instance carries no
    /// state between calls. Each public ValidateAndFix method pairs one inventory data object with
    /// the handler that knows how to clean it.
    /// </summary>
    class ControlCharacterDetectAndFix
    {
        #region Common Section
        /// <summary>
        /// Validates the machine section. When the first serialization fails, it cleans the machine
        /// fields and then the BIOS fields, in that order, and serializes again. Any failure along
        /// the way leaves a_oMachineType null for the caller. l_pMachineInventory is passed by ref,
        /// but this method only calls into it and never reassigns it.
        /// </summary>
        public Error ValidateAndFixMachineInventoryData(ref machineType a_oMachineType, ref MachineInventory l_pMachineInventory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // Declared outside the try so the catch block and the final return can both reach it.
            Error l_pError = null;
            try
            {
                // Giving l_pError an instance before any other work means the catch block has an
                // Error to record into if a later statement throws. The next line replaces it with
                // the helper's result.
                l_pError = new Error();
                // On success the data is returned unchanged and no cleaning runs. On failure the
                // helper may also have written a JSON dump of the data before cleaning, depending
                // on the configured log level.
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_oMachineType);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(machineType)));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(machineType)));
                    // Cleaning runs only after the first serialization has failed. Data that
                    // already serializes is never touched.
                    l_pError = l_pMachineInventory.CleanControlCharsFromMachineTypeData(a_oMachineType);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(machineType)));
                        // Nulling the ref parameter is how the caller learns this section is
                        // unusable. Callers that keep using the returned value must allow for
                        // null.
                        a_oMachineType = null;
                    }
                    else
                    {
                        // The BIOS cleanup runs only if the machine-level cleanup succeeded. The
                        // chained else branches stop at the first failing step, so later steps
                        // never see data from a failed step.
                        l_pError = l_pMachineInventory.CleanControlCharsFromMachineBiosTypeData(a_oMachineType);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from CleanControlCharsFromMachineBiosTypeData type{0}", typeof(smBiosType)));
                            a_oMachineType = null;
                        }
                        else
                        {
                            // Serializing again confirms that the cleanup was enough. The object
                            // passed here is the same reference the cleaners received, so only
                            // changes they made to that object itself are checked. If this check
                            // fails and dumping is enabled, it rewrites the same dump file name,
                            // overwriting the earlier dump of the data before cleaning.
                            l_pError = XmlCorrectnessDumpToFileIncaseFail(a_oMachineType);
                            if (!l_pError.Success)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(machineType)));
                                a_oMachineType = null;
                            }
                        }
                    }
                }
            }
            catch (Exception l_oException)
            {
                // Any exception from the steps above lands here. The error records the exception
                // and the data is discarded, matching what the explicit failure branches do.
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_oMachineType = null;

            }
            // Reached on every path, including after an exception, because the catch block does
            // not rethrow.
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the CPU section. It uses a single cleaning call, CleanControlCharsFromData,
        /// between the two serialization checks. On a failed cleanup, a failed recheck or an
        /// exception, a_pInventoryCpu becomes null.
        /// </summary>
        public Error ValidateAndFixCpuInventoryData(ref cpuType a_pInventoryCpu, ref CpuInventory a_pCpu)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryCpu);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(cpuType)));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(cpuType)));
                    // The CPU object is passed by value of the reference. Cleaning must change the
                    // object in place for the recheck below to see any difference.
                    l_pError = a_pCpu.CleanControlCharsFromData(a_pInventoryCpu);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(cpuType)));
                        a_pInventoryCpu = null;
                    }
                    else
                    {
                        // This is the only point after cleaning where success is decided. A
                        // Success result here leaves the cleaned a_pInventoryCpu in the caller's
                        // variable.
                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryCpu);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(cpuType)));
                            a_pInventoryCpu = null;
                        }
                    }
                }
            }
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryCpu = null;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the registry values array. Unlike most sections, it hands the array to the
        /// cleaner by ref, so the cleaner may replace the whole array instead of only editing its
        /// elements.
        /// </summary>
        public Error ValidateAndFixRegistryInventoryData(ref registryType[] a_pInventoryRegistry, ref RegistryValuesInverntory a_pRegistryValuesInverntory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryRegistry);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(registryType[])));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(registryType[])));
                    // Because the array goes by ref, a_pInventoryRegistry may point to a different
                    // array after this call. The recheck and the caller both see that replacement.
                    l_pError = a_pRegistryValuesInverntory.CleanControlCharsFromData(ref a_pInventoryRegistry);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(registryType[])));
                        a_pInventoryRegistry = null;
                    }
                    else
                    {
                        // Serializes whatever array the cleaner left in a_pInventoryRegistry,
                        // which is not necessarily the one originally passed in.
                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryRegistry);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(registryType[])));
                            a_pInventoryRegistry = null;
                        }
                    }
                }
            }
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryRegistry = null;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the display section with one cleaning call between the two checks. Note the
        /// handler type name as spelled, DisplayInventorey.
        /// </summary>
        public Error ValidateAndFixDisplayInventoryData(ref displayType a_pInventoryDisplay, ref DisplayInventorey a_pDisplayInventorey)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryDisplay);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("Info: The inventory type {0} is serializable", typeof(displayType)));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(displayType)));
                    // The display object is not passed by ref, so the cleaner can only edit its
                    // contents. The caller's reference changes only when this method sets it to
                    // null.
                    l_pError = a_pDisplayInventorey.CleanControlCharsFromData(a_pInventoryDisplay);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(displayType)));
                        a_pInventoryDisplay = null;
                    }
                    else
                    {
                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryDisplay);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(displayType)));
                            a_pInventoryDisplay = null;
                        }
                    }
                }
            }
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryDisplay = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the software section. On the first serialization failure it cleans the general
        /// software data and then the product detail entries, in that order, before rechecking.
        /// </summary>
        public Error ValidateAndFixSoftwareInventoryData(ref softwareType a_pInventorySoftware, ref SoftwareInventory a_pSoftwareInventory)
        {
            // The Error variable is declared before the Enter log line here, unlike in the sibling
            // methods. Both still run before the try, so behaviour is the same.
            Error l_pError = null;
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventorySoftware);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(softwareType)));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(softwareType)));
                    l_pError = a_pSoftwareInventory.CleanControlCharsFromData(a_pInventorySoftware);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(softwareType)));
                        a_pInventorySoftware = null;
                    }
                    else
                    {
                        // The product details cleanup runs only after the general cleanup reports
                        // success. If it fails, the whole software section is dropped, not just
                        // the product details.
                        l_pError = a_pSoftwareInventory.CleanControlCharsFromSoftwareProductDetails(a_pInventorySoftware);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(softwareProductDetailsType[])));
                            a_pInventorySoftware = null;
                        }
                        else
                        {
                            l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventorySoftware);
                            if (!l_pError.Success)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(softwareType)));
                                a_pInventorySoftware = null;
                            }
                        }
                    }
                }
            }
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventorySoftware = null;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the devices array with one cleaning call. The array itself is passed to the
        /// cleaner without ref, so only its elements can be changed by that call.
        /// </summary>
        public Error ValidateAndFixDevicesInventoryData(ref deviceType[] a_MachineDeviceInformation, ref DevicesInventory a_pDevicesInventory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
               
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_MachineDeviceInformation);

                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(deviceType[])));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(deviceType[])));
                   // Cleaning edits the existing deviceType elements. The recheck below serializes
                   // the same array instance.
                   l_pError = a_pDevicesInventory.CleanControlCharsFromData(a_MachineDeviceInformation);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(deviceType[])));
                        a_MachineDeviceInformation = null;
                    }
                    else
                    {
                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_MachineDeviceInformation);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(deviceType[])));
                            a_MachineDeviceInformation = null;
                        }
                    }
                }
            }
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_MachineDeviceInformation = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the disk drive array. Its flow matches the devices method: check, one cleaning
        /// call, recheck, and null on any failure.
        /// </summary>
        public Error ValidateAndFixDiskInventoryData(ref diskDriveType[] a_pDisks, ref DiskInventory a_pDiskInventory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pDisks);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(diskDriveType[])));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(diskDriveType[])));
                    // Only reached after the first serialization failed. A failed Success here
                    // drops the whole disk array, not just the bad entries.
                    l_pError = a_pDiskInventory.CleanControlCharsFromData(a_pDisks);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(diskDriveType[])));
                        a_pDisks = null;
                    }
                    else
                    {
                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pDisks);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(diskDriveType[])));
                            a_pDisks = null;
                        }
                    }
                }
            }
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pDisks = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the network section, which has the longest cleaning chain: general data,
        /// TCP/IP data, TCP/IP adapter data, then Winsock data, each only if the previous one
        /// succeeded. Only after all four succeed is the section serialized again.
        /// </summary>
        public Error ValidateAndFixNetworkInventoryData(ref networkType a_pInventoryNetwork, ref NetworkInventory l_pNetworkInventory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryNetwork);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(networkType)));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(networkType)));
                    // First cleaning stage for the network object. A failure here skips the
                    // remaining three stages and nulls a_pInventoryNetwork.
                    l_pError = l_pNetworkInventory.CleanControlCharsFromData(a_pInventoryNetwork);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(networkType)));
                        a_pInventoryNetwork = null;
                    }
                        else
                        {
                            // Second stage, for the TCP/IP part. It is only reached when the
                            // general cleanup returned Success.
                            l_pError = l_pNetworkInventory.CleanControlCharsFromNetworkTcpipData(a_pInventoryNetwork);
                            if (!l_pError.Success)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type {0}", typeof(networkTCPIPType)));
                                a_pInventoryNetwork = null;
                            }
                            else
                            {
                                // Third stage, for the TCP/IP adapter data. The method name is
                                // called as spelled on the handler.
                                l_pError = l_pNetworkInventory.CleanControlCharsFromNetworTcpipAdapterData(a_pInventoryNetwork);
                                if (!l_pError.Success)
                                {
                                    Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type {0}", typeof(networkAdapterType)));
                                    a_pInventoryNetwork = null;
                                }
                                else
                                {
                                    // Fourth and last cleaning stage, for the Winsock data, before
                                    // the confirming serialization.
                                    l_pError = l_pNetworkInventory.CleanControlCharsFromNetworkWinsockData(a_pInventoryNetwork);
                                    if (!l_pError.Success)
                                    {
                                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type {0}", typeof(winsockType)));
                                        a_pInventoryNetwork = null;
                                    }
                                    else
                                    {
                                        // Runs only when all four cleaning stages succeeded. If
                                        // this check fails, the section is still discarded even
                                        // though every cleaner reported success.
                                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryNetwork);
                                        if (!l_pError.Success)
                                        {
                                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(networkType)));
                                            a_pInventoryNetwork = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryNetwork = null;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the operating system section. It cleans the general data, then the internet
        /// settings, then the NT-specific data, each gated on the previous step succeeding, before
        /// serializing again.
        /// </summary>
        public Error ValidateAndFixOperatingSystemInventoryData(ref operatingSystemType a_pInventoryOperatingSystem, ref OSInventory l_pOSInventory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryOperatingSystem);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(operatingSystemType)));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(operatingSystemType)));
                    // First cleaning stage. A failure here skips the internet and NT-specific
                    // stages and nulls the OS data.
                    l_pError = l_pOSInventory.CleanControlCharsFromData(a_pInventoryOperatingSystem);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(operatingSystemType)));
                        a_pInventoryOperatingSystem = null;
                    }
                    else
                    {
                        // Second stage. It is only reached after CleanControlCharsFromData
                        // reported Success.
                        l_pError = l_pOSInventory.CleanControlCharsOperatingSystemInternet(a_pInventoryOperatingSystem);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(osInternetType)));
                            a_pInventoryOperatingSystem = null;
                        }
                        else
                        {
                            // Third stage. After it succeeds, the confirming serialization decides
                            // whether the OS data is kept.
                            l_pError = l_pOSInventory.CleanControlCharsOperatingSystemNTSpecific(a_pInventoryOperatingSystem);
                            if (!l_pError.Success)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(osNTSpecificType)));
                                a_pInventoryOperatingSystem = null;
                            }
                            else
                            {
                                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryOperatingSystem);
                                if (!l_pError.Success)
                                {
                                    Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(operatingSystemType)));
                                    a_pInventoryOperatingSystem = null;
                                }
                            }
                        }
                    }
                }
            }
             
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryOperatingSystem = null;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the printers section. It cleans the container data first, then the individual
        /// printer data, before rechecking.
        /// </summary>
        public Error ValidateAndFixPrintersInventoryData(ref printersType a_pInventoryPrinters, ref PrintersInventory l_pPrintersInventory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryPrinters);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(printersType)));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The inventory type {0} is not serializable, try to clean control chars from data", typeof(printersType)));
                    l_pError = l_pPrintersInventory.CleanControlCharsFromData(a_pInventoryPrinters);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(printersType)));
                        a_pInventoryPrinters = null;
                    }
                    else
                    {
                        // Second cleaning stage, for the individual printer entries. If it fails,
                        // the whole printers object is discarded.
                        l_pError = l_pPrintersInventory.CleanControlCharsFromPrintersData(a_pInventoryPrinters);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(printerType)));
                            a_pInventoryPrinters = null;
                        }
                        else
                        {
                            l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryPrinters);
                            if (!l_pError.Success)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(printersType)));
                                a_pInventoryPrinters = null;
                            }
                        }
                    }
                }
            }
            
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryPrinters = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the storage device array using the single-cleaner pattern. Note the handler
        /// type name as spelled, StorageInverntory.
        /// </summary>
        public Error ValidateAndFixStorageInventoryData(ref storageDeviceType[] a_pInventoryStorage, ref StorageInverntory l_pStorageInverntory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryStorage);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(storageDeviceType[])));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(storageDeviceType[])));
                    // The array reference is passed without ref, so this call can only change the
                    // elements. The recheck then sees the same array.
                    l_pError = l_pStorageInverntory.CleanControlCharsFromData(a_pInventoryStorage);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(storageDeviceType[])));
                        a_pInventoryStorage = null;
                    }
                    else
                    {
                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryStorage);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(storageDeviceType[])));
                            a_pInventoryStorage = null;
                        }
                    }
                }
            }
            
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryStorage = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the RDS information object. It has one cleaning call between the two
        /// serialization checks.
        /// </summary>
        public Error ValidateAndFixRdsInventoryData(ref inventoryTypeRdsInformation a_pInventoryRds, ref RdsInventory l_pRdsInventory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryRds);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(inventoryTypeRdsInformation)));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(inventoryTypeRdsInformation)));
                    // Only the data object is cleaned. The l_pRdsInventory handler is only used to
                    // make the call.
                    l_pError = l_pRdsInventory.CleanControlCharsFromData(a_pInventoryRds);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(inventoryTypeRdsInformation)));
                        a_pInventoryRds = null;
                    }
                    else
                    {
                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryRds);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(inventoryTypeRdsInformation)));
                            a_pInventoryRds = null;
                        }
                    }
                }
            }
            
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryRds = null;

            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates agent setting values, which share the registryType[] element type with the
        /// registry section. Unlike ValidateAndFixRegistryInventoryData, it passes the array to its
        /// cleaner without ref.
        /// </summary>
        public Error ValidateAndFixAgentSettingInventoryData(ref registryType[] a_pInventoryAgentSetting, ref AgentSettingInventory a_pAgentSettingInventory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryAgentSetting);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(registryType[])));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(registryType[])));
                    // Without ref, the cleaner cannot replace the array. The recheck below
                    // serializes the same array instance that was passed in.
                    l_pError = a_pAgentSettingInventory.CleanControlCharsFromData(a_pInventoryAgentSetting);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(registryType[])));
                        a_pInventoryAgentSetting = null;
                    }
                    else
                    {
                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryAgentSetting);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(registryType[])));
                            a_pInventoryAgentSetting = null;
                        }
                    }
                }
            }
            
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryAgentSetting = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the services section. The cleaning is done by the processes handler,
        /// ProccessesInventory, through its services-specific method.
        /// </summary>
        public Error ValidateAndFixServicesInventoryData(ref servicesType a_pInventoryServices, ref ProccessesInventory a_pProccessesInventory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryServices);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(servicesType)));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(servicesType)));
                    // This is a services cleanup method on the processes handler. The same handler
                    // type is also used by ValidateAndFixProcessesInventoryData.
                    l_pError = a_pProccessesInventory.CleanControlCharsFromServicesInventoryData(a_pInventoryServices);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(servicesType)));
                        a_pInventoryServices = null;
                    }
                    else
                    {
                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryServices);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(servicesType)));
                            a_pInventoryServices = null;
                        }
                    }
                }
            }
            
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryServices = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }

        /// <summary>
        /// Validates the list of process names, held as a plain string array. The cleaner receives
        /// the array by ref and may replace it.
        /// </summary>
        public Error ValidateAndFixProcessesInventoryData(ref string[] a_pInventoryProcesses, ref ProccessesInventory a_pProccessesInventory)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            try
            {
                l_pError = new Error();
                l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryProcesses);
                if (l_pError.Success)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("The inventory type {0} is serializable", typeof(string[])));
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("The inventory type {0} is not serializable, try to clean control chars from data", typeof(string[])));
                    // After this call, a_pInventoryProcesses may refer to a new array. The recheck
                    // and the caller see that new array.
                    l_pError = a_pProccessesInventory.CleanControlCharsFromProcessesInventoryData(ref a_pInventoryProcesses);
                    if (!l_pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to clean control chars from data from inventory type{0}", typeof(string[])));
                        a_pInventoryProcesses = null;
                    }
                    else
                    {
                        l_pError = XmlCorrectnessDumpToFileIncaseFail(a_pInventoryProcesses);
                        if (!l_pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("The inventory type {0} is not serializable, after clean control chars from data", typeof(string[])));
                            a_pInventoryProcesses = null;
                        }
                    }
                }
            }
            
            catch(Exception l_oException)
            {
                l_pError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                a_pInventoryProcesses = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pError;
        }
        #endregion

        #region Utilities methods
        /// <summary>
        /// Test-serializes any inventory part to XML and reports the outcome as an Error. Success
        /// requires both a Success result and a non-empty XML string. On failure, a log level of 2
        /// or more in the agent settings makes it write the object as JSON into a logs folder
        /// beside the running assembly. At lower levels it only records a message saying that no
        /// dump was made. Exceptions are caught inside and never reach the caller.
        /// </summary>
        public Error XmlCorrectnessDumpToFileIncaseFail<T>(T a_pSourceObjectForSerialize)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_pError = null;
            // Starts at eInfoLevel and is overwritten from the agent configuration inside the try.
            // If reading the configuration throws, the outer catch records that exception.
            FenbeRex.BelveRex.eLogLevel eLogLevel = FenbeRex.BelveRex.eLogLevel.eInfoLevel;
            String l_sXmlString = null;
            String l_sDumpFileName = null;
            String l_sCurrentFolder = null;
            IO.FileStream l_oFs = null;
            try
            {
                l_pError = new Error();
                // Reads the configured log level from the singleton agent configuration and casts
                // it to the BelveRex log level enum. That numeric value decides below whether a
                // dump file is written.
                eLogLevel = (FenbeRex.BelveRex.eLogLevel)(FenbeRex.BelveRex.CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.LogLevel);
                // The XML string is only used to judge success and is then discarded. This method
                // never returns the serialized text.
                l_pError = SchemaHelper.ConvertSchemaToXmlString<T>(a_pSourceObjectForSerialize, ref l_sXmlString);
                // An empty or null XML string counts as failure even when the conversion reports
                // Success. Execution then falls through to the dump-or-message branches.
                if (l_pError.Success && (!string.IsNullOrEmpty(l_sXmlString)))
                {
                    Log4cplus.DEBUG_LogMessage(String.Format("The inventory part: {0} are been serialized successfully", typeof(T)));

                }
                else if ((int)eLogLevel < 2)
                {
                    // Taken when the numeric log level is below 2, for example 0 or 1. It only
                    // records a message saying that no dump was written, and no file is created.
                    l_pError.SetError(0, String.Format("Failed to serialized inventory part: {0}, The agent is configured to log level: {1}"
                        + " Therefore the agent can not dump the corrupted part"
                        + "\n For troubleshooting, Please set the agent log level to higher level and try again", typeof(T), eLogLevel.ToString()));
                    Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                }
                else
                {
                    // The dump goes into a logs subfolder next to the executing assembly's file,
                    // not into the process working directory. If that folder does not exist,
                    // opening the file throws and the inner catch below handles it.
                    String l_sLogFolderPath = IO.Path.Combine(IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "logs");
                    // The file name embeds the formatted type of T. For an array type the brackets
                    // are part of the name, so each inventory part gets its own file.
                    l_sCurrentFolder = String.Format(@"Inventory_dump_{0}.dat", typeof(T));
                    // Despite its name, l_sCurrentFolder holds just the file name. It is combined
                    // with the logs folder to build the full dump path.
                    l_sDumpFileName = IO.Path.Combine(l_sLogFolderPath, l_sCurrentFolder);
                    try
                    {
                        // FileMode.Create truncates an existing file. A later failed check for the
                        // same T overwrites the earlier dump.
                        l_oFs = new System.IO.FileStream(l_sDumpFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                        using (l_oFs)
                        {
                            using (IO.StreamWriter l_oWriter = new IO.StreamWriter(l_oFs))
                            {
                                // The object is written with Json.NET instead of the XML
                                // serializer, so the dump shows the data as it stood at the failed
                                // check. Control characters in its strings come out escaped, as
                                // JSON requires.
                                l_oWriter.Write(Newtonsoft.Json.JsonConvert.SerializeObject(a_pSourceObjectForSerialize));
                            }
                            // The failure message is recorded only after the dump has been
                            // written. It includes the dump path so the log points to the file.
                            l_pError.SetError(0, String.Format("Failed to serialized inventory part: {0}, The agent Dump the corrupted part to the file {1}", typeof(T), l_sDumpFileName));
                            Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                        }
                    }
                    catch (Exception l_oException)
                    {
                        // Catches file errors such as a missing folder or denied access. The
                        // exception replaces the failure message in the returned Error and is
                        // logged, and does not escape this method.
                        l_pError.SetError(l_oException);
                        Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
                    }
                    
                }
            }
            catch(Exception l_oException)
            {
                // Outer catch for errors from the configuration read or the XML conversion.
                // Callers therefore always get an Error back instead of an exception.
                l_pError.SetError(l_oException);
               Log4cplus.ERROR_LogMessage(l_pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            // The callers' ValidateAndFix methods branch only on this Error's Success. They decide
            // from it whether to clean, keep or discard the data.
            return l_pError;
        }
        #endregion
    }
}
