/*
 * Static helpers for the Windows host. They cover an OS version check through VerifyVersionInfo, a
 * Base64 SHA-256 of a file with a comparison against an expected value, and the active console
 * session id looked up at run time in Kernel32. They also include small conversions for
 * credentials. Most helpers catch exceptions and return a failure value (false, an empty string or
 * -1). MakeSecureString and SplitUserNameAndDomain let exceptions through.
 */
using System;
using System.Linq;

using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.IO;
using System.Security.Cryptography;

namespace FenbeRex.ZendaNex
{
    using ErrorPacket = FenbeRex.ZendaNex.Error.Error;

    public class SystemTools
    {
        /// <summary>
        /// Matches the signature of the Kernel32 export that GetConsoleSessionId calls through a
        /// function pointer.
        /// </summary>
        public delegate UInt32 WTSGetActiveConsoleSessionIdDelegate();

        /// <summary>
        /// Win32 VER_ type-mask bits, and the VER_GREATER_EQUAL comparison code, passed to
        /// VerSetConditionMask and VerifyVersionInfo.
        /// </summary>
        private const UInt32 VER_MINORVERSION = 0x0000001;
        private const UInt32 VER_MAJORVERSION = 0x0000002;
        private const UInt32 VER_SERVICEPACKMAJOR = 0x0000020;
        private const byte VER_GREATER_EQUAL = 3;

