/*
 * Pairs element and visitor interfaces for internal requests: accept passes the element to a
 * visitor whose Visit handles InternalGetRemoteControl.
 */
namespace FenbeRex.AgentWorker.InternalVisitorRequest
{
    using FenbeRex.ZendaNex.AgentConfiguration;
    using FenbeRex.BelveRex;
    using FenbeRex.ZendaNex;

    public interface InternalRequestElementAccept
    {
        bool accept(InternalRequestVisitorInfc visitor);
    }

    public interface InternalRequestVisitorInfc
    {
        bool Visit(InternalGetRemoteControl InternalGetRC);
    }
}
