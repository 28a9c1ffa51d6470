using System;
using System.IO;
using Microsoft.Win32;

using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.CredentialProviders
{
    /// <summary>
    /// Registers or unregisters a credential provider with Windows logon: the provider's CLSID as
    /// an in-process COM server (HKCR\CLSID\{guid}\InprocServer32 = the library) and its entry
    /// under the logon's Credential Providers key.
    /// </summary>
    public class CredentialProvidersInstallUtility
    {
        protected const string CREDENTIAL_PROVIDERS_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\Credential Providers";
        protected const string CLSID_KEY = "CLSID";

        public bool Init()
        {
            return true;
        }

        public bool InvokeInstallCredentialProviders(string a_szCredentialProvidersLibrary, string a_szCredentialProvidersGuid, bool a_bInstall)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetValue = true;
            string szGuid = null;
            string szName = null;

            try
            {
                // Null or malformed text throws into the catch and returns false. Format "B" gives
                // the braced, lower-case form, e.g. "{01234567-89ab-cdef-0123-456789abcdef}", so
                // braced and unbraced input name the same key.
                szGuid = new Guid(a_szCredentialProvidersGuid).ToString("B");
                // E.g. "C:\x\MyProvider.dll" gives "MyProvider", the default value of both keys.
                szName = Path.GetFileNameWithoutExtension(a_szCredentialProvidersLibrary);

                if (a_bInstall)
                {
                    // Writing under HKLM and HKCR needs administrator rights. If the CLSID key
                    // fails, the provider key written here stays behind.
                    using (RegistryKey oProviderKey = Registry.LocalMachine.CreateSubKey(CREDENTIAL_PROVIDERS_KEY + "\\" + szGuid))
                    {
                        oProviderKey.SetValue(string.Empty, szName);
                    }
                    using (RegistryKey oClassKey = Registry.ClassesRoot.CreateSubKey(CLSID_KEY + "\\" + szGuid))
                    {
                        oClassKey.SetValue(string.Empty, szName);
                        using (RegistryKey oServerKey = oClassKey.CreateSubKey("InprocServer32"))
                        {
                            oServerKey.SetValue(string.Empty, a_szCredentialProvidersLibrary);
                            oServerKey.SetValue("ThreadingModel", "Apartment");
                        }
                    }
                    Log4cplus.INFO_LogMessage(string.Format("Info: Credential provider {0} {1} registered", szGuid, a_szCredentialProvidersLibrary));
                }
                else
                {
                    // False means a missing key is not an error, so unregistering twice succeeds.
                    Registry.LocalMachine.DeleteSubKeyTree(CREDENTIAL_PROVIDERS_KEY + "\\" + szGuid, false);
                    Registry.ClassesRoot.DeleteSubKeyTree(CLSID_KEY + "\\" + szGuid, false);
                    Log4cplus.INFO_LogMessage(string.Format("Info: Credential provider {0} unregistered", szGuid));
                }
            }
            catch (Exception oException)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Failed to {0} credential provider {1}, System Description {2}",
                                                         a_bInstall ? "register" : "unregister", a_szCredentialProvidersGuid, oException.Message));
                bRetValue = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetValue;
        }
    }
}
