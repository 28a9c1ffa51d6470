/*
 * Loads a native toast-notification library from the executing assembly's directory and calls its
 * exports through delegates: one creates a Start menu shortcut, one shows an interactive toast
 * that answers through a managed callback, and one closes toasts. Init must succeed before the
 * shortcut and show methods run, because they call their delegates directly. Strings are copied
 * into CoTaskMem UTF-16 buffers, passed to native code and freed after the call returns. Two
 * static methods test the Windows version and need no Init. Dispose, also run by the finalizer,
 * closes open toasts and unloads the library.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

using Log4cplus = FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.AgentConfiguration;
using System.Reflection;

namespace FenbeRex.ZendaNex.UnmanagedInterface.ToastNotificationsEngineUtilities
{
    public class ToastNotificationsEngineUtilities : IDisposable
    {
        /// <summary>
        /// Signature native code calls back with: the notification ID and a pointer to the reply.
        /// </summary>
        public delegate void NotificationCallback(Int32 a_NotificationID, IntPtr a_NotificationReply);

        /// <summary>
        /// Each string travels as a pointer to a UTF-16 buffer and each flag as an Int32 of 0 or 1;
        /// the export returns 0 on failure.
        /// </summary>
        protected delegate Int32 InstallShortcutInStartMenuDelegate(IntPtr a_szShortcutPath, IntPtr a_szIConeFileName, IntPtr a_szTargetPath,
                                                                     IntPtr a_szWorkingPath, IntPtr a_szArguments, Int32 a_HotKey, Int32 a_bRefreshIcons, IntPtr a_AppID);

        /// <summary>
        /// The command ID goes as an integer and the callback as a raw function pointer; a return
        /// of 0 means the toast was not shown.
        /// </summary>
        protected delegate Int32 ShowToastNotificationsMessageWithUserInteractionDelegate(Int32 a_CommandID, IntPtr a_ToastNotificationsXml,
                                                                        IntPtr a_AppID, IntPtr a_NotificationCallback);

        protected delegate Int32 CloseToastNotificationsDelegate();

        protected delegate void FreeBufferDelegate(IntPtr a_pBuffer);

        /// <summary>
        /// Each of these delegates stays null until Init binds it to an export.
        /// </summary>
        private InstallShortcutInStartMenuDelegate m_InstallShortcutInStartMenuProc = null;
        private ShowToastNotificationsMessageWithUserInteractionDelegate m_ShowToastNotificationsMessageWithUserInteractionProc = null;
        private CloseToastNotificationsDelegate m_CloseToastNotificationsProc = null;
        private FreeBufferDelegate m_FreeBufferProc = null;
        /// <summary>
        /// Module handle from LoadLibrary; IntPtr.Zero means not loaded or already freed.
        /// </summary>
        private IntPtr m_Inst = IntPtr.Zero;

        public ToastNotificationsEngineUtilities()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Unloads the library if Dispose was never called.
        /// </summary>
        ~ToastNotificationsEngineUtilities()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Dispose();

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Returns false when the library cannot be loaded or an export cannot be bound; true means
        /// all four delegates are set.
        /// </summary>
        public virtual bool Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetCode = true;
            string szFenbeRexToastNotificationsEngineUtilitiesLibPath = null;
            IntPtr FunctionPointer = IntPtr.Zero;

            try
            {
                // The full path pins the DLL to the same directory as this assembly.
                szFenbeRexToastNotificationsEngineUtilitiesLibPath = Path.Combine(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FenbeRexToastNotificationsEngineUtilities.dll");

                m_Inst = ExternCalls.LoadLibrary(szFenbeRexToastNotificationsEngineUtilitiesLibPath);

                // On load failure every delegate stays null and false is returned.
                if (m_Inst == IntPtr.Zero)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to load library {0}, System Error {1}",
                                                                szFenbeRexToastNotificationsEngineUtilitiesLibPath, ExternCalls.GetLastError()));
                    bRetCode = false;
                }
                else
                {
                    // Get function pointer from dll
                    FunctionPointer = ExternCalls.GetProcAddress(m_Inst, "InstallShortcutInStartMenu");
                    // A missing export gives IntPtr.Zero, for which GetDelegateForFunctionPointer
                    // throws, so Init returns false through the catch while delegates bound before
                    // it stay set.
                    m_InstallShortcutInStartMenuProc = (InstallShortcutInStartMenuDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(
                                          FunctionPointer, typeof(InstallShortcutInStartMenuDelegate));

                    FunctionPointer = ExternCalls.GetProcAddress(m_Inst, "ShowToastNotificationsMessageWithUserInteraction");
                    m_ShowToastNotificationsMessageWithUserInteractionProc = (ShowToastNotificationsMessageWithUserInteractionDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(
                                          FunctionPointer, typeof(ShowToastNotificationsMessageWithUserInteractionDelegate));

                    FunctionPointer = ExternCalls.GetProcAddress(m_Inst, "CloseToastNotifications");
                    m_CloseToastNotificationsProc = (CloseToastNotificationsDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(
                                          FunctionPointer, typeof(CloseToastNotificationsDelegate));

                    FunctionPointer = ExternCalls.GetProcAddress(m_Inst, "FreeBuffer");
                    m_FreeBufferProc = (FreeBufferDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(
                                          FunctionPointer, typeof(FreeBufferDelegate));
                }
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), err.Message));
                bRetCode = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetCode;
        }

        /// <summary>
        /// Returns true only when SystemTools reports version 10.0.0 or later, and false if the
        /// check throws.
        /// </summary>
        public static bool IsToastNotificationsSupported()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetCode = true;

            try
            {
                // Check if running windows version is windows 10 or greater
                bRetCode = SystemTools.IsWindowsVersionOrGreater(10, 0, 0);

                if (bRetCode)
                {
                    Log4cplus.INFO_LogMessage("Info: The running windows is windows 10 or greater");
                }
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), err.Message));
                bRetCode = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetCode;
        }

        /// <summary>
        /// Returns true when SystemTools reports version 6.3.0 or later, and false otherwise or if
        /// the check throws.
        /// </summary>
        public static bool IsRunningWindows8OrGreater()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetCode = true;

            try
            {
                // Check if running windows version is windows 8 or greater
                bRetCode = SystemTools.IsWindowsVersionOrGreater(6, 3, 0);

                if (bRetCode)
                {
                    Log4cplus.INFO_LogMessage("Info: The running windows is windows 8 or greater");
                }
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), err.Message));
                bRetCode = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetCode;
        }

        /// <summary>
        /// Reads the shortcut name and an optional icon file from the agent configuration and
        /// creates a Start menu shortcut to the session utility executable beside this assembly,
        /// unless a file with that name already exists. Needs a successful Init because it ends in
        /// the native overload.
        /// </summary>
        public Error.Error InstallShortcutInStartMenu()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error Err = new Error.Error();
            string szShortcutInStartMenuPath = null;
            string szShortcutName = null;
            string szIconFileName = null;
            string szShortcutIconeFilePath = null;
            string szLandetroAgentLocation = null;
            string szTargetPath = null;
            AgentConfig pAgentConfig = null;

            try
            {
                // Get reference to initialized agent config 
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

                // Load agent configuration file
                Err = pAgentConfig.LoadConf();

                // Without the configuration nothing else is attempted and the load error is
                // returned.
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to load agent config path");
                }
                else
                {
                    szLandetroAgentLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // The target is wrapped in double quotes so a directory containing spaces
                    // stays a single path.
                    szTargetPath = string.Format("\"{0}\"", Path.Combine(szLandetroAgentLocation, "FenbeRexSessionUtilities.exe"));

                    Err = ConfigurationHelper.GetPropertiesValue(pAgentConfig, "ShortcutHandler", "SubmitSRShortcut", ref szShortcutName);
                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to get Properties {0} value from agent config file",
                                                                  "SubmitSRShortcut"));
                    }
                    else
                    {
                        // For example a configured name Help becomes Help.lnk inside the Programs
                        // subfolder of the current user's Start Menu folder.
                        szShortcutName = szShortcutName + ".lnk";
                        szShortcutInStartMenuPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs");
                        szShortcutInStartMenuPath = Path.Combine(szShortcutInStartMenuPath, szShortcutName);
                        Log4cplus.INFO_LogMessage(string.Format("Info: The start menu shortcut path is: {0}", szShortcutInStartMenuPath));

                        Err = ConfigurationHelper.GetPropertiesValue(pAgentConfig, "ShortcutHandler", "IconFileName", ref szIconFileName);
                        // A missing or empty icon setting still lets the shortcut be created with
                        // no icon; Err is not reset after this lookup, so its result is what the
                        // method returns even when the shortcut is then made.
                        if (!Err.Success || string.IsNullOrEmpty(szIconFileName))
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Info: The Properties {0} has no value", "IconFileName"));
                            szShortcutIconeFilePath = null;
                        }
                        else
                        {
                            szShortcutIconeFilePath = Path.Combine(szLandetroAgentLocation, szIconFileName);
                        }

                        // Only the file's existence is checked, so an existing shortcut with
                        // another target or icon is left unchanged.
                        if (File.Exists(szShortcutInStartMenuPath))
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Info: The start menu shortcut path already exists not need to create it"));
                        }
                        else
                        {
                            // Passes arguments "hotkeyevent", hotkey 0, no icon refresh and the
                            // fixed app ID; a false result is only logged and leaves Err
                            // unchanged.
                            if (!InstallShortcutInStartMenu(szShortcutInStartMenuPath, szShortcutIconeFilePath, szTargetPath, szLandetroAgentLocation,
                                                             "hotkeyevent", 0, false, "com.fenberex.agent"))
                            {
                                Log4cplus.ERROR_LogMessage("Error: Failed to install shortcut in start menu");
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Err.SetError(err);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return Err;
        }

        /// <summary>
        /// Copies each string into a CoTaskMem UTF-16 buffer, turns the bool into 0 or 1, calls the
        /// native export and frees the buffers; returns true unless the export returns 0 or
        /// something throws.
        /// </summary>
        public bool InstallShortcutInStartMenu(string a_szShortcutPath, string a_szIConeFileName, string a_szTargetPath, string a_szWorkingPath,
                                                 string a_szArguments, Int32 a_HotKey, bool a_bRefreshIcons, string a_AppID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetCode = true;
            IntPtr ShortcutPath = IntPtr.Zero;
            IntPtr pIConeFileName = IntPtr.Zero;
            IntPtr TargetPath = IntPtr.Zero;
            IntPtr WorkingPath = IntPtr.Zero;
            IntPtr Arguments = IntPtr.Zero;
            IntPtr AppID = IntPtr.Zero;
            Int32 bRefreshIcons = 0;

            try
            {
                ShortcutPath = Marshal.StringToCoTaskMemUni(a_szShortcutPath);
                TargetPath = Marshal.StringToCoTaskMemUni(a_szTargetPath);
                WorkingPath = Marshal.StringToCoTaskMemUni(a_szWorkingPath);
                Arguments = Marshal.StringToCoTaskMemUni(a_szArguments);
                AppID = Marshal.StringToCoTaskMemUni(a_AppID);

                // A null or empty icon stays IntPtr.Zero so native code receives a null pointer;
                // the other strings are converted even when empty, and a null one becomes
                // IntPtr.Zero.
                if (!string.IsNullOrEmpty(a_szIConeFileName))
                {
                    pIConeFileName = Marshal.StringToCoTaskMemUni(a_szIConeFileName);
                }

                if (a_bRefreshIcons)
                {
                    bRefreshIcons = 1;
                }

                // Init must have succeeded; a null delegate throws here and the method returns
                // false from the catch.
                if (m_InstallShortcutInStartMenuProc(ShortcutPath, pIConeFileName, TargetPath, WorkingPath, Arguments, a_HotKey, bRefreshIcons, AppID) == 0)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to install shortcut in start menu");
                    bRetCode = false;
                }

                // Each buffer is freed only if it was allocated, which covers the optional icon
                // and any null string.
                if (ShortcutPath != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(ShortcutPath);
                }

                if (pIConeFileName != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIConeFileName);
                }

                if (TargetPath != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(TargetPath);
                }

                if (WorkingPath != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(WorkingPath);
                }

                if (Arguments != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(Arguments);
                }

                if (AppID != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(AppID);
                }
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                                         System.Runtime.InteropServices.Marshal.GetLastWin32Error(), err.Message));
                bRetCode = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetCode;
        }

        /// <summary>
        /// Can be called before Init or after Dispose because it checks the delegate; the native
        /// return value is ignored, so true only means nothing threw.
        /// </summary>
        public bool CloseAllNotifications()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetCode = true;

            try
            {
                if (m_CloseToastNotificationsProc != null)
                {
                    m_CloseToastNotificationsProc();
                }
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), err.Message));
                bRetCode = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetCode;
        }

        /// <summary>
        /// Builds the toast XML for the command, then passes it, the app ID and a function pointer
        /// for the callback to native code. The command ID is parsed with Convert.ToInt32: "42" is
        /// sent as 42, null becomes 0, and a non-numeric string throws FormatException so the
        /// method returns false.
        /// </summary>
        public bool ShowInteractiveToastNotification(string a_AppIDString, string a_CommandID,
                                          BaseNotificationData a_BaseNotificationData, NotificationCallback a_NotificationCallback)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetCode = true;
            string szToastNotificationsXml = null;
            IntPtr ToastNotificationsXml = IntPtr.Zero;
            IntPtr AppID = IntPtr.Zero;
            IntPtr NotificationCallback = IntPtr.Zero;

            try
            {
                // Build toast notifications xml
                bRetCode = a_BaseNotificationData.BuildToastNotificationsXml(a_CommandID, ref szToastNotificationsXml);
                if (!bRetCode)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to build toast notifications xml");
                }
                else
                {
                    AppID = Marshal.StringToCoTaskMemUni(a_AppIDString);
                    ToastNotificationsXml = Marshal.StringToCoTaskMemUni(szToastNotificationsXml);

                    // Only the raw pointer reaches native code, so the caller must keep the
                    // delegate instance referenced while a toast can still answer, or the garbage
                    // collector may collect it.
                    NotificationCallback = Marshal.GetFunctionPointerForDelegate(a_NotificationCallback);

                    if (m_ShowToastNotificationsMessageWithUserInteractionProc(Convert.ToInt32(a_CommandID), ToastNotificationsXml,
                                                                                 AppID, NotificationCallback) == 0)
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to show  toast notifications");
                        bRetCode = false;
                    }
                }

                // The buffers are freed as soon as the native call returns, so native code has to
                // copy the strings if it needs them afterwards; when the XML build fails both
                // pointers are still zero and nothing is freed.
                if (AppID != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(AppID);
                }

                if (ToastNotificationsXml != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(ToastNotificationsXml);
                }
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                                          Marshal.GetLastWin32Error(), err.Message));
                bRetCode = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetCode;
        }

        /// <summary>
        /// Toasts are closed before the library is freed because the close delegate points into it.
        /// Clearing that delegate and zeroing m_Inst means a second call, such as the finalizer's
        /// after an explicit Dispose, does nothing.
        /// </summary>
        public void Dispose()
        {
            CloseAllNotifications();

            if (m_Inst != IntPtr.Zero)
            {
                ExternCalls.FreeLibrary(m_Inst);
                m_Inst = IntPtr.Zero;

                m_CloseToastNotificationsProc = null;
            }
        }
    }
}
