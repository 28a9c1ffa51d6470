/*
 * Builds a new login record on each call from the machine ID singleton, the agent's HTTP
 * configuration and the current process environment. Nothing is checked: empty or null values are
 * copied as they are, unlike in MessageFunctions.Init.
 */
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Configuration
{
    public class GenerateLoginInformation
    {
        public static loginInformationType BuildLoginInformation()
        {
            // Login information to fill
            loginInformationType oLoginInformationType = null;
            // Get the fenberex configuration
            AgentConfig oAgentConfig = null;
            // Machine ID
            IMachineID pIMachineId = null;

            // Init the type
            oLoginInformationType = new loginInformationType();
            // Get the agent configuration
            oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            // Get the machine ID 
            pIMachineId = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();

            oLoginInformationType.SenderID = pIMachineId.MachineID;
            oLoginInformationType.account = oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
            // The password field takes the configured Serial value.
            oLoginInformationType.password = oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Serial;
            oLoginInformationType.MachineName = System.Environment.MachineName;
            oLoginInformationType.userName = string.Format("{0}\\{1}", System.Environment.UserDomainName, System.Environment.UserName);

            return oLoginInformationType;
        }
    }
}
