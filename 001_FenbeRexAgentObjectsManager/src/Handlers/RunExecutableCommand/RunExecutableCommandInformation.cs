namespace FenbeRex.AgentObjectsManager.Handlers.RunExecutableCommand
{
    /// <summary>
    /// The server's runCommand request document, as the worker deserializes it.
    /// </summary>
    public class runExecutableCommand
    {
    }

    /// <summary>
    /// What the RunExecutableCommand device receives: the command and whether it came over SSL.
    /// </summary>
    public class RunExecutableCommandInformation
    {
        public runExecutableCommand CommandData;
        public bool SSLCommunication;
    }
}
