    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class smBiosType {
        
        private string smbiosSystemModelField;
        
        private string smbiosSystemManufacturerField;
        
        private string smbiosSystemVersionField;
        
        private string smbiosSystemSerialField;
        
        private string smbiosSystemUUIDField;
        
        private string smbiosBIOSVendorField;
        
        private string smbiosBIOSVersionField;
        
        private string smbiosBIOSDateField;
        
        private int smbiosBIOSSizeField;
        
        private string smbiosMainBoardModelField;
        
        private string smbiosMainBoardManufacturerField;
        
        private string smbiosMainBoardVersionField;
        
        private string smbiosMainBoardSerialField;
        
        private string smbiosChassisModelField;
        
        private string smbiosChassisManufacturerField;
        
        private string smbiosChassisVersionField;
        
        private string smbiosChassisSerialField;
        
        private smBiosProcessorType[] smbiosProcessorField;
        
        private smBiosMemoryBankType[] smbiosMemoryBankField;
        
        private smBiosPortType[] smbiosPortField;
        
        private smBiosSlotType[] smbiosSystemSlotField;
        
        private smbiosMemoryDeviceType smbiosMemoryDeviceField;
        
        /// <remarks/>
        public string smbiosSystemModel {
            get {
                return this.smbiosSystemModelField;
            }
            set {
                this.smbiosSystemModelField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosSystemManufacturer {
            get {
                return this.smbiosSystemManufacturerField;
            }
            set {
                this.smbiosSystemManufacturerField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosSystemVersion {
            get {
                return this.smbiosSystemVersionField;
            }
            set {
                this.smbiosSystemVersionField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosSystemSerial {
            get {
                return this.smbiosSystemSerialField;
            }
            set {
                this.smbiosSystemSerialField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosSystemUUID {
            get {
                return this.smbiosSystemUUIDField;
            }
            set {
                this.smbiosSystemUUIDField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosBIOSVendor {
            get {
                return this.smbiosBIOSVendorField;
            }
            set {
                this.smbiosBIOSVendorField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosBIOSVersion {
            get {
                return this.smbiosBIOSVersionField;
            }
            set {
                this.smbiosBIOSVersionField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosBIOSDate {
            get {
                return this.smbiosBIOSDateField;
            }
            set {
                this.smbiosBIOSDateField = value;
            }
        }
        
        /// <remarks/>
        public int smbiosBIOSSize {
            get {
                return this.smbiosBIOSSizeField;
            }
            set {
                this.smbiosBIOSSizeField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosMainBoardModel {
            get {
                return this.smbiosMainBoardModelField;
            }
            set {
                this.smbiosMainBoardModelField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosMainBoardManufacturer {
            get {
                return this.smbiosMainBoardManufacturerField;
            }
            set {
                this.smbiosMainBoardManufacturerField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosMainBoardVersion {
            get {
                return this.smbiosMainBoardVersionField;
            }
            set {
                this.smbiosMainBoardVersionField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosMainBoardSerial {
            get {
                return this.smbiosMainBoardSerialField;
            }
            set {
                this.smbiosMainBoardSerialField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosChassisModel {
            get {
                return this.smbiosChassisModelField;
            }
            set {
                this.smbiosChassisModelField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosChassisManufacturer {
            get {
                return this.smbiosChassisManufacturerField;
            }
            set {
                this.smbiosChassisManufacturerField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosChassisVersion {
            get {
                return this.smbiosChassisVersionField;
            }
            set {
                this.smbiosChassisVersionField = value;
            }
        }
        
        /// <remarks/>
        public string smbiosChassisSerial {
            get {
                return this.smbiosChassisSerialField;
            }
            set {
                this.smbiosChassisSerialField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("smbiosProcessor")]
        public smBiosProcessorType[] smbiosProcessor {
            get {
                return this.smbiosProcessorField;
            }
            set {
                this.smbiosProcessorField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("smbiosMemoryBank")]
        public smBiosMemoryBankType[] smbiosMemoryBank {
            get {
                return this.smbiosMemoryBankField;
            }
            set {
                this.smbiosMemoryBankField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("smbiosPort")]
        public smBiosPortType[] smbiosPort {
            get {
                return this.smbiosPortField;
            }
            set {
                this.smbiosPortField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("smbiosSystemSlot")]
        public smBiosSlotType[] smbiosSystemSlot {
            get {
                return this.smbiosSystemSlotField;
            }
            set {
                this.smbiosSystemSlotField = value;
            }
        }
        
        /// <remarks/>
        public smbiosMemoryDeviceType smbiosMemoryDevice {
            get {
                return this.smbiosMemoryDeviceField;
            }
            set {
                this.smbiosMemoryDeviceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class machineType {
        
        private string machineNameField;
        
        private decimal machineUpTimeField;
        
        private bool machineUpTimeFieldSpecified;
        
        private string machineLastBootField;
        
        private string machineBIOSCopyrightField;
        
        private string machineBIOSDateField;
        
        private string machineBIOSExtendedInfoField;
        
        private string machineBIOSNameField;
        
        private string machineComputerField;
        
        private smBiosType machineSMBIOSField;
        
        private string machineTimeZoneField;
        
        private string parentMachineField;
        
        public machineType() {
            this.machineNameField = "";
            this.machineLastBootField = "";
            this.machineBIOSCopyrightField = "";
            this.machineBIOSDateField = "";
            this.machineBIOSExtendedInfoField = "";
            this.machineBIOSNameField = "";
            this.machineComputerField = "";
            this.machineTimeZoneField = "";
            this.parentMachineField = "";
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string machineName {
            get {
                return this.machineNameField;
            }
            set {
                this.machineNameField = value;
            }
        }
        
        /// <remarks/>
        public decimal machineUpTime {
            get {
                return this.machineUpTimeField;
            }
            set {
                this.machineUpTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool machineUpTimeSpecified {
            get {
                return this.machineUpTimeFieldSpecified;
            }
            set {
                this.machineUpTimeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string machineLastBoot {
            get {
                return this.machineLastBootField;
            }
            set {
                this.machineLastBootField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string machineBIOSCopyright {
            get {
                return this.machineBIOSCopyrightField;
            }
            set {
                this.machineBIOSCopyrightField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string machineBIOSDate {
            get {
                return this.machineBIOSDateField;
            }
            set {
                this.machineBIOSDateField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string machineBIOSExtendedInfo {
            get {
                return this.machineBIOSExtendedInfoField;
            }
            set {
                this.machineBIOSExtendedInfoField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string machineBIOSName {
            get {
                return this.machineBIOSNameField;
            }
            set {
                this.machineBIOSNameField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string machineComputer {
            get {
                return this.machineComputerField;
            }
            set {
                this.machineComputerField = value;
            }
        }
        
        /// <remarks/>
        public smBiosType machineSMBIOS {
            get {
                return this.machineSMBIOSField;
            }
            set {
                this.machineSMBIOSField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string machineTimeZone {
            get {
                return this.machineTimeZoneField;
            }
            set {
                this.machineTimeZoneField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string parentMachine {
            get {
                return this.parentMachineField;
            }
            set {
                this.parentMachineField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class cpuCacheType {
        
        private long cpuCacheL1DataField;
        
        private long cpuCacheL1CodeField;
        
        private long cpuCacheLevel1Field;
        
        private long cpuCacheLevel2Field;
        
        private long cpuCacheLevel3Field;
        
        /// <remarks/>
        public long cpuCacheL1Data {
            get {
                return this.cpuCacheL1DataField;
            }
            set {
                this.cpuCacheL1DataField = value;
            }
        }
        
        /// <remarks/>
        public long cpuCacheL1Code {
            get {
                return this.cpuCacheL1CodeField;
            }
            set {
                this.cpuCacheL1CodeField = value;
            }
        }
        
        /// <remarks/>
        public long cpuCacheLevel1 {
            get {
                return this.cpuCacheLevel1Field;
            }
            set {
                this.cpuCacheLevel1Field = value;
            }
        }
        
        /// <remarks/>
        public long cpuCacheLevel2 {
            get {
                return this.cpuCacheLevel2Field;
            }
            set {
                this.cpuCacheLevel2Field = value;
            }
        }
        
        /// <remarks/>
        public long cpuCacheLevel3 {
            get {
                return this.cpuCacheLevel3Field;
            }
            set {
                this.cpuCacheLevel3Field = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class cpuFeaturesType {
        
        private bool cpuf3DNOWField;
        
        private bool cpufEX_3DNOWField;
        
        private bool cpufEX_MMXField;
        
        private bool cpufSIMDField;
        
        private bool cpufSERIALField;
        
        private bool cpufXSRField;
        
        private bool cpufMMXField;
        
        private bool cpufPSE36Field;
        
        private bool cpufPATField;
        
        private bool cpufCMOVField;
        
        private bool cpufMCAField;
        
        private bool cpufPGEField;
        
        private bool cpufMTRRField;
        
        private bool cpufSEPField;
        
        private bool cpufAPICField;
        
        private bool cpufCX8Field;
        
        private bool cpufMCEField;
        
        private bool cpufPAEField;
        
        private bool cpufMSRField;
        
        private bool cpufTSCField;
        
        private bool cpufPSEField;
        
        private bool cpufDEField;
        
        private bool cpufVMEField;
        
        private bool cpufFPUField;
        
        /// <remarks/>
        public bool cpuf3DNOW {
            get {
                return this.cpuf3DNOWField;
            }
            set {
                this.cpuf3DNOWField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufEX_3DNOW {
            get {
                return this.cpufEX_3DNOWField;
            }
            set {
                this.cpufEX_3DNOWField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufEX_MMX {
            get {
                return this.cpufEX_MMXField;
            }
            set {
                this.cpufEX_MMXField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufSIMD {
            get {
                return this.cpufSIMDField;
            }
            set {
                this.cpufSIMDField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufSERIAL {
            get {
                return this.cpufSERIALField;
            }
            set {
                this.cpufSERIALField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufXSR {
            get {
                return this.cpufXSRField;
            }
            set {
                this.cpufXSRField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufMMX {
            get {
                return this.cpufMMXField;
            }
            set {
                this.cpufMMXField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufPSE36 {
            get {
                return this.cpufPSE36Field;
            }
            set {
                this.cpufPSE36Field = value;
            }
        }
        
        /// <remarks/>
        public bool cpufPAT {
            get {
                return this.cpufPATField;
            }
            set {
                this.cpufPATField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufCMOV {
            get {
                return this.cpufCMOVField;
            }
            set {
                this.cpufCMOVField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufMCA {
            get {
                return this.cpufMCAField;
            }
            set {
                this.cpufMCAField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufPGE {
            get {
                return this.cpufPGEField;
            }
            set {
                this.cpufPGEField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufMTRR {
            get {
                return this.cpufMTRRField;
            }
            set {
                this.cpufMTRRField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufSEP {
            get {
                return this.cpufSEPField;
            }
            set {
                this.cpufSEPField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufAPIC {
            get {
                return this.cpufAPICField;
            }
            set {
                this.cpufAPICField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufCX8 {
            get {
                return this.cpufCX8Field;
            }
            set {
                this.cpufCX8Field = value;
            }
        }
        
        /// <remarks/>
        public bool cpufMCE {
            get {
                return this.cpufMCEField;
            }
            set {
                this.cpufMCEField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufPAE {
            get {
                return this.cpufPAEField;
            }
            set {
                this.cpufPAEField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufMSR {
            get {
                return this.cpufMSRField;
            }
            set {
                this.cpufMSRField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufTSC {
            get {
                return this.cpufTSCField;
            }
            set {
                this.cpufTSCField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufPSE {
            get {
                return this.cpufPSEField;
            }
            set {
                this.cpufPSEField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufDE {
            get {
                return this.cpufDEField;
            }
            set {
                this.cpufDEField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufVME {
            get {
                return this.cpufVMEField;
            }
            set {
                this.cpufVMEField = value;
            }
        }
        
        /// <remarks/>
        public bool cpufFPU {
            get {
                return this.cpufFPUField;
            }
            set {
                this.cpufFPUField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class cpuType {
        
        private int cpuCountField;
        
        private string cpuVendorField;
        
        private string cpuFriendlyNameField;
        
        private int cpuFrequencyField;
        
        private int cpuFamilyField;
        
        private int cpuSteppingField;
        
        private int cpuModelField;
        
        private string cpuSerialNumberField;
        
        private bool cpuFDIVBugField;
        
        private string cpuCodeNameField;
        
        private cpuFeaturesType cpufeaturesField;
        
        private cpuCacheType cpuCacheField;
        
        public cpuType() {
            this.cpuCountField = 0;
            this.cpuVendorField = "";
            this.cpuFriendlyNameField = "";
            this.cpuFrequencyField = 0;
            this.cpuFamilyField = 0;
            this.cpuSteppingField = 0;
            this.cpuModelField = 0;
            this.cpuSerialNumberField = "";
            this.cpuFDIVBugField = false;
            this.cpuCodeNameField = "";
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int cpuCount {
            get {
                return this.cpuCountField;
            }
            set {
                this.cpuCountField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string cpuVendor {
            get {
                return this.cpuVendorField;
            }
            set {
                this.cpuVendorField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string cpuFriendlyName {
            get {
                return this.cpuFriendlyNameField;
            }
            set {
                this.cpuFriendlyNameField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int cpuFrequency {
            get {
                return this.cpuFrequencyField;
            }
            set {
                this.cpuFrequencyField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int cpuFamily {
            get {
                return this.cpuFamilyField;
            }
            set {
                this.cpuFamilyField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int cpuStepping {
            get {
                return this.cpuSteppingField;
            }
            set {
                this.cpuSteppingField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int cpuModel {
            get {
                return this.cpuModelField;
            }
            set {
                this.cpuModelField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string cpuSerialNumber {
            get {
                return this.cpuSerialNumberField;
            }
            set {
                this.cpuSerialNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool cpuFDIVBug {
            get {
                return this.cpuFDIVBugField;
            }
            set {
                this.cpuFDIVBugField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string cpuCodeName {
            get {
                return this.cpuCodeNameField;
            }
            set {
                this.cpuCodeNameField = value;
            }
        }
        
        /// <remarks/>
        public cpuFeaturesType cpufeatures {
            get {
                return this.cpufeaturesField;
            }
            set {
                this.cpufeaturesField = value;
            }
        }
        
        /// <remarks/>
        public cpuCacheType cpuCache {
            get {
                return this.cpuCacheField;
            }
            set {
                this.cpuCacheField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class bodyType {
        
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("agentUsers", typeof(agentUsersType))]
        [System.Xml.Serialization.XmlElementAttribute("events", typeof(eventsType))]
        [System.Xml.Serialization.XmlElementAttribute("inventory", typeof(inventoryType))]
        [System.Xml.Serialization.XmlElementAttribute("processServiceList", typeof(processService))]
        [System.Xml.Serialization.XmlElementAttribute("sessions", typeof(bodyTypeSessions))]
        [System.Xml.Serialization.XmlElementAttribute("status", typeof(statusType))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("inventory", Namespace="", IsNullable=false)]
    public partial class inventoryType {
        
        private inventoryTypeRdsInformation rdsInformationField;
        
        private cpuType cpuField;
        
        private machineType machineField;
        
        private diskDriveType[] diskField;
        
        private displayType displayField;
        
        private networkType networkField;
        
        private operatingSystemType operatingSystemField;
        
        private storageDeviceType[] storageDevicesField;
        
        private memoryType memoryField;
        
        private softwareType softwareField;
        
        private string[] proccessesField;
        
        private servicesType servicesField;
        
        private deviceType[] devicesField;
        
        private mediaType mediaField;
        
        private powerManagementType powerManagementField;
        
        private printersType printersField;
        
        private string agentVersionField;
        
        private registryType[] registryValueField;
        
        private registryType[] ilientRegistryKeysField;

        private inventoryTypeSnmpScanResp snmpScanRespField;
        
        private inventoryTypeSnmpInventoryResp snmpInventoryRespField;
        
        private inventoryTypeWmiScanResp wmiScanRespField;
        
        private inventoryTypeWmiInventoryResp wmiInventoryRespField;
        
        private inventoryTypeInventoryStatus inventoryStatusField;
        
        private inventoryTypeNetworkActivity networkActivityField;
        
        private androidType androidDeviceInfoField;
        
        private iosType iosDeviceInfoField;
        
        /// <remarks/>
        public inventoryTypeRdsInformation rdsInformation {
            get {
                return this.rdsInformationField;
            }
            set {
                this.rdsInformationField = value;
            }
        }
        
        /// <remarks/>
        public cpuType cpu {
            get {
                return this.cpuField;
            }
            set {
                this.cpuField = value;
            }
        }
        
        /// <remarks/>
        public machineType machine {
            get {
                return this.machineField;
            }
            set {
                this.machineField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("diskDrive", IsNullable=false)]
        public diskDriveType[] disk {
            get {
                return this.diskField;
            }
            set {
                this.diskField = value;
            }
        }
        
        /// <remarks/>
        public displayType display {
            get {
                return this.displayField;
            }
            set {
                this.displayField = value;
            }
        }
        
        /// <remarks/>
        public networkType network {
            get {
                return this.networkField;
            }
            set {
                this.networkField = value;
            }
        }
        
        /// <remarks/>
        public operatingSystemType operatingSystem {
            get {
                return this.operatingSystemField;
            }
            set {
                this.operatingSystemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("storageDevice", IsNullable=false)]
        public storageDeviceType[] storageDevices {
            get {
                return this.storageDevicesField;
            }
            set {
                this.storageDevicesField = value;
            }
        }
        
        /// <remarks/>
        public memoryType memory {
            get {
                return this.memoryField;
            }
            set {
                this.memoryField = value;
            }
        }
        
        /// <remarks/>
        public softwareType software {
            get {
                return this.softwareField;
            }
            set {
                this.softwareField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("proccessName", IsNullable=false)]
        public string[] proccesses {
            get {
                return this.proccessesField;
            }
            set {
                this.proccessesField = value;
            }
        }
        
        /// <remarks/>
        public servicesType services {
            get {
                return this.servicesField;
            }
            set {
                this.servicesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("device", IsNullable=false)]
        public deviceType[] devices {
            get {
                return this.devicesField;
            }
            set {
                this.devicesField = value;
            }
        }
        
        /// <remarks/>
        public mediaType media {
            get {
                return this.mediaField;
            }
            set {
                this.mediaField = value;
            }
        }
        
        /// <remarks/>
        public powerManagementType powerManagement {
            get {
                return this.powerManagementField;
            }
            set {
                this.powerManagementField = value;
            }
        }
        
        /// <remarks/>
        public printersType printers {
            get {
                return this.printersField;
            }
            set {
                this.printersField = value;
            }
        }
        
        /// <remarks/>
        public string agentVersion {
            get {
                return this.agentVersionField;
            }
            set {
                this.agentVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("registryValue")]
        public registryType[] registryValue {
            get {
                return this.registryValueField;
            }
            set {
                this.registryValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ilientRegistryKeys")]
        public registryType[] ilientRegistryKeys {
            get {
                return this.ilientRegistryKeysField;
            }
            set {
                this.ilientRegistryKeysField = value;
            }
        }
        
        /// <remarks/>
        public inventoryTypeSnmpScanResp snmpScanResp {
            get {
                return this.snmpScanRespField;
            }
            set {
                this.snmpScanRespField = value;
            }
        }

        /// <remarks/>
        public inventoryTypeSnmpInventoryResp snmpInventoryResp {
            get {
                return this.snmpInventoryRespField;
            }
            set {
                this.snmpInventoryRespField = value;
            }
        }

        /// <remarks/>
        public inventoryTypeWmiScanResp wmiScanResp {
            get {
                return this.wmiScanRespField;
            }
            set {
                this.wmiScanRespField = value;
            }
        }
        
        /// <remarks/>
        public inventoryTypeWmiInventoryResp wmiInventoryResp {
            get {
                return this.wmiInventoryRespField;
            }
            set {
                this.wmiInventoryRespField = value;
            }
        }
        
        /// <remarks/>
        public inventoryTypeInventoryStatus inventoryStatus {
            get {
                return this.inventoryStatusField;
            }
            set {
                this.inventoryStatusField = value;
            }
        }
        
        /// <remarks/>
        public inventoryTypeNetworkActivity networkActivity {
            get {
                return this.networkActivityField;
            }
            set {
                this.networkActivityField = value;
            }
        }
        
        /// <remarks/>
        public androidType androidDeviceInfo {
            get {
                return this.androidDeviceInfoField;
            }
            set {
                this.androidDeviceInfoField = value;
            }
        }
        
        /// <remarks/>
        public iosType iosDeviceInfo {
            get {
                return this.iosDeviceInfoField;
            }
            set {
                this.iosDeviceInfoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class inventoryTypeRdsInformation {
        
        private string rdsNameField;
        
        private string rdsUrlField;
        
        /// <remarks/>
        public string rdsName {
            get {
                return this.rdsNameField;
            }
            set {
                this.rdsNameField = value;
            }
        }
        
        /// <remarks/>
        public string rdsUrl {
            get {
                return this.rdsUrlField;
            }
            set {
                this.rdsUrlField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class inventoryTypeSnmpScanResp {
        
        private string discoveryServiceField;
        
        private string accountIdField;
        
        private string ipAddressField;
        
        private string communityStringField;
        
        private string communityPasswordField;
        
        private int snmpVersionField;
        
        private string[] oidListField;
        
        private string[] oidListValuesField;
        
        public inventoryTypeSnmpScanResp() {
            this.communityPasswordField = "";
        }
        
        /// <remarks/>
        public string discoveryService {
            get {
                return this.discoveryServiceField;
            }
            set {
                this.discoveryServiceField = value;
            }
        }
        
        /// <remarks/>
        public string accountId {
            get {
                return this.accountIdField;
            }
            set {
                this.accountIdField = value;
            }
        }
        
        /// <remarks/>
        public string ipAddress {
            get {
                return this.ipAddressField;
            }
            set {
                this.ipAddressField = value;
            }
        }
        
        /// <remarks/>
        public string communityString {
            get {
                return this.communityStringField;
            }
            set {
                this.communityStringField = value;
            }
        }
        
        /// <remarks/>
        public string communityPassword {
            get {
                return this.communityPasswordField;
            }
            set {
                this.communityPasswordField = value;
            }
        }
        
        /// <remarks/>
        public int snmpVersion {
            get {
                return this.snmpVersionField;
            }
            set {
                this.snmpVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OidList")]
        public string[] OidList {
            get {
                return this.oidListField;
            }
            set {
                this.oidListField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OidListValues")]
        public string[] OidListValues {
            get {
                return this.oidListValuesField;
            }
            set {
                this.oidListValuesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class inventoryTypeSnmpInventoryResp {
        
        private string discoveryServiceField;
        
        private string computerIdField;
        
        private string accountIdField;
        
        private string ipAddressField;
        
        private string[] oidListField;
        
        private string[] oidListValuesField;
        
        /// <remarks/>
        public string discoveryService {
            get {
                return this.discoveryServiceField;
            }
            set {
                this.discoveryServiceField = value;
            }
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
        public string accountId {
            get {
                return this.accountIdField;
            }
            set {
                this.accountIdField = value;
            }
        }
        
        /// <remarks/>
        public string ipAddress {
            get {
                return this.ipAddressField;
            }
            set {
                this.ipAddressField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OidList")]
        public string[] OidList {
            get {
                return this.oidListField;
            }
            set {
                this.oidListField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OidListValues")]
        public string[] OidListValues {
            get {
                return this.oidListValuesField;
            }
            set {
                this.oidListValuesField = value;
            }
        }
    }
