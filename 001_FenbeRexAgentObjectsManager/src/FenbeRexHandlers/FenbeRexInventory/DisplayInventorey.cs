/*
 * Builds a displayType inventory object from the first source that yields data. The sources are
 * tried in this order: XML bytes from the unmanaged inventory utility, then a copy of the last
 * such bytes kept on disk beside the executing assembly, then a WMI query of Win32_VideoController
 * plus a registry value for the video BIOS version. BuildDisplayInventory sets this order. A fresh
 * buffer is deserialized and then passed to SaveDisplayInventorey, so the file holds the most
 * recent buffer that parsed and was written. Each method returns an Error object, logs Enter and
 * Leave, and turns caught exceptions into that Error. CleanControlCharsFromData is a separate pass
 * a caller can run on the finished object.
 */
using System.Management;
using System.IO;
using FenbeRex.ZendaNex.UnmanagedInterface;
using UnmanagedInterface = FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using Microsoft.Win32;
using FenbeRex.ZendaNex.Error;
using System.Xml.Serialization;
using FenbeRex.ZendaNex.Heplers;
using System.Reflection;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    internal class DisplayInventorey
    {
        #region Attributes
           
        /// <summary>
        /// Relative to the directory of the executing assembly. SaveDisplayInventorey and
        /// ReadDisplayInventory combine it the same way, so they share one backup file. The
        /// Configuration folder must already exist, or the write throws and is reported through the
        /// returned Error.
        /// </summary>
        protected const string DISPLAY_INVENTOREY_BUFFER = @"Configuration\DisplaySetting.xml";
        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE by ReadDisplayInventoreyFromWMI, only to read the
        /// VideoBiosVersion value.
        /// </summary>
        protected const string DISPLAY_REGISTRY_PATH = @"HARDWARE\DESCRIPTION\System";

        #endregion Attributes

        #region Methods
        
        /// <summary>
        /// receive raw data display inventory from FenbeRexInventoryUnmanaged utility, create Inventory display object
        /// </summary>
        /// <param name="a_oInventoryUtilityWrapper">Inventory Utility Wrapper</param>
        /// <param name="a_pInventoryDisplay">Display inventory object</param>
        /// <returns>errorObject</returns>
        public Error BuildDisplayInventory(UnmanagedInventoryUtilityWrapper a_oInventoryUtilityWrapper, ref displayType a_pInventoryDisplay)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            XmlSerializer xmlDisplayParser = null;
            MemoryStream oOutputStream = null;
            byte[] aryDisplayInventoreyBuffer = null;

            try
            {
                oError = new Error();
                // One serializer serves both the fresh buffer and the backup file, which works
                // because the backup is a byte-for-byte copy of an earlier fresh buffer.
                xmlDisplayParser = new XmlSerializer(typeof(displayType));
                
                // invoke unmanaged utility get display inventory inforamtion
                oError = a_oInventoryUtilityWrapper.InvokInventoryUtility(UnmanagedInventoryUtilityWrapper.InventoryUtilityID.eDisplayEnumeration, null, out aryDisplayInventoreyBuffer);
                // A failed call is logged, the output is cleared and the error reset, but the flow
                // goes on. What chooses the next step is whether aryDisplayInventoreyBuffer came
                // back non-null, not this result.
                if (!oError.Success)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Failed to get display inventory information"));
                    a_pInventoryDisplay = null;
                    oError.Reset();                    
                }

                // if get valid display inforamtion build object
                if (aryDisplayInventoreyBuffer != null)
                {
                    oOutputStream = new MemoryStream(aryDisplayInventoreyBuffer);
                    // Malformed XML makes Deserialize throw. Control then jumps to the catch, the
                    // output is set to null and the buffer is not saved as a backup.
                    a_pInventoryDisplay = (displayType)xmlDisplayParser.Deserialize(oOutputStream);
                    // save display inventore backup
                    oError = SaveDisplayInventorey(aryDisplayInventoreyBuffer);
                    if (!oError.Success)
                    {
                        UnmanagedInterface.Log4cplus.WARN_LogMessage(string.Format("Failed to save display Inventory backup file"));
                        // reset error cause only save difficulties
                        oError.Reset();                        
                    }
                }

                // if get reading error - Read the last successfull display inventory
                else
                {
                    // When no backup file exists, ReadDisplayInventory reports success and leaves
                    // the buffer null. That is why both the result and the buffer are tested: a
                    // read error or a missing file both lead to WMI.
                    oError = ReadDisplayInventory(ref aryDisplayInventoreyBuffer);
                    if (oError.Success && aryDisplayInventoreyBuffer != null)
                    {
                        UnmanagedInterface.Log4cplus.INFO_LogMessage(string.Format("Reconstruction the Display Inventory from backup file"));
                        // build Display inventory object
                        oOutputStream = new MemoryStream(aryDisplayInventoreyBuffer);
                        // A backup file that no longer parses throws into the catch below rather
                        // than falling through to WMI.
                        a_pInventoryDisplay = (displayType)xmlDisplayParser.Deserialize(oOutputStream);
                    }
                    // if Reading error - Read inventory from WMI
                    else
                    {
                        UnmanagedInterface.Log4cplus.INFO_LogMessage(string.Format("Reconstruction the display inventory wmi"));
                        // The WMI result replaces oError, so whatever this last fallback reports
                        // is what the method returns.
                        oError = ReadDisplayInventoreyFromWMI(ref a_pInventoryDisplay);
                        if (!oError.Success)
                        {
                            UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Failed to read display inventory from wmi"));
                        }
                    }
                }
            }

            catch (Exception oException)
            {
                oError.SetError(oException);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                // After any exception the caller receives a null object together with the failed
                // Error.
                a_pInventoryDisplay = null;
            }
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// save last successful display inventory for error case
        /// </summary>
        /// <param name="a_pDisplayInventoreyBuffer">buffer of display inventory </param>
        /// <returns>errorObject</returns>
        protected Error SaveDisplayInventorey(byte[] a_pDisplayInventoreyBuffer)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;

            try
            {
                oError = new Error();
                string szFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DISPLAY_INVENTOREY_BUFFER);
                // WriteAllBytes creates the file or overwrites an existing one, so only the latest
                // buffer is kept.
                File.WriteAllBytes(szFilePath, a_pDisplayInventoreyBuffer);
            }
            catch (Exception oException)
            {
                oError.SetError(oException);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// read last successful display inventory if an error was occurred
        /// </summary>
        /// <param name="a_pDisplayInventoreyBuffer">byte buffer of display inventory</param>
        /// <returns>errorObject</returns>
        protected Error ReadDisplayInventory(ref byte[] a_pDisplayInventoreyBuffer)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            string szFilePath = null;

            try
            {
                oError = new Error();
                szFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DISPLAY_INVENTOREY_BUFFER);
                // A missing file is not an error: the ref buffer keeps the caller's value, null in
                // BuildDisplayInventory, and success is returned.
                if (File.Exists(szFilePath))
                {
                    a_pDisplayInventoreyBuffer = File.ReadAllBytes(szFilePath);
                }
            }
            catch (Exception oException)
            {
                oError.SetError(oException);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }

            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// last failover option for display inventory read from WMI
        /// </summary>
        /// <param name="l_pdisplayType">display inventory object</param>
        /// <returns>errorObject</returns>
        protected Error ReadDisplayInventoreyFromWMI(ref displayType l_pdisplayType)
        {
            // Fills a new displayType from every Win32_VideoController instance, then adds the
            // BIOS version from the registry. With several controllers, each one overwrites the
            // same fields in turn, so the last controller's values win. A field the last
            // controller cannot supply keeps the value an earlier one set.
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            ManagementObjectSearcher oSearcher = null;
            // The caller's reference is replaced before any query runs. An exception therefore
            // leaves the caller with a partly filled object, not null.
            l_pdisplayType = new displayType();
            RegistryKey oRegistryKey = null;
            Object oValueErrorCheck = null;
            bool bQuerySucceeded = true;

            try
            {
                oError = new Error();
                // The searcher is disposed when the block ends; the query itself runs when Get()
                // is enumerated.
                using (oSearcher = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_VideoController"))
                {

                    if (oSearcher == null)
                    {
                        oError.SetError(0, string.Format("Failed to Query WMI object Win32_VideoController for Display Settings"));
                        UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                        bQuerySucceeded = false;
                    }
                    else
                    {
                        foreach (ManagementObject oCurrentObject in oSearcher.Get())
                        {
                            // display adapter
                            oError = ReadWmiValue(oCurrentObject, @"Name", typeof(string), ref oValueErrorCheck);
                            // oValueErrorCheck is shared by every read below and is assigned by
                            // ReadWmiValue only on its success paths, so each result is used only
                            // when Success holds.
                            if (oError.Success)
                            {
                                l_pdisplayType.displayAdapter = (string)oValueErrorCheck;
                            }
                            // Resetting after each property lets one missing or empty property be
                            // skipped without stopping the reads that follow.
                            oError.Reset();

                            // display dac
                            oError = ReadWmiValue(oCurrentObject, "AdapterDACType", typeof(string), ref oValueErrorCheck);
                            if (oError.Success)
                            {
                                l_pdisplayType.displayDAC = (string)oValueErrorCheck;
                            }
                            oError.Reset();

                            // display chipset
                            oError = ReadWmiValue(oCurrentObject, @"VideoProcessor", typeof(string), ref oValueErrorCheck);
                            if (oError.Success)
                            {
                                l_pdisplayType.displayChipset = (string)oValueErrorCheck; ;
                            }
                            oError.Reset();

                            // display Color Depth (CurrentBitsPerPixel)
                            oError = ReadWmiValue(oCurrentObject, "CurrentBitsPerPixel", typeof(int), ref oValueErrorCheck);
                            if (oError.Success)
                            {
                                // The int cast depends on ReadWmiValue turning a uint property
                                // value into int. For example, a CurrentBitsPerPixel of 32 arrives
                                // here as int 32.
                                l_pdisplayType.displayColorDepth = (int)oValueErrorCheck;
                            }
                            oError.Reset();

                            // display HorzRes (CurrentHorizontalResolution)
                            oError = ReadWmiValue(oCurrentObject, @"CurrentHorizontalResolution", typeof(int), ref oValueErrorCheck);
                            if (oError.Success)
                            {
                                l_pdisplayType.displayHorzRes = (int)oValueErrorCheck;
                            }
                            oError.Reset();

                            // display VertRes (CurrentVerticalResolution)
                            oError = ReadWmiValue(oCurrentObject, @"CurrentVerticalResolution", typeof(int), ref oValueErrorCheck);
                            if (oError.Success)
                            {
                                l_pdisplayType.displayVertRes = (int)oValueErrorCheck;
                            }
                            oError.Reset();

                            //displayMemory - Ram
                            oError = ReadWmiValue(oCurrentObject, @"AdapterRAM", typeof(int), ref oValueErrorCheck);
                            if (oError.Success)
                            {
                                // AdapterRAM also comes back as uint and is narrowed to int by
                                // ReadWmiValue before this cast.
                                l_pdisplayType.displayMemory = (int)oValueErrorCheck;
                            }
                            oError.Reset();

                            //displayTechnology
                            l_pdisplayType.displayTechnology = "Raster Display";
                        }
                    }

                }
                // bQuerySucceeded is cleared only in the searcher-null branch, so the registry is
                // read even when no controller was enumerated.
                if (bQuerySucceeded)
                {
                    using (oRegistryKey = Registry.LocalMachine.OpenSubKey(DISPLAY_REGISTRY_PATH))
                    {
                        // A missing key sets the returned error even though the WMI fields may
                        // already be filled in.
                        if (oRegistryKey == null)
                        {
                            oError.SetError(0, string.Format("Failed to open registry Key {0}", DISPLAY_REGISTRY_PATH));
                            UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                        }
                        else
                        {
                            // display BIOS version
                            oValueErrorCheck = oRegistryKey.GetValue(@"VideoBiosVersion");
                            // GetValue returns a string for a single-string value, a string[] for
                            // a multi-string value, and null when the value is absent.
                            if (oValueErrorCheck is string)
                            {
                                l_pdisplayType.displayBIOSVersion = oValueErrorCheck.ToString();
                            }

                            else if (oValueErrorCheck is string[])
                            {
                                // Multi-string parts are joined with spaces and trimmed, so {"Ver
                                // 1.0", "Build 2"} becomes "Ver 1.0 Build 2".
                                l_pdisplayType.displayBIOSVersion = String.Join(" ", (string[])oValueErrorCheck).Trim();
                            }
                            else
                            {
                                // An absent value, or one of any other type, is stored as an empty
                                // string.
                                l_pdisplayType.displayBIOSVersion = string.Empty;
                            }
                        }
                    }
                }

            }
            catch (Exception oException)
            {
                oError.SetError(oException);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// read wmi value and checking its validity
        /// </summary>
        /// <param name="l_pCurrentObject">current ManagementObject</param>
        /// <param name="a_szKeyName">key name</param>
        /// <param name="a_ValueType">Value to receive</param>
        /// <param name="Value">param that we update</param>
        /// <returns>errorObject</returns>
        protected Error ReadWmiValue(ManagementObject l_pCurrentObject, string a_szKeyName, System.Type a_ValueType, ref object Value)
        {
            // Value is assigned in only two cases: an exact type match, or a requested int that
            // arrived as uint. In every other case it keeps whatever the caller passed in. A name
            // the object does not have makes the indexer throw, and the catch reports it.
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            object oValueErrorCheck = null;
            try
            {
                oError = new Error();
                oValueErrorCheck = l_pCurrentObject[a_szKeyName];

                // the key has no value in the WMI object
                if (oValueErrorCheck == null)
                {
                    // A property that exists but holds null is reported as an error and leaves
                    // Value unchanged.
                    oError.SetError(0, string.Format("Error: Can not found The Key {0} in the WMI object Win32_VideoController", a_szKeyName));
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                }
                // the type macth the value received 
                else if (a_ValueType == oValueErrorCheck.GetType())
                {
                    Value = oValueErrorCheck;
                }
                // specific case - the value type is int but its receive an unit - need to cast to int
                else if (a_ValueType == typeof(int) && oValueErrorCheck is uint)
                {
                    // Double cast unboxes the uint, then converts it, so a uint 1024 becomes int
                    // 1024.
                    Value = (int)(uint)oValueErrorCheck;
                }
            }
            catch (System.Exception oException)
            {
                oError.SetError(oException);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }


        /// <summary>
        /// Cleans control chars from Inventory display object
        /// </summary>
        /// <param name="a_pInventoryDisplay">Inventory display object</param>
        /// <returns>Error object</returns>
        public Error CleanControlCharsFromData(displayType a_pInventoryDisplay)
        {
            // A null object is not an error: it is logged at info level and success is returned.
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;

            try
            {
                oError = new Error();
                if (a_pInventoryDisplay == null)
                {
                    UnmanagedInterface.Log4cplus.INFO_LogMessage(string.Format("The Display object is empty, no control chars to clean"));
                }
                else
                {
                    oError = XmlHelper.FixInventorySectionStrings<displayType>(a_pInventoryDisplay);
                    if (!oError.Success)
                    {
                        // A failure from XmlHelper is logged and reset, so the returned Error
                        // reflects only exceptions thrown here.
                        UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Failed in Iterative Check For Control Characters in {0}", a_pInventoryDisplay.GetType().ToString()));
                        oError.Reset();
                    }
                }
            }
            catch (System.Exception oException)
            {
                oError.SetError(oException);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        #endregion Methods
    }
}
