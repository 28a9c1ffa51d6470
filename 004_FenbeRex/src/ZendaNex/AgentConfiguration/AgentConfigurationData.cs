using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenbeRex.ZendaNex.AgentConfiguration
{
    /// <summary>
    /// The AgentCommunicationConfig section of the agent configuration file: the server connection
    /// settings and the general agent settings.
    /// </summary>
    public class AgentCommunicationConfig
    {
        [XmlElement("HttpCommuncation")]
        public AgentHttpConfig m_oAgentHttpConfig = new AgentHttpConfig();

        [XmlElement("AgentSettings")]
        public AgentSettingsConfig m_oAgentSettingsConfig = new AgentSettingsConfig();
    }

    /// <summary>
    /// Server and RDS connection settings. Times are in milliseconds.
    /// </summary>
    public class AgentHttpConfig
    {
        public string Account = string.Empty;

        public string Serial = string.Empty;

        public int PollingTime;

        public int HttpTimeOut;

        public int FenberexServerRdsHttpTimeOut;

        public int DownloadFileRetries;

        public int DownloadFileTimeOut;

        public NetworkParameters FenbeRexServerNetworkParameters = new NetworkParameters();

        public string FenbeRexRdsName = string.Empty;

        public NetworkParameters FenbeRexRdsNetworkParameters = new NetworkParameters();

        /// <summary>
        /// The RDS address is the URL of the RDS network parameters.
        /// </summary>
        [XmlIgnore]
        public string FenbeRexRdsURL
        {
            get { return FenbeRexRdsNetworkParameters.URL; }
        }
    }

    /// <summary>
    /// General agent settings. DisableAgent and FirstTime hold "Y" or "N";
    /// EnableActionCenterNotification holds "1" or "0"; LogLevel 0 = fatal .. 3 = debug.
    /// </summary>
    public class AgentSettingsConfig
    {
        public string AgentVersion = string.Empty;

        public string DisableAgent = "N";

        public string FirstTime = "Y";

        public int LogLevel;

        public string EnableActionCenterNotification = "0";

        [XmlElement("MachineID")]
        public MachineIdConfig m_oMachineIdConfig = new MachineIdConfig();
    }

    /// <summary>
    /// Server or RDS address and its proxy. ProxyPassword is kept encrypted.
    /// </summary>
    public class NetworkParameters : ICloneable
    {
        [XmlAttribute]
        public string URL = string.Empty;

        [XmlAttribute]
        public string ProxyAddress = string.Empty;

        [XmlAttribute]
        public int ProxyPort;

        [XmlAttribute]
        public string ProxyUserName = string.Empty;

        [XmlAttribute]
        public string ProxyPassword = string.Empty;

        [XmlAttribute]
        public int UseSystemProxySetting;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// A handler section: its name, enabled state (1 or 0) and its properties.
    /// </summary>
    public class HandlerConfig
    {
        [XmlAttribute]
        public string Name = string.Empty;

        [XmlAttribute]
        public int Enable;

        [XmlElement("Property")]
        public List<HandlerProperty> HandlerPropertyList = new List<HandlerProperty>();
    }

    /// <summary>
    /// One handler property. A name may repeat (e.g. "HandlerReference").
    /// </summary>
    public class HandlerProperty
    {
        [XmlAttribute]
        public string Name = string.Empty;

        [XmlAttribute]
        public string value = string.Empty;

        /// <summary>
        /// On a "HandlerReference": whether the referenced handler is in use (the upgrade merge
        /// carries it over); absent on other properties.
        /// </summary>
        [XmlAttribute]
        public string Enable;
    }

    /// <summary>
    /// A device section: its name, enabled state (1 or 0), the feature pack it belongs to
    /// ("ClassicAgent", "PatchManagementRelay", or empty for a core device that every pack
    /// uses) and the names of the handlers it drives.
    /// </summary>
    public class DeviceConfig
    {
        [XmlAttribute]
        public string Name = string.Empty;

        [XmlAttribute]
        public int Enable;

        [XmlAttribute]
        public string FeaturePack = string.Empty;

        [XmlElement("Handler")]
        public List<string> HandlerNames = new List<string>();
    }

    /// <summary>
    /// How the machine id is built: the chosen method type and the value found by each method.
    /// </summary>
    public class MachineIdConfig
    {
        [XmlAttribute]
        public string type = string.Empty;

        [XmlElement("Method")]
        public List<MachineIdMethod> m_oHandlerPropertyList = new List<MachineIdMethod>();
    }

    public class MachineIdMethod
    {
        [XmlAttribute("Name")]
        public string name = string.Empty;

        [XmlAttribute]
        public string value = string.Empty;
    }
}
