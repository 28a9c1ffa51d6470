/*
 * Reports the machine's terminal sessions and maps between sessions and users for a handler driven
 * by opcodes. InvokeAction dispatches on the opcode. A report request builds a message with login
 * information and every session, through BuildMessageBuffer and RunReportSessionProcess. The two
 * query requests read their input from a DeviceManagerReportSessionInternal passed in pResultData
 * and, on success, replace it with the result. Session lists come from WTSEnumerateSessions plus a
 * per-session QuerySessionInformation call. The only shared state is the install flag, set by Init
 * and Start and read by IsInstalled.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using FenbeRex.AgentObjectsManager.FenbeRexHandler;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers
{
    /// <summary>
    /// Provide session handler class
    /// </summary>
    public class ReportSessionsHandler : Handler
    {
        /// <summary>
        /// Marshaling maps the native state integer onto these members by position, so reordering
        /// them would misread every session state.
        /// </summary>
        protected enum WTS_CONNECTSTATE_CLASS { WTSActive, WTSConnected, TSConnectQuery, WTSShadow, WTSDisconnected, WTSIdle, WTSListen, WTSReset, WTSDown, WTSInit };
        /// <summary>
        /// Sequential layout with a Unicode charset lets PtrToStructure read one native session
        /// record, with the name read as a UTF-16 string. The marshaled size of this class is also
        /// the stride used to walk the native array in RunReportSessionProcess, so its fields must
        /// keep their order and types.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected class WTS_SESSION_INFO
        {
            public Int32 SessionId;
            public string pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }
        /// <summary>
        /// If agent is already install, m_bIsInstall=true, else m_bIsInstall=false.
        /// </summary>
        private bool m_bIsInstall;

        #region Overriden methods of Handler

        /// <summary>
        /// Marks the handler installed and always reports success.
        /// </summary>
        public override eSAEnumerationsError Init()
        {
            m_bIsInstall = true;
            return eSAEnumerationsError.SAHW_NO_ERR;
        }
        
        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        
        /// <summary>
        /// Reports the not-installed warning until Init or Start has set the flag.
        /// </summary>
        public override eSAEnumerationsError IsInstalled()
        {
            if (m_bIsInstall == false) 
            {
                return eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            return eSAEnumerationsError.SAHW_NO_ERR;
        }
        
        /// <summary>
        /// Sets the install flag, so Start always returns true.
        /// </summary>
        public override bool Start()
        {
            m_bIsInstall = true;
            return m_bIsInstall;
        }
        
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        
        /// <summary>
        /// pResultData is both input and output. For the two query opcodes the caller must pass a
        /// DeviceManagerReportSessionInternal in it. On success it is overwritten with the result.
        /// On failure it may still hold the input object, so callers must check the returned code
        /// before using it.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError ret = eSAEnumerationsError.SAHW_NO_ERR;
            try
            {
                switch (iOpcode)
                {
                    case eSAHWEventID.SAHW_REPORT_SESSIONS:
                        // regular call by server
                        if (BuildMessageBuffer(out pResultData) == false)
                        {
                            ret = eSAEnumerationsError.SAHW_ERR_REPORT_SESSION_FAILED;
                            Log4cplus.ERROR_LogMessage("Error in create report session");
                        }
                        break;
                    case eSAHWEventID.SAHW_QUERY_SESSION_ID:
                        // this case get an input as string of user name\user domain and return the session ID
                        Log4cplus.DEBUG_LogMessage("Enter - SAHW_QUERY_SESSION_ID");
                        try
                        {
                            bodyTypeSessionsSession[] l_BodyTypeSessionsItem = null;
                            // A pResultData of any other type throws InvalidCastException here,
                            // which the inner catch turns into SAHW_ERR_REPORT_SESSION_FAILED.
                            DeviceManagerReportSessionInternal pInternalCallBackInsideDeviceManager =
                            (DeviceManagerReportSessionInternal)pResultData;
                            if (!QuerySessionByUserName(ref pInternalCallBackInsideDeviceManager, ref l_BodyTypeSessionsItem))
                            {
                                ret = eSAEnumerationsError.SAHW_ERR_NO_MACH_CONNECT_SESSION_TO_USER;
                                Log4cplus.ERROR_LogMessage("Error in query session id");
                                // Leaves the switch before pResultData is assigned, so the
                                // caller's input object stays in pResultData. The Leave debug line
                                // for this case is skipped.
                                break;
                            };
                            // The result is a one-element bodyTypeSessionsSession array holding
                            // the first matching session.
                            pResultData = l_BodyTypeSessionsItem;
                        }
                        catch (Exception ex)
                        {
                            Log4cplus.ERROR_LogMessage(
                                string.Format(
                                    "Exception happend when try to InvokeAction in Report Sessions," +
                                    "System Error {0}, System Description {1}",
                                    Marshal.GetLastWin32Error(), ex.Message));
                            ret = eSAEnumerationsError.SAHW_ERR_REPORT_SESSION_FAILED;
                        }
                        Log4cplus.DEBUG_LogMessage("Leave - SAHW_QUERY_SESSION_ID");
                        break;
                    case eSAHWEventID.SAHW_QUERY_USER_NAME_BY_SESSION_ID:
                        // this case get an input as int32 of session ID and return a string as domain name/user name of session
                        Log4cplus.DEBUG_LogMessage("Enter - SAHW_QUERY_USER_NAME_BY_SESSION_ID");
                        try
                        {
                            DeviceManagerReportSessionInternal pInternalCallBackInsideDeviceManager = (DeviceManagerReportSessionInternal)pResultData;
                            // QuerySessionID assigns a bodyTypeSessions to pResultData only when
                            // it succeeds.
                            if (!QuerySessionID(pInternalCallBackInsideDeviceManager.m_SessionID, ref pResultData))
                            {
                                ret = eSAEnumerationsError.SAHW_ERR_USER_NAME;
                                Log4cplus.ERROR_LogMessage("Error: Failed to query user name by session id");
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log4cplus.ERROR_LogMessage(
                                string.Format(
                                    "Exception happend when try to InvokeAction in Report Sessions," +
                                    "System Error {0}, System Description {1}",
                                    Marshal.GetLastWin32Error(), ex.Message));
                            ret = eSAEnumerationsError.SAHW_ERR_REPORT_SESSION_FAILED;
                        }
                        Log4cplus.DEBUG_LogMessage("Leave - SAHW_QUERY_USER_NAME_BY_SESSION_ID");
                        break;
                    // Enum.GetName gives null for an undefined opcode value, which string.Format
                    // prints as an empty string.
                    default:
                        Log4cplus.ERROR_LogMessage(string.Format("Unknown Type of  iOpcode: {0} in  Report Sessions Handler",
                            Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                        ret = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Catches what the report case throws, since only the two query cases have their
                // own try blocks. GetLastWin32Error reports the last error of a SetLastError
                // P/Invoke, which need not relate to this exception.
                Log4cplus.ERROR_LogMessage(
                    string.Format(
                    "Exception happend when try to InvokeAction in Report Sessions," +
                    "System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), ex.Message));
                ret = eSAEnumerationsError.SAHW_ERR_REPORT_SESSION_FAILED;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return ret;
        }
        #endregion

    
        /// <summary>
        /// This function build the report session buffer
        /// </summary>
        /// <param name="l_oResultXmlBuffer">the result xml buffer for the report pay load </param>
        /// <returns>Return true on success else false</returns>
        protected bool BuildMessageBuffer(out object l_oResultXmlBuffer)
        {
            // The message is assembled as login information from the MessageFunctions singleton
            // plus a body whose Item is a bodyTypeSessions wrapping the enumerated session array.
            // The out buffer stays null until the last step, so every failure path returns false
            // with a null buffer.
            messageType messageTypeItem = new messageType();
            l_oResultXmlBuffer = null;
            try 
            {
                messageTypeItem.loginInformation = CSingleton<MessageFunctions>.CreateInstance().LoginInformationType;

                messageTypeItem.body = new bodyType();

                bodyTypeSessionsSession[] BodySessionTypeArr = null;

                // A successful run can still leave null entries in the array, for sessions whose
                // details could not be queried.
                if (!RunReportSessionProcess(out BodySessionTypeArr))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to run report session process"));
                    return false;
                }
                bodyTypeSessions messageBodyTypeSessions = new bodyTypeSessions();
                messageBodyTypeSessions.session = BodySessionTypeArr;
                messageTypeItem.body.Item = messageBodyTypeSessions;

                // Set result buffer.
                l_oResultXmlBuffer = (object)messageTypeItem;
            }
            catch (System.Exception ex)
            {
                Log4cplus.ERROR_LogMessage(
                    string.Format("Error: Exception Occurred,  System Error code {0}, Sysyetm Description {1}",
                    Marshal.GetLastWin32Error(), ex.Message));
                return false;
            }
            return true;
        }
      
        /// <summary>
        /// Enumerates all sessions on the local machine and builds one entry per session, aligned
        /// by index with the native array. Returns false if enumeration fails or anything throws.
        /// The native buffer is freed in every case.
        /// </summary>
        protected bool RunReportSessionProcess(out bodyTypeSessionsSession[] BodySessionTypeArr)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            BodySessionTypeArr = null;
            // pointer to an array of information structures
            IntPtr refsi = IntPtr.Zero;
            // number of sessions
            Int32 SessionCount = 0;
            bool successWtsEnumerateSessions = true;
            /// Hold the session info retrun from  WTSEnumerateSessions
            WTS_SESSION_INFO[] wtsSessonInfo = null;
            try
            {
                // In the Windows API a null server handle means the local server, the reserved
                // argument must be 0 and the version must be 1. A zero return means failure.
                if (ExternCalls.WTSEnumerateSessions(IntPtr.Zero, 0, 1, ref refsi, ref SessionCount) == 0)
                {
                    Log4cplus.ERROR_LogMessage(
                        string.Format("Error: The WTSEnumerateSessions Failed System Error {0}", 
                        ExternCalls.GetLastError()));
                    successWtsEnumerateSessions = false;
                }
                else
                {
                    // Both arrays have exactly SessionCount slots, so index i in the output always
                    // refers to native record i.
                    wtsSessonInfo = new WTS_SESSION_INFO[SessionCount];
                    BodySessionTypeArr = new bodyTypeSessionsSession[SessionCount];
                    // populate array
                    for (int i = 0; i < SessionCount; i++)
                    {
                        // Each record's address is the base plus i times the marshaled record
                        // size. With a size of S, record 2 starts at refsi + 2·S. ToInt64 keeps
                        // the arithmetic correct for 64-bit addresses.
                        IntPtr iptr = new IntPtr(refsi.ToInt64() + (Marshal.SizeOf(typeof(WTS_SESSION_INFO)) * i));
                        wtsSessonInfo[i] = (WTS_SESSION_INFO)Marshal.PtrToStructure(iptr, typeof(WTS_SESSION_INFO));
                        // A fresh QuerySessionInformation is created for each session, so no
                        // per-session state carries over between iterations.
                        SAQuerySessionInf  l_QuerySessionInformation = null;
                        // initialize result
                        if (!new QuerySessionInformation().SAQuerySessionInformation(wtsSessonInfo[i].SessionId, out l_QuerySessionInformation))
                        {
                            // The slot stays null and the method still returns true, so consumers
                            // must skip nulls, as QuerySessionByUserName does.
                            Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to query session {0} information", wtsSessonInfo[i].SessionId));
                            // we don't want to stop the loop on type , just ignore it and continue
                        }
                        else
                        {
                            BodySessionTypeArr[i] = new bodyTypeSessionsSession();
                            BodySessionTypeArr[i].sessionid = wtsSessonInfo[i].SessionId.ToString();
                            
                            //The  WTS_CONNECTSTATE_CLASS return 11 chars - WTSDisconnected and we want only the word after the WTS (nor the WTS word)
                            int iWtsIncludesLength = "WTS".Length;
                            // Drops the first three characters without checking that they are
                            // "WTS". For example, "WTSActive" (9 chars) becomes "Active". A state
                            // of three or fewer characters leaves sessionstatus unset. A null
                            // m_ConnectState throws and fails the whole enumeration through the
                            // catch below.
                            if (l_QuerySessionInformation.m_ConnectState.Length - iWtsIncludesLength > 0)
                            {
                                string szsessionstatus = l_QuerySessionInformation.m_ConnectState.Substring(iWtsIncludesLength, l_QuerySessionInformation.m_ConnectState.Length - iWtsIncludesLength);
                                BodySessionTypeArr[i].sessionstatus = szsessionstatus;
                            }
                            // if client name is null the IP address is empty
                            if (l_QuerySessionInformation.m_ClientName != null)
                            {
                                BodySessionTypeArr[i].clientName = l_QuerySessionInformation.m_ClientName;
                                // A DNS lookup runs for every session that has a client name.
                                // GetIPAddress never throws and returns an empty string when
                                // resolution fails.
                                BodySessionTypeArr[i].ipaddress = GetIPAddress(l_QuerySessionInformation.m_ClientName);
                            }
                            else
                            {
                                BodySessionTypeArr[i].clientName = "";
                                BodySessionTypeArr[i].ipaddress = "";
                            }
                            // domain and userName stay null when unknown. QuerySessionByUserName
                            // relies on a null userName to skip a session.
                            if (l_QuerySessionInformation.m_DomainName != null)
                            {
                                BodySessionTypeArr[i].domain = l_QuerySessionInformation.m_DomainName;
                            }
                            if (l_QuerySessionInformation.m_UserName != null) 
                            {
                                BodySessionTypeArr[i].userName = l_QuerySessionInformation.m_UserName;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the out array may already be partly filled, but the false result
                // tells callers to ignore it.
                Log4cplus.ERROR_LogMessage(string.Format("Exception in WTSEnumerateSessions System Error  {0}, System  Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                successWtsEnumerateSessions = false;
            }
            finally
            {
                // memory used from win api WTSEnumerateSessions must free after use
                if(refsi!=IntPtr.Zero)
                {
                     // Runs in finally, so the native buffer is released even when marshaling or a
                     // per-session query throws. It is freed only when enumeration returned a
                     // pointer.
                     ExternCalls.WTSFreeMemory(refsi);
                     refsi = IntPtr.Zero;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return successWtsEnumerateSessions;
        }

        /// <summary>
        /// This function resolves the client host name to an IP address
        /// </summary>
        /// <param name="a_ClientName"> the client host name</param>
        /// <returns>Return The IP in string form or return empty string on failure</returns>
        protected string GetIPAddress(string a_ClientName)
        {
            // Returns the first address DNS gives, which may be IPv4 or IPv6 depending on the
            // resolver's order. Exceptions, such as an unknown host, are logged at debug level
            // only and yield an empty string.
            Log4cplus.DEBUG_LogMessage("Enter");
            string szIpaddress = string.Empty;
            IPAddress[] l_IpAddressTable = null;
            try
            {
                 if (string.IsNullOrEmpty(a_ClientName))
                 {
                     szIpaddress = "";
                 }
                 else
                 {
                    // resolve the client host name and take its first address
                    l_IpAddressTable = Dns.GetHostAddresses(a_ClientName);
                    if (l_IpAddressTable == null || l_IpAddressTable.Length == 0)
                    {
                        szIpaddress = "";
                    }
                    else
                    {
                        szIpaddress = l_IpAddressTable[0].ToString();
                    }
                 }
            }
            catch (Exception ex)
            {
                Log4cplus.DEBUG_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                szIpaddress = string.Empty;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return szIpaddress;
        }

        /// <summary>
        /// This function find the session number that match the domain \ user name
        /// </summary>
        /// <param name="pInternalCallBackInsideDeviceManager">Internal object hold the domain \user name</param>
        /// <param name="BodySessionTypeItem">Return the matching session as a single element array if function wasn't failed</param>
        /// <returns>Return true on success else false</returns>
        protected bool QuerySessionByUserName(ref DeviceManagerReportSessionInternal pInternalCallBackInsideDeviceManager, ref bodyTypeSessionsSession[] BodySessionTypeItem)
        {
            // Re-enumerates all sessions on every call rather than reusing an earlier report. The
            // result is the first session that matches the requested domain and user.
            bool success = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                // holds the matching session id
                int iSessionID = eReportSessionValues.FENBEREX_NOT_POSSIBLE_SESSION_ID;
                // all the sessions on the machine
                bodyTypeSessionsSession[] BodySessionTypeArr = null;
                // Enumeration failure makes the method return false without looking at any
                // session.
                success = RunReportSessionProcess(out BodySessionTypeArr);
                if (!success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in run report session process"));
                }
                else
                {
                    // Get received user name and user domain by reverse parsing of passed UserName
                    // NOTE: Example is Domain/user
                    foreach (bodyTypeSessionsSession it in BodySessionTypeArr)
                    {
                        // sessions whose information could not be queried, or with no user name, are skipped
                        if (it == null || it.userName == null)
                        {
                            continue;
                        }
                        // A null requested name makes ToLower throw. The catch below then turns
                        // that into a false result. Comparison uses ToLower under the current culture.
                        if (
                                (
                                    // Match user and not domian in cases of one system machine
                                    pInternalCallBackInsideDeviceManager.m_DomainName.ToLower() == Environment.MachineName.ToLower() 
                                    && it.userName.ToLower() == pInternalCallBackInsideDeviceManager.m_UserName.ToLower()
                                 )
                                 // Match both user name and host
                                 ||
                                 (
                                    it.userName.ToLower() == pInternalCallBackInsideDeviceManager.m_UserName.ToLower() 
                                    && it.domain != null && it.domain.ToLower() == pInternalCallBackInsideDeviceManager.m_DomainName.ToLower()
                                  ) 

                            )
                        {
                            // Reached on the first match. If the requested domain equals the
                            // machine name, only the user name must match. For example, with
                            // machine HOST1 a request HOST1\bob matches a session of user "Bob" in
                            // any domain. A request CORP\bob also needs the session domain to be
                            // "corp". Because sessionid came from an int's ToString, parsing
                            // normally succeeds. A failure ends the search with false.
                            success = Int32.TryParse(it.sessionid, out iSessionID);
                            if (!success)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to convert {0} in tryparse", it.sessionid));
                                break;
                            }
                            // we need to return array so we convert the single element to array
                            BodySessionTypeItem = new bodyTypeSessionsSession[1];
                            BodySessionTypeItem[0] = it;
                            Log4cplus.INFO_LogMessage(string.Format("Info: Find requested session:{0} for user name  {1}\\{2}", iSessionID, pInternalCallBackInsideDeviceManager.m_DomainName, pInternalCallBackInsideDeviceManager.m_UserName));
                            // Stops at the first match, so later sessions of the same user are
                            // never returned.
                            break;
                        }
                    }
                    // success is false here only when parsing failed. When nothing matched,
                    // success stays true and the null check below reports the miss.
                    if (!success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to find matching Session id for {0}\\{1}", pInternalCallBackInsideDeviceManager.m_DomainName, pInternalCallBackInsideDeviceManager.m_UserName));
                        success = false;
                    }
                    else if (BodySessionTypeItem == null)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Request Session wasn't found for {0}\\{1}", pInternalCallBackInsideDeviceManager.m_DomainName, pInternalCallBackInsideDeviceManager.m_UserName));
                        success = false;
                    }
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                success = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return success;
        }

        /// <summary>
        /// This function find the user name that match the input sessionID
        /// </summary>
        /// <param name="SessionID">Input sesssion ID to find a user name can be domain/user name</param>
        /// <param name="pResultData">OUT the string of domain/user name in object type</param>
        /// <returns>Return true on success else false</returns>
        protected bool QuerySessionID(int SessionID, ref object pResultData)
        {
            // Queries one session directly by id instead of enumerating all sessions. Unlike
            // RunReportSessionProcess, it leaves clientName null when unknown and does no DNS
            // lookup.
            bool success = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                bodyTypeSessionsSession[] pQuerySessionInformation = new bodyTypeSessionsSession[1];
                bodyTypeSessions pMessageBodyTypeSessions = new bodyTypeSessions();
                // Get the session info from the session id
                SAQuerySessionInf l_QuerySessionInformation = null;
                // On failure pResultData is left untouched and false is returned.
                success = new QuerySessionInformation().SAQuerySessionInformation(SessionID, out l_QuerySessionInformation);
                if (!success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to run pQuerySessionInformation.SAQuerySessionInformation for input session iD {0}", SessionID));
                }
                else
                {
                    // initialize result
                    pQuerySessionInformation[0] = new bodyTypeSessionsSession();
                    pQuerySessionInformation[0].sessionid = SessionID.ToString();

                    //The  WTS_CONNECTSTATE_CLASS return 11 chars - WTSDisconnected and we want only the word after the WTS (nor the WTS word)
                    int iWtsIncludesLength = "WTS".Length;
                    // Applies the same three-character prefix strip as the enumeration path. For
                    // example, "WTSDisconnected" yields "Disconnected".
                    if (l_QuerySessionInformation.m_ConnectState.Length - iWtsIncludesLength > 0)
                    {
                        string szsessionstatus = l_QuerySessionInformation.m_ConnectState.Substring(iWtsIncludesLength, l_QuerySessionInformation.m_ConnectState.Length - iWtsIncludesLength);
                        pQuerySessionInformation[0].sessionstatus = szsessionstatus;
                    }
                    
                    if (l_QuerySessionInformation.m_ClientName != null)
                    {
                        pQuerySessionInformation[0].clientName = l_QuerySessionInformation.m_ClientName;
                    }

                    if (l_QuerySessionInformation.m_DomainName != null)
                    {
                        pQuerySessionInformation[0].domain = l_QuerySessionInformation.m_DomainName;
                    }

                    if (l_QuerySessionInformation.m_UserName != null)
                    {
                        pQuerySessionInformation[0].userName = l_QuerySessionInformation.m_UserName;
                    }
                    // this information is not known here
                    pQuerySessionInformation[0].ipaddress = "";
                    // The single session is wrapped in a bodyTypeSessions, not a bare array as in
                    // the by-name query. Callers of the two opcodes therefore receive different
                    // result types.
                    pMessageBodyTypeSessions.session = pQuerySessionInformation;
                    // Set result buffer.
                    pResultData = (object)pMessageBodyTypeSessions;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                success = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return success;


        }
    }
}
