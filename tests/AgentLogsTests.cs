using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FenbeRex.AgentObjectsManager;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>getAgentLogs (the agent's logs zipped and posted) and getAgentWindowsLogs (the Windows event logs).</summary>
    [Collection("Worker")]
    public class AgentLogsTests
    {
        private readonly WorkerFixture m_Worker;

        public AgentLogsTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }

        /// <summary>
        /// The "?" after the servlet name keeps a servlet whose name merely starts with this one
        /// from being counted. The lock is needed because the server records requests on its own
        /// threads.
        /// </summary>
        private int CountPosts(string a_szServlet)
        {
            lock (m_Worker.Server.Requests)
            {
                return m_Worker.Server.Requests.Count(r => r.StartsWith("POST /" + a_szServlet + "?"));
            }
        }

        [Fact]
        public void GetAgentLogsPostsAZipOfTheLogsConfigurationAndPatchUtilityFolders()
        {
            // The folders beside 001's assembly, as in the agent's installation folder.
            string szAgentRoot = Path.GetDirectoryName(typeof(DeviceManager).Assembly.Location);
            // The folders stay beside the assembly between runs, so a fresh marker tells this
            // run's files from older ones.
            string szMarker = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(szAgentRoot, "logs", "old"));
            File.WriteAllText(Path.Combine(szAgentRoot, "logs", "old", szMarker + ".log"), "log");
            Directory.CreateDirectory(Path.Combine(szAgentRoot, "Configuration"));
            File.WriteAllText(Path.Combine(szAgentRoot, "Configuration", szMarker + ".xml"), "<x/>");
            Directory.CreateDirectory(Path.Combine(szAgentRoot, "PatchManagementUtility"));
            File.WriteAllText(Path.Combine(szAgentRoot, "PatchManagementUtility", szMarker + ".txt"), "txt");
            File.WriteAllText(Path.Combine(szAgentRoot, "PatchManagementUtility", szMarker + ".msi"), "msi");

            // Posts are counted first so that posts from earlier tests cannot satisfy the wait.
            int iBefore = CountPosts("getAgentLogFile");
            WorkerFixture.Enqueue("getAgentLogs");
            Assert.True(WorkerFixture.WaitFor(() => CountPosts("getAgentLogFile") > iBefore, 15000));

            byte[] aBody;
            lock (m_Worker.Server.Requests)
            {
                // Bodies is indexed like Requests, and the last matching post is the one this test
                // caused.
                aBody = m_Worker.Server.Bodies[m_Worker.Server.Requests.FindLastIndex(r => r.StartsWith("POST /getAgentLogFile?deflate=1&charset=utf-8&accountId=1234&computerId=TESTASSET01"))];
            }
            MemoryStream oZip = new MemoryStream();
            // Skipping the 2-byte zlib header leaves raw deflate data, and DeflateStream stops at
            // the end of the block, before the Adler-32 trailer.
            using (DeflateStream oInflate = new DeflateStream(new MemoryStream(aBody, 2, aBody.Length - 2), CompressionMode.Decompress))
            {
                oInflate.CopyTo(oZip);
            }
            using (ZipArchive oArchive = new ZipArchive(oZip, ZipArchiveMode.Read))
            {
                string[] aNames = oArchive.Entries.Select(e => e.FullName).ToArray();
                Assert.Contains("logs/old/" + szMarker + ".log", aNames);
                Assert.Contains("Configuration/" + szMarker + ".xml", aNames);
                Assert.Contains("PatchManagementUtility/" + szMarker + ".txt", aNames);
                // The .msi is left out while the .txt in the same folder is kept.
                Assert.DoesNotContain("PatchManagementUtility/" + szMarker + ".msi", aNames);
            }
        }

        [Fact]
        public void GetAgentWindowsLogsReachesTheEventLogExport()
        {
            // The worker's log (the session utility's processes log beside it), read from its length now on.
            string szLog = WorkerFixture.LogFile;
            // Only log lines written after this point count, so failures from earlier tests are
            // ignored.
            long lStart = new FileInfo(szLog).Length;
            Func<bool> Failed = () =>
            {
                // ReadWrite sharing is needed because the worker keeps the log open for writing.
                using (FileStream oLog = new FileStream(szLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    oLog.Seek(lStart, SeekOrigin.Begin);
                    return new StreamReader(oLog).ReadToEnd().Contains("AiManager.AiTaskCallback - Failed to get windows event logs");
                }
            };
            int iPosts = CountPosts("agentwindowslogs");

            WorkerFixture.Enqueue("getAgentWindowsLogs{\"RelativeTimeSpan\":24,\"SrID\":7,\"AccountID\":\"1234\",\"EventLogType\":5,\"EventLevel\":6}");

            // Where Windows exports the event logs the zip is uploaded; elsewhere the export fails
            // and the manager logs it.
            Assert.True(WorkerFixture.WaitFor(() => CountPosts("agentwindowslogs") > iPosts || Failed(), 15000));
        }
    }
}
