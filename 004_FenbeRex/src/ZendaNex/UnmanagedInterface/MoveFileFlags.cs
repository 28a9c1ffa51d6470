/*
 * Lists move-file options. Each value is a distinct bit, so the options combine with bitwise OR.
 */
using System.Security;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    public enum MoveFileFlags
    {
        MOVEFILE_REPLACE_EXISTING = 0x00000001,
        MOVEFILE_COPY_ALLOWED = 0x00000002,
        MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
        MOVEFILE_WRITE_THROUGH = 0x00000008,
    }

}
