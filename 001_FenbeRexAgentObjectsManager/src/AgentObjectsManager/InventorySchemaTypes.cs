using System;
using System.Diagnostics;
using System.Management;
using System.Xml.Serialization;
using System.Xml;
using System.Security.Cryptography;
using System.Windows.Forms;
using FenbeRex.ZendaNex;
using System.ServiceProcess;
using System.Xml.Schema;
using System.Net.Mail;
using System.ComponentModel;
using System.CodeDom.Compiler;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class eventType
    {

        private eventTypeEventTypeOf eventTypeOfField;

        private System.DateTime eventTimeField;

        private int eventRecordNumberField;

        private string eventSourceField;

        private string eventCategoryField;

        private int eventIDField;

        private string eventUsernameField;

        private string eventDomainField;

        private string eventComputerField;

        private string eventDescriptionField;

        private byte[] eventBinaryDataField;

        private string eventCharDataField;

        /// <remarks/>
        public eventTypeEventTypeOf eventTypeOf
        {
            get
            {
                return this.eventTypeOfField;
            }
            set
            {
                this.eventTypeOfField = value;
            }
        }

        /// <remarks/>
        public System.DateTime eventTime
        {
            get
            {
                return this.eventTimeField;
            }
            set
            {
                this.eventTimeField = value;
            }
        }

        /// <remarks/>
        public int eventRecordNumber
        {
            get
            {
                return this.eventRecordNumberField;
            }
            set
            {
                this.eventRecordNumberField = value;
            }
        }

        /// <remarks/>
        public string eventSource
        {
            get
            {
                return this.eventSourceField;
            }
            set
            {
                this.eventSourceField = value;
            }
        }

        /// <remarks/>
        public string eventCategory
        {
            get
            {
                return this.eventCategoryField;
            }
            set
            {
                this.eventCategoryField = value;
            }
        }

        /// <remarks/>
        public int eventID
        {
            get
            {
                return this.eventIDField;
            }
            set
            {
                this.eventIDField = value;
            }
        }

        /// <remarks/>
        public string eventUsername
        {
            get
            {
                return this.eventUsernameField;
            }
            set
            {
                this.eventUsernameField = value;
            }
        }

        /// <remarks/>
        public string eventDomain
        {
            get
            {
                return this.eventDomainField;
            }
            set
            {
                this.eventDomainField = value;
            }
        }

        /// <remarks/>
        public string eventComputer
        {
            get
            {
                return this.eventComputerField;
            }
            set
            {
                this.eventComputerField = value;
            }
        }

        /// <remarks/>
        public string eventDescription
        {
            get
            {
                return this.eventDescriptionField;
            }
            set
            {
                this.eventDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "hexBinary")]
        public byte[] eventBinaryData
        {
            get
            {
                return this.eventBinaryDataField;
            }
            set
            {
                this.eventBinaryDataField = value;
            }
        }

        /// <remarks/>
        public string eventCharData
        {
            get
            {
                return this.eventCharDataField;
            }
            set
            {
                this.eventCharDataField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class eventsType
    {

        private eventType[] eventsApplicationField;

        private eventType[] eventsSystemField;

        private eventType[] eventsSecurityField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("event", IsNullable = false)]
        public eventType[] eventsApplication
        {
            get
            {
                return this.eventsApplicationField;
            }
            set
            {
                this.eventsApplicationField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("event", IsNullable = false)]
        public eventType[] eventsSystem
        {
            get
            {
                return this.eventsSystemField;
            }
            set
            {
                this.eventsSystemField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("event", IsNullable = false)]
        public eventType[] eventsSecurity
        {
            get
            {
                return this.eventsSecurityField;
            }
            set
            {
                this.eventsSecurityField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class statusType
    {

        private int statusCodeField;

        private string statusMessageField;

        private bool newMacAddressCompIdFormatField;

        public statusType()
        {
            this.newMacAddressCompIdFormatField = false;
        }

        /// <remarks/>
        public int statusCode
        {
            get
            {
                return this.statusCodeField;
            }
            set
            {
                this.statusCodeField = value;
            }
        }

        /// <remarks/>
        public string statusMessage
        {
            get
            {
                return this.statusMessageField;
            }
            set
            {
                this.statusMessageField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool newMacAddressCompIdFormat
        {
            get
            {
                return this.newMacAddressCompIdFormatField;
            }
            set
            {
                this.newMacAddressCompIdFormatField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class processService
    {

        private string[] proccessesField;

        private servicesType servicesField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("proccessName", IsNullable = false)]
        public string[] proccesses
        {
            get
            {
                return this.proccessesField;
            }
            set
            {
                this.proccessesField = value;
            }
        }

        /// <remarks/>
        public servicesType services
        {
            get
            {
                return this.servicesField;
            }
            set
            {
                this.servicesField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class servicesType
    {

        private string[] serviceNameField;

        private string[] serviceDisplayNameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("serviceName")]
        public string[] serviceName
        {
            get
            {
                return this.serviceNameField;
            }
            set
            {
                this.serviceNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("serviceDisplayName")]
        public string[] serviceDisplayName
        {
            get
            {
                return this.serviceDisplayNameField;
            }
            set
            {
                this.serviceDisplayNameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class iosType
    {

        private string deviceNameField;

        private string iMEIField;

        private string iCCField;

        private string serialNumberField;

        private string wiFiMACField;

        private string modelNameField;

        private string modelField;

        private string oSVersionField;

        private string productNameField;

        private string sIMCarrierNetworkField;

        private string subscriberCarrierNetworkField;

        private int cellularTechnologyField;

        private bool cellularTechnologyFieldSpecified;

        private decimal availableDeviceCapacityField;

        private bool availableDeviceCapacityFieldSpecified;

        private decimal deviceCapacityField;

        private bool deviceCapacityFieldSpecified;

        /// <remarks/>
        public string DeviceName
        {
            get
            {
                return this.deviceNameField;
            }
            set
            {
                this.deviceNameField = value;
            }
        }

        /// <remarks/>
        public string IMEI
        {
            get
            {
                return this.iMEIField;
            }
            set
            {
                this.iMEIField = value;
            }
        }

        /// <remarks/>
        public string ICC
        {
            get
            {
                return this.iCCField;
            }
            set
            {
                this.iCCField = value;
            }
        }

        /// <remarks/>
        public string SerialNumber
        {
            get
            {
                return this.serialNumberField;
            }
            set
            {
                this.serialNumberField = value;
            }
        }

        /// <remarks/>
        public string WiFiMAC
        {
            get
            {
                return this.wiFiMACField;
            }
            set
            {
                this.wiFiMACField = value;
            }
        }

        /// <remarks/>
        public string ModelName
        {
            get
            {
                return this.modelNameField;
            }
            set
            {
                this.modelNameField = value;
            }
        }

        /// <remarks/>
        public string Model
        {
            get
            {
                return this.modelField;
            }
            set
            {
                this.modelField = value;
            }
        }

        /// <remarks/>
        public string OSVersion
        {
            get
            {
                return this.oSVersionField;
            }
            set
            {
                this.oSVersionField = value;
            }
        }

        /// <remarks/>
        public string ProductName
        {
            get
            {
                return this.productNameField;
            }
            set
            {
                this.productNameField = value;
            }
        }

        /// <remarks/>
        public string SIMCarrierNetwork
        {
            get
            {
                return this.sIMCarrierNetworkField;
            }
            set
            {
                this.sIMCarrierNetworkField = value;
            }
        }

        /// <remarks/>
        public string SubscriberCarrierNetwork
        {
            get
            {
                return this.subscriberCarrierNetworkField;
            }
            set
            {
                this.subscriberCarrierNetworkField = value;
            }
        }

        /// <remarks/>
        public int CellularTechnology
        {
            get
            {
                return this.cellularTechnologyField;
            }
            set
            {
                this.cellularTechnologyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CellularTechnologySpecified
        {
            get
            {
                return this.cellularTechnologyFieldSpecified;
            }
            set
            {
                this.cellularTechnologyFieldSpecified = value;
            }
        }

        /// <remarks/>
        public decimal AvailableDeviceCapacity
        {
            get
            {
                return this.availableDeviceCapacityField;
            }
            set
            {
                this.availableDeviceCapacityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AvailableDeviceCapacitySpecified
        {
            get
            {
                return this.availableDeviceCapacityFieldSpecified;
            }
            set
            {
                this.availableDeviceCapacityFieldSpecified = value;
            }
        }

        /// <remarks/>
        public decimal DeviceCapacity
        {
            get
            {
                return this.deviceCapacityField;
            }
            set
            {
                this.deviceCapacityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeviceCapacitySpecified
        {
            get
            {
                return this.deviceCapacityFieldSpecified;
            }
            set
            {
                this.deviceCapacityFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class androidType
    {

        private string deviceNameField;

        private string serialNumberField;

        private string iMEIField;

        private string iCCField;

        private string homeCarrierField;

        private string currentCarrierField;

        private string appVersionField;

        private string wiFiMacField;

        private string wiFiIpField;

        private string manufacturerField;

        private string catalogNumberField;

        private string modelField;

        private string osVersionField;

        private string phoneTypeField;

        private string sourceField;

        private string c2DMField;

        private string cPUField;

        private string totalMemField;

        private string totalStorageField;

        private string deviceTypeField;

        /// <remarks/>
        public string DeviceName
        {
            get
            {
                return this.deviceNameField;
            }
            set
            {
                this.deviceNameField = value;
            }
        }

        /// <remarks/>
        public string SerialNumber
        {
            get
            {
                return this.serialNumberField;
            }
            set
            {
                this.serialNumberField = value;
            }
        }

        /// <remarks/>
        public string IMEI
        {
            get
            {
                return this.iMEIField;
            }
            set
            {
                this.iMEIField = value;
            }
        }

        /// <remarks/>
        public string ICC
        {
            get
            {
                return this.iCCField;
            }
            set
            {
                this.iCCField = value;
            }
        }

        /// <remarks/>
        public string HomeCarrier
        {
            get
            {
                return this.homeCarrierField;
            }
            set
            {
                this.homeCarrierField = value;
            }
        }

        /// <remarks/>
        public string CurrentCarrier
        {
            get
            {
                return this.currentCarrierField;
            }
            set
            {
                this.currentCarrierField = value;
            }
        }

        /// <remarks/>
        public string AppVersion
        {
            get
            {
                return this.appVersionField;
            }
            set
            {
                this.appVersionField = value;
            }
        }

        /// <remarks/>
        public string WiFiMac
        {
            get
            {
                return this.wiFiMacField;
            }
            set
            {
                this.wiFiMacField = value;
            }
        }

        /// <remarks/>
        public string WiFiIp
        {
            get
            {
                return this.wiFiIpField;
            }
            set
            {
                this.wiFiIpField = value;
            }
        }

        /// <remarks/>
        public string Manufacturer
        {
            get
            {
                return this.manufacturerField;
            }
            set
            {
                this.manufacturerField = value;
            }
        }

        /// <remarks/>
        public string CatalogNumber
        {
            get
            {
                return this.catalogNumberField;
            }
            set
            {
                this.catalogNumberField = value;
            }
        }

        /// <remarks/>
        public string Model
        {
            get
            {
                return this.modelField;
            }
            set
            {
                this.modelField = value;
            }
        }

        /// <remarks/>
        public string OsVersion
        {
            get
            {
                return this.osVersionField;
            }
            set
            {
                this.osVersionField = value;
            }
        }

        /// <remarks/>
        public string PhoneType
        {
            get
            {
                return this.phoneTypeField;
            }
            set
            {
                this.phoneTypeField = value;
            }
        }

        /// <remarks/>
        public string Source
        {
            get
            {
                return this.sourceField;
            }
            set
            {
                this.sourceField = value;
            }
        }

        /// <remarks/>
        public string C2DM
        {
            get
            {
                return this.c2DMField;
            }
            set
            {
                this.c2DMField = value;
            }
        }

        /// <remarks/>
        public string CPU
        {
            get
            {
                return this.cPUField;
            }
            set
            {
                this.cPUField = value;
            }
        }

        /// <remarks/>
        public string TotalMem
        {
            get
            {
                return this.totalMemField;
            }
            set
            {
                this.totalMemField = value;
            }
        }

        /// <remarks/>
        public string TotalStorage
        {
            get
            {
                return this.totalStorageField;
            }
            set
            {
                this.totalStorageField = value;
            }
        }

        /// <remarks/>
        public string DeviceType
        {
            get
            {
                return this.deviceTypeField;
            }
            set
            {
                this.deviceTypeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class vproAuthenticationType
    {

        private bool vproEnabledField;

        private string vproUserField;

        private string vproPasswordField;

        public vproAuthenticationType()
        {
            this.vproEnabledField = false;
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool vproEnabled
        {
            get
            {
                return this.vproEnabledField;
            }
            set
            {
                this.vproEnabledField = value;
            }
        }

        /// <remarks/>
        public string vproUser
        {
            get
            {
                return this.vproUserField;
            }
            set
            {
                this.vproUserField = value;
            }
        }

        /// <remarks/>
        public string vproPassword
        {
            get
            {
                return this.vproPasswordField;
            }
            set
            {
                this.vproPasswordField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class registryType
    {

        private string regNameField;

        private string regValueField;

        /// <remarks/>
        public string regName
        {
            get
            {
                return this.regNameField;
            }
            set
            {
                this.regNameField = value;
            }
        }

        /// <remarks/>
        public string regValue
        {
            get
            {
                return this.regValueField;
            }
            set
            {
                this.regValueField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class printerType
    {

        private string printerNameField;

        private string printerPortField;

        /// <remarks/>
        public string printerName
        {
            get
            {
                return this.printerNameField;
            }
            set
            {
                this.printerNameField = value;
            }
        }

        /// <remarks/>
        public string printerPort
        {
            get
            {
                return this.printerPortField;
            }
            set
            {
                this.printerPortField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class printersType
    {

        private printerType[] printerField;

        private string printersDefaultField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("printer")]
        public printerType[] printer
        {
            get
            {
                return this.printerField;
            }
            set
            {
                this.printerField = value;
            }
        }

        /// <remarks/>
        public string printersDefault
        {
            get
            {
                return this.printersDefaultField;
            }
            set
            {
                this.printersDefaultField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class powerManagementType
    {

        private powerManagementTypeApmACPowerStatus apmACPowerStatusField;

        private powerManagementTypeApmBatteryChargeStatus apmBatteryChargeStatusField;

        private int apmBatteryLifePercentField;

        private int apmBatteryLifeTimeField;

        private int apmBatteryLifeFullTimeField;

        /// <remarks/>
        public powerManagementTypeApmACPowerStatus apmACPowerStatus
        {
            get
            {
                return this.apmACPowerStatusField;
            }
            set
            {
                this.apmACPowerStatusField = value;
            }
        }

        /// <remarks/>
        public powerManagementTypeApmBatteryChargeStatus apmBatteryChargeStatus
        {
            get
            {
                return this.apmBatteryChargeStatusField;
            }
            set
            {
                this.apmBatteryChargeStatusField = value;
            }
        }

        /// <remarks/>
        public int apmBatteryLifePercent
        {
            get
            {
                return this.apmBatteryLifePercentField;
            }
            set
            {
                this.apmBatteryLifePercentField = value;
            }
        }

        /// <remarks/>
        public int apmBatteryLifeTime
        {
            get
            {
                return this.apmBatteryLifeTimeField;
            }
            set
            {
                this.apmBatteryLifeTimeField = value;
            }
        }

        /// <remarks/>
        public int apmBatteryLifeFullTime
        {
            get
            {
                return this.apmBatteryLifeFullTimeField;
            }
            set
            {
                this.apmBatteryLifeFullTimeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class mediaType
    {

        private int mediaGamePortIndexField;

        private int mediaSoundCardIndexField;

        private string[] mediaDeviceField;

        private string[] mediaWAVEInField;

        private string[] mediaWAVEOutField;

        private string[] mediaMIDIInField;

        private string[] mediaMIDIOutField;

        private string[] mediaAUXField;

        private string[] mediaMixerField;

        /// <remarks/>
        public int mediaGamePortIndex
        {
            get
            {
                return this.mediaGamePortIndexField;
            }
            set
            {
                this.mediaGamePortIndexField = value;
            }
        }

        /// <remarks/>
        public int mediaSoundCardIndex
        {
            get
            {
                return this.mediaSoundCardIndexField;
            }
            set
            {
                this.mediaSoundCardIndexField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mediaDevice")]
        public string[] mediaDevice
        {
            get
            {
                return this.mediaDeviceField;
            }
            set
            {
                this.mediaDeviceField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mediaWAVEIn")]
        public string[] mediaWAVEIn
        {
            get
            {
                return this.mediaWAVEInField;
            }
            set
            {
                this.mediaWAVEInField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mediaWAVEOut")]
        public string[] mediaWAVEOut
        {
            get
            {
                return this.mediaWAVEOutField;
            }
            set
            {
                this.mediaWAVEOutField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mediaMIDIIn")]
        public string[] mediaMIDIIn
        {
            get
            {
                return this.mediaMIDIInField;
            }
            set
            {
                this.mediaMIDIInField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mediaMIDIOut")]
        public string[] mediaMIDIOut
        {
            get
            {
                return this.mediaMIDIOutField;
            }
            set
            {
                this.mediaMIDIOutField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mediaAUX")]
        public string[] mediaAUX
        {
            get
            {
                return this.mediaAUXField;
            }
            set
            {
                this.mediaAUXField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mediaMixer")]
        public string[] mediaMixer
        {
            get
            {
                return this.mediaMixerField;
            }
            set
            {
                this.mediaMixerField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class deviceType
    {

        private string deviceClassNameField;

        private string deviceClassDescField;

        private string deviceClassIconField;

        private string deviceFriendlyNameField;

        private string deviceDescriptionField;

        private string deviceGUIDField;

        private string deviceManufacturerField;

        private string deviceLocationField;

        private string deviceHardwareIDField;

        private string deviceDeviceParamField;

        private string deviceDriverField;

        private string deviceDriverDateField;

        private string deviceDriverVersionField;

        private string deviceDriverProviderField;

        private string deviceServiceField;

        private string deviceServiceNameField;

        private string deviceServiceGroupField;

        private int deviceServiceTypeField;

        /// <remarks/>
        public string deviceClassName
        {
            get
            {
                return this.deviceClassNameField;
            }
            set
            {
                this.deviceClassNameField = value;
            }
        }

        /// <remarks/>
        public string deviceClassDesc
        {
            get
            {
                return this.deviceClassDescField;
            }
            set
            {
                this.deviceClassDescField = value;
            }
        }

        /// <remarks/>
        public string deviceClassIcon
        {
            get
            {
                return this.deviceClassIconField;
            }
            set
            {
                this.deviceClassIconField = value;
            }
        }

        /// <remarks/>
        public string deviceFriendlyName
        {
            get
            {
                return this.deviceFriendlyNameField;
            }
            set
            {
                this.deviceFriendlyNameField = value;
            }
        }

        /// <remarks/>
        public string deviceDescription
        {
            get
            {
                return this.deviceDescriptionField;
            }
            set
            {
                this.deviceDescriptionField = value;
            }
        }

        /// <remarks/>
        public string deviceGUID
        {
            get
            {
                return this.deviceGUIDField;
            }
            set
            {
                this.deviceGUIDField = value;
            }
        }

        /// <remarks/>
        public string deviceManufacturer
        {
            get
            {
                return this.deviceManufacturerField;
            }
            set
            {
                this.deviceManufacturerField = value;
            }
        }

        /// <remarks/>
        public string deviceLocation
        {
            get
            {
                return this.deviceLocationField;
            }
            set
            {
                this.deviceLocationField = value;
            }
        }

        /// <remarks/>
        public string deviceHardwareID
        {
            get
            {
                return this.deviceHardwareIDField;
            }
            set
            {
                this.deviceHardwareIDField = value;
            }
        }

        /// <remarks/>
        public string deviceDeviceParam
        {
            get
            {
                return this.deviceDeviceParamField;
            }
            set
            {
                this.deviceDeviceParamField = value;
            }
        }

        /// <remarks/>
        public string deviceDriver
        {
            get
            {
                return this.deviceDriverField;
            }
            set
            {
                this.deviceDriverField = value;
            }
        }

        /// <remarks/>
        public string deviceDriverDate
        {
            get
            {
                return this.deviceDriverDateField;
            }
            set
            {
                this.deviceDriverDateField = value;
            }
        }

        /// <remarks/>
        public string deviceDriverVersion
        {
            get
            {
                return this.deviceDriverVersionField;
            }
            set
            {
                this.deviceDriverVersionField = value;
            }
        }

        /// <remarks/>
        public string deviceDriverProvider
        {
            get
            {
                return this.deviceDriverProviderField;
            }
            set
            {
                this.deviceDriverProviderField = value;
            }
        }

        /// <remarks/>
        public string deviceService
        {
            get
            {
                return this.deviceServiceField;
            }
            set
            {
                this.deviceServiceField = value;
            }
        }

        /// <remarks/>
        public string deviceServiceName
        {
            get
            {
                return this.deviceServiceNameField;
            }
            set
            {
                this.deviceServiceNameField = value;
            }
        }

        /// <remarks/>
        public string deviceServiceGroup
        {
            get
            {
                return this.deviceServiceGroupField;
            }
            set
            {
                this.deviceServiceGroupField = value;
            }
        }

        /// <remarks/>
        public int deviceServiceType
        {
            get
            {
                return this.deviceServiceTypeField;
            }
            set
            {
                this.deviceServiceTypeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class softwareProductDetailsType
    {

        private string softwareProductNameField;

        private string softwareProductVersionField;

        private string softwareProductLicenseField;

        private string softwareProductCompanyField;

        private System.DateTime softwareProductInstallDateField;

        private bool softwareProductInstallDateFieldSpecified;

        /// <remarks/>
        public string softwareProductName
        {
            get
            {
                return this.softwareProductNameField;
            }
            set
            {
                this.softwareProductNameField = value;
            }
        }

        /// <remarks/>
        public string softwareProductVersion
        {
            get
            {
                return this.softwareProductVersionField;
            }
            set
            {
                this.softwareProductVersionField = value;
            }
        }

        /// <remarks/>
        public string softwareProductLicense
        {
            get
            {
                return this.softwareProductLicenseField;
            }
            set
            {
                this.softwareProductLicenseField = value;
            }
        }

        /// <remarks/>
        public string softwareProductCompany
        {
            get
            {
                return this.softwareProductCompanyField;
            }
            set
            {
                this.softwareProductCompanyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "date")]
        public System.DateTime softwareProductInstallDate
        {
            get
            {
                return this.softwareProductInstallDateField;
            }
            set
            {
                this.softwareProductInstallDateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool softwareProductInstallDateSpecified
        {
            get
            {
                return this.softwareProductInstallDateFieldSpecified;
            }
            set
            {
                this.softwareProductInstallDateFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class softwareType
    {

        private string[] softwareProductField;

        private string softwareReservedField;

        private softwareProductDetailsType[] softwareProductDetailsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("softwareProduct")]
        public string[] softwareProduct
        {
            get
            {
                return this.softwareProductField;
            }
            set
            {
                this.softwareProductField = value;
            }
        }

        /// <remarks/>
        public string softwareReserved
        {
            get
            {
                return this.softwareReservedField;
            }
            set
            {
                this.softwareReservedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("softwareProductDetails")]
        public softwareProductDetailsType[] softwareProductDetails
        {
            get
            {
                return this.softwareProductDetailsField;
            }
            set
            {
                this.softwareProductDetailsField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class memoryResourcesType
    {

        private int memoryResourcesSystemField;

        private int memoryResourcesGDIField;

        private int memoryResourcesUserField;

        /// <remarks/>
        public int memoryResourcesSystem
        {
            get
            {
                return this.memoryResourcesSystemField;
            }
            set
            {
                this.memoryResourcesSystemField = value;
            }
        }

        /// <remarks/>
        public int memoryResourcesGDI
        {
            get
            {
                return this.memoryResourcesGDIField;
            }
            set
            {
                this.memoryResourcesGDIField = value;
            }
        }

        /// <remarks/>
        public int memoryResourcesUser
        {
            get
            {
                return this.memoryResourcesUserField;
            }
            set
            {
                this.memoryResourcesUserField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class memoryType
    {

        private long memoryPhysicalTotalField;

        private long memoryPhysicalFreeField;

        private long memoryVirtualTotalField;

        private long memoryVirtualFreeField;

        private long memoryPageFileTotalField;

        private long memoryPageFileFreeField;

        private int memoryLoadField;

        private int memoryAllocGranularityField;

        private int memoryMaxAppAddressField;

        private int memoryMinAppAddressField;

        private int memoryPageSizeField;

        private memoryResourcesType memoryResourcesField;

        public memoryType()
        {
            this.memoryPhysicalTotalField = 0L;
            this.memoryPhysicalFreeField = 0L;
            this.memoryVirtualTotalField = 0L;
            this.memoryVirtualFreeField = 0L;
            this.memoryPageFileTotalField = 0L;
            this.memoryPageFileFreeField = 0L;
            this.memoryLoadField = 0;
            this.memoryAllocGranularityField = 0;
            this.memoryMaxAppAddressField = 0;
            this.memoryMinAppAddressField = 0;
            this.memoryPageSizeField = 0;
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(typeof(long), "0")]
        public long memoryPhysicalTotal
        {
            get
            {
                return this.memoryPhysicalTotalField;
            }
            set
            {
                this.memoryPhysicalTotalField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(typeof(long), "0")]
        public long memoryPhysicalFree
        {
            get
            {
                return this.memoryPhysicalFreeField;
            }
            set
            {
                this.memoryPhysicalFreeField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(typeof(long), "0")]
        public long memoryVirtualTotal
        {
            get
            {
                return this.memoryVirtualTotalField;
            }
            set
            {
                this.memoryVirtualTotalField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(typeof(long), "0")]
        public long memoryVirtualFree
        {
            get
            {
                return this.memoryVirtualFreeField;
            }
            set
            {
                this.memoryVirtualFreeField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(typeof(long), "0")]
        public long memoryPageFileTotal
        {
            get
            {
                return this.memoryPageFileTotalField;
            }
            set
            {
                this.memoryPageFileTotalField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(typeof(long), "0")]
        public long memoryPageFileFree
        {
            get
            {
                return this.memoryPageFileFreeField;
            }
            set
            {
                this.memoryPageFileFreeField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int memoryLoad
        {
            get
            {
                return this.memoryLoadField;
            }
            set
            {
                this.memoryLoadField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int memoryAllocGranularity
        {
            get
            {
                return this.memoryAllocGranularityField;
            }
            set
            {
                this.memoryAllocGranularityField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int memoryMaxAppAddress
        {
            get
            {
                return this.memoryMaxAppAddressField;
            }
            set
            {
                this.memoryMaxAppAddressField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int memoryMinAppAddress
        {
            get
            {
                return this.memoryMinAppAddressField;
            }
            set
            {
                this.memoryMinAppAddressField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int memoryPageSize
        {
            get
            {
                return this.memoryPageSizeField;
            }
            set
            {
                this.memoryPageSizeField = value;
            }
        }

        /// <remarks/>
        public memoryResourcesType memoryResources
        {
            get
            {
                return this.memoryResourcesField;
            }
            set
            {
                this.memoryResourcesField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class storageDeviceType
    {

        private string storageSerialNumberField;

        private string storageModelNumberField;

        private string storageRevisionNumberField;

        private int storageCylindersField;

        private int storageHeadsField;

        private int storageSectorsPerTrackField;

        private long storageCapacityField;

        private string storageErrorMessageField;

        private string storageLogicalNameField;

        public storageDeviceType()
        {
            this.storageSerialNumberField = "";
            this.storageModelNumberField = "";
            this.storageRevisionNumberField = "";
            this.storageCylindersField = 0;
            this.storageHeadsField = 0;
            this.storageSectorsPerTrackField = 0;
            this.storageCapacityField = 0L;
            this.storageErrorMessageField = "";
            this.storageLogicalNameField = "";
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string storageSerialNumber
        {
            get
            {
                return this.storageSerialNumberField;
            }
            set
            {
                this.storageSerialNumberField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string storageModelNumber
        {
            get
            {
                return this.storageModelNumberField;
            }
            set
            {
                this.storageModelNumberField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string storageRevisionNumber
        {
            get
            {
                return this.storageRevisionNumberField;
            }
            set
            {
                this.storageRevisionNumberField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int storageCylinders
        {
            get
            {
                return this.storageCylindersField;
            }
            set
            {
                this.storageCylindersField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int storageHeads
        {
            get
            {
                return this.storageHeadsField;
            }
            set
            {
                this.storageHeadsField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int storageSectorsPerTrack
        {
            get
            {
                return this.storageSectorsPerTrackField;
            }
            set
            {
                this.storageSectorsPerTrackField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(typeof(long), "0")]
        public long storageCapacity
        {
            get
            {
                return this.storageCapacityField;
            }
            set
            {
                this.storageCapacityField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string storageErrorMessage
        {
            get
            {
                return this.storageErrorMessageField;
            }
            set
            {
                this.storageErrorMessageField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string storageLogicalName
        {
            get
            {
                return this.storageLogicalNameField;
            }
            set
            {
                this.storageLogicalNameField = value;
            }
        }
    }
