using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>The agent upgrade: the version check, the configuration merge, the Upgrade chain.</summary>
    [Collection("Worker")]
    public class UpgradeTests
    {
        private static readonly Assembly Objects = typeof(FenbeRex.AgentObjectsManager.Helpers.PostMsiUpgradeUtilities).Assembly;
        private readonly WorkerFixture m_Worker;

        public UpgradeTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }

        private static bool NeedToUpgrade(string a_szCurrent, string a_szNew)
        {
            object[] aArgs = { a_szCurrent, a_szNew, 3, false };
            Assert.True(((FenbeRex.ZendaNex.Error.Error)Objects.GetType("FenbeRex.AgentObjectsManager.FenbeRexHandlers.VersionsHelper")
                .GetMethod("IfNeedToUpgrade").Invoke(null, aArgs)).Success);
            return (bool)aArgs[3];
        }

        [Fact]
        public void OnlyANewerVersionInItsFirstThreePartsIsAnUpgrade()
        {
            Assert.True(NeedToUpgrade("1.0.0.0", "2.0.0.0"));
            Assert.True(NeedToUpgrade("1.2", "1.2.1"));
            Assert.False(NeedToUpgrade("2.1.0.0", "2.0.9.9"));
            Assert.False(NeedToUpgrade("1.0.0.0", "1.0.0.9"));
        }

        [Fact]
        public void AnAbsentOldAgentSettingDoesNotTakeTheValueReadBeforeIt()
        {
            // The old agent's settings are read one after another through one buffer.
            Type oEngineType = typeof(FenbeRex.TelnoNex.MainUpgradeEngine).Assembly.GetType("FenbeRex.TelnoNex.DelphiUpgradeEngine");
            MethodInfo oRead = oEngineType.GetMethod("ReadRegistryValue", BindingFlags.NonPublic | BindingFlags.Instance);
            object oEngine = Activator.CreateInstance(oEngineType, true);
            string szKey = @"Software\FenbeRexTests\" + Guid.NewGuid().ToString("N");
            using (Microsoft.Win32.RegistryKey oKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(szKey))
            {
                oKey.SetValue("Account", "acme");
                object[] aArgs = { oKey, "Account", typeof(string), null };
                Assert.True((bool)oRead.Invoke(oEngine, aArgs));
                Assert.Equal("acme", aArgs[3]);

                aArgs[1] = "Serial";
                Assert.True((bool)oRead.Invoke(oEngine, aArgs));
                Assert.Null(aArgs[3]);

                aArgs[1] = "FirstTime";
                aArgs[2] = typeof(bool);
                Assert.True((bool)oRead.Invoke(oEngine, aArgs));
                Assert.Equal(false, aArgs[3]);
            }
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(szKey);
        }

        [Fact]
        public void TheMergeKeepsTheOldSettingsAndTakesTheNewDefaults()
        {
            string szFolder = TestFolder.Create();
            string szShipped = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AgentConfigurationFile.xml"));
            string szOld = Path.Combine(szFolder, "old.xml"), szNew = Path.Combine(szFolder, "new.xml");
            File.WriteAllText(szOld, szShipped.Replace("<Account>1234</Account>", "<Account>5678</Account>")
                .Replace("<FirstTime>Y</FirstTime>", "<FirstTime>N</FirstTime>")
                .Replace("<Property Name=\"OfflineCounter\" value=\"0\" />", "<Property Name=\"OfflineCounter\" value=\"7\" />")
                .Replace("<Method Name=\"macaddress\" value=\"\" />", "<Method Name=\"macaddress\" value=\"00-11-22-33-44-55\" />"));
            File.WriteAllText(szNew, szShipped.Replace("<AgentVersion>1.0.0.0</AgentVersion>", "<AgentVersion>2.0.0.0</AgentVersion>")
                .Replace("<Property Name=\"OfflineCounter\" value=\"0\" />", "<Property Name=\"OfflineCounter\" value=\"0\" /><Property Name=\"NewSetting\" value=\"x\" />"));

            object oEngine = Activator.CreateInstance(typeof(FenbeRex.TelnoNex.MainUpgradeEngine).Assembly.GetType("FenbeRex.TelnoNex.MergeAgentConfigEngine"), true);
            Assert.True((bool)oEngine.GetType().GetMethod("UpgradingAgentConfig").Invoke(oEngine, new object[] { szNew, szOld }));

            AgentConfig oMerged = new AgentConfig();
            Assert.True(oMerged.LoadConf(szNew).Success);
            Assert.Equal("5678", oMerged.m_AgentCommunication.m_oAgentHttpConfig.Account);
            Assert.Equal("2.0.0.0", oMerged.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion);
            Assert.Equal("Y", oMerged.m_AgentCommunication.m_oAgentSettingsConfig.FirstTime);
            Assert.Equal("00-11-22-33-44-55", oMerged.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig.m_oHandlerPropertyList.Single(m => m.name == "macaddress").value);
            Assert.Equal(7, ConfigurationHelper.GetPropertiesValueAsNumber(oMerged, "SelfDestructHandler", "OfflineCounter", 0));
            Assert.Equal("x", ConfigurationHelper.FindHandler("SelfDestructHandler", oMerged).HandlerPropertyList.Single(p => p.Name == "NewSetting").value);
        }

        [Fact]
        public void AnUpgradeRequestDownloadsUnpacksAndStartsTheUpgradeProgram()
        {
            // The update zip: the upgrade program and the libraries it loads, from this build.
            string szBin = AppDomain.CurrentDomain.BaseDirectory;
            MemoryStream oZip = new MemoryStream();
            using (ZipArchive oArchive = new ZipArchive(oZip, ZipArchiveMode.Create, true))
            {
                foreach (string szFile in new[] { "FenbeRexAgentUpdate.exe", "TelnoNex.dll", "SAInfrastructure.dll", "AgentObjectsManager.dll",
                    "SAEmbeddedServicesInstallationUtility.dll", "ICSharpCode.SharpZipLib.dll", "Newtonsoft.Json.dll", "PatchManagementInterface.dll" })
                {
                    oArchive.CreateEntryFromFile(Path.Combine(szBin, szFile), szFile);
                }
            }
            m_Worker.Answers["Update.zip"] = ctx =>
            {
                ctx.Response.ContentLength64 = oZip.Length;
                ctx.Response.OutputStream.Write(oZip.ToArray(), 0, (int)oZip.Length);
                return null;
            };
            string szUpdate = Path.Combine(Path.GetDirectoryName(Objects.Location), "Update");
            string szUpdateLog = Path.Combine(szUpdate, FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.LOGS_FOLDER_NAME, "FenbeRexAgentLog.txt");

            // In the file: the upgrade handler reloads the configuration before its download.
            ConfigurationHelper.SetPropertiesValues(CSingleton<AgentConfig>.CreateInstance(), AgentConfig.GetFilePath(), "AgentStartupHandler", "SleepBetweenSending", "100");
            m_Worker.QueuedRequests.Enqueue("Upgrade2.0.0.0");

            // The download waits up to a minute first (the product's spread of the load on the server).
            Assert.True(WorkerFixture.WaitFor(() => File.Exists(szUpdateLog) && UninstallTests.ReadShared(szUpdateLog).Contains("The Upgrade have been Completed"), 90000));
            lock (m_Worker.Server.Requests)
            {
                Assert.Contains(m_Worker.Server.Requests, r => r.StartsWith("GET /download/Update.zip"));
            }
            // The program's exit, whatever its outcome, is taken by the worker as a failed upgrade,
            // which its start-up report tells the server.
            Assert.True(WorkerFixture.WaitFor(() =>
            {
                lock (m_Worker.Server.Requests)
                {
                    return m_Worker.Server.Bodies.Any(b => Encoding.UTF8.GetString(b).Contains("<Description>Failed to upgrade agent from 1.0.0.0 to"));
                }
            }, 15000));
        }

        [Fact]
        public void TheUpgradeUnzipPutsEachFolderUnderTheTargetFolder()
        {
            string szFolder = TestFolder.Create();
            string szZip = Path.Combine(szFolder, "upd.zip");
            using (ZipArchive oArchive = ZipFile.Open(szZip, ZipArchiveMode.Create))
            {
                // As zip -r writes a package: each folder, then its files.
                oArchive.CreateEntry("ModularComponents/");
                oArchive.CreateEntry("ModularComponents/RemoteControl/");
                using (StreamWriter oWriter = new StreamWriter(oArchive.CreateEntry("ModularComponents/RemoteControl/rc.ini").Open())) oWriter.Write("rc");
            }
            string szTarget = Path.Combine(szFolder, "agent");
            Directory.CreateDirectory(szTarget);

            Assert.True((bool)Objects.GetType("FenbeRex.AgentObjectsManager.FenbeRexHandlers.ZipHelper").GetMethod("ExtractFile").Invoke(null, new object[] { szZip, szTarget + "/" }));
            Assert.Equal("rc", File.ReadAllText(Path.Combine(szTarget, "ModularComponents", "RemoteControl", "rc.ini")));
        }
    }
}
