using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    /// <summary>
    /// Windows API entry points used across the agent (kernel32, shell32, wtsapi32, userenv,
    /// netapi32). Each is the plain native call; where Windows is absent the call throws
    /// DllNotFoundException and the caller's own error path handles it.
    /// </summary>
    public static class ExternCalls
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Export names are ANSI only, so this one entry point is bound without the W suffix.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder pszPath);

        [DllImport("kernel32.dll")]
        public static extern ulong VerSetConditionMask(ulong dwlConditionMask, uint dwTypeBitMask, byte dwConditionMask);

        /// <summary>
        /// Returns non-zero when the running system meets the requested version.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int VerifyVersionInfo(ref OsVersionInfoEx lpVersionInformation, uint dwTypeMask, ulong dwlConditionMask);

        /// <summary>
        /// Returns non-zero on success, 0 on failure (GetLastError has the reason).
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// Fills ppSessionInfo with an array of WTS_SESSION_INFO that must be released with
        /// WTSFreeMemory. Returns 0 on failure.
        /// </summary>
        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WTSEnumerateSessions(IntPtr hServer, int Reserved, int Version, ref IntPtr ppSessionInfo, ref int pCount);

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WTSQuerySessionInformation(IntPtr hServer, uint SessionId, WTS_INFO_CLASS WTSInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("wtsapi32.dll")]
        public static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// lpcchSize is in characters. Returns 0 on failure, including when the buffer is too
        /// small, in which case lpcchSize receives the size needed.
        /// </summary>
        [DllImport("userenv.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetProfilesDirectory(IntPtr lpProfileDir, ref int lpcchSize);

        /// <summary>
        /// Returns 0 (NERR_Success) or a system error code; the buffer is freed with
        /// NetApiBufferFree.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetStatisticsGet(string ServerName, string Service, int Level, int Options, ref IntPtr Buffer);

        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr Buffer);
    }

    /// <summary>
    /// Native OSVERSIONINFOEXW layout; every field is needed for the structure size the API
    /// checks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OsVersionInfoEx
    {
        public uint OSVersionInfoSize;
        public uint MajorVersion;
        public uint MinorVersion;
        public uint BuildNumber;
        public uint PlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string CSDVersion;
        public ushort ServicePackMajor;
        public ushort ServicePackMinor;
        public ushort SuiteMask;
        public byte ProductType;
        public byte Reserved;
    }

    /// <summary>
    /// Values are the native WTS_INFO_CLASS numbers.
    /// </summary>
    public enum WTS_INFO_CLASS
    {
        WTSUserName = 5,
        WTSDomainName = 7,
        WTSConnectState = 8,
        WTSClientName = 10,
    }

    /// <summary>
    /// Positional: the native connect state is an integer mapped to these names in order.
    /// </summary>
    public enum WTS_CONNECTSTATE_CLASS
    {
        WTSActive,
        WTSConnected,
        WTSConnectQuery,
        WTSShadow,
        WTSDisconnected,
        WTSIdle,
        WTSListen,
        WTSReset,
        WTSDown,
        WTSInit,
    }

    /// <summary>
    /// Leading part of the native STAT_WORKSTATION_0; callers only read the first field, a
    /// FILETIME, from the buffer NetStatisticsGet returns.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STAT_WORKSTATION_0
    {
        public long StatisticsStartTime;
    }

    /// <summary>
    /// Leading part of the native QUERY_SERVICE_CONFIGW; callers read the start type from the
    /// buffer QueryServiceConfig fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct QUERY_SERVICE_CONFIG
    {
        public uint dwServiceType;
        public uint dwStartType;
    }
}
