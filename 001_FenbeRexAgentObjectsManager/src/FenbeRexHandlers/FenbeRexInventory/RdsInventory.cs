using System;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The RDS part of the inventory: the RDS this agent is configured to reach the server through;
    /// and its control-character cleaner.
    /// </summary>
    class RdsInventory
    {
        /// <summary>
        /// The name and URL from the configuration, empty when the agent has no RDS.
        /// </summary>
        public Error InvokeRdsInventory(ref inventoryTypeRdsInformation a_pInventoryRds)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            try
            {
                oError = new Error();
                AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                a_pInventoryRds = new inventoryTypeRdsInformation();
                a_pInventoryRds.rdsName = oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName;
                a_pInventoryRds.rdsUrl = oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters.URL;
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pInventoryRds = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>The string fields of the RDS information.</summary>
        public Error CleanControlCharsFromData(inventoryTypeRdsInformation a_pInventoryRds)
        {
            return XmlHelper.FixInventorySectionStrings<inventoryTypeRdsInformation>(a_pInventoryRds);
        }
    }
}
