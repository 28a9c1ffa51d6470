/*
 * Shared helper routines for the agent's handlers, each returning true or false and passing
 * results back through ref or out parameters, with exceptions caught and logged rather than
 * rethrown. Most device work follows one path: the DeviceManager instance from CSingleton is asked
 * for a named device, and the device's StatusChanged is called with an event ID and a ref object
 * that carries the request in and the device's answer back out. Other groups cover boot-time
 * lookup with three fallback sources, XML serialize and deserialize round trips, and blanking of
 * strings that contain control characters. That blanking is applied to reflected fields, string
 * arrays, and XML text and attributes. The rest covers version comparison, patch-management time
 * values in the agent configuration, zip extraction, device re-initialisation, a test request to a
 * new server, and activity-log notifications.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Collections.Generic;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers
{
    /// <summary>
    /// Declares no fields, so an instance carries no state; several methods below create a fresh
    /// HandlerHelper and call through it instead of using this instance.
    /// </summary>
    public class HandlerHelper
    {
        /// <summary>
        /// Rewrites a message whose parameters are marked by delimiter strings into a .NET
        /// composite format string. Each delimiter becomes a numbered placeholder, and ParamNumber
        /// receives how many placeholders were made. Example: "User %s logged %s" with the
        /// delimiter "%s" splits into "User ", " logged " and "", which gives "User {0} logged {1}"
        /// with ParamNumber 2.
        /// </summary>
        public bool ConverMsgAnsiToNetStrings(ref string AdministratorMsgin, ref string DotNetMsgFormat, string[] AnsiiStringtDelimiter, ref int ParamNumber)
        {
            bool bRetStatus = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                DotNetMsgFormat = string.Empty;
                // StringSplitOptions.None keeps empty pieces, so a delimiter at the very end or
                // two delimiters in a row still produce one placeholder each; removing empty
                // entries would shift the numbering.
                string[] szMsgTestSplitted = AdministratorMsgin.Split(AnsiiStringtDelimiter, System.StringSplitOptions.None); 

                // n pieces mean n - 1 delimiters were found; a message with no delimiter yields 0
                // and is copied unchanged.
                ParamNumber = szMsgTestSplitted.Length - 1;
                DotNetMsgFormat = DotNetMsgFormat + szMsgTestSplitted[0];

                for (int i = 1; i < szMsgTestSplitted.Length; i++)
                {
                    // The numbering is i - 1 because the first piece is text before any delimiter,
                    // so the first placeholder is {0} and sits between piece 0 and piece 1.
                    DotNetMsgFormat = DotNetMsgFormat + String.Format("{0}{1}{2}", "{", i - 1, "}");
                    DotNetMsgFormat = DotNetMsgFormat + szMsgTestSplitted[i];
                }

                if (!bRetStatus)
                {
                    bRetStatus = false;
                }
            }
            catch (Exception ex)
            {
                string szLogMessage = string.Format("Exception: Occurred error Code {0}, System Description {1}",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLogMessage);
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        protected bool InvokeReportSession(DeviceInfoClass a_pReportSessionDevice, ref object pData)
        {
            bool bRetStatus = true;
            object pReturnValue = null;
            string szTargetDomainAndUserName = null;
            string szSessionID = null;
            // This cast runs before the try block, so a pData of another type throws
            // InvalidCastException out of this method instead of returning false.
            Dictionary<string, string> DataToReturn = (Dictionary<string, string>)pData;

            DeviceManagerReportSessionInternal pReportSessionData = null;
            bodyTypeSessionsSession[] pArrayOfRelevantSessions = null; 
            int i_position = 0;

              eSAEnumerationsError resutlOfQuery = eSAEnumerationsError.SAHW_NO_ERR;
              
              string szLocalStatusString = null;
              Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                // The key is the enum member's name produced by Enum.GetName, so renaming
                // DomainName in eBroadCastServerKeys changes the key that is looked up; a missing
                // key throws KeyNotFoundException, which is caught and returned as false.
                szTargetDomainAndUserName = DataToReturn[Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.DomainName)];
                pReportSessionData = new DeviceManagerReportSessionInternal();
                szLocalStatusString = string.Format("Info: Need to find the session id of the user name {0}", szTargetDomainAndUserName);
                Log4cplus.INFO_LogMessage(szLocalStatusString);
                i_position = szTargetDomainAndUserName.IndexOf('\\');

                if (i_position != -1)
                {
                    pReportSessionData.m_DomainName = szTargetDomainAndUserName.Substring(0, i_position);
                    pReportSessionData.m_UserName = szTargetDomainAndUserName.Substring(i_position + 1);
                }
                else
                {
                    szLocalStatusString = string.Format("Error: Invalid Parameters, FenbeRex Server did not send the target domain name to the user, aboard command");
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                    goto Exit;
                }

                // The request object is boxed into pReturnValue because StatusChanged takes the
                // same ref object for input and output; the device is expected to replace it with
                // a bodyTypeSessionsSession array.
                pReturnValue = pReportSessionData;
                a_pReportSessionDevice.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_QUERY_SESSION_ID, ref pReturnValue);

                if (resutlOfQuery != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    szLocalStatusString = string.Format("Error: Failed to  in query session id by user name: {0}\\{1}", pReportSessionData.m_DomainName, pReportSessionData.m_UserName);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                    goto Exit;
                }

                // If the device leaves another type in pReturnValue the cast throws, and an empty
                // array throws at index 0; both land in the catch and return false.
                pArrayOfRelevantSessions = (bodyTypeSessionsSession[])pReturnValue;
                szSessionID = pArrayOfRelevantSessions[0].sessionid;
                szLocalStatusString = string.Format("Info: The session id of the user: {0}\\{1} is: {2}", pReportSessionData.m_DomainName, pReportSessionData.m_UserName, szSessionID);
                Log4cplus.INFO_LogMessage(szLocalStatusString);
                // Dictionary.Add throws when "SESSION_ID" is already present, so calling this
                // twice with the same dictionary fails the second time through the catch.
                DataToReturn.Add("SESSION_ID", szSessionID);
            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Looks up the "ReportSessions" device and hands it, together with pData, to
        /// InvokeReportSession. The result arrives as a "SESSION_ID" entry in the dictionary that
        /// pData refers to, and false means either the device lookup or the session query failed.
        /// </summary>
        public bool GetUserSessionID(object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;

            DeviceManager devManager = null;
            DeviceInfoClass devReportSession = null;
            HandlerHelper helper = null;
            eSAEnumerationsError resutlOfFindDevice = eSAEnumerationsError.SAHW_NO_ERR;

            string szLocalStatusString = null;

            try
            {
                helper = new HandlerHelper();

                // The same CSingleton<DeviceManager>.CreateInstance call is used by every device
                // lookup in this class.
                devManager = CSingleton<DeviceManager>.CreateInstance();
                resutlOfFindDevice = devManager.FindDeviceInfo("ReportSessions", out devReportSession);

                if (resutlOfFindDevice != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    szLocalStatusString = string.Format("Error: Failed to find device {0} Error {1},", "ReportSessions", Enum.GetName(typeof(eSAEnumerationsError), resutlOfFindDevice));
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                }
                else if (!helper.InvokeReportSession(devReportSession, ref pData))
                {
                    szLocalStatusString = string.Format("Error: Failed to find session id");
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                }
            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        public bool GetLogInUserNameBySessionID(UInt32 a_SessionID, ref string a_szTargetDomainAndUserName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;

            DeviceManager             Manager                                  = null;
            DeviceInfoClass           Device                                    = null;
            eSAEnumerationsError      Error                           = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceManagerReportSessionInternal m_SessionInfo                   = null;
            bodyTypeSessions          Sessions                        = null;
            object                    pSessions                       = null;

            Manager = CSingleton<DeviceManager>.CreateInstance();
            Error = Manager.FindDeviceInfo("ReportSessions", out Device);

            if (Error != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Can not find device {0} Error {1},", "ReportSessions", Enum.GetName(typeof(eSAEnumerationsError), Error)));
                bRetStatus = false;
            }
            else
            {
                m_SessionInfo           = new DeviceManagerReportSessionInternal();
                // The unsigned id is cast to int, so values above int.MaxValue wrap to negative
                // numbers unless the build enables checked arithmetic.
                m_SessionInfo.m_SessionID = (int)a_SessionID;
                m_SessionInfo.m_UserName = null;
                m_SessionInfo.m_DomainName = null;
                pSessions               = m_SessionInfo;

                // SAHW_QUERY_USER_NAME_BY_SESSION_ID reads the session id from the
                // DeviceManagerReportSessionInternal in pSessions and writes a bodyTypeSessions
                // back into the same ref variable.
                Device.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_QUERY_USER_NAME_BY_SESSION_ID, ref pSessions);

                // This is a direct cast, so a null result passes through to the check below, while
                // a non-null object of another type throws InvalidCastException.
                Sessions                = (bodyTypeSessions)pSessions;

                if (Sessions == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to find Login user name to Session id: {0}", a_SessionID));
                    bRetStatus = false;
                }
                else if (string.IsNullOrEmpty(Sessions.session[0].domain))
                {
                    a_szTargetDomainAndUserName = Sessions.session[0].userName;
                }
                else
                {
                    a_szTargetDomainAndUserName = string.Format("{0}\\{1}", Sessions.session[0].domain, Sessions.session[0].userName);

                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }


        /// <summary>
        /// Tries three sources in a fixed order (performance counter, then WMI, then workstation
        /// network statistics) and stops at the first one that yields a non-empty string. The
        /// format string receives seven Int32 arguments in this order: {0} year, {1} month, {2}
        /// day, {3} hour, {4} minute, {5} second and {6} millisecond.
        /// </summary>
        public bool GetLastBootTime(string a_szFormatString, ref string a_pBootTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            string szLocalStatus = null;

            a_pBootTime = string.Empty;

            try
            {

                // A true return alone is not enough: the counter method returns true with an empty
                // string when the "System" category is missing, and that case must fall through to
                // WMI.
                bRetStatus = GetLastBootTimeUsingPerformanceCounter(a_szFormatString, ref a_pBootTime);
                if (bRetStatus)
                {
                    if (!string.IsNullOrEmpty(a_pBootTime))
                    {
                        szLocalStatus = string.Format("Info: Get last boot time using performance counter - {0}", a_pBootTime);
                        Log4cplus.INFO_LogMessage(szLocalStatus);
                        bRetStatus = true;
                        goto Exit;
                    }
                }

                szLocalStatus = string.Format("Error: Failed to get last boot time using performance counter");
                Log4cplus.ERROR_LogMessage(szLocalStatus);
                // The WMI method can also return true with an empty string when no row carries
                // LastBootUpTime, so the emptiness check is repeated here.
                bRetStatus = GetLastBootTimeUsingWMI(a_szFormatString, ref a_pBootTime);
                if (bRetStatus)
                {
                    if (!string.IsNullOrEmpty(a_pBootTime))
                    {
                        szLocalStatus = string.Format("Info: Get last boot time using wmi - {0}", a_pBootTime);
                        Log4cplus.INFO_LogMessage(szLocalStatus);
                        bRetStatus = true;
                        goto Exit;
                    }
                }

                szLocalStatus = string.Format("Error: Failed to get last boot time using wmi");
                Log4cplus.ERROR_LogMessage(szLocalStatus);
                // For the last source the decision rests on whether a string came back; the
                // assignment inside the condition replaces the returned status with that test.
                bRetStatus = GetLastBootTimeUsingNetStatistics(a_szFormatString, ref a_pBootTime);
                if (bRetStatus = !string.IsNullOrEmpty(a_pBootTime))
                {
                    szLocalStatus = string.Format("Info: get last boot time using net statistics - {0}", a_pBootTime);
                    Log4cplus.INFO_LogMessage(szLocalStatus);
                    bRetStatus = true;
                    goto Exit;
                }

                szLocalStatus = string.Format("Error: Failed to get last boot time using net statistics");
                Log4cplus.ERROR_LogMessage(szLocalStatus);

                // All three sources came back empty, so the caller gets false and an empty
                // a_pBootTime.
                bRetStatus = false;

            }
            catch (Exception ex)
            {
                szLocalStatus = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatus);
                bRetStatus = false;
            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }


        /// <summary>
        /// Derives the boot time as the current local time minus the "System Up Time" counter of
        /// the "System" performance category. Returns true with an empty string when that category
        /// does not exist, and false with an empty string when an exception occurs.
        /// </summary>
        protected bool GetLastBootTimeUsingPerformanceCounter(string a_szFormatString, ref string a_pBootTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            TimeSpan tsUpTime = TimeSpan.MinValue;
            PerformanceCounter pcUpTime = null;
            DateTime dtBootTime = DateTime.MinValue;
            a_pBootTime = string.Empty; 
            string szLocalStatusString = null;

            try
            {

                if (PerformanceCounterCategory.Exists("System"))
                {
                    pcUpTime = new PerformanceCounter("System",
                                           "System Up Time");
                    // The first sample is taken and discarded because NextValue computes its
                    // result from two samples for counters that need them; the second call gives
                    // the usable value.
                    pcUpTime.NextValue();

                    // The counter value is seconds of uptime. Example: 3600.5 gives a TimeSpan of
                    // one hour and half a second, which is then subtracted as ticks from
                    // DateTime.Now.
                    tsUpTime = TimeSpan.FromSeconds(pcUpTime.NextValue());
                    dtBootTime = DateTime.Now;
                    dtBootTime = dtBootTime.AddTicks(-1 * tsUpTime.Ticks);

                    // The values are cast to Int32 so that numeric format specifiers in the
                    // caller's format string, such as D2, apply to them.
                    a_pBootTime = string.Format(a_szFormatString, (Int32)dtBootTime.Year, (Int32)dtBootTime.Month, (Int32)dtBootTime.Day, (Int32)dtBootTime.Hour, (Int32)dtBootTime.Minute, (Int32)dtBootTime.Second, (Int32)dtBootTime.Millisecond);
                }

            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
                a_pBootTime = string.Empty; 

            }
        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;

        }

        /// <summary>
        /// Reads LastBootUpTime from the Win32_OperatingSystem WMI class. The value is a CIM
        /// datetime string, which ManagementDateTimeConverter turns into a local DateTime before it
        /// is formatted like the other sources.
        /// </summary>
        protected bool GetLastBootTimeUsingWMI(string a_szFormatString, ref string a_pBootTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            a_pBootTime = string.Empty;
            System.Management.SelectQuery sqWMIQuerySelectMyComputerOperatingSystem = null;
            System.Management.ManagementObjectSearcher moSearchq = null;
            System.Management.ManagementObjectCollection moResultSearches = null;
            DateTime dtBootTime = DateTime.MinValue;
            string szTempDateTimeString = null;

            string szLocalStatusString = null;
            
            try
            {

                sqWMIQuerySelectMyComputerOperatingSystem = new System.Management.SelectQuery("SELECT LastBootUpTime FROM Win32_OperatingSystem");
                // The searcher is disposed by the using block; the collection returned by Get is
                // only enumerated inside it.
                using (moSearchq = new System.Management.ManagementObjectSearcher(sqWMIQuerySelectMyComputerOperatingSystem))
                {
                    moResultSearches = moSearchq.Get();

                    foreach (System.Management.ManagementObject mbItr in moResultSearches)
                    {
                        // Rows without the property, or with a null value, are skipped, so the
                        // loop can end without a result and the method then returns true with an
                        // empty string.
                        if (mbItr.Properties["LastBootUpTime"] != null)
                        {
                            if (mbItr.Properties["LastBootUpTime"].Value != null)
                            {
                                szTempDateTimeString = mbItr.Properties["LastBootUpTime"].Value.ToString();
                                // bRetStatus briefly holds the emptiness test; a non-empty value
                                // is converted and sets the status back to true.
                                bRetStatus = string.IsNullOrEmpty(szTempDateTimeString);
                                if (!bRetStatus)
                                {
                                    dtBootTime = System.Management.ManagementDateTimeConverter.ToDateTime(szTempDateTimeString);
                                    a_pBootTime = string.Format(a_szFormatString, (Int32)dtBootTime.Year, (Int32)dtBootTime.Month, (Int32)dtBootTime.Day, (Int32)dtBootTime.Hour, (Int32)dtBootTime.Minute, (Int32)dtBootTime.Second, (Int32)dtBootTime.Millisecond);
                                    bRetStatus = true;
                                    // Stops at the first row that produced a value;
                                    // Win32_OperatingSystem normally has one row for the running
                                    // system.
                                    break;
                                }
                            }
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                a_pBootTime = string.Empty;
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Uses NetStatisticsGet for the "LanmanWorkstation" service at level 0.
        /// StatisticsStartTime in the returned STAT_WORKSTATION_0 is the time the workstation
        /// service started collecting statistics, and this method uses it as the boot time.
        /// </summary>
        protected bool GetLastBootTimeUsingNetStatistics(string a_szFormatString, ref string a_pBootTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            DateTime dtBootTime = DateTime.MinValue;
            a_pBootTime = string.Empty;   
            IntPtr pINfo = IntPtr.Zero;
            STAT_WORKSTATION_0 SInfo;
            Int32 iRet = 0;

            string szLocalStatusString = null;

            try
            {

                // A null server name asks for statistics of the local computer; on success the API
                // allocates the buffer and stores its address in pINfo.
                iRet = ExternCalls.NetStatisticsGet(null, "LanmanWorkstation", 0, 0, ref pINfo);

                // A non-zero return is a system error code, which is logged as it is; pINfo is not
                // read in that case.
                if (iRet != 0)
                {
                    szLocalStatusString = string.Format("Error: Failed get Net Statistics API, System Error {0}", iRet);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    a_pBootTime = string.Empty;
                    bRetStatus = false;
                    goto Exit;
                }

                SInfo = (STAT_WORKSTATION_0)Marshal.PtrToStructure(pINfo, typeof(STAT_WORKSTATION_0));
                // StatisticsStartTime is a FILETIME (100-nanosecond intervals since 1601 UTC);
                // DateTime.FromFileTime converts it to local time.
                dtBootTime = DateTime.FromFileTime(SInfo.StatisticsStartTime);
                a_pBootTime = string.Format(a_szFormatString, (Int32)dtBootTime.Year, (Int32)dtBootTime.Month, (Int32)dtBootTime.Day, (Int32)dtBootTime.Hour, (Int32)dtBootTime.Minute, (Int32)dtBootTime.Second, (Int32)dtBootTime.Millisecond);

            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
                a_pBootTime = string.Empty;
            }
            finally
            {
                // The buffer is released with NetApiBufferFree because the API allocated it; the
                // finally block also runs when the error branch leaves the try through goto.
                if (pINfo != IntPtr.Zero)
                {
                    ExternCalls.NetApiBufferFree(pINfo);
                }
            }
        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;

        }


        /// <summary>
        /// Reports whether the OS product type is VER_NT_WORKSTATION, so server and
        /// domain-controller editions give false. a_bIsWorkStation stays false whenever the return
        /// value is false.
        /// </summary>
        public bool IsWorkStation(ref bool a_bIsWorkStation)
        {
            bool bRetStatus = true;
            string szLocalFormatString = string.Empty;  
            string szLocalLogstring = string.Empty;  

            a_bIsWorkStation = false; 
            
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                ExternalCallWinInternals.OSVERSIONINFOEX osVersionInformation = new ExternalCallWinInternals.OSVERSIONINFOEX();

                // GetVersionEx reads dwOSVersionInfoSize to tell which structure it was given;
                // without the size of the EX structure the call fails or leaves wProductType
                // unfilled.
                osVersionInformation.dwOSVersionInfoSize = (UInt32)Marshal.SizeOf(osVersionInformation);

                bRetStatus = ExternalCallWinInternals.GetVersionEx(ref osVersionInformation);

                if (!bRetStatus)
                {
                    szLocalFormatString = string.Format("Error: Patch Management, Failed in GetVersionEx");
                    Log4cplus.ERROR_LogMessage(szLocalFormatString);
                    goto Exit; 
                }

                if (ExternalCallWinInternals.VER_NT_WORKSTATION == osVersionInformation.wProductType)
                {
                    a_bIsWorkStation = true;
                }

                szLocalLogstring = string.Format("info: Patch Management, this asset type retrieved information,ProductType = {0} is workstation {1}", osVersionInformation.wProductType.ToString(), a_bIsWorkStation);
                Log4cplus.INFO_LogMessage(szLocalLogstring);

            }
            catch (Exception ex)
            {
                string szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }


        /// <summary>
        /// Serializes an object with XmlSerializer into UTF-16 text: indented, each attribute on
        /// its own line, no XML declaration, and newlines written as character entities. Used alone
        /// for readable output, and together with ConvertStringToObjectSchema to round-trip
        /// objects.
        /// </summary>
        public bool ConvertSchemaToXmlString<T>(T pSchemaObj, ref string pXmlString)
        {
            bool bRetStatus = true;
            byte[] tempXmlStream = null;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                XmlSerializer x = new XmlSerializer(typeof(T));

                MemoryStream memoryStream = null;


                XmlWriterSettings settings = new XmlWriterSettings();

                // The writer encodes as UTF-16 and the bytes are decoded with Encoding.Unicode at
                // the end; changing one without the other garbles the result.
                settings.Encoding = System.Text.Encoding.Unicode;
                // Entitize writes newline characters inside text and attribute values as character
                // references, so a normalizing reader gets them back unchanged.
                settings.NewLineHandling = NewLineHandling.Entitize;
                settings.Indent = true;
                settings.NewLineOnAttributes = true;
                // With no declaration the text names no encoding, which lets
                // ConvertStringToObjectSchema re-encode it as UTF-8 and parse it without a
                // mismatch.
                settings.OmitXmlDeclaration = true;
                
                XmlWriter w = null;

                using (memoryStream = new MemoryStream())
                {
                    using (w = XmlWriter.Create(memoryStream, settings))
                    {
                        x.Serialize(w, pSchemaObj);
                        memoryStream.Position = 0;
                        // ToArray copies the whole buffer regardless of Position, so the Position
                        // reset above does not affect what is captured.
                        tempXmlStream = memoryStream.ToArray();
                    }
                }
                
                pXmlString = Encoding.Unicode.GetString(tempXmlStream);
            }
            catch (Exception ex)
            {
                string szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1} )",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                // XmlSerializer reports most failures as an InvalidOperationException whose inner
                // exception names the offending member or value, so the inner message is added to
                // the log.
                if (ex.InnerException != null) 
                {
                   szLocalStatusString += string.Format("\r\nInner Exception: {0}", ex.InnerException.Message);
                }
                
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Parses XML text into an object of type T. poSchemaObj must be a string; it is encoded as
        /// UTF-8 bytes and read with comments and insignificant whitespace ignored. pRetObj is left
        /// untouched when the cast, the encoding or the deserialization throws, and the method then
        /// returns false.
        /// </summary>
        public bool ConvertStringToObjectSchema<T>(Object poSchemaObj, ref T pRetObj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            XmlReader r = null;
            XmlReaderSettings rSettings = null;
            MemoryStream memoryStream = null;

            string myXmlString = null;

            byte[] MyEncodedString = null;

            try
            {
                myXmlString = (string)poSchemaObj;
                // A null string makes GetBytes throw ArgumentNullException, which ends in the
                // catch with a false result.
                MyEncodedString = System.Text.Encoding.UTF8.GetBytes(myXmlString);
          
                rSettings = new XmlReaderSettings();
                rSettings.IgnoreComments = true;
                rSettings.IgnoreWhitespace = true;


                XmlSerializer x = new XmlSerializer(typeof(T));

                using (memoryStream = new MemoryStream(MyEncodedString))
                {
                    using (r = XmlReader.Create(memoryStream, rSettings))
                    {
                        pRetObj = (T)x.Deserialize(r);
                    }
                }
                
            }
            catch (Exception ex)
            {
                string szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }


        /// <summary>
        /// Parses agent XML into T and serializes it again to produce readable, indented text for
        /// logging. pPatchManagementXmlOperation keeps the parsed object even when the second step
        /// fails, and szFormattedString is only set when both steps succeed.
        /// </summary>
        public bool ConvertXmlStrToSchemaAndSchemaToXmlStr<T> (ref T pPatchManagementXmlOperation, Object pAgentData, ref string szFormattedString)
        {
            bool bRetStatus = true;
            string szLocalStatus = string.Empty;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                string szTempFormattedString = string.Empty;

                HandlerHelper Helper = new HandlerHelper();
                bRetStatus = Helper.ConvertStringToObjectSchema<T>(pAgentData, ref pPatchManagementXmlOperation);
                if (!bRetStatus)
                {
                    szLocalStatus = string.Format("Error: Failed in ConvertStringToObjectSchema");
                    Log4cplus.ERROR_LogMessage(szLocalStatus);
                    goto Exit;
                }

                bRetStatus = Helper.ConvertSchemaToXmlString<T>(pPatchManagementXmlOperation, ref szTempFormattedString);
                if (!bRetStatus)
                {
                    szLocalStatus = string.Format("Error: Failed in ConvertSchemaToXmlString");
                    Log4cplus.ERROR_LogMessage(szLocalStatus);
                    goto Exit;
                }

                // The text starts with the runtime type of the parsed object, followed by the
                // indented XML on a new line.
                szFormattedString = string.Format("Info: Schema Type: {0}  Schema Buffer: \r\n{1}", pPatchManagementXmlOperation.GetType(), szTempFormattedString);

            }
            catch (Exception ex)
            {
                string szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Makes a deep copy by serializing the source to XML and deserializing it into
        /// pObjectTarget. Only what XmlSerializer handles is copied (public read/write fields and
        /// properties), so private state and members marked XmlIgnore do not reach the copy.
        /// </summary>
        public bool DuplicateRebootSettingObjectUsingXML <T>(T pObjectSource, ref T pObjectTarget)
        {
            bool bRetStatus = true;
            string szLocalStatusString = string.Empty;
            string szTempXmlString = string.Empty;

            try
            {

                Log4cplus.DEBUG_LogMessage("Enter");
                HandlerHelper Helper = new HandlerHelper();

                bRetStatus = Helper.ConvertSchemaToXmlString<T>(pObjectSource, ref szTempXmlString);
                if (!bRetStatus)
                {
                    szLocalStatusString = string.Format("Error: Failed in ConvertSchemaToXmlString, setPatchRebootSetting");
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    goto Exit;
                }

                // The string is boxed as object because ConvertStringToObjectSchema takes an
                // object and casts it back to string.
                object pXmlObj = szTempXmlString;

                bRetStatus = Helper.ConvertStringToObjectSchema<T>(pXmlObj, ref pObjectTarget);
                if (!bRetStatus)
                {
                    szLocalStatusString = string.Format("Error: Failed in ConvertStringToObjectSchema, setPatchRebootSetting");
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    goto Exit;
                }

            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Sets a_HasControlChars when any character satisfies Char.IsControl, meaning U+0000 to
        /// U+001F and U+007F to U+009F, which includes tab, carriage return and line feed. The
        /// return value reports only whether an exception occurred. Example: "A\tB" is flagged at
        /// index 1.
        /// </summary>
        public bool IsStringIncludeControlChars(string a_szInputString, ref bool a_HasControlChars)
        {
            bool bRetStatus = true;
            a_HasControlChars = false;
        
            try
            {
                // Null and empty input count as clean; the return value is true and the flag stays
                // false.
                bRetStatus = string.IsNullOrEmpty(a_szInputString);
                if (bRetStatus)
                {
                    a_HasControlChars = false;
                    bRetStatus = true;
                    goto Exit;
                }

                bRetStatus = true;
                // bRetStatus is reused for each character's test and set back to true after each
                // clean character, so the final status is true whenever no exception occurred.
                for (int i = 0; i < a_szInputString.Length; i++)
                {
                    bRetStatus = Char.IsControl(a_szInputString[i]);
                    if (bRetStatus)
                    {
                        a_HasControlChars = true;
                        break;
                    }
                    bRetStatus = true;
                }
                
            }
            catch (Exception ex)
            {
                string szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Uses the ref string as its output. When a control character is found, the string is
        /// replaced by an empty string and a_bDetectControlChars is set, and the method still
        /// returns true. Callers that keep the value must use the string as it is after the call,
        /// not their own copy.
        /// </summary>
        public bool VerifyStringNotIncludeControlChars(ref string a_szInputStringToVerify, ref bool a_bDetectControlChars)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            string szLocalStatusString = null;
            string szDebugStatusString = null;

            try
            {
                // The flag is cleared first so a value left over from a caller's earlier call
                // cannot leak into this result.
                a_bDetectControlChars = false;

                bRetStatus = string.IsNullOrEmpty(a_szInputStringToVerify);
                if (bRetStatus)
                {
                    szDebugStatusString = string.Format("Debug: The input string is null or empty");
                    Log4cplus.DEBUG_LogMessage(szDebugStatusString );
                    bRetStatus = true;
                    goto Exit;
                }

                // IsStringIncludeControlChars returns false only from its catch; in that case the
                // string is emptied as well, since it could not be checked.
                bRetStatus = IsStringIncludeControlChars(a_szInputStringToVerify, ref a_bDetectControlChars);
                if (!bRetStatus)
                {
                    szLocalStatusString = string.Format("Error: Failed to check if string include control chars: {0}, Set the value to empty string", a_szInputStringToVerify);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    a_szInputStringToVerify = string.Empty;
                    bRetStatus = true;
                }

                if (!a_bDetectControlChars)
                {
                    szDebugStatusString = string.Format("Debug: The string is not include control chars: {0}", a_szInputStringToVerify);
                    Log4cplus.DEBUG_LogMessage(szDebugStatusString);
                    bRetStatus = true;
                }
                else
                {
                    // The whole value is dropped rather than only the control characters being
                    // removed, so any text next to a control character is lost too.
                    a_szInputStringToVerify = string.Empty;
                }
            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception Occurred System error  {0}, System Description {1}",
                                                                                     Marshal.GetLastWin32Error(),
                                                                                    ex.Message);

                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;

            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }
        
        /// <summary>
        /// Writes each UTF-16 code unit as upper-case hex with at least two digits, separated by
        /// "-". Example: "A\n" becomes "41-0A", and U+20AC becomes "20AC" because X2 sets a minimum
        /// width, not a maximum. Empty input gives ""; null input throws inside the try, returns
        /// false and leaves a_szHexString unchanged.
        /// </summary>
        public bool CovertStringToHexString(string a_szInputString, ref string a_szHexString)

        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            string szLocalStatusString = null;
            StringBuilder szHex = null;
            char myChar;
            int i = 0;

            try
            {
                szHex = new StringBuilder(); 

                for (int f =  0 ;f< a_szInputString.Length; f++)
                {
                    myChar = a_szInputString[f];
                    i = myChar;
                    szHex.AppendFormat("{0:X2}", i);
                    // The separator is added after every code unit but the last, so there is no
                    // trailing "-".
                    if (f < a_szInputString.Length - 1)
                    {
                        szHex.Append("-");

                    }
                }
                a_szHexString = szHex.ToString();
            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception Occurred System error  {0}, System Description {1}",
                                                                                     Marshal.GetLastWin32Error(),
                                                                                    ex.Message);

                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }


        /// <summary>
        /// Asks the "ReportSessions" device for all sessions and returns the id of the first one
        /// whose status reads "active" in any letter case. With no active session the result is
        /// true and the id stays -1.
        /// </summary>
        public bool GetActiveSessionID(ref int a_iActiveSessionID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            DeviceManager DevManager = null;
            DeviceInfoClass Device = null;
            eSAEnumerationsError DevRetVal = eSAEnumerationsError.SAHW_NO_ERR;
            messageType OutputMessage = null;
            bodyTypeSessions Sessions = null;
            object pData = null;
            a_iActiveSessionID = -1;

            string szLocalStatusString = null; 

            try
            {
                DevManager = CSingleton<DeviceManager>.CreateInstance();
                DevRetVal = DevManager.FindDeviceInfo("ReportSessions", out Device);

                if (DevRetVal != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    szLocalStatusString = string.Format("Error: Failed to find device info {0} Error = {1}", "ReportSessions", Enum.GetName(typeof(eSAEnumerationsError), DevRetVal));
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                    goto Exit;
                }

                // pData goes in as null; SAHW_QUERY_SESSION is expected to replace it with a
                // messageType whose body.Item holds a bodyTypeSessions.
                Device.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_QUERY_SESSION, ref pData);

                if (pData == null)
                {
                    szLocalStatusString = string.Format("Error: Failed to run report sessions");
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                    goto Exit;
                }

                OutputMessage = (messageType)pData;
                Sessions = (bodyTypeSessions)OutputMessage.body.Item;

                foreach (bodyTypeSessionsSession session in Sessions.session)
                {
                    // Both sides are lower-cased, so "Active", "ACTIVE" and "active" all match; a
                    // null sessionstatus throws and ends in the catch.
                    if (!string.Equals(session.sessionstatus.ToLower(),"Active".ToLower()))
                    {
                        continue;
                    }

                    // int.TryParse sets the out value to 0 when it fails, so after a non-numeric
                    // id a_iActiveSessionID is 0, not -1.
                    bRetStatus = int.TryParse(session.sessionid, out a_iActiveSessionID);
                    if (bRetStatus)
                    {
                        break;
                    }

                    // The first active session decides the outcome: a non-numeric id ends the
                    // search with false, and later active sessions are not tried.
                    szLocalStatusString = string.Format("Error: The Sessions string is not number {0}", session.sessionid);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                    break;

                }
            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                                                                     Marshal.GetLastWin32Error(),
                                                                                    ex.Message);

                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;

            }

        Exit:
            Log4cplus.ERROR_LogMessage("Leave");
            return bRetStatus;
        }



        /// <summary>
        /// Compares dotted numeric versions part by part, looking at no more than
        /// a_iMaxVersionLength parts and no more parts than the new version has; the first unequal
        /// part decides. Example: current "1.2.3" and new "1.10.0" with limit 3 differ at part 1
        /// (10 &gt; 2), so an upgrade is needed. Current "2.0" against new "1.9" stops at part 0
        /// with no upgrade, and equal versions run through the loop and leave the flag false.
        /// </summary>
        public bool IfNeedToUpgrade(string a_szCurrentVersion, string  l_szNewVersion, int a_iMaxVersionLength, ref bool a_bIsNeedToUpgrade)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetStatus = true;
            string[] szCurrentVersionParts = null;
            string[] szNewVersionParts = null;
            string szNewVersionPart = null;
            a_bIsNeedToUpgrade = false;
            int i_NewVersionPart = 0;
            int i_CurrentVersionPart = 0;
            // A local copy is capped below, so the caller's limit is not changed.
            int xx_iMaxVersionLenth = a_iMaxVersionLength;

            string szLocalStatusString = null;
            try
            {
                  szCurrentVersionParts = a_szCurrentVersion.Split('.');
                  szNewVersionParts = l_szNewVersion.Split('.');

                  // When the new version has fewer parts than the limit, only its parts are
                  // compared, so extra trailing parts of the current version are ignored. Example:
                  // current "1.2.3", new "1.2", limit 3 compares two equal parts and reports no
                  // upgrade.
                  if (szNewVersionParts.Length < xx_iMaxVersionLenth)
                  {
                      xx_iMaxVersionLenth = szNewVersionParts.Length;
                  }

                  for (int i = 0; i < xx_iMaxVersionLenth; i++)
                  { 
                      szNewVersionPart = szNewVersionParts[i];

                      // The new version has a part the current version lacks, and all earlier
                      // parts were equal. Example: current "1.2", new "1.2.1", limit 4 reaches i =
                      // 2 here and asks for an upgrade.
                      if (i >= szCurrentVersionParts.Length)
                      {
                          a_bIsNeedToUpgrade = true;
                          break;

                      }

                      // The current part is parsed before the new part, so when both are invalid
                      // the current version is the one reported; either failure returns false with
                      // the flag false.
                      bRetStatus = int.TryParse(szCurrentVersionParts[i], out i_CurrentVersionPart);
                      if (!bRetStatus)
                      {
                          szLocalStatusString = string.Format("Error: Current agent version is invalid {0}", a_szCurrentVersion);
                          Log4cplus.ERROR_LogMessage(szLocalStatusString);
                          bRetStatus = false;
                          a_bIsNeedToUpgrade = false;
                          break;
                      }

                      bRetStatus = int.TryParse(szNewVersionPart, out i_NewVersionPart);
                      if (!bRetStatus)
                      {
                          szLocalStatusString = string.Format("Error: new agent version is invalid {0}", l_szNewVersion);
                          Log4cplus.ERROR_LogMessage(szLocalStatusString);
                          a_bIsNeedToUpgrade = false;
                          bRetStatus = false;
                          break;
                      }

                      if (i_NewVersionPart > i_CurrentVersionPart)
                      {
                          szLocalStatusString = string.Format("Info: The agent agent need to upgrade form {0} to {1}", a_szCurrentVersion, l_szNewVersion);
                          Log4cplus.ERROR_LogMessage(szLocalStatusString);
                          a_bIsNeedToUpgrade = true;
                          break; 
                      }

                      // Reached only when the new part is not greater, so any difference here
                      // means the new part is smaller and no upgrade is needed.
                      if (i_NewVersionPart != i_CurrentVersionPart)
                      {
                          szLocalStatusString = string.Format("Info: The agent agent not  need to upgrade form {0} to {1}", a_szCurrentVersion, l_szNewVersion);
                          Log4cplus.ERROR_LogMessage(szLocalStatusString);
                          a_bIsNeedToUpgrade = false;
                          break;
                      }
                  }      
            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }


        /// <summary>
        /// Generic form of the device calls in this class: finds a device by name and sends it
        /// a_eActionEventID through StatusChanged with a_pActionData as the in/out object. The
        /// return value covers only the lookup and exceptions; whatever the device reports comes
        /// back through a_pActionData.
        /// </summary>
        public bool InvokeActionOnDevice(string a_szDeviceName, eSAHWEventID a_eActionEventID, ref object a_pActionData)
        {
            bool bRetStatus = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            DeviceManager devManager = null;
            DeviceInfoClass device = null;
            eSAEnumerationsError resutlOfFindDevice = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                devManager = CSingleton<DeviceManager>.CreateInstance();
                resutlOfFindDevice = devManager.FindDeviceInfo(a_szDeviceName, out device);

                if (resutlOfFindDevice != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    string szLocalstring = string.Format("Error: Failed to find Device {0}, Errro string {1}", a_szDeviceName, Enum.GetName(typeof(eSAEnumerationsError), resutlOfFindDevice));
                    Log4cplus.ERROR_LogMessage(szLocalstring);
                    bRetStatus = false;
                }
                else if (device == null || device.m_pDevice == null)
                {
                    string szLocalstring = string.Format("Error: Failed to find Device {0},", a_szDeviceName);
                    Log4cplus.ERROR_LogMessage(szLocalstring);
                    bRetStatus = false;
                }
                else
                {
                    device.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, a_eActionEventID, ref a_pActionData);  
                }
            }
            catch (Exception ex)
            {
                string szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Changes a timer's due time and period through Timer.Change and reports its result. A
        /// TimeSpan of -1 ms (Timeout.InfiniteTimeSpan) turns off that part; other negative values,
        /// a null timer or a disposed timer throw, which is caught here and returned as false.
        /// </summary>
        public bool TimerChangeSetting(System.Threading.Timer TimerObj, TimeSpan tsDueTime, TimeSpan tsPeriod)
        {
            bool bRetStatus = true;
            try
            {

                Log4cplus.DEBUG_LogMessage("Enter");

                bRetStatus = TimerObj.Change(tsDueTime, tsPeriod);
                if(!bRetStatus)
                {
                    string szLocalStatusString = string.Format("Error: Patch Management, Failed in changing TimerObj");
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                }

            }
            catch (Exception ex)
            {
                string szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Reads a date and time from the named value in the "PatchManagementHandler" configuration
        /// section. a_bOperationTimeHasIndicated is true only when the value exists and parses. A
        /// missing or empty value returns true with the flag false, meaning the time is simply not
        /// set, while a read or parse failure returns false.
        /// </summary>
        public bool ReadTimeFormatFromConfiguration(ref bool a_bOperationTimeHasIndicated, string a_szRequiredConfigurationName, ref DateTime dtReadTimeField)
        {
            bool bRetStatus = true;
            string szLocalStatusString = string.Empty;
            string szLocalLogString = string.Empty;
            string szDebugString = string.Empty;
            AgentConfig pAgentConfig = null;
            ConfigurationHelper pConfigHelper = null;
            string szTimeFormatString = null;


            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                pConfigHelper = new ConfigurationHelper();

                bRetStatus = ConfigurationHelper.GetPropertiesValue(pAgentConfig, "PatchManagementHandler", a_szRequiredConfigurationName, ref szTimeFormatString).Success;
                if (!bRetStatus)
                {
                    szLocalStatusString = string.Format("Error: Patch Management, Failed in GetPropertiesValue for field {0}", a_szRequiredConfigurationName);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    a_bOperationTimeHasIndicated = false;
                    goto Exit;
                }

                // bRetStatus is true here exactly when the value is empty, and the early exit
                // keeps that true so the caller can tell "not set" from "failed".
                bRetStatus = string.IsNullOrEmpty(szTimeFormatString);
                if (bRetStatus)
                {
                    szDebugString = string.Format("Warn: Patch Management, Failed, The value accepted for field = {0} was null", a_szRequiredConfigurationName);
                    Log4cplus.WARN_LogMessage(szDebugString);
                    a_bOperationTimeHasIndicated = false;
                    goto Exit;
                }

                bRetStatus = true;


                // DateTime.TryParse uses the current culture and writes DateTime.MinValue into
                // dtReadTimeField when it fails. Values written by
                // SaveStartDateTimeOfCurrentOperation read back as long as the culture has not
                // changed in between.
                bRetStatus = DateTime.TryParse(szTimeFormatString, out dtReadTimeField);
                if (!bRetStatus)
                {
                    szLocalStatusString = string.Format("Error: Patch Management, Unable to parse = {0}",szTimeFormatString);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    a_bOperationTimeHasIndicated = false;
                    goto Exit;
                }

                a_bOperationTimeHasIndicated = true;
                szLocalLogString = String.Format("Info: Patch Management, The value of last operation time = \"{0}\", Xml element name \"{1}\"", szTimeFormatString, a_szRequiredConfigurationName);
                Log4cplus.INFO_LogMessage(szLocalLogString);

            }
            catch (Exception ex)
            {
                string szLocalStatusString2 = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString2);
                bRetStatus = false;
            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Writes a cycle start time into the "PatchManagementHandler" configuration section, under
        /// LastScheduleScanTime for scan operations or LastScheduleRemediateTime for remediation.
        /// ReadTimeFormatFromConfiguration reads these values back.
        /// </summary>
        public bool SaveStartDateTimeOfCurrentOperation(ePatchMgmtOperationType a_ePatchMgmtOperationType, DateTime dtCycleStartTime)
        {
            bool bRetStatus = true;
            string szLocalStatus = string.Empty;
            string szLocalLogString = string.Empty;
            AgentConfig pAgentConfig = null;
            ConfigurationHelper pConfigHelper = null;
            string szMessageToFormat = string.Empty;


            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                pConfigHelper = new ConfigurationHelper();

                // Uses the culture's short date and long time patterns, so the stored value has no
                // fraction of a second; the time read back is at most a second earlier than
                // dtCycleStartTime.
                string szTimeBuffer = string.Format("{0} {1}", dtCycleStartTime.ToShortDateString(), dtCycleStartTime.ToLongTimeString());

                if (ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION == a_ePatchMgmtOperationType)
                {
                    szMessageToFormat = "LastScheduleScanTime";
                }
                else if (ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION == a_ePatchMgmtOperationType)
                {
                    szMessageToFormat = "LastScheduleRemediateTime";
                }

                bRetStatus = ConfigurationHelper.SetPropertiesValues(pAgentConfig, "PatchManagementHandler", szMessageToFormat, szTimeBuffer).Success;
                if (!bRetStatus)
                {
                    szLocalStatus = string.Format("Error: Patch Management, Failed to set properties values {0} - {1}", a_ePatchMgmtOperationType, szTimeBuffer);
                    Log4cplus.INFO_LogMessage(szLocalStatus);
                    bRetStatus = false;
                    goto Exit;
                }

                szLocalStatus = string.Format("Info: Patch Management, Updating agent config element \"{0}\" for timer {1}, last cycle time: {2} ", szMessageToFormat, a_ePatchMgmtOperationType, szTimeBuffer);
                Log4cplus.INFO_LogMessage(szLocalStatus);

            }
            catch (Exception ex)
            {
                string szLocalStatusString = string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Runs FixInventorySectionStrings on each element of the array. A failing element is
        /// logged and skipped, so the overall result is false only when an exception escapes the
        /// loop. A null or empty array returns true at once.
        /// </summary>
        public bool FixInventorySectionWithArraysStrings<T>(T[] a_oInventorySectionArr)
        {
            bool bRetStatus = true;
            string szLocalStatusString = string.Empty;
            
            string szLogStatusString = string.Empty;
            string szLocalDebugString = string.Empty;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                if (a_oInventorySectionArr == null || a_oInventorySectionArr.Length == 0)
                {
                    szLocalDebugString = string.Format("Debug: The smBiosMemoryBankType object is empty, no control chars to clean");
                    Log4cplus.DEBUG_LogMessage(szLocalDebugString);
                    bRetStatus = true;
                    goto Exit;
                }

                foreach (T oInventorySection in a_oInventorySectionArr)
                {
                    bRetStatus = this.FixInventorySectionStrings<T>(oInventorySection);
                    if (!bRetStatus)
                    {
                        szLocalStatusString = string.Format("Error: Failed in Iterative Check For Control Characters in {0}", oInventorySection.GetType().ToString());
                        Log4cplus.ERROR_LogMessage(szLocalStatusString);
                        bRetStatus = true;
                        continue;
                    }
                }

            }
            catch (Exception ex)
            {
                szLogStatusString = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szLogStatusString);
                bRetStatus = false;
            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Blanks every string instance field of the object that contains a control character, and
        /// every such element of its string[] fields. Fields are found through reflection on the
        /// runtime type, not on T, and include non-public ones. That covers the private backing
        /// fields of auto-properties, but not private fields declared in base classes, nor strings
        /// inside nested objects or lists.
        /// </summary>
        public bool FixInventorySectionStrings<T>(T a_oInventorySection)
        {
            bool bRetStatus = true;
            string szLocalStatusString = string.Empty;
            string szLocalWarningString = string.Empty;
            string szLocalLogString = string.Empty;
            Type InventorySectionType = null;
            FieldInfo[] InventorySectionFields = null;
            int counterOfExaminedFields = 0;
            string[] arrOfStrings = null;
            string szLogStatusString = string.Empty;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                if (a_oInventorySection == null)
                {
                    szLocalWarningString = string.Format("Warning: FixInventorySectionStrings has accepted a an empty array of type");
                    Log4cplus.WARN_LogMessage(szLocalWarningString );
                    bRetStatus = true;
                    goto Exit;
                }
                InventorySectionType = a_oInventorySection.GetType();
                InventorySectionFields = InventorySectionType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                counterOfExaminedFields = 0;

                // A field that is neither string nor string[] is skipped and does not count as
                // examined.
                foreach (FieldInfo fieldInfoItem in InventorySectionFields)
                {
                    if (fieldInfoItem.FieldType == typeof(string))
                    {
                        counterOfExaminedFields++;

                        // For a single string, the cleaned value has to be written back with
                        // FieldInfo.SetValue, which CheckForStringControlCharacters does itself.
                        bRetStatus = CheckForStringControlCharacters(fieldInfoItem, a_oInventorySection);
                        if (!bRetStatus)
                        {
                            szLocalStatusString = string.Format("Error: Failed to verify string if include control chars");
                            Log4cplus.ERROR_LogMessage(szLocalStatusString);     
                            bRetStatus = true;
                        }
                        continue;
                    }
                    else if (fieldInfoItem.FieldType == typeof(string[]))
                    {
                        counterOfExaminedFields++;

                        // The array reference taken from the field is the one the object holds, so
                        // element changes made through it show up in the object without a SetValue
                        // call.
                        arrOfStrings = (string[])fieldInfoItem.GetValue(a_oInventorySection);

                        bRetStatus = CheckForStringControlCharactersUsingStringArray(arrOfStrings, a_oInventorySection.GetType().ToString(), fieldInfoItem.Name);
                        if (!bRetStatus)
                        {
                            szLocalWarningString = string.Format("Warning: Failed to Check For String Control Characters in string array, Inventory section {0}, fieldName {1}", a_oInventorySection.GetType().ToString(), fieldInfoItem.Name);
                            Log4cplus.WARN_LogMessage(szLocalWarningString);
                            continue;
                        }
                        continue;

                    }
                }

                szLocalLogString = string.Format("Info: Total examined string fields searching for control characters in {0} is: {1}", a_oInventorySection.GetType(), counterOfExaminedFields);
                Log4cplus.INFO_LogMessage(szLocalLogString);
            }
            catch (Exception ex)
            {
                szLogStatusString = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szLogStatusString);
                bRetStatus = false;
            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Reads one string field of pObject, runs it through VerifyStringNotIncludeControlChars,
        /// and writes the blanked value back when a control character was found. The original value
        /// is logged in hex. A null or clean field is left as it is.
        /// </summary>
        public bool CheckForStringControlCharacters(FieldInfo pFieldInfo, Object pObject)
        {
            bool bRetStatus = true;
            string szLocalStatusString = string.Empty;
            string szLogStatusString = string.Empty;
            string szLocalWarningString = string.Empty;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                string szFieldString = string.Empty;

                szFieldString = (string)pFieldInfo.GetValue(pObject);

                // The copy keeps the original value, because the ref call below can replace
                // szFieldString with an empty string.
                string szFieldStringCopy = szFieldString;

                bool bDetectedControlChars = false;

                bRetStatus = VerifyStringNotIncludeControlChars(ref szFieldString, ref bDetectedControlChars);
                if (!bRetStatus)
                {
                    szLocalStatusString = string.Format("Error: Failed to verify string not include control chars: {0}", szFieldString);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    szFieldString = string.Empty;
                    bRetStatus = true;
                }

                if (bDetectedControlChars)
                {
                    pFieldInfo.SetValue(pObject, szFieldString);
                    // Hex is taken from the bytes of Encoding.Default with the dashes removed.
                    // Example: "A\nB" gives the bytes 41 0A 42 and the text "410A42".
                    Byte[] bytes = System.Text.Encoding.Default.GetBytes(szFieldStringCopy);
                    string hex = System.BitConverter.ToString(bytes);
                    hex = hex.Replace("-", "");

                    szLocalWarningString = string.Format("Warning: A control charachter has been detected in Inventory section {0}, fieldName {1}, original value in hex {2}", pObject.GetType().ToString(), pFieldInfo.Name, hex);
                    Log4cplus.WARN_LogMessage(szLocalWarningString);

                }
            }
            catch (Exception ex)
            {
                string szLok = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szLok);
                bRetStatus = false;
            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Same check as CheckForStringControlCharacters for a standalone string: on detection the
        /// caller's string is emptied through the ref parameter and the original is logged in hex.
        /// Null or empty input returns true with the flag false.
        /// </summary>
        public bool CheckForStringControlCharactersUsingString(ref string l_szStringToExamine, ref bool bDetectControlChars)
        {
            bool bRetStatus = true;
            string szLogStatusString = string.Empty;
            string szLocalWarningString = string.Empty;
            string szLocalLogString = string.Empty;
            string szLocalStatusString = string.Empty;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                HandlerHelper Helper = new HandlerHelper();

                bDetectControlChars = false;
                bRetStatus = string.IsNullOrEmpty(l_szStringToExamine);
                if (bRetStatus)
                {
                    szLocalStatusString = string.Format("Debug: Accepted empty string");
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    goto Exit;
                }

                // The original is kept for the hex log because the verification below may blank
                // l_szStringToExamine.
                string szRawCopis = l_szStringToExamine;
                bRetStatus = Helper.VerifyStringNotIncludeControlChars(ref l_szStringToExamine, ref bDetectControlChars);
                if (!bRetStatus)
                {
                    szLocalStatusString = string.Format("Error: Failed to verify string not include control chars: {0}", l_szStringToExamine);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    l_szStringToExamine = string.Empty;
                    bRetStatus = true;
                }

                if (bDetectControlChars)
                {                  
                    Byte[] bytes = System.Text.Encoding.Default.GetBytes(szRawCopis);
                    string hex = System.BitConverter.ToString(bytes);
                    hex = hex.Replace("-", "");

                    szLocalWarningString = string.Format("Warning: A control charachter has been detected in the string, orginal value in hex {0}", hex);
                    Log4cplus.WARN_LogMessage(szLocalWarningString);

                }
            }
            catch (Exception ex)
            {
                szLogStatusString = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szLogStatusString);
                bRetStatus = false;
            }
        Exit:
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetStatus;
        }


        /// <summary>
        /// Checks each element of a string array and blanks those with control characters directly
        /// in the caller's array. The section and field names are used only in log messages. A null
        /// or empty array returns true.
        /// </summary>
        public bool CheckForStringControlCharactersUsingStringArray (string [] a_szStringArrayToExamine,string a_szInventorySection, string a_szFieldInfoItem)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetStatus = true;
            string szLocalStatusString = string.Empty;
            string szLogStatusString = string.Empty;
            string szLocalWarningString = string.Empty;
            string szLocalLogString = string.Empty;

            try
            {
                if(a_szStringArrayToExamine == null || a_szStringArrayToExamine.Length == 0)
                {
                    szLocalWarningString = string.Format("Warning: The input string array are null or empty");
                    Log4cplus.WARN_LogMessage(szLocalWarningString);
                    bRetStatus = true;
                    goto Exit;
                }

                for (int i = 0; i < a_szStringArrayToExamine.Length; i++)
                {
                    bool bDetectedControlChars = false;
                    string szRawCopis = a_szStringArrayToExamine[i];


                    // Passing the array slot by ref lets VerifyStringNotIncludeControlChars store
                    // the empty string straight into the array element.
                    bRetStatus = VerifyStringNotIncludeControlChars(ref a_szStringArrayToExamine[i], ref bDetectedControlChars);
                    if (!bRetStatus)
                    {
                        szLocalStatusString = string.Format("Error: Failed to verify string not include control chars: {0}", a_szStringArrayToExamine);
                        Log4cplus.ERROR_LogMessage(szLocalStatusString);
                        bRetStatus = true;
                    }

                    if (bDetectedControlChars)
                    {
                        Byte[] bytes = System.Text.Encoding.Default.GetBytes(szRawCopis);
                        string hex = System.BitConverter.ToString(bytes);
                        hex = hex.Replace("-", "");

                        szLocalWarningString = string.Format("Warning: A control charachter has been detected in Inventory section {0}, fieldName {1}, orginal Value in hex {2}", a_szInventorySection, a_szFieldInfoItem, hex);
                        Log4cplus.WARN_LogMessage(szLocalWarningString);
                    }
                }

            }
            catch (Exception ex)
            {
                szLogStatusString = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szLogStatusString);
                bRetStatus = false;
            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }
        
        /// <summary>
        /// Extracts a zip archive into the folder that contains it, reading entries one after
        /// another. A directory entry becomes the current target folder, and each file entry is
        /// written by its file name alone into the most recent folder (or the archive's own folder
        /// before any). Archives without directory entries therefore extract flat, and entries that
        /// resolve outside the base folder are logged and skipped.
        /// </summary>
        public bool UzipUpdate(string a_szUpdateFilePath)
        {
            bool bRetStatus = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            ICSharpCode.SharpZipLib.Zip.ZipInputStream zInputStream = null;
            FileStream fileStreamIn = null;
            // This runs before the try block, so a path that Path.GetDirectoryName rejects throws
            // to the caller instead of returning false.
            string szDirectory = Path.GetDirectoryName(a_szUpdateFilePath);
            string szBaseDirectory = szDirectory;
            ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry = null;
            string szTempFileName = null;
            string szFile;

            string szLocalFormatString = null;
            try
            {

                using (fileStreamIn = new FileStream(a_szUpdateFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (zInputStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(fileStreamIn))
                    {
                        while (true)
                        {
                            // The 4096-byte buffer is only the copy chunk for StreamUtils.Copy;
                            // entries of any size are copied through it piece by piece.
                            byte[] data = new byte[4096];
                            theEntry = zInputStream.GetNextEntry();
                            if (theEntry == null)
                            {
                                break;
                            }

                            if (theEntry.IsDirectory)
                            {
                                // For a directory entry such as "sub/dir/", GetDirectoryName drops
                                // the trailing separator and yields "sub\dir", which is joined to
                                // the base folder rather than to the previous directory.
                                szTempFileName = Path.GetDirectoryName(theEntry.Name);
                                string szNextDirectory = Path.Combine(szBaseDirectory, szTempFileName);

                                // The candidate folder is checked before szDirectory is updated,
                                // so a skipped entry leaves the previous target folder in place
                                // for the files that follow.
                                if (!IsPathInsideFolder(szBaseDirectory, szNextDirectory))
                                {
                                    szLocalFormatString = string.Format("Error: The zip entry {0} points outside of the extraction folder, entry skipped", theEntry.Name);
                                    Log4cplus.ERROR_LogMessage(szLocalFormatString);
                                    continue;
                                }

                                szDirectory = szNextDirectory;

                                if (!Directory.Exists(szDirectory))
                                {
                                    Directory.CreateDirectory(szDirectory);
                                }
                            }
                            else if (theEntry.IsFile)
                            {
                                // GetFileName drops any folder part of the entry name, so where
                                // the file lands depends only on szDirectory.
                                szTempFileName = Path.GetFileName(theEntry.Name);
                                szFile = Path.Combine(szDirectory, szTempFileName);

                                if (!IsPathInsideFolder(szBaseDirectory, szFile))
                                {
                                    szLocalFormatString = string.Format("Error: The zip entry {0} points outside of the extraction folder, entry skipped", theEntry.Name);
                                    Log4cplus.ERROR_LogMessage(szLocalFormatString);
                                    continue;
                                }

                                // File.Create overwrites an existing file of the same name;
                                // StreamUtils.Copy reads the current entry until its end.
                                using (FileStream streamWriter = File.Create(szFile))
                                {
                                    ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zInputStream, streamWriter, data);
                                }
                            }
                        } 
                    } 
                } 

            }
            catch (Exception ex)
            {
                szLocalFormatString = string.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalFormatString);
                bRetStatus = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        private static bool IsPathInsideFolder(string a_szBaseFolder, string a_szPath)
        {
            string szBase = Path.GetFullPath(string.IsNullOrEmpty(a_szBaseFolder) ? "." : a_szBaseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string szFull = Path.GetFullPath(string.IsNullOrEmpty(a_szPath) ? "." : a_szPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return szFull.StartsWith(szBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parses the XML buffer, blanks text and attribute values that contain control characters,
        /// and replaces the buffer with the document's OuterXml encoded as UTF-16, whatever the
        /// input's encoding was. Every failure, including null or empty input and malformed XML,
        /// sets the buffer to null and returns false.
        /// </summary>
        public bool CleanXmlFromControlChars(ref byte[] a_XmlOutputBuffer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetStatus = true;
            string szLocalStatusString = string.Empty;
            XmlDocument xmlDocumentFromOutputBuffer = null;
            MemoryStream msInputBufferStream = null;
            XmlTextReader xmlDocumentReader = null;
            
            string szLocalLogstring = string.Empty;

            try
            {
                if (a_XmlOutputBuffer == null || a_XmlOutputBuffer.Length == 0)
                {
                    szLocalStatusString = string.Format("Warning: The input buffer To clean is null or empty");
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    a_XmlOutputBuffer = null;
                    bRetStatus = false;
                    goto Exit;
                }

                using (msInputBufferStream = new MemoryStream(a_XmlOutputBuffer))
                { 
                    // XmlTextReader with its default settings does not check character ranges for
                    // numeric character references, so values such as &#1; load into the document
                    // and are then found by the scrub.
                    using (xmlDocumentReader = new XmlTextReader(msInputBufferStream))
                    {
                        // With both resolvers null, no external DTDs or entities are fetched while
                        // the document loads.
                        xmlDocumentReader.XmlResolver = null;
                        xmlDocumentFromOutputBuffer = new XmlDocument();
                        xmlDocumentFromOutputBuffer.XmlResolver = null;
                        xmlDocumentFromOutputBuffer.Load(xmlDocumentReader);

                        bRetStatus = CleanControlCharsFromXmlDocument(xmlDocumentFromOutputBuffer);
                        if (!bRetStatus)
                        {
                            szLocalStatusString = string.Format("Error: Failed to clean control chars from xml document");
                            Log4cplus.ERROR_LogMessage(szLocalStatusString);
                            a_XmlOutputBuffer = null;
                            bRetStatus = false;
                            goto Exit;
                        }

                        a_XmlOutputBuffer = System.Text.Encoding.Unicode.GetBytes(xmlDocumentFromOutputBuffer.OuterXml);
                    }
                }
            }
            catch (XmlException ex)
            {
                // XmlException carries the line and position of the parse error, so this handler
                // is placed before the general one to log them.
                szLocalStatusString = string.Format("Exception Occurred, Xml buffer is not valid, Line number {0}, Line position {1}, System Description {2}",
                                                                                     ex.LineNumber,
                                                                                     ex.LinePosition,
                                                                                     ex.Message);

                Log4cplus.ERROR_LogMessage(szLocalStatusString );
                a_XmlOutputBuffer = null;
                bRetStatus = false;
            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception: Occurred System error {0}, System Description {1}",
                                                                                     Marshal.GetLastWin32Error(),
                                                                                     ex.Message);

                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                a_XmlOutputBuffer = null;
                bRetStatus = false;

            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;

        }

        /// <summary>
        /// Walks the document breadth-first from the root element with a queue, checking the values
        /// of Text nodes and of every attribute on the visited nodes. A value with a control
        /// character is replaced by an empty string. CDATA, comment and whitespace nodes are not
        /// examined.
        /// </summary>
        protected bool CleanControlCharsFromXmlDocument(XmlDocument a_pInventoryXmlDocument)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetStatus = true;
            string szLocalStatusString = string.Empty;
            string szLocalWarningString = string.Empty;
            Queue<XmlNode> pNodeQueue = null;

            XmlNode pCurrentXmlNode = null;
            string szLocalString = string.Empty;
            bool bLocalHasControlChars = false;


            try
            {
                
                pNodeQueue = new Queue<XmlNode>();
                // The document must already be loaded; a document without a root element puts null
                // in the queue and fails in the catch.
                pNodeQueue.Enqueue(a_pInventoryXmlDocument.DocumentElement);
                
                do
                {
                    pCurrentXmlNode = pNodeQueue.Dequeue();

                    // All children are queued, including text nodes, so text is handled when its
                    // own node is dequeued rather than through its parent.
                    if (pCurrentXmlNode.ChildNodes != null && pCurrentXmlNode.ChildNodes.Count > 0)
                    {
                        for (int i_ChildNodesItr = 0; i_ChildNodesItr < pCurrentXmlNode.ChildNodes.Count; i_ChildNodesItr++ ) 
                        {
                            pNodeQueue.Enqueue(pCurrentXmlNode.ChildNodes[i_ChildNodesItr]);
                        }
                    }
                    
                    if (pCurrentXmlNode.NodeType == XmlNodeType.Text)
                    {
                        szLocalString = pCurrentXmlNode.InnerText;

                        // VerifyStringNotIncludeControlChars clears bLocalHasControlChars at its
                        // start, so a flag set by an earlier node does not carry over to this one.
                        bRetStatus = VerifyStringNotIncludeControlChars(ref szLocalString, ref bLocalHasControlChars);
                        if (!bRetStatus)
                        {
                            szLocalWarningString = string.Format("Warning: Failed to verify string not include control chars: {0}", szLocalString);
                            Log4cplus.WARN_LogMessage(szLocalWarningString);
                            bRetStatus = true;
                            pCurrentXmlNode.InnerText = string.Empty;
                        }

                        if (bLocalHasControlChars)
                        {
                            // The node still holds its original text here, so the warning shows
                            // the value before it is replaced at the next assignment.
                            szLocalWarningString = string.Format("Warning: The Element {0} have control chars value {1}", pCurrentXmlNode.Name, pCurrentXmlNode.InnerText);
                            Log4cplus.WARN_LogMessage(szLocalWarningString);
                            bRetStatus = true;
                        }

                        // Written back in every case; for clean text this sets the same value
                        // again, and for flagged text it stores the empty string.
                        pCurrentXmlNode.InnerText = szLocalString;
                    }

                    if (pCurrentXmlNode.Attributes != null && pCurrentXmlNode.Attributes.Count != 0)
                    {
                        // Changing attribute values during this foreach is allowed because no
                        // attribute is added or removed from the collection.
                        foreach (XmlAttribute xmlAttributes in pCurrentXmlNode.Attributes)
                        {
                            szLocalString = xmlAttributes.Value;

                            bRetStatus = VerifyStringNotIncludeControlChars(ref szLocalString, ref bLocalHasControlChars);
                            if (!bRetStatus)
                            {
                                szLocalWarningString = string.Format("Warning: Failed to verify string not include control chars: {0}", szLocalString);
                                Log4cplus.WARN_LogMessage(szLocalWarningString);
                                bRetStatus = true;
                                xmlAttributes.Value = string.Empty;
                            }

                            if (bLocalHasControlChars)
                            {
                                szLocalWarningString = string.Format("Warning: The Element attribute {0} have control chars value {1}", xmlAttributes.Name, xmlAttributes.Value);
                                Log4cplus.WARN_LogMessage(szLocalWarningString);
                                bRetStatus = true;
                            }

                            xmlAttributes.Value = szLocalString;
                        }
                    }

                } while (pNodeQueue.Count > 0);



            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception: Occurred System error {0}, System Description {1}",
                                                                                     Marshal.GetLastWin32Error(),
                                                                                     ex.Message);

                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;

        }


        /// <summary>
        /// Re-initialises a device from its section among the core devices in the agent
        /// configuration. A device the manager does not know is created and nothing more is done;
        /// an existing one is stopped, initialised with its configuration section and started in
        /// that order. A failed Init leaves the device stopped.
        /// </summary>
        public bool ReInitializeDevice(AgentConfig a_pAgentConfig, string a_szDeviceName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetStatus = true;
            string szLocalStatusString = string.Empty;
            string szLocalLogString = string.Empty;
            string szDebugString = string.Empty;
            eSAEnumerationsError DevRetVal = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceManager pDeviceManager = null;
            DeviceInfoClass pPatchManagementDevice = null;
            ConfigurationHelper pConfigHelper = null;
            Dictionary<String, DeviceConfig> devSectionsColl = null;

            DeviceConfig pPatchManagementDeviceConfig = null;

            int ai_DeviceIndex = 0;


            try
            {
                pConfigHelper = new ConfigurationHelper();
                // Only core devices are loaded into the dictionary, so a name that is configured
                // but not a core device fails the key check below.
                bRetStatus = ConfigurationHelper.GetDevicesConfig(ConfigurationHelper.eBuildDevicesListOptions.INCLUDE_ONLY_CORE_DEVICES, a_pAgentConfig, out devSectionsColl);
                if (!bRetStatus)
                {
                    szLocalStatusString = string.Format("Error: Failed to Get Devices config objects dictionary");
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                    goto Exit;
                }


                bRetStatus = devSectionsColl.ContainsKey(a_szDeviceName);
                if (!bRetStatus)
                {
                    szLocalStatusString = string.Format("Error: The device {0} not found in the config file", a_szDeviceName);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                    goto Exit;

                }

                pPatchManagementDeviceConfig = (DeviceConfig)devSectionsColl[a_szDeviceName];
                pDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DevRetVal = pDeviceManager.FindDeviceInfo(a_szDeviceName, out pPatchManagementDevice);


                // Only SAHW_ERR_CANT_FIND_DEVICE leads to creation; any other lookup error fails
                // without touching the device.
                if (DevRetVal == eSAEnumerationsError.SAHW_ERR_CANT_FIND_DEVICE)
                {
                    szLocalStatusString = string.Format("Warning: The Device {0} not found need to be created", a_szDeviceName);
                    Log4cplus.WARN_LogMessage(szLocalStatusString);

                    bRetStatus = pDeviceManager.CreateDevice(devSectionsColl[a_szDeviceName], out ai_DeviceIndex);
                    if (!bRetStatus)
                    {
                        szLocalStatusString = string.Format("Error: Failed to create device {0}", a_szDeviceName);
                        Log4cplus.ERROR_LogMessage(szLocalStatusString);
                        bRetStatus = false;
                        goto Exit;
                    }

                    szLocalLogString = string.Format("Info: The device as Created: {0}", a_szDeviceName);
                    Log4cplus.INFO_LogMessage(szLocalLogString);
                    goto Exit;
                }
                else if (DevRetVal != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    szLocalStatusString = string.Format("Error: Failed to find device: {0}", a_szDeviceName);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                    goto Exit;
                }

                // The device is stopped before Init so that it is re-initialised while not
                // running; Start then brings it back with the new configuration.
                pPatchManagementDevice.m_pDevice.Stop();
                szLocalLogString = string.Format("Info: The device as Stopped: {0}", a_szDeviceName);
                Log4cplus.INFO_LogMessage(szLocalLogString);

                DevRetVal = pPatchManagementDevice.m_pDevice.Init(devSectionsColl[a_szDeviceName]);

                if (DevRetVal != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    szLocalStatusString = string.Format("Error: Failed to init device {0}, error {1}", a_szDeviceName, DevRetVal.ToString());
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                    goto Exit;
                }

                bRetStatus = pPatchManagementDevice.m_pDevice.Start();
                if (!bRetStatus)
                {
                    szLocalStatusString = string.Format("Error: Failed to start device {0}", a_szDeviceName);
                    Log4cplus.ERROR_LogMessage(szLocalStatusString);
                    bRetStatus = false;
                    goto Exit;
                }
            }
            catch (Exception ex)
            {
                szLocalStatusString = string.Format("Exception: Occurred System error {0}, System Description {1}",
                                                                                     Marshal.GetLastWin32Error(),
                                                                                     ex.Message);

                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }
        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }


        /// <summary>
        /// Sends GET requests to "{URL}/deploylogin?accountID=...&amp;serial=..." through the proxy
        /// built from the network parameters, and accepts the server only when the response body is
        /// exactly "OK". Exceptions and missing responses wait 1.5 seconds and retry up to
        /// a_iMaxRetryTimes attempts in total. When every attempt throws, the method still returns
        /// true with a_bServerValid false, so callers must read a_bServerValid.
        /// </summary>
        public bool TestConnectToNewServer(NetworkParameters a_pServerNetworkParameters, string a_szAccount, string a_szSerial, int a_iMaxRetryTimes, ref bool a_bServerValid)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetStatus = true;
            string szLocalstring = string.Empty;
            string szLocalLogstring = string.Empty;
            HttpWebRequest m_Request = null;
            HttpWebResponse m_Response = null;
            ExamineProxyAvailabilityHelper proxyHelper = null;
            IWebProxy ExamineAgentProxy = null;
            string result = null;
            int RetryCounter = 0;
            bool b_bRetryRequestToCloud = false;
            string URL_to_visit = string.Empty;

            try
            {
                a_bServerValid = false;
                URL_to_visit = string.Format("{0}/deploylogin?accountID={1}&serial={2}", a_pServerNetworkParameters.URL, a_szAccount, a_szSerial);

                szLocalLogstring = string.Format("New Server Redirecting URL {0}", a_pServerNetworkParameters.URL);
                Log4cplus.INFO_LogMessage(szLocalLogstring);


                // ServicePointManager.ServerCertificateValidationCallback is process-wide, so the
                // handler added here applies to every HTTPS request the process makes from now on,
                // not only to this test.
                ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;

                proxyHelper = new ExamineProxyAvailabilityHelper();
                // A proxy that cannot be built ends the test before any request, with false and
                // a_bServerValid false.
                bRetStatus = proxyHelper.BuildProxyObjectHelper(a_pServerNetworkParameters, ref ExamineAgentProxy).Success;
                if(!bRetStatus)
                {
                    szLocalstring = string.Format("Error: Failed to build proxy object");
                    Log4cplus.ERROR_LogMessage(szLocalstring);
                    bRetStatus = false;
                    goto Exit;
                }

                // As a do-while, the loop makes at least one attempt even when a_iMaxRetryTimes is
                // 0 or 1.
                do
                {
                    RetryCounter++;
                    try
                    {

                        m_Request = (HttpWebRequest)WebRequest.Create(URL_to_visit);
                        m_Request.Proxy = ExamineAgentProxy;

                        using (m_Response = (HttpWebResponse)m_Request.GetResponse())
                        {
                            if (!m_Request.HaveResponse)
                            {
                                szLocalstring = string.Format("Error: Did not get any response from the server {0}", a_pServerNetworkParameters.URL);
                                Log4cplus.ERROR_LogMessage(szLocalstring);
                                b_bRetryRequestToCloud = true;
                                System.Threading.Thread.Sleep(1500);
                                // continue in a do-while jumps to the loop condition, so this
                                // retry depends on b_bRetryRequestToCloud and the counter like the
                                // others.
                                continue;
                            }

                            Stream receiveStream = m_Response.GetResponseStream();

                        
                            using (receiveStream)
                            { 
                                StreamReader readStream = new StreamReader(receiveStream); 
                                result = readStream.ReadToEnd(); 
                            }
                        }

                        // The comparison is exact and case-sensitive with no trimming, so a body
                        // of "OK\r\n" or "ok" is a rejection.
                        if (result != "OK")
                        {
                            szLocalstring = string.Format("Error: The server don't accepted the license parameters AccountID={0},Response={1}", a_szAccount, result);
                            Log4cplus.ERROR_LogMessage(szLocalstring);
                            bRetStatus = false;
                            // A rejected body clears the retry flag, so after the 1.5-second wait
                            // the loop ends with false and no further attempts.
                            b_bRetryRequestToCloud = false;
                            System.Threading.Thread.Sleep(1500);
                            continue;
                        }

                        b_bRetryRequestToCloud = false;
                        bRetStatus = true;
                        a_bServerValid = true;

                    }
                    catch (Exception ex)
                    {
                        szLocalstring = string.Format("Exception Happened when try to Connect to Server {0} ,System Error {1}, System Description {2} ", a_pServerNetworkParameters.URL, Marshal.GetLastWin32Error(), ex.Message);
                        Log4cplus.ERROR_LogMessage(szLocalstring);
                        b_bRetryRequestToCloud = true;
                        System.Threading.Thread.Sleep(1500);

                    }

                } while (b_bRetryRequestToCloud && RetryCounter < a_iMaxRetryTimes);

                // Reached when the last allowed attempt also ended in an exception or without a
                // response.
                if (RetryCounter == a_iMaxRetryTimes && b_bRetryRequestToCloud)
                {
                    a_bServerValid = false;
                }

                if (m_Response != null)
                {
                    m_Response.Close();
                }
            }
            catch (Exception ex)
            {
                szLocalstring = string.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalstring);
                bRetStatus = false;
                a_bServerValid = false;
            }

        Exit:

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Used as the process-wide certificate callback; it accepts a server certificate only when
        /// the platform reported no SSL policy errors for it.
        /// </summary>
        protected bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Builds an activity-log entry that carries this machine's id, the configured account, the
        /// given type and body, and protocol version 1. The entry, with no finalize callback, is sent as a SAHW_SEND_TO_ACTIVITY_LOG
        /// notification through the given handler.
        /// </summary>
        public static bool SendActivityLog(Handler a_BaseHandler, string a_MessageType, string a_MessageBody)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetStatus = true;
            object pData = null;
            activityLogEntry ActivityLog = null;
            MachineID.MachineIDEngine MachineIdEngine = null;
            AgentConfig AgentConfiguration = null;

            try
            {
                MachineIdEngine = CSingleton<MachineID.MachineIDEngine>.CreateInstance();
                AgentConfiguration = CSingleton<AgentConfig>.CreateInstance();

                ActivityLog = new activityLogEntry();
                ActivityLog.AssetId = MachineIdEngine.MachineID;
                // Reads the account through nested configuration objects; a null anywhere in that
                // chain throws and the method returns false.
                ActivityLog.AccountId = AgentConfiguration.m_AgentCommunication.m_oAgentHttpConfig.Account;
                ActivityLog.Description = a_MessageBody;
                ActivityLog.ProtocolVersion = 1;
                ActivityLog.Type = a_MessageType;
                pData = new object[] { ActivityLog, null };

                // Notify receives pData by ref and may replace it; nothing is read back here, so
                // the return value reflects only exceptions while the entry is built and sent.
                a_BaseHandler.Notify(eSAHWEventID.SAHW_SEND_TO_ACTIVITY_LOG, ref pData);
            }
            catch (Exception ex)
            {
                string szLocalStatusString = string.Format("Exception: Occurred errCode {0}, System Description {1}",
                                                                                        Marshal.GetLastWin32Error(),
                                                                                        ex.Message);
                Log4cplus.ERROR_LogMessage(szLocalStatusString);
                bRetStatus = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }
    }
}
