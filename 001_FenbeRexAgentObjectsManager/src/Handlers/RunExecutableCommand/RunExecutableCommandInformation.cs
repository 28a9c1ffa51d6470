namespace FenbeRex.AgentObjectsManager.Handlers.RunExecutableCommand
{
    /// <summary>
    /// The server's runCommand request document, as the worker deserializes it:
    /// &lt;runExecutableCommand&gt;&lt;executable/&gt;&lt;parameters/&gt;&lt;/runExecutableCommand&gt;.
    /// </summary>
    public class runExecutableCommand
    {
        /// <summary>The path of the executable to run.</summary>
        public string executable;

        /// <summary>Its command-line parameters, as one string.</summary>
        public string parameters;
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
