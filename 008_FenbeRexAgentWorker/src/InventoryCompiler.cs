/*
 * Compiler that keeps no state and returns true from Init, HandleMessage and OnClose without
 * reading its arguments.
 */
using System.Windows.Forms;
using FenbeRex.BelveRex;
using FenbeRex.AgentWorker;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex;

namespace FenbeRex.AgentWorker
{
    class InventoryCompiler : AgentCompilerBase
    {
        /// <summary>
        /// The connection manager is passed by reference straight to the base constructor.
        /// </summary>
        public InventoryCompiler(ref AgentConnectionMgr ConneMgr)
            : base(ref ConneMgr)
        {
        }

        public override bool HandleMessage(ref KeyValueConnSource pKeyValConnSource)
        {
            return true;
        }

        public override bool Init()
        {
            return true;
        }

        public override bool OnClose(ref KeyValueConnSource pKeyValConnSource)
        {
            return true;
        }
    }
}
