    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class inventoryTypeWmiScanResp
    {
        private string discoveryServiceField;
        
        private string accountIdField;
        
        private string communityStringField;
        
        private string communityPasswordField;
        
        private string assetIdField;
        
        private string assetNameField;
        
        private string domainNameField;
        
        private string assetTypeField;
        
        private string assetUsersField;
        
        private string modelField;
        
        private string manufacturerField;
        
        private string cpuCountField;
        
        private string cpuModelField;
        
        private string cpuSpeedField;
        
        private string cpuVendorField;
        private string cpuSerialField;
        
        private string phisicalMemoryField;
        
        private string virtualMemoryField;
        
        private string osTypeField;
        
        private string osVersionField;
        
        private string osRegisteredUserField;
        private string osOrganizationField;
        
        private string osBuildTypeField;
        private string osBuildNumberField;
        
        private string osProductTypeField;
        
        private string biosNameField;
        private string biosManufacturerField;
        
        private string biosSerialField;
        private string biosVersionField;
        
        private string ipAddressField;
        private string macAddressField;
        
        private string networkNameField;
        
        private string displayAdapterField;
        
        private string displayNameField;
        
        private string displayManufacturerField;
        private string displayHorzResField;
        private string displayVertResField;
        private string displayResolutionField;
        private string lastBootUpTimeField;
        private inventoryTypeWmiScanRespLogicalDisk[] logicalDiskField;
        private inventoryTypeWmiScanRespDiskDrive[] diskDriveField;
        private inventoryTypeWmiScanRespSoftwareProducts[] softwareProductsField;
        private inventoryTypeWmiScanRespPrinters[] printersField;
        public inventoryTypeWmiScanResp()
        {
            this.communityPasswordField = "";
        }
        public string discoveryService
        {
            get
            {
                return this.discoveryServiceField;
            }
            set
            {
                this.discoveryServiceField = value;
            }
        }
        public string accountId
        {
            get
            {
                return this.accountIdField;
            }
            set
            {
                this.accountIdField = value;
            }
        }
        public string communityString
        {
            get
            {
                return this.communityStringField;
            }
            set
            {
                this.communityStringField = value;
            }
        }
        public string communityPassword
        {
            get
            {
                return this.communityPasswordField;
            }
            set
            {
                this.communityPasswordField = value;
            }
        }
        public string assetId
        {
            get
            {
                return this.assetIdField;
            }
            set
            {
                this.assetIdField = value;
            }
        }
        public string assetName
        {
            get
            {
                return this.assetNameField;
            }
            set
            {
                this.assetNameField = value;
            }
        }
        public string domainName
        {
            get
            {
                return this.domainNameField;
            }
            set
            {
                this.domainNameField = value;
            }
        }
        public string assetType
        {
            get
            {
                return this.assetTypeField;
            }
            set
            {
                this.assetTypeField = value;
            }
        }
        public string assetUsers
        {
            get
            {
                return this.assetUsersField;
            }
            set
            {
                this.assetUsersField = value;
            }
        }
        public string model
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
        public string manufacturer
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
        public string cpuCount
        {
            get
            {
                return this.cpuCountField;
            }
            set
            {
                this.cpuCountField = value;
            }
        }
        public string cpuModel
        {
            get
            {
                return this.cpuModelField;
            }
            set
            {
                this.cpuModelField = value;
            }
        }
        public string cpuSpeed
        {
            get
            {
                return this.cpuSpeedField;
            }
            set
            {
                this.cpuSpeedField = value;
            }
        }
        public string cpuVendor
        {
            get
            {
                return this.cpuVendorField;
            }
            set
            {
                this.cpuVendorField = value;
            }
        }
        public string cpuSerial
        {
            get
            {
                return this.cpuSerialField;
            }
            set
            {
                this.cpuSerialField = value;
            }
        }
        public string phisicalMemory
        {
            get
            {
                return this.phisicalMemoryField;
            }
            set
            {
                this.phisicalMemoryField = value;
            }
        }
        public string virtualMemory
        {
            get
            {
                return this.virtualMemoryField;
            }
            set
            {
                this.virtualMemoryField = value;
            }
        }
        public string osType
        {
            get
            {
                return this.osTypeField;
            }
            set
            {
                this.osTypeField = value;
            }
        }
        public string osVersion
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
        public string osRegisteredUser
        {
            get
            {
                return this.osRegisteredUserField;
            }
            set
            {
                this.osRegisteredUserField = value;
            }
        }
        public string osOrganization
        {
            get
            {
                return this.osOrganizationField;
            }
            set
            {
                this.osOrganizationField = value;
            }
        }
        public string osBuildType
        {
            get
            {
                return this.osBuildTypeField;
            }
            set
            {
                this.osBuildTypeField = value;
            }
        }
        public string osBuildNumber
        {
            get
            {
                return this.osBuildNumberField;
            }
            set
            {
                this.osBuildNumberField = value;
            }
        }
        public string osProductType
        {
            get
            {
                return this.osProductTypeField;
            }
            set
            {
                this.osProductTypeField = value;
            }
        }
        public string biosName
        {
            get
            {
                return this.biosNameField;
            }
            set
            {
                this.biosNameField = value;
            }
        }
        public string biosManufacturer
        {
            get
            {
                return this.biosManufacturerField;
            }
            set
            {
                this.biosManufacturerField = value;
            }
        }
        public string biosSerial
        {
            get
            {
                return this.biosSerialField;
            }
            set
            {
                this.biosSerialField = value;
            }
        }
        public string biosVersion
        {
            get
            {
                return this.biosVersionField;
            }
            set
            {
                this.biosVersionField = value;
            }
        }
        public string ipAddress
        {
            get
            {
                return this.ipAddressField;
            }
            set
            {
                this.ipAddressField = value;
            }
        }
        public string macAddress
        {
            get
            {
                return this.macAddressField;
            }
            set
            {
                this.macAddressField = value;
            }
        }
        public string networkName
        {
            get
            {
                return this.networkNameField;
            }
            set
            {
                this.networkNameField = value;
            }
        }
        public string displayAdapter
        {
            get
            {
                return this.displayAdapterField;
            }
            set
            {
                this.displayAdapterField = value;
            }
        }
        public string displayName
        {
            get
            {
                return this.displayNameField;
            }
            set
            {
                this.displayNameField = value;
            }
        }
        public string displayManufacturer
        {
            get
            {
                return this.displayManufacturerField;
            }
            set
            {
                this.displayManufacturerField = value;
            }
        }
        public string displayHorzRes
        {
            get
            {
                return this.displayHorzResField;
            }
            set
            {
                this.displayHorzResField = value;
            }
        }
        public string displayVertRes
        {
            get
            {
                return this.displayVertResField;
            }
            set
            {
                this.displayVertResField = value;
            }
        }
        public string displayResolution
        {
            get
            {
                return this.displayResolutionField;
            }
            set
            {
                this.displayResolutionField = value;
            }
        }
        public string lastBootUpTime
        {
            get
            {
                return this.lastBootUpTimeField;
            }
            set
            {
                this.lastBootUpTimeField = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("logicalDisk")]
        public inventoryTypeWmiScanRespLogicalDisk[] logicalDisk
        {
            get
            {
                return this.logicalDiskField;
            }
            set
            {
                this.logicalDiskField = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("diskDrive")]
        public inventoryTypeWmiScanRespDiskDrive[] diskDrive
        {
            get
            {
                return this.diskDriveField;
            }
            set
            {
                this.diskDriveField = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("softwareProducts")]
        public inventoryTypeWmiScanRespSoftwareProducts[] softwareProducts
        {
            get
            {
                return this.softwareProductsField;
            }
            set
            {
                this.softwareProductsField = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("printers")]
        public inventoryTypeWmiScanRespPrinters[] printers
        {
            get
            {
                return this.printersField;
            }
            set
            {
                this.printersField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class inventoryTypeWmiScanRespLogicalDisk
    {
        
        private string logicalDiskNameField;
        
        private string volumeSerialNumberField;
        
        private string volumeNameField;
        
        private string fileSystemField;
        
        private string diskTypeField;
        
        private string storageField;
        
        private string freeStorageField;
        
        /// <remarks/>
        public string logicalDiskName
        {
            get
            {
                return this.logicalDiskNameField;
            }
            set
            {
                this.logicalDiskNameField = value;
            }
        }
        
        /// <remarks/>
        public string volumeSerialNumber
        {
            get
            {
                return this.volumeSerialNumberField;
            }
            set
            {
                this.volumeSerialNumberField = value;
            }
        }
        
        /// <remarks/>
        public string volumeName
        {
            get
            {
                return this.volumeNameField;
            }
            set
            {
                this.volumeNameField = value;
            }
        }
        
        /// <remarks/>
        public string fileSystem
        {
            get
            {
                return this.fileSystemField;
            }
            set
            {
                this.fileSystemField = value;
            }
        }
        
        /// <remarks/>
        public string diskType
        {
            get
            {
                return this.diskTypeField;
            }
            set
            {
                this.diskTypeField = value;
            }
        }
        
        /// <remarks/>
        public string storage
        {
            get
            {
                return this.storageField;
            }
            set
            {
                this.storageField = value;
            }
        }
        
        /// <remarks/>
        public string freeStorage
        {
            get
            {
                return this.freeStorageField;
            }
            set
            {
                this.freeStorageField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class inventoryTypeWmiInventoryResp
    {
        private string discoveryServiceField;
        
        private string accountIdField;
        
        private string communityStringField;
        
        private string communityPasswordField;
        
        private string assetIdField;
        
        private string assetNameField;
        
        private string domainNameField;
        
        private string assetTypeField;
        
        private string assetUsersField;
        
        private string modelField;
        
        private string manufacturerField;
        
        private string cpuCountField;
        
        private string cpuModelField;
        
        private string cpuSpeedField;
        
        private string cpuVendorField;
        private string cpuSerialField;
        
        private string phisicalMemoryField;
        
        private string virtualMemoryField;
        
        private string osTypeField;
        
        private string osVersionField;
        
        private string osRegisteredUserField;
        private string osOrganizationField;
        
        private string osBuildTypeField;
        private string osBuildNumberField;
        
        private string osProductTypeField;
        
        private string biosNameField;
        private string biosManufacturerField;
        
        private string biosSerialField;
        private string biosVersionField;
        
        private string ipAddressField;
        private string macAddressField;
        
        private string networkNameField;
        
        private string displayAdapterField;
        
        private string displayNameField;
        
        private string displayManufacturerField;
        private string displayHorzResField;
        private string displayVertResField;
        private string displayResolutionField;
        private string lastBootUpTimeField;
        private inventoryTypeWmiInventoryRespLogicalDisk[] logicalDiskField;
        private inventoryTypeWmiInventoryRespDiskDrive[] diskDriveField;
        private inventoryTypeWmiInventoryRespSoftwareProducts[] softwareProductsField;
        private inventoryTypeWmiInventoryRespPrinters[] printersField;
        public inventoryTypeWmiInventoryResp()
        {
            this.communityPasswordField = "";
        }
        public string discoveryService
        {
            get
            {
                return this.discoveryServiceField;
            }
            set
            {
                this.discoveryServiceField = value;
            }
        }
        public string accountId
        {
            get
            {
                return this.accountIdField;
            }
            set
            {
                this.accountIdField = value;
            }
        }
        public string communityString
        {
            get
            {
                return this.communityStringField;
            }
            set
            {
                this.communityStringField = value;
            }
        }
        public string communityPassword
        {
            get
            {
                return this.communityPasswordField;
            }
            set
            {
                this.communityPasswordField = value;
            }
        }
        public string assetId
        {
            get
            {
                return this.assetIdField;
            }
            set
            {
                this.assetIdField = value;
            }
        }
        public string assetName
        {
            get
            {
                return this.assetNameField;
            }
            set
            {
                this.assetNameField = value;
            }
        }
        public string domainName
        {
            get
            {
                return this.domainNameField;
            }
            set
            {
                this.domainNameField = value;
            }
        }
        public string assetType
        {
            get
            {
                return this.assetTypeField;
            }
            set
            {
                this.assetTypeField = value;
            }
        }
        public string assetUsers
        {
            get
            {
                return this.assetUsersField;
            }
            set
            {
                this.assetUsersField = value;
            }
        }
        public string model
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
        public string manufacturer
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
        public string cpuCount
        {
            get
            {
                return this.cpuCountField;
            }
            set
            {
                this.cpuCountField = value;
            }
        }
        public string cpuModel
        {
            get
            {
                return this.cpuModelField;
            }
            set
            {
                this.cpuModelField = value;
            }
        }
        public string cpuSpeed
        {
            get
            {
                return this.cpuSpeedField;
            }
            set
            {
                this.cpuSpeedField = value;
            }
        }
        public string cpuVendor
        {
            get
            {
                return this.cpuVendorField;
            }
            set
            {
                this.cpuVendorField = value;
            }
        }
        public string cpuSerial
        {
            get
            {
                return this.cpuSerialField;
            }
            set
            {
                this.cpuSerialField = value;
            }
        }
        public string phisicalMemory
        {
            get
            {
                return this.phisicalMemoryField;
            }
            set
            {
                this.phisicalMemoryField = value;
            }
        }
        public string virtualMemory
        {
            get
            {
                return this.virtualMemoryField;
            }
            set
            {
                this.virtualMemoryField = value;
            }
        }
        public string osType
        {
            get
            {
                return this.osTypeField;
            }
            set
            {
                this.osTypeField = value;
            }
        }
        public string osVersion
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
        public string osRegisteredUser
        {
            get
            {
                return this.osRegisteredUserField;
            }
            set
            {
                this.osRegisteredUserField = value;
            }
        }
        public string osOrganization
        {
            get
            {
                return this.osOrganizationField;
            }
            set
            {
                this.osOrganizationField = value;
            }
        }
        public string osBuildType
        {
            get
            {
                return this.osBuildTypeField;
            }
            set
            {
                this.osBuildTypeField = value;
            }
        }
        public string osBuildNumber
        {
            get
            {
                return this.osBuildNumberField;
            }
            set
            {
                this.osBuildNumberField = value;
            }
        }
        public string osProductType
        {
            get
            {
                return this.osProductTypeField;
            }
            set
            {
                this.osProductTypeField = value;
            }
        }
        public string biosName
        {
            get
            {
                return this.biosNameField;
            }
            set
            {
                this.biosNameField = value;
            }
        }
        public string biosManufacturer
        {
            get
            {
                return this.biosManufacturerField;
            }
            set
            {
                this.biosManufacturerField = value;
            }
        }
        public string biosSerial
        {
            get
            {
                return this.biosSerialField;
            }
            set
            {
                this.biosSerialField = value;
            }
        }
        public string biosVersion
        {
            get
            {
                return this.biosVersionField;
            }
            set
            {
                this.biosVersionField = value;
            }
        }
        public string ipAddress
        {
            get
            {
                return this.ipAddressField;
            }
            set
            {
                this.ipAddressField = value;
            }
        }
        public string macAddress
        {
            get
            {
                return this.macAddressField;
            }
            set
            {
                this.macAddressField = value;
            }
        }
        public string networkName
        {
            get
            {
                return this.networkNameField;
            }
            set
            {
                this.networkNameField = value;
            }
        }
        public string displayAdapter
        {
            get
            {
                return this.displayAdapterField;
            }
            set
            {
                this.displayAdapterField = value;
            }
        }
        public string displayName
        {
            get
            {
                return this.displayNameField;
            }
            set
            {
                this.displayNameField = value;
            }
        }
        public string displayManufacturer
        {
            get
            {
                return this.displayManufacturerField;
            }
            set
            {
                this.displayManufacturerField = value;
            }
        }
        public string displayHorzRes
        {
            get
            {
                return this.displayHorzResField;
            }
            set
            {
                this.displayHorzResField = value;
            }
        }
        public string displayVertRes
        {
            get
            {
                return this.displayVertResField;
            }
            set
            {
                this.displayVertResField = value;
            }
        }
        public string displayResolution
        {
            get
            {
                return this.displayResolutionField;
            }
            set
            {
                this.displayResolutionField = value;
            }
        }
        public string lastBootUpTime
        {
            get
            {
                return this.lastBootUpTimeField;
            }
            set
            {
                this.lastBootUpTimeField = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("logicalDisk")]
        public inventoryTypeWmiInventoryRespLogicalDisk[] logicalDisk
        {
            get
            {
                return this.logicalDiskField;
            }
            set
            {
                this.logicalDiskField = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("diskDrive")]
        public inventoryTypeWmiInventoryRespDiskDrive[] diskDrive
        {
            get
            {
                return this.diskDriveField;
            }
            set
            {
                this.diskDriveField = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("softwareProducts")]
        public inventoryTypeWmiInventoryRespSoftwareProducts[] softwareProducts
        {
            get
            {
                return this.softwareProductsField;
            }
            set
            {
                this.softwareProductsField = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("printers")]
        public inventoryTypeWmiInventoryRespPrinters[] printers
        {
            get
            {
                return this.printersField;
            }
            set
            {
                this.printersField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class inventoryTypeWmiInventoryRespLogicalDisk
    {
        
        private string logicalDiskNameField;
        
        private string volumeSerialNumberField;
        
        private string volumeNameField;
        
        private string fileSystemField;
        
        private string diskTypeField;
        
        private string storageField;
        
        private string freeStorageField;
        
        /// <remarks/>
        public string logicalDiskName
        {
            get
            {
                return this.logicalDiskNameField;
            }
            set
            {
                this.logicalDiskNameField = value;
            }
        }
        
        /// <remarks/>
        public string volumeSerialNumber
        {
            get
            {
                return this.volumeSerialNumberField;
            }
            set
            {
                this.volumeSerialNumberField = value;
            }
        }
        
        /// <remarks/>
        public string volumeName
        {
            get
            {
                return this.volumeNameField;
            }
            set
            {
                this.volumeNameField = value;
            }
        }
        
        /// <remarks/>
        public string fileSystem
        {
            get
            {
                return this.fileSystemField;
            }
            set
            {
                this.fileSystemField = value;
            }
        }
        
        /// <remarks/>
        public string diskType
        {
            get
            {
                return this.diskTypeField;
            }
            set
            {
                this.diskTypeField = value;
            }
        }
        
        /// <remarks/>
        public string storage
        {
            get
            {
                return this.storageField;
            }
            set
            {
                this.storageField = value;
            }
        }
        
        /// <remarks/>
        public string freeStorage
        {
            get
            {
                return this.freeStorageField;
            }
            set
            {
                this.freeStorageField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class inventoryTypeInventoryStatus
    {
        
        private string inventorySerialField;
        
        private string systemModelField;
        
        private string systemManufacturerField;
        
        private System.DateTime purchaseDateField;
        
        private bool purchaseDateFieldSpecified;
        
        private System.DateTime warrantyExpirationDateField;
        private bool warrantyExpirationDateFieldSpecified;
        private System.DateTime lastMaintenanceDateField;
        private bool lastMaintenanceDateFieldSpecified;
        private int currentPageCountField;
        private bool currentPageCountFieldSpecified;
        private int lastMaintenancePageCountField;
        private bool lastMaintenancePageCountFieldSpecified;
        private vproAuthenticationType vproAuthenticationField;
        
        /// <remarks/>
        public string inventorySerial
        {
            get
            {
                return this.inventorySerialField;
            }
            set
            {
                this.inventorySerialField = value;
            }
        }
        
        /// <remarks/>
        public string systemModel
        {
            get
            {
                return this.systemModelField;
            }
            set
            {
                this.systemModelField = value;
            }
        }
        
        /// <remarks/>
        public string systemManufacturer
        {
            get
            {
                return this.systemManufacturerField;
            }
            set
            {
                this.systemManufacturerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime purchaseDate
        {
            get
            {
                return this.purchaseDateField;
            }
            set
            {
                this.purchaseDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool purchaseDateSpecified
        {
            get
            {
                return this.purchaseDateFieldSpecified;
            }
            set
            {
                this.purchaseDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime warrantyExpirationDate
        {
            get
            {
                return this.warrantyExpirationDateField;
            }
            set
            {
                this.warrantyExpirationDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool warrantyExpirationDateSpecified
        {
            get
            {
                return this.warrantyExpirationDateFieldSpecified;
            }
            set
            {
                this.warrantyExpirationDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime lastMaintenanceDate
        {
            get
            {
                return this.lastMaintenanceDateField;
            }
            set
            {
                this.lastMaintenanceDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastMaintenanceDateSpecified
        {
            get
            {
                return this.lastMaintenanceDateFieldSpecified;
            }
            set
            {
                this.lastMaintenanceDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int currentPageCount
        {
            get
            {
                return this.currentPageCountField;
            }
            set
            {
                this.currentPageCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool currentPageCountSpecified
        {
            get
            {
                return this.currentPageCountFieldSpecified;
            }
            set
            {
                this.currentPageCountFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int lastMaintenancePageCount
        {
            get
            {
                return this.lastMaintenancePageCountField;
            }
            set
            {
                this.lastMaintenancePageCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastMaintenancePageCountSpecified
        {
            get
            {
                return this.lastMaintenancePageCountFieldSpecified;
            }
            set
            {
                this.lastMaintenancePageCountFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public vproAuthenticationType vproAuthentication
        {
            get
            {
                return this.vproAuthenticationField;
            }
            set
            {
                this.vproAuthenticationField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class bodyTypeSessionsSession
    {
        
        private string sessionidField;
        
        private string sessionstatusField;
        
        private string userNameField;
        
        private string clientNameField;
        
        private string ipaddressField;
        
        private string domainField;
        
        /// <remarks/>
        public string sessionid
        {
            get
            {
                return this.sessionidField;
            }
            set
            {
                this.sessionidField = value;
            }
        }
        
        /// <remarks/>
        public string sessionstatus
        {
            get
            {
                return this.sessionstatusField;
            }
            set
            {
                this.sessionstatusField = value;
            }
        }
        
        /// <remarks/>
        public string userName
        {
            get
            {
                return this.userNameField;
            }
            set
            {
                this.userNameField = value;
            }
        }
        
        /// <remarks/>
        public string clientName
        {
            get
            {
                return this.clientNameField;
            }
            set
            {
                this.clientNameField = value;
            }
        }
        
        /// <remarks/>
        public string ipaddress
        {
            get
            {
                return this.ipaddressField;
            }
            set
            {
                this.ipaddressField = value;
            }
        }
        
        /// <remarks/>
        public string domain
        {
            get
            {
                return this.domainField;
            }
            set
            {
                this.domainField = value;
            }
        }
    }
