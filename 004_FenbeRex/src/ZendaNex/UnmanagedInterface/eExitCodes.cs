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
        eErrorInShowNotification = 3,
        eCommandNotSupplied = 4,
        eUnknownCommand = 5,
        eErrorinLockWorkstation = 6,
        eErrorinRunProcess = 7,
        eErrorinCreateShortcut = 8,
        eErrorinHotKeyEvent = 9,
    }
}
