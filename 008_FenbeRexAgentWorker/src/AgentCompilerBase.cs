/*
 * Base for the agent's message compilers. The constructor stores the connection manager and
 * initializes the SAHardwareImplementations singleton, throwing if that fails, so no compiler
 * exists without it. OnReceive hands every message to the subclass's HandleMessage, and subclasses
 * also supply OnClose and Init.
 */
using System;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentWorker
{
    //The base class of all the compiler classes
    public abstract class AgentCompilerBase : AgentCompiler
    { 
        protected AgentConnectionMgr m_ConnMgr;

        public AgentCompilerBase(ref AgentConnectionMgr ConneMgr)
        {
            m_ConnMgr = ConneMgr;
            // Init(false) is called on each construction, not only the first.
            if (false == CSingleton<SAHardwareImplementations>.CreateInstance().Init(false))
            {
                throw new Exception("failed to initialize Hardware Implementations");
            }
        }

        public abstract bool HandleMessage(ref KeyValueConnSource pKeyValConnSource);
        public abstract bool OnClose(ref KeyValueConnSource pKeyValConnSource);

    
       
        public AgentConnectionMgr AgentConnMgr
        { 
            get
            {
                return m_ConnMgr;
            }
            set
            {
                m_ConnMgr = value;
            }
        }

        public bool OnReceive(ref KeyValueConnSource pKeyValConnSource)
        {
            HandleMessage(ref pKeyValConnSource);
            // The result is true whatever HandleMessage returned.
            return true;
        }

        public abstract bool Init();
    
}
}
