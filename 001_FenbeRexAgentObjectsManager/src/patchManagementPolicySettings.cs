#pragma warning disable 1591

using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/patchManagementPolicySettings")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://telvero.com/server/conf/patchManagementPolicySettings", IsNullable=false)]
public partial class patchManagementPolicySettings {
    
    private patchCommandSchedule patchCommandScheduleField;
    
    private patchCommandSchedule scanCommandScheduleField;
    
    private setPatchRebootSetting setPatchRebootSettingField;
    
    private string firstTimeScanCommandField;
    
    private manualPatchesList[] manualRemediateField;
    
    private string pLandetroUrlField;
    
    private int pLandetroPortField;
    
    private bool disablePatchManagementField;
    
    private string fenberexLANDETROVersionField;
    
    private string fenberexLANDETROBuildNumberField;
    
    private int policyManualEventIdField;
    
    private bool downloadPatchesFromInternetField;
    
    /// <remarks/>
    public patchManagementPolicySettings() {
        this.pLandetroUrlField = "DEFAULT_PGFI_URL";
        this.pLandetroPortField = 1070;
        this.disablePatchManagementField = false;
        this.fenberexLANDETROVersionField = "";
        this.fenberexLANDETROBuildNumberField = "";
        this.policyManualEventIdField = 0;
        this.downloadPatchesFromInternetField = true;
    }
    
    /// <remarks/>
    public patchCommandSchedule patchCommandSchedule {
        get {
            return this.patchCommandScheduleField;
        }
        set {
            this.patchCommandScheduleField = value;
        }
    }
    
    /// <remarks/>
    public patchCommandSchedule scanCommandSchedule {
        get {
            return this.scanCommandScheduleField;
        }
        set {
            this.scanCommandScheduleField = value;
        }
    }
    
    /// <remarks/>
    public setPatchRebootSetting setPatchRebootSetting {
        get {
            return this.setPatchRebootSettingField;
        }
        set {
            this.setPatchRebootSettingField = value;
        }
    }
    
