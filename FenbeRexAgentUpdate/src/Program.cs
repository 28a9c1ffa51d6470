using System;
using System.IO;
using System.Reflection;

using FenbeRex.BelveRex;
using FenbeRex.TelnoNex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentUpdate
{
    /// <summary>
    /// The agent upgrade program. The worker (001 UpgradeSynchronizationEngine) starts it without
    /// arguments from the unpacked update folder; it hosts 006's MainUpgradeEngine.UpgradeAgent with
    /// the worker's zip extractor (001 ZipHelper.ExtractFile) and marks the upgraded agent's next
    /// start as an automatic upgrade, which 001 AgentStartupHandler reports.
    /// </summary>
    public class Program
    {
        static void Main()
        {
            MainUpgradeEngine oEngine = new MainUpgradeEngine();

            // The engine copies Logs\FenbeRexAgentLog.txt beside this program into the agent's Logs
            // folder when it ends.
            Log4cplus.InitLogger(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Log4cplus.LOGS_FOLDER_NAME, "FenbeRexAgentLog.txt"));

            MethodInfo pZipMethod = typeof(FenbeRex.AgentObjectsManager.Helpers.PostMsiUpgradeUtilities).Assembly
                .GetType("FenbeRex.AgentObjectsManager.FenbeRexHandlers.ZipHelper").GetMethod("ExtractFile");

            oEngine.UpgradeAgent(pZipMethod, eAgentStartupProperty.UPDATE_AGENT_REGULAR.ToString());
        }
    }
}
