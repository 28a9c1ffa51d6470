/*
 * Numeric codes that tag the channel an incoming message arrived through.
 */
namespace FenbeRex.BelveRex
{
    public enum IncomingMessageMethod
    {
        NON_ASSIGNED_MSG_TYPE = 0x0,
        POLLING_SERVER_HTTP = 0x1,
        INTERNAL_MESSAGES = 0x2,
        UDP_LISTENER = 0x3,
        REST_CONNECTION = 0x4,
        GUI_INTERACTION = 0x05,
        relayPatchManagementSettings = 0x06
    }
}
