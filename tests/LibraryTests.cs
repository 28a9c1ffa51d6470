using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using FenbeRex.RenmeRel;
using FenbeRex.ServiceControlUtilities;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>002 (installer serial check) and 005 (service control, Tomcat merge).</summary>
    public class LibraryTests
    {
        [Fact]
        public void CheckSerialAnswersZeroWhenTheServerRefuses()
        {
            using (LocalHttpServer oServer = new LocalHttpServer(oContext => "REFUSED"))
            {
                // The trailing NUL in the account is dropped before the URL is built, as the
                // accountID=acc in the request shows.
                int iResult = new InstallerHelper().check_serial("acc\0", "serial", oServer.Url, null, null);
                Assert.Equal(0, iResult);
                Assert.Contains("/deploylogin?accountID=acc&serial=serial", oServer.Requests[0]);
            }
        }

        [Fact]
        public void CheckSerialAnswersZeroWhenTheServerCannotBeReached()
        {
            // Nothing is expected to listen on port 1 of the loopback address, so the connection
            // fails.
            Assert.Equal(0, new InstallerHelper().check_serial("acc", "serial", "http://127.0.0.1:1", null, null));
        }

        [Fact]
        public void MergeTomcatServerConfCarriesOldSettingsIntoTheNewFile()
        {
            string szDir = TestFolder.Create();
            string szOld = Path.Combine(szDir, "old.xml"), szNew = Path.Combine(szDir, "new.xml"), szTarget = Path.Combine(szDir, "merged.xml");
            // The old file has its own port and shutdown, Listener A with x="old", a Listener B
            // that only it has, and an 8443 connector with an SSLHostConfig.
            File.WriteAllText(szOld, "<Server port=\"8105\" shutdown=\"STOP\"><Listener className=\"A\" x=\"old\"/><Listener className=\"B\"/>"
                + "<Service><Connector port=\"8443\" scheme=\"https\"><SSLHostConfig/></Connector></Service></Server>");
            File.WriteAllText(szNew, "<Server port=\"8005\"><Listener className=\"A\" x=\"new\" y=\"1\"/>"
                + "<Service><Connector port=\"8080\" protocol=\"HTTP/1.1\"/><Engine/></Service></Server>");

            new MergeTomcatServerConfFileEngine().MergeTomcatServerConfFile(szOld, szNew, szTarget, Path.Combine(szDir, "merge.log"));

            XmlDocument oMerged = new XmlDocument();
            oMerged.Load(szTarget);
            // The old values win where both files set them, new-only attributes such as y and
            // protocol are added, and old-only elements are kept.
            Assert.Equal("8105", oMerged.SelectSingleNode("/Server/@port").Value);
            Assert.Equal("STOP", oMerged.SelectSingleNode("/Server/@shutdown").Value);
            Assert.Equal("old", oMerged.SelectSingleNode("/Server/Listener[@className='A']/@x").Value);
            Assert.Equal("1", oMerged.SelectSingleNode("/Server/Listener[@className='A']/@y").Value);
            Assert.NotNull(oMerged.SelectSingleNode("/Server/Listener[@className='B']"));
            XmlNodeList oConnectors = oMerged.SelectNodes("/Server/Service/Connector");
            // The two connectors merge into one: it keeps the old port and child and gains the new
            // protocol.
            Assert.Equal(1, oConnectors.Count);
            Assert.Equal("8443", oConnectors[0].Attributes["port"].Value);
            Assert.Equal("HTTP/1.1", oConnectors[0].Attributes["protocol"].Value);
            Assert.NotNull(oConnectors[0].SelectSingleNode("SSLHostConfig"));
        }

        [Fact]
        public void MergeTomcatServerConfWritesNothingWhenAnInputIsMissing()
        {
            string szDir = TestFolder.Create();
            string szTarget = Path.Combine(szDir, "merged.xml");
            new MergeTomcatServerConfFileEngine().MergeTomcatServerConfFile(Path.Combine(szDir, "none.xml"), Path.Combine(szDir, "none2.xml"), szTarget, Path.Combine(szDir, "merge.log"));
            Assert.False(File.Exists(szTarget));
            // A missing input is reported in the merge log instead of producing a target file.
            Assert.Contains("not Exists", File.ReadAllText(Path.Combine(szDir, "merge.log")));
        }

        [Fact]
        public void ServiceControlReportsFailureWithoutTheWindowsServiceManager()
        {
            IServiceControlInterface oControl = new ServiceControlImplementation();
            string szError = null;
            // A service that does not exist yields 0 and fills in the error text.
            int iResult = oControl.StratService("FenbeRexNoSuchService", ref szError);
            Assert.Equal(0, iResult);
            Assert.False(string.IsNullOrEmpty(szError));
        }
    }
}
