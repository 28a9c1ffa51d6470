using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenbeRex.AgentWorker;
using FenbeRex.AgentWorker.Visitors;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>Remote control: RemoteAccess through RcLauncher to its handler, and the UDP acceleration listener.</summary>
    [Collection("Worker")]
    public class RemoteControlTests
    {
        /// <summary>
        /// The same field separator as the notification payloads.
        /// </summary>
        private const string D = "9VITAMIN9NIMATIV9";
        private readonly WorkerFixture m_Worker;

        public RemoteControlTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }

        private int Count(string a_szRequestStart)
        {
            lock (m_Worker.Server.Requests) return m_Worker.Server.Requests.FindAll(r => r.StartsWith(a_szRequestStart)).Count;
        }

        [Fact]
        public void TheFieldsAreParsedByPositionIntoRemoteControlSchema()
        {
            XmlConfRemoteControl oConf = new XmlConfRemoteControl();
            // Fields are positional, so the two adjacent separators produce an empty field. The
            // final field is set off by a different separator.
            Assert.True(oConf.CreateXMLDoc("PC-01" + D + "CORP" + D + "ann" + D + "1" + D + "viewer.example.org" + D + "5500" + D + "Dana"
                + D + "ann" + D + "none" + D + D + "%s asks for control" + "1VITAMIN1NIMATIV1" + "ltr"));

            VisitorsDevicesSchema.RemoteControlSchema oSchema = ManagedToolLib.DeSerializeStringToObject<VisitorsDevicesSchema>(oConf.XmlToString).m_RemoteControlSchema;
            Assert.Equal("PC-01", oSchema.ClientName);
            Assert.Equal("viewer.example.org", oSchema.ServerUrl);
            Assert.Equal("5500", oSchema.Port);
            Assert.Equal("Dana", oSchema.AdministratorName);
            // Company is the eighth field, not the "CORP" in the second position.
            Assert.Equal("ann", oSchema.Company);
            // The empty field between the two adjacent separators.
            Assert.Equal("", oSchema.GUID);
            Assert.Equal("%s asks for control", oSchema.Message);
            Assert.Equal("ltr", oSchema.RTL);
            // No field maps to SowMore, so it stays empty.
            Assert.Equal("", oSchema.SowMore);
        }

        [Fact]
        public void ARemoteAccessRequestReachesTheHandlerWhichReportsTheAbsentComponent()
        {
            m_Worker.QueuedRequests.Enqueue("RemoteAccessPC-01" + D + "CORP" + D + "ann" + D + "1" + D + "viewer.example.org" + D + "5500" + D + "Dana");
            // Only the seven leading fields are sent. "notready" reports the absent remote control
            // component.
            Assert.True(WorkerFixture.WaitFor(() => Count("GET /RemoteAccess.jsp?agentMsg=TESTASSET01&msg=notready") > 0, 30000));
        }

        [Fact]
        public void AWakeUpDatagramBringsThePollAtOnceAndVersionIsAnswered()
        {
            HttpGetReqHandler oPoller = CSingleton<HttpGetReqHandler>.CreateInstance();
            using (UdpClient oClient = new UdpClient())
            {
                // Receive throws after five seconds instead of blocking the test.
                oClient.Client.ReceiveTimeout = 5000;
                IPEndPoint oListener = new IPEndPoint(IPAddress.Loopback, m_Worker.UdpPort);
                // 7 and 10 are the ASCII byte lengths of "version" and "wakeupflag".
                oClient.Send(Encoding.ASCII.GetBytes("version"), 7, oListener);
                IPEndPoint oFrom = null;
                Assert.Equal("1.0.0.0", Encoding.ASCII.GetString(oClient.Receive(ref oFrom)));

                // The scheduled poll is stopped, so only the wake-up datagram can raise the count.
                oPoller.TimerChangeSetting(oPoller.ScheduleGetTimer, Timeout.Infinite, Timeout.Infinite);
                try
                {
                    // Lets a poll already in flight land before the baseline is taken.
                    Thread.Sleep(1000);
                    int iPolls = Count("GET /getmsg");
                    oClient.Send(Encoding.ASCII.GetBytes("wakeupflag"), 10, oListener);
                    Assert.True(WorkerFixture.WaitFor(() => Count("GET /getmsg") > iPolls, 5000));
                }
                finally
                {
                    int iSeconds = 0;
                    // Puts the poll timer back on its configured schedule after it was stopped
                    // above.
                    oPoller.SchedPollingDisableAssetTime(CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent, ref iSeconds);
                }
            }
        }
    }
}
