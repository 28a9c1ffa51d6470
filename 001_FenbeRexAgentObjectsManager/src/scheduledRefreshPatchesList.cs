#pragma warning disable 1591

using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/scheduledRefreshPatchesList")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://telvero.com/server/conf/scheduledRefreshPatchesList", IsNullable=false)]
public partial class scheduledRefreshPatchesList {
    
    private scheduledRefreshPatchesListInstallPatchesList[] installPatchesListField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("installPatchesList")]
    public scheduledRefreshPatchesListInstallPatchesList[] installPatchesList {
        get {
            return this.installPatchesListField;
        }
        set {
            this.installPatchesListField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/scheduledRefreshPatchesList")]
public partial class scheduledRefreshPatchesListInstallPatchesList {
    
    private string patchIdField;
    
    private string patchNameField;
    
    private string patchTitleField;
    
    private string fileDigestField;
    
    /// <remarks/>
    public string patchId {
        get {
            return this.patchIdField;
        }
        set {
            this.patchIdField = value;
        }
    }
    
    /// <remarks/>
    public string patchName {
        get {
            return this.patchNameField;
        }
        set {
            this.patchNameField = value;
        }
    }
    
    /// <remarks/>
    public string patchTitle {
        get {
            return this.patchTitleField;
        }
        set {
            this.patchTitleField = value;
        }
    }
    
    /// <remarks/>
    public string fileDigest {
        get {
            return this.fileDigestField;
        }
        set {
            this.fileDigestField = value;
        }
    }
}

#pragma warning restore 1591
