using System.IO;
using FenbeRex.ZendaNex.UnmanagedInterface;
using Xunit;

namespace FenbeRex.Tests
{
    [Collection("Logger")]
    public class LoggerTests
    {
        [Fact]
        public void LoggerWritesItsFileAndHonoursTheLevel()
        {
            string szFile = Path.Combine(TestFolder.Create(), "agent.log");
            Log4cplus.InitLogger(szFile);
            // At level 0, debug and error messages are dropped, but persistent messages are still
            // written.
            Log4cplus.SetLogLevel(0);
            Log4cplus.DEBUG_LogMessage("hidden debug");
            Log4cplus.ERROR_LogMessage("hidden error");
            Log4cplus.Persistent_LogMessage("kept persistent");
            Log4cplus.SetLogLevel(3);
            Log4cplus.DEBUG_LogMessage("shown debug");
            // Close comes before the file is read, so everything logged is in it.
            Log4cplus.Close();

            string szText = File.ReadAllText(szFile);
            Assert.DoesNotContain("hidden", szText);
            Assert.Contains("kept persistent", szText);
            Assert.Contains("shown debug", szText);
            // Each line names the calling class and method.
            Assert.Contains("LoggerTests.LoggerWritesItsFileAndHonoursTheLevel", szText);
        }
    }
}
