using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using Microsoft.Win32;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The printers part of the inventory: the installed printers with their ports and the default
    /// printer; and its control-character cleaners.
    /// </summary>
    class PrintersInventory
    {
        protected const string PRINTERS_REGISTRY = @"SYSTEM\CurrentControlSet\Control\Print\Printers";

        /// <summary>
        /// The port of a printer comes from its spooler key; it stays null when the key is not
        /// there.
        /// </summary>
        public Error BuildPrintersInventory(UnmanagedInventoryUtilityWrapper a_oInventoryUtilityWrapper, ref printersType a_pInventoryPrinters)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            List<printerType> oPrinters = new List<printerType>();
            try
            {
                oError = new Error();
                foreach (string szPrinterName in PrinterSettings.InstalledPrinters)
                {
                    printerType oPrinter = new printerType();
                    oPrinter.printerName = szPrinterName;
                    using (RegistryKey oPrinterKey = Registry.LocalMachine.OpenSubKey(PRINTERS_REGISTRY + "\\" + szPrinterName))
                    {
                        if (oPrinterKey != null)
                        {
                            oPrinter.printerPort = oPrinterKey.GetValue("Port") as string;
                        }
                    }
                    oPrinters.Add(oPrinter);
                }
                a_pInventoryPrinters = new printersType();
                a_pInventoryPrinters.printer = oPrinters.ToArray();
                PrinterSettings oDefaultPrinter = new PrinterSettings();
                if (oPrinters.Count > 0 && oDefaultPrinter.IsDefaultPrinter)
                {
                    a_pInventoryPrinters.printersDefault = oDefaultPrinter.PrinterName;
                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pInventoryPrinters = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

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
