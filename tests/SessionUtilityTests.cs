using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using FenbeRex.AgentObjectsManager;
using FenbeRex.ZendaNex.UnmanagedInterface;
using Xunit;

namespace FenbeRex.Tests
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// FenbeRexSessionUtilities.exe as the agent starts it: its verbs, exit codes and pipes. The
    /// worker's configuration (written by the fixture) is the one the session utility loads.
    /// </summary>
    [Collection("Worker")]
    public class SessionUtilityTests
    {
        private static readonly string s_szSessionUtility = Path.Combine(Path.GetDirectoryName(typeof(DeviceManager).Assembly.Location), "FenbeRexSessionUtilities.exe");

        public SessionUtilityTests(WorkerFixture a_Worker)
        {
        }

        private static eExitCodes Run(string a_szArguments)
        {
            using (Process oProcess = Process.Start(new ProcessStartInfo(s_szSessionUtility, a_szArguments) { UseShellExecute = false }))
            {
                Assert.True(oProcess.WaitForExit(30000));
                return (eExitCodes)oProcess.ExitCode;
            }
        }

        [Fact]
        public void TheVerbIsRoutedAndAMissingVerbOrPipeEndsWithItsExitCode()
        {
            Assert.Equal(eExitCodes.eCommandNotSupplied, Run(""));
            Assert.Equal(eExitCodes.eUnknownCommand, Run("nosuchverb pipe"));
            Assert.Equal(eExitCodes.eNamePipeNotSupplied, Run("LOCKWORKSTATION"));
        }

        [Fact]
        public void TheSessionReportReadsTheLockStateFromTheSessionUtility()
        {
            // ReportSessionHelper starts "lockworkstation \\.\pipe\lockworkstation_<session>" and reads
            // "Lock" or "UnLock" from the pipe; the input desktop can't be opened here, so it reads UnLock.
            MethodInfo oCheck = typeof(DeviceManager).Assembly.GetType("FenbeRex.AgentObjectsManager.FenbeRexHandler.ReportSessionHelper")
                .GetMethod("CheckIfUserIsActiveAndNotLocked");
            object[] aArguments = { new Random().Next(10000, 60000), Environment.UserName, true };
            long lStart = new FileInfo(WorkerFixture.LogFile).Length;

            Error oError = (Error)oCheck.Invoke(null, aArguments);

            Assert.True(oError.Success, oError.BuildErrorReport());
            Assert.False((bool)aArguments[2]);
            Assert.Contains("The session is not locked", ReadFrom(WorkerFixture.LogFile, lStart));
        }

        [Fact]
        public void TheHotKeyEventReachesTheWorkersHotKeyPipe()
        {
            long lStart = new FileInfo(WorkerFixture.LogFile).Length;

            Assert.Equal(eExitCodes.eNoError, Run("hotkeyevent"));

            Assert.True(WorkerFixture.WaitFor(() => ReadFrom(WorkerFixture.LogFile, lStart).Contains("HotKeyHandler.Run - New pipe communication Established"), 10000));
        }

        [Fact]
        public void AnUnansweredSessionIdRequestEndsTheF11Task()
        {
            // When neither the RDS nor the server takes the session id request, the post queue
            // calls back with a null answer.
            Assembly oObjects = typeof(DeviceManager).Assembly;
            Type oTasksType = oObjects.GetType("FenbeRex.AgentObjectsManager.Handlers.F11.HotKeyEventManager");
            Type oSubmitType = oObjects.GetType("FenbeRex.AgentObjectsManager.Handlers.F11.SubmitScreenshotManager");
            object oTasks = Activator.CreateInstance(oTasksType, true);
            System.Collections.IDictionary oTaskList = (System.Collections.IDictionary)oTasksType.GetField("m_HotKeyTaskList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oTasks);
            oTaskList.Add(7u, new FenbeRex.ZendaNex.NotificationData.HotKeyEventNotificationData { SessionID = 7 });
            object oSubmit = Activator.CreateInstance(oSubmitType, true);
            oSubmitType.GetMethod("Init").Invoke(oSubmit, new object[] { oTasks, null, null, null, null });

            object oResult = oSubmitType.GetMethod("ProcessingSessionIDResponseCallBack", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(oSubmit, new object[] { null, false, new FenbeRex.ZendaNex.ImplPostStructureEx { SessionID = 7 } });

            Assert.False((bool)oResult);
            Assert.Empty(oTaskList);
        }

        private static string ReadFrom(string a_szFile, long a_lStart)
        {
            using (FileStream oStream = new FileStream(a_szFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                oStream.Seek(a_lStart, SeekOrigin.Begin);
                return new StreamReader(oStream).ReadToEnd();
            }
        }
    }
}
