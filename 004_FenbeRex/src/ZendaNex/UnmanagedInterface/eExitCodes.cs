namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    /// <summary>
    /// Exit codes of the session utilities process (FenbeRexSessionUtilities.exe).
    /// </summary>
    public enum eExitCodes
    {
        eNoError = 0,
        eNamePipeNotSupplied = 1,
        eErrorinGetAzureUserInfo = 2,
        eCommandNotSupplied = 3,
        eUnknownCommand = 4,
        eErrorinLockWorkstation = 5,
        eErrorinRunProcess = 6,
        eErrorinCreateShortcut = 7,
        eErrorinHotKeyEvent = 8,
    }
}
