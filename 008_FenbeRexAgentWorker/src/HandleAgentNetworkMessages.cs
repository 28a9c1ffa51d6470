using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentWorker
{
    /// <summary>
    /// 
    /// Base class for handling the agent network messages
    /// 
    /// </summary>
    public abstract class HandleAgentNetworkMessages 
    {
        /// <summary>
        /// 
        /// CTor/DTor Implementation
        /// 
        /// </summary>
        protected HandleAgentNetworkMessages()
		{
        }//end method
        /// <summary>
        /// 
        /// HandleAgentNetworkMessages 
        /// 
        /// </summary>
        public abstract bool HandleMessage(ref object sReadMessage);
        /// <summary>
        /// Derived handlers supply the queue; Enqueue and Dequeue pass the same KeyValueConnSource
        /// holder.
        /// </summary>
        public abstract bool Dequeue(ref KeyValueConnSource pKeyValConnSource);
        public abstract bool Enqueue(ref KeyValueConnSource pKeyValConnSource);
        public virtual AgentCompiler AgentCompilerAttrb { get; set; }

    }//end class
}//end namespace
