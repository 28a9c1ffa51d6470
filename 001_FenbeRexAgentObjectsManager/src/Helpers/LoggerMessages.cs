namespace FenbeRex.AgentObjectsManager.Helpers
{
    /// <summary>
    /// The texts of the "Enter" and "Leave" debug log lines.
    /// </summary>
    public static class LoggerMessages
    {
        public const string Enter = "Enter";
        public const string Leave = "Leave";
    }
}
