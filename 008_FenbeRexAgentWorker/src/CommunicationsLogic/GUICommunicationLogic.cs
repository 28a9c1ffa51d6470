using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.AgentObjectsManager;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Communication;

namespace FenbeRex.AgentWorker.CommunicationsLogic
{
    /// <summary>
    /// A class that contains all  Fenberex Agent communications logic ,which are:
    /// Pipe communications between Fenberex Agent worker and Fenberex Agent UI .
    /// </summary>
    public class GUICommunicationLogic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GUICommunicationLogic"/> class.
        /// </summary>
        public GUICommunicationLogic()
        {
        }
    }
}
