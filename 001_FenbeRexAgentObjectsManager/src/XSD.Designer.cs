using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public enum powerManagementTypeApmBatteryChargeStatus
{

    /// <remarks/>
    Unknown,

    /// <remarks/>
    High,

    /// <remarks/>
    Low,

    /// <remarks/>
    Critical,

    /// <remarks/>
    Charging,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("No Battery")]
    NoBattery,

    /// <remarks/>
    Discharging,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("High, Charging")]
    HighCharging,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Low, Charging")]
    LowCharging,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Critical, Charging")]
    CriticalCharging,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public enum eventTypeEventTypeOf
{

    /// <remarks/>
    Error,

    /// <remarks/>
    Warning,

    /// <remarks/>
    Information,

    /// <remarks/>
    AuditSuccess,

    /// <remarks/>
    AuditFailure,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public enum networkTCPIPTypeTcpipNodeType
{
    /// <remarks/>
    Unknown,

    /// <remarks/>
    Broadcast,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Peer-To-Peer")]
    PeerToPeer,

    /// <remarks/>
    Mixed,

    /// <remarks/>
    Hybrid,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public enum powerManagementTypeApmACPowerStatus
{
    /// <remarks/>
    Unknown,

    /// <remarks/>
    Online,

    /// <remarks/>
    Offline,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public enum networkAdapterTypeNetAdapterType
{

    /// <remarks/>
    Other,

    /// <remarks/>
    Ethernet,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Token Ring")]
    TokenRing,

    /// <remarks/>
    FDDI,

    /// <remarks/>
    PPP,

    /// <remarks/>
    Loopback,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("NET-ROM pseudo")]
    NETROMpseudo,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("AX.25")]
    AX25,

    /// <remarks/>
    Chaosnet,

    /// <remarks/>
    ARCnet,

    /// <remarks/>
    APPLEtalk,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Relay DLCI")]
    RelayDLCI,

    /// <remarks/>
    ATM,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Metricom STRIP")]
    MetricomSTRIP,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("IEEE 1394")]
    IEEE1394,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("EUI-64")]
    EUI64,

    /// <remarks/>
    InfiniBand,

    /// <remarks/>
    Slip,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public enum operatingSystemTypeOsPlatform
{

    /// <remarks/>
    Win31,

    /// <remarks/>
    Win9x,

    /// <remarks/>
    WinNT,

    /// <remarks/>
    Solaris,

    /// <remarks/>
    Linux,

    /// <remarks/>
    Custom,

    /// <remarks/>
    MacOSX,

    /// <remarks/>
    AIX,

    /// <remarks/>
    FreeBSD,

    /// <remarks/>
    Android,

    /// <remarks/>
    IOS,

}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public enum osInternetTypeInternetConnectionType
{

    /// <remarks/>
    None,

    /// <remarks/>
    LAN,

    /// <remarks/>
    Dialup,
}
