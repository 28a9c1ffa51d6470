using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>The uninstaller's command line, self-destruct and the start-up report.</summary>
    [Collection("Worker")]
    public class UninstallTests
    {
        /// <summary>
        /// The assembly is reached through a public type so that its internal types can be got by
        /// name.
        /// </summary>
        private static readonly Assembly Objects = typeof(FenbeRex.AgentObjectsManager.Helpers.PostMsiUpgradeUtilities).Assembly;
        private readonly WorkerFixture m_Worker;

        public UninstallTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }

        private static int Uninstaller(params string[] a_Args)
        {
            try
            {
                // The string array is wrapped in its own object array so Invoke passes it as
                // Main's one parameter rather than spreading it as the parameter list.
                return (int)typeof(UnInstallAgentUtilities.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { a_Args });
            }
            finally
            {
                // Main closes the logger, which this process's worker shares: open the worker's again.
                Log4cplus.InitLogger();
            }
        }

        /// <summary>Reads a file the agent is writing without keeping it from writing.</summary>
        internal static string ReadShared(string a_szPath)
        {
            // ReadWrite and Delete sharing let the agent keep writing, or remove the file, while
            // it is read.
            using (StreamReader oReader = new StreamReader(new FileStream(a_szPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                return oReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Reads the in-memory AgentConfig singleton, not the file on disk.
        /// </summary>
        private static string Property(string a_szHandler, string a_szName)
        {
            string szValue = null;
            ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), a_szHandler, a_szName, ref szValue);
            return szValue;
        }

        [Fact]
        public void TheCommandLineIsCheckedAndAFeaturePackUninstallAsksTheAgentToRemoveThatPack()
        {
            // ForceUninstall with no mode, and Everything with QuietMode and nothing more, are
            // both refused as bad parameters.
            Assert.Equal((int)eSAEnumerationsError.SAHW_ERR_BAD_PARAMS, Uninstaller("/c", "ForceUninstall"));
            Assert.Equal((int)eSAEnumerationsError.SAHW_ERR_BAD_PARAMS, Uninstaller("/c", "Everything", "QuietMode"));

            // The running stage, as the copy stage starts it: type, mode, agent folder, parent process.
            string szAgent = TestFolder.Create();
            // The request file is written into this folder and read back from it below.
            Directory.CreateDirectory(Path.Combine(szAgent, "PackManagerUpdater"));
            Assert.Equal(0, Uninstaller("ClassicUninstall", "UserInterfaceMode", szAgent, "-1"));

            string szRequest = File.ReadAllText(Path.Combine(szAgent, "PackManagerUpdater", "AgentUpdateModuleParam.xml"));
            Assert.Contains("SelectFeatureOperation=\"RemoveClassic\"", szRequest);
            Assert.Contains("<Uninstall>1</Uninstall>", szRequest);
            // A feature pack uninstall only writes the request, and the agent folder stays.
            Assert.True(Directory.Exists(szAgent));
        }

        [Fact]
        public void TheWorkersAssetIdReachesTheUninstallersReport()
        {
            // The uninstaller beside the worker reads the asset id from the worker's configuration.
            using (UnInstallAgentUtilities.UninstallAgentEngine oEngine = new UnInstallAgentUtilities.UninstallAgentEngine())
            {
                // Posts to the fixture's server, using the asset id found in the worker's
                // configuration.
                Assert.True(oEngine.SendServiceUninstalledMessageXmlFormat("Agent was uninstalled").Success);
            }
            lock (m_Worker.Server.Requests)
            {
                // Last match: an earlier run in this process may have posted the same description.
                string szReport = m_Worker.Server.Bodies.Select(b => Encoding.UTF8.GetString(b)).Last(b => b.Contains("<Description>Agent was uninstalled</Description>"));
                Assert.Contains("<AssetId>TESTASSET01</AssetId>", szReport);
            }
        }

        [Fact]
        public void TheOfflineDayCountRisesOncePerDayAndAtItsLimitTakesTheNamedBranch()
        {
            Type oType = Objects.GetType("FenbeRex.AgentObjectsManager.Handlers.SelfDestruct.SelfDestructHandler");
            // true lets Activator use a constructor that isn't public.
            object oHandler = Activator.CreateInstance(oType, true);
            // Writes private fields directly, so each tick starts from a state the test chose.
            Action<string, object> Set = (n, v) => oType.GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(oHandler, v);
            MethodInfo pTick = oType.GetMethod("TimerCallBack", BindingFlags.NonPublic | BindingFlags.Instance);
            string szUpdater = Path.Combine(Path.GetDirectoryName(Objects.Location), "PackManagerUpdater");
            string szLog = Path.Combine(TestFolder.Create(), "selfdestruct.log");

            // StopService type, limit 30 days, 10 counted so far, the last one today.
            Set("m_eSelfDestructType", eSelfDestructType.StopService);
            Set("m_iAutomaticUninstallThreshold", 30);
            Set("m_iOfflineCounter", 10);
            Set("m_LastOfflineDate", DateTime.Today);
            try
            {
                // The handler logs to its own file, so its lines can be read alone after Close.
                Log4cplus.InitLogger(szLog);
                // The stand-in refuses deploylogin: an offline day, but today was already counted.
                pTick.Invoke(oHandler, new object[] { null });
                // Offline again on the same day: the counter stays at 10.
                Assert.Equal(10, oType.GetField("m_iOfflineCounter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oHandler));

                // A day later the counter rises to 11 and is saved in the configuration.
                Set("m_LastOfflineDate", DateTime.Today.AddDays(-1));
                pTick.Invoke(oHandler, new object[] { null });
                Assert.Equal("11", Property("SelfDestructHandler", "OfflineCounter"));

                // 29 plus one new day reaches the limit of 30: the StopService branch runs and the
                // counter is reset to 0.
                Set("m_iOfflineCounter", 29);
                Set("m_LastOfflineDate", DateTime.Today.AddDays(-1));
                pTick.Invoke(oHandler, new object[] { null });
                // Close releases the log file before it is read.
                Log4cplus.Close();

                Assert.Equal("0", Property("SelfDestructHandler", "OfflineCounter"));
                string szText = File.ReadAllText(szLog);
                Assert.Contains("The self destruct Type is StopService", szText);
                // The service manager is Windows': the stop takes its error path here.
                Assert.Contains("Failed to invoke stop agent service", szText);
                // The StopService branch leaves no uninstall request in the updater folder.
                Assert.DoesNotContain("AgentUpdateModuleParam", string.Join(",", Directory.GetFiles(szUpdater)));
            }
            finally
            {
                // Back to the worker's log file.
                Log4cplus.InitLogger();
                // Never leave an uninstall request where the test worker's feature pack handler looks.
                foreach (string szFile in Directory.GetFiles(szUpdater, "*AgentUpdateModuleParam.xml")) File.Delete(szFile);
            }
        }

        [Fact]
        public void TheStartUpReportIsSentOnceAndNotAgainOnTheNextStart()
        {
            AgentConfig oConfig = CSingleton<AgentConfig>.CreateInstance();
            ConfigurationHelper.SetPropertiesValues(oConfig, "AgentStartupHandler", "AgentStartupProperty", "UPDATE_FROM_MSI");
            ConfigurationHelper.SetPropertiesValues(oConfig, "AgentStartupHandler", "OldAgentVersion", "0.9.0.0");
            ConfigurationHelper.SetPropertiesValues(oConfig, "AgentStartupHandler", "SleepBetweenSending", "100");
            ConfigurationHelper.SetPropertiesValues(oConfig, "AgentStartupHandler", "UpdateMessageToServerSuccessfullySent", "false");
            MethodInfo pReInit = Objects.GetType("FenbeRex.AgentObjectsManager.FenbeRexHandlers.AgentActionsHelper").GetMethod("ReInitializeDevice");
            Func<int> Reports = () =>
            {
                lock (m_Worker.Server.Requests)
                {
                    return m_Worker.Server.Bodies.Count(b => Encoding.UTF8.GetString(b).Contains("Agent upgraded from 0.9.0.0 to"));
                }
            };

            // ReInitializeDevice rebuilds the start-up device as a fresh start would.
            pReInit.Invoke(null, new object[] { oConfig, "AgentStartup" });
            Assert.True(WorkerFixture.WaitFor(() => Reports() == 1, 15000));
            // The sent flag must reach the file, or the next start would report again.
            Assert.True(WorkerFixture.WaitFor(() => WorkerFixture.ConfigFileText().Contains("\"UpdateMessageToServerSuccessfullySent\" value=\"true\""), 5000));

            pReInit.Invoke(null, new object[] { oConfig, "AgentStartup" });
            // One second is ten times SleepBetweenSending, time enough for a second report to
            // appear if one were due.
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(1, Reports());
        }
    }
}
