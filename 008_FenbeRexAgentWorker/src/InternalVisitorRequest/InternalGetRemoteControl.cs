using FenbeRex.AgentWorker.Common;
using FenbeRex.AgentWorker.VisitorInternalRequest;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentWorker.InternalVisitorRequest
{
    /// <summary>
    /// 
    /// </summary>
    public class InternalGetRemoteControl : InternalRequestElementFunctinality, InternalRequestElementAccept
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalGetRemoteControl"/> class.
        /// </summary>
        public InternalGetRemoteControl()
        {
            // The operation name is the enum member's text, used to identify this request type.
            this.OperationName = eInternalRequests.RemoteControlGet.ToString() ;

        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        /// <returns></returns>
        public bool accept(InternalRequestVisitorInfc visitor)
        {
            // Double dispatch: the visitor's overload for InternalGetRemoteControl does the work,
            // and its result is returned.
            return visitor.Visit(this);
        }
    }
}
