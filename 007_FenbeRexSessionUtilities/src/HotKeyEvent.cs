using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

using FenbeRex.BelveRex;

namespace FenbeRex.SessionUtilities
{
    /// <summary>
    /// "hotkeyevent" (the arguments of the F11 shortcut): connects to the agent's hot key pipe (001
    /// HotKeyNamePipeServer) and sends the session id of this process as one 4-byte DWORD, which the
    /// agent reads to start the F11 action in that session.
    /// </summary>
    class HotKeyEvent
    {
        protected const string HOT_KEY_PIPE_NAME = @"\\.\pipe\FenberexHotKeyPipe";
        protected const uint HOT_KEY_PIPE_CONNECT_TIME_OUT = 10;

        public static eExitCodes InvokeHotKeyEvent(string[] a_Args)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();
            eExitCodes l_eRetCode = eExitCodes.eNoError;
            UnmanagedNamePipeUtility l_pUnmanagedNamePipeUtility = null;
            IntPtr l_pUnmanagedStorage = IntPtr.Zero;
            IntPtr l_pSessionId = IntPtr.Zero;
            uint l_dwSessionId = 0;

            try
            {
                l_dwSessionId = (uint)Process.GetCurrentProcess().SessionId;

                l_pUnmanagedNamePipeUtility = CSingleton<UnmanagedNamePipeUtility>.CreateInstance();
                l_oError = l_pUnmanagedNamePipeUtility.Init();
                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to initialization unmanaged name pipe utility");
                    l_eRetCode = eExitCodes.eErrorinHotKeyEvent;
                    goto Label_EndInvokeHotKeyEvent;
                }

                l_oError = l_pUnmanagedNamePipeUtility.CreateNamePipeUnmanagedObject(ref l_pUnmanagedStorage);
                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to create Unmanaged name pipe object");
                    l_eRetCode = eExitCodes.eErrorinHotKeyEvent;
                    goto Label_EndInvokeHotKeyEvent;
                }

                l_oError = l_pUnmanagedNamePipeUtility.ConnectToPipeServer(l_pUnmanagedStorage, HOT_KEY_PIPE_NAME, HOT_KEY_PIPE_CONNECT_TIME_OUT);
                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to connect to the hot key pipe {0}", HOT_KEY_PIPE_NAME));
                    l_eRetCode = eExitCodes.eErrorinHotKeyEvent;
                    goto Label_EndInvokeHotKeyEvent;
                }

                l_pSessionId = Marshal.AllocHGlobal(sizeof(uint));
                Marshal.Copy(BitConverter.GetBytes(l_dwSessionId), 0, l_pSessionId, sizeof(uint));

                l_oError = l_pUnmanagedNamePipeUtility.WriteToPipe(l_pUnmanagedStorage, l_pSessionId, sizeof(uint));
                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to write the session id to the hot key pipe {0}", HOT_KEY_PIPE_NAME));
                    l_eRetCode = eExitCodes.eErrorinHotKeyEvent;
                    goto Label_EndInvokeHotKeyEvent;
                }

                Log4cplus.INFO_LogMessage(string.Format("Info: Hot key event sent for session {0}", l_dwSessionId));
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
                l_eRetCode = eExitCodes.eErrorinHotKeyEvent;
            }

            Label_EndInvokeHotKeyEvent:
            if (l_pSessionId != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(l_pSessionId);
            }
            if (l_pUnmanagedStorage != IntPtr.Zero)
            {
                l_pUnmanagedNamePipeUtility.ReleaseResources(l_pUnmanagedStorage);
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_eRetCode;
        }
    }
}
