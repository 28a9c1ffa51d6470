/*
 * Turns a machine-wide named event into a handler notification. Init creates the event with access
 * for the Everyone account and prepares a wait thread, and Start runs that thread. Run then blocks
 * on both a private stop event and the named event, calling Notify with SAHW_POP_UP_EXIT_EVENT
 * each time the named event is signaled. Stop sets the stop event and joins the thread; Dispose
 * and the finalizer both go through Stop before closing the named event. m_bIsInstall and
 * m_bIsThreadOnLine gate each step, so a repeated Init, Start or Stop only logs a warning.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.ObjectManagerHelper
{
	/// <summary>
	/// Waits on a machine-wide named event that the pop-up process signals on exit, and forwards it
	/// as SAHW_POP_UP_EXIT_EVENT to registered handlers.
	/// </summary>
	public class PopUpManager : Handler, IDisposable
	{
		/// <summary>
		/// The well-known SID of the Everyone group, which Init resolves to an account name for the
		/// event's access rule.
		/// </summary>
		protected const string POPUP_MANAGER_EVERYONE_SID = "S-1-1-0";

		/// <summary>
		/// Auto-reset, so each Set wakes one wait in Run and yields one notification.
		/// </summary>
		private EventWaitHandle m_EventForSessionUtilitiesClose = null;

		private bool m_bIsInstall = false;

		private Thread m_WaitThread;

		private AutoResetEvent m_StopEvent;

		/// <summary>
		/// Shared between the caller's thread and the wait thread: Start sets it before starting
		/// the thread, Stop clears it before signaling m_StopEvent, and Run loops while it is true.
		/// </summary>
		private Boolean m_bIsThreadOnLine = false;

		~PopUpManager()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Dispose();

			Log4cplus.DEBUG_LogMessage("Leave");
		}

		public override FenbeRex.BelveRex.eSAEnumerationsError Init()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			FenbeRex.BelveRex.eSAEnumerationsError retVal = FenbeRex.BelveRex.eSAEnumerationsError.SAHW_NO_ERR;
			System.Security.AccessControl.EventWaitHandleSecurity oEventWaitHandleSecurity = null;
			System.Security.AccessControl.EventWaitHandleAccessRule oEventWaitHandleAccessRule = null;
			String szUserName = null;

			try
			{
				if (m_bIsInstall)
				{
					Log4cplus.WARN_LogMessage("Object already init");
				}
				else if (false == ConvertSIDStringIntoNtUserString(POPUP_MANAGER_EVERYONE_SID, ref szUserName))
				{
					Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to convert sid string into nt user"));
					retVal = FenbeRex.BelveRex.eSAEnumerationsError.SAHW_ERR_INTERNAL;
				}
				else
				{
					oEventWaitHandleSecurity = new EventWaitHandleSecurity();
					// Everyone gets Synchronize, to wait, and Modify, to set or reset, so
					// processes running under other accounts can signal the event. The Global\
					// prefix puts the name in the machine-wide namespace rather than the caller's
					// session.
					oEventWaitHandleAccessRule = new EventWaitHandleAccessRule(szUserName, EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow);
					oEventWaitHandleSecurity.AddAccessRule(oEventWaitHandleAccessRule);

					// If an event with this name already exists, the constructor opens it, and the
					// access control below is then applied to that existing object.
					m_EventForSessionUtilitiesClose = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\EventForSessionUtilitiesClose");
					m_EventForSessionUtilitiesClose.SetAccessControl(oEventWaitHandleSecurity);

					// The thread object is only created here; Start is what runs it.
					m_WaitThread = new Thread(Run);

					m_StopEvent = new AutoResetEvent(false);
					m_bIsInstall = true;
				}
			}
			catch (System.Exception exc)
			{
				Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
				retVal = FenbeRex.BelveRex.eSAEnumerationsError.SAHW_ERR_INTERNAL;
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return retVal;
		}

		public override bool Enable(bool _Enable, Int64 ID)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public override FenbeRex.BelveRex.eSAEnumerationsError IsInstalled()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			FenbeRex.BelveRex.eSAEnumerationsError retVal = FenbeRex.BelveRex.eSAEnumerationsError.SAHW_NO_ERR;

			if (false == m_bIsInstall)
			{
				retVal = FenbeRex.BelveRex.eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			
			return retVal;
		}

		/// <summary>
		/// Returns false before Init, and a second call while the thread runs only logs a warning.
		/// </summary>
		public override bool Start()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool retVal = true;

			try
			{
				if (FenbeRex.BelveRex.eSAEnumerationsError.SAHW_NO_ERR != IsInstalled())
				{
					Log4cplus.ERROR_LogMessage("The Object Is not Init");
					retVal = false;
				}
				else if (m_bIsThreadOnLine)
				{
					Log4cplus.WARN_LogMessage("The Thread is already running");
				}
				else
				{
					m_bIsThreadOnLine = true;
					m_WaitThread.Start();
				}
			}
			catch (System.Exception exc)
			{
				Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
				retVal = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return retVal;
		}

		public override void Stop()
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			try
			{
				if (false == m_bIsThreadOnLine)
				{
					Log4cplus.WARN_LogMessage(String.Format("Warning: The Thread is not running"));
				}
				else
				{
					// The flag is cleared before the stop event is set, so Run's loop test is
					// already false when WaitAny returns index 0. Join then blocks until Run has
					// returned.
					m_bIsThreadOnLine = false;
					m_StopEvent.Set();
					m_WaitThread.Join();
				}
			}
			catch (System.Exception exc)
			{
				Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
			}

			Log4cplus.DEBUG_LogMessage("Leave");
		}

		public override FenbeRex.BelveRex.eSAEnumerationsError InvokeAction(FenbeRex.BelveRex.eSAHWEventID iOpcode, object pData, ref object pResultData)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		protected void Run()
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			// WaitAny returns the lowest signaled index, so the stop event at 0 takes priority
			// over a pending exit event at 1.
			WaitHandle[] oWaitHandles = new WaitHandle[]{ m_StopEvent, m_EventForSessionUtilitiesClose};

			int iSignaledHandle = 0;

			do
			{
				try
				{
					if (false == m_bIsThreadOnLine)
					{
						// continue jumps to the while test, which is false here, so the thread
						// ends without waiting.
						continue;
					}

					iSignaledHandle = WaitHandle.WaitAny(oWaitHandles);

					switch (iSignaledHandle)
					{
						case 0:
					{
						Log4cplus.INFO_LogMessage(String.Format("Info: Stop Event occurred"));
						m_bIsThreadOnLine = false;
						break;
					}

						case 1:
					{
						Log4cplus.INFO_LogMessage(String.Format("Info: Popup process send exit event, send notify command to all registered process"));
						SendNotify();
						break;
					}
					}
				}
				catch (System.Exception exc)
				{
					// An exception is logged and the loop carries on for as long as the flag stays
					// set.
					Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
				}
			}
			while (m_bIsThreadOnLine);

			Log4cplus.DEBUG_LogMessage("Leave");
		}
		
		protected void SendNotify()
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Object oData = null;

			try
			{
				// Handlers receive the event ID with a null data object.
				Notify(FenbeRex.BelveRex.eSAHWEventID.SAHW_POP_UP_EXIT_EVENT, ref oData);
			}
			catch (System.Exception exc)
			{
				Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
			}

			Log4cplus.DEBUG_LogMessage("Leave");
		}

		/// <summary>
		/// Resolves POPUP_MANAGER_EVERYONE_SID to its NTAccount form, such as "Everyone", and
		/// writes it to a_szUserName. Returns false if the translation throws.
		/// </summary>
		protected bool ConvertSIDStringIntoNtUserString(String a_szSidUserName, ref String a_szUserName)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool retVal = true;
			System.Security.Principal.SecurityIdentifier oSid = null;

			try
			{
				oSid = new SecurityIdentifier(POPUP_MANAGER_EVERYONE_SID);
				a_szUserName = oSid.Translate(typeof(NTAccount)).ToString();
				Log4cplus.INFO_LogMessage(String.Format("Info: SID String: {0} User Name {1}", a_szSidUserName, a_szUserName));
			}
			catch (System.Exception exc)
			{
				Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message));
				retVal = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return retVal;
		}

		/// <summary>
		/// Can be called more than once: Stop only warns when the thread is not running, and the
		/// event is set to null after Close.
		/// </summary>
		public void Dispose()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Stop();

			if (null != m_EventForSessionUtilitiesClose)
			{
				m_EventForSessionUtilitiesClose.Close();
				m_EventForSessionUtilitiesClose = null;
			}

			Log4cplus.DEBUG_LogMessage("Leave");
		}
	}
}
