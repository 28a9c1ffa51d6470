using System;

using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Reflection;
using System.IO;


namespace FenbeRex.BelveRex
{
    /// <summary>
    /// Deletes machine-wide registry keys by running regedit.exe silently on a generated .reg file.
    /// It chooses which regedit to run and whether WOW64 file-system redirection must be turned off
    /// for it.
    /// </summary>
    public class DeleteRegistryUtilities
    {
        private delegate bool Wow64RevertWow64FsRedirectionDelegate(IntPtr ptr);
        private Wow64RevertWow64FsRedirectionDelegate m_pWow64RevertWow64FsRedirection;
        private delegate bool Wow64DisableWow64FsRedirectionDelegate(out IntPtr ptr);
        private Wow64DisableWow64FsRedirectionDelegate m_pWow64DisableWow64FsRedirection;

        private const int CSIDL_WINDOWS = 0x0024;   // Windows folder.

        /// <summary>
        /// The WOW64 redirection functions are looked up at run time, so the class still loads
        /// where kernel32 does not export them.
        /// </summary>
        public DeleteRegistryUtilities()
        {
            IntPtr handle_KernelDLL = System.IntPtr.Zero;
            IntPtr handle_Proc      = System.IntPtr.Zero;

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                handle_KernelDLL = ExternCalls.LoadLibrary("kernel32.dll");

                handle_Proc = ExternCalls.GetProcAddress(handle_KernelDLL, "Wow64DisableWow64FsRedirection");
            }
            catch (Exception exp)
            {
                // Where kernel32 itself is absent the lookup throws; the functions count as absent.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: System Description {0}", exp.Message));
            }
            // A zero address means the disable function is absent. Both delegates then stay null
            // and redirection is never touched.
            if (handle_Proc == IntPtr.Zero)
            {
                m_pWow64RevertWow64FsRedirection = null;
                m_pWow64DisableWow64FsRedirection = null;
            }
            else 
            {
                m_pWow64DisableWow64FsRedirection = (Wow64DisableWow64FsRedirectionDelegate)
                    Marshal.GetDelegateForFunctionPointer(handle_Proc, typeof(Wow64DisableWow64FsRedirectionDelegate));

                // The revert function is looked up only after the disable function was found.
                handle_Proc = ExternCalls.GetProcAddress(handle_KernelDLL, "Wow64RevertWow64FsRedirection");
                m_pWow64RevertWow64FsRedirection = (Wow64RevertWow64FsRedirectionDelegate)
                    Marshal.GetDelegateForFunctionPointer(handle_Proc, typeof(Wow64RevertWow64FsRedirectionDelegate));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }


        /// <summary>
        /// Deletes a key under HKEY_LOCAL_MACHINE by importing a removal script with regedit.exe.
        /// </summary>
        /// <param name="a_szRegistryPathToDelete"> "software/mybros/myapp" deletes \HKEY_LOCAL_MACHINE\software\mybros\myapp </param>
        /// <param name="Is32BitPath"> is the key in the 32 bit registry view? </param>
        public bool DeleteRegKey(string a_szRegistryPathToDelete, bool Is32BitPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // The result comes from the path lookup, then from the two-second wait, and is false
            // after any exception.
            bool   bSucceeded       = true;
            string regeditFileAbsolutePath = null; // Args To Pass To Regedit.

            string szDeleteRegKeyAbsPath = null;
            string szDeleteRegKeyArgs = null;
            string szRegEditFullPath = null;

            bool bDisableWow64FsRedirection = false;
            IntPtr  ptrOldValue     = System.IntPtr.Zero;

            try
            {
                ////By default regedit uses KEY_WOW64_32KEY flag when calling RegOpenKeyEx
                

                // Get Regedit.exe.
                bSucceeded = BuildRegEditFullPath(ref szRegEditFullPath, ref bDisableWow64FsRedirection, Is32BitPath);
                if (!bSucceeded)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to get regedit.exe full path for registry {0}", a_szRegistryPathToDelete));
                    bSucceeded = false;
                }
                else
                {
                    // Redirection is turned off for this thread only, and only when
                    // BuildRegEditFullPath asked for it. ptrOldValue must be handed back to the
                    // revert call below.
                    if (m_pWow64DisableWow64FsRedirection != null)
                    {
                        if (bDisableWow64FsRedirection)
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Info: Using Disable Wow64 file system redirection to delete registry path {0}", a_szRegistryPathToDelete));
                            m_pWow64DisableWow64FsRedirection(out ptrOldValue);
                        }
                    }

                    // Build Regedit Registry Delete Key Syntax.
                    szDeleteRegKeyAbsPath = string.Format("Windows Registry Editor Version 5.00\r\n[-HKEY_LOCAL_MACHINE\\{0}]", a_szRegistryPathToDelete);

                    // Create A Temp Regedit File To Delete The Key.
                    regeditFileAbsolutePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DeleteKey.reg");
                    // The leading minus inside the brackets makes regedit delete the key. For
                    // "software\myapp" the file holds "[-HKEY_LOCAL_MACHINE\software\myapp]" under
                    // the version 5.00 header. Every call writes the same DeleteKey.reg next to
                    // the executing assembly.
                    File.WriteAllText(regeditFileAbsolutePath, szDeleteRegKeyAbsPath);

                    // Fill Delete Key Required Params.
                    szDeleteRegKeyArgs = string.Format("/s \"{0}\"", regeditFileAbsolutePath);

                    // Actual Process::Start.
                    bSucceeded = Process.Start(
                        new ProcessStartInfo(szRegEditFullPath, szDeleteRegKeyArgs)
                            {
                                CreateNoWindow = true,
                                UseShellExecute = false
                            }).WaitForExit(2000);

                    // Check To See If Deletion Was Successfull.
                    if (!bSucceeded)
                    {
                        // WaitForExit(2000) returns false if regedit has not exited within two
                        // seconds. The exit code is never read, so success only means regedit
                        // finished in time.
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to delete registry path {0}, regedit.exe not reagent at time", a_szRegistryPathToDelete));
                    }

                    // Delete Regedit Temp File.
                    File.Delete(regeditFileAbsolutePath);
                }
            }
            // Process::Start().
            catch (Exception exp)
            {
                // GetLastWin32Error reports the last P/Invoke error on this thread, which need not
                // come from the exception being logged.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), exp.Message));
                bSucceeded = false;
            }


