namespace FenbeRex.AgentObjectsManager.Handlers.SendAgentLogs
{
    /// <summary>
    /// Folder names inside the patch agent's installation folder (LandetroInstallationPath) whose
    /// files go into the agent log archive.
    /// </summary>
    static class Constants
    {
        /// <summary>
        /// The patch agent's scan folder.
        /// </summary>
        public const string Sasystm99ScanDirectory = "Sasystm99";

        /// <summary>
        /// The patch agent's log folder.
        /// </summary>
        public const string LogsFolderName = "Logs";
    }
}
