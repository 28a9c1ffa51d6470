/*
 * Entry point that first calls the post-upgrade and registry-to-config helpers, then gets a
 * singleton launcher and drives it through Init, Start, Run and Stop before closing the log.
 */
using System.Windows.Forms;
using FenbeRex.AgentWorker;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex;

namespace FenbeRex.AgentWorker
{
    public class ApplicationAgent
    {
       
        static void Main(string[] args)
        {
            FenbeRex.AgentObjectsManager.Helpers.PostMsiUpgradeUtilities.InvokePostUpgrad();
            FenbeRex.ZendaNex.Configuration.RegistrySettings.AgentSettingToRegistryUtilities.RegistryToAgentConfigFile();

            AppWorkerLauncher  applauncher = FenbeRex.BelveRex.CSingleton<AppWorkerLauncher>.CreateInstance();

            if (!applauncher.Init())
            {
                Log4cplus.ERROR_LogMessage("Failed to initialize Agent app, exit");
            }
            else
            {
                applauncher.Start();
                applauncher.Run();
            }

            // Stop is reached on both paths, so the launcher is shut down even when Init fails.
            if (applauncher != null)
            {
                applauncher.Stop();
            }

            Log4cplus.Close();
        }
    }
}