            // This runs after the try/catch, so redirection is restored on this thread even when
            // an exception was caught.
            if (m_pWow64RevertWow64FsRedirection != null)
            {
                if (bDisableWow64FsRedirection)
                {
                    m_pWow64RevertWow64FsRedirection(ptrOldValue);
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bSucceeded;
        }


     
        /// <summary>
        /// Chooses the regedit.exe to run. On a 32-bit OS it is Windows\regedit.exe. On a 64-bit
        /// OS, a 32-bit process uses Windows\regedit.exe for either view, and a 64-bit process uses
        /// it for the 64-bit view. A 64-bit process targeting the 32-bit view uses
        /// Windows\SysWOW64\regedit.exe. The method always returns true.
        /// </summary>
        protected bool BuildRegEditFullPath(ref string a_szRegEditFullPath, ref bool a_bWow64DisableWow64FsRedirection, bool a_bIs32BitPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bSucceeded = true;

            bool   bIs32BitApp = false;
            const int CSIDL_WINDOWS = 0x0024;   // Windows folder.
            StringBuilder szSystemPath = new StringBuilder(1024);
            
            // This is reset first, so a true value can only come from the 32-bit process, 64-bit
            // view branch.
            a_bWow64DisableWow64FsRedirection = false;

            bool bIs64BitOS = Wow64Utilities.IsRuningIn64OS();

            // Check If The Application Is 32Bit.
            if (IntPtr.Size == 4)
            {
                // A pointer size of 4 bytes means this process runs as 32-bit, even on a 64-bit
                // OS.
                bIs32BitApp = true;
            }

          
            if (!bIs64BitOS)
            {
                // OS is 32 bit so C:\Windows\regedit.exe.
                ExternCalls.SHGetFolderPath(IntPtr.Zero, CSIDL_WINDOWS, IntPtr.Zero, /* default path */ 0, szSystemPath);
                a_szRegEditFullPath = Path.Combine(szSystemPath.ToString(), "regedit.exe");
            }
            else if (bIs32BitApp && a_bIs32BitPath != false)
            {
                // OS is 64 bit and application is 32bit, regedit.exe allready uses KEY_WOW64_32KEY flag when calling RegOpenKeyEx so C:\Windows\regedit.exe.
                ExternCalls.SHGetFolderPath(IntPtr.Zero, CSIDL_WINDOWS, IntPtr.Zero, /* default path */ 0, szSystemPath);
                a_szRegEditFullPath = Path.Combine(szSystemPath.ToString(), "regedit.exe");
            }
            else if (bIs32BitApp && a_bIs32BitPath == false)
            {
                // OS is 64 bit and application is 32bit, regedit.exe allready uses KEY_WOW64_32KEY flag when calling RegOpenKeyEx but this is 64bit path so we want to work arround that so C:\Windows\regedit.exe.
                ExternCalls.SHGetFolderPath(IntPtr.Zero, CSIDL_WINDOWS, IntPtr.Zero, /* default path */ 0, szSystemPath);
                a_szRegEditFullPath = Path.Combine(szSystemPath.ToString(), "regedit.exe");
                // The caller turns redirection off before starting this path, so a 32-bit process
                // can reach the 64-bit view.
                a_bWow64DisableWow64FsRedirection = true;
            }
            else if (!bIs32BitApp && a_bIs32BitPath == false)
            {
                // OS is 64 bit and application is 64bit, regedit.exe does not use KEY_WOW64_32KEY flag so C:\Windows\regedit.exe.
                ExternCalls.SHGetFolderPath(IntPtr.Zero, CSIDL_WINDOWS, IntPtr.Zero, /* default path */ 0, szSystemPath);
                a_szRegEditFullPath = Path.Combine(szSystemPath.ToString(), "regedit.exe");
            }
            else if (!bIs32BitApp)
            {
                if (a_bIs32BitPath)
                {
                    // OS is 64 bit and application is 64bit, regedit.exe does not use KEY_WOW64_32KEY flag so C:\Windows\SysWOW64\regedit.exe.
                    ExternCalls.SHGetFolderPath(IntPtr.Zero, CSIDL_WINDOWS, IntPtr.Zero, /* default path */ 0, szSystemPath);
                    // A 64-bit process is not redirected, so the 32-bit regedit is named directly
                    // by its SysWOW64 path.
                    a_szRegEditFullPath = Path.Combine(szSystemPath.ToString(), "SysWOW64\\regedit.exe");
                }
            }
            
            Log4cplus.DEBUG_LogMessage("Leave");

            return bSucceeded;
        }
    }
}
