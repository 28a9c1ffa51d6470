using System;
using System.IO;
using FenbeRex.ZendaNex.AgentConfiguration;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>004 agent configuration: the shipped file, property changes and feature packs.</summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// Each test works on its own copy, so FlushConfig never rewrites the shipped file that
        /// other tests load.
        /// </summary>
        private static string CopyShippedConfiguration()
        {
            string szPath = Path.Combine(TestFolder.Create(), "AgentConfigurationFile.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AgentConfigurationFile.xml"), szPath);
            return szPath;
        }

        [Fact]
        public void ShippedConfigurationLoadsAndAChangedPropertySurvivesAReload()
        {
            string szPath = CopyShippedConfiguration();
            AgentConfig oConfig = new AgentConfig();
            Assert.True(oConfig.LoadConf(szPath).Success);
            // These values come from the shipped file.
            Assert.Equal("http://127.0.0.1:8080", oConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.URL);
            Assert.Equal("1234", oConfig.m_AgentCommunication.m_oAgentHttpConfig.Account);

            // The property is changed in memory, flushed, and then read back through a new
            // instance.
            Assert.True(ConfigurationHelper.SetPropertiesValues(oConfig, "SelfDestructHandler", "OfflineCounter", "7").Success);
            Assert.True(oConfig.FlushConfig(szPath).Success);

            AgentConfig oReloaded = new AgentConfig();
            Assert.True(oReloaded.LoadConf(szPath).Success);
            Assert.Equal(7, ConfigurationHelper.GetPropertiesValueAsNumber(oReloaded, "SelfDestructHandler", "OfflineCounter", 0));
            // Equal handler and device counts show the round trip lost no entries.
            Assert.Equal(oConfig.Handlers.Count, oReloaded.Handlers.Count);
            Assert.Equal(oConfig.Devices.Count, oReloaded.Devices.Count);
        }

        [Fact]
        public void LookupsIgnoreCaseAndFallBackWhenNothingIsThere()
        {
            AgentConfig oConfig = new AgentConfig();
            Assert.True(oConfig.LoadConf(CopyShippedConfiguration()).Success);

            Assert.Null(ConfigurationHelper.FindHandler("NoSuchHandler", oConfig));
            // The lowercased name still finds the property, whose value in the shipped file is 1.
            Assert.Equal(1, ConfigurationHelper.GetPropertiesValueAsNumber(oConfig, "RcLauncherHandler", "EnabledRemoteControl".ToLower(), 0));
            Assert.Equal(42, ConfigurationHelper.GetPropertiesValueAsNumber(oConfig, "RcLauncherHandler", "NoSuchProperty", 42));
            // RCmessage also yields the fallback of 42.
            Assert.Equal(42, ConfigurationHelper.GetPropertiesValueAsNumber(oConfig, "RcLauncherHandler", "RCmessage", 42));
            string szValue = "unchanged";
            // A failed lookup leaves the ref value as it was.
            Assert.False(ConfigurationHelper.GetPropertiesValue(oConfig, "NoSuchHandler", "RTL", ref szValue).Success);
            Assert.Equal("unchanged", szValue);
        }

        [Fact]
        public void RemovingTheClassicPackDisablesItsDevicesInTheFile()
        {
            string szPath = CopyShippedConfiguration();
            AgentConfig oConfig = new AgentConfig();
            Assert.True(oConfig.LoadConf(szPath).Success);
            // The request file is written beside the configuration copy, and its path is passed to
            // the engine below.
            string szRequest = Path.Combine(Path.GetDirectoryName(szPath), "AgentUpdateModuleParam.xml");
            File.WriteAllText(szRequest,
                "<AgentUpdateParameters><RequiredAgentOperation SelectFeatureOperation=\"RemoveClassic\" /><Uninstall>0</Uninstall></AgentUpdateParameters>");

            FeatureDevicePackManagerEngine oEngine = new FeatureDevicePackManagerEngine();
            Assert.True(oEngine.Init(oConfig).Success);
            bool bClassic = false;
            // Before the change, the classic pack has at least one enabled device.
            Assert.True(oEngine.CheckIfAtLeastOneEnabledDeviceInFeaturePack(ConfigurationHelper.eBuildDevicesListOptions.ClassicAgent, ref bClassic).Success);
            Assert.True(bClassic);

            FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange eAction;
            ReportProgressParameters oReport = null;
            Assert.True(oEngine.AnalysisAgentUpdateModuleParamSchema(szRequest, out eAction, ref oReport));
            // The relay pack is off in the shipped file, so no pack would be left.
            Assert.Equal(FeatureDevicePackManagerEngine.RequiredAgentActionAfterFeatureChange.eUnsintallService, eAction);

            // The change is written to the file, and the reload shows HotKey and ShortcutHandler
            // disabled while PatchManagementHandler stays enabled.
            Assert.True(oEngine.ApplyDeviceInConfig(eAction, oReport));
            AgentConfig oReloaded = new AgentConfig();
            Assert.True(oReloaded.LoadConf(szPath).Success);
            DeviceConfig oHotKey;
            Assert.True(ConfigurationHelper.GetDevicConfig(oReloaded, "HotKey", out oHotKey).Success);
            Assert.Equal(0, oHotKey.Enable);
            Assert.Equal(0, ConfigurationHelper.FindHandler("ShortcutHandler", oReloaded).Enable);
            Assert.Equal(1, ConfigurationHelper.FindHandler("PatchManagementHandler", oReloaded).Enable);
        }
    }
}