    /// <remarks/>
    public string firstTimeScanCommand {
        get {
            return this.firstTimeScanCommandField;
        }
        set {
            this.firstTimeScanCommandField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("manualRemediate")]
    public manualPatchesList[] manualRemediate {
        get {
            return this.manualRemediateField;
        }
        set {
            this.manualRemediateField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute("DEFAULT_PGFI_URL")]
    public string pLandetroUrl {
        get {
            return this.pLandetroUrlField;
        }
        set {
            this.pLandetroUrlField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(1070)]
    public int pLandetroPort {
        get {
            return this.pLandetroPortField;
        }
        set {
            this.pLandetroPortField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool disablePatchManagement {
        get {
            return this.disablePatchManagementField;
        }
        set {
            this.disablePatchManagementField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string fenberexLANDETROVersion {
        get {
            return this.fenberexLANDETROVersionField;
        }
        set {
            this.fenberexLANDETROVersionField = value;
        }
    }

    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string FenberexLANDETROBuildNumber {
        get {
            return this.fenberexLANDETROBuildNumberField;
        }
        set {
            this.fenberexLANDETROBuildNumberField = value;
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
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool downloadPatchesFromInternet {
        get {
            return this.downloadPatchesFromInternetField;
        }
        set {
            this.downloadPatchesFromInternetField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://telvero.com/server/conf/patchManagementPolicySettings")]
public partial class patchCommandSchedule {
    
    private int patchCommandField;
    
    private int policyIdField;
    
    private string nextPatchCommandUtcDateField;
    
    private bool commandScheduleEnabledField;
    
    private bool applyCommandAfterMachineWakeupField;
    
    private int commandStartHourField;
    
    private bool commandStartHourFieldSpecified;
    
    private int commandEndHourField;
    
    private bool commandEndHourFieldSpecified;
    
    private string userNameField;
    
    private int recurrencePatternField;
    
    private int manualCommandIdField;
    
    private bool manualCommandIdFieldSpecified;
    
    private int dailyFrequencyField;
    
    private bool dailyFrequencyFieldSpecified;
    
    private manualPatchesList[] manualPatchesListField;
    
    private patchCommandScheduleWeeklySchedule weeklyScheduleField;
    
    private patchCommandScheduleMonthlySchedule monthlyScheduleField;
    
    /// <remarks/>
    public patchCommandSchedule() {
        this.nextPatchCommandUtcDateField = "";
        this.commandScheduleEnabledField = true;
        this.applyCommandAfterMachineWakeupField = true;
        this.userNameField = "";
    }
    
    /// <remarks/>
    public int patchCommand {
        get {
            return this.patchCommandField;
        }
        set {
            this.patchCommandField = value;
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
    [System.ComponentModel.DefaultValueAttribute("")]
    public string nextPatchCommandUtcDate {
        get {
            return this.nextPatchCommandUtcDateField;
        }
        set {
            this.nextPatchCommandUtcDateField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool commandScheduleEnabled {
        get {
            return this.commandScheduleEnabledField;
        }
        set {
            this.commandScheduleEnabledField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool applyCommandAfterMachineWakeup {
        get {
            return this.applyCommandAfterMachineWakeupField;
        }
        set {
            this.applyCommandAfterMachineWakeupField = value;
        }
    }
    
    /// <remarks/>
    public int commandStartHour {
        get {
            return this.commandStartHourField;
        }
        set {
            this.commandStartHourField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool commandStartHourSpecified {
        get {
            return this.commandStartHourFieldSpecified;
        }
        set {
            this.commandStartHourFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    public int commandEndHour {
        get {
            return this.commandEndHourField;
        }
        set {
            this.commandEndHourField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool commandEndHourSpecified {
        get {
            return this.commandEndHourFieldSpecified;
        }
        set {
            this.commandEndHourFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string userName {
        get {
            return this.userNameField;
        }
        set {
            this.userNameField = value;
        }
    }
    
    /// <remarks/>
    public int recurrencePattern {
        get {
            return this.recurrencePatternField;
        }
        set {
            this.recurrencePatternField = value;
        }
    }
    
    /// <remarks/>
    public int manualCommandId {
        get {
            return this.manualCommandIdField;
        }
        set {
            this.manualCommandIdField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool manualCommandIdSpecified {
        get {
            return this.manualCommandIdFieldSpecified;
        }
        set {
            this.manualCommandIdFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    public int dailyFrequency {
        get {
            return this.dailyFrequencyField;
        }
        set {
            this.dailyFrequencyField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool dailyFrequencySpecified {
        get {
            return this.dailyFrequencyFieldSpecified;
        }
        set {
            this.dailyFrequencyFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("manualPatchesList")]
    public manualPatchesList[] manualPatchesList {
        get {
            return this.manualPatchesListField;
        }
        set {
            this.manualPatchesListField = value;
        }
    }
    
    /// <remarks/>
    public patchCommandScheduleWeeklySchedule weeklySchedule {
        get {
            return this.weeklyScheduleField;
        }
        set {
            this.weeklyScheduleField = value;
        }
    }
    
    /// <remarks/>
    public patchCommandScheduleMonthlySchedule monthlySchedule {
        get {
            return this.monthlyScheduleField;
        }
        set {
            this.monthlyScheduleField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://telvero.com/server/conf/patchManagementPolicySettings")]
public partial class manualPatchesList {
    
    private string patchIdField;
    
    private string patchNameField;
    
    private string patchTitleField;
    
    private string fileDigestField;
    
    private string userNameField;
    
    private int manualCommandIdField;
    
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
    public int manualCommandId {
        get {
            return this.manualCommandIdField;
        }
        set {
            this.manualCommandIdField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://telvero.com/server/conf/patchManagementPolicySettings")]
public partial class setPatchRebootSetting {
    
    private int rebootMethodField;
    
    private int patchRebootStartTimeField;
    
    private int patchRebootEndTimeField;
    
    private bool notificationBeforeRebootField;
    
    private int notificationBeforeRebootMinutesField;
    
    private string notificationBeforeRebootMessageField;
    
    private bool notificationRebootRightToLeftField;
    
    private string notificationRebootOkField;
    
    private string[] notificationRebootMessagesField;
    
    private bool includeDontBotherMeOptionField;
    
    /// <remarks/>
    public setPatchRebootSetting() {
        this.rebootMethodField = 1;
        this.patchRebootStartTimeField = 0;
        this.patchRebootEndTimeField = 0;
        this.notificationBeforeRebootField = true;
        this.notificationBeforeRebootMinutesField = 5;
        this.notificationBeforeRebootMessageField = "none";
        this.notificationRebootRightToLeftField = false;
        this.notificationRebootOkField = "Ok";
        this.includeDontBotherMeOptionField = true;
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(1)]
    public int rebootMethod {
        get {
            return this.rebootMethodField;
        }
        set {
            this.rebootMethodField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int patchRebootStartTime {
        get {
            return this.patchRebootStartTimeField;
        }
        set {
            this.patchRebootStartTimeField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int patchRebootEndTime {
        get {
            return this.patchRebootEndTimeField;
        }
        set {
            this.patchRebootEndTimeField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool notificationBeforeReboot {
        get {
            return this.notificationBeforeRebootField;
        }
        set {
            this.notificationBeforeRebootField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(5)]
    public int notificationBeforeRebootMinutes {
        get {
            return this.notificationBeforeRebootMinutesField;
        }
        set {
            this.notificationBeforeRebootMinutesField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute("none")]
    public string notificationBeforeRebootMessage {
        get {
            return this.notificationBeforeRebootMessageField;
        }
        set {
            this.notificationBeforeRebootMessageField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool notificationRebootRightToLeft {
        get {
            return this.notificationRebootRightToLeftField;
        }
        set {
            this.notificationRebootRightToLeftField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute("Ok")]
    public string notificationRebootOk {
        get {
            return this.notificationRebootOkField;
        }
        set {
            this.notificationRebootOkField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("notificationRebootMessages")]
    public string[] notificationRebootMessages {
        get {
            return this.notificationRebootMessagesField;
        }
        set {
            this.notificationRebootMessagesField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool includeDontBotherMeOption {
        get {
            return this.includeDontBotherMeOptionField;
        }
        set {
            this.includeDontBotherMeOptionField = value;
        }
    }
}


/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/patchManagementPolicySettings")]
public partial class patchCommandScheduleWeeklySchedule {
    
    /// <remarks/>
    public int weeklyFrequency;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("weeklyDays")]
    public int[] weeklyDays;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/patchManagementPolicySettings")]
public partial class patchCommandScheduleMonthlySchedule {
    
    /// <remarks/>
    public patchCommandScheduleMonthlyScheduleByDayNumber byDayNumber;
    
    /// <remarks/>
    public patchCommandScheduleMonthlyScheduleByDayName byDayName;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/patchManagementPolicySettings")]
public partial class patchCommandScheduleMonthlyScheduleByDayNumber {
    
    /// <remarks/>
    public int monthlyFrequency;
    
    /// <remarks/>
    public int dayNumber;
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://telvero.com/server/conf/patchManagementPolicySettings")]
public partial class patchCommandScheduleMonthlyScheduleByDayName {
    
    /// <remarks/>
    public int monthlyFrequency;
    
    /// <remarks/>
    public int weekDayIndex;
    
    /// <remarks/>
    public int weekDayOccurance;
}

#pragma warning restore 1591
