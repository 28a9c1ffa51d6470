using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The software part of the inventory: the installed products as Windows lists them under
    /// the Uninstall keys of the registry (both registry views), and its control-character cleaners.
    /// </summary>
    class SoftwareInventory
    {
        protected const string UNINSTALL_REGISTRY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// One product per Uninstall entry that has a DisplayName and is not a system component,
        /// each name once. With a_bProductDetails the version, publisher and install date of each
        /// product are added. A missing Uninstall key gives an empty list.
        /// </summary>
        public Error InvokeSoftwareInventory(UnmanagedInventoryUtilityWrapper a_oInventoryUtilityWrapper, bool a_bProductDetails, ref softwareType a_pInventorySoftware)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            List<string> oProducts = new List<string>();
            List<softwareProductDetailsType> oDetails = new List<softwareProductDetailsType>();
            try
            {
                oError = new Error();
                foreach (RegistryView eView in new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    using (RegistryKey oBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, eView))
                    using (RegistryKey oUninstallKey = oBaseKey.OpenSubKey(UNINSTALL_REGISTRY))
                    {
                        if (oUninstallKey == null)
                        {
                            continue;
                        }
                        foreach (string szSubKey in oUninstallKey.GetSubKeyNames())
                        {
                            using (RegistryKey oProductKey = oUninstallKey.OpenSubKey(szSubKey))
                            {
                                string szName = oProductKey == null ? null : oProductKey.GetValue("DisplayName") as string;
                                if (string.IsNullOrEmpty(szName) || Convert.ToInt32(oProductKey.GetValue("SystemComponent", 0)) == 1 || oProducts.Contains(szName))
                                {
                                    continue;
                                }
                                oProducts.Add(szName);
                                if (a_bProductDetails)
                                {
                                    softwareProductDetailsType oDetail = new softwareProductDetailsType();
                                    DateTime dtInstallDate;
                                    oDetail.softwareProductName = szName;
                                    oDetail.softwareProductVersion = oProductKey.GetValue("DisplayVersion") as string;
                                    oDetail.softwareProductCompany = oProductKey.GetValue("Publisher") as string;
                                    // Windows keeps the install date as yyyyMMdd.
                                    oDetail.softwareProductInstallDateSpecified = DateTime.TryParseExact(oProductKey.GetValue("InstallDate") as string, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtInstallDate);
                                    oDetail.softwareProductInstallDate = dtInstallDate;
                                    oDetails.Add(oDetail);
                                }
                            }
                        }
                    }
                }
                a_pInventorySoftware = new softwareType();
                a_pInventorySoftware.softwareProduct = oProducts.ToArray();
                a_pInventorySoftware.softwareProductDetails = a_bProductDetails ? oDetails.ToArray() : null;
                Log4cplus.INFO_LogMessage(string.Format("Info: {0} installed products were found", oProducts.Count));
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pInventorySoftware = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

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
