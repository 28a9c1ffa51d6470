using System;
using System.Collections.Generic;
using Microsoft.Win32;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The registry values part of the inventory: the values of the registry paths the server asked
    /// for in its Inventory request; and its control-character cleaner.
    /// </summary>
    class RegistryValuesInverntory
    {
        /// <summary>
        /// Each path starts with its hive (HKEY_LOCAL_MACHINE or HKLM, HKEY_CURRENT_USER or HKCU,
        /// HKEY_USERS or HKU, HKEY_CLASSES_ROOT or HKCR, HKEY_CURRENT_CONFIG or HKCC). A path that
        /// names a key gives each value of that key, named path\value; otherwise its last part is
        /// read as a value of the key before it, named by the path itself. A path that names
        /// neither is logged and left out. The values are given as text, several strings joined
        /// with ';'.
        /// </summary>
        public Error BuildInventoryRegistry(UnmanagedInventoryUtilityWrapper a_oInventoryUtilityWrapper, Dictionary<int, string> a_RegistryList, ref registryType[] a_pInventoryRegistry)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            List<registryType> oValues = new List<registryType>();
            try
            {
                oError = new Error();
                foreach (string szPath in a_RegistryList.Values)
                {
                    string szTrimmedPath = szPath.Trim().TrimEnd('\\');
                    int iHiveEnd = szTrimmedPath.IndexOf('\\');
                    RegistryKey oHive = GetHive(iHiveEnd < 0 ? szTrimmedPath : szTrimmedPath.Substring(0, iHiveEnd));
                    string szSubPath = iHiveEnd < 0 ? string.Empty : szTrimmedPath.Substring(iHiveEnd + 1);
                    int iValueStart = szSubPath.LastIndexOf('\\');
                    if (oHive == null)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Warning: Unknown registry hive in {0}", szPath));
                        continue;
                    }
                    using (RegistryKey oKey = oHive.OpenSubKey(szSubPath))
                    {
                        if (oKey != null)
                        {
                            foreach (string szValueName in oKey.GetValueNames())
                            {
                                oValues.Add(BuildValue(szTrimmedPath + "\\" + szValueName, oKey.GetValue(szValueName)));
                            }
                            continue;
                        }
                    }
                    using (RegistryKey oParentKey = iValueStart < 0 ? null : oHive.OpenSubKey(szSubPath.Substring(0, iValueStart)))
                    {
                        object oValue = oParentKey == null ? null : oParentKey.GetValue(szSubPath.Substring(iValueStart + 1));
                        if (oValue == null)
                        {
                            Log4cplus.WARN_LogMessage(string.Format("Warning: The registry path {0} was not found", szPath));
                            continue;
                        }
                        oValues.Add(BuildValue(szTrimmedPath, oValue));
                    }
                }
                a_pInventoryRegistry = oValues.Count > 0 ? oValues.ToArray() : null;
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pInventoryRegistry = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        protected RegistryKey GetHive(string a_szHiveName)
        {
            switch (a_szHiveName.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return Registry.LocalMachine;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return Registry.CurrentUser;
                case "HKEY_USERS":
                case "HKU":
                    return Registry.Users;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    return Registry.ClassesRoot;
                case "HKEY_CURRENT_CONFIG":
                case "HKCC":
                    return Registry.CurrentConfig;
                default:
                    return null;
            }
        }

        protected registryType BuildValue(string a_szName, object a_oValue)
        {
            registryType oRegistryValue = new registryType();
            oRegistryValue.regName = a_szName;
            if (a_oValue is string[])
            {
                oRegistryValue.regValue = string.Join(";", (string[])a_oValue);
            }
            else if (a_oValue is byte[])
            {
                oRegistryValue.regValue = BitConverter.ToString((byte[])a_oValue);
            }
            else
            {
                oRegistryValue.regValue = Convert.ToString(a_oValue);
            }
            return oRegistryValue;
        }

        /// <summary>The string fields of each registry value.</summary>
        public Error CleanControlCharsFromData(ref registryType[] a_pInventoryRegistry)
        {
            return XmlHelper.FixInventorySectionWithArraysStrings<registryType>(a_pInventoryRegistry);
        }
    }
}
