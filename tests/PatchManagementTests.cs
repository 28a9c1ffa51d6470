using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using FenbeRex.AgentObjectsManager;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using Microsoft.Win32;
using Xunit;
using Error = FenbeRex.ZendaNex.Error.Error;

namespace FenbeRex.Tests
{
    /// <summary>
    /// Patch management: the policy's schedule arithmetic, the policy XML, a scheduled scan through
    /// the session utility to the server, and the relay settings through the relay handler.
    /// </summary>
    [Collection("Worker")]
    public class PatchManagementTests
    {
        private const string NS = "http://telvero.com/server/conf/patchManagementPolicySettings";
        private const BindingFlags NON_PUBLIC = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly WorkerFixture m_Worker;

        public PatchManagementTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }

        private class TimersBuilder : PatcMgmtTimersBuilder
        {
            /// <summary>
            /// Exposes the protected reschedule step so it can be run without a timer firing.
            /// </summary>
            public Error Reschedule(PatcMgmtTimerSpecificInfo a_Info) { return RescheduleTimerAfterEventFire(a_Info); }
        }

        /// <summary>
        /// The patch agent counts as installed when its executable is in the folder the stand-in
        /// checks; the agent's operations still fail there.
        /// </summary>
        private static string AgentExecutable
        {
            get
            {
                // Taken from the parent of the assembly's folder: for an assembly in X\bin this
                // gives X\PatchManagementInstallation\Agent\<executable>.
                return Path.Combine(Directory.GetParent(Path.GetDirectoryName(typeof(DeviceManager).Assembly.Location)).FullName,
                    "PatchManagementInstallation", "Agent", PatchManagementDefinitions.PATCH_MANAGEMENT_LANDETRO_EXECUTABLE_FILE_NAME);
            }
        }

