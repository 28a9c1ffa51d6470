using FenbeRex.ZendaNex.Error;

namespace FenbeRex.SessionUtilities
{
    /// <summary>
    /// What HandleNamePipeCommunicationThread calls when the agent sends "ProcessExit": the
    /// operation behind the pipe stops (PatchManagementOperationEngine).
    /// </summary>
    interface INamePipeCommunicationControlInterface
    {
        Error StopCommandReceived();
    }
}
