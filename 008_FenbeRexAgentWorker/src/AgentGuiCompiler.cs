/*
 * Abstract GUI compiler that only passes its connection manager to the base constructor, so it
 * also needs hardware initialization to succeed. HandleMessage and OnClose both throw, so a
 * subclass must override HandleMessage again before OnReceive can be used on it.
 */
using System;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
namespace FenbeRex.AgentWorker
{
    /// <summary>
    /// 
    /// Direvative AgentGuiCompiler Class
    /// 
    /// </summary>
    public abstract class AgentGuiCompiler : AgentCompilerBase
    {
        public AgentGuiCompiler(ref AgentConnectionMgr ConneMgr)
            : base(ref ConneMgr)
        {
        }

        #region AgentCompilerBase Interface Implementation

        public override bool HandleMessage(ref KeyValueConnSource pKeyValConnSource)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool OnClose(ref KeyValueConnSource pKeyValConnSource)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

    }
}
