using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Communication;
using FenbeRex.ZendaNex.TransactionFileHelper;
using FenbeRex.ZendaNex.UnmanagedInterface;
using Xunit;

namespace FenbeRex.Tests
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>004: the post-to-server queue, transaction-file downloads and the message pipes.</summary>
    [Collection("AgentConfig")]
    public class CommunicationTests
    {
        /// <summary>
        /// Points the agent at a_oServer and runs a_oMessage through a new post queue; true when its
        /// callback came within 30 s.
        /// </summary>
        private static bool PostThroughTheQueue(LocalHttpServer a_oServer, HwImplPostStructure a_oMessage, ManualResetEvent a_oDone)
        {
            // This is the shared configuration. The "AgentConfig" collection keeps xUnit from
            // running these tests in parallel with each other while they change it.
            AgentConfig oConfig = CSingleton<AgentConfig>.CreateInstance();
            oConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters = new NetworkParameters { URL = a_oServer.Url.TrimEnd('/') };
            // "N" lets ordinary messages through; see the disabled-agent test below.
            oConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent = "N";

            PostToServerMsgQ oQueue = new PostToServerMsgQ();
            Assert.True(oQueue.Init());
            Assert.True(oQueue.Start());
            Assert.True(oQueue.Enqueue(a_oMessage));
            bool bCalledBack = a_oDone.WaitOne(30000);
            // The queue is stopped even after a timeout, so it does not outlive the test.
            oQueue.Stop();
            return bCalledBack;
        }

        [Fact]
        public void PostToServerMsgQDeliversTheDeflatedMessageAndHandsTheReplyToTheCallback()
        {
            using (LocalHttpServer oServer = new LocalHttpServer(oContext => "<reply>42</reply>"))
            {
                string szReply = null;
                bool bSuccess = false;
                ManualResetEvent oDone = new ManualResetEvent(false);
                HwImplPostStructure oMessage = new HwImplPostStructure();
                oMessage.m_ServletName = "agentstatus";
                oMessage.m_UrlTail = "?deflate=1&charset=utf-8";
                // The body is zlib-wrapped to match deflate=1 in the URL tail, and the server side
                // inflates it back for the check below.
                oMessage.m_HandlerData = Zlib(Encoding.UTF8.GetBytes("<status>running</status>"));
                oMessage.PostFinalizeOperationDelegate = (oData, bOk, oSender) => { szReply = (string)oData; bSuccess = bOk; oDone.Set(); return true; };

                Assert.True(PostThroughTheQueue(oServer, oMessage, oDone));
                Assert.True(bSuccess);
                Assert.Equal("<reply>42</reply>", szReply);
                Assert.Equal("POST /agentstatus?deflate=1&charset=utf-8", oServer.Requests[0]);
                Assert.Equal("<status>running</status>", ZlibBody.Text(oServer.Bodies[0]));
            }
        }

        [Fact]
        public void ADisabledAgentSendsOnlyTheMessagesMarkedToBeSent()
        {
            using (LocalHttpServer oServer = new LocalHttpServer(oContext => ""))
            {
                AgentConfig oConfig = CSingleton<AgentConfig>.CreateInstance();
                oConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters = new NetworkParameters { URL = oServer.Url.TrimEnd('/') };
                oConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent = "yes";
                ManualResetEvent oForcedSent = new ManualResetEvent(false);
                PostToServerMsgQ oQueue = new PostToServerMsgQ();
                try
                {
                    Assert.True(oQueue.Init());
                    Assert.True(oQueue.Start());
                    // Without m_bPost the message goes as a GET, as the request line checked below
                    // shows.
                    HwImplPostStructure oDropped = new HwImplPostStructure { m_ServletName = "dropped", m_bPost = false };
                    oDropped.PostFinalizeOperationDelegate = (oData, bOk, oSender) => true;
                    HwImplPostStructure oForced = new HwImplPostStructure { m_ServletName = "forced", m_bPost = false, m_bForceSendRequestInDisableAgentState = true };
                    oForced.PostFinalizeOperationDelegate = (oData, bOk, oSender) => { oForcedSent.Set(); return true; };
                    Assert.True(oQueue.Enqueue(oDropped));
                    Assert.True(oQueue.Enqueue(oForced));
                    // The dropped message was queued first, so by the time the forced one is sent
                    // it has had its turn. Only "GET /forced" may reach the server.
                    Assert.True(oForcedSent.WaitOne(30000));
                }
                finally
                {
                    oQueue.Stop();
                    // Restored in finally because the configuration singleton is shared with other
                    // tests.
                    oConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent = "N";
                }
                Assert.Equal(new[] { "GET /forced" }, oServer.Requests.ToArray());
            }
        }

        [Fact]
        public async Task TransactionFileDownloadLandsInItsTargetAndAMissingFileFails()
        {
            const string CONTENT = "package bytes";
            using (LocalHttpServer oServer = new LocalHttpServer(oContext =>
            {
                if (oContext.Request.RawUrl != "/download/Update.zip")
                {
                    oContext.Response.StatusCode = 404;
                    return null;
                }
                // The content is ASCII, so its character count equals its byte count.
                oContext.Response.ContentLength64 = CONTENT.Length;
                return CONTENT;
            }))
            {
                string szFolder = TestFolder.Create();
                ITransactionFileInterface oManager = CSingleton<TransactionFileFactory>.CreateInstance().CreateInstance();
                Func<string, Error> Download = szName =>
                {
                    TransactionFileCommand oCommand = new TransactionFileCommand();
                    oCommand.ActionType = TransactionFileCommand.eActionType.DownloadFile;
                    oCommand.FileName = szName;
                    oCommand.TargetPath = Path.Combine(szFolder, szName);
                    // A single retry makes the missing file fail quickly.
                    oCommand.DownloadFileRetries = 1;
                    oCommand.FenbeRexServerNetworkParameters = new NetworkParameters { URL = oServer.Url.TrimEnd('/') };
                    oCommand.FenbeRexRdsNetworkParameters = new NetworkParameters();
                    return oManager.TransactionFileManager(new AutoResetEvent(false), oCommand);
                };

                // Each download first waits a random 0-59 s, so both run at once.
                Task<Error> oFound = Task.Run(() => Download("Update.zip"));
                Task<Error> oMissing = Task.Run(() => Download("Missing.zip"));

                Assert.True((await oFound).Success);
                Assert.Equal(CONTENT, File.ReadAllText(Path.Combine(szFolder, "Update.zip")));
                Assert.False((await oMissing).Success);
                Assert.Contains("GET /download/Missing.zip", oServer.Requests);
            }
        }

        [Fact]
        public async Task APipeMessageGoesWholeFromTheServerEndToTheClientEnd()
        {
            string szPipeName = @"\\.\pipe\fenberex_test_" + Guid.NewGuid().ToString("N");
            // 100000 'x' plus "end" is 100003 UTF-16 characters, or 200006 bytes, and the whole
            // array must arrive unchanged.
            byte[] aMessage = Encoding.Unicode.GetBytes(new string('x', 100000) + "end");
            UnmanagedNamePipeUtility oServer = new UnmanagedNamePipeUtility();
            UnmanagedNamePipeUtility oClient = CSingleton<UnmanagedNamePipeUtility>.CreateInstance();
            IntPtr pServer = IntPtr.Zero;
            IntPtr pClient = IntPtr.Zero;

            Assert.True(oServer.Init().Success);
            Assert.True(oServer.CreateNamePipeUnmanagedObject(ref pServer).Success);
            Assert.True(oServer.CreatePipe(pServer, szPipeName, false).Success);
            // WaitForConnection blocks until the client connects below, so the server end runs on
            // another task.
            Task<bool> oServing = Task.Run(() => oServer.WaitForConnection(pServer).Success && oServer.WriteMessageToPipe(pServer, aMessage).Success);

            byte[] aReceived = null;
            Assert.True(oClient.CreateNamePipeUnmanagedObject(ref pClient).Success);
            Assert.True(oClient.ConnectToPipeServer(pClient, szPipeName, 10u).Success);
            Assert.True(oClient.ReadMessageFromPipe(pClient, ref aReceived).Success);
            // Awaited after the read so that a failed write on the server end also fails the test.
            Assert.True(await oServing);
            Assert.Equal(aMessage, aReceived);

            Assert.True(oClient.ReleaseResources(pClient).Success);
            Assert.True(oServer.DeletePipe(pServer).Success);
            oServer.Dispose();
        }

        /// <summary>zlib (RFC 1950): header, deflate data, Adler-32.</summary>
        private static byte[] Zlib(byte[] a_aData)
        {
            MemoryStream oOut = new MemoryStream();
            // 0x78 0x9C is the zlib header for deflate with a 32 KB window at default compression.
            // 0x789C is a multiple of 31, as the header check requires.
            oOut.WriteByte(0x78);
            oOut.WriteByte(0x9C);
            // leaveOpen keeps oOut usable. Disposing the DeflateStream flushes the last deflate
            // data, so the trailer must be written after the block.
            using (DeflateStream oDeflate = new DeflateStream(oOut, CompressionMode.Compress, true))
            {
                oDeflate.Write(a_aData, 0, a_aData.Length);
            }
            uint a = 1, b = 0;
            // Adler-32 works modulo 65521, the largest prime below 65536. For the single byte 'a'
            // (97), a = 98 and b = 98, giving 0x00620062.
            foreach (byte c in a_aData) { a = (a + c) % 65521; b = (b + a) % 65521; }
            uint uAdler = (b << 16) | a;
            // The checksum is written big-endian, as RFC 1950 requires.
            oOut.Write(new[] { (byte)(uAdler >> 24), (byte)(uAdler >> 16), (byte)(uAdler >> 8), (byte)uAdler }, 0, 4);
            return oOut.ToArray();
        }

        [Fact]
        public void AMessageNotForTheRdsIsPostedOnceWhenTheServerFails()
        {
            using (LocalHttpServer oServer = new LocalHttpServer(oContext => { oContext.Response.StatusCode = 500; return null; }))
            {
                bool bSuccess = true;
                ManualResetEvent oDone = new ManualResetEvent(false);
                // With m_bUseRds false the failed post has nowhere else to go. The single recorded
                // request shows it is neither retried nor resent.
                HwImplPostStructure oMessage = new HwImplPostStructure { m_ServletName = "agentstatus", m_bUseRds = false, m_HandlerData = new byte[0] };
                oMessage.PostFinalizeOperationDelegate = (oData, bOk, oSender) => { bSuccess = bOk; oDone.Set(); return true; };

                Assert.True(PostThroughTheQueue(oServer, oMessage, oDone));
                Assert.False(bSuccess);
                lock (oServer.Requests) Assert.Single(oServer.Requests);
            }
        }
    }
}
