#pragma warning disable 1591

using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute("message", Namespace="", IsNullable=false)]
public partial class messageType {
    
    private loginInformationType loginInformationField;
    
    private bodyType bodyField;
    
    /// <remarks/>
    public loginInformationType loginInformation {
        get {
            return this.loginInformationField;
        }
        set {
            this.loginInformationField = value;
        }
    }
    
    /// <remarks/>
    public bodyType body {
        get {
            return this.bodyField;
        }
        set {
            this.bodyField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class loginInformationType {
    
    private string accountField;
    
    private string senderIDField;
    
    private string machineNameField;
    
    private string userNameField;
    
    private string passwordField;
    
    private string ipAddrField;
    
    /// <remarks/>
    public string account {
        get {
            return this.accountField;
        }
        set {
            this.accountField = value;
        }
    }
    
    /// <remarks/>
    public string SenderID {
        get {
            return this.senderIDField;
        }
        set {
            this.senderIDField = value;
        }
    }
    
    /// <remarks/>
    public string MachineName {
        get {
            return this.machineNameField;
        }
        set {
            this.machineNameField = value;
        }
    }
    
    /// <remarks/>
    public string userName {
        get {
            return this.userNameField;
        }
        set {
            this.userNameField = value;
        }
    }
    
    /// <remarks/>
    public string password {
        get {
            return this.passwordField;
        }
        set {
            this.passwordField = value;
        }
    }
    
    /// <remarks/>
    public string ipAddr {
        get {
            return this.ipAddrField;
        }
        set {
            this.ipAddrField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class agentUsersType {
    
    private agentUserType[] agentUserField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("agentUser")]
    public agentUserType[] agentUser {
        get {
            return this.agentUserField;
        }
        set {
            this.agentUserField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class agentUserType {
    
    private int agentUserIDField;
    
    private string agentUserAccountIDField;
    
    private string agentUserPasswordField;
    
    /// <remarks/>
    public int agentUserID {
        get {
            return this.agentUserIDField;
        }
        set {
            this.agentUserIDField = value;
        }
    }

    /// <remarks/>
    public string agentUserAccountID {
        get {
            return this.agentUserAccountIDField;
        }
        set {
            this.agentUserAccountIDField = value;
        }
    }

    /// <remarks/>
    public string agentUserPassword {
        get {
            return this.agentUserPasswordField;
        }
        set {
            this.agentUserPasswordField = value;
        }
    }
}
