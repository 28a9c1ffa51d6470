#pragma warning disable 1591

using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/redirectCommands")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://telvero.com/server/conf/redirectCommands", IsNullable=false)]
public partial class redirectCommands {
    
    private redirectCommandsRdsRedirectParams rdsRedirectParamsField;
    
    private redirectCommandsLandetroRedirectParams landetroRedirectParamsField;
    
    /// <remarks/>
    public redirectCommandsRdsRedirectParams RdsRedirectParams {
        get {
            return this.rdsRedirectParamsField;
        }
        set {
            this.rdsRedirectParamsField = value;
        }
    }
    
    /// <remarks/>
    public redirectCommandsLandetroRedirectParams LandetroRedirectParams {
        get {
            return this.landetroRedirectParamsField;
        }
        set {
            this.landetroRedirectParamsField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/redirectCommands")]
public partial class redirectCommandsRdsRedirectParams {
    
    private string rdsUrlField;
    
    private string rdsNameField;
    
    /// <remarks/>
    public string rdsUrl {
        get {
            return this.rdsUrlField;
        }
        set {
            this.rdsUrlField = value;
        }
    }
    
    /// <remarks/>
    public string rdsName {
        get {
            return this.rdsNameField;
        }
        set {
            this.rdsNameField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/redirectCommands")]
public partial class redirectCommandsLandetroRedirectParams {
    
    private string landetroIpAddressField;
    
    private int landetroPortField;
    
    private string landetroNameField;
    
    /// <remarks/>
    public string landetroIpAddress {
        get {
            return this.landetroIpAddressField;
        }
        set {
            this.landetroIpAddressField = value;
        }
    }
    
    /// <remarks/>
    public int landetroPort {
        get {
            return this.landetroPortField;
        }
        set {
            this.landetroPortField = value;
        }
    }
    
    /// <remarks/>
    public string landetroName {
        get {
            return this.landetroNameField;
        }
        set {
            this.landetroNameField = value;
        }
    }
}

#pragma warning restore 1591
