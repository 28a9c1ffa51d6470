using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    /// <summary>
    /// Registry access that needs an explicit 32/64-bit view.
    /// </summary>
    public static class ExternalCallRegistry
    {
        /// <summary>
        /// Access masks passed to RegOpenKeyEx.
        /// </summary>
        public enum RegSAM
        {
            /// <summary>
            /// KEY_READ (0x20019) | KEY_WOW64_64KEY (0x0100).
            /// </summary>
            ReadFrom64bitsRegistry = 0x20119,
        }

        /// <summary>
        /// Returns 0 (ERROR_SUCCESS) or a system error code.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, int ulOptions, RegSAM samDesired, out IntPtr phkResult);

        /// <summary>
        /// Wraps a native key handle in a RegistryKey. With a_bOwnHandle the key closes the handle
        /// when it is closed. The access of the key is the access the handle was opened with, so
        /// a_bWritable only documents the caller's intent.
        /// </summary>
        public static void PointerToRegistryKey(IntPtr a_hKey, bool a_bWritable, bool a_bOwnHandle, ref RegistryKey a_pRegistryKey)
        {
            a_pRegistryKey = RegistryKey.FromHandle(new SafeRegistryHandle(a_hKey, a_bOwnHandle));
        }

        /// <summary>
        /// Opens HKLM\a_szSubKey writable in the 32-bit (WOW64) view of the registry.
        /// </summary>
        public static Error.Error OpenRegistryWow(string a_szSubKey, ref RegistryKey a_pRegistryKey)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Error = new Error.Error();

            try
            {
                using (RegistryKey l_BaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    a_pRegistryKey = l_BaseKey.OpenSubKey(a_szSubKey, true);
                }

                if (a_pRegistryKey == null)
                {
                    // ERROR_FILE_NOT_FOUND
                    l_Error.SetError(2, string.Format("The registry key HKLM\\{0} not found in the 32-bit view", a_szSubKey));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
    }
}
