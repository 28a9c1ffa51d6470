using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.AgentWorker.Visitors;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using Xunit;

namespace FenbeRex.Tests
{
    [Collection("Worker")]
    public class MonitoringTests
    {
        private readonly WorkerFixture m_Worker;

        public MonitoringTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }


        /// <summary>The inflated bodies of the posts to a servlet from the a_iFrom'th request on.</summary>
        private List<string> PostsTo(string a_szServlet, int a_iFrom)
        {
            List<string> oBodies = new List<string>();
            lock (m_Worker.Server.Requests)
            {
                for (int i = a_iFrom; i < m_Worker.Server.Requests.Count; i++)
                {
                    // The "?" after the servlet name keeps servlets with a longer name from
                    // matching. Every body of such a post is inflated as zlib.
                    if (m_Worker.Server.Requests[i].StartsWith("POST /" + a_szServlet + "?"))
                    {
                        oBodies.Add(ZlibBody.Text(m_Worker.Server.Bodies[i]));
                    }
                }
            }
            return oBodies;
        }

        [Fact]
        public void AMonitoringRequestConfiguresTheHandlersAndTheirSamplesArePosted()
        {
            string szProcess = Process.GetCurrentProcess().ProcessName;
            AgentConfig oConfig = CSingleton<AgentConfig>.CreateInstance();
            CSingleton<AgentHashPersistent>.CreateInstance().m_szSoftWareHash = null;
            int iFrom;
            // Only requests from this point on are searched.
            lock (m_Worker.Server.Requests) { iFrom = m_Worker.Server.Requests.Count; }
            try
            {
                // The items are: this process, a process that does not exist, a service that does
                // not exist, CPU and memory usage, and comp_update.
                m_Worker.QueuedRequests.Enqueue(string.Format("monitoringpr_{0},pr_nosuchprocess,ser_nosuchservice,per_cpuUsage,per_memUsage,comp_update", szProcess));

                Assert.True(WorkerFixture.WaitFor(() => PostsTo("monitoragent", iFrom).Any(b => b.Contains("services,nosuchservice,")), 30000));
                // Samples may be posted more than once; the latest post that holds the service
                // line is checked.
                string szSamples = PostsTo("monitoragent", iFrom).Last(b => b.Contains("services,nosuchservice,"));
                // Each sample line ends with 1 when the process runs and 0 when it is not found.
                Assert.Matches("processes," + szProcess + ",[^\n]*,1", szSamples);
                Assert.Matches("processes,nosuchprocess,[^\n]*,0", szSamples);
                Assert.Matches("services,nosuchservice,[^\n]*,0", szSamples);
                Assert.Matches(@"performance,memUsage,[^\n]*,\d", szSamples);
                Assert.Contains(PostsTo("agententry", iFrom), b => b.Contains("<statusCode>600</statusCode>"));

                Assert.Equal(1, ConfigurationHelper.FindHandler("ProcessMonitorHandler", oConfig).Enable);
                Assert.Equal(new[] { szProcess, "nosuchprocess" }, ConfigurationHelper.FindHandler("ProcessMonitorHandler", oConfig).HandlerPropertyList.Select(p => p.value));
                Assert.Equal(0, ConfigurationHelper.FindHandler("MemoryRatioHandler", oConfig).Enable);
                // Checking the saved file shows that the handler settings were flushed to disk,
                // not only changed in memory.
                Assert.Contains("<Handler Name=\"StartUpServicesHandler\" Enable=\"1\">", WorkerFixture.ConfigFileText());
                Assert.Equal(1, ConfigurationHelper.FindHandler("SoftwareHandler", oConfig).Enable);

                // The real-time pass finds the software changed, keeps its hash and reports it.
                Assert.True(WorkerFixture.WaitFor(() => PostsTo("agententry", iFrom).Any(b => b.Contains("<statusCode>0</statusCode>")), 30000));
                Assert.NotNull(CSingleton<AgentHashPersistent>.CreateInstance().m_szSoftWareHash);
            }
            finally
            {
                // A request with no items turns every monitor off again.
                WorkerFixture.Enqueue("monitoring,");
                // Waiting for both handlers to be disabled keeps later tests from running with
                // monitors still on.
                Assert.True(WorkerFixture.WaitFor(() => ConfigurationHelper.FindHandler("ProcessMonitorHandler", oConfig).Enable == 0 && ConfigurationHelper.FindHandler("SoftwareHandler", oConfig).Enable == 0, 10000));
            }
        }

