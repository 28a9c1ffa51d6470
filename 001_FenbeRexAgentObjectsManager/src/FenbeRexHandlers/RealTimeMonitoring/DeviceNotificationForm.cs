/*
 * Listens for Windows device-change messages on its own background message loop and passes them on
 * as a parameterless event. Init builds the thread, application context and window parameters.
 * Start runs Run on that thread, which creates a hidden native window and pumps its messages, and
 * WndProc raises the event. Stop tears both down and waits for the thread, so calls go Init,
 * Start, Stop, and each logs and returns false rather than throwing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.RealTimeMonitoring
{
    class DeviceNotificationForm : NativeWindow
    {
        public delegate void DeviceNotificationDelegate();
	    private const int WM_DEVICECHANGE = 0x219;
	    private const int DBT_DEVICEARRIVAL = 0x8000;
	    private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        protected Thread m_ListenerThread;
        protected ApplicationContext m_pApplicationContext;
        protected CreateParams m_pCreateParams;

        /// <summary>
        /// Raised on the listener thread, not the caller's, so handlers must marshal any UI work
        /// themselves.
        /// </summary>
        public event DeviceNotificationDelegate OnDeviceNotificationEvent;
		public bool Init()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool bRet = true;
			try
			{
                // The thread is only created here and runs nothing until Start; a Thread can start
                // only once, so a second Start returns false.
                m_ListenerThread = new Thread(Run);
                m_pApplicationContext = new ApplicationContext();
                m_pCreateParams = new CreateParams();
			}
			catch(Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
				bRet = false;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRet;
		}

		public bool Start()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool bRet = true;
			try
			{
                m_ListenerThread.Start();
			}
			catch(Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
				bRet = false;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRet;
		}

		public bool Stop()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool bRet = true;
			try
			{
                // The window is detached and destroyed before the loop ends, and Join then blocks
                // until Run returns; without an earlier Init these fields are null and Stop
                // returns false.
                ReleaseHandle();
                DestroyHandle();
                m_pApplicationContext.Dispose();
                m_pApplicationContext.ExitThread();
                m_ListenerThread.Join();
			}
			catch(Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
				bRet = false;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRet;
		}

        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                // The handle belongs to the thread that creates it, so creating it here lets this
                // thread's loop deliver its messages to WndProc.
                CreateHandle(m_pCreateParams);
				Application.Run(m_pApplicationContext);
            }
			catch(Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
			}
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected  override void WndProc(ref Message m)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            base.WndProc(ref m);
            // Only the message code is checked, so arrivals, removals and every other
            // device-change kind raise the same event.
            if (m.Msg == WM_DEVICECHANGE)
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: Device notification occurred"));
                if (OnDeviceNotificationEvent != null)
                {
                    OnDeviceNotificationEvent();
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
