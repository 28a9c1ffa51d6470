using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Xml;
using System.Management;
using System.Xml.Serialization;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using FenbeRex.ZendaNex.Heplers;
using Microsoft.VisualBasic;



namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// Build the cpu ineventory information
    /// </summary>
    class CpuInventory
    {
        /// <summary>
        /// Processor feature flag: the 3D-Now instruction set is available.
        /// </summary>
        private const uint PF_3DNOW_INSTRUCTIONS_AVAILABLE = 7;

        /// <summary>
        /// Determines whether the specified processor feature is supported by the current processor.
        /// </summary>
        /// <param name="ProcessorFeature" type="uint">
        ///     <para>
        /// The processor feature. This can be one of the following values.
        /// </para>
        /// <para>
        /// <see cref="F:WinError.PF_ARM_DIVIDE_INSTRUCTION_AVAILABLE"/> Windows 32-bit operating systems: IDIV instructions
        /// 		are available. This value is never set on a 64-bit operating system.
        /// </para>
        /// <para>
        /// <see cref="F:WinError.PF_ARM_VFP_32_REGISTERS_AVAILABLE"/> ARM processors: VFP/NEON 32 register bank
        /// 		is present. All production ARMv7 implementations are likely to have this feature. The
        /// 		only known exception is the ARM Cortex-A8 processor, which has only 16 registers.
        /// </para>
        /// <para>
        /// <see cref="F:WinError.PF_ARM_NEON_INSTRUCTIONS_AVAILABLE"/> ARM processors: NEON instructions are
        /// 		present.
        /// </para>
        /// <para>
        /// <see cref="F:WinError.PF_ARM_V8_INSTRUCTIONS_AVAILABLE"/> <para>ARM processors: The instruction set
        /// 		of an ARMv8 processor is available (as described by the ARM Architecture Reference Manual
        /// 		for ARMv8-A). This value is never set on a 64-bit operating system.</para>
        /// <para>Windows RT 8.1:  This value is supported.</para>
        /// </para>
        /// <para>
        /// <see cref="F:WinError.PF_ARM_V8_CRYPTO_INSTRUCTIONS_AVAILABLE"/> ARM processors: Cryptographic instructions
        /// 		are present.
        /// </para>
        /// <para>
        /// <see cref="F:WinError.PF_ARM_V8_CRC32_INSTRUCTIONS_AVAILABLE"/> ARM processors: CRC32 instructions are
        /// 		available.
        /// </para>
        /// <para>
        /// <see cref="F:WinError.PF_ARM_V81_ATOMIC_INSTRUCTIONS_AVAILABLE"/> ARM processors: The instruction set of
        /// 		an ARMv8.1 or later processor is available (as described by the ARM Architecture Reference
        /// 		Manual for ARMv8-A).
        /// </para>
        /// <para>
        /// <see cref="F:WinError.PF_BMI2_INSTRUCTIONS_AVAILABLE"/> Intel and AMD processors: The Bit Manipulation
        /// 		Instruction Set version 2 (BMI2) is available.
        /// </para>
        /// <para>
        /// <see cref="F:WinError.PF_FASTFAIL_AVAILABLE"/> Intel and AMD processors: The RAISE SECURITY_FAIL exception
        /// 		is supported. This means that the processor supports the __fastfail intrinsic.
        /// 		</para>
        /// <para>
        /// <see cref="F:WinError.PF_SECOND_LEVEL_ADDRESS_TRANSLATION"/> <see cref="T:Static void"/> processors
        /// 		with second level address translation (SLAT) using nested page tables (NPT). This feature provides
        /// 		support for the hypervisor such that child virtual machines can run at native speed and support
        /// 		the RemoteFX technology that is built into the operating system.
        /// </para>
        /// <para>
        /// <see cref="F:WinError.PF_XMMI64_INSTRUCTIONS_AVAILABLE"/> Intel and AMD processors: SSE2 instructions
        /// 		are present. This value is set for all x64 processors.
        /// </para>
        /// </param>
        /// <returns>
        ///     <para>
        /// If the feature is supported, the return value is a nonzero value.
        /// </para>
        /// <para>
        /// If the feature is not supported, the return value is zero.
        /// </para>
        /// </returns>
        /// <remarks>
        ///     <para>
        /// On systems where Intel Hyper-Threading technology is enabled, the return value should be treated
        /// with caution. In this case, the operating system will report a processor feature that may not be
        /// supported by the logical processor that is executing the code. The hardware is acting exactly
        /// as intended, and the operating system is functioning correctly in this case. The side effect
        /// is that the reported processor features must be considered the "lowest common denominator" set
        /// of available features.
        /// </para>
        /// </remarks>
        /// <see cref="!:http://msdn.microsoft.com/en-us/library/windows/desktop/ms724482(v=vs.85).aspx">IsProcessorFeaturePresent function</see>
        [DllImport(@"Kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "IsProcessorFeaturePresent")]
        protected static extern bool IsProcessorFeaturePresent(uint ProcessorFeature);
       
        public CpuInventory()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");

        }
        /// <summary>
        /// This function build the cpu ineventory
        /// </summary>
        /// <param name="a_oInventoryUtilityWrapper">Wrapper object for the Xml inventory utility</param>
        /// <param name="a_pInventoryCpu">OUT the cpu inventory object</param>
        /// <returns>Return Error object, In the Error Object SetError method with the failure code (inside success SA_ERROR_SUCCESS) , reason and stack trace if any failure was occurred during process</returns>
        public Error BuildCpuInventory(UnmanagedInventoryUtilityWrapper a_oInventoryUtilityWrapper, ref cpuType a_pInventoryCpu)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            XmlSerializer l_XMLSerialazerClass = null;
            MemoryStream l_Mstream = null;
            byte[] getProcessorInformation = null;
            string szcpuFriendlyName = null;
            int numberOfprsys = 0;
            try
            {
                error = new Error();

                // The utility returns the processor data as the XML serialization of cpuType. The
                // deserializer below depends on that schema matching this class.
                error = a_oInventoryUtilityWrapper.InvokInventoryUtility(UnmanagedInventoryUtilityWrapper.InventoryUtilityID.eProcessorInformation,
                                                                                                null, out getProcessorInformation);
                // A null payload counts as failure even if the call reported success. An empty
                // cpuType is returned so the caller still has an object to send.
                if (!error.Success || (getProcessorInformation == null))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get cpu inventory information"));
                    a_pInventoryCpu = new cpuType();
                }
                else
                {
                    try
                    {
                        l_XMLSerialazerClass = new XmlSerializer(typeof(cpuType));
                        l_Mstream = new MemoryStream(getProcessorInformation);
                        // Deserializing the XML Byte Array to cpuType.
                        a_pInventoryCpu = (cpuType)l_XMLSerialazerClass.Deserialize(l_Mstream);
                        // clean the cpu friendly name from unwanted information
                        szcpuFriendlyName = a_pInventoryCpu.cpuFriendlyName;
                        // Cleaning comes before Trim because the replacements leave leading and
                        // trailing spaces behind. A null vendor makes the cleaning throw, which
                        // ends in the catch with an empty cpuType.
                        CleanCpuFriendlyName(a_pInventoryCpu.cpuVendor, ref szcpuFriendlyName);
                        a_pInventoryCpu.cpuFriendlyName = szcpuFriendlyName.Trim();
                        // Check for number of physical processors and use wmi if 0
                        if (a_pInventoryCpu.cpuCount == 0)
                        {
                            Log4cplus.WARN_LogMessage(string.Format("Windows API failed to achieve the physical processors count use wmi method"));
                            error = GetPhysicalProcessorsCountWMI(ref numberOfprsys);
                            if (!error.Success)
                            {
                                Log4cplus.INFO_LogMessage(string.Format("Failed to achieve the physical processors count using  wmi method"));
                            }
                            else
                            {
                                a_pInventoryCpu.cpuCount = numberOfprsys;
                            }
                        }
                        // this property not relevant for us 
                        a_pInventoryCpu.cpuCodeName = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        error.SetError(ex);
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        a_pInventoryCpu = new cpuType();
                    }
                    finally
                    {
                        if (l_Mstream != null)
                        {
                            // The stream is released in finally so that a deserialization
                            // exception does not leave it open.
                            l_Mstream.Close();
                            l_Mstream.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                // Only this outer path returns null, for example when the utility call itself
                // throws.
                a_pInventoryCpu = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }


        /// <summary>
        /// This function build the cpu cache inventory
        /// </summary>
        /// <param name="a_oCacheLevelNode">The node for the cpu cache inventory - the node is built already inside the xml structure from inventory utility </param>
        /// <returns>Return the cpu cache object, a level that can't be parsed is set to 0</returns>
        protected cpuCacheType BuildCpuCacheInventory(XmlNode a_oCacheLevelNode)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            cpuCacheType l_oCpuCache = new cpuCacheType();
            int l_iCacheLevelValue = 0;
            if (!Int32.TryParse(a_oCacheLevelNode.Attributes["CacheLeve_1"].Value, out l_iCacheLevelValue))
            {
                l_oCpuCache.cpuCacheLevel1 = 0;
            }
            else
            {
                l_oCpuCache.cpuCacheLevel1 = l_iCacheLevelValue;
            }


            if (!Int32.TryParse(a_oCacheLevelNode.Attributes["CacheLeve_2"].Value, out l_iCacheLevelValue))
            {
                l_oCpuCache.cpuCacheLevel2 = 0;
            }
            else
            {
                l_oCpuCache.cpuCacheLevel2 = l_iCacheLevelValue;
            }

            if (!Int32.TryParse(a_oCacheLevelNode.Attributes["CacheLeve_3"].Value, out l_iCacheLevelValue))
            {
                l_oCpuCache.cpuCacheLevel3 = 0;
            }
            else
            {
                l_oCpuCache.cpuCacheLevel3 = l_iCacheLevelValue;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_oCpuCache;
        }

        /// <summary>
        /// This function build the cpu features inventory , the set can get a long list of flag , here we query only the flags that we support and update the
        /// cpu object the we return the update object
        /// </summary>
        /// <param name="CpuFeaturesBitFalgs">The value from the cpu features inventory , in Native c++ format represent the cpu features </param>
        /// <returns>Return The cpu features object with the suporrting cpu feature true flags</returns>
        protected cpuFeaturesType BuildCpuFeaturesInventory(int CpuFeaturesBitFalgs)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            cpuFeaturesType l_pcpuFeatures = new cpuFeaturesType(); 
            BitArray ba = null;
            // GetBytes of an int always yields 4 bytes, so ba has 32 entries and every index used
            // below, up to 23, is in range.
            ba = new BitArray(BitConverter.GetBytes(CpuFeaturesBitFalgs));
#region Set processors featrues
            // 3DNow is the one flag not taken from the bit mask. It is asked of the operating
            // system through IsProcessorFeaturePresent.
            l_pcpuFeatures.cpuf3DNOW = IsProcessorFeaturePresent(PF_3DNOW_INSTRUCTIONS_AVAILABLE);
            // Index numbers follow the CPUID EDX bit layout (FPU 0, VME 1, DE 2, PSE 3, TSC 4
            // through MMX 23). Changing an index reports a different feature.
            l_pcpuFeatures.cpufAPIC = ba[9];
            l_pcpuFeatures.cpufCMOV = ba[15];
            l_pcpuFeatures.cpufCX8 = ba[8];
            l_pcpuFeatures.cpufDE = ba[2];
            l_pcpuFeatures.cpufFPU = ba[0];
            l_pcpuFeatures.cpufMCA = ba[14];
            l_pcpuFeatures.cpufMCE = ba[7];
            l_pcpuFeatures.cpufMMX = ba[23];
            l_pcpuFeatures.cpufMSR = ba[5];
            l_pcpuFeatures.cpufMTRR = ba[12];
            l_pcpuFeatures.cpufPAE = ba[6];
            l_pcpuFeatures.cpufPGE = ba[13];
            l_pcpuFeatures.cpufPSE = ba[3];
            l_pcpuFeatures.cpufPSE36 = ba[17];
            l_pcpuFeatures.cpufSEP = ba[11];
            l_pcpuFeatures.cpufTSC = ba[4];
            l_pcpuFeatures.cpufVME = ba[1];
#endregion
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pcpuFeatures;
        }

        /// <summary>
        /// This function using the cpu features values (from kernel 32 api) to update the cpu object with the stepping,family . model for cpu vendor - Intel or AMD
        /// </summary>
        /// <param name="a_oCpuInventory">OUT the cpu inventory object</param>
        /// <param name="a_CPUFeaturesValus">Cpu  id's  cpu features values</param>
        protected void UseCPUid(cpuType a_oCpuInventory,int[] a_CPUFeaturesValus)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            BitArray ba = null;
            int l_iExtendedModel = 0;
            int l_iModel = 0;


            // Process value 0 first. 
            // Value is stored in Little Endian order.
            ba = new BitArray(BitConverter.GetBytes(a_CPUFeaturesValus[0]));
            a_oCpuInventory.cpuStepping = ReadValue(ba, 0, 4);
          
            l_iModel = ReadValue(ba, 4, 4);
            l_iExtendedModel = ReadValue(ba, 16, 4);
            // Model name for Intel representation.
            if (a_oCpuInventory.cpuVendor == "Intel Corporation")
            {
                // For an Intel vendor string the 4-bit model is joined with bits 16-19 shifted
                // left by four. For EAX 0x000306C3 that gives stepping 3, model 12 + (3 << 4) = 60
                // and family 6. For other vendors only the 4-bit model is kept.
                a_oCpuInventory.cpuModel = l_iModel + (l_iExtendedModel << 4);
            }
            else
            {
                a_oCpuInventory.cpuModel = l_iModel;
            }
            // Family
            a_oCpuInventory.cpuFamily = ReadValue(ba, 8, 4) == 15 ? 15 + ReadValue(ba, 20, 8) : ReadValue(ba, 8, 4);

            // Process value 1.
            // Value is stored in Little Endian order.
            ba = new BitArray(BitConverter.GetBytes(a_CPUFeaturesValus[1]));
            Log4cplus.DEBUG_LogMessage("Leave");

        }
        /// <summary>
        /// Read value from bit array , a value composed by section of 4 flags that represent int 32 numbers , the caller need to find the start offset and length flags 
        /// for 32 int number, 
        /// </summary>
        /// <param name="a_oBitArray">The array of flags</param>
        /// <param name="a_iStartIndex">Start index for the value</param>
        /// <param name="a_iLength">The value flag length in the flags array</param>
        /// <returns>Return The int 32 value for the flags</returns>
        protected int ReadValue(BitArray a_oBitArray, int a_iStartIndex, int a_iLength)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            BitArray ba = new BitArray(32);
            int[] temp;
            // Read value.
            for (int i = 0; i < a_iLength; i++)
            {
                ba[i] = a_oBitArray[a_iStartIndex];
                // increment the index
                a_iStartIndex++;
            }
            // Conver to int since bitarry can't convert well into int
            temp = new int[1];
            // CopyTo packs BitArray index 0 into the least significant bit, so the copied bits
            // keep their weights: a bit at ba[i] contributes 2 to the power i.
            ba.CopyTo(temp, 0);
            Log4cplus.DEBUG_LogMessage("Leave");
            return temp[0];

        }
        /// <summary>
        /// This fucntion cleans the cpu firendly name from redundent data
        /// </summary>
        /// <param name="a_ManufacturerName">Input string that represent the manufacturer name  Example: "Intel","AMD"</param>
        /// <param name="a_CpuFriendlyName">OUT the cpu firndly name that was get from a_CpuFirendlyName input and was cleanup from
        /// rendudent information</param>
        /// <returns>Return true , in case no update wasn't done of a_CpuFriendlyName (for example in case the manufacturer name is not 
        /// one of the know names)the function return true as well</returns>
        protected bool CleanCpuFriendlyName(string a_ManufacturerName, ref string a_CpuFriendlyName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // Those characters are not relevant
            Dictionary<string, string> dictConversionTable = new Dictionary<string, string>();
            string[] nextValue = null;
            int l_iTemp = 0;
			if (a_ManufacturerName.ToLower().IndexOf("intel") != -1)
            {
				dictConversionTable.Add("intel", "");
                dictConversionTable.Add("(r)", "");
                // "(tm)" becomes a space rather than nothing so the words on either side stay
                // separate, for example "Core(TM)i5" becomes "Core i5".
                dictConversionTable.Add("(tm)", " ");
                dictConversionTable.Add("cpu", "");
                dictConversionTable.Add("genuine", "");
                // The stop words are tried in order, each on the already shortened name. A name
                // containing "processor" is cut there first, and an "@" after it has already gone.
                nextValue = new string[] { "processor","@"};
                
            }
			else if (a_ManufacturerName.ToLower().IndexOf("amd") != -1)
            {
				
                dictConversionTable.Add("amd", "");
                dictConversionTable.Add("(r)", "");
                dictConversionTable.Add("(tm)", " ");
                dictConversionTable.Add("cpu", "");
                dictConversionTable.Add("technology", "");
                nextValue = new string[] { "processor" };
            }
            else
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: unknown manufacturer name {0}", a_ManufacturerName));
                // For any other vendor nothing is replaced or cut, and the name goes back
                // unchanged.
                dictConversionTable = null;
                nextValue = null;
            }
            if (dictConversionTable != null)
            {
                foreach (string keyNextChar in dictConversionTable.Keys)
                {
                    // CompareMethod.Text makes the match case-insensitive, so "INTEL", "Intel" and
                    // "intel" are all removed. Start 1 and count -1 mean the whole string and
                    // every occurrence.
                    a_CpuFriendlyName = Strings.Replace(a_CpuFriendlyName, keyNextChar, dictConversionTable[keyNextChar], 1, -1, Microsoft.VisualBasic.CompareMethod.Text);
                }
            }
          
            if (nextValue != null)
            {
                foreach (string keyString in nextValue)
                {
                    l_iTemp = a_CpuFriendlyName.ToLower().IndexOf(keyString);
                    if (l_iTemp != -1)
                    {
                        // The cut keeps only the text before the stop word, so anything after it,
                        // such as the clock speed after "@", is dropped.
                        a_CpuFriendlyName = a_CpuFriendlyName.Substring(0, l_iTemp);
                    }
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }
        /// <summary>
        /// This function use WMI method to query the number of physical processors on the machine
        /// </summary>
        /// <param name="a_iPhysicalProcessorsCount">OUT the physical processors count</param>
        /// <returns>Return Error object, In the Error Object SetError method with the failure code (inside success SA_ERROR_SUCCESS) , reason and stack trace if any failure was occurred during process</returns>
        protected Error GetPhysicalProcessorsCountWMI(ref int a_iPhysicalProcessorsCount)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection queryCollection = null;
            try
            {
                error = new Error();
                // The using block disposes the searcher even when the query or a cast throws.
                using (searcher = new ManagementObjectSearcher("root\\CIMV2",
                    "SELECT * FROM Win32_ComputerSystem"))
                {
                    queryCollection = searcher.Get();
                    if ((queryCollection == null) || (queryCollection.Count == 0))
                    {
                        error.SetError(0, string.Format("Failed to query WMI class win32_computersystem"));
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    }
                    else
                    {
                        foreach (ManagementObject mo in queryCollection)
                        {
                            // WMI returns this property as a boxed UInt32, so it must be unboxed
                            // as uint before the cast to int. A direct cast to int would throw
                            // InvalidCastException.
                            a_iPhysicalProcessorsCount = (int)(uint)mo["NumberOfProcessors"];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;

        }
        /// <summary>
        /// This function clean the control chars from the cpu object 
        /// </summary>
        /// <param name="a_pInventoryCpu"></param>
        /// <returns>Return Error object, In the Error Object SetError method with the failure code (inside success SA_ERROR_SUCCESS) , reason and stack trace if any failure was occurred during process</returns>
        public Error CleanControlCharsFromData(cpuType a_pInventoryCpu)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;
            try
            {
                error = new Error();
                if (a_pInventoryCpu == null)
                {
                    // this case is not an error , there is no need to clean any control chars
                    Log4cplus.INFO_LogMessage(string.Format("The cpu object is empty, no control chars to clean"));
                }
                else
                {
                    // clean the control chars from all cpu parameters
                    error = XmlHelper.FixInventorySectionStrings<cpuType>(a_pInventoryCpu);

                    // The failure is logged and then cleared with Reset, so a string that could
                    // not be cleaned does not stop the cpu section from being reported.
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed in Iterative Check For Control Characters in {0}", a_pInventoryCpu.GetType().ToString()));
                        error.Reset();
                    }
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

    }
}
