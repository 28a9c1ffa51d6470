using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using Newtonsoft.Json;
using Xunit;

namespace FenbeRex.Tests
{
    [Collection("Worker")]
    public class EmbeddedServicesTests
    {
        private readonly WorkerFixture m_Worker;

        public EmbeddedServicesTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }

        /// <summary>
        /// Braces are doubled for string.Format. {0} is the LogId and {1} the Action; Action 0
        /// parses as Undeploy.
        /// </summary>
        private const string Request = "EmbeddedServiceStatus{{\"LogId\":{0},\"EmbeddedServices\":[{{\"Name\":\"TeamViewerEmbedded\",\"EmbeddedServiceVersion\":\"15.1\",\"Action\":{1},\"ExtData\":[{{\"Key\":\"SettingsPassword\",\"Value\":\"\"}}],\"HasX64Installation\":false}}]}}";

        /// <summary>Sends the request and returns the body of the result post it brings.</summary>
        private string ResultOf(int a_iLogId, int a_iAction)
        {
            int iBefore;
            // Only posts made after this snapshot are searched, so result posts left by earlier
            // tests are not picked up.
            lock (m_Worker.Server.Requests) iBefore = m_Worker.Server.Requests.Count;
            WorkerFixture.Enqueue(string.Format(Request, a_iLogId, a_iAction));
            string szBody = null;
            Assert.True(WorkerFixture.WaitFor(() =>
            {
                lock (m_Worker.Server.Requests)
                {
                    // If there is more than one result post, the last one wins.
                    for (int i = iBefore; i < m_Worker.Server.Requests.Count; i++)
                        if (m_Worker.Server.Requests[i].StartsWith("POST /addonsConsume/TeamViewerEmbedded/installEmbeddedServicesResult"))
                            szBody = Encoding.UTF8.GetString(m_Worker.Server.Bodies[i]);
                }
                return szBody != null;
            }, 30000));
            return szBody;
        }

        [Fact]
        public void TheServersJsonBecomesTheServiceList()
        {
            // Dropping the command word leaves only the JSON that the worker deserializes.
            EmbeddedServicesList oList = JsonConvert.DeserializeObject<EmbeddedServicesList>(string.Format(Request, 7, 0).Substring("EmbeddedServiceStatus".Length));
            Assert.Equal(7, oList.LogId);
            EmbeddedServiceData oService = oList.EmbeddedServices.Single();
            Assert.Equal("TeamViewerEmbedded", oService.Name);
            Assert.Equal("15.1", oService.EmbeddedServiceVersion);
            Assert.Equal(eEmbeddedServiceAction.Undeploy, oService.Action);
            Assert.Equal("SettingsPassword", oService.ExtData.Single().Key);
        }

        [Fact]
        public void ADeployDownloadsAndUnzipsTheInstallationAndPostsItsFailureAtTheAbsentSetup()
        {
            m_Worker.Answers["getEmbeddedServicesInstallation"] = oContext =>
            {
                Assert.Equal("TeamViewerEmbedded", oContext.Request.QueryString["embeddedServiceType"]);
                MemoryStream oZipBytes = new MemoryStream();
                // leaveOpen keeps oZipBytes usable after the archive is disposed. Disposing writes
                // the zip directory, so Length is read only afterwards.
                using (ZipArchive oZip = new ZipArchive(oZipBytes, ZipArchiveMode.Create, true))
                using (StreamWriter oWriter = new StreamWriter(oZip.CreateEntry("readme.txt").Open()))
                    oWriter.Write("install");
                oContext.Response.ContentLength64 = oZipBytes.Length;
                oZipBytes.WriteTo(oContext.Response.OutputStream);
                // Null because the response is already written; LocalHttpServer then adds nothing
                // and only closes the response.
                return null;
            };
            string szBody = ResultOf(11, 1);
            Assert.Contains("\"State\":1", szBody);
            Assert.True(szBody.Contains("TeamViewer_Host_Setup.exe not exists"), szBody);
            // The archive is unpacked beside the DTO assembly, under EmbeddedServices, then the
            // service name, then the version.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(EmbeddedServicesList).Assembly.Location), "EmbeddedServices", "TeamViewerEmbedded", "15.1", "readme.txt")));
        }

        [Fact]
        public void ARemovalTakesTheUndeployBranch()
        {
            string szBody = ResultOf(12, 0);
            Assert.Contains("\"State\":2", szBody);
            Assert.Contains("\"ErrorDescription\":null", szBody);
        }
    }
}
