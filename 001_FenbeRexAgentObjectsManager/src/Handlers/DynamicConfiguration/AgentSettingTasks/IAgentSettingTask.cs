/*
 * Declares a settings task with four operations: take arguments, verify, apply them to an
 * AgentConfig together with the calling handler, and report the last error through ref parameters.
 */
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;

namespace FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration.AgentSettingTasks
{
    internal interface IAgentSettingTask
    {
        bool InitSettings(object[] Args);
        bool VerifySettings();
        bool ApplySettings(AgentConfig a_pAgentConfig, IHandler a_pCallingHandler);
        bool GetErrorDetails(ref eSAEnumerationsError a_ELastError, ref string a_szErrorDnformation);
    }
}
