using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The operating system part of the inventory: the version the framework reports, the
    /// product and owner values Windows keeps in the registry, the environment and the internet
    /// settings; and its control-character cleaners.
    /// </summary>
    class OSInventory
    {
        protected const string CURRENT_VERSION_REGISTRY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        protected const string PRODUCT_OPTIONS_REGISTRY = @"SYSTEM\CurrentControlSet\Control\ProductOptions";
        protected const string INTERNET_SETTINGS_REGISTRY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        protected const string HTTP_USER_CHOICE_REGISTRY = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

        /// <summary>
        /// Registry values that are not there stay null.
        /// </summary>
        public Error BuildOSInventory(UnmanagedInventoryUtilityWrapper a_oInventoryUtilityWrapper, ref operatingSystemType a_pInventoryOperatingSystem)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            try
            {
                oError = new Error();
                // The framework's version can differ from the registry's ProductName on newer
                // Windows.
                OperatingSystem oOS = Environment.OSVersion;
                operatingSystemType oOSType = new operatingSystemType();
                List<string> oEnvironment = new List<string>();

                oOSType.osMajorVersion = oOS.Version.Major;
                oOSType.osMinorVersion = oOS.Version.Minor;
                oOSType.osBuildNumber = oOS.Version.Build;
                oOSType.osPlatform = ConvertPlatform(oOS.Platform);
                oOSType.osVersion = oOS.VersionString;
                oOSType.osCSD = oOS.ServicePack;
                // Four upper-case hex digits, e.g. LCID 1033 gives "0409".
                oOSType.osLanguageID = CultureInfo.InstalledUICulture.LCID.ToString("X4");
                foreach (DictionaryEntry oVariable in Environment.GetEnvironmentVariables())
                {
                    oEnvironment.Add(string.Format("{0}={1}", oVariable.Key, oVariable.Value));
                }
                // GetEnvironmentVariables has no fixed order. Sorting keeps "NAME=value" entries
                // in the same order between runs.
                oEnvironment.Sort(StringComparer.OrdinalIgnoreCase);
                oOSType.osEnvironment = oEnvironment.ToArray();

                oOSType.osNTSpecific = new osNTSpecificType();
                // A missing key gives null. "as string" leaves a missing value, or one that is not
                // a string, as null.
                using (RegistryKey oCurrentVersionKey = Registry.LocalMachine.OpenSubKey(CURRENT_VERSION_REGISTRY))
                {
                    if (oCurrentVersionKey != null)
                    {
                        oOSType.osVersionEx = oCurrentVersionKey.GetValue("ProductName") as string;
                        oOSType.osProductID = oCurrentVersionKey.GetValue("ProductId") as string;
                        oOSType.osRegisteredUser = oCurrentVersionKey.GetValue("RegisteredOwner") as string;
                        oOSType.osRegisteredOrg = oCurrentVersionKey.GetValue("RegisteredOrganization") as string;
                        oOSType.osNTSpecific.ntOsEdition = oCurrentVersionKey.GetValue("EditionID") as string;
                    }
                }
                using (RegistryKey oProductOptionsKey = Registry.LocalMachine.OpenSubKey(PRODUCT_OPTIONS_REGISTRY))
                {
                    if (oProductOptionsKey != null)
                    {
                        oOSType.osNTSpecific.ntProductType = oProductOptionsKey.GetValue("ProductType") as string;
                    }
                }

                oOSType.osInternet = new osInternetType();
                // CurrentUser is the hive of the account the process runs as, which is not always
                // the signed-in user.
                using (RegistryKey oInternetKey = Registry.CurrentUser.OpenSubKey(INTERNET_SETTINGS_REGISTRY))
                {
                    // A missing ProxyEnable reads as 0. Only the value 1 fills
                    // internetProxyServer; otherwise it stays null.
                    if (oInternetKey != null && Convert.ToInt32(oInternetKey.GetValue("ProxyEnable", 0)) == 1)
                    {
                        oOSType.osInternet.internetProxyServer = oInternetKey.GetValue("ProxyServer") as string;
                    }
                }
                using (RegistryKey oUserChoiceKey = Registry.CurrentUser.OpenSubKey(HTTP_USER_CHOICE_REGISTRY))
                {
                    if (oUserChoiceKey != null)
                    {
                        oOSType.osInternet.internetDefaultBrowser = oUserChoiceKey.GetValue("ProgId") as string;
                    }
                }
                // Assigned only at the end, so an exception leaves the caller with null rather
                // than a partly filled object.
                a_pInventoryOperatingSystem = oOSType;
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pInventoryOperatingSystem = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        protected operatingSystemTypeOsPlatform ConvertPlatform(PlatformID a_ePlatform)
        {
            switch (a_ePlatform)
            {
                case PlatformID.Win32S:
                    return operatingSystemTypeOsPlatform.Win31;
                case PlatformID.Win32Windows:
                    return operatingSystemTypeOsPlatform.Win9x;
                case PlatformID.Win32NT:
                    return operatingSystemTypeOsPlatform.WinNT;
                case PlatformID.MacOSX:
                    return operatingSystemTypeOsPlatform.MacOSX;
                // Any Unix platform maps to Linux. Values not listed, such as Xbox, map to Custom.
                case PlatformID.Unix:
                    return operatingSystemTypeOsPlatform.Linux;
                default:
                    return operatingSystemTypeOsPlatform.Custom;
            }
        }

        /// <summary>The string fields of the operating system object itself.</summary>
        public Error CleanControlCharsFromData(operatingSystemType a_pInventoryOperatingSystem)
        {
            return XmlHelper.FixInventorySectionStrings<operatingSystemType>(a_pInventoryOperatingSystem);
        }

        /// <summary>The string fields of its internet settings.</summary>
        public Error CleanControlCharsOperatingSystemInternet(operatingSystemType a_pInventoryOperatingSystem)
        {
            // A null operating system object passes null on instead of throwing here.
            return XmlHelper.FixInventorySectionStrings<osInternetType>(a_pInventoryOperatingSystem == null ? null : a_pInventoryOperatingSystem.osInternet);
        }

        /// <summary>The string fields of its NT specific settings.</summary>
        public Error CleanControlCharsOperatingSystemNTSpecific(operatingSystemType a_pInventoryOperatingSystem)
        {
            return XmlHelper.FixInventorySectionStrings<osNTSpecificType>(a_pInventoryOperatingSystem == null ? null : a_pInventoryOperatingSystem.osNTSpecific);
        }
    }
}
