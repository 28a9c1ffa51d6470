using System;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
 
namespace FenbeRex.AgentObjectsManager.FenbeRexHandler
{
	class ReportSessionHelper
	{
		/// <summary>
		/// Expects pData to be a Dictionary&lt;string,string&gt; that holds the user under the name
		/// of eBroadCastServerKeys.DomainName. The found id is written back into that same
		/// dictionary under "SESSION_ID", so the caller sees it through its own reference. Returns
		/// false when the name has no backslash or when any step throws, including Add when
		/// "SESSION_ID" is already in the dictionary.
		/// </summary>
		protected static bool InvokeReportSession(DeviceInfoClass a_pReportSessionDevice, ref object pData)
		{
			bool fRetVal = true;
			object oData = null;

			string szSessionID = null;

			Dictionary<String, String> oInDic = (Dictionary<String, String>)pData;
			DeviceManagerReportSessionInternal oInputReportSessionInternal = null;

			string szTargetLogInUserName = null;
			int iPlace = 0;

			Log4cplus.DEBUG_LogMessage("Enter");

			try
			{
				szTargetLogInUserName = oInDic[Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.DomainName)];
				oInputReportSessionInternal = new DeviceManagerReportSessionInternal();

				Log4cplus.INFO_LogMessage(String.Format("Info: Need to find the session id of the user name {0}", szTargetLogInUserName));
				// Splits at the first backslash: "CORP\jdoe" gives domain "CORP" and user "jdoe",
				// while a bare "jdoe" gives -1 and the call fails.
				iPlace = szTargetLogInUserName.IndexOf('\\');

				if (-1 != iPlace)
				{
					oInputReportSessionInternal.m_DomainName = szTargetLogInUserName.Substring(0, iPlace);
					oInputReportSessionInternal.m_UserName = szTargetLogInUserName.Substring(iPlace + 1);

					oData = oInputReportSessionInternal;

					// The device replaces oData with an array of session records for the user.
					// Only the first entry's id is used, and an empty array throws into the catch
					// below.
					a_pReportSessionDevice.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_QUERY_SESSION_ID, ref oData);

					szSessionID = ((bodyTypeSessionsSession[])oData)[0].sessionid;
					Log4cplus.INFO_LogMessage(String.Format("Info: The session id of the user: {0}\\{1} is: {2}", oInputReportSessionInternal.m_DomainName, oInputReportSessionInternal.m_UserName, szSessionID));
					oInDic.Add("SESSION_ID", szSessionID);
				}
				else
				{
					Log4cplus.ERROR_LogMessage(String.Format("Error: Invalid Parameters, FenbeRex Server did not send the target domain name to the user, aboard command"));
					fRetVal = false;
				}
			}
			catch (System.Exception exc)
			{
				Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
				fRetVal = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return fRetVal;
		}

		/// <summary>
		/// Resolves the "ReportSessions" device and delegates to InvokeReportSession. On success
		/// the caller's dictionary now holds "SESSION_ID"; any failure or exception is logged and
		/// returned as false.
		/// </summary>
		public static bool GetUserSessionID(object pData)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			bool fRetVal = true;
			DeviceInfoClass oDeviceInfo = null;
			eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;