        private static Dictionary<string, Dictionary<string, object>> ParseMonitoringData(string a_szData)
        {
            MonitoringRequestVisitor oVisitor = new MonitoringRequestVisitor();
            oVisitor.AgentData = a_szData;
            Assert.True((bool)typeof(MonitoringRequestVisitor).GetMethod("ParseServerParameters", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(oVisitor, null));
            return oVisitor.ServerParameterDictionary;
        }

        [Fact]
        public void TheMonitoringListIsSortedByPrefixAndUnknownItemsAreSkipped()
        {
            // Keys come out in a fixed prefix order, not input order. xyz_unknown, the empty item,
            // the repeated pr_explorer.exe and the bare "pr_" are dropped.
            Dictionary<string, Dictionary<string, object>> oItems = ParseMonitoringData("pr_explorer.exe,ser_Spooler,per_cpuUsage,per_hdUsage_c,custDiskCheck,network_activity_eth0,comp_update,xyz_unknown,,pr_explorer.exe,pr_");
            Assert.Equal(new[] { "pr_", "ser_", "per_", "cust", "network_activity_", "comp_update" }, oItems.Keys);
            Assert.Equal(new[] { "explorer.exe" }, oItems["pr_"].Keys);
            Assert.Equal(new[] { "Spooler" }, oItems["ser_"].Keys);
            Assert.Equal(new[] { "cpuUsage", "hdUsage_c" }, oItems["per_"].Keys);
            // "cust" items keep the whole item as both key and value; the other prefixes are
            // stripped from their keys.
            Assert.Equal("custDiskCheck", oItems["cust"]["custDiskCheck"]);
            Assert.Equal(new[] { "eth0" }, oItems["network_activity_"].Keys);
            Assert.Equal(new[] { "comp_update" }, oItems["comp_update"].Keys);

            // Text with no known prefix yields no items.
            Assert.Empty(ParseMonitoringData("nothing to monitor"));
        }

        [Fact]
        public void ARealTimePassWithoutItsHandlerReferencesSkipsThemAndGoesOn()
        {
            string szFile = Path.Combine(TestFolder.Create(), "AgentConfigurationFile.xml");
            // The copy leaves out the lines that reference the software, hardware and storage
            // handlers, so the real-time handler cannot find them.
            File.WriteAllLines(szFile, File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AgentConfigurationFile.xml"))
                .Where(l => !l.Contains("value=\"SoftwareHandler\"") && !l.Contains("value=\"HardwareHandler\"") && !l.Contains("value=\"StorageHandler\"")));
            AgentConfig oConfig = new AgentConfig();
            Assert.True(oConfig.LoadConf(szFile).Success);
            Type oType = typeof(FenbeRex.AgentObjectsManager.Helpers.PostMsiUpgradeUtilities).Assembly
                .GetType("FenbeRex.AgentObjectsManager.FenbeRexHandlers.RealTimeMonitoring.RealTimeMonitoringHandler");
            // Passing true allows a non-public constructor.
            object oHandler = Activator.CreateInstance(oType, true);
            // The handler is set up from the RTMonitoringHandler section of the reduced
            // configuration.
            Assert.True((bool)oType.GetMethod("InitInternalHandler", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(oHandler, new object[] { ConfigurationHelper.FindHandler("RTMonitoringHandler", oConfig) }));

            // The monitor thread's pass: a missing reference is logged and skipped, not thrown.
            oType.GetMethod("DoMonitoring", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(oHandler, new object[] { oConfig });
            // The skipped reference is named in the worker's log file.
            Assert.Contains("Can not find Handler in config file StorageHandler", UninstallTests.ReadShared(WorkerFixture.LogFile));
        }
    }
}
