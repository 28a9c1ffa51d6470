using System.Xml.Serialization;

/// <summary>
/// Agent update module parameters: the file dropped into the PackManagerUpdater folder that asks
/// the agent to add or remove feature packs, or to uninstall (Uninstall = 1).
/// </summary>
[XmlRoot("AgentUpdateParameters")]
public class AgentUpdateParameters
{
    [XmlElement("RequiredAgentOperation")]
    public AgentTypes[] RequiredAgentOperation;

    public int Uninstall;

    public ReportProgressParameters ReportProgressParameters;
}

/// <summary>
/// One requested feature pack operation.
/// </summary>
public class AgentTypes
{
    [XmlAttribute]
    public AgentTypesSelectFeatureOperation SelectFeatureOperation;
}

/// <summary>
/// Where the uninstaller reports its progress (ReportURL, through an optional proxy).
/// </summary>
public class ReportProgressParameters
{
    public string ReportURL;

    public string ProxyAddress;

    public string ProxyPort;
}