			try
			{
				eError = CSingleton<DeviceManager>.CreateInstance().FindDeviceInfo("ReportSessions", out oDeviceInfo);

				if (eError != eSAEnumerationsError.SAHW_NO_ERR)
				{
					Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to find device {0} Error {1},", "ReportSessions", Enum.GetName(typeof(eSAEnumerationsError), eError)));
					fRetVal = false;
				}
				else if (false == InvokeReportSession(oDeviceInfo, ref pData))
				{
					Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to find session id"));
					fRetVal = false;
				}
			}
			catch (System.Exception exc)
			{
				Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), exc.Message));
				fRetVal = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return fRetVal;
		}

		/// <summary>
		/// Has no try/catch, so exceptions from the device call, or from indexing an empty session
		/// list, reach the caller. a_szTargetDomainAndUserName is written only when a report comes
		/// back.
		/// </summary>
		public static bool GetLogInUserNameBySessionID(UInt32 a_SessionID, ref String a_szTargetDomainAndUserName)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			bool fRetVal = true;

			DeviceInfoClass oDeviceInfo = null;
			eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
			bodyTypeSessions oReport = null;
			object pData = null;

			eError = CSingleton<DeviceManager>.CreateInstance().FindDeviceInfo("ReportSessions", out oDeviceInfo);

			if (eError != eSAEnumerationsError.SAHW_NO_ERR)
			{
				Log4cplus.ERROR_LogMessage(String.Format("Error: Can not find device {0} Error {1},", "ReportSessions", Enum.GetName(typeof(eSAEnumerationsError), eError)));
				fRetVal = false;
			}
			else
			{
				// The device reads m_SessionID and replaces pData with a bodyTypeSessions report,
				// or with null when nothing was found.
				pData = new DeviceManagerReportSessionInternal() { m_SessionID = (int)a_SessionID, m_UserName = null, m_DomainName = null};
				
				oDeviceInfo.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_QUERY_USER_NAME_BY_SESSION_ID, ref pData);
				oReport = (bodyTypeSessions)pData;
         
				if (oReport == null)
				{
					Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to find Login user name to Session id: {0}", a_SessionID));
					fRetVal = false;
				}
				else if (String.IsNullOrEmpty(oReport.session[0].domain))
				{
					a_szTargetDomainAndUserName = oReport.session[0].userName;
				}
				else
				{
					a_szTargetDomainAndUserName = string.Format("{0}\\{1}", oReport.session[0].domain, oReport.session[0].userName);
				}
			}
			
			Log4cplus.DEBUG_LogMessage("Leave");

			return fRetVal;
		}

		/// <summary>
		/// Reports its outcome as an Error rather than a bool. a_iActiveSessionID stays -1 unless
		/// an active session with a numeric id is found.
		/// </summary>
		public static Error GetActiveSessionID(ref int a_iActiveSessionID)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error oError = new Error();

			DeviceInfoClass oDeviceInfo = null;
			eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
			object pData = null;

			a_iActiveSessionID = -1;

			try
			{
				eError = CSingleton<DeviceManager>.CreateInstance().FindDeviceInfo("ReportSessions", out oDeviceInfo);

				if (eError != eSAEnumerationsError.SAHW_NO_ERR)
				{
					oError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, String.Format("Error: Failed to find device info {0} Error = {1}", "ReportSessions", Enum.GetName(typeof(eSAEnumerationsError), eError)));
					Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
				}
				else
				{
					// With SAHW_QUERY_SESSION and null input, the device returns a whole message
					// whose body item holds the session list.
					oDeviceInfo.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_QUERY_SESSION, ref pData);

					if(null == pData)
					{
						oError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, String.Format("Failed to run report sessions"));
						Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
					}

					bodyTypeSessions other = (bodyTypeSessions)((messageType)pData).body.Item;

					// Status is compared to "active" without regard to case, and the scan does not
					// stop at a match, so the last active session wins: sessions 1 "Disconnected",
					// 2 "Active" and 5 "ACTIVE" give 5. A non-numeric id sets the error and ends
					// the scan, keeping any id found before it.
					foreach (bodyTypeSessionsSession session in other.session)
					{
						if (session.sessionstatus.ToLower() != "Active".ToLower())
						{
							continue;
						}

						try
						{
							a_iActiveSessionID = Int32.Parse(session.sessionid);
						}
						catch (System.Exception exc)
						{
							oError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, String.Format("The Sessions string is not number {0}", session.sessionid), exc);
							Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());

							break;
						}
					}
				}
			}
			catch (System.Exception exc)
			{
				oError.SetError(exc);
				Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return oError;
		}

		/// <summary>
		/// Asks the target session itself whether its workstation is locked, using a helper process
		/// started in that session that replies over a per-session named pipe.
		/// a_SessionLockActivated is cleared first, so it is true only after a "Lock" reply; any
		/// failed step returns that step's Error with the flag still false. a_TargetUserName is
		/// used only for logging.
		/// </summary>
		public static Error CheckIfUserIsActiveAndNotLocked(int a_SessionID, String a_TargetUserName, ref bool a_SessionLockActivated)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error oRetVal = new Error();
			CreateProcessInSessionUtility oShowUIInADesltopUtility = null;
			UnmanagedNamePipeUtility oNamePipeUtility = null;
			IntPtr pNamePipeObject = IntPtr.Zero;
			string szNamePipeName = null;
			string szSessionUtilitiesPath = null;
			string szCmdLine = null;
			Process oSessionUtilitiesProcess = null;
			byte[] MsgBuf = null;
			String szMsg = null;

			try
			{
				a_SessionLockActivated = false;

				oNamePipeUtility = CSingleton<UnmanagedNamePipeUtility>.CreateInstance();
				oRetVal = oNamePipeUtility.Init();

				if (false == oRetVal.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to init Unmanaged Name Pipe Utility");
					return oRetVal;
				}

				oRetVal = oNamePipeUtility.CreateNamePipeUnmanagedObject(ref  pNamePipeObject);

				if (false == oRetVal.Success)
				{
					Log4cplus.ERROR_LogMessage(String.Format("Failed to create unmanaged name pipe object"));
					return oRetVal;
				}

				// One pipe name per session keeps checks for different sessions apart: session 2
				// gives \\.\pipe\lockworkstation_2.
				szNamePipeName = String.Format("\\\\.\\pipe\\lockworkstation_{0}", a_SessionID);

				oShowUIInADesltopUtility = new CreateProcessInSessionUtility();
				oRetVal = oShowUIInADesltopUtility.Init();

				if (false == oRetVal.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to init create process in session utility");
					return oRetVal;
				}

				szSessionUtilitiesPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FenbeRexSessionUtilities.exe");
				szCmdLine = String.Format("\"{0}\" \"{1}\" \"{2}\"", szSessionUtilitiesPath, "lockworkstation", szNamePipeName);

				// The helper is started before the connect so that it can bring up the pipe named
				// on its command line. Its path comes from this assembly's own folder, and the
				// returned process id is wrapped in a Process so that it can be awaited and
				// disposed.
				oSessionUtilitiesProcess = Process.GetProcessById((int)oShowUIInADesltopUtility.CreateProcessInSession((uint)a_SessionID, szCmdLine, 0));

				oRetVal = oNamePipeUtility.ConnectToPipeServer(pNamePipeObject, szNamePipeName, 10u);

				if (false == oRetVal.Success)
				{
					Log4cplus.ERROR_LogMessage(String.Format("Failed to Connect To Pipe Server"));
					return oRetVal;
				}

				oRetVal = oNamePipeUtility.ReadMessageFromPipe(pNamePipeObject, ref MsgBuf);

				if (false == oRetVal.Success)
				{
					Log4cplus.ERROR_LogMessage(String.Format("Failed to read message from pipe"));
					return oRetVal;
				}

				oSessionUtilitiesProcess.WaitForExit();
				// The reply is decoded as UTF-16 and compared without regard to case. Any text
				// other than "lock" or "unlock" leaves the flag false and logs nothing.
				szMsg = Encoding.Unicode.GetString(MsgBuf);

				if (szMsg.ToLower() == "Lock".ToLower())
				{
					a_SessionLockActivated = true;
					Log4cplus.Persistent_LogMessage(String.Format("The user {0} has lock his screen", a_TargetUserName));
				}
				else if (szMsg.ToLower() == "UnLock".ToLower())
				{
					Log4cplus.INFO_LogMessage("The session is not locked");
				}
			}
			catch (System.Exception exc)
			{
				oRetVal.SetError(exc);
				Log4cplus.ERROR_LogMessage(oRetVal.BuildErrorReport());
			}
			finally
			{
				// Also runs on the early returns above, so the unmanaged pipe object, the launch
				// utility and the process handle are released on every path that created them.
				if (pNamePipeObject != IntPtr.Zero)
				{
					oNamePipeUtility.ReleaseResources(pNamePipeObject);
				}

				if (null != oShowUIInADesltopUtility)
				{
					oShowUIInADesltopUtility.Dispose();
				}

				if (null != oSessionUtilitiesProcess)
				{
					oSessionUtilitiesProcess.Dispose();
				}

				Log4cplus.DEBUG_LogMessage("Leave");
			}

			return oRetVal;
		}
	}
}
