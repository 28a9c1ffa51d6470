using System;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.BelveRex;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// This class build the machine agent version information inventory
    /// </summary>
    class AgentVersionInventory
    {
        /// <summary>
        /// This function build the machine agent version inventory
        /// </summary>
        /// <param name="a_szAgentVersion">OUT the agent version in string</param>
        /// <returns>Return Error object, In the Error Object SetError method with the failure code , reason and stack trace if any failure was occurred during process</returns>
        public FenbeRex.ZendaNex.Error.Error BuildAgentVersionInventory(ref string a_szAgentVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // The returned Error is created first inside the try, so the catch can record an
            // exception from the configuration lookup on an existing object.
            Error error = null;
            AgentConfig agentSettings = null;
            try
            {
                error = new Error();
                agentSettings = CSingleton<AgentConfig>.CreateInstance();
                // The version string is read as stored in the AgentConfig singleton. A missing
                // configuration section raises NullReferenceException, which is caught and
                // returned in the Error instead of being thrown.
                a_szAgentVersion = agentSettings.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }
    }
}
