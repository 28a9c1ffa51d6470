using System;
using System.IO;
using FenbeRex.AgentWorker;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>getRedirect, updateAccountId and rdsRedirect through the worker to the redirecting handlers.</summary>
    [Collection("Worker")]
    public class RedirectingTests
    {
        private readonly WorkerFixture m_Worker;

        public RedirectingTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
            // The configuration as the worker loaded it, whatever other tests left in memory.
            Assert.True(CSingleton<AgentConfig>.CreateInstance().LoadConf().Success);
        }

        /// <summary>
        /// Read fresh on each access, so it can be polled inside WaitFor.
        /// </summary>
        private static string ConfigFile
        {
            get { return WorkerFixture.ConfigFileText(); }
        }

        private bool ServerGotAfter(int a_iFirst, string a_szRequestStart)
        {
            lock (m_Worker.Server.Requests)
            {
                // Searching from a_iFirst counts only requests sent after the count was taken.
                return m_Worker.Server.Requests.FindIndex(a_iFirst, r => r.StartsWith(a_szRequestStart)) >= 0;
            }
        }

        private int ServerRequestCount
        {
            get { lock (m_Worker.Server.Requests) return m_Worker.Server.Requests.Count; }
        }

        [Fact]
        public void ARedirectToAServerThatRefusesTheLicenceIsReportedAndNotSaved()
        {
            // Every request to the new server is answered "REFUSED".
            using (LocalHttpServer oNewServer = new LocalHttpServer(oContext => "REFUSED"))
            {
                // Snapshot of the whole file, compared byte for byte after the refusal.
                string szBefore = ConfigFile;
                WorkerFixture.Enqueue("getRedirect,getRedirect<getAgentRedirect xmlns=\"http://telvero.com/server/conf/getAgentRedirect\"><command>redirect</command><AgentRedirectParams><serverUrl>"
                                      + oNewServer.Url.TrimEnd('/') + "</serverUrl><serverSerial>1111-2222</serverSerial><accountId>5678</accountId><proxyPort>0</proxyPort></AgentRedirectParams></getAgentRedirect>");

                Assert.True(WorkerFixture.WaitFor(() => DynamicConfigurationTests.Posted(m_Worker, "activityLogEntry", "was refused"), 15000));
                lock (oNewServer.Requests)
                {
                    // The new server is asked with the account and serial from the redirect.
                    Assert.Contains("GET /deploylogin?accountID=5678&serial=1111-2222&protocolVersion=1", oNewServer.Requests);
                }
                Assert.Equal(szBefore, ConfigFile);
            }
        }

        [Fact]
        public void AnUpdatedAccountIsSavedAndTheNextPollsCarryIt()
        {
            try
            {
                WorkerFixture.Enqueue("updateAccountId,updateAccountId5678");
                Assert.True(WorkerFixture.WaitFor(() => ConfigFile.Contains("<Account>5678</Account>"), 10000));
                // The count is taken after the save, so only a poll sent afterwards can match.
                int iFirst = ServerRequestCount;
                Assert.True(WorkerFixture.WaitFor(() => ServerGotAfter(iFirst, "GET /getmsg?accountID=5678&"), 10000));
            }
            finally
            {
                // The account goes back to 1234, which the RDS test expects in its poll URLs.
                WorkerFixture.Enqueue("updateAccountId1234");
                Assert.True(WorkerFixture.WaitFor(() => ConfigFile.Contains("<Account>1234</Account>"), 10000));
            }
        }

        [Fact]
        public void AfterAnRdsRedirectThePollsGoThroughTheRdsAndToTheServerWhenItIsDown()
        {
            HttpGetReqHandler oPoll = CSingleton<HttpGetReqHandler>.CreateInstance();
            AgentConfig oConfig = CSingleton<AgentConfig>.CreateInstance();
            // Answers every request with an empty body.
            LocalHttpServer oRds = new LocalHttpServer(oContext => "");
            try
            {
                WorkerFixture.Enqueue("rdsRedirect,rdsRedirect<getRdsRedirect xmlns=\"http://telvero.com/server/conf/getRdsRedirect\"><command>rds</command><RdsRedirectParams><rdsUrl>"
                                      + oRds.Url.TrimEnd('/') + "</rdsUrl><rdsName>rds1</rdsName></RdsRedirectParams></getRdsRedirect>");
                Assert.True(WorkerFixture.WaitFor(() => ConfigFile.Contains("<FenbeRexRdsName>rds1</FenbeRexRdsName>"), 10000));

                // The worker restarts after the redirect; here it rereads its configuration as at start.
                Assert.True(oPoll.ReadInitialConfiguration());
                Assert.True(WorkerFixture.WaitFor(() => { lock (oRds.Requests) return oRds.Requests.Exists(r => r.StartsWith("GET /rdsgetmsg?accountID=1234&")); }, 10000));

                // With the RDS gone, the polls must fall back to the server.
                oRds.Dispose();
                int iFirst = ServerRequestCount;
                Assert.True(WorkerFixture.WaitFor(() => ServerGotAfter(iFirst, "GET /getmsg?accountID=1234&"), 10000));
            }
            finally
            {
                oRds.Dispose();
                // Clearing both the name and the URL, saving them and rereading sends later polls
                // straight to the server.
                oConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName = string.Empty;
                oConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters.URL = string.Empty;
                Assert.True(oConfig.FlushConfig().Success);
                Assert.True(oPoll.ReadInitialConfiguration());
            }
        }
    }
}
