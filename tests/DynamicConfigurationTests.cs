using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>changeAgentSettings through the worker to the dynamic configuration handler and its tasks.</summary>
    [Collection("Worker")]
    public class DynamicConfigurationTests
    {
        /// <summary>
        /// The text after the changeAgentSettings command is a v2 settings document; each test
        /// appends a settingsId, its sections and the closing tag.
        /// </summary>
        private const string V2_HEAD = "changeAgentSettings<agen:agentSettingsv2 xmlns:agen=\"http://telvero.com/server/conf/agentSettingsv2\"><agen:protocolId>1</agen:protocolId>";
        /// <summary>
        /// {0} takes the log level name. The accountId and accountSerial here are what the
        /// deploylogin check sends as accountID=5678&amp;serial=1111-2222.
        /// </summary>
        private const string V2_GENERAL = "<agen:AgentGeneralSettings><agen:LogLevel>{0}</agen:LogLevel><agen:shortcutName>FenbeRex</agen:shortcutName><agen:hotKey>122</agen:hotKey>"
                                        + "<agen:accountSerial>1111-2222</agen:accountSerial><agen:accountId>5678</agen:accountId><agen:submitSrShortcut>true</agen:submitSrShortcut></agen:AgentGeneralSettings>";
        private readonly WorkerFixture m_Worker;

        public DynamicConfigurationTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
            // The configuration as the worker loaded it, whatever other tests left in memory.
            Assert.True(CSingleton<AgentConfig>.CreateInstance().LoadConf().Success);
        }

        private static string ConfigFile
        {
            get { return WorkerFixture.ConfigFileText(); }
        }

        /// <summary>Whether a post to the servlet carried the text (bodies inflated when deflate=1).</summary>
        internal static bool Posted(WorkerFixture a_Worker, string a_szServlet, string a_szText)
        {
            // The server thread adds to Requests and Bodies together under this lock, so index i
            // names the same request in both lists.
            lock (a_Worker.Server.Requests)
            {
                for (int i = 0; i < a_Worker.Server.Requests.Count; i++)
                {
                    byte[] aBody = a_Worker.Server.Bodies[i];
                    // Bodies shorter than 2 bytes are skipped because ZlibBody.Text drops a 2-byte
                    // header and would be handed a negative length.
                    if (!a_Worker.Server.Requests[i].StartsWith("POST /" + a_szServlet) || aBody.Length < 2) continue;
                    string szBody = Encoding.UTF8.GetString(aBody);
                    if (a_Worker.Server.Requests[i].Contains("deflate=1"))
                        szBody = ZlibBody.Text(aBody);
                    if (szBody.Contains(a_szText)) return true;
                }
            }
            return false;
        }

        [Fact]
        public void AV0AndAV2LogLevelChangeAreAppliedAndSaved()
        {
            WorkerFixture.Enqueue("changeAgentSettings<agentSettings xmlns=\"http://telvero.com/server/conf/agentSettings\"><AgentGeneralSettings><LogLevel>fatal</LogLevel></AgentGeneralSettings></agentSettings>");
            // The level arrives as a name and is saved as a number: "fatal" is written as 0 and
            // "debug" as 3.
            Assert.True(WorkerFixture.WaitFor(() => ConfigFile.Contains("<LogLevel>0</LogLevel>"), 10000));

            WorkerFixture.Enqueue(V2_HEAD + "<agen:settingsId>7</agen:settingsId>" + string.Format(V2_GENERAL, "debug") + "</agen:agentSettingsv2>");
            Assert.True(WorkerFixture.WaitFor(() => ConfigFile.Contains("<LogLevel>3</LogLevel>"), 10000));
            // A v2 document also saves its settingsId as the AgentSettingsID property.
            Assert.Contains("<Property Name=\"AgentSettingsID\" value=\"7\" />", ConfigFile);
            Assert.Equal(3, CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.LogLevel);
        }

        [Fact]
        public void ANewServerThatRefusesTheLicenceIsReportedAndNothingIsSaved()
        {
            string szBefore = ConfigFile;
            WorkerFixture.Enqueue(V2_HEAD + "<agen:settingsId>8</agen:settingsId><agen:ProxySettings><agen:Port>0</agen:Port></agen:ProxySettings><agen:ServerNetwork><agen:Url>"
                                  + m_Worker.Server.Url.TrimEnd('/') + "</agen:Url></agen:ServerNetwork>" + string.Format(V2_GENERAL, "fatal") + "</agen:agentSettingsv2>");

            // The failure report posted to agententry names the settingsId that was refused, here
            // 8.
            Assert.True(WorkerFixture.WaitFor(() => Posted(m_Worker, "agententry", "to 8 has been failed"), 15000));
            lock (m_Worker.Server.Requests)
            {
                Assert.Contains(m_Worker.Server.Requests, r => r.StartsWith("GET /deploylogin?accountID=5678&serial=1111-2222"));
            }
            // A refused licence leaves both the file and the in-memory level untouched, even
            // though the request asked for fatal.
            Assert.Equal(szBefore, ConfigFile);
            Assert.Equal(3, CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.LogLevel);
        }

        [Fact]
        public void ATaskThatFailsToApplyRollsTheFileBack()
        {
            // The shortcut settings cannot be applied to a configuration without the HotKey device;
            // the log level task before it has already changed the configuration in memory.
            AgentConfig oConfig = CSingleton<AgentConfig>.CreateInstance();
            oConfig.m_AgentCommunication.m_oAgentSettingsConfig.FirstTime = "N";
            Assert.True(oConfig.FlushConfig().Success);
            // The device is removed only in memory, after the flush, so the file still holds it
            // and a rollback must keep it.
            oConfig.Devices.RemoveAll(d => d.Name == "HotKey");
            try
            {
                WorkerFixture.Enqueue(V2_HEAD + "<agen:settingsId>9</agen:settingsId>" + string.Format(V2_GENERAL, "fatal") + "</agen:agentSettingsv2>");

                Assert.True(WorkerFixture.WaitFor(() => Posted(m_Worker, "agententry", "to 9 has been failed"), 15000));
                Assert.Contains("<FirstTime>Y</FirstTime>", ConfigFile);
                Assert.Contains("<LogLevel>3</LogLevel>", ConfigFile);
                Assert.Contains("<Device Name=\"HotKey\"", ConfigFile);
                // The rolled-back file must not record the settingsId of the failed request.
                Assert.DoesNotContain("\"AgentSettingsID\" value=\"9\"", ConfigFile);
            }
            finally
            {
                // The worker restarts on the rolled-back file; here the file is reloaded instead.
                Assert.True(oConfig.LoadConf().Success);
                // Keeps the logger's level in line with the reloaded configuration, so later tests
                // do not log at the level of the failed request.
                Log4cplus.SetLogLevel(oConfig.m_AgentCommunication.m_oAgentSettingsConfig.LogLevel);
            }
        }
    }
}
