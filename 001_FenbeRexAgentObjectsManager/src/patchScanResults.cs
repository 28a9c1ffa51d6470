#pragma warning disable 1591

using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://telvero.com/server/conf/patchScanResults")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://telvero.com/server/conf/patchScanResults", IsNullable=false)]
public partial class patchScanResults {
    
    private string computerIdField;
    
    private string commandErrorDescriptionField;
    
    private bool isFullListField;
    
    private hotfixAttributes[] installedHotfixsField;
    
    private hotfixAttributes[] missingHotfixsField;
    
    private string[] removedHotfixsField;
    
    private int policyIdField;
    
    private bool policyIdFieldSpecified;
    
    private string userNameField;
    
    private string startScheduleDateTimeField;
    
    private int policyManualEventIdField;
    
    /// <remarks/>
    public patchScanResults() {
        this.commandErrorDescriptionField = "";
        this.isFullListField = false;
        this.startScheduleDateTimeField = "";
        this.policyManualEventIdField = 0;
    }
    
    /// <remarks/>
    public string computerId {
        get {
            return this.computerIdField;
        }
        set {
            this.computerIdField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string commandErrorDescription {
        get {
            return this.commandErrorDescriptionField;
        }
        set {
            this.commandErrorDescriptionField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool isFullList {
        get {
            return this.isFullListField;
        }
        set {
            this.isFullListField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("installedHotfixs")]
    public hotfixAttributes[] installedHotfixs {
        get {
            return this.installedHotfixsField;
        }
        set {
            this.installedHotfixsField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("missingHotfixs")]
    public hotfixAttributes[] missingHotfixs {
        get {
            return this.missingHotfixsField;
        }
        set {
            this.missingHotfixsField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("removedHotfixs")]
    public string[] removedHotfixs {
        get {
            return this.removedHotfixsField;
        }
        set {
            this.removedHotfixsField = value;
        }
    }
    
    /// <remarks/>
    public int policyId {
        get {
            return this.policyIdField;
        }
        set {
            this.policyIdField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool policyIdSpecified {
        get {
            return this.policyIdFieldSpecified;
        }
        set {
            this.policyIdFieldSpecified = value;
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
    [System.ComponentModel.DefaultValueAttribute("")]
    public string startScheduleDateTime {
        get {
            return this.startScheduleDateTimeField;
        }
        set {
            this.startScheduleDateTimeField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int policyManualEventId {
        get {
            return this.policyManualEventIdField;
        }
        set {
            this.policyManualEventIdField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://telvero.com/server/conf/patchScanResults")]
public partial class hotfixAttributes {
    
    private string patchIdField;
    
    private string fileDigestField;
    
    private string productNameField;
    
    private string bulletinIdField;
    
    private string dateField;
    
    private string nameField;
    
    private string titleField;
    
    private string urlField;
    
    private string fileUrlField;
    
    private int updateTypeField;
    
    private string severityField;
    
    private string vendorField;
    
    private int isUninstallableField;
    
    private int isSecurityUpdateField;
    
    private int maxDownloadSizeField;
    
    private string kbArticleIdField;
    
    private string switchesField;
    
    private string languageField;
    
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
    public string fileDigest {
        get {
            return this.fileDigestField;
        }
        set {
            this.fileDigestField = value;
        }
    }
    
    /// <remarks/>
    public string productName {
        get {
            return this.productNameField;
        }
        set {
            this.productNameField = value;
        }
    }
    
    /// <remarks/>
    public string bulletinId {
        get {
            return this.bulletinIdField;
        }
        set {
            this.bulletinIdField = value;
        }
    }
    
    /// <remarks/>
    public string date {
        get {
            return this.dateField;
        }
        set {
            this.dateField = value;
        }
    }
    
    /// <remarks/>
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    public string title {
        get {
            return this.titleField;
        }
        set {
            this.titleField = value;
        }
    }
    
    /// <remarks/>
    public string url {
        get {
            return this.urlField;
        }
        set {
            this.urlField = value;
        }
    }
    
    /// <remarks/>
    public string fileUrl {
        get {
            return this.fileUrlField;
        }
        set {
            this.fileUrlField = value;
        }
    }
    
    /// <remarks/>
    public int updateType {
        get {
            return this.updateTypeField;
        }
        set {
            this.updateTypeField = value;
        }
    }
    
    /// <remarks/>
    public string severity {
        get {
            return this.severityField;
        }
        set {
            this.severityField = value;
        }
    }
    
    /// <remarks/>
    public string vendor {
        get {
            return this.vendorField;
        }
        set {
            this.vendorField = value;
        }
    }
    
    /// <remarks/>
    public int IsUninstallable {
        get {
            return this.isUninstallableField;
        }
        set {
            this.isUninstallableField = value;
        }
    }
    
    /// <remarks/>
    public int IsSecurityUpdate {
        get {
            return this.isSecurityUpdateField;
        }
        set {
            this.isSecurityUpdateField = value;
        }
    }
    
    /// <remarks/>
    public int maxDownloadSize {
        get {
            return this.maxDownloadSizeField;
        }
        set {
            this.maxDownloadSizeField = value;
        }
    }
    
    /// <remarks/>
    public string kbArticleId {
        get {
            return this.kbArticleIdField;
        }
        set {
            this.kbArticleIdField = value;
        }
    }
    
    /// <remarks/>
    public string switches {
        get {
            return this.switchesField;
        }
        set {
            this.switchesField = value;
        }
    }
    
    /// <remarks/>
    public string language {
        get {
            return this.languageField;
        }
        set {
            this.languageField = value;
        }
    }
}

#pragma warning restore 1591
