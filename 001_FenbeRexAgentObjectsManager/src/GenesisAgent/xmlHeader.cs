using System;
using System.Windows;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.Management;
using System.Security.Principal;
using System.Security;
using Microsoft.Win32;
using Microsoft.VisualBasic;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class osInternetType
	{
	    private string internetDefaultBrowserField;
	    
	    private string internetDefaultMailClientField;
	    
	    private osInternetTypeInternetConnectionType internetConnectionTypeField;
	    
	    private string internetProxyServerField;

        public string internetDefaultBrowser
		{
			get { return internetDefaultBrowserField; }
			set { internetDefaultBrowserField = value; }
		}

		public string internetDefaultMailClient
		{
			get { return internetDefaultMailClientField; }
			set { internetDefaultMailClientField = value; }
		}
		
		public osInternetTypeInternetConnectionType internetConnectionType
		{
			get { return internetConnectionTypeField; }
			set { internetConnectionTypeField = value; }
		}
		
		public string internetProxyServer
		{
			get { return internetProxyServerField; }
			set { internetProxyServerField = value; }
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class osNTSpecificType
	{
	    private string ntProductTypeField;
	    private int ntServicePackMajorVersionField;
	    private int ntServicePackMinorVersionField;
	    private string ntProductType2Field;
	    private string ntOsEditionField;

        public string ntProductType
		{
			get { return ntProductTypeField; }
			set { ntProductTypeField = value; }
		}
		
		public int ntServicePackMajorVersion
		{
			get { return ntServicePackMajorVersionField; }
			set { ntServicePackMajorVersionField = value; }
		}
		
		public int ntServicePackMinorVersion
		{
			get { return ntServicePackMinorVersionField; }
			set { ntServicePackMinorVersionField = value; }
		}
		
		public string ntProductType2
		{
			get { return ntProductType2Field; }
			set { ntProductType2Field = value; }
		}
		
		public string ntOsEdition
		{
			get { return ntOsEditionField; }
			set { ntOsEditionField = value; }
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class operatingSystemType
	{
	    private int osMajorVersionField;
	    
	    private int osMinorVersionField;
	    
	    private int osBuildNumberField;
	    
	    private operatingSystemTypeOsPlatform osPlatformField;
	    
	    private string osVersionField;
	    
	    private string osCSDField;
	    
	    private string osProductIDField;
	    
	    private string osProductKeyField;
	    
	    private string osRegisteredUserField;
	    
	    private string osRegisteredOrgField;
	    
	    private string[] osEnvironmentField;
	    
	    private string[] osFoldersField;
	    
	    private osNTSpecificType osNTSpecificField;
	    
	    private string osDVDRegionField;
	    
	    private osInternetType osInternetField;
	    
	    private string osLanguageIDField;
	    
	    private string osVersionExField;
	    
	    private string osKernelField;
	    
	    private string osCustomPlatformField;
	    
	    private string osCustomVersionField;

        private string osPowershellVersionField;
		
        public operatingSystemType()
		{
			this.osMajorVersionField = 0;
			this.osMinorVersionField = 0;
			this.osBuildNumberField = 0;
			this.osPlatformField = operatingSystemTypeOsPlatform.Custom;
			this.osVersionField = "";
			this.osCSDField = "";
			this.osProductIDField = "";
			this.osProductKeyField = "";
			this.osRegisteredUserField = "";
			this.osRegisteredOrgField = "";
			this.osDVDRegionField = "";
			this.osLanguageIDField = "";
			this.osVersionExField = "";
			this.osKernelField = "";
            this.osCustomPlatformField = "";
            this.osCustomVersionField = "";
            this.osPowershellVersionField = "";
		}
		
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int osMajorVersion
		{
			get { return this.osMajorVersionField; }
			set { this.osMajorVersionField = value; }
		}

		[System.ComponentModel.DefaultValueAttribute(0)]
		public int osMinorVersion
		{
			get { return this.osMinorVersionField; }
			set { this.osMinorVersionField = value; }
		}

		[System.ComponentModel.DefaultValueAttribute(0)]
		public int osBuildNumber
		{
			get { return this.osBuildNumberField; }
			set { this.osBuildNumberField = value; }
		}
		
		[System.ComponentModel.DefaultValueAttribute(operatingSystemTypeOsPlatform.Custom)]
		public operatingSystemTypeOsPlatform osPlatform
		{
			get { return this.osPlatformField; }
			set { this.osPlatformField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osVersion
		{
			get { return this.osVersionField; }
			set { this.osVersionField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osCSD
		{
			get { return this.osCSDField; }
			set { this.osCSDField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osProductID
		{
			get { return this.osProductIDField; }
			set { this.osProductIDField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osProductKey
		{
			get { return this.osProductKeyField; }
			set { this.osProductKeyField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osRegisteredUser
		{
			get { return this.osRegisteredUserField; }
			set { this.osRegisteredUserField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osRegisteredOrg
		{
			get { return this.osRegisteredOrgField; }
			set { this.osRegisteredOrgField = value; }
		}

        [System.Xml.Serialization.XmlElementAttribute("osEnvironment")]
		public string[] osEnvironment
		{
			get { return this.osEnvironmentField; }
			set { this.osEnvironmentField = value; }
		}
		
        [System.Xml.Serialization.XmlElementAttribute("osFolders")]
		public string[] osFolders
		{
			get { return this.osFoldersField; }
			set { this.osFoldersField = value; }
		}
		
		public osNTSpecificType osNTSpecific
		{
			get { return this.osNTSpecificField; }
			set { this.osNTSpecificField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osDVDRegion
		{
			get { return this.osDVDRegionField; }
			set { this.osDVDRegionField = value; }
		}
		
		public osInternetType osInternet
		{
			get { return this.osInternetField; }
			set { this.osInternetField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osLanguageID
		{
			get { return this.osLanguageIDField; }
			set { this.osLanguageIDField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osVersionEx
		{
			get { return this.osVersionExField; }
			set { this.osVersionExField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osKernel
		{
			get { return this.osKernelField; }
			set { this.osKernelField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osCustomPlatform
		{
			get { return this.osCustomPlatformField; }
			set { this.osCustomPlatformField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osCustomVersion
		{
			get { return this.osCustomVersionField; }
			set { this.osCustomVersionField = value; }
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string osPowershellVersion
		{
			get { return this.osPowershellVersionField; }
			set { this.osPowershellVersionField = value; }
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class networkAdapterType
	{
		private string netAdapterNameField;
		private string netAdapterAddressField;
		private networkAdapterTypeNetAdapterType netAdapterTypeField;
		private bool netAdapterEnableDHCPField;
		private bool netAdapterHaveWINSField;
		private string[] netAdapterIPAddressField;
		private int netAdapterMaxSpeedField;
		private float netAdapterInField;
		private float netAdapterOutField;

		public networkAdapterType()
		{
			this.netAdapterEnableDHCPField = false;
			this.netAdapterHaveWINSField = false;
			this.netAdapterMaxSpeedField = 0;
			this.netAdapterInField = ((float)(0));
			this.netAdapterOutField = ((float)(0));
		}

		public string netAdapterName
		{
			get 
			{
				return this.netAdapterNameField;
			}
			set 
			{
				this.netAdapterNameField = value;
			}
		}
		
		public string netAdapterAddress
		{
			get 
			{
				return this.netAdapterAddressField;
			}
			set 
			{
				this.netAdapterAddressField = value;
			}
		}
		
		public networkAdapterTypeNetAdapterType netAdapterType
		{
			get 
			{
				return this.netAdapterTypeField;
			}
			set 
			{
				this.netAdapterTypeField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool netAdapterEnableDHCP
		{
			get
			{
                return this.netAdapterEnableDHCPField;
			}
			set 
			{
				this.netAdapterEnableDHCPField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool netAdapterHaveWINS
		{
			get 
			{
				return this.netAdapterHaveWINSField;
			}
			set 
			{
				this.netAdapterHaveWINSField = value;
			}
		}

        [System.Xml.Serialization.XmlElementAttribute("netAdapterIPAddress")]
		public string[] netAdapterIPAddress
		{
			get 
			{
				return this.netAdapterIPAddressField;
			}
			set {
				this.netAdapterIPAddressField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int netAdapterMaxSpeed
		{
			get 
			{
				return this.netAdapterMaxSpeedField;
			}
			set {
				this.netAdapterMaxSpeedField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(typeof(float), "0")]
		public float netAdapterIn
		{
			get 
			{
				return this.netAdapterInField;
			}
			set {
				this.netAdapterInField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(typeof(float), "0")]
		public float netAdapterOut
		{
			get {
				return this.netAdapterOutField;
			}
			set {
				this.netAdapterOutField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class networkTCPIPType
	{
		private networkAdapterType[] tcpipAdapterField;
		private string tcpipHostNameField;
		private string tcpipDomainNameField;
		private bool tcpipEnableProxyField;
		private bool tcpipEnableRoutingField;
		private bool tcpipEnableDNSField;
		private string tcpipPrimaryDNSSuffixField;
		private string tcpipDHCPScopeNameField;
		private string[] tcpipDNSServerField;
		private string[] tcpipDNSSuffixesField;
		private networkTCPIPTypeTcpipNodeType tcpipNodeTypeField;

		public networkTCPIPType()
		{
			this.tcpipHostNameField = "Unknown";
			this.tcpipDomainNameField = "Unknown";
			this.tcpipEnableProxyField = false;
			this.tcpipEnableRoutingField = false;
			this.tcpipEnableDNSField = false;
			this.tcpipPrimaryDNSSuffixField = "Unknown";
			this.tcpipDHCPScopeNameField = "Unknown";
			this.tcpipNodeTypeField = networkTCPIPTypeTcpipNodeType.Unknown;
		}

		[System.Xml.Serialization.XmlElementAttribute("tcpipAdapter")]
		public networkAdapterType[] tcpipAdapter
		{
			get {
				return this.tcpipAdapterField;
			}
			set {
				this.tcpipAdapterField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute("Unknown")]
		public string tcpipHostName
		{
			get {
				return this.tcpipHostNameField;
			}
			set {
				this.tcpipHostNameField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute("Unknown")]
		public string tcpipDomainName
		{
			get 
			{
				return this.tcpipDomainNameField;
			}
			set {
				this.tcpipDomainNameField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool tcpipEnableProxy
		{
			get 
			{
				return this.tcpipEnableProxyField;
			}
			set 
			{
				this.tcpipEnableProxyField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool tcpipEnableRouting
		{
			get 
			{
				return this.tcpipEnableRoutingField;
			}
			set 
			{
				this.tcpipEnableRoutingField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool tcpipEnableDNS
		{
			get 
			{
				return this.tcpipEnableDNSField;
			}
			set 
			{
				this.tcpipEnableDNSField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute("Unknown")]
		public string tcpipPrimaryDNSSuffix
		{
			get 
			{
				return this.tcpipPrimaryDNSSuffixField;
			}
			set {
				this.tcpipPrimaryDNSSuffixField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute("Unknown")]
		public string tcpipDHCPScopeName
		{
			get 
			{
				return this.tcpipDHCPScopeNameField;
			}
			set {
				this.tcpipDHCPScopeNameField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("tcpipDNSServer")]
		public string[] tcpipDNSServer
		{
			get 
			{
				return this.tcpipDNSServerField;
			}
			set {
				this.tcpipDNSServerField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("tcpipDNSSuffixes")]
		public string[] tcpipDNSSuffixes
		{
			get 
			{
				return this.tcpipDNSSuffixesField;
			}
			set {
				this.tcpipDNSSuffixesField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(networkTCPIPTypeTcpipNodeType.Unknown)]
		public networkTCPIPTypeTcpipNodeType tcpipNodeType
		{
			get 
			{
				return this.tcpipNodeTypeField;
			}
			set {
				this.tcpipNodeTypeField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class winsockType
	{
		private string winsockDescriptionField;
		private int winsockMajorVersionField;
		private int winsockMinorVersionField;
		private string winsockStatusField;

        public string winsockDescription
		{
			get {
				return this.winsockDescriptionField;
			}
			set {
				this.winsockDescriptionField = value;
			}
		}
		
		public int winsockMajorVersion
		{
			get 
			{
				return this.winsockMajorVersionField;
			}
			set {
				this.winsockMajorVersionField = value;
			}
		}
		
		public int winsockMinorVersion
		{
			get 
			{
				return this.winsockMinorVersionField;
			}
			set 
			{
				this.winsockMinorVersionField = value;
			}
		}
		
		public string winsockStatus
		{
			get
			{
				return this.winsockStatusField;
			}
			set {
				this.winsockStatusField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class networkType
	{
		private string[] networkIPAddressField;
		private string[] networkMACAddressField;
		private string[] networkAdapterField;
		private string[] networkProtocolField;
		private string[] networkServiceField;
		private string[] networkClientField;
		private winsockType winsockField;
		private networkTCPIPType tcpipField;
		
		[System.Xml.Serialization.XmlElementAttribute("networkIPAddress")]
		public string[] networkIPAddress
		{
			get 
			{
				return this.networkIPAddressField;
			}
			set 
			{
				this.networkIPAddressField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("networkMACAddress")]
		public string[] networkMACAddress
		{
			get 
			{
				return this.networkMACAddressField;
			}
			set 
			{
				this.networkMACAddressField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("networkAdapter")]
		public string[] networkAdapter
		{
			get 
			{
				return this.networkAdapterField;
			}
			set {
				this.networkAdapterField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("networkProtocol")]
		public string[] networkProtocol
		{
			get 
			{
				return this.networkProtocolField;
			}
			set 
			{
				this.networkProtocolField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("networkService")]
		public string[] networkService
		{
			get 
			{
				return this.networkServiceField;
			}
			set 
			{
				this.networkServiceField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("networkClient")]
		public string[] networkClient
		{
			get 
			{
				return this.networkClientField;
			}
			set 
			{
				this.networkClientField = value;
			}
		}
		
		public winsockType winsock
		{
			get 
			{
				return this.winsockField;
			}
			set 
			{
				this.winsockField = value;
			}
		}
		
		public networkTCPIPType tcpip
		{
			get 
			{
				return this.tcpipField;
			}
			set 
			{
				this.tcpipField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class displayType
	{
		private string displayAdapterField;
		private string displayDACField;
		private string displayChipsetField;
		private int displayMemoryField;
		private int displayHorzResField;
		private int displayVertResField;
		private int displayColorDepthField;
		private string displayBIOSVersionField;
		private string displayBIOSDateField;
		private string displayTechnologyField;
		private string displayResolutionField;

		public displayType()
		{
			this.displayAdapterField = "";
			this.displayDACField = "";
			this.displayChipsetField = "";
			this.displayMemoryField = 0;
			this.displayHorzResField = 0;
			this.displayVertResField = 0;
			this.displayColorDepthField = 0;
			this.displayBIOSVersionField = "";
			this.displayBIOSDateField = "";
			this.displayTechnologyField = "";
			this.displayResolutionField = "";
		}
		
		[System.ComponentModel.DefaultValueAttribute("")]
		public string displayAdapter
		{
			get 
			{
				return this.displayAdapterField;
			}
			set {
				this.displayAdapterField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute("")]
		public string displayDAC
		{
			get 
			{
                return this.displayDACField;
			}
			set 
			{
				this.displayDACField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute("")]
		public string displayChipset
		{
			get 
			{
                return this.displayChipsetField;
			}
			set 
			{
				this.displayChipsetField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int displayMemory
		{
			get 
			{
				return this.displayMemoryField;
			}
			set {
				this.displayMemoryField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int displayHorzRes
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
		
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int displayVertRes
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
		
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int displayColorDepth
		{
			get 
			{
				return this.displayColorDepthField;
			}
			set 
			{
				this.displayColorDepthField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute("")]
		public string displayBIOSVersion
		{
			get 
			{
				return this.displayBIOSVersionField;
			}
			set {
				this.displayBIOSVersionField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute("")]
		public string displayBIOSDate
		{
			get 
			{
				return this.displayBIOSDateField;
			}
			set {
				this.displayBIOSDateField = value;
			}
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string displayTechnology
		{
			get 
			{
				return this.displayTechnologyField;
			}
			set 
			{
				this.displayTechnologyField = value;
			}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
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
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class diskDriveType
	{
		private string diskNameField;
		private string diskTypeField;
		private string diskSerialNumberField;
		private string diskVolumeLabelField;
		private long diskCapacityField;
		private long diskFreeSpaceField;
		private string diskSystemField;
		private int diskFreeClustersField;
		private int diskTotalClustersField;
		private int diskSectorsPerClusterField;
		private int diskBytesPerSectorField;

		public diskDriveType()
		{
            this.diskNameField = "";
            this.diskTypeField = "";
            this.diskSerialNumberField = "";
            this.diskVolumeLabelField = "";
			this.diskCapacityField = 0;
			this.diskFreeSpaceField = 0;
            this.diskSystemField = "";
			this.diskFreeClustersField = 0;
			this.diskTotalClustersField = 0;
			this.diskSectorsPerClusterField = 0;
			this.diskBytesPerSectorField = 0;
		}
		
		[System.ComponentModel.DefaultValueAttribute("")]
		public string diskName
		{
			get 
			{
				return this.diskNameField;
			}
			set 
			{
				this.diskNameField = value;
			}
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string diskType
		{
			get 
			{
				return this.diskTypeField;
			}
			set {
				this.diskTypeField = value;
			}
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string diskSerialNumber
		{
			get 
			{
				return this.diskSerialNumberField;
			}
			set 
			{
				this.diskSerialNumberField = value;
			}
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
        public string diskVolumeLabel
		{
			get 
			{
				return this.diskVolumeLabelField;
			}
			set 
			{
				this.diskVolumeLabelField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(typeof(long), "0")]
        public long diskCapacity
		{
			get 
			{
				return this.diskCapacityField;
			}
			set {
				this.diskCapacityField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(typeof(long), "0")]
        public long diskFreeSpace
		{
			get 
			{
				return this.diskFreeSpaceField;
			}
			set 
			{
				this.diskFreeSpaceField = value;
			}
		}
		
        [System.ComponentModel.DefaultValueAttribute("")]
		public string diskSystem
		{
			get 
			{
				return this.diskSystemField;
			}
			set 
			{
				this.diskSystemField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int diskFreeClusters
		{
			get 
			{
				return this.diskFreeClustersField;
			}
			set 
			{
				this.diskFreeClustersField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int diskTotalClusters
		{
			get 
			{
				return this.diskTotalClustersField;
			}
			set 
			{
				this.diskTotalClustersField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int diskSectorsPerCluster
		{
			get 
			{
				return this.diskSectorsPerClusterField;
			}
			set 
			{
				this.diskSectorsPerClusterField = value;
			}
		}
		
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int diskBytesPerSector
		{
			get 
			{
				return this.diskBytesPerSectorField;
			}
			set 
			{
				this.diskBytesPerSectorField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class smbiosMemorySlotType
	{
		private int smbiosDimmSlotField;
		private string smbiosDimmDeviceLocatorField;
		private int smbiosDimmTotalWidthField;
		private int smbiosDimmDataWidthField;
		private int smbiosDimmSizeField;
		private string smbiosDimmTypeDetailsField;
		private int smbiosDimmSpeedField;
		private string smbiosDimmManufacturerField;
		private string smbiosDimmSerialNumberField;
		private string smbiosDimmPartNumberField;
		private string smbiosDimmAssetTagField;

		public int smbiosDimmSlot
		{
			get {
				return this.smbiosDimmSlotField;
			}
			set {
				this.smbiosDimmSlotField = value;
			}
		}
		
		public string smbiosDimmDeviceLocator
		{
			get {
				return this.smbiosDimmDeviceLocatorField;
			}
			set {
				this.smbiosDimmDeviceLocatorField = value;
			}
		}
		
		public int smbiosDimmTotalWidth
		{
			get {
				return this.smbiosDimmTotalWidthField;
			}
			set {
				this.smbiosDimmTotalWidthField = value;
			}
		}
		
		public int smbiosDimmDataWidth
		{
			get {
				return this.smbiosDimmDataWidthField;
			}
			set {
				this.smbiosDimmDataWidthField = value;
			}
		}
		
		public int smbiosDimmSize
		{
			get {
				return this.smbiosDimmSizeField;
			}
			set {
				this.smbiosDimmSizeField = value;
			}
		}
		
		public string smbiosDimmTypeDetails
		{
			get {
				return this.smbiosDimmTypeDetailsField;
			}
			set {
				this.smbiosDimmTypeDetailsField = value;
			}
		}
		
		public int smbiosDimmSpeed
		{
			get {
				return this.smbiosDimmSpeedField;
			}
			set {
				this.smbiosDimmSpeedField = value;
			}
		}
		
		public string smbiosDimmManufacturer
		{
			get {
				return this.smbiosDimmManufacturerField;
			}
			set {
				this.smbiosDimmManufacturerField = value;
			}
		}
		
		public string smbiosDimmSerialNumber
		{
			get {
				return this.smbiosDimmSerialNumberField;
			}
			set {
				this.smbiosDimmSerialNumberField = value;
			}
		}
		
		public string smbiosDimmPartNumber
		{
			get {
				return this.smbiosDimmPartNumberField;
			}
			set {
				this.smbiosDimmPartNumberField = value;
			}
		}
		
		public string smbiosDimmAssetTag
		{
			get {
				return this.smbiosDimmAssetTagField;
			}
			set {
				this.smbiosDimmAssetTagField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class smbiosMemoryDeviceType
	{
		private int smbiosMemoryDeviceCountField;
		private smbiosMemorySlotType[] smbiosMemorySlotField;
		
		public int smbiosMemoryDeviceCount
		{
			get {
				return this.smbiosMemoryDeviceCountField;
			}
			set {
				this.smbiosMemoryDeviceCountField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("smbiosMemorySlot")]
		public smbiosMemorySlotType[] smbiosMemorySlot
		{
			get {
				return this.smbiosMemorySlotField;
			}
			set {
				this.smbiosMemorySlotField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class smBiosSlotType
	{
		private string smbiosSlotDesignationField;
		private string smbiosSlotSlotTypeField;
		private string smbiosSlotDataBusField;
		private int smbiosSlotIDField;

        public string smbiosSlotDesignation
		{
			get {
				return this.smbiosSlotDesignationField;
			}
			set {
				this.smbiosSlotDesignationField = value;
			}
		}
		
		public string smbiosSlotSlotType
		{
			get {
				return this.smbiosSlotSlotTypeField;
			}
			set {
				this.smbiosSlotSlotTypeField = value;
			}
		}
		
		public string smbiosSlotDataBus
		{
			get {
				return this.smbiosSlotDataBusField;
			}
			set {
				this.smbiosSlotDataBusField = value;
			}
		}
		
		public int smbiosSlotID
		{
			get {
				return this.smbiosSlotIDField;
			}
			set {
				this.smbiosSlotIDField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class smBiosPortType
	{
		private string smbiosPortDesignatorField;
		private string smbiosPortConnectorField;
		private string smbiosPortPortTypeField;

        public string smbiosPortDesignator
		{
			get {
				return this.smbiosPortDesignatorField;
			}
			set {
				this.smbiosPortDesignatorField = value;
			}
		}
		
		public string smbiosPortConnector
		{
			get {
				return this.smbiosPortConnectorField;
			}
			set {
				this.smbiosPortConnectorField = value;
			}
		}
		
		public string smbiosPortPortType
		{
			get {
				return this.smbiosPortPortTypeField;
			}
			set {
				this.smbiosPortPortTypeField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class smBiosMemoryBankType
	{
		private string memoryBankSocketField;
		private int memoryBankSpeedField;
		private int memoryBankSizeField;
		private string[] memoryBankMemoryTypeField;
		private string memoryBankFormFactorField;
		private string memoryBankDeviceField;

        public string memoryBankSocket
		{
			get {
				return this.memoryBankSocketField;
			}
			set {
				this.memoryBankSocketField = value;
			}
		}
		
		public int memoryBankSpeed
		{
			get {
				return this.memoryBankSpeedField;
			}
			set {
				this.memoryBankSpeedField = value;
			}
		}
		
		public int memoryBankSize
		{
			get {
				return this.memoryBankSizeField;
			}
			set {
				this.memoryBankSizeField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("memoryBankMemoryType")]
		public string[] memoryBankMemoryType
		{
			get {
				return this.memoryBankMemoryTypeField;
			}
			set {
				this.memoryBankMemoryTypeField = value;
			}
		}

        public string memoryBankFormFactor
		{
			get {
				return this.memoryBankFormFactorField;
			}
			set {
				this.memoryBankFormFactorField = value;
			}
		}
		
		public string memoryBankDevice
		{
			get {
				return this.memoryBankDeviceField;
			}
			set {
				this.memoryBankDeviceField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class smBiosProcessorType
	{
		private string smbiosProcessorSocketField;
		private string smbiosProcessorManufacturerField;
		private string smbiosProcessorVersionField;
		private string smbiosProcessorUpgradeField;
		private double smbiosProcessorVoltageField;
		private int smbiosProcessorFrequencyField;
		private int smbiosProcessorExternalClockField;
		
		public string smbiosProcessorSocket
		{
			get {
				return this.smbiosProcessorSocketField;
			}
			set {
				this.smbiosProcessorSocketField = value;
			}
		}
		
		public string smbiosProcessorManufacturer
		{
			get {
				return this.smbiosProcessorManufacturerField;
			}
			set {
				this.smbiosProcessorManufacturerField = value;
			}
		}
		
		public string smbiosProcessorVersion
		{
			get {
				return this.smbiosProcessorVersionField;
			}
			set {
				this.smbiosProcessorVersionField = value;
			}
		}
		
		public string smbiosProcessorUpgrade
		{
			get {
				return this.smbiosProcessorUpgradeField;
			}
			set {
				this.smbiosProcessorUpgradeField = value;
			}
		}
		
		public double smbiosProcessorVoltage
		{
			get {
				return this.smbiosProcessorVoltageField;
			}
			set {
				this.smbiosProcessorVoltageField = value;
			}
		}
		
		public int smbiosProcessorFrequency
		{
			get {
				return this.smbiosProcessorFrequencyField;
			}
			set {
				this.smbiosProcessorFrequencyField = value;
			}
		}
		
		public int smbiosProcessorExternalClock
		{
			get {
				return this.smbiosProcessorExternalClockField;
			}
			set {
				this.smbiosProcessorExternalClockField = value;
			}
		}
	}