        /// <summary>
        /// True when the running OS is at least the given major.minor version and service pack.
        /// Example: 6, 1, 0 asks for major ≥ 6, minor ≥ 1 and service pack ≥ 0. False covers both
        /// an older OS and a failed call; the logged GetLastError tells them apart.
        /// </summary>
        public static bool IsWindowsVersionOrGreater(UInt32 a_MajorVersion, UInt32 a_MinorVersion, UInt16 a_ServicePackMajor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean l_bStatus = true;
            OsVersionInfoEx l_pVersionInfo;
            UInt64  l_ConditionMask = 0;
            UInt32          l_TypeMask = 0;

            try
            {
                l_pVersionInfo = new OsVersionInfoEx();
                // VerifyVersionInfo reads the structure size from this field, so it has to be set
                // before the call.
                l_pVersionInfo.OSVersionInfoSize = (uint)Marshal.SizeOf(l_pVersionInfo);
                l_pVersionInfo.MajorVersion = a_MajorVersion;
                l_pVersionInfo.MinorVersion = a_MinorVersion;
                l_pVersionInfo.ServicePackMajor = a_ServicePackMajor;

                // Each VerSetConditionMask call adds one field's comparison to the mask. The type
                // mask on the next line must name the same three fields.
                l_ConditionMask = ExternCalls.VerSetConditionMask(ExternCalls.VerSetConditionMask(ExternCalls.VerSetConditionMask(0, VER_MAJORVERSION, VER_GREATER_EQUAL), VER_MINORVERSION, VER_GREATER_EQUAL), VER_SERVICEPACKMAJOR, VER_GREATER_EQUAL);

                l_TypeMask = VER_MAJORVERSION | VER_MINORVERSION | VER_SERVICEPACKMAJOR;

                if (0 == ExternCalls.VerifyVersionInfo(ref l_pVersionInfo, l_TypeMask, l_ConditionMask))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to verify version info {0}.{1}.{2}, System Error {3}",
                        a_MajorVersion, a_MinorVersion, a_ServicePackMajor, ExternCalls.GetLastError()));
                    l_bStatus = false;
                }
            }
            catch (System.Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", (uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_Exception.Message));
                l_bStatus = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bStatus;
        }

        /// <summary>
        /// The hash is returned as Base64, not hex: 32 bytes give 44 characters ending in '='. The
        /// file is streamed rather than read into memory whole. Any failure, such as a missing file
        /// or denied access, returns an empty string.
        /// </summary>
        public static String CalculateSHA256FromFile(String a_FilePath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            String             l_szSHA256 = string.Empty;
            SHA256                      l_pSHA256 = null;
            FileStream                  l_pFileStream = null;
            byte[]                      l_BytesOfHash = null;

            try
            {
                using (l_pSHA256 = SHA256.Create())
                {
                    using (l_pFileStream = new FileStream(a_FilePath, FileMode.Open, FileAccess.Read))
                    {
                        l_BytesOfHash = l_pSHA256.ComputeHash(l_pFileStream);
                    }
                }

                l_szSHA256 = Convert.ToBase64String(l_BytesOfHash);
            }
            catch (System.Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", (uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_Exception.Message));
                l_szSHA256 = string.Empty;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_szSHA256;
        }

        /// <summary>
        /// The expected value must be in the Base64 form that CalculateSHA256FromFile produces; the
        /// comparison is exact and case-sensitive. Read errors are caught inside
        /// CalculateSHA256FromFile, so here they show up as a comparison against an empty string.
        /// </summary>
        public static Boolean ValidatedSHA256(String a_FilePath, String a_SHA256String)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean         l_bStatus = true;
            String l_szCurrentSHA256 = string.Empty;

            try
            {
                l_szCurrentSHA256 = CalculateSHA256FromFile(a_FilePath);
                if (l_szCurrentSHA256 != a_SHA256String)
                {
                    Log4cplus.ERROR_LogMessage("THe File SHA256 signature different from the expected");
                    l_bStatus = false;
                }
            }
            catch (System.Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", (uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_Exception.Message));
                l_bStatus = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bStatus;
        }

        public static int GetConsoleSessionId()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            ErrorPacket l_pErrorPacket = new ErrorPacket();
            int         l_iSessionId = -1;
            IntPtr      l_hKernelModule = IntPtr.Zero;
            IntPtr      l_hFunctionModule = IntPtr.Zero;

            try
            {
                // The export is looked up at run time rather than imported statically, so this
                // code still loads on a Kernel32 that lacks it.
                l_hKernelModule = ExternCalls.LoadLibrary("Kernel32.dll");
                l_hFunctionModule = ExternCalls.GetProcAddress(l_hKernelModule, "WTSGetActiveConsoleSessionId");
                if (l_hFunctionModule == IntPtr.Zero)
                {
                    Log4cplus.INFO_LogMessage("The function \"WTSGetActiveConsoleSessionId\" not found in Kernel32.dll it mean that we ruuning in WinXP, and the Console Session Always 0");
                    // Not available
                    // Always set 0 in order that will not effect the running Agents/SDLs in Service0
                    l_iSessionId = 0;
                }
                else
                {
                    // The native result is unsigned. In an unchecked context 0xFFFFFFFF becomes
                    // -1, the same value the catch returns.
                    l_iSessionId = (Int32)((WTSGetActiveConsoleSessionIdDelegate)Marshal.GetDelegateForFunctionPointer(l_hFunctionModule,
                                                typeof(WTSGetActiveConsoleSessionIdDelegate)))();
                }
            }
            catch (System.Exception l_Exception)
            {
                l_pErrorPacket.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_pErrorPacket.BuildErrorReport());
                l_iSessionId = -1;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_iSessionId;
        }

        // Convert a plain string to a SecureString
        public static System.Security.SecureString MakeSecureString(String a_Password)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // The returned SecureString is left writable and belongs to the caller, who disposes
            // it. A null password throws at Length below, and nothing here catches it.
            System.Security.SecureString l_pSecurePassword = new System.Security.SecureString();
            String l_szPassword = a_Password;
            for (int i = 0; i < l_szPassword.Length; i++)
            {
                char l_Char = l_szPassword[i];
                l_pSecurePassword.AppendChar(l_Char);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pSecurePassword;
        }

        public static void SplitUserNameAndDomain(String a_FullUserName, ref String a_UserName, ref String a_Domain)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            String[] l_tUserInfoAdsStrings = null;

            l_tUserInfoAdsStrings = a_FullUserName.Split(new[] { '\\' });                  
            if(l_tUserInfoAdsStrings == null || l_tUserInfoAdsStrings.Length <= 1)
            {
                a_UserName = a_FullUserName;
                a_Domain = Environment.MachineName;
            }
            else
            {
                a_Domain = l_tUserInfoAdsStrings[0];
                a_UserName = l_tUserInfoAdsStrings[1];
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