        private static string PatchProperty(string a_szName)
        {
            string szValue = null;
            ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "PatchManagementHandler", a_szName, ref szValue);
            return szValue;
        }

        private static int SessionUtilityCompletions()
        {
            // The log outlives single tests, so callers compare against a count taken beforehand,
            // not against zero.
            string szLog = Path.Combine(Path.GetDirectoryName(typeof(DeviceManager).Assembly.Location), "logs", "FenbeRexSessionUtilities.log");
            if (!File.Exists(szLog)) return 0;
            // The session utility may still be writing or replacing the log, so it is opened with
            // ReadWrite and Delete sharing.
            using (StreamReader oReader = new StreamReader(new FileStream(szLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                return oReader.ReadToEnd().Split('\n').Count(l => l.Contains("Sending completion event to worker"));
            }
        }

        private static DateTime NthWeekday(int a_iYear, int a_iMonth, DayOfWeek a_eDay, int a_iOccurrence)
        {
            // For example, occurrence 2 with Tuesday gives the second Tuesday of the month. A
            // fifth occurrence that the month lacks makes ElementAt throw.
            return Enumerable.Range(1, DateTime.DaysInMonth(a_iYear, a_iMonth)).Select(d => new DateTime(a_iYear, a_iMonth, d))
                .Where(d => d.DayOfWeek == a_eDay).ElementAt(a_iOccurrence - 1);
        }

        [Theory]
        [InlineData("daily")]
        [InlineData("weekly")]
        [InlineData("monthlyByDayNumber")]
        [InlineData("monthlyByDayName")]
        public void AFiredScheduleIsRescheduledToItsNextRun(string a_szPattern)
        {
            // Next year's dates stay ahead of now whenever the test runs, and fixing the months
            // keeps the February case below.
            int iYear = DateTime.Now.Year + 1;
            patchCommandSchedule oSchedule = new patchCommandSchedule() { patchCommand = 1, commandStartHour = 0, commandEndHour = 4 };
            DateTime dtFired, dtExpected;
            switch (a_szPattern)
            {
                case "daily":
                    oSchedule.recurrencePattern = 1;
                    oSchedule.dailyFrequency = 2;
                    dtFired = DateTime.Today.AddDays(1).AddHours(10);
                    // With dailyFrequency 2, a run fired tomorrow at 10:00 is next due two days
                    // later at 10:00.
                    dtExpected = dtFired.AddDays(2);
                    break;
                case "weekly":
                    oSchedule.recurrencePattern = 2;
                    oSchedule.weeklySchedule = new patchCommandScheduleWeeklySchedule() { weeklyFrequency = 2, weeklyDays = new[] { 3 } };
                    dtFired = DateTime.Today.AddDays(1).AddHours(10);
                    // The expected date ignores weeklyDays: with weeklyFrequency 2 the run moves
                    // exactly 14 days, whatever weekday tomorrow is.
                    dtExpected = dtFired.AddDays(14);
                    break;
                case "monthlyByDayNumber":
                    // The 31st, monthly: February has none, so the next run is on 31 March.
                    oSchedule.recurrencePattern = 3;
                    oSchedule.monthlySchedule = new patchCommandScheduleMonthlySchedule()
                    {
                        byDayNumber = new patchCommandScheduleMonthlyScheduleByDayNumber() { monthlyFrequency = 1, dayNumber = 31 }
                    };
                    dtFired = new DateTime(iYear, 1, 31, 10, 0, 0);
                    dtExpected = new DateTime(iYear, 3, 31, 10, 0, 0);
                    break;
                default:
                    // The second Tuesday (weekDayIndex counts from Sunday = 1), monthly.
                    oSchedule.recurrencePattern = 3;
                    oSchedule.monthlySchedule = new patchCommandScheduleMonthlySchedule()
                    {
                        byDayName = new patchCommandScheduleMonthlyScheduleByDayName() { monthlyFrequency = 1, weekDayIndex = 3, weekDayOccurance = 2 }
                    };
                    dtFired = NthWeekday(iYear, 1, DayOfWeek.Tuesday, 2).AddHours(10);
                    // Second Tuesday of January to second Tuesday of February, keeping 10:00.
                    dtExpected = NthWeekday(iYear, 2, DayOfWeek.Tuesday, 2).AddHours(10);
                    break;
            }

            PatcMgmtTimerSpecificInfo oInfo = new PatcMgmtTimerSpecificInfo();
            Assert.True(oInfo.Init(ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION, oSchedule, TimeSpan.Zero, Timeout.InfiniteTimeSpan).Success);
            // Every pattern here must count as recurring, or the due dates checked below would not
            // be the pattern's.
            Assert.True(oInfo.ReccuranceCalculation);
            oInfo.CurrentDateAsDueDate = dtFired;
            // Equal to the fired run, unlike the missed-cycles test below, where the previous run
            // is older.
            oInfo.PreviousPolicyTime = dtFired;
            // The reschedule is given a timer that never fires by itself. It is disposed
            // afterwards, so no timer outlives the test.
            using (oInfo.PatchMgmtTimer = new Timer(o => { }, null, Timeout.Infinite, Timeout.Infinite))
            {
                Assert.True(new TimersBuilder().Reschedule(oInfo).Success);
            }
            Assert.Equal(dtExpected, oInfo.CurrentDateAsDueDate);
        }

        [Fact]
        public void ThePolicyXmlFillsItsSchedulesAndRebootSetting()
        {
            patchManagementPolicySettings oPolicy = null;
            Assert.True(SchemaHelper.ValidateXmlOnSchema(ref oPolicy,
                "<patchManagementPolicySettings xmlns=\"" + NS + "\">" +
                "<patchCommandSchedule><patchCommand>2</patchCommand><policyId>5</policyId><recurrencePattern>3</recurrencePattern>" +
                "<monthlySchedule><byDayName><monthlyFrequency>2</monthlyFrequency><weekDayIndex>3</weekDayIndex><weekDayOccurance>4</weekDayOccurance></byDayName></monthlySchedule></patchCommandSchedule>" +
                "<scanCommandSchedule><patchCommand>1</patchCommand><recurrencePattern>2</recurrencePattern>" +
                "<weeklySchedule><weeklyFrequency>1</weeklyFrequency><weeklyDays>2</weeklyDays><weeklyDays>6</weeklyDays></weeklySchedule></scanCommandSchedule>" +
                "<setPatchRebootSetting><rebootMethod>3</rebootMethod><notificationRebootMessages>a</notificationRebootMessages><notificationRebootMessages>b</notificationRebootMessages></setPatchRebootSetting>" +
                "<pLandetroPort>8443</pLandetroPort></patchManagementPolicySettings>"));

            // Repeated weeklyDays elements come back as an array in document order.
            Assert.Equal(new[] { 2, 6 }, oPolicy.scanCommandSchedule.weeklySchedule.weeklyDays);
            Assert.Null(oPolicy.scanCommandSchedule.monthlySchedule);
            Assert.Equal(4, oPolicy.patchCommandSchedule.monthlySchedule.byDayName.weekDayOccurance);
            Assert.Equal(2, oPolicy.patchCommandSchedule.monthlySchedule.byDayName.monthlyFrequency);
            Assert.Null(oPolicy.patchCommandSchedule.monthlySchedule.byDayNumber);
            Assert.Equal(new[] { "a", "b" }, oPolicy.setPatchRebootSetting.notificationRebootMessages);
            Assert.Equal(3, oPolicy.setPatchRebootSetting.rebootMethod);
            Assert.Equal(8443, oPolicy.pLandetroPort);
            // pLandetroUrl is absent from the XML, so this is the value filled in when the element
            // is missing.
            Assert.Equal("DEFAULT_PGFI_URL", oPolicy.pLandetroUrl);
        }

        [Fact]
        public void APolicysDailyScanRunsInTheSessionUtilityAndPostsTheAgentsFailure()
        {
            string szAgent = AgentExecutable;
            Directory.CreateDirectory(Path.GetDirectoryName(szAgent));
            // An empty file is enough, because only its presence is checked.
            File.WriteAllBytes(szAgent, new byte[0]);
            // Baseline taken before the policy is queued, so a completion logged by an earlier
            // test is not counted.
            int iCompletions = SessionUtilityCompletions();
            try
            {
                WorkerFixture.Enqueue(string.Format("PatchPolicySettings<patchManagementPolicySettings xmlns=\"{0}\"><scanCommandSchedule><patchCommand>1</patchCommand>" +
                    "<policyId>77</policyId><nextPatchCommandUtcDate>{1:dd:MM:yyyy:HH:mm:ss}</nextPatchCommandUtcDate><commandStartHour>0</commandStartHour>" +
                    "<commandEndHour>4</commandEndHour><recurrencePattern>1</recurrencePattern><dailyFrequency>1</dailyFrequency></scanCommandSchedule></patchManagementPolicySettings>",
                    NS, DateTime.Now.AddSeconds(5)));
                // The saved policy id shows the policy was taken before the scan is awaited.
                Assert.True(WorkerFixture.WaitFor(() => PatchProperty("ScheduledPolicyId") == "77", 10000));

                // The session utility sets its exit event (a Windows named event) once it has the
                // result; its log shows that moment here, and PopUpManager passes the event on.
                Assert.True(WorkerFixture.WaitFor(() => SessionUtilityCompletions() > iCompletions, 60000));
                object oData = null;
                CSingleton<PopUpManager>.CreateInstance().Notify(eSAHWEventID.SAHW_POP_UP_EXIT_EVENT, ref oData);
                Func<byte[]> oReport = () =>
                {
                    lock (m_Worker.Server.Requests)
                    {
                        // The first match is used. deflate=1 marks a zlib-compressed body, which
                        // ZlibBody.Text inflates.
                        int i = m_Worker.Server.Requests.FindIndex(r => r.StartsWith("POST /patchentry?deflate=1"));
                        return i < 0 ? null : m_Worker.Server.Bodies[i];
                    }
                };
                Assert.True(WorkerFixture.WaitFor(() => oReport() != null, 10000));
                byte[] aBody = oReport();
                string szReport = ZlibBody.Text(aBody);
                Assert.Contains("<patchScanResults", szReport);
                Assert.Contains("PreparePatchManagementUnmanagedComponent: the patch agent is not available", szReport);

                WorkerFixture.Enqueue("removePolicySettings");
                // Saved in the file, so the next start keeps no policy.
                Assert.True(WorkerFixture.WaitFor(() => WorkerFixture.ConfigFileText().Contains("\"ScheduledPolicyId\" value=\"0\""), 10000));
                // Removing the policy also clears the last scan time.
                Assert.Contains("\"LastScheduleScanTime\" value=\"\"", WorkerFixture.ConfigFileText());
            }
            finally
            {
                // Deleted in all cases, so later tests do not find the agent executable.
                File.Delete(szAgent);
            }
        }

        [Fact]
        public void RelaySettingsEnableThroughThePatchAgentAndDisableCleansTheRelayCache()
        {
            // Registry entry that the relay handler's Init is expected to create. The finally
            // block removes it without throwing when it is absent.
            const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{7F31DE85-62C5-4ACF-BA7C-E497827A4AB5}";
            string szAgent = AgentExecutable;
            string szCache = TestFolder.Create();
            Directory.CreateDirectory(Path.GetDirectoryName(szAgent));
            File.WriteAllBytes(szAgent, new byte[0]);
            AgentConfig oConfig = CSingleton<AgentConfig>.CreateInstance();
            // The relay's cache folder, which its handler gives the relay thread.
            ConfigurationHelper.SetPropertiesValues(oConfig, "ProxyPatchManagementHandler", "RelayCacheFolder", szCache);
            try
            {
                IHandler oHandler = DeviceManager.CreateHandler("ProxyPatchManagementHandler");
                Assert.Equal(eSAEnumerationsError.SAHW_NO_ERR, oHandler.Init());
                using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(UNINSTALL_KEY))
                {
                    // A null key here means Init wrote no entry, and the test fails on the
                    // dereference.
                    Assert.Equal("FenbeRex Patch Management", oKey.GetValue("DisplayName"));
                }

                object oResult = null;
                // Both updates are only queued here. HandleMessage below processes them.
                foreach (bool bEnabled in new[] { true, false })
                {
                    pmRelaySettings oSettings = new pmRelaySettings() { pmEnabled = bEnabled };
                    Assert.Equal(eSAEnumerationsError.SAHW_NO_ERR, oHandler.InvokeAction(eSAHWEventID.SAHW_PATCH_MANAGEMENT_RELAY_UPDATE_SETTING_COMMAND, oSettings, ref oResult));
                }

                // The relay thread's message step, as its thread runs it on the queued settings.
                object oThread = oHandler.GetType().GetField("m_pPatchManagementProxyServerThread", NON_PUBLIC).GetValue(oHandler);
                object[] aArgs = new object[] { null, DateTime.Now };
                Assert.True(((Error)oThread.GetType().GetMethod("HandleMessage").Invoke(oThread, aArgs)).Success);
                // The enable failed at the patch agent, so it is still the first update to come.
                Assert.True((bool)oThread.GetType().GetProperty("FirstUpdateTime").GetValue(oThread));
                // The disable update removed the cache folder that was set above.
                Assert.False(Directory.Exists(szCache));
            }
            finally
            {
                // Reset so later tests do not use a folder that no longer exists.
                ConfigurationHelper.SetPropertiesValues(oConfig, "ProxyPatchManagementHandler", "RelayCacheFolder", "");
                Registry.LocalMachine.DeleteSubKeyTree(UNINSTALL_KEY, false);
                File.Delete(szAgent);
            }
        }

        [Fact]
        public void AMonthlyScheduleMissedForSomeCyclesIsRescheduledToItsNextDate()
        {
            int iYear = DateTime.Now.Year + 1;
            patchCommandSchedule oSchedule = new patchCommandSchedule() { patchCommand = 1, commandStartHour = 0, commandEndHour = 4, recurrencePattern = 3 };
            oSchedule.monthlySchedule = new patchCommandScheduleMonthlySchedule()
            {
                byDayNumber = new patchCommandScheduleMonthlyScheduleByDayNumber() { monthlyFrequency = 1, dayNumber = 15 }
            };
            PatcMgmtTimerSpecificInfo oInfo = new PatcMgmtTimerSpecificInfo();
            Assert.True(oInfo.Init(ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION, oSchedule, TimeSpan.Zero, Timeout.InfiniteTimeSpan).Success);
            oInfo.CurrentDateAsDueDate = new DateTime(iYear, 3, 15, 10, 0, 0);
            // The policy's previous run is older than the run that fired.
            oInfo.PreviousPolicyTime = new DateTime(iYear, 1, 15, 10, 0, 0);
            using (oInfo.PatchMgmtTimer = new Timer(o => { }, null, Timeout.Infinite, Timeout.Infinite))
            {
                Assert.True(new TimersBuilder().Reschedule(oInfo).Success);
            }
            // One month past the run that fired, not past PreviousPolicyTime: 15 March to 15
            // April, not 15 February.
            Assert.Equal(new DateTime(iYear, 4, 15, 10, 0, 0), oInfo.CurrentDateAsDueDate);
        }
    }
}
