/*
 * Declares callback types for remote-control notifications, which receive their data by reference,
 * and for activity-log messages.
 */
namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.RemoteControl
{
    public delegate void RcNotificationDelegate(FenbeRex.BelveRex.eSAHWEventID iMsg, ref object pData);
    public delegate void SendActivityLogDelegate(string a_Message);
}
