// Schema classes that the message, inventory and agent-settings schema files refer to but do not
// declare. The WMI and network-activity ones are only field types: no code fills them.

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class bodyTypeSessions {

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("session")]
    public bodyTypeSessionsSession[] session;
}

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class inventoryTypeNetworkActivity {
}

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class inventoryTypeWmiScanRespDiskDrive {
}

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class inventoryTypeWmiScanRespSoftwareProducts {
}

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class inventoryTypeWmiScanRespPrinters {
}

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class inventoryTypeWmiInventoryRespDiskDrive {
}

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class inventoryTypeWmiInventoryRespSoftwareProducts {
}

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class inventoryTypeWmiInventoryRespPrinters {
}

/// <summary>
/// Base of the agent settings commands: protocolId tells the old format (0, AgentSettingV0) from
/// agentSettingsv2 (1), where it is read from the agen:protocolId element.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://telvero.com/server/conf/agentSettingsv2")]
public class BaseAgentSettings {

    /// <remarks/>
    public int protocolId;
}

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/agentSettingsv2")]
public class agentSettingsv2ProxySettings {

    /// <remarks/>
    public string Url;

    /// <remarks/>
    public int Port;

    /// <remarks/>
    public string UserName;

    /// <remarks/>
    public string Password;
}

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/agentSettingsv2")]
public class agentSettingsv2Functionality {

    /// <remarks/>
    public agentSettingsv2FunctionalityRemoteControl RemoteControl;
}

/// <remarks/>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/agentSettings")]
public class agentSettingsFunctionality {
}

/// <summary>
/// The Azure AD user of a session, as FenbeRexSessionUtilities.exe GetAzureUserInfo writes it to
/// the pipe (XML, root element AzureUserInfo).
/// </summary>
[System.SerializableAttribute()]
public class AzureUserInfo {

    /// <remarks/>
    public string PrincipalName;

    /// <remarks/>
    public string AzureDomain;
}
