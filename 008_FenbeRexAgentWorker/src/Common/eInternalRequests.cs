/*
 * Names internal request kinds; each member's ToString is a dispatch key.
 */
namespace FenbeRex.AgentWorker.Common
{
    public enum eInternalRequests
    {
        RemoteControlGet,
    }
}
