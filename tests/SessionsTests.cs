using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using FenbeRex.AgentObjectsManager;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.AgentWorker.Visitors;
using FenbeRex.BelveRex;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>Session reports: the request through the ReportSessions device and the hash check.</summary>
    [Collection("Worker")]
    public class SessionsTests
    {
        private readonly WorkerFixture m_Worker;

        public SessionsTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }

        /// <summary>The bodies of the reportsessions posts so far, inflated.</summary>
        private string[] ReportSessionsPosts()
        {
            // Locked as the other readers lock it, so each request line is read together with its
            // body.
            lock (m_Worker.Server.Requests)
            {
                // Only posts carrying account 1234 and the asset id the fixture's server hands out
                // are counted.
                return Enumerable.Range(0, m_Worker.Server.Requests.Count)
                    .Where(i => m_Worker.Server.Requests[i].StartsWith("POST /reportsessions?deflate=1&action=reportsessions&accountID=1234&compID=TESTASSET01"))
                    .Select(i => ZlibBody.Text(m_Worker.Server.Bodies[i])).ToArray();
            }
        }


        /// <summary>
        /// Notify takes the report by ref, so each call is given a new message, never what an
        /// earlier call left in the variable.
        /// </summary>
        private static object Report(string a_szUserName)
        {
            messageType oMessage = new messageType { body = new bodyType() };
            oMessage.body.Item = new bodyTypeSessions
            {
                session = new[] { new bodyTypeSessionsSession { sessionid = "1", sessionstatus = "Active", userName = a_szUserName, domain = Environment.MachineName } }
            };
            return oMessage;
        }

        /// <summary>The worker's ReportSessions device, with the folder its hashes are saved in.</summary>
        private static IObserver ReportSessionsDevice()
        {
            DeviceInfoClass oInfo;
            // SAHW_NO_ERR means the device exists and is enabled in the worker's configuration.
            Assert.Equal(eSAEnumerationsError.SAHW_NO_ERR, CSingleton<DeviceManager>.CreateInstance().FindDeviceInfo("ReportSessions", out oInfo));
            // The hashes are kept beside 001's assembly, which the test runner copies elsewhere.
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(typeof(AgentHashPersistent).Assembly.Location), "Configuration"));
            return (IObserver)oInfo.m_pDevice;
        }

        [Fact]
        public void AQueuedReportSessionsGoesThroughItsDeviceToAReportSessionsPost()
        {
            // Posts from earlier tests stay in the server's list, so only growth past this count
            // means a new one.
            int iBefore = ReportSessionsPosts().Length;
            WorkerFixture.Enqueue("reportSessions");
            // The session list is the host's (WTS); where the host has none the device still
            // passes the handler's result up and the post goes out.
            Assert.True(WorkerFixture.WaitFor(() => ReportSessionsPosts().Length > iBefore, 10000));
            Assert.Contains("<message", ReportSessionsPosts().Last());
        }

        [Fact]
        public void AnUnchangedReportIsSkippedAndAChangedOneIsSent()
        {
            IObserver oDevice = ReportSessionsDevice();
            // The GUID suffixes make each name match only this test's posts in the shared server
            // log.
            string szFirst = "first" + Guid.NewGuid().ToString("N");
            string szSecond = "second" + Guid.NewGuid().ToString("N");
            try
            {
                // The report as the handler hands it to its device, on its way up to the listener.
                object oReport = Report(szFirst);
                oDevice.Notify(0, eSAHWEventID.SAHW_REPORT_SESSIONS, ref oReport);
                // The first report after a reset is always sent. Once the flag turns false, its
                // hash is stored, and later reports are compared against it.
                Assert.True(WorkerFixture.WaitFor(() => !SendSessionStatusRequestVisitor.m_bFirstRunSessionData, 10000));

                // The same report again should be skipped. The changed one that follows should be
                // posted.
                oReport = Report(szFirst);
                oDevice.Notify(0, eSAHWEventID.SAHW_REPORT_SESSIONS, ref oReport);
                oReport = Report(szSecond);
                oDevice.Notify(0, eSAHWEventID.SAHW_REPORT_SESSIONS, ref oReport);

                Assert.True(WorkerFixture.WaitFor(() => ReportSessionsPosts().Any(p => p.Contains(szSecond)), 10000));
                // Exactly one post names the first user, so the repeat was not sent.
                Assert.Single(ReportSessionsPosts().Where(p => p.Contains("<userName>" + szFirst + "</userName>")));
            }
            finally
            {
                // Back to the first-run state, so another test's first report is not compared with
                // this test's hash.
                SendSessionStatusRequestVisitor.m_bFirstRunSessionData = true;
            }
        }

        [Fact]
        public void AReportThatFailedToPostIsSentAgain()
        {
            IObserver oDevice = ReportSessionsDevice();
            string szUser = "failed" + Guid.NewGuid().ToString("N");
            // Counts the posts naming this test's user only.
            Func<int> Posts = () => ReportSessionsPosts().Count(p => p.Contains("<userName>" + szUser + "</userName>"));
            // Every reportsessions post is answered 500 until the answer is removed.
            m_Worker.Answers["reportsessions"] = oContext => { oContext.Response.StatusCode = 500; return null; };
            try
            {
                object oReport = Report(szUser);
                oDevice.Notify(0, eSAHWEventID.SAHW_REPORT_SESSIONS, ref oReport);
                // The failed post still reaches the server's list, so it counts as one.
                Assert.True(WorkerFixture.WaitFor(() => Posts() == 1, 10000));
                // The callback follows the server's answer on the queue's thread.
                System.Threading.Thread.Sleep(1000);
                // The flag is still true after the 500, so the failed report's hash was not kept
                // as sent.
                Assert.True(SendSessionStatusRequestVisitor.m_bFirstRunSessionData);

                Func<System.Net.HttpListenerContext, string> oRemoved;
                // Normal answers again, before the same report is offered a second time.
                m_Worker.Answers.TryRemove("reportsessions", out oRemoved);
                oReport = Report(szUser);
                oDevice.Notify(0, eSAHWEventID.SAHW_REPORT_SESSIONS, ref oReport);
                // The identical report is posted again because the failed one never counted as
                // sent.
                Assert.True(WorkerFixture.WaitFor(() => Posts() == 2, 10000));
            }
            finally
            {
                Func<System.Net.HttpListenerContext, string> oRemoved;
                // Also removed here, so that an assert failing above does not leave every later
                // reportsessions post answered 500.
                m_Worker.Answers.TryRemove("reportsessions", out oRemoved);
                SendSessionStatusRequestVisitor.m_bFirstRunSessionData = true;
            }
        }
    }
}
