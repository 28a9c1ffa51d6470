using System;
using System.Runtime.InteropServices;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    /// <summary>
    /// GetVersionEx with the extended structure, which carries the product type.
    /// </summary>
    public static class ExternalCallWinInternals
    {
        /// <summary>
        /// wProductType value of a client (workstation) edition.
        /// </summary>
        public const byte VER_NT_WORKSTATION = 1;

        /// <summary>
        /// Native OSVERSIONINFOEXW layout; dwOSVersionInfoSize must be set before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFOEX
        {
            public uint dwOSVersionInfoSize;
            public uint dwMajorVersion;
            public uint dwMinorVersion;
            public uint dwBuildNumber;
            public uint dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);
    }

    public static class Wow64Utilities
    {
        /// <summary>
        /// True on a 64-bit Windows, whether this process runs as 32 or 64 bit.
        /// </summary>
        public static bool IsRuningIn64OS()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
