using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum AgentTypesSelectFeatureOperation {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("")]
    Item,
    
    /// <remarks/>
    AddClassic,
    
    /// <remarks/>
    RemoveClassic,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("AddP.LANDETRO")]
    AddPGFI,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("RemoveP.LANDETRO")]
    RemovePGFI,
    
    /// <remarks/>
    ForceUninstall,
}
