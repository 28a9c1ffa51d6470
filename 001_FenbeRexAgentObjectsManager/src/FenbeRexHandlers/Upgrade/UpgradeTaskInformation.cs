using System;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.Upgrade
{
    /// <summary>
    /// The Upgrade  Task  Information
    /// </summary>
    internal class UpgradeTaskInformation
    {
        /// <summary>
        /// The Upgrade Target Version 
        /// </summary>
        protected string a_szTargetUpgradeVersion;

        /// <summary>
        /// The Constructor
        /// </summary>
        public UpgradeTaskInformation()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// The Upgrade Target Version 
        /// </summary>
        public string TargetUpgradeVersion
        {
            // Holds the version exactly as the handler received it from the server, so it may
            // still include the "aa." prefix. It is null until the handler sets it.
            get { return a_szTargetUpgradeVersion; }
            set { a_szTargetUpgradeVersion = value; }
        }
    }
}
