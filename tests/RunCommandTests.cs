using System.Text;
using FenbeRex.AgentWorker;
using FenbeRex.BelveRex;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>runCommand: the visitor, the RunExecutableCommand device and its handler.</summary>
    [Collection("Worker")]
    public class RunCommandTests
    {
        private readonly WorkerFixture m_Worker;

        public RunCommandTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }

        /// <summary>
        /// The server's Requests and Bodies lists are read by the same index under the lock other
        /// readers take, so each request line is matched with its own body.
        /// </summary>
        private bool ActivityLogPosted(string a_szText)
        {
            lock (m_Worker.Server.Requests)
            {
                for (int i = 0; i < m_Worker.Server.Requests.Count; i++)
                {
                    if (m_Worker.Server.Requests[i].StartsWith("POST /activityLogEntry") && Encoding.UTF8.GetString(m_Worker.Server.Bodies[i]).Contains(a_szText)) return true;
                }
            }
            return false;
        }

        [Fact]
        public void AQueuedRunCommandRunsTheExecutableAndReportsItsExitCode()
        {
            // sh -c "exit 3" ends with the non-zero code 3, the number the activity log entry is
            // then searched for.
            m_Worker.QueuedRequests.Enqueue("runCommand<runExecutableCommand><executable>/bin/sh</executable><parameters>-c \"exit 3\"</parameters></runExecutableCommand>");
            // Waits 30 seconds because this request arrives through the HTTP poll, not straight
            // onto the queue.
            Assert.True(WorkerFixture.WaitFor(() => ActivityLogPosted("exit code 3"), 30000));
            Assert.True(ActivityLogPosted("<AssetId>TESTASSET01</AssetId>"));
        }

        [Fact]
        public void AMissingExecutableIsReportedAsFailedAndMalformedXmlIsRefused()
        {
            HandleAgentMsgQMgr oManager = CSingleton<HandleAgentMsgQMgr>.CreateInstance();
            DictionaryGuard<string, string> oMalformed = new DictionaryGuard<string, string>();
            oMalformed.Add("runCommand", "<runExecutableCommand><executable>/bin/echo");
            // A half-written XML value is refused at once with false, so nothing is run for it.
            Assert.False(oManager.HandleHttpCompilerCommandMsgQ(ref oMalformed, false));

            // Enqueue skips the poll and puts the request straight on the manager's queue, so a
            // shorter wait is enough.
            WorkerFixture.Enqueue("runCommand<runExecutableCommand><executable>/no/such/program</executable></runExecutableCommand>");
            Assert.True(WorkerFixture.WaitFor(() => ActivityLogPosted("Failed to run the command /no/such/program"), 10000));
        }
    }
}
