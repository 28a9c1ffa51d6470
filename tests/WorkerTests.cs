using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using FenbeRex.AgentObjectsManager;
using FenbeRex.AgentWorker;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>
    /// The worker started as ApplicationAgent.Main starts it, against a local server that answers
    /// the poll with queued requests.
    /// </summary>
    public sealed class WorkerFixture : IDisposable
    {
        /// <summary>
        /// Each getmsg poll takes one request, and an empty answer means none is waiting.
        /// </summary>
        public readonly ConcurrentQueue<string> QueuedRequests = new ConcurrentQueue<string>();
        /// <summary>Answers by the path's last part; an answer that writes the response itself returns null.</summary>
        public readonly ConcurrentDictionary<string, Func<System.Net.HttpListenerContext, string>> Answers =
            new ConcurrentDictionary<string, Func<System.Net.HttpListenerContext, string>>();
        public readonly LocalHttpServer Server;
        public readonly AppWorkerLauncher Launcher;
        /// <summary>The UDP acceleration listener's port.</summary>
        public readonly int UdpPort;

        public WorkerFixture()
        {
            Server = new LocalHttpServer(oContext =>
            {
                string szPath = oContext.Request.Url.AbsolutePath;
                string szRequest;
                Func<System.Net.HttpListenerContext, string> oAnswer;
                // Answers are tried first, so a test can override any path. The key is the last
                // path segment, as in Update.zip for /download/Update.zip.
                if (Answers.TryGetValue(szPath.Substring(szPath.LastIndexOf('/') + 1), out oAnswer)) return oAnswer(oContext);
                if (szPath.EndsWith("/getmsg")) return QueuedRequests.TryDequeue(out szRequest) ? szRequest : "";
                if (szPath.EndsWith("/getGenerateAssetId")) return "TESTASSET01";
                return "";
            });
            // Port 0 lets the system choose a free port. The probe is closed, so the listener can
            // bind it.
            using (System.Net.Sockets.UdpClient oProbe = new System.Net.Sockets.UdpClient(0)) UdpPort = ((System.Net.IPEndPoint)oProbe.Client.LocalEndPoint).Port;
            string szConfigPath = AgentConfig.GetFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(szConfigPath));
            // Written before Launcher.Init so the worker loads it. Each Replace changes the
            // shipped value only where the text matches exactly, and leaves it as it is otherwise.
            File.WriteAllText(szConfigPath, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AgentConfigurationFile.xml"))
                .Replace("http://127.0.0.1:8080", Server.Url.TrimEnd('/'))
                .Replace("<PollingTime>10000</PollingTime>", "<PollingTime>500</PollingTime>")
                .Replace("\"EnableEmbeddedServices\" value=\"0\"", "\"EnableEmbeddedServices\" value=\"1\"")
                .Replace("\"EnableTeamViewer\" value=\"0\"", "\"EnableTeamViewer\" value=\"1\"")
                .Replace("<Handler Name=\"UDPAccelerationHandler\" Enable=\"0\">", "<Handler Name=\"UDPAccelerationHandler\" Enable=\"1\">")
                .Replace("<Property Name=\"updport\" value=\"0\" />", "<Property Name=\"updport\" value=\"" + UdpPort + "\" />")
                .Replace("\"SpanTime\" value=\"30000\"", "\"SpanTime\" value=\"2000\"")
                .Replace("\"SpanTime\" value=\"300000\"", "\"SpanTime\" value=\"2000\""));

            Launcher = CSingleton<AppWorkerLauncher>.CreateInstance();
            Assert.True(Launcher.Init());
            Assert.True(Launcher.Start());
        }

        public static bool WaitFor(Func<bool> a_Condition, int a_iMilliseconds)
        {
            // The condition is tested before any sleep and then every 100 ms. False means the
            // deadline passed without it holding.
            DateTime oEnd = DateTime.Now.AddMilliseconds(a_iMilliseconds);
            while (!a_Condition())
            {
                if (DateTime.Now > oEnd) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// The configuration file as the agent last wrote it: read under the mutex AgentConfig
        /// writes it under, so never while a flush has it half-written.
        /// </summary>
        public static string ConfigFileText()
        {
            using (Mutex oMutex = new Mutex(false, ApplicationDefinitions.GLOBAL_MUTEX_NAME))
            {
                // An abandoned mutex is still acquired by this thread, so the read goes on and the
                // release below stays due.
                try { oMutex.WaitOne(); } catch (AbandonedMutexException) { }
                try { return File.ReadAllText(AgentConfig.GetFilePath()); }
                finally { oMutex.ReleaseMutex(); }
            }
        }

        /// <summary>The file the worker logs to: this process's logger's file.</summary>
        public static string LogFile
        {
            // The private static path the logger was last opened with.
            get { return (string)typeof(FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus).GetField("m_szLogFilePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        public static void Enqueue(string a_szServerText)
        {
            object oText = a_szServerText;
            // Put on the queue as if it came from the polling server, without waiting for a poll.
            KeyValueConnSource oItem = new KeyValueConnSource(IncomingMessageMethod.POLLING_SERVER_HTTP, ref oText, false);
            Assert.True(CSingleton<HandleAgentMsgQMgr>.CreateInstance().Enqueue(ref oItem));
        }

        public void Dispose()
        {
            // Stopped first, since the worker keeps polling Server until it stops.
            Launcher.Stop();
            Server.Dispose();
        }
    }

    /// <summary>One worker for every test class that needs it: its state is process-wide.</summary>
    [CollectionDefinition("Worker")]
    public class WorkerCollection : ICollectionFixture<WorkerFixture>
    {
    }

    [Collection("Worker")]
    public class WorkerTests
    {
        private readonly WorkerFixture m_Worker;

        public WorkerTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }

        private static string DisableAgent
        {
            get { return CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent; }
        }

        [Fact]
        public void AQueuedRequestGoesFromThePollThroughItsDeviceToItsHandler()
        {
            // The worker must start enabled, or the Y below would prove nothing.
            Assert.Equal("N", DisableAgent);
            try
            {
                m_Worker.QueuedRequests.Enqueue("DisableAsset");

                Assert.True(WorkerFixture.WaitFor(() => DisableAgent == "Y", 30000));
                lock (m_Worker.Server.Requests)
                {
                    // The poll carries account 1234 and the asset id returned by
                    // getGenerateAssetId.
                    Assert.Contains(m_Worker.Server.Requests, r => r.StartsWith("GET /getmsg?accountID=1234&compID=TESTASSET01"));
                    Assert.Contains(m_Worker.Server.Requests, r => r.StartsWith("POST /agententry?deflate=1"));
                }
                // The handler sets the value in memory first, then saves the file.
                Assert.True(WorkerFixture.WaitFor(() => WorkerFixture.ConfigFileText().Contains("<DisableAgent>Y</DisableAgent>"), 5000));
            }
            finally
            {
                // A disabled agent polls every few minutes: every later test needs it enabled.
                WorkerFixture.Enqueue("EnableAsset");
                Assert.True(WorkerFixture.WaitFor(() => DisableAgent == "N", 10000));
            }
        }

        [Fact]
        public void OnlyRequestsWithAVisitorAreRun()
        {
            HandleAgentMsgQMgr oManager = CSingleton<HandleAgentMsgQMgr>.CreateInstance();
            DictionaryGuard<string, string> oUnknown = new DictionaryGuard<string, string>();
            oUnknown.Add("noSuchRequest", "");
            // A request with no visitor is refused at once.
            Assert.False(oManager.HandleHttpCompilerCommandMsgQ(ref oUnknown, false));

            DictionaryGuard<string, string> oKnown = new DictionaryGuard<string, string>();
            oKnown.Add("forceFlip", "");
            // The flag is checked right away, under the handler's own lock, since forceFlip sets
            // it before the call returns.
            Assert.True(oManager.HandleHttpCompilerCommandMsgQ(ref oKnown, false));
            lock (CSingleton<HttpGetReqHandler>.CreateInstance().SyncForceFlipToFenbeRexServer)
            {
                Assert.True(CSingleton<HttpGetReqHandler>.CreateInstance().ForceFlipToFenbeRexServer);
            }
        }

        [Fact]
        public void RequestsWaitWhileExecutionIsBlocked()
        {
            HandleAgentMsgQMgr oManager = CSingleton<HandleAgentMsgQMgr>.CreateInstance();
            Assert.Equal("N", DisableAgent);
            try
            {
                oManager.SetMessagesBlockingExecuteFlag(true);
                try
                {
                    WorkerFixture.Enqueue("DisableAsset");
                    // Two seconds with execution blocked and the request queued: the value must
                    // still be N.
                    Thread.Sleep(2000);
                    Assert.Equal("N", DisableAgent);
                }
                finally
                {
                    oManager.SetMessagesBlockingExecuteFlag(false);
                }
                // Once execution is unblocked, the waiting request runs.
                Assert.True(WorkerFixture.WaitFor(() => DisableAgent == "Y", 10000));
            }
            finally
            {
                WorkerFixture.Enqueue("EnableAsset");
                Assert.True(WorkerFixture.WaitFor(() => DisableAgent == "N", 10000));
            }
        }

        [Fact]
        public void OnlyEnabledDevicesAreFound()
        {
            DeviceManager oDevices = CSingleton<DeviceManager>.CreateInstance();
            DeviceInfoClass oInfo;
            Assert.Equal(eSAEnumerationsError.SAHW_NO_ERR, oDevices.FindDeviceInfo("disableagent", out oInfo));
            Assert.NotNull(oInfo.m_pDevice);
            // A device that isn't enabled gets the same error as an unknown name, with a null out
            // value.
            Assert.Equal(eSAEnumerationsError.SAHW_ERR_CANT_FIND_DEVICE, oDevices.FindDeviceInfo("ProxyPatchManagement", out oInfo));
            Assert.Null(oInfo);
            Assert.Equal(eSAEnumerationsError.SAHW_ERR_CANT_FIND_DEVICE, oDevices.FindDeviceInfo("NoSuchDevice", out oInfo));
        }

        [Fact]
        public void TheResetWorkerEventEndsRun()
        {
            // Settings changes and redirects run by other tests leave the event set (the worker
            // restarts after them by design): cleared first, so only this test's event ends Run.
            using (EventWaitHandle oClose = new EventWaitHandle(false, EventResetMode.AutoReset, ApplicationDefinitions.FENBEREX_CLOSE_AGENT_EVENT_NAME)) oClose.Reset();
            // Run blocks, so it gets its own thread. The Join proves that the reset event ended it
            // within 10 seconds.
            Thread oRun = new Thread(() => m_Worker.Launcher.Run());
            oRun.Start();
            object oData = null;
            Assert.True(CSingleton<GlobalListener>.CreateInstance().Invoke(new object[] { 0L, eSAHWEventID.SAHW_RESET_AGENT_WORKER_EVENT, oData }));
            Assert.True(oRun.Join(10000));
        }
    }
}
