/*
 * Declares what a message compiler must provide: receive, handle and close callbacks, an Init
 * step, and a settable connection manager.
 */
namespace FenbeRex.AgentWorker
{
    using FenbeRex.ZendaNex;

    public interface AgentCompiler
    {
        bool OnReceive(ref KeyValueConnSource pKeyValConnSource);
        bool HandleMessage(ref KeyValueConnSource pKeyValConnSource);
        bool Init();
        bool OnClose(ref KeyValueConnSource pKeyValConnSource);

        AgentConnectionMgr AgentConnMgr
        {
            get;
            set;
        }
    }
}
