/*
 * Exposes a machine identifier string, alongside an Init that takes an IPostToServerMsgQ and
 * returns an eSAEnumerationsError.
 */
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;

namespace FenbeRex.AgentObjectsManager.MachineID
{
    public interface IMachineID
    {
        eSAEnumerationsError  Init(IPostToServerMsgQ a_PostToServerMsgQ);

        string MachineID { get; } 
    }
}
